/*
 * Wraps an AGlTexture so it can be drawn as a scene and bound by other drawables, forwarding size,
 * GL id and binding to it. The wrapped texture comes either from the constructor or later through
 * UnderlyingTexture, and IsReady stays false until one is set. Disposal, finalization and
 * replacement of the texture each report the old texture to TextureLoader through
 * NotifyWrapperExpiry.
 */
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Media.OpenGl;

using Tao.OpenGl;

namespace PrisaZo.Media
{
    public class ATexture : ADrawable, ITexture
    {
        private AGlTexture mWrappedTexture;
        protected bool mDisposed;

        internal ATexture(AGlTexture iWrapped)
        {
            mWrappedTexture = iWrapped;
        }

        internal ATexture()
        {
        }

        ~ATexture()
        {
            Dispose(false);
        }

        public override bool IsReady
        {
            get { return mWrappedTexture != null; }
        }

        [ExposedProperty("Width", "The width in pixels")]
        public int Width
        {
            get { return mWrappedTexture.Width; }
        }

        [ExposedProperty("Height", "The height in pixels")]
        public int Height
        {
            get { return mWrappedTexture.Height; }
        }

        public int GlTextureId
        {
            get { return mWrappedTexture.GlTextureId; }
        }

        public float WidthHeightRatio
        {
            get { return mWrappedTexture.WidthHeightRatio; }
        }

        public virtual void glBindTexture()
        {
            mWrappedTexture.glBindTexture();
        }

        protected override void DisposeActions(bool iDisposing)
        {
            TextureLoader.Singleton.NotifyWrapperExpiry(mWrappedTexture);
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Draws the texture on a quad from 0 to 1 on both axes under the default orthographic
            // projection, then restores the default perspective for later drawing. The white
            // colour leaves texel colours unchanged under GL's default modulate mode.
            glSetDefaultOrtho();

            Gl.glLoadIdentity();
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
            glBindTexture();

            Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(1, 0);
            Gl.glEnd();

            glSetDefaultPerspective();
        }

        internal virtual AGlTexture UnderlyingTexture
        {
            set 
            {
                // The old texture is reported only after the new one is stored. A null old
                // texture, as on the first assignment, is not reported. The drawable's name then
                // follows the new texture.
                AGlTexture replaced = mWrappedTexture;
                mWrappedTexture = value;
                if (replaced != null) TextureLoader.Singleton.NotifyWrapperExpiry(replaced);
                mDrawableName = mWrappedTexture.Name;
            }
        }
    }
}
