/*
 * Abstract base for components that combine two scenes. It owns two scene references and reports
 * both as its descendants. It counts as ready only once both targets exist and are ready. It
 * writes and reads both targets in its log line after the base fields.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Composition
{
    [SceneInfo("Prisarel", "Compositors", 1.0f)]
    abstract class ACompositor : AComponent
    {
        protected SceneRef mScene1;
        protected SceneRef mScene2;
        /// <summary>
        /// Holds the same two references as the fields above; subclasses can return this set
        /// wherever both scenes must be listed.
        /// </summary>
        private Set<SceneRef> mDescendants = new Set<SceneRef>();

        public ACompositor()
        {
            mScene1 = new SceneRef(this);
            mScene2 = new SceneRef(this);

            mDescendants.Add(mScene1);
            mDescendants.Add(mScene2);
        }

        public override Set<SceneRef> Descendants
        {
            get
            {
                return mDescendants;
            }
        }

        /// <summary>
        /// Returns false while either reference has no target, which also keeps the readiness check
        /// from dereferencing null.
        /// </summary>
        public override bool IsReady
        {
            get 
            { 
                if( mScene1.Target == null || mScene2.Target == null)
                {
                    return false;
                }

                return mScene1.Target.IsReady && mScene2.Target.IsReady; 
            }
        }

        [ExposedProperty("Scene 1", "First scene")]
        public virtual SceneRef Scene1
        {
            get
            {
                return mScene1;
            }
        }

        [ExposedProperty("Scene 2", "Second scene")]
        public virtual SceneRef Scene2
        {
            get
            {
                return mScene2;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendScene(mScene1.Target);
            iBuilder.AppendScene(mScene2.Target);
        }

        /// <summary>
        /// Targets are read in the order BuildLogItem wrote them: first scene, then second.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mScene1.SetTarget(iLogItem.ReadDrawable());
            mScene2.SetTarget(iLogItem.ReadDrawable());
        }

    }
}
