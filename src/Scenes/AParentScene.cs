/*
 * A component holding exactly one child scene reference, created with this scene as owner and
 * recorded as its only descendant. Readiness and required texture scenes come from the child's
 * target, giving false or null while no target is set. A log line stores the child after the base
 * fields, and FromLogItem restores it in the same order.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes
{
	public abstract class AParentScene : AComponent
	{
        protected SceneRef mChild;

        private Set<SceneRef> mDescendants = new Set<SceneRef>(); 

		public AParentScene() 
		{
            mChild = new SceneRef(this);
            mDescendants.Add(mChild);
        }
	
		[ExposedProperty("Child", "")]
		public SceneRef Child
		{
			get { return mChild; }
		}

        public override Set<SceneRef> Descendants
        {
            get { return mDescendants; }
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get { 
                if (mChild.Target == null) return null;
                return mChild.Target.RequiredTexScenes; 
            }
        }

		public override bool IsReady
		{
			get
			{
                if (mChild.Target == null) return false;
                return mChild.Target.IsReady;
			}
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendScene(mChild.Target);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mChild.SetTarget(iLogItem.ReadDrawable());
        }
    }
}
