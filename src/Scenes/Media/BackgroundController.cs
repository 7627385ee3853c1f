/*
 * Draws a foreground scene and then screen-blends a randomly chosen background image, video or
 * live feed over it, fading that media in and out on a timed cycle. glUpdateState runs a
 * four-state machine (fading in, shown, fading out, hidden). After every state change it calls
 * ComputeSegmentTime, which reads the new state to pick the next segment's length. New media items
 * load on the utility thread through LoadNextTexture, which also sets how long each item stays
 * before glUpdateState queues the next one. Zoom, rotation and hue follow the audio's beat on
 * every update. BuildLogItem and FromLogItem save and restore the settings in one fixed order.
 */
using System;
using PrisaZo.Utils;
using PrisaZo.Logging;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using PrisaZo.Media.Directshow;
using PrisaZo.Gui;
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Controllers;
using Tao.OpenGl;

namespace PrisaZo.Scenes.Media
{
    [SceneInfo("Prisarel","Background controller", 1f)]
    class BackgroundController : AController
    {
        #region Enumerations
        /// <summary>
        /// The cycle runs FadingIn, In, FadingOut, Out and back to FadingIn, driven by
        /// glUpdateState.
        /// </summary>
        private enum eState
        {
            FadingOut,
            FadingIn,
            In,
            Out
        }

        public enum eMode
        {
            Stationary,
            Rotate
        }

        public enum eRotateMode
        {
            Off,
            OnBeat
        }

        private enum eType
        {
            Texture,
            Video,
            Live
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Supplies the per-type weights and creates the weighted media items that LoadNextTexture
        /// picks from.
        /// </summary>
        private MediaManager mMediaManager = MediaManager.Singleton;

        //SceneRefs
        private SceneRef mForegroundScene;
        /// <summary>
        /// Holds the current media item. LoadNextTexture replaces it and disposes of the old one,
        /// and DisposeActions disposes of whatever is left at the end.
        /// </summary>
        private SceneRef mMediaUnderlay;
        /// <summary>
        /// Both scene references, returned by Descendants. The same set instance is reused on every
        /// call.
        /// </summary>
        private Set<SceneRef> mDesc = new Set<SceneRef>();

        //MemberVars
        private float mMediaItemElapsedTime;
        private float mRotate;
        /// <summary>
        /// Time spent so far in the In or Out state. It is reset on entering In, on entering Out
        /// and on leaving Out.
        /// </summary>
        private float mSegmentElapsedTime;
        /// <summary>
        /// Length of the current segment. In the fading states this is the fade time, and
        /// glUpdateState divides by it to step the alpha.
        /// </summary>
        private float mSegmentTime;
        /// <summary>
        /// The controller starts fading in from the zero alpha set on mColour, with the fade time
        /// chosen by the constructor's ComputeSegmentTime call.
        /// </summary>
        private eState mState = eState.FadingIn;
        private eMode mDisplayMode = eMode.Rotate;
        /// <summary>
        /// No property sets this. glUpdateState multiplies it by 25, giving 5 degrees of rotation
        /// per second before any beat is added.
        /// </summary>
        private float mBaseRotate = 0.2f;
        private float mBeatRotate = 1.0f;
        /// <summary>
        /// How long the current media item is shown before the next load is queued. SetDisplayTime
        /// rolls it, and a failed load sets it to zero so another load is queued on the next
        /// showing update.
        /// </summary>
        private float mMediaDisplayTime = 10.0f;
        private float mBeatZoom = 3.0f;
        private float mBaseZoom = 1.0f;
        private float mZoom = 1.0f;
        private float mFadeTime = 5.0f;
        private float mMinShowTime = 10.0f;
        private float mMaxShowTime = 60.0f;
        private float mMinHideTime = 10.0f;
        private float mMaxHideTime = 45.0f;
        private bool mUseVideo = true;
        private bool mUseTexture = true;
        private float mMinVideoShowTime = 10.0f;
        private float mMaxVideoShowTime = 30.0f;
        private float mMinLiveShowTime = 5.0f;
        private float mMaxLiveShowTime = 15.0f;
        private bool mUseLive = false;
        private float mMinTextureShowTime = 1.0f;
        private float mMaxTextureShowTime = 3.0f;
        private ADynamicTexture.ePlayModes mVidPlayMode;
        /// <summary>
        /// Play mode exposed as LivePlayMode. SetPlayMode applies it to every dynamic texture,
        /// before any video-specific override.
        /// </summary>
        private ADynamicTexture.ePlayModes mMediaPlayMode;
        /// <summary>
        /// Alpha is the fade level, multiplied into RGB when drawing, and Hue cycles in
        /// glUpdateState. Alpha starts at zero so the first fade-in starts from nothing.
        /// </summary>
        protected Colour mColour = Colour.fromHLSa(0.5f,0.5f,0.7f,0.0f);

