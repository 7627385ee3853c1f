/*
 * Draws the child scene's texture repeated in a grid of tiles across the screen, with the grid
 * size editable, randomisable and stored in log lines.
 */
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using System.Windows.Forms;
using Tao.OpenGl;
using Gl = Tao.OpenGl.Gl;

namespace PrisaZo.Scenes.Effects
{
	[SceneInfo("Prisarel", "Tile", 1f)]
	class Tile : AEffect
	{
		private int mTilesAcross = 3;
		private int mTilesDown = 3;

		public override void RandomSetup()
		{
			// Next(2) gives 0 or 1, so a random setup makes a square grid of 2x2 or 3x3.
			mTilesAcross = 2 + mRandom.Next(2);
			mTilesDown = mTilesAcross;
		}

		/// <summary>
		/// Implements abstract init
		/// </summary>
		public override void glInit()
		{
		}

		/// <summary>
		/// Implemented draw scene
		/// </summary>
		protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
		{
			glSetDefaultOrtho();
			Gl.glLoadIdentity();
			// Blending is off while the tiles draw so they cover what is below, then turned back
			// on along with the perspective projection for later drawing.
			Gl.glDisable(Gl.GL_BLEND);
			Gl.glColor4f(1, 1, 1, 1);
			RenderManager.Singleton.glBindSceneTexture(mChild.Target);
			Gl.glBegin(Gl.GL_QUADS);
			for (int i = 0; i < mTilesAcross; i++)
			{
				for (int j = 0; j < mTilesDown; j++)
				{
					// Each quad spans one grid cell but gets the full 0..1 texture range, so the
					// whole child image repeats in every cell; with 3 across, cell i = 1 covers x
					// from 0.333 to 0.667.
					Gl.glTexCoord2f(0, 0);
					Gl.glVertex2f(i / (float)mTilesAcross, j / (float)mTilesDown);
					Gl.glTexCoord2f(0, 1);
					Gl.glVertex2f(i / (float)mTilesAcross, (j + 1) / (float)mTilesDown);
					Gl.glTexCoord2f(1, 1);
					Gl.glVertex2f((i + 1) / (float)mTilesAcross, (j + 1) / (float)mTilesDown);
					Gl.glTexCoord2f(1, 0);
					Gl.glVertex2f((i + 1) / (float)mTilesAcross, j / (float)mTilesDown);
				}
			}
			Gl.glEnd();
			Gl.glEnable(Gl.GL_BLEND);
			glSetDefaultPerspective();
		}

		[ExposedProperty("Tiles Across", "The number of tiles horizontally"), IntLimits(Min = 1)]
		public int TilesAcross
		{
			get
			{
				return mTilesAcross;
			}
			set
			{
				mTilesAcross = value;
			}
		}

		[ExposedProperty("Tiles Down", "The number of tiles vertically"), IntLimits(Min = 1)]
		public int TilesDown
		{
			get
			{
				return mTilesDown;
			}
			set
			{
				mTilesDown = value;
			}
		}

		public override void BuildLogItem(LogLineBuilder iBuilder)
		{
			base.BuildLogItem(iBuilder);
			iBuilder.AppendInt(mTilesAcross);
			iBuilder.AppendFloat(mTilesDown);
		}

		public override void FromLogItem(LogLine iLogItem)
		{
			base.FromLogItem(iLogItem);
			mTilesAcross = iLogItem.ReadInt();
			mTilesDown = iLogItem.ReadInt();
		}

		/// <summary>
		/// Reports the descendants as the scenes whose textures this effect needs.
		/// </summary>
		public override Set<SceneRef> RequiredTexScenes
		{
			get
			{
				return base.Descendants;
			}
		}
	}
}
