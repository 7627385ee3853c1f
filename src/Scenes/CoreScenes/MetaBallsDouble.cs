/*
 * Extends the metaball scene to draw a second isosurface of the same spheres at a threshold 0.5
 * higher, in its own inner colour. Both surfaces go into one triangle batch. The inner hue can
 * advance on each update, driven by audio volume and beat. The inner auto-hue flag and colour are
 * logged after the base class fields and read back in the same order.
 */
using Tao.OpenGl;
using PrisaZo.Scenes.BaseComponents;
using System.Windows.Forms;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("Prisarel", "Metaballs double", 1.0f)]
    class MetaBallsDouble : MetaBalls
    {
        #region Members

        protected Colour mColourInner;
        protected bool mAutoHueInner;

        #endregion

        #region Public methods
        public MetaBallsDouble()
        {
            // By default only the inner colour cycles its hue.
            mColourInner = Colour.fromHLSa(0f, 0.5f, 1f, mAlpha);
            mColour = Colour.fromHLSa(0f, 0.2f, 0f, mAlpha);
            AutoHue = false;
            AutoHueInner = true;
        }


        public override void RandomSetup()
        {
            RandomiseRotationAxis();
            mColour = Colour.fromHLSa((float)mRandom.NextDouble() * 360, 0.2f, 1f, mAlpha * 0.5f);
            mColourInner = Colour.fromHLSa((float)mRandom.NextDouble() * 360, 0.5f, 1f, mAlpha);
            // Outer auto hue comes out on one time in two, inner auto hue three times in four.
            AutoHue = (mRandom.Next(2) == 0);
            AutoHueInner = !(mRandom.Next(4) == 0);
        }
        #endregion

        #region Private methods

        protected override void glUpdateState(float iElapsedTime)
        {
            base.glUpdateState(iElapsedTime);
            float lValue = mAudio.BufferVolume  * mAudio.BeatProcessor.SmoothedBeatValue * iElapsedTime;
            if (mAutoHueInner)
            {
                // Hue advances at least 1 degree per update plus a third of the audio term and
                // wraps at 360; e.g. hue 359 with lValue 0.3 gives (359 + 1 + 0.1) % 360 = 0.1.
                mColourInner.Hue = (mColourInner.Hue + 1f + lValue/3.0f) % 360f;
            }
        }

        #endregion

        #region Private Methods

        internal override void glDrawBalls(MetaBallUtils.MetaSphere[] iSpheres)
        {
            mColour.glSetColor();
            Gl.glBegin(Gl.GL_TRIANGLES);
            for (int i = 0; i < mCells.Length; i++)
            {
                MetaBallUtils.glTriangulateCell(mCells[i], iSpheres, mThreshold, false);
            }

            // Both passes stay inside one GL_TRIANGLES block; only the current colour changes
            // between them.
            mColourInner.glSetColor();
            for (int i = 0; i < mCells.Length; i++)
            {
                MetaBallUtils.glTriangulateCell(mCells[i], iSpheres, mThreshold + 0.5f, false);
            }

            Gl.glEnd();
         }

        #endregion

        #region Public properties

        [ExposedProperty("Auto hue (inner)", "Whether the color is automatically varied")]
        public bool AutoHueInner
        {
            get { return mAutoHueInner; }
            set { mAutoHueInner = value; }
        }

        [ExposedProperty("Colour (inner)")]
        public System.Drawing.Color ColourInside
        {
            get
            {
                // Reports opaque alpha whatever the stored alpha is; the setter reapplies mAlpha,
                // so editing the colour never changes transparency.
                return System.Drawing.Color.FromArgb(255, (int)(mColourInner.Red * 255), (int)(mColourInner.Green * 255), (int)(mColourInner.Blue * 255));
            }
            set
            {
                mColourInner.SetFromColor(value);
                mColourInner.Alpha = mAlpha;
            }
        }

        #endregion

        #region Logging / Serialisation

        

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(mAutoHueInner);
            iBuilder.AppendColour(mColourInner);
        }
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            mAutoHueInner = iLogItem.ReadBool();
            mColourInner = iLogItem.ReadColour();
        }

        #endregion
    }
}
