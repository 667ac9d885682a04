/*
 * Wraps a borderless inner text box in a plain control that paints its own themed border, so every
 * text property and the TextChanged and KeyPress events are passed straight through to the inner
 * box. Resizing re-centres the inner box vertically with a small side inset, focus given to the
 * outer control is handed to the inner box, and an optional associated label is shown or hidden
 * together with this control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{
	//###########################################################################
    //### Galvira.Win32.ThemeTextBox
    //###########################################################################

	public class ThemeTextBox : Control
	{
		//#######################################################################
		//### PUBLIC CONSTRUCTORS
		//#######################################################################

		public ThemeTextBox()
		{ 
			// Turning off Selectable keeps the outer control from holding focus itself; the inner
			// box is where keyboard input lands.
			SetStyle(ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, false);
			
			// The border is drawn around the full client area, so the whole control must repaint
			// whenever its size changes.
			ResizeRedraw = true;

			BackColor = Theme.FormFillColor;

			m_aTextBox = new TextBoxHelper();
			m_aTextBox.Font = Theme.ControlFont;
			m_aTextBox.BackColor = Theme.FormFillColor;
			m_aTextBox.ForeColor = Theme.ControlForeColor;
			// With AutoSize off and no border, _LayoutTextBox can give the inner box any height,
			// and the only visible frame is the one OnPaint draws.
			m_aTextBox.AutoSize = false;
			m_aTextBox.BorderStyle = BorderStyle.None;
			m_aTextBox.Parent = this;

			DragDropHelper.Install(m_aTextBox);
		}

		//#######################################################################
		//### PUBLIC PROPERTIES
		//#######################################################################

		public Label LabeledBy
		{
			get { return (m_aLabeledBy); }
			set { m_aLabeledBy = value; }
		}

		public void SetAccessibleName(String sAccessibleName)
		{
			// WinForms does a good job of naming the TextBox itself
			// and the associated label, but miserably fails to pass
			// on the name to the embedded native control.

			m_aTextBox.AccessibleName = sAccessibleName; 
		}

		public override String Text
		{
			get { return (m_aTextBox.Text); }
			set { m_aTextBox.Text = value; }
		}
		
		public String HintText
		{
			get { return (m_aTextBox.HintText); }
			set { m_aTextBox.HintText = value; }
		}

		public int TextLength
		{
			get { return (m_aTextBox.TextLength); }
		}
		
		/// <summary>
		/// Handlers are attached to the inner box, so the sender they receive is the inner
		/// TextBoxHelper rather than this control.
		/// </summary>
		public event EventHandler TextChanged
		{
			add     { m_aTextBox.TextChanged += value; }
			remove  { m_aTextBox.TextChanged -= value; }
		}
		
		public event KeyPressEventHandler KeyPress
		{
			add     { m_aTextBox.KeyPress += value; }
			remove  { m_aTextBox.KeyPress -= value; }
		}
		
		public bool ReadOnly
		{
			get
			{
				return (m_aTextBox.ReadOnly);
			}

			set
			{
				m_aTextBox.ReadOnly = value;

				// The border depends on the ReadOnly bit, so we explicitly
				// invalidate here.

				this.Invalidate();
			}
		}

		public bool UseSystemPasswordChar
		{
			get { return (m_aTextBox.UseSystemPasswordChar); }
			set { m_aTextBox.UseSystemPasswordChar = value; }
		}
		
		public bool Multiline
		{
			get { return (m_aTextBox.Multiline); }
			set { m_aTextBox.Multiline = value; }
		}

		public bool WordWrap
		{
			get { return (m_aTextBox.WordWrap); }
			set { m_aTextBox.WordWrap = value; }
		}

		public int MaxLength
		{
			get { return (m_aTextBox.MaxLength); }
			set { m_aTextBox.MaxLength = value; }
		}

		//#######################################################################
		//### PUBLIC EVENT HANDLERS
		//#######################################################################

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			
			// Keeps the label next to the control in step, so hiding the text box also hides its
			// caption.
			if (m_aLabeledBy != null)
				m_aLabeledBy.Visible = this.Visible;
		}

		/// <summary>
		/// Forwards to the inner box because the outer control has Selectable turned off.
		/// </summary>
		public void Select()
		{
			m_aTextBox.Select();
		}
		
		public void SelectAll()
		{
			m_aTextBox.SelectAll();
		}

		//#######################################################################
		//### PROTECTED PROPERTIES
		//#######################################################################

		protected override bool ScaleChildren
		{
			// Auto-scaling leaves the inner box alone; its bounds are recomputed from the current
			// size on every resize instead.
			get { return (false); }
		}

		//#######################################################################
		//### PROTECTED EVENT HANDLERS
		//#######################################################################

		protected override void OnGotFocus(EventArgs e)
		{
			// Pass the focus on to the embedded native edit control.
			
			m_aTextBox.Select();
		}

		protected override void OnResize(EventArgs aEventArgs)
		{
			base.OnResize(aEventArgs);
			
			_LayoutTextBox();
		}

		/// <summary>
		/// A read-only box gets no border at all; a disabled but editable one gets the border
		/// colour with Theme.GhostAlpha applied as its alpha.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!m_aTextBox.ReadOnly)
			{
				Color aColor = Theme.ControlBorderColor;

				if (!Enabled)
					aColor = Color.FromArgb(Theme.GhostAlpha, aColor);

				PaintHelper.DrawBorder(this, e.Graphics, aColor);
			}

			base.OnPaint(e);
		}
			
		//#######################################################################
		//### PRIVATE METHODS
		//#######################################################################

		private void _LayoutTextBox()
		{
			int nWidth = this.Width;
			int nHeight = this.Height;
			int nTextHeight = m_aTextBox.PreferredHeight;
			
			// Inset 4 logical units on the left and 8 in total, centred vertically; e.g. a 300x24
			// control at 96 DPI with PreferredHeight 20 gives bounds (4, 2, 292, 20), and at 144
			// DPI the insets become 6 and 12.
			m_aTextBox.Bounds = new Rectangle(LogicalToDeviceUnits(4),
											(nHeight - nTextHeight) / 2,
											nWidth - LogicalToDeviceUnits(8),
											nTextHeight);
		}

		//#######################################################################
		//### PRIVATE MEMBERS
		//#######################################################################

		private Label m_aLabeledBy; // Used only for showing/hiding purposes
		/// <summary>
		/// Holds the actual text; Text, HintText, ReadOnly, MaxLength and the other pass-through
		/// members all read or write this object.
		/// </summary>
		private TextBoxHelper m_aTextBox;
	}
}
