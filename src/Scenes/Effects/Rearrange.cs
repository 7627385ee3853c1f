/*
 * Shows the child scene's texture cut into a grid of tiles and shuffles it like a sliding puzzle,
 * one tile at a time. mTileLocations maps each grid cell to the source tile whose texture it
 * shows. Cell (mXTo, mYTo) is the undrawn gap, and (mXFrom, mYFrom) is the neighbour sliding into
 * it. glUpdateState runs a phase from -π/2 to π/2 over MoveTime seconds. When the phase completes,
 * the mover's mapping is copied into the gap and ChooseNextToMove makes the vacated cell the new
 * gap. mTileLock guards the grid, because changing the tile counts rebuilds it.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using System.Collections.Generic;
using PrisaZo.Utils;
using Tao.FreeGlut;
using PrisaZo;

namespace PrisaZo.Scenes.Effects
{
    [SceneInfo("Prisarel", "Rearrange", 2.0f)]
    class Rearrange : AEffect
    {
        private enum eSplitType
        {
            VerticalStrip,
            HorizontalStrip
        }

        /// <summary>
        /// mXFrom/mYFrom is the cell currently sliding; mXTo/mYTo is the gap it slides into.
        /// </summary>
        int mXFrom;
        int mXTo;
        int mYFrom;
        int mYTo;
        /// <summary>
        /// Indexed [x][y], each cell holds {sourceX, sourceY}, the tile of the child texture it
        /// displays.
        /// </summary>
        int[][][] mTileLocations;
        private object mTileLock = new object();

        private int mTilesX = 5;
        private int mTilesY = 5;

        /// <summary>
        /// At -π/2 the sine is -1, so the slide fraction incSin starts at 0.
        /// </summary>
        double mIncrement = -(Math.PI / 2.0);
        
        private float mMoveTime = 0.18f;

        public Rearrange()
        {
            Setup();
        }

        /// <summary>
        /// Restores the unshuffled mapping and zeroes all four coordinates. ChooseNextToMove then
        /// leaves the gap at (0,0) and picks (1,0) or (0,1) to move, since neither equals the
        /// excluded (0,0).
        /// </summary>
        private void Setup()
        {
            lock(mTileLock)
            {
                mTileLocations = new int[mTilesX][][];
                
                for (int i = 0; i < mTilesX; i++)
                {
                    mTileLocations[i] = new int[mTilesY][];
                    for (int j = 0; j < mTilesY; j++)
                    {
                        mTileLocations[i][j] = new int[] { i, j };
                    }
                }
                
                mXFrom = 0;
                mYFrom = 0;
                mXTo = 0;
                mYTo = 0;

                ChooseNextToMove();
            }
        }

        /// <summary>
        /// The cell that just moved becomes the gap. Its in-bounds orthogonal neighbours are
        /// candidates, except the cell the tile just slid into, so a tile is never moved straight
        /// back. With the declared minimum of 2 tiles per side, the gap has at least two
        /// neighbours, so at least one candidate remains.
        /// </summary>
        private void ChooseNextToMove()
        {
            // Check the last one moved into.
            int lastX = mXTo;
            int lastY = mYTo;

            // set mXFrom to this
            mYTo = mYFrom;
            mXTo = mXFrom;

            // Get the list of available options
            List<int[]> options = new List<int[]>();

            // left one
            int tempX = mXTo - 1;
            int tempY = mYTo;
            if (tempX >=0 && tempX < mTilesX)
            {
                if (tempX != lastX || tempY != lastY)
                {
                    options.Add(new int[] { tempX, tempY });
                }
            }

            // right one
            tempX = mXTo + 1;
            if (tempX >= 0 && tempX < mTilesX)
            {
                if (tempX != lastX || tempY != lastY)
                {
                    options.Add(new int[] { tempX, tempY });
                }
            }
            
            tempX = mXTo;
            tempY = mYTo - 1;
            // up one
            if (tempY >= 0 && tempY < mTilesY)
            {
                if (tempX != lastX || tempY != lastY)
                {
                    options.Add(new int[] { tempX, tempY });
                }
            }

            // down one
            tempY = mYTo + 1;
            if (tempY >= 0 && tempY < mTilesY)
            {
                if (tempX != lastX || tempY != lastY)
                {
                    options.Add(new int[] { tempX, tempY });
                }
            }

            // Next(Count) picks uniformly among the candidates.
            int rand = this.mRandom.Next(options.Count);
            mXFrom = options[rand][0];
            mYFrom = options[rand][1];
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // One slide covers π of phase in mMoveTime seconds. With 0.18 s and a 0.01 s frame,
            // the phase grows by about 0.175 rad.
            mIncrement += iElapsedTime * Math.PI * (1.0 / mMoveTime);

            // Only when the slide completes is the source's texture pair copied into the
            // destination; the source cell then becomes the gap on the next choice.
            // Under the lock, since a new tile count rebuilds the grid from another thread.
            lock (mTileLock)
            {
                if (mIncrement > Math.PI / 2.0)
                {
                    // Any overshoot past π/2 is dropped, so the next slide starts exactly at 0.
                    mIncrement = -(Math.PI / 2.0);

                    mTileLocations[mXTo][mYTo][0] = mTileLocations[mXFrom][mYFrom][0];
                    mTileLocations[mXTo][mYTo][1] = mTileLocations[mXFrom][mYFrom][1];

                    ChooseNextToMove();
                }
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Sine easing maps the phase to a 0..1 fraction that starts and ends slowly and is 0.5
            // midway.
            float incSin = (float)((Math.Sin(mIncrement) + 1.0) / 2.0);

            Gl.glLoadIdentity();
            glSetDefaultOrtho();
            // With alpha 1, tiles are added onto what is beneath. The usual alpha blend is
            // restored after glEnd.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glColor4f(1, 1, 1, 1);
            mRenderer.glBindSceneTexture(mChild.Target);
            Gl.glBegin(Gl.GL_QUADS);

            lock (mTileLock)
            {
                for (int i = 0; i < mTilesX; i++)
                {
                    for (int j = 0; j < mTilesY; j++)
                    {
                        // The gap cell is skipped, leaving a hole.
                        if (i != mXTo || j != mYTo)
                        {
                            if (i == mXFrom && j == mYFrom)
                            {
                                // Interpolates from the mover's cell to the gap. Going from (2,3)
                                // to (2,2) on a 5x5 grid with incSin 0.5 gives posY = (3 - 0.5) /
                                // 5 = 0.5.
                                float posX = (float)(mXFrom + (mXTo - mXFrom) * incSin) / mTilesX;
                                float posY = (float)(mYFrom + (mYTo - mYFrom) * incSin) / mTilesY;
                                
                                // bottom left
                                Gl.glTexCoord2f((float)mTileLocations[i][j][0] / mTilesX,
                                                (float)mTileLocations[i][j][1] / mTilesY);
                                Gl.glVertex2f(posX, posY);
                                // top left
                                Gl.glTexCoord2f((float)mTileLocations[i][j][0] / mTilesX,
                                                (float)(mTileLocations[i][j][1] + 1) / mTilesY);
                                Gl.glVertex2f(posX, posY + 1f / mTilesY);
                                // top right
                                Gl.glTexCoord2f((float)(mTileLocations[i][j][0] + 1) / mTilesX,
                                                (float)(mTileLocations[i][j][1] + 1) / mTilesY);
                                Gl.glVertex2f(posX + 1f / mTilesX, posY + 1f / mTilesY);
                                // bottom right
                                Gl.glTexCoord2f((float)(mTileLocations[i][j][0] + 1) / mTilesX, (float)mTileLocations[i][j][1] / mTilesY);
                                Gl.glVertex2f(posX + 1f / mTilesX, posY);
                            }
                            else
                            {
 
                                // bottom left
                                Gl.glTexCoord2f((float)mTileLocations[i][j][0] / mTilesX, (float)mTileLocations[i][j][1] / mTilesY);
                                // Static cells are drawn at their own grid position.
                                Gl.glVertex2f((float)i / mTilesX, (float)j / mTilesY);
                                // top left
                                Gl.glTexCoord2f((float)mTileLocations[i][j][0] / mTilesX,
                                                (float)(mTileLocations[i][j][1] + 1) / mTilesY);
                                Gl.glVertex2f((float)i / mTilesX, (float)(j + 1) / mTilesY);
                                // top right
                                Gl.glTexCoord2f((float)(mTileLocations[i][j][0] + 1) / mTilesX,
                                                (float)(mTileLocations[i][j][1] + 1) / mTilesY);
                                Gl.glVertex2f((float)(i + 1) / mTilesX, (float)(j + 1) / mTilesY);
                                // bottom right
                                Gl.glTexCoord2f((float)(mTileLocations[i][j][0] + 1) / mTilesX, (float)mTileLocations[i][j][1] / mTilesY);
                                Gl.glVertex2f((float)(i + 1) / mTilesX, (float)j / mTilesY);
                            }
                        }
                    }
                }
            }

            Gl.glEnd();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            glSetDefaultPerspective();
        }

        [ExposedProperty("Horizontal tiles")]
        [IntLimits(Min = 2, Max = 10)]
        public int TilesX
        {
            get { return mTilesX; }
            set
            {
                lock(mTileLock)
                {
                    mTilesX = value;
                    // Setup takes mTileLock again, which works because C# monitor locks are
                    // reentrant. The rebuild restarts the shuffle from the unshuffled grid.
                    Setup();
                }
            }
        }
        [ExposedProperty("Vertical tiles")]
        [IntLimits(Min = 2, Max = 10)]
        public int TilesY
        {
            get { return mTilesY; }
            set
            {
                lock (mTileLock)
                {
                    mTilesY = value;
                    Setup();
                }
            }
        }

        /// <summary>
        /// The declared minimum keeps 1.0 / mMoveTime in glUpdateState finite.
        /// </summary>
        [ExposedProperty("Move time")]
        [FloatLimits(Min = 0.01f)]
        public float MoveTime
        {
            get { return mMoveTime; }
            set { mMoveTime = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);

            iBuilder.AppendInt(mTilesX);
            iBuilder.AppendInt(mTilesY);
            iBuilder.AppendFloat(mMoveTime);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);

            // The counts are assigned directly, and Setup then rebuilds the grid once. The shuffle
            // itself is not logged, so it restarts from the unshuffled layout.
            mTilesX = iLogItem.ReadInt();
            mTilesY = iLogItem.ReadInt();
            mMoveTime = iLogItem.ReadFloat();
            Setup();
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                // Reports the descendant scenes as needing textures; glDrawScene binds the child's
                // scene texture.
                return base.Descendants;
            }
        }
    }
}
