/*
 * Keeps an OpenGL texture in step with the live stream that TextureLoader returns for mChild,
 * initialising it on first bind and copying stream frames into it on later binds.
 */
using System;
using Tao.OpenGl;

namespace PrisaZo.Media.OpenGl {
	class GlLiveTexture:AGlDynamicTexture {
		private bool mPaused = false;

		internal GlLiveTexture(string iName,string iStream):base(iName,iStream) {
		}

		public override void glBindTexture() {
			if (!mInitialised) {
				glInit();
				mInitialised=true;
			}
			
			Gl.glBindTexture(Gl.GL_TEXTURE_2D,mOpenGlTextureId);
			Int32 lFrame;
			// The first frame is loaded even while paused; after that, a copy happens only when
			// the stream's frame index has moved.
			if (mHaventLoadedFirstFrameYet||(!mPaused)) {
				lFrame=TextureLoader.Singleton.GetDsStream(mChild).FrameIndex;
				if (mHaventLoadedFirstFrameYet||(lFrame!=mLastFrameIndex)) {
					mLastFrameIndex=lFrame;
					TextureLoader.Singleton.GetDsStream(mChild).glCopyToTexture();
					mHaventLoadedFirstFrameYet=false;
				}
			}				
		}

		public override void Pause() {
			mPaused=true;
		}

		public override void Start() {
			TextureLoader.Singleton.GetDsStream(mChild).Start();
			mPaused=false;
		}

		public override void Stop() {
			mPaused=true;
		}
	}
}
