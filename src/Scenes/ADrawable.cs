/*
 * Serves as the base for every scene: it counts the active links coming into a scene, lazily sets
 * up graphics state on the first draw, and runs the per-frame update and draw. The caller drives
 * each frame through glUpdateAndDrawScene, which runs glInit once, then glUpdateState at most once
 * per frame index, then the subclass's glDrawScene. AddInLink, RemoveInLink and PropagateActive
 * keep an active-link count that is pushed down through the Descendants graph and raises
 * ActiveStateChange when the count crosses zero. Dispose, the finalizer and DisposeActions share
 * one guard flag so cleanup runs once. BuildLogItem and FromLogItem write and read the editor
 * position and name in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Audio;
using PrisaZo.Utils;

namespace PrisaZo.Scenes
{
    /// <summary>
    /// Provides a base implementation for a basic drawable item which is the super-class of all scenes.
    /// </summary>
    [SceneInfo("Prisarel", "Drawable", 0f, false)]
    public abstract class ADrawable : IDisposable, IParentNode
    {
        /// <summary>
        /// Defines actives state changes.
        /// </summary>
        public enum ActiveChange
        {
            /// <summary>
            /// Increments the state by one.
            /// </summary>
            Increment,
            /// <summary>
            /// Decrements the state by one.
            /// </summary>
            Decrement
        }
        /// <summary>
        /// Signature for active-state notifications: iSender is the scene whose count crossed zero,
        /// and iValue is true when it became active and false when it went inactive.
        /// </summary>
        internal delegate void StateChange(ADrawable iSender, bool iValue);

        // stores the active links heading into this scene
        protected List<SceneRef> mInLinks = new List<SceneRef>();

        // stores the assigned drawable name
        protected string mDrawableName = "Unknown";
        // represents the runtime name of the scene
        private string mRuntimeName = "Unknown";

        // stored render manager instance
        protected RenderManager mRenderer = RenderManager.Singleton;
        // stored audio manager instance
        protected OpenAlCapture mAudio = OpenAlCapture.Singleton;

        // protected random generator
        protected Random mRandom = new Random();

        // stored unique identifier
        private int mUid;
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>The uid.</value>
        internal int Uid
        {
            get { return mUid; }
            set { mUid = value; }
        }

        // represents the active change handler
        private StateChange mActiveStateChange;
        /// <summary>
        /// A change in the eligibility of this scene to draw any visual information.
        /// </summary>
        internal event StateChange ActiveStateChange
        {
            // Because this is an instance member marked Synchronized, adding and removing handlers
            // locks on this scene object, so concurrent subscriptions do not lose each other's
            // delegates.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { mActiveStateChange += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mActiveStateChange -= value; }
        }
        // represents the number of currently active in-links
        private int mActiveInLinks = 0;
        /// <summary>
        /// Gets whether the scene is currently active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        { 
            // Derived from the in-link counter rather than stored. For example, two active
            // in-links give a count of 2, so the scene is active; after both are decremented the
            // count is 0 and it is not.
            get { return mActiveInLinks > 0; }
        }

        // stores the X co-ordinate of this scene within the visual editor display
        private float mX;
        /// <summary>
        /// Gets or sets the stored X co-ordinate of this scene within the visual editor display.
        /// </summary>
        /// <value>The x value.</value>
        public float X
        {
            get { return mX; }
            set { mX = value; }
        }

        // stores the Y co-ordinate of this scene within the visual editor display
        private float mY;
        /// <summary>
        /// Gets or sets the stored Y co-ordinate of this scene within the visual editor display.
        /// </summary>
        /// <value>The y value.</value>
        public float Y
        {
            get { return mY; }
            set { mY = value; }
        }

        /// <summary>
        /// Gets or sets the drawable name of this scene.
        /// </summary>
        /// <value>The drawable name.</value>
        public string DrawableName
        {
            get { return mDrawableName; }
            set { mDrawableName = value; }
        }

        // stores whether this drawable has been initialised
        protected bool mInitialised = false;

        // stores the frame index this drawable was last draw on
        // this is used to make sure no state changes happen twice per frame
        private int mLastFrameIndex;

        /// <summary>
        /// Initalises this instance.
        /// </summary>
        public ADrawable()
        {
            // Looks up the attribute on the concrete runtime type with inheritance turned off. A
            // subclass without its own SceneInfo attribute therefore keeps the name "Unknown"; it
            // does not pick up the attribute declared on ADrawable.
            object[] lAttribs = GetType().GetCustomAttributes(typeof(SceneInfoAttribute), false);
            if (lAttribs.Length > 0)
            {
                SceneInfoAttribute lAttrib = (SceneInfoAttribute)lAttribs[0];
                mDrawableName = lAttrib.FriendlyName;
                // The runtime name starts equal to the friendly name.
                mRuntimeName = mDrawableName;
            }
        }

        // represents that this instance has instigated disposal
        private bool mDisposed = false;

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="ADrawable"/> is reclaimed by garbage collection.
        /// </summary>
        ~ADrawable()
        {
            // This only runs when Dispose was never called, because Dispose suppresses
            // finalization. It passes false so DisposeActions knows it is on the finalizer thread
            // and should not touch managed objects. At shutdown Mono may have closed the console
            // before this runs, and writing to it then throws.
            if (!Environment.HasShutdownStarted)
                Console.WriteLine("Warning :\tScene Finalizer Called\t" + ToString());
            Dispose(false);
        }

        /// <summary>
        /// OpenGL initalisation interface.
        /// </summary>
        public virtual void glInit()
        {
        }

        /// <summary>
        /// Provides a hook for any routines required once this scene is destroyed.
        /// </summary>
        public virtual void glDestroyActions()
        {
            // Clearing the flag makes the next glUpdateAndDrawScene call glInit again and register
            // the scene with the renderer again. Overrides that skip the base call keep the scene
            // marked as initialised.
            mInitialised = false;
        }

        /// <summary>
        /// Notifies OpenGL that there has been a change in the effective size of the output window.
        /// </summary>
        /// <param name="iWindowWidth">Width of the window.</param>
        /// <param name="iWindowHeight">Height of the window.</param>
        public virtual void glResize(int iWindowWidth, int iWindowHeight)
        { }

        /// <summary>
        /// Performs state modification elements of drawing this scene.
        /// </summary>
        /// <param name="iElapsedTime">Time elapsed in seconds since last render.</param>
        protected virtual void glUpdateState(float iElapsedTime)
        {
        }

        /// <summary>
        /// OpenGL drawing interface.
        /// </summary>
        /// <param name="iFrameIndex">Index of the frame currently being drawn.</param>
        /// <param name="iElapsedTime">Time elapsed in seconds since last render.</param>
        protected abstract void glDrawScene(int iFrameIndex, float iElapsedTime);
        
        /// <summary>
        /// Adds an active in link to this drawable.
        /// </summary>
        /// <param name="iRef">The scene reference linking to this scene.</param>
        public void AddInLink(SceneRef iRef)
        {
            mInLinks.Add(iRef);
            // Pairs with RemoveInLink. An active reference adds one to the count here and takes
            // one away there, and each change is also pushed on to the descendants.
            if (iRef.IsActive)
                PropagateActive(ActiveChange.Increment);
        }

        /// <summary>
        /// Removes an in link to this drawable.
        /// </summary>
        /// <param name="iRef">The reference to remove.</param>
        public void RemoveInLink(SceneRef iRef)
        {
            mInLinks.Remove(iRef);
            if (iRef.IsActive)
                PropagateActive(ActiveChange.Decrement);
        }

        /// <summary>
        /// Clears all incoming links.
        /// </summary>
        public void ClearInLinks()
        {
            // Loops over a copy so that mInLinks can change while each reference is retargeted
            // without breaking the enumeration of the live list.
            List<SceneRef> lCopiedSceneList = new List<SceneRef>(mInLinks);
            foreach (SceneRef lIt in lCopiedSceneList)
                lIt.SetTarget(null);
            mInLinks.Clear();
            // The counter is zeroed directly. No ActiveStateChange event is raised and nothing is
            // passed on to descendants here.
            mActiveInLinks = 0;
        }

        /// <summary>
        /// Hook to allow scenes to create some random elements.
        /// </summary>
        public virtual void RandomSetup()
        {
        }

        /// <summary>
        /// Prepares the state of the scene then forwards the draw call to the scene specific implementation.
        /// </summary>
        /// <param name="iFrameIndex">Index of the frame.</param>
        /// <param name="iElapsedTime">Time elapsed in seconds since last render.</param>
        public void glUpdateAndDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Initialisation waits until the first draw, so glInit runs when the renderer is
            // already drawing. The scene is then registered so the renderer knows it holds
            // initialised graphics state.
            if (!mInitialised)
            {
                glInit();
                mInitialised = true;
                mRenderer.RegisterInitialisedScene(this);
            }

            // A scene can be drawn more than once in one frame, for example as a texture source
            // for several other scenes. Its state then advances only once per frame: two calls
            // with frame index 7 run glUpdateState on the first call only.
            if (mLastFrameIndex != iFrameIndex)
            {
                mLastFrameIndex = iFrameIndex;
                glUpdateState(iElapsedTime);
            }

            // Drawing happens on every call, even when the state update was skipped for a repeated
            // frame index.
            glDrawScene(iFrameIndex, iElapsedTime);
        }

        /// <summary>
        /// Determines whether anywhere in the chain of links there is a connection to the specified node.
        /// </summary>
        /// <param name="iNode">The node to bee eyeing up for inclusion.</param>
        /// <returns>
        /// <c>true</c> if the specified chain is connected to the input node, otherwise <c>false</c>.
        /// </returns>
        public bool IsConnectedTo(ADrawable iNode)
        {
            // A scene counts as connected to itself. Otherwise the search is a depth-first walk
            // through Descendants that skips references with no target.
            if (iNode == this)
                return true;
            if (Descendants != null)
            {
                foreach (SceneRef lRef in Descendants)
                {
                    if (lRef.Target != null)
                    {
                        if (lRef.Target == iNode)
                            return true;
                        if  (lRef.Target.IsConnectedTo(iNode))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Propagates through the scene graph an active state change event. This indicates whether the scene should be drawn. Equally it indicates if this scene will use
        /// any other scenes to do it's own drawing.
        /// </summary>
        /// <param name="iIncrement">The increment of the change.</param>
        internal void PropagateActive(ActiveChange iIncrement)
        {
            // Events fire only when the count crosses zero. Going from 0 to 1 raises true and
            // going from 1 to 0 raises false; going from 1 to 2 changes the count silently.
            if (iIncrement == ActiveChange.Increment)
            {
                mActiveInLinks++;
                if (mActiveInLinks == 1 && mActiveStateChange != null)
                    mActiveStateChange(this, true);
            }
            else
            {
                mActiveInLinks--;
                if (mActiveInLinks == 0 && mActiveStateChange != null)
                    mActiveStateChange(this, false);
            }

            // The same change goes to every descendant whether or not this scene's own count
            // crossed zero, so a descendant's count reflects every active path that reaches it.
            // For example, if A has two active in-links and one link to B, B's count goes up by 2.
            if (Descendants != null)
            {
                foreach(SceneRef lRef in Descendants)
                {
                    if (lRef.Target != null)
                        lRef.Target.PropagateActive(iIncrement);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ready to participate in animation.
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public virtual bool IsReady
        {
            // By default a scene is always ready; subclasses override this when they need
            // resources before they can take part in animation.
            get { return true; }
        }

        /// <summary>
        /// If this scene uses textures output from other scenes as it's colour sources they should be returned as a list. The engine will ensure they are drawn BEFORE the host scene is drawn.
        /// </summary>
        /// <value>The required tex scenes.</value>
        public virtual Set<SceneRef> RequiredTexScenes
        {
            // Null means the scene has no texture dependencies, so callers need to handle null as
            // well as an empty set.
            get { return null; }
        }

        /// <summary>
        /// For scenes that display other scenes resources, they should return the list of them when this property is polled.
        /// </summary>
        /// <value>The descendants.</value>
        public virtual Set<SceneRef> Descendants
        {
            // Null means no child scenes. IsConnectedTo and PropagateActive both check for null
            // before walking this set.
            get { return null; }
        }

        /// <summary>
        /// Sets the default perspective view.
        /// </summary>
        public void glSetDefaultPerspective()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Sets a 45-degree vertical field of view, the render target's width/height ratio, a
            // near plane at 0.5 and a far plane at 1000. The mode then goes back to modelview so
            // later transforms apply to geometry, not to the projection.
            Glu.gluPerspective(45, mRenderer.Target.WidthHeightRatio, 0.5, 1000);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }

        /// <summary>
        /// Sets the default ortho view.
        /// </summary>
        public void glSetDefaultOrtho()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Maps the visible area to the unit square, so scenes draw 2D content with x and y
            // both from 0 to 1 whatever the window size is.
            Glu.gluOrtho2D(0, 1, 0, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }

        /// <summary>
        /// Performs a finalizer pattern based dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once cleanup has run, the finalizer and its warning message are suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="iDisposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected void Dispose(bool iDisposing)
        {
            // The flag makes repeated Dispose calls, or a Dispose followed by the finalizer, run
            // DisposeActions only once.
            if (!mDisposed)
            {
                mDisposed = true;
                DisposeActions(iDisposing);
            }
        }

        /// <summary>
        /// Provides a hook for attribute that when the scene requests the disposal of a scene the implementation is called.
        /// </summary>
        protected virtual void DisposeActions(bool iDisposing)
        { }

        /// <summary>
        /// Retrieves the scene info attribute.
        /// </summary>
        /// <param name="iSceneType">Type of the scene.</param>
        /// <returns>Object representing the scene info attribute</returns>
        private SceneInfoAttribute GetSceneInfo(Type iSceneType)
        {
            // Same lookup as the constructor: it reads only the given type's own attribute and
            // returns null when there is none.
            object[] lAttribs = iSceneType.GetCustomAttributes(typeof(SceneInfoAttribute), false);
            if (lAttribs.Length > 0)
                return (SceneInfoAttribute)lAttribs[0];
            return null;
        }


        /// <summary>
        /// Builds the log item.
        /// </summary>
        /// <param name="iBuilder">The builder.</param>
        public virtual void BuildLogItem(LogLineBuilder iBuilder)
        {
            // The write order is X, Y, then the name, and FromLogItem must read the values back in
            // exactly that order.
            iBuilder.AppendFloat(mX);
            iBuilder.AppendFloat(mY);
            iBuilder.AppendString(DrawableName);
        }

        /// <summary>
        /// Building from log item.
        /// </summary>
        /// <param name="iLogItem">The log item.</param>
        public virtual void FromLogItem(LogLine iLogItem)
        {
            mX = iLogItem.ReadFloat();
            mY = iLogItem.ReadFloat();
            mDrawableName = iLogItem.ReadString();
        }
    }
}
