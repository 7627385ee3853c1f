/*
 * Flow-diagram pin for a scene reference. It is fixed in place and size, can be linked both in and
 * out, and has no label editing. Its look depends on the type of the reference.
 */
using PrisaZo.Scenes;
using Lassalle.Flow;
using System.Drawing;


namespace PrisaZo.Gui
{
    class ScenePin : DrawablePin
    {
        private SceneRef mRef;

        public ScenePin(AddFlow iFlow, DrawableNode iParent, SceneRef iRef)
            : base(iFlow, iParent, iRef)
        {
            mRef = iRef;

            this.Gradient = false;
            this.XMoveable = false;
            this.YMoveable = false;
            this.XSizeable = false;
            this.YSizeable = false;
            this.InLinkable = true;
            this.OutLinkable = true;
            this.Logical = false;
            this.LabelEdit = false;

            Shape.Style = (ShapeStyle)31;

            // Texture references get an opaque fill; any other reference is drawn transparent with
            // a different fill colour.
            if (iRef is TextureRef)
            {
                this.Transparent = false;
                this.FillColor = Color.FromArgb(75, 75, 250);
            }
            else
            {
                this.Transparent = true;
                this.FillColor = Color.FromArgb(10, 220, 10);
            }
        }
    }
}
