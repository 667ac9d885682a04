/*
 * Runs a multi-page modal wizard: a derived class builds each page on demand from its panel
 * number, and the form caches and parents every page above a fixed Back/Next/Cancel strip. Next
 * first asks the current page to accept its input, then either closes the form with OK when the
 * page is a finish page, or picks the following number through OnGetNextPanelNumber, records the
 * current number on a history stack and switches. Back pops that stack. ShowWizard stores the
 * shared context object, shows the first page, runs the dialog and afterwards deactivates the page
 * and clears history; panel number 0 stands for "no page shown".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{
	//###########################################################################
    //### Galvira.Win32.WizardForm
    //###########################################################################

	public abstract class WizardForm : Form
	{
		//#######################################################################
		//### PUBLIC CONSTRUCTORS
		//#######################################################################

		protected WizardForm()
		{
			// Page cache keyed by panel number; ShowWizard does not clear it, so pages built in
			// one run are reused by later runs of the same form.
			m_vPanels = new Dictionary<int, WizardPanel>();
			// Non-generic stack holding boxed panel numbers, which is why Back casts the popped
			// value to int.
			m_vPanelNumberHistory = new Stack();
			
			// The C# form designer isn't going to handle the button panel for us.

			m_aButtonPanel = new Panel();
			m_aBackButton = new Button();
			m_aNextButton = new Button();
			m_aCancelButton = new Button();

			this.SuspendLayout();
			m_aButtonPanel.SuspendLayout();
			
			// Set up the dialog form.

			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScaleDimensions = new SizeF(96, 96);

			int nFormDefaultWidth = 480;
			int nFormDefaultHeight = 376;
			Size aClientSizeToBe = new Size(nFormDefaultWidth, nFormDefaultHeight);

			Font = Theme.FormFont;
			BackColor = Theme.FormFillColor;
			ForeColor = Theme.FormTextColor;
			ClientSize = aClientSizeToBe;

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// Enter triggers Next(); the Next button has no DialogResult, so it only closes the
			// form when Next() sets DialogResult on a finish page.
			AcceptButton = m_aNextButton;
			CancelButton = m_aCancelButton;
			
			// Lay out the button panel.

			m_aButtonPanel.BackColor = Theme.CommandAreaFillColor;
			// Docking to the bottom overrides the location and width given here, keeping the strip
			// full-width at the bottom with its COMMANDAREAHEIGHT height.
			m_aButtonPanel.Bounds = new Rectangle(0, aClientSizeToBe.Height - 24, aClientSizeToBe.Width, COMMANDAREAHEIGHT);
			m_aButtonPanel.Dock = DockStyle.Bottom;

			m_aBackButton.Font = Theme.ControlFont;
			m_aBackButton.ForeColor = Theme.ControlForeColor;
			m_aBackButton.FlatStyle = FlatStyle.System;
			m_aBackButton.Text = Txt.Get("Back");
			// Buttons are right-aligned, 88 wide with 16 gaps: at width 480, Back spans 168–256,
			// Next 272–360 and Cancel 376–464.
			m_aBackButton.Bounds = new Rectangle(nFormDefaultWidth - 3 * 16 - 3 * 88, 16, 88, 24);		
			m_aBackButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_aBackButton.Parent = m_aButtonPanel;

			m_aNextButton.Font = Theme.ControlFont;
			m_aNextButton.ForeColor = Theme.ControlForeColor;
			m_aNextButton.FlatStyle = FlatStyle.System;
			m_aNextButton.Text = Txt.Get("Next");
			m_aNextButton.Bounds = new Rectangle(nFormDefaultWidth - 2 * 16 - 2 * 88, 16, 88, 24);
			m_aNextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_aNextButton.Parent = m_aButtonPanel;

			m_aCancelButton.Font = Theme.ControlFont;
			m_aCancelButton.ForeColor = Theme.ControlForeColor;
			m_aCancelButton.FlatStyle = FlatStyle.System;
			m_aCancelButton.Text = Txt.Get("Cancel");
			m_aCancelButton.Bounds = new Rectangle(nFormDefaultWidth - 16 - 88, 16, 88, 24);
			m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Cancel ends the modal loop directly without consulting the current page; ShowWizard
			// still deactivates it once ShowDialog returns.
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Parent = m_aButtonPanel;
			
			// Put everything in place...

			this.Controls.Add(m_aButtonPanel);

			m_aButtonPanel.ResumeLayout();
			this.ResumeLayout();
	
			m_aBackButton.Click += this.BackButton_Click;
			m_aNextButton.Click += this.NextButton_Click;
		}

		//#######################################################################
		//### PUBLIC METHODS
		//#######################################################################

		public DialogResult ShowWizard(IWin32Window aOwner, object aContext, int nInitialPanelNumber)
		{
			// 0 is rejected because SwitchToPanel would treat it as the current "no page" number
			// and return without showing anything.
			if (nInitialPanelNumber == 0)
				throw new ArgumentOutOfRangeException("nInitialPanelNumber", "Galvira.TopForms.WizardForm.ShowWizard");

			// Set things up...

			m_aContext = aContext;
			// The context must be set first, because page creation and activation both receive it.
			SwitchToPanel(nInitialPanelNumber);

			// Run the appropriate modal variant of our form.

			DialogResult nResult;
			
			if (aOwner != null)
				nResult = this.ShowDialog(aOwner);
			else
				nResult = this.ShowDialog();
			
			// Tear things down...

			_DeactivateCurrentPanel();
			// With history empty, the first page of the next run starts with Back disabled.
			m_vPanelNumberHistory.Clear(); // Too important to leave to mere chance
			m_aContext = null;
			
			return (nResult);
		}

		//#######################################################################
		//### PUBLIC PROPERTIES
		//#######################################################################
		
		public object Context
		{
			get { return (m_aContext); }
		}
		
		public int CurrentPanelNumber
		{
			get { return (m_nCurrentPanelNumber); }
		}
		
		public WizardPanel CurrentPanel
		{
			get { return (m_aCurrentPanel); }
		}

		public bool BackEnabled
		{
			get { return (m_aBackButton.Enabled); }
			set { m_aBackButton.Enabled = value; }
		}

		public bool NextEnabled
		{
			get { return (m_aNextButton.Enabled); }
			set { m_aNextButton.Enabled = value; }
		}
		
		//#######################################################################
		//### PUBLIC METHODS
		//#######################################################################
		
		public void ClearHistory()
		{
			m_vPanelNumberHistory.Clear();
		}

		public void SwitchToPanel(int nNewPanelNumber)
		{
			// Avoid recursively calling our Enter / Leave event handlers.
			
			if (nNewPanelNumber == m_nCurrentPanelNumber)
				return;

			// Deactivate the current panel before activating the new one.
			
			_DeactivateCurrentPanel();
			
			// Lazily creates and caches the page if this is the first time its number is
			// requested.
			m_aCurrentPanel = _GetWizPanel(nNewPanelNumber);
			m_nCurrentPanelNumber = nNewPanelNumber;

			// Back is available only while there is history; Next is re-enabled on every switch so
			// a page that disabled it does not leave it stuck.
			m_aBackButton.Enabled = (m_vPanelNumberHistory.Count > 0);
			m_aNextButton.Enabled = true;
			m_aNextButton.Text = (m_aCurrentPanel.PanelFinish) ? Txt.Get("Finish") : Txt.Get("Next");
		
			m_aCurrentPanel.Visible = true;
			// Activation runs last, after the buttons are reset, so the page can adjust
			// BackEnabled, NextEnabled or call ClearHistory during activation.
			m_aCurrentPanel.PanelActivate(m_aContext);
		}

		public void Next()
		{
			// Only valid while a page is shown, i.e. during ShowWizard or after a SwitchToPanel
			// call.
			if (m_aCurrentPanel == null)
				throw new InvalidOperationException("Galvira.TopForms.WizardForm.Next");

			// Next and finish are handled here independently of the buttons...
			
			if (!m_aCurrentPanel.PanelNext(m_aContext))
				return;
			
			// Setting DialogResult on the modal form closes it, and ShowWizard then returns OK.
			if (m_aCurrentPanel.PanelFinish)
				this.DialogResult = DialogResult.OK;
			else
			{
				int nNextPanelNumber = OnGetNextPanelNumber(m_nCurrentPanelNumber);
				
				// A NeverComeBack page wipes the whole history; e.g. with 1 and 2 on the stack,
				// leaving page 3 this way shows page 4 with Back disabled and no route back to 1
				// to 3.
				if (m_aCurrentPanel.NeverComeBack)
					m_vPanelNumberHistory.Clear();
				else
					m_vPanelNumberHistory.Push(m_nCurrentPanelNumber);
				
				SwitchToPanel(nNextPanelNumber);
			}
		}
		
		public void Back()
		{
			if (m_aCurrentPanel == null)
				throw new InvalidOperationException("Galvira.TopForms.WizardForm.Back");
				
			// With no history, Back does nothing; leaving a page this way skips PanelNext, so the
			// page only gets PanelDeactivate.
			if (m_vPanelNumberHistory.Count > 0)
			{
				int nPreviousPanelNumber = (int)m_vPanelNumberHistory.Pop();
				SwitchToPanel(nPreviousPanelNumber);
			}
		}

		//#######################################################################
		//### AD HOC EVENT HANDLERS
		//#######################################################################

		private void BackButton_Click(Object sender, EventArgs e)
		{
			Back();
		}
		
		private void NextButton_Click(Object sender, EventArgs e)
		{
			Next();
		}

		//#######################################################################
		//### OVERRIDABLE EVENT HANDLERS
		//#######################################################################

		protected virtual int OnGetNextPanelNumber(int nPanelNumber)
		{
			// What to do by default? Just go to the next panel number.

			return (nPanelNumber + 1); 
		}
		
		//#######################################################################
		//### OVERRIDABLE CREATORS
		//#######################################################################
		
		protected abstract WizardPanel OnCreateWizardPanel(int nPanelNumber);

		//#######################################################################
		//### PRIVATE METHODS
		//#######################################################################
		
		private WizardPanel _GetWizPanel(int nPanelNumber)
		{
			// If panel does not exist, ask derived class to create panel,
			// cache it and return it.

			WizardPanel aPanel = null;
			// TryGetValue leaves aPanel null when the number is not cached yet.
			m_vPanels.TryGetValue(nPanelNumber, out aPanel);

			if (aPanel == null)
			{
				aPanel = OnCreateWizardPanel(nPanelNumber);
				
				if (aPanel == null)
					throw new InvalidProgramException("Galvira.TopForms.WizardForm: Failed to create WizardPanel!");

				// The new page is DPI-scaled from a 96-DPI design before being parented and sized,
				// matching the form's own scaling mode.
				aPanel.SuspendLayout();

				aPanel.AutoScaleMode = AutoScaleMode.Dpi;
				aPanel.AutoScaleDimensions = new SizeF(96, 96);
				aPanel.PerformAutoScale();
				
				aPanel.Parent = this;
				// Fills the client area above the button strip, e.g. 480x320 at 96 DPI, and
				// stretches with the form.
				aPanel.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height - m_aButtonPanel.Height);
				aPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				aPanel.ResumeLayout(true);

				// PanelEnter runs only once per page, when it is first built; later shows only get
				// PanelActivate and PanelDeactivate.
				aPanel.PanelEnter(m_aContext);

				// Cache it for later reuse.

				m_vPanels[nPanelNumber] = aPanel;
			}

			return (aPanel);
		}

		private void _DeactivateCurrentPanel()
		{
			if (m_aCurrentPanel != null)
			{
				// Resetting the number to 0 lets a later SwitchToPanel to the same page go through
				// instead of hitting the same-number early return.
				m_aCurrentPanel.Visible = false;
				m_aCurrentPanel.PanelDeactivate(m_aContext);
				m_aCurrentPanel = null;
				m_nCurrentPanelNumber = 0;
			}
		}
		
		//#######################################################################
		//### PRIVATE MEMBERS
		//#######################################################################
		
		private object m_aContext;
		/// <summary>
		/// 0 whenever no page is active.
		/// </summary>
		private int m_nCurrentPanelNumber;
		private WizardPanel m_aCurrentPanel;

		private Dictionary<int, WizardPanel> m_vPanels;
		private Stack m_vPanelNumberHistory;

		private Panel m_aButtonPanel;

		private Button m_aBackButton;
		private Button m_aNextButton;
		private Button m_aCancelButton;
		
		//#######################################################################
		//### INTERNAL CONSTANTS
		//#######################################################################

		internal const int COMMANDAREAHEIGHT = 56;
	}
}
