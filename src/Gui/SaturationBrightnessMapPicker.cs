/*
 * Shows a bitmap of every saturation and brightness for the current hue and lets the user pick one
 * with the mouse. The state is held as hue, saturation, brightness and alpha. The Color getter
 * converts back to RGB on each read, while the setter converts in through ColorUtils.RgbToHsb. A
 * change of hue or colour drops the cached bitmap so that the next paint rebuilds it. A pick only
 * moves the ring marker and raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PrisaZo.Gui
{
    /// <summary>
    /// A square of one hue: saturation grows from left to right and brightness from bottom to top.
    /// Clicking or dragging picks the colour under the cursor.
    /// </summary>
    class SaturationBrightnessMapPicker : Control
    {
        private double mHue;
        private double mSaturation;
        private double mBrightness;
        /// <summary>
        /// Carried from the Color setter to the getter; the map itself is drawn opaque.
        /// </summary>
        private int mAlpha = 255;
        private Bitmap mMap;

        public event EventHandler ValueChanged;

        public SaturationBrightnessMapPicker()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// The hue in degrees; setting it keeps the saturation and brightness.
        /// </summary>
        public double Hue
        {
            get { return mHue; }
            set
            {
                mHue = value;
                InvalidateMap();
            }
        }

        /// <summary>
        /// A grey keeps the hue the map already had.
        /// </summary>
        public Color Color
        {
            get { return HsbToRgb(mAlpha, mHue, mSaturation, mBrightness); }
            set
            {
                double lHue;
                ColorUtils.RgbToHsb(value, out lHue, out mSaturation, out mBrightness);
                // A grey has saturation 0, and RgbToHsb gives it hue 0, so taking that hue would
                // switch the map to hue 0.
                if (mSaturation > 0)
                    mHue = lHue;
                mAlpha = value.A;
                InvalidateMap();
            }
        }

        /// <summary>
        /// Back to black with hue 0, so that the next colour set takes its own hue.
        /// </summary>
        public void ResetColor()
        {
            mHue = mSaturation = mBrightness = 0;
            InvalidateMap();
        }

        private void InvalidateMap()
        {
            if (mMap != null)
            {
                mMap.Dispose();
                mMap = null;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int lWidth = ClientSize.Width, lHeight = ClientSize.Height;
            // The pixel maths divides by width - 1 and height - 1, so a control of one pixel or
            // less paints nothing.
            if (lWidth <= 1 || lHeight <= 1)
                return;
            // The bitmap is rebuilt only after an invalidation or a resize. The top-left pixel is
            // white (saturation 0, brightness 1), and the bottom row is black.
            if (mMap == null || mMap.Width != lWidth || mMap.Height != lHeight)
            {
                mMap = new Bitmap(lWidth, lHeight, PixelFormat.Format32bppArgb);
                for (int y = 0; y < lHeight; y++)
                    for (int x = 0; x < lWidth; x++)
                        mMap.SetPixel(x, y, HsbToRgb(255, mHue, (double)x / (lWidth - 1), 1 - (double)y / (lHeight - 1)));
            }
            e.Graphics.DrawImageUnscaled(mMap, 0, 0);
            int lX = (int)Math.Round(mSaturation * (lWidth - 1));
            int lY = (int)Math.Round((1 - mBrightness) * (lHeight - 1));
            // The ring is black over bright colours and white over dark ones, so it stays visible.
            using (Pen lPen = new Pen(mBrightness > 0.5 ? Color.Black : Color.White))
                e.Graphics.DrawEllipse(lPen, lX - 4, lY - 4, 8, 8);
        }

        private void SetFromPoint(Point iPoint)
        {
            int lWidth = ClientSize.Width, lHeight = ClientSize.Height;
            if (lWidth <= 1 || lHeight <= 1)
                return;
            // Clamped, so dragging outside the control pins the pick to the nearest edge. The hue
            // is left as it is.
            mSaturation = Math.Max(0, Math.Min(1, (double)iPoint.X / (lWidth - 1)));
            mBrightness = Math.Max(0, Math.Min(1, 1 - (double)iPoint.Y / (lHeight - 1)));
            Invalidate();
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (e.Button == MouseButtons.Left)
                SetFromPoint(e.Location);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                SetFromPoint(e.Location);
            base.OnMouseMove(e);
        }

        private static Color HsbToRgb(int iAlpha, double iHue, double iSaturation, double iBrightness)
        {
            double lChroma = iBrightness * iSaturation;
            // Folds any hue, negative ones included, into 0..360 and divides it into six 60-degree
            // sectors. For example, -30 becomes 330, which is sector 5.5.
            double lSector = ((iHue % 360) + 360) % 360 / 60;
            // For hue 200 at full saturation and brightness: the sector is 3.33 and the chroma is
            // 1, so lX = 1 * (1 - |1.33 - 1|) ≈ 0.67. Case 3 then gives G ≈ 0.67 and B = 1, which
            // is RGB (0, 170, 255).
            double lX = lChroma * (1 - Math.Abs(lSector % 2 - 1));
            double lR = 0, lG = 0, lB = 0;
            switch ((int)lSector)
            {
                case 0: lR = lChroma; lG = lX; break;
                case 1: lR = lX; lG = lChroma; break;
                case 2: lG = lChroma; lB = lX; break;
                case 3: lG = lX; lB = lChroma; break;
                case 4: lR = lX; lB = lChroma; break;
                default: lR = lChroma; lB = lX; break;
            }
            // lM lifts all three channels so that the largest of them equals the brightness.
            double lM = iBrightness - lChroma;
            return Color.FromArgb(iAlpha, (int)Math.Round((lR + lM) * 255), (int)Math.Round((lG + lM) * 255), (int)Math.Round((lB + lM) * 255));
        }
    }
}
