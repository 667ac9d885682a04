/*
 * Main banking window: it builds the command collection, menus, toolbar, tab control and keyboard
 * shortcuts while it is constructed, then restores its bounds and opens a starting view once it
 * has loaded. Navigation goes through CommandNavigate, which routes account views to NavigateAcct.
 * Both update m_nCurrentViewID, the tabs and the toolbar's view buttons. The form-host and
 * message-box members pass this window as owner to FormHostImpl. Closing fixes an exit code, saves
 * the window bounds unless Windows is ending the session, and disposes the menus, commands, model
 * session and views.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.StartForms;
using Galvira.SuperWallet;
using Galvira.Windows;


namespace Galvira.Banking
{
   /// <summary>
   /// Main window
   /// </summary>
   public partial class MainForm : Window, IBankingFormHost, IFormHost, IFormMessageBox, IFormSendMailHost, IMainWindow, IStartUpdate, System.Windows.Forms.IWin32Window
   {
      public const string ARG_VIEW = "-View";                          // argument: used when starting the app to select a view

      /// <summary>
      /// Pixel width used when no splitter position is stored, and when the splitter is
      /// double-clicked.
      /// </summary>
      private const int ACCTNAV_DEFAULTWIDTH = 360;                    // default width of the accounts list

      private AppImpl m_aApp;
      private Model m_aModel;
      private Payments m_aPayments;
      /// <summary>
      /// Set to Home for every account view opened through NavigateAcct, so this field only tells
      /// apart the non-account views.
      /// </summary>
      private ViewID m_nCurrentViewID;
      private MenuApp m_aMenuApp;
      private MenuAcct m_aMenuAcct;
      private MenuRemittTools m_aMenuRemittTools;
      private MenuTools m_aMenuTools;
      private MenuView m_aMenuView;
      private MenuExtras m_aMenuExtras;
      private CommandStrip m_aMainMenuCommandStrip;
      private CommandCollection m_vCommands;
      private MainToolBar m_aMainToolbar;
      private WiewTabControl m_aWiewTab;
      /// <summary>
      /// Element that last had keyboard focus, kept so OnActivated can give it focus again when the
      /// window is reactivated.
      /// </summary>
      private IInputElement m_aCurrentKeyboardFocus;
      /// <summary>
      /// Set in OnClosed so later code, such as CommandShowSettings, can tell that the window's
      /// members have already been disposed.
      /// </summary>
      private bool m_fClosed;
      /// <summary>
      /// Stays None until a command or caller sets it; OnClosing turns None into
      /// ExitDialogCooperative.
      /// </summary>
      private SwatAppExitCode m_nExitCode;
      /// <summary>
      /// Cached native window handle; it stays zero until Handle is first read after the window has
      /// a handle.
      /// </summary>
      private IntPtr m_hWnd;

      public MainForm()
      {
         InitializeComponent();

         m_aApp = (AppImpl)App.Singleton;
         m_aModel = ModelSession.Singleton.Model;
         // Payments is created with this window as its host before any menu, shortcut or view can
         // use it.
         m_aPayments = new Payments(this);

         // The platform recommendation is checked only when update checks are enabled. A non-null
         // message gets the disable hint appended and is shown as an error notification.
         if (!m_aApp.Update.UpdateDisableCheck)
         {
            string sPlatformMessage = AppPlatformVersion.GetPlatformRecommendation();

            if (sPlatformMessage != null)
            {
               sPlatformMessage = sPlatformMessage + "\n" + Txt.Get("MainForm_DisablePlatformRecommendation");
               var aNotification = new ModelNotification(null, ModelNotificationAction.None, null, null, ModelNotificationSeverity.Error,
                   null, sPlatformMessage, false, true);
               m_aModel.Notifications.PresentNotification(aNotification);
            }
         }

         // Commands must be produced before _SetupControls runs, because every menu is built from
         // this collection.
         m_vCommands = new CommandCollection();
         CommandNotification.ProduceAll(m_vCommands, this);

         Title = m_aApp.Caption + " - " + m_aModel.WalletDisplayName;
         m_aCaption.Text = m_aModel.WalletDisplayName;

         string sIcon = m_aApp.Manifest.AppIcon;

         // The icon is set only when the manifest names a file that exists under the app path;
         // otherwise the default window icon stays.
         if (!string.IsNullOrEmpty(sIcon))
         {
            string sIconPath = Path.Combine(m_aApp.AppPath, sIcon);

            if (File.Exists(sIconPath))
            {
               Icon = new BitmapImage(new Uri(sIconPath));
            }
         }

         Loaded += MainForm_Loaded;
         SizeChanged += MainForm_SizeChanged;

         _SetupControls();

         // ThreadFilterMessage is a static event, so OnClosed must remove this handler or the
         // dispatcher would keep the closed window reachable.
         System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage += ComponentDispatcher_ThreadFilterMessage;
      }

      protected override void OnActivated(EventArgs e)
      {
         bool fFocusOK = false;

         if (m_aCurrentKeyboardFocus != null)
         {
            // The field is cleared before Focus is called, so an element that fails to take focus
            // is not tried again on the next activation.
            IInputElement aCurrentKeyboardFocus = m_aCurrentKeyboardFocus;

            m_aCurrentKeyboardFocus = null;

            fFocusOK = aCurrentKeyboardFocus.Focus();
         }

         // With nothing remembered, or when Focus returns false, the home view gets focus instead.
         if (!fFocusOK)
         {
            m_aWiewHome.Select();
         }

         base.OnActivated(e);
      }

      protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
      {
         m_aCurrentKeyboardFocus = e.NewFocus;
         base.OnGotKeyboardFocus(e);
      }

      protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      {
         // Close calls that do not set an exit code count as a cooperative exit, e.g. the user
         // closing the window's frame.
         if (m_nExitCode == SwatAppExitCode.None)
         {
            m_nExitCode = SwatAppExitCode.ExitDialogCooperative;
         }

         // Save current window position & size for next time
         if (m_nExitCode != SwatAppExitCode.ExitWindowsSessionEnding)
         {
            // Bounds are written on every exit except a Windows session end.
            AppWindowBounds.Save(this, "TopBankingFormBounds");
         }

         // Tabs are closed here, while every field is still set; OnClosed then disposes the tab
         // control itself.
         m_aWiewTab.CloseAllTabs();
      }

      protected override void OnClosed(EventArgs e)
      {
         m_fClosed = true;

         // Removed first, so no user-activity callback can reach a window whose fields are being
         // nulled.
         System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage -= ComponentDispatcher_ThreadFilterMessage;

         if (m_aMenuApp != null)
         {
            m_aMenuApp.Dispose();
            m_aMenuApp = null;
         }

         if (m_aMenuAcct != null)
         {
            m_aMenuAcct.Dispose();
            m_aMenuAcct = null;
         }

         if (m_aMenuRemittTools != null)
         {
            m_aMenuRemittTools.Dispose();
            m_aMenuRemittTools = null;
         }

         if (m_aMenuTools != null)
         {
            m_aMenuTools.Dispose();
            m_aMenuTools = null;
         }

         if (m_aMenuView != null)
         {
            m_aMenuView.Dispose();
            m_aMenuView = null;
         }

         if (m_aMenuExtras != null)
         {
            m_aMenuExtras.Dispose();
            m_aMenuExtras = null;
         }

         if (m_aMainMenuCommandStrip != null)
         {
            m_aMainMenuCommandStrip.Dispose();
            m_aMainMenuCommandStrip = null;
         }

         if (m_aWiewHome != null)
         {
            m_aWiewHome.Dispose();
            m_aWiewHome = null;
         }

         if (m_aMainToolbar != null)
         {
            m_aMainToolbar.Dispose();
            m_aMainToolbar = null;
         }

         if (m_vCommands != null)
         {
            m_vCommands.Dispose();
            m_vCommands = null;
         }

         // The model session is disposed after every menu, toolbar and command that was built on
         // it, and before the tab control.
         ModelSession.Singleton.Dispose();

         m_aApp = null;
         m_aModel = null;
         m_aPayments = null;
         m_aMainMenu = null;

         if (m_aWiewTab != null)
         {
            m_aWiewTab.Dispose();
            m_aWiewTab = null;
         }

         m_aCurrentKeyboardFocus = null;
      }

      /// <summary>
      /// Callers set this before Close to choose the exit reason; OnClosing reads it to decide
      /// whether bounds are saved.
      /// </summary>
      internal SwatAppExitCode ExitCode
      {
         get { return m_nExitCode; }
         set { m_nExitCode = value; }
      }

      private void MainForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Bounds are restored under the same key that OnClosing saves them to.
         AppWindowBounds.Restore(this, "TopBankingFormBounds");

         BeginInit();
         _LoadTimeInit();

         ViewID nCurrentViewID = ViewID.Home;
         string sView = m_aApp.Args.GetStringOption(ARG_VIEW);

         if (sView != null)
         {
            // The option value is prefixed with "View", so "-View Payments" looks up
            // "ViewPayments"; an unknown name gives None and falls back to Home.
            nCurrentViewID = ViewName.GetViewID("View" + sView);

            if (nCurrentViewID == ViewID.None)
            {
               nCurrentViewID = ViewID.Home;
            }
         }

         // Navigating to Home can end on the Welcome view when there is no default account, which
         // is why m_nCurrentViewID is checked next rather than the requested view.
         CommandNavigate(nCurrentViewID);

         if (m_nCurrentViewID == ViewID.Welcome)
         {
            m_aWiewTab.SelectFirstTab();
         }
         else
         {
            m_aWiewHome.Select();
         }

         if (ModelSession.Singleton.RundrufOnStart)
         {
            // The flag is cleared before sending, so the send/receive at start runs once per
            // session even if the window loads again.
            ModelSession.Singleton.RundrufOnStart = false;
            Galvira.BankingForms.Banking.SendReceiveAll(this, OnlineSendReceiveFlags.None);
         }

         EndInit();
      }

      private void MainForm_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         double nAcctNavColumnActualWidth = m_aAcctNavColumn.ActualWidth;
         double nSplitterColumnActualWidth = m_aSplitterColumn.ActualWidth;
         double nContentColumnActualWidth = m_aContentColumn.ActualWidth;

         // A zero width means the grid has not been laid out yet, so the widths cannot be
         // balanced.
         if (nAcctNavColumnActualWidth == 0 || nSplitterColumnActualWidth == 0 || nContentColumnActualWidth == 0)
         {
            return;
         }

         double nGridActualWidth = m_aMainGrid.ActualWidth;

         // Example: grid 1000, accounts 360, splitter 5, content 700 gives 1065 > 1000, so the
         // accounts column becomes 1000 - 5 - 700 = 295 pixels.
         if (nAcctNavColumnActualWidth + nSplitterColumnActualWidth + nContentColumnActualWidth > nGridActualWidth)
         {
            // Shrink the accounts list to make space for the content area
            double nNewAcctNavColumnWidth = nGridActualWidth - nSplitterColumnActualWidth - nContentColumnActualWidth;
            m_aAcctNavColumn.Width = new GridLength(nNewAcctNavColumnWidth, GridUnitType.Pixel);
         }
      }

      private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
      {
         // The actual width is truncated to whole pixels. Only a finished drag is stored; a
         // double-click reset is not written to settings.
         int value = (int)m_aAcctNavColumn.ActualWidth;
         App.Singleton.Settings.SetIntValue("MainForm_SplitterDistance", value);
      }

      private void Splitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         m_aAcctNavColumn.Width = new GridLength(ACCTNAV_DEFAULTWIDTH, GridUnitType.Pixel);
      }

      private void ComponentDispatcher_ThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
      {
         const int WM_KEYFIRST = 0x100;
         const int WM_KEYLAST = 0x10F;
         const int WM_MOUSEFIRST = 0x0200;
         const int WM_MOUSELAST = 0x020f;

         // Keyboard messages and mouse messages count as user activity. The strict lower bound
         // leaves out WM_MOUSEFIRST itself, which is WM_MOUSEMOVE, so plain mouse movement is not
         // reported.
         if ((msg.message >= WM_KEYFIRST && msg.message <= WM_KEYLAST) ||
             (msg.message > WM_MOUSEFIRST && msg.message <= WM_MOUSELAST))
         {
            FormWindows.OnUserActivity(this, EventArgs.Empty);
         }
      }

      private void _LoadTimeInit()
      {
         m_aSearchBox.Watermark = Txt.Get("MainForm_SearchAccessibleName");

         // Each keystroke in the search box updates the search without the immediate flag; Return
         // in KeyDown repeats it with the flag set.
         m_aSearchBox.TextChanged += new TextChangedEventHandler((sender, e) =>
         {
            TextBox b = (TextBox)sender;

            _StartSearch(b.Text, false);
         });

         m_aSearchBox.KeyDown += new KeyEventHandler((sender, e) =>
         {
            if (e.Key == Key.Return)
            {
               TextBox b = (TextBox)sender;

               _StartSearch(b.Text, true);
            }
         });

         // The home view is set up only after loading, since it takes this window as its host.
         m_aWiewHome.Setup(this);
      }

      private void _StartSearch(string sSearchTerm, bool fImmediately)
      {
         // A non-empty term opens the search result view once. Focus is returned to the search box
         // because navigating selects the first tab. An empty term leaves the current view in
         // place.
         if (!string.IsNullOrEmpty(sSearchTerm) && m_nCurrentViewID != ViewID.SearchResult)
         {
            CommandNavigate(ViewID.SearchResult);
            m_aSearchBox.Focus();
         }

         // The term is passed on only if the selected view is a search result view; any other view
         // ignores it.
         if (m_aWiewTab.SelectedView is IViewSearchResult obj)
         {
            obj.UpdateSearch(sSearchTerm, fImmediately);
         }
      }
      // === private: command setup ==================================================

      private void _SetupControls()
      {
         // Menus must exist before the toolbar, which is built from three of them; shortcuts only
         // add bindings to this window.
         _SetupMenu();
         _SetupShortcuts();

         m_aMainToolbar = new MainToolBar(m_aMainToolBarPanel, m_aMenuRemittTools, m_aMenuTools, m_aMenuView);
         m_aMainToolbar.Build();

         m_aWiewTab = new WiewTabControl(m_aViewTabControl);

         // Restore the position of the accounts pane
         int value = App.Singleton.Settings.GetIntValue("MainForm_SplitterDistance", ACCTNAV_DEFAULTWIDTH);
         // The stored width, or 360 when none is stored, is applied before the window is shown, so
         // the first layout already uses it.
         m_aAcctNavColumn.Width = new GridLength(value, GridUnitType.Pixel);
         m_aSplitter.DragCompleted += Splitter_DragCompleted;
         m_aSplitter.MouseDoubleClick += Splitter_MouseDoubleClick;
      }

      private void _SetupMenu()
      {
         m_aMenuApp = new MenuApp(m_vCommands, this);
         m_aMenuAcct = new MenuAcct(m_vCommands, this);
         m_aMenuRemittTools = new MenuRemittTools(m_vCommands, this);
         m_aMenuTools = new MenuTools(m_vCommands, this);
         m_aMenuView = new MenuView(m_vCommands, this);
         m_aMenuExtras = new MenuExtras(m_vCommands, this);

         {
            // The strip's order sets the menu order: the six fixed menus, then an optional OEM
            // menu, then Help last.
            m_aMainMenuCommandStrip = new CommandStrip("Main", this);
            m_aMainMenuCommandStrip.Add(m_aMenuApp);
            m_aMainMenuCommandStrip.Add(m_aMenuAcct);
            m_aMainMenuCommandStrip.Add(m_aMenuRemittTools);
            m_aMainMenuCommandStrip.Add(m_aMenuTools);
            m_aMainMenuCommandStrip.Add(m_aMenuView);
            m_aMainMenuCommandStrip.Add(m_aMenuExtras);

            // The OEM menu is added only when the OEM proxy implements IOEMForms and returns a
            // strip.
            CommandStrip aOEMMenu = (ModelOEM.OEMProxy as IOEMForms)?.CreateMenu(this);

            if (aOEMMenu != null)
            {
               m_aMainMenuCommandStrip.Add(aOEMMenu);
            }

            m_aMainMenuCommandStrip.Add(new Galvira.BankingForms.MenuHelp(m_vCommands, this));

            foreach (CommandStrip aCommandStrip in m_aMainMenuCommandStrip)
            {
               // Each submenu becomes one top-level item, and its commands are bound into this
               // window's CommandBindings.
               m_aMainMenu.Items.Add(CommandMenuBuilder.CreateMainMenuStrip(aCommandStrip, this.CommandBindings, null, true));
            }
         }
      }

      // === private ================================================================
      private static bool _RegisterSupaProtocolHandler()
      {
         try
         {
            // Any exception, or a null key at either level, makes the method return false without
            // raising.
            RegistryKey aKey = Registry.ClassesRoot.CreateSubKey("supa");

            if (aKey == null)
            {
               return false;
            }

            aKey.SetValue("URL Protocol", null);

            RegistryKey aSubKey = aKey.CreateSubKey(@"shell\open\command");

            if (aSubKey == null)
            {
               return false;
            }

            string sLocation = Assembly.GetExecutingAssembly().Location;

            // The open command starts this assembly with the URL as the quoted first argument,
            // e.g. "C:\App\x.exe" "supa:…".
            aSubKey.SetValue(null, "\"" + sLocation + "\" \"%1\"");

            return true;
         }
         catch
         {
         }

         return false;
      }

      public void ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState)
      {
         new OrderWindow().ShowOrder(this, this, aForm, ModelSession.Singleton.Model.Outbox, aOrder, nOrderType, nInitialState);
      }

      /// <summary>
      /// A modal docket gets its own window; a non-modal one uses the docket bar in this window, so
      /// all non-modal callers share it.
      /// </summary>
      public IOnlineDocket CreateDocket(string sCaption, bool fModal)
      {
         WebRequest.GetSystemWebProxy();

         if (fModal)
         {
            return new OnlineDocketWindow(this, sCaption);
         }

         return m_aMainDocketBar;
      }

      public void ShowAlert(string sTitle, string sMessage, Action fnOK = null)
      {
         // A null title falls back to the app caption; ShowInfo and ShowConfirm do the same.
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

      public void ShowWizard(FormWizard aWizard)
      {
         FormHostImpl.ShowWizard(this, aWizard);
      }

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

      public void ShowForm(FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
      {
         FormHostImpl.ShowForm(this, aFormPanel, vFormObjects, nStartIndex, nFormMode);
      }

      public void ShowSettings(FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
      {
         FormHostImpl.ShowSettings(this, vPanels, sCaption, aSettingsObject, nFormMode);
      }

      public void PrintReport(Galvira.Printing.ReportDocument aReport, Galvira.Printing.ReportPageFormat aPageFormat)
      {
         FormHostImpl.PrintReport(this, aReport, aPageFormat);
      }

      public void ShowPDF(string sFileName)
      {
         FormHostImpl.ShowPDF(this, sFileName);
      }

      public bool SendEMail(AppEmail aEmail)
      {
         return FormHostImpl.SendEMail(this, aEmail);
      }

      public CommandStrip GetCommandStrip(string sCommandStripID)
      {
         // The ID is looked up among the strips added in _SetupMenu, including the OEM and Help
         // strips.
         return (CommandStrip)m_aMainMenuCommandStrip.Get(sCommandStripID);
      }

      public void CommandNavigate(ViewID nViewID)
      {
         // Traces opens as a modal dialog sized to the work area and leaves the current view and
         // tabs unchanged.
         if (nViewID == ViewID.Traces)
         {
            OnlineTracesWindow aWindow;

            aWindow = new OnlineTracesWindow(new OnlineTracesView(m_aModel));
            aWindow.Owner = this;
            aWindow.MaxHeight = SystemParameters.WorkArea.Height;
            aWindow.ShowDialog();
            return;
         }

         if (nViewID == ViewID.Home)
         {
            CommandNavigateHome(ViewID.None);
            return;
         }

         // Account views are flags within AllAcctViews and open as a tab of the home/account view
         // instead of a tab set of their own.
         if ((nViewID & ViewID.AllAcctViews) != 0)
         {
            CommandNavigateHome(nViewID);
            return;
         }

         // Other views replace the tab set with their own tabs and open on the first one before
         // the current view is recorded.
         m_aWiewTab.AddRemoveTabs(this, nViewID);
         m_aWiewTab.SelectFirstTab();

         m_nCurrentViewID = nViewID;
         m_aMainToolbar.UpdateViewButtons(m_nCurrentViewID);
      }

      public void CommandNavigateHome(ViewID nViewID = ViewID.None)
      {
         // Without a selection, the default account is selected; with no default account the
         // Welcome view is shown. With a selection, a null choice keeps the one already made.
         if (!ModelSession.Singleton.HaveSelection)
         {
            Acct aAcct = ModelSession.Singleton.GetDefaultAcct();

            if (aAcct == null)
            {
               CommandNavigate(ViewID.Welcome);
            }
            else
            {
               NavigateAcct(aAcct, nViewID);
            }
         }
         else
         {
            NavigateAcct(null, nViewID);
         }
      }

      public void CommandEditAcctList()
      {
         // Editing the account list is refused while a banking job is running; the same guard
         // protects the wizards and account forms below.
         if (Galvira.BankingForms.Banking.InProgress(this))
         {
            return;
         }

         AcctsListEditWindow aWindow;

         aWindow = new AcctsListEditWindow(this, m_aModel);
         aWindow.Owner = this;
         aWindow.ShowDialog();
      }

      public void UpdateNow(string sUpdateURL)
      {
         AppUpdateImpl aUpdate = m_aApp.Update as AppUpdateImpl;

         // The window closes only if the user confirms and the update starts; ExitDialogUpdate is
         // set first so OnClosing keeps it.
         if (aUpdate.ConfirmDoUpdate(this) && aUpdate.DoUpdate(sUpdateURL))
         {
            m_nExitCode = SwatAppExitCode.ExitDialogUpdate;
            Close();
         }
      }

      public void CommandShowSettings()
      {
         Galvira.BankingForms.BankingPanelFactory.ShowSettings(this);

         // The settings dialog can close this window, after which OnClosed has nulled the toolbar,
         // so it is rebuilt only while the window is open.
         if (!m_fClosed)
         {
            m_aMainToolbar.Build();
            m_aMainToolbar.UpdateViewButtons(m_nCurrentViewID);
         }
      }

      public void CommandShowLicenseWindow()
      {
         // Shown only while the licence asks for an owner key (as the start menu's licence command). This build has no
         // licence entry panel (StartForms leaves StartLicensePanel out), so it shows the licence status and, on OK,
         // opens the app's shop, if it has one.
         if (m_aApp.License.LicenseOwnerKeyRequired)
         {
            AppLicense aLicense = m_aApp.License;
            IAppLicenseShop aShop = m_aApp.CreateShop(null);
            string sTitle = aLicense.Policy.Description;
            string sStatus = aLicense.GetNotification().StatusText;

            // With a shop, OK in the confirmation starts a purchase for the current policy;
            // without one, the status is only shown.
            if (aShop != null)
            {
               ShowConfirm(sTitle, sStatus, () => aShop.StartPurchase(aLicense.Policy));
            }
            else
            {
               ShowInfo(sTitle, sStatus);
            }
         }
      }

      public void CommandAppLogout()
      {
         // Logout and exit are ignored while banking is in progress, so the window stays open and
         // the exit code unchanged.
         if (!ModelSession.Singleton.BankingInProgress)
         {
            m_nExitCode = SwatAppExitCode.ExitWindowsLogoff;
            Close();
         }
      }

      public void CommandAppExit()
      {
         if (!ModelSession.Singleton.BankingInProgress)
         {
            m_nExitCode = SwatAppExitCode.ExitDialogCancel;
            Close();
         }
      }

      public void CommandNewWizard(NewWizard aWizard)
      {
         if (Galvira.BankingForms.Banking.InProgress(this))
         {
            return;
         }

         // A cancelled wizard leaves no new account or contact.
         new FormWizardImpl().ShowWizard(this, aWizard);

         // A new account that is not hidden is opened on its payments view.
         Acct aNewAcct = aWizard.NewAcct;

         if (aNewAcct != null && !aNewAcct.IsHidden)
         {
            NavigateAcct(aNewAcct, ViewID.Payments);
         }

         OnlineContact aNewContact = aWizard.NewContact;

         // A new contact is synced only when the wizard asks for it through its post action.
         if (aNewContact != null && aWizard.PostAction == NewWizardPostAction.SyncNewContact)
         {
            // Sync the new contact right away
            Galvira.BankingForms.Banking.SyncContact(this, aNewContact, true, null);
         }
      }

      public IntPtr Handle
      {
         get
         {
            // The handle is cached only once it is non-zero, so an early read before the native
            // window exists is tried again on the next call.
            if (m_hWnd == IntPtr.Zero)
            {
               m_hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            }

            return m_hWnd;
         }
      }

      internal ViewID CurrentViewID
      {
         get
         {
            return m_nCurrentViewID;
         }
      }

      internal void SelectTabControl()
      {
         // Queued at Input priority, so the tab control is selected after the dispatcher has
         // handled the work already pending at higher priority.
         Dispatcher.InvokeAsync(
            new Action(() => { m_aWiewTab.Select(); }), DispatcherPriority.Input);
      }

      internal void NavigateAcct(AcctChoice aAcctChoice = null, ViewID nViewID = ViewID.None)
      {
         // With no explicit view, the account view already selected is kept. Masking with
         // AllAcctViews yields None when the current tab is not an account view.
         if (nViewID == ViewID.None)
         {
            nViewID = m_aWiewTab.SelectedViewID & ViewID.AllAcctViews;
         }

         // Every account view counts as Home for the toolbar and for m_nCurrentViewID.
         m_nCurrentViewID = ViewID.Home;
         m_aMainToolbar.UpdateViewButtons(m_nCurrentViewID);

         if (aAcctChoice != null)
         {
            // The choice is applied before the tabs are rebuilt, so SupportedViews reflects the
            // newly selected account or accounts.
            ModelSession.Singleton.SelectAcctChoice(aAcctChoice);
         }

         m_aWiewTab.AddRemoveTabs(this, ModelSession.Singleton.SupportedViews);
         // Setting the view after the tabs exist; None selects no particular account view.
         m_aWiewTab.SelectedViewID = nViewID;
      }

      internal void NewAcctWizard()
      {
         CommandNewWizard(new NewAcctWizard(m_aModel));
      }

      internal void NewEbicsWizard()
      {
         CommandNewWizard(new NewEbicsWizard(m_aModel));
      }

      internal void NewFinWizard()
      {
         CommandNewWizard(new NewFinWizard(m_aModel, false));
      }

      internal void EditAcctBalance(Acct aAcct = null)
      {
         if (Galvira.BankingForms.Banking.InProgress(this))
         {
            return;
         }

         if (aAcct == null)
         {
            // Without an argument, the session's single selected account is used; when there is
            // none, nothing is shown. ShowAcctDetails follows the same rule.
            aAcct = ModelSession.Singleton.SingleAcct;
         }

         if (aAcct != null)
         {
            m_aPayments.ShowAcctBalance(aAcct, FormMode.Edit);
         }
      }

      internal void ShowAcctDetails(Acct aAcct = null)
      {
         if (Galvira.BankingForms.Banking.InProgress(this))
         {
            return;
         }

         if (aAcct == null)
         {
            aAcct = ModelSession.Singleton.SingleAcct;
         }

         if (aAcct != null)
         {
            m_aPayments.ShowAcctDetails(aAcct, FormMode.Edit);
         }
      }

      internal CommandCollection Commands
      {
         get { return m_vCommands; }
      }

      internal Payments Payments
      {
         get { return m_aPayments; }
      }

      private void CommandPrint_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // When a view is selected but does not implement IPrintMenuCallback, CanExecute keeps its
         // default of false.
         if (m_aWiewTab?.SelectedView != null)
         {
            if (m_aWiewTab?.SelectedView is IPrintMenuCallback)
            {
               e.CanExecute = ((IPrintMenuCallback)m_aWiewTab?.SelectedView)?.CanPrint ?? false;
            }
         }
         else
         {
            e.CanExecute = false;
         }
      }

      private void CommandPrint_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         (m_aWiewTab?.SelectedView as IPrintMenuCallback)?.Print();
      }

      private void CommandPrintPreview_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         (m_aWiewTab?.SelectedView as IPrintMenuCallback)?.PrintPreview();
      }

      private void _SetupShortcuts()
      {
         _AddShortcut(Key.F5, ModifierKeys.None, new ExecutedRoutedEventHandler((d, e) =>
         {
            m_aWiewTab?.SelectedView?.Reload();
         }));

         _AddShortcut(Key.F6, ModifierKeys.None, new ExecutedRoutedEventHandler((d, e) =>
         {
            // F6 switches focus between the home view and the selected view's default control.
            if (m_aWiewHome.IsSelected)
            {
               m_aWiewTab.SelectViewDefaultControl(true);
            }
            else
            {
               m_aWiewHome.Select();
            }
         }));

         _AddShortcut(Key.F, ModifierKeys.Control, new ExecutedRoutedEventHandler((d, e) =>
         {
            m_aSearchBox.Focus();
         }));

         _AddShortcut(Key.G, ModifierKeys.Control, new ExecutedRoutedEventHandler((d, e) =>
         {
            // Ctrl+G and Ctrl+Z both start a new payment for the first account and differ only in
            // the flag passed.
            m_aPayments.NewAcctPaymt(ModelSession.Singleton.FirstAcct, false);
         }));

         _AddShortcut(Key.Z, ModifierKeys.Control, new ExecutedRoutedEventHandler((d, e) =>
         {
            m_aPayments.NewAcctPaymt(ModelSession.Singleton.FirstAcct, true);
         }));

         _AddShortcut(Key.B, ModifierKeys.Control, new ExecutedRoutedEventHandler((d, e) =>
         {
            m_aPayments.NewStmtEntry(ModelSession.Singleton.FirstAcct, true);
         }));

         // Ctrl+1 to Ctrl+8 select tabs by position.
         for (int i = 0; i < 8; i++)
         {
            _AddShortcut(Key.D1 + i, ModifierKeys.Control, new ExecutedRoutedEventHandler((sender, e) =>
            {
               // Each shortcut has its own command, so its first gesture gives the key: Ctrl+3
               // yields D3 - D1 = 2, the third tab.
               int index = (e.Command as RoutedCommand)?.InputGestures[0] is KeyGesture keyGesture ? (int)keyGesture.Key - (int)Key.D1 : 0;
               m_aWiewTab.SelectIndex(index);
            }));
         }
      }

      private void _AddShortcut(Key nKey, ModifierKeys nModifierKeys, ExecutedRoutedEventHandler aHandler)
      {
         KeyGesture aKeyGesture = new KeyGesture(nKey, nModifierKeys);
         // Each shortcut gets a new command that carries the key gesture. The binding on this
         // window handles it wherever focus is inside the window.
         RoutedCommand aRoutedCommand = new RoutedCommand();

         aRoutedCommand.InputGestures.Add(aKeyGesture);

         CommandBinding aCommandBinding = new CommandBinding(aRoutedCommand, aHandler);

         this.CommandBindings.Add(aCommandBinding);
      }
   }
}
