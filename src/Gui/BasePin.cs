/*
 * Shows a fixed diagram pin for the graph's root on an AddFlow control: it cannot be moved,
 * resized or relabelled, and starts out dashed and semi-transparent red. The pin subscribes to the
 * graph's active-state event. Each change is passed to SetActivePath through the control's
 * BeginInvoke, which swaps between the dashed idle style and a solid, thicker, more opaque style.
 */
using Lassalle.Flow;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PrisaZo.Scenes;
using System.Drawing;

namespace PrisaZo.Gui
{
    /// <summary>
    /// There can only be one BasePin in a graph, it points at the root, and is
    /// never updated/re-aimed
    /// </summary>
    class BasePin: DrawablePin
    {
        public BasePin(AddFlow iFlow, Graph iGraph) : base(iFlow, null, iGraph.Root)
        {
            // Styling comes before the subscription, so the pin already has its idle look when the
            // first state change arrives.
            DoLayout();
            iGraph.ActiveStateChange += new ADrawable.StateChange(iGraph_ActiveStateChange);
        }

        void iGraph_ActiveStateChange(ADrawable iSender, bool iValue)
        {
            // BeginInvoke queues the restyle on the thread that owns the AddFlow control,
            // whichever thread raises the event, and returns without waiting for it.
            AddFlow.BeginInvoke(new SetActivePathDelegate(SetActivePath), iValue);
        }

        public SceneRef RootRef
        {
            get
            {
                return mUnderlyingPin;
            }
        }
        delegate void SetActivePathDelegate(bool iOnPath);

        private void DoLayout()
        {
            XMoveable = false;
            YMoveable = false;
            DashStyle = DashStyle.Dash;
            DrawWidth = 1;
            FillColor = System.Drawing.Color.FromArgb(180, 255, 0, 0);
            GradientColor = System.Drawing.Color.FromArgb(140, 255, 30, 30);
            Text = "Output";
            Size = new System.Drawing.SizeF(50,50);
            Rect = new System.Drawing.RectangleF(20,20,50,50);
            Shape.Style = ShapeStyle.Image;
            Shape.Orientation = ShapeOrientation.Up;
            LabelEdit = false;
            Gradient = true;
            XSizeable = false;
            YSizeable = false;
        }

        /// <summary>
        /// For example, true gives solid width 2 with fill alpha 210, up from 180.
        /// </summary>
        private void SetActivePath(bool iOnPath)
        {
            if (iOnPath)
            {
                DashStyle = DashStyle.Solid;
                DrawWidth = 2;
                FillColor = System.Drawing.Color.FromArgb(210, 255, 0, 0);
                GradientColor = System.Drawing.Color.FromArgb(170, 255, 30, 30);
            }
            else
            {
                // These values match DoLayout, so clearing the state restores the pin's initial
                // look.
                DashStyle = DashStyle.Dash;
                DrawWidth = 1;
                FillColor = System.Drawing.Color.FromArgb(180, 255, 0, 0);
                GradientColor = System.Drawing.Color.FromArgb(140, 255, 30, 30);
            }
        }
    }
}
