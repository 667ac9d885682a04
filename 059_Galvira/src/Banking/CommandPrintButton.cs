using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Banking
{
	//
	// How the print & preview buttons works, when the user clicks:
	//	- shows the print options menu
	//	- if a shortcut key is pressed for printing, immediately print
	//

	/// <summary>
	/// A menu button offering print, print preview and PDF output.
	/// </summary>
	internal class CommandPrintButton : Telvolix.TelvolixMenuButton
	{
		/// <summary>
		/// Desired width of this control, not homogenized.
		/// </summary>
		internal const int WIDTH = 48;

		private ToolStripMenuItem m_aPrintMenuItem;

		private ToolStripMenuItem m_aPrintPreviewMenuItem;

		private ToolStripMenuItem m_aPrintPDFMenuItem;

		/// <summary>
		/// The dropdown opens above and to the right, since the button is expected near the bottom
		/// of the window.
		/// </summary>
		public CommandPrintButton()
		{
			// Set theme.
			MainForm.ThemeButton(this);

			// Alter existing properties.
			this.Image = (Image)MainForm.LoadSmallImage("Print.ico",
				MainForm.ShinyTheme.ShinyColorTextSecondary);
			this.AccessibleName = this.Name = Txt.Get("Print");
			this.DropDownDirection = ToolStripDropDownDirection.AboveRight;

			// Define the dropdown.
			m_aPrintMenuItem = new ToolStripMenuItem();
			m_aPrintMenuItem.Text = Txt.Get("CommandPrintButton_Print");
			m_aPrintMenuItem.Image = (Image)MainForm.LoadSmallImage("Print.ico",
				MainForm.ShinyTheme.ShinyColorTextSecondary);
			// The shortcut is shown in the menu; the Ctrl+P key handling itself depends on where
			// the menu item is hosted.
			m_aPrintMenuItem.ShortcutKeys = Keys.Control | Keys.P;
			m_aPrintPreviewMenuItem = new ToolStripMenuItem();
			m_aPrintPreviewMenuItem.Text = Txt.Get("CommandPrintButton_PrintPreview");
			m_aPrintPDFMenuItem = new ToolStripMenuItem();
			m_aPrintPDFMenuItem.Text = Txt.Get("CommandPrintButton_PrintPDF");

			// Assemble the drop down menu.
			this.DropDown.Items.Add(m_aPrintMenuItem);
			this.DropDown.Items.Add(m_aPrintPreviewMenuItem);
			this.DropDown.Items.Add(new System.Windows.Forms.ToolStripSeparator());
			this.DropDown.Items.Add(m_aPrintPDFMenuItem);

			// Attach handlers for the dropdown menu.
			m_aPrintMenuItem.Click += delegate(object sender, EventArgs e)
			{
				OnPrintClick(EventArgs.Empty);
			};
			m_aPrintPreviewMenuItem.Click += delegate(object sender, EventArgs e)
			{
				OnPrintPreviewClick(EventArgs.Empty);
			};
			m_aPrintPDFMenuItem.Click += delegate(object sender, EventArgs e)
			{
				OnPrintPDFClick(EventArgs.Empty);
			};
		}

		/// <summary>
		/// OnPrintClick is internal so other code can start printing directly, e.g. from a keyboard
		/// shortcut, without opening the menu.
		/// </summary>
		internal void OnPrintClick(EventArgs e)
		{
			if( PrintClick != null )
				PrintClick(this, e);
		}

		internal void OnPrintPreviewClick(EventArgs e)
		{
			if( PrintPreviewClick != null )
				PrintPreviewClick(this, e);
		}

		internal void OnPrintPDFClick(EventArgs e)
		{
			if( PrintPDFClick != null )
				PrintPDFClick(this, e);
		}

		public event EventHandler PrintClick;

		public event EventHandler PrintPreviewClick;

		public event EventHandler PrintPDFClick;
	}
}
