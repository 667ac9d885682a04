using Foundation;
using Galvira.Mac;
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using MenuItem = AppKit.NSMenuItem;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.SuperWallet;
using Galvira.BankingForms;


namespace Galvira.MacBackingShared
{
    [Register("BankingMainWindow")]
    public class BankingMainWindow : NSWindow
    {


        #region - - - - - - Constructors - - - - - -

        // Called when created from unmanaged code
        public BankingMainWindow (IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BankingMainWindow (NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            WillClose += OnWillClose;
        }

        #endregion

		public BankingMainWindowController WindowController
		{
			get
			{
				return (BankingMainWindowController)base.WindowController;
			}
			set
			{
				base.WindowController = value;
			}
		}

		public override void AwakeFromNib()
		{
			_CreateMenu();

			if ( MacVersion.IsMojaveOrHigher() )
			{
				Appearance = ( ( AppTheme )AppTheme.Singleton ).IsLightTheme ? NSAppearance.GetAppearance( NSAppearance.NameAqua ) : NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );

				InvalidateShadow();
			}
			else
			{
				if ( ( ( AppTheme )AppTheme.Singleton ).IsLightTheme == false  )
				{
					Appearance = NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );

					InvalidateShadow();
				}
			}

			// Prior to Mojave, the window needs an explicit background color taken
			// from the app theme.
			if (!MacVersion.IsMojaveOrHigher())
			{
				BackgroundColor = ((AppThemeImplBase<NSColor>)AppTheme.Singleton).ShinyColorBackground;
			}

			base.AwakeFromNib();
		}

		public override void BecomeKeyWindow()
		{
			base.BecomeKeyWindow();
			WindowController.DidBecomeKeyWindow();
		}


		// Forward every event to the app delegate's keep-alive handling.
		public override void SendEvent( NSEvent aEvent )
		{
			try 
			{
				// Any failure in the keep-alive forwarding is swallowed, so base.SendEvent below
				// always runs and the event is still delivered.
				var eType = aEvent.Type;
				// If the delegate does not implement ITryKeepAlive, the cast gives null and the
				// call throws, which the empty catch absorbs.
				var aCloudAppDelegate = NSApplication.SharedApplication.Delegate as ITryKeepAlive;
				aCloudAppDelegate.TryKeepAlive(aEvent);
			}
			catch ( Exception )
			{
			}

			base.SendEvent (aEvent);
		}

		public void SaveWindowSizes()
		{
			// The FrameAutosaveName doesn't store whether it's full-screen or not, so store that elsewhere.
			BankSettings.FullScreenMode = (this.StyleMask & NSWindowStyle.FullScreenWindow) != 0;
		}



		public void SetWindowSizes()
		{
			// The saved frame is applied first; full-screen is then re-entered on top of it,
			// because the autosaved frame does not record that mode.
			SetFrameFrom(this.StringWithSavedFrame());
			if( BankSettings.FullScreenMode )
				ToggleFullScreen(this);
		}

		public override bool PerformKeyEquivalent(NSEvent theEvent)
		{
            // Guard
            if (theEvent.Type == NSEventType.KeyDown)
            {
                // Search for: command + key
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
                {
                    // KeyCode is the physical key position on the keyboard, not the typed
                    // character, so these cases follow key placement rather than the active
                    // layout.
                    switch (theEvent.KeyCode)
                    {
                        case 0x03: // f
                            WindowController.FocusSearch ();
                            return true;
                        case 0x05: //g
                            WindowController.OfflineNewPaymt(false);
                            return true;
                        case 0x06: //z
                            WindowController.OfflineNewPaymt(true);
                            return true;
                    }
                    // Command combinations not handled here go to the base class so the menus' own
                    // key equivalents still fire.
                    return base.PerformKeyEquivalent(theEvent);
                }
            }

            return base.PerformKeyEquivalent(theEvent);
        }

