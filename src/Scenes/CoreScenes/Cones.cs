/*
 * Draws an audio-driven 3D pattern into ABlurryScene's blur pass, one pair of quads per audio
 * sample, each pair turned further about z than the last. glUpdateState advances the shared
 * rotation, twist and hue from beat value, buffer volume and elapsed time and sets
 * mVertexPositions. glDrawItemsToBlur reads those fields and the latest audio samples to place the
 * quads. Rainbow, auto-hue and colour are exposed as properties and logged in a fixed order.
 */
using System;
using Tao.OpenGl;
using System.Drawing;
using PrisaZo.Scenes;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Media;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("PrisaZo", "Cones", 1f)]
    class Cones : ABlurryScene
    {
        private float mRotate;
        private float mSpacing;
        private float mBeat = 0;
        private float mShift;
        private bool mAutoHue = true;
        private bool mRainbow = true;
        /// <summary>
        /// The 0.08 alpha survives colour changes because RandomSetup and the SceneColor setter
        /// reapply mAlpha.
        /// </summary>
        protected Colour mColour = Colour.fromHLSa(0.5f, 0.5f, 0.7f, 0.08f);
        private float mAlpha = 0.08f;

        public Cones()
        {
            // Spreads the strips over about 100 units of x: with 101 samples per segment each
            // strip sits 1 unit past the last.
            mSpacing = (100f) / (mAudio.SamplesPerSegment - 1);
        }

        public override void RandomSetup()
        {
            mRainbow = mRandom.Next(2) == 0;
            mColour = Colour.fromHLS((float)mRandom.NextDouble() * 360, 0.5f, 0.7f);
            mColour.Alpha = mAlpha;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // A square a little larger than the unit square, pushed outward by elapsed time times
            // smoothed beat times volume; with no beat it spans -0.008 to 1.008 on both axes.
            mVertexPositions = new float[] { 
                -0.008f + -0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, -0.008f + -0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume,
                -0.008f + -0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, 1.008f + 0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, 
                1.008f + 0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, 1.008f + 0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, 
                1.008f + 0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume, -0.008f + -0.0002f * iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume
                };
            mBeat = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
            mRotate += mBeat;
            mRotate += iElapsedTime * 10;
            // Rotation only ever grows here, so the modulo keeps it in [0, 360).
            mRotate %= 360;
            mShift += mBeat / 500 + iElapsedTime / 20;
            // The draw uses the absolute value, so after wrapping to -100 the twist runs down
            // through 0 and back up to 100 instead of jumping.
            if (mShift > 100)
            {
                mShift = -100;
            }
            if (mAutoHue)
            {
                // Steps per update rather than per unit of time, by at least one degree each call.
                mColour.Hue = (mColour.Hue + 1 + mBeat / 3) % 360;
            }
        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            Gl.glDisable(Gl.GL_TEXTURE_2D);            
            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -200);
            Gl.glRotatef(90, 1, 0, 0);
            Gl.glRotatef(mRotate,1 , 1, 1);
            float oldColour = mColour.Hue;
            // The matrix is not reset between strips, so each adds |mShift| + 45 degrees of turn
            // about z to the previous ones; with mShift at 10 the fifth strip sits 275 degrees
            // from the start.
            for (int i = 0; i < mAudio.SamplesPerSegment - 1; i++)
            {
                if (mRainbow)
                {
                    mColour.Hue = (mColour.Hue + 1) % 360;
                }
                mColour.glSetColor();
                Gl.glRotatef(Math.Abs(mShift), 0, 0, 1);
                Gl.glRotatef(45, 0, 0, 1);
                // A floor of 1 keeps a visible quad for quiet or negative samples.
                float height = (mAudio[mAudio.AudioLatestUpdateIndex + i] / 800f);
                if (height < 1)
                {
                    height = 1;
                }
                Gl.glBegin(Gl.GL_QUADS);
                // Each strip draws a quad and its mirror in z, both leaning away from z = 0 as
                // height grows; the whole row slides left with beat times volume.
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i, 0f, i / 10f);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i, height, i / 10f + height);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i + height, height, i / 10f + height);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i + height, 0, i / 10f);

                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i, 0f, -i / 10f);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i, height, -i / 10f - height);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i + height, height, -i / 10f - height);
                Gl.glVertex3f((-8) - mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume / 20 + mSpacing * i + height, 0, -i / 10f);
                Gl.glEnd();
            }
            // Restoring the hue stops the per-strip rainbow steps from piling up across frames.
            mColour.Hue = oldColour;

            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }


        [ExposedProperty("Rainbow", "Whether the scene is multi-colored")]
        public virtual bool Rainbow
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
        public virtual bool AutoHue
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
        public virtual Color SceneColor
        {
            get
            {
                // Alpha is always reported as 255; the scene's own low alpha is not part of the
                // exposed colour.
                return Color.FromArgb(255, (int)(mColour.Red * 255), (int)(mColour.Green * 255), (int)(mColour.Blue * 255));
            }
            set
            {
                mColour.SetFromColor(value);
                mColour.Alpha = mAlpha;
            }
        }

        /// <summary>
        /// FromLogItem reads these in the same order.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(mRainbow);
            iBuilder.AppendBool(mAutoHue);
            iBuilder.AppendColour(mColour);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mRainbow = iLogItem.ReadBool();
            mAutoHue = iLogItem.ReadBool();
            mColour = iLogItem.ReadColour();
        }
    }
}
