using System;
using WPFX = System.Windows.Controls;
using WPF = System.Windows;


namespace Galvira.Forms
{
	////////////////////////////////////////////////////////////////////////
	/// <summary>Context menu, which is built from the CommandStrip and
	/// updates the commands when the menu is opened. The commands may
	/// context sensitive and can accept a context (an object) to help with
	/// the enabled and checked state.</summary>
	////////////////////////////////////////////////////////////////////////
	public class CommandContextMenu : WPFX::ContextMenu
	{
		/// <summary>
		/// The strip, context getter and image source are stored in the constructor but used only
		/// later, when the menu is initialized, opened or clicked.
		/// </summary>
		private CommandStrip		m_aCommandStrip = null;
		private Func<object>		m_fnGetContext = null;
		private IFormImageSource	m_aImageSource = null;


		/// <summary>Constructs the context menu.</summary>
		public CommandContextMenu(CommandStrip aCommandStrip,
			Func<object> fnGetContext, IFormImageSource aImageSource)
		{
			m_aCommandStrip = aCommandStrip;
			m_fnGetContext = fnGetContext;
			m_aImageSource = aImageSource;
		}

		/// <summary>Sets the style and populates the context.</summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// The context menu does not know its style automatically
			// like other controls.
			Style = (WPF::Style)FindResource(typeof(WPFX::ContextMenu));

			// The menu is built once, at initialization. Commands added to the strip afterwards do
			// not appear.
			_PopulateMenu(Items, m_aCommandStrip, m_aImageSource);
		}

		/// <summary>Finds the menu item by the specified command ID.</summary>
		public WPFX::MenuItem FindMenuItem(string sID)
		{
			// Only MenuItem entries are searched; separators and other elements are skipped.
			return _FindMenuItem(Items, sID);
		}

		protected override void OnOpened(WPF::RoutedEventArgs e)
		{
			// Every time the menu is shown (opened), set the enabled state of all the commands and their menu items.
			object aContext = m_fnGetContext();
			// This must run before base.OnOpened, so the items show the current state when the
			// menu first appears. The context getter is called without a null check, so it must be
			// given.
			m_aCommandStrip.RefreshEnabledState(aContext);

			base.OnOpened(e);
		}

		/// <summary>Creates a menu for a command info which might be a Command or CommandStrip (for a nested menu).</summary>
		protected virtual WPF::FrameworkElement OnCreateMenuItem(CommandInfo aCommandInfo,
			IFormImageSource aImageSource)
		{
			// Stays null for an unhandled command type, and the caller then skips the entry.
			WPFX::MenuItem aMenuItem = null;

			switch (aCommandInfo.Type)
			{
				case CommandInfo.CommandType.Divider:
					return new WPFX::Separator();

				case CommandInfo.CommandType.Menu:
					///////////////////////////////////////////////////////////////////////////////
					// Handle a menu for a nested command strip. Recursively process the sub menu.
					aMenuItem = CommandMenuBuilder.CreateRawMenuItem(aCommandInfo, aImageSource);
					// The cast relies on every Menu-typed CommandInfo being a CommandStrip.
					_PopulateMenu(aMenuItem.Items, (CommandStrip)aCommandInfo, aImageSource);
					break;

				case CommandInfo.CommandType.Command:
					/////////////////////////////////////////////////////////////
					// Handle a menu for a regular command with an event handler.
					aMenuItem = CommandMenuBuilder.CreateMenuItem((Command)aCommandInfo, aImageSource);
					// Only plain commands get a click handler. A nested menu item only opens its
					// submenu.
					aMenuItem.Click += MenuItem_Click;
					break;
			}

			return aMenuItem;
		}

		/// <summary>Executes the command corresponding to the menu item.</summary>
		private void MenuItem_Click(object aSender, WPF::RoutedEventArgs e)
		{
			// The "as" cast lets an item without a Command tag be ignored instead of throwing.
			Command aCommand = ((WPFX::MenuItem)aSender).Tag as Command;
			if (aCommand != null)
			{
				object aContext = m_fnGetContext();
				aCommand.Execute(aContext);
			}
		}

		/// <summary>Populates the context menu with the commands, recursively processing command strips.</summary>
		private void _PopulateMenu(WPFX::ItemCollection aMenuItemCollection,
			CommandStrip aCommandStrip, IFormImageSource aImageSource)
		{
			foreach (CommandInfo aCommandInfo in aCommandStrip)
			{
				WPF::FrameworkElement aMenuItem = OnCreateMenuItem(aCommandInfo, aImageSource);
				if (aMenuItem != null)
					aMenuItemCollection.Add(aMenuItem);
			}
		}

		// <summary>Recursively searches the menu commands for the specified command ID.</summary>
		private static WPFX::MenuItem _FindMenuItem(WPFX::ItemCollection aMenuItemCollection, string sCommandID)
		{
			foreach (object aItem in aMenuItemCollection)
			{
				WPFX::MenuItem aMenuItem = aItem as WPFX::MenuItem;
				if (aMenuItem != null)
				{
					CommandInfo aCommand = aMenuItem.Tag as CommandInfo;
					if (aCommand != null)
					{
						// A match on a nested menu's own ID returns that menu item before its
						// children are searched. Only items whose Tag is a CommandInfo take part
						// in the search.
						if (aCommand.ID == sCommandID)
						{
							return aMenuItem;
						}
						else if (aCommand.Type == CommandInfo.CommandType.Menu)
						{
							// Recursively search the nested menus.
							WPFX::MenuItem aFoundMenuItem = _FindMenuItem(aMenuItem.Items, sCommandID);
							if (aFoundMenuItem != null)
								return aFoundMenuItem;
						}
					}
				}
			}

			return null;
		}
	}
}
