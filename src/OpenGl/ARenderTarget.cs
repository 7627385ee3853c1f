/*
 * Base for render targets that keeps a fixed pixel size and its aspect ratio. Subclasses bind
 * themselves in glSetAsTarget, and glSetDefaultViewport maps the viewport to the whole target.
 */
using Tao.OpenGl;
namespace PrisaZo.OpenGl
{
    public abstract class ARenderTarget
    {
        #region Attributes

        protected int mWidth;
        protected int mHeight;
        protected float mWidthHeightRatio;

        #endregion

        public abstract void glSetAsTarget();
            
        public ARenderTarget(int iWidth, int iHeight)
        {
            mHeight = iHeight;
            mWidth = iWidth;
            // The float cast avoids integer division: 800 by 600 gives about 1.333 rather than 1.
            // A zero height yields infinity or NaN.
            mWidthHeightRatio = mWidth / (float)mHeight;
        }

        #region Properties

        public int Width{ get { return mWidth; }}
        public int Height { get { return mHeight; } }
        public float WidthHeightRatio { get { return mWidthHeightRatio; } }

        #endregion

        public void glSetDefaultViewport()
        {
            Gl.glViewport(0, 0, mWidth, mHeight);
        }
    }
}
