/*
 * A selectable control that maps a value from 0 to 255 onto the width of its content rectangle,
 * which is the client area less Margins. The owner's implementer paints the background, and a
 * SimpleLineTracker draws a vertical line at the value's position. Mouse presses and drags turn an
 * x position back into a value, and the arrow keys step it by one. Each change goes through the
 * Value setter, which clamps the value, repaints and raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VisualHint.SmartPropertyGrid;

namespace PrisaZo.Gui
{
    /// <summary>
    /// A horizontal bar from 0 to 255 whose background is painted by its owner's DrawContent and
    /// whose value is marked by a tracker line; clicking, dragging or the arrow keys set the value.
    /// </summary>
    class CustomTrackBar : Control
    {
        private const int MAXIMUM = 255;
        private readonly IColorComponentDrawingImplementer mImplementer;
        private readonly IColorComponentTracker mTracker = new SimpleLineTracker();
        private int mValue;

        public event EventHandler ValueChanged;

        public CustomTrackBar(IColorComponentDrawingImplementer iImplementer)
        {
            mImplementer = iImplementer;
            // Double buffering draws each repaint off screen first, so dragging repaints without
            // flicker.
            DoubleBuffered = true;
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// The space left around the painted content.
        /// </summary>
        public Win32Calls.RECT Margins { get; set; }

        public int Value
        {
            get { return mValue; }
            set
            {
                // Out-of-range values are clamped rather than rejected, so a drag past either end
                // gives 0 or 255. An unchanged result returns early and raises no event.
                int lValue = Math.Max(0, Math.Min(MAXIMUM, value));
                if (lValue == mValue)
                    return;
                mValue = lValue;
                Invalidate();
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        private Rectangle ContentRectangle
        {
            get
            {
                return Rectangle.FromLTRB(Margins.Left, Margins.Top, ClientSize.Width - Margins.Right, ClientSize.Height - Margins.Bottom);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle lContent = ContentRectangle;
            if (lContent.Width <= 0 || lContent.Height <= 0)
                return;
            mImplementer.DrawContent(this, e.Graphics, lContent);
            // Maps 0..255 onto the content's first to last pixel column. With a content width of
            // 256 and value 128, x is Left + round(128 / 255 * 255) = Left + 128.
            int lX = lContent.Left + (int)Math.Round((double)mValue / MAXIMUM * (lContent.Width - 1));
            mTracker.Draw(e.Graphics, mValue, new Point(lX, lContent.Top), new Point(lX, lContent.Bottom), ClientRectangle);
        }

        private void SetFromX(int iX)
        {
            Rectangle lContent = ContentRectangle;
            // This is the inverse of the mapping in OnPaint. A width of 1 or less would divide by
            // zero, so the click is ignored.
            if (lContent.Width > 1)
                Value = (int)Math.Round((double)(iX - lContent.Left) / (lContent.Width - 1) * MAXIMUM);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Taking focus on a click lets the arrow keys act on this bar afterwards.
            Focus();
            if (e.Button == MouseButtons.Left)
                SetFromX(e.X);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                SetFromX(e.X);
            base.OnMouseMove(e);
        }

        protected override bool IsInputKey(Keys iKeyData)
        {
            // Without this, the arrow keys would move focus between controls and never reach
            // OnKeyDown.
            return iKeyData == Keys.Left || iKeyData == Keys.Right || base.IsInputKey(iKeyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
                Value = mValue - 1;
            else if (e.KeyCode == Keys.Right)
                Value = mValue + 1;
            base.OnKeyDown(e);
        }
    }
}
