/*
 * Runs the main macOS window that lists wallets: it lays out a header, an add button, and a cloud
 * status label and icon, and fills a table of wallet cells from a collection kept in step with the
 * shared wallet manager. When the table has no rows, a welcome view is shown instead. AwakeFromNib
 * builds the layout and subscribes to manager events. The find-all-files completion refreshes the
 * table and then calls IntialLaunch, which selects the default wallet once and may start a
 * biometric login. Cell events pass open, sync, upload, download, biometric and menu requests to
 * the window controller. Refresh is the central path: it grants folder access once, optionally
 * rebuilds the source, reconciles it with the manager, updates cloud state and swaps table and
 * welcome view visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.Biometric;
using Galvira.Cloud;
using Galvira.Forms;
using Galvira.Swat;
using Galvira.StartForms;
using Galvira.StartForms.Mac;
using Galvira.Mac;

using TH = Galvira.AppBase.AppThemeImplBase<AppKit.NSColor>;


namespace Galvira.SuperWallet
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name so the XIB can instantiate
	/// it.
	/// </summary>
	[Register ("SwatMainWindow")]
	public class SwatMainWindow : NSWindow
	{
		#region Fields

		/// <summary>
		/// Horizontal inset in points for the header, add button and table on the left and the
		/// cloud icon on the right; the table ends up 2 × 24 = 48 points narrower than the content
		/// view.
		/// </summary>
		readonly nfloat HMARGIN = 24;
		/// <summary>
		/// Distance from the bottom of the content view to the row holding the add button and the
		/// cloud icon.
		/// </summary>
		readonly nfloat VMARGIN = 16;
		/// <summary>
		/// Assigned in _Initialize; it is the source of truth for which wallets the table shows.
		/// </summary>
		WalletManager m_aWalletManager;
		/// <summary>
		/// Lets IntialLaunch run its body only once, even though the find-all-files completion that
		/// calls it can fire repeatedly.
		/// </summary>
		bool m_fLaunched;
		/// <summary>
		/// Wallet whose context menu was last requested; the command strip reads it later through a
		/// closure, so it must be set before the menu is refreshed.
		/// </summary>
		WalletInfo m_aContextMenuWalletInfo;
		NSView m_aWelcomeView;
		NSView m_aBackgroundView;
		SwatTableView m_aTableView;
		/// <summary>
		/// Table data that mirrors the manager; _RefreshTable reconciles it and a full refresh
		/// replaces it with a new instance.
		/// </summary>
		SwatWalletCollection m_aTableViewSource;
		NSImageView m_aCloudImageView;
		/// <summary>
		/// Built on the first menu request and reused for every wallet afterwards.
		/// </summary>
		MacCommandStrip m_aMenuContextWalletMac;
		/// <summary>
		/// Set the first time Refresh sees at least one wallet, so security-scoped access to
		/// external wallet files is granted once per window.
		/// </summary>
		bool m_fHaveGrantedAccess;
		#endregion

		#region Outlets

		/// <summary>
		/// The runtime connects outlets from the XIB after construction, so they are usable from
		/// AwakeFromNib on but not inside the constructors.
		/// </summary>
		[Outlet]
		NSButton m_aAddButton { get; set; }

		[Outlet]
		NSTextFieldCell m_aBanner { get; set; }

		[Outlet]
		NSTextField m_aCaptionView { get; set; }

		[Outlet]
		NSTextField m_aCloudConnectionLabel { get; set; }

		[Outlet]
		NSImageView m_aHeaderView { get; set; }

		[Outlet]
		NSImageView m_aIconView { get; set; }

		#endregion

		#region Construction

		// Called when created from unmanaged code
		public SwatMainWindow (IntPtr handle) : base (handle)
		{
			// Both construction paths share this setup, which touches only the manager because
			// outlets are not connected yet.
			_Initialize();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SwatMainWindow (NSCoder coder) : base (coder)
		{
			_Initialize();
		}

		~SwatMainWindow ()
		{
		}

		void _Initialize()
		{
			m_aWalletManager = WalletManager.Singleton;
		}

		/// <summary>
		/// Hides the base property to return the typed controller; the cast throws if a controller
		/// of another type is attached.
		/// </summary>
		public new SwatMainWindowController WindowController
		{
			get { return (SwatMainWindowController)base.WindowController; }
			set { base.WindowController = value; }
		}

		public override void AwakeFromNib()
		{
			// Order matters below: the background view is inserted beneath the first existing
			// subview, and the welcome view is added before the table so the table sits above it.
			base.AwakeFromNib();

			// Title
			this.Title = App.Singleton.Caption;

			// Background Color
			_SetBackgroundView();

			// Appearance
			if (MacVersion.IsMojaveOrHigher())
			{
				// On newer macOS versions the appearance follows the theme both ways; on older
				// ones only a dark theme forces the dark appearance and a light theme keeps the
				// default.
				this.Appearance = ((AppBase.AppTheme)TH.Singleton).IsLightTheme ?
					NSAppearance.GetAppearance(NSAppearance.NameAqua) :
					NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}
			else if (!((AppBase.AppTheme)TH.Singleton).IsLightTheme)
			{
				this.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}

			this.BackgroundColor = TH.Singleton.ShinyColorBackgroundEmpty;

			m_aHeaderView.ImageAlignment = NSImageAlignment.Left;
			m_aHeaderView.ImageScaling = NSImageScale.ProportionallyDown;
			m_aHeaderView.Image = SwatImages.CaptionImage;
			// Keeps the XIB's Y position and size and moves only the X to the left margin.
			m_aHeaderView.Frame = new CGRect (HMARGIN, m_aHeaderView.Frame.Y, m_aHeaderView.Frame.Width, m_aHeaderView.Frame.Height);

			// Banner
			m_aBanner.BackgroundColor = TH.Singleton.ShinyColorBranding;

			// Add Button
			m_aAddButton.Image = SwatImages.TinyAddImage;
			// The button frame is exactly the image size at (24, 16); because of ImageOnly, the
			// title below is not drawn on the button.
			m_aAddButton.Frame = new CGRect (HMARGIN, VMARGIN, SwatImages.TinyAddImage.Size.Width, SwatImages.TinyAddImage.Size.Height);
			m_aAddButton.Title = Txt.Get ("SwatMainForm_AddButton");
			m_aAddButton.ImagePosition = NSCellImagePosition.ImageOnly;
			m_aAddButton.ToolTip = Txt.Get ("SwatMainForm_AddButton_Tooltip");
			m_aAddButton.IgnoresMultiClick = true;

			// Sync Image
			m_aCloudImageView = new NSImageView ();
			m_aCloudImageView.Image = Image.TintImage (SwatImages.Cloud, TH.Singleton.ShinyColorTextSecondary);
			// Offset from the right edge of the window; MinXMargin and MaxYMargin keep the icon
			// pinned to the lower right when the window resizes.
			m_aCloudImageView.Frame = new CGRect (this.Frame.Width - HMARGIN - SwatImages.TinyAddImage.Size.Width, VMARGIN, SwatImages.Cloud.Size.Width, SwatImages.Cloud.Size.Height);
			// Stays hidden until _RefreshCloudState finds a cloud service.
			m_aCloudImageView.Hidden = true;
			m_aCloudImageView.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
			this.ContentView.AddSubview (m_aCloudImageView);

			// Welcome View
			_CreateWelcomeView ();

			// Sync Label
			m_aBanner.BackgroundColor = TH.Singleton.ShinyColorBranding;
			m_aCloudConnectionLabel.WantsLayer = true;
			m_aCloudConnectionLabel.TextColor = TH.Singleton.ShinyColorTextSecondary;			
			// The label starts one margin past the button and runs to the right margin, vertically
			// centered on the cloud icon height and lowered 3 points; Floor keeps edges on whole
			// points. With a 20-point button, x = floor(24 + 20 + 24) = 68.
			m_aCloudConnectionLabel.Frame = new CGRect (
				Math.Floor (HMARGIN + m_aAddButton.Frame.Width + HMARGIN), 
				Math.Floor (VMARGIN - 3 + (SwatImages.Cloud.Size.Height - m_aCloudConnectionLabel.Frame.Height) / 2),								   
				Math.Floor (this.Frame.Width - (HMARGIN + m_aAddButton.Frame.Width + HMARGIN) - HMARGIN),
				Math.Floor (m_aCloudConnectionLabel.Frame.Height));

			// Become Main Window
			this.MakeKeyAndOrderFront (this);

			// Create the TableView
			m_aTableViewSource = new SwatWalletCollection ();
			// Table fills _ContentRect; the CreateView and RemoveView hooks let this window wire
			// each cell's events when it is made and unwire them when it is dropped.
			m_aTableView = new SwatTableView (_ContentRect());
			m_aTableView.CreateView = GetViewForItem;
			m_aTableView.RemoveView = RemoveView;
			m_aTableView.Source = m_aTableViewSource;
			m_aTableView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			this.ContentView.AddSubview (m_aTableView);

			//  register for walllet events
			m_aWalletManager.WalletListChanged += WalletManager_WalletListChanged;
			// Each completed cloud file scan leads to a full refresh and the one-time initial
			// launch.
			m_aWalletManager.CloudFindAllFilesCompleted += WalletManager_WalletFindAllFilesChanged;

			// Register for window events
			this.DidBecomeKey += WindowDelegate_DidBecomeKeyEvent;
		}

		/// <summary>
		/// Called after each cloud file scan, but only the first call selects a wallet; later calls
		/// return at once.
		/// </summary>
		internal void IntialLaunch()
		{
			if (m_fLaunched) return;
			m_fLaunched = true;

			// Pull wallets
			_SelectDefaultWallet();
		}

		#endregion

		#region Accessors

		public WalletInfo SelectedWallet 
		{
			// Selection state lives in the table, not in this window.
			get 
			{
				return m_aTableView.GetSelectedWallet ();
			}
			set
			{
				m_aTableView.SelectView (value);
			}
		}

		#endregion

		#region Methods

		internal void ReloadTheme()
		{
			// Unlike AwakeFromNib this sets the appearance on every version, then rebuilds the
			// background and welcome views and fully refreshes so recreated cells take the new
			// theme colors.
			this.Appearance = ((AppBase.AppTheme)TH.Singleton).IsLightTheme ? 
				NSAppearance.GetAppearance(NSAppearance.NameAqua) :
				NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);

			m_aBanner.BackgroundColor = TH.Singleton.ShinyColorBranding;

			_SetBackgroundView();

			_CreateWelcomeView ();

			Refresh (true);

			m_aAddButton.Image = SwatImages.TinyAddImage;

			m_aCloudConnectionLabel.TextColor = TH.Singleton.ShinyColorTextSecondary;

			this.BackgroundColor = TH.Singleton.ShinyColorBackgroundEmpty;
		}

		internal void SelectWallet (WalletInfo aSelectedWallet, bool fTryFingerPrintLogin)
		{
			WalletInfo aOldWallet = m_aTableView.GetSelectedWallet ();
			// Reselects only when the wallet changed, so repeated taps keep the current row as is.
			if (aSelectedWallet != aOldWallet) m_aTableView.SelectView (aSelectedWallet);

			// check and try to bring up touchID prompt for that wallet.
			bool fIsDeviceReady = TouchKey.BiometricType != BiometricType.None;
			// A wallet counts as ready only in the Entered, Empty or Loaded sync state; any other
			// state skips the login prompt.
			bool fWalletReady = aSelectedWallet.SyncState == WalletSyncState.Entered || aSelectedWallet.SyncState == WalletSyncState.Empty || aSelectedWallet.SyncState == WalletSyncState.Loaded;

			// All five conditions must hold; _OpenWallet is then called without forcing a
			// password, so with no typed password OnOpenWallet goes to the fingerprint path.
			if (aSelectedWallet != null && fWalletReady && fIsDeviceReady && aSelectedWallet.CanOpenTouchID() && fTryFingerPrintLogin)
			{
				_OpenWallet(aSelectedWallet);
			}
		}

		internal void Refresh (bool fFullRefresh = false)
		{
			// External wallets that are available get folder access granted on the first refresh
			// that sees any wallets; later refreshes skip this block.
			if (!m_fHaveGrantedAccess && m_aWalletManager.Count > 0)
			{
				m_fHaveGrantedAccess = true;
				foreach (WalletInfo aWalletInfo in m_aWalletManager)
				{
					if (aWalletInfo.IsExternal && aWalletInfo.IsAvailable)
						WalletListFolderSecurityScoped.GrantAccess(aWalletInfo.FileName);
				}
			}

			// A full refresh swaps in an empty source so every cell is rebuilt, and _RefreshTable
			// then refills it from the manager.
			if (fFullRefresh)
			{
				m_aTableViewSource = new SwatWalletCollection ();
				m_aTableView.Source = m_aTableViewSource;
				m_aTableView.ReloadData(fFullRefresh);
			}

			_RefreshTable ();
			_RefreshCloudState ();

			// Exactly one of the table and the welcome view is visible: the table when it has
			// rows, the welcome view when it is empty.
			if (m_aTableView.RowCount > 0)
			{
				m_aTableView.Hidden = false;
				m_aWelcomeView.Hidden = true;
			}
			else
			{
				m_aTableView.Hidden = true;
				m_aWelcomeView.Hidden = false;
			}
		}

		void _SetBackgroundView ()
		{
			if (m_aBackgroundView != null)
			{
				m_aBackgroundView.RemoveFromSuperview ();
				m_aBackgroundView = null;
			}
			// Any previous background view is removed first, so repeated theme reloads leave only
			// one.
			m_aBackgroundView = new NSView ();
			m_aBackgroundView.Frame = new CGRect (CGPoint.Empty, this.ContentView.Frame.Size);
			m_aBackgroundView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			m_aBackgroundView.AutoresizesSubviews = true;
			// Inserted below the first existing subview so it stays behind the XIB controls; this
			// indexing needs the content view to already have a subview.
			this.ContentView.AddSubview (m_aBackgroundView, NSWindowOrderingMode.Below, this.ContentView.Subviews[0]);
		}

		void _CreateWelcomeView ()
		{
			CGRect aRect = _ContentRect ();
			if (m_aWelcomeView != null)
			{
				m_aWelcomeView.RemoveFromSuperview ();
			}
			// Recreated on each call so a theme change is reflected; it gets the same rectangle as
			// the table.
			m_aWelcomeView = new SwatWalletWelcomeScreen (aRect.Size);
			m_aWelcomeView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			m_aWelcomeView.AutoresizesSubviews = true;
			m_aWelcomeView.SetFrameOrigin (aRect.Location);
			m_aWelcomeView.WantsLayer = true;
			this.ContentView.AddSubview (m_aWelcomeView);
		}


		/// <summary>
		/// Area below the banner and above the bottom button row. For a 400 × 600 content view and
		/// a 60-point banner: origin (24, 48), size 352 × 492.
		/// </summary>
		CGRect _ContentRect ()
		{
			return new CGRect (
				new CGPoint (HMARGIN, 48),
				new CGSize (this.ContentView.Frame.Width - (HMARGIN * 2), this.ContentView.Frame.Height - this.m_aBanner.ControlView.Frame.Height - 48));
		}


		/// <summary>
		/// Takes the password typed into the wallet's cell and clears it from the cell, so it can
		/// be read only once; returns null when the wallet has no cell.
		/// </summary>
		string _GetPassword (WalletInfo aWalletInfo)
		{
			String aResult = null;
			SwatWalletCell aWalletEntryView = m_aTableView.GetView(aWalletInfo);
			if (aWalletEntryView == null) return aResult;
			aResult = aWalletEntryView.Password;
			aWalletEntryView.ClearPassword ();
			return aResult;
		}

		/// <summary>
		/// Recomputed on every refresh because the cloud service may appear or disappear; when the
		/// icon shows, the label loses the icon width plus 4. Example: window 400, button 20, icon
		/// 16 gives width floor(400 − 68 − 24 − 20) = 288.
		/// </summary>
		void _RefreshCloudState ()
		{
			// Sync display
			ICloudService aCloudService = m_aWalletManager.Cloud;
			m_aCloudConnectionLabel.StringValue = aCloudService == null ? string.Empty : CloudFactory.GetCloudStatusText (aCloudService);
			m_aCloudImageView.Hidden = (aCloudService == null);
			m_aCloudImageView.Frame = new CGRect (
				this.Frame.Width - HMARGIN - SwatImages.TinyAddImage.Size.Width, 
				VMARGIN,
				SwatImages.Cloud.Size.Width, 
				SwatImages.Cloud.Size.Height);
			nfloat aWidth = m_aCloudImageView.Hidden ? 0 : m_aCloudImageView.Frame.Width + 4;			
			m_aCloudConnectionLabel.Frame = new CGRect (
				Math.Floor (HMARGIN + m_aAddButton.Frame.Width + HMARGIN), 
				Math.Floor (VMARGIN - 3 + (SwatImages.Cloud.Size.Height - m_aCloudConnectionLabel.Frame.Height) / 2),
				Math.Floor (this.Frame.Width - (HMARGIN + m_aAddButton.Frame.Width + HMARGIN) - HMARGIN - aWidth),
				Math.Floor (m_aCloudConnectionLabel.Frame.Height));
		}

		/// <summary>
		/// Two-way reconcile: drop table wallets the manager no longer holds, add manager wallets
		/// the table lacks, then sort and reload.
		/// </summary>
		void _RefreshTable ()
		{
			if (m_aTableView == null) return;

			// Make sure all the wallets in table exist
			foreach (WalletInfo aWallet in m_aTableViewSource.Wallets)
			{
				if (!m_aWalletManager.Contains (aWallet))
				{
					m_aTableViewSource.Remove (aWallet);
				}
			}

			// Make sure all wallets in wallet manager in table
			foreach (WalletInfo aWallet in m_aWalletManager)
			{
				if (!m_aTableViewSource.Contains (aWallet))
				{
					m_aTableViewSource.Add (aWallet);
				}
			}

			// Sort
			m_aTableViewSource.Sort ();

			// Update
			m_aTableView.ReloadData (false);

			// If no selected wallet, use the default wallet
			if (m_aTableView.SelectedRowCount == 0)
			{
				// Falls back to the default wallet only when nothing is selected, so a user's
				// selection survives refreshes.
				WalletInfo aDefaultWallet = m_aWalletManager.GetDefaultWallet ();
				if (aDefaultWallet != null)
				{
					m_aTableView.SelectView (aDefaultWallet);
				}
			}
		}

		/// <summary>
		/// The default wallet goes through SelectWallet and may prompt for biometrics; without one,
		/// the first row is selected with no login attempt.
		/// </summary>
		void _SelectDefaultWallet (bool fTryFingerPrint = true)
		{
			// Select the default wallet
			WalletInfo aDefaultWallet = m_aWalletManager.GetDefaultWallet ();
			if (aDefaultWallet != null)
			{
				// Done
				SelectWallet (aDefaultWallet, fTryFingerPrint);
				return;
			}

			// No default wallet, select the first one.
			bool fSelectedSomething = this.m_aTableView.RowCount > 0;
			if (fSelectedSomething)
				this.m_aTableView.SelectRow (0, false);
		}

		void OnOpenWallet(WalletInfo aWalletInfo, bool fForcePasswordLogin = false)
		{
			if (aWalletInfo != null)
			{
				string aPassword = _GetPassword (aWalletInfo);
				// A typed password wins; biometrics are used only if the wallet allows them, the
				// caller does not force a password, and the field was empty.
				if (aWalletInfo.CanOpenTouchID() && !fForcePasswordLogin && String.IsNullOrEmpty (aPassword))
				{
					OnOpenByFingerprint(aWalletInfo);
					return;
				}

				// The password may be null or empty here when biometrics are not possible or the
				// password is forced.
				WindowController.OpenWallet (aWalletInfo, aPassword);
			}
		}

		void OnOpenByFingerprint (WalletInfo aSelectedWallet)
		{
			if (aSelectedWallet != null)
			{
				WindowController.OpenWalletFingerPrint (aSelectedWallet);
			}
		}

		void _OpenWallet (WalletInfo aWalletInfo, bool fForcePasswordLogin = false)
		{
			if (aWalletInfo != null)
			{
				// Unavailable wallets are ignored without any message.
				if (!aWalletInfo.IsAvailable) return;
				OnOpenWallet(aWalletInfo, fForcePasswordLogin);
			}
		}

		NSMenu _GetMenu(WalletInfo aWalletInfo)
		{
			// Stored before any refresh because the command strip's closure reads this field to
			// decide which wallet the commands act on.
			m_aContextMenuWalletInfo = aWalletInfo;

			// Create
			if (m_aMenuContextWalletMac == null)
			{
				// Wallet commands come from the controller's collection, followed by a divider and
				// a show-in-Finder command.
				MenuWallet aMenuWallet = MenuWallet.BuildContextMenu (WindowController.CommandCollection, WindowController.StartWalletManager);
				aMenuWallet.AddDivider ();
				aMenuWallet.Add (new CommandShowInFinder (WindowController));
				
				m_aMenuContextWalletMac = new MacCommandStrip (aMenuWallet, false, () => m_aContextMenuWalletInfo);
			}

			// A null wallet returns no menu, but the strip may still be built on that first call.
			if (aWalletInfo == null) return null;
			// Updates every command against the wallet just stored before the menu is shown.
			m_aMenuContextWalletMac.RefreshAll (true);
			return m_aMenuContextWalletMac.Menu;
		}
		#endregion

		#region Event Handlers
		// Swat Wallet Manager
		void WalletManager_WalletListChanged(object obj, EventArgs args)
		{
			// Manager events may arrive off the main thread, so UI work is posted to it; refresh
			// is skipped while the window is hidden or a wallet is open.
			this.BeginInvokeOnMainThread (() =>
			{
				// Ignore if we are not visible
				if (IsVisible && !WindowController.IsWalletOpen) 
				{
					Refresh (true);
				}
			});
		}

		void WalletManager_WalletFindAllFilesChanged(object obj, EventArgs args)
		{
			this.BeginInvokeOnMainThread (() =>
			{
				// Refreshing first gives the table its rows before IntialLaunch tries to select
				// one.
				Refresh (true);

				// This will force a load on initial launch.
				IntialLaunch(); 
			});
		}

		// Window
		void WindowDelegate_DidBecomeKeyEvent(object obj, EventArgs args)
		{
			// Each time the window becomes key, the theme is reloaded through the controller.
			WindowController.ReloadTheme();
		}

		/// <summary>
		/// Table factory: each new cell gets the context menu provider and all nine event handlers
		/// that RemoveView later detaches.
		/// </summary>
		internal SwatWalletCell GetViewForItem(WalletInfo aWalletInfo)
		{
			// Create the view
			var aResult = new SwatWalletCell (aWalletInfo, m_aWalletManager)
			{
				ContextMenuProvider = _GetMenu
			};

			// Hook up the click event
			aResult.Tapped += WalletCell_Tapped;
			aResult.Login += WalletCell_Login;
			aResult.DownClicked += WalletCell_DownClicked;
			aResult.UpClicked += WalletCell_UpClicked;
			aResult.SyncClicked += WalletCell_SyncClicked;
			aResult.ManageTouchID += WalletCell_ManageTouchID;
			aResult.MenuClicked += WalletCell_MenuClicked;
			aResult.Upload += WalletCell_Upload;
			aResult.Download += WalletCell_Download;
			return aResult;
		}

		/// <summary>
		/// Mirror of GetViewForItem: the provider is cleared and each handler removed before
		/// Dispose, so the cell holds no references back to this window.
		/// </summary>
		internal void RemoveView (SwatWalletCell aWalletCell)
		{
			aWalletCell.ContextMenuProvider = null;
			aWalletCell.Tapped -= WalletCell_Tapped;
			aWalletCell.Login -= WalletCell_Login;
			aWalletCell.DownClicked -= WalletCell_DownClicked;
			aWalletCell.UpClicked -= WalletCell_UpClicked;
			aWalletCell.SyncClicked -= WalletCell_SyncClicked;
			aWalletCell.ManageTouchID -= WalletCell_ManageTouchID;
			aWalletCell.MenuClicked -= WalletCell_MenuClicked;
			aWalletCell.Upload -= WalletCell_Upload;
			aWalletCell.Download -= WalletCell_Download;
			aWalletCell.Dispose ();
		}

		void WalletCell_Tapped(object sender, EventArgs e)
		{
			SwatWalletCell aView = (SwatWalletCell)sender;
			// Tapping a cell selects its wallet and may bring up the biometric prompt.
			SelectWallet (aView.WalletInfo, true);
		}

		void WalletCell_Login(object sender, EventArgs e)
		{
			SwatWalletCell aView = (SwatWalletCell)sender;
			WalletInfo aWalletInfo = aView.WalletInfo;
			// Uses the non-forced path, so an empty password field leads to a biometric login when
			// the wallet allows it.
			_OpenWallet (aView.WalletInfo);
		}

		void WalletCell_Upload(object sender, EventArgs e)
		{
			WalletInfo aWalletInfo = ((SwatWalletCell)sender).WalletInfo;
			WindowController.StartWalletManager.CloudPushWallet(aWalletInfo);
		}

		void WalletCell_Download(object sender, EventArgs e)
		{
			WalletInfo aWalletInfo = ((SwatWalletCell)sender).WalletInfo;
			WindowController.StartWalletManager.CloudPullWallet(aWalletInfo);
		}

		void WalletCell_DownClicked(object sender, EventArgs e)
		{
			_MoveSelectionDown();
		}

		void WalletCell_UpClicked(object sender, EventArgs e)
		{
			_MoveSelectionUp();
		}

		void WalletCell_ManageTouchID(object sender, EventArgs e)
		{
			SwatWalletCell aView = (SwatWalletCell)sender;
			WindowController.StartWalletManager.ManageBiometry (aView.WalletInfo);
		}

		void WalletCell_SyncClicked(object sender, EventArgs e)
		{
			SwatWalletCell aView = (SwatWalletCell)sender;
			WindowController.StartWalletManager.CloudSyncWallet(aView.WalletInfo);
			// After starting the sync, the wallet is reselected, which may prompt for biometrics.
			SelectWallet (aView.WalletInfo, true);
		}

		void WalletCell_MenuClicked(object sender, EventArgs e)
		{
			SwatWalletCell aView = (SwatWalletCell)sender;
			var aMenu = _GetMenu(aView.WalletInfo);
			if (aMenu != null)
			{
				// Pops the menu at the (width, height) corner of the menu button in the button's
				// own coordinates.
				aMenu.PopUpMenu (null, new CGPoint (aView.MenuButton.Frame.Width, aView.MenuButton.Frame.Height), aView.MenuButton);
			}
		}

		void _MoveSelectionUp()
		{
			m_aTableView.MoveSelectionUp ();
		}

		void _MoveSelectionDown()
		{
			m_aTableView.MoveSelectionDown ();
		}

		#endregion

		#region Actions

		[Action ("AddButtonClicked:")]
		void AddButtonClicked (NSObject aObject)
		{
			// Adding a wallet goes through the controller's new-document flow.
			WindowController.NewDocumentMenuItemClicked ();
		}

		#endregion

		#region Close

		/// <summary>
		/// Disposes each outlet wrapper that is set and nulls its property, so a second call does
		/// nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (m_aAddButton != null)
			{
				m_aAddButton.Dispose();
				m_aAddButton = null;
			}
			if (m_aBanner != null)
			{
				m_aBanner.Dispose();
				m_aBanner = null;
			}
			if (m_aCaptionView != null)
			{
				m_aCaptionView.Dispose();
				m_aCaptionView = null;
			}
			if (m_aCloudConnectionLabel != null)
			{
				m_aCloudConnectionLabel.Dispose();
				m_aCloudConnectionLabel = null;
			}
			if (m_aHeaderView != null)
			{
				m_aHeaderView.Dispose();
				m_aHeaderView = null;
			}
			if (m_aIconView != null)
			{
				m_aIconView.Dispose();
				m_aIconView = null;
			}
		}
		#endregion

	}
}
