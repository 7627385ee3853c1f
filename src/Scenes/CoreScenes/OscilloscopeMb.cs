/*
 * Draws an oscilloscope with a motion-blur trail by feeding each frame back into the next. Each
 * draw first paints the previous frame's captured texture as a tinted quad, then adds a rotated
 * copy of it, then draws the live oscilloscope in perspective, then copies the framebuffer back
 * into a texture. glInit locks and clears a managed texture target that glDestroyActions releases.
 * glUpdateState advances the rotation angle from elapsed time and audio.
 */
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.BaseComponents;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
	[SceneInfo("Prisarel", "Oscilloscope M-Blur", 1.5f, true)]
	internal class OscilloscopeMb : ACoreScene
	{
		#region fields

		/// <summary>
		/// Corners of the feedback quad, inset 0.02 from each edge of the unit ortho space, as x,y
		/// pairs.
		/// </summary>
		protected float[] mVertexPositions = new float[8] {
			0.02f,0.02f, 0.02f,0.98f, 0.98f,0.98f, 0.98f,0.02f };
		/// <summary>
		/// The 0.8 alpha, with the ONE, ONE_MINUS_SRC_ALPHA blend used for the feedback quad, makes
		/// older frames fade out over successive frames.
		/// </summary>
		protected float[] mTintColour = new float[4] { 0.9f, 0.9f, 0.9f, 0.8f };
		int mLockedTextureId;
		/// <summary>
		/// Last frame index seen by glDrawScene, so time is accumulated only once per frame.
		/// </summary>
		int mLastFrameIndex;
		float mElapsedTimeAcc;
		float mAngle;
		
		BOscilloscope mOsc = new BOscilloscope();
		#endregion

		#region actions
		protected override void glUpdateState(float iElapsedTime)
		{
			// Spins at 10 degrees per second plus volume times smoothed beat over 5; e.g. 0.1 s
			// with volume 1 and beat 0.5 adds 1 + 0.01 = 1.01 degrees.
			mAngle += iElapsedTime * 10 + iElapsedTime * mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue / 5;
		}
		#endregion
				
        #region lifetime
        public override void glInit()
        {
        	mLockedTextureId = RenderManager.Singleton.glLockManagedTextureTarget();
        	// Clears the new target so the first frames do not blend in stale texture contents.
        	RenderManager.Singleton.glClearLockedManagedTextureTarget(mLockedTextureId);
        }
        
        public override void glDestroyActions()
        {
        	base.glDestroyActions();
        	// Returns the target locked in glInit.
        	RenderManager.Singleton.glReleaseManagedTextureTarget(mLockedTextureId);
        }
        #endregion
        
        #region drawing
        
        protected void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
        	mOsc.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);
        }

		protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
	    {
			glSetDefaultOrtho();

			Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glLoadIdentity();
			RenderManager.Singleton.glBindLockedTarget(mLockedTextureId);

			Gl.glColor4fv(mTintColour);
			Gl.glBegin( Gl.GL_QUADS );
			{
				Gl.glTexCoord2f(0,0);
				Gl.glVertex2f( mVertexPositions[0], mVertexPositions[1] );
				Gl.glTexCoord2f(0,1);
				Gl.glVertex2f( mVertexPositions[2], mVertexPositions[3] );
				Gl.glTexCoord2f(1,1);
				Gl.glVertex2f( mVertexPositions[4], mVertexPositions[5] );
				Gl.glTexCoord2f(1,0);
				Gl.glVertex2f( mVertexPositions[6], mVertexPositions[7] );
			}
			Gl.glEnd();
			
			// Splits the rotated quad into this many vertical strips; with 2 they span x 0–0.5 and
			// 0.5–1, and each strip maps the full texture.
			int blurSize = 2;
			
			// Additive blend, so the rotated copy brightens rather than covers the faded frame.
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
			Gl.glTranslatef(0.5f, 0.5f,0);
			Gl.glRotatef(mAngle,0,0,1);
			Gl.glTranslatef(-0.5f, -0.5f,0);
			Gl.glBegin( Gl.GL_QUADS );
			Gl.glColor4f(1,1,1,0.5f);
			for (int i = 0; i < blurSize; i++)
			{
				Gl.glTexCoord2f(0,0);
				Gl.glVertex2f( i*1.0f/blurSize, 0 );
				Gl.glTexCoord2f(0,1);
				Gl.glVertex2f( (i+1)*1.0f/blurSize, 0 );
				Gl.glTexCoord2f(1,1);
				Gl.glVertex2f( (i+1)*1.0f/blurSize, 1 );
				Gl.glTexCoord2f(1,0);
				Gl.glVertex2f( i*1.0f/blurSize, 1 );
			}
			Gl.glEnd();

			glSetDefaultPerspective();
			Gl.glLoadIdentity();
			
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			glDrawItemsToBlur(iFrameIndex, iElapsedTime);
			
			// copy to texture at most once every 1/70 s
			if (mLastFrameIndex != iFrameIndex)
			{
				mElapsedTimeAcc += iElapsedTime;
				mLastFrameIndex = iFrameIndex;
				if (mElapsedTimeAcc > 1/70.0f)
				{
					// Copies the whole render target into the texture currently bound to
					// GL_TEXTURE_2D, which the next frame's feedback quad samples.
					Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, 0,0,
			                          RenderManager.Singleton.Target.Width,
			                          RenderManager.Singleton.Target.Height, 0);
					mElapsedTimeAcc = 0;
				}
			}
	    }
        #endregion
		
		#region properties
		
		[ExposedProperty("Amplitude factor", "Controls the vertical displacement of the wave")]
		public float AmplitudeScaler {
			get { return mOsc.AmplitudeScaler; }
			set { mOsc.AmplitudeScaler = value; }
		}
			
		[ExposedProperty("Vary width", "Whether the lines gets thicker on each beat")]
		public bool IncreaseWidthOnBeat {
			get { return mOsc.IncreaseWidthOnBeat; }
			set { mOsc.IncreaseWidthOnBeat = value; }
		}	
		
		[ExposedProperty("Line width", "The default line width")]
		[FloatLimits(Min = 0.1f, Max = 10)]
		[Trackbar(0.1f)]
		public float BaseLineWidth {
			get { return mOsc.BaseLineWidth; }
			set { mOsc.BaseLineWidth = value; }
		}
		#endregion
		
		public override void BuildLogItem(LogLineBuilder iBuilder)
		{
			base.BuildLogItem(iBuilder);
			// The field order here must match the read order in FromLogItem.
			iBuilder.AppendBool(IncreaseWidthOnBeat);
			iBuilder.AppendFloat(AmplitudeScaler);
			iBuilder.AppendFloat(BaseLineWidth);
		}

		public override void FromLogItem(LogLine iLogItem)
		{
			base.FromLogItem(iLogItem);
			IncreaseWidthOnBeat = iLogItem.ReadBool();
			AmplitudeScaler = iLogItem.ReadFloat();
			BaseLineWidth = iLogItem.ReadFloat();
		}

		protected override void DisposeActions(bool iDisposing)
		{
			mOsc.Dispose();
		}
	}
}
