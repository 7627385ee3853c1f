/*
 * Horizontal push transition: the new scene slides in from one side while pushing the old one out
 * the other. glUpdateState advances a phase from -π/2 to π/2 over the transition time and marks
 * the transition finished when it passes the end. glDrawScene turns the phase into an eased offset
 * and draws both scenes as adjacent quads. Reset rewinds the phase.
 */
using System;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Push (H)", 1.0f)]
    class PushH : ATimedTransition
    {
        
        bool mLeftToRight = true;
        /// <summary>
        /// Phase of the sine easing; -π/2 is the start of the push.
        /// </summary>
        double mIncrement = -Math.PI / 2;

        public override void RandomSetup()
        {
            mLeftToRight = mRandom.Next(2) == 0;
        }

        public override void Reset()
        {
            base.Reset();            
            mIncrement = -Math.PI / 2;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // The phase covers π in TransitionTime seconds; with 6 s and a 0.1 s frame it advances
            // by about 0.052.
            mIncrement += (iElapsedTime) * Math.PI / (this.mTransitionTime);

            if (mIncrement > Math.PI / 2)
            {
                SetFinished();
                // Clamped to the end so the last frame shows the new scene fully in place.
                mIncrement = (Math.PI / 2);                
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Eased offset from 0 to 1: at phase 0 it is 0.5, with half of each scene visible, and
            // it moves slowest at both ends.
            float xmove = (float)(Math.Sin(mIncrement) + 1) / 2.0f;

            if (!mLeftToRight)
            {
                xmove = -xmove;
            }
            
            Gl.glLoadIdentity();            
            glSetDefaultOrtho();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glColor4f(1, 1, 1, 1);

            mRenderer.glBindSceneTexture(mOldScene.Target);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0); Gl.glVertex2f(xmove, 0);
            Gl.glTexCoord2f(0, 1); Gl.glVertex2f(xmove, 1);
            Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1 + xmove, 1);
            Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1 + xmove, 0);
            Gl.glEnd();           

            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS);
            if (mLeftToRight)
            {
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(xmove - 1, 0);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(xmove - 1, 1);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(xmove, 1);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(xmove, 0);
            }
            else
            {
                // Going right to left, the offset runs from 0 to -1, so the new scene sits one
                // width to the right of the old one and reaches 0 to 1 at the end.
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(xmove + 1, 0);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(xmove + 1, 1);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(xmove + 2, 1);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(xmove + 2, 0);
            }

            Gl.glEnd();
            
            glSetDefaultPerspective();
        }

        [ExposedProperty("Left to right", "")]
        public bool LeftToRight
        {
            get
            {
                return mLeftToRight;
            }
            set
            {
                mLeftToRight = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(mLeftToRight);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mLeftToRight = iLogItem.ReadBool();
        }
    }
}
