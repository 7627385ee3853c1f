/*
 * Shows an image over a scene and fades it in and out on a randomized cycle. The constructor loads
 * the image into a centered PictureInPicture overlay that starts fully transparent. glUpdateState
 * walks the cycle Out, FadingIn, In, FadingOut and back to Out, and ComputeSegmentTime sets each
 * stage's length after every change. The scene beneath is the overlay's Underlay, exposed as
 * Child, and drawing, setup, teardown and readiness are passed on to the overlay.
 */
using System;
using PrisaZo.Scenes.Overlays;
using PrisaZo.Media;
using Tao.OpenGl;
using PrisaZo.Utils;
using PrisaZo.Properties;

namespace PrisaZo.Scenes.Controllers
{
    class TrialController : AController
    {

        PictureInPicture mLogoOverlay = new PictureInPicture();
        eState mState = eState.Out;
        double mElapsedTime = 0;
        float mFadeTime = 2; // Constant
        float mMinShowTime = 15;
        float mMaxShowTime = 35;
        float mMinHideTime = 10;
        float mMaxHideTime = 80;
        /// <summary>
        /// Length of the current stage in iElapsedTime units; starting at 120 in Out means the
        /// first fade-in begins only after 120 units.
        /// </summary>
        float mSegmentTime = 120;

        public TrialController()
        {
            mLogoOverlay.HAlign = PictureInPicture.eHAlignment.Center;
            mLogoOverlay.VAlign = PictureInPicture.eVAlignment.Center;
            try
            {
                System.Drawing.Bitmap resource = Resources.j;
                mLogoOverlay.Child.SetTarget(TextureLoader.Singleton.GetImageFromData("hgs89df7g", resource));
            }
            catch
            {
                // If loading the image throws, the process exits.
                Environment.Exit(0);
            }
            mLogoOverlay.Blend = PictureInPicture.eBlendType.Solid;
            mLogoOverlay.LongExtent = .63f;
            mLogoOverlay.ShortExtent = 0.5f;
            mState = eState.Out;
            mLogoOverlay.Alpha = 0f;
        }

        protected override void glDrawScene(int iFrame , float iElapsedTime)
        {
            mLogoOverlay.glUpdateAndDrawScene(iFrame, iElapsedTime);
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            base.glUpdateState(iElapsedTime);
            if (mState == eState.FadingIn)
            {
                // During a fade mSegmentTime equals mFadeTime of 2, so alpha climbs by elapsed/2
                // each update: updates of 0.5 and 1.5 take it to 1 and end the fade.
                mLogoOverlay.Alpha += (float)iElapsedTime / mSegmentTime;
                if (mLogoOverlay.Alpha >= 1)
                {
                    mLogoOverlay.Alpha = 1;
                    // The state changes before ComputeSegmentTime, which picks the new length from
                    // the new state.
                    mState = eState.In;
                    mElapsedTime = 0;
                    ComputeSegmentTime();
                }
            }
            else if (mState == eState.FadingOut)
            {
                mLogoOverlay.Alpha -= (float)iElapsedTime / mSegmentTime;
                if (mLogoOverlay.Alpha <= 0)
                {
                    mLogoOverlay.Alpha = 0;
                    mState = eState.Out;
                    mElapsedTime = 0;
                    ComputeSegmentTime();
                }
            }
            else
            {
                mElapsedTime += iElapsedTime;
                // The two checks below run in turn, but the first moves In to FadingOut, so the
                // second cannot also fire on the same update.
                if (mElapsedTime > mSegmentTime)
                {
                    if (mState == eState.In)
                    {
                        mState = eState.FadingOut;
                        ComputeSegmentTime();
                        mElapsedTime = 0;
                    }
                    if (mState == eState.Out)
                    {
                        mState = eState.FadingIn;
                        ComputeSegmentTime();
                        mElapsedTime = 0;
                    }
                }
            }
        }

        public override void glInit()
        {
            mLogoOverlay.glInit();
        }

        public override void glDestroyActions()
        {
            mLogoOverlay.glDestroyActions();
            base.glDestroyActions();
        }

        [Scenes.Attributes.ExposedProperty("Underlay", "")]
        public SceneRef Child
        {
            get { return mLogoOverlay.Underlay; }
        }

        public override PrisaZo.Utils.Set<SceneRef> Descendants
        {
            get { return mLogoOverlay.Descendants; }
        }

        public override PrisaZo.Utils.Set<SceneRef> RequiredTexScenes
        {
            get { return mLogoOverlay.RequiredTexScenes; }
        }

        protected override void DisposeActions(bool iDisposing)
        {
            base.DisposeActions(iDisposing);
            // The loaded image texture is disposed before the overlay that holds it.
            if (mLogoOverlay.Child != null)
            {
                mLogoOverlay.Child.Target.Dispose();
            }
            mLogoOverlay.Dispose();
        }


        public override bool IsReady
        {
            get
            {
                // Not ready until an underlay is assigned; after that readiness is the overlay's
                // own.
                if (mLogoOverlay.Underlay == null)
                {
                    return false;
                }
                else
                {
                    return mLogoOverlay.IsReady;
                }
            }
        }

        /// <summary>
        /// In gets a length drawn uniformly from 15 up to 35, Out one from 10 up to 80, and both
        /// fading states get mFadeTime.
        /// </summary>
        private void ComputeSegmentTime(){
                    if (mState == eState.In)
                    {
                        mSegmentTime = mMinShowTime + (float)(mRandom.NextDouble() * (mMaxShowTime - mMinShowTime));
                    }
                    else if (mState == eState.Out)
                    {
                        mSegmentTime = mMinHideTime + (float)(mRandom.NextDouble() * (mMaxHideTime - mMinHideTime));
                    }
                    else
                    {
                        mSegmentTime = mFadeTime;
                    }
       }

        private enum eState
        {
            FadingOut,
            Loading,
            FadingIn,
            In,
            Out
        }
    }
}
