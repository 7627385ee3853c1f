using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Overlays
{
    /// <summary>
    /// Describes a scene that draws on top of its child scene.
    /// </summary>
    [SceneInfo("Prisarel", "Overlays", 0.0f)]
    public abstract class AOverlay : AParentScene
    {
        /// <summary>
        /// Draws this scene.
        /// Sealed so all use the same glDrawOverlay method.
        /// </summary>
        /// <see cref="AScene.glDrawScene"/>
        protected sealed override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // The child is updated and drawn first so the overlay appears on top of it.
            mChild.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            // Clears only depth, keeping the child's colour output while stopping its depth values
            // from hiding the overlay.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);

            glDrawOverlay(iFrameIndex, iElapsedTime);
        }

        /// <summary>
        /// Draws this scene given that it's child has been drawn already.
        /// </summary>
        /// <param name="iFrameIndex">The index of the current frame</param>
        /// <param name="iElapsedTime">The number of seconds since the last call to this method</param>
        /// <see cref="glUpdateState(float)" />
        /// <see cref="glDrawScene(int, float)" />
        protected abstract void glDrawOverlay(int iFrameIndex, float iElapsedTime);

        /// <summary>
        /// Gets a value indicating whether this scene is ready for drawing.
        /// Overlays are ready for drawing if their child is.
        /// </summary>
        /// <see cref="AScene.IsReady"/>
        public override bool IsReady
        {
            get
            {
                // mChild.Target is checked for null because an overlay without a child cannot be
                // drawn.
                if (mChild.Target == null)
                    return false;
                return mChild.Target.IsReady;
            }
        }
    }
}
