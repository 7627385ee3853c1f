/*
 * Registers a scene named "Negative". The constructor sets its preset to the negative filter; all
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
    [SceneInfo("Prisarel", "Negative", 0.1f)]
    class DNegativeC : DBaseC
    {
        public DNegativeC() : base()
        {
            Preset = ColourFilter.ePresets.Negative;
        }
    }
}
