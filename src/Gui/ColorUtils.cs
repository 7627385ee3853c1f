using System;
using System.Drawing;

namespace PrisaZo.Gui
{
    /// <summary>
    /// Colour space conversions for the colour picker.
    /// </summary>
    static class ColorUtils
    {
        /// <summary>
        /// Hue in degrees from 0 up to 360, saturation and brightness from 0 to 1. A grey has hue 0.
        /// </summary>
        public static void RgbToHsb(Color iColor, out double oHue, out double oSaturation, out double oBrightness)
        {
            double lR = iColor.R / 255.0, lG = iColor.G / 255.0, lB = iColor.B / 255.0;
            double lMax = Math.Max(lR, Math.Max(lG, lB));
            double lMin = Math.Min(lR, Math.Min(lG, lB));
            double lDelta = lMax - lMin;

            oBrightness = lMax;
            oSaturation = lMax == 0 ? 0 : lDelta / lMax;
            if (lDelta == 0)
                oHue = 0;
            else if (lMax == lR)
                oHue = 60 * (((lG - lB) / lDelta + 6) % 6);
            else if (lMax == lG)
                oHue = 60 * ((lB - lR) / lDelta + 2);
            else
                oHue = 60 * ((lR - lG) / lDelta + 4);
        }
    }
}
