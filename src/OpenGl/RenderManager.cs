/*
 * Renders one frame per glDrawGraph call. It points the trial controller at the graph root and
 * updates the timing and FPS figures. It then frees the resources of scenes that can no longer be
 * reached, draws every scene another scene needs as a texture into an off-screen target, and draws
 * the root to the output target. Off-screen targets come from a pool: mManagedTargets holds every
 * one created and mAvailManagedTargets the free ones. A target is lent either to a dependency
 * scene for the length of the frame or to a caller under an integer id. Work from other threads is
 * queued and run after the frame while the render lock is held, and between-frames work runs at
 * once on the caller's thread when no frame is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using System.Diagnostics;
using PrisaZo.Scenes;
using PrisaZo.Audio;
using PrisaZo.Media;
using PrisaZo.Utils;
using PrisaZo.Scenes.Controllers;

namespace PrisaZo.OpenGl
{
    public class RenderManager /* Singleton : Fires Scene */
    {
        #region Data Members

        /* Workunit Delegates */
        public delegate void BetweenFramesWorkUnit();
        internal delegate void GlWorkUnit();


        /* Singleton Object */
        private static RenderManager mInstance;

        /* Render Management Data */
        private SimpleLock mRenderLock = new SimpleLock();
        /// <summary>
        /// These two queues run in parallel: the arguments at each position belong to the delegate
        /// at the same position, so both are always enqueued and dequeued together under a lock on
        /// mGlWorkQueue.
        /// </summary>
        private Queue<Delegate> mGlWorkQueue = new Queue<Delegate>();
        private Queue<object[]> mGlWorkArgs = new Queue<object[]>();

        /* BetweenFramesWork Unit Queue */
        private Queue<Delegate> mWorkQueue = new Queue<Delegate>();
        /// <summary>
        /// Parallel delegate and argument queues for between-frames work, guarded by a lock on
        /// mWorkQueue.
        /// </summary>
        private Queue<object[]> mWorkArgs = new Queue<object[]>();
        
        /* Scene Management */
        private int mFrameId;
        /// <summary>
        /// Seconds since the stopwatch started, as of the latest frame; mElapsedTime is the gap
        /// since the frame before it.
        /// </summary>
        private double mTime;
        private double mElapsedTime;

        /// <summary>
        /// The frame counter restarts each time the FPS figure is refreshed, about once a second.
        /// </summary>
        private int mFramesSinceLastFpsUpdate = 0;
        private double mTimeOfLastFpsUpdate = 0;
        private int mFps = 0;

        private Stopwatch mTimer = new Stopwatch();
        /// <summary>
        /// Scenes that have registered themselves as holding GL resources; each frame, any that are
        /// no longer reachable from the graph are destroyed.
        /// </summary>
        private List<ADrawable> mInitialisedScenes = new List<ADrawable>();
        private List<ADrawable> mActiveScenes = new List<ADrawable>();
        /// <summary>
        /// The root actually drawn each frame; its Child is pointed at the root of the graph passed
        /// to glDrawGraph.
        /// </summary>
        private static TrialController mTrial = new TrialController();

        /* Texture Managment */
        private List<GlTextureTarget> mManagedTargets = new List<GlTextureTarget>();
        /// <summary>
        /// Free targets are taken from and returned to the front, so the most recently released
        /// target is reused first.
        /// </summary>
        private List<GlTextureTarget> mAvailManagedTargets = new List<GlTextureTarget>();
        private Dictionary<int, GlTextureTarget> mLockedTargets = new Dictionary<int, GlTextureTarget>();
        /// <summary>
        /// Targets holding the current frame's image of each dependency scene; they go back to the
        /// pool once no scene still needs them.
        /// </summary>
        private Dictionary<ADrawable, GlTextureTarget> mDependencyLockedTargets = new Dictionary<ADrawable, GlTextureTarget>();
        /// <summary>
        /// Per dependency scene, the number of references still waiting to consume its image this
        /// frame.
        /// </summary>
        private Dictionary<ADrawable, int> mRemainingDependencies = new Dictionary<ADrawable, int>();


        /// <summary>
        /// The next candidate id for glLockManagedTextureTarget; it only ever counts up.
        /// </summary>
        private int mLockedTextureId = 0;

        /// <summary>
        /// The output target of the latest frame; its size is used for new texture targets and its
        /// aspect ratio for the default perspective.
        /// </summary>
        private ARenderTarget mTarget;
        #endregion

        #region Interface

        private RenderManager()
        {
            mTimer.Start();
        }
        public int FrameIndex
        {
            get { return mFrameId; }
        }

        public static RenderManager Singleton
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new RenderManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Runs under the render lock so between-frames work cannot interleave with drawing. The
        /// order is: update scene bookkeeping, render dependencies, draw the root, free
        /// dependencies, then drain the GL work queue and the between-frames work queue.
        /// </summary>
        public void glDrawGraph(ARenderTarget iTarget, Graph iGraph)
        {
            mTrial.Child.SetTarget(iGraph.Root.Target);
            ADrawable renderTarget = mTrial;

            mTarget = iTarget;

            /* Update times */
            double currentTime = mTimer.ElapsedMilliseconds / 1000.0;
            // mTime starts at 0, so the first frame's elapsed time is the whole time since
            // construction, unless the Time setter has changed it.
            mElapsedTime = currentTime - mTime;
            mTime = currentTime;            
            
            mFrameId++;
            OpenAlCapture.Singleton.UpdateBuffer(mFrameId);

            mFramesSinceLastFpsUpdate++;
            // For example, if 1.02 s have passed since the last refresh and 61 frames were drawn,
            // mFps becomes 61.
            if (mTime - mTimeOfLastFpsUpdate > 1.0)
            {
                mTimeOfLastFpsUpdate = mTime;
                mFps = mFramesSinceLastFpsUpdate;
                mFramesSinceLastFpsUpdate = 0;
                
            }

            // Held until the work queues have been drained, so ScheduleWorkOrthogonalGlThread runs
            // its work inline only between frames.
            mRenderLock.Lock();
            // When the trial is not ready no scene is drawn, but the queued work below still runs.
            if (renderTarget != null && renderTarget.IsReady)
            {                
                mActiveScenes = new List<ADrawable>();
                DiscoverActiveScenes(renderTarget);
                // Needs the fresh active list built just above; initialised scenes missing from it
                // are destroyed here.
                UpdateInitialisedScenes();

                /* Resolve graph requirements */
                mRemainingDependencies.Clear();
                CreateDependencies(renderTarget);                
                glSatisfyDependencies(renderTarget);

                
                // The output target is bound only now, since rendering the dependencies bound
                // their own texture targets.
                iTarget.glSetAsTarget();
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                Gl.glLoadIdentity();

                /* Update and Draw Scene */
                renderTarget.glUpdateAndDrawScene(mFrameId, (float)mElapsedTime);

                /* Free up resources*/
                glFreeDependencies(renderTarget);
                if (mDependencyLockedTargets.Count > 0)
                {
                    Console.WriteLine("OH DEAR");
                }
            }            

            /* Execute OpenGL Context work:  Generally tied to resize events */
            lock (mGlWorkQueue)
            {
                /* No Locals */
                while (mGlWorkQueue.Count > 0)
                {
                    mGlWorkQueue.Dequeue().DynamicInvoke(mGlWorkArgs.Dequeue());
                }
            }

            /* Execute other work :  Reloading scenes etc... */
            lock (mWorkQueue)
            {
                /* No Locals */
                while (mWorkQueue.Count > 0)
                {
                    mWorkQueue.Dequeue().DynamicInvoke(mWorkArgs.Dequeue());
                }
            }

            mRenderLock.Release();
            UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(TextureLoader.Singleton.HandleEvents), true);
        }

        #region Dependency Resolving Code
        /// <summary>
        /// Counts one reference for each time a scene appears as a texture requirement. It recurses
        /// only the first time a scene is seen, so a shared scene's own requirements are counted
        /// once. For example, if A and B both require C, C's count is 2, and C's children are
        /// counted once.
        /// </summary>
        private void CreateDependencies(ADrawable iScene)
        {
            Set<SceneRef> children = iScene.RequiredTexScenes;
            if (children != null)
            {
                foreach (SceneRef child in children)
                {
                    if (child.Target != null)
                    { 
                        ADrawable scene = child.Target;
                        if (scene is ATexture)
                        {
                            continue;
                        }
                        if (mRemainingDependencies.ContainsKey(scene))
                        {
                            mRemainingDependencies[scene]++;
                        }
                        else
                        {
                            mRemainingDependencies[scene] = 1;
                            CreateDependencies(scene);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A scene that already holds a target has been drawn this frame and is reused. Otherwise
        /// its own requirements are rendered first and freed only after it has drawn with them.
        /// </summary>
        private void glSatisfyAndRenderSceneToTarget(ADrawable iScene)
        {
            if (mDependencyLockedTargets.ContainsKey(iScene))
            {
                return;
            }
            glSatisfyDependencies(iScene);
            glRenderSceneToTarget(iScene);
            glFreeDependencies(iScene);
        }

        private void glSatisfyDependencies(ADrawable iScene)
        {
            Set<SceneRef> children = iScene.RequiredTexScenes;
            if (children != null)
            {
                foreach (SceneRef child in children)
                {
                    if (child.Target != null && !(child.Target is ATexture))
                    {
                        /* A previously satisfied children may have dependencies */
                        glSatisfyAndRenderSceneToTarget(child.Target);
                    }
                }
            }
        }

        /// <summary>
        /// Decrements each required scene's count. When a count reaches 0 the scene's target goes
        /// back to the front of the free pool. This relies on the counts from CreateDependencies
        /// and on every counted scene having been rendered.
        /// </summary>
        private void glFreeDependencies(ADrawable iScene)
        {
            Set<SceneRef> children = iScene.RequiredTexScenes;
            
            if (children != null)
            {
                foreach (SceneRef child in children)
                {
                    if (child.Target != null)
                    {
                        ADrawable scene = child.Target;
                        if (scene is ATexture)
                        {
                            continue;
                        }
                        if(--mRemainingDependencies[scene] == 0)
                        {
                            mAvailManagedTargets.Insert(0, mDependencyLockedTargets[scene]);
                            mDependencyLockedTargets.Remove(scene);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a pooled target, or creates one at the output size, and records it as this scene's
        /// image before drawing so that later consumers can bind it.
        /// </summary>
        private void glRenderSceneToTarget(ADrawable iScene)
        {
            GlTextureTarget target = null;
            if (mAvailManagedTargets.Count > 0)
            {
                target = mAvailManagedTargets[0];
                mAvailManagedTargets.RemoveAt(0);
            }
            else 
            {
                target = GlTextureTarget.glCreateTextureTarget(mTarget.Width, mTarget.Height);
                mManagedTargets.Add(target);
            }
            mDependencyLockedTargets.Add(iScene, target);

            target.glSetAsTarget();
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();

            iScene.glUpdateAndDrawScene(mFrameId, (float)mElapsedTime);

            /* So scenes don't accidently halt the transform pipeline */
            glSetDefaultOrtho();
            Gl.glLoadIdentity();
            Gl.glColor4f(0f, 0f, 0f, 1f);
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glBegin(Gl.GL_QUADS);
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);

                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);

                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            }
            Gl.glEnd();            
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            glSetDefaultPerspective();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }
        #endregion

        #region Export
        /// <summary>
        /// 45 degree vertical field of view, the output's aspect ratio, and a near and far range of
        /// 0.5 to 1000. It leaves modelview as the current matrix.
        /// </summary>
        public void glSetDefaultPerspective()
        {
            // Setup perspective rendering
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            Glu.gluPerspective(45, mTarget.WidthHeightRatio, 0.5f, 1000.0f);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }
        /// <summary>
        /// Maps 0 to 1 on both axes onto the viewport, so a unit quad covers the whole target.
        /// </summary>
        public void glSetDefaultOrtho()
        {
            // Setup orthographic rendering
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            Glu.gluOrtho2D(0.0, 1.0, 0.0, 1.0);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }
        /// <summary>
        /// Destroys every pooled target and makes new ones at the current output size. Locked
        /// targets are recreated under the same ids, so existing ids stay valid but their contents
        /// are lost. The size is taken from the target of the latest glDrawGraph.
        /// </summary>
        public void glResize()
        {
            /* Destroy managed targets */
            for (int i = 0; i < mManagedTargets.Count; i++)
            {
                mManagedTargets[i].glDestroyActions();
            }
            mAvailManagedTargets.Clear();
            mManagedTargets.Clear();

            /* Destroy and recreate locked targets at the right size */
            IEnumerator<KeyValuePair<int, GlTextureTarget>> locked = mLockedTargets.GetEnumerator();
            Dictionary<int, GlTextureTarget> newTargets = new Dictionary<int, GlTextureTarget>();
            while (locked.MoveNext())
            {
                GlTextureTarget newTarget = GlTextureTarget.glCreateTextureTarget(mTarget.Width, mTarget.Height);
                newTargets[locked.Current.Key] = newTarget;
                mManagedTargets.Add(newTarget);
            }
            mLockedTargets = newTargets;

            /* Notify scenes of resize */
            foreach (ADrawable scene in mInitialisedScenes)
            {
                scene.glResize(mTarget.Width, mTarget.Height);
            }
        }
        public void glClose()
        {
            foreach (ADrawable iScene in mInitialisedScenes)
            {

                iScene.glDestroyActions();
            }
            mInitialisedScenes.Clear();
            TextureLoader.Singleton.glDestroyAllTextures();
        }
        /// <summary>
        /// The next frame's elapsed time is measured from this value instead of from the previous
        /// frame.
        /// </summary>
        public double Time
        {
            set { mTime = value; }
        }
        public float Fps
        {
            get { return mFps; }
        }
        internal int NumberOfManagedTargets
        {
            get { return mManagedTargets.Count; }
        }
        /// <summary>
        /// A texture scene is its own texture. Any other scene has one only while it holds a target
        /// during the current frame; otherwise the result is null.
        /// </summary>
        public ITexture glGetCurrentFrameSceneTexture(ADrawable iScene)
        {
            if (iScene is ATexture)
            {
                return (ATexture)iScene;
            }

            if (mDependencyLockedTargets.ContainsKey(iScene))
            {
                return mDependencyLockedTargets[iScene];
            }
            
            return null;
        }
        /// <summary>
        /// Returns false when nothing was bound, that is, for a non-texture scene with no image
        /// this frame.
        /// </summary>
        public bool glBindSceneTexture(ADrawable iScene)
        {
            if (iScene is ATexture)
            {
                ((ATexture)iScene).glBindTexture();
                return true;
            }            
            if (mDependencyLockedTargets.ContainsKey(iScene))
            {
                mDependencyLockedTargets[iScene].glBindTexture();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The index is a position in mManagedTargets, not an id from glLockManagedTextureTarget.
        /// </summary>
        internal void glBindManagedTextureById(int iTextureIndex)
        {
            mManagedTargets[iTextureIndex].glBindTexture();
        }

        /// <summary>
        /// The id is the first value from the counter upward that no current lock holds. For
        /// example, with ids 2 and 3 held and the counter at 2, the result is 4 and the counter
        /// moves to 5.
        /// </summary>
        public int glLockManagedTextureTarget()
        {
            GlTextureTarget target = null;
            if (mAvailManagedTargets.Count > 0)
            {
                target = mAvailManagedTargets[0];
                mAvailManagedTargets.RemoveAt(0);
            }
            else
            {
                target = GlTextureTarget.glCreateTextureTarget(mTarget.Width, mTarget.Height);
                mManagedTargets.Add(target);
            }

            int ret = mLockedTextureId++;
            while (mLockedTargets.ContainsKey(ret))
            {
                ret = mLockedTextureId++;
            }
            Console.WriteLine("LOCKED\t" + target);
            mLockedTargets.Add(ret, target); 
            return ret;
        }
        /// <summary>
        /// Like the other id-based methods, an unknown id makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public void glClearLockedManagedTextureTarget(int iId)
        {
            mLockedTargets[iId].glClear();
        }
        /// <summary>
        /// The target goes to the front of the free pool. The id is not handed out again unless the
        /// counter reaches it.
        /// </summary>
        public void glReleaseManagedTextureTarget(int iId)
        {
            mAvailManagedTargets.Insert(0, mLockedTargets[iId]);
            mLockedTargets.Remove(iId);
        }
        public void glBindLockedTarget(int iId)
        {
            mLockedTargets[iId].glBindTexture();
        }
        public void glSetLockedTextureAsTarget(int iId)
        {
            mLockedTargets[iId].glSetAsTarget();
        }

        #endregion

        #region Internal

        /* For ADrawable creation / loading only */
        internal void RegisterInitialisedScene(ADrawable iScene)
        {
            // Registering the same scene again has no effect, so it is destroyed at most once when
            // it drops out of the graph.
            if (!mInitialisedScenes.Contains(iScene))
            {
                mInitialisedScenes.Add(iScene);
            }
        }

        /* 
         * Place work in the specified queue.  Invoked from a thread OTHER than the OpenGL one.  
         * Avoids gl race conditions :  OpenGL is not thread safe.
         * */
        internal void ScheduleWorkInGlThread(Delegate iUnit, object[] iParams)
        {
            // The work runs at the end of the next glDrawGraph, whether or not a scene was drawn
            // that frame.
            lock (mGlWorkQueue)
            {
                mGlWorkQueue.Enqueue(iUnit);
                mGlWorkArgs.Enqueue(iParams);
            }
        }

        /// <summary>
        /// Tries the render lock without waiting. If it gets the lock, it first runs any work
        /// already queued, so order is kept, then runs this unit on the calling thread and releases
        /// the lock. If a frame holds the lock, the unit waits in the queue until that frame drains
        /// it.
        /// </summary>
        internal void ScheduleWorkOrthogonalGlThread(Delegate iUnit, params object[] iParams)
        {
            bool acquiredLock = mRenderLock.LockIfAvailable();
            if (acquiredLock)
            {
                /* Can do it now, execute between frames and release it */
                lock (mWorkQueue)
                {
                    /* No Locals */
                    while (mWorkQueue.Count > 0)
                    {
                        
                        mWorkQueue.Dequeue().DynamicInvoke(mWorkArgs.Dequeue());
                    }
                }
                iUnit.DynamicInvoke(iParams);
                mRenderLock.Release();
            }
            else
            {
                /* There is a render in process just queue it */
                lock (mWorkQueue)
                {
                    mWorkQueue.Enqueue(iUnit);
                    mWorkArgs.Enqueue(iParams);
                }
            }
        }

        /// <summary>
        /// The same for work that takes no arguments, so callers can hand over a method group.
        /// </summary>
        internal void ScheduleWorkOrthogonalGlThread(BetweenFramesWorkUnit iUnit)
        {
            // Casting to Delegate selects the general overload, with an empty argument array.
            ScheduleWorkOrthogonalGlThread((Delegate)iUnit);
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Walks Descendants depth first; a scene reachable by two paths is added once per path.
        /// </summary>
        private void DiscoverActiveScenes(ADrawable iScene)
        {
            mActiveScenes.Add(iScene);
            Set<SceneRef> children = iScene.Descendants;
            if (children != null)
            {
                foreach (SceneRef child in children)
                {
                    if (child.Target != null)
                    {
                        DiscoverActiveScenes(child.Target);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list instead of removing items, since removing from mInitialisedScenes
        /// while enumerating it would throw.
        /// </summary>
        private void UpdateInitialisedScenes()
        {
            /* Check the scene against the list of active scene.  If it's not active despose of resources */

            List<ADrawable> renewedInitialisedScenes = new List<ADrawable>();   /* Note that we don't reuse the list to avoid invalidation issues */

            foreach (ADrawable scene in mInitialisedScenes)
            {
                if (!mActiveScenes.Contains(scene))
                {
                    scene.glDestroyActions();
                }
                else
                {
                    renewedInitialisedScenes.Add(scene);
                }
            }
            mInitialisedScenes = renewedInitialisedScenes;
        }
        #endregion
        #endregion

        #region Attributes
        public ARenderTarget Target
        {
            get { return mTarget; }
        }
        #endregion
    }
}
