/*
 * Runs the start window that lists wallets and hands a chosen wallet over to a separate wallet
 * window. Opening a wallet by password, Touch ID, the setup wizard or an imported file records the
 * wallet, hides this window and lets the app delegate build the wallet window. When that window
 * closes, the wallet is closed, other file versions are removed if it was written, and the list
 * window returns. A System.Timers.Timer closes the open wallet after the configured idle timeout,
 * marshalling the close onto the main thread. The form, message box, mail, update and share
 * interfaces mostly forward to FormHostHelper, passing this window as parent where the helper
 * takes one.
 */
using System;

using AppKit;

using Foundation;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Mac;
using Galvira.Swat;

namespace Galvira.SuperWallet
{
    [Register("SwatMainWindowController")]
    public class SwatMainWindowController : NSWindowController, IFormHost, IFormMessageBox, IFormSendMailHost, StartForms.IStartUpdate, IFormShareFileHost
    {
        /// <summary>
        /// Shared WalletManager singleton; every constructor assigns it in _Initialize, so it is
        /// set before WindowDidLoad runs.
        /// </summary>
        private WalletManager m_aWalletManager;
        /// <summary>
        /// Controller of the wallet window on screen: set in _ShowWalletCompletion and cleared when
        /// that window closes, and _CloseOpenWallet does nothing while it is null.
        /// </summary>
        private NSWindowController? m_aMainController;
        private WalletInfo? m_aWalletInfo;
        /// <summary>
        /// Idle-timeout timer; created disabled in WindowDidLoad and armed only by StartTimeout.
        /// </summary>
        private System.Timers.Timer? m_aTimer;
        private Forms.CommandCollection? m_aCommandCollection;
        private StartForms.StartWalletManager? m_aStartWalletManager;
        /// <summary>
        /// Set by WillTerminate so that a wallet window closing during quit skips the cloud
        /// refresh.
        /// </summary>
        private bool m_fIsTerminating;

        /// <summary>
        /// Folder name under the app data path that becomes the wallet manager's working directory.
        /// </summary>
        private const string g_sTempDir = ".GalviraTempDir";

        [Outlet]
        NSImageView m_aCloudConnectionImageView { get; set; }

        [Outlet]
        NSTextField m_aCloudConnectionLabel { get; set; }

        /// <summary>
        /// Disposes each designer outlet that is still set and nulls it, so a second call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (m_aCloudConnectionImageView != null)
            {
                m_aCloudConnectionImageView.Dispose();
                m_aCloudConnectionImageView = null;
            }

            if (m_aCloudConnectionLabel != null)
            {
                m_aCloudConnectionLabel.Dispose();
                m_aCloudConnectionLabel = null;
            }
        }

        // Call to load from the XIB/NIB file
        public SwatMainWindowController(IntPtr handle) : base(handle)
        {
            _Initialize();
        }
        // Shared initialization code
        void _Initialize()
        {
            // All three constructors end here, so the singleton and its working path are in place
            // before any window callback.
            m_aWalletManager = WalletManager.Singleton;
            m_aWalletManager.WorkingPath = System.IO.Path.Combine(App.Singleton.AppDataPath, g_sTempDir);
        }
        // Call to load from the XIB/NIB file
        [Export("initWithCoder:")]
        public SwatMainWindowController(NSCoder coder) : base(coder)
        {
            _Initialize();
        }
        // Call to load from the XIB/NIB file
        public SwatMainWindowController() : base("SwatMainWindow")
        {
            _Initialize();
        }

