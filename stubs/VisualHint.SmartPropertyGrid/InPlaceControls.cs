/*
 * Stand-in for VisualHint's SmartPropertyGrid (see Properties.cs): the in-place editors a row gets
 * while it is edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>An in-place editor that commits what is left pending when editing ends.</summary>
    internal interface IInPlaceEditor
    {
        void Finish();
    }

    /// <summary>Plain text, converted to the property's type when Enter is pressed or the editor closes.</summary>
    internal class PropInPlaceTextbox : TextBox, IInPlaceEditor
    {
        private readonly PropertyGrid mGrid;
        private readonly Property mRow;
        private bool mDone;

        public PropInPlaceTextbox(PropertyGrid iGrid, Property iRow)
        {
            mGrid = iGrid;
            mRow = iRow;
            BorderStyle = BorderStyle.None;
            Text = iRow.Value.DisplayString;
        }

        /// <summary>Commits the text; a value that does not convert or is refused is dropped and the old value shown.</summary>
        private void Apply()
        {
            if (Text == mRow.Value.DisplayString)
                return;
            if (!mGrid.Commit(mRow, mRow.Value.Parse(Text)))
                Text = mRow.Value.DisplayString;
            SelectAll();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                Apply();
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Text = mRow.Value.DisplayString;
                e.SuppressKeyPress = true;
            }
        }

        public void Finish()
        {
            if (mDone)
                return;
            mDone = true;
            Apply();
        }
    }

    /// <summary>
    /// A list of the enum's values, or, when the row carries a PropertyDropDownContentAttribute, a
    /// button that opens that IDropDownContent control in a drop-down.
    /// </summary>
    public class PropInPlaceList : Control, IInPlaceEditor
    {
        private readonly PropertyGrid mGrid;
        private readonly Property mRow;
        private readonly ComboBox mCombo;
        private IDropDownContent mContent;
        private ToolStripDropDown mDropDown;

        internal PropInPlaceList(PropertyGrid iGrid, Property iRow)
        {
            mGrid = iGrid;
            mRow = iRow;
            PropertyDropDownContentAttribute lContent = iRow.Attribute<PropertyDropDownContentAttribute>();
            if (lContent != null)
            {
                Button lButton = new Button { Text = "...", Dock = DockStyle.Right, Width = 22 };
                lButton.Click += delegate { OpenDropDown(lContent.ContentType); };
                Controls.Add(lButton);
                return;
            }
            mCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            Type lType = iRow.Value.UnderlyingType;
            if (lType.IsEnum)
                foreach (object lValue in Enum.GetValues(lType))
                    mCombo.Items.Add(lValue);
            mCombo.SelectedItem = iRow.Value.GetValue();
            mCombo.SelectedIndexChanged += delegate
            {
                if (RealtimeChange)
                    mGrid.Commit(mRow, mCombo.SelectedItem);
            };
            mCombo.DropDownClosed += delegate { mGrid.Commit(mRow, mCombo.SelectedItem); };
            Controls.Add(mCombo);
        }

        /// <summary>With it set, the value reaches the object while the user browses.</summary>
        public bool RealtimeChange { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (mCombo == null)
                TextRenderer.DrawText(e.Graphics, mRow.Value.DisplayString, Font, ClientRectangle, ForeColor, TextFormatFlags.VerticalCenter);
        }

        private void OpenDropDown(Type iContentType)
        {
            Control lContent = (Control)Activator.CreateInstance(iContentType);
            mContent = (IDropDownContent)lContent;
            mContent.InitializeContent(new PropertyEnumerator(mRow), mRow.Value.DisplayString, null);
            mDropDown = new ToolStripDropDown { AutoClose = true, Padding = Padding.Empty };
            ToolStripControlHost lHost = new ToolStripControlHost(lContent) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = lContent.Size };
            mDropDown.Items.Add(lHost);
            mDropDown.Closed += delegate { CommitChangesFromLiveDropDown(); Invalidate(); };
            mDropDown.Show(this, new Point(0, Height));
        }

        /// <summary>Writes the drop-down content's value to the property.</summary>
        public void CommitChangesFromLiveDropDown()
        {
            if (mContent != null)
                mGrid.Commit(mRow, mContent.GetValue());
            Invalidate();
        }

        public void Finish()
        {
            if (mDropDown != null && mDropDown.Visible)
                mDropDown.Close();
        }
    }

    /// <summary>A trackbar over the range of the row's PropertyValidatorMinMax, in steps of its TrackBarSettingsAttribute.</summary>
    public class PropInPlaceTrackbar : Control, IInPlaceEditor
    {
        private const int MAX_TICKS = 10000;
        private readonly PropertyGrid mGrid;
        private readonly Property mRow;
        private readonly TrackBar mTrack = new TrackBar();
        private readonly Label mLabel = new Label();
        private readonly double mMin;
        private readonly double mStep;
        private bool mPending;

        internal PropInPlaceTrackbar(PropertyGrid iGrid, Property iRow)
        {
            mGrid = iGrid;
            mRow = iRow;
            PropertyValidatorMinMax lRange = (PropertyValidatorMinMax)iRow.Value.Validator;
            TrackBarSettingsAttribute lSettings = iRow.Attribute<TrackBarSettingsAttribute>();
            mMin = lRange.Min;
            mStep = lSettings != null && lSettings.Resolution > 0 ? lSettings.Resolution : 1;
            if ((lRange.Max - lRange.Min) / mStep > MAX_TICKS)
                mStep = (lRange.Max - lRange.Min) / MAX_TICKS;
            mTrack.TickStyle = TickStyle.None;
            mTrack.AutoSize = false;
            mTrack.Dock = DockStyle.Fill;
            mTrack.Minimum = 0;
            mTrack.Maximum = (int)Math.Round((lRange.Max - lRange.Min) / mStep);
            double lValue = Convert.ToDouble(iRow.Value.GetValue());
            mTrack.Value = Math.Max(0, Math.Min(mTrack.Maximum, (int)Math.Round((lValue - mMin) / mStep)));
            mLabel.Dock = DockStyle.Left;
            mLabel.Width = 45;
            mLabel.TextAlign = ContentAlignment.MiddleLeft;
            mLabel.Text = iRow.Value.DisplayString;
            mTrack.Scroll += delegate
            {
                mLabel.Text = Convert.ToString(Current());
                mPending = true;
                if (RealtimeChange)
                    Apply();
            };
            mTrack.MouseUp += delegate { Apply(); };
            Controls.Add(mTrack);
            Controls.Add(mLabel);
        }

        /// <summary>With it set, the value reaches the object while the user drags.</summary>
        public bool RealtimeChange { get; set; }

        private object Current()
        {
            double lValue = mMin + mTrack.Value * mStep;
            return Convert.ChangeType(mRow.Value.UnderlyingType == typeof(int) ? Math.Round(lValue) : lValue, mRow.Value.UnderlyingType);
        }

        private void Apply()
        {
            if (!mPending)
                return;
            mPending = false;
            mGrid.Commit(mRow, Current());
            mLabel.Text = mRow.Value.DisplayString;
        }

        public void Finish()
        {
            Apply();
        }
    }
}
