/*
 * Colour filter that draws its child scene and then overlays full-width horizontal bands. The
 * bands multiply the image by the filter colour, or in the non-Colour mode multiply the colour by
 * the image's inverse. The draw switches to the default orthographic projection, whose vertices
 * here run from 0 to 1. It then restores alpha blending, texturing and the default perspective for
 * later scenes. The log stores the strip count and then Invert.
 */
using Tao.OpenGl;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Horizontal strips", 0.1f)]
    class HorizontalStripFilter : ColourFilter
    {
        private int mNumberNegativeStrips = 1;
        private bool mInvert = false;

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            // The band vertices below use coordinates from 0 to 1 in this projection.
            glSetDefaultOrtho();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            if (mMode == eFilterMode.Colour)
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            else
                Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO);
            
            mColour.glSetColor();

            // There are 2N + 1 bands. With N = 1 there are 3 bands of height 1/3. Normally only
            // band 1 (1/3 to 2/3) is drawn; with Invert, bands 0 and 2 are drawn. With N = 0 the
            // single band is drawn only when Invert is set.
            int num = mNumberNegativeStrips * 2 + 1;

            Gl.glBegin(Gl.GL_QUADS);

            for (int i = 0; i < num; i++)
            {
                if ((i % 2 == 1 && !mInvert) || (i % 2 == 0 && mInvert))
                {
                    Gl.glVertex2f(0, i / (float)(num));
                    Gl.glVertex2f(0, (i + 1) / (float)(num));
                    Gl.glVertex2f(1, (i + 1) / (float)(num));
                    Gl.glVertex2f(1, i / (float)(num));
                }
            }

            Gl.glEnd();
            // Puts back the alpha blend that other scenes restore.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            // Leaves the perspective projection in place, since the orthographic one would
            // otherwise carry over to later scenes.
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
            get { return mNumberNegativeStrips; }
            set { mNumberNegativeStrips = value; }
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
            // Reads in the same order BuildLogItem writes.
            mNumberNegativeStrips = iLogItem.ReadInt();
            mInvert = iLogItem.ReadBool();
        }
    }
}
