/*
 * Moves five spheres along fixed random paths inside a cube and draws the surface where their
 * summed field crosses mThreshold. The constructor builds, once, a grid of points and the cells
 * that share them. Each glUpdateState moves and resizes the spheres, re-evaluates the field at
 * every grid point, and advances the rotation and the hue. glDrawScene applies the rotation and
 * has glDrawBalls triangulate every cell from the stored values, so the field must be updated
 * before drawing. Beyond the base scene, only AutoHue and the colour are logged.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using PrisaZo.Scenes.BaseComponents;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// Metaballs: spheres that drift inside a cube, pulse with the beat and melt into one surface
    /// where their fields meet. The field is polygonised over a grid of cells at mThreshold and
    /// drawn lit in mColour, turning about a random axis that changes on each beat.
    /// </summary>
    class MetaBalls : ACoreScene
    {
        #region Members

        /// <summary>
        /// With 20 points a side there are 19 cells a side, giving 8000 points and 6859 cells,
        /// spaced 2/19 ≈ 0.105 apart across -EXTENT..EXTENT.
        /// </summary>
        private const int RESOLUTION = 20;
        private const int SPHERES = 5;
        private const float EXTENT = 1.0f;

        protected float mAlpha = 0.8f;
        protected Colour mColour;
        /// <summary>
        /// With a lone sphere the field reaches 1 at its radius, so this threshold draws an
        /// isolated sphere at its own size.
        /// </summary>
        protected float mThreshold = 1.0f;
        /// <summary>
        /// Cells hold references to the same GridPoint objects as mPoints. Writing mValue through
        /// mPoints therefore updates every cell that shares that corner.
        /// </summary>
        protected MetaBallUtils.GridCell[] mCells;

        private bool mAutoHue = true;
        private MetaBallUtils.GridPoint[] mPoints;
        private MetaBallUtils.MetaSphere[] mSpheres = new MetaBallUtils.MetaSphere[SPHERES];
        /// <summary>
        /// Per sphere, columns 0 to 2 hold the speeds for x, y and z, and columns 3 to 5 hold the
        /// phases.
        /// </summary>
        private float[,] mPaths = new float[SPHERES, 6];
        private float mTime;
        private float[] mRot = new float[3];
        private float[] mRotAxis = new float[3] { 0.3f, 0.5f, 0.58f };

        #endregion

        #region Public methods

        public MetaBalls()
        {
            mColour = Colour.fromHLSa(0f, 0.5f, 1f, mAlpha);
            for (int i = 0; i < SPHERES; i++)
            {
                mSpheres[i] = new MetaBallUtils.MetaSphere(new float[3], 0.3f);
                // Each sphere follows its own Lissajous path: a speed and a phase for each axis.
                for (int j = 0; j < 3; j++)
                {
                    // Speeds fall in 0.4..1.4 and phases in 0..2π.
                    mPaths[i, j] = 0.4f + (float)mRandom.NextDouble();
                    mPaths[i, j + 3] = (float)(mRandom.NextDouble() * 2 * Math.PI);
                }
            }

            // A cube of RESOLUTION points a side; each cell shares its corners with its
            // neighbours, so the field is evaluated once per point.
            float lStep = 2 * EXTENT / (RESOLUTION - 1);
            MetaBallUtils.GridPoint[,,] lGrid = new MetaBallUtils.GridPoint[RESOLUTION, RESOLUTION, RESOLUTION];
            List<MetaBallUtils.GridPoint> lPoints = new List<MetaBallUtils.GridPoint>();
            for (int x = 0; x < RESOLUTION; x++)
                for (int y = 0; y < RESOLUTION; y++)
                    for (int z = 0; z < RESOLUTION; z++)
                    {
                        lGrid[x, y, z] = new MetaBallUtils.GridPoint(new float[3] { -EXTENT + x * lStep, -EXTENT + y * lStep, -EXTENT + z * lStep }, 0f);
                        lPoints.Add(lGrid[x, y, z]);
                    }
            mPoints = lPoints.ToArray();

            List<MetaBallUtils.GridCell> lCells = new List<MetaBallUtils.GridCell>();
            for (int x = 0; x < RESOLUTION - 1; x++)
                for (int y = 0; y < RESOLUTION - 1; y++)
                    for (int z = 0; z < RESOLUTION - 1; z++)
                    {
                        // Corners follow the GridCell order: 0 to 3 go round the bottom face at y
                        // (origin, +x, +x+z, +z), and 4 to 7 go the same way round y + 1. The
                        // tetrahedron table in MetaBallUtils relies on this order.
                        lCells.Add(new MetaBallUtils.GridCell(new MetaBallUtils.GridPoint[8] {
                            lGrid[x, y, z], lGrid[x + 1, y, z], lGrid[x + 1, y, z + 1], lGrid[x, y, z + 1],
                            lGrid[x, y + 1, z], lGrid[x + 1, y + 1, z], lGrid[x + 1, y + 1, z + 1], lGrid[x, y + 1, z + 1]
                        }));
                    }
            mCells = lCells.ToArray();
        }

        public override void RandomSetup()
        {
            RandomiseRotationAxis();
            mColour = Colour.fromHLSa((float)mRandom.NextDouble() * 360, 0.5f, 1f, mAlpha);
            AutoHue = (mRandom.Next(2) == 0);
        }

        /// <summary>
        /// Picks a new axis for the turning, with each component between 0.2 and 1.2 before it is
        /// scaled.
        /// </summary>
        public void RandomiseRotationAxis()
        {
            float[] lMagnitude = new float[3] { 0.2f + (float)mRandom.NextDouble(), 0.2f + (float)mRandom.NextDouble(), 0.2f + (float)mRandom.NextDouble() };
            float lSquare = lMagnitude[0] * lMagnitude[0] + lMagnitude[1] * lMagnitude[1] + lMagnitude[2] * lMagnitude[2];
            // Each component is divided by the sum of the squares. With all three at 0.7 the sum
            // is 1.47, and each component becomes about 0.48.
            mRotAxis[0] = lMagnitude[0] / lSquare;
            mRotAxis[1] = lMagnitude[1] / lSquare;
            mRotAxis[2] = lMagnitude[2] / lSquare;
        }

        #endregion

        #region Private methods

        protected override void glUpdateState(float iElapsedTime)
        {
            float lBeat = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
            // The beat term already includes the frame time, and dividing it by 50 lets loud beats
            // speed the paths up only slightly.
            mTime += iElapsedTime + lBeat / 50f;
            for (int i = 0; i < SPHERES; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Each coordinate swings within ±0.5, which leaves room for the radius inside
                    // the ±1 grid.
                    mSpheres[i].mCentre[j] = 0.5f * (float)Math.Sin(mPaths[i, j] * mTime + mPaths[i, j + 3]);
                }
                // The spheres swell with the beat.
                mSpheres[i].mRadius = 0.22f + 0.04f * (float)Math.Sin(mTime * 1.3f + i) + 0.08f * mAudio.BeatProcessor.SmoothedBeatValue;
            }
            for (int i = 0; i < mPoints.Length; i++)
            {
                // Recomputed at all 8000 points on every update from the moved spheres.
                // glTriangulateCell reads these stored values when drawing.
                mPoints[i].mValue = MetaBallUtils.EvaluateAll(mSpheres, mPoints[i].mPoint);
            }

            if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
            {
                RandomiseRotationAxis();
            }
            // At silence the scene turns 50 degrees a second, shared out across the three axes by
            // mRotAxis; each angle is kept below 360.
            float lRotation = iElapsedTime * 50.0f + lBeat;
            for (int j = 0; j < 3; j++)
            {
                mRot[j] = (mRot[j] + mRotAxis[j] * lRotation) % 360.0f;
            }

            if (mAutoHue)
            {
                mColour.Hue = (mColour.Hue + 1f + lBeat / 3.0f) % 360f;
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Texturing is off for the lit surface and is switched back on afterwards.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            glSetDefaultPerspective();
            Gl.glLoadIdentity();
            Gl.glTranslatef(0.0f, 0.0f, -3.2f);
            Gl.glRotatef(mRot[0], 1.0f, 0.0f, 0.0f);
            Gl.glRotatef(mRot[1], 0.0f, 1.0f, 0.0f);
            Gl.glRotatef(mRot[2], 0.0f, 0.0f, 1.0f);

            glDrawBalls(mSpheres);

            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        /// <summary>
        /// Draws the surface at mThreshold, lit by one light and coloured by mColour.
        /// </summary>
        internal virtual void glDrawBalls(MetaBallUtils.MetaSphere[] iSpheres)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LIGHT0);
            // A w of 0 makes LIGHT0 directional, shining from the direction (1, 1, 2) rather than
            // from a point.
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, new float[] { 1f, 1f, 2f, 0f });
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            // With colour material on, the colour set by mColour.glSetColor becomes the ambient
            // and diffuse material of both faces.
            Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
            // Rescales normals to unit length after the modelview transform.
            Gl.glEnable(Gl.GL_NORMALIZE);
            mColour.glSetColor();

            // All cells emit into a single GL_TRIANGLES batch, because glTriangulateCell expects
            // its caller to open and close it.
            Gl.glBegin(Gl.GL_TRIANGLES);
            for (int i = 0; i < mCells.Length; i++)
            {
                MetaBallUtils.glTriangulateCell(mCells[i], iSpheres, mThreshold, true);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_COLOR_MATERIAL);
            Gl.glDisable(Gl.GL_LIGHT0);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        #endregion

        #region Public properties

        [ExposedProperty("Auto hue", "Whether the color is automatically varied")]
        public bool AutoHue
        {
            get { return mAutoHue; }
            set { mAutoHue = value; }
        }

        [ExposedProperty("Colour")]
        public System.Drawing.Color SceneColor
        {
            get { return mColour.SystemColor; }
            set
            {
                mColour.SetFromColor(value);
                // The new colour's own alpha is replaced by mAlpha.
                mColour.Alpha = mAlpha;
            }
        }

        #endregion

        #region Logging / Serialisation

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // FromLogItem reads these back in the same order, AutoHue then colour, after the base
            // fields, so the two methods must change together.
            iBuilder.AppendBool(mAutoHue);
            iBuilder.AppendColour(mColour);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mAutoHue = iLogItem.ReadBool();
            mColour = iLogItem.ReadColour();
        }

        #endregion
    }
}
