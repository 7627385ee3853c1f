/*
 * Draws an underlay scene and periodically overlays a logo texture on it at one of nine screen
 * positions, fading the logo in and out. glUpdateState runs a cycle Out, Loading, FadingIn, In,
 * FadingOut, back to Out; ComputeSegmentTime sets each stage's length, and Alpha ramps during the
 * fades. Leaving Out queues LoadNextTexture on the utility thread and picks a new position from
 * the enabled slots. LoadNextTexture swaps the logo and sets mLoaded, which lets Loading advance.
 * glDrawScene draws the underlay, then the logo quad sized from the shorter screen edge with the
 * chosen blend mode.
 */
using System;
using System.Collections.Generic;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using PrisaZo.Logging;
using PrisaZo.Utils;
using PrisaZo.OpenGl;

namespace PrisaZo.Scenes.Controllers
{
	[SceneInfo("Prisarel", "Logo overlay controller", 1f)]
  internal class LogoController : AController
  {
    public enum eBlendType { Solid, Additive, Conjunctive, Min, Max, Subtract }
    public enum eHAlignment { Left, Center, Right }
    public enum eVAlignment { Top, Center, Bottom }
    private enum eState { FadingOut, Loading, FadingIn, In, Out }

    #region Member variables
    protected TextureRef mChild;
    protected SceneRef mUnderlay;
		/// <summary>
		/// mChild holds the logo texture and mUnderlay the scene drawn beneath it; both are
		/// reported as descendants.
		/// </summary>
		protected Set<SceneRef> mDescendants = new Set<SceneRef>();
    private float mAlpha = 1;
    public eBlendType mBlend;
    private eHAlignment mHAlign = eHAlignment.Right;
    private eVAlignment mVAlign = eVAlignment.Bottom;
    private float mPadding = 0.015f;
    private float mLongExtent = 0.3f;
    private float mShortExtent = 0.15f;
    private float mSegmentTime;
    private double mElapsedTime;
    /// <summary>
    /// Current stage of the cycle. mSegmentTime is the length of this stage and mElapsedTime the
    /// time spent in it, although the fades track progress through Alpha instead.
    /// </summary>
    private eState mState = eState.Out;
    private float mFadeTime = 2.0f;
    private float mMinShowTime = 10f;
    private float mMaxShowTime = 20f;
    private float mMinHideTime = 60f;
    private float mMaxHideTime = 120f;
		/// <summary>
		/// Written by LoadNextTexture on the utility thread and polled in glUpdateState. It starts
		/// true, so the first fade-in needs no load.
		/// </summary>
		private bool mLoaded = true;
    /// <summary>
    /// Allowed positions by index: 0 to 2 are the left column, 3 to 5 the centre column and 6 to 8
    /// the right column, with index % 3 giving top, centre or bottom.
    /// </summary>
    private bool[] mPositions = new bool[9];
    private MediaManager mMediaManager = MediaManager.Singleton;
    #endregion

    public LogoController()
    {
      mChild = new TextureRef(this);
			mUnderlay = new SceneRef(this);

			mDescendants.Add(mChild);
			mDescendants.Add(mUnderlay);

      // Only Bottom Left (2) and Bottom Right (8) start enabled.
      mPositions[2] = true;
      mPositions[8] = true;

			// The first logo fades in right away from Alpha 0, with the fade time as the segment
			// length.
			this.Alpha = 0f;
      mState = eState.FadingIn;
      ComputeSegmentTime();
      mElapsedTime = 0;
      try
      {
        // A failed load is ignored here. mChild is then left without a target, so glDrawScene
        // skips the overlay and IsReady returns false.
        mChild.SetTarget(mMediaManager.CreateWeightedLogo());
      }
      catch (AvException) { }
    }

    protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
    {
			mUnderlay.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);
      if (mChild.Target != null)
      {
        Tao.OpenGl.Gl.glLoadIdentity();
        glSetDefaultOrtho();

        // With blending on, a full-screen black quad under GL_SRC_ALPHA, GL_ONE adds nothing to
        // the colour but adds alpha 1 to the destination, so in a clamped buffer every pixel ends
        // with alpha 1. The depth clear then keeps the underlay's depth from hiding the logo.
        Tao.OpenGl.Gl.glColor4f(0, 0, 0, 1f);
        Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
        Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE);
        Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
        Tao.OpenGl.Gl.glTexCoord2f(0, 0); Tao.OpenGl.Gl.glVertex2f(0, 0);
        Tao.OpenGl.Gl.glTexCoord2f(0, 1); Tao.OpenGl.Gl.glVertex2f(0, 1);
        Tao.OpenGl.Gl.glTexCoord2f(1, 1); Tao.OpenGl.Gl.glVertex2f(1, 1);
        Tao.OpenGl.Gl.glTexCoord2f(1, 0); Tao.OpenGl.Gl.glVertex2f(1, 0);
        Tao.OpenGl.Gl.glEnd();
        Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
        Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

