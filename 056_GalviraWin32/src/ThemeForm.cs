using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{
	//###########################################################################
    //### Galvira.Win32.ThemeForm
    //###########################################################################

	public class ThemeForm : Form
	{
		//#######################################################################
		//### PUBLIC CONSTRUCTORS
		//#######################################################################

		public ThemeForm(ThemePanel aPanel)
		{
			// The panel's own size at construction fixes the dialog's width and the height above
			// the button strip, so it must be sized before being passed in.
			m_aPanel = aPanel;

			// The C# form designer isn't going to handle the client panel or
			// the button panel for us.

			m_aButtonPanel = new Panel();
			m_aOKButton = new Button();
			m_aCancelButton = new Button();

			this.SuspendLayout();
			m_aButtonPanel.SuspendLayout();

			// Set up the dialog form.

			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScaleDimensions = new SizeF(96, 96);

			int nPanelDefaultWidth = m_aPanel.Width;
			int nPanelDefaultHeight = m_aPanel.Height;

			// Example: a default 640x424 panel gives a 640x480 client area with the 56-pixel
			// button strip.
			Size aClientSizeToBe = new Size(nPanelDefaultWidth, nPanelDefaultHeight + BUTTONPANELHEIGHT);

			Font = Theme.FormFont;
			BackColor = Theme.FormFillColor;
			ForeColor = Theme.FormTextColor;
			this.ClientSize = aClientSizeToBe;
			MinimumSize = new Size(320, 200);
			FormBorderStyle = FormBorderStyle.Sizable;
			StartPosition = FormStartPosition.CenterParent;
			// Escape maps to Cancel; there is no AcceptButton, so Enter never bypasses the panel's
			// validation in OKButton_Click.
			CancelButton = m_aCancelButton;
			
			// Lay out the button panel.

			m_aButtonPanel.BackColor = Theme.CommandAreaFillColor;
			// The strip starts exactly where the panel ends, so the panel's top-left anchoring at
			// the origin and this rectangle together tile the client area.
			m_aButtonPanel.Bounds = new Rectangle(0, nPanelDefaultHeight, nPanelDefaultWidth, BUTTONPANELHEIGHT);
			m_aButtonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			m_aOKButton.Font = Theme.ControlFont;
			m_aOKButton.ForeColor = Theme.ControlForeColor;
			m_aOKButton.FlatStyle = FlatStyle.System;
			m_aOKButton.Text = Txt.Get("OK");
			// Right-aligned with 16-pixel gaps: at width 640, OK sits at 640 - 32 - 176 = 432 and
			// Cancel at 536.
			m_aOKButton.Bounds = new Rectangle(nPanelDefaultWidth - 2 * 16 - 2 * BUTTONWIDTH, BUTTONTOP, BUTTONWIDTH, BUTTONHEIGHT);
			m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_aOKButton.Parent = m_aButtonPanel;
			m_aOKButton.Click += new EventHandler(this.OKButton_Click);

			m_aCancelButton.Font = Theme.ControlFont;
			m_aCancelButton.ForeColor = Theme.ControlForeColor;
			m_aCancelButton.FlatStyle = FlatStyle.System;
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Text = Txt.Get("Cancel");
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Bounds = new Rectangle(nPanelDefaultWidth - 16 - BUTTONWIDTH, BUTTONTOP, BUTTONWIDTH, BUTTONHEIGHT);
			m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_aCancelButton.Parent = m_aButtonPanel;

			// Lay out the client panel.

			m_aPanel.Location = new Point(0, 0);
			m_aPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			// Put everything in place...

			this.Controls.Add(m_aPanel);
			this.Controls.Add(m_aButtonPanel);

			m_aButtonPanel.ResumeLayout();
			this.ResumeLayout();
		}

		//#######################################################################
		//### PUBLIC METHODS
		//#######################################################################

		// At this point in the hierarchy we don't impose much of an interface
		// on our child panels other than that they accept one object as input,
		// which is the object that the dialog is configuring, and that they set
		// the IsAcceptable property to reflect whether the currently displayed
		// field settings are OK to apply, from the OK button's perspective.

		public DialogResult ShowForm(IWin32Window aOwner, object aObject)
		{
			// Copy data into the panel's controls.
			
			m_aPanel.FillIn(aObject);
			// Set before the subscription so the button reflects the filled-in values even if
			// FillIn raised no event.
			m_aOKButton.Enabled = m_aPanel.IsAcceptable;
			// Subscribed only for the lifetime of the modal loop and removed afterwards, so a
			// reused panel does not keep updating this form.
			m_aPanel.IsAcceptableChanged += this.Panel_IsAcceptableChanged;
			
			// Run the appropriate modal variant of our form.

			DialogResult nResult;
			
			if (aOwner != null)
				nResult = this.ShowDialog(aOwner);
			else
				nResult = this.ShowDialog();
			
			m_aPanel.IsAcceptableChanged -= this.Panel_IsAcceptableChanged;

			// If the user wants to keep the shiny new settings, copy the data
			// back out of the panel's controls and back to the object.

			if (nResult == DialogResult.OK)
				m_aPanel.ReadOut(aObject);

			// ReadOut runs only on OK; Cancel or closing the window leaves the object as it was.
			return (nResult);
		}

		//#######################################################################
		//### AD HOC EVENT HANDLERS
		//#######################################################################

		private void OKButton_Click(Object sender, EventArgs e)
		{
			// The OK button has no DialogResult of its own, so the form stays open unless the
			// panel's validation passes.
			if (m_aPanel.OnPanelValidate())
				this.DialogResult = DialogResult.OK;
		}

		private void Panel_IsAcceptableChanged(Object sender, EventArgs e)
		{
			m_aOKButton.Enabled = m_aPanel.IsAcceptable;
		}

		//#######################################################################
		//### PRIVATE MEMBERS
		//#######################################################################

		private const int BUTTONPANELHEIGHT = 56;
		private const int BUTTONWIDTH = 88;
		private const int BUTTONHEIGHT = 24;
		private const int BUTTONTOP = 16;
		
		private ThemePanel m_aPanel;
		private Panel m_aButtonPanel;
		private Button m_aOKButton;
		private Button m_aCancelButton;
	}
}
