/*
 * Abstract base for drawables listed under the Controllers scene category.
 */
using PrisaZo.Controller;
using PrisaZo.Controller.New;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Controllers
{
	[SceneInfo("Controllers", "Automated controls", 0f)]
	abstract class AController: ADrawable
	{
		protected AController()
		{
		}
	}
}
