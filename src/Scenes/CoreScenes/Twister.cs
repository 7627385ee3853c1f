/*
 * Draws an audio-driven ribbon of quads into ABlurryScene's blur pass and spins it with the
 * smoothed beat. On each update, glUpdateState widens the blur quad's corners past the 0..1 range
 * in proportion to beat and volume, so the copied image spreads outward. It also derives mBeat,
 * advances the spin angle and stores mBeat in a ring history. glDrawItemsToBlur then draws one
 * quad per neighbouring pair of samples of the latest audio segment, coloured and tilted from that
 * state. BuildLogItem and FromLogItem write and read the two colour names and the tertiary amount
 * in the same order.
 */
using System;
using System.Linq;

using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

using Tao.OpenGl;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// A rather spectacular scene
    /// </summary>
    [SceneInfo( "PrisaZo", "Twister", 1 )]
    class Twister : ABlurryScene
    {
        public enum eColours
        {
            Red, Green, Blue
        };

        private eColours   mFirst;
        private eColours   mSecond       = eColours.Green;
        private float      mTertiary;
        private float      mRotate;
        private float      mSpacing;
        private float[]    mColour       = new float[] { 0.0f, 0.0f, 0.0f, 0.1f };
        private float      mBeat;
        private int        mRotateIndex;
        private float[]    mRotateHistory; 


        public Twister( )
        {
            // The S-1 quads span x from -50 to 50; with S = 513 samples per segment, the step is
            // 100/512, about 0.195.
            mSpacing       = 100.0f / ( mAudio.SamplesPerSegment - 1 );
            mRotateHistory = new float[ mAudio.SamplesPerSegment ];
        }

        public override void RandomSetup( )
        {
            mFirst     = ( eColours )mRandom.Next( 3 );
            mSecond    = ( eColours )mRandom.Next( 3 );
            // Next(100) yields 0 to 99, so the grey base ranges from 0 to 0.495; the two colours
            // may come out equal.
            mTertiary  = mRandom.Next( 100 ) / 200f;
        }

        protected override void glUpdateState( float iElapsedTime )
        {
            // For a frame of 0.016 s with beat and volume both at 1, the low corners move to
            // -0.0020032 and the high ones to 1.0020032.
            mVertexPositions = new []{
                -0.002f + (-0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,
                -0.002f + (-0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,

                -0.002f + (-0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,
                1.002f + (0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,

                1.002f + (0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,
                1.002f + (0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,

                1.002f + (0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume,
                -0.002f + (-0.0002f * ((float)iElapsedTime)) * ((float)mAudio.BeatProcessor.SmoothedBeatValue) * mAudio.BufferVolume

            };

            mBeat = mAudio.BufferVolume * (float)(mAudio.BeatProcessor.SmoothedBeatValue) * (float)iElapsedTime * 0.7f;

            mRotate += mBeat;

            mRotate += iElapsedTime * 10.0f;
            // The baseline spin is 10 degrees per second, on top of the beat term.
            mRotate %= 360;

            // After wrapping, mRotateIndex points at the oldest entry, which is where the draw
            // loop starts reading.
            mRotateHistory[mRotateIndex++] = mBeat;
            mRotateIndex %= mRotateHistory.Length;
        }
        
        protected override void glDrawItemsToBlur( int iFrameIndex, float iElapsedTime )
        {
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glLoadIdentity();

            // Louder beats move the ribbon toward the viewer.
            Gl.glTranslatef( 0.0f, 0.0f, -100.0f + mBeat * 4 );
            Gl.glRotatef( -mRotate, 0, 0, 1 );

            float lWidth = mBeat / 2;
            if( lWidth > 4 ) lWidth = 4;
            if( lWidth < 1 ) lWidth = 1;

            for (int i = 0; i < mAudio.SamplesPerSegment - 1; i++)
            {
                mColour[0] = mTertiary;
                mColour[1] = mTertiary;
                mColour[2] = mTertiary;

                if( mFirst == mSecond )
                {
                    // When both colours are the same channel, the brighter of sample/5000 and its
                    // complement is used: a sample of 1000 gives 0.8.
                    mColour[(int)mFirst] = Math.Max(mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000f, 1f - mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000f);
                }
                else
                {
                    mColour[(int)mFirst] = mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000f;
                    mColour[ (int)mSecond ] = (1 - mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000f);
                }

                Gl.glColor4fv(mColour);
                // Rotations accumulate without a matrix push, so each quad tilts relative to the
                // previous one. Every 16 quads share one history entry, read oldest first.
                Gl.glRotatef( mRotateHistory [( i / 16 + mRotateIndex ) % mRotateHistory.Length], 1, 0, 0 );
                Gl.glRotatef( 1, 1, 0, 0 );

                Gl.glBegin(Gl.GL_QUADS);

                // The upper edge follows the sample height at z = -4; the lower edge sits at y =
                // -1, z = 4, one step further along x.
                Gl.glVertex3f(-50 + mSpacing * i, mAudio[mAudio.AudioLatestUpdateIndex + i] / 500, -4);
                Gl.glVertex3f(-50 + mSpacing * i + lWidth, mAudio[mAudio.AudioLatestUpdateIndex + i] / 500, -4);
                Gl.glVertex3f(-50 + mSpacing * (i + 1) + lWidth,         -1f, 4);
                Gl.glVertex3f(-50 + mSpacing * (i + 1),          -1, 4);

                Gl.glEnd();
            }
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        // Getters, Setters for Log item ///////////////////////////////////////

        [ExposedProperty("First colour", "")]
        public eColours PrimaryColour
        {
            get { return mFirst; }
            set { mFirst = value; }
        }

        [ExposedProperty("Second colour", "")]
        public eColours SecondaryColour
        {
            get { return mSecond; }
            set { mSecond = value; }
        }

        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        [Trackbar(0.01f)]
        [ExposedProperty("Tertiary colour", "The amount of tertiary colour")]
        public float TertiaryColour
        {
            get { return mTertiary; }
            set { mTertiary = value; }
        }

        /// <summary>
        /// The field order written here must match the order FromLogItem reads.
        /// </summary>
        public override void BuildLogItem( LogLineBuilder iBuilder )
        {
            base.BuildLogItem( iBuilder );
            iBuilder.AppendString( PrimaryColour.ToString() );
            iBuilder.AppendString( SecondaryColour.ToString() );
            iBuilder.AppendFloat( TertiaryColour );
        }

        public override void FromLogItem( LogLine iLogItem )
        {
            base.FromLogItem( iLogItem );
            // Names written by ToString are parsed back; an unknown name makes Enum.Parse throw.
            PrimaryColour =   (eColours)Enum.Parse( typeof( eColours ), iLogItem.ReadString() );
            SecondaryColour = (eColours)Enum.Parse( typeof( eColours ), iLogItem.ReadString() );
            TertiaryColour =  iLogItem.ReadFloat();
        }
    }
}
