using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Transitions
{
    /// <summary>
    /// Describes a transition which pushes the old scene out by the top or bottom of the screen.
    /// </summary>
    [SceneInfo("Prisarel", "Push (V)", 1.0f)]
    class PushV : ATimedTransition
    {
        public override void RandomSetup()
        {
            mTopToBottom = mRandom.Next(2) == 0;
        }

        private bool mTopToBottom = true;
        private double mIncrement = -(Math.PI/2.0);

        public override void Reset()
        {
            base.Reset();
            mIncrement = -(Math.PI/2.0);
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // One sweep of pi radians over mTransitionTime seconds, unlike StripsV which divides
            // that time among strips.
            mIncrement += iElapsedTime * Math.PI * 1 / mTransitionTime;
            // Clamps to pi/2 so later draws keep the fully pushed position while the finished
            // transition is still drawn.
            if (mIncrement > Math.PI / 2.0) //This should be the end 
            {
                SetFinished();
                mIncrement = (Math.PI / 2.0);
            }
        }
        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Eased 0..1 offset; negated for top-to-bottom so the old scene leaves by moving down.
            float motion = (float)(Math.Sin(mIncrement) + 1) / 2.0f;
            if (mTopToBottom)
                motion = -motion;
            
            Gl.glLoadIdentity();//Reset view

            glSetDefaultOrtho();
            //Draw Old Scene
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1);
            mRenderer.glBindSceneTexture(mOldScene.Target);

            Gl.glBegin(Gl.GL_QUADS); //Start drawing
            Gl.glTexCoord2f(0.0f, 0.0f);
            Gl.glVertex2f(0.0f, motion);
            Gl.glTexCoord2f(0.0f, 1.0f);
            Gl.glVertex2f(0.0f, motion + 1.0f);
            Gl.glTexCoord2f(1.0f, 1.0f);
            Gl.glVertex2f(1.0f, motion + 1.0f);
            Gl.glTexCoord2f(1.0f, 0.0f);
            Gl.glVertex2f(1.0f, motion);
            Gl.glEnd();

            //Draw New Scene
            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS); //Start drawing
            // The new scene is placed one screen-height away from the old one and shares its
            // offset, so it fills exactly the space the old scene vacates.
            if (mTopToBottom)
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, motion + 1.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, motion + 2.0f);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, motion + 2.0f);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, motion + 1.0f);
            }
            else
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, motion - 1.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, motion);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, motion);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, motion - 1.0f);
            }

            Gl.glEnd();

            glSetDefaultPerspective();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        #region IPropertyExposer member functions

        /// <summary>
        /// Gets or sets whether motion goes from top to bottom.
        /// </summary>
        [ExposedProperty("Top to bottom", "")]
        public bool TopToBottom
        {
            get { return mTopToBottom; }
            set { mTopToBottom = value; }
        }

        #endregion IPropertyExposer member functions

        #region ILoggable member functions

        /// <summary>
        /// Appends variables to log data.
        /// See <see cref="AScene.BuildLogItem"/>
        /// </summary>
        /// <param name="iBuilder">A LogLineBuilder instance to append variables to</param>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // Must stay in step with FromLogItem, which reads back the same single value.
            iBuilder.AppendBool(mTopToBottom);
        }

        /// <summary>
        /// Reads variables from a LogLine instance.
        /// See <see cref="AScene.FromLogItem"/>
        /// </summary>
        /// <param name="iLogItem">The LogLine instance to read variables from</param>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mTopToBottom = iLogItem.ReadBool();
        }

        #endregion ILoggable member functions
    }
}
