/*
 * Contract for drawing a value's marker between two points.
 */
using System.Windows.Forms;
using System.Drawing;

namespace PrisaZo.Gui
{
    interface IColorComponentTracker
    {
        void Draw(Graphics graphics, int value, Point pt1, Point pt2, Rectangle clientRectangle);
    }
}
