/*
 * Abstract drawable base carrying the SceneInfo attribute for the Components group.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Scenes
{
	[SceneInfo("Prisarel", "Components", 0f, true)]
	public abstract class AComponent : ADrawable
	{
        protected AComponent()
        {
        }
	}
}
