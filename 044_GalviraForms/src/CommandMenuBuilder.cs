using System;
using WPFX = System.Windows.Controls;
using WPFI = System.Windows.Input;
using WPF = System.Windows;


namespace Galvira.Forms
{
	////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Builds a hierarchical menu structure from the command strip. Commands
	/// appear as menu items and command strips are sub menus.
	/// </summary>
	////////////////////////////////////////////////////////////////////////
	public static class CommandMenuBuilder
	{
		/// <summary>
		/// The icon size in pixels used for menu icons and check marks.
		/// </summary>
		public const int MENUITEM_ICONSIZE = 18;

		////////////////////////////////////////////////////////////////////////
		/// <summary>Creates the main menu from the command strip.</summary>
		/// <remarks>
		///	The caller specifies the Command CanExecute and Executed event
		/// handlers when a shortcut key is used for a command. The Command
		/// menu item Click handlers are handled by this method and perform
		/// command Execute() with a simple method with no arguments.
		/// </remarks>
		////////////////////////////////////////////////////////////////////////
		public static WPFX::MenuItem CreateMainMenuStrip(CommandStrip aCommandStrip,
			WPFI::CommandBindingCollection aBindingCollection, Func<object> fnGetContext, bool fIsRoot = true)
		{
			// This will be the root menu, or a nested menu for sub-commands.
			WPFX::MenuItem aMenu = CreateRawMenuItem(aCommandStrip);

			// Populate the menu with its sub-items created from the command strip.
			foreach (CommandInfo aCommandInfo in aCommandStrip)
			{
				switch (aCommandInfo.Type)
				{
					case CommandInfo.CommandType.Divider:
						aMenu.Items.Add(new WPFX::Separator());
						break;

					case CommandInfo.CommandType.Menu:
						// Nested strips recurse with fIsRoot false, so only the root menu gets the
						// refresh handler. Opening a submenu also raises SubmenuOpened on the
						// root, because the event bubbles.
						WPFX::MenuItem aSubMenu = CreateMainMenuStrip((CommandStrip)aCommandInfo,
							aBindingCollection, fnGetContext, false);
						aMenu.Items.Add(aSubMenu);
						break;

					case CommandInfo.CommandType.Command:
						// Create and add the menu item for the command.
						Command aCommand = (Command)aCommandInfo;
						WPFX::MenuItem aMenuItem = CreateMenuItem(aCommand);
						
						if (aCommand.ShortcutKeys != CommandShortcutKey.None)
							aBindingCollection.Add(CommandHelper.CreateCommandBinding(aCommand, fnGetContext));

						aMenuItem.Click += delegate(object sender, WPF::RoutedEventArgs e)
						{
							// The command is read back from the Tag set in CreateMenuItem, not
							// from the loop variable.
							Command aCommand2 = (Command)((WPFX::MenuItem)sender).Tag;
							object aContext = fnGetContext?.Invoke();
							aCommand2.Execute(aContext);
						};
						aMenu.Items.Add(aMenuItem);
						break;
				}
			}

			if (fIsRoot)
			{
				// The root strip is stored in Tag so the handler below can refresh every command
				// beneath it.
				aMenu.Tag = aCommandStrip;

				// Every time the menu is shown (opened), set the enabled state of all the commands and their menu items.
				aMenu.SubmenuOpened += delegate (object sender, WPF::RoutedEventArgs e)
				{
					CommandStrip aCommandStrip2 = (CommandStrip)((WPFX::MenuItem)sender).Tag;
					object aContext = fnGetContext?.Invoke();
					aCommandStrip2.RefreshEnabledState(aContext);
				};
			}

			return aMenu;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Creates a WPF menu item for the command.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFX::MenuItem CreateMenuItem(Command aCommand,
			IFormImageSource aImageSource = null)
		{
			if (aImageSource == null)
				aImageSource = FormImageSources.Singleton;

			WPFX::MenuItem aMenuItem = CreateRawMenuItem(aCommand, aImageSource);
			aMenuItem.Tag = aCommand;
			aMenuItem.IsEnabled = aCommand.IsEnabled;
			// This runs after the icon is set. For a command with no icon, it puts the check mark
			// in the icon slot.
			UpdateCheck(aCommand, aMenuItem, aImageSource);

			// Let the returned menu item follow the state of the command info if it changes.
			CommandMenuItemNexus aEventHandlers = new CommandMenuItemNexus(aCommand, aMenuItem, aImageSource);

			return aMenuItem;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the appropriate header text to use for the specified command.
		/// This may include adding terminating characters for the appropriate
		/// language.
		/// </summary>
		////////////////////////////////////////////////////////////////////////
		public static string GetMenuItemHeaderText(CommandInfo aCommandInfo)
		{
			string sCaption = aCommandInfo.CaptionAccessText;
			if (aCommandInfo.OpensDialog)
				sCaption += " ...";

			return sCaption;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Creates a basic WPF menu item for a CommandInfo with no extra state.</summary>
		////////////////////////////////////////////////////////////////////////
		public static WPFX::MenuItem CreateRawMenuItem(CommandInfo aCommandInfo,
			IFormImageSource aImageSource = null)
		{
			if (aImageSource == null)
				aImageSource = FormImageSources.Singleton;

			WPFX::MenuItem aMenuItem = new WPFX::MenuItem();
			UpdateIcon(aCommandInfo, aMenuItem, aImageSource);
			aMenuItem.Header = GetMenuItemHeaderText(aCommandInfo);
			// This is null when the command has no shortcut, and then no gesture text is shown.
			aMenuItem.InputGestureText = CommandHelper.GetShortcutKeyDisplayString(aCommandInfo.ShortcutKeys);

			return aMenuItem;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Sets the menu item's icon image from the menu item state.</summary>
		////////////////////////////////////////////////////////////////////////
		public static void UpdateIcon(CommandInfo aCommandInfo, WPFX::MenuItem aMenuItem, IFormImageSource aImageSource)
		{
			if ((aImageSource != null) && !string.IsNullOrEmpty(aCommandInfo.IconName))
			{
				aMenuItem.Icon = CommandHelper.CreateIconImage(aCommandInfo.IconName, MENUITEM_ICONSIZE, aImageSource);
			}
			else
			{
				aMenuItem.Icon = null;
			}
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Sets the menu item's checkmark image from the Command state.</summary>
		////////////////////////////////////////////////////////////////////////
		public static void UpdateCheck(Command aCommand, WPFX::MenuItem aMenuItem,
			IFormImageSource aImageSource)
		{
			// A command that has its own icon never shows a check mark; it keeps its icon instead.
			if ((aImageSource != null) && string.IsNullOrEmpty(aCommand.IconName))
			{
				if (aCommand.CheckedState == CommandCheckedState.Checked)
				{
					aMenuItem.Icon = CommandHelper.CreateIconImage("FormOK", MENUITEM_ICONSIZE, aImageSource);
				}
				else
				{
					aMenuItem.Icon = null;
				}
			}
		}
	}


	////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// This class synchronizes the command info state with the WPF menu
	/// item state. If the command state changes after the menu item is
	/// created, we make sure the sate of the menu items state stays in
	/// sync.
	/// </summary>
	////////////////////////////////////////////////////////////////////////
	class CommandMenuItemNexus : IDisposable
	{
		////////////////////////////////////////////////////////////////////////
		/// <summary>Constructs the nexus.</summary>
		////////////////////////////////////////////////////////////////////////
		public CommandMenuItemNexus(Command aCommand, WPFX::MenuItem aMenuItem, IFormImageSource aImageSource)
		{
			m_aCommand = aCommand;
			m_aMenuItem = aMenuItem;
			m_aImageSource = aImageSource;

			m_aCommand.IconChanged += this.Command_IconChanged;
			m_aCommand.NameChanged += this.Command_NameChanged;
			m_aCommand.EnabledChanged += this.Command_EnabledChanged;
			m_aCommand.CheckedChanged += this.Command_CheckedChanged;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Performs cleanup if not done already.</summary>
		////////////////////////////////////////////////////////////////////////
		public void Dispose()
		{
			// Setting the command to null makes a second Dispose call do nothing.
			if (m_aCommand != null)
			{
				m_aCommand.IconChanged -= this.Command_IconChanged;
				m_aCommand.NameChanged -= this.Command_NameChanged;
				m_aCommand.EnabledChanged -= this.Command_EnabledChanged;
				m_aCommand.CheckedChanged -= this.Command_CheckedChanged;

				m_aCommand = null;
				m_aMenuItem = null;
				m_aImageSource = null;
			}
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Handler when the command name changes.</summary>
		////////////////////////////////////////////////////////////////////////
		public void Command_NameChanged(object aSender, EventArgs e)
		{
			Command aCommand = (Command)aSender;
			// The sender is cast to Command, so these handlers are only meant for Command events.
			m_aMenuItem.Header = CommandMenuBuilder.GetMenuItemHeaderText(aCommand);
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Handler when the command icon changes.</summary>
		////////////////////////////////////////////////////////////////////////
		public void Command_IconChanged(object aSender, EventArgs e)
		{
			Command aCommand = (Command)aSender;
			CommandMenuBuilder.UpdateIcon(aCommand, m_aMenuItem, m_aImageSource);
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Handler when the command enabled state changes.</summary>
		////////////////////////////////////////////////////////////////////////
		public void Command_EnabledChanged(object aSender, EventArgs e)
		{
			Command aCommand = (Command)aSender;
			m_aMenuItem.IsEnabled = aCommand.IsEnabled;
		}

		////////////////////////////////////////////////////////////////////////
		/// <summary>Handler when the command checked state changes.</summary>
		////////////////////////////////////////////////////////////////////////
		private void Command_CheckedChanged(object aSender, EventArgs e)
		{
			Command aCommand = (Command)aSender;
			CommandMenuBuilder.UpdateCheck(aCommand, m_aMenuItem, m_aImageSource);
		}

		private Command			m_aCommand = null;
		private WPFX::MenuItem	m_aMenuItem = null;
		private IFormImageSource m_aImageSource = null;
	}
}
