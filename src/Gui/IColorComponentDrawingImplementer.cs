/*
 * Contract for painting a control's content into a given rectangle.
 */
using System.Windows.Forms;
using System.Drawing;

namespace PrisaZo.Gui
{
    interface IColorComponentDrawingImplementer
    {
        void DrawContent(Control sender, Graphics graphics, Rectangle rect);
    }
}
