/*
 * Draws the child scene's current frame as a textured quad that is rotated and zoomed about the
 * screen centre. glUpdateState builds up the angle from a steady rate plus a beat term. In OnBeat
 * mode, a new beat jumps the angle to a random value. The zoom is recomputed from scratch on every
 * update, not built up. glDrawScene sets a pixel-unit orthographic projection centred on the
 * origin, sizes the quad from the target's diagonal and the texture's aspect ratio, and restores
 * the default perspective afterwards.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Media
{
    [SceneInfo("Prisarel", "Zoom Rotate", 1)]
    class ZoomRotate : AMediaParent
    {
        public enum eRotateMode { Off, OnBeat }

        private eRotateMode mRotateMode = eRotateMode.OnBeat;
        private float mBaseRotate = 1;
        private float mBeatZoom = 1;
        private float mBaseZoom = 1;
        private float mBeatRotate = 0;
        private float mRotate = 0;
        private float mZoom = 1;

        protected override void glUpdateState(float iElapsedTime)
        {
            // The steady part is BaseRotate × 25 degrees per second, so 1 over a 0.04 s frame adds
            // 1 degree. The beat part is 0.25 × BeatRotate × volume × smoothed beat value per
            // second.
            mRotate += mBaseRotate * iElapsedTime * 25 + .25f * mBeatRotate * iElapsedTime *
                        mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue;

            if (mRotateMode == eRotateMode.OnBeat)
            {
                // On a new beat for the renderer's current frame, the angle built up so far is
                // replaced by mRandom.Next(360).
                if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
                    mRotate = mRandom.Next(360);
            }

            // For example, BaseZoom 1 and BeatZoom 1 with volume × beat value of 60 give 1 +
            // 60/600 = 1.1; with no beat the zoom is just BaseZoom.
            mZoom = mBaseZoom + mBeatZoom / 600 * mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue;
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            // Puts the origin at the screen centre in pixel units, so the rotation turns about the
            // middle of the screen.
            glSetCustomOrtho();

            Gl.glRotatef(mRotate, 0, 0, 1);
            
            // The child's output for this frame, used as the quad's texture.
            OpenGl.ITexture mapPtr = mRenderer.glGetCurrentFrameSceneTexture(mChild.Target);

            mapPtr.glBindTexture();
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glBegin(Gl.GL_QUADS);
            // Half the diagonal: for 1280 × 720 that is about 734.3 pixels before the zoom is
            // applied.
            float radius = (float)Math.Sqrt(mRenderer.Target.Width * mRenderer.Target.Width + mRenderer.Target.Height * mRenderer.Target.Height) / 2;
            radius *= mZoom;

            // The texture's shorter side is set to 2 × radius and the longer side is scaled by the
            // aspect ratio. At zoom 1 or more, the quad then covers the whole screen at any angle
            // without distorting the image. For example, a ratio of 0.5 gives a width of 2r and a
            // height of 4r.
            if (mapPtr.WidthHeightRatio < 1)
            {
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(-radius, -radius / (mapPtr.WidthHeightRatio));
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(-radius, radius / (mapPtr.WidthHeightRatio));
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(radius, radius / (mapPtr.WidthHeightRatio));
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(radius, -radius / (mapPtr.WidthHeightRatio));
            }
            else
            {
                Gl.glTexCoord2f(0, 0);
                Gl.glVertex2f(-radius * (mapPtr.WidthHeightRatio), -radius);
                Gl.glTexCoord2f(0, 1);
                Gl.glVertex2f(-radius * (mapPtr.WidthHeightRatio), radius);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex2f(radius * (mapPtr.WidthHeightRatio), radius);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex2f(radius * (mapPtr.WidthHeightRatio), -radius);
            }      

            Gl.glEnd();

            // Replaces the custom orthographic projection, which would otherwise carry over to
            // later scenes.
            glSetDefaultPerspective();
        }

        public void glSetCustomOrtho()
        {
            float right = (float)(mRenderer.Target.Width / 2.0f);
            float top = (float)(mRenderer.Target.Height / 2.0f);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(-right, right, -top, top);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }

        [ExposedProperty("Randomise rotation", "Randomises the angle of rotation", SubCategory="Rotate")]
        public eRotateMode RandomRotate
        {
            get { return mRotateMode; }
            set { mRotateMode = value; }
        }
        
        [ExposedProperty("Base factor", SubCategory = "Rotate")]
        public float BaseRotate
        {
            get { return mBaseRotate; }
            set { mBaseRotate = value; }
        }

        [ExposedProperty("Beat factor", SubCategory = "Rotate")]
        public float BeatRotate
        {
            get { return mBeatRotate; }
            set { mBeatRotate = value; }
        }

        
        [ExposedProperty("Base factor", SubCategory = "Zoom")]
        public float BaseZoom
        {
            get { return mBaseZoom; }
            set { mBaseZoom = value; }
        }

        [ExposedProperty("Beat factor", SubCategory = "Zoom")]
        public float BeatZoom
        {
            get { return mBeatZoom; }
            set { mBeatZoom = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // The mode is stored by name, and FromLogItem parses it back with Enum.Parse, which
            // throws on a name it does not know.
            iBuilder.AppendString(mRotateMode.ToString());
            iBuilder.AppendFloat(mBaseRotate);
            iBuilder.AppendFloat(mBaseZoom);
            iBuilder.AppendFloat(mBeatRotate);
            iBuilder.AppendFloat(mBeatZoom);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // The remaining floats are read in the same order BuildLogItem writes them.
            mRotateMode = (eRotateMode)Enum.Parse(typeof(eRotateMode), iLogItem.ReadString());
            mBaseRotate = iLogItem.ReadFloat();
            mBaseZoom = iLogItem.ReadFloat();
            mBeatRotate = iLogItem.ReadFloat();
            mBeatZoom = iLogItem.ReadFloat();
        }
    }
}
