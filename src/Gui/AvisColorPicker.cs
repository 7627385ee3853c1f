/*
 * A drop-down colour editor for a property grid cell that holds one shared Color, _color, and
 * edits it through a hue track bar, a saturation/brightness map and three R/G/B text boxes.
 * InitializeContent must run first: it reads the property's current Color, lays out the child
 * controls and wires their handlers. Moving the hue bar sets the map's hue, and the map's colour
 * then refreshes _color and the text boxes. Typing in a box rebuilds _color, reloads the map and
 * moves the hue bar. _preventReentrantCalls stops these programmatic updates from feeding back
 * through the change handlers, and CommitChanges pushes _color to the grid only in realtime-change
 * mode.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace PrisaZo.Gui
{
	[ToolboxItem(false)]
	class AvisColorPicker : Control, IDropDownContent, IColorComponentDrawingImplementer
	{
		CustomTrackBar			_hueBar;
		/// <summary>
		/// True while one handler writes into sibling controls, so their change handlers skip their
		/// work instead of bouncing the value back.
		/// </summary>
		bool					_preventReentrantCalls;
		Color					_color;
		PropertyEnumerator		_ownerPropertyEnumerator;
		/// <summary>
		/// The setter ignores assignments, so the host cannot change this control's font.
		/// </summary>
		public override Font Font { get { return base.Font; } set { } }
		/// <summary>
		/// Always -1, because the picker has no indexed items to select.
		/// </summary>
		public int GetSelectedIndex() { return -1; }

		SaturationBrightnessMapPicker	_sbMapPicker = new SaturationBrightnessMapPicker();
		TextBox							_rEdit = new TextBox();
		TextBox							_gEdit = new TextBox();
		TextBox							_bEdit = new TextBox();
		System.Windows.Forms.Label		_rLabel = new System.Windows.Forms.Label();
		System.Windows.Forms.Label		_gLabel = new System.Windows.Forms.Label();
		System.Windows.Forms.Label		_bLabel = new System.Windows.Forms.Label();

		public AvisColorPicker()
		{
			TabStop = false;
			// The bar is given this picker, whose DrawContent paints the gradient when it is
			// called with the bar as sender.
			_hueBar = new CustomTrackBar(this);
		}

		public void InitializeContent(PropertyEnumerator propEnum, string currentValue, object valueKey)
		{
			_ownerPropertyEnumerator = propEnum;

			// The cast requires the property's value to be a Color.
			_color = (Color)propEnum.Property.Value.GetValue();

			Width = 160; Height = 212;
			BackColor = System.Drawing.SystemColors.Control;
			double hue, sat, bri;
			ColorUtils.RgbToHsb(_color, out hue, out sat, out bri);

			_hueBar.Bounds = new Rectangle(5, 5, 150, 20);
			_hueBar.Margins = new VisualHint.SmartPropertyGrid.Win32Calls.RECT(1, 1, 1, 1);
			// Degrees are scaled to the bar's 0..255 range. For example, hue 120 gives round(85.0)
			// = 85.
			_hueBar.Value = (int)Math.Round(hue / 360 * 255);
			_hueBar.ValueChanged += new EventHandler(OnTrackBarValueChanged);
			_hueBar.TabIndex = 2;
			_hueBar.MouseUp += new MouseEventHandler(OnTrackBarMouseUp);
			_hueBar.KeyUp += new KeyEventHandler(OnTrackBarKeyUp);
			// This handler is subscribed after OnTrackBarValueChanged, so the map and text boxes
			// are already updated when the commit runs.
			_hueBar.ValueChanged += new EventHandler(OnValueChange);

			// The colour is assigned before this picker's handlers are attached, so setup triggers
			// none of them.
			_sbMapPicker.Color = _color;
			_sbMapPicker.Bounds = new Rectangle(5, 30, 150, 150);
			_sbMapPicker.ValueChanged += new EventHandler(OnSbMapValueChanged);
			_sbMapPicker.TabIndex = 3;
			_sbMapPicker.MouseUp += new MouseEventHandler(OnSbMapMouseUp);
			_sbMapPicker.KeyUp += new KeyEventHandler(OnSbMapKeyUp);
			_sbMapPicker.ValueChanged += new EventHandler(OnValueChange);

			_rLabel.TextAlign = ContentAlignment.MiddleLeft;
			_rLabel.Bounds = new Rectangle(10, 185, 15, 19);
			_rLabel.Text = "R";


			_rEdit.AutoSize = false;
			_rEdit.Bounds = new Rectangle(25, 185, 28, 19);
			// The text is set before TextChanged is wired, so this does not run OnEditTextChanged.
			_rEdit.Text = _color.R.ToString();
			// Three digits allow up to 999; OnEditTextChanged clamps the value to 255.
			_rEdit.MaxLength = 3;
			_rEdit.KeyPress += new KeyPressEventHandler(OnEditKeyPress);
			_rEdit.TextChanged += new EventHandler(OnEditTextChanged);
			_rEdit.TabIndex = 4;

			_gLabel.TextAlign = ContentAlignment.MiddleLeft;
			_gLabel.Bounds = new Rectangle(57, 185, 15, 19);
			_gLabel.Text = "G";

			_gEdit.AutoSize = false;
			_gEdit.Bounds = new Rectangle(72, 185, 28, 19);
			_gEdit.Text = _color.G.ToString();
			_gEdit.MaxLength = 3;
			_gEdit.KeyPress += new KeyPressEventHandler(OnEditKeyPress);
			_gEdit.TextChanged += new EventHandler(OnEditTextChanged);
			_gEdit.TabIndex = 5;

			_bLabel.TextAlign = ContentAlignment.MiddleLeft;
			_bLabel.Bounds = new Rectangle(103, 185, 15, 19);
			_bLabel.Text = "B";

			_bEdit.AutoSize = false;
			_bEdit.Bounds = new Rectangle(120, 185, 28, 19);
			_bEdit.Text = _color.B.ToString();
			_bEdit.MaxLength = 3;
			_bEdit.KeyPress += new KeyPressEventHandler(OnEditKeyPress);
			_bEdit.TextChanged += new EventHandler(OnEditTextChanged);
			_bEdit.TabIndex = 6;

			Controls.Add(_hueBar);
			Controls.Add(_sbMapPicker);
			Controls.Add(_rEdit); Controls.Add(_gEdit); Controls.Add(_bEdit);
			Controls.Add(_rLabel); Controls.Add(_gLabel); Controls.Add(_bLabel);
		}
	
		public object GetValue() { return _color; }

		public bool HasToBeClosedOnClick()
		{
			return false;
		}
		
		/// <summary>
		/// Paints only for the hue bar. Its seven stops run red, yellow, green, cyan, blue, magenta
		/// and back to red at roughly sixths, so both ends match hue 0.
		/// </summary>
		public void  DrawContent(Control sender, System.Drawing.Graphics graphics, Rectangle rect)
		{
			if (sender == _hueBar)
			{
				using (LinearGradientBrush gradientBrush = new LinearGradientBrush(rect, Color.Black, Color.Black, 0f, false))
				{
					ColorBlend blend = new ColorBlend();

					blend.Colors = new Color[7] {	
													Color.FromArgb(255, 0, 0), 
													Color.FromArgb(255, 255, 0), 
													Color.FromArgb(0, 255, 0), 
													Color.FromArgb(0, 255, 255), 
													Color.FromArgb(0, 0, 255), 
													Color.FromArgb(255, 0, 255), 
													Color.FromArgb(255, 0, 0)};
					blend.Positions = new float[7] {0.0f, 0.1667f, 0.3372f, 0.502f, 0.6686f, 0.8313f, 1.0f};

					gradientBrush.InterpolationColors = blend;
					graphics.FillRectangle(gradientBrush, rect);
				}
			}
		}

		void CommitChanges()
		{
			PropInPlaceList inPlaceList = _ownerPropertyEnumerator.Property.ParentGrid.InPlaceControl as PropInPlaceList;
			// Outside realtime-change mode, nothing is committed here.
			if (inPlaceList.RealtimeChange)
				inPlaceList.CommitChangesFromLiveDropDown();
		}

		void OnValueChange(object sender, object e)
		{
			CommitChanges();
		}
		void OnTrackBarKeyUp(object sender, KeyEventArgs e)
		{
			CommitChanges();
		}

		void OnTrackBarMouseUp(object sender, MouseEventArgs e)
		{
			CommitChanges();
		}

		void OnTrackBarValueChanged(object sender, EventArgs e)
		{
			if (!_preventReentrantCalls)
			{
				if (sender == _hueBar)
				{
					// The bar runs 0..255 over 0..360 degrees, the scale it is set with, so 255
					// is red again. For example, hue 180 gives bar round(127.5) = 128, which reads
					// back as 128/255*360 ≈ 180.7.
					double hue = (_hueBar.Value / 255.0 * 360.0);
					_sbMapPicker.Hue = hue;
					// Reuses the map handler so the hue change reaches _color and the R/G/B boxes.
					OnSbMapValueChanged(sender, EventArgs.Empty);
				}
			}
		}

		void OnSbMapKeyUp(object sender, KeyEventArgs e)
		{
			CommitChanges();
		}
		void OnSbMapMouseUp(object sender, MouseEventArgs e)
		{
			CommitChanges();
		}

		void OnSbMapValueChanged(object sender, EventArgs e)
		{
			_color = _sbMapPicker.Color;

			// The guard keeps the text box writes from running OnEditTextChanged, which would
			// rebuild the map and hue bar from the rounded RGB values.
			_preventReentrantCalls = true;
			{
				_rEdit.Text = _color.R.ToString();
				_gEdit.Text = _color.G.ToString();
				_bEdit.Text = _color.B.ToString();
			}
			_preventReentrantCalls = false;
		}
	
		void OnEditKeyPress(object sender, KeyPressEventArgs e)
		{
			// Character 8 is backspace. It is let through with digits; every other key is
			// swallowed.
			if (e.KeyChar != 8)
				if (! (Char.IsDigit(e.KeyChar)))
				e.Handled = true;
		}

		void OnEditTextChanged(object sender, EventArgs e)
		{
			if (!_preventReentrantCalls)
			{
				TextBox text = sender as TextBox;
				int val;
				// Empty or unparsable text becomes 0 and anything above 255 is clamped. For
				// example, "300" gives 255. Alpha is kept from the current colour.
				if (!int.TryParse(text.Text, out val) || val < 0) val = 0;
				if (val > 255) val = 255;
				if (sender == _rEdit) _color = Color.FromArgb(_color.A, val, _color.G, _color.B);
				else if (sender == _gEdit) _color = Color.FromArgb(_color.A, _color.R, val, _color.B);
				else if (sender == _bEdit) _color = Color.FromArgb(_color.A, _color.R, _color.G, val);

				_sbMapPicker.ResetColor();
				_sbMapPicker.Color = _color;

				double hue, sat, bri;
				ColorUtils.RgbToHsb(_color, out hue, out sat, out bri);

				// The guard stops OnTrackBarValueChanged from pushing the rounded hue back into
				// the map, which would overwrite the typed colour.
				_preventReentrantCalls = true;
				{
					_hueBar.Value = (int)Math.Round(hue / 360 * 255);
				}
				_preventReentrantCalls = false;
				CommitChanges();
			}
		}
	}

	class TriangleTracker : IColorComponentTracker
	{
		/// <summary>
		/// Draws nothing for any input.
		/// </summary>
		public void Draw(Graphics graphics, int value, Point pt1, Point pt2, Rectangle clientRectangle)
		{ 
		}
	}
	class SimpleLineTracker : IColorComponentTracker
	{
		public void Draw(Graphics graphics, int value, Point pt1, Point pt2, Rectangle clientRectangle)
		{ 
			// Draws a 2-pixel black line from pt1 to pt2, ignoring value and clientRectangle.
			Pen pen = new Pen(Color.Black, 2.0f);
			graphics.DrawLine(pen, pt1, pt2);
			pen.Dispose();
		}
	}
}