        // Strongly typed window accessor
        public new SwatMainWindow Window
        {
            get
            {
                return (SwatMainWindow)base.Window;
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public Forms.CommandCollection CommandCollection
        {
            get
            {
                if (m_aCommandCollection == null) m_aCommandCollection = new Forms.CommandCollection();
                return m_aCommandCollection;
            }
        }
        public StartForms.StartWalletManager StartWalletManager
        {
            get
            {
                // Created lazily with this controller as its host, so SetAutoPushWallet,
                // CloudStartRefresh and the list refresh all go through one instance.
                if (m_aStartWalletManager == null) m_aStartWalletManager = new StartWalletManagerMac(this);
                return m_aStartWalletManager;
            }
        }
        /// <summary>
        /// True from _ShowWallet until the wallet window's WillClose; read through IsWalletOpen.
        /// </summary>
        private bool m_fWalletOpened = false;

        public bool IsWalletOpen
        {
            get
            {
                return m_fWalletOpened;
            }
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Restores the frame from the window's saved-frame string; turning cascading off keeps
            // that position instead of offsetting it.
            Window.SetFrameFrom(Window.StringWithSavedFrame());

            ShouldCascadeWindows = false;

            // Elapsed is raised on a thread-pool thread, which is why its handler goes through the
            // main-thread dispatch in _CloseOpenWallet.
            m_aTimer = new System.Timers.Timer();
            m_aTimer.Enabled = false;
            m_aTimer.Elapsed += Timer_Elapsed;

            // The theme is applied first, then the list is refreshed, trying the cloud when it is
            // available.
            ReloadTheme();

            RefreshWalletList(true);
        }

        internal void OpenWallet(WalletInfo aWalletInfo, string sPassword)
        {
            // A non-OK result shows the localized message from GetErrorMessage; a null or empty
            // message shows nothing.
            SubFileSystem.SubFileResult eResult = aWalletInfo.Open(sPassword);
            if (eResult == SubFileSystem.SubFileResult.OK)
            {
                _ShowWallet(aWalletInfo);
            }
            else
            {
                string? sError = aWalletInfo.GetErrorMessage(eResult);
                if (!string.IsNullOrEmpty(sError)) MsgBox.ShowError(Txt.Get(sError));
            }
        }

        internal void OpenWalletFingerPrint(WalletInfo aSelectedWallet)
        {
            // Success hands the opened wallet to _ShowWallet; only a non-empty error is shown, and
            // it goes to MsgBox as given, without Txt.Get.
            aSelectedWallet.OpenWithTouchID((aInfo) =>
            {
                _ShowWallet(aInfo);
            }, (sError) =>
            {
                // error or used pressed cancel
                if (!string.IsNullOrEmpty(sError)) MsgBox.ShowError(sError);
            });
        }

        /// <summary>
        /// Records the wallet, marks it as the last one used, lets the start manager pick up a
        /// pending auto push and sets the open flag, then asks the app delegate to build the wallet
        /// window; that window is wired up in _ShowWalletCompletion when the delegate calls back.
        /// </summary>
        private void _ShowWallet(WalletInfo aWalletInfo)
        {
            m_aWalletInfo = aWalletInfo;

            m_aWalletManager.SetLastWallet(aWalletInfo);

            //check if has auto push pending
            StartWalletManager.SetAutoPushWallet(aWalletInfo);

            m_fWalletOpened = true;

            SwatAppDelegate.Singleton.OpenWalletHandler(Window, aWalletInfo, _ShowWalletCompletion);
        }


        /// <summary>
        /// Brings the wallet window to the front, subscribes to its WillClose so the list can come
        /// back, and hides this window with OrderOut rather than closing it, so it can be shown
        /// again later.
        /// </summary>
        private void _ShowWalletCompletion(NSWindowController aController)
        {
            m_aMainController = aController;

            var mainWindow = m_aMainController.Window;
            mainWindow.MakeKeyAndOrderFront(this);
            mainWindow.WillClose += MainWindow_WillClose;

            Window.OrderOut(this);
        }

        private void MainWindow_WillClose(object? sender, EventArgs e)
        {
            // The sender is the close notification, whose Object is the closing window;
            // unsubscribing first keeps this handler from running again for that window.
            NSWindow? window = (sender as NSNotification)!.Object as NSWindow;
            window!.WillClose -= MainWindow_WillClose;
            // Stops the idle timer so it cannot try to close a wallet that is already closing.
            StopTimeout();

            if (m_aWalletInfo != null)
            {
                // The modification time is read before Close and compared after it; only when
                // Close changed it are the file's other versions removed, leaving the just-written
                // version as the only one.
                var lastWriteTime = m_aWalletInfo.ModifiedTime;

                m_aWalletInfo.Close();

                if (m_aWalletInfo.ModifiedTime.CompareTo(lastWriteTime) != 0)
                {
                    _RemoveOtherConflictedVersions(m_aWalletInfo);
                }

                m_aWalletInfo = null;
            }

            m_aMainController = null;

            // Brings the list window back and makes it main when it can be, then clears the open
            // flag.
            Window.MakeKeyAndOrderFront(this);
            if (Window.CanBecomeMainWindow) Window.MakeMainWindow();

            m_fWalletOpened = false;

            // While the app is terminating the cloud refresh is skipped.
            if (!m_fIsTerminating)
            {
                StartWalletManager.CloudStartRefresh();
            }
        }


        /// <summary>
        /// Uses NSFileVersion to delete every non-current version of the wallet file, such as
        /// conflict copies. Does nothing if the file has no current version; a failure is logged
        /// with the error description appended and is not rethrown.
        /// </summary>
        private void _RemoveOtherConflictedVersions(WalletInfo aWallet)
        {
            var location = NSUrl.FromFilename(aWallet.FilePath);
            var current = NSFileVersion.GetCurrentVersion(location);
            if (current != null)
            {
                NSError? error = null;
                NSFileVersion.RemoveOtherVersions(location, out error);
                if (error != null)
                {
                    string details = "NSFileVersion Failed to remove other versions";
                    if (error != null && !string.IsNullOrEmpty(error.LocalizedDescription))
                    {
                        details += error.LocalizedDescription;
                    }
                    App.Singleton.Logging.Exception(new Exception(details), string.Empty);
                }
            }
        }


        private void _OpenExistingItem()
        {
            NSOpenPanel? dialog = new();
            // RunModal returns 1 for OK; anything lower means the panel was cancelled.
            if (dialog.RunModal() < 1) return;

            string sFilePath = string.Empty;
            // If reading the selected path throws, the path stays empty and ImportFile returns
            // without doing anything.
            try
            {
                sFilePath = dialog.Url.Path ?? string.Empty;
            }
            catch (Exception)
            { }
            ImportFile(sFilePath);
        }

        private void _NewDocument()
        {
            // The setup wizard returns null unless it was accepted, and then nothing is shown.
            WalletInfo? aInfo = SwatWallet.NewWallet(m_aWalletManager);

            if (aInfo != null) _ShowWallet(aInfo);
        }

        /// <summary>
        /// Reloads the local list first; with fTryCloud set and cloud available the start manager
        /// refreshes from the cloud, otherwise the window runs its IntialLaunch step directly.
        /// </summary>
        public void RefreshWalletList(bool fTryCloud = true)
        {
            StartWalletManager.WalletManager.RefreshWalletList();

            if (fTryCloud && m_aWalletManager.CloudAvailable)
            {
                StartWalletManager.CloudStartRefresh();
            }
            else
            {
                Window.IntialLaunch();
            }
        }

        internal void OpenExistingItem()
        {
            _OpenExistingItem();
        }

        internal void NewDocumentMenuItemClicked()
        {
            _NewDocument();
        }

        internal void ReloadTheme()
        {
            // A theme is loaded and applied only when the suggested asset name differs from the
            // current one, so repeated calls with an unchanged suggestion do nothing.
            string sAssetName = AppThemeFactoryImplBase.Singleton.GetSuggestedThemeAssetName();
            if (AppThemeImplBase<NSColor>.Singleton.AssetName != sAssetName)
            {
                AppThemeImplBase<NSColor>.Singleton = AppThemeFactoryImplBase.Singleton.LoadTheme(sAssetName);

                Window.ReloadTheme();
            }
        }

        public void ImportFile(string? sFilePath)
        {
            // Null, empty or whitespace-only paths are ignored; any open wallet window is closed
            // before the file is taken in.
            if (string.IsNullOrWhiteSpace(sFilePath)) return;

            _CloseOpenWallet();

            WalletInfo? aNewWallet = null;

            // In the sandbox the path goes through SwatWallet.Import, which also requires the file
            // to exist; otherwise the manager adopts the path directly. A null result leaves the
            // list untouched.
            if (App.Singleton.AppSandboxed)
            {
                aNewWallet = SwatWallet.Import(sFilePath, m_aWalletManager);
            }
            else
            {
                aNewWallet = m_aWalletManager.AdoptFile(sFilePath);
            }

            if (aNewWallet != null)
            {
                // After the refresh, the source path is registered under the wallet's file name
                // with WalletListFolderSecurityScoped, then the new wallet is selected in the
                // list.
                RefreshWalletList(true);

                //selectwallet

                WalletListFolderSecurityScoped.RegisterUrl(sFilePath, aNewWallet.FileName);
                Window.SelectWallet(aNewWallet, true);
            }
        }

        public void WillTerminate()
        {
            m_fIsTerminating = true;
        }

        /// <summary>
        /// Must not be called before WindowDidLoad, because the timer it disables is created there.
        /// </summary>
        public void CloseOpenWallet()
        {
            m_aTimer!.Enabled = false;
            _CloseOpenWallet();
        }

        private void _CloseOpenWallet()
        {
            // Does nothing while no wallet window is open. The close runs on the main thread
            // because the timer's thread-pool callback also calls this; AbortModal then ends any
            // modal session the app is running.
            if (m_aMainController == null) return;

            InvokeOnMainThread(() =>
            {
                m_aMainController.Close();
                NSApplication.SharedApplication.AbortModal();
            });
        }

        /// <summary>
        /// Disabling the timer first makes the timeout fire once, since System.Timers.Timer repeats
        /// by default.
        /// </summary>
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            m_aTimer!.Enabled = false;
            _CloseOpenWallet();
        }

        public void StartTimeout()
        {
            if (m_aTimer != null)
            {
                m_aTimer.Enabled = false;

                // The setting is an interval in milliseconds: int.MaxValue means no timeout and
                // values below 1000 leave the timer off. For example 300000 arms a five-minute
                // close; each call restarts the countdown because the timer is disabled first.
                int m_nTempTimeout = App.Singleton.Settings.Timeout;
                if (m_nTempTimeout != int.MaxValue && m_nTempTimeout >= 1000)
                {
                    m_aTimer.Interval = m_nTempTimeout;
                    m_aTimer.Enabled = true;
                }
            }
        }
        public void StopTimeout()
        {
            if (m_aTimer != null) m_aTimer.Enabled = false;
        }

        /// <summary>
        /// Alert shown by ShowPrompt, passed by reference so FormHostHelper can keep it and later
        /// dismiss it in HidePrompt.
        /// </summary>
        NSAlert? m_aPromptAlert = null;

        // MARK: - IFormHost members

        public void ShowPrompt(string sCaption, string sDescription)
        {
            Forms.FormHostHelper.ShowPrompt(Window, ref m_aPromptAlert, sCaption, sDescription);
        }

        public void ShowPrompt(string sCaption, string sDescription, string sCancel, Action aOnCancel)
        {
            Forms.FormHostHelper.ShowPrompt(Window, ref m_aPromptAlert, sCaption, sDescription, sCancel, aOnCancel);
        }

        public void HidePrompt()
        {
            Forms.FormHostHelper.HidePrompt(ref m_aPromptAlert);
        }

        public void ShowForm(Forms.FormPanel aFormPanel, object? aFormObject, Forms.FormMode nFormMode)
        {
            // Modal windows open over this window with a 600 by 600 frame; every other mode goes
            // to FormHostHelper without a parent window.
            if (nFormMode == Forms.FormMode.ModalWindow)
            {
                Forms.FormController aController = Forms.FormController.ShowWindow(Window, nFormMode, aFormPanel, new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, new CoreGraphics.CGSize(600, 600)), aFormObject);
            }
            else
            {
                Forms.FormHostHelper.ShowForm(aFormPanel, aFormObject, nFormMode);
            }
        }

