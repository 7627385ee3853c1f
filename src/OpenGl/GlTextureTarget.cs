using System;
using Tao.OpenGl;
using Tao.FreeGlut;
namespace PrisaZo.OpenGl
{
    internal class GlTextureTarget : ARenderTarget, ITexture
    {
        #region Attributes
        private int mFb;
        private int mTex;
        private int mDepth;
        #endregion

        private GlTextureTarget(int iWidth, int iHeight, int iFb, int iTex, int iDb)
            : base(iWidth, iHeight)
        {
            mFb = iFb;
            mDepth = iDb;
            mTex = iTex;
        }

        /// <summary>
        /// Leaves the new framebuffer, texture and renderbuffer bound when it returns, so callers
        /// drawing to screen must rebind afterwards.
        /// </summary>
        public static GlTextureTarget glCreateTextureTarget(int iWidth, int iHeight)
        {

            int[] fb = new int[1];
            Gl.glGenFramebuffersEXT(1, fb);					
            Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, fb[0]);
            int[] tx = new int[1];
            Gl.glGenTextures(1, tx);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, tx[0]);
            //store the texture data for the texture object
            Gl.glTexImage2D
            (
                Gl.GL_TEXTURE_2D, //texture target
                0, //LOD number, leave it at 0
                Gl.GL_RGBA8,//internal format
                iWidth, iHeight, //size of image
                0, //border
                Gl.GL_RGBA, //format of pixel data being passed in
                Gl.GL_UNSIGNED_BYTE, //data type of pixel data being passed in on the image param
                IntPtr.Zero //RGBA array
            );
            //set up filters necessary for display
            Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            int[] db = new int[1];
            Gl.glGenRenderbuffersEXT(1, db);
            Gl.glBindRenderbufferEXT(Gl.GL_RENDERBUFFER_EXT, db[0]);
            // The depth buffer must match the colour texture size or the framebuffer is
            // incomplete.
            Gl.glRenderbufferStorageEXT(Gl.GL_RENDERBUFFER_EXT, Gl.GL_DEPTH_COMPONENT, iWidth, iHeight);
            Gl.glFramebufferTexture2DEXT
            (
                Gl.GL_FRAMEBUFFER_EXT,//target
                Gl.GL_COLOR_ATTACHMENT0_EXT,//attachment
                Gl.GL_TEXTURE_2D,//texture target, the first parameter of glBindTexture
                tx[0],//gl texture name to attach
                0//texture level, leave at 0
            );
            Gl.glFramebufferRenderbufferEXT
            (
                Gl.GL_FRAMEBUFFER_EXT,
                Gl.GL_DEPTH_ATTACHMENT_EXT,
                Gl.GL_RENDERBUFFER_EXT,
                db[0]
            );

            // The status is only printed, never checked, so an incomplete framebuffer is still
            // returned.
            int temp = Gl.glCheckFramebufferStatusEXT(Gl.GL_FRAMEBUFFER_EXT);

            Console.WriteLine("STATUS\t" + temp);
            GlTextureTarget glte = new GlTextureTarget(iWidth, iHeight, fb[0], tx[0], db[0]);

            return glte;
        }

        /// <summary>
        /// Must run with the owning GL context current; the object keeps its ids afterwards, so it
        /// must not be used again.
        /// </summary>
        public void glDestroyActions()
        {
            Gl.glDeleteFramebuffersEXT(1, new int[] { mFb });
            Gl.glDeleteRenderbuffersEXT(1, new int[] { mDepth });
            Gl.glDeleteTextures(1, new int[] { mTex });
        }

        //reallocates the texture's storage at the target's size
        public void glClear()
        {
            // Rebinding here changes the current texture binding for any caller that relies on it.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, mTex);
            // Passing no data discards the previous contents instead of clearing them to a colour.
            Gl.glTexImage2D
            (
                Gl.GL_TEXTURE_2D, //texture target
                0, //LOD number, leave it at 0
                Gl.GL_RGBA8,//internal format
                Width, Height, //size of image
                0, //border
                Gl.GL_RGBA, //format of pixel data being passed in
                Gl.GL_UNSIGNED_BYTE, //data type of pixel data being passed in on the image param
                IntPtr.Zero //RGBA array
            );
        }


        #region Properties
        public int GlTextureId { get { return mTex; } }
        #endregion

        /// <summary>
        /// Rendering goes into the texture until another framebuffer is bound; the viewport is
        /// reset to this target's size.
        /// </summary>
        public override void glSetAsTarget()
        {
            Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, mFb);
            glSetDefaultViewport();
        }

        public void glBindTexture()
        {
           Gl.glBindTexture(Gl.GL_TEXTURE_2D, mTex);
        }
    }
}
