/*
 * Drives a point-morph component as the content of a blurry scene. It owns one BPointMorph,
 * forwards its exposed properties to it, and hands it the blur pass's draw call. The single child
 * SceneRef created in the constructor is exposed through Descendants. Each state update rebuilds
 * the quad corners just outside the unit square, pushed further out by beat and volume.
 */
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using System.Drawing;
using Tao.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.CoreScenes
{
	[SceneInfo("Prisarel", "Point morph", 1)]
	internal class PointMorph : ABlurryScene
	{
		Set<SceneRef> mChildren;
		BaseComponents.BPointMorph mBaseMorph = new BaseComponents.BPointMorph();
		
		public PointMorph()
		{
			mChildren = new Utils.Set<SceneRef>();

			// Wraps the morph component in a SceneRef owned by this scene, so the morph is
			// reported as this scene's only descendant.
			SceneRef child = new SceneRef(this);
			child.SetTarget(mBaseMorph);
			mChildren.Add(child);
		}

		public override void RandomSetup()
		{
			mBaseMorph.RandomSetup();
		}

		protected override void glUpdateState(float iElapsedTime)
		{
			// Scale factor for the audio-driven growth; e.g. 0.02 s with beat 1 and volume 1 gives
			// 0.0002·0.02 = 0.000004.
			float amount = 0.0002f*iElapsedTime*mAudio.BeatProcessor.SmoothedBeatValue*mAudio.BufferVolume;
			// A fresh array every update, with corners 0.008 plus amount outside the unit square
			// in each direction and in the same corner order as the base layout.
			mVertexPositions = new float[8]
			{
				-0.008f-amount, -0.008f-amount, 
				-0.008f-amount, 1.008f+amount, 
				 1.008f+amount, 1.008f+amount, 
				 1.008f+amount, -0.008f-amount
			};
		}
		
		protected override void glDrawItemsToBlur(int iFrameIndex, float iElapsedTime)
		{
			mBaseMorph.glUpdateAndDrawScene(iFrameIndex, iElapsedTime);
		}

		#region properties

		[ExposedProperty("Rainbow", "Whether the scene is multi-colored")]
		public bool Rainbow {
			get { return mBaseMorph.Rainbow; }
			set { mBaseMorph.Rainbow = value; }
		}
		[ExposedProperty("Auto hue", "Whether the color is automatically varied")]
		public bool AutoHue {
			get { return mBaseMorph.AutoHue; }
			set { mBaseMorph.AutoHue = value; }
		}	
		
		[ExposedProperty("Colour")]
		public Color SceneColor {
			get { return mBaseMorph.SceneColor; }
			set { mBaseMorph.SceneColor = value; }
		}
			
		[ExposedProperty("Rotate factor")]
		[FloatLimits(Min = 0.3f, Max = 2)]
		[Trackbar(0.1f)]
		public float RotateFactor {
			get { return mBaseMorph.RotateFactor; }
			set { mBaseMorph.RotateFactor = value; }
		}
		
		[ExposedProperty("Morph factor")]
		[FloatLimits(Min = 0.3f, Max = 2)]
		[Trackbar(0.1f)]
		public float MorphFactor {
			get { return mBaseMorph.MorphFactor; }
			set { mBaseMorph.MorphFactor = value; }
		}

		[ExposedProperty("Point size")]
		[FloatLimits(Min = 1, Max = 30)]
		[Trackbar(1)]
		public float PointSizeFactor {
			get { return mBaseMorph.PointSizeFactor; }
			set { mBaseMorph.PointSizeFactor = value; }
		}
		
		#endregion
		
		public override void BuildLogItem(Utils.LogLineBuilder iBuilder)
		{
			base.BuildLogItem(iBuilder);
			// Only the three float factors are logged, in point size, morph, rotate order, and
			// FromLogItem reads them back in that same order.
			iBuilder.AppendFloat(mBaseMorph.PointSizeFactor);
			iBuilder.AppendFloat(mBaseMorph.MorphFactor);
			iBuilder.AppendFloat(mBaseMorph.RotateFactor);
		}

		public override void FromLogItem(Utils.LogLine iLogItem)
		{
			base.FromLogItem(iLogItem);
			mBaseMorph.PointSizeFactor = iLogItem.ReadFloat();
			mBaseMorph.MorphFactor = iLogItem.ReadFloat();
			mBaseMorph.RotateFactor = iLogItem.ReadFloat();
		}

		protected override void DisposeActions(bool iDisposing)
		{
			// Disposes the component created in the field initializer.
			mBaseMorph.Dispose();
		}

		public override Set<SceneRef> Descendants {
			get { return mChildren; }
		}
	}
}
