/*
 * Blender preset fixed to additive mode; the constructor picks Additive and the override
 * re-exposes Blend with only a getter.
 */
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Scenes.Composition
{
    [SceneInfo("Prisarel", "Additive Blend", 1.0f)]
    class AdditiveBlend : BlendScenes
    {
        public AdditiveBlend()
        {
            Blend = eBlendType.Additive;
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
