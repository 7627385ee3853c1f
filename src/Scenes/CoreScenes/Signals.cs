/*
 * Draws three audio-driven ribbons of quads into the blurred base scene, each bar's height and
 * colour coming from the newest segment of audio samples. glUpdateState advances one shared spin
 * angle from beat value, elapsed time and buffer volume, and stores each frame's beat-driven
 * increment in a circular history. drawLine turns that history into a twist along each ribbon. The
 * colour choices and grey level are exposed properties, written to and read from log lines in a
 * fixed order.
 */
using System;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;
using System.Xml.Serialization;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("Prisarel", "Signals", 1.0f)]
    class Signals : ABlurryScene
    {
        /// <summary>
        /// Spin in degrees, shared by all three ribbons and wrapped by % 360 in glUpdateState.
        /// </summary>
        private float mRotate;
        private float mSpacing;
        
        /// <summary>
        /// Cast to int, these pick a slot in mColour: Red 0, Green 1, Blue 2, matching its RGBA
        /// order.
        /// </summary>
        private eColours mFirst = eColours.Green;
        private eColours mSecond = eColours.Blue;
        /// <summary>
        /// Reused for every bar; alpha stays 0.15, so bars are translucent.
        /// </summary>
        private float[] mColour = new float[] { 0f, 0f, 0f, 0.15f };

        /// <summary>
        /// Grey level written to all three channels before the chosen ones are overwritten.
        /// </summary>
        private float mThird = 0.4f;

        public enum eColours { Red, Green, Blue }

        int mRotateIndex = 0;
        /// <summary>
        /// One entry per 16 samples, since drawLine reads entry x / 16.
        /// </summary>
        float[] mRotateHistory;

        public Signals()
        {
            mVertexPositions = new float[]{ -0.003f, -0.003f,
                                             -0.003f, 1.003f,
                                              1.003f, 1.003f,
                                              1.003f, -0.003f };

            // The float cast avoids integer division. The SamplesPerSegment - 1 bars span 100
            // units from -50 to +50; with 101 samples the spacing is 1.
            mSpacing = (float)100 / (mAudio.SamplesPerSegment - 1);
            mRotateHistory = new float[mAudio.SamplesPerSegment / 16];

        }

        public override void RandomSetup()
        {
            // Both may land on the same colour, which drawLine handles separately.
            mFirst = (eColours)mRandom.Next(3);
            mSecond = (eColours)mRandom.Next(3);
            // Next(100) gives 0..99, so the grey level falls between 0 and 0.495.
            mThird = mRandom.Next(100) / 200.0f;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            
            float rotateDecrement = mAudio.BeatProcessor.BeatValue * iElapsedTime* mAudio.BufferVolume;
            mRotate += rotateDecrement;
            // A fixed half degree per frame keeps the spin going in silence, independent of frame
            // time.
            mRotate += 0.5f;
            mRotate %= 360;

            // When the newest segment is nearly silent, the history is zeroed so the ribbons
            // straighten out.
            if (mAudio.SegmentVolumeCircularBuffer[mAudio.NewestSegmentIndex] < 5)
            {
                for (int i = 0; i < mRotateHistory.Length; i++)
                {
                    mRotateHistory[i] = 0;
                }
            }

            // After the store and modulo, mRotateIndex points at the oldest entry, which is where
            // drawLine starts reading.
            mRotateHistory[mRotateIndex++] = rotateDecrement / 1;
            mRotateIndex %= mRotateHistory.Length;

        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            // With texturing off, the quads take the flat colour set by glColor4fv.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Each ribbon starts from identity with its own placement. The shared spin comes last,
            // just before drawing.
            Gl.glLoadIdentity();
            Gl.glTranslatef(0, -8, -90);
            Gl.glRotatef(90, 1f, 0, 0);
            Gl.glTranslatef(-2, 2, -10);
            Gl.glRotatef(90, 0, 0, 1);

            Gl.glRotatef(mRotate, 1, 1, 1);
            drawLine();

            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -90);
            Gl.glRotatef(90, 1f, 0, 0);
            Gl.glTranslatef(3, -8, -12);
            Gl.glRotatef(90, 0, 0, 1);
            Gl.glRotatef(180, 0, 1, 0);

            Gl.glRotatef(mRotate, 1, 1, 1);
            drawLine();

            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -90);
            Gl.glRotatef(90, 1f, 0, 0);
            Gl.glTranslatef(10, 6, -8);
            Gl.glRotatef(90, 0, 0, 1);
            Gl.glRotatef(mRotate, 1, 1, 1);


            // The third ribbon gets an extra quarter-turn set after the spin.
            Gl.glRotatef(270, 0, 0, 1);
            drawLine();
            Gl.glEnable(Gl.GL_TEXTURE_2D);

        }

        private void drawLine()
        {
            // One quad per adjacent sample pair, so x + 1 stays inside the 100-unit span.
            for (int xLocationInAudioCircularBuffer = 0; xLocationInAudioCircularBuffer < mAudio.SamplesPerSegment - 1; xLocationInAudioCircularBuffer++)
            {
                // Reset to grey because the previous bar overwrote one or two channels.
                mColour[0] = mThird;
                mColour[1] = mThird;
                mColour[2] = mThird;

                if (mFirst == mSecond)
                {
                    // Taking the larger of v and 1 - v keeps the channel at 0.5 or above for v in
                    // 0..1; v = 0.2 gives 0.8.
                    mColour[(int)mFirst] = Math.Max(mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 5000f , 1 - (mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 5000f));
                }
                else
                {
                    // Sample 1000 gives 0.2 for the first channel and 0.8 for the second.
                    mColour[(int)mFirst] = mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 5000f;
                    mColour[(int)mSecond] = 1 - (mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 5000f);
                }
                Gl.glColor4fv(mColour);

                // The matrix is not reset between bars, so the rotations compound along the
                // ribbon. Bars 0 to 15 use the oldest history entry.
                Gl.glRotatef(mRotateHistory[((xLocationInAudioCircularBuffer / 16) + mRotateIndex) % mRotateHistory.Length], 1, 1, 0);
                Gl.glBegin(Gl.GL_QUADS);

                // The slanted quad rises from height 0 at x to sample / 700 at x + 1, two units
                // deep. A sample of 700 gives height 1.
                Gl.glVertex3f(-50 + mSpacing * xLocationInAudioCircularBuffer, 0, 0);
                Gl.glVertex3f(-50 + mSpacing * xLocationInAudioCircularBuffer, 0, 2);
                Gl.glVertex3f(-50 + mSpacing * (xLocationInAudioCircularBuffer + 1), mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 700f, 2);
                Gl.glVertex3f(-50 + mSpacing * (xLocationInAudioCircularBuffer + 1), mAudio[mAudio.AudioLatestUpdateIndex + xLocationInAudioCircularBuffer] / 700f, 0);

                Gl.glEnd();
            }
        }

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
        [ExposedProperty("Tertiary colour", "The amount of tertiary colour")]
        [Trackbar(0.1f)]
        [FloatLimits(Min = 0, Max = 1)]
        public float TertiaryColour
        {
            get { return mThird; }
            set { mThird = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // This order must match the reads in FromLogItem.
            iBuilder.AppendString(this.PrimaryColour.ToString());
            iBuilder.AppendString(this.SecondaryColour.ToString());
            iBuilder.AppendFloat(this.TertiaryColour);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Enum.Parse throws if the logged name is not an eColours member.
            this.PrimaryColour = (eColours)Enum.Parse(typeof(eColours), iLogItem.ReadString());
            this.SecondaryColour = (eColours)Enum.Parse(typeof(eColours), iLogItem.ReadString());
            this.TertiaryColour = iLogItem.ReadFloat();
        }
    }
}
