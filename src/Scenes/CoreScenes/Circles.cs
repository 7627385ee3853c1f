/*
 * Draws an audio-driven fan of small squares into a blurred scene. Each frame, glUpdateState
 * advances rotation, shift and hue by elapsed time scaled by beat and volume. glDrawItemsToBlur
 * then draws one quad per audio sample, each turned further than the one before. In rainbow mode
 * the hue is stepped for each quad and restored afterwards. The settings are exposed as properties
 * and saved to and loaded from log items in a fixed order.
 */
namespace PrisaZo.Scenes.CoreScenes
{
    using System;
    using System.Drawing;
    using Attributes;
    using Tao.OpenGl;
    using Utils;

    [SceneInfo("PrisaZo", "Circles", 1f)]
    class Circles : ABlurryScene
    {
        private float mRotate;
        private float mSpacing;
        private float mBeat;
        private float mShift;

        private Boolean mAutoHue = true;
        private Boolean mRainbow = true;
        private float mAlpha = 0.1f;

        private Colour mColour = Colour.fromHLS(0.5f, 0.5f, 0.7f);

        public Circles()
        {
            // Spreads SamplesPerSegment-1 quads over 100 units, so their x origins run from -50
            // upward; with 101 samples the spacing is 1.
            mSpacing = 100f / (mAudio.SamplesPerSegment - 1);
            mColour.Alpha = mAlpha;
        }

        public override void RandomSetup()
        {
            mRainbow = mRandom.Next(2) == 0;
            // Picks a random hue in the range 0 to 360, with fixed lightness and saturation.
            mColour = Colour.fromHLS((float)mRandom.NextDouble() * 360, 0.5f, 0.7f);
            mColour.Alpha = mAlpha;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Pushes the corner values out from 0 and 1 by 0.008 plus a beat-scaled amount; with
            // elapsed 0.016, beat 1 and volume 1 the extra is 0.000032.
            mVertexPositions = new float[] {
                      -0.008f + -0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                      -0.008f + -0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                      -0.008f + -0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                1.008f +  0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                1.008f +  0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                1.008f +  0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                1.008f +  0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                      -0.008f + -0.002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume
            };

            mBeat = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
            mRotate += mBeat;
            mRotate += iElapsedTime * 10;
            // Keeps the rotation angle below 360 degrees while it keeps growing.
            mRotate %= 360;
            mShift += mBeat / 500 + iElapsedTime / 20;
            // Wrapping to -100 means Math.Abs(mShift) in the draw falls to 0 and then rises again,
            // giving a back-and-forth sweep.
            if (mShift > 100)
            {
                mShift = -100;
            }

            if (mAutoHue)
            {
                // The hue moves 1 degree per update plus a third of the beat term.
                mColour.Hue = (mColour.Hue + 1 + mBeat / 3) % 360;
            }
        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -100);

            Gl.glRotatef(mRotate, 0, 0, 1);

            float hue = mColour.Hue;
            // No push or pop is done, so the rotations build up: each quad is turned |mShift|+45
            // degrees more than the quad before it.
            for (int i = 0; i < mAudio.SamplesPerSegment - 1; ++i)
            {
                if (mRainbow)
                {
                    mColour.Hue = (mColour.Hue + 1) % 360;
                }

                mColour.glSetColor();
                Gl.glRotatef(Math.Abs(mShift), 0, 0, 1);
                Gl.glRotatef(45, 0, 0, 1);
                // Math.Max gives each quad a side of at least 1; louder samples grow it past 1
                // once they exceed 2000.
                float v = Math.Max(mAudio[mAudio.AudioLatestUpdateIndex + i] / 2000f, 1f);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex3f(-50 + (mSpacing * i), 0, 0);
                Gl.glVertex3f(-50 + (mSpacing * i), v, 0);
                Gl.glVertex3f(-50 + (mSpacing * i) + v, v, 0);
                Gl.glVertex3f(-50 + (mSpacing * i) + v, 0, 0);
                Gl.glEnd();
            }

            // Restores the hue saved before the loop, so rainbow stepping does not carry over into
            // the next frame.
            mColour.Hue = hue;

            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        [ExposedProperty("Rainbow", "Whether the scene is multi-colored")]
        public Boolean Rainbow
        {
            get
            {
                return mRainbow;
            }
            set
            {
                mRainbow = value;
            }
        }

        [ExposedProperty("Auto hue", "Whether the color is automatically varied")]
        public Boolean AutoHue
        {
            get
            {
                return mAutoHue;
            }
            set
            {
                mAutoHue = value;
            }
        }

        [ExposedProperty("Colour")]
        public Color SceneColor
        {
            get
            {
                // Converts channels from the 0-1 range to 0-255 and reports the colour as fully
                // opaque.
                return Color.FromArgb(255, (int)(mColour.Red * 255), (int)(mColour.Green * 255),
                    (int)(mColour.Blue * 255));
            }
            set
            {
                mColour.SetFromColor(value);
                // Reapplies the scene's fixed translucency after the incoming colour is set.
                mColour.Alpha = mAlpha;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);

            iBuilder.AppendBool(Rainbow);
            iBuilder.AppendBool(AutoHue);
            iBuilder.AppendColour(mColour);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);

            // Reads the values in the same order that BuildLogItem writes them: rainbow, auto hue,
            // then colour.
            Rainbow = iLogItem.ReadBool();
            AutoHue = iLogItem.ReadBool();
            mColour = iLogItem.ReadColour();
        }
    }
}
