/*
 * Cross-fades the old scene into the new one over mTransitionTime. A phase value runs from −π/2 to
 * π/2 and is turned into a fade from 0 to 1, either along a sine curve or in a straight line. When
 * the phase passes π/2, the transition is marked finished. glDrawScene draws the old scene at
 * alpha 1 − fade and the new one at alpha fade with additive blending, then restores the
 * projection and the standard blend. Reset returns the phase and fade to their starting values,
 * ready for the next run.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Fade", 1)]
    class FadeTransition : ATimedTransition
    {
        public enum eFadeType { Sinusoidal, Linear }

        private eFadeType mType;
        private float mIncrement = -(float)(Math.PI / 2);
        private float mFade;

        public override void Reset()
        {
            base.Reset();
            mIncrement = -(float)(Math.PI / 2);
            mFade = 0;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Advances by π per mTransitionTime of elapsed time, so the full range of π takes one
            // transition time. With a time of 2, one second in gives a phase of 0 and a fade of
            // 0.5 for both fade types.
            mIncrement += iElapsedTime * (float)Math.PI / mTransitionTime;
            if (mIncrement < Math.PI / 2)
            {
                // At a phase of −π/4, the sine curve gives about 0.146 and the linear one 0.25, so
                // the sine fade starts more slowly.
                if (mType == eFadeType.Sinusoidal)
                    mFade = (float)(Math.Sin(mIncrement) + 1) / 2;
                else
                    mFade = (float)((mIncrement + Math.PI / 2) / Math.PI);

                return;
            }

            // Once past π/2, the fade is held at 1 and the transition is marked finished.
            mFade = 1;
            SetFinished();
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            glSetDefaultOrtho();
            // Additive blending: the weights (1 − fade) and fade add up to 1, so halfway each
            // scene contributes half its colour.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

            mRenderer.glBindSceneTexture(mOldScene.Target);
            Gl.glColor4f(1, 1, 1, 1 - mFade);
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

            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glColor4f(1, 1, 1, mFade);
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

            glSetDefaultPerspective();
            // Puts back the standard alpha blend that the other scenes leave in place.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        [ExposedProperty("Fade type", "The fade function used")]
        public eFadeType FadeType
        {
            get { return mType; }
            set { mType = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mType.ToString());
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mType = (eFadeType)Enum.Parse(typeof(eFadeType), iLogItem.ReadString());
        }
    }
}
