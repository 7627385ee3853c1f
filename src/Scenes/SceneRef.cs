/*
 * Holds a parent node's reference to one drawable target and keeps the target's in-link
 * registration in step. Changes are not applied on the caller's thread: each setter schedules
 * DoUpdate through RenderManager, where the new target is checked, swapped in, registered, and the
 * old one is unlinked and, if asked, queued for disposal. TargetChanged is then raised with the
 * outcome whether the change succeeded or not. The check rejects a target that already reaches the
 * parent, which would form a cycle, and, while the parent is active, a target that is missing or
 * not ready.
 */
using System.Runtime.CompilerServices;
using PrisaZo.Utils;
using PrisaZo.OpenGl;

namespace PrisaZo.Scenes
{
    public class SceneRef
    {
		public enum eSetResult
		{
			SUCCESS,
			FAIL_CYCLE,
			FAIL_REQUIRE_TEXTURE,
			FAIL_NOT_READY
		}
        internal delegate void GraphPinEvent(SceneRef iSender, eSetResult iResult, ADrawable iTarget);
        public delegate void UpdateRefDelegate(ADrawable iTarget, bool iCheckValidity, bool iDisposeOfOld);
        IParentNode mParentNode;
        ADrawable mTarget;

        internal event GraphPinEvent TargetChanged;
                

        public SceneRef(IParentNode iParentNode)
        {
            mParentNode = iParentNode;
        }

        public void SetTarget(ADrawable iTarget)
        {
            RenderManager.Singleton.ScheduleWorkOrthogonalGlThread(new UpdateRefDelegate(DoUpdate), iTarget, true, false);
        }

        public void ForceClear()
        {
            // Skips the check, so clearing succeeds even for an active parent, where a null target
            // would otherwise fail as not ready.
            RenderManager.Singleton.ScheduleWorkOrthogonalGlThread(new UpdateRefDelegate(DoUpdate), null, false, false);
        }

        public void SetTargetDisposeOfOld(ADrawable iTarget)
        {
            RenderManager.Singleton.ScheduleWorkOrthogonalGlThread(new UpdateRefDelegate(DoUpdate), iTarget, true, true);
        }

        private void DoUpdate(ADrawable iReplacement, bool iCheckValidity, bool iDisposeOfOld)
        {
            eSetResult result = eSetResult.SUCCESS;
            if (iCheckValidity)
            {
                result = this.CheckValidity(iReplacement);
            }
            if (result == eSetResult.SUCCESS)
            {
                // The new target registers this reference before the old one drops it; on failure
                // nothing here runs and the old target stays.
                ADrawable old = mTarget;
                if (iReplacement != null)
                {
                    iReplacement.AddInLink(this);
                }
                mTarget = iReplacement;
                if (old != null)
                {
                    old.RemoveInLink(this);
                    // Re-setting the same object never disposes of it; disposal is queued on the
                    // utility thread rather than done inline.
                    if (iDisposeOfOld && old != iReplacement)
                    {
                        ADrawable oldCopy = old;
                        UtilityThread.Singleton.Enqueue(oldCopy.Dispose, true);
                    }
                }
            }
            if (TargetChanged != null)
            {
                // Listeners get failures too, with the rejected target, while mTarget still holds
                // the previous one.
                TargetChanged(this, result, iReplacement);
            }
        }

        protected virtual eSetResult CheckValidity(ADrawable iTarget)
        {
            if (mParentNode is ADrawable && iTarget != null)
            {
                // A target that already connects to the parent would close a loop through this
                // reference.
                bool cycle = iTarget.IsConnectedTo((ADrawable)mParentNode);
                if (cycle)
                {
                    return eSetResult.FAIL_CYCLE;
                }
            }
            if (IsActive)
            {
                // An active parent may not point at nothing or at a target that is not ready.
                if ((iTarget == null) || (!iTarget.IsReady))
                {
                    return eSetResult.FAIL_NOT_READY;
                }
            }
          
            return eSetResult.SUCCESS;
        }

        public bool IsActive
        {
            get
            {
                return mParentNode.IsActive;
            }
        }

        public ADrawable Target
        {
            get
            {
                return mTarget;
            }
        }
    }
}
