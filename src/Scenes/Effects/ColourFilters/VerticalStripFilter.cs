/*
 * Draws the child scene, then covers it with full-height strips that multiply what is beneath by
 * the filter colour or by the inverted scene. ColourFilter supplies the colour and mode; this
 * class adds the strip count and whether odd or even bands are filled. DBaseV and its three
 * subclasses fix a preset in their constructors and give random setup nothing to do. DBaseV is
 * abstract, so SceneManager.LoadScenesFromAssembly registers only the subclasses, each through its
 * own SceneInfo attribute.
 */
using Tao.OpenGl;
using PrisaZo.Controller;
using PrisaZo.Utils;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Vertical strips", 0.1f)]
    class VerticalStripFilter : ColourFilter
    {
        private int mNumberNegativeStrips = 1;
        private bool mInvert = false;

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);
            // Clearing depth lets the strips draw over the child's image whatever depths it left.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            glSetDefaultOrtho();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            if (mMode == eFilterMode.Colour)
            {
                // Colour multiplies the scene by the colour. The other modes multiply the inverted
                // scene by the colour, which gives the negative strips.
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            }
            else
            {
                Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO);
            }
            mColour.glSetColor();
            // The width is cut into 2n+1 equal bands: with one strip there are three thirds,
            // normally only the middle one is filled, and when inverted the two outer ones are.
            int iSubs = (mNumberNegativeStrips * 2) + 1;
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < iSubs; i++)
            {
                if ((i % 2 == 1 && !mInvert) || (i % 2 == 0 && mInvert))
                {
                    Gl.glVertex2f(i / (float)iSubs, 0);
                    Gl.glVertex2f(i / (float)iSubs, 1);
                    Gl.glVertex2f((i + 1) / (float)iSubs, 1);
                    Gl.glVertex2f((i + 1) / (float)iSubs, 0);
                }
            }
            Gl.glEnd();
            // The alpha blend, texturing and the projection are restored for the scenes drawn next.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            glSetDefaultPerspective();
        }

        [ExposedProperty("Invert", "Inverts the scene")]
        public bool Invert
        {
            get { return mInvert; }
            set { mInvert = value; }
        }

        [ExposedProperty("Number of Strips", "The number of negative strips")]
        public int NumberOfStrips
        {
            get
            {
                return mNumberNegativeStrips;
            }
            set
            {
                // No range check: 0 gives a single band that is filled only when inverted, and
                // negative counts draw nothing.
                mNumberNegativeStrips = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendInt(mNumberNegativeStrips);
            iBuilder.AppendBool(mInvert);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mNumberNegativeStrips = iLogItem.ReadInt();
            mInvert = iLogItem.ReadBool();
        }
    }

    [SceneInfo("Prisarel", "Derived Base", 0f, false)]
    abstract class DBaseV : VerticalStripFilter
    {
        /// <summary>
        /// Left empty, so random setup leaves the preset set by the subclass constructor in place.
        /// </summary>
        public override void RandomSetup()
        {
        }

        /// <summary>
        /// Only the getter is overridden, returning the base value; the setter stays the inherited
        /// one, which the subclass constructors call.
        /// </summary>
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

    [SceneInfo("Prisarel", "Negative", 0.1f)]
    class DNegativeV : DBaseV
    {
        public DNegativeV()
        {
            Preset = ePresets.Negative;
        }
    }

    [SceneInfo("Prisarel", "Colour Wheel", 0.1f)]
    class DWheelV : DBaseV
    {
        public DWheelV()
        {
            Preset = ePresets.Colour_Wheel;
        }
    }
    [SceneInfo("Prisarel", "Inverse Colour Wheel", 0.1f)]
    class DInvWheelV : DBaseV
    {
        public DInvWheelV()
        {
            Preset = ePresets.Colour_Wheel_Inv;
        }

    }
}