        ITexture i = mRenderer.glGetCurrentFrameSceneTexture(mChild.Target);
        i.glBindTexture();

        Tao.OpenGl.Gl.glColor4f(mAlpha, mAlpha, mAlpha, 1);
        // Solid fades through alpha with ordinary blending. Additive sets nothing more, so it
        // keeps GL_SRC_ALPHA, GL_ONE from the black quad. Min, Max and Subtract change only the
        // equation. Conjunctive (GL_DST_COLOR, GL_ZERO) multiplies the screen by the logo colour.
        if (mBlend == eBlendType.Solid)
        {
          Tao.OpenGl.Gl.glColor4f(1, 1, 1, mAlpha);
          Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
        }
        else if (mBlend == eBlendType.Min)
          Tao.OpenGl.Gl.glBlendEquation(Tao.OpenGl.Gl.GL_MIN_EXT);
        else if (mBlend == eBlendType.Max)
          Tao.OpenGl.Gl.glBlendEquation(Tao.OpenGl.Gl.GL_MAX_EXT);
        else if (mBlend == eBlendType.Subtract)
          Tao.OpenGl.Gl.glBlendEquation(Tao.OpenGl.Gl.GL_FUNC_REVERSE_SUBTRACT_EXT);
        else if (mBlend == eBlendType.Conjunctive)
          Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_DST_COLOR, Tao.OpenGl.Gl.GL_ZERO);

        // Limits in pixels come from the shorter screen side s: long edge s*mLongExtent, short
        // edge s*mShortExtent, padding s*mPadding. For example, at 1920x1080: s = 1080, maxP =
        // 324, minP = 162, padP = 16.2.
        float maxP = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mLongExtent;
        float minP = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mShortExtent;
        float padP = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mPadding;

        float max = 0;
        // For a wide logo the height is the smaller of the short-edge limit and the height whose
        // width meets the long-edge limit. A ratio of 4 gives min(162, 81) = 81 px, so max =
        // 81/1080 = 0.075 of the screen height. A tall logo swaps the roles.
        if (i.WidthHeightRatio > 1)
        {
          max = Math.Min(minP, maxP / i.WidthHeightRatio);
          max /= mRenderer.Target.Height;
        }
        else
        {
          max = Math.Min(maxP, minP / i.WidthHeightRatio);
          max /= mRenderer.Target.Height;
        }
        // Correct the ratio
        float width = max / mRenderer.Target.WidthHeightRatio * (float)i.WidthHeightRatio;

        // Positions
        float left = padP / mRenderer.Target.Width;
        // Width converts the height fraction through the screen ratio and scales it by the logo
        // ratio: 0.075 / 1.78 * 4 ≈ 0.169, or 324 px. Left keeps the padding offset, and Right
        // gives 1 - 0.169 - 0.0084 ≈ 0.823.
        if (mHAlign == eHAlignment.Center)
          left = 0.5f - width / 2.0f;
        else if (mHAlign == eHAlignment.Right)
          left = 1 - width - padP / mRenderer.Target.Width;
        // The vertical rule mirrors the horizontal one. Bottom keeps the padding offset from 0
        // (0.015 here), Top puts the far edge one padding from 1, and Center centres the quad.
        float top = padP / mRenderer.Target.Height;
        if (mVAlign == eVAlignment.Center)
          top = 0.5f - (max * 0.5f);
        else if (mVAlign == eVAlignment.Top)
          top = 1 - max - padP / mRenderer.Target.Height;
        float right = left + width;
        float bottom = top + max;

        Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
        Tao.OpenGl.Gl.glTexCoord2f(0, 0); Tao.OpenGl.Gl.glVertex2f(left, top);
        Tao.OpenGl.Gl.glTexCoord2f(0, 1); Tao.OpenGl.Gl.glVertex2f(left, bottom);
        Tao.OpenGl.Gl.glTexCoord2f(1, 1); Tao.OpenGl.Gl.glVertex2f(right, bottom);
        Tao.OpenGl.Gl.glTexCoord2f(1, 0); Tao.OpenGl.Gl.glVertex2f(right, top);
        Tao.OpenGl.Gl.glEnd();

