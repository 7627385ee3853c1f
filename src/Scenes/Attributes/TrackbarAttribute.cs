/*
 * Trackbar settings attribute that passes one value as all three base arguments.
 */
using VisualHint.SmartPropertyGrid;

namespace PrisaZo.Scenes.Attributes
{
    public class TrackbarAttribute : TrackBarSettingsAttribute
    {
        public TrackbarAttribute(object iStep)
            : base(iStep, iStep, iStep)
        { }
    }
}
