using PrisaZo.Logging;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Controllers;

namespace PrisaZo.Output
{
    /** \brief  Encapsulates an active render node.  Used to bridge UI and Scene levels.
      
        Holds a reference to the root node of the active graph.
    */
    public class OutputNode : IParentNode
    {
        private SceneRef mRootRef;                  // The active graph to render       
        private bool mIsActive = true;              // True if active
        
        public OutputNode()
        {
            mRootRef = new SceneRef(this);
            mRootRef.TargetChanged += new SceneRef.GraphPinEvent(mRootRef_TargetChanged);
        }

        /// <summary>
        /// Other results from SetTarget are ignored and produce no log entry.
        /// </summary>
        private void mRootRef_TargetChanged(SceneRef iSender, SceneRef.eSetResult iResult, ADrawable iTarget)
        {
            switch (iResult)
            {
                case SceneRef.eSetResult.FAIL_NOT_READY:
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Error : Cannot render selected graph because the graph is incomplete.");
                    break;
                case SceneRef.eSetResult.SUCCESS:
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Changing selected graph . . . Success.");
                    break;
            }
        }

        public Graph Target
        {
            // Goes through SceneRef so that TargetChanged fires and logs whether the graph was
            // accepted or rejected as incomplete.
            set { mRootRef.SetTarget(value); }
            get
            {
                if (mRootRef.Target == null)
                {
                    return null;
                }
                // The cast assumes the only target ever set is a Graph, since the setter accepts
                // nothing else.
                return (Graph)mRootRef.Target;
            }
        }

        public void Clear()
        {
            mRootRef.ForceClear();
        }

        public bool IsActive
        {
            get { return mIsActive; }
        }
    }
}
