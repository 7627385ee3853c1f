/*
 * Draws a second scene as an inset over a first. The first scene renders normally; then, if the
 * second is set, its current-frame texture is drawn as a quad in an orthographic pass using the
 * chosen blend mode. Size, padding and alignments place the quad in 0..1 coordinates, and alpha
 * fades or dims it. The draw always ends by restoring projection and blend state.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Composition;
using PrisaZo.Utils;
using PrisaZo.OpenGl;

namespace PrisaZo.Scenes.Overlays
{
// ReSharper disable once InconsistentNaming
    [SceneInfo("Prisarel", "Scene in scene", 1f)]
    class SceneInScene : ACompositor
    {
        /// <summary>
        /// glDrawScene turns each mode into GL blend state; Additive has no branch of its own
        /// there.
        /// </summary>
        public enum eBlendType
        {
            Solid = 0,
            Additive = 1,
            Conjunctive = 2,
            Min = 3,
            Max = 4,
            Subtract = 5
        }

        private float mAlpha = 1f;
        public eBlendType mBlend = eBlendType.Solid;
        private HAlignment mHAlign = HAlignment.Right;
        private VAlignment mVAlign = VAlignment.Bottom;
        /// <summary>
        /// This is 1.5% of the screen. Left, Right, Top and Bottom placements use it; Center
        /// ignores it.
        /// </summary>
        private float mPadding = 1.5f/100f;
        private float mOverlaySize = 0.4f;

        /// <summary>
        /// Lists mScene2 so its texture is ready for glDrawScene, plus whatever the underlay needs,
        /// because the underlay draws directly inside this scene.
        /// </summary>
        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                Set<SceneRef> result = new Set<SceneRef>();
                result.Add(mScene2);
                if ((this.mScene1.Target != null) && (this.mScene1.Target.RequiredTexScenes != null))
                {
                    foreach (var r in mScene1.Target.RequiredTexScenes)
                        result.Add(r);
                }
                return result;
            }
        }

        /// <summary>
        /// The underlay draws with its own setup first, and everything after is layered on top of
        /// what it drew.
        /// </summary>
        sealed protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            //Draw the with scene normally, if it is set
            if (mScene1.Target != null)
                mScene1.Target.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);

            //Only draw the second scene if it has been set
            if (mScene2.Target != null)
            {
                // Select and setup the modelview matrix
                Gl.glLoadIdentity(); // Reset The Modelview Matrix

                //Set the default orthogonal projection
                glSetDefaultOrtho();

                //Fill with black (transparent)
                Gl.glColor4f(0, 0, 0, 1);
                // With texturing off, the quad takes only the current color. It also leaves the
                // ONE, ONE factors that the Additive and Subtract modes rely on.
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
                Gl.glEnd();
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                // Clears depth so values left by the underlay cannot reject the inset quad when
                // depth testing is on.
                Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);

                // This is the texture that RequiredTexScenes asks the renderer to prepare.
                ITexture tex = mRenderer.glGetCurrentFrameSceneTexture(mScene2.Target);
                tex.glBindTexture();
                // Under the default modulate texture mode, this scales the inset's color by
                // mAlpha, so the non-Solid modes dim the inset rather than fading it.
                Gl.glColor4f(mAlpha, mAlpha, mAlpha, 1f);

                //Set up the blending for this overlay and draw the quad
                if (mBlend == eBlendType.Solid)
                {
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    Gl.glColor4f(1, 1, 1, mAlpha);
                }
                else if (mBlend == eBlendType.Min)
                {
                    // GL_MIN and GL_MAX ignore the blend factors and keep, per channel, the
                    // smaller or larger of inset and underlay.
                    Gl.glBlendEquation(Gl.GL_MIN);
                }
                else if (mBlend == eBlendType.Max)
                {
                    Gl.glBlendEquation(Gl.GL_MAX);
                }
                else if (mBlend == eBlendType.Subtract)
                {
                    // Reverse subtract with the ONE, ONE factors still set gives underlay minus
                    // inset, clamped at zero.
                    Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);
                }
                else if (mBlend == eBlendType.Conjunctive)
                {
                    // The first pass writes the tinted inset times (1 − underlay color),
                    // discarding the underlay.
                    Gl.glBlendFunc(Gl.GL_ONE_MINUS_DST_COLOR, Gl.GL_ZERO);
                }

                // aBase and aEnd are the x edges. For example, Right with size 0.4 and padding
                // 0.015 gives 0.585 to 0.985, and Center gives 0.3 to 0.7. Nothing clamps them, so
                // size plus padding above 1 pushes the quad past the edge.
                float aBase;
                if (mHAlign == HAlignment.Center)
                    aBase = .5f - mOverlaySize/2;
                else if (mHAlign == HAlignment.Right)
                    aBase = 1f - mOverlaySize - mPadding;
                else
                    aBase = mPadding;

                // aTop is the low y edge: Top puts the quad at the high end (1 − size − padding),
                // and Bottom puts it at padding.
                float aTop;
                if (mVAlign == VAlignment.Center)
                    aTop = .5f - mOverlaySize/2;
                else if (mVAlign == VAlignment.Top)
                    aTop = 1f - mOverlaySize - mPadding;
                else
                    aTop = mPadding;

                float aEnd = aBase + mOverlaySize;
                float aBottom = aTop + mOverlaySize;

                Gl.glBegin(Gl.GL_QUADS);

                // Texture (0,0) sits at (aBase, aTop), so the whole texture maps unflipped onto
                // the quad.
                Gl.glTexCoord2f(0, 0);
                               Gl.glVertex2f(aBase, aTop);
                Gl.glTexCoord2f(0, 1);
                               Gl.glVertex2f(aBase, aBottom);
                Gl.glTexCoord2f(1, 1);
                               Gl.glVertex2f(aEnd, aBottom);
                Gl.glTexCoord2f(1, 0);
                               Gl.glVertex2f(aEnd, aTop);

                Gl.glEnd();

                //Reset the blending function for conjunctive blending
                if (mBlend == eBlendType.Conjunctive)
                {
                    Gl.glColor4f(1, 1, 1, 1);
                    // The second pass multiplies the first pass's result by the texture's alpha.
                    // The color is white, so mAlpha plays no part.
                    Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_ALPHA);

                    Gl.glBegin(Gl.GL_QUADS);

                    Gl.glTexCoord2f(0, 0);
                    Gl.glVertex2f(aBase, aTop);
                    Gl.glTexCoord2f(0, 1);
                    Gl.glVertex2f(aBase, aBottom);
                    Gl.glTexCoord2f(1, 1);
                    Gl.glVertex2f(aEnd, aBottom);
                    Gl.glTexCoord2f(1, 0);
                    Gl.glVertex2f(aEnd, aTop);

                    Gl.glEnd();
                }
            }
            ////Restore the projection matrix
            glSetDefaultPerspective();
            // This runs even when no inset was drawn, returning blend equation and factors to
            // defaults; otherwise Min, Max or Subtract would carry over into later drawing.
            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        [ExposedProperty("Blend mode", "The type of blending used")]
        public eBlendType Blend { get { return mBlend; } set { mBlend = value; } }

        [Trackbar(.05f)]
        [ExposedProperty("Alpha", "The transparency of the overlay scene (not effective with all blend modes)")]
        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        public float Alpha
        {
            get { return mAlpha; }
            set { mAlpha = value; }
        }

        [ExposedProperty("Padding", "Padding, as a fraction of the screen's size")]
        [Trackbar(.005f)]
        [FloatLimits(Min = 0f, Max = 0.5f)]
        public float Padding { get { return mPadding; } set { mPadding = value; } }

        [FloatLimits(Min = 0f, Max = 1f)]
        [ExposedProperty("Overlay size", "The size of the overlay, as a fraction of the screen's size")]
        [Trackbar(.05f)]
        public float Size { get { return mOverlaySize; } set { mOverlaySize = value; } }

        [ExposedProperty("Underlay", "")]
        public override SceneRef Scene1
        {
            get { return mScene1; }
        }

        [ExposedProperty("Overlay", "")]
        public override SceneRef Scene2
        {
            get { return mScene2; }
        }

        public enum HAlignment
        {
            Left,
            Center,
            Right
        }

        [ExposedProperty("Horizontal alignment", "The horizontal placement of the overlay")]
        public HAlignment HAlign { get { return mHAlign; } set { mHAlign = value; } }

        public enum VAlignment
        {
            Top,
            Center,
            Bottom
        }

        [ExposedProperty("Vertical alignment", "The vertical placement of the overlay")]
        public VAlignment VAlign { get { return mVAlign; } set { mVAlign = value; } }

        /// <summary>
        /// Fields are appended in a fixed order after the base class's, and FromLogItem must read
        /// them back in exactly this order, so new fields go at the end of both.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mBlend.ToString());
            iBuilder.AppendFloat(mAlpha);
            iBuilder.AppendFloat(mPadding);
            iBuilder.AppendFloat(mOverlaySize);
            iBuilder.AppendString(mHAlign.ToString());
            iBuilder.AppendString(mVAlign.ToString());
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Enum values are stored as names, and Enum.Parse throws on a name the enum no longer
            // has.
            mBlend = (eBlendType)Enum.Parse(typeof(eBlendType), iLogItem.ReadString());
            mAlpha = iLogItem.ReadFloat();
            mPadding = iLogItem.ReadFloat();
            mOverlaySize = iLogItem.ReadFloat();
            mHAlign = (HAlignment)Enum.Parse(typeof(HAlignment), iLogItem.ReadString());
            mVAlign = (VAlignment)Enum.Parse(typeof(VAlignment), iLogItem.ReadString());
        }
    }
}
