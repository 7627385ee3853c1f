/*
 * Stand-in for Lassalle.Flow's AddFlow diagram control, which no package registry serves. It holds
 * only the members the editor calls, written from those calls: nodes and links kept as items with
 * a z-order, painted with the grid, selected and moved with the mouse, and linked by dragging from
 * one node to another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Lassalle.Flow
{
    public enum ShapeStyle { Rectangle = 0, RoundRectangle = 1, Image = 2 }
    public enum ShapeOrientation { Up = 0 }
    /// <summary>
    /// Text placement in a node, given by number: 0 to 2 in the middle, 3 to 5 at the bottom, 6 to 8
    /// at the top, each centred, left and right. The text wraps inside the node less its TextMargin.
    /// </summary>
    public enum Alignment { }
    /// <summary>NodeToText sizes the node to its text on one line.</summary>
    public enum AutoSize { None = 0, NodeToText = 3 }
    /// <summary>AtImageLocation draws the image at ImageLocation inside the node; otherwise it is centred.</summary>
    public enum ImagePosition { AtImageLocation = 10 }
    /// <summary>Without MultipleSelect a click selects one node at a time.</summary>
    public enum MouseAction { MultipleSelect = 1 }
    /// <summary>Without Dots the grid is drawn as lines.</summary>
    public enum GridStyle { Dots = 1 }

    /// <summary>Something drawn on the canvas: a node or a link.</summary>
    public class Item
    {
        internal AddFlow mFlow;
        internal int mSequence;
        private string mText = "";
        private int mZOrder;

        public virtual string Text
        {
            get { return mText; }
            set { mText = value ?? ""; Changed(); }
        }

        public int ZOrder
        {
            get { return mZOrder; }
            set { mZOrder = value; Changed(); }
        }

        internal virtual void Changed()
        {
            if (mFlow != null)
                mFlow.Invalidate();
        }
    }

    public class Shape
    {
        internal Node mOwner;
        private ShapeStyle mStyle = ShapeStyle.Rectangle;

        public ShapeStyle Style
        {
            get { return mStyle; }
            set { mStyle = value; if (mOwner != null) mOwner.Changed(); }
        }

        public ShapeOrientation Orientation { get; set; }
    }

    public class Link : Item
    {
        internal Link(Node iOrg, Node iDst)
        {
            Org = iOrg;
            Dst = iDst;
        }

        internal Node Org { get; private set; }
        internal Node Dst { get; private set; }
        public bool Selectable { get; set; } = true;
    }

    /// <summary>The links that start at one node.</summary>
    public class LinkCollection : IEnumerable
    {
        private readonly Node mOwner;
        internal readonly List<Link> mLinks = new List<Link>();

        internal LinkCollection(Node iOwner) { mOwner = iOwner; }

        public int Count { get { return mLinks.Count; } }
        public Link this[int iIndex] { get { return mLinks[iIndex]; } }

        public Link Add(Node iDst)
        {
            Link lLink = new Link(mOwner, iDst);
            mLinks.Add(lLink);
            if (mOwner.AddFlow != null)
                mOwner.AddFlow.AddItem(lLink);
            return lLink;
        }

        public void Clear()
        {
            foreach (Link lLink in mLinks.ToArray())
                Remove(lLink);
        }

        internal void Remove(Link iLink)
        {
            mLinks.Remove(iLink);
            if (mOwner.AddFlow != null)
                mOwner.AddFlow.RemoveItem(iLink);
        }

        public IEnumerator GetEnumerator() { return mLinks.GetEnumerator(); }
    }

    public class Node : Item
    {
        private PointF mLocation;
        private SizeF mSize = new SizeF(80, 40);
        private Node mParent;
        internal readonly List<Node> mChildren = new List<Node>();
        private AutoSize mAutoSize = AutoSize.None;

        public Node()
        {
            Shape = new Shape { mOwner = this };
            OutLinks = new LinkCollection(this);
            XMoveable = YMoveable = XSizeable = YSizeable = true;
            InLinkable = OutLinkable = true;
            DashStyle = DashStyle.Solid;
            DrawWidth = 1;
            FillColor = Color.White;
            GradientColor = Color.White;
            DrawColor = Color.Black;
            ImageIndex = -1;
        }

        public AddFlow AddFlow { get { return mFlow; } }
        public LinkCollection OutLinks { get; private set; }
        public Shape Shape { get; private set; }

        /// <summary>A child node moves with its parent and is removed with it.</summary>
        public Node Parent
        {
            get { return mParent; }
            set
            {
                if (mParent != null)
                    mParent.mChildren.Remove(this);
                mParent = value;
                if (mParent != null)
                    mParent.mChildren.Add(this);
            }
        }

        /// <summary>Moving a node moves its children by the same offset.</summary>
        public PointF Location
        {
            get { return mLocation; }
            set
            {
                float lDx = value.X - mLocation.X, lDy = value.Y - mLocation.Y;
                mLocation = value;
                foreach (Node lChild in mChildren)
                    lChild.Location = new PointF(lChild.mLocation.X + lDx, lChild.mLocation.Y + lDy);
                Changed();
            }
        }

        public SizeF Size
        {
            get { return mSize; }
            set { mSize = value; Changed(); }
        }

        public RectangleF Rect
        {
            get { return new RectangleF(mLocation, mSize); }
            set { Location = value.Location; Size = value.Size; }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; FitToText(); }
        }

        public AutoSize AutoSize
        {
            get { return mAutoSize; }
            set { mAutoSize = value; FitToText(); }
        }

        public bool XMoveable { get; set; }
        public bool YMoveable { get; set; }
        public bool XSizeable { get; set; }
        public bool YSizeable { get; set; }
        public bool InLinkable { get; set; }
        public bool OutLinkable { get; set; }
        public bool Logical { get; set; }
        public bool LabelEdit { get; set; }
        public bool HighlightChildren { get; set; }
        public bool Gradient { get; set; }
        public bool Transparent { get; set; }
        public DashStyle DashStyle { get; set; }
        public int DrawWidth { get; set; }
        public Color FillColor { get; set; }
        public Color GradientColor { get; set; }
        public Color DrawColor { get; set; }
        public Alignment Alignment { get; set; }
        public Size TextMargin { get; set; }
        public string Tooltip { get; set; }
        public int ImageIndex { get; set; }
        public ImagePosition ImagePosition { get; set; }
        public PointF ImageLocation { get; set; }

        /// <summary>With AutoSize NodeToText the node takes the size of its text on one line.</summary>
        private void FitToText()
        {
            if (mAutoSize != AutoSize.NodeToText)
                return;
            Font lFont = mFlow != null ? mFlow.Font : Control.DefaultFont;
            Size lText = TextRenderer.MeasureText(Text.Length > 0 ? Text : " ", lFont);
            Size = new SizeF(lText.Width + 2 * TextMargin.Width, lText.Height + 2 * TextMargin.Height);
        }
    }

    public class NodeCollection : IEnumerable
    {
        private readonly AddFlow mFlow;
        internal readonly List<Node> mNodes = new List<Node>();

        internal NodeCollection(AddFlow iFlow) { mFlow = iFlow; }

        /// <summary>Adds the node with the canvas's default node properties.</summary>
        public void Add(Node iNode)
        {
            if (mNodes.Contains(iNode))
                return;
            iNode.FillColor = mFlow.DefNodeProp.FillColor;
            iNode.Shape.Style = mFlow.DefNodeProp.Shape.Style;
            mNodes.Add(iNode);
            mFlow.AddItem(iNode);
            foreach (Link lLink in iNode.OutLinks.mLinks)
                mFlow.AddItem(lLink);
        }

        /// <summary>Removes the node with its children and every link to or from them.</summary>
        public void Remove(Node iNode)
        {
            if (!mNodes.Remove(iNode))
                return;
            foreach (Node lChild in iNode.mChildren.ToArray())
                Remove(lChild);
            iNode.OutLinks.Clear();
            foreach (Node lOther in mNodes)
                foreach (Link lLink in lOther.OutLinks.mLinks.ToArray())
                    if (lLink.Dst == iNode)
                        lOther.OutLinks.Remove(lLink);
            mFlow.RemoveItem(iNode);
        }

        public IEnumerator GetEnumerator() { return mNodes.ToArray().GetEnumerator(); }
    }

    public class ItemCollection
    {
        internal readonly List<Item> mItems = new List<Item>();

        public int Count { get { return mItems.Count; } }
    }

    public class SelectedItemCollection : IEnumerable
    {
        private readonly AddFlow mFlow;
        internal readonly List<Item> mItems = new List<Item>();

        internal SelectedItemCollection(AddFlow iFlow) { mFlow = iFlow; }

        public int Count { get { return mItems.Count; } }
        public Item this[int iIndex] { get { return mItems[iIndex]; } }

        public void Clear()
        {
            if (mItems.Count == 0)
                return;
            mItems.Clear();
            mFlow.OnSelectionChanged();
        }

        public IEnumerator GetEnumerator() { return mItems.ToArray().GetEnumerator(); }
    }

    public class ImageItem
    {
        public ImageItem(Image iImage) { Image = iImage; }
        public Image Image { get; private set; }
    }

    public class ImageCollection
    {
        private readonly List<ImageItem> mImages = new List<ImageItem>();

        public ImageItem this[int iIndex] { get { return mImages[iIndex]; } }
        public int Count { get { return mImages.Count; } }

        public void Add(Image iImage) { mImages.Add(new ImageItem(iImage)); }
        public bool Contains(Image iImage) { return IndexOf(iImage) >= 0; }
        public int IndexOf(Image iImage) { return mImages.FindIndex(i => i.Image == iImage); }
    }

    public class Grid
    {
        public bool Draw { get; set; }
        public GridStyle Style { get; set; }
        public Color Color { get; set; } = Color.Silver;
        public Size Size { get; set; } = new Size(10, 10);
    }

    /// <summary>The properties a node takes when it is added to the canvas.</summary>
    public class DefNodeProp
    {
        public Color FillColor { get; set; } = Color.White;
        public Shape Shape { get; private set; } = new Shape();
    }

    /// <summary>Set Cancel to refuse the link that is about to be added.</summary>
    public class CancelState
    {
        public bool Cancel { get; set; }
    }

    public class BeforeAddLinkEventArgs : EventArgs
    {
        public BeforeAddLinkEventArgs(Node iOrg, Node iDst)
        {
            Org = iOrg;
            Dst = iDst;
            Cancel = new CancelState();
        }

        public Node Org { get; private set; }
        public Node Dst { get; private set; }
        public CancelState Cancel { get; private set; }
    }

    public class SelectionChangeArgs : EventArgs
    {
    }

    /// <summary>Nothing raises it here: the editor's handler for it is subscribed by nothing.</summary>
    public class AfterRemoveNodeEventArgs : EventArgs
    {
        public Node Node { get; private set; }
    }
}
