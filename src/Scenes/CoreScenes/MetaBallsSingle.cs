/*
 * Registers the metaballs scene under its scene info with no added behaviour.
 */
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.CoreScenes
{
	[SceneInfo("Prisarel", "Metaballs", 1.0f, true)]
	class MetaBallsSingle : MetaBalls
	{
		public MetaBallsSingle() { }
	}
}
