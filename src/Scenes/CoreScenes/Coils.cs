/*
 * Draws an audio-driven coil of coloured quads, one per audio sample, which is handed to the
 * blurry base scene for blurring. glUpdateState runs first each frame: it advances a beat-driven
 * rotation, stores recent beat levels in a ring buffer, smooths the sample offsets, clamps the
 * line width and swaps the tint on each new beat. glDrawItemsToBlur then draws the line twice with
 * glDrawLine, which reads that state. The colour properties rewrite the tint arrays in place, and
 * the log methods save and restore those settings.
 */
using System;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;
using Tao.OpenGl;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// Blurry Wave Scope
    /// </summary>
    [SceneInfo("Prisarel", "Coils", 1.0f)]
    class Coils : ABlurryScene
    {
        /// <summary>
        /// Values map to RGBA channel indices 0, 1 and 2, so a colour can index the colour and tint
        /// arrays directly.
        /// </summary>
        public enum eColours { Red, Green, Blue };

        eColours mFirst = eColours.Red;
        eColours mSecond = eColours.Green;

        /// <summary>
        /// RGBA scratch colour reused for every quad; alpha stays at 0.3.
        /// </summary>
        float[] mColour = new float[]{0,0,0,0.3f};
        float[] mFirstTint  = new float[] { 0.55f, 0.94f, 0.94f, 0.87f };
        float[] mSecondTint = new float[] { 0.94f, 0.55f, 0.94f, 0.87f };
        float[] mNormalTint = new float[] { 0.94f, 0.94f, 0.94f, 0.87f };

        float mRotate;
        float mSpacing;
        float mBeat;
        float[] mOffsets;
        int mRotationIndex;
        float[] mRotationHistory;
        float mLineWidth;
        bool mFlipTint;
        float mTertiary;

        public Coils()
        {
            // Assigns the array reference, so later edits to mFirstTint by PrimaryColour show up
            // at once while this tint is active.
            mTintColour = mFirstTint;

            mVertexPositions = new float[] { -0.03f, -0.03f,  -0.03f, 1.03f,  1.03f, 1.03f,  1.03f, -0.03f };

            // Spreads the samples over 50 units, so sample 0 sits at x = -50 and the last sample
            // at x = 0.
            mSpacing = 50.0f / (mAudio.SamplesPerSegment - 1);
            mOffsets = new float[mAudio.SamplesPerSegment];
            // One history entry per 16 samples.
            mRotationHistory = new float[mAudio.SamplesPerSegment / 16];
        }

        public override void RandomSetup()
        {
            // Next(3) yields 0 to 2, so every enum value can be chosen; going through the
            // properties also rebuilds the tint arrays.
            PrimaryColour = (eColours)mRandom.Next(3);
            SecondaryColour = (eColours)mRandom.Next(3);
            // Gives a tertiary level from 0 to 0.495.
            mTertiary = mRandom.Next(100) / 200.0f;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Beat strength scaled by frame time and volume; it drives the rotation, the
            // per-segment twist and the line width.
            mBeat = iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume;
            mRotate += mBeat;
            mRotate %= 360;

            // Ring buffer of recent beats, each divided by 15, that glDrawLine adds as extra twist
            // per group of 16 samples.
            mRotationHistory[mRotationIndex++] = mBeat / 15.0f;
            mRotationIndex %= mRotationHistory.Length;

            // Example: a beat of 4 gives width 2, a beat of 12 is capped at 5, and a beat of 1 is
            // raised to 1.
            mLineWidth = mBeat / 2.0f;
            if (mLineWidth > 5.0f) mLineWidth = 5.0f;
            if (mLineWidth < 1.0f) mLineWidth = 1.0f;

            for (int i = 0; i < mAudio.SamplesPerSegment; i++)
            {
                // Moves each offset a third of the way toward sample/100; from 0 with a sample of
                // 300 (target 3) it becomes 1, then 1.67.
                mOffsets[i] += ((mAudio[mAudio.AudioLatestUpdateIndex+i] / 100.0f - mOffsets[i]) / 3.0f);
            }


            if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
            {
                // Alternates tints on each new beat; when both colours match, the second tint is
                // swapped for the neutral tint.
                if (mFlipTint)
                    mTintColour = mFirstTint;
                else
                    mTintColour = (mFirst == mSecond) ? mNormalTint : mSecondTint;
                mFlipTint = !mFlipTint;
            }
        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -100.0f);
            // Tips the drawing plane so that the y rotations below spin the coil about the view
            // axis.
            Gl.glRotatef(90, 1, 0, 0);
            Gl.glRotatef(mRotate, 0, 1, 0);

            glDrawLine();

            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 5, -100.0f);
            Gl.glRotatef(90, 1, 0, 0);
            // The second copy is raised by 5 and turned half a turn, so it runs opposite to the
            // first.
            Gl.glRotatef(180, 0, 1, 0);
            Gl.glRotatef(mRotate, 0, 1, 0);

            glDrawLine();

            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        void glDrawLine()
        {
            for (int i = 0; i < mAudio.SamplesPerSegment; i++)
            {
                // glRotatef multiplies into the current matrix, so the turns add up along the
                // line, and that buildup makes the coil shape.
                Gl.glRotatef(0.2f + mRotationHistory[i/16], 0, 1, 0);

                mColour[0] = mTertiary;
                mColour[1] = mTertiary;
                mColour[2] = mTertiary;

                // With the same colour chosen twice, the channel takes the larger of v and 1 - v,
                // so it never drops below 0.5.
                if (mFirst == mSecond)
                {
                    mColour[(int)mFirst] = Math.Max(mAudio[mAudio.AudioLatestUpdateIndex+i] / 5000.0f, 1 - mAudio[mAudio.AudioLatestUpdateIndex+i] / 5000.0f);
                }
                else
                {
                    // The two channels are complementary: a sample of 1000 gives 0.2 to the first
                    // colour and 0.8 to the second.
                    mColour[(int)mFirst] = mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000.0f;
                    mColour[(int)mSecond] = 1 - mAudio[mAudio.AudioLatestUpdateIndex + i] / 5000.0f;
                }
                Gl.glColor4fv(mColour);

                // Wraps to the history length, so only the first mOffsets entries are read,
                // shifted by the current ring-buffer write position.
                int index = (mRotationIndex + i) % mRotationHistory.Length;

                Gl.glBegin(Gl.GL_QUADS);
                // Each quad runs from sample i to ten samples further on, is mLineWidth deep in z
                // and rises at the far end by half the smoothed offset.
                Gl.glVertex3f(-50.0f + mSpacing * i, 0, 0);
                Gl.glVertex3f(-50.0f + mSpacing * i, 0, mLineWidth);
                Gl.glVertex3f(-50.0f + mSpacing * (i + 10), mOffsets[index] / 2.0f, mLineWidth);
                Gl.glVertex3f(-50.0f + mSpacing * (i + 10), mOffsets[index] / 2.0f, 0);
                Gl.glEnd();
            }
        }

        #region Public Properties

        [ExposedProperty("First colour", "")]
        public eColours PrimaryColour
        {
            get { return mFirst; }
            set
            {
                mFirst = value;

                // Resets all three channels to 0.94 and then lowers the chosen one to 0.55; alpha
                // is left unchanged.
                mFirstTint[0] = 0.94f;
                mFirstTint[1] = 0.94f;
                mFirstTint[2] = 0.94f;

                mFirstTint[(int)mFirst] = 0.55f;
            }
        }

        [ExposedProperty("Second colour", "")]
        public eColours SecondaryColour
        {
            get { return mSecond; }
            set
            {
                mSecond = value;

                mSecondTint[0] = 0.94f;
                mSecondTint[1] = 0.94f;
                mSecondTint[2] = 0.94f;

                mSecondTint[(int)mSecond] = 0.55f;
            }
        }

        [ExposedProperty("Tertiary colour", "The amount of tertiary colour")]
        [FloatLimits(Min = 0, Max = 1), Trackbar(0.1f)]
        public float TertiaryColour
        {
            get { return mTertiary; }
            set { mTertiary = value; }
        }

        #endregion

        #region Persist

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // Colours are written by name; FromLogItem must read the fields in this same order.
            iBuilder.AppendString(PrimaryColour.ToString());
            iBuilder.AppendString(SecondaryColour.ToString());
            iBuilder.AppendFloat(TertiaryColour);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Enum.Parse throws on a name that is not a defined colour; setting through the
            // properties also rebuilds the tints.
            PrimaryColour = (eColours)Enum.Parse(typeof(eColours), iLogItem.ReadString());
            SecondaryColour = (eColours)Enum.Parse(typeof(eColours), iLogItem.ReadString());
            TertiaryColour = iLogItem.ReadFloat();
        }

        #endregion
    }
}
