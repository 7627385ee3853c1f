/*
 * Draws a spinning, audio-reactive tunnel whose walls are textured with the output of a child
 * PointMorph scene, reached through the single SceneRef mBase. Each glDrawScene call rolls the
 * view by mRotation, then advances mRotation and the sway phase Angle from elapsed time, beat
 * value and buffer volume. It then rebuilds the Tunnels vertex grid from Angle and emits the walls
 * as textured quads, one depth band at a time. Rotation settings live here, while colour settings
 * pass straight through to the morph, and BuildLogItem and FromLogItem write and read all of them
 * in one fixed order.
 */
using System;

using Tao.OpenGl;
using Tao.FreeGlut;

using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using PrisaZo.Controller.New;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("Prisarel", "Tube", 1.0f)]
    class Tube: ACoreScene
    {
        /// <summary>
        /// The only child scene; its target is the morph whose rendered texture is bound onto every
        /// tunnel quad.
        /// </summary>
        private SceneRef mBase;
        /// <summary>
        /// One set serves as both Descendants and RequiredTexScenes, so anything added here is
        /// reported for both.
        /// </summary>
        private Set<SceneRef> mDescendants = new Set<SceneRef>();
        private PointMorph mMorph = new PointMorph();
        /// <summary>
        /// True makes mRotation decrease each frame and false makes it increase.
        /// </summary>
        private bool mRotateDirection;
        /// <summary>
        /// Sway phase, advanced every frame and wrapped into the range 0 to 360.
        /// </summary>
        private float Angle;
        private float mRotation;
        /// <summary>
        /// Rotation speeds: the base value is multiplied by 60 and the beat value by BeatValue
        /// times BufferVolume, then both are multiplied by the seconds elapsed.
        /// </summary>
        private float mBaseRotate = 0.6f;
        private float mBeatRotate = 0.4f;
        /// <summary>
        /// Vertex grid indexed as [ring position, depth slice, x/y/z]; glDrawScene fills ring
        /// positions 0 to 24 and slices 0 to 32 on each frame.
        /// </summary>
        private float[,,] Tunnels = new float[33, 33, 3];

        public Tube()
        {
            mBase = new SceneRef(this);
            mBase.SetTarget(mMorph);
            mDescendants.Add(mBase);
        }

        public override void RandomSetup()
        {
            // Picks each direction with equal chance; the rotation speeds keep their current
            // values.
            mRotateDirection = (mRandom.Next(2) == 0);
            mMorph.RandomSetup();
        }

        public override Set<SceneRef> Descendants
        {
            get 
            { 
                return mDescendants;
            }
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get
            {
                return mDescendants;
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Additive blending, so overlapping quads add their colours instead of covering each
            // other; normal alpha blending is restored at the end of this method.
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glLoadIdentity();
            // Pushes the grid 3.2 units into the screen, so slice j ends up at z = -3.2 - j.
            Gl.glTranslatef(0f, 0f, -3.2f);
            // Uses the rotation left by the previous frame; the update below only takes effect on
            // the next call.
            Gl.glRotatef(this.mRotation, 0f, 0f, 1f);
            if (this.mRotateDirection)
            {
                // Example: base 0.6, beat 0.4, BeatValue 1, BufferVolume 0.5 and 0.016 s give (36
                // + 0.2) * 0.016 = 0.5792 degrees this frame.
                this.mRotation -= (this.mBaseRotate * 60f + this.mBeatRotate * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            }
            else
            {
                this.mRotation += (this.mBaseRotate * 60f + this.mBeatRotate * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            }
            // The phase speed is 7.32 per second plus an audio term of only 0.12 times beat times
            // volume, so the sway keeps a steady pace with small audio bumps.
            this.Angle += (6f + 1.2f + 0.12f * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            this.Angle %= 360f;
            this.mRenderer.glBindSceneTexture(this.mBase.Target);
            Gl.glColor4f(1f, 1f, 1f, 1f);
            // Rows 0 to 24 are filled because drawing reads row j + 1 up to 24; this bound must
            // still cover every row the drawing loops read.
            for (int i = 0; i < 25; i++)
            {
                // Radius (3 - j / 11) shrinks from 3 at the mouth to about 0.09 at slice 32, so
                // the tunnel narrows with depth. The sway terms for slice j minus the same terms
                // at j = 0 give exactly zero offset at the mouth, so only the deeper slices bend
                // away.
                for (int j = 0; j < 33; j++)
                {                    
                    //juts making the 'circle shape                	
                	this.Tunnels[i, j, 0] = (3f - j / 11f) * (float) Math.Cos(0.2617993877991494 * i) + 2f * (float) Math.Sin((this.Angle + 2 * j) / 29f) + (float) Math.Cos((this.Angle + 2 * j) / 13f) - 2f * (float) Math.Sin(this.Angle / 29f) - (float) Math.Cos(this.Angle / 13f);
                	// y follows the x pattern with sine and cosine swapped and divisors 33 and 17,
                	// so the far end traces a different path on each axis. z = -j puts each slice
                	// one unit deeper.
                	this.Tunnels[i, j, 1] = (3f - j / 11f) * (float) Math.Sin(0.2617993877991494 * i) + 2f * (float) Math.Cos((this.Angle + 2 * j) / 33f) + (float) Math.Sin((this.Angle + 2 * j) / 17f) - 2f * (float) Math.Cos(this.Angle / 33f) - (float) Math.Sin(this.Angle / 17f);
                	this.Tunnels[i, j, 2] = -j;
                }
            }
            
            float minsegx = 0f;
            float maxsegx = 0f;
            // Each pass draws the band between slice i and slice i + 1, with minsegx and maxsegx
            // as the texture v coordinates at its near and far edges.
            for (int i = 0; i < 32; i++)
            {            
            	
            	minsegx = i / 3f + this.Angle / 50f + 1f;
            	maxsegx = (i + 1) / 3f + this.Angle / 50f + 1f;
            	minsegx %= 1f;
            	maxsegx %= 1f;
            	
            	minsegx = 0.5f;
            	maxsegx = 0.5f;            	          	
            	// When the far v is below the near v, the texture wraps inside the band, so each
            	// wall piece is split in two at ratio along its length.
            	if (maxsegx < minsegx) {
                    // Share of the band that runs from minsegx up to 1; for minsegx 0.8 and
                    // maxsegx 0.1 it is 0.2 / 0.3, about 0.67.
                    float ratio = (1f - minsegx) / (1f - minsegx + maxsegx);
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);
                    //angle j here                    
                    for (int j = 0; j < 12; j ++) {
                        Gl.glTexCoord2f(j / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f((j + 1) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);
                        float[] v2 = new float[3];
                        // v2 and v1 are the split points on the right and left edges of the piece,
                        // found by linear interpolation between slice i and slice i + 1.
                        v2[0] = this.Tunnels[j + 1, i, 0] + ratio * (this.Tunnels[j + 1, i + 1, 0] - this.Tunnels[j + 1, i, 0]);
                        v2[1] = this.Tunnels[j + 1, i, 1] + ratio * (this.Tunnels[j + 1, i + 1, 1] - this.Tunnels[j + 1, i, 1]);
                        v2[2] = this.Tunnels[j + 1, i, 2] + ratio * (this.Tunnels[j + 1, i + 1, 2] - this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f((j + 1) / 12f, 1f);
                        Gl.glVertex3fv(v2);
                        float[] v1 = new float[3];
                        v1[0] = this.Tunnels[j, i, 0] + ratio * (this.Tunnels[j, i + 1, 0] - this.Tunnels[j, i, 0]);
                        v1[1] = this.Tunnels[j, i, 1] + ratio * (this.Tunnels[j, i + 1, 1] - this.Tunnels[j, i, 1]);
                        v1[2] = this.Tunnels[j, i, 2] + ratio * (this.Tunnels[j, i + 1, 2] - this.Tunnels[j, i, 2]); 
                        Gl.glTexCoord2f(j / 12f, 1f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f(j / 12f, 0f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f((j + 1) / 12f, 0f);
                        Gl.glVertex3fv(v2);                        
                        Gl.glTexCoord2f((j + 1) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(j / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();                                                           	

                    Gl.glPopMatrix();
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);
                    //angle j here                    
                    for (int j = 12; j < 24; j ++) {
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);
                        float[] v2 = new float[3];
                        v2[0] = this.Tunnels[j + 1, i, 0] + ratio * (this.Tunnels[j + 1, i + 1, 0] - this.Tunnels[j + 1, i, 0]);
                        v2[1] = this.Tunnels[j + 1, i, 1] + ratio * (this.Tunnels[j + 1, i + 1, 1] - this.Tunnels[j + 1, i, 1]);
                        v2[2] = this.Tunnels[j + 1, i, 2] + ratio * (this.Tunnels[j + 1, i + 1, 2] - this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, 1f);
                        Gl.glVertex3fv(v2);
                        float[] v1 = new float[3];
                        v1[0] = this.Tunnels[j, i, 0] + ratio * (this.Tunnels[j, i + 1, 0] - this.Tunnels[j, i, 0]);
                        v1[1] = this.Tunnels[j, i, 1] + ratio * (this.Tunnels[j, i + 1, 1] - this.Tunnels[j, i, 1]);
                        v1[2] = this.Tunnels[j, i, 2] + ratio * (this.Tunnels[j, i + 1, 2] - this.Tunnels[j, i, 2]); 
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, 1f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, 0f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, 0f);
                        Gl.glVertex3fv(v2);                        
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                
                    Gl.glEnd();
                    Gl.glPopMatrix();
                } else {
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);
                    //angle j here                    
                    for (int j = 0; j < 12; j ++) {
                        Gl.glTexCoord2f(j / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f((j + 1) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f((j + 1) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(j / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();                                                           	

                    Gl.glPopMatrix();
                    Gl.glPushMatrix();
                    Gl.glBegin(Gl.GL_QUADS);
                    //angle j here                    
                    for (int j = 12; j < 24; j ++) {
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, minsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);                       
                        Gl.glTexCoord2f(1f - (j - 11) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(1f - (j - 12) / 12f, maxsegx);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                
                    Gl.glEnd();
                    Gl.glPopMatrix();
                }
            }

            // Restores standard alpha blending, filled polygons and 2D texturing after the
            // additive drawing above.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        /// <summary>
        /// Only sets the sign of the per-frame rotation step.
        /// </summary>
        [ExposedProperty("Clockwise", SubCategory = "Rotate")]
        public bool RotationDirection
        {
            get
            {
                return mRotateDirection;
            }

            set
            {
                mRotateDirection = value;
            }
        }
        /// <summary>
        /// Scales the beat-times-volume part of the rotation speed; the limits and trackbar step
        /// are attribute metadata, and the setter does not clamp.
        /// </summary>
        [ExposedProperty("Beat factor", SubCategory = "Rotate")]
        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [Trackbar(0.1f)]
        public float BeatRotate
        {
            get
            {
                return this.mBeatRotate;
            }
            set
            {
                this.mBeatRotate = value;
            }
        }      
        /// <summary>
        /// Multiplied by 60 per second, so the default 0.6 gives 36 degrees per second with no
        /// audio.
        /// </summary>
        [FloatLimits(Min = 0f, Max = 3f)]
        [Trackbar(0.1f)]
        [ExposedProperty("Base factor", SubCategory = "Rotate")]
        public float BaseRotate
        {
            get
            {
                return this.mBaseRotate;
            }
            set
            {
                this.mBaseRotate = value;
            }
        }
        
        /// <summary>
        /// Rainbow, AutoHue and SceneColor keep no state here; they read and write the morph that
        /// supplies the tunnel texture.
        /// </summary>
        [ExposedProperty("Rainbow", "Whether the scene is multi-colored")]
        public bool Rainbow
        {
            get 
            {
                return mMorph.Rainbow;
            }
            set 
            {               
                mMorph.Rainbow = value;
            }
        }
		
        [ExposedProperty("Auto hue", "Whether the color is automatically varied")]
        public bool AutoHue
        {
            get 
            {
                return mMorph.AutoHue;
            }
            set 
            {               
                mMorph.AutoHue = value;
            }
        }
        
        [ExposedProperty("Colour")]
        public System.Drawing.Color SceneColor
        {
            get
            {
                return mMorph.SceneColor;
            }
            set 
            {
                mMorph.SceneColor = value;                                 
            }
        }
        
        /// <summary>
        /// Appends direction, base speed, beat speed, colour, rainbow and auto hue after the base
        /// fields. FromLogItem reads them back in this exact order, so both methods must change
        /// together.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
                base.BuildLogItem(iBuilder);

                iBuilder.AppendBool(mRotateDirection);
                iBuilder.AppendFloat(BaseRotate);
                iBuilder.AppendFloat(BeatRotate);                              
                iBuilder.AppendSystemColour(mMorph.SceneColor);
                iBuilder.AppendBool(mMorph.Rainbow);
				iBuilder.AppendBool(mMorph.AutoHue);
        }
        
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);

                mRotateDirection = iLogItem.ReadBool();
                this.BaseRotate = iLogItem.ReadFloat();
                this.BeatRotate = iLogItem.ReadFloat();              
                mMorph.SceneColor = iLogItem.ReadSystemColour();
                mMorph.Rainbow = iLogItem.ReadBool();
				mMorph.AutoHue = iLogItem.ReadBool();
        }
    }
}
