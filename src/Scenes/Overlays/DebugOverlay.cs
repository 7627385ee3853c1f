using System;
using Tao.OpenGl;
using Tao.FreeGlut;
using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Media;
using PrisaZo.Media.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Overlays
{
    /// <summary>
    /// Describes a scene that draws debugging information on top of it's child scene.
    /// </summary>
    [SceneInfo("Prisarel", "Debug Overlay", 1.0f, true)]
    class DebugOverlay : AOverlay
    {
        /// <summary>
        /// GLUT's 10-point Helvetica. GLUT on Windows names its fonts by number, as Tao's constant
        /// does; freeglut elsewhere names them by the address of the font in the library.
        /// </summary>
        private static readonly IntPtr mFont = Environment.OSVersion.Platform == PlatformID.Win32NT
            ? Glut.GLUT_BITMAP_HELVETICA_10
            : dlsym(dlopen("libglut.so.3.12", 1), "glutBitmapHelvetica10");

        [System.Runtime.InteropServices.DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string iFile, int iMode);

        [System.Runtime.InteropServices.DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr iLibrary, string iName);

        private bool mBeat; // Flicker value
        private RenderManager mManager = RenderManager.Singleton;
        private Colour mCol = Colour.fromHLS(0.5f, 0.5f, 0.5f);
        private bool mDrawAudio = true;
        private bool mDrawTexture = true;
        private bool mDrawRender = true;

        private float[] mTextColour = { 0.95f, 0.95f, 0.95f, 1 };
        private float[] mFgColour = { 0.95f, 0.95f, 0.95f, 0.5f };
        private float[] mBgColour = { 0.4f, 0.4f, 0.4f, 0.4f };


        /// <summary>
        /// Draws this scene.
        /// </summary>
        /// <param name="iFrameIndex">The index of the current frame</param>
        /// <param name="iElapsedTime">The amount of seconds since the last call to glUpdateState and glDrawScene</param>
        protected override void glDrawOverlay(int iFrameIndex, float iElapsedTime)
        {
            // OPENGL SETTINGS
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glMatrixMode(Gl.GL_PROJECTION);                // Select The Projection Matrix
            Gl.glLoadIdentity();                              // Reset The Projection Matrix
            // Pixel coordinates with y growing upwards; the helpers below take a top edge and draw
            // downwards from it.
            Glu.gluOrtho2D(0, mRenderer.Target.Width, 0, mRenderer.Target.Height); // 2D frustum
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            // Texturing is off for flat boxes and lines; glDrawManagedTexture and
            // glDrawManagedTarget enable it just for their own quads and then disable it again.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glLineWidth(1.0f);

            // DRAW UI
            const int borderPadding = 10;
            const int insetPadding = 10;
            const int fftHeight = 30;
            const int textureHeight = 50;
            const int imgTextureHeight = 50;
            const int lineHeight = 17;

            int left = borderPadding;
            int top = insetPadding;

            if (mDrawAudio)
            {
                // Each panel first advances top past its own height plus padding, because the
                // helpers draw downwards from top.
                top += lineHeight + insetPadding;
                glDrawBeat(left, top, mRenderer.Target.Width - borderPadding * 2, lineHeight, iElapsedTime);
                top += fftHeight + insetPadding;
                glDrawAudio(left, top, mRenderer.Target.Width - borderPadding * 2, fftHeight);
                top += fftHeight + insetPadding;
                glDrawFft(left, top, mRenderer.Target.Width - borderPadding * 2, fftHeight);
            }

            if (mDrawTexture)
            {
                top += textureHeight + insetPadding;
                glDrawManagedTargets(left, top, mRenderer.Target.Width - borderPadding * 2, textureHeight);
                top += imgTextureHeight + insetPadding;
                glDrawManagedImageTextures(left, top, mRenderer.Target.Width - borderPadding * 2, imgTextureHeight);
                top += imgTextureHeight + insetPadding;
                glDrawManagedDynamicTextures(left, top, mRenderer.Target.Width - borderPadding * 2, imgTextureHeight);
            }

            if (mDrawRender)
            {
                top += lineHeight + insetPadding;
                glDrawRenderingInfo(left, top, mRenderer.Target.Width - borderPadding * 2, lineHeight);
            }

            // OPENGL RESET SETTINGS
            glSetDefaultPerspective();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        #region Methods drawing different parts of the UI

        /// <summary>
        /// Draws a visualization of the audio buffer that lies behind the visualisation as a line.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawAudio(int iLeft, int iTop, int iWidth, int iHeight)
        {
            glDrawBox("Audio buffer", iLeft, iTop, iWidth, iHeight);

            // Takes at most about one vertex per pixel: with 4096 samples across 1000 pixels,
            // every 4th sample is drawn. Max(1, ...) keeps the step positive when there are fewer
            // samples than pixels.
            int samples = Math.Max(1, mAudio.Length / iWidth);
            float dx = iWidth / (float)mAudio.Length;

            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 0; i < mAudio.Length; i += samples)
            {
                // Scales 16-bit samples from -32767..32767 onto 0..1, so the line stays within the
                // box below top.
                Gl.glVertex2f(iLeft + dx * i, iTop - (iHeight / 2) * (1.0f + mAudio[i] / 32767.0f));

            }
            Gl.glEnd();
        }

        /// <summary>
        /// Draws a visualization of the fft information that lies behind the visualisation as a line.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawFft(int iLeft, int iTop, int iWidth, int iHeight)
        {
            glDrawBox("Audio fft (scaled)", iLeft, iTop, iWidth, iHeight);
            float[] fft = mAudio.Fft;
            float max = mAudio.MaxFftValue;
            float scale = 1.0f;
            // Normalises by the largest value; when it is zero the scale stays 1, which avoids
            // dividing by zero on silence.
            if (max != 0.0f)
                scale = 1.0f / max;

            int samples = Math.Max(1, fft.Length / iWidth);
            float dx = iWidth / (float)fft.Length;
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 0; i < fft.Length; i += samples)
            {
                // A value of 0 maps to the bottom of the box and the maximum maps to its top edge.
                Gl.glVertex2f(iLeft + (dx * i), iTop + (iHeight * (-1.0f + fft[i] * scale)));
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Draws beat information.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        /// <param name="iElapsedTime">The time since the last frame.</param>
        private void glDrawBeat(int iLeft, int iTop, int iWidth, int iHeight, float iElapsedTime)
        {
            const float speed = 100; // Randomly chosen to produce a reasonable-looking motion
            float speedmod = iElapsedTime * mAudio.BeatProcessor.SmoothedBeatValue * speed;
            // Hue drifts faster as the smoothed beat value grows and wraps at 360.
            mCol.Hue = (mCol.Hue + speedmod) % 360;

            // Toggles on each new beat so the indicator alternates between red and green.
            if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
                mBeat = !mBeat;

            string confidence = "" + mAudio.BeatProcessor.Confidence;
            // Keeps at most 4 characters so the title width stays stable; shorter strings are kept
            // whole.
            confidence = confidence.Substring(0, Math.Min(4, confidence.Length));

            string title = "Beat processor [ Confidence : " + confidence
                + " | Beat Events :         | Smoothed Beat Value :          ]";

            glDrawBox(title, iLeft, iTop, iWidth, iHeight);

            if (mBeat)
                Gl.glColor4f(1, 0, 0, 0.7f);
            else
                Gl.glColor4f(0, 1, 0, 0.7f);

            // Pixel offsets from the right edge that place the squares in the blank gaps left in
            // the title text; changing the title wording moves those gaps.
            const int beatOffset = 167;
            const int smoothedOffset = 47;

            Gl.glBegin(Gl.GL_QUADS);                        // Build The Quad
            Gl.glVertex2f(iLeft + iWidth - beatOffset, iTop);
            Gl.glVertex2f(iLeft + iWidth - beatOffset, iTop + 1 - iHeight);
            Gl.glVertex2f(iLeft + iWidth - beatOffset + iHeight, iTop + 1
                - iHeight);
            Gl.glVertex2f(iLeft + iWidth - beatOffset + iHeight, iTop);
            Gl.glEnd();

            Gl.glColor4f(mCol.Red, mCol.Green, mCol.Blue, 0.7f);
            Gl.glBegin(Gl.GL_QUADS);                        // Build The Quad
            Gl.glVertex2f(iLeft + iWidth - smoothedOffset + iHeight, iTop);
            Gl.glVertex2f(iLeft + iWidth - smoothedOffset + iHeight, iTop + 1 - iHeight);
            Gl.glVertex2f(iLeft + iWidth - smoothedOffset + iHeight + iHeight,
                          iTop + 1 - iHeight);
            Gl.glVertex2f(iLeft + iWidth - smoothedOffset + iHeight + iHeight, iTop);
            Gl.glEnd();
        }

        /// <summary>
        /// Draws all dynamic textures for the current scene.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawManagedDynamicTextures(int iLeft, int iTop, int iWidth, int iHeight)
        {
            AGlDynamicTexture[] targets = TextureLoader.Singleton.DynamicTextures();

            int activeTextures = 0;
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].IsInitialised)
                    activeTextures++;
            }

            glDrawBox("Vid textures [ Total : " + targets.Length + " | Active : " + activeTextures + " ]", iLeft, iTop, iWidth, iHeight);

            int maxWidth = 0;
            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i].IsInitialised)
                {
                    maxWidth += (int)(targets[i].WidthHeightRatio * iHeight);
                }
            }

            // Shrinks every thumbnail by the same factor when their natural widths exceed the row.
            // It never enlarges them. With no initialised textures maxWidth is 0, the ratio is
            // infinite, and scale becomes 1.
            float scale = Math.Min(1.0f, iWidth / (float)maxWidth);

            int currLeft = iLeft;
            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i].IsInitialised)
                {
                    // Uses the same scale as the total width so the thumbnails placed side by side
                    // fit within iWidth, apart from truncation.
                    int currWidth = (int)(targets[i].WidthHeightRatio * iHeight * scale);
                    glDrawManagedTexture(targets[i], currLeft, iTop, currWidth, iHeight);
                    currLeft += currWidth;
                }
            }
        }

        /// <summary>
        /// Draws all image textures for the current scene.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawManagedImageTextures(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GlImageTexture[] targets = TextureLoader.Singleton.ImageTextures();

            int activeTextures = 0;
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].IsInitialised)
                    activeTextures++;
            }

            glDrawBox("Img textures [ Total : " + targets.Length + " | Active : " + activeTextures + " ]", iLeft, iTop, iWidth, iHeight);

            int maxWidth = 0;
            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i].IsInitialised)
                {
                    maxWidth += (int)(targets[i].WidthHeightRatio * iHeight);
                }
            }

            float scale = Math.Min(1.0f, iWidth / (float)maxWidth);

            int currLeft = iLeft;
            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i].IsInitialised)
                {
                    int currWidth = (int)(targets[i].WidthHeightRatio * iHeight * scale);
                    glDrawManagedTexture(targets[i], currLeft, iTop, currWidth, iHeight);
                    currLeft += currWidth;
                }
            }
        }

        /// <summary>
        /// Draws a managed texture (such as an image or video texture) at the specified location.
        /// </summary>
        /// <param name="iTexture">The managed render target to draw.</param>
        /// <param name="iX">Left x-coordinate position to start drawing.</param>
        /// <param name="iY">Top y-coordinate position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawManagedTexture(AGlTexture iTexture, int iX, int iY, int iWidth, int iHeight)
        {
            // DRAW TARGET IMAGE
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            iTexture.glBindTexture();
            Gl.glBegin(Gl.GL_QUADS);
            // Texture v = 1 is drawn at the top edge so the image appears upright in this y-up
            // projection.
            Gl.glTexCoord2f(0.0f, 1.0f);
            Gl.glVertex2f(iX, iY);
            Gl.glTexCoord2f(0.0f, 0.0f);
            Gl.glVertex2f(iX, iY - iHeight);
            Gl.glTexCoord2f(1.0f, 0.0f);
            Gl.glVertex2f(iX + iWidth, iY - iHeight);
            Gl.glTexCoord2f(1.0f, 1.0f);
            Gl.glVertex2f(iX + iWidth, iY);
            Gl.glEnd();

            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glColor4fv(mFgColour);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(iX, iY);
            Gl.glVertex2f(iX, iY - iHeight);
            Gl.glVertex2f(iX + iWidth, iY - iHeight);
            Gl.glVertex2f(iX + iWidth, iY);
            Gl.glEnd();
        }

        /// <summary>
        /// Draws information about the current rendering.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawRenderingInfo(int iLeft, int iTop, int iWidth, int iHeight)
        {
            string name = mChild.Target.DrawableName;
            // Names longer than 50 characters are cut to 47 plus "...", giving exactly 50.
            if (name.Length > 50)
                name = name.Substring(0, 47) + "...";
            string title = "Rendering Info [ Scene : " + name + " | Fps : " + RenderManager.Singleton.Fps
                           + " ]";


            glDrawBox(title, iLeft, iTop, iWidth, iHeight);
        }

        /// <summary>
        /// Draws all managed render targets.
        /// </summary>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawManagedTargets(int iLeft, int iTop, int iWidth, int iHeight)
        {
            glDrawBox("Managed render targets [ Total : " + mManager.NumberOfManagedTargets + " ]", iLeft, iTop, iWidth, iHeight);
            if (mManager.NumberOfManagedTargets > 0)
            {
                // Each target keeps the screen aspect ratio at the box height, but shrinks so all
                // of them fit in the width.
                int targetWidth = (int)Math.Min(iHeight * mRenderer.Target.WidthHeightRatio,
                                                iWidth / mManager.NumberOfManagedTargets);
                for (int i = 0; i < mManager.NumberOfManagedTargets; i++)
                {
                    glDrawManagedTarget(i, iLeft + i * targetWidth, iTop, targetWidth, iHeight);
                }
            }
        }

        /// <summary>
        /// Draws a manager target, aka a target that has been prepared for a specific video texture beforehand.
        /// </summary>
        /// <param name="iIndex">The index of the managed target to draw.</param>
        /// <param name="iX">Left x-coordinate position to start drawing.</param>
        /// <param name="iY">Top y-coordinate position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawManagedTarget(int iIndex, int iX, int iY, int iWidth, int iHeight)
        {
            // DRAW TARGET IMAGE
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ZERO); // No blending for target since it has transparency
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            mManager.glBindManagedTextureById(iIndex);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0.0f, 1.0f);
            Gl.glVertex2f(iX, iY);
            Gl.glTexCoord2f(0.0f, 0.0f);
            Gl.glVertex2f(iX, iY - iHeight);
            Gl.glTexCoord2f(1.0f, 0.0f);
            Gl.glVertex2f(iX + iWidth, iY - iHeight);
            Gl.glTexCoord2f(1.0f, 1.0f);
            Gl.glVertex2f(iX + iWidth, iY);
            Gl.glEnd();

            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA); //Standard alphablend
            Gl.glColor4fv(mFgColour);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(iX, iY);
            Gl.glVertex2f(iX, iY - iHeight);
            Gl.glVertex2f(iX + iWidth, iY - iHeight);
            Gl.glVertex2f(iX + iWidth, iY);
            Gl.glEnd();
        }

        /// <summary>
        /// Draws a box with a title on it.
        /// </summary>
        /// <param name="iTitle">The title of the box.</param>
        /// <param name="iLeft">Left position to start drawing.</param>
        /// <param name="iTop">Top position to start drawing.</param>
        /// <param name="iWidth">Width to draw.</param>
        /// <param name="iHeight">Height to draw.</param>
        private void glDrawBox(string iTitle, int iLeft, int iTop, int iWidth, int iHeight)
        {
            int textLength = Glut.glutBitmapLength(mFont, iTitle);

            Gl.glColor4fv(mBgColour);

            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2f(iLeft, iTop);
            Gl.glVertex2f(iLeft, iTop - iHeight);
            Gl.glVertex2f(iLeft + iWidth, iTop - iHeight);
            Gl.glVertex2f(iLeft + iWidth, iTop);
            Gl.glEnd();

            Gl.glColor4fv(mTextColour);
            // Right-aligns the title 2 pixels inside the box, but never starts it closer than 5
            // pixels to the left edge; 11 pixels down puts the baseline inside a 17-pixel row.
            Gl.glRasterPos2f(Math.Max(iLeft + 5, iLeft + iWidth - textLength - 2), iTop - 11); // lower line
            Glut.glutBitmapString(mFont, iTitle);

            Gl.glColor4fv(mFgColour);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(iLeft, iTop);
            Gl.glVertex2f(iLeft, iTop - iHeight);
            Gl.glVertex2f(iLeft + iWidth, iTop - iHeight);
            Gl.glVertex2f(iLeft + iWidth, iTop);
            Gl.glEnd();
        }

        #endregion Methods drawing different parts of the UI

        #region IPropertyExposer member functions

        /// <summary>
        /// Gets or sets whether rendering info should be drawn.
        /// </summary>
        [ExposedProperty("Draw rendering info", "Whether or not rendering information is shown")]
        public bool DrawRenderInfo
        {
            get { return mDrawRender; }
            set { mDrawRender = value; }
        }

        /// <summary>
        /// Gets or sets whether render targets should be drawn.
        /// </summary>
        [ExposedProperty("Draw texture info", "Whether or not texture information is shown")]
        public bool DrawTextureInfo
        {
            get { return mDrawTexture; }
            set { mDrawTexture = value; }
        }

        /// <summary>
        /// Gets or sets whether audio data should be drawn.
        /// </summary>
        [ExposedProperty("Draw audio info", "Whether or not audio information is shown")]
        public bool DrawAudioInfo
        {
            get { return mDrawAudio; }
            set { mDrawAudio = value; }
        }

        #endregion IPropertyExposer member functions

        #region ILoggable member functions

        /// <summary>
        /// Appends variables to log data.
        /// See <see cref="AScene.BuildLogItem"/>
        /// </summary>
        /// <param name="iBuilder">A LogLineBuilder instance to append variables to</param>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            // Order here must match FromLogItem: render, audio, texture.
            iBuilder.AppendBool(mDrawRender);
            iBuilder.AppendBool(mDrawAudio);
            iBuilder.AppendBool(mDrawTexture);
        }

        /// <summary>
        /// Reads variables from a LogLine instance.
        /// See <see cref="AScene.FromLogItem"/>
        /// </summary>
        /// <param name="iLogItem">The LogLine instance to read variables from</param>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mDrawRender = iLogItem.ReadBool();
            mDrawAudio = iLogItem.ReadBool();
            mDrawTexture = iLogItem.ReadBool();
        }

        #endregion ILoggable member functions
    }
}
