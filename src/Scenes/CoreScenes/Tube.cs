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
        private SceneRef mBase;
        private Set<SceneRef> mDescendants = new Set<SceneRef>();
        private PointMorph mMorph = new PointMorph();
        private bool mRotateDirection;
        private float Angle;
        private float mRotation;
        private float mBaseRotate = 0.6f;
        private float mBeatRotate = 0.4f;
        private float[,,] Tunnels = new float[33, 33, 3];

        public Tube()
        {
            mBase = new SceneRef(this);
            mBase.SetTarget(mMorph);
            mDescendants.Add(mBase);
        }

        public override void RandomSetup()
        {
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
            float vol = mAudio.BufferVolume;
            float beat = mAudio.BeatProcessor.SmoothedBeatValue;

            Gl.glBlendFunc(1, 1);
            Gl.glClear(16640);
            Gl.glLoadIdentity();
            Gl.glTranslatef(0f, 0f, -3.2f);
            Gl.glRotatef(this.mRotation, 0f, 0f, 1f);
            if (this.mRotateDirection)
            {
                this.mRotation -= (this.mBaseRotate * 60f + this.mBeatRotate * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            }
            else
            {
                this.mRotation += (this.mBaseRotate * 60f + this.mBeatRotate * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            }
            this.Angle += (6f + 1.2f + 0.120000005f * this.mAudio.BeatProcessor.BeatValue * this.mAudio.BufferVolume) * iElapsedTime;// seconds
            this.Angle %= 360f;
            this.mRenderer.glBindSceneTexture(this.mBase.Target);
            Gl.glColor4f(1f, 1f, 1f, 1f);
            for (int i = 0; i < 25; i++)
            {
                for (int j = 0; j < 33; j++)
                {                    
                    //juts making the 'circle shape                	
                	this.Tunnels[i, j, 0] = (3f - (float) j / 11f) * (float) Math.Cos(0.2617993877991494 * i) + 2f * (float) Math.Sin((double) ((this.Angle + (float) (2 * j)) / 29f)) + (float) Math.Cos((double) ((this.Angle + (float) (2 * j)) / 13f)) - 2f * (float) Math.Sin((double) (this.Angle / 29f)) - (float) Math.Cos((double) (this.Angle / 13f));
                	this.Tunnels[i, j, 1] = (3f - (float) j / 11f) * (float) Math.Sin(0.2617993877991494 * i) + 2f * (float) Math.Cos((double) ((this.Angle + (float) (2 * j)) / 33f)) + (float) Math.Sin((double) ((this.Angle + (float) (2 * j)) / 17f)) - 2f * (float) Math.Cos((double) (this.Angle / 33f)) - (float) Math.Sin((double) (this.Angle / 17f));
                	this.Tunnels[i, j, 2] = (float) (-1 * j);
                }
            }
            
            float ofscur1 = 0f;
            float ofscur2 = 0f;
            for (int i = 0; i < 32; i++)
            {            
            	
            	ofscur1 = (float) i / 3f + this.Angle / 50f + 1f;
            	ofscur2 = (float) (i + 1) / 3f + this.Angle / 50f + 1f;
            	ofscur1 %= 1f;
            	ofscur2 %= 1f;
            	
            	ofscur1 = 0.5f;
            	ofscur2 = 0.5f;            	          	
            	if (ofscur2 < ofscur1) {
                    float ratio = (1f - ofscur1) / (1f - ofscur1 + ofscur2);
                    Gl.glPushMatrix();
                    Gl.glBegin(7);
                    //angle j here                    
                    for (int j = 0; j < 12; j ++) {
                        Gl.glTexCoord2f((float) j / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f((float) (j + 1) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);
                        float[] v2 = new float[3];
                        v2[0] = this.Tunnels[j + 1, i, 0] + ratio * (this.Tunnels[j + 1, i + 1, 0] - this.Tunnels[j + 1, i, 0]);
                        v2[1] = this.Tunnels[j + 1, i, 1] + ratio * (this.Tunnels[j + 1, i + 1, 1] - this.Tunnels[j + 1, i, 1]);
                        v2[2] = this.Tunnels[j + 1, i, 2] + ratio * (this.Tunnels[j + 1, i + 1, 2] - this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f((float) (j + 1) / 12f, 1f);
                        Gl.glVertex3fv(v2);
                        float[] v1 = new float[3];
                        v1[0] = this.Tunnels[j, i, 0] + ratio * (this.Tunnels[j, i + 1, 0] - this.Tunnels[j, i, 0]);
                        v1[1] = this.Tunnels[j, i, 1] + ratio * (this.Tunnels[j, i + 1, 1] - this.Tunnels[j, i, 1]);
                        v1[2] = this.Tunnels[j, i, 2] + ratio * (this.Tunnels[j, i + 1, 2] - this.Tunnels[j, i, 2]); 
                        Gl.glTexCoord2f((float) j / 12f, 1f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f((float) j / 12f, 0f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f((float) (j + 1) / 12f, 0f);
                        Gl.glVertex3fv(v2);                        
                        Gl.glTexCoord2f((float) (j + 1) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f((float) j / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();                                                           	

                    Gl.glPopMatrix();
                    Gl.glPushMatrix();
                    Gl.glBegin(7);
                    //angle j here                    
                    for (int j = 12; j < 24; j ++) {
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);
                        float[] v2 = new float[3];
                        v2[0] = this.Tunnels[j + 1, i, 0] + ratio * (this.Tunnels[j + 1, i + 1, 0] - this.Tunnels[j + 1, i, 0]);
                        v2[1] = this.Tunnels[j + 1, i, 1] + ratio * (this.Tunnels[j + 1, i + 1, 1] - this.Tunnels[j + 1, i, 1]);
                        v2[2] = this.Tunnels[j + 1, i, 2] + ratio * (this.Tunnels[j + 1, i + 1, 2] - this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, 1f);
                        Gl.glVertex3fv(v2);
                        float[] v1 = new float[3];
                        v1[0] = this.Tunnels[j, i, 0] + ratio * (this.Tunnels[j, i + 1, 0] - this.Tunnels[j, i, 0]);
                        v1[1] = this.Tunnels[j, i, 1] + ratio * (this.Tunnels[j, i + 1, 1] - this.Tunnels[j, i, 1]);
                        v1[2] = this.Tunnels[j, i, 2] + ratio * (this.Tunnels[j, i + 1, 2] - this.Tunnels[j, i, 2]); 
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, 1f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, 0f);
                        Gl.glVertex3fv(v1);
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, 0f);
                        Gl.glVertex3fv(v2);                        
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                
                    Gl.glEnd();
                    Gl.glPopMatrix();
                } else {
                    Gl.glPushMatrix();
                    Gl.glBegin(7);
                    //angle j here                    
                    for (int j = 0; j < 12; j ++) {
                        Gl.glTexCoord2f((float) j / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f((float) (j + 1) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);                        
                        Gl.glTexCoord2f((float) (j + 1) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f((float) j / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                    Gl.glEnd();                                                           	

                    Gl.glPopMatrix();
                    Gl.glPushMatrix();
                    Gl.glBegin(7);
                    //angle j here                    
                    for (int j = 12; j < 24; j ++) {
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j, i, 0], this.Tunnels[j, i, 1], this.Tunnels[j, i, 2]);
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, ofscur1);
                        Gl.glVertex3f(this.Tunnels[j + 1, i, 0], this.Tunnels[j + 1, i, 1], this.Tunnels[j + 1, i, 2]);                       
                        Gl.glTexCoord2f(1f - (float) (j - 11) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j + 1, i + 1, 0], this.Tunnels[j + 1, i + 1, 1], this.Tunnels[j + 1, i + 1, 2]);
                        Gl.glTexCoord2f(1f - (float) (j - 12) / 12f, ofscur2);
                        Gl.glVertex3f(this.Tunnels[j, i + 1, 0], this.Tunnels[j, i + 1, 1], this.Tunnels[j, i + 1, 2]);
                    }
                
                    Gl.glEnd();
                    Gl.glPopMatrix();
                }
            }

            Gl.glBlendFunc(770, 771);
            Gl.glPolygonMode(1032, 6914);
            Gl.glEnable(3553);
            return;
        }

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
