/*
 * Registers a scene named "Colour Wheel". The constructor sets its preset to the colour wheel; all
 * other behaviour comes from the shared DBaseC colour filter.
 */
using PrisaZo.Controller.New;
using PrisaZo.Gui;
using PrisaZo.Utils;
using PrisaZo.Media;
using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Controllers;


namespace PrisaZo.Scenes.Effects.ColourFilters
{
    [SceneInfo("Prisarel", "Colour Wheel", 0.1f)]
    class DWheelC : DBaseC
    {
        public DWheelC() : base()
        {
            Preset = ColourFilter.ePresets.Colour_Wheel;
        }
    }
}
