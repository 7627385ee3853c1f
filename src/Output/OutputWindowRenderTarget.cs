/*
 * Renders to the output window: binding framebuffer 0 sends drawing to the window's default
 * framebuffer rather than an offscreen one. SetSize updates the stored size and aspect ratio.
 */
using PrisaZo.OpenGl;
using Tao.OpenGl;

namespace PrisaZo.Output
{
    public class OutputWindowRenderTarget : ARenderTarget
    {
        public OutputWindowRenderTarget(int iWidth, int iHeight) : base(iWidth, iHeight) { }

        public override void glSetAsTarget()
        {
            Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, 0);
            glSetDefaultViewport();
        }

        public void SetSize(int iWidth, int iHeight)
        {
            mWidth = iWidth;
            mHeight = iHeight;
            // The float cast avoids integer division, so 1280 by 720 gives 1.777… rather than 1.
            mWidthHeightRatio = mWidth / (float)mHeight;
        }
    }
}
