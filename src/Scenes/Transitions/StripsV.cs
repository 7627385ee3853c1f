using System;
using OpenTK;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;


namespace PrisaZo.Scenes.Transitions
{
    /// <summary>
    /// Describes a transition which replaces the old strips with new strips sliding in vertically.
    /// </summary>
    [SceneInfo("Prisarel", "Strips (V)", 1.0f)]
    class StripsV : ATimedTransition
    {
        /// <summary>
        /// Lower bound used only by RandomSetup; NumberOfStrips can still be set to any value.
        /// </summary>
        private const int mMinStrips = 3;
        private const int mMaxStrips = 15;

        /// <summary>
        /// Sets up this scene using random values.
        /// </summary>
        public override void RandomSetup()
        {
            // Picks 3 to 15 strips inclusive, since Next excludes its upper bound: Next(13) yields
            // 0..12, added to 3.
            mNoStrips = mMinStrips + mRandom.Next(mMaxStrips - mMinStrips + 1);
            mLeftToRight = mRandom.Next(2) == 0;
            mTopToBottom = mRandom.Next(2) == 0;
        }

        private bool mLeftToRight = true;
        private bool mTopToBottom = true;
        private int mNoStrips = 5;
        private int mStrip;
        /// <summary>
        /// Phase of the current strip, running from -pi/2 to pi/2 so sin maps it onto a 0..1
        /// ease-in-out curve.
        /// </summary>
        private double mIncrement = -(Math.PI/2.0);

        /// <summary>
        /// Resets this scene.
        /// </summary>
        /// <see cref="AScene.Reset"/>
        public override void Reset()
        {
            base.Reset();
            mStrip = 0;
            mIncrement = -(Math.PI/2.0);
        }

        /// <summary>
        /// Updates the state of this scene.
        /// </summary>
        /// <param name="iElapsedTime">The amount of seconds since the last call to glUpdateState and glDrawScene</param>
        /// <see cref="ATimedTransition.glUpdateState(float)" />
        protected override void glUpdateState(float iElapsedTime)
        {
            // Each strip gets mTransitionTime / mNoStrips seconds to sweep pi radians, so all
            // strips together take mTransitionTime. With 5 strips over 1 second, each strip
            // advances pi*5 radians per second and lasts 0.2 seconds.
            mIncrement += iElapsedTime * Math.PI * mNoStrips / mTransitionTime;
            // Overshoot past pi/2 is discarded, not carried into the next strip, so large frame
            // times add a little to the total duration.
            if (mIncrement > Math.PI / 2.0)
            {
                mIncrement = -(float)(Math.PI / 2.0);
                mStrip++;
                // Also ends when NumberOfStrips is lowered to the strips already done.
                if (mStrip >= mNoStrips)
                    SetFinished();
            }
        }

        /// <summary>
        /// Draws this scene.
        /// </summary>
        /// <param name="iFrameIndex">The index of the current frame</param>
        /// <param name="iElapsedTime">The amount of seconds since the last call to glUpdateState and glDrawScene</param>
        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Maps sin of the phase from -1..1 onto 0..1, so motion starts at 0 and ends at 1 with
            // zero velocity at both ends.
            float motion = (float)(Math.Sin(mIncrement) + 1)/2.0f;
            if (mTopToBottom)
                motion = -motion;

            // Strip mStrip covers [mStrip/n, (mStrip+1)/n] of the screen width; for n = 5 and
            // strip 2 this is 0.4 to 0.6.
            float beginX = (1.0f / mNoStrips)*mStrip;
            float endX = beginX + (1.0f / mNoStrips);
            // Mirrors the strip around x = 0.5 so strips are consumed from the right edge instead;
            // 0.4..0.6 stays 0.4..0.6, while 0.0..0.2 becomes 0.8..1.0.
            if (!mLeftToRight)
            {
                float temp = endX;
                endX = 1.0f - beginX;
                beginX = 1.0f - temp;
            }

            glSetDefaultOrtho();