        public void ShowForm(Forms.FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, Forms.FormMode nFormMode)
        {
            Forms.FormHostHelper.ShowForm(aFormPanel, vFormObjects, nStartIndex, nFormMode);
        }

        public void ShowWizard(Forms.FormWizard aWizard)
        {
            Forms.FormHostHelper.ShowWizard(aWizard);
        }

        public void ShowSettings(Forms.FormPanel[] vPanels, string sCaption, object? aSettingsObject, Forms.FormMode nFormMode)
        {
            Forms.FormHostHelper.ShowSettings(vPanels, sCaption, aSettingsObject, nFormMode);
        }

        public void InvokeUI(Action fnAction)
        {
            Forms.FormHostHelper.InvokeUI(fnAction);
        }

        public void SelectFile(string sFilePath, string sCaption, string? sFileTypeName, string[]? vsAllowedFileTypes, 
            string[]? vsExcludeFileTypes, Action<string> fnFileSelected, Action? fnCancel)
        {
            Forms.FormHostHelper.SelectFile(sFilePath, sCaption, sFileTypeName, vsAllowedFileTypes, vsExcludeFileTypes, fnFileSelected, fnCancel);
        }

        public void PrintReport(Printing.ReportDocument aReport, Printing.ReportPageFormat aPageFormat)
        {
            Forms.FormHostHelper.PrintReport(Window, aReport, aPageFormat);
        }

