/*
 * Declares an abstract colour-filter base that re-exposes four inherited properties to the
 * interface under display labels, and three concrete filters. The three differ only in the preset
 * each assigns in its constructor.
 */
using Tao.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;
using System.Drawing;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Derived Base", 0.0f, false)]
    abstract class DBase : ColourFilter
    {
        /* Attributes */

        // Interface Overrides
        [ExposedProperty("Preset")]
        public override ePresets Preset
        {
            // Only the getter is overridden, so assignments still go through the inherited setter.
            get { return base.Preset; }
        }
        [ExposedProperty("Auto hue", "When set, the hue is automatically varied")]
        public override bool AutoHue
        {
            get { return base.AutoHue; }
        }
        [ExposedProperty("Colour mode")]
        public override eFilterMode FilterMode
        {
            get { return base.FilterMode; }
        }
        [ExposedProperty("Colour")]
        public override Color Tint
        {
            get { return base.Tint; }
        }

        /* Public Functions */
        public override void RandomSetup()
        {
        }
    }

    [SceneInfo("Prisarel", "Negative", 0.1f)]
    class DNegative : DBase
    {
        /// <summary>
        /// The preset is fixed at construction, and the empty RandomSetup override leaves it
        /// unchanged.
        /// </summary>
        public DNegative()
        {
            Preset = ColourFilter.ePresets.Negative;
        }
    }

    [SceneInfo("Prisarel", "Colour Wheel", 0.1f)]
    class DWheel : DBase
    {
        public DWheel()
        {
            Preset = ColourFilter.ePresets.Colour_Wheel;
        }
    }

    [SceneInfo("Prisarel", "Inverse Colour Wheel", 0.1f)]
    class DInvWheel : DBase
    {
        public DInvWheel()
        {
            Preset = ColourFilter.ePresets.Colour_Wheel_Inv;
        }
    }
}