            //old scene
            Gl.glColor3f(1.0f, 1.0f, 1.0f);
            // Blending is off so both scene textures are drawn opaque; it is re-enabled at the end
            // of the method.
            Gl.glDisable(Gl.GL_BLEND);
            mRenderer.glBindSceneTexture(mOldScene.Target);
            Gl.glBegin(Gl.GL_QUADS); //Start drawing
            Gl.glTexCoord2f(beginX, 0.0f);
            Gl.glVertex2f(beginX, motion);
            Gl.glTexCoord2f(beginX, 1.0f);
            Gl.glVertex2f(beginX, 1.0f + motion);
            Gl.glTexCoord2f(endX, 1.0f);
            Gl.glVertex2f(endX, 1.0f + motion);
            Gl.glTexCoord2f(endX, 0.0f);
            Gl.glVertex2f(endX, motion);

            // The strips not yet reached still show the old scene, unmoved, on the side ahead of
            // the current strip.
            if (mLeftToRight)
            {
                Gl.glTexCoord2f(endX, 0.0f);
                Gl.glVertex2f(endX, 0.0f);
                Gl.glTexCoord2f(endX, 1.0f);
                Gl.glVertex2f(endX, 1.0f);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            }
            else
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);
                Gl.glTexCoord2f(beginX, 1.0f);
                Gl.glVertex2f(beginX, 1.0f);
                Gl.glTexCoord2f(beginX, 0.0f);
                Gl.glVertex2f(beginX, 0.0f);
            }
            Gl.glEnd();

            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS); //Start drawing
            // The new scene's strip sits directly above or below the old one and moves with the
            // same offset, so the two stay joined as they slide.
            if (mTopToBottom)
            {
                Gl.glTexCoord2f(beginX, 0.0f);
                Gl.glVertex2f(beginX, 1.0f + motion);
                Gl.glTexCoord2f(beginX, 1.0f);
                Gl.glVertex2f(beginX, 2.0f + motion);
                Gl.glTexCoord2f(endX, 1.0f);
                Gl.glVertex2f(endX, 2.0f + motion);
                Gl.glTexCoord2f(endX, 0.0f);
                Gl.glVertex2f(endX, 1.0f + motion);
            }
            else
            {
                Gl.glTexCoord2f(beginX, 0.0f);
                Gl.glVertex2f(beginX, motion - 1.0f);
                Gl.glTexCoord2f(beginX, 1.0f);
                Gl.glVertex2f(beginX, motion);
                Gl.glTexCoord2f(endX, 1.0f);
                Gl.glVertex2f(endX, motion);
                Gl.glTexCoord2f(endX, 0.0f);
                Gl.glVertex2f(endX, motion - 1.0f);
            }

            // Strips already passed show the new scene in place, on the side behind the current
            // strip.
            if (mLeftToRight)
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);
                Gl.glTexCoord2f(beginX, 1.0f);
                Gl.glVertex2f(beginX, 1.0f);
                Gl.glTexCoord2f(beginX, 0.0f);
                Gl.glVertex2f(beginX, 0.0f);
            }
            else
            {
                Gl.glTexCoord2f(endX, 0.0f);
                Gl.glVertex2f(endX, 0.0f);
                Gl.glTexCoord2f(endX, 1.0f);
                Gl.glVertex2f(endX, 1.0f);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_BLEND);
            
            glSetDefaultPerspective();
        }

        #region IPropertyExposer member functions

        /// <summary>
        /// Gets or sets the number of strips
        /// </summary>
        [ExposedProperty("Number of strips", "The number of strips")]
        [IntLimits(Min = 1)]
        public int NumberOfStrips
        {
            get { return mNoStrips; }
            set { mNoStrips = value; }
        }

        /// <summary>
        /// Gets or sets whether motion goes from left to right.
        /// </summary>
        [ExposedProperty("Left to right", "")]
        public bool LeftToRight
        {
            get { return mLeftToRight; }
            set { mLeftToRight = value; }
        }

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
            // Write order must match the read order in FromLogItem: strip count, then
            // top-to-bottom, then left-to-right.
            iBuilder.AppendInt(mNoStrips);
            iBuilder.AppendBool(mTopToBottom);
            iBuilder.AppendBool(mLeftToRight);
        }

        /// <summary>
        /// Reads variables from a LogLine instance.
        /// See <see cref="AScene.FromLogItem"/>
        /// </summary>
        /// <param name="iLogItem">The LogLine instance to read variables from</param>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mNoStrips = iLogItem.ReadInt();
            mTopToBottom = iLogItem.ReadBool();
            mLeftToRight = iLogItem.ReadBool();
        }

        #endregion ILoggable member functions
    }
}
