/*
 * Sets up a diagram node that shows a texture as an image with no text: it accepts incoming links
 * but no outgoing ones, cannot be resized or label-edited, and shows its name as a tooltip.
 */
using Lassalle.Flow;
using System.Drawing;
using PrisaZo.Media;

namespace PrisaZo.Gui
{
    class TextureNode : DrawableNode
    {
        public TextureNode(AddFlow iAddFlow, int iImageIndex, string iName, ATexture iWrapped, float iX, float iY) : base(iAddFlow, iName, iWrapped, iX, iY)
        {
            Shape.Style = (ShapeStyle)31;
            FillColor = System.Drawing.Color.Blue;
            Gradient =  true;
            InLinkable = true;
            OutLinkable = false;
            Logical = false;
            Gradient = true;
            XSizeable = false;
            LabelEdit = false;
            YSizeable = false;
            FillColor = System.Drawing.Color.White;
            Shape.Style = (ShapeStyle)31;
            Tooltip = iName;
            ImageIndex = iImageIndex;
            Text = "";
            // Two pixels of margin per side: a 64×64 image gives a 68×68 node with the image at
            // (2,2).
            Size = new SizeF(AddFlow.Images[iImageIndex].Image.Width + 4, AddFlow.Images[iImageIndex].Image.Height + 4);
            ImagePosition = (ImagePosition)10;
            ImageLocation = new PointF(2,2);
        }

        /// <summary>
        /// A solid 2-wide outline marks a node on the active path; otherwise it is dashed and 1
        /// wide.
        /// </summary>
        protected override void SetActivePath(bool iOnPath)
        {
            if (iOnPath)
            {
                DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                DrawWidth = 2;
            }
            else
            {
                DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                DrawWidth = 1;
            }
        }
    }
}
