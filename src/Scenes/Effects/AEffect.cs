using Tao.OpenGl;

using PrisaZo.Scenes.Attributes;
using PrisaZo.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Scenes.Effects
{
    /// <summary>
    /// An abstract class for effects scenes
    /// </summary>
    [SceneInfo("Prisarel", "Effects", 0)]    
    public abstract class AEffect : AParentScene
    {
    }
}
