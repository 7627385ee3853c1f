/*
 * Draws the child scene, then lays one flat-coloured full-view quad over it. The blend setting
 * decides how the colour combines with the child's pixels: multiply, multiply by the inverse,
 * per-channel max or per-channel min. When auto hue is on, glUpdateState drifts the colour's hue
 * with beat and volume. Presets bundle colour, auto hue and mode, and changing any one of these on
 * its own marks the preset Custom. Strips reuses the protected colour and mode.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using System.Xml.Serialization;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Colour filter", 0.1f)]
    class ColourFilter : AEffect
    {
        public enum eFilterMode
        {
            Colour, One_Minus_Colour, Saturate, Cap
        }

        public enum ePresets
        {
            Negative, Colour_Wheel, Colour_Wheel_Inv, Black, Custom
        }

        bool mAutoHue = true;
        /// <summary>
        /// Protected because Strips draws with the same colour.
        /// </summary>
        protected Colour mColour = Colour.fromRgba(1.0f, 0, 0, 1.0f);
        protected eFilterMode mMode;
        private ePresets mPreset = ePresets.Colour_Wheel;

        public override void RandomSetup()
        {
            // Next(3) yields only Negative, Colour_Wheel or Colour_Wheel_Inv; Black and Custom are
            // never picked.
            Preset = (ePresets) mRandom.Next(3);
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            base.glUpdateState(iElapsedTime);
            if (mAutoHue)
            {
                // The hue wraps at 360. With 0.1 s elapsed, volume 3 and smoothed beat 10, it
                // moves 0.1 * 3 * 10 / 3 = 1 degree.
                mColour.Hue = (mColour.Hue + (iElapsedTime * mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue / 3.0f)) % 360;
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // The child must be drawn first so the quad blends against its pixels.
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            // Clearing depth keeps the child's depth values from hiding the overlay quad.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            // The unit quad below is drawn under the default orthographic projection, and
            // glSetDefaultPerspective at the end switches back.
            glSetDefaultOrtho();
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            if (mMode == eFilterMode.Colour)
                // Performs multiplicative blending for the image, however the child is drawn. 
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            else if (mMode == eFilterMode.One_Minus_Colour)
                // Performs multiplicative blending for the image, however the child is drawn. 
                // Except perform the one_minus_colour version of the blend
                Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO);
            else if (mMode == eFilterMode.Saturate)
                // Keeps the larger of the image and the colour.
                Gl.glBlendEquation(Gl.GL_MAX);
            else if (mMode == eFilterMode.Cap)
                // Keeps the smaller of the image and the colour.
                Gl.glBlendEquation(Gl.GL_MIN);

            // This colour is the blend source combined with the child's pixels.
            mColour.glSetColor();
            
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2f(0, 0);
            Gl.glVertex2f(0, 1);
            Gl.glVertex2f(1, 1);
            Gl.glVertex2f(1, 0);
            Gl.glEnd();

            // Restores the alpha blend and equation that other scenes expect, since Saturate and
            // Cap change the equation.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            glSetDefaultPerspective();
        }
        
        [ExposedProperty("Preset", "Preset filter modes")]
        public virtual ePresets Preset
        {
            get { return mPreset; }
            // Each branch goes through the individual setters, which reset mPreset to Custom, so
            // mPreset is assigned last in each branch. Assigning Custom matches no branch and
            // changes nothing.
            set
            {
                if(value == ePresets.Negative)
                {
                    Tint = System.Drawing.Color.White;
                    this.AutoHue = false;
                    this.FilterMode = eFilterMode.One_Minus_Colour;
                    mPreset = ePresets.Negative;
                }
                else if (value == ePresets.Colour_Wheel)
                {
                    Tint = System.Drawing.Color.FromArgb(255, 50, 50, 255);
                    this.AutoHue = true;
                    this.FilterMode = eFilterMode.Colour;
                    mPreset = ePresets.Colour_Wheel;
                }
                else if (value == ePresets.Colour_Wheel_Inv)
                {
                    Tint = System.Drawing.Color.FromArgb(255, 50, 50, 255);
                    this.AutoHue = true;
                    this.FilterMode = eFilterMode.One_Minus_Colour;
                    mPreset = ePresets.Colour_Wheel_Inv;
                }
                else if (value == ePresets.Black)
                {
                    // A zero colour in Colour mode multiplies the image to black.
                    this.Tint = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                    this.AutoHue = false;
                    this.FilterMode = eFilterMode.Colour;
                    mPreset = ePresets.Black;
                }
            }
        }

        [ExposedProperty("Colour mode", "")]
        public virtual eFilterMode FilterMode
        {
            get { return mMode; }
            set
            {
                mMode = value;
                // Any manual change means the state may no longer match a named preset.
                mPreset = ePresets.Custom;
            }
        }
        
        [ExposedProperty("Colour", "")]
        public virtual System.Drawing.Color Tint
        {
            get
            {
                return mColour.SystemColor;
            }
            set
            {
                mColour.SetFromColor(value);
                mPreset = ePresets.Custom;
            }
        }

        [ExposedProperty("Auto hue", "When set, the hue is automatically varied")]
        public virtual bool AutoHue
        {
            get { return mAutoHue; }
            set
            {
                mAutoHue = value;
                mPreset = ePresets.Custom;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(mAutoHue);
            iBuilder.AppendColour(mColour);
            iBuilder.AppendString(mMode.ToString());
            iBuilder.AppendString(mPreset.ToString());
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            // The fields are assigned directly, bypassing the setters, so the logged preset is not
            // overwritten with Custom. Reads must follow BuildLogItem's order.
            base.FromLogItem(iLogItem);

            mAutoHue = iLogItem.ReadBool();
            mColour = iLogItem.ReadColour();
            mMode = (eFilterMode)Enum.Parse(typeof(eFilterMode), iLogItem.ReadString());
            mPreset = (ePresets)Enum.Parse(typeof(ePresets), iLogItem.ReadString());
        }
    }
}
