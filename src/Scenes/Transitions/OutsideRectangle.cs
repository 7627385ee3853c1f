/*
 * Transition that spins a box seen from outside, with the old scene on its front and back faces
 * and the new scene on its two side faces. Each update moves a phase from -π/2 to π/2 over the
 * transition time and turns it into an eased angle, and drawing turns the box by that angle so the
 * new scene ends facing the viewer. Direction and background colour can be randomised, edited and
 * round-tripped through log lines.
 */
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using System;
using Tao.OpenGl;

namespace PrisaZo.Scenes.Transitions
{

	/// <summary>
	/// A transition that rotates a box whose faces show the old and the new scene
	/// </summary>
	[SceneInfo("Prisarel", "Outside Rectangles", 1f)]
	class OutsideRectangle : ATimedTransition
	{
		/// <summary>
		/// Phase in radians; it starts at -π/2 so that sin gives -1 and the angle starts at 0.
		/// </summary>
		private float mIncrement = (float)-(Math.PI / 2.0);
		private float mAngle = 0.0f;
		/// <summary>
		/// Added to the box half-depth r when the box is pushed away from the viewer.
		/// </summary>
		private float mDepth = 1.0f + (float)Math.Sqrt(2.0);
		private Colour mBackgroundColour = Colour.fromRgba(0f, 0f, 0f, 1f);
		public bool mReverse;

		/// <summary>
		/// Implemented randomise method
		/// </summary>
		public override void RandomSetup()
		{
			// Each choice is a coin flip; when the second one comes up 0, the background gets a
			// random hue with 0.2 and 1 as its other two HLS values.
			mReverse = mRandom.Next(2) == 0;
			if (mRandom.Next(2) == 0)
			{
				mBackgroundColour = Colour.fromHLS(((float)mRandom.NextDouble()) * 360, 0.2f, 1f);
			}
		}

		/// <summary>
		/// Modified reset to restore state for rewinding
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			mAngle = 0f;
			mIncrement = (float)-(Math.PI / 2.0);
		}

		/// <summary>
		/// Modified update to control the increment of the display 
		/// </summary>
		protected override void glUpdateState(float iElapsedTime)
		{

			// The phase grows by π over mTransitionTime; at the midpoint it is 0, sin is 0 and the
			// angle is 180, and the sine makes the turn ease in and out.
			mIncrement += iElapsedTime * (float)Math.PI / mTransitionTime;
			if (mIncrement < Math.PI / 2)
			{
				mAngle = 360f * (float)(Math.Sin(mIncrement) + 1.0) / 2f;
				if (mReverse)
				{
					mAngle = -mAngle;
				}
			}
			else
			{
				// Holding 360 leaves the box in its final pose before the transition is marked
				// finished.
				mAngle = 360f;
				SetFinished();
			}
		}

		/// <summary>
		/// Implemented draw scene
		/// </summary>
		protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
		{
			Gl.glLoadIdentity();
			Gl.glClearColor(mBackgroundColour.Red, mBackgroundColour.Green, mBackgroundColour.Blue, mBackgroundColour.Alpha);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
			Gl.glClearColor(0f, 0f, 0f, 0f);
			Gl.glColor4f(1f, 1f, 1f, 1f);
			// Source colour is scaled by its alpha and the destination is dropped; the usual alpha
			// blend is restored once the box is drawn.
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ZERO);
			float r = mRenderer.Target.WidthHeightRatio;
			Gl.glTranslatef(0, 0, -r - mDepth);
			// At the end the y turn reaches 270 degrees, which brings the x = r face, showing the
			// new scene, round to face the viewer, while the z turn completes a full 360.
			Gl.glRotatef(mAngle * 270f / 360.0f, 0f, 1f, 0f);
			Gl.glRotatef(mAngle, 0f, 0f, 1f);
			mRenderer.glBindSceneTexture(mOldScene.Target);
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2f(1, 0);
			Gl.glVertex3f(-r, -1, -r);
			Gl.glTexCoord2f(1, 1);
			Gl.glVertex3f(-r, 1, -r);
			Gl.glTexCoord2f(0, 1);
			Gl.glVertex3f(r, 1, -r);
			Gl.glTexCoord2f(0, 0);
			Gl.glVertex3f(r, -1, -r);
			Gl.glTexCoord2f(0, 0);
			Gl.glVertex3f(-r, -1, r);
			Gl.glTexCoord2f(0, 1);
			Gl.glVertex3f(-r, 1, r);
			Gl.glTexCoord2f(1, 1);
			Gl.glVertex3f(r, 1, r);
			Gl.glTexCoord2f(1, 0);
			Gl.glVertex3f(r, -1, r);
			Gl.glEnd();
			mRenderer.glBindSceneTexture(mNewScene.Target);
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2f(0, 0);
			Gl.glVertex3f(-r, -1, -r);
			Gl.glTexCoord2f(0, 1);
			Gl.glVertex3f(-r, 1, -r);
			Gl.glTexCoord2f(1, 1);
			Gl.glVertex3f(-r, 1, r);
			Gl.glTexCoord2f(1, 0);
			Gl.glVertex3f(-r, -1, r);
			Gl.glTexCoord2f(1, 0);
			Gl.glVertex3f(r, -1, -r);
			Gl.glTexCoord2f(1, 1);
			Gl.glVertex3f(r, 1, -r);
			Gl.glTexCoord2f(0, 1);
			Gl.glVertex3f(r, 1, r);
			Gl.glTexCoord2f(0, 0);
			Gl.glVertex3f(r, -1, r);
			Gl.glEnd();
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
		}

		[ExposedProperty("Background Color", "The background color")]
		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return mBackgroundColour.SystemColor;
			}
			set
			{
				mBackgroundColour.SetFromColor(value);
			}
		}

		[ExposedProperty("Reverse", "Reverses the direction of rotation")]
		public bool ReverseDirection
		{
			get
			{
				return mReverse;
			}
			set
			{
				mReverse = value;
			}
		}

		public override void BuildLogItem(LogLineBuilder iBuilder)
		{
			base.BuildLogItem(iBuilder);
			iBuilder.AppendColour(mBackgroundColour);
			iBuilder.AppendBool(mReverse);
		}

		/// <summary>
		/// Reads the colour and then the direction, the same order in which BuildLogItem writes
		/// them.
		/// </summary>
		public override void FromLogItem(LogLine iLogItem)
		{
			base.FromLogItem(iLogItem);
			mBackgroundColour = iLogItem.ReadColour();
			mReverse = iLogItem.ReadBool();
		}
	}
}
