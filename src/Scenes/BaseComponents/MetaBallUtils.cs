using System;
using Tao.OpenGl;

namespace PrisaZo.Scenes.BaseComponents
{
    /// <summary>
    /// The field of a set of metaballs and the polygonisation of that field over a grid of cells.
    /// A sphere of radius r centred at c adds r²/|p - c|² at a point p, so a sphere on its own
    /// reaches the field value 1 at its radius, and the field is higher inside.
    /// </summary>
    static class MetaBallUtils
    {
        /// <summary>
        /// Each cube cell is split into six tetrahedra of a sixth of its volume each, four of them
        /// on its diagonal from corner 0 to corner 6, with the corners numbered as GridCell
        /// documents.
        /// </summary>
        private static readonly int[,] TETRAHEDRA = new int[,] {
            {0, 2, 3, 7},
            {0, 2, 6, 7},
            {0, 4, 6, 7},
            {0, 6, 1, 2},
            {0, 6, 1, 4},
            {5, 6, 1, 4}
        };

        public class MetaSphere
        {
            public float[] mCentre;
            public float mRadius;

            public MetaSphere(float[] iCentre, float iRadius)
            {
                mCentre = iCentre;
                mRadius = iRadius;
            }

            public float Evaluate(float[] iPoint)
            {
                float lDx = iPoint[0] - mCentre[0], lDy = iPoint[1] - mCentre[1], lDz = iPoint[2] - mCentre[2];
                float lDistance2 = lDx * lDx + lDy * lDy + lDz * lDz;
                if (lDistance2 < 1e-12f)
                    return float.MaxValue;
                return mRadius * mRadius / lDistance2;
            }
        }

        /// <summary>
        /// A corner of the grid with the field value last evaluated there.
        /// </summary>
        public class GridPoint
        {
            public float[] mPoint;
            public float mValue;

            public GridPoint(float[] iPoint, float iValue)
            {
                mPoint = iPoint;
                mValue = iValue;
            }
        }

        /// <summary>
        /// A cube of eight grid points: 0 to 3 go round the bottom face (0, +x, +x+z, +z) and 4 to 7
        /// round the top face in the same order.
        /// </summary>
        public class GridCell
        {
            public GridPoint[] mPoints;

            public GridCell(GridPoint[] iPoints)
            {
                mPoints = iPoints;
            }
        }

        /// <summary>
        /// The field of all the spheres at a point.
        /// </summary>
        public static float EvaluateAll(MetaSphere[] iSpheres, float[] iPoint)
        {
            float lValue = 0;
            for (int i = 0; i < iSpheres.Length; i++)
            {
                lValue += iSpheres[i].Evaluate(iPoint);
            }
            return lValue;
        }

        /// <summary>
        /// Emits the triangles where the field of one cell crosses iThreshold, between a
        /// glBegin(GL_TRIANGLES) and glEnd made by the caller. With iNormals each vertex also gets
        /// the outward normal of the surface and a matching texture coordinate, as sphere mapping
        /// and lighting need.
        /// </summary>
        public static void glTriangulateCell(GridCell iCell, MetaSphere[] iSpheres, float iThreshold, bool iNormals)
        {
            GridPoint[] lCorners = iCell.mPoints;
            int lInside = 0;
            for (int i = 0; i < 8; i++)
            {
                if (lCorners[i].mValue > iThreshold)
                    lInside++;
            }
            // A cell wholly inside or outside holds no surface.
            if (lInside == 0 || lInside == 8)
                return;
            for (int t = 0; t < TETRAHEDRA.GetLength(0); t++)
            {
                glTriangulateTetrahedron(lCorners[TETRAHEDRA[t, 0]], lCorners[TETRAHEDRA[t, 1]],
                                         lCorners[TETRAHEDRA[t, 2]], lCorners[TETRAHEDRA[t, 3]],
                                         iSpheres, iThreshold, iNormals);
            }
        }

