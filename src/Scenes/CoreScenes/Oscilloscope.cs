/*
 * Blurred scene that draws an oscilloscope wave through an inner BOscilloscope. Each frame the
 * inner scene is drawn as the items to blur. Every exposed property reads and writes the inner
 * instance directly, so the property grid, logging and drawing all share one set of values. The
 * log stores IncreaseWidthOnBeat, AmplitudeScaler and BaseLineWidth in that order, and FromLogItem
 * must read them in the same order. Disposal releases the inner oscilloscope.
 */
using PrisaZo.Scenes.BaseComponents;
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
    [SceneInfo("Prisarel", "Oscilloscope", 1.5f)]
    class Oscilloscope : ABlurryScene
    {
        BOscilloscope mBaseOsc = new BOscilloscope();

        protected override void glUpdateState(float iElapsedTime)
        {
            // The quad in mVertexPositions runs from 0.008 to 0.992 on both axes, an inset of
            // 0.008 on every side. It is rebuilt on every update, so any other change to it lasts
            // only until the next frame.
            mVertexPositions = new float[] { 0.008f, 0.008f,
                                             0.008f, 0.992f,
                                             0.992f, 0.992f,
                                             0.992f, 0.008f
                    };
        }

        protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
        {
            mBaseOsc.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);
        }
        
        [ExposedProperty("Amplitude factor", "Controls the vertical displacement of the wave")]
        public float AmplitudeScaler
        {
            get { return mBaseOsc.AmplitudeScaler; }
            set { mBaseOsc.AmplitudeScaler = value; }
        }

        [ExposedProperty("Vary width", "Whether the lines gets thicker on each beat")]
        public bool IncreaseWidthOnBeat
        {
            get { return mBaseOsc.IncreaseWidthOnBeat; }
            set { mBaseOsc.IncreaseWidthOnBeat = value; }
        }

        /// <summary>
        /// Limited to 0.1 to 10, with the trackbar moving in steps of 0.1.
        /// </summary>
        [FloatLimits(Min = 0.1f, Max = 10)]
        [Trackbar(0.1f)]
        [ExposedProperty("Line width", "The default line width")]
        public float BaseLineWidth
        {
            get { return mBaseOsc.BaseLineWidth; }
            set { mBaseOsc.BaseLineWidth = value; }
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendBool(IncreaseWidthOnBeat);
            iBuilder.AppendFloat(AmplitudeScaler);
            iBuilder.AppendFloat(BaseLineWidth);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // Reads in the same order BuildLogItem writes; changing one order without the other
            // shifts every value.
            IncreaseWidthOnBeat = iLogItem.ReadBool();
            AmplitudeScaler = iLogItem.ReadFloat();
            BaseLineWidth = iLogItem.ReadFloat();
        }

        protected override void DisposeActions(bool iDisposing)
        {
            // The inner oscilloscope is disposed whatever the value of iDisposing.
            mBaseOsc.Dispose();
        }
    }
}