        #endregion

        #region Constructors
        /// <summary>
        /// The first media load is queued on the utility thread, so the underlay may still be empty
        /// for the first frames; glDrawScene skips it until it is set. With the state at FadingIn,
        /// ComputeSegmentTime sets the segment length to the fade time.
        /// </summary>
        public BackgroundController() : base()
        {
            mForegroundScene = new SceneRef(this);
            mMediaUnderlay = new SceneRef(this);
            
            mDesc.Add(mMediaUnderlay);
            mDesc.Add(mForegroundScene);
            UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(LoadNextTexture), true);
            ComputeSegmentTime();
        }
        #endregion
        #region Properties
        public override Set<SceneRef> Descendants
        {
            get
            {
                return mDesc;
            }
        }


            /// <summary>
            /// Despite its name, this returns the foreground reference, which is the scene drawn
            /// before the media and exposed in the GUI as "Foreground".
            /// </summary>
            [ExposedProperty("Foreground")]
        public SceneRef Underlay
        {
            get { return mForegroundScene; }
        }

        /// <summary>
        /// Builds a new set on each call. It holds the media underlay, because glDrawScene asks the
        /// renderer for that scene's current-frame texture, plus the foreground's own required
        /// scenes when the foreground and its set exist.
        /// </summary>
        public override Set<SceneRef> RequiredTexScenes
        {
            get {
                Set<SceneRef> aSet = new Set<SceneRef>();
                aSet.Add(mMediaUnderlay);
                if (mForegroundScene.Target != null &&
                    mForegroundScene.Target.RequiredTexScenes != null)
                {
                    foreach (SceneRef aScene in mForegroundScene.Target.RequiredTexScenes)
                    {
                        aSet.Add(aScene);
                    }
                }
                return aSet;
            }
        }

            [ExposedProperty("Mode", SubCategory="Appearance")]
        public eMode Mode
        {
            get
            {
                return mDisplayMode;
            }
            set
            {
                mDisplayMode = value;
            }
        }

            [ExposedProperty("Zoom", SubCategory="Appearance")]
        public float BaseZoom
        {
            get
            {
                return mBaseZoom;
            }
            set
            {
                mBaseZoom = value;
            }
        }

            [ExposedProperty("Beat zoom", SubCategory="Appearance")]
        public float BeatZoom
        {
            get
            {
                return mBeatZoom;
            }
            set
            {
                mBeatZoom = value;
            }
        }


            [ExposedProperty("Min show time", "The minimum time to continuously display backgrounds (secs)", SubCategory="Timings"), FloatLimits(Min=0f)]
        public float MinShowTime
        {
            get
            {
                return mMinShowTime;
            }
            // If the new minimum exceeds the maximum, the setter calls itself with the maximum.
            // The second call finds them equal and stops. For example, with the maximum at 60,
            // setting 80 ends at 60. ComputeSegmentTime then re-rolls the current segment's length
            // without resetting its elapsed time.
            set
            {
                mMinShowTime = value;
                if (mMinShowTime > mMaxShowTime)
                {
                    MinShowTime = mMaxShowTime;
                }
                ComputeSegmentTime();
            }
        }

            [ExposedProperty("Max show time", "The maximum time to continuously display backgrounds (secs)", SubCategory="Timings"), FloatLimits(Min=0f)]
        public float MaxShowTime
        {
            get
            {
                return mMaxShowTime;
            }
            // Raises the maximum to the minimum when set below it. For example, with the minimum
            // at 10, setting 5 ends at 10. The current segment is then re-rolled.
            set
            {
                mMaxShowTime = value;
                if (mMinShowTime > mMaxShowTime)
                {
                    MaxShowTime = mMinShowTime;
                }
                ComputeSegmentTime();
            }
        }

