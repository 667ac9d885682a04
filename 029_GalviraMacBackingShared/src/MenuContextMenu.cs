/*
 * Mirrors a model ContextMenu as an NSMenu and keeps the two in step. The constructor walks the
 * model recursively, creating separators, submenus and clickable items, and gives each NSMenuItem
 * an Identifier equal to the command ID. That ID is how clicks, validation and change
 * notifications find their counterpart, through two recursive search helpers. Model enabled and
 * name changes are pushed to the matching NSMenuItem. Before the outermost menu opens, enabled
 * states are refreshed against the objects from the selection callback, and RemoveHandlers unhooks
 * both sides on disposal. The remaining classes are commands that hide, unhide or quit through
 * NSApplication, or close a given window.
 */
using System;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using ObjCRuntime;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
    /////////////////////////////////////////////////////////////////////////////
    //
    // Class containing .NET command information for menuing
    //
	public class ModelContextMenuMac : NSObject, INSMenuDelegate
	{
		NSMenu m_aMenu;
		ContextMenu m_aModelMenu;
		Func<ModelObjectList> m_fnGetSelectedObjects;
		/// <summary>
		/// Counts open menus, including submenus: MenuWillOpen adds one and MenuDidClose subtracts
		/// one, so zero means no part of this menu is showing.
		/// </summary>
		int m_nMenusOpen = 0;

		public event EventHandler WillOpen;

		public ModelContextMenuMac(ContextMenu aModelMenu, Func<ModelObjectList> fnGetSelectedObjects)
		{
			m_aModelMenu = aModelMenu;
			m_fnGetSelectedObjects = fnGetSelectedObjects;

			m_aMenu = new NSMenu();
			m_aMenu.Title = aModelMenu.Name ?? string.Empty;
			m_aMenu.Delegate = this;
			_CreateMenu(m_aMenu, aModelMenu);

		}
		protected override void Dispose(bool disposing)
		{
			// RemoveHandlers touches AppKit menu items, so it is dispatched to the main thread
			// before the base dispose.
			NSThread.Current.InvokeOnMainThread(RemoveHandlers);
			base.Dispose(disposing);
		}
		public void RemoveHandlers()
		{
			if (m_aMenu != null)
			{
				// Items may be null, which is treated as empty. Clearing Target and Action stops
				// AppKit from calling back into this object.
				foreach (NSMenuItem aMenuItem in m_aMenu.Items ?? new NSMenuItem[0])
				{
					aMenuItem.Target = null;
					aMenuItem.Action = null;
				}

				m_aMenu.Delegate = null;
				m_aMenu = null;
			}
			// Model items are unhooked here, including items inside submenus.
			if (m_aModelMenu != null && m_aModelMenu.Count > 0)
			{
				// Walks every nested strip to undo the enabled and name subscriptions made in
				// _CreateMenu.
				_RemoveStripHandlers(m_aModelMenu);

				// Top-level items also drop their icon handler; removing a delegate that was never
				// added is a no-op in C#.
				foreach (ContextMenuItem aMM in m_aModelMenu)
				{

					aMM.EnabledChanged -= _ModelItem_EnabledChanged;
					aMM.NameChanged -= _ModelItem_NameChanged;
					aMM.IconChanged -= _ModelItem_IconChanged;
				}
				m_aModelMenu = null;
			}
		}
		/// <summary>
		/// Mirrors the subscriptions made in _CreateMenu: enabled only for CommandMain, name for
		/// every item, recursing into sub-strips.
		/// </summary>
		void _RemoveStripHandlers(CommandStrip aStrip)
		{
			foreach (CommandInfo aInfo in aStrip)
			{
				var aItem = aInfo as CommandMain;
				if (aItem != null)
				{
					aItem.EnabledChanged -= _ModelItem_EnabledChanged;
				}
				aInfo.NameChanged -= _ModelItem_NameChanged;
				var aSub = aInfo as CommandStrip;
				if (aSub != null)
				{
					_RemoveStripHandlers(aSub);
				}
			}
		}
		public NSMenu Menu
		{
			get
			{
				return m_aMenu;
			}
		}
        public ContextMenu ModelMenu
		{
			get
			{
				return m_aModelMenu;
			}
		}
    // .NET property has changed
		void _ModelItem_EnabledChanged(object sender, EventArgs e)
		{
			// The sender is the model item; its ID locates the NSMenuItem anywhere in the menu
			// tree.
			ContextMenuItem aMenuItemInfo = (ContextMenuItem)sender;
			var aMI = _FindMenuItem(aMenuItemInfo.ID, m_aMenu);
            aMI.Enabled = aMenuItemInfo.IsEnabled;
        }

		void _ModelItem_NameChanged(object sender, EventArgs e)
		{
			ContextMenuItem aMenuItemInfo = (ContextMenuItem)sender;
			var aMI = _FindMenuItem(aMenuItemInfo.ID, m_aMenu);
			aMI.Title = aMenuItemInfo.Name;
		}
		void _ModelItem_IconChanged(object sender, EventArgs e)
		{
			ContextMenuItem aMenuItemInfo = (ContextMenuItem)sender;
			var aMI = _FindMenuItem(aMenuItemInfo.ID, m_aMenu);
			aMI.Image = _GetIcon(aMenuItemInfo);
		}
		/// <summary>
		/// Recursively turns each command in the strip into an NSMenuItem, with submenus becoming
		/// nested NSMenus built the same way.
		/// </summary>
		void _CreateMenu(NSMenu aMenu, CommandStrip aModelMenu)
		{
			foreach (CommandInfo aMenuItemInfo in aModelMenu)
			{
				if (aMenuItemInfo.Type == CommandInfo.CommandType.Separator)
				{
					// Separators also carry the command ID, so ID lookups see them too.
					var sep = NSMenuItem.SeparatorItem;
					sep.Identifier = aMenuItemInfo.ID;
					aMenu.AddItem(sep);
				}
				else if (aMenuItemInfo.Type == CommandInfo.CommandType.SubCommands)
				{
					var aMenuItem = new NSMenuItem(aMenuItemInfo.Name);
					aMenuItem.Identifier = aMenuItemInfo.ID;
					// A null name becomes an empty submenu title; the submenu's children are built
					// before the parent item is added.
					aMenuItem.Submenu = new NSMenu(aMenuItemInfo.Name ?? string.Empty);
					_CreateMenu(aMenuItem.Submenu, aMenuItemInfo as CommandStrip);
					aMenu.AddItem(aMenuItem);
				}
				else
				{
					string sMenuItemText = aMenuItemInfo.Name;
					if (aMenuItemInfo.OpensDialog)
					{
						// Commands that open a dialog get an ellipsis, e.g. "Export" becomes
						// "Export...".
						sMenuItemText += "...";
					}
					var aMenuItem = new NSMenuItem(sMenuItemText);

					// An empty key code leaves the item without a shortcut; otherwise the modifier
					// mask comes from the same shortcut value.
					string sKeyCode = aMenuItemInfo.ShortcutKeys.GetKeyCode();
					if (!string.IsNullOrEmpty(sKeyCode))
					{
						aMenuItem.KeyEquivalent = sKeyCode;
						aMenuItem.KeyEquivalentModifierMask = aMenuItemInfo.ShortcutKeys.GetOptionCode();
					}
					var aItem = aMenuItemInfo as CommandMain;
					if (aItem != null)
					{
						// Only CommandMain items track enabled state; other commands keep the
						// NSMenuItem default.
						aItem.EnabledChanged += _ModelItem_EnabledChanged;
						aMenuItem.Enabled = aItem.IsEnabled;
					}
					aMenuItemInfo.NameChanged += _ModelItem_NameChanged;
					aMenuItem.Identifier = aMenuItemInfo.ID;
					aMenuItem.Image = _GetIcon(aMenuItemInfo);
					aMenuItem.Target = this;
					// Clicks are routed to _MenuItem_Clicked through the "MenuItem_Clicked:"
					// selector exported below.
					aMenuItem.Action = new Selector("MenuItem_Clicked:");
					aMenu.AddItem(aMenuItem);
				}
			}
		}


		/// <summary>
		/// Sets only letter shortcuts. None, Delete and Backspace are skipped, and only bits in
		/// KeyMask are kept. A key in A..Z becomes its lower-case enum name, e.g. H becomes "h".
		/// </summary>
		void _SetupShortCutKey(NSMenuItem aMenuItem, CommandShortcutKey nShortCutKeys)
		{
			if (nShortCutKeys == CommandShortcutKey.None)
			{
				return;
			}
			if (nShortCutKeys == CommandShortcutKey.DeleteKey || nShortCutKeys == CommandShortcutKey.BackSpace)
			{
				return;
			}

			CommandShortcutKey nKeys = nShortCutKeys & CommandShortcutKey.KeyMask;
			if (nKeys != CommandShortcutKey.None && (int)nKeys >= (int)CommandShortcutKey.A && (int)nKeys <= (int)CommandShortcutKey.Z)
			{

				aMenuItem.KeyEquivalent = nKeys.ToString().ToLower();
			}
		}

   /////////////////////////////////////////////////////////////////////////////
   //
   // UI Events
   //
		[Export("menuWillOpen:")]
		public void MenuWillOpen(NSMenu aMenu)
		{
			// Only the outermost open triggers WillOpen and a full refresh; a submenu opening
			// while its parent is open skips both.
			if (m_nMenusOpen < 1)
			{
				WillOpen?.Invoke(this, EventArgs.Empty);
	
				ModelObjectList aSelectedObjs = m_fnGetSelectedObjects();
				m_aModelMenu.RefreshEnabledState(aSelectedObjs);
			}
			m_nMenusOpen++;
		}
		[Export("menuDidClose:")]
		public void MenuDidClose(NSMenu aMenu)
		{
			m_nMenusOpen--;
		}
		[Export("MenuItem_Clicked:")]
		void _MenuItem_Clicked (NSMenuItem aMenuItem)
		{
			// Separators and submenus are not Command, so clicking them does nothing; a command
			// runs against the selection at click time.
			var aInfoItem = _FindItem(aMenuItem.Identifier, m_aModelMenu) as Command;
			if (aInfoItem != null)
			{
                ModelObjectList aSelectedObjs = m_fnGetSelectedObjects();
				aInfoItem.Execute(aSelectedObjs);
			}
		}
		[Export("validateMenuItem:")]
		bool _ValidateMenuItem(NSMenuItem aMenuItem)
		{
			var aInfoItem = _FindItem(aMenuItem.Identifier, m_aModelMenu);

			// When no menu is open, as for a key equivalent, the item or submenu is refreshed
			// first; while a menu is open, the refresh done in MenuWillOpen is reused.
			if (m_nMenusOpen < 1)
			{
				ModelObjectList aSelectedObjs = m_fnGetSelectedObjects();
				ContextMenu aC = aInfoItem as ContextMenu;
				if (aC != null)
				{
                    aC.RefreshEnabledState(aSelectedObjs);
				}
				ContextMenuItem aI = aInfoItem as ContextMenuItem;
				if (aI != null)
				{
					aI.RefreshEnabledState(aSelectedObjs);
				}
			}

			var aCommand = aInfoItem as Command;
			// An unknown ID or a non-Command entry makes the item disabled.
			return aCommand != null && aCommand.IsEnabled;
		}
   /////////////////////////////////////////////////////////////////////////////
   //
   // Utility Functions
   //
		NSMenuItem _FindMenuItem(string sID, NSMenu aMenu)
		{
			// Depth-first search; the first matching Identifier wins, so a duplicate ID always
			// resolves to its earliest item.
			foreach (NSMenuItem aMI in aMenu.Items)
			{
				if (aMI.Identifier == sID)
				{
					return aMI;
				}
				if (aMI.Submenu != null)
				{
					var aChild = _FindMenuItem(sID, aMI.Submenu);
					if (aChild != null)
					{
						return aChild;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same depth-first, first-match search over the model tree, descending into any
		/// CommandStrip.
		/// </summary>
		CommandInfo _FindItem(string sID, CommandStrip aMenu)
		{
			foreach (CommandInfo aMenuItem in aMenu)
			{
				if (aMenuItem.ID == sID)
				{
					return aMenuItem;
				}
				var aSubMenu = aMenuItem as CommandStrip;
				if (aSubMenu != null)
				{
					var aChild = _FindItem(sID, aSubMenu);
					if (aChild != null)
					{
						return aChild;
					}
				}
			}
			return null;
		}
		NSImage _GetIcon(CommandInfo aInfoItem)
		{
			string sIconName = aInfoItem.IconName;
			if (string.IsNullOrEmpty(sIconName))
			{
				return null;
			}

			// Icons come as 18px template images from the shared icon collection; no icon name
			// means no image.
			return Forms.FormIconsSourceCollection.Singleton.GetTemplate18px(sIconName);
		}
		NSImage _ResizeImage(NSImage aImage)
		{
			if(aImage!=null)
			{ 
				// Scales the image to 18x18 and marks it as a template, so AppKit tints it for the
				// menu's appearance.
				aImage = Galvira.Mac.Image.Resize(aImage, new CoreGraphics.CGSize(18f, 18f));
				aImage.Template = true;
			}

			return aImage;
		}

		// nec stub.
		public void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
		}
	} // ModelContextMenu 



	/// <summary>
	/// Hides this application. The title is formatted with the app's full name, and the shortcut is
	/// H.
	/// </summary>
	public class CommandMacHide : CommandMain
	{
		public const string COMMANDID = "CommandMacHide";
		public CommandMacHide(IFormHost aFormHost) : base(COMMANDID, aFormHost)
		{
			Name = Txt.Format(COMMANDID, App.Singleton.Manifest.AppFullName);
			ShortcutKeys = CommandShortcutKey.H;
			SetEnabled(true);
		}

		public override void Execute()
		{
			// The shared main window controller is passed as the sender.
			NSApplication.SharedApplication.Hide(BankingMainWindowController.Shared);
		}
	}

	public class CommandMacHideOthers : CommandMain
	{
		public const string COMMANDID = "CommandMacHideOthers";
		public CommandMacHideOthers(IFormHost aFormHost) : base(COMMANDID, aFormHost)
		{
			Name = Txt.Format(COMMANDID, App.Singleton.Manifest.AppFullName);
			// Same key as Hide, with AltKey added to tell the two apart.
			ShortcutKeys = CommandShortcutKey.H | CommandShortcutKey.AltKey;
			SetEnabled(true);
		}

		public override void Execute()
		{
			NSApplication.SharedApplication.HideOtherApplications(BankingMainWindowController.Shared);
		}
	}

	public class CommandMacTerminate : CommandMain
	{
		public const string COMMANDID = "CommandMacTerminate";

		public CommandMacTerminate(IFormHost aFormHost) : base(COMMANDID, aFormHost)
		{
			// Quits the application with Q as the shortcut; the main window is passed as the
			// sender.
			Name = Txt.Get(COMMANDID);
			ShortcutKeys = CommandShortcutKey.Q;
			SetEnabled(true);
		}

        public override void Execute()
        {
            NSApplication.SharedApplication.Terminate(BankingMainWindowController.Shared.Window);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    public class CommandMacUnhide : CommandMain
    {
        public const string COMMANDID = "CommandMacUnhide";
        public CommandMacUnhide(IFormHost aFormHost) : base(COMMANDID, aFormHost)
        {
            // Has no shortcut, unlike the other application commands.
            Name = Txt.Get(COMMANDID);
            SetEnabled(true);

        }

        public override void Execute()
        {
            NSApplication.SharedApplication.UnhideAllApplications(BankingMainWindowController.Shared);
        }
    }
	/// <summary>
	/// Closes the window it was built with. PerformClose acts like pressing the close button, so
	/// the window's delegate still takes part in closing.
	/// </summary>
	public class CommandMacClose : CommandMain
	{
		public const string COMMANDID = "CommandMacClose";

		NSWindow m_aWindow;

		public CommandMacClose(IFormHost aFormHost, NSWindow aWindow) : base(COMMANDID, aFormHost)
		{
			m_aWindow = aWindow;
			Name = Txt.Get(COMMANDID);
			SetEnabled(true);
		}

        public override void Execute()
        {
            m_aWindow.PerformClose(m_aWindow);
        }

        public override void Dispose()
        {
			// The window reference is dropped on dispose, so this command cannot be executed
			// afterwards.
			m_aWindow = null;
            base.Dispose();
        }
    }


}
