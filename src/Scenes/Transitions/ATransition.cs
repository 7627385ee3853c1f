/*
 * Base for transitions from an old scene to a new one. Activating the component resets it through
 * the active-state event. A subclass animates and then calls SetFinished, which points every
 * active incoming link at the new scene and raises the finished flag. Both scenes count as
 * descendants and as required textures, and readiness needs both targets present and ready.
 */
using System.Collections.Generic;
using PrisaZo.Utils;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Transitions", 0.0f)]
    public abstract class ATransition : AComponent
    {
        private bool mFinished = false;

        public ATransition()
        {
            mOldScene = new SceneRef(this);
            mNewScene = new SceneRef(this);

            mDescendants.Add(mOldScene);
            mDescendants.Add(mNewScene);

            // Subscribing here ties Reset to activation, so every run starts unfinished.
            ActiveStateChange += new StateChange(ATransition_ActiveStateChange);            
        }

        public override void glInit()
        {
            
        }

        void ATransition_ActiveStateChange(ADrawable iSender, bool iValue)
        {
            /// When this scene is activated we reset
            if( iValue == true)
            {
                Reset();
            }
        }

        public virtual void Reset()
        {
            mFinished = false;
        }

        public bool Finished
        {
            get
            {
                return mFinished;
            }
        }

        /// <summary>
        /// Only active links are retargeted, so anything showing the transition switches to the new
        /// scene; inactive links keep pointing here.
        /// </summary>
        protected void SetFinished()
        {
            /// Escape the collection modified exception in case something else
            /// updating the inlinks at the same time
            List<SceneRef> links = new List<SceneRef>( mInLinks );
            foreach(SceneRef link in links)
            {
                if( link.IsActive )
                {
                    link.SetTarget(mNewScene.Target);
                }
            }
            mFinished = true;
        }


        protected SceneRef mOldScene;
        protected SceneRef mNewScene;
        /// <summary>
        /// Its initializer runs before the constructor body even though it is declared below, so
        /// the constructor can add to it.
        /// </summary>
        private Set<SceneRef> mDescendants = new Set<SceneRef>();

        [ExposedProperty("Old Scene", "")]
        public SceneRef OldScene
        {
            get
            {
                return mOldScene;
            }
        }

        [ExposedProperty("New Scene", "")]
        public SceneRef NewScene
        {
            get
            {
                return mNewScene;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendScene(mOldScene.Target);
            iBuilder.AppendScene(mNewScene.Target);
        }
        /// <summary>
        /// Targets are read back in the order BuildLogItem appended them.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mOldScene.SetTarget(iLogItem.ReadDrawable());
            mNewScene.SetTarget(iLogItem.ReadDrawable());
        }

        /// <summary>
        /// Returns the same set as Descendants: both scenes must be available as textures.
        /// </summary>
        public override Set<SceneRef> RequiredTexScenes
        {
            get { return mDescendants; }
        }

        public override Set<SceneRef> Descendants
        {
            get { return mDescendants; }
        }

        public override bool IsReady
        {
            get
            {
                if( mOldScene.Target == null || mNewScene.Target == null)
                {
                    return false;
                }

                return mOldScene.Target.IsReady && mNewScene.Target.IsReady;
            }
        }
    }
}
