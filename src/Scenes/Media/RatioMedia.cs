/*
 * Draws the child scene's current frame texture as one textured quad in the default orthographic
 * space, where the stretch quad spans 0 to 1 on both axes, and then returns to the default
 * perspective. The fill mode either stretches the texture to the whole target or keeps its aspect
 * by shrinking one axis. The mode is saved and restored by its enum name.
 */
using System;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Media;
using PrisaZo.Utils;
using Tao.OpenGl;
using PrisaZo.OpenGl;

namespace PrisaZo.Scenes.Media
{
    [SceneInfo("Prisarel", "Viewer", 1.0f)]
    class RatioMedia : AMediaParent
    {
        #region Enumerations

        public enum eFillMode
        {
            Stretch, Fit, HorizontalFit, VerticalFit
        }

        #endregion

        #region Members

        eFillMode mFillMode = eFillMode.Fit;

        #endregion

        #region Public methods

        #endregion

        #region Private methods

        protected sealed override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            glSetDefaultOrtho();
            
            ITexture lTextureGl = mRenderer.glGetCurrentFrameSceneTexture(mChild.Target);
            lTextureGl.glBindTexture();

            // White colour so the bound texture is drawn untinted.
            Gl.glColor4f(1f, 1f, 1f, 1f);

            Gl.glBegin(Gl.GL_QUADS);
            if (mFillMode == eFillMode.Stretch)
            {
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(1, 0);
            }
            else if (mFillMode == eFillMode.HorizontalFit || (mFillMode == eFillMode.Fit && lTextureGl.WidthHeightRatio / mRenderer.Target.WidthHeightRatio >= 1.0f))
            {
                // Keeps the full texture width and scales the height by target ratio over texture
                // ratio. For example, a 2:1 texture on a 16:9 target gives 1/2 × 1.778 = 0.889 and
                // an offset of -0.056, so the quad spans y 0.056 to 0.944. With HorizontalFit and
                // a narrower texture the height exceeds 1, and the top and bottom fall off screen.
                float lCorrectedHeight = 1f / lTextureGl.WidthHeightRatio * mRenderer.Target.WidthHeightRatio;
                float lOffset = (lCorrectedHeight - 1f) / 2f;

                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(0, -lOffset);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(0, 1 + lOffset);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(1, 1 + lOffset);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(1, -lOffset);
            }
            
            else if (mFillMode == eFillMode.VerticalFit || (mFillMode == eFillMode.Fit && lTextureGl.WidthHeightRatio / mRenderer.Target.WidthHeightRatio <= 1.0f))
            {
                // Mirrors the branch above for width. For example, a square texture on a 16:9
                // target gives 1 / 1.778 = 0.5625 and an offset of -0.219, so x spans 0.219 to
                // 0.781. In Fit mode an equal ratio never reaches here, since the branch above
                // already takes >= 1.
                float lCorrectedWidth = lTextureGl.WidthHeightRatio / mRenderer.Target.WidthHeightRatio;
                float lOffset = (lCorrectedWidth - 1f) / 2f;

                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(-lOffset, 0);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(-lOffset, 1);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(1 + lOffset, 1);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(1 + lOffset, 0);
            }
            Gl.glEnd();
            glSetDefaultPerspective();
        }

        #endregion

        #region Public properties

        [ExposedProperty("Fill type", "")]
        public eFillMode Mode
        {
            get { return mFillMode; }
            set { mFillMode = value; }
        }
        #endregion

        #region Logging / Serialisation

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mFillMode.ToString());
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Enum.Parse throws on a name that is not an eFillMode member.
            mFillMode = (eFillMode)Enum.Parse(typeof(eFillMode), iLogItem.ReadString());
        }

        #endregion
    }
}
