/*
 * Extends the colour filter: after the child is drawn, alternate strips of a rotated square are
 * blended with the filter colour, so only those bands are tinted. Each update advances the strip
 * angle by a steady term and a beat-and-volume term, then lets the base drift the hue. DBaseS
 * re-declares the four filter properties with their own attributes and an empty RandomSetup, so
 * its three subclasses keep the preset their constructors set.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Strips", 0.1f)]
    class Strips : ColourFilter
    {
        private int mNumberOfStrips = 8;
        private float mAngle = 0;
        private float mSmoothRotateFactor = 0.2f;
        private float mBeatRotateFactor = 1.0f;

        protected override void glUpdateState(float iElapsedTime)
        {
            // The angle in degrees is never wrapped. A smooth factor of 0.2 alone turns 20 degrees
            // per second, and the beat term adds to it.
            mAngle += mSmoothRotateFactor * iElapsedTime * 100 +
                        mBeatRotateFactor * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume * iElapsedTime *
                        0.4f;
            base.glUpdateState(iElapsedTime);
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            // Rotating about the view axis turns the whole strip pattern.
            Gl.glRotatef(mAngle, 0, 0, 1);
            
            mColour.glSetColor();

            Gl.glDisable(Gl.GL_TEXTURE_2D);

            // Every mode other than Colour, including Saturate and Cap, uses the inverse multiply
            // here.
            if (mMode == eFilterMode.Colour)
            {
                // Performs multiplicative blending for the image, however the child is drawn. 
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            }
            else
            {
                Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO); // Performs multiplicative blending for the image, however the child is drawn. 
            }

            Gl.glBegin(Gl.GL_QUADS);

            // 2 * tan(22.5°) is about 0.828, the visible height at depth 1 for a 45-degree
            // vertical field of view.
            float height = (float) Math.Tan(22.5/180.0 * Math.PI) * 2;

            float width = height * mRenderer.Target.WidthHeightRatio;
            // Using the diagonal as the square's side keeps the view's corners covered at any
            // rotation angle.
            float edge = (float) Math.Sqrt(height * height + width * width);
            float step = edge / mNumberOfStrips;

            int modder = 0;
            // Only every second step is drawn, so 8 strips give 4 tinted bands with untouched gaps
            // between them.
            for (float i = -edge / 2; i < edge / 2; i += step)
            {
                modder++;

                if (modder % 2 == 0)
                {
                    Gl.glVertex3f(i, -edge / 2, -1.0f);
                    Gl.glVertex3f(i, edge / 2, -1.0f);
                    Gl.glVertex3f(i + step, edge / 2, -1.0f);
                    Gl.glVertex3f(i + step, -edge / 2, -1.0f);
                }
            }

            Gl.glEnd();

            // Only the blend function is restored; unlike the base filter, this draw never changes
            // the blend equation.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        [ExposedProperty("Number of strips", "")]
        [IntLimits(Min = 2)]
        public int NumberOfStrips
        {
            get { return mNumberOfStrips; }
            set { mNumberOfStrips = value; }
        }

        [ExposedProperty("Beat rotate factor", "")]
        [FloatLimits(Min = -5, Max = 5)]
        [Trackbar(0.1f)]
        public float BeatRotateFactor
        {
            get { return mBeatRotateFactor; }
            set { mBeatRotateFactor = value; }
        }

        [ExposedProperty("Smooth rotate factor", "")]
        [FloatLimits(Min = -5f, Max = 5f)]
        [Trackbar(0.1f)]
        public float SmoothRotateFactor
        {
            get { return mSmoothRotateFactor; }
            set { mSmoothRotateFactor = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // This order must match the reads in FromLogItem.
            iBuilder.AppendInt(mNumberOfStrips);
            iBuilder.AppendFloat(mBeatRotateFactor);
            iBuilder.AppendFloat(mSmoothRotateFactor);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
           base.FromLogItem(iLogItem);
            mNumberOfStrips = iLogItem.ReadInt();
            mBeatRotateFactor = iLogItem.ReadFloat();
            mSmoothRotateFactor = iLogItem.ReadFloat();
        }
    }

    [SceneInfo("Prisarel", "Derived Base", 0, false)]
    abstract class DBaseS : Strips
    {
        /// <summary>
        /// Left empty so random setup does not replace the preset set in the constructor.
        /// </summary>
        public override void RandomSetup()
        {
            
        }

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

        [ExposedProperty("Filter mode", "")]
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

    [SceneInfo("Prisarel", "Negative", 0.1f)]
    class DNegativeS : DBaseS
    {
        public DNegativeS()
        {
            // Goes through the Preset setter, which also sets colour, auto hue and mode.
            this.Preset = ePresets.Negative;
        }
    }

    [SceneInfo("Prisarel", "Colour Wheel", 0.1f)]
    class DWheelS : DBaseS
    {
        public DWheelS()
        {
            this.Preset = ePresets.Colour_Wheel;
        }
    }

    [SceneInfo("Prisarel", "Inverse Colour Wheel", 0.1f)]
    class DInvWheelS : DBaseS
    {
        public DInvWheelS()
        {
            this.Preset = ePresets.Colour_Wheel_Inv;
        }
    }
}
