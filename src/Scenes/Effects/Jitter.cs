/*
 * Draws the child scene's texture several times with additive blending, each copy stretched
 * outward by small random offsets at its four corners. glUpdateState regenerates the offsets each
 * update in one of three modes: always, during alternate beat intervals, or scaled by the smoothed
 * beat. glDrawScene then reads them. mLayerChangeLock guards the layer count and offset array, so
 * a Layers change, which replaces the array, cannot fall in the middle of an update or draw loop.
 */
using System;
using Tao.OpenGl;
using PrisaZo.Scenes;
using PrisaZo.Media;
using PrisaZo.Utils;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Effects
{
    [SceneInfo("Prisarel", "Jitter", 2)]
    class Jitter : AEffect
    {
        public enum eJitterMode
        {
            Always_On,
            Alternate_Beats,
            On_Beat
        }

        /// <summary>
        /// Eight values per layer: an x and a y offset for each of the quad's four corners, in the
        /// order the draw reads them.
        /// </summary>
        private float[] mJitterValues;
        private eJitterMode mJitterMode = eJitterMode.On_Beat;
        private bool mBeatJitter = true;
        private object mLayerChangeLock = new object();
        private int mNumberOfLayers = 10;
        private float mAlpha = 0.1f;
        private float mJitterAmount = 1.0f;

        public Jitter()
        {
            mJitterValues = new float[mNumberOfLayers * 8];
        }

        public override void RandomSetup()
        {
            // Gives 0.5 to 1.9 in steps of 0.1; a quarter of the time the mode becomes
            // Alternate_Beats, otherwise the mode stays as it was.
            mJitterAmount = 0.5f + mRandom.Next(15) / 10f;
            if (mRandom.NextDouble() < 0.25)
            {
                mJitterMode = eJitterMode.Alternate_Beats;
            }
        }

        protected override void glUpdateState(float iElapsedTime)
        {
            if (mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
            {
                // Flips on every new beat, so Alternate_Beats jitters in every other interval
                // between beats.
                mBeatJitter = !mBeatJitter;
            }
            lock (mLayerChangeLock)
            {
                if (mJitterMode == eJitterMode.Always_On)
                {
                    for (int i = 0; i < mJitterValues.Length; i++)
                    {
                        // Offsets fall in [0, 0.1) times mJitterAmount; On_Beat below uses half
                        // that range scaled by the smoothed beat, so it stays still when the beat
                        // value is zero.
                        mJitterValues[i] = (float)(mRandom.NextDouble() / 10.0) * mJitterAmount;
                    }
                }
                else if (mJitterMode == eJitterMode.Alternate_Beats)
                {
                    if (mBeatJitter)
                    {
                        for (int i = 0; i < mJitterValues.Length; i++)
                        {
                            mJitterValues[i] = (float)(mRandom.NextDouble() / 10.0) * mJitterAmount;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < mJitterValues.Length; i++)
                        {
                            mJitterValues[i] = 0;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < mJitterValues.Length; i++)
                    {
                        mJitterValues[i] = (float)((mRandom.NextDouble() / 20.0) * mAudio.BeatProcessor.SmoothedBeatValue) * mJitterAmount;
                    }
                }
            }
        }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            Gl.glLoadIdentity();
            glSetDefaultOrtho();
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            // Each layer is drawn with colour mAlpha under additive blending; the default 10
            // layers at 0.1 have weights adding to 1.
            Gl.glColor4f(mAlpha, mAlpha, mAlpha, 1.0f);
            mRenderer.glBindSceneTexture(mChild.Target);
            Gl.glBegin(Gl.GL_QUADS);
            lock (mLayerChangeLock)
            {
                for (int i = 0; i < mNumberOfLayers; i++)
                {
                    Gl.glTexCoord2f(0, 0);
                    // Offsets are subtracted on the low edges and added on the high ones, so every
                    // corner moves outward from the 0 to 1 square.
                    Gl.glVertex2f(-mJitterValues[i * 8], -mJitterValues[i * 8 + 1]);
                    Gl.glTexCoord2f(0, 1);
                    Gl.glVertex2f(-mJitterValues[i * 8 + 2], 1 + mJitterValues[i * 8 + 3]);
                    Gl.glTexCoord2f(1, 1);
                    Gl.glVertex2f(1 + mJitterValues[i * 8 + 4], 1 + mJitterValues[i * 8 + 5]);
                    Gl.glTexCoord2f(1, 0);
                    Gl.glVertex2f(1 + mJitterValues[i * 8 + 6], -mJitterValues[i * 8 + 7]);
                }
            }
            Gl.glEnd();
            glSetDefaultPerspective();
            // Puts back the usual alpha blend and the perspective projection for what draws next.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        [ExposedProperty("Jitter mode")]
        public eJitterMode JitterMode
        {
            get { return mJitterMode; }
            set { mJitterMode = value; }
        }

        /// <summary>
        /// The limits attributes are not enforced by the setter.
        /// </summary>
        [FloatLimits(Min = 0, Max = 5), Trackbar(0.1f), ExposedProperty("Jitter amount")]
        public float JitterAmount
        {
            get
            {
                return mJitterAmount;
            }
            set
            {
                mJitterAmount = value;
            }
        }

        [ExposedProperty("Number of layers", "The number of jittered layers"), IntLimits(Min = 1, Max = 30)]
        public int Layers
        {
            get
            {
                return mNumberOfLayers;
            }
            set
            {
                lock (mLayerChangeLock)
                {
                    mNumberOfLayers = value;
                    // Count and array change together under the lock, keeping the draw loop's i*8
                    // indexing inside the array.
                    mJitterValues = new float[value * 8];
                }
            }
        }

        [FloatLimits(Min = 0, Max = 1), Trackbar(0.05f), ExposedProperty("Layer alpha", "The alpha value of each layer")]
        public float Alpha
        {
            get
            {
                return mAlpha;
            }
            set
            {
                mAlpha = value;
            }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mJitterMode.ToString());
            iBuilder.AppendInt(mNumberOfLayers);
            iBuilder.AppendFloat(mJitterAmount);
            iBuilder.AppendFloat(mAlpha);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mJitterMode = (eJitterMode) Enum.Parse(typeof(eJitterMode), iLogItem.ReadString());
            // Goes through the Layers setter so the offset array matches the logged count; the
            // order matches BuildLogItem, with the mode stored by name.
            Layers = iLogItem.ReadInt();
            mJitterAmount = iLogItem.ReadFloat();
            mAlpha = iLogItem.ReadFloat();
        }

        public override Set<SceneRef> RequiredTexScenes
        {
            // The draw binds the child's texture, so the scenes needed as textures are its
            // descendants.
            get { return Descendants; }
        }
    }
}