        private static void glTriangulateTetrahedron(GridPoint iA, GridPoint iB, GridPoint iC, GridPoint iD,
                                                     MetaSphere[] iSpheres, float iThreshold, bool iNormals)
        {
            GridPoint[] lIn = new GridPoint[4];
            GridPoint[] lOut = new GridPoint[4];
            int lInCount = 0, lOutCount = 0;
            foreach (GridPoint lPoint in new GridPoint[] { iA, iB, iC, iD })
            {
                if (lPoint.mValue > iThreshold)
                    lIn[lInCount++] = lPoint;
                else
                    lOut[lOutCount++] = lPoint;
            }
            if (lInCount == 1)
            {
                glTriangle(Cross(lIn[0], lOut[0], iThreshold), Cross(lIn[0], lOut[1], iThreshold), Cross(lIn[0], lOut[2], iThreshold), iSpheres, iNormals);
            }
            else if (lInCount == 3)
            {
                glTriangle(Cross(lIn[0], lOut[0], iThreshold), Cross(lIn[1], lOut[0], iThreshold), Cross(lIn[2], lOut[0], iThreshold), iSpheres, iNormals);
            }
            else if (lInCount == 2)
            {
                // The crossing points on the four edges between the two pairs form a quad, drawn
                // as two triangles.
                float[] lP0 = Cross(lIn[0], lOut[0], iThreshold);
                float[] lP1 = Cross(lIn[0], lOut[1], iThreshold);
                float[] lP2 = Cross(lIn[1], lOut[1], iThreshold);
                float[] lP3 = Cross(lIn[1], lOut[0], iThreshold);
                glTriangle(lP0, lP1, lP2, iSpheres, iNormals);
                glTriangle(lP0, lP2, lP3, iSpheres, iNormals);
            }
        }

        /// <summary>
        /// The point on the edge from iIn to iOut where the field, taken as linear along the edge,
        /// equals the threshold.
        /// </summary>
        private static float[] Cross(GridPoint iIn, GridPoint iOut, float iThreshold)
        {
            float lSpan = iIn.mValue - iOut.mValue;
            float lT = lSpan == 0 ? 0.5f : (iIn.mValue - iThreshold) / lSpan;
            lT = Math.Max(0, Math.Min(1, lT));
            return new float[] {
                iIn.mPoint[0] + lT * (iOut.mPoint[0] - iIn.mPoint[0]),
                iIn.mPoint[1] + lT * (iOut.mPoint[1] - iIn.mPoint[1]),
                iIn.mPoint[2] + lT * (iOut.mPoint[2] - iIn.mPoint[2])
            };
        }

        /// <summary>
        /// The outward unit normal of the surface at a point: against the field's gradient.
        /// </summary>
        private static float[] Normal(MetaSphere[] iSpheres, float[] iPoint)
        {
            float lX = 0, lY = 0, lZ = 0;
            foreach (MetaSphere lSphere in iSpheres)
            {
                float lDx = iPoint[0] - lSphere.mCentre[0], lDy = iPoint[1] - lSphere.mCentre[1], lDz = iPoint[2] - lSphere.mCentre[2];
                float lDistance2 = lDx * lDx + lDy * lDy + lDz * lDz;
                if (lDistance2 < 1e-12f)
                    continue;
                float lWeight = 2 * lSphere.mRadius * lSphere.mRadius / (lDistance2 * lDistance2);
                lX += lWeight * lDx;
                lY += lWeight * lDy;
                lZ += lWeight * lDz;
            }
            float lLength = (float)Math.Sqrt(lX * lX + lY * lY + lZ * lZ);
            if (lLength == 0)
                return new float[] { 0, 0, 1 };
            return new float[] { lX / lLength, lY / lLength, lZ / lLength };
        }

        /// <summary>
        /// Emits one triangle, wound counter-clockwise as seen from outside the surface.
        /// </summary>
        private static void glTriangle(float[] iP0, float[] iP1, float[] iP2, MetaSphere[] iSpheres, bool iNormals)
        {
            float[] lN0 = Normal(iSpheres, iP0);
            float lUx = iP1[0] - iP0[0], lUy = iP1[1] - iP0[1], lUz = iP1[2] - iP0[2];
            float lVx = iP2[0] - iP0[0], lVy = iP2[1] - iP0[1], lVz = iP2[2] - iP0[2];
            float lFaceX = lUy * lVz - lUz * lVy, lFaceY = lUz * lVx - lUx * lVz, lFaceZ = lUx * lVy - lUy * lVx;
            if (lFaceX * lN0[0] + lFaceY * lN0[1] + lFaceZ * lN0[2] < 0)
            {
                float[] lSwap = iP1;
                iP1 = iP2;
                iP2 = lSwap;
            }
            glVertex(iP0, iSpheres, iNormals);
            glVertex(iP1, iSpheres, iNormals);
            glVertex(iP2, iSpheres, iNormals);
        }

        private static void glVertex(float[] iPoint, MetaSphere[] iSpheres, bool iNormals)
        {
            if (iNormals)
            {
                float[] lNormal = Normal(iSpheres, iPoint);
                Gl.glNormal3f(lNormal[0], lNormal[1], lNormal[2]);
                Gl.glTexCoord2f(0.5f + 0.5f * lNormal[0], 0.5f + 0.5f * lNormal[1]);
            }
            Gl.glVertex3f(iPoint[0], iPoint[1], iPoint[2]);
        }
    }
}