        // Conjunctive draws a second pass with white and GL_ZERO, GL_SRC_ALPHA, which scales the
        // screen under the quad by the incoming alpha.
        if (mBlend == eBlendType.Conjunctive)
        {
          Tao.OpenGl.Gl.glColor4f(1, 1, 1, 1);
          Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_ZERO, Tao.OpenGl.Gl.GL_SRC_ALPHA);
          Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
          Tao.OpenGl.Gl.glTexCoord2f(0, 0); Tao.OpenGl.Gl.glVertex2f(left, top);
          Tao.OpenGl.Gl.glTexCoord2f(0, 1); Tao.OpenGl.Gl.glVertex2f(left, bottom);
          Tao.OpenGl.Gl.glTexCoord2f(1, 1); Tao.OpenGl.Gl.glVertex2f(right, bottom);
          Tao.OpenGl.Gl.glTexCoord2f(1, 0); Tao.OpenGl.Gl.glVertex2f(right, top);
          Tao.OpenGl.Gl.glEnd();
        }
      }
      // Restores perspective, the add equation and standard alpha blending on every call, even
      // when no logo was drawn, so later drawing sees this state.
      glSetDefaultPerspective();
      Tao.OpenGl.Gl.glBlendEquation(Tao.OpenGl.Gl.GL_FUNC_ADD_EXT);
      Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
    }

    protected override void glUpdateState(float iElapsedTime)
    {
      base.glUpdateState(iElapsedTime);

      // Loading waits until LoadNextTexture has set mLoaded, then starts a fade-in.
      if (mState == eState.Loading)
        if (mLoaded)
        {
          mState = eState.FadingIn;
          ComputeSegmentTime();
        }

      if (mState == eState.FadingIn)
      {
        // Alpha moves by dt / fade time on each update. With a 2 s fade at 60 updates per second,
        // each step adds about 0.0083, so full opacity takes 2 s. Reaching 1 starts a random show
        // time.
        Alpha += iElapsedTime / mSegmentTime;
        if (Alpha >= 1)
        {
          Alpha = 1;
          mState = eState.In;
          mElapsedTime = 0;
          ComputeSegmentTime();
        }
      }
      else if (mState == eState.FadingOut)
      {
        // Reaching 0 clamps Alpha and starts a random hide time.
        Alpha -= iElapsedTime / mSegmentTime;
        if (Alpha <= 0)
        {
          Alpha = 0;
          mState = eState.Out;
          mElapsedTime = 0;
          ComputeSegmentTime();
        }
      }
      else
      {
        // In, Out and Loading all count elapsed time, but only In and Out act once it passes
        // mSegmentTime. In becomes FadingOut before the Out check runs, so one update never takes
        // both branches.
        mElapsedTime += iElapsedTime;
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
            mElapsedTime = 0;
            mState = eState.Loading;
            mLoaded = false;
            // The next logo loads in the background while the position is chosen. If no position
            // is enabled, the state returns to Out with mElapsedTime 0 and the old segment time,
            // so the hide period repeats.
            UtilityThread.Singleton.Enqueue(new UtilityThread.WorkDelegate(LoadNextTexture), true);
            int p = ChoosePosition();
            if (p == -1)
              mState = eState.Out;
            else
            {
              // Index / 3 picks the column and index % 3 the row, e.g. 8 gives Right and Bottom,
              // and 4 gives Center and Center.
              if (p >= 0 && p < 3)
                mHAlign = eHAlignment.Left;
              else if (p >= 3 && p < 6)
                mHAlign = eHAlignment.Center;
              else if (p >= 6 && p < 9)
                mHAlign = eHAlignment.Right;
              if (p >= 0 && p % 3 == 0)
                mVAlign = eVAlignment.Top;
              else if (p >= 0 && p % 3 == 1)
                mVAlign = eVAlignment.Center;
              else if (p >= 0 && p % 3 == 2)
                mVAlign = eVAlignment.Bottom;
            }
          }
        }
      }
    }

    public override Set<SceneRef> Descendants { get { return mDescendants; } }

    /// <summary>
    /// glDrawScene reads the logo through glGetCurrentFrameSceneTexture, so mChild is always
    /// included, along with whatever the underlay requires. A new set is built on each read.
    /// </summary>
    public override Set<SceneRef> RequiredTexScenes
    {
      get
      {
        Set<SceneRef> ret = new Set<SceneRef>();
        ret.Add(mChild);
        if (mUnderlay.Target != null && mUnderlay.Target.RequiredTexScenes != null)
          foreach (SceneRef r in mUnderlay.Target.RequiredTexScenes)
            ret.Add(r);
        return ret;
      }
    }

    public override bool IsReady
    {
      get
      {
        // Ready only when both targets exist and both report ready.
        if (mUnderlay.Target == null || mChild.Target == null)
          return false;

        return mChild.Target.IsReady && mUnderlay.Target.IsReady;
      }
    }

    private void LoadNextTexture()
    {
      try
      {
        // Runs on the utility thread. A failed load is logged and the old logo is kept. mLoaded is
        // set either way, so Loading still advances.
        mChild.SetTargetDisposeOfOld(mMediaManager.CreateWeightedLogo());
      }
      catch (AvException ex)
      {
        Logger.Singleton.newLogEvent(Logger.eLogEventType.Error, ex.Message, ex.StackTrace);
      }
      mLoaded = true;
    }

    #region Properties
    public float Alpha
    {
      get { return mAlpha; }
      set { mAlpha = value; }
    }

    [ExposedProperty("Blend mode", "The type of blending used")]
    public eBlendType Blend
    {
      get { return mBlend; }
      set { mBlend = value; }
    }

    [ExposedProperty("Padding", "Additional padding around the overlay, as a fraction of the shortest screen edge")]
    [FloatLimits(Min = 0, Max = 0.1f)]
		[Trackbar(0.005f)]
    public float Padding
    {
      get { return mPadding; }
      set { mPadding = value; }
    }

    [ExposedProperty("Long extent", "The maximum length of the long edge of the overlay, as a fraction of the shortest screen edge")]
    [FloatLimits(Min = 0, Max = 1)]
		[Trackbar(0.05f)]
    public float LongExtent
    {
      get { return mLongExtent; }
      set { mLongExtent = value; }
    }

    [ExposedProperty("Short extent", "The maximum length of the short edge of the overlay, as a fraction of the shortest screen edge")]
    [FloatLimits(Min = 0, Max = 1)]
		[Trackbar(0.05f)]
    public float ShortExtent
    {
      get { return mShortExtent; }
      set { mShortExtent = value; }
    }

    [ExposedProperty("Child", "")]
    public SceneRef Child
    {
			get { return mUnderlay; }
    }

    [ExposedProperty("Minimum show time", "The minimum time without showing a logo (in seconds)", SubCategory = "Timings")]
    [FloatLimits(Min = 0)]
    public float MinShowTime
    {
      get { return mMinShowTime; }
      // Each timing setter clamps so the minimum never exceeds the maximum, e.g. setting 25 with a
      // maximum of 20 stores 20. It then draws a new length for the current stage without
      // resetting mElapsedTime.
      set
      {
        mMinShowTime = value;
        if (mMinShowTime > mMaxShowTime)
          mMinShowTime = mMaxShowTime;
        ComputeSegmentTime();
      }
    }

    [ExposedProperty("Maximum show time", "The maximum time to show a logo (in seconds)", SubCategory = "Timings")]
    [FloatLimits(Min = 0)]
    public float MaxShowTime
    {
      get { return mMaxShowTime; }
      set
      {
        mMaxShowTime = value;
        if (mMinShowTime > mMaxShowTime)
          mMaxShowTime = mMinShowTime;
        ComputeSegmentTime();
      }
    }

    [ExposedProperty("Minimum hide time", "The minimum time without showing a logo (in seconds)", SubCategory = "Timings")]
    [FloatLimits(Min = 0)]
    public float MinHideTime
    {
      get { return mMinHideTime; }
      set
      {
        mMinHideTime = value;
        if (mMinHideTime > mMaxHideTime)
          mMinHideTime = mMaxHideTime;
        ComputeSegmentTime();
      }
    }

    [ExposedProperty("Maximum hide time", "The maximum time without showing a logo (in seconds)", SubCategory = "Timings")]
    [FloatLimits(Min = 0)]
    public float MaxHideTime
    {
      get { return mMaxHideTime; }
      set
      {
        mMaxHideTime = value;
        if (mMinHideTime > mMaxHideTime)
          mMaxHideTime = mMinHideTime;
        ComputeSegmentTime();
      }
    }

    [ExposedProperty("Fade time", SubCategory = "Timings")]
    public float FadeTime
    {
      get { return mFadeTime; }
      set
      {
        mFadeTime = value;
        ComputeSegmentTime();
      }
    }

    [ExposedProperty("Top Left", SubCategory = "Allowed positions")]
    public bool TopLeft { get { return mPositions[0]; } set { mPositions[0] = value; } }

    [ExposedProperty("Left", SubCategory = "Allowed positions")]
    public bool Left { get { return mPositions[1]; } set { mPositions[1] = value; } }

    [ExposedProperty("Bottom Left", SubCategory = "Allowed positions")]
    public bool BottomLeft { get { return mPositions[2]; } set { mPositions[2] = value; } }

    [ExposedProperty("Top", SubCategory = "Allowed positions")]
    public bool Top { get { return mPositions[3]; } set { mPositions[3] = value; } }

    [ExposedProperty("Center", SubCategory = "Allowed positions")]
    public bool Center { get { return mPositions[4]; } set { mPositions[4] = value; } }

    [ExposedProperty("Bottom", SubCategory = "Allowed positions")]
    public bool Bottom { get { return mPositions[5]; } set { mPositions[5] = value; } }

    [ExposedProperty("Top Right", SubCategory = "Allowed positions")]
    public bool TopRight { get { return mPositions[6]; } set { mPositions[6] = value; } }

    [ExposedProperty("Right", SubCategory = "Allowed positions")]
    public bool Right { get { return mPositions[7]; } set { mPositions[7] = value; } }

    [ExposedProperty("Bottom Right", SubCategory = "Allowed positions")]
    public bool BottomRight { get { return mPositions[8]; } set { mPositions[8] = value; } }
    #endregion

    #region Logging
    /// <summary>
    /// Values are written in a fixed order that FromLogItem reads back exactly: positions, then
    /// maxima before minima, extents, padding, underlay, and the blend mode as its enum name.
    /// </summary>
    public override void BuildLogItem(LogLineBuilder iBuilder)
    {
      base.BuildLogItem(iBuilder);

      iBuilder.AppendBool(mPositions[0]);
      iBuilder.AppendBool(mPositions[1]);
      iBuilder.AppendBool(mPositions[2]);
      iBuilder.AppendBool(mPositions[3]);
      iBuilder.AppendBool(mPositions[4]);
      iBuilder.AppendBool(mPositions[5]);
      iBuilder.AppendBool(mPositions[6]);
      iBuilder.AppendBool(mPositions[7]);
      iBuilder.AppendBool(mPositions[8]);
      iBuilder.AppendFloat(mMaxShowTime);
      iBuilder.AppendFloat(mMinShowTime);
      iBuilder.AppendFloat(mMaxHideTime);
      iBuilder.AppendFloat(mMinHideTime);
      iBuilder.AppendFloat(mShortExtent);
      iBuilder.AppendFloat(mLongExtent);
      iBuilder.AppendFloat(mPadding);
      iBuilder.AppendScene(mUnderlay.Target);
      iBuilder.AppendString(mBlend.ToString());
    }

    public override void FromLogItem(LogLine iLogItem)
    {
      base.FromLogItem(iLogItem);

      mPositions[0] = iLogItem.ReadBool();
      mPositions[1] = iLogItem.ReadBool();
      mPositions[2] = iLogItem.ReadBool();
      mPositions[3] = iLogItem.ReadBool();
      mPositions[4] = iLogItem.ReadBool();
      mPositions[5] = iLogItem.ReadBool();
      mPositions[6] = iLogItem.ReadBool();
      mPositions[7] = iLogItem.ReadBool();
      mPositions[8] = iLogItem.ReadBool();
      mMaxShowTime = iLogItem.ReadFloat();
      mMinShowTime = iLogItem.ReadFloat();
      mMaxHideTime = iLogItem.ReadFloat();
      mMinHideTime = iLogItem.ReadFloat();
      mShortExtent = iLogItem.ReadFloat();
      mLongExtent = iLogItem.ReadFloat();
      mPadding = iLogItem.ReadFloat();
      mUnderlay.SetTarget(iLogItem.ReadDrawable());
      // Enum.Parse throws if the stored string is not an eBlendType member name.
      mBlend = (eBlendType)Enum.Parse(typeof(eBlendType), iLogItem.ReadString());
    }
    #endregion

    /// <summary>
    /// Returns a random index among the enabled positions, or -1 when none is enabled.
    /// </summary>
    private int ChoosePosition()
    {
      List<int> temp = new List<int>();
      for (int i = 0; i < mPositions.Length; i++)
        if (mPositions[i])
          temp.Add(i);

      if (temp.Count == 0)
        return -1;

      return temp[mRandom.Next(temp.Count)];
    }

    private void ComputeSegmentTime()
    {
      // In draws a show time uniformly between its limits, e.g. 10 + 0.5 × (20 − 10) = 15 s. Out
      // draws a hide time the same way, and every other state uses the fade time.
      if (mState == eState.In)
        mSegmentTime = mMinShowTime + (float)mRandom.NextDouble() * (mMaxShowTime - mMinShowTime);
      else if (mState == eState.Out)
        mSegmentTime = mMinHideTime + (float)mRandom.NextDouble() * (mMaxHideTime - mMinHideTime);
      else
        mSegmentTime = mFadeTime;
    }
  }
}
