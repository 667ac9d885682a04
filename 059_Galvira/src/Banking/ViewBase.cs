/*
 * Base class for the main form's switchable views. The constructor records the view's identity and
 * icon. Initialize applies the theme and lets the subclass build its controls while layout is
 * suspended. ActivateView and DeactivateView move State between Visible and Idle and exchange a
 * NameValueCollection of view parameters with the subclass. RefreshView lets the subclass update,
 * then re-reads Newable and Printable into the toolbar buttons and copies BadgeText to the tab
 * item. Toolbar buttons route clicks to New, to a reload command, or to the three print paths,
 * which all build their report through OnCreateReport.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Galvira.Util;
using Galvira.Telvolix;
using Galvira.Windows;
using Galvira.Windows.Forms;
using Galvira.Printing;
using Galvira.FinModel;
using Galvira.BankingForms;
using ValueType = Galvira.FinModel.ValueType;

namespace Galvira.Banking
{
	#region ViewBase

	internal abstract class ViewBase : UserControl
	{
		/// <summary>
		/// Layout constants for derived views. For example, ViewCategories insets its tree by
		/// VIEWMARGIN on three sides and keeps VIEWPADDING above the 56-pixel toolbar.
		/// </summary>
		internal const int VIEWMARGIN = 24;
		internal const int VIEWPADDING = 16;
		internal const int VALUEWIDTH = 120;
		internal const int VALUEHEIGHT = 16;

		protected ViewBase(MainForm aMainForm, ViewID nViewID, Boolean fViewAcct)
		{
			m_aMainForm = aMainForm;
			m_nViewID = nViewID;
			m_sViewName = ViewName.GetViewName(nViewID);
			m_sViewDisplayName = ViewName.GetViewDisplayName(nViewID);
			// The resource name is built from the internal view name, not the display name.
			m_aViewSmallIcon = Resources.LoadSmallIcon("Galvira.Icons." + m_sViewName + ".ico");
			m_fViewAcct = fViewAcct;

			// This is only the initial accessible name; Initialize replaces it with the display
			// name.
			AccessibleName = m_sViewName;
		}

		protected override void Dispose(Boolean fDisposing)
		{
			if (fDisposing)
			{
				if (m_aToolTip != null)
				{
					m_aToolTip.RemoveAll();
					m_aToolTip = null;
				}

				if (m_aReloadCommand != null)
				{
					// The handler is detached before the command is disposed, so EnabledChanged
					// can no longer reach this view's button.
					m_aReloadCommand.EnabledChanged -= new EventHandler(ReloadCommand_EnabledChanged);
					m_aReloadCommand.Dispose();
					m_aReloadCommand = null;
				}
			}

			// State becomes Disposed even when fDisposing is false.
			m_nState = ViewState.Disposed;

			base.Dispose(fDisposing);
		}

		#region Properties

		public MainForm MainForm
		{
			get { return m_aMainForm; }
		}

		public Model Model
		{
			get { return m_aMainForm.Model; }
		}

		public ViewID ViewID
		{
			get { return m_nViewID; }
		}
		
		public Boolean ViewAcct
		{
			get { return m_fViewAcct; }
		}

		public String ViewDisplayName
		{
			get { return m_sViewDisplayName; }
		}

		public Icon ViewSmallIcon
		{
			get { return m_aViewSmallIcon; }
		}

		public ViewState State
		{
			get { return m_nState; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs once after construction. Layout is suspended so OnLayout is not raised for every
		/// child the subclass adds. BackColor must be set before OnInitializeComponent because
		/// AddToolBar copies it to the toolbar.
		/// </summary>
		public void Initialize(Int32 nViewWidth, Int32 nViewHeight)
		{
			Cursor.Current = Cursors.WaitCursor;

			SuspendLayout();

			AccessibleName = m_sViewDisplayName;

			Font = Galvira.Windows.Forms.Theme.FormFont;
			ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			BackColor = MainForm.ShinyTheme.ShinyColorBackground;

			OnInitializeComponent(nViewWidth, nViewHeight);
			OnInitializeComplete();

			ResumeLayout();

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// State is Visible before OnActivateView runs. After ResumeLayout, PerformLayout forces
		/// one OnLayout at the current size. The toolbar is refreshed last so that Newable and
		/// Printable can depend on what the subclass set up during activation.
		/// </summary>
		public void ActivateView(NameValueCollection vParameters)
		{
			m_nState = ViewState.Visible;

			SuspendLayout();

			OnActivateView(vParameters);

			ResumeLayout();
			PerformLayout();

			_RefreshToolBar();
		}

		/// <summary>
		/// Returns whatever the subclass wrote, or an empty collection if it wrote nothing. State
		/// becomes Idle only after the subclass has run.
		/// </summary>
		public NameValueCollection DeactivateView()
		{
			NameValueCollection vParameters = new NameValueCollection();

			OnDeactivateView(vParameters);
			m_nState = ViewState.Idle;

			return vParameters;
		}

		/// <summary>
		/// _RefreshBadge casts Tag to TelvolixTabStripItem, so the tab item must be stored in Tag
		/// before the first refresh.
		/// </summary>
		public void RefreshView()
		{
			OnRefreshView();

			_RefreshToolBar();
			_RefreshBadge();
		}

		public void SelectDefaultControl()
		{
			OnSelectDefaultControl();
		}

		public void New()
		{
			OnNew();
		}

		/// <summary>
		/// Does nothing until AddToolReload has supplied a command. The command must also implement
		/// IMainMenuItem for the cast to succeed.
		/// </summary>
		public virtual void Reload()
		{
			if (m_aReloadCommand != null)
			{
				(m_aReloadCommand as IMainMenuItem).Execute();
			}
		}

		#endregion

		#region BadgeText

		/// <summary>
		/// Null by default. _RefreshBadge copies this value onto the tab item on each refresh.
		/// </summary>
		public virtual String BadgeText
		{
			get { return null; }
		}

		#endregion

		#region Layout

		/// <summary>
		/// Subclasses receive the height left above the toolbar. For example, a 600-pixel-high view
		/// with the 56-pixel toolbar passes 544.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs aLayoutEventArgs)
		{
			base.OnLayout(aLayoutEventArgs);

			Int32 nViewWidth = Width;
			Int32 nViewHeight = Height;

			if (m_aToolBar != null)
			{
				nViewHeight -= m_aToolBar.Height;
			}
			
			OnLayout(nViewWidth, nViewHeight);
		}

		#endregion

		#region ToolBar

		protected ViewToolBar ToolBar
		{
			get { return m_aToolBar; }
		}

		/// <summary>
		/// Must be called before AddToolNew, AddToolReload or AddToolPrint, which all add to
		/// m_aToolBar. The bounds use the current size, and the bottom anchor keeps the bar at the
		/// bottom on resize.
		/// </summary>
		protected ViewToolBar AddToolBar()
		{
			m_aToolBar = new ViewToolBar();

			m_aToolBar.BackColor = BackColor;
			m_aToolBar.Bounds = new Rectangle(0, Height - 56, Width, 56);
			m_aToolBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			m_aToolBar.Parent = this;

			return m_aToolBar;
		}

		/// <summary>
		/// Separator items become ToolStripSeparator entries. Other items get Control plus their
		/// key character as a shortcut; for example, 'N' (0x4E) becomes Ctrl+N. Each click runs
		/// that item's Execute.
		/// </summary>
		protected ContextMenuStrip CreateToolNewMenu(PaymtMenu aPaymtMenu)
		{
			ContextMenuStrip aContextMenu = new ContextMenuStrip();

			foreach (PaymtMenuItem aPaymtMenuItem in aPaymtMenu.Items)
			{
				if (aPaymtMenuItem.ItemType == PaymtMenuItemType.Separator)
				{
					aContextMenu.Items.Add(new ToolStripSeparator());
					continue;
				}

				ToolStripMenuItem aMenuItem = new ToolStripMenuItem();
				aMenuItem.Text = aPaymtMenuItem.Name;

				if (aPaymtMenuItem.Icon != PaymtIcon.None)
				{
					aMenuItem.Image = m_aMainForm.GetPaymtImage(aPaymtMenuItem.Icon);
				}
				if (aPaymtMenuItem.KeyChar != '\0')
				{
					aMenuItem.ShortcutKeys = Keys.Control | (Keys)aPaymtMenuItem.KeyChar;
				}

				aMenuItem.Click += delegate(Object oSender, EventArgs aEventArgs) { aPaymtMenuItem.Execute(); };
				aContextMenu.Items.Add(aMenuItem);
			}

			return aContextMenu;
		}

		/// <summary>
		/// Clicking the button calls New, which calls OnNew. The button's Enabled state follows
		/// Newable in _RefreshToolBar.
		/// </summary>
		protected Control AddToolNew()
		{
			TelvolixButton aButton = MainForm.CreateThemedButton();
			aButton.Text = Txt.Get("ViewBase_NewButton");
			aButton.Size = new Size(80, 24);
			aButton.Click += new EventHandler(NewButton_Click);

			m_aToolBar.AddTool(aButton, 16);
			m_aNewButton = aButton;

			return aButton;
		}

		protected Control AddToolReload(ICommand aReloadCommand)
		{
			// The fallback icon name is used when the command supplies none.
			String sImageName = aReloadCommand.IconName ?? "CommandRundruf";
			sImageName += ".ico";
			
			TelvolixButton aButton = MainForm.CreateThemedButton();
			aButton.Image = MainForm.LoadSmallImage(sImageName);
			aButton.AccessibleName = aReloadCommand.Name;
			// The button starts with the command's Enabled state and then tracks it through
			// EnabledChanged.
			aButton.Enabled = aReloadCommand.Enabled;
			SetToolTip(aButton, aReloadCommand.Description + " (F5)");
			aButton.Size = new Size(24, 24);

			m_aToolBar.AddTool(aButton, 16);
			m_aReloadButton = aButton;
			m_aReloadCommand = aReloadCommand;
			aButton.Click += new EventHandler(ReloadButton_Click);
			aReloadCommand.EnabledChanged += new EventHandler(ReloadCommand_EnabledChanged);

			return aButton;
		}

		protected Control AddToolPrint()
		{
			CommandPrintButton aButton = new CommandPrintButton();
			aButton.Size = new Size(48, 24);
			aButton.PrintClick += new EventHandler(PrintButton_PrintClick);
			aButton.PrintPDFClick += new EventHandler(PrintButton_PrintPDFClick);
			aButton.PrintPreviewClick += new EventHandler(PrintButton_PrintPreviewClick);

			m_aToolBar.AddTool(aButton, 16);
			m_aPrintButton = aButton;

			return aButton;
		}

		private void NewButton_Click(Object sender, EventArgs e)
		{
			New();
		}

		private void ReloadButton_Click(Object sender, EventArgs e)
		{
			if (m_aReloadCommand != null)
			{
				(m_aReloadCommand as IMainMenuItem).Execute();
			}
		}

		private void ReloadCommand_EnabledChanged(Object sender, EventArgs e)
		{
			// Reads Enabled through IMainMenuItem, so the same cast requirement as Reload applies.
			m_aReloadButton.Enabled = (m_aReloadCommand as IMainMenuItem).Enabled;
		}

		private void PrintButton_PrintClick(Object sender, EventArgs e)
		{
			Print();
		}

		private void PrintButton_PrintPDFClick(Object sender, EventArgs e)
		{
			PrintPDF();
		}

		private void PrintButton_PrintPreviewClick(Object sender, EventArgs e)
		{
			PrintPreview();
		}

		/// <summary>
		/// One ToolTip is created on first use and shared by every control of this view. Dispose
		/// clears it.
		/// </summary>
		protected void SetToolTip(Control aControl, String sToolTipText)
		{
			if (m_aToolTip == null)
			{
				m_aToolTip = new ToolTip();
			}

			m_aToolTip.SetToolTip(aControl, sToolTipText);
		}

		#endregion

		#region Abstracts

		protected abstract void OnInitializeComponent(Int32 nViewWidth, Int32 nViewHeight);
		protected abstract void OnSelectDefaultControl();
		protected abstract void OnActivateView(NameValueCollection vViewParameters);
		protected abstract void OnDeactivateView(NameValueCollection vViewParameters);
		protected abstract void OnRefreshView();

		#endregion

		#region Virtuals

		protected virtual void OnInitializeComplete()
		{
		}

		protected virtual void OnLayout(Int32 nViewWidth, Int32 nViewHeight)
		{
		}

		protected virtual Boolean Newable
		{
			get { return true; }
		}

		protected virtual void OnNew()
		{
		}

		#endregion

		#region RefreshToolBar

		/// <summary>
		/// Buttons that were never added stay null and are skipped. Enabled is re-read from the
		/// virtual properties on each activation and refresh.
		/// </summary>
		private void _RefreshToolBar()
		{
			if (m_aNewButton != null)
			{
				m_aNewButton.Enabled = Newable;
			}
			if (m_aPrintButton != null)
			{
				m_aPrintButton.Enabled = Printable;
			}
		}

		private void _RefreshBadge()
		{
			// This throws if Tag is not a TelvolixTabStripItem.
			TelvolixTabStripItem aTabStripItem = (TelvolixTabStripItem)Tag;
			aTabStripItem.BadgeText = BadgeText;
		}

		#endregion

		#region Printing

		internal virtual Boolean Printable
		{
			get { return false; }
		}

		protected virtual Boolean PrintableSelection
		{
			get { return false; }
		}

		/// <summary>
		/// PrintableSelection decides both the report's scope and whether the dialog offers
		/// selection printing. The landscape setting chooses between the two A4 formats.
		/// </summary>
		internal virtual void Print()
		{
			Boolean fSelectionOnly = PrintableSelection;
			ReportDocument aDocument = OnCreateReport(fSelectionOnly);
			ReportPageFormat aPageFormat = (Model.Settings.PrintingTableLandscape ?
				ReportPageFormat.DefaultLandscapeA4 :
				ReportPageFormat.DefaultPortraitA4);
			PrintDocumentWin32 aPrintDocument = new PrintDocumentWin32(aDocument, aPageFormat);
			aPrintDocument.ShowPrintDialog(fSelectionOnly);
		}

		internal virtual void PrintPreview()
		{
			Boolean fSelectionOnly = PrintableSelection;
			ReportDocument aDocument = OnCreateReport(fSelectionOnly);
			ReportPageFormat aPageFormat = (Model.Settings.PrintingTableLandscape ?
				ReportPageFormat.DefaultLandscapeA4 :
				ReportPageFormat.DefaultPortraitA4);
			PrintDocumentWin32 aPrintDocument = new PrintDocumentWin32(aDocument, aPageFormat);
			aPrintDocument.ShowPrintPreviewDialog();
		}

		internal virtual void PrintPDF()
		{
			Boolean fSelectionOnly = PrintableSelection;
			ReportDocument aDocument = OnCreateReport(fSelectionOnly);
			ReportPageFormat aPageFormat = (Model.Settings.PrintingTableLandscape ?
				ReportPageFormat.DefaultLandscapeA4 :
				ReportPageFormat.DefaultPortraitA4);
			MainForm.GeneratePDF(aDocument, aPageFormat);
		}

		/// <summary>
		/// Returns null by default, so any subclass that makes Printable true supplies its own
		/// report here.
		/// </summary>
		protected virtual ReportDocument OnCreateReport(Boolean fSelectionOnly)
		{
			return null;
		}

		#endregion

		#region Fields

		private MainForm m_aMainForm;
		private ViewID m_nViewID;
		private String m_sViewName;
		private String m_sViewDisplayName;
		private Icon m_aViewSmallIcon;
		private Boolean m_fViewAcct;
		/// <summary>
		/// Starts as Idle, becomes Visible on activation and Disposed in Dispose.
		/// </summary>
		private ViewState m_nState = ViewState.Idle;
		private ToolTip m_aToolTip = null;

		private ViewToolBar m_aToolBar = null;
		private Control m_aNewButton = null;
		private Control m_aReloadButton = null;
		/// <summary>
		/// Non-null only after AddToolReload; Reload and the reload button use it.
		/// </summary>
		private ICommand m_aReloadCommand = null;
		private Control m_aPrintButton = null;

		#endregion
	}

	#endregion
}
