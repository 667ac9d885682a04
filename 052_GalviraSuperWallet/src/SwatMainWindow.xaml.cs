/*
 * Shows the wallets known to WalletManager.Singleton in a list box and starts the program's own
 * window for the wallet the user opens. The list box reads a SwatListBoxSource that
 * _RefreshWalletList rebuilds from the manager, copying the cloud status text in the same step.
 * That happens on load, on WalletListChanged and when the user comes back from the program's
 * window. ShowMainWindow records the wallet, hides this window and calls the sublet, and the
 * sublet's ExitCode after that call picks between showing the list again and closing. The
 * IFormHost members pass this window to FormHostImpl, and OnClosed removes the two event handlers
 * and disposes what the constructor made.
 */
using System;
using System.IO;
using System.Windows;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.StartForms;
using Galvira.Swat;

namespace Galvira.SuperWallet
{
	//----------------------------------------------------------------------------
	///
	/// <summary>
	/// The program's first window on Windows (written for it: only the Mac copy of this window came
	/// with the program): lists the wallets of the WalletManager, opens one through the
	/// StartWalletManager, and hands the opened wallet to the sublet, which shows the program's own
	/// main window. The list comes back when the sublet's window was left by logging off.
	/// </summary>
	//----------------------------------------------------------------------------

	public partial class SwatMainWindow : Window, IStartMainWindow
	{
		/// <summary>
		/// Given to the constructor; it shows the program's window for a wallet, reports through
		/// ExitCode how that window was left, and is told to close it when the Windows session
		/// ends.
		/// </summary>
		private ISwatSublet					m_aSublet;
		/// <summary>
		/// Created with this window and owned by it; disposed in OnClosed, so it must not be used
		/// after the window closes.
		/// </summary>
		private StartWalletManagerImpl		m_aStartWalletManager;
		/// <summary>
		/// Reached by the list items through the Commands property; disposed in OnClosed together
		/// with the start manager.
		/// </summary>
		private CommandCollection			m_vCommands;
		/// <summary>
		/// The list box's ItemsSource; _RefreshWalletList rebuilds it and SelectWallet searches it
		/// for a wallet's item.
		/// </summary>
		private SwatListBoxSource			m_aListBoxSource;

		//----------------------------------------------------------------------
		//	Construction
		//----------------------------------------------------------------------

		public SwatMainWindow(ISwatSublet aSublet)
		{
			m_aSublet = aSublet;

			// Must come before the lines below, which set the named controls (caption text, both
			// buttons, list box) that InitializeComponent creates.
			InitializeComponent();

			this.Title = App.Singleton.Caption;
			m_aCaptionText.Text = App.Singleton.Caption;
			m_aNewButton.Content = Txt.GetShortcut("SwatMainWindow_NewWallet", Txt.SHORTCUT_WPF);
			m_aOpenButton.Content = Txt.GetShortcut("SwatMainWindow_OpenWallet", Txt.SHORTCUT_WPF);

			m_vCommands = new CommandCollection();
			// Both get this window, so list items and the start manager can reach back through the
			// internal StartWalletManager and Commands properties.
			m_aStartWalletManager = new StartWalletManagerImpl(this);
			m_aListBoxSource = new SwatListBoxSource(this);
			m_aWalletListBox.ItemsSource = m_aListBoxSource;

			// A subscription on a singleton keeps this window reachable; OnClosed removes it
			// again.
			WalletManager.Singleton.WalletListChanged += WalletManager_WalletListChanged;

			// A Windows session that ends while a wallet is open closes the sublet's window
			// first, so the wallet is saved and closed.
			Application.Current.SessionEnding += Application_SessionEnding;
		}

		//----------------------------------------------------------------------
		//	Properties used by the list items
		//----------------------------------------------------------------------

		internal StartWalletManagerImpl StartWalletManager
		{
			get { return m_aStartWalletManager; }
		}

		internal CommandCollection Commands
		{
			get { return m_vCommands; }
		}

		//----------------------------------------------------------------------
		//	IStartMainWindow
		//----------------------------------------------------------------------

		public void SelectWallet(WalletInfo aWalletInfo)
		{
			// The list is rebuilt first, so a wallet that was just added has an item to find; if
			// none matches, the selection and focus stay unchanged.
			_RefreshWalletList();

			SwatListBoxItem aItem = m_aListBoxSource.FindWalletItem(aWalletInfo);
			if (aItem != null)
			{
				m_aWalletListBox.SelectedItem = aItem;
				aItem.SetFocus();
			}
		}

		public void ShowMainWindow(WalletInfo aWalletInfo)
		{
			// Both are set before the sublet runs, so they hold whichever way its window is left.
			WalletManager.Singleton.SetLastWallet(aWalletInfo);
			m_aStartWalletManager.SetAutoPushWallet(aWalletInfo);

			// The sublet's window runs modally; this window stays hidden until it is closed.
			this.Hide();
			// The lines below run only once this call has returned, and they read its result from
			// m_aSublet.ExitCode.
			m_aSublet.ShowMainWindow(aWalletInfo, null);

			// Only leaving by log-off returns to this list.
			if (m_aSublet.ExitCode == SwatAppExitCode.ExitWindowsLogoff)
			{
				// The cloud search that follows pushes the wallet when auto-upload marked it.
				this.Show();
				this.Activate();
				// Rebuilt because wallets may have changed while the list was hidden.
				_RefreshWalletList();
				m_aStartWalletManager.CloudStartRefresh();
			}
			else
			{
				// Every other way out of the program's window ends the program.
				this.Close();
			}
		}

