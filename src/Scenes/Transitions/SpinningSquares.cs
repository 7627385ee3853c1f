/*
 * Moves from the old scene to the new one by drawing the new scene full-screen with the old one on
 * top, cut into Across by Down tiles that spin, shrink and fade together. glUpdateState sweeps
 * mIncrement from -π/2 to π/2 over mTransitionTime and then calls SetFinished. glDrawScene turns
 * that value into one alpha that drives every tile.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using System;
using Tao.OpenGl;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Spin", 1.0f)]
    class SpinningSquares : ATimedTransition
    {
        /// <summary>
        /// Reset returns this to the start value -π/2, where the sine-based alpha is 1.
        /// </summary>
        double mIncrement = -Math.PI / 2;
        
        private const int mMin = 3;
        private const int mMax = 10;
        private int mAcross = 3;
        private int mDown = 10;

        public override void RandomSetup()
        {
            // Next(8) gives 0 to 7, so each count lands in 3 to 10.
            mAcross = 3 + mRandom.Next(mMax - 2);
            mDown = 3 + mRandom.Next(mMax - 2);
        }

        public override void Reset()
        {
            base.Reset();
            mIncrement = -Math.PI / 2;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Adds π per mTransitionTime seconds: with a 2-second transition and 0.5 s elapsed,
            // the step is π/4.
            mIncrement += iElapsedTime * Math.PI * 1d / mTransitionTime;
            if (mIncrement > Math.PI / 2)
            {
                mIncrement = (float)(Math.PI / 2);
                SetFinished();
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Sine easing maps -π/2 to alpha 1 and π/2 to alpha 0.
            double alpha = 1 - (Math.Sin(mIncrement) + 1) / 2;
            glSetDefaultOrtho();

            Gl.glColor3f(1f, 1f, 1f);
            // A zero destination factor makes the new scene overwrite the frame rather than mix
            // with it.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ZERO);
            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS);
            {
                Gl.glTexCoord2f(0.0f, 0.0f);
                Gl.glVertex2f(0.0f, 0.0f);
                Gl.glTexCoord2f(0.0f, 1.0f);
                Gl.glVertex2f(0.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 1.0f);
                Gl.glVertex2f(1.0f, 1.0f);
                Gl.glTexCoord2f(1.0f, 0.0f);
                Gl.glVertex2f(1.0f, 0.0f);
            }
            Gl.glEnd();

            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);

            Gl.glBlendColor(1.0f, 1.0f, 1.0f, (float)alpha);
            // Old tiles are weighted by alpha and the new scene beneath by 1 - alpha, so the old
            // scene fades out as alpha falls.
            Gl.glBlendFunc(Gl.GL_CONSTANT_ALPHA, Gl.GL_ONE_MINUS_CONSTANT_ALPHA);
            mRenderer.glBindSceneTexture(mOldScene.Target);
            for (int na = 0; na < mAcross; na++)
            {
                for (int nd = 0; nd < mDown; nd++)
                {
                    Gl.glPushMatrix();
                        // Each tile is centred on its cell, then spun about its own centre by up
                        // to three full turns and scaled by alpha, so at alpha 1 the tiles rebuild
                        // the old image exactly and at 0 they vanish.
                        Gl.glTranslatef((na + 0.5f) / mAcross, (nd + 0.5f) / mDown, 0.0f);
                        Gl.glRotated(alpha * 360 * 3, 0, 0, 1);
                        Gl.glScaled(alpha, alpha, 1);
                        Gl.glBegin(Gl.GL_QUADS);
                        {
                            Gl.glTexCoord2f((float)na / mAcross, (float)nd / mDown);
                            Gl.glVertex2f(-0.5f / mAcross, -0.5f / mDown);
                            Gl.glTexCoord2f((float)na / mAcross, (float)(nd + 1) / mDown);
                            Gl.glVertex2f(-0.5f / mAcross, 0.5f / mDown);
                            Gl.glTexCoord2f((float)(na + 1) / mAcross, (float)(nd + 1) / mDown);
                            Gl.glVertex2f(0.5f / mAcross, 0.5f / mDown);
                            Gl.glTexCoord2f((float)(na + 1) / mAcross, (float)nd / mDown);
                            Gl.glVertex2f(0.5f / mAcross, -0.5f / mDown);
                        }
                        Gl.glEnd();
                    Gl.glPopMatrix();
                }
            }
            glSetDefaultPerspective();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }
        
        [IntLimits(Min = 1), ExposedProperty("Across", "The number of horizontal tiles")]
        public int Across { get { return mAcross; } set { mAcross = value; } }
        [IntLimits(Min = 1), ExposedProperty("Down", "The number of vertical tiles")]
        public int Down { get { return mDown; } set { mDown = value; } }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // Down is written before Across, and FromLogItem reads them back in that order.
            iBuilder.AppendInt(mDown);
            iBuilder.AppendInt(mAcross);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mDown = iLogItem.ReadInt();
            mAcross = iLogItem.ReadInt();
        }
    }
}
