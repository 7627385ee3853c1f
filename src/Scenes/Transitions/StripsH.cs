/*
 * Horizontal strips transition: the screen is cut into horizontal bands and the new scene replaces
 * the old one band by band, each band sliding sideways with the same eased motion. glUpdateState
 * sweeps a phase from -π/2 to π/2 once per strip, moves to the next strip on each wrap, and
 * finishes after the last. glDrawScene draws the moving band, plus the finished region from the
 * new scene and the unstarted region from the old. Count, direction and order are stored in the
 * log line.
 */
using System;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Strips (H)", 1.0f)]
    class StripsH : ATimedTransition
    {
        const int mMinStrips = 3;
        const int mMaxStrips = 15;
        
        bool mLeftToRight = true;
        bool mTopToBottom = true;
        int mNoStrips = 5;
        double mIncrement = -Math.PI / 2;
        /// <summary>
        /// Index of the strip currently sliding; strips with a lower index are finished.
        /// </summary>
        int mStrip = 0;

        public override void RandomSetup()
        {
            // Next(13) gives 0 to 12, so there are 3 to 15 strips.
            mNoStrips = mMinStrips + mRandom.Next(mMaxStrips - mMinStrips + 1);
            mLeftToRight = mRandom.Next(2) == 0;
            mTopToBottom = mRandom.Next(2) == 0;
        }

        public override void Reset()
        {
            base.Reset();
            mStrip = 0;
                        
            mIncrement = -Math.PI / 2;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // The phase covers π once per strip, so each strip takes TransitionTime / strips
            // seconds; 6 s with 5 strips gives 1.2 s each.
            mIncrement += (iElapsedTime) * Math.PI * mNoStrips / (mTransitionTime);

            if (mIncrement > Math.PI / 2)
            {
                mIncrement = (float)(-Math.PI / 2);
                mStrip++;
                // Also ends when NumberOfStrips is lowered to the strips already done.
                if (mStrip >= mNoStrips)
                {
                    SetFinished();
                }
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            float xmove = (float)(Math.Sin(mIncrement) + 1) / 2.0f;

            if (!mLeftToRight)
            {
                xmove = -xmove;
            }

            // Band bounds for the current strip; with 5 strips, strip 1 spans 0.2 to 0.4.
            float ymin = (1.0f / mNoStrips) * mStrip;
            float ymax = ymin + 1.0f / mNoStrips;

            // Mirrors the band so counting starts from y = 1: strip 0 of 5 becomes 0.8 to 1.
            if (mTopToBottom)
            {
                float ytemp = ymax;
                ymax = 1.0f - ymin;
                ymin = 1.0f - ytemp;
            }

            glSetDefaultOrtho();

            Gl.glColor3f(1.0f, 1.0f, 1.0f);
            // Blending is off so each quad overwrites the pixels under it whatever the texture
            // alpha; it is turned back on after drawing.
            Gl.glDisable(Gl.GL_BLEND);

            mRenderer.glBindSceneTexture(mOldScene.Target);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, ymin); Gl.glVertex2f(xmove, ymin);
            Gl.glTexCoord2f(0, ymax); Gl.glVertex2f(xmove, ymax);
            Gl.glTexCoord2f(1, ymax); Gl.glVertex2f(1 + xmove, ymax);
            Gl.glTexCoord2f(1, ymin); Gl.glVertex2f(1 + xmove, ymin);
            
            // The old scene fills the strips not yet started, the span from the band to the far
            // edge: 0 to ymin when mirrored, ymax to 1 otherwise.
            if (mTopToBottom)
            {
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, ymin); Gl.glVertex2f(0, ymin);
                Gl.glTexCoord2f(1, ymin); Gl.glVertex2f(1, ymin);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1, 0);
            }
            else
            {
                Gl.glTexCoord2f(0, ymax); Gl.glVertex2f(0, ymax);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, ymax); Gl.glVertex2f(1, ymax);
            }
            Gl.glEnd();

            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS);

            if (mLeftToRight)
            {
                Gl.glTexCoord2f(0, ymin); Gl.glVertex2f(xmove - 1, ymin);
                Gl.glTexCoord2f(0, ymax); Gl.glVertex2f(xmove - 1, ymax);
                Gl.glTexCoord2f(1, ymax); Gl.glVertex2f(xmove, ymax);
                Gl.glTexCoord2f(1, ymin); Gl.glVertex2f(xmove, ymin);
            }
            else
            {
                Gl.glTexCoord2f(0, ymin); Gl.glVertex2f(xmove + 1, ymin);
                Gl.glTexCoord2f(0, ymax); Gl.glVertex2f(xmove + 1, ymax);
                Gl.glTexCoord2f(1, ymax); Gl.glVertex2f(xmove + 2, ymax);
                Gl.glTexCoord2f(1, ymin); Gl.glVertex2f(xmove + 2, ymin);
            }

            // The new scene fills finished strips on the other side of the band; once the strip
            // index reaches the count, this span covers 0 to 1 in both orders, since unmirrored
            // ymin is then 1 and mirrored ymax is 0.
            if (mTopToBottom)
            {
                Gl.glTexCoord2f(0, ymax); Gl.glVertex2f(0, ymax);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 1);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(1, 1);
                Gl.glTexCoord2f(1, ymax); Gl.glVertex2f(1, ymax);
            }
            else
            {
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(0, ymin); Gl.glVertex2f(0, ymin);
                Gl.glTexCoord2f(1, ymin); Gl.glVertex2f(1, ymin);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(1, 0);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_BLEND);
            glSetDefaultPerspective();
        }

        /// <summary>
        /// Divides both the band height and the phase speed, which the minimum of 1 keeps from
        /// dividing by zero.
        /// </summary>
        [ExposedProperty("Number of strips", "The number of strips")]
        [IntLimits(Min = 1)]
        public int NumberOfStrips
        {
            get
            {
                return mNoStrips;
            }
            set
            {
                mNoStrips = value;
            }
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

        [ExposedProperty("Top to bottom", "")]
        public bool TopToBottom
        {
            get
            {
                return mTopToBottom;
            }
            set
            {
                mTopToBottom = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendInt(mNoStrips);
            iBuilder.AppendBool(mTopToBottom);
            iBuilder.AppendBool(mLeftToRight);
        }

        /// <summary>
        /// Reads the count, then top-to-bottom, then left-to-right, matching the append order.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mNoStrips = iLogItem.ReadInt();
            mTopToBottom = iLogItem.ReadBool();
            mLeftToRight = iLogItem.ReadBool();
        }
    }
}
