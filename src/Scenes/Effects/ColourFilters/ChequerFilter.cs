/*
 * Colour filter that draws its child scene and then overlays a rotated chequerboard. The overlay
 * multiplies the image by the filter colour in Colour mode, or in the other mode multiplies the
 * colour by the image's inverse. glUpdateState builds up the rotation angle from a steady rate
 * plus a beat-driven term, and glDrawScene rotates the board by that angle. DBaseC is an abstract
 * subclass that disables random setup and re-exposes the filter's preset, auto hue, mode and tint
 * through getter overrides.
 */
using System;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;
using PrisaZo.Scenes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Chequers", 0.1f)]
    class ChequerFilter : ColourFilter
    {
        private int mNumberOfStrips = 8;
        private float mSmoothRotateFactor = .2f;
        private float mBeatRotateFactor = 1;
        private float mAngle = 0;

        protected override void glUpdateState(float iElapsedTime)
        {
            // The steady part adds SmoothRotateFactor × 100 degrees per second, so 0.2 over a 0.02
            // s frame adds 0.4 degrees. The beat part scales with the smoothed beat value times
            // the buffer volume times 0.4. Negative factors turn the board the other way.
            mAngle += mSmoothRotateFactor * iElapsedTime * 100 + 
                        mBeatRotateFactor * mAudio.BeatProcessor.SmoothedBeatValue*mAudio.BufferVolume*iElapsedTime * .4f;
            base.glUpdateState(iElapsedTime);
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // The child is drawn first so the blend below works on its pixels.
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            // Clearing depth keeps the child's depth values from hiding the quads drawn at z = -1.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            Gl.glRotatef(mAngle, 0, 0, 1);
            mColour.glSetColor();

            // With texturing off, the quads take only the flat filter colour.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // DST_COLOR with ZERO gives colour × scene. ONE_MINUS_DST_COLOR with ZERO gives colour
            // × (1 − scene), which tints the inverted image.
            if (mMode == eFilterMode.Colour)
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            else
                Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO);

            Gl.glBegin(Gl.GL_QUADS);
            // Visible height at z = -1 for a 45-degree vertical field of view, about 0.828.
            float theight = (float)(2 * Math.Tan(Math.PI / 8));
            float twidth = theight * mRenderer.Target.WidthHeightRatio;
            // The board spans the view's diagonal, so it still covers every corner at any
            // rotation. At a 16:9 ratio the width is about 1.473 and the diagonal about 1.690, so
            // 8 strips are about 0.211 wide.
            float diag = (float)Math.Sqrt(theight * theight + twidth * twidth);
            float strip = diag / mNumberOfStrips;

            // a and b count columns and rows from 1. Only cells where a + b is even are drawn,
            // which leaves the other half of the cells unchanged.
            int a = 0;
            for (float x = -diag / 2; (x < diag / 2); x += strip)
            {
                a++;
                int b = 0;
                for (float y = -diag / 2; y < diag / 2; y += strip)
                {
                    b++;
                    if ((a + b) % 2 == 0)
                    {
                        Gl.glVertex3f(x, y, -1f);
                        Gl.glVertex3f(x, y + strip, -1f);
                        Gl.glVertex3f(x + strip, y + strip, -1f);
                        Gl.glVertex3f(x + strip, y, -1f);
                    }
                }
            }

            Gl.glEnd();
            // Restores standard alpha blending and texturing for the scenes drawn afterwards.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        [IntLimits(Min=2)]
        [ExposedProperty("Number of strips", "")]
        public int NumberOfStrips
        {
            get { return mNumberOfStrips; }
            set { mNumberOfStrips = value; }
        }

        [FloatLimits(Min = -5, Max = 5)]
        [Trackbar(0.1f)]
        [ExposedProperty("Beat rotate factor", "")]
        public float BeatRotateFactor
        {
            get { return mBeatRotateFactor; }
            set { mBeatRotateFactor = value; }
        }

        [FloatLimits(Min = -5, Max = 5)]
        [Trackbar(0.1f)]
        [ExposedProperty("Smooth rotate factor", "")]
        public float SmoothRotateFactor
        {
            get { return mSmoothRotateFactor; }
            set { mSmoothRotateFactor = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendInt(mNumberOfStrips);
            iBuilder.AppendFloat(mBeatRotateFactor);
            iBuilder.AppendFloat(mSmoothRotateFactor);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Reads in the same order BuildLogItem writes.
            mNumberOfStrips = iLogItem.ReadInt();
            mBeatRotateFactor = iLogItem.ReadFloat();
            mSmoothRotateFactor = iLogItem.ReadFloat();
        }
    }

    /// <summary>
    /// Each override only returns the base value; it exists to attach the exposed-property names
    /// shown here.
    /// </summary>
    [SceneInfo("Prisarel", "Derived Base", 0, false)]
    abstract class DBaseC : ChequerFilter
    {
        /// <summary>
        /// An empty body, so random setup leaves every setting unchanged.
        /// </summary>
        public override void RandomSetup() { }

        [ExposedProperty("Preset", "")]
        public override ePresets Preset
        {
            get
            {
                return base.Preset;
            }
        }

        [ExposedProperty("Auto hue", "When set, the hue is automatically varied")]
        public override bool AutoHue
        {
            get
            {
                return base.AutoHue;
            }
        }

        [ExposedProperty("Colour mode", "")]
        public override eFilterMode FilterMode
        {
            get
            {
                return base.FilterMode;
            }
        }

        [ExposedProperty("Colour")]
        public override System.Drawing.Color Tint
        {
            get
            {
                return base.Tint;
            }
        }
    }
}
