/*
 * Abstract description of a media item kept by a MediaManager: subclasses supply CreateInstance to
 * build the ADrawable, and this base holds the name, weight, accumulated weight and error code.
 * Changes to the name, weight and error code, and deletion, are reported to the parent manager
 * through NotifyEvent. With no parent set, those reports are dropped without error.
 */
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Controller.New
{
    public abstract class DrawableInfo
    {
        private float mAccumulatedWeight;
        private MediaManager mParent;
        protected int mErrorCode;
        private float mWeight = 1f;
        protected string mName = "";

        public abstract ADrawable CreateInstance();

        public DrawableInfo(MediaManager iParent)
        {
            mParent = iParent;
        }

        /// <summary>
        /// With this constructor no events reach any manager until SetParent is called.
        /// </summary>
        public DrawableInfo()
        {
        }

        public void SetParent(MediaManager iParent)
        {
            mParent = iParent;
        }

        [ExposedProperty("Friendly name")]
        public virtual string Name
        {
            get
            {
                return mName;
            }
            set
            {
                // Sends Modified on every set, even when the new name equals the old one.
                mName = value;
                NotifyNodeEvent(this, MediaManager.eNodeEvent.Modified);
            }
        }

        /// <summary>
        /// Defaults to 1. The 0 to 100 range is only attribute metadata; the setter itself does not
        /// check it.
        /// </summary>
        [FloatLimits(Min = 0f, Max = 100f)]
        [ExposedProperty("Controller weight", "The weighting given to the media item by controllers")]
        public float Weight
        {
            get
            {
                return mWeight;
            }
            set
            {
                mWeight = value;
                NotifyNodeEvent(this, MediaManager.eNodeEvent.WeightChange);
            }
        }

        /// <summary>
        /// Stored as given and raises no event, unlike Weight.
        /// </summary>
        public float AccumulatedWeight
        {
            get
            {
                return mAccumulatedWeight;
            }
            set
            {
                mAccumulatedWeight = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return mErrorCode;
            }
            set
            {
                int previous = mErrorCode;
                mErrorCode = value;
                // Unlike Name, Modified fires only when the code actually changes.
                if (previous != mErrorCode)
                {
                    NotifyNodeEvent(this, MediaManager.eNodeEvent.Modified);
                }
            }
        }

        public virtual void UpdateErrorCode()
        {
        }

        public virtual void Delete()
        {
            // Only reports the deletion; the parent reference is kept.
            NotifyNodeEvent(this, MediaManager.eNodeEvent.Deleted);
        }

        protected void NotifyNodeEvent(DrawableInfo iNode, MediaManager.eNodeEvent iType)
        {
            if (mParent != null)
            {
                mParent.NotifyEvent(iNode, iType);
            }
        }
    }
}
