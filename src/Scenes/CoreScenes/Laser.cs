/*
 * Renders a tunnel that narrows with depth, textured with the output of a child scene, which is a
 * Circles instance until it is retargeted. Each frame it spins the tunnel about the view axis at a
 * rate set by base and beat factors, then draws 32 depth segments as quads with additive blending.
 * A segment's texture v coordinate comes from its depth and Angle, wrapped into [0,1); where the
 * wrap falls inside a segment, that segment is split so v never runs backwards across a quad.
 * Colour settings are forwarded to the child, and the persisted settings are written and read in
 * matching order.
 */
using System;
using PrisaZo.Scenes;
using PrisaZo.Scenes.BaseComponents;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Utils;
using System.Drawing.Drawing2D;


using System.Drawing;

using Tao.OpenGl;

using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Logging;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// Registers this scene under the "Prisarel" group with the name "Laser".
    /// </summary>
    [SceneInfo("Prisarel", "Laser", 1.0f)]

    class Laser: ACoreScene
    {
        /// <summary>
        /// Reference to the scene rendered into the texture; it starts by pointing at mMorph.
        /// </summary>
        SceneRef mBase;
        Colour mColour;

        /// <summary>
        /// Holds only mBase and is returned both as Descendants and as RequiredTexScenes, so the
        /// child is always required as a texture.
        /// </summary>
        Set<SceneRef> mDescendants = new Set<SceneRef>();
        Circles mMorph = new Circles();
				
				/// <summary>
				/// Indexed [position around the ring, depth ring, x/y/z]; only positions 0 to 24
				/// are filled.
				/// </summary>
				float[,,] Tunnels=new float[33,33,3];
				
				
				float Angle;
				/// <summary>
				/// Accumulated rotation in degrees, applied before it is advanced, so each frame
				/// uses the previous frame's value.
				/// </summary>
				float mRotation;
				
				
        public Laser()
        {
            mBase = new SceneRef(this);
            // SetTarget is scheduled rather than immediate, so mBase.Target stays null until the
            // render thread runs the update.
            mBase.SetTarget(mMorph);
            mDescendants.Add(mBase);
            mColour = Colour.fromRgb(1.0f, 1.0f, 1.0f);
        }

        

        public override void RandomSetup()
        {
            // Coin flip between the two rotation directions; the child also randomises itself.
            mRotateDirection = mRandom.Next(2) == 0;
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
						
						
            float bv = mAudio.BufferVolume * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
           
            // Hue advances by 1 + bv/3 degrees per frame; the modulo keeps the value inside the
            // range the Hue setter accepts for non-negative sums.
            mColour.Hue = (mColour.Hue + 1f + bv / 3.0f) % 360;
            
						

            // Additive blending brightens overlapping quads; the blend function is restored at the
            // end of the method.
            Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            Gl.glLoadIdentity();
            Gl.glTranslatef(0.0f, 0.0f, -3.2f);

            Gl.glRotatef(mRotation, 0.0f, 0.0f, 1.0f);
            if (mRotateDirection)
            {
                // Rate in degrees per second is base*60 plus beat-driven spin, so the default base
                // of 0.1 turns 6 degrees per second in silence.
                mRotation -= (mBaseRotate * 60.0f + mBeatRotate * mAudio.BeatProcessor.BeatValue * mAudio.BufferVolume) * iElapsedTime;
            }
            else
            {
                mRotation += (mBaseRotate * 60.0f + mBeatRotate * mAudio.BeatProcessor.BeatValue * mAudio.BufferVolume) * iElapsedTime;
            }

            // Textures every quad below with the child scene's rendered output.
            mRenderer.glBindSceneTexture(mBase.Target);

            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);

            // Radius shrinks from 3 at depth 0 to 0 at depth 32 while z goes from 0 to -32.
            // Positions step by 15 degrees, so position 24 lands back on position 0 and closes the
            // ring.
            for (int pngon = 0; pngon < 25; pngon++)
            {
                for (int depth = 0; depth < 33; depth++)
                {
                    Tunnels[pngon,depth,0]=(3.0f-depth*3.0f/32.0f)*(float)Math.Cos(15.0f*Math.PI/180.0f*pngon);
                    Tunnels[pngon,depth,1]=(3.0f-depth*3.0f/32.0f)*(float)Math.Sin(15.0f*Math.PI/180.0f*pngon);
                    Tunnels[pngon,depth,2]= -depth;
                }
            }

						float minsegx=0.0f;
						float maxsegx=0.0f;
						// Each of the 32 segments joins ring depth to ring depth+1.
						for( int depth=0;depth<32;depth++)
						{
							// v repeats every three segments. Example with Angle 0: depth 0 gives
							// 0 to 0.333, and depth 2 gives 0.667 to 0.0, which takes the split
							// branch. The +1 keeps the dividend non-negative while Angle/50 >= -1,
							// since C# % keeps the dividend's sign.
							minsegx= depth / 3.0f+Angle/50.0f+1.0f;
							maxsegx= (depth + 1) / 3.0f+Angle/50.0f+1.0f;
							
							minsegx=minsegx%1.0f;
							maxsegx=maxsegx%1.0f;
							if(maxsegx<minsegx)
							{
								// ratio is the fraction along the segment where the texture v
								// coordinate wraps. The quad is split there, so v runs from
								// minsegx up to 1 and then from 0 up to maxsegx.
								float ratio=(1.0f-minsegx)/(1.0f-minsegx+maxsegx);
							
								Gl.glPushMatrix();
            	Gl.glBegin(Gl.GL_QUADS);
								// The first half of the ring maps u from 0 to 1 across positions 0
								// to 12.
								for(int pngon=0;pngon<12;pngon++)
								{
								
								Gl.glTexCoord2f(pngon/12.0f, minsegx);
                Gl.glVertex3f(Tunnels[pngon,depth,0],Tunnels[pngon,depth,1], Tunnels[pngon,depth,2]);



                Gl.glTexCoord2f((pngon+1)/12.0f, minsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth,0],Tunnels[pngon+1,depth,1],Tunnels[pngon+1,depth,2]);

								// point0 and point1 lie on the two long edges of the slice, at the
								// fraction where v wraps. Each iteration emits two quads: depth
								// edge to split at v min..1, then split to depth+1 edge at v
								// 0..max.
								float[] point0={
												Tunnels[pngon+1,depth,0]+ratio*(Tunnels[pngon+1,depth+1,0]-Tunnels[pngon+1,depth,0]),
												Tunnels[pngon+1,depth,1]+ratio*(Tunnels[pngon+1,depth+1,1]-Tunnels[pngon+1,depth,1]),
												Tunnels[pngon+1,depth,2]+ratio*(Tunnels[pngon+1,depth+1,2]-Tunnels[pngon+1,depth,2]),
								};


								Gl.glTexCoord2f((pngon+1)/12.0f, 1.0f);
                Gl.glVertex3fv( point0);

								float[] point1={
												Tunnels[pngon,depth,0]+ratio*(Tunnels[pngon,depth+1,0]-Tunnels[pngon,depth,0]),
												Tunnels[pngon,depth,1]+ratio*(Tunnels[pngon,depth+1,1]-Tunnels[pngon,depth,1]),
												Tunnels[pngon,depth,2]+ratio*(Tunnels[pngon,depth+1,2]-Tunnels[pngon,depth,2])
								};


                Gl.glTexCoord2f(pngon/12.0f, 1.0f);
                Gl.glVertex3fv( point1);

								// The second quad starts from the same split points but at v = 0,
								// so the texture restarts there.
								Gl.glTexCoord2f(pngon/12.0f, 0);
								Gl.glVertex3fv(point1);
								
								Gl.glTexCoord2f((pngon+1)/12.0f,0);
								Gl.glVertex3fv(point0);
								
								Gl.glTexCoord2f((pngon+1)/12.0f,maxsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth+1,0],Tunnels[pngon+1,depth+1,1],Tunnels[pngon+1,depth+1,2]);



                Gl.glTexCoord2f(pngon/12.0f,maxsegx);
                Gl.glVertex3f(Tunnels[pngon,depth+1,0],Tunnels[pngon,depth+1,1], Tunnels[pngon,depth+1,2]);
								}
								Gl.glEnd();

								Gl.glPopMatrix();
								Gl.glPushMatrix();
            	Gl.glBegin(Gl.GL_QUADS);
								// The second half mirrors u from 1 back to 0, e.g. position 12
								// gets 1 and position 23 gets 1/12. Both seams, at positions 0/24
								// and 12, then meet the same texture column.
								for(int pngon=12;pngon<24;pngon++)
								{
								
								Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f, minsegx);
                Gl.glVertex3f(Tunnels[pngon,depth,0],Tunnels[pngon,depth,1], Tunnels[pngon,depth,2]);



                Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f, minsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth,0],Tunnels[pngon+1,depth,1],Tunnels[pngon+1,depth,2]);

								float[] point0={
												Tunnels[pngon+1,depth,0]+ratio*(Tunnels[pngon+1,depth+1,0]-Tunnels[pngon+1,depth,0]),
												Tunnels[pngon+1,depth,1]+ratio*(Tunnels[pngon+1,depth+1,1]-Tunnels[pngon+1,depth,1]),
												Tunnels[pngon+1,depth,2]+ratio*(Tunnels[pngon+1,depth+1,2]-Tunnels[pngon+1,depth,2]),
								};


								Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f, 1.0f);
                Gl.glVertex3fv( point0);

								float[] point1={
												Tunnels[pngon,depth,0]+ratio*(Tunnels[pngon,depth+1,0]-Tunnels[pngon,depth,0]),
												Tunnels[pngon,depth,1]+ratio*(Tunnels[pngon,depth+1,1]-Tunnels[pngon,depth,1]),
												Tunnels[pngon,depth,2]+ratio*(Tunnels[pngon,depth+1,2]-Tunnels[pngon,depth,2])
								};


                Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f, 1.0f);
                Gl.glVertex3fv( point1);

								Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f, 0);
								Gl.glVertex3fv(point1);
								
								Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f,0);
								Gl.glVertex3fv(point0);
								
								Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f,maxsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth+1,0],Tunnels[pngon+1,depth+1,1],Tunnels[pngon+1,depth+1,2]);



                Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f,maxsegx);
                Gl.glVertex3f(Tunnels[pngon,depth+1,0],Tunnels[pngon,depth+1,1], Tunnels[pngon,depth+1,2]);
								




								}
								Gl.glEnd();
								


								Gl.glPopMatrix();
								}
								else
								{
								// No wrap inside this segment, so one quad per slice covers v from
								// minsegx to maxsegx.
								Gl.glPushMatrix();
            	Gl.glBegin(Gl.GL_QUADS);
								for(int pngon=0;pngon<12;pngon++)
								{
								Gl.glTexCoord2f(pngon/12.0f, minsegx);
                Gl.glVertex3f(Tunnels[pngon,depth,0],Tunnels[pngon,depth,1], Tunnels[pngon,depth,2]);



                Gl.glTexCoord2f((pngon+1)/12.0f, minsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth,0],Tunnels[pngon+1,depth,1],Tunnels[pngon+1,depth,2]);

								Gl.glTexCoord2f((pngon+1)/12.0f, maxsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth+1,0],Tunnels[pngon+1,depth+1,1],Tunnels[pngon+1,depth+1,2]);

								Gl.glTexCoord2f(pngon/12.0f, maxsegx);
                Gl.glVertex3f(Tunnels[pngon,depth+1,0],Tunnels[pngon,depth+1,1], Tunnels[pngon,depth+1,2]);
								}
								Gl.glEnd();

								Gl.glPopMatrix();
								Gl.glPushMatrix();
            	Gl.glBegin(Gl.GL_QUADS);
								for(int pngon=12;pngon<24;pngon++)
								{
								Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f, minsegx);
                Gl.glVertex3f(Tunnels[pngon,depth,0],Tunnels[pngon,depth,1], Tunnels[pngon,depth,2]);



                Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f, minsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth,0],Tunnels[pngon+1,depth,1],Tunnels[pngon+1,depth,2]);

								Gl.glTexCoord2f(1.0f-(pngon-11)/12.0f, maxsegx);
                Gl.glVertex3f( Tunnels[pngon+1,depth+1,0],Tunnels[pngon+1,depth+1,1],Tunnels[pngon+1,depth+1,2]);

								Gl.glTexCoord2f(1.0f-(pngon-12)/12.0f, maxsegx);
                Gl.glVertex3f(Tunnels[pngon,depth+1,0],Tunnels[pngon,depth+1,1], Tunnels[pngon,depth+1,2]);
								




								}
								Gl.glEnd();
								


								Gl.glPopMatrix();
								}
								}

			

						

 
            // reset back to normal
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            // Leaves fill mode and texturing on for whatever is drawn next.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
        }

        /// <summary>
        /// True makes the per-frame step subtract from mRotation.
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

        [ExposedProperty("Beat factor", SubCategory = "Rotate")]
        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [Trackbar(0.1f)]
        public float BeatRotate
        {
            get
            {
                return mBeatRotate;
            }
            set
            {
                mBeatRotate = value;
            }
        }


        [FloatLimits(Min = 0.0f, Max = 3.0f)]
        [ExposedProperty("Base factor", SubCategory = "Rotate")]
        [Trackbar(0.1f)]
        public float BaseRotate
        {
            get
            {
                return mBaseRotate;
            }
            set
            {
                mBaseRotate = value;
            }
        }

        /// <summary>
        /// Rainbow, AutoHue and SceneColor are settings of the Circles child, so they change the
        /// texture source even if mBase has been retargeted elsewhere.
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
        /// Fields after the base ones must be appended in the same order FromLogItem reads them:
        /// bool, float, float, colour, bool, bool.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(mRotateDirection);
            iBuilder.AppendFloat(this.BaseRotate);
            iBuilder.AppendFloat(this.BeatRotate);
            iBuilder.AppendSystemColour(mMorph.SceneColor);
            iBuilder.AppendBool(mMorph.Rainbow);
            iBuilder.AppendBool(mMorph.AutoHue);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mRotateDirection = iLogItem.ReadBool();
            BaseRotate = iLogItem.ReadFloat();
            BeatRotate = iLogItem.ReadFloat();
            mMorph.SceneColor = iLogItem.ReadSystemColour();
            mMorph.Rainbow = iLogItem.ReadBool();
            mMorph.AutoHue = iLogItem.ReadBool();
        }

        /// <summary>
        /// Default base factor 0.1 gives 6 degrees per second before beat spin.
        /// </summary>
        float mBaseRotate = 0.1f;
        float mBeatRotate = 1.0f;

        /// <summary>
        /// False until RandomSetup or the Clockwise property sets it.
        /// </summary>
        bool mRotateDirection;
    }	
}
