/*
 * Renders the child scene's texture onto a 45 by 45 wavy mesh that turns in three axes. The
 * constructor builds a grid whose height follows a sine along one axis. Each update shifts those
 * heights along the grid to make the wave travel, and it also advances the rotation angles using
 * time and the smoothed beat. The draw step then maps the child's target across the mesh with
 * additive blending, and the log methods save and restore the three tuning values.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Effects
{
    /// <summary>
    /// Wavy rotating mesh textured with the child scene
    /// </summary>
    [SceneInfo("Prisarel", "Wave", 1.0f)]
    class Wave : AEffect
    {
        public Wave()
        {
            for (int i = 0; i < mPoints.GetLength(0); i++)
                for (int j = 0; j < mPoints.GetLength(1); j++)
                {
                    // x and y run from -4.5 to 4.3 in steps of 0.2; the height depends only on i,
                    // giving a sine of i/5 * 40 degrees with amplitude 1.5.
                    mPoints[i, j, 0] = ((i / (float)5) - 4.5f);
                    mPoints[i, j, 1] = ((j / (float)5) - 4.5f);
                    mPoints[i, j, 2] = 1.5f * (float)Math.Sin((i / (float)5) * 40 / 360 * Math.PI * 2);
                }
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Builds up 30 * mWiggleSpeed steps per second; for example, 0.05 s at speed 1 adds
            // 1.5, which gives one shift with 0.5 carried over.
            mTimeAccumulator += iElapsedTime * 30f * mWiggleSpeed;
            // Uses > 1, so an accumulator of exactly 1 waits for the next update.
            while (mTimeAccumulator > 1)
            {
                for (int i = 0; i < mPoints.GetLength(0); i++)
                {
                    // Rotates each row's heights by one cell toward index 0, moving the first
                    // height to the end so the wave wraps around.
                    float lTemp = mPoints[0, i, 2];

                    for (int j = 0; j < mPoints.GetLength(0) - 1; j++)
                        mPoints[j, i, 2] = mPoints[j + 1, i, 2];

                    mPoints[mPoints.GetLength(0) - 1, i, 2] = lTemp;
                }
                mTimeAccumulator--;
            }

            // Update:
            mXRot += mRotationScale * (iElapsedTime * 16.0f + 0.34f * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime * mAudio.BufferVolume);
            // The angles grow without wrapping, and the beat term adds extra spin only while audio
            // is playing.
            mYRot += mRotationScale * (iElapsedTime * 30.0f + 0.40f * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime * mAudio.BufferVolume);
            mZRot += mRotationScale * (iElapsedTime * 25.0f + 0.20f * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime * mAudio.BufferVolume);
        }

        protected override void glDrawScene(int iFrame, float iElapsedTime)
        {
            Gl.glLoadIdentity();

            // Additive blending with a white colour leaves the child texture's colours unchanged.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
            mRenderer.glBindSceneTexture(mChild.Target);

            // Depth testing is off so folds that overlap still add together; it is turned back on
            // afterwards, and the usual alpha blending is restored.
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glTranslatef(0.0f, 0.0f, -mZoom);
            Gl.glRotatef(mXRot, 1.0f, 0.0f, 0.0f);
            Gl.glRotatef(mYRot, 0.0f, 1.0f, 0.0f);
            Gl.glRotatef(mZRot, 0.0f, 0.0f, 1.0f);

            Gl.glBegin(Gl.GL_QUADS);
            {
                for (int i = 0; i < mPoints.GetLength(0) - 1; i++)
                    for (int j = 0; j < mPoints.GetLength(1) - 1; j++)
                    {
                        // Dividing by 44 maps grid indices 0 to 44 onto texture coordinates 0 to
                        // 1.
                        float lPointA = i / 44.0f;
                        float lPointB = j / 44.0f;
                        float lPointC = (i + 1) / 44.0f;
                        float lPointD = (j + 1) / 44.0f;

                        Gl.glTexCoord2f(lPointA, lPointB);
                        Gl.glVertex3f(mPoints[i, j, 0], mPoints[i, j, 1], mPoints[i, j, 2]);
                        Gl.glTexCoord2f(lPointA, lPointD);
                        Gl.glVertex3f(mPoints[i, j + 1, 0], mPoints[i, j + 1, 1], mPoints[i, j + 1, 2]);
                        Gl.glTexCoord2f(lPointC, lPointD);
                        Gl.glVertex3f(mPoints[i + 1, j + 1, 0], mPoints[i + 1, j + 1, 1], mPoints[i + 1, j + 1, 2]);
                        Gl.glTexCoord2f(lPointC, lPointB);
                        Gl.glVertex3f(mPoints[i + 1, j, 0], mPoints[i + 1, j, 1], mPoints[i + 1, j, 2]);
                    }

            } Gl.glEnd();

            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        #region Public Properties

        [ExposedProperty("Zoom", "")]
        [FloatLimits(Min = 00.0f)]
        public float Zoom
        {
            get { return mZoom; }
            set { mZoom = value; }
        }

        [ExposedProperty("Rotation factor", "")]
        [FloatLimits(Min = 00.0f)]
        public float RotationFactor
        {
            get { return mRotationScale; }
            set { mRotationScale = value; }
        }

        [ExposedProperty("Wiggle factor", "")]
        [FloatLimits(Min = 1.0f)]
        public float WiggleSpeed
        {
            get { return mWiggleSpeed; }
            set { mWiggleSpeed = value; }
        }

        #endregion

        #region Logging

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // FromLogItem reads these three floats back in this same order.
            iBuilder.AppendFloat(mZoom);
            iBuilder.AppendFloat(mRotationScale);
            iBuilder.AppendFloat(mWiggleSpeed);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mZoom = iLogItem.ReadFloat();
            mRotationScale = iLogItem.ReadFloat();
            mWiggleSpeed = iLogItem.ReadFloat();
        }

        #endregion

        #region Requirements

        public override Set<SceneRef> RequiredTexScenes
        {
            // Returns the descendants because the mesh samples the child's rendered target.
            get { return Descendants; }
        }

        #endregion

        float mTimeAccumulator;
        /// <summary>
        /// Grid indices run over [i, j], and the last index holds x, y and z.
        /// </summary>
        float[, ,] mPoints = new float[45, 45, 3];
        /// <summary>
        /// Only mZRot is initialised, to 90; mXRot and mYRot start at 0.
        /// </summary>
        float mXRot, mYRot, mZRot = 90;

        float mZoom = 10;
        float mRotationScale = 1;
        float mWiggleSpeed = 1;
    }
}
