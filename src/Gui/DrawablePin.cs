/*
 * Shows a scene reference as a pin in the graph editor and keeps its single outgoing link in step
 * with the reference's target. The constructor subscribes to the reference's TargetChanged event
 * and adds the pin to the flow. A successful change is posted to the flow control's thread with
 * BeginInvoke before the link is rebuilt, and a failed change is only logged. InteractiveConnect
 * goes the other way: a connection drawn by the user becomes a SetTarget request, and the link
 * appears only when that request reports success through the same event.
 */
using Lassalle.Flow;
using PrisaZo.Scenes;
using PrisaZo.Logging;

namespace PrisaZo.Gui
{
    internal abstract class DrawablePin: Node
    {
        /// <summary>
        /// Matches TargetChangedInternal's signature so the method can be passed to BeginInvoke.
        /// </summary>
        protected delegate void TargetChange(SceneRef iSender, ADrawable iNewTarget);
        protected SceneRef mUnderlyingPin;
        DrawableNode mParent; 

        public DrawablePin(AddFlow iFlow, DrawableNode iParent, SceneRef iSceneRef)
        {
            mParent = iParent;
            mUnderlyingPin = iSceneRef;
            mUnderlyingPin.TargetChanged += new SceneRef.GraphPinEvent(mSceneRef_TargetChanged);
            iFlow.Nodes.Add(this);
        }

        void mSceneRef_TargetChanged(SceneRef iSender, SceneRef.eSetResult iResult, ADrawable iTarget)
        {
            if (iResult == SceneRef.eSetResult.SUCCESS)
            {
                if (this.AddFlow != null)
			
                {
                     // TargetChanged is raised from SceneRef's work scheduled on a GL thread, so
                     // link editing is posted to the control's thread; a pin not yet attached to a
                     // flow ignores the change.
                     this.AddFlow.BeginInvoke(new TargetChange(this.TargetChangedInternal), new object[] {iSender, iTarget });
                }
			}
			else if (iResult == SceneRef.eSetResult.FAIL_CYCLE)
			{
				// Failed results leave the existing link untouched, so the pin keeps showing the
				// previous target.
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Error : Cannot create link to " + iTarget.DrawableName + " because it would create a cycle.");
			}
			else if (iResult == SceneRef.eSetResult.FAIL_REQUIRE_TEXTURE)
			{
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Error : Cannot create link to " + iTarget.DrawableName + " because it is not a texture.");
			}
			else if (iResult == SceneRef.eSetResult.FAIL_NOT_READY)
			{
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Error : Cannot create active link to " + iTarget.DrawableName + " because it is not ready for rendering.");
			}
        }

        public void UpdateLink()
        {
            // Rebuilds the link at once from the current target, without waiting for an event.
            TargetChangedInternal(mUnderlyingPin, mUnderlyingPin.Target);
        }

        void TargetChangedInternal(SceneRef iSender, ADrawable iNewTarget)
        {
            // Clearing first keeps at most one outgoing link; a target with no graphical node
            // leaves the pin unlinked.
            this.OutLinks.Clear();
            if (iNewTarget != null)
            {
                // Assumes the owning flow is a GraphGrid; the cast throws otherwise.
                var node = ((GraphGrid)AddFlow).GetGraphicalNode(iNewTarget);
                if (node != null)
                {
                    var link = this.OutLinks.Add(node);
                    link.Selectable = false;
                }
            }
        }

        public void InteractiveConnect(Node iTarget)
        {
            var drawable = iTarget as DrawableNode;
            // Only schedules the change; the visible link is redrawn later by
            // mSceneRef_TargetChanged on success.
            mUnderlyingPin.SetTarget(drawable.Wrapped);
        }

        public DrawableNode PrisarelParent
        {
            get
            {
                return mParent;
            }
        }
    }
}
