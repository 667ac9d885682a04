/*
 * Runs the app's launch screen. It first checks external storage and, from API 23, storage
 * permissions. It then shows the wallet list and sends each wallet action (password or fingerprint
 * login, rename, password change, defrag, delete, backups, cloud push and pull) to forms, dialogs
 * and the shared WalletManager. Startup is a static state machine in g_nState: _SetState swaps the
 * fragment in startactivity_frame. Because the state and the selected wallet are static, they
 * survive a recreated activity and are reset only when it finishes. A one-shot flag, g_fKickStart,
 * lets _KickStartWallet offer a cloud pull or fingerprint login once per arming, while
 * WalletManager events close progress dialogs and refresh the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Galvira.BotUtil;
using Galvira.SubFileSystem;
using Galvira.Forms;
using Galvira.StartForms;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Net;

using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;

using Galvira.Biometric;
using Galvira.Cloud;
using Galvira.Cloud.CloudGlue;

namespace Galvira.SuperWallet
{
  /// <summary>
  /// MainLauncher makes this the activity started from the launcher. Name fixes its Android class
  /// name instead of a generated one.
  /// </summary>
  [Activity(MainLauncher=true, Name="galvira.superwallet.StartActivity")]
  public class StartActivity : AppCompatActivity, IBotProgressDialogActivity
  {
    // Private constructs
    private const int REQUESTCODE_CLOUDPANELACTIVITY = 1;
    /// <summary>
    /// OnActivityResult acts only on REQUESTCODE_TOUCHIDACTIVITY and REQUESTCODE_SETUPACTIVITY.
    /// Results returned under the other codes fall through with no action.
    /// </summary>
    private const int REQUESTCODE_RENAMEACTIVITY = 2;
    private const int REQUESTCODE_SETUPACTIVITY = 3;
    private const int REQUESTCODE_MANAGEBACKUPS = 4;
    private const int REQUESTCODE_CHANGEPASSWORDACTIVITY = 5;
    private const int REQUESTCODE_TOUCHIDACTIVITY = 6;
    private const int REQUESTCODE_MAINACTIVITY = 7;
    /// <summary>
    /// Used for the runtime permission request and also, in ShowCloudMenu, as the menu tag of the
    /// disconnect item.
    /// </summary>
    private const int REQUESTCODE_REQUESTPERMISSIONS = 100;

    // Private members
    private WalletManager                   m_aWalletManager = null;
    private ConnectivityManager             m_aConnectivityManager = null;
    /// <summary>
    /// Theme setting read in OnCreate. OnStart compares it with the current setting and recreates
    /// the activity when they differ.
    /// </summary>
    private int                             m_nDarkTheme = 0;
    /// <summary>
    /// Static so that the static callbacks (_StartMainActivity, _Closed, the fingerprint error
    /// handler) can reach the live instance. It is null between OnDestroy and the next OnCreate.
    /// </summary>
    private static StartActivity            g_aStartActivity = null;
    /// <summary>
    /// Static, so it outlives a recreated activity (for example after a theme change). OnDestroy
    /// resets it only when IsFinishing.
    /// </summary>
    private static StartActivityState       g_nState = StartActivityState.Null;
    /// <summary>
    /// True from the first OnCreate that finds the state Null until the first OnResume in List
    /// state runs _Launch.
    /// </summary>
    private static bool                     g_fLaunch = false;
    /// <summary>
    /// One-shot request for _KickStartWallet. It is cleared there only when a qualifying wallet
    /// consumes it; otherwise it stays armed.
    /// </summary>
    private static bool                     g_fKickStart = false;
    /// <summary>
    /// The wallet that open, setup, cloud and menu actions work on, and that IsSelected reports.
    /// </summary>
    private static WalletInfo               g_aSelectedWallet = null;
    /// <summary>
    /// Kept static across the setup form so OnActivityResult can still pick up the new wallet. If
    /// both are set, the wizard wins.
    /// </summary>
    private static StartSetupPanelParams    g_aSetupParams = null;
    private static StartSetupWizard         g_aSetupWizard = null;
    /// <summary>
    /// Per instance, so a recreate after a theme change starts with an empty cache and icons are
    /// rebuilt for the new theme.
    /// </summary>
    private Dictionary<int,Drawable>        m_aIconCache = new Dictionary<int,Drawable>();


    /// <summary>
    /// Runs once, before the type is first used, so the theme and the migration flag are set before
    /// any instance is created.
    /// </summary>
    static StartActivity()
    {
      BotTheme.EstablishDarkLightTheme();
      WalletMigrator.MigrateAllWalletFiles = true;
    }

    protected override void AttachBaseContext(Context aBaseContext)
    {
      // The base context is wrapped before being passed on, so resources resolved by this activity
      // use the app's chosen locale. With no CurrentLocale the context is used unchanged.
      Galvira.AppBase.AppImpl aAppImpl = (AppBase.AppImpl)AppBase.App.Singleton;
      if (aAppImpl.CurrentLocale != null)
        aBaseContext = Bot.LocalizeContext(aBaseContext, aAppImpl.CurrentLocale);
      base.AttachBaseContext(aBaseContext);
    }

    protected override void OnCreate(Bundle aBundle)
    {
      base.OnCreate(aBundle);

      Intent aIntent = this.Intent;
      // The FINISH extra closes the activity before any state or event subscription is set up.
      // OnDestroy still runs with IsFinishing true and so clears the static state.
      if (aIntent != null && aIntent.GetBooleanExtra("FINISH", false))
      {
        // Silent Finish
        Finish();
        return;
      }
      TouchKeyAndroid.InstallTouchKeyImpl();
      // A VIEW intent carries a URL. Only data that parses as an absolute URI is stored on the app
      // singleton; anything else is dropped silently.
      if (aIntent.Action == Intent.ActionView)
      {
        // started by URL
        string sUrlRequest = aIntent.DataString;
        System.Uri aUrlRequest;
        if (System.Uri.TryCreate(sUrlRequest, UriKind.Absolute, out aUrlRequest))
        {
          Galvira.AppBase.App.Singleton.UrlRequest = aUrlRequest;
        }
      }

      // Published before any callback that reads it can fire.
      g_aStartActivity = this;
      m_aWalletManager = WalletManager.Singleton;
      m_aConnectivityManager = (ConnectivityManager)this.GetSystemService("connectivity");
      m_nDarkTheme = BotTheme.DarkLightThemeSetting;

      if ((int)Build.VERSION.SdkInt >= 24)
      {
        WebView aWebViewStartup = new Android.Webkit.WebView(this);
      }

      this.SetContentView(Resource.Layout.startactivity);
      // Only a creation that finds the state Null starts the state machine. A recreated activity
      // keeps the existing state and the launch flag.
      if (g_nState == StartActivityState.Null)
      {
        g_fLaunch = true;
        _SetState(StartActivityState.Starting);
      }

      // Each subscription is removed in OnDestroy. The manager is shared, so leaving one in place
      // would keep delivering events to a destroyed activity.
      m_aWalletManager.WalletListChanged += WalletManager_WalletListChanged;
      m_aWalletManager.AsyncCompleted += WalletManager_AsyncCompleted;
      m_aWalletManager.CloudAuthorizedChanged += WalletManager_CloudAuthorizedChanged;
      m_aWalletManager.CloudPullCompleted += WalletManager_CloudPullCompleted;
      m_aWalletManager.CloudFindAllFilesCompleted += WalletManager_CloudFindAllFilesCompleted;
    }

    protected override void OnNewIntent(Intent aIntent)
    {
      base.OnNewIntent(aIntent);
      // Same URL handling as OnCreate, for a VIEW intent delivered to the running activity.
      if (aIntent != null && aIntent.Action == Intent.ActionView)
      {
        // started by URL
        string sUrlRequest = aIntent.DataString;
        System.Uri aUrlRequest;
        if (System.Uri.TryCreate(sUrlRequest, UriKind.Absolute, out aUrlRequest))
        {
          Galvira.AppBase.App.Singleton.UrlRequest = aUrlRequest;
        }
      }
    }

    protected override void OnStart()
    {
      base.OnStart();
      // If the setting changed since OnCreate, Recreate rebuilds views and the icon cache, and the
      // remaining start logic runs in the new instance.
      if (m_nDarkTheme != BotTheme.DarkLightThemeSetting)
      {
        // Recreate for dark theme changes
        Recreate();
        return;
      }

      // Starting, Error and FailPermission re-run the checks on every start. Returning after
      // storage is mounted or permission is granted therefore moves on to List; any state not
      // listed does nothing.
      switch (g_nState)
      {
        default:
          return;
        case StartActivityState.Starting:
        case StartActivityState.Error:
        case StartActivityState.FailPermission:
        {
          // Without mounted external storage the error fragment shows the current storage state
          // text.
          if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
          {
            _SetState(StartActivityState.Error);
            return;
          }
          // Before API 23, permissions are granted at install, so the list is loaded directly.
          // From API 23, _EnsurePermissions either loads it or starts a request whose answer
          // arrives in OnRequestPermissionsResult.
          if (Galvira.BotUtil.Bot.AndroidMinVersion(BuildVersionCodes.M))
          {
            // API 23 does runtime permission requests
            if (!_EnsurePermissions())
            {
              _SetState(StartActivityState.WaitPermission);
              return;
            }
          }
          else
          {
            m_aWalletManager.RefreshWalletList();
            g_aSelectedWallet = m_aWalletManager.GetDefaultWallet();
          }
          _SetState(StartActivityState.List);
          return;
        }
        case StartActivityState.List:
        {
          // Returning to a visible list arms the kick start, so OnResume can offer a pull or
          // fingerprint login again.
          g_fKickStart = true;
          break;
        }
        case StartActivityState.WaitPermission:
        {
          // The permission dialog is open; only OnRequestPermissionsResult moves the state on.
          break;
        }
      }
    }

    protected override void OnResume()
    {
      base.OnResume();
      // Only in List state. The first resume after launch runs _Launch, which tries a cloud
      // refresh first. Later resumes only try the kick start, which does nothing unless
      // g_fKickStart is armed.
      if (g_nState == StartActivityState.List)
      {
        if (g_fLaunch)
          _Launch();
        else
          _KickStartWallet();
      }
    }

    public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, Permission[] vnGrantResults)
    {
      if (g_nState == StartActivityState.WaitPermission)
      {
        if (nRequestCode == REQUESTCODE_REQUESTPERMISSIONS)
        {
          // Only a single-permission answer is handled, matching _EnsurePermissions, which asks
          // for one permission per request. Any other length, including empty, leaves the state at
          // WaitPermission.
          if (vnGrantResults != null && vnGrantResults.Length == 1)
          {
            if (vnGrantResults[0] == Permission.Granted)
            {
              m_aWalletManager.RefreshWalletList();
              g_aSelectedWallet = m_aWalletManager.GetDefaultWallet();
              _SetState(StartActivityState.List);
            }
            else
            {
              // A denial shows the permission error. The next OnStart runs the check again and may
              // ask again.
              _SetState(StartActivityState.FailPermission);
              return;
            }
          }
        }
      }
    }

    public override void OnBackPressed()
    {
      switch (g_nState)
      {
        // Back from About returns to the list instead of leaving the activity. Every other state
        // uses the default back handling.
        case StartActivityState.About:
        {
          _SetState(StartActivityState.List);
          return;
        }
        default:
          break;
      }
      base.OnBackPressed();
    }

    protected override void OnDestroy()
    {
      // Static state is cleared only when the activity is really finishing. A destroy for
      // recreation keeps it for the next instance.
      if (IsFinishing)
      {
        g_nState = StartActivityState.Null;
        g_fLaunch = false;
        g_fKickStart = false;
        g_aSelectedWallet = null;
        g_aSetupParams = null;
        g_aSetupWizard = null;
      }

      // Null when OnCreate stopped early for the FINISH extra, in which case nothing was
      // subscribed.
      if (m_aWalletManager != null)
      {
        m_aWalletManager.WalletListChanged -= WalletManager_WalletListChanged;
        m_aWalletManager.AsyncCompleted -= WalletManager_AsyncCompleted;
        m_aWalletManager.CloudAuthorizedChanged -= WalletManager_CloudAuthorizedChanged;
        m_aWalletManager.CloudPullCompleted -= WalletManager_CloudPullCompleted;
        m_aWalletManager.CloudFindAllFilesCompleted -= WalletManager_CloudFindAllFilesCompleted;
        m_aWalletManager = null;
      }
      m_aConnectivityManager = null;
      g_aStartActivity = null;
      base.OnDestroy();
    }

    protected override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
    {
      base.OnActivityResult(nRequestCode, nResultCode, aIntent);

      switch (nRequestCode)
      {
        case REQUESTCODE_TOUCHIDACTIVITY:
        {
          // OnActivityResult runs before OnResume. Arming here lets that resume offer fingerprint
          // login for the same wallet after the fingerprint form closes.
          if (g_aSelectedWallet != null)
            g_fKickStart = true;
          return;
        }
        case REQUESTCODE_SETUPACTIVITY:
        {
          // The result code is not checked. The wallet comes from the wizard if NewWallet started
          // one, otherwise from the setup params, and the main activity opens only if the
          // selection ends up non-null. A null wizard Wallet leaves the selection null.
          if (g_aSetupWizard != null)
          {
            _SetSelectedWallet(g_aSetupWizard.Wallet);
            g_aSetupWizard = null;
          }
          else
          if (g_aSetupParams != null)
          {
            _SetSelectedWallet(g_aSetupParams.NewWalletInfo);
            g_aSetupParams = null;
          }
          if (g_aSelectedWallet != null)
            _StartMainActivity();
          return;
        }
      }
    }

    // Internal functions
    internal void SwitchToState(StartActivityState nState)
    {
      // Lets other classes in the assembly drive the state machine. A switch to the current state
      // is ignored by _SetState.
      _SetState(nState);
    }

    internal static bool IsSelected(WalletInfo aWalletInfo)
    {
      // With no selection (null) this is true only for a null argument.
      return (aWalletInfo == g_aSelectedWallet);
    }

    internal bool NetworkAvailable()
    {
      if (m_aConnectivityManager != null)
      {
        // False when the service was not obtained or there is no active network. Otherwise the
        // active network's IsAvailable flag decides.
        NetworkInfo aNetworkInfo = m_aConnectivityManager.ActiveNetworkInfo;
        if (aNetworkInfo != null && aNetworkInfo.IsAvailable)
          return true;
      }
      return false;
    }

    internal void ShowAbout()
    {
      // A running cloud operation is cancelled before the list is left.
      m_aWalletManager.CloudCancel();
      _SetState(StartActivityState.About);
    }

    internal void NewWallet()
    {
      m_aWalletManager.CloudCancel();
      // Clearing the selection first means OnActivityResult opens a wallet only if the wizard
      // supplies one.
      _SetSelectedWallet(null);

      // Note: Wallets are not CloudPulled because we are creationg a new Wallet
      g_aSetupWizard = new StartSetupWizard(m_aWalletManager);
      // Stored statically, so the wizard can still be reached in OnActivityResult if this activity
      // was recreated meanwhile.
      FormActivity.ShowWizard(g_aSetupWizard, this, REQUESTCODE_SETUPACTIVITY);
      return;
    }

    internal void ShowCloudMenu()
    {
      m_aWalletManager.CloudCancel();
      BotMenu aMenu = new BotMenu(this);
      // Adds one entry per supported service, tagged 1 with the service name in TagString. The
      // handler below also switches on 100 (disconnect), 101 (refresh) and 102 (show-all toggle).
      string[] aCloudServiceNames = CloudFactory.GetSupportedCloudServiceNames();
      foreach (string sCloudServiceName in aCloudServiceNames)
      {
        BotMenuItem aNFTMenuItem = new BotMenuItem();
        aNFTMenuItem.Text = sCloudServiceName + " ...";
        aNFTMenuItem.TagObject = 1;
        aNFTMenuItem.TagString = sCloudServiceName;
        aMenu.AddItem(aNFTMenuItem);
      }
      aMenu.AddDivider();
      // Disconnect and refresh are offered only while a cloud is available.
      if (m_aWalletManager.CloudAvailable)
      {
        BotMenuItem aDisconnectMenuItem = new BotMenuItem();
        aDisconnectMenuItem.Text = GetString(Resource.String.startactivity_disconnectcloud);
        aDisconnectMenuItem.TagObject = REQUESTCODE_REQUESTPERMISSIONS;
        aMenu.AddItem(aDisconnectMenuItem);

        BotMenuItem aRefreshMenuItem = new BotMenuItem();
        aRefreshMenuItem.Text = GetString(Resource.String.startactivity_refreshcloud);
        aRefreshMenuItem.TagObject = 101;
        aMenu.AddItem(aRefreshMenuItem);
      }

      BotMenuItem aShowAllMenuItem = new BotMenuItem();
      // The toggle's caption names the mode a tap switches to.
      aShowAllMenuItem.Text = GetString(m_aWalletManager.ShowAllFiles ? Resource.String.startactivity_showwalletsonly : Resource.String.startactivity_showallfiles);
      aShowAllMenuItem.TagObject = 102;
      aMenu.AddItem(aShowAllMenuItem);

      aMenu.Choose(delegate(object aSender, DialogClickEventArgs aClick)
      {
        BotMenuItem aMenuItem = aMenu.GetItem(aClick.Which);
        // The tag is read back by casting to int, so every item added to this menu must carry an
        // int TagObject.
        switch ((int)aMenuItem.TagObject)
        {
          case 1:
          {
            ShowCloudPanel(aMenuItem.TagString);
            break;
          }
          case REQUESTCODE_REQUESTPERMISSIONS:
          {
            m_aWalletManager.ConnectCloud(null, true);
            break;
          }
          case 101:
          {
            CloudRefresh();
            break;
          }
          case 102:
          {
            m_aWalletManager.ShowAllFiles = !m_aWalletManager.ShowAllFiles;
            break;
          }
        }
      });
    }

    internal void ShowCloudPanel(string sCloudServiceName)
    {
      ICloudService aCloudService = m_aWalletManager.Cloud;
      // The null-conditional makes a missing current service compare unequal, so a new service is
      // created. A matching name reuses the manager's current service object.
      if (aCloudService?.Name != sCloudServiceName)
      {
        // unknown/new CloudService: create a new one
        aCloudService = CloudFactory.CreateService(sCloudServiceName);
      }

      // If the factory returns null for the name, no panel is shown.
      if (aCloudService != null)
      {
        FormPanel aPanel = CloudFactory.CreatePanel(sCloudServiceName, m_aWalletManager);
        FormActivity.ShowForm(this, REQUESTCODE_CLOUDPANELACTIVITY, (FormPanelImpl)aPanel, aCloudService, FormMode.add);
      }
    }

    internal void CloudRefresh()
    { 
      // The list's cloud indicators refresh at once. The cancelable progress dialog appears only
      // if the network is up, a cloud is available and the file search actually started;
      // WalletManager_CloudFindAllFilesCompleted closes it.
      _RefreshCloudState();
      if (NetworkAvailable() && m_aWalletManager.CloudAvailable && m_aWalletManager.CloudStartFindAllFiles())
      {
        _ShowProgressDialog(AppBase.App.Singleton.Caption, Resource.String.startactivity_refreshcloud, true);
      }
    }

    internal void CloudPullWallet(WalletInfo aWalletInfo)
    {
      // The network is checked first, so the user gets an alert instead of a failing transfer.
      if (!NetworkAvailable())
      {
        BotDialogs.Alert(this, Resource.String.startactivity_networknotavailable, global::Android.Resource.String.DialogAlertTitle, null);
        return;
      }

      if (aWalletInfo != null)
      {
        // Becoming the selection matters: after a successful pull,
        // WalletManager_CloudPullCompleted runs the kick start on g_aSelectedWallet. The dialog is
        // not cancelable.
        _SetSelectedWallet(aWalletInfo);
        if (m_aWalletManager.CloudStartPullFile(aWalletInfo))
        {
          _ShowProgressDialog(aWalletInfo.WalletName, Resource.String.startactivity_cloudpull, false);
        }
      }
    }

    internal void CloudPushWallet(WalletInfo aWalletInfo)
    {
      // Mirrors CloudPullWallet for upload: network alert, selection, then a non-cancelable dialog
      // only if the push started.
      if (!NetworkAvailable())
      {
        BotDialogs.Alert(this, Resource.String.startactivity_networknotavailable, global::Android.Resource.String.DialogAlertTitle, null);
        return;
      }

      if (aWalletInfo != null)
      {
        _SetSelectedWallet(aWalletInfo);
        if (m_aWalletManager.CloudStartPushFile(aWalletInfo))
        {
          _ShowProgressDialog(aWalletInfo.WalletName, Resource.String.startactivity_cloudpush, false);
        }
      }
    }

    internal void ActivateWallet(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      if (aWalletInfo != null)
      {
        // A real wallet arms and runs the kick start directly, which may offer a cloud pull or
        // fingerprint login. A non-wallet entry that is not in use opens the context menu. An
        // in-use non-wallet does nothing.
        if (aWalletInfo.IsWallet)
        {
          // A Wallet
          g_fKickStart = true;
          _KickStartWallet();
        }
        else
        if (!aWalletInfo.InUse)
        {
          // A cloud file
          ShowContextMenu(aWalletInfo);
        }
      }
    }

    internal void LoginByPassword(WalletInfo aWalletInfo, string sPassword)
    {
      _SetSelectedWallet(aWalletInfo);
      // There is no null check, so aWalletInfo must be non-null. On failure, the manager's message
      // for the result is shown, or nothing if it has none.
      SubFileResult nResult = aWalletInfo.Open(sPassword);
      if (nResult == SubFileResult.Success)
      {
        _StartMainActivity();
      }
      else
      {
        _ShowSubFileError(nResult);
      }
    }

    internal void DefragWallet(WalletInfo aWalletInfo)
    {
      _ShowProgressDialog(aWalletInfo.WalletName, Resource.String.startactivity_defragging, false);
      // Defrag runs on a pool thread, and all dialog work returns through RunOnUiThread. The
      // closures keep this activity referenced until the work completes.
      ThreadPool.QueueUserWorkItem(delegate(Object aState)
      {
        int nSizeBefore;
        int nSizeAfter;
        bool fSuccess = aWalletInfo.Defrag(out nSizeBefore, out nSizeAfter);

        RunOnUiThread(delegate()
        {
          _DisposeProgressDialog();
          if (fSuccess)
          {
            if (nSizeBefore == nSizeAfter)
            {
              BotDialogs.Info(this, Resource.String.startactivity_defragvain, null);
            }
            else
            {
              // Sizes are shown after integer division by 1024, so 5000 and 3000 display as 4 and
              // 2. Equal sizes show the nothing-to-do message instead.
              string sText = string.Format(GetString(Resource.String.startactivity_defragsucceeded), (nSizeBefore / 1024), (nSizeAfter / 1024));
              BotDialogs.Info(this, sText, null, null);
            }
          }
          else
          {
            BotDialogs.Alert(this, Resource.String.startactivity_defragfailed, global::Android.Resource.String.DialogAlertTitle, null);
          }
        });
      });
    }

    internal void ManageBackups(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      StartBackupInfoPanel aPanel = new StartBackupInfoPanel();
      FormActivity.ShowForm(this, REQUESTCODE_MANAGEBACKUPS, (FormPanelImpl)aPanel, aWalletInfo, FormMode.edit);
    }

    internal void ManageFingerprint(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      TouchIDPanel aTouchIDPanel = new TouchIDPanel();
      // When this form returns, OnActivityResult arms the kick start for the selected wallet.
      FormActivity.ShowForm(this, REQUESTCODE_TOUCHIDACTIVITY, (FormPanelImpl)aTouchIDPanel, aWalletInfo, FormMode.add);
    }

    internal void LoginByFingerprint(AndroidX.Fragment.App.Fragment aParentFragment, WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      // The fragment becomes the parent the touch-key implementation uses for its prompt.
      TouchKeyAndroid.SetTouchKeyImplParent(aParentFragment);
      aWalletInfo.OpenWithTouchID(
        delegate(WalletInfo aOpenInfo)
        {
          // Opens the main activity for g_aSelectedWallet, not the callback's wallet.
          _StartMainActivity();
        },
        delegate(string sErrorText)
        {
          // Uses the static instance, since this activity may have been destroyed while the prompt
          // was open. A null error text shows nothing.
          if (sErrorText != null && g_aStartActivity != null)
          {
            BotDialogs.Alert(g_aStartActivity, sErrorText, global::Android.Resource.String.DialogAlertTitle, null);
          }
        });
    }

    internal void ShowRename(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      FormActivity.ShowForm(this, REQUESTCODE_RENAMEACTIVITY, new StartRenamePanel(m_aWalletManager), aWalletInfo, FormMode.add);
    }

    internal void ShowChangePassword(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      FormActivity.ShowForm(this, REQUESTCODE_CHANGEPASSWORDACTIVITY, new StartChangePasswordPanelImpl(m_aWalletManager), aWalletInfo, FormMode.add);
    }

    internal void ShowContextMenu(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);

      bool fAvailable = aWalletInfo.IsAvailable;
      bool fIsWallet = aWalletInfo.IsWallet;
      
      BotMenu aMenu = new BotMenu(this);
      aMenu.AddHeader(aWalletInfo.WalletName);
      // Push needs an authorized cloud and a local copy; pull needs only an authorized cloud.
      if (m_aWalletManager.CloudAuthorized)
      {
        if (fAvailable)
        {
          BotMenuItem aCloudPushMenuItem = new BotMenuItem();
          aCloudPushMenuItem.Text = GetString(Resource.String.startactivity_cloudpushmenuitem);
          aCloudPushMenuItem.TagObject = 1;
          aMenu.AddItem(aCloudPushMenuItem);
        }

        BotMenuItem aCloudPullMenuItem = new BotMenuItem();
        aCloudPullMenuItem.Text = GetString(Resource.String.startactivity_cloudpullmenuitem);
        aCloudPullMenuItem.TagObject = 2;
        aMenu.AddItem(aCloudPullMenuItem);
        aMenu.AddDivider();
      }

      // Rename needs a local copy. Delete is always offered, backups need a wallet, and
      // fingerprint management also needs biometric support.
      if (fAvailable)
      {
        BotMenuItem aRenameMenuItem = new BotMenuItem();
        aRenameMenuItem.Text = GetString(Resource.String.startactivity_renamemenuitem);
        aRenameMenuItem.TagObject = 3;
        aMenu.AddItem(aRenameMenuItem);
      }

      if (fIsWallet && fAvailable)
      {
        // Offered only when NumericPassword is true. Tag 4 below just sets the flag to false.
        if (aWalletInfo.NumericPassword)
        {
          BotMenuItem aAlphaPasswordMenuItem = new BotMenuItem();
          aAlphaPasswordMenuItem.Text = GetString(Resource.String.startactivity_alphapasswordmenuitem);
          aAlphaPasswordMenuItem.TagObject = 4;
          aMenu.AddItem(aAlphaPasswordMenuItem);
        }

        BotMenuItem aChangePasswordMenuItem = new BotMenuItem();
        aChangePasswordMenuItem.Text = GetString(Resource.String.startactivity_changepasswordmenuitem);
        aChangePasswordMenuItem.TagObject = 5;
        aMenu.AddItem(aChangePasswordMenuItem);

        BotMenuItem aDefragMenuItem = new BotMenuItem();
        aDefragMenuItem.Text = GetString(Resource.String.startactivity_defragmenuitem);
        aDefragMenuItem.TagObject = 6;
        aMenu.AddItem(aDefragMenuItem);
      }

      BotMenuItem aDeleteMenuItem = new BotMenuItem();
      aDeleteMenuItem.Text = GetString(Resource.String.startactivity_deletemenuitem);
      aDeleteMenuItem.TagObject = 7;
      aMenu.AddItem(aDeleteMenuItem);

      if (fIsWallet)
      {
        aMenu.AddDivider();

        BotMenuItem aBackupsMenuItem = new BotMenuItem();
        aBackupsMenuItem.Text = GetString(Resource.String.startactivity_managebackupsmenuitem);
        aBackupsMenuItem.TagObject = 8;
        aMenu.AddItem(aBackupsMenuItem);
      }

      if (fIsWallet && fAvailable && TouchKey.HasBiometricAuthentication)
      {
        aMenu.AddDivider();

        BotMenuItem aTouchIDMenuItem = new BotMenuItem();
        aTouchIDMenuItem.Text = aWalletInfo.ManageTouchKeyCaption;
        aTouchIDMenuItem.TagObject = 9;
        aMenu.AddItem(aTouchIDMenuItem);
      }

      aMenu.Choose(delegate(object aSender, DialogClickEventArgs aClick)
      {
        BotMenuItem aMenuItem = aMenu.GetItem(aClick.Which);
        // Push and pull go through helpers that ask for confirmation only when the other side
        // holds the newer copy.
        switch ((int)aMenuItem.TagObject)
        {
          case 1:
          {
            _ConfirmedPushWallet(aWalletInfo);
            break;
          }
          case 2:
          {
            _ConfirmedPullWallet(aWalletInfo);
            break;
          }
          case 3:
          {
            ShowRename(aWalletInfo);
            break;
          }
          case 4:
          {
            aWalletInfo.NumericPassword = false;
            break;
          }
          case 5:
          {
            ShowChangePassword(aWalletInfo);
            break;
          }
          case 6:
          {
            _ConfirmedDefragWallet(aWalletInfo);
            break;
          }
          case 7:
          {
            _ConfirmedDeleteWallet(aWalletInfo);
            break;
          }
          case 8:
          {
            ManageBackups(aWalletInfo);
            break;
          }
          case 9:
          {
            ManageFingerprint(aWalletInfo);
            break;
          }
          default:
            break;
        }
      });
    }

    internal void SyncWallet(WalletInfo aWalletInfo)
    {
      _SetSelectedWallet(aWalletInfo);
      // The direction follows SyncState: local-only or local-newer pushes, cloud-only or
      // cloud-newer pulls. Any other state does nothing beyond selecting the wallet.
      switch (aWalletInfo.SyncState)
      {
        default:
          break;
        case WalletSyncState.LocalOnly:
        case WalletSyncState.LocalNewer:
        {
          CloudPushWallet(aWalletInfo);
          break;
        }
        case WalletSyncState.CloudOnly:
        case WalletSyncState.CloudNewer:
        {
          CloudPullWallet(aWalletInfo);
          break;
        }
      }
    }

    internal bool DarkTheme
    {
      get
      {
        // True only when the theme setting equals 2.
        return (BotTheme.DarkLightThemeSetting == 2);
      }
    }

    internal Drawable GetIconDrawable(int nIconResID)
    {
      Drawable aIconDrawable = null;
      // One drawable per resource id is cached for this instance, and the same Drawable object is
      // returned to every caller. In dark theme it comes from BotTheme.CreateIconDrawable,
      // otherwise directly from resources.
      if (!m_aIconCache.TryGetValue(nIconResID, out aIconDrawable))
      {
        if (DarkTheme)
          aIconDrawable = BotTheme.CreateIconDrawable(this, nIconResID);
        else
          aIconDrawable = Resources.GetDrawable(nIconResID);
        m_aIconCache.Add(nIconResID, aIconDrawable);
      }
      return aIconDrawable;
    }

    // Private functions
    private void _Launch()
    {
      // Clearing the launch flag makes later resumes skip this. Arming the kick start lets
      // WalletManager_CloudFindAllFilesCompleted use it after the refresh; without network or
      // cloud authorization it runs at once.
      g_fLaunch = false;
      g_fKickStart = true;
      if (NetworkAvailable() && m_aWalletManager.CloudAuthorized)
      {
        CloudRefresh();
      }
      else
      {
        _KickStartWallet();
      }
    }

    private void _KickStartWallet()
    {
      WalletInfo aWallet = g_aSelectedWallet;
      // Only a real wallet that is not in use consumes the flag, and the flag is cleared before
      // any dialog so a later resume does not repeat it. For a local wallet: authorized cloud with
      // CloudNewer asks to pull, otherwise a wallet with CanOpenTouchID starts fingerprint login.
      // A missing local copy that is CloudOnly asks to pull. Other cases do nothing further.
      if (g_fKickStart && aWallet != null && aWallet.IsWallet && !aWallet.InUse)
      {
        g_fKickStart = false;
        if (aWallet.IsAvailable)
        {
          if (m_aWalletManager.CloudAuthorized && aWallet.SyncState == WalletSyncState.CloudNewer)
          {
            BotDialogs.Question(this, aWallet.WalletName, Resource.String.startactivity_confirmcloudpull3, delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
            {
              CloudPullWallet(aWallet);
            });
          }
          else
          if (aWallet.CanOpenTouchID())
          {
            // The prompt needs the list fragment as parent. If it is not found, the login is
            // skipped for this arming.
            AndroidX.Fragment.App.Fragment aFragment = _GetListFragment();
            if (aFragment != null)
            {
              LoginByFingerprint(aFragment, aWallet);
            }
          }
        }
        else
        if (aWallet.SyncState == WalletSyncState.CloudOnly)
        {
          BotDialogs.Question(this, aWallet.WalletName, Resource.String.startactivity_confirmcloudpull2, delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
          {
            CloudPullWallet(aWallet);
          });
        }
      }
    }

    private bool _EnsurePermissions()
    {
      Galvira.AppBase.AppImpl aAppImpl = (AppBase.AppImpl)AppBase.App.Singleton;
      // With scoped storage, no storage permission is requested.
      if (!aAppImpl.ScopedStorage)
      {
        // Write is requested first, then read, one per call. Each request returns false and its
        // answer arrives in OnRequestPermissionsResult.
        if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
        {
          // For simplicity sake we require even R/W if we only read
          string[] vsPermissions = { Android.Manifest.Permission.WriteExternalStorage };
          RequestPermissions(vsPermissions, REQUESTCODE_REQUESTPERMISSIONS);
          return false;
        }
        if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
        {
          string[] vsPermissions = { Android.Manifest.Permission.ReadExternalStorage };
          RequestPermissions(vsPermissions, REQUESTCODE_REQUESTPERMISSIONS);
          return false;
        }
      }
      // Reached only with the needed permissions held. It loads the list and selects the default
      // wallet.
      m_aWalletManager.RefreshWalletList();
      g_aSelectedWallet = m_aWalletManager.GetDefaultWallet();
      return true;
    }

    private static void _StartMainActivity()
    {
      // Static so callbacks can call it without an instance. It does nothing without a selection
      // or a live activity.
      WalletInfo aWalletInfo = g_aSelectedWallet;
      if (aWalletInfo == null)
        return;

      StartActivity aStartActivity = g_aStartActivity;
      if (aStartActivity == null)
        return;

      aStartActivity.m_aWalletManager.SetLastWallet(aWalletInfo);

      // _Closed is handed over as the callback for when the main activity ends.
      CloudGlue.Starter.StartMainActivity(aStartActivity, REQUESTCODE_MAINACTIVITY, aWalletInfo, _Closed);
    }

    private static void _Closed(WalletInfo aWalletInfo, bool fChanged)
    {
      // An upload is offered only when the main activity reported changes and this screen is still
      // alive.
      if (fChanged && g_aStartActivity != null && aWalletInfo != null)
      {
        g_aStartActivity._ConfirmUploadChangedWallet(aWalletInfo);
      }
    }

    private void _ConfirmedDeleteWallet(WalletInfo aWalletInfo)
    {
      TextView aTextView = null;
      CheckBox aCloudCheckBox = null;
      int nPadding = Bot.ScaleDP(this, 16);
      // Local deletion applies only when a local copy exists; cloud deletion is decided by the
      // manager.
      bool fDeleteLocal = aWalletInfo.IsAvailable;
      bool fDeleteCloud = m_aWalletManager.CanDeleteWalletFromCloud(aWalletInfo);

      LinearLayout aLayout = new LinearLayout(this);
      aLayout.LayoutParameters = new LinearLayout.LayoutParams(Bot.ScaleDP(this, 256), ViewGroup.LayoutParams.WrapContent);
      aLayout.Orientation = Orientation.Vertical;

      aTextView = new TextView(this);
      aTextView.Text = GetString(fDeleteLocal ? Resource.String.startactivity_confirmdelete : Resource.String.startactivity_confirmdeletecloudonly);
      aTextView.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 16);
      LinearLayout.LayoutParams aParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
      aParams.SetMargins(nPadding, nPadding, nPadding, nPadding);
      aTextView.LayoutParameters = aParams;
      aLayout.AddView(aTextView);

      // The checkbox appears only when both deletions are possible. It starts unchecked, so OK
      // then deletes only locally unless it is ticked. In every other case the computed flags are
      // passed unchanged.
      if (fDeleteLocal && fDeleteCloud)
      {
        aCloudCheckBox = new CheckBox(this);
        aCloudCheckBox.Text = GetString(Resource.String.startactivity_confirmdeletecloud);
        aCloudCheckBox.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 16);
        aParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        aParams.SetMargins(nPadding, 0, nPadding, nPadding);
        aCloudCheckBox.LayoutParameters = aParams;
        aLayout.AddView(aCloudCheckBox);
      }

      AndroidX.AppCompat.App.AlertDialog.Builder aDialogBuilder = BotDialogs.CreateAlert(this, aWalletInfo.WalletName, true);
      aDialogBuilder.SetView(aLayout);
      aDialogBuilder.SetPositiveButton(global::Android.Resource.String.Ok, delegate(object aSender, DialogClickEventArgs aClickEvent)
      {
        if (aCloudCheckBox != null)
          fDeleteCloud = aCloudCheckBox.Checked;
        m_aWalletManager.DeleteWallet(aWalletInfo, fDeleteLocal, fDeleteCloud);
      });
      // A null listener makes Cancel only close the dialog.
      aDialogBuilder.SetNegativeButton(global::Android.Resource.String.Cancel, (IDialogInterfaceOnClickListener)null);
      aDialogBuilder.Create().Show();
    }

    private void _ConfirmedPushWallet(WalletInfo aWalletInfo)
    {
      // Confirmation is asked only when the cloud copy is newer, since pushing would replace it.
      // Otherwise the push starts at once.
      if (aWalletInfo.SyncState == WalletSyncState.CloudNewer)
      {
        BotDialogs.Confirm(this, aWalletInfo.WalletName, Resource.String.startactivity_confirmcloudpush, delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
        {
          CloudPushWallet(aWalletInfo);
        });
      }
      else
        CloudPushWallet(aWalletInfo);
    }

    private void _ConfirmedPullWallet(WalletInfo aWalletInfo)
    {
      // Confirmation is asked only when the local copy is newer, since pulling would replace it.
      if (aWalletInfo.SyncState == WalletSyncState.LocalNewer)
      {
        BotDialogs.Confirm(this, aWalletInfo.WalletName, Resource.String.startactivity_confirmcloudpull, delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
        {
          CloudPullWallet(aWalletInfo);
        });
      }
      else
        CloudPullWallet(aWalletInfo);
    }

    private void _ConfirmedDefragWallet(WalletInfo aWalletInfo)
    {
      BotDialogs.Confirm(this, aWalletInfo.WalletName, Resource.String.startactivity_confirmdefragwallet, 
        delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
      {
        DefragWallet(aWalletInfo);
      });
    }

    private void _ShowProgressDialog(string sCaption, int nResID, bool fCancelable)
    {
      BotProgressDialog.ShowNewInstance(this, sCaption, GetString(nResID), fCancelable);
    }

    private void _DisposeProgressDialog()
    {
      BotProgressDialog.DismissCurrentInstance();
    }

    public void OnProgressDialogCancel()
    {
      // Cancels whatever cloud operation the manager is running.
      m_aWalletManager.CloudCancel();
    }

    private void _ShowSubFileError(SubFileResult nResult)
    {
      string sErrorMessage = WalletManager.GetErrorMessage(nResult);
      if (sErrorMessage != null)
        BotDialogs.Alert(this, sErrorMessage, global::Android.Resource.String.DialogAlertTitle, null);
    }

    private void _SetState(StartActivityState nState)
    {
      // A same-state call returns early, so the current fragment is not rebuilt.
      if (g_nState == nState)
        return;

      AndroidX.Fragment.App.Fragment aFragment = null;
      string sTag = null;
      switch (nState)
      {
        case StartActivityState.Null:
        {
          break;
        }
        case StartActivityState.Starting:
        case StartActivityState.WaitPermission:
        {
          aFragment = new StartErrorFragment();
          break;
        }
        case StartActivityState.List:
        {
          aFragment = new StartListFragment();
          // Only the list fragment gets the tag that _GetListFragment looks up.
          sTag = "StartListFragment";
          break;
        }
        case StartActivityState.Error:
        {
          StartErrorFragment aErrorFragment = new StartErrorFragment();
          // The current storage state string is formatted into the message.
          aErrorFragment.ErrorText = string.Format(GetString(Resource.String.startactivity_errorstorage), Android.OS.Environment.ExternalStorageState);
          aFragment = aErrorFragment;
          break;
        }
        case StartActivityState.FailPermission:
        {
          StartErrorFragment aErrorFragment = new StartErrorFragment();
          aErrorFragment.ErrorText = GetString(Resource.String.startactivity_failpermission);
          aFragment = aErrorFragment;
          break;
        }
        case StartActivityState.About:
        {
          aFragment = new StartAboutFragment();
          break;
        }
      }
      AndroidX.Fragment.App.FragmentTransaction aFragmentTransaction = SupportFragmentManager.BeginTransaction();
      aFragmentTransaction.Replace(Resource.Id.startactivity_frame, aFragment, sTag);
      // CommitAllowingStateLoss lets transitions run from callbacks that may arrive after the
      // activity saved its state, such as permission results. The cost is that such a change is
      // not in the saved state.
      aFragmentTransaction.CommitAllowingStateLoss();
      g_nState = nState;
    }

    private StartListFragment _GetListFragment()
    {
      return (StartListFragment)SupportFragmentManager.FindFragmentByTag("StartListFragment");
    }

    private void _SetSelectedWallet(WalletInfo aWallet)
    {
      // Only a real change refreshes the list, so selecting the same wallet again costs nothing.
      if (aWallet != g_aSelectedWallet)
      {
        g_aSelectedWallet = aWallet;
        _RefreshListItems();
      }
    }

    private void _RefreshListItems()
    {
      // A no-op unless the list is showing and its fragment can be found by tag.
      if (g_nState == StartActivityState.List)
      {
        StartListFragment aListFragment = _GetListFragment();
        if (aListFragment != null)
          aListFragment.RefreshListItems();
      }
    }

    private void _RefreshCloudState()
    {
      if (g_nState == StartActivityState.List)
      {
        StartListFragment aListFragment = _GetListFragment();
        if (aListFragment != null)
          aListFragment.RefreshCloudState();
      }
    }

    private bool _ConfirmUploadChangedWallet(WalletInfo aWallet)
    {
      // Asks only for a changed wallet, with an authorized cloud, whose sync state is not
      // LocalOnly. Either answer clears Changed so the question is not repeated; the positive
      // answer pushes first.
      if (aWallet.Changed && m_aWalletManager.CloudAuthorized && aWallet.SyncState != WalletSyncState.LocalOnly)
      {
        // Changed -- may need to update
        BotDialogs.Question(this, aWallet.FileName, Resource.String.startactivity_clouduploadquestion, delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
        {
          // Positive..
          CloudPushWallet(aWallet);
          aWallet.Changed = false;
        },
        delegate(object aSender, DialogClickEventArgs aDialogClickEvent)
        {
          // Negative
          aWallet.Changed = false;
        });
        return true;
      }
      return false;
    }

    private void WalletManager_WalletListChanged(object sender, System.EventArgs e)
    {
      // Only in List state; _RefreshListItems checks again anyway.
      if (g_nState == StartActivityState.List)
      {
        _RefreshListItems();
      }
    }

    private void WalletManager_AsyncCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // The dialog closes and cloud indicators refresh on every completion, cancelled ones
      // included. Only an error from a non-cancelled operation is shown, as a long toast.
      _DisposeProgressDialog();
      _RefreshCloudState();
      if (e.Cancelled)
        return;

      if (e.Error != null)
      {
        Toast.MakeText(this, e.Error.Message, ToastLength.Long).Show();
      }
      
    }

    private void WalletManager_CloudAuthorizedChanged(object sender, System.EventArgs e)
    {
      _RefreshCloudState();
    }

    private void WalletManager_CloudPullCompleted(object sender, AsyncCompletedEventArgs e)
    {
      _DisposeProgressDialog();
      // A successful pull re-arms the kick start and runs it on the selected wallet, the one
      // CloudPullWallet just selected.
      if (e.Error == null && !e.Cancelled)
      {
        g_fKickStart = true;
        _KickStartWallet();
      }
    }

    private void WalletManager_CloudFindAllFilesCompleted(object sender, AsyncCompletedEventArgs e)
    {
      _DisposeProgressDialog();
      // This handler does not arm the flag. The kick start acts only if it is still armed, as
      // after _Launch.
      if (e.Error == null && !e.Cancelled)
      {
        _KickStartWallet();
      }
    }
  }
}
