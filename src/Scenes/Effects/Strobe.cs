/*
 * Strobes the child scene by switching between showing it and clearing the colour buffer, counting
 * frames in each phase. The child is updated and drawn on every frame, even during clear phases,
 * so its animation keeps moving. A phase ends only when the counter passes its limit, so each
 * phase lasts one frame longer than its setting. ClearTime and ShowTime are logged in that order.
 */
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects
{
    [SceneInfo("Prisarel", "Strobe", 0.5f)]
    class Strobe : AEffect
    {
        private int mClearTime = 1;
        private int mShowTime = 1;
        private bool mOnClear = false;
        private int mCounter = 0;

        protected override void glDrawScene(int iFrame, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            
            if (mOnClear)
            {
                // The child is still drawn so its state advances, and the clear then blanks the
                // frame.
                mChild.Target.glUpdateAndDrawScene(iFrame, iElapsedTime);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                mCounter++;

                // Trace with ClearTime 1: the counter reaches 1 (not above 1), then 2, which
                // switches phase. So the screen stays clear for 2 frames, and the same holds for
                // showing.
                if (mCounter > mClearTime)
                {
                    mCounter = 0;
                    mOnClear = false;
                }
            }
            else
            {
                mChild.Target.glUpdateAndDrawScene(iFrame, iElapsedTime);
                mCounter++;

                if (mCounter > mShowTime)
                {
                    mCounter = 0;
                    mOnClear = true;
                }
            }
        }

        [IntLimits(Min=1)]
        [ExposedProperty("Clear time", "The number of frames to clear the screen for")]
        public int ClearTime
        {
            get { return mClearTime; }
            set { mClearTime = value; }
        }

        [IntLimits(Min = 1)]
        [ExposedProperty("Show time", "The number of frames to show the scene for")]
        public int ShowTime
        {
            get { return mShowTime; }
            set { mShowTime = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendInt(mClearTime);
            iBuilder.AppendInt(mShowTime);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Reads in the same order BuildLogItem writes.
            mClearTime = iLogItem.ReadInt();
            mShowTime = iLogItem.ReadInt();
        }
    }
}
