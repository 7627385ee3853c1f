/*
 * Draws a cloud of 2000 points that blends between two of five precomputed shapes while it turns.
 * The constructor fills one point table per shape once. glUpdateState advances the angle, the
 * morph fraction and the hue from the elapsed time and the beat; when a morph ends, the reached
 * shape becomes the start and another target is picked. glDrawScene interpolates each point
 * between the two tables with an eased fraction, scales the cloud with the beat and sends it as GL
 * points, with texturing switched off around them.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.BaseComponents
{
    /// <summary>
    /// A cloud of points that morphs from one shape to the next (sphere, torus, cube, helix, wave),
    /// turning as it goes. The beat speeds the turning and the morph, swells the cloud and enlarges
    /// the points. Points take SceneColor, or with Rainbow a hue each along the cloud; AutoHue
    /// turns the hue over time.
    /// </summary>
    class BPointMorph : ADrawable
    {
        private const int POINTS = 2000;
        private const int SHAPES = 5;

        private bool mRainbow = true;
        private bool mAutoHue = true;
        private Colour mColour = Colour.fromHLSa(200f, 0.5f, 1f, 0.8f);
        private float mRotateFactor = 1f;
        private float mMorphFactor = 1f;
        private float mPointSizeFactor = 3f;

        /// <summary>
        /// One table per shape, with POINTS rows of x, y and z. Point i of every table is the same
        /// point of the cloud, so a morph moves each point in a straight line from its place on one
        /// shape to its place on the next.
        /// </summary>
        private float[][,] mShapes = new float[SHAPES][,];
        /// <summary>
        /// mFrom and mTo index mShapes, and mMorph runs from 0 to 1 between them.
        /// </summary>
        private int mFrom;
        private int mTo = 1;
        private float mMorph;
        private float mAngle;
        private float[] mAxis = new float[3] { 0.3f, 1f, 0.2f };
        private float mHueShift;

        public BPointMorph()
        {
            for (int s = 0; s < SHAPES; s++)
            {
                mShapes[s] = new float[POINTS, 3];
                for (int i = 0; i < POINTS; i++)
                {
                    float[] lPoint = ShapePoint(s, i, (float)i / POINTS);
                    mShapes[s][i, 0] = lPoint[0];
                    mShapes[s][i, 1] = lPoint[1];
                    mShapes[s][i, 2] = lPoint[2];
                }
            }
        }

        /// <summary>
        /// The i-th of POINTS points on a shape, each shape within the unit sphere; iT runs from 0
        /// to 1 along the cloud.
        /// </summary>
        private static float[] ShapePoint(int iShape, int i, float iT)
        {
            // The golden angle, about 2.4 radians, turns each successive point of the sphere
            // spiral so that neighbours do not line up.
            double lGolden = Math.PI * (3 - Math.Sqrt(5));
            switch (iShape)
            {
                case 0:
                    {
                        // Evenly spread over a sphere along a spiral.
                        double lY = 1 - 2 * iT;
                        double lR = Math.Sqrt(Math.Max(0, 1 - lY * lY));
                        return new float[] { (float)(lR * Math.Cos(i * lGolden)), (float)lY, (float)(lR * Math.Sin(i * lGolden)) };
                    }
                case 1:
                    {
                        // A torus: lV goes once round the ring of radius 0.7 while lU winds 40
                        // times round the tube of radius 0.3.
                        double lU = iT * 2 * Math.PI * 40, lV = iT * 2 * Math.PI;
                        double lR = 0.7 + 0.3 * Math.Cos(lU);
                        return new float[] { (float)(lR * Math.Cos(lV)), (float)(0.3 * Math.Sin(lU)), (float)(lR * Math.Sin(lV)) };
                    }
                case 2:
                    {
                        // On the faces of a cube, face by face.
                        int lFace = i % 6;
                        // lA is the fractional part of i times 0.618034, spread over -1..1, which
                        // scatters points across the face. lB runs along the cloud. Both are
                        // scaled by 0.6 below.
                        double lA = 2 * ((i * 0.618034) % 1) - 1, lB = 2 * iT - 1;
                        // Faces 0 to 2 lie on the positive side of the x, y and z axes, and faces
                        // 3 to 5 on the negative side, each at distance 0.6.
                        float lSide = lFace < 3 ? 0.6f : -0.6f;
                        float lU = (float)(0.6 * lA), lW = (float)(0.6 * lB);
                        return lFace % 3 == 0 ? new float[] { lSide, lU, lW }
                             : lFace % 3 == 1 ? new float[] { lU, lSide, lW }
                             : new float[] { lU, lW, lSide };
                    }
                case 3:
                    {
                        // A helix of 8 turns with radius 0.6, rising from y = -1 to y = 1.
                        double lA = iT * 2 * Math.PI * 8;
                        return new float[] { (float)(0.6 * Math.Cos(lA)), 2 * iT - 1, (float)(0.6 * Math.Sin(lA)) };
                    }
                default:
                    {
                        // A wavy sheet: lSide is 44 for 2000 points, so points fill rows of 44
                        // along x, and each new row steps z.
                        int lSide = (int)Math.Sqrt(POINTS);
                        float lX = 2f * (i % lSide) / lSide - 1, lZ = 2f * (i / lSide) / lSide - 1;
                        return new float[] { lX, (float)(0.3 * Math.Sin(4 * lX) * Math.Cos(4 * lZ)), lZ };
                    }
            }
        }

        public override void RandomSetup()
        {
            mRainbow = mRandom.Next(2) == 0;
            mColour = Colour.fromHLSa((float)mRandom.NextDouble() * 360, 0.5f, 1f, 0.8f);
            mFrom = mRandom.Next(SHAPES);
            // Adding 1 to 4 before wrapping rules out mTo == mFrom. For example, from 3 with Next
            // giving 2, mTo is (3 + 1 + 2) % 5 = 1.
            mTo = (mFrom + 1 + mRandom.Next(SHAPES - 1)) % SHAPES;
            mAxis = new float[] { (float)mRandom.NextDouble(), 0.5f + (float)mRandom.NextDouble(), (float)mRandom.NextDouble() };
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // The beat term is scaled by the frame time, so its effect per second does not depend
            // on the frame rate.
            float lBeat = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
            // At silence this turns the cloud 30 degrees a second, times RotateFactor.
            mAngle = (mAngle + (iElapsedTime * 30f + lBeat) * mRotateFactor) % 360f;
            // At silence with MorphFactor 1, a morph takes 5 seconds. Any overshoot past 1 is
            // dropped when it wraps to 0.
            mMorph += (iElapsedTime * 0.2f + lBeat / 200f) * mMorphFactor;
            if (mMorph >= 1)
            {
                // The next shape is any other than the one just reached.
                mMorph = 0;
                mFrom = mTo;
                mTo = (mFrom + 1 + mRandom.Next(SHAPES - 1)) % SHAPES;
            }
            if (mAutoHue)
            {
                // Both hues step one degree per update plus the beat term, so their speed follows
                // the frame rate. mHueShift drives the rainbow, and mColour.Hue drives the plain
                // colour.
                mHueShift = (mHueShift + 1f + lBeat / 3f) % 360f;
                mColour.Hue = (mColour.Hue + 1f + lBeat / 3f) % 360f;
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glLoadIdentity();
            Gl.glTranslatef(0f, 0f, -3.5f);
            Gl.glRotatef(mAngle, mAxis[0], mAxis[1], mAxis[2]);

            float lBeat = mAudio.BeatProcessor.SmoothedBeatValue;
            float lSwell = 1f + 0.15f * lBeat;
            // Points scale with the render target width. For example, factor 3, no beat and a
            // 1000-pixel width give 6-pixel points; the size is never below 1.
            Gl.glPointSize(Math.Max(1f, mPointSizeFactor * (1f + 0.5f * lBeat) * mRenderer.Target.Width / 500f));
            // Smooth step, so each point eases out of one shape and into the next.
            float lT = mMorph * mMorph * (3 - 2 * mMorph);
            float[,] lFrom = mShapes[mFrom], lTo = mShapes[mTo];

            // A plain colour is set once before glBegin. In rainbow mode each point gets its own
            // hue, spread evenly round the circle along the cloud, shifted by mHueShift and using
            // mColour's alpha.
            if (!mRainbow)
                mColour.glSetColor();
            Gl.glBegin(Gl.GL_POINTS);
            for (int i = 0; i < POINTS; i++)
            {
                if (mRainbow)
                    Colour.fromHLSa((mHueShift + 360f * i / POINTS) % 360f, 0.5f, 1f, mColour.Alpha).glSetColor();
                // Each coordinate is lFrom + lT * (lTo - lFrom), swelled by up to 15% with the
                // beat. At mMorph 0.25 the eased lT is about 0.156, so a point has moved about a
                // sixth of the way.
                Gl.glVertex3f(lSwell * (lFrom[i, 0] + lT * (lTo[i, 0] - lFrom[i, 0])),
                              lSwell * (lFrom[i, 1] + lT * (lTo[i, 1] - lFrom[i, 1])),
                              lSwell * (lFrom[i, 2] + lT * (lTo[i, 2] - lFrom[i, 2])));
            }
            Gl.glEnd();
            // Point size and texturing are put back to the values the scene started from.
            Gl.glPointSize(1f);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        public bool Rainbow
        {
            get { return mRainbow; }
            set { mRainbow = value; }
        }

        public bool AutoHue
        {
            get { return mAutoHue; }
            set { mAutoHue = value; }
        }

        public Color SceneColor
        {
            get { return mColour.SystemColor; }
            set
            {
                // The alpha is saved and restored around SetFromColor, so a new colour keeps the
                // cloud's transparency.
                float lAlpha = mColour.Alpha;
                mColour.SetFromColor(value);
                mColour.Alpha = lAlpha;
            }
        }

        public float RotateFactor
        {
            get { return mRotateFactor; }
            set { mRotateFactor = value; }
        }

        public float MorphFactor
        {
            get { return mMorphFactor; }
            set { mMorphFactor = value; }
        }

        public float PointSizeFactor
        {
            get { return mPointSizeFactor; }
            set { mPointSizeFactor = value; }
        }
    }
}