        // MARK: - IFormMessageBox members

        public void ShowAlert(string sTitle, string sMessage, Action? fnOK = null)
        {
            Forms.FormHostHelper.ShowAlert(Window, sTitle, sMessage, fnOK);
        }

        public void ShowInfo(string sTitle, string sMessage, Action? fnOK = null)
        {
            Forms.FormHostHelper.ShowInfo(Window, sTitle, sMessage, fnOK);
        }

        public void ShowPDF(string sFileName)
        {
            Forms.FormHostHelper.ShowPDF(sFileName, Window);
        }

        public void ShowConfirm(string sTitle, string sMessage, Action fnOK, Action? fnCancel = null)
        {
            Forms.FormHostHelper.ShowConfirm(Window, sTitle, sMessage, fnOK, fnCancel);
        }

        // MARK: - IFormSendMailHost members

        public bool SendEMail(AppEmail? aEmail)
        {
            // A null message returns false without launching anything.
            if (aEmail == null) return false;

            return App.Singleton.LaunchEMail(aEmail);
        }


        // MARK: - StartForms.IStartUpdate members

        public void UpdateNow(string sUpdateURL)
        {
            // Expects the app's update object to be an AppUpdateImpl; the update runs with this
            // window as parent.
            var aAppUpdate = App.Singleton.Update as AppUpdateImpl;
            aAppUpdate!.Update(Window, sUpdateURL);
        }

        public bool ShareFile(string? sUrl)
        {
            return Forms.FormHostHelper.ShareFile(sUrl);
        }
    }
}
