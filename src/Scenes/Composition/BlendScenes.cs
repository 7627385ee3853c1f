/*
 * Draws two scene textures as full-screen quads, one over the other, and combines them with the
 * selected OpenGL blend mode; each scene's fade value becomes the vertex colour of its quad. Both
 * scenes are listed as required textures so the renderer can bind them while drawing. After
 * drawing, blending state is put back to standard alpha blending. Fades and mode round-trip
 * through the log line.
 */
using System;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using Tao.OpenGl;

namespace PrisaZo.Scenes.Composition
{
    [SceneInfo("Prisarel", "Blender", 1.0f)]
    class BlendScenes : ACompositor
    {
        public enum eBlendType { Additive, Conjunctive, Min, Max, Subtract };

        private eBlendType mBlend = eBlendType.Additive;
        private float mFade1 = 1.0f;
        private float mFade2 = 1.0f;

        public BlendScenes()
        {
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                return Descendants;
            }
        }

        protected override void glUpdateState(float iElapsedTime)
        {
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            // Clears only depth, so earlier depth values cannot hide these quads if depth testing
            // is on, while the colour already in the buffer stays there for blending.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            glSetDefaultOrtho();

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            // The fade goes into the RGB of the vertex colour with alpha held at 1; with fade 0.5
            // the colour sent is (0.5, 0.5, 0.5, 1).
            Gl.glColor4f(mFade1, mFade1, mFade1, 1.0f);
            mRenderer.glBindSceneTexture(mScene1.Target);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
            Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 1);
            Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1, 1);
            Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1, 0);
            Gl.glEnd();

            // Min and Max take the per-component minimum or maximum of the two scenes and ignore
            // the blend factors; Subtract uses reverse subtraction, giving destination minus
            // source times alpha, that is scene 1 minus scene 2; Additive keeps the function set
            // above.
            if (mBlend == eBlendType.Min)
            {
                Gl.glBlendEquation(Gl.GL_MIN);
            }
            else if (mBlend == eBlendType.Max)
            {
                Gl.glBlendEquation(Gl.GL_MAX);
            }
            else if (mBlend == eBlendType.Subtract)
            {
                Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);
            }
            else if (mBlend == eBlendType.Conjunctive)
            {
                // Destination colour times source makes the second quad multiply scene 2 into
                // scene 1.
                Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
            }


            Gl.glColor4f(mFade2, mFade2, mFade2, 1.0f);
            mRenderer.glBindSceneTexture(mScene2.Target);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
            Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 1);
            Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1, 1);
            Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1, 0);
            Gl.glEnd();

            if (mBlend == eBlendType.Conjunctive)
            {
                /// second blend
                Gl.glColor4f(1, 1, 1, 1);
                // Reuses the still-bound scene 2 texture to multiply the result by its alpha.
                Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_ALPHA);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1, 0);
                Gl.glEnd();
            }

            // Restores the add equation and standard alpha blending so later drawing does not
            // inherit these modes.
            glSetDefaultPerspective();
            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        [ExposedProperty("Blend type", "")]
        public virtual eBlendType Blend
        {
            get { return mBlend; }
            set { mBlend = value; }
        }

        [ExposedProperty("Scene 1 Alpha", "")]
        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        [Trackbar(0.05f)]
        public virtual float Scene1Fade
        {
            get
            {
                return mFade1;
            }
            set
            {
                mFade1 = value;
            }
        }

        [ExposedProperty("Scene 2 Alpha", "")]
        [FloatLimits(Min = 0.0f, Max = 1.0f)]
        [Trackbar(0.05f)]
        public virtual float Scene2Fade
        {
            get
            {
                return mFade2;
            }
            set
            {
                mFade2 = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendFloat(mFade1);
            iBuilder.AppendFloat(mFade2);
            iBuilder.AppendString(mBlend.ToString());
        }

        /// <summary>
        /// Reads the fades and the mode in the order BuildLogItem writes them; Enum.Parse throws if
        /// the stored name is not a member of eBlendType.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mFade1 = iLogItem.ReadFloat();
            mFade2 = iLogItem.ReadFloat();
            mBlend = (eBlendType)Enum.Parse(typeof(eBlendType), iLogItem.ReadString());
        }

    }
}