		private void OnWillClose(object sender, EventArgs e)
		{
			// Save window location so we can remember it for the next time
			SaveWindowSizes();

			// Restore previous Window menu items, if any
			SwatAppDelegate.Singleton.RestoreSwatWindowMenuItems();

			// Release this window's menus including menu items
			foreach (MacCommandStrip aModel in m_vModelMenus)
			{
				// Unhook the handler before disposing so a revalidation during teardown cannot
				// reach a disposed strip.
				aModel.Menu.Revalidate -= _RevalidateCommandExtra;
				aModel.Dispose();
			}
			// Clearing the list stops _RevalidateCommandExtra from touching the strips after they
			// are disposed.
			m_vModelMenus.Clear();

			// Release all our menu items created in _CreateMenu().
			m_aMenuWindow_ZoomItem.Dispose();
			// These items are created in _CreateMenu from AwakeFromNib, so they are assumed to
			// exist once the window has been loaded.
			m_aMenuWindow_CloseForMostWindowItem.Dispose();
			// m_aMenuHelp is never assigned in this class, so this block only runs if it is set
			// elsewhere; the help menu built here is held in m_aHelpMenuModel and released with
			// the other strips.
			if (m_aMenuHelp != null)
			{
				if (m_aMenuHelp.Submenu != null)
				{
					foreach (NSMenuItem aItem in m_aMenuHelp.Submenu.Items)
						aItem.Dispose();
					m_aMenuHelp.Submenu.Dispose();
				}
				m_aMenuHelp.Dispose();
			}

			// Content is removed before the session is disposed, so views are gone before the
			// model they show.
			WindowController.RemoveContent();

			// Dispose the model session singleton.
			if (ModelSession.Singleton != null)
				ModelSession.Singleton.Dispose();
		}

		/// <summary>
		/// Function to create and setup the programmatic Banking menu.
		/// </summary>
		private void _CreateMenu()
		{
			// Standard menus
			var vItems = new List<NSMenuItem>();
			// The two strips are merged into a single menu, the app menu, which is the first item
			// in the list.
			_AddCommandStripMenu(vItems,
				WindowController.GetCommandStrip("MenuApp"),
				WindowController.GetCommandStrip("MenuAppMac"));

			// Global edit menu
			vItems.Add(SwatAppDelegate.Singleton.GetEditMenuItem());

			// App menus
			_AddCommandStripMenu(vItems, WindowController.GetCommandStrip("MenuAcct"));
			_AddCommandStripMenu(vItems, WindowController.GetCommandStrip("MenuRemittTools"));
			_AddCommandStripMenu(vItems, WindowController.GetCommandStrip("MenuView"));
			_AddCommandStripMenu(vItems, WindowController.GetCommandStrip("MenuTools"));
			_AddCommandStripMenu(vItems, WindowController.GetCommandStrip("MenuExtras"));

			// Window menu
			var aWindowMenu = new Menu(Txt.Get("BankingMainWindow_MenuItemWindow"));
			// Revalidate is assigned rather than added, so it replaces any earlier handler on this
			// menu.
			aWindowMenu.Revalidate = _RevalidateMenu;
			m_aMenuWindow_ZoomItem = new MenuItem(Txt.Get("BankingMainWindow_MenuItemWindowZoom"), (sender, e) => {
				this.PerformZoom(this);
			});
			// "w" gives this item Command-W; it closes whichever window is key, not only this one.
			m_aMenuWindow_CloseForMostWindowItem = new MenuItem(Txt.Get("BankingMainWindow_MenuItemWindowClose"), "w", (sender, e) => {
				_CloseForMostWindow(this);
			});
			var aWindowMenuHeader = new MenuItem();
			aWindowMenuHeader.Submenu = (NSMenu)aWindowMenu;
			// With auto-enabling off, the Enabled values set in _RevalidateMenu are what the user
			// sees.
			aWindowMenuHeader.Submenu.AutoEnablesItems = false;
			aWindowMenuHeader.Submenu.AddItem(m_aMenuWindow_CloseForMostWindowItem);
			aWindowMenuHeader.Submenu.AddItem(m_aMenuWindow_ZoomItem);
			vItems.Add(aWindowMenuHeader);

			// The OEM menu is optional and only added when the OEM proxy supports IOEMForms.
			var aOEM = ModelOEM.OEMProxy as IOEMForms;
			if (aOEM != null)
			{
				CommandStrip aCommandStrip = aOEM.CreateMenu(WindowController);
				_AddCommandStripMenu(vItems, aCommandStrip);
			}

			m_aHelpMenuModel = new MenuHelp(WindowController.CommandCollection, WindowController);
			_AddCommandStripMenu(vItems, m_aHelpMenuModel);

			// Give SWAT the opportunity to select which items appear in its Window menu.
			SwatAppDelegate.Singleton.AddCustomWindowMenuItems(vItems.ToArray());
		}

