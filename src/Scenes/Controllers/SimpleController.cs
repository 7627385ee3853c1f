using System;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Effects;
using PrisaZo.Scenes.Transitions;
using PrisaZo.Controller;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Controllers
{
    /// <summary>
    /// Serves as an example of extending the SceneController class
    /// </summary>
    [SceneInfo("Prisarel", "Scene controller", 1.0f)]
    class SimpleController : AController
    {
        // States that the scene controller can be in
        private enum eState
        {
            Scene,
            Transition,
            Loading,
        }
        // Places the scene controller can place it's scenes
        private enum eTransitionType
        {
            Top_Level,
            Under_Effect,
        }

        private float mElapsedTime = 0;
        private float mSleepTime;
        private eState mState = eState.Scene;
        private eTransitionType mTransMode = eTransitionType.Top_Level;
        private float mEffectProbability = 0.5f;
        private float mKeepEffectOverTransition = 0.5f;
        private float mMinimumSceneTime = 5f;
        private float mMaximumSceneTime = 20f;
        private float mMinimumTransitionTime = 2f;
        private float mMaximumTransitionTime = 5f;

        // Lookup objects for creating random scenes, effects and transitions
        private SceneManager mSceneLoader = SceneManager.Singleton;

        // The scene has a reference to our target variable (which is what we will swap between)
        private SceneRef mBase;
        // We don't actually store the target here, as this is a stateful drawable
        // For stateless Drawables, we would update the target much more simply but 
        // would have to store a temporary reference if we add to a gl thread, or are
        // transitioning
        private ADrawable mCurrent;
        // The transition is only used during state Transition
        private ATransition mTrans;

        protected override void glUpdateState(float iElapsedTime)
        {
            // Do the super class's update
            base.glUpdateState(iElapsedTime);


            // If we are in scene state, wait untill the scene is over and then start
            // making a transition
            if (mState == eState.Scene)
            {
                // Record this frame's time
                mElapsedTime += iElapsedTime;

                // Enough
                if (mElapsedTime >= mSleepTime)
                {
                    // Loading is a holding state: neither branch below acts on it, so no second
                    // transition is queued while SetupTransition runs on the utility thread.
                    mState = eState.Loading;
                    UtilityThread.Singleton.Enqueue(SetupTransition);
                }
            }
            // Wait for the transition to finish, then put the completed scene back at the base
            // and remove the transition
            else if (mState == eState.Transition && mTrans.Finished)
            {
                // The transition wrote the new scene into mBase as it finished, so mBase.Target
                // becomes the current scene.
                mCurrent = mBase.Target;
                SetSceneTime();
                mElapsedTime = 0f;
                mState = eState.Scene;
                // Disposal is scheduled on the renderer's GL thread rather than run here. The
                // transition, its old scene and, for an effect, the effect's child are all
                // released.
                mRenderer.ScheduleWorkOrthogonalGlThread(mTrans.Dispose);

                 mRenderer.ScheduleWorkOrthogonalGlThread(mTrans.OldScene.Target.Dispose);
                 if(mTrans.OldScene.Target is AEffect)
                     mRenderer.ScheduleWorkOrthogonalGlThread(((AEffect)mTrans.OldScene.Target).Child.Target.Dispose);
            }
        }

        protected override void glDrawScene(int iFrame, float iElapsedTime)
        {
            // Update and draw whatever target is referred to in mBase
            mBase.Target.glUpdateAndDrawScene(iFrame, iElapsedTime);
        }

        private void SetSceneTime()
        {
            // With min 5 and max 20 the sleep time falls between 5 and 20 seconds. Math.Max keeps
            // the range from going negative.
            mSleepTime = (float)(mMinimumSceneTime + mRandom.NextDouble() * Math.Max(mMaximumSceneTime - mMinimumSceneTime, 0));
        }

        private void SetTransitionTime()
        {
            // For simplicitly, we just assume that the transition is timed. As a rough fix for handling untimed
            // transitions, we could keep a list of the timed only and select from those 2/3 of the time (arbitrarily)
            ATimedTransition timed = mTrans as ATimedTransition;
            if (timed != null)
                timed.TransitionTime = (float)(mMinimumTransitionTime + mRandom.NextDouble() * Math.Max(mMaximumTransitionTime - mMinimumTransitionTime, 0.1f));
        }

        private void SetupTransition()
        {
            // The mode is always reset to Top_Level here and nothing else in the class sets it, so
            // only the first branch below runs.
            mTransMode = eTransitionType.Top_Level;

            // Pick the scene to be swapped in, a probaility of being a new effect
            ADrawable newScene = mSceneLoader.CreateWeightedScene();
            // Generate any random information
            newScene.RandomSetup();
            // No new effect is added while the current scene is already an effect, so effects
            // never stack.
            if (mRandom.NextDouble() < mEffectProbability && !(mCurrent is AEffect))
            {
                AEffect newEffect = mSceneLoader.CreateWeightedEffect();
                newEffect.Child.SetTarget(newScene);
                newEffect.RandomSetup();
                newScene = newEffect;
            }

            // Create a transition
            mTrans = mSceneLoader.CreateWeightedTransition();
            mTrans.NewScene.SetTarget(newScene);
            mTrans.RandomSetup();
            // The state is set before the swap below. glUpdateState runs on a different thread, so
            // it can see Transition before mBase points at mTrans.
            mState = eState.Transition;

            SetTransitionTime();

            // If we want the effect to surivive the transition (with some probabilty) then set
            // the reference in the transition to be the effect, not the scene
            if (mTransMode == eTransitionType.Top_Level)
            {
                // Update the old scene in transition
                mTrans.OldScene.SetTarget(mCurrent);
                // Do the swap
                mBase.SetTarget(mTrans);
            }
            else
            {
                // Under_Effect keeps the current effect and puts the transition beneath it,
                // replacing the effect's child.
                mTrans.OldScene.SetTarget(((AEffect)mCurrent).Child.Target);
                ((AEffect)mCurrent).Child.SetTarget(mTrans);
            }
        }

        [FloatLimits(Min = 0f)]
        [ExposedProperty("Minimum scene time", "The minimum time between transitions (in seconds)", SubCategory = "Timings")]
        public float MinSceneTime
        {
            get { return mMinimumSceneTime; }
            set
            {
                mMinimumSceneTime = value;
                // The minimum is clamped down to the maximum, so setting a minimum above the
                // maximum leaves both equal.
                if (mMinimumSceneTime > mMaximumSceneTime)
                    mMinimumSceneTime = mMaximumSceneTime;
                // This redraws the current sleep time at once, which can end or extend the scene
                // in progress.
                SetSceneTime();
            }
        }
        [FloatLimits(Min = 0f)]
        [ExposedProperty("Maximum scene time", "The maximum time between transitions (in seconds)", SubCategory = "Timings")]
        public float MaxSceneTime
        {
            get { return mMaximumSceneTime; }
            set
            {
                mMaximumSceneTime = value;
                if (mMinimumSceneTime > mMaximumSceneTime)
                    mMaximumSceneTime = mMinimumSceneTime;
                SetSceneTime();
            }
        }

        [ExposedProperty("Minimum transition time", "The minimum transition time (in seconds)", SubCategory = "Timings")]
        [FloatLimits(Min = 0.01f)]
        public float MinTransitionTime
        {
            get { return mMinimumTransitionTime; }
            set {
                mMinimumTransitionTime = value;
                if (mMinimumTransitionTime > mMaximumTransitionTime)
                    mMinimumTransitionTime = mMaximumTransitionTime;
                // This only affects a transition that already exists. mTrans is null until the
                // first SetupTransition runs.
                SetTransitionTime();
            }
        }
        [ExposedProperty("Maximum transition time", "The maximum transition time (in seconds)", SubCategory = "Timings")]
        [FloatLimits(Min = 0.01f)]
        public float MaxTransitionTime
        {
            get { return mMaximumTransitionTime; }
            set {
                mMaximumTransitionTime = value;
                if (mMinimumTransitionTime > mMaximumTransitionTime)
                    mMaximumTransitionTime = mMinimumTransitionTime;
                SetTransitionTime();
            }
        }

        [ExposedProperty("Effect probability", "The fraction of scenes to which effects are applied", SubCategory = "Effects")]
        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        public float EffectProbability
        {
            get { return mEffectProbability; }
            set { mEffectProbability = value; }
        }

        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        [ExposedProperty("Keep effect probability", "The fraction of effects which survive transitions", SubCategory = "Effects")]
        public float KeepEffectProbability
        {
            get { return mKeepEffectOverTransition; }
            set { mKeepEffectOverTransition = value; }
        }

        public override Set<SceneRef> Descendants
        {
            get {
                // This set holds only mBase, added in the constructor, so transitions and new
                // scenes are reached through mBase.
                return mDescendants;
            }
        }

        Set<SceneRef> mDescendants = new Set<SceneRef>();
        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                return mBase.Target.RequiredTexScenes;
            }
        }

        // Construct our base scene and import it into the list as an immidiate child
        public SimpleController()
        {
            mCurrent = mSceneLoader.CreateRandomScene();
            SetSceneTime();

            // The starting scene gets an effect with probability mEffectProbability, which is
            // always the default 0.5 here because the constructor runs before any property is set.
            if (mRandom.NextDouble() < mEffectProbability)
            {
                AEffect fx = mSceneLoader.CreateRandomEffect();
                fx.Child.SetTarget(mCurrent);
                mCurrent = fx;
            }

            // mBase is created with this controller as its owner and is the only entry in
            // mDescendants.
            mBase = new SceneRef(this);
            mBase.SetTarget(mCurrent);
            mDescendants.Add(mBase);
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // This write order must match the read order in FromLogItem.
            iBuilder.AppendFloat(mMinimumSceneTime);
            iBuilder.AppendFloat(mMaximumSceneTime);
            iBuilder.AppendFloat(mMinimumTransitionTime);
            iBuilder.AppendFloat(mMaximumTransitionTime);
            iBuilder.AppendFloat(mEffectProbability);
            iBuilder.AppendFloat(mKeepEffectOverTransition);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Values are assigned directly, skipping the min/max clamping done by the property
            // setters.
            mMinimumSceneTime = iLogItem.ReadFloat();
            mMaximumSceneTime = iLogItem.ReadFloat();
            mMinimumTransitionTime = iLogItem.ReadFloat();
            mMaximumTransitionTime = iLogItem.ReadFloat();
            mEffectProbability = iLogItem.ReadFloat();
            mKeepEffectOverTransition = iLogItem.ReadFloat();
        }
    }
}
