using System.Drawing;
using System.Windows.Forms;

namespace PrisaZo.Gui
{
    /// <summary>
    /// The borderless window EntryPoint shows on its own thread while the editor loads; it closes
    /// when the main window is shown.
    /// </summary>
    public class Splash : Form
    {
        public Splash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(400, 250);
            BackColor = Color.White;
        }
    }
}
