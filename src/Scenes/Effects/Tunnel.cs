/*
 * Maps a child scene's texture onto a bending, rotating tunnel driven by audio. Each frame,
 * glDrawScene advances the hue, roll and bend angle using base rates plus beat-scaled rates,
 * multiplied by elapsed time. It then rebuilds a grid of tunnel points from the bend angle and
 * draws 32 ring segments as quads in two mirrored halves. Texture coordinates scroll along the
 * tunnel with the bend angle, and a segment whose coordinate wraps past 1 is split into two quads.
 * The rate factors and rotation direction are exposed as properties and written to and read from
 * log lines in a fixed order.
 */
using System;

using Tao.OpenGl;
using OpenTK.Audio.OpenAL;

using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Effects
{
    [SceneInfo("Prisarel", "Tunnel", 1.0f)]
    class Tunnel : AEffect
    {
        private Colour mColour;
        /// <summary>
        /// Bend phase, advanced each frame and wrapped by % 360; it drives both the tunnel's shape
        /// and the texture scroll.
        /// </summary>
        private float Angle;
        /// <summary>
        /// Roll about the view axis in degrees, applied before drawing and then advanced for the
        /// next frame.
        /// </summary>
        private float mRotation = 0.0f;
        private bool mRotateDirection;

        /// <summary>
        /// Indexed as [point around ring j, ring i, x/y/z]; only j from 0 to 24 is filled and read.
        /// </summary>
        float[,,] Tunnels = new float[33, 33, 3]; //This array holds the points of the tunnel that are deformed
        // we store three floats per point to save space in the machine's cache 

        public Tunnel()
        {
            mColour = Colour.fromRgb( 1.0f, 1.0f, 1.0f );
       }

       /// <summary>
       /// The scenes whose textures this effect needs are its descendants.
       /// </summary>
       public override Set<SceneRef> RequiredTexScenes
        {
            get { return Descendants; }
        }

        /// <summary>
        /// Not ready until a child scene is attached, and after that only as ready as the child,
        /// since the child's texture is what gets drawn.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                if (mChild.Target == null)
                {
                    return false;
                }
                return mChild.Target.IsReady;
            }
        }

        /// <summary>
        /// At silence the bend phase advances by mBaseBend*60 per second; mBeatBend scales the
        /// extra amount added from beat value and volume.
        /// </summary>
        float mBaseBend = 0.6f;
        float mBeatBend = 0.3f;
        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Every frame we add another amount of degrees to the rotation and the angle of the bending,
            float FftScale = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;

            // Adds at least 1 per frame plus a third of the beat scale, then wraps; for example,
            // hue 359.5 with a scale of 0 becomes 360.5 % 360 = 0.5.
            mColour.Hue = (mColour.Hue + 1.0f + ((float)(FftScale/3f)))%360;

            // Additive blending while the tunnel is drawn; alpha blending is set back at the end.
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);                // Clear The Screen And The Depth Buffer

            Gl.glLoadIdentity();	                        // Reset The View
            // Ring 0 lies at z = 0 and deeper rings at negative z, so the view sits 3.2 units in
            // front of the tunnel mouth.
            Gl.glTranslatef(0, 0, -3.2f);
            Gl.glRotatef(mRotation, 0, 0, 1.0f);
 
            // Rate is (BaseRotate*60 + BeatRotate*beat*volume) degrees per second. With default
            // values at silence this gives 0.6*60 = 36 degrees per second, subtracted when
            // RotationDirection is true and added otherwise.
            if( mRotateDirection )
                mRotation = mRotation-(mBaseRotate*60f + mBeatRotate*mAudio.BeatProcessor.BeatValue * mAudio.BufferVolume)*iElapsedTime;
            else
                mRotation = mRotation+(mBaseRotate*60f + mBeatRotate*mAudio.BeatProcessor.BeatValue * mAudio.BufferVolume)*iElapsedTime;

            Angle = Angle + (mBaseBend*60f + mBeatBend*mAudio.BeatProcessor.BeatValue * mAudio.BufferVolume)*iElapsedTime;

            Angle = (Angle % 360);

            // Binds the child's output as the texture for every quad below.
            mRenderer.glBindSceneTexture( mChild.Target );

            //Set color to white and alpha to 1 (full)
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);

            int j,i;

            // j from 0 to 24 walks around a ring: 0.2617993877991494*j reaches about 6.283 at j =
            // 24, so the last point lands on the first and the 24 segments close the ring.
            for (j = 0; j < 25; j++)
            {
                for (i = 0; i < 33; i++)
                {
                    //These formulas bend the tunnel into a curvy shape,
                    //based on the formula </cos(x+a)+2*sin(y+a)+cos(y/2+a/2)> - <sin(...)>
                    //I wrote those formulas myself, so theres probably a lot of room for optimalisation
                    Tunnels[j, i, 0] = ((3 - i / 11.0f) * (float)Math.Cos(0.2617993877991494 * j) +
                                    2 * (float)Math.Sin((Angle + 2 * i) / 29f) +
                                    (float)Math.Cos((Angle + 2 * i) / 13f) -
                                    2 * (float)Math.Sin(Angle / 29f) -
                                    (float)Math.Cos(Angle / 13f));

                    Tunnels[j, i, 1] = ((3 - i / 11.0f) * (float)Math.Sin(0.2617993877991494 * j) +
                                    2 * (float)Math.Cos((Angle + 2 * i) / 33f) +
                                    (float)Math.Sin((Angle + 2 * i) / 17f) -
                                    2 * (float)Math.Cos(Angle / 33f) -
                                    (float)Math.Sin(Angle / 17f));

                    // Ring i sits i units into the screen.
                    Tunnels[j, i, 2] = -i;
                }
            }

            float ny = 0f;
            float ndy = 0f;

            //draw the squares i-1 times
            for (i = 0; i < 32; i++)
            {
                #region Calculations
                // Calculate where the next square is on the screen, keeps it from going off the screen.
                // Angle is where its drawn on the screen, divide by 50+1 is how fast it moves across the screen in time
                //
                // We calculate our own texcoords so that textures don't move along in the tunnel
                ny = i / 3.0f + Angle / 50.0f + 1f;
                // Each ring spans a third of the texture height, and the pattern scrolls with
                // Angle/50; the % 1 below keeps only the fraction.
                ndy = (i + 1) / 3.0f + Angle / 50.0f + 1f;

                ny = ny%1;
                ndy = ndy%1;

                // we need ndy > ny so whe always draw the same texture (and not one at the top and one at the bottom,
                // so we correct here firstly...
                float ratio = 0f;

                // ndy below ny means the coordinate wrapped past 1 within this segment, and ratio
                // is how far along the segment the wrap falls. Example: ny 0.9 and ndy 0.2333 give
                // ratio 0.1/0.3333 = 0.3.
                if (ndy < ny)
                {
                    ratio = (1 - ny) / (1 - (ny) + ndy);
                }

                #endregion

                // A wrapped segment uses two quads per column: one from ny up to 1, ending at
                // points interpolated at ratio, then one from 0 up to ndy, running from those
                // points to the next ring.
                if (ndy < ny)
                {

                    #region NDY < NY
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);        // Start drawing each segment	

                    // Left half of the ring, with u running from 0 to 1 across points 0 to 12.
                    for (j = 0; j < 12; j++)
                    {

                        Gl.glTexCoord2f(j / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j, i, 0], Tunnels[j, i, 1], Tunnels[j, i, 2]);

                        Gl.glTexCoord2f((j + 1) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j + 1, i, 0], Tunnels[j + 1, i, 1], Tunnels[j + 1, i, 2]);

                        // Point on column j+1 where the wrap falls, linearly interpolated between
                        // ring i and ring i+1.
                        float[] tmp = {
						Tunnels[j+1, i, 0] + ratio * (Tunnels[j+1, i+1, 0] - Tunnels[j+1, i, 0]),
						Tunnels[j+1, i, 1] + ratio * (Tunnels[j+1, i+1, 1] - Tunnels[j+1, i, 1]),
						Tunnels[j+1, i, 2] + ratio * (Tunnels[j+1, i+1, 2] - Tunnels[j+1, i, 2])};

                        Gl.glTexCoord2f((j + 1) / 12.0f, 1);
                        Gl.glVertex3fv(tmp);

                        float[] sTmp = {
						Tunnels[j, i, 0] + ratio * (Tunnels[j, i+1, 0] - Tunnels[j, i, 0]),
						Tunnels[j, i, 1] + ratio * (Tunnels[j, i+1, 1] - Tunnels[j, i, 1]),
						Tunnels[j, i, 2] + ratio * (Tunnels[j, i+1, 2] - Tunnels[j, i, 2])};

                        Gl.glTexCoord2f(j / 12.0f, 1);
                        Gl.glVertex3fv(sTmp);




                        // The second quad starts at the same wrap points with v back at 0.
                        Gl.glTexCoord2f(j / 12.0f, 0);
                        Gl.glVertex3fv(sTmp);

                        Gl.glTexCoord2f((j + 1) / 12.0f, 0);
                        Gl.glVertex3fv(tmp);

                        Gl.glTexCoord2f((j + 1) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j + 1, i + 1, 0], Tunnels[j + 1, i + 1, 1], Tunnels[j + 1, i + 1, 2]);

                        Gl.glTexCoord2f(j / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j, i + 1, 0], Tunnels[j, i + 1, 1], Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();
                    Gl.glPopMatrix();
                    Gl.glPushMatrix();

                    Gl.glBegin(Gl.GL_QUADS);	// Start Drawing The Cylinder
                    //Bessende de rechter helft van tunnel
                    for (j = 12; j < 24; j++)
                    {

                        // The right half mirrors u, from 1 at point 12 back to 0 at point 24, so
                        // both halves have equal u at point 12 and at the 0/24 join and the
                        // texture meets without a seam.
                        Gl.glTexCoord2f(1.0f - (j - 12) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j, i, 0], Tunnels[j, i, 1], Tunnels[j, i, 2]);

                        Gl.glTexCoord2f(1.0f - (j - 11) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j + 1, i, 0], Tunnels[j + 1, i, 1], Tunnels[j + 1, i, 2]);


                        float[] tmp = {
						Tunnels[j+1, i, 0] + ratio * (Tunnels[j+1, i+1, 0] - Tunnels[j+1, i, 0]),
						Tunnels[j+1, i, 1] + ratio * (Tunnels[j+1, i+1, 1] - Tunnels[j+1, i, 1]),
						Tunnels[j+1, i, 2] + ratio * (Tunnels[j+1, i+1, 2] - Tunnels[j+1, i, 2])};

                        Gl.glTexCoord2f(1.0f - (j - 11) / 12.0f, 1);
                        Gl.glVertex3fv(tmp);

                        float[] sTmp = {
						Tunnels[j, i, 0] + ratio * (Tunnels[j, i+1, 0] - Tunnels[j, i, 0]),
						Tunnels[j, i, 1] + ratio * (Tunnels[j, i+1, 1] - Tunnels[j, i, 1]),
						Tunnels[j, i, 2] + ratio * (Tunnels[j, i+1, 2] - Tunnels[j, i, 2])};

                        Gl.glTexCoord2f(1.0f - (j - 12) / 12.0f, 1);
                        Gl.glVertex3fv(sTmp);

                        Gl.glTexCoord2f(1.0f - (j - 12) / 12.0f, 0);
                        Gl.glVertex3fv(sTmp);

                        Gl.glTexCoord2f(1.0f - (j - 11) / 12.0f, 0);
                        Gl.glVertex3fv(tmp);

                        Gl.glTexCoord2f(1.0f - (j - 11) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j + 1, i + 1, 0], Tunnels[j + 1, i + 1, 1], Tunnels[j + 1, i + 1, 2]);

                        Gl.glTexCoord2f(1.0f - (j - 12) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j, i + 1, 0], Tunnels[j, i + 1, 1], Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();
                    Gl.glPopMatrix();
                    #endregion

                }
                else
                {
                    #region NDY > NY
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);	// Start Drawing The Cylinder

                    //Bessende de linker helft van tunnel

                    for (j = 0; j < 12; j++)
                    {
                        // Unwrapped segment: one quad per column, with v running from ny to ndy.
                        Gl.glTexCoord2f(j / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j, i, 0], Tunnels[j, i, 1], Tunnels[j, i, 2]);

                        Gl.glTexCoord2f((j + 1) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j + 1, i, 0], Tunnels[j + 1, i, 1], Tunnels[j + 1, i, 2]);


                        Gl.glTexCoord2f((j + 1) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j + 1, i + 1, 0], Tunnels[j + 1, i + 1, 1], Tunnels[j + 1, i + 1, 2]);

                        Gl.glTexCoord2f(j / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j, i + 1, 0], Tunnels[j, i + 1, 1], Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();
                    Gl.glPopMatrix();
                    Gl.glPushMatrix();

                    Gl.glBegin(Gl.GL_QUADS);	// Start Drawing The Cylinder

                    for (j = 12; j < 24; j++)
                    {
                        Gl.glTexCoord2f(1 - (j - 12) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j, i, 0], Tunnels[j, i, 1], Tunnels[j, i, 2]);

                        Gl.glTexCoord2f(1 - (j - 11) / 12.0f, ny);
                        Gl.glVertex3f(Tunnels[j + 1, i, 0], Tunnels[j + 1, i, 1], Tunnels[j + 1, i, 2]);

                        Gl.glTexCoord2f(1 - (j - 11) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j + 1, i + 1, 0], Tunnels[j + 1, i + 1, 1], Tunnels[j + 1, i + 1, 2]);

                        Gl.glTexCoord2f(1 - (j - 12) / 12.0f, ndy);
                        Gl.glVertex3f(Tunnels[j, i + 1, 0], Tunnels[j, i + 1, 1], Tunnels[j, i + 1, 2]);

                    }
                    Gl.glEnd();
                    Gl.glPopMatrix();
                    #endregion
                }

            }

            // Restores alpha blending, filled polygons and 2D texturing for whatever draws next.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);				// Reset The Polygon Mode
            Gl.glEnable(Gl.GL_TEXTURE_2D);

        }

        /// <summary>
        /// Rotation factors: the base gives BaseRotate*60 degrees per second, and the beat adds
        /// BeatRotate times beat value times volume.
        /// </summary>
        private float mBeatRotate = 0.4f;
        private float mBaseRotate = 0.6f;

        [ExposedProperty("Clockwise", SubCategory = "Rotate")]
        public bool RotationDirection
        {
            get { return mRotateDirection; }
            set { mRotateDirection = value; }
        }

        [ExposedProperty("Beat factor", SubCategory = "Rotate")]
        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [Trackbar(0.1f)]
        public float BeatRotate { get { return mBeatRotate; } set { mBeatRotate = value; } }
        
        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [ExposedProperty("Base factor", SubCategory = "Rotate")]
        [Trackbar(0.1f)]
        public float BaseRotate { get { return mBaseRotate; } set { mBaseRotate = value; } }


        [ExposedProperty("Base factor", SubCategory = "Kink")]
        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [Trackbar(0.1f)]
        public float BaseBend { get { return mBaseBend; } set { mBaseBend = value; } }

        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [Trackbar(0.1f)]
        [ExposedProperty("Beat factor", SubCategory = "Kink")]
        public float BeatBend { get { return mBeatBend; } set { mBeatBend = value; } }


        /// <summary>
        /// Builds the log item.
        /// </summary>
        /// <param name="iBuilder">The builder.</param>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            // These values follow the base class data in a fixed order, which FromLogItem reads
            // back in the same sequence.
            base.BuildLogItem(iBuilder);

            iBuilder.AppendBool(RotationDirection);
            iBuilder.AppendFloat(BaseRotate);
            iBuilder.AppendFloat(BeatRotate);
            iBuilder.AppendFloat(BaseBend);
            iBuilder.AppendFloat(BeatBend);
        }

        /// <summary>
        /// From the log item.
        /// </summary>
        /// <param name="iLogItem">The log item.</param>
        public override void FromLogItem(LogLine iLogItem)
        {
            // Must read in exactly the order BuildLogItem wrote: direction, base rotate, beat
            // rotate, base bend, beat bend.
            base.FromLogItem(iLogItem);

            RotationDirection = iLogItem.ReadBool();
            BaseRotate = iLogItem.ReadFloat();
            BeatRotate = iLogItem.ReadFloat();
            BaseBend = iLogItem.ReadFloat();
            BeatBend = iLogItem.ReadFloat();
        }
    }
}