		//----------------------------------------------------------------------
		//	IFormHost
		//----------------------------------------------------------------------

		public void ShowAlert(string sTitle, string sMessage, Action fnOK = null)
		{
			// A null title falls back to the program caption; ShowInfo and ShowConfirm do the
			// same, while both ShowPrompt overloads pass their caption unchanged.
			FormHostImpl.ShowAlert(this, sTitle ?? App.Singleton.Caption, sMessage, fnOK);
		}

		public void ShowInfo(string sTitle, string sMessage, Action fnOK = null)
		{
			FormHostImpl.ShowInfo(this, sTitle ?? App.Singleton.Caption, sMessage, fnOK);
		}

		public void ShowConfirm(string sTitle, string sMessage, Action fnOK, Action fnCancel = null)
		{
			FormHostImpl.ShowConfirm(this, sTitle ?? App.Singleton.Caption, sMessage, fnOK, fnCancel);
		}

		public void ShowPrompt(string sCaption, string sDescription)
		{
			FormHostImpl.ShowPrompt(this, sCaption, sDescription);
		}

		public void ShowPrompt(string sCaption, string sDescription, string sCancel, Action aOnCancel)
		{
			FormHostImpl.ShowPrompt(this, sCaption, sDescription, sCancel, aOnCancel);
		}

		public void HidePrompt()
		{
			FormHostImpl.HidePrompt();
		}

		public void ShowForm(FormPanel aFormPanel, object aFormObject, FormMode nFormMode)
		{
			FormHostImpl.ShowForm(this, aFormPanel, aFormObject, nFormMode);
		}

		public void ShowForm(FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
		{
			FormHostImpl.ShowForm(this, aFormPanel, vFormObjects, nStartIndex, nFormMode);
		}

		public void ShowWizard(FormWizard aWizard)
		{
			FormHostImpl.ShowWizard(this, aWizard);
		}

		public void ShowSettings(FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
		{
			FormHostImpl.ShowSettings(this, vPanels, sCaption, aSettingsObject, nFormMode);
		}

		/// <summary>
		/// WalletManager_WalletListChanged goes through this, so the list box and status text are
		/// updated by way of FormHostImpl rather than directly from the event.
		/// </summary>
		public void InvokeUI(Action fnAction)
		{
			FormHostImpl.InvokeUI(this, fnAction);
		}

		public void SelectFile(string sFilePath, string sCaption, string sFileTypeName, string[] vsAllowedFileTypes, string[] vsExcludeFileTypes, Action<string> fnFileSelected, Action fnCancel)
		{
			FormHostImpl.SelectFile(this, sFilePath, sCaption, sFileTypeName, vsAllowedFileTypes, vsExcludeFileTypes, fnFileSelected, fnCancel);
		}

		public void SaveFileAs(object aObjectToSave, string sCaption, string sFileTypeName, string sDefaultFileName, string sDefaultFileExtension, string sDefaultDestinationDirectory, Action<Stream, object, string> fnSaveFileToStream, Action fnCancel)
		{
			FormHostImpl.SaveFileAs(this, aObjectToSave, sCaption, sFileTypeName, sDefaultFileName, sDefaultFileExtension, sDefaultDestinationDirectory, fnSaveFileToStream, fnCancel);
		}

		public void PrintReport(ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			FormHostImpl.PrintReport(this, aReport, aPageFormat);
		}

		public void ShowPDF(string sFileName)
		{
			FormHostImpl.ShowPDF(this, sFileName);
		}

		//----------------------------------------------------------------------
		//	Event handlers
		//----------------------------------------------------------------------

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Order matters: the manager rescans first, so _RefreshWalletList reads the new list,
			// and the cloud refresh starts from that state.
			WalletManager.Singleton.RefreshWalletList();
			_RefreshWalletList();
			m_aStartWalletManager.CloudStartRefresh();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Both events belong to long-lived objects; without removing the handlers they would
			// still fire on a closed window and keep it in memory.
			WalletManager.Singleton.WalletListChanged -= WalletManager_WalletListChanged;
			Application.Current.SessionEnding -= Application_SessionEnding;

			m_aStartWalletManager.Dispose();
			m_vCommands.Dispose();

			// Runs last, after this window's own resources are released.
			base.OnClosed(e);
		}

		private void NewButton_Click(object sender, RoutedEventArgs e)
		{
			m_aStartWalletManager.CreateWallet();
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			m_aStartWalletManager.OpenWallet();
		}

		private void WalletManager_WalletListChanged(object sender, EventArgs e)
		{
			// _RefreshWalletList touches controls, so it is handed to InvokeUI rather than run in
			// the handler itself.
			InvokeUI(_RefreshWalletList);
		}

		private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			// e.Cancel is left alone, so the session ends; the sublet is asked to kill its window
			// with ExitWindowsSessionEnding, which is not the log-off code that brings this list
			// back.
			m_aSublet.KillMainWindow(SwatAppExitCode.ExitWindowsSessionEnding);
		}

		//----------------------------------------------------------------------
		//	Private methods
		//----------------------------------------------------------------------

		private void _RefreshWalletList()
		{
			// The whole manager is passed, and the cloud status line is read in the same call, so
			// list and status text always come from the same refresh.
			m_aListBoxSource.Update(WalletManager.Singleton);
			m_aCloudStatusText.Text = m_aStartWalletManager.CloudStatusText;
		}
	}
}
