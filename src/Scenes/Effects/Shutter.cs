using System;

using Tao.OpenGl;

using PrisaZo.Audio;
using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects
{
    /// <summary>
    /// A scene that makes its child scene 'snapshot' at a certain time, and 
    /// then this snapshot is displayed. This display style is a 2D abstract rasterised image.
    /// </summary>
    [SceneInfo("Prisarel", "Snapshot", 1)]
    class Shutter : AEffect
    {
        public enum eUpdateMode
        {
            OnBeat, Timed
        }

        // Whether there has been the first grab
        private bool mFirst = true;

        // Value for the update mode
        private eUpdateMode mUpdateMode;

        // Id of the snapshot texture target
        private int mLockedTextureId;

        // Timed gap value
        private float mTimedGap = 1.0f;

        // Elapsed time
        private float mElapsedTime;

        /// <summary>
        /// Initialise
        /// </summary>
        public override void glInit()
        {
            // Each instance locks its own managed target, which glDestroyActions must give back.
            mLockedTextureId = RenderManager.Singleton.glLockManagedTextureTarget();
            RenderManager.Singleton.glClearLockedManagedTextureTarget( 
                mLockedTextureId
            );

            // Forces a grab on the next draw so the screen never shows the cleared target before
            // the first beat or gap.
            mFirst = true;
            
        }

        /// <summary>
        /// Destroy the scene
        /// </summary>
        public override void glDestroyActions()
        {
            base.glDestroyActions();

            // Release the managed target
            RenderManager.Singleton.glReleaseManagedTextureTarget( 
                mLockedTextureId 
            );
        }

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="iElapsedTime"></param>
        protected override void glUpdateState(float iElapsedTime)
        {
            if (mUpdateMode == eUpdateMode.Timed)
            {
                // Time only builds up in timed mode; in beat mode it stays where it was last
                // reset.
                mElapsedTime += iElapsedTime;
            }
        }

        /// <summary>
        /// Draw this scene
        /// </summary>
        /// <param name="iFrame"></param>
        /// <param name="iElapsedTime"></param>
        protected override void glDrawScene(int iFrame, float iElapsedTime)
        {
            Gl.glLoadIdentity();

            // The child draws to the current frame buffer first, so a grab below copies its
            // picture.
            mChild.Target.glUpdateAndDrawScene(iFrame, iElapsedTime);

            // Only take 'snapshot' of the subscenes on a beat
            if ((mUpdateMode == eUpdateMode.OnBeat &&
                mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
                || ((mUpdateMode == eUpdateMode.Timed &&
              	    mElapsedTime > mTimedGap) || mFirst))
            {
                    // The copy goes into whatever texture is bound, so the locked target must be
                    // bound before glCopyTexImage2D.
                    RenderManager.Singleton.glBindLockedTarget(
                        mLockedTextureId
                );

                // Reads the full render target from its origin; the locked texture must accept a
                // target of that size.
                Gl.glCopyTexImage2D(
                    Gl.GL_TEXTURE_2D,
                    0, //level 0
                    Gl.GL_RGBA,
                    0, //top left (x)
                	0, //top left (y)
                    mRenderer.Target.Width, //full width
                	mRenderer.Target.Height, //full height
                	0 //no border
                );

                mFirst = false;  
                // Resetting after any grab, beat or timed, restarts the timed gap from this
                // snapshot.
                mElapsedTime = 0f;              
            }

            // Clear the image for a new drawing
            Gl.glClear(
                Gl.GL_COLOR_BUFFER_BIT | 
                Gl.GL_DEPTH_BUFFER_BIT
            );

            // Clearing wipes the child's live drawing, so only the stored snapshot is shown, drawn
            // from the bound target.
            RenderManager.Singleton.glBindLockedTarget(
                mLockedTextureId
            );

            // A unit-square ortho view lets the quad below cover the whole screen with 0 to 1
            // coordinates.
            glSetDefaultOrtho();

            // Draw the snapshot over the top
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
            Gl.glLoadIdentity();
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);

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

            glSetDefaultPerspective();
            // Restores the usual alpha blending that other scenes expect after the additive pass
            // above.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        /// <summary>
        /// Gets / Sets the Update mode of this scene
        /// </summary>
        [ExposedProperty("Update mode", "")]
        public eUpdateMode Mode
        {
            get { return mUpdateMode; }
            set { mUpdateMode = value; }
        }

        /// <summary>
        /// Gets / Sets the time difference between updates
        /// </summary>
        [ExposedProperty("Timed gap", "The time between updates (in seconds)")]
        public float GapTime
        {
            get { return mTimedGap; }
            set { mTimedGap = value; }
        }

        public override void BuildLogItem( LogLineBuilder iBuilder )
        {
            base.BuildLogItem( iBuilder );
            // The mode is saved by name, so renaming an enum member breaks Enum.Parse on older
            // saved settings.
            iBuilder.AppendString( mUpdateMode.ToString() );
            iBuilder.AppendFloat( mTimedGap );
        }

        public override void FromLogItem( LogLine iLogItem )
        {
            base.FromLogItem( iLogItem );
            mUpdateMode = (eUpdateMode)Enum.Parse( typeof( eUpdateMode ), iLogItem.ReadString() );
            mTimedGap   = iLogItem.ReadFloat();
        }

    }
}
