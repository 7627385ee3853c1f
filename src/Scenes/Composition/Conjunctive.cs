using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Composition
{
    /// <summary>
    /// Blender preset fixed to conjunctive mode, where scene 2 is multiplied into scene 1 and the
    /// result is scaled by scene 2's alpha.
    /// </summary>
    [SceneInfo("Prisarel", "Conjunctive Blend", 1.0f)]
    class Conjunctive : BlendScenes
    {
        public Conjunctive()
        {
            Blend = eBlendType.Conjunctive;
        }

        [ExposedProperty("Blend type", "")]
        public override BlendScenes.eBlendType Blend
        {
            get
            {
                return base.Blend;
            }
        }
    }
}
