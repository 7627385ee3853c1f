/*
 * Draws a ring of audio-driven quads inside a blurred scene. Each update eases mOffsets toward the
 * newest samples and turns the rotation angle and hue by time and beat strength. On a new beat it
 * also picks a random rotation axis and, when confidence is above 10, flips wireframe. Drawing
 * then builds one quad per sample from those offsets.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using Tao.FreeGlut;
using Tao.OpenGl;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("Prisarel", "Speaker loop", 1f)]
    class SpeakerLoop : ABlurryScene
    {
        public enum eWireMode
        {
            On, Off, Beat
        }

        private eWireMode mWireMode = eWireMode.Beat;
        private bool mWireFrame = false;
        private float[] mRotAxis = new float[] { 1f, 1f, 1f };

        private float mRotation = 0f;

        private Colour mColour = Colour.fromHLSa(.5f, .7f, .7f, 0.1f);

        private float mSpacing;

        private float[] mOffsets;

        public SpeakerLoop()
        {
            // The fourth entry is alpha; the Tint property neither reads nor writes it, so it
            // changes only when a log item replaces the whole array.
            mTintColour = new float[] { 0.9f, 0.9f, 0.9f, 0.87f };

            // Corners of the blur quad as x,y pairs; these values equal Zoom = 0.045, since Zoom
            // stores -z at the low edges and 1 + z at the high ones.
            mVertexPositions = new float[]{ -0.045f, -0.045f,
                 -0.045f,  1.045f,
                  1.045f,  1.045f,
                  1.045f, -0.045f };

            // Spreads sample positions over 100 units: with 512 samples per segment the step is
            // 100/511, so index 0 sits at x = -50 and the last at x = +50.
            mSpacing = 100.0f / (mAudio.SamplesPerSegment - 1);

            // Holds one smoothed value per sample; update and draw index it up to
            // SamplesPerSegment - 1, so that count must not exceed 1024.
            mOffsets = new float[1024];
        }

        public override void RandomSetup()
        {
            // Next(5) yields 0 to 4, giving a zoom between 0.025 and 0.065.
            Zoom = 0.025f + mRandom.Next(5) / 100.0f;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            float lAmountTurn = 2 * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume;

            mRotation += lAmountTurn;
            mRotation += iElapsedTime * 40;
            mRotation %= 360.0f;
            mColour.Hue = (mColour.Hue + lAmountTurn) % 360;
            if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
            {
                mRotAxis[0] = (float) mRandom.NextDouble();
                mRotAxis[1] = (float) mRandom.NextDouble();
                mRotAxis[2] = (float) mRandom.NextDouble();
                if (mAudio.BeatProcessor.Confidence > 10)
                  mWireFrame = !mWireFrame;
            }
            for (int i = 0; i < mAudio.SamplesPerSegment; i++)
            {
                // Moves each offset a third of the way toward the sample divided by 70, so a
                // sample of 70 with offset 0 gives 1/3 after one update.
                mOffsets[i] += (mAudio[mAudio.AudioLatestUpdateIndex + i] / 70 - mOffsets[i]) / 3;
            }
        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            if (mWireMode == eWireMode.On || (mWireMode == eWireMode.Beat && mWireFrame))
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glTranslatef(0f, 0f, -115);
            Gl.glRotatef(mRotation, mRotAxis[0], mRotAxis[1], mRotAxis[2]);
            float lAmountTurn = iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume;

            // No push or pop surrounds the loop, so each small turn about (1,0,1) adds to the
            // previous ones and the quads curl round into a loop.
            for (int i = 0; i < mAudio.SamplesPerSegment; i++)
            {
                Gl.glRotatef(2.5f + lAmountTurn/2.5f, 1, 0, 1);
                mColour.glSetColor();
                Gl.glBegin(Gl.GL_QUADS);
                    Gl.glVertex3f(-50 + mSpacing * i, 0, 0);
                    Gl.glVertex3f(-50 + mSpacing * i, 0, 4);
                    Gl.glVertex3f(-50 + mSpacing * (i + 5), mOffsets[i / 2] / 4f, 4);
                    Gl.glVertex3f(-50 + mSpacing * (i + 5), mOffsets[i / 2] / 4f, 0);
                Gl.glEnd();
            }

            // Restores fill mode and texturing so drawing after this scene does not inherit the
            // wireframe or untextured state.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        [Trackbar(0.01f), ExposedProperty("Blur zoom", "The amount of radial zoom applied"), FloatLimits(Min = 0, Max = 0.2f)]
        public float Zoom
        {
            get
            {
                return -mVertexPositions[0];
            }
            set
            {
               mVertexPositions[0] = -value;
               mVertexPositions[1] = -value;
               mVertexPositions[2] = -value;
               mVertexPositions[3] = 1 + value;
               mVertexPositions[4] = 1 + value;
               mVertexPositions[5] = 1 + value;
               mVertexPositions[6] = 1 + value;
               mVertexPositions[7] = -value;
            }
        }

        [ExposedProperty("Tint", "Tint color")]
        public System.Drawing.Color Tint
        {
            get
            {
                return System.Drawing.Color.FromArgb(255, (int)(mTintColour[0] * 255f), (int)(mTintColour[1] * 255f), (int)(mTintColour[2] * 255f));
            }
            set
            {
                mTintColour[0] = value.R / 255.0f;
                mTintColour[1] = value.G / 255.0f;
                mTintColour[2] = value.B / 255.0f;
            }
        }

        [ExposedProperty("Wireframe", "Loop components can be either filled or wireframe")]
        public eWireMode WireFrameMode { get { return mWireMode; } set { mWireMode = value; } }

        /// <summary>
        /// Fields follow the base fields as wire mode name, tint array, then zoom; FromLogItem must
        /// read them back in exactly this order.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(WireFrameMode.ToString());
            iBuilder.AppendFloatAry(mTintColour);
            iBuilder.AppendFloat(Zoom);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            WireFrameMode = (eWireMode)System.Enum.Parse(typeof(eWireMode), iLogItem.ReadString());
            mTintColour =  iLogItem.ReadFloatAry();
            Zoom = iLogItem.ReadFloat();

        }
    }
}