            [ExposedProperty("Min hide time", "The minimum time to not to show any backgrounds (secs)", SubCategory = "Timings"), FloatLimits(Min = 0f)]
        public float MinHideTime
        {
            get
            {
                return mMinHideTime;
            }
            // Keeps the minimum hide time at or below the maximum in the same way as MinShowTime,
            // then re-rolls the current segment.
            set
            {
                mMinHideTime = value;
                if (mMinHideTime > mMaxHideTime)
                {
                    MinHideTime = mMaxHideTime;
                }
                ComputeSegmentTime();
            }
        }

            [ExposedProperty("Max hide time", "The maximum time to not to show any backgrounds (secs)", SubCategory = "Timings"), FloatLimits(Min = 0f)]
        public float MaxHideTime
        {
            get
            {
                return mMaxHideTime;
            }
            // Keeps the maximum hide time at or above the minimum, then re-rolls the current
            // segment.
            set
            {
                mMaxHideTime = value;
                if (mMinHideTime > mMaxHideTime)
                {
                    MaxHideTime = mMinHideTime;
                }
                ComputeSegmentTime();
            }
        }

            [ExposedProperty("Fade time", SubCategory="Timings")]
        public float FadeTime
        {
            get
            {
                return mFadeTime;
            }
            // Re-rolls the current segment. That means a change here also picks a new show or hide
            // length when the controller is not fading.
            set
            {
                mFadeTime = value;
                ComputeSegmentTime();
            }
        }

            [ExposedProperty("Allow use", SubCategory="Textures")]
        public bool UseTexture
        {
            get
            {
                return mUseTexture;
            }
            set
            {
                mUseTexture = value;
            }
        }

