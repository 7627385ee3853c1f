/*
 * Draws a transition with the camera at the centre of a box. The old scene is drawn on the two
 * walls facing along z and the new scene on the two walls along x. The camera spins about z and y
 * while the spin angle eases from 0 to 360 degrees over the transition time. The final y turn of
 * 270 degrees leaves a wall showing the new scene in view.
 */
using System;
using Tao.OpenGl;
using System.Drawing;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using PrisaZo.OpenGl;

namespace PrisaZo.Scenes.Transitions
{
    [SceneInfo("Prisarel", "Inside Rectangles", 1.0f)]
    class InsideRectangle : ATimedTransition
    {
        /* Data */
        Colour mBackgroundColour = Colour.fromRgba(0,0,0,1);
        /// <summary>
        /// The phase runs from -pi/2 to pi/2, so that its sine runs from -1 to 1.
        /// </summary>
        float mIncrement = (float)-Math.PI / 2.0f;
        float mAngle = 0;
        public bool mReverse;

        public override void RandomSetup()
        {
            // Each choice is a coin flip. When the background is randomised, only the hue is
            // random and the other two components are fixed at 0.2 and 1.
            mReverse = mRandom.Next(2) == 0;
            if (mRandom.Next(2) == 0)
            {
                mBackgroundColour = Colour.fromHLS((float)mRandom.NextDouble() * 360.0f, 0.2f, 1f);
            }
        }
        public override void Reset()
        {
            base.Reset();
            mAngle = 0.0f;
            mIncrement = (float)-Math.PI / 2.0f;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // Adds pi per mTransitionTime seconds. For example, with a 2 s transition and a 0.5 s
            // step, the phase grows by pi/4.
            mIncrement += iElapsedTime * (float)Math.PI / mTransitionTime;
            if (mIncrement < Math.PI / 2)
            {
                // Maps the sine onto 0 to 360 degrees with easing at both ends: at the midpoint
                // the phase is 0, the sine is 0, and the angle is 180.
                mAngle = (float)(360 * (Math.Sin(mIncrement) + 1) / 2.0f);
                if (mReverse)
                {
                    mAngle = -mAngle;
                }
            }
            else
            {
                mAngle = 360.0f;
                SetFinished();
            }
        }
        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            Gl.glClearColor(mBackgroundColour.Red, mBackgroundColour.Green, mBackgroundColour.Blue, mBackgroundColour.Alpha);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
            // Restores a transparent clear colour so that later clears elsewhere are not tinted by
            // this background.
            Gl.glClearColor(0f, 0f, 0f, 0f);
            Gl.glColor4f(1f, 1f, 1f, 1f);
            float halfWidthRatio = mRenderer.Target.WidthHeightRatio;

            // Setup perspective rendering
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // Vertical field of view 2·atan(1/r), where r is the aspect ratio. A wall at distance
            // r with half-height 1 then exactly fills the view: for r = 1 the field is 90 degrees,
            // and a wall at distance 1 shows half-height 1 and half-width 1.
            Glu.gluPerspective(Math.Atan(1.0f / halfWidthRatio) / Math.PI * 180 * 2, halfWidthRatio, 0.1f, 100.0f);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // Reverse negates the angle, so both rotations run the other way. The y turn is three
            // quarters of the z turn, so it reaches 270 degrees at the end.
            Gl.glRotatef(mAngle, 0f, 0f, 1f);
            Gl.glRotatef(mAngle * 270 / 360, 0f, 1f, 0f);

            mRenderer.glBindSceneTexture(mOldScene.Target);
            // The destination factor is zero, so each textured wall replaces what lies under it
            // instead of mixing with it.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ZERO);

            Gl.glBegin(Gl.GL_QUADS);
            // Front Face
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(-halfWidthRatio, -1.0f, -halfWidthRatio);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(-halfWidthRatio, 1.0f, -halfWidthRatio);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(halfWidthRatio, 1.0f, -halfWidthRatio);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(halfWidthRatio, -1.0f, -halfWidthRatio);
            // Back Face
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(-halfWidthRatio, -1.0f, halfWidthRatio);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(-halfWidthRatio, 1.0f, halfWidthRatio);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(halfWidthRatio, 1.0f, halfWidthRatio);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(halfWidthRatio, -1.0f, halfWidthRatio);
            Gl.glEnd();

            // These vertices lie on the planes x = -r and x = r: the side walls that carry the new
            // scene.
            mRenderer.glBindSceneTexture(mNewScene.Target);
            Gl.glBegin(Gl.GL_QUADS);
            // Front Face
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(-halfWidthRatio, -1.0f, -halfWidthRatio);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(-halfWidthRatio, 1.0f, -halfWidthRatio);
            // Left faces
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(-halfWidthRatio, 1.0f, halfWidthRatio);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(-halfWidthRatio, -1.0f, halfWidthRatio);
            // Back Face
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(halfWidthRatio, -1.0f, -halfWidthRatio);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(halfWidthRatio, 1.0f, -halfWidthRatio);
            // Right faces
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(halfWidthRatio, 1.0f, halfWidthRatio);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(halfWidthRatio, -1.0f, halfWidthRatio);

            Gl.glEnd();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            // Resets the projection left by this scene to the shared default.
            glSetDefaultPerspective();
        }

        // Attributes for the interface
        [ExposedProperty("Background Color", "The background color")]
        public Color BackgroundColor
        {
            get { return mBackgroundColour.SystemColor; }
            set { mBackgroundColour.SetFromColor(value); }
        }

        [ExposedProperty("Reverse", "Reverses the direction of rotation")]
        public bool ReverseDirection
        {
            get { return mReverse; }
            set { mReverse = value; }
        }

        /// <summary>
        /// FromLogItem must read in the same order as this method writes: base fields, then the
        /// colour, then the reverse flag.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendColour(mBackgroundColour);
            iBuilder.AppendBool(mReverse);
        }
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mBackgroundColour = iLogItem.ReadColour();
            mReverse = iLogItem.ReadBool();
        }
    }
}
