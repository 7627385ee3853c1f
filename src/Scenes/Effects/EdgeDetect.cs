/*
 * Post effect that outlines edges in the child scene's image. It adds the child's texture over the
 * whole view, then subtracts a copy stretched outward by the edge width, so flat areas cancel and
 * edges remain. Finally it brightens the result. The edge width is randomised, exposed as a
 * property, and written to and read from log lines.
 */
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

using Tao.OpenGl;

namespace PrisaZo.Scenes.Effects
{
    [SceneInfo("Prisarel", "Edge detector", 1.0f)]
    class EdgeDetect : AEffect
    {
        /// <summary>
        /// How far the stretched copy extends beyond each side of the unit square.
        /// </summary>
        private float mEdgeAmount = 0.01f;

        public EdgeDetect()
        {

        }

        public override void RandomSetup()
        {
            // Next(4) gives 0 to 3, so the width becomes 0.02, 0.03, 0.04 or 0.05.
            mEdgeAmount = (mRandom.Next(4) + 2) / 100.0f;
        }

        [ExposedProperty("Edge width")]
        [FloatLimits(Min = 0.0f, Max = 0.1f)]
        [Trackbar(0.001f)]
        public float Edge
        {
            get { return mEdgeAmount; }
            set { mEdgeAmount = value; }
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            glSetDefaultOrtho();

            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
            // Additive, so the texture is added on top of what is already in the framebuffer.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

            mRenderer.glBindSceneTexture(mChild.Target);

            Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);

                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            Gl.glEnd();

            // The factors are still SRC_ALPHA and ONE, so reverse subtract gives destination minus
            // source times alpha, clamped at zero.
            Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);

            Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0.0f, 0.0f);
                // Stretched over -e to 1+e. With a width of 0.05 the quad spans -0.05 to 1.05, so
                // each texel lands slightly off from where the first pass put it.
                Gl.glVertex2f(0.0f - mEdgeAmount, 0.0f - mEdgeAmount);

                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f - mEdgeAmount, 1.0f + mEdgeAmount);

                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f + mEdgeAmount, 1.0f + mEdgeAmount);

                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f + mEdgeAmount, 0.0f - mEdgeAmount);
            Gl.glEnd();

            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            // With texturing off, the source is the white colour set above, so DST_COLOR with ONE
            // gives dst + dst. Each quad doubles the framebuffer, turning 0.1 into 0.2.
            Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ONE);
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            // The quad is drawn twice, so the edge image is scaled by four, turning 0.1 into 0.4,
            // clamped at 1. The texture coordinates here have no effect.
            Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);

                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);

                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);

                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            Gl.glEnd();

            // Restores the projection, texturing and the alpha blend that the output window's
            // OnResize sets up.
            glSetDefaultPerspective();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendFloat(mEdgeAmount);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Read after the base fields, in the same order that BuildLogItem writes them.
            mEdgeAmount = iLogItem.ReadFloat();
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get { return base.Descendants; }
        }
    }
}
