using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{
	//###########################################################################
    //### Galvira.Win32.ThemePanel
    //###########################################################################

	public abstract class ThemePanel : UserControl
	{
		//#######################################################################
		//### PUBLIC CONSTRUCTORS
		//#######################################################################

		public ThemePanel()
		{
			BackColor = Theme.FormFillColor;
			ForeColor = Theme.FormTextColor;

			// Layout widths come from the default 640-pixel size at construction; body width is
			// 608 and label width 202.
			m_nLayoutWidth = this.Width;
			m_nLayoutBodyWidth = m_nLayoutWidth - LEFT - LEFT;
			m_nLayoutLabelWidth = m_nLayoutBodyWidth / 3;

			// Measured at a fixed 96 DPI so line height is in the same logical units as the other
			// layout constants.
			float flLineHeight = Theme.BodyTextFont.GetHeight(DEFAULTDPI);
			m_nLineHeight = (int)Math.Ceiling((double)flLineHeight);
			
			// Every Add helper places its control at this cursor and advances it, so controls
			// appear in call order from top to bottom.
			m_nNextTop = MARGIN;

			m_aToolTip = new ToolTip(); // Default values work just fine.
		}

		//#######################################################################
		//### OVERRIDABLE EVENT HANDLERS
		//#######################################################################

		// Copies the settings we want to edit into the on-screen controls so
		// they can be changed interactively. Called right before the form is
		// put on screen.
		public virtual void FillIn(Object aObject)
		{
		}

		// Indicates whether the current settings would actually be acceptable,
		// so that the OK button will be disabled if the content doesn't check
		// out. Evaluated when the form is shown and whenever the panel raises
		// the IsAcceptableChanged event.
		public virtual bool IsAcceptable
		{
			// The base panel is always acceptable; derived panels override this and raise
			// IsAcceptableChanged when the answer may have changed.
			get { return (true); }
		}

		// Validates whether the panel's settings are actually correct or not;
		// if not, returns false, and the form refuses to close.
		public virtual bool OnPanelValidate()
		{
			return (true);
		}

		// Copies the final settings back into the owner object after the form
		// is dismissed using the OK button.
		public virtual void ReadOut(Object aObject)
		{
		}

		//#######################################################################
		//### PROTECTED CREATORS FOR THEMED CHILD CONTROLS
		//#######################################################################

		protected Label AddHeading(String sText)
		{
			float flLineHeight = Theme.HeadingTextFont.GetHeight(DEFAULTDPI);
			// The extra 8 pixels give vertical breathing room around the heading text.
			int nHeight = (int)Math.Ceiling((double)flLineHeight) + 8;

			Label aLabel = new Label();
			aLabel.Font = Theme.HeadingTextFont;
			aLabel.ForeColor = Theme.HeadingTextColor;
			aLabel.Text = sText;
			aLabel.TextAlign = ContentAlignment.MiddleLeft;
			aLabel.Bounds = new Rectangle(LEFT, m_nNextTop, m_nLayoutBodyWidth, nHeight);
			aLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aLabel.Parent = this;
			m_nNextTop += nHeight;

			return (aLabel);
		}

		protected Label AddSubHeading(String sText)
		{
			float flLineHeight = Theme.SubHeadingTextFont.GetHeight(DEFAULTDPI);
			int nHeight = (int)Math.Ceiling((double)flLineHeight) + 8;
			
			Label aLabel = new Label();
			aLabel.Font = Theme.SubHeadingTextFont;
			aLabel.ForeColor = Theme.SubHeadingTextColor;
			aLabel.Text = sText;
			aLabel.TextAlign = ContentAlignment.MiddleLeft;
			aLabel.Bounds = new Rectangle(LEFT, m_nNextTop, m_nLayoutBodyWidth, nHeight);
			aLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aLabel.Parent = this;
			m_nNextTop += nHeight;

			return (aLabel);
		}

		protected Label AddBodyText(String sText, int nLines = 0)
		{
			int nHeight;

			// Zero lines means measure the wrapped text; any other count uses the fixed body line
			// height, e.g. 3 lines at an 18-pixel line height is 54.
			if (nLines == 0)
			{
				using (Graphics aGraphics = this.CreateGraphics())
				{
					// MeasureString() perforce works on a logical basis, so if we
					// want to size the height properly for the m_nNextTop += linage
					// piece we need to convert from physical to logical size.
					
					float flLogicalDpiX = (float)aGraphics.DpiX / (float)DEFAULTDPI;
					float flLogicalDpiY = (float)aGraphics.DpiY / (float)DEFAULTDPI;

					// We want to do word wrapping, so we need to be explicit
					// about the width of the area in which to do it, and MeasureString
					// takes a floating-point value as the width, even though we'll end
					// up rounding it ourselves before we pass on the result.

					float flLogicalWidth = m_nLayoutBodyWidth * flLogicalDpiX;
					
					SizeF aMeasuredSize = aGraphics.MeasureString(sText, Theme.BodyTextFont, (int)Math.Ceiling(flLogicalWidth));
					
					// Dividing back by the DPI ratio turns the measured device size into the
					// logical units used by m_nNextTop.
					SizeF aActualSize = new SizeF(aMeasuredSize.Width / flLogicalDpiX, aMeasuredSize.Height / flLogicalDpiY);
						
					nHeight = (int)Math.Ceiling((double)aActualSize.Height);
				}
			}
			else
				nHeight = nLines * m_nLineHeight;
			
			Label aLabel = new Label();
			aLabel.Font = Theme.BodyTextFont;
			aLabel.ForeColor = Theme.BodyTextColor;
			aLabel.Text = sText;
			aLabel.Bounds = new Rectangle(LEFT, m_nNextTop, m_nLayoutBodyWidth, nHeight);
			aLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aLabel.Parent = this;
			m_nNextTop += nHeight + PADDING;

			return (aLabel);
		}

		protected ThemeTextBox AddTextBox(String sLabel)
		{
			int nLeft = LEFT;
			ThemeTextBox aTextBox = new ThemeTextBox();

			if (sLabel != null)
			{
				Label aLabel = _AddLabel(sLabel);
				// A labelled control starts right of the label column: with a 202-wide label at
				// 16, the field starts at 226.
				nLeft = aLabel.Right + PADDING;

				aTextBox.LabeledBy = aLabel;
				aTextBox.SetAccessibleName(sLabel);
			}

			// The field stretches to the right margin, so its width is the layout width minus its
			// left edge minus 16.
			aTextBox.Bounds = new Rectangle(nLeft, m_nNextTop, m_nLayoutWidth - nLeft - LEFT, CONTROLHEIGHT);
			aTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aTextBox.Parent = this;
			aTextBox.TextChanged += this.Control_ValueChanged;

			// Rows advance by 32 while controls are 24 high, leaving an 8-pixel gap.
			m_nNextTop += ROWHEIGHT;
			
			return (aTextBox);
		}
		
		protected ComboBox AddComboBox(String sLabel, ComboBoxStyle nStyle = ComboBoxStyle.DropDownList)
		{
			int nLeft = LEFT;
			ComboBox aComboBox = new ComboBox();
			
			if (sLabel != null)
			{
				Label aLabel = _AddLabel(sLabel);
				nLeft = aLabel.Right + PADDING;

				aComboBox.AccessibleName = sLabel;
			}
			
			aComboBox.Font = Theme.ControlFont;
			aComboBox.ForeColor = Theme.ControlForeColor;
			aComboBox.DropDownStyle = nStyle;
			aComboBox.Bounds = new Rectangle(nLeft, m_nNextTop, m_nLayoutWidth - nLeft - LEFT, CONTROLHEIGHT);
			aComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aComboBox.Parent = this;
			
			aComboBox.TextChanged += this.Control_ValueChanged;
			aComboBox.SelectionChangeCommitted += this.Control_ValueChanged;
			
			// Drag and drop is installed only for editable combo styles, where text can be typed.
			if (nStyle != ComboBoxStyle.DropDownList)
				DragDropHelper.Install(aComboBox);

			// Whether there is a label or not, controls go on a conventional grid...
			
			m_nNextTop += ROWHEIGHT;

			return (aComboBox);
		}

		protected CheckBox AddCheckBox(String sCaption, bool fIndent)
		{
			int nLeft = LEFT;
			if (fIndent)
				nLeft += m_nLayoutLabelWidth + PADDING;

			CheckBox aCheckBox = new CheckBox();
			{
				aCheckBox.Font = Theme.ControlFont;
				aCheckBox.ForeColor = Theme.ControlForeColor;
				aCheckBox.Text = sCaption;
				aCheckBox.Bounds = new Rectangle(nLeft, m_nNextTop, m_nLayoutWidth - LEFT - nLeft, CONTROLHEIGHT);
				aCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				aCheckBox.Parent = this;
				aCheckBox.CheckStateChanged += this.Control_ValueChanged;
			}
			
			m_nNextTop += ROWHEIGHT;
			
			return (aCheckBox);
		}

		protected ThemeButton AddAccessoryButton(Control aControl, String sGlyph, String sToolTip = null)
		{
			ThemeButton aButton = new ThemeButton();
			aButton.Text = sGlyph;
			aButton.Bounds = new Rectangle(aControl.Right - ACCESSORYBUTTONWIDTH, aControl.Top, ACCESSORYBUTTONWIDTH, aControl.Height);
			aButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			aButton.Parent = this;
			
			// The field is narrowed so the button overlaps it by one pixel, sharing a border line.
			aControl.Width = aControl.Width - ACCESSORYBUTTONWIDTH + 1; // No spacing
			
			if (sToolTip != null)
				m_aToolTip.SetToolTip(aButton, sToolTip);

			return (aButton);
		}

		protected ThemeCommandLink AddCommandLink(Image aCommandLinkImage, String sCommandLinkHeading, String sCommandLinkBodyText)
		{
			ThemeCommandLink aCommandLink = new ThemeCommandLink(aCommandLinkImage, sCommandLinkHeading, sCommandLinkBodyText);
			
			aCommandLink.Bounds = new Rectangle(LEFT, m_nNextTop, m_nLayoutBodyWidth, aCommandLink.Height);
			aCommandLink.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aCommandLink.Parent = this;

			m_nNextTop += aCommandLink.Height + PADDING;
			
			return (aCommandLink);
		}

		protected ThemeButton AddButton(String sButtonCaption, bool fIndent)
		{
			int nLeft = LEFT;
			if (fIndent)
				nLeft += m_nLayoutLabelWidth + PADDING;

			ThemeButton aButton = new ThemeButton();
			aButton.Text = sButtonCaption;
			aButton.Bounds = new Rectangle(nLeft, m_nNextTop, m_nLayoutWidth - LEFT - nLeft, CONTROLHEIGHT);
			aButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aButton.Parent = this;
			m_nNextTop += ROWHEIGHT;

			return (aButton);
		}
		
		protected ThemeButtonRow AddButtonRow(bool fIndent)
		{
			int nLeft = LEFT;
			if (fIndent)
				nLeft += m_nLayoutLabelWidth + PADDING;

			ThemeButtonRow aButtonRow = new ThemeButtonRow(this, nLeft, m_nNextTop);
			m_nNextTop += ROWHEIGHT;

			return (aButtonRow);
		}

		protected void AddControl(String sLabel, Control aControl, int nHeight = CONTROLHEIGHT)
		{
			int nLeft = LEFT;

			if (sLabel != null)
			{
				Label aLabel = _AddLabel(sLabel);
				nLeft = aLabel.Right + PADDING;
			}
			
			aControl.Bounds = new Rectangle(nLeft, m_nNextTop, m_nLayoutWidth - LEFT - nLeft, nHeight);
			aControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			aControl.Parent = this;
			// Unlike the fixed-grid helpers, this advances by the actual height plus padding, so
			// taller controls push later rows down.
			m_nNextTop += nHeight + PADDING;
		}
		
		protected void AddSpace(int nHeight = 8)
		{
			m_nNextTop += nHeight;
		}

		//#######################################################################
		//### PROTECTED COORDINATE SCALING METHODS
		//#######################################################################

		protected int ScaleX(int n)
		{
			int nSX = (int)Math.Round((double)(n * this.AutoScaleFactor.Width));
			return (nSX);
		}

		protected int ScaleY(int n)
		{
			int nSY = (int)Math.Round((double)(n * this.AutoScaleFactor.Height));
			return (nSY);
		}

		// This is used for positioning controls, and so wants to err on the side of leaving
		// more space than not enough when adjusting from physical to logical coordinates.

		protected int UnscaleY(int n)
		{
			// Rounds up so unscaled positions never fall short of the space needed.
			int nY = (int)Math.Ceiling((double)(n / this.AutoScaleFactor.Height));
			return (nY);
		}

		//#######################################################################
		//### PROTECTED OVERRIDDABLE EVENT HANDLERS
		//#######################################################################

		protected virtual void OnIsAcceptableChanged(EventArgs e)
		{
			if (IsAcceptableChanged != null)
				IsAcceptableChanged(this, e);
		}

		//#######################################################################
		//### PUBLIC EVENTS
		//#######################################################################

		public event EventHandler IsAcceptableChanged;

		//#######################################################################
		//### PROPERTY OVERRIDES
		//#######################################################################

		protected override Size DefaultSize
		{
			get { return (new Size(DEFAULTWIDTH, DEFAULTHEIGHT)); }
		}

		//#######################################################################
		//### AD HOC EVENT HANDLERS
		//#######################################################################

		private void Control_ValueChanged(Object sender, EventArgs e)
		{
			// Any edit in a helper-made control prompts the form to requery IsAcceptable.
			OnIsAcceptableChanged(EventArgs.Empty);
		}

		//#######################################################################
		//### PRIVATE MEMBERS
		//#######################################################################

		private Label _AddLabel(String sLabel)
		{
			// If label text is passed in, add a label before the next control.
			// Return the label object for additional formatting if needed.
			
			Label aLabel = null;
			
			// A null label yields a null result; the callers shown only call this with non-null
			// text.
			if (sLabel != null)
			{
				aLabel = new Label();
				aLabel.Font = Theme.LabelFont;
				aLabel.ForeColor = Theme.LabelColor;
				aLabel.Text = sLabel;
				aLabel.TextAlign = ContentAlignment.MiddleRight;
				aLabel.Bounds = new Rectangle(LEFT, m_nNextTop, m_nLayoutLabelWidth, CONTROLHEIGHT);
				aLabel.Parent = this;
			}
			
			return (aLabel);
		}

		//#######################################################################
		//### PRIVATE CONSTANTS
		//#######################################################################

		private const int DEFAULTWIDTH = 640;
		private const int DEFAULTHEIGHT = 424;
		private const int DEFAULTDPI = 96;
		
		public const int MARGIN = 16;
		public const int PADDING = 8;
		
		private const int LEFT = 16;
		
		private const int CONTROLHEIGHT = 24;
		private const int ROWHEIGHT = 32;
		
		private const int ACCESSORYBUTTONWIDTH = 32;
		
		//#######################################################################
		//### PRIVATE INSTANCE DATA
		//#######################################################################

		private int m_nNextTop;
		private int m_nLayoutWidth;
		private int m_nLayoutBodyWidth;
		private int m_nLayoutLabelWidth;
		private int m_nLineHeight;

		private ToolTip m_aToolTip;
	}
}
