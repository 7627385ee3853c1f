/*
 * Stand-in for VisualHint's SmartPropertyGrid (see Properties.cs): the grid control, which draws
 * categories and property rows, shows the selected row's comment, and edits a row in place by its
 * feel: a list, a checkbox, a trackbar, or text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    public class PropertyGrid : UserControl, ISupportInitialize
    {
        public enum ToolTipModes { ToolTipsOnLabels = 1 }
        /// <summary>
        /// Nothing in this stub reads ValueNotValidBehaviorMode: Commit always drops a refused
        /// value and shows the old one, whatever mode is set, whereas the library's grid acts on
        /// the chosen mode.
        /// </summary>
        public enum ValueNotValidBehaviorModes { IgnoreAndRestore = 1 }
        public delegate void InPlaceCtrlCreatedEventHandler(object sender, InPlaceCtrlCreatedEventArgs e);
        public event InPlaceCtrlCreatedEventHandler InPlaceCtrlCreated;

        private readonly List<Property> mRoots = new List<Property>();
        private readonly Dictionary<string, PropertyFeel> mFeels = new Dictionary<string, PropertyFeel>();
        private readonly RowsPanel mRows;
        private readonly Label mComments = new Label();
        private readonly ToolTip mToolTip = new ToolTip();
        private Property mSelected;
        private Property mEdited;
        private int mUpdateDepth;

        public PropertyGrid()
        {
            // Only these three feels are registered, so GetRegisteredFeel gives null for any other
            // name; the library's grid registers more built-in feels.
            foreach (string lName in new[] { "list", "checkbox", "trackbar" })
                mFeels[lName] = new PropertyFeel(lName);
            mRows = new RowsPanel(this) { Dock = DockStyle.Fill };
            mComments.Dock = DockStyle.Bottom;
            mComments.BorderStyle = BorderStyle.FixedSingle;
            mComments.Padding = new Padding(3);
            Controls.Add(mRows);
            Controls.Add(mComments);
            LabelColumnWidthRatio = 0.5;
            CommentsHeight = 60;
        }

        public int CommentsHeight { get { return mComments.Height; } set { mComments.Height = value; } }
        public bool CommentsVisibility { get { return mComments.Visible; } set { mComments.Visible = value; } }
        public double LabelColumnWidthRatio { get; set; }
        public ToolTipModes ToolTipMode { get; set; }
        public ValueNotValidBehaviorModes ValueNotValidBehaviorMode { get; set; }
        /// <summary>The in-place editor of the row being edited, or null.</summary>
        public Control InPlaceControl { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }

        public void BeginUpdate() { mUpdateDepth++; }

        public void EndUpdate()
        {
            if (mUpdateDepth > 0)
                mUpdateDepth--;
            if (mUpdateDepth == 0)
                mRows.Relayout();
        }

        public void Clear()
        {
            EndEdit();
            mRoots.Clear();
            mSelected = null;
            mComments.Text = "";
            Changed();
        }

        public PropertyFeel GetRegisteredFeel(string iName)
        {
            PropertyFeel lFeel;
            return mFeels.TryGetValue(iName, out lFeel) ? lFeel : null;
        }

        /// <summary>
        /// The id is ignored here and kept nowhere, unlike the library, where each property keeps
        /// the id it was appended with.
        /// </summary>
        public PropertyEnumerator AppendRootCategory(int iId, string iLabel)
        {
            Property lProperty = new Property(this, null, iLabel, null, "");
            mRoots.Add(lProperty);
            Changed();
            return new PropertyEnumerator(lProperty);
        }

        public PropertyEnumerator AppendSubCategory(PropertyEnumerator iParent, int iId, string iLabel)
        {
            Property lProperty = new Property(this, iParent.Property, iLabel, null, "");
            Changed();
            return new PropertyEnumerator(lProperty);
        }

        public void ExpandProperty(PropertyEnumerator iProperty, bool iExpand)
        {
            iProperty.Property.mExpanded = iExpand;
            Changed();
        }

        public PropertyEnumerator AppendProperty(PropertyEnumerator iParent, int iId, string iLabel, object iTarget,
                                                 string iPropertyName, string iComment, params Attribute[] iAttributes)
        {
            Property lProperty = new Property(this, iParent.Property, iLabel, new PropertyValue(iTarget, iPropertyName), iComment);
            if (iAttributes != null)
                lProperty.mAttributes = iAttributes;
            Changed();
            return new PropertyEnumerator(lProperty);
        }

        private void Changed()
        {
            if (mUpdateDepth == 0)
                mRows.Relayout();
        }

        /// <summary>The rows that are shown: every row whose parents are all expanded.</summary>
        internal List<Property> VisibleRows()
        {
            List<Property> lRows = new List<Property>();
            Stack<Property> lStack = new Stack<Property>();
            for (int i = mRoots.Count - 1; i >= 0; i--)
                lStack.Push(mRoots[i]);
            while (lStack.Count > 0)
            {
                Property lRow = lStack.Pop();
                lRows.Add(lRow);
                if (lRow.mExpanded)
                    for (int i = lRow.mChildren.Count - 1; i >= 0; i--)
                        lStack.Push(lRow.mChildren[i]);
            }
            return lRows;
        }

        internal Property Selected { get { return mSelected; } }

        internal void SelectRow(Property iRow)
        {
            if (mSelected != iRow)
                EndEdit();
            mSelected = iRow;
            mComments.Text = iRow == null ? "" : iRow.mLabel + "\n" + iRow.Comment;
            mRows.Invalidate();
        }

        internal void ShowLabelTip(Property iRow)
        {
            if (ToolTipMode == ToolTipModes.ToolTipsOnLabels)
                mToolTip.SetToolTip(mRows, iRow == null ? null : iRow.mLabel);
        }

        /// <summary>Starts editing a property row by its feel; a checkbox is toggled at once.</summary>
        internal void BeginEdit(Property iRow, Rectangle iValueRect)
        {
            EndEdit();
            if (iRow.Value == null || iRow.Value.ReadOnly)
                return;
            string lFeel = iRow.Feel == null ? "" : iRow.Feel.Name;
            Control lEditor;
            if (lFeel == "checkbox" && iRow.Value.UnderlyingType == typeof(bool))
            {
                Commit(iRow, !(bool)iRow.Value.GetValue());
                return;
            }
            else if (lFeel == "list")
                lEditor = new PropInPlaceList(this, iRow);
            else if (lFeel == "trackbar" && iRow.Value.Validator is PropertyValidatorMinMax)
                lEditor = new PropInPlaceTrackbar(this, iRow);
            else
                lEditor = new PropInPlaceTextbox(this, iRow);
            mEdited = iRow;
            InPlaceControl = lEditor;
            lEditor.Bounds = iValueRect;
            mRows.Controls.Add(lEditor);
            if (InPlaceCtrlCreated != null)
                InPlaceCtrlCreated(this, new InPlaceCtrlCreatedEventArgs(lEditor));
            lEditor.Focus();
        }

        internal void EndEdit()
        {
            Control lEditor = InPlaceControl;
            if (lEditor == null)
                return;
            InPlaceControl = null;
            mEdited = null;
            IInPlaceEditor lInPlace = lEditor as IInPlaceEditor;
            if (lInPlace != null)
                lInPlace.Finish();
            mRows.Controls.Remove(lEditor);
            lEditor.Dispose();
            mRows.Invalidate();
        }

        /// <summary>
        /// Writes a value to the row's property; a value the validator refuses is discarded and the
        /// old one shown again. Says whether the value was written.
        /// </summary>
        internal bool Commit(Property iRow, object iValue)
        {
            bool lWritten;
            try
            {
                lWritten = iValue != null && iRow.Value.SetValue(iValue);
            }
            catch (Exception)
            {
                lWritten = false;
            }
            mRows.Invalidate();
            return lWritten;
        }

        /// <summary>The drawn rows and the in-place editors.</summary>
        private class RowsPanel : ScrollableControl
        {
            private readonly PropertyGrid mGrid;

            public RowsPanel(PropertyGrid iGrid)
            {
                mGrid = iGrid;
                AutoScroll = true;
                DoubleBuffered = true;
                BackColor = SystemColors.Window;
            }

            private int RowHeight { get { return Font.Height + 6; } }
            private int LabelWidth { get { return (int)(ClientSize.Width * mGrid.LabelColumnWidthRatio); } }

            public void Relayout()
            {
                AutoScrollMinSize = new Size(0, mGrid.VisibleRows().Count * RowHeight);
                Invalidate();
            }

            private Rectangle RowRect(int iIndex)
            {
                return new Rectangle(0, iIndex * RowHeight + AutoScrollPosition.Y, ClientSize.Width, RowHeight);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Graphics g = e.Graphics;
                List<Property> lRows = mGrid.VisibleRows();
                using (Font lBold = new Font(Font, FontStyle.Bold))
                using (Pen lLine = new Pen(SystemColors.ControlLight))
                {
                    for (int i = 0; i < lRows.Count; i++)
                    {
                        Property lRow = lRows[i];
                        Rectangle r = RowRect(i);
                        int lIndent = 4 + lRow.Depth * 12;
                        if (lRow.Value == null)
                        {
                            g.FillRectangle(SystemBrushes.Control, r);
                            Rectangle lBox = new Rectangle(lIndent, r.Top + (r.Height - 9) / 2, 8, 8);
                            g.DrawRectangle(SystemPens.ControlDark, lBox);
                            g.DrawLine(SystemPens.ControlText, lBox.Left + 2, lBox.Top + 4, lBox.Right - 2, lBox.Top + 4);
                            if (!lRow.mExpanded)
                                g.DrawLine(SystemPens.ControlText, lBox.Left + 4, lBox.Top + 2, lBox.Left + 4, lBox.Bottom - 2);
                            TextRenderer.DrawText(g, lRow.mLabel, lBold, new Rectangle(lIndent + 12, r.Top, r.Width - lIndent - 12, r.Height),
                                                  SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                            continue;
                        }
                        Rectangle lLabel = new Rectangle(lIndent + 12, r.Top, LabelWidth - lIndent - 12, r.Height);
                        if (lRow == mGrid.Selected)
                            g.FillRectangle(SystemBrushes.Highlight, lLabel);
                        TextRenderer.DrawText(g, lRow.mLabel, Font, lLabel,
                                              lRow == mGrid.Selected ? SystemColors.HighlightText : SystemColors.ControlText,
                                              TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                        PaintValue(g, lRow, new Rectangle(LabelWidth + 2, r.Top, r.Width - LabelWidth - 2, r.Height));
                        g.DrawLine(lLine, 0, r.Bottom - 1, r.Width, r.Bottom - 1);
                        g.DrawLine(lLine, LabelWidth, r.Top, LabelWidth, r.Bottom);
                    }
                }
            }

            private void PaintValue(Graphics g, Property iRow, Rectangle r)
            {
                Color lText = iRow.Value.ReadOnly ? SystemColors.GrayText : SystemColors.WindowText;
                object lValue;
                try { lValue = iRow.Value.GetValue(); }
                catch (Exception) { lValue = null; }
                if (iRow.Look is PropertyCheckboxLook && lValue is bool)
                {
                    ControlPaint.DrawCheckBox(g, r.Left, r.Top + (r.Height - 13) / 2, 13, 13,
                                              ((bool)lValue ? ButtonState.Checked : ButtonState.Normal) | (iRow.Value.ReadOnly ? ButtonState.Inactive : 0));
                    return;
                }
                if (iRow.Look is PropertyAlphaColorLook && lValue is Color)
                {
                    Color c = (Color)lValue;
                    Rectangle lSwatch = new Rectangle(r.Left, r.Top + 3, 20, r.Height - 7);
                    using (Brush lChecker = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.LargeCheckerBoard, Color.Gray, Color.White))
                        g.FillRectangle(lChecker, lSwatch);
                    using (Brush lBrush = new SolidBrush(c))
                        g.FillRectangle(lBrush, lSwatch);
                    g.DrawRectangle(Pens.Black, lSwatch);
                    TextRenderer.DrawText(g, c.A + "; " + c.R + "; " + c.G + "; " + c.B, Font,
                                          new Rectangle(r.Left + 24, r.Top, r.Width - 24, r.Height), lText, TextFormatFlags.VerticalCenter);
                    return;
                }
                TextRenderer.DrawText(g, lValue == null ? "" : iRow.Value.DisplayString, Font, r, lText,
                                      TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }

            private int RowAt(int iY)
            {
                return (iY - AutoScrollPosition.Y) / RowHeight;
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                Focus();
                List<Property> lRows = mGrid.VisibleRows();
                int lIndex = RowAt(e.Y);
                if (lIndex < 0 || lIndex >= lRows.Count)
                {
                    mGrid.SelectRow(null);
                    return;
                }
                Property lRow = lRows[lIndex];
                mGrid.SelectRow(lRow);
                if (lRow.Value == null)
                {
                    lRow.mExpanded = !lRow.mExpanded;
                    Relayout();
                }
                else if (e.X > LabelWidth)
                {
                    Rectangle r = RowRect(lIndex);
                    mGrid.BeginEdit(lRow, new Rectangle(LabelWidth + 1, r.Top, r.Width - LabelWidth - 1, r.Height - 1));
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                List<Property> lRows = mGrid.VisibleRows();
                int lIndex = RowAt(e.Y);
                mGrid.ShowLabelTip(e.X <= LabelWidth && lIndex >= 0 && lIndex < lRows.Count ? lRows[lIndex] : null);
            }

            protected override void OnScroll(ScrollEventArgs se)
            {
                mGrid.EndEdit();
                base.OnScroll(se);
            }

            protected override void OnResize(EventArgs e)
            {
                mGrid.EndEdit();
                base.OnResize(e);
                Invalidate();
            }
        }
    }
}
