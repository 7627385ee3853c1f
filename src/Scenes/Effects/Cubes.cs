using Tao.OpenGl;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Effects
{
    /// <summary>
    /// Draws a 3x3x3 grid of textured cubes from the child scene's texture, spun faster by the
    /// smoothed beat energy and optionally given a new spin axis on each beat.
    /// </summary>
    [SceneInfo("Prisarel", "Cubes", 1.0f)]
    class Cubes : AEffect
    {
        bool mChangeAxisOnBeat = true;
        float mBeatRotateFactor = 1.5f;
        float mSmoothRotateFactor = 0.5f;

        /// <summary>
        /// Accumulated rotation in degrees about X, Y and Z, kept within (-360, 360) by the modulo
        /// in glUpdateState.
        /// </summary>
        float[] mRot = new float[3];
        /// <summary>
        /// Per-axis share of each frame's rotation; RandomiseRotationAxis replaces it with a new
        /// random axis.
        /// </summary>
        float[] mRotAxis = new float[]{ 0.3f, 0.5f, 0.58f };

        float mDistance = 15;

        public Cubes() { }

        public override void RandomSetup()
        {
            RandomiseRotationAxis();
            // Camera distance is a whole number from 12 to 21.
            mDistance = mRandom.Next(10) + 12;
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            // IsNewBeat is true only on the exact frame index recorded at the last beat, so this
            // fires once per beat as long as the frame index matches.
            if(mAudio.BeatProcessor.IsNewBeat( mRenderer.FrameIndex ) && mChangeAxisOnBeat)
            {
                RandomiseRotationAxis();
            }

            // The smooth term turns at a steady rate, and the beat term adds speed in proportion
            // to beat energy times buffer volume. Example: factor 0.5 at 0.016 s gives 0.8 per
            // frame before the beat term.
            float rotVal = mSmoothRotateFactor * iElapsedTime * 100 + mBeatRotateFactor * iElapsedTime * 0.7f * mAudio.BeatProcessor.SmoothedBeatValue * mAudio.BufferVolume;

            mRot[0] += mRotAxis[0] * rotVal;
            mRot[1] += mRotAxis[1] * rotVal;
            mRot[2] += mRotAxis[2] * rotVal;

            // Float modulo keeps the sign, so negative angles stay negative but bounded, and the
            // float angles never grow large enough to lose precision.
            mRot[0] %= 360;
            mRot[1] %= 360;
            mRot[2] %= 360;
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            Gl.glTranslatef(0,0,-mDistance);

            Gl.glRotatef(mRot[0], 1, 0, 0);
            Gl.glRotatef(mRot[1], 0, 1, 0);
            Gl.glRotatef(mRot[2], 0, 0, 1);

            // MAX blending with depth test off makes overlapping cubes show their brightest texel
            // instead of hiding each other, so draw order does not matter. Both states are
            // restored at the end of the method.
            Gl.glBlendEquation(Gl.GL_MAX);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

            // Binds the child scene's rendered target as the texture for every face.
            mRenderer.glBindSceneTexture(mChild.Target);

            // Offsets -1, 0 and 1 times a spacing of 3 leave a gap of 1 between the 2-unit cubes.
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    for (int k = -1; k < 2; k++)
                    {
                        Gl.glPushMatrix();

                        Gl.glTranslatef(i * 3, j * 3, k * 3);

                        Gl.glBegin(Gl.GL_QUADS);

                        //Green Side
                        Gl.glColor4f(0.1f, 1.0f, 0.1f, 1);

                        Gl.glTexCoord2f(0, 0);
                        Gl.glVertex3f(-1.0f, -1.0f, +1.0f);	
                        
                        Gl.glTexCoord2f(1, 0);
                        Gl.glVertex3f(+1.0f, -1.0f, +1.0f);	
                        
                        Gl.glTexCoord2f(1, 1);	
                        Gl.glVertex3f(+1.0f, +1.0f, +1.0f);	
                        
                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(-1.0f, +1.0f, +1.0f);		// Top Left Of The Texture and Quad
                        // back of cube
                        Gl.glTexCoord2f(1, 0);	
                        Gl.glVertex3f(-1.0f, -1.0f, -1.0f);	// Bottom Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 1);	
                        Gl.glVertex3f(-1.0f, +1.0f, -1.0f);	// Top Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(+1.0f, +1.0f, -1.0f);	// Top Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 0);	
                        Gl.glVertex3f(+1.0f, -1.0f, -1.0f);	// Bottom Left Of The Texture and Quad
                        
                        // top of cube
                        Gl.glColor4f(1, 0.1f, 0.1f, 1);

                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(-1.0f, +1.0f, -1.0f);	// Top Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 0);	
                        Gl.glVertex3f(-1.0f, +1.0f, +1.0f);	// Bottom Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 0);	
                        Gl.glVertex3f(+1.0f, +1.0f, +1.0f);	// Bottom Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 1);	
                        Gl.glVertex3f(+1.0f, +1.0f, -1.0f);	// Top Right Of The Texture and Quad
                        
                        // bottom of cube
                        Gl.glTexCoord2f(1, 1);	
                        Gl.glVertex3f(-1.0f, -1.0f, -1.0f);	// Top Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(+1.0f, -1.0f, -1.0f);	// Top Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 0);	
                        Gl.glVertex3f(+1.0f, -1.0f, +1.0f);	// Bottom Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 0);	
                        Gl.glVertex3f(-1.0f, -1.0f, +1.0f);	// Bottom Right Of The Texture and Quad
                        
                        // right of cube
                        Gl.glColor4f(0.1f, 0.1f, 1, 1);

                        Gl.glTexCoord2f(1, 0);	
                        Gl.glVertex3f(+1.0f, -1.0f, -1.0f);	// Bottom Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 1);	
                        Gl.glVertex3f(+1.0f, +1.0f, -1.0f);	// Top Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(+1.0f, +1.0f, +1.0f);	// Top Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 0);	
                        Gl.glVertex3f(+1.0f, -1.0f, +1.0f);	// Bottom Left Of The Texture and Quad
                        
                        // left of cube
                        Gl.glTexCoord2f(0, 0);	
                        Gl.glVertex3f(-1.0f, -1.0f, -1.0f);	// Bottom Left Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 0);	
                        Gl.glVertex3f(-1.0f, -1.0f, +1.0f);	// Bottom Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(1, 1);
                        Gl.glVertex3f(-1.0f, +1.0f, +1.0f);	// Top Right Of The Texture and Quad
                        
                        Gl.glTexCoord2f(0, 1);	
                        Gl.glVertex3f(-1.0f, +1.0f, -1.0f);	// Top Left Of The Texture and Quad
						
                        Gl.glEnd();

                        Gl.glPopMatrix();
                    }
                }
            }
            // Restores the default depth test and alpha blending for the scenes drawn after this
            // one.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            
            Gl.glBlendEquation(Gl.GL_FUNC_ADD);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        [ExposedProperty("Distance", "")]
        [FloatLimits(Min = 0)]
        public float Distance
        {
            get { return mDistance; }
            set { mDistance = value; }
        }

        [ExposedProperty("Beat rotate factor", "")]
        [Trackbar(0.1f)]
        [FloatLimits(Min = 0, Max = 10)]
        public float BeatRotateFactor
        {
            get { return mBeatRotateFactor; }
            set { mBeatRotateFactor = value; }
        }

        [ExposedProperty("Smooth rotate factor", "")]
        [Trackbar(0.1f)]
        [FloatLimits(Min = 0, Max = 10)]
        public float SmoothRotateFactor
        {
            get { return mSmoothRotateFactor; }
            set { mSmoothRotateFactor = value; }
        }

        [ExposedProperty("Change axis on beat", "")]
        public bool ChangeAxisOnBeat
        {
            get { return mChangeAxisOnBeat; }
            set { mChangeAxisOnBeat = value; }
        }

        /// <summary>
        /// The write order here must match the read order in FromLogItem.
        /// </summary>
        override public void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);

            iBuilder.AppendBool(mChangeAxisOnBeat);

            iBuilder.AppendFloat(mDistance);
            iBuilder.AppendFloat(mBeatRotateFactor);
            iBuilder.AppendFloat(mSmoothRotateFactor);
        }

        /// <summary>
        /// Reads fields in exactly the order BuildLogItem wrote them; reordering either method
        /// corrupts loaded settings.
        /// </summary>
        override public void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);

            mChangeAxisOnBeat = iLogItem.ReadBool();
            
            mDistance = iLogItem.ReadFloat();
            mBeatRotateFactor = iLogItem.ReadFloat();
            mSmoothRotateFactor = iLogItem.ReadFloat();
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            get { return Descendants; }
        }

        //HELPERS
        void RandomiseRotationAxis()
        {
            // Each component lies in [0.2, 1.2), so no axis ever gets a zero share.
            float[] newRotAxis = { 0.2f + (float)mRandom.NextDouble(), 0.2f + (float)mRandom.NextDouble(), 0.2f + (float)mRandom.NextDouble() };
            // This is the squared length, not the length, so the result is not a unit vector.
            // Example: (1,1,1) gives a sum of 3 and components of 0.333. Larger raw axes therefore
            // spin more slowly.
            float axisSum = newRotAxis[0] * newRotAxis[0] + newRotAxis[1] * newRotAxis[1] + newRotAxis[2] * newRotAxis[2];

            mRotAxis[0] = newRotAxis[0] / axisSum;
            mRotAxis[1] = newRotAxis[1] / axisSum;
            mRotAxis[2] = newRotAxis[2] / axisSum;
        }
    }
}
