using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using System;
using Tao.OpenGl;

namespace PrisaZo.Scenes.Media
{
	/// <summary>
	/// Grouping component for all effects that need media resources. Each
	/// media parent has only one live video service to limit the number of camera
	/// usages, and only one media loader for each component
	/// </summary>
	[SceneInfo("Prisarel", "Media", 0f)]
	abstract class AMediaParent : AComponent
	{
		/// <summary>
		/// The child scene to use for sourcing live video data
		/// </summary>
		protected TextureRef mChild;

		/// <summary>
		/// All of the immediate descendents of this component
		/// </summary>
		protected Set<SceneRef> mDescendants = new Set<SceneRef>();

		/// <summary>
		/// Constructs this node with default values
		/// </summary>
		public AMediaParent()
		{
			mChild = new TextureRef(this);
			mDescendants.Add(mChild);
		}

		/// <summary>
		/// Gets the child texture reference
		/// </summary>
		[ExposedProperty("Child", "")]
		public virtual TextureRef Child
		{
			get
			{
				return mChild;
			}
		}

		/// <summary>
		/// Override, returns all decendants
		/// </summary>
		public override Set<SceneRef> Descendants
		{
			get { return mDescendants; }
		}
		
		/// <summary>
		/// Override, occurs on the same conditions as a generators, i.e. when
		/// it is visible to the camera, and adds all descendants to the list
		/// of required scenes
		/// </summary>
		public override Set<SceneRef> RequiredTexScenes
		{
			get
			{
				return mDescendants;
			}
		}

		/// <summary>
		/// Overridden. Failure is set when any child/descendant fails
		/// </summary>
		public override bool IsReady
		{
			get
			{
				// The parent is not ready until a target is set and that target reports ready.
				if (mChild.Target == null)
				{
					Console.WriteLine("DOH");
					return false;
				}
				Console.WriteLine(mChild.Target.IsReady);
				return mChild.Target.IsReady;
			}
		}

		public override void BuildLogItem(LogLineBuilder iBuilder)
		{
			base.BuildLogItem(iBuilder);
			// Writes "SET" followed by a uid, or a marker for no target, which ReadDrawable reads
			// back in the same order.
			iBuilder.AppendScene(mChild.Target);
		}

		public override void FromLogItem(LogLine iLogItem)
		{
			base.FromLogItem(iLogItem);
			// Sets the child to null when the log line holds no drawable.
			mChild.SetTarget(iLogItem.ReadDrawable());
		}
	}
}
