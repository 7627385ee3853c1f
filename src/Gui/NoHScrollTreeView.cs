/*
 * Tree view that ORs one extra window style bit into its creation parameters before the native
 * control is created.
 */
using System.Windows.Forms;

namespace PrisaZo.Gui
{
    class NoHScrollTreeView : TreeView
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                p.Style |= 0x8000;
                return p;
            }
        }
    }
}