		/// <summary>
		/// Creates a menu from the given command strips, keeps it for later release and
		/// adds its menu item to the given list.
		/// </summary>
		private void _AddCommandStripMenu(List<NSMenuItem> vItems, params CommandStrip[] aCommands)
		{
			var aModel = new MacCommandStrip(aCommands);
			// Each strip's revalidation refreshes every strip, so opening any one menu updates all
			// of them.
			aModel.Menu.Revalidate += _RevalidateCommandExtra;
			m_vModelMenus.Add(aModel);
			vItems.Add(aModel.MenuItem);
		}

		private void PurchaseItem_Clicked(object sender, EventArgs e)
		{
			WindowController.CommandShowLicenseWindow();
		}

		/// <summary>
		/// This function closes this window when it has the key status and all other cases will be forwarded to
		/// the NSApplication shared application KeyWindow.
		/// </summary>
		/// <param name="bankingMainWindow"></param>
		private void _CloseForMostWindow(BankingMainWindow bankingMainWindow)
		{
			//security
			if( NSApplication.SharedApplication.KeyWindow == null )
				return;

			//if this window is the key window just close this window the normal way
			if( NSApplication.SharedApplication.KeyWindow == this )
			{
				PerformClose( this );
			}//forward the close to the actual KeyWindow which is not this one
			else
			{
				NSApplication.SharedApplication.KeyWindow.PerformClose( this );
			}
		} 

		private void _RevalidateCommandExtra()
		{
			// Commands are enabled only when this window is key, has no sheet attached and is not
			// minimised; otherwise every strip's header item is disabled.
			bool bIsValid = IsKeyWindow  &&  AttachedSheet == null  &&  !IsMiniaturized;

			foreach (MacCommandStrip aModel in m_vModelMenus)
			{
				aModel.MenuItem.Enabled = bIsValid;
				aModel.RefreshAll(true);
			}
		}

		/// <summary>
		/// Called by the framework when this window's menu should be updated.
		/// </summary>
		private void _RevalidateMenu()
		{
			bool bIsValid = IsKeyWindow  &&  AttachedSheet == null  &&  !IsMiniaturized;
			m_aMenuWindow_ZoomItem.Enabled = IsKeyWindow;
			// Close stays enabled for any key window, even one that is not this window, but is
			// disabled while a modal window runs.
			m_aMenuWindow_CloseForMostWindowItem.Enabled = ( NSApplication.SharedApplication.KeyWindow != null  &&  NSApplication.SharedApplication.ModalWindow == null );
			if (m_aMenuHelp != null)
				foreach (var aItem in m_aMenuHelp.Submenu.Items)
					aItem.Enabled = bIsValid;
		}



		void ReleaseDesignerOutlets ()
		{
		}
        #region - - - - - - - - Data Members  - - - - - - - - - -
        // Banking menu
        NSMenuItem m_aMenuHelp;
        MenuHelp m_aHelpMenuModel;
        MenuItem m_aMenuWindow_ZoomItem;
        MenuItem m_aMenuWindow_CloseForMostWindowItem;

        // The command strip menus created by this window
        List<MacCommandStrip> m_vModelMenus = new List<MacCommandStrip>();
        #endregion - - - - - - - - - - - - - - - - - - - - - - - 


    }
}
