/*
 * Horizontal strip filter variants. DBaseH is abstract: it empties RandomSetup and overrides the
 * preset, auto hue, colour mode and tint getters only to attach exposed-property names to them.
 * Each concrete scene below does nothing except set a preset in its constructor (negative, colour
 * wheel or inverse colour wheel), so how a preset affects drawing is decided in the base filter.
 */
using PrisaZo.Scenes.Attributes;
using System.Drawing;

namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Derived Base", 0, false)]
    abstract class DBaseH : HorizontalStripFilter
    {
        public override void RandomSetup() { }

        [ExposedProperty("Preset", "")]
        public override ePresets Preset
        {
            get
            {
                return base.Preset;
            }
        }

        [ExposedProperty("Auto hue", "When set, the hue is automatically varied")]
        public override bool AutoHue
        {
            get
            {
                return base.AutoHue;
            }
        }

        [ExposedProperty("Colour mode", "")]
        public override eFilterMode FilterMode
        {
            get
            {
                return base.FilterMode;
            }
        }

        [ExposedProperty("Colour")]
        public override Color Tint
        {
            get
            {
                return base.Tint;
            }
        }
    }

    [SceneInfo("Prisarel", "Negative", 0.1f)]
    class DNegativeH : DBaseH
    {
        public DNegativeH()
        {
            // The preset is set at construction, so a new instance starts from it.
            Preset = ePresets.Negative;
        }
    }

    [SceneInfo("Prisarel", "Colour Wheel", 0.1f)]
    class DWheelH : DBaseH
    {
        public DWheelH()
        {
            Preset = ePresets.Colour_Wheel;
        }
    }

    [SceneInfo("Prisarel", "Inverse Colour Wheel", 0.1f)]
    class DInvWheelH : DBaseH
    {
        public DInvWheelH()
        {
            Preset = ePresets.Colour_Wheel_Inv;
        }
    }
}