            [ExposedProperty("Min show time", "The minimum time to display a texture (in seconds)", SubCategory="Textures"), FloatLimits(Min=0f)]
        public float MinTextureShowTime
        {
            get
            {
                return mMinTextureShowTime;
            }
            // After clamping, re-rolls the display time for the current item by its type. When no
            // item is loaded, the null cast passes the type checks and falls to the texture range.
            // The time already elapsed on the item is kept.
            set
            {
                mMinTextureShowTime = value;
                if (mMinTextureShowTime > mMaxTextureShowTime)
                {
                    MinTextureShowTime = mMaxTextureShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Max show time", "The maximum time to display a texture (in seconds)", SubCategory = "Textures"), FloatLimits(Min = 0f)]
        public float MaxTextureShowTime
        {
            get
            {
                return mMaxTextureShowTime;
            }
            // Keeps the maximum at or above the minimum, then re-rolls the current item's display
            // time.
            set
            {
                mMaxTextureShowTime = value;
                if (mMinTextureShowTime > mMaxTextureShowTime)
                {
                    MaxTextureShowTime = mMinTextureShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Allow use", SubCategory="Videos")]
        public bool UseVideo
        {
            get
            {
                return mUseVideo;
            }
            set
            {
                mUseVideo = value;
            }
        }

            [ExposedProperty("Play mode", SubCategory="Videos")]
        public ADynamicTexture.ePlayModes VideoPlayMode
        {
            get
            {
                return mVidPlayMode;
            }
            // Applies the new mode to the current item at once, not only to items loaded later.
            set
            {
                mVidPlayMode = value;
                SetPlayMode((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Min show time", "The minimum time to display a video (in seconds)", SubCategory = "Videos"), FloatLimits(Min = 0f)]
        public float MinVideoShowTime
        {
            get
            {
                return mMinVideoShowTime;
            }
            // Clamps against the maximum as the other minimum setters do, then re-rolls the
            // current item's display time.
            set
            {
                mMinVideoShowTime = value;
                if (mMinVideoShowTime > mMaxVideoShowTime)
                {
                    MinVideoShowTime = mMaxVideoShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Max show time", "The maximum time to display a video (in seconds)", SubCategory = "Videos"), FloatLimits(Min = 0f)]
        public float MaxVideoShowTime
        {
            get
            {
                return mMaxVideoShowTime;
            }
            // Keeps the maximum at or above the minimum, then re-rolls the current item's display
            // time.
            set
            {
                mMaxVideoShowTime = value;
                if (mMinVideoShowTime > mMaxVideoShowTime)
                {
                    MaxVideoShowTime = mMinVideoShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Allow use", SubCategory = "Live devices")]
        public bool UseLive
        {
            get
            {
                return mUseLive;
            }
            set
            {
                mUseLive = value;
            }
        }

            [ExposedProperty("Play mode", SubCategory = "Live devices")]
        public ADynamicTexture.ePlayModes LivePlayMode
        {
            get
            {
                return mMediaPlayMode;
            }
            // Applies at once to the current item if it is dynamic. A video item then gets its
            // video mode back from the second check in SetPlayMode.
            set
            {
                mMediaPlayMode = value;
                SetPlayMode((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Min show time", "The minimum time to display a live stream (in seconds)", SubCategory = "Live devices"), FloatLimits(Min = 0f)]
        public float MinLiveShowTime
        {
            get
            {
                return mMinLiveShowTime;
            }
            // Clamps against the maximum, then re-rolls the current item's display time.
            set
            {
                mMinLiveShowTime = value;
                if (mMinLiveShowTime > mMaxLiveShowTime)
                {
                    MinLiveShowTime = mMaxLiveShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }

            [ExposedProperty("Max show time", "The maximum time to display a live stream (in seconds)", SubCategory = "Live devices"), FloatLimits(Min = 0f)]
        public float MaxLiveShowTime
        {
            get
            {
                return mMaxLiveShowTime;
            }
            // Keeps the maximum at or above the minimum, then re-rolls the current item's display
            // time.
            set
            {
                mMaxLiveShowTime = value;
                if (mMinLiveShowTime > mMaxLiveShowTime)
                {
                    MaxLiveShowTime = mMinLiveShowTime;
                }
                SetDisplayTime((ATexture)mMediaUnderlay.Target);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Advances the fade cycle and the media timer, then derives zoom, rotation and hue from
        /// the audio. The media timer does not advance in the Out state, so no new items are loaded
        /// while nothing is visible.
        /// </summary>
        protected override void glUpdateState(float iElapsedTime)
        {
            //Update state
            if (mState == eState.FadingIn)
            {
                //Update A
                mColour.Alpha += iElapsedTime / mSegmentTime;
                // Alpha rises by elapsed time divided by the fade time, reaching 1 after the fade
                // time has passed. For example, a 5 s fade at 60 frames per second adds about
                // 0.0033 per frame. A fade time of 0 gives an infinite step, so the fade completes
                // on the first update.
                if (mColour.Alpha >= 1.0f)
                {
                    mColour.Alpha = 1.0f;
                    mState = eState.In;
                    mSegmentElapsedTime = 0.0f;
                    // Called after the state change because it picks the segment length from the
                    // new state, here a show time between the minimum and maximum.
                    ComputeSegmentTime();
                }
                // In this branch the timer is checked before the frame's time is added. The other
                // branches add it first.
                if (mMediaItemElapsedTime > mMediaDisplayTime)
                {
                    UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(LoadNextTexture),true);
                    mMediaItemElapsedTime = 0;
                }
                mMediaItemElapsedTime += iElapsedTime;
            }
            else if (mState == eState.FadingOut)
            {
                //Update A
                mColour.Alpha -= iElapsedTime / mSegmentTime;
                // Falling below zero is clamped to exactly 0 before switching to Out, so the next
                // fade-in starts from nothing.
                if (mColour.Alpha <= 0.0f)
                {
                    mColour.Alpha = 0.0f;
                    mState = eState.Out;
                    mSegmentElapsedTime = 0.0f;
                    // Now in Out, this picks a hide time between the minimum and maximum hide
                    // times.
                    ComputeSegmentTime();
                }
                mMediaItemElapsedTime += iElapsedTime;
                if (mMediaItemElapsedTime > mMediaDisplayTime)
                {
                    UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(LoadNextTexture),true);
                    mMediaItemElapsedTime = 0;
                }
            }
            else if (mState == eState.In)
            {
                mSegmentElapsedTime += iElapsedTime;
                // The elapsed time is not reset on entering FadingOut, because fading is measured
                // by alpha alone. It is reset when Out is reached.
                if (mSegmentElapsedTime > mSegmentTime)
                {
                    mState = eState.FadingOut;
                    ComputeSegmentTime();
                }
                mMediaItemElapsedTime += iElapsedTime;
                if (mMediaItemElapsedTime > mMediaDisplayTime)
                {
                    UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(LoadNextTexture),true);
                    mMediaItemElapsedTime = 0;
                }
            }
            else if (mState == eState.Out)
            {
                mSegmentElapsedTime += iElapsedTime;
                if (mSegmentElapsedTime > mSegmentTime)
                {
                    // The reset and state change happen before ComputeSegmentTime, so the new
                    // segment gets the fade time.
                    mSegmentElapsedTime = 0.0f;
                    mState = eState.FadingIn;
                    ComputeSegmentTime();
                }
            }

            // For example, with base zoom 1, beat zoom 3 and volume times smoothed beat equal to
            // 100, the zoom is 1 + 3 × 100 / 500 = 1.6.
            mZoom = mBaseZoom + mBeatZoom * (1.0f/500.0f) * mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue;
            // The base term turns 5 degrees per second, and the beat term adds 0.25 × beat rotate
            // × volume × beat per second. The modulo keeps the angle within one turn.
            mRotate += mBaseRotate * iElapsedTime * 25.0f
                + 0.25f * mBeatRotate * iElapsedTime * mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue;
            mRotate = mRotate % 360;
            // With no beat, hue advances by a third per second. The beat multiplies that rate, and
            // the value wraps at 360.
            mColour.Hue = (mColour.Hue + (1.0f + mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume) * iElapsedTime / 3.0f) % 360.0f;
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // The foreground is drawn first and unconditionally. IsReady reports false while its
            // target is unset.
            mForegroundScene.Target.glUpdateAndDrawScene(iFrameIndex,iElapsedTime);
            if (mMediaUnderlay.Target != null)
            {
                // Both branches finish with an identity model-view matrix under a pixel-sized
                // orthographic projection. The rotate branch then applies the spin about the
                // screen's z axis.
                if (mDisplayMode == eMode.Rotate)
                {
                    Gl.glLoadIdentity();
                    glSetCustomOrtho();
                    Gl.glRotatef(mRotate, 0f, 0f, 1f);
                    ITexture aTexture = mRenderer.glGetCurrentFrameSceneTexture(mMediaUnderlay.Target);
                    
                    aTexture.glBindTexture();
                    mColour.glSetColor();
                    // The alpha is folded into RGB with a fixed alpha of 1, because the blend
                    // below ignores source alpha. At zero fade, the source is black and the scene
                    // below is left unchanged.
                    Gl.glColor4f(mColour.Red*mColour.Alpha, mColour.Green*mColour.Alpha, mColour.Blue*mColour.Alpha, 1.0f);
                    // This blend computes src × (1 − dst) + dst, a screen-style blend that can
                    // only lighten the foreground.
                    Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ONE);
                    Gl.glBegin(Gl.GL_QUADS);
                    {
                        // Half the screen diagonal is used so that a quad at least this size
                        // covers the screen at any rotation. For example, 800×600 gives a diagonal
                        // of 1000 and sr = 500.
                        float sr = (float)Math.Sqrt(mRenderer.Target.Width * mRenderer.Target.Width + 
                            mRenderer.Target.Height * mRenderer.Target.Height)/ 2.0f;
                        sr *= mZoom;
                        // For tall textures (ratio below 1), the width stays at sr and the height
                        // grows. Otherwise the height stays at sr and the width grows. Either way
                        // the shorter side is sr, which keeps the screen covered while spinning.
                        if (aTexture.WidthHeightRatio < 1.0f)
                        {
                            Gl.glTexCoord2f(0f,0f);
                            Gl.glVertex2f(-sr, -sr/aTexture.WidthHeightRatio);

                            Gl.glTexCoord2f(0f,1f);
                            Gl.glVertex2f(-sr, sr/aTexture.WidthHeightRatio);

                            Gl.glTexCoord2f(1f,1f);
                            Gl.glVertex2f(sr, sr/aTexture.WidthHeightRatio);

                            Gl.glTexCoord2f(1f,0f);
                            Gl.glVertex2f(sr, -sr/aTexture.WidthHeightRatio);
                        }
                        else
                        {
                            Gl.glTexCoord2f(0f,0f);
                            Gl.glVertex2f(-sr * aTexture.WidthHeightRatio, -sr);

                            Gl.glTexCoord2f(0f,1f);
                            Gl.glVertex2f(-sr * aTexture.WidthHeightRatio, sr);

                            Gl.glTexCoord2f(1f,1f);
                            Gl.glVertex2f(sr * aTexture.WidthHeightRatio, sr);

                            Gl.glTexCoord2f(1f,0f);
                            Gl.glVertex2f(sr * aTexture.WidthHeightRatio, -sr);
                        }
                    }
                    Gl.glEnd();
                }
                else
                {
                    glSetCustomOrtho();
                    Gl.glLoadIdentity();
                    Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
                    ITexture aTexture = mRenderer.glGetCurrentFrameSceneTexture(mMediaUnderlay.Target);
                    aTexture.glBindTexture();
                    mColour.glSetColor();
                    Gl.glColor4f(mColour.Red * mColour.Alpha, mColour.Green * mColour.Alpha, mColour.Blue * mColour.Alpha, 1.0f);
                    Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ONE);
                    Gl.glBegin(Gl.GL_QUADS);
                    {
                        // Compares the texture's aspect ratio with the screen's to fill the
                        // screen, cropping the longer side. For example, a 1.78 texture on an
                        // 800×600 screen (1.33) uses half-height 300 and spans ±533 horizontally.
                        if (aTexture.WidthHeightRatio / mRenderer.Target.WidthHeightRatio >= 1.0f)
                        {
                            float r = (mRenderer.Target.Height / 2.0f);
                            Gl.glTexCoord2f(0f,0f);
                            Gl.glVertex2f(-r * aTexture.WidthHeightRatio * mZoom, -r * mZoom);

                            Gl.glTexCoord2f(0f,1f);
                            Gl.glVertex2f(-r * aTexture.WidthHeightRatio * mZoom, r * mZoom);

                            Gl.glTexCoord2f(1f,1f);
                            Gl.glVertex2f(r * aTexture.WidthHeightRatio * mZoom, r * mZoom);

                            Gl.glTexCoord2f(1f,0f);
                            Gl.glVertex2f(r * aTexture.WidthHeightRatio * mZoom, -r * mZoom);
                        }
                        else
                        {
                            // The texture is relatively taller than the screen, so the quad
                            // matches the screen width and extends past the top and bottom.
                            float r = (mRenderer.Target.Width / 2.0f);
                            Gl.glTexCoord2f(0f,0f);
                            Gl.glVertex2f(-r * mZoom, -r/aTexture.WidthHeightRatio * mZoom);

                            Gl.glTexCoord2f(0f,1f);
                            Gl.glVertex2f(-r * mZoom, r / aTexture.WidthHeightRatio * mZoom);

                            Gl.glTexCoord2f(1f,1f);
                            Gl.glVertex2f(r * mZoom, r/aTexture.WidthHeightRatio * mZoom);

                            Gl.glTexCoord2f(1f,0f);
                            Gl.glVertex2f(r * mZoom, -r/aTexture.WidthHeightRatio * mZoom);
                        }
                    }
                    Gl.glEnd();
                }
                // Restores the perspective and the normal alpha blend so later drawing is not
                // screen-blended. This only runs when the underlay was drawn, which is the only
                // case where the blend was changed.
                glSetDefaultPerspective();
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            }
        }

        /// <summary>
        /// Sets a projection in pixel units centred on the origin. For example, 800×600 gives x
        /// from −400 to 400 and y from −300 to 300. It leaves the matrix mode on model-view, which
        /// both draw branches rely on for their following glLoadIdentity and glRotatef.
        /// </summary>
        public void glSetCustomOrtho()
        {
            float w = mRenderer.Target.Width / 2.0f;
            float h = mRenderer.Target.Height / 2.0f;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(-w, w, -h, h);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            return;
        }

        /// <summary>
        /// Runs on the utility thread. It picks a media type by weight over the enabled types only,
        /// with the ranges laid out in the order background, video, live. For example, with weights
        /// 2, 3 and 5 all enabled, the total is 10. A roll of 4.2 picks a video and a roll of 7
        /// picks a live feed. A disabled type takes no range, so with textures off the video range
        /// starts at 0.
        /// </summary>
        private void LoadNextTexture()
        {
            ATexture aTexture = null;
            float aTotalWeight = 0f;
            float aTotalVideo = mMediaManager.TotalVideoWeight;
            float aTotalLive = mMediaManager.TotalLiveWeight;
            float aTotalBack = mMediaManager.TotalBackgroundWeight;
            if (mUseVideo) { aTotalWeight += aTotalVideo; }
            if (mUseTexture) { aTotalWeight += aTotalBack; }
            if (mUseLive) { aTotalWeight += aTotalLive; }
            float aChoice = (float)(mRandom.NextDouble() * aTotalWeight);
            try
            {
                if (mUseTexture)
                {
                    if (aChoice < aTotalBack)
                    {
                        aTexture = mMediaManager.CreateWeightedBackground();
                    }
                    else if (mUseVideo)
                    {
                        if (aChoice < aTotalBack + aTotalVideo)
                        {
                            aTexture = mMediaManager.CreateWeightedVideo();
                        }
                        else if (mUseLive)
                        {
                            aTexture = mMediaManager.CreateWeightedLive();
                        }
                    }
                    else if (mUseLive)
                    {
                        aTexture = mMediaManager.CreateWeightedLive();
                    }
                }
                else if (mUseVideo)
                {
                    if (aChoice < aTotalVideo)
                    {
                        aTexture = mMediaManager.CreateWeightedVideo();
                    }
                    else if (mUseLive)
                    {
                        aTexture = mMediaManager.CreateWeightedLive();
                    }
                }
                else if (mUseLive)
                {
                    // If no type is enabled, nothing is created and the underlay is cleared to
                    // null below.
                    aTexture = mMediaManager.CreateWeightedLive();
                }
                // Videos start at a random position from 0 to 99.
                if (aTexture is VideoTexture)
                {
                    (aTexture as VideoTexture).Position = mRandom.Next(100);
                }
                SetPlayMode(aTexture);
                SetDisplayTime(aTexture);
            }
            catch (MediaException aEx)
            {
                Logger.Singleton.newLogEvent(Logger.eLogEventType.Error, aEx.Message, aEx.StackTrace);
                // A zero display time makes the next showing update queue another load. The
                // underlay is still replaced below with whatever was assigned, possibly null.
                mMediaDisplayTime = 0.0f;
            }
            mMediaUnderlay.SetTargetDisposeOfOld(aTexture);
        }

        /// <summary>
        /// Every dynamic texture gets the live play mode and is started. Because the video check
        /// comes second, a video that also passes the first check ends with the video play mode.
        /// Null input matches neither check and is ignored.
        /// </summary>
        private void SetPlayMode(ATexture iTexture)
        {
            if (iTexture is ADynamicTexture)
            {
                (iTexture as ADynamicTexture).PlayMode = mMediaPlayMode;
                (iTexture as ADynamicTexture).Playing = true;
            }
            if (iTexture is VideoTexture)
            {
                (iTexture as VideoTexture).PlayMode = mVidPlayMode;
            }
        }
        /// <summary>
        /// Rolls a uniform time within the range for the item's type. For example, a video with
        /// range 10–30 and a roll of 0.25 gets 15 s. Video is tested before the general dynamic
        /// case so videos use their own range. Anything that is not dynamic, including null, uses
        /// the texture range.
        /// </summary>
        private void SetDisplayTime(ATexture iTexture)
        {
            if (iTexture is VideoTexture)
            {
                mMediaDisplayTime = mMinVideoShowTime + (float)mRandom.NextDouble() * (mMaxVideoShowTime - mMinVideoShowTime);
            }
            else if (iTexture is ADynamicTexture)
            {
                mMediaDisplayTime = mMinLiveShowTime + (float)mRandom.NextDouble() * (mMaxLiveShowTime - mMinLiveShowTime);
            }
            else
            {
                mMediaDisplayTime = mMinTextureShowTime + (float)mRandom.NextDouble() * (mMaxTextureShowTime - mMinTextureShowTime);
            }
        }

        /// <summary>
        /// Reads mState, so callers change the state first. For example, the In state with show
        /// range 10–60 and a roll of 0.5 gives 35 s. Both fading states use the fixed fade time.
        /// </summary>
        private void ComputeSegmentTime()
        {
            if (mState == eState.In)
            {
                mSegmentTime = mMinShowTime + (float)mRandom.NextDouble() * (mMaxShowTime - mMinShowTime);
            }
            else if (mState == eState.Out)
            {
                mSegmentTime = mMinHideTime + (float)mRandom.NextDouble() * (mMaxHideTime - mMinHideTime);
            }
            else
            {
                mSegmentTime = mFadeTime;
            }
        }
        #endregion

        /// <summary>
        /// The settings are written in a fixed order that FromLogItem reads back in exactly that
        /// order, so a new field must go at the same position in both. Runtime state such as alpha,
        /// rotation and the current media item is not saved.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendFloat(mMaxLiveShowTime);
            iBuilder.AppendFloat(mMinLiveShowTime);
            iBuilder.AppendString(mMediaPlayMode.ToString());
            iBuilder.AppendBool(mUseLive);
            iBuilder.AppendFloat(mMaxVideoShowTime);
            iBuilder.AppendFloat(mMinVideoShowTime);
            iBuilder.AppendString(mVidPlayMode.ToString());
            iBuilder.AppendBool(mUseVideo);
            iBuilder.AppendFloat(mMaxTextureShowTime);
            iBuilder.AppendFloat(mMinTextureShowTime);
            iBuilder.AppendBool(mUseTexture);
            iBuilder.AppendFloat(mFadeTime);
            iBuilder.AppendFloat(mMaxShowTime);
            iBuilder.AppendFloat(mMinShowTime);
            iBuilder.AppendFloat(mMaxHideTime);
            iBuilder.AppendFloat(mMinHideTime);
            iBuilder.AppendFloat(mBeatZoom);
            iBuilder.AppendFloat(mBaseZoom);
            iBuilder.AppendString(mDisplayMode.ToString());
            iBuilder.AppendScene(mForegroundScene.Target);
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters. No min/max clamping or re-roll
        /// happens, and the current segment and display time keep their old values until the next
        /// change. Enum.Parse throws on a name that is not in the enum.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mMaxLiveShowTime = iLogItem.ReadFloat();
            mMinLiveShowTime = iLogItem.ReadFloat();
            mMediaPlayMode = (ADynamicTexture.ePlayModes)Enum.Parse(typeof(ADynamicTexture.ePlayModes), iLogItem.ReadString());
            mUseLive = iLogItem.ReadBool();
            mMaxVideoShowTime = iLogItem.ReadFloat();
            mMinVideoShowTime = iLogItem.ReadFloat();
            mVidPlayMode = (ADynamicTexture.ePlayModes)Enum.Parse(typeof(ADynamicTexture.ePlayModes), iLogItem.ReadString());
            mUseVideo = iLogItem.ReadBool();
            mMaxTextureShowTime = iLogItem.ReadFloat();
            mMinTextureShowTime = iLogItem.ReadFloat();
            mUseTexture = iLogItem.ReadBool();
            mFadeTime = iLogItem.ReadFloat();
            mMaxShowTime = iLogItem.ReadFloat();
            mMinShowTime = iLogItem.ReadFloat();
            mMaxHideTime = iLogItem.ReadFloat();
            mMinHideTime = iLogItem.ReadFloat();
            mBeatZoom = iLogItem.ReadFloat();
            mBaseZoom = iLogItem.ReadFloat();
            mDisplayMode = (eMode)Enum.Parse(typeof(eMode), iLogItem.ReadString());
            mForegroundScene.SetTarget(iLogItem.ReadDrawable());
        }

        /// <summary>
        /// Disposes the current media item held by the underlay reference. This method does not
        /// dispose the foreground target.
        /// </summary>
        protected override void DisposeActions(bool iDisposing)
        {
            base.DisposeActions(iDisposing);
            if (mMediaUnderlay.Target != null)
            {
                mMediaUnderlay.Target.Dispose();
            }
        }

        /// <summary>
        /// Readiness depends only on the foreground, because glDrawScene calls it unconditionally
        /// but skips a missing media item.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                if (mForegroundScene.Target == null)
                {
                    return false;
                }
                return mForegroundScene.Target.IsReady;
            }
        }
    }
}
