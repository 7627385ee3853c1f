using Tao.OpenGl;

using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Audio;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// This is a component that renders to a texture target, and then draws
    /// that target over the top of the screen with a certain transparency.
    /// 
    /// This creates the effect of the picture being blurred with time, and 
    /// updates according to the FPS of the subscene.
    /// </summary>
    abstract class ABlurryScene : ACoreScene
    {
        /// <summary>
        /// Corners of the overlay quad in the 0 to 1 ortho space; subclasses may replace them to
        /// stretch or shrink the trail.
        /// </summary>
        protected float[] mVertexPositions = new float[] { 
                0.0f, 0.0f,
                0.0f, 1.0f,
                1.0f, 1.0f,
                1.0f, 0.0f
            };

        /// <summary>
        /// RGB under 1 fades each copied frame so older images die away; the alpha sets how much of
        /// the new drawing shows through.
        /// </summary>
        protected float[] mTintColour = new []{ 
                0.94f, 0.94f, 0.94f, 0.5f 
            };
             
        // Id of the managed target used for blurring
        private int mLockedTextureId;

        // The last frame index drawn
        private int mLastFrameIndex = 0;

        // Timing value ticked by elapsed time, not the framerate.
        private float mElapsedTimeAcc;

        /// <summary>
        /// Implementation should draw the subscene to the locked texture target.
        /// </summary>
        abstract protected void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime);

        /// <summary>
        /// Initialise this scene
        /// </summary>
        public override void glInit()
        {
            // Cleared at start so the first overlay does not show leftover texture contents.
            mLockedTextureId = RenderManager.Singleton.glLockManagedTextureTarget();
            RenderManager.Singleton.glClearLockedManagedTextureTarget( mLockedTextureId );
        }

        /// <summary>
        /// Destroy this scene
        /// </summary>
        public override void glDestroyActions()
        {
            base.glDestroyActions();

            // Release the managed target
            RenderManager.Singleton.glReleaseManagedTextureTarget( mLockedTextureId );
        }

        /// <summary>
        /// Draws this scene onto the target texture and then prints the target 
        /// texture over the top.
        /// </summary>
        /// <param name="iFrameIndex"></param>
        /// <param name="iElapsedTime"></param>
        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // The subclass draws first, and the faded previous texture is then blended over it.
            glDrawItemsToBlur(iFrameIndex, iElapsedTime);

            // The texture is added as premultiplied over the new drawing; its colour is scaled by
            // the tint, so each overlay darkens it by about 6%.
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE_MINUS_SRC_ALPHA);
            glSetDefaultOrtho();

            Gl.glLoadIdentity();

            RenderManager.Singleton.glBindLockedTarget(
                mLockedTextureId
            );

            Gl.glColor4fv( mTintColour );
            Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0.0f, 0.0f);
                    Gl.glVertex2f( mVertexPositions[0], mVertexPositions[1] );

                Gl.glTexCoord2f(0.0f, 1.0f);
                    Gl.glVertex2f( mVertexPositions[2], mVertexPositions[3] );

                Gl.glTexCoord2f(1.0f, 1.0f);
                    Gl.glVertex2f( mVertexPositions[4], mVertexPositions[5] );

                Gl.glTexCoord2f(1.0f, 0.0f);
                    Gl.glVertex2f( mVertexPositions[6], mVertexPositions[7] ); 
            Gl.glEnd();

            glSetDefaultPerspective();

            // Only counts time once per frame, so drawing this scene twice in one frame does not
            // speed up the blur.
            if (mLastFrameIndex != iFrameIndex)
            {
                mElapsedTimeAcc   += iElapsedTime;
                mLastFrameIndex    = iFrameIndex;

                // Update the blurry texture target (this is the blur speed)
                // 14.28ms
                if( mElapsedTimeAcc > 1.0f / 70.0f)
                {
                    Gl.glCopyTexImage2D(
                                      Gl.GL_TEXTURE_2D,
                                      0,        //level 0
                                      Gl.GL_RGBA,
                                      0, //top left (x)
                                      0, //top left (y)
                                      mRenderer.Target.Width, //full width
                                      mRenderer.Target.Height, //full height
                                      0 //no border
                                    );

                    //reset the elapsed time
                    mElapsedTimeAcc = 0f;
                }
            }

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }    
        
    }
}
