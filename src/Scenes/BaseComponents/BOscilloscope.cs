/*
 * Draws the latest audio segment as a white line across the screen in orthographic projection,
 * with the line optionally thickening on beats. All work is done in glDrawScene, which disables
 * texturing for the line and then restores texturing and perspective for the scenes drawn after
 * it.
 */
using System;


using Tao.OpenGl;

namespace PrisaZo.Scenes.BaseComponents
{
    class BOscilloscope : ADrawable
    {
        bool mIncreaseWidthOnBeat = true;
        float mBaseLineWidth = 1.0f;
        float mAmplitudeScaler = 1.2f;
				

        protected override void glUpdateState(float iElapsedTime)
        {
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            glSetDefaultOrtho();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
            float baseWidth = mBaseLineWidth;
            if (mIncreaseWidthOnBeat)
            {
                baseWidth += mBaseLineWidth * mAudio.BeatProcessor.SmoothedBeatValue;
            }
            // Width scales with the render target's width and has a floor of 1. Example: base 1,
            // smoothed beat 0.5 gives 1.5, and at width 1000 that is (int)(1.5*2) = 3 pixels.
            Gl.glLineWidth(Math.Max(1,(int)(baseWidth * mRenderer.Target.Width / 500f)));
            Gl.glBegin(Gl.GL_LINE_STRIP);

						int i=mAudio.AudioLatestUpdateIndex;
			      // Steps by 2, so only every other sample is plotted; x runs from 0 up to just
			      // under 1 across the segment.
			      for (int j = i; j < i + mAudio.SamplesPerSegment; j+=2)
			      {
                float s = mAmplitudeScaler * mAudio[j];
			          // A sample of 32767 with a scaler of 1 maps to y = 0.75, and silence maps to
			          // 0.5; the default scaler of 1.2 lets a full-scale sample reach 0.8.
			          Gl.glVertex2f((j - i) * 1.0f / mAudio.SamplesPerSegment, 0.50f + 0.25f * s / 32767.0f);
			      }
						
			      Gl.glEnd();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            glSetDefaultPerspective();
        }


        public float AmplitudeScaler
        {
            get { return mAmplitudeScaler; }
            set { mAmplitudeScaler = value; }
        }

        public bool IncreaseWidthOnBeat
        {
            get { return mIncreaseWidthOnBeat; }
            set { mIncreaseWidthOnBeat = value; }
        }

        public float BaseLineWidth
        {
            get { return mBaseLineWidth; }
            set { mBaseLineWidth = value; }
        }
    }
}
