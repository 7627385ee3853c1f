/*
 * Stores a colour as RGBA and as hue, luminance and saturation, and keeps the two forms in sync.
 * Each RGB factory or setter recomputes HLS through ToHLS, and each HLS factory or setter
 * recomputes RGB through ToRGB. Alpha is independent of both. Channels are expected in 0..1 and
 * hue in degrees up to 360; only the HLS setters enforce their ranges.
 */
using System;
using System.Drawing;

using Tao.OpenGl;

namespace PrisaZo.Utils
{
    public class Colour
    {
        private float red=0.0f;
        private float green=0.0f;
        private float blue=0.0f;
        private float alpha=1.0f;
				private float hue=0.0f;
				private float luminance=0.0f;
				private float saturation=0.0f;
				
        public static Colour fromRgba(float red, float green, float blue, float alpha)
        {
            Colour c = new Colour();
            c.red = red;
            c.green = green;
            c.blue = blue;
            c.alpha = alpha;
						c.ToHLS();
            return c;
        }

        public static Colour fromRgb(float red, float green, float blue)
        {
            Colour c = new Colour();
            c.red = red;
            c.green = green;
            c.blue = blue;
						c.ToHLS();
            return c;
        }
				
				public static Colour fromHLS(float hue,float luminance,float saturation)
				{
					Colour c=new Colour();
					c.hue=hue;
					c.luminance=luminance;
					c.saturation=saturation;
					c.ToRGB();
					return c;
				}

				public static Colour fromHLSa(float hue,float luminance,float saturation,float alpha)
				{
					Colour c=new Colour();
					c.hue=hue;
					c.luminance=luminance;
					c.saturation=saturation;
					c.Alpha=alpha;
					c.ToRGB();
					return c;
				}

        public Color SystemColor	
        {
            get
            {
                // Channels are truncated, so 0.999 gives 254. Values outside 0..1 fall outside the
                // 0–255 range Color.FromArgb accepts, and it throws.
                return Color.FromArgb(
                    (int)(alpha * 255),
                    (int)(red * 255),
                    (int)(green * 255),
                    (int)(blue * 255));
            }
        }

        public void SetFromColor(Color iColor)
        {
            this.red = iColor.R / 255.0f;
            this.green = iColor.G / 255.0f;
            this.blue = iColor.B / 255.0f;
            this.alpha = iColor.A / 255.0f;
						ToHLS();
        }

        public void glSetColor()
        {
            Gl.glColor4f(this.red, this.green, this.blue, this.alpha);
        }
				
				private void ToHLS()
				{
					float min=Math.Min(red,Math.Min(green,blue));
					float max=Math.Max(red,Math.Max(green,blue));
					float delta=max-min;
					float sum=max+min;
					
					// Grey input (max == min) gets saturation 0 and hue 0, which also avoids
					// dividing by a zero delta.
					luminance=(min+max)/2.0f;
					if(max==min)
					{
						saturation=0.0f;
						hue=0.0f;
						return;
					}
					
					float redgreen=(max-red)/delta;
					float greenblue=(max-green)/delta;
					float bluered=(max-blue)/delta;
					
						saturation=luminance<=0.5f?delta/sum:delta/(2.0f-sum);
					
					
					// Later branches override earlier ones when channels tie: (1,1,0) first gets a
					// red hue, then green's branch sets 60*(2+0-1) = 60.
					if(red==max)
					{
						hue=60.0f*(6.0f+bluered-greenblue);
					}
					if(green==max)
					{
						hue=60.0f*(2.0f+redgreen-bluered);
					}
					if(blue==max)
					{
						hue=60.0f*(4.0f+greenblue-redgreen);
					}
					// Only values above 360 wrap, so pure red (1,0,0) gives 60*(6+1-1) = 360
					// rather than 0.
					if(hue>360.0f)
					{
						hue=hue-360.0f;
					}
				}
				
				private void ToRGB()
				{
					
					if(saturation==0)
					{
						red=luminance;
						green=luminance;
						blue=luminance;
						return;
					}
					
					float rm2;
					// rm2 is the peak channel value and rm1 the lowest. Example: luminance 0.5
					// with saturation 1 gives rm2 = 1 and rm1 = 0.
					if(luminance<=0.5f)
					{
						rm2=luminance+luminance*saturation;
					}else
					{
						rm2=luminance+saturation-luminance*saturation;
					}
					float rm1=2.0f*luminance-rm2;
					
					// Red samples 120 degrees ahead of hue and blue 120 behind. With hue 0 and the
					// values above, red reads 120 → 1, green reads 0 → 0, blue reads 240 → 0,
					// giving (1,0,0).
					red=ToRGB1(rm1,rm2,hue+120.0f);
					green=ToRGB1(rm1,rm2,hue);
					blue=ToRGB1(rm1,rm2,hue-120.0f);
				}
				
				private float ToRGB1(float rm1,float rm2,float rh)
				{
					// One wrap is enough because callers pass hue ±120 with hue in 0..360.
					if(rh>360.0f)
					{
						rh-=360.0f;
					}else if(rh<0.0f)
					{
						rh+=360.0f;
					}
					
					// A trapezoid: rises from rm1 to rm2 over 0–60, holds rm2 up to 180, falls
					// back over 180–240, and stays at rm1 beyond.
					if(rh<60.0f)
					{
						rm1=rm1+(rm2-rm1)*rh/60.0f;
					}else if(rh<180.0f)
					{
						rm1=rm2;
					}else if(rh<240.0f)
					{
						rm1=rm1+(rm2-rm1)*(240.0f-rh)/60.0f;
					}
					
					return rm1;
				}
				
        

        public float Red
        {
            get { return this.red; }
            set
						{
							// The RGB setters do not range-check, unlike the HLS setters below.
							this.red = value; 
							ToHLS();
						}
        }

        public float Green
        {
            get { return this.green; }
            set
						{
							this.green = value; 
							ToHLS();
						}
        }

        public float Blue
        {
            get { return this.blue; }
            set
						{ 
							this.blue = value;
							ToHLS();
						}
        }

        public float Alpha
        {
            get { return this.alpha; }
            set { this.alpha = value; }
        }
				
				public float Luminance
				{
					get { return this.luminance;}
					set
					{
						if(value<0.0f || value>1.0f)
						{
							// A bad value throws before anything is stored, so the colour stays
							// unchanged.
							throw new ArgumentOutOfRangeException("Luminance","Luminance must be between 0.0 and 1.0");
						}
						this.luminance=value; ToRGB();
					}
				}
				
				public float Hue
				{
					get { return this.hue;}
					set
					{
					if(value<0.0f || value>360.0f)
						{
							// 360 is accepted, and ToRGB1 wraps it back to the same colour as 0.
							throw new ArgumentOutOfRangeException("Hue","Hue must be between 0.0 and 360.0");
						}
						this.hue=value; ToRGB();
					}
				}
				
				public float Saturation
				{
					get { return this.saturation; }
					set
					{
					if(value<0.0f || value>1.0f)
						{
							throw new ArgumentOutOfRangeException("Saturation","Saturation must be between 0.0 and 1.0");
						}
					this.saturation=value; ToRGB();
					}
				}
    }
}
