/*
 * Composites two scenes. The underlay scene is updated and drawn in full. Then, when an overlay is
 * set, the overlay's current frame texture is drawn as a small quad sized from the shortest target
 * edge, placed by the alignment settings and blended by the chosen mode. GL blend state changed
 * per mode is reset at the end. The required texture scenes are the overlay plus whatever the
 * underlay itself needs.
 */
using System;
using System.Windows.Forms;
using PrisaZo.Scenes.Media;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Overlays
{
    [SceneInfo("Prisarel", "Media in scene", 1.0f)]
    class PictureInPicture : AMediaParent
    {
        #region enumerations

        public enum eBlendType
        {
            Solid, Additive, Conjunctive, Min, Max, Subtract
        }

        public enum eVAlignment { Top, Center, Bottom }

        public enum eHAlignment { Left, Center, Right }

        #endregion

        #region Members

        protected SceneRef mUnderlay;

        float mAlpha = 1f;
        public eBlendType mBlend;

        eHAlignment mHAlign = eHAlignment.Right;
        eVAlignment mVAlign = eVAlignment.Bottom;

        float mPadding = 0.015f;

        float mLongExtent = 0.300f;
        float mShortExtent = 0.150f;

        #endregion

        #region Public methods

        public PictureInPicture()
        {
            // The underlay is tracked as a descendant in addition to the overlay child held by the
            // base class.
            mUnderlay = new SceneRef(this);
            mDescendants.Add(mUnderlay);
        }

        #endregion

        #region Private methods

        protected sealed override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            mUnderlay.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            if (mChild.Target != null)
            {
                Gl.glLoadIdentity();
                glSetDefaultOrtho();

                // Black with GL_SRC_ALPHA, GL_ONE adds zero to the colour channels, so the
                // underlay's colours are unchanged; only a destination alpha channel, if present,
                // is raised to 1. Texturing is off for this quad and turned back on afterwards.
                Gl.glColor4f(0f, 0f, 0f, 1f);

                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(1, 0);
                Gl.glEnd();
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                // Clearing depth keeps the underlay's depth values from hiding the overlay quad.
                Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);

                OpenGl.ITexture lTextureGl = mRenderer.glGetCurrentFrameSceneTexture(mChild.Target);

                lTextureGl.glBindTexture();

                // Scaling the colour by mAlpha fades the overlay in the non-solid modes. Additive
                // has no branch of its own, so with the SRC_ALPHA, ONE function set above it
                // computes destination + mAlpha × texture.
                Gl.glColor4f(mAlpha, mAlpha, mAlpha, 1f);

                if (mBlend == eBlendType.Solid)
                {
                    // Solid uses white with mAlpha as opacity and ordinary alpha blending instead.
                    Gl.glColor4f(1f, 1f, 1f, mAlpha);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                }
                else if (mBlend == eBlendType.Min)
                {
                    // GL_MIN and GL_MAX ignore the blend factors, taking the per-channel minimum
                    // or maximum of the faded overlay and the underlay.
                    Gl.glBlendEquation(Gl.GL_MIN);
                }
                else if (mBlend == eBlendType.Max)
                {
                    Gl.glBlendEquation(Gl.GL_MAX);
                }
                else if (mBlend == eBlendType.Subtract)
                {
                    // With factors SRC_ALPHA and ONE this gives the destination minus the faded
                    // overlay weighted by source alpha, clamped at 0.
                    Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);
                }
                else if (mBlend == eBlendType.Conjunctive)
                {
                    // Multiplies the underlay by the faded overlay colour; a second pass after the
                    // quad applies the texture's alpha.
                    Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
                }
                // Example on a 1920×1080 target with the defaults: the shortest edge of 1080 gives
                // a long-edge limit of 324, a short-edge limit of 162 and 16.2 pixels of padding.
                float lOverlayMaxHeight = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mLongExtent;
                float lOverlayMaxWidth = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mShortExtent;
                float lPadding = Math.Min(mRenderer.Target.Width, mRenderer.Target.Height) * mPadding;

                float lyHeight = 0;
                // For a landscape texture the height is the short edge, capped so the long edge
                // fits: ratio 1.778 gives min(162, 324 / 1.778 = 182.25) = 162 px, which is 0.15.
                // For portrait or square the height is the long edge: ratio 0.5 gives min(324, 162
                // / 0.5) = 324 px, which is 0.3.
                if (lTextureGl.WidthHeightRatio > 1)
                {
                    lyHeight = Math.Min(lOverlayMaxWidth, lOverlayMaxHeight / lTextureGl.WidthHeightRatio);
                    lyHeight /= mRenderer.Target.Height;
                }
                else
                {
                    lyHeight = Math.Min(lOverlayMaxHeight, lOverlayMaxWidth / lTextureGl.WidthHeightRatio);
                    lyHeight /= mRenderer.Target.Height;
                }
                // Converts to a width fraction through both aspect ratios; e.g. 0.15 / 1.778 ×
                // 1.778 = 0.15 of 1920, which is 288 px, the landscape example's long edge.
                float lxWidth = lyHeight / mRenderer.Target.WidthHeightRatio * lTextureGl.WidthHeightRatio;

                // Left is the default, one padding in from x 0. Right with width 0.15 on 1920
                // starts at 1 - 0.15 - 16.2 / 1920 ≈ 0.842. Center ignores padding.
                float lx = lPadding / mRenderer.Target.Width;
                if (mHAlign == eHAlignment.Center)
                    lx = 0.5f - lxWidth / 2;
                else if (mHAlign == eHAlignment.Right)
                    lx = 1 - lxWidth - lPadding / mRenderer.Target.Width;

                // Bottom is the default, one padding up from y 0; Top ends one padding below y 1.
                float ly = lPadding / mRenderer.Target.Height;
                if (mVAlign == eVAlignment.Center)
                    ly = 0.5f - 0.5f * lyHeight;
                else if (mVAlign == eVAlignment.Top)
                    ly = 1 - lyHeight - lPadding / mRenderer.Target.Height;

                float lxMax = lx + lxWidth;
                float lyMax = ly + lyHeight;

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(lx, ly);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(lx, lyMax);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(lxMax, lyMax);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(lxMax, ly);
                Gl.glEnd();

                if (mBlend == eBlendType.Conjunctive)
                {
                    Gl.glColor4f(1f, 1f, 1f, 1f);
                    // This pass scales the covered area by the texture alpha, with white as the
                    // colour: alpha 1 leaves the product unchanged and alpha 0 turns it black.
                    Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_ALPHA);
                    Gl.glBegin(Gl.GL_QUADS);
                    Gl.glTexCoord2f(0, 0);
                    Gl.glVertex2f(lx, ly);
                    Gl.glTexCoord2f(0, 1);
                    Gl.glVertex2f(lx, lyMax);
                    Gl.glTexCoord2f(1, 1);
                    Gl.glVertex2f(lxMax, lyMax);
                    Gl.glTexCoord2f(1, 0);
                    Gl.glVertex2f(lxMax, ly);
                    Gl.glEnd();
                }
            }

            // Runs whether or not an overlay was drawn. It restores perspective, the additive
            // equation and ordinary alpha blending so later drawing is not left in this overlay's
            // blend mode.
            glSetDefaultPerspective();
            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The overlay child is always included. The underlay's own required scenes are added
        /// because this scene draws the underlay directly, not from a texture.
        /// </summary>
        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                Set<SceneRef> lCollection = new Set<SceneRef>();
                lCollection.Add(mChild);
                if (mUnderlay.Target != null && mUnderlay.Target.RequiredTexScenes != null)
                {
                    foreach (SceneRef lRef in mUnderlay.Target.RequiredTexScenes)
                    {
                        lCollection.Add(lRef);
                    }
                }
                return lCollection;
            }
        }

        [ExposedProperty("Blend mode", "The type of blending used")]
        public eBlendType Blend { get { return mBlend; } set { mBlend = value; } }

        [ExposedProperty("Alpha", "The transparency of the overlay scene (not effective with all blend modes)")]
        [Trackbar(0.05f)]
        [FloatLimits(Min = 0, Max = 1f)]
        public float Alpha { get { return mAlpha; } set { mAlpha = value; } }

        [ExposedProperty("Padding", "Additional padding around the overlay, as a fraction of the shortest screen edge")]
        [Trackbar(0.005f)]
        [FloatLimits(Min = 0, Max = 0.1f)]
        public float Padding { get { return mPadding; } set { mPadding = value; } }

        [ExposedProperty("Long extent", "The maximum length of the long edge of the overlay, as a fraction of the shortest screen edge")]
        [Trackbar(0.05f)]
        [FloatLimits(Min = 0, Max = 1)]
        public float LongExtent { get { return mLongExtent; } set { mLongExtent = value; } }

        [ExposedProperty("Short extent", "The maximum length of the short edge of the overlay, as a fraction of the shortest screen edge")]
        [Trackbar(0.05f)]
        [FloatLimits(Min = 0, Max = 1)]
        public float ShortExtent { get { return mShortExtent; } set { mShortExtent = value; } }

        [ExposedProperty("Underlay", "")]
        public SceneRef Underlay { get { return mUnderlay; } }

        [ExposedProperty("Overlay", "")]
        public override TextureRef Child { get { return mChild; } }

        [ExposedProperty("Horizontal alignment", "The horizontal placement of the overlay")]
        public eHAlignment HAlign { get { return mHAlign; } set { mHAlign = value; } }
        [ExposedProperty("Vertical alignment", "The vertical placement of the overlay")]
        public eVAlignment VAlign { get { return mVAlign; } set { mVAlign = value; } }

        public override bool IsReady
        {
            get
            {
                // glDrawScene calls the underlay target directly, so readiness requires it to be
                // set.
                if (mUnderlay.Target == null || mChild.Target == null)
                    return false;
                return (mChild.Target.IsReady && mUnderlay.Target.IsReady);
            }
        }
        #endregion

        #region Logging / Serialisation

        /// <summary>
        /// The field order written here must match the reads in FromLogItem: underlay, blend,
        /// alignments, extents, padding, alpha.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendScene(mUnderlay.Target);
            iBuilder.AppendString(mBlend.ToString());
            iBuilder.AppendString(mHAlign.ToString());
            iBuilder.AppendString(mVAlign.ToString());
            iBuilder.AppendFloat(mLongExtent);
            iBuilder.AppendFloat(mShortExtent);
            iBuilder.AppendFloat(mPadding);
            iBuilder.AppendFloat(mAlpha);
        }
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mUnderlay.SetTarget(iLogItem.ReadDrawable());
            mBlend = (eBlendType)Enum.Parse(typeof(eBlendType), iLogItem.ReadString());
            mHAlign = (eHAlignment)Enum.Parse(typeof(eHAlignment), iLogItem.ReadString());
            mVAlign = (eVAlignment)Enum.Parse(typeof(eVAlignment), iLogItem.ReadString());
            mLongExtent = iLogItem.ReadFloat();
            mShortExtent = iLogItem.ReadFloat();
            mPadding = iLogItem.ReadFloat();
            mAlpha = iLogItem.ReadFloat();
        }

        #endregion
    }
}
