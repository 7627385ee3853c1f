/*
 * Base for transitions that run over a set number of seconds. It holds the duration that
 * subclasses use to pace their animation, randomises it in RandomSetup, and stores it in the log
 * line after the base fields.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Timed", 0.0f, false)]
    public abstract class ATimedTransition : ATransition
    {
        private const int mMinTransTime = 2;
        private const int mMaxTransTime = 10;
        protected float mTransitionTime = 6.0f;

        public ATimedTransition()
        {
        }

        public override void RandomSetup()
        {
            base.RandomSetup();
            // Next(9) yields 0 to 8, so the time falls between 2 and 10 seconds.
            mTransitionTime = mMinTransTime + mRandom.Next(mMaxTransTime - 1);
        }

        [ExposedProperty("Transition time", "Time to complete the transition (secs)")]
        [FloatLimits(Min = 0.0f)]
        public float TransitionTime
        {
            get
            {
                return mTransitionTime;
            }
            set
            {
                mTransitionTime = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendFloat(mTransitionTime);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mTransitionTime = iLogItem.ReadFloat();
        }
    }
}
