using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.CoreScenes
{
    /// <summary>
    /// Base class for the core scenes.
    /// </summary>
    [SceneInfo("Prisarel", "Scenes", 0)]    
    abstract class ACoreScene : AComponent
    {
        
    }
}
