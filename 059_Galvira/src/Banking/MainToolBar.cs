/*
 * Fills a WPF tool bar with buttons for the commands that three menus offer for it: first the
 * remittance tools, then the tools, then the view commands, with view commands shown as toggle
 * buttons. Dividers come from divider entries and from the gaps between groups, but each is held
 * back until a real button follows. Every button keeps its command in Tag, and later updates find
 * buttons through it. The constructor watches two commands from the tools menu and copies their
 * enabled state onto matching buttons. UpdateViewButtons checks the toggle for the current view.
 * Build and UpdateViewButtons must run before Dispose, which unhooks the watched commands and
 * empties the tool bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    #region MainToolBar

    /// <summary>
    /// Powers the tool bar on the main form.
    /// </summary>
    internal class MainToolBar : IDisposable
    {
        #region Constructors
        /// <summary>
        /// Default <see cref="MainToolBar"/> constructor.
        /// </summary>
        public MainToolBar(ToolBar aToolBar, MenuRemittTools aMenuRemittTools, MenuTools aMenuTools, MenuView aMenuView)
        {
            m_aToolBar = aToolBar;
            m_aMenuRemittTools = aMenuRemittTools;
            m_aMenuTools = aMenuTools;
            m_aMenuView = aMenuView;

            // Only these two commands are watched, so any other button keeps the enabled state it
            // had when Build created it.
            m_aCommandRundruf = m_aMenuTools.Get("CommandRundruf") as CommandRundruf;
            m_aCommandRundruf.EnabledChanged += Command_EnabledChanged;

            m_aCommandCheckAll = m_aMenuTools.Get("CommandCheckAll") as CommandCheckAll;
            m_aCommandCheckAll.EnabledChanged += Command_EnabledChanged;
        }

        /// <summary>
        /// <see cref="IDisposable"/> implementation.
        /// </summary>
        public void Dispose()
        {
            // The null checks let a second Dispose call pass without unsubscribing or clearing
            // again.
            if (m_aCommandRundruf != null)
            {
                m_aCommandRundruf.EnabledChanged -= Command_EnabledChanged;
                m_aCommandRundruf = null; // not owned
            }
            if (m_aCommandCheckAll != null)
            {
                m_aCommandCheckAll.EnabledChanged -= Command_EnabledChanged;
                m_aCommandCheckAll = null; // not owned
            }
            if (m_aToolBar != null)
            {
                // Clearing removes the buttons, which hold the commands through their Tag and
                // command relay.
                m_aToolBar.Items.Clear();
                m_aToolBar = null; // not owned
            }

            m_aMenuRemittTools = null; // not owned
            m_aMenuTools = null; // not owned
            m_aMenuView = null; // not owned
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Builds the toolbar.
        /// </summary>
        public void Build()
        {
            ItemCollection aToolBarItems = m_aToolBar.Items;
            // Clearing first means each Build call rebuilds the tool bar rather than appending to
            // it.
            aToolBarItems.Clear();

            // Pending-divider flag: a divider request only sets it, and a divider is only inserted
            // when the next button arrives.
            bool fNeedDivider = false;

            void __AddDivider() // local method
            {
                // A request is ignored while the bar is still empty, so the bar never starts with
                // a divider. Repeated requests just set the same flag, so they yield a single
                // divider.
                if (aToolBarItems.Count > 0)
                {
                    fNeedDivider = true;
                }
            }

            void __Add(CommandInfo aCommand, bool fToggleButton) // local method
            {
                if (aCommand.Type == CommandInfo.CommandType.Divider)
                {
                    __AddDivider();
                    return;
                }

                // Example: with no remittance commands, tool command A and view command V, the
                // first gap finds an empty bar and is ignored. A is added, the second gap sets the
                // flag, and adding V inserts one divider first, giving A | V with no trailing
                // divider.
                if (fNeedDivider)
                {
                    aToolBarItems.Add(_CreateDivider());
                    fNeedDivider = false;
                }

                if (fToggleButton)
                {
                    // Entries that are not dividers are cast to Command; an entry of any other
                    // CommandInfo type would throw InvalidCastException here.
                    aToolBarItems.Add(_CreateToggleButton((Command)aCommand));
                }
                else
                {
                    aToolBarItems.Add(_CreateButton((Command)aCommand));
                }
            }

            foreach (CommandInfo aCommand in m_aMenuRemittTools.GetToolBarCommands())
            {
                __Add(aCommand, false);
            }
            __AddDivider();
            foreach (CommandInfo aCommand in m_aMenuTools.GetToolBarCommands())
            {
                __Add(aCommand, false);
            }
            __AddDivider();
            foreach (CommandInfo aCommand in m_aMenuView.GetToolBarCommands())
            {
                __Add(aCommand, true);
            }
        }

        /// <summary>
        /// Updates the navigation buttons to indicate current view.
        /// </summary>
        /// <param name="nViewID">ID of the currently selected view.</param>
        public void UpdateViewButtons(ViewID nViewID)
        {
            // Dividers and plain buttons are skipped. Only toggles whose Tag is a view-navigation
            // command change state, and exactly those whose view ID equals nViewID end up checked.
            foreach (UIElement aControl in m_aToolBar.Items)
            {
                if (aControl is ToggleButton aToggle)
                {
                    if (aToggle.Tag is CommandNavigateToView aCommandNavigateToView)
                    {
                        aToggle.IsChecked = (aCommandNavigateToView.ViewID == nViewID);
                    }
                }
            }
        }

        /// <summary>
        /// Buttons are matched by command ID, not by reference. ToggleButton does not derive from
        /// Button, so toggles never get their enabled state updated here.
        /// </summary>
        private void Command_EnabledChanged(object sender, EventArgs e)
        {
            Command aCommand = (Command)sender;

            foreach (UIElement aControl in m_aToolBar.Items)
            {
                if (aControl is Button aButton)
                {
                    if (aButton.Tag is Command aButtonCommand)
                    {
                        if (aButtonCommand.ID == aCommand.ID)
                        {
                            aButton.IsEnabled = aCommand.IsEnabled;
                        }
                    }
                }
            }
        }

        private Button _CreateButton(Command aCommand)
        {
            // FindResource throws if the style key cannot be resolved from the tool bar's resource
            // lookup.
            Button aButton = new()
            {
                Style = (Style)m_aToolBar.FindResource("ShinyToolbarButtonStyle")
            };

            _InitButton(aButton, aCommand);
            return aButton;
        }

        private ToggleButton _CreateToggleButton(Command aCommand)
        {
            ToggleButton aToggleButton = new()
            {
                Style = (Style)m_aToolBar.FindResource("ShinyToolbarToggleButtonStyle")
            };

            _InitButton(aToggleButton, aCommand);
            return aToggleButton;
        }

        private static void _InitButton(System.Windows.Controls.Primitives.ButtonBase aButton, Command aCommand)
        {
            // The 24-pixel icon sits in a 48-pixel button. With no icon name the image keeps no
            // source, and the button shows blank.
            Image aImage = new()
            {
                Width = IMAGESIZE,
                Height = IMAGESIZE,
                Stretch = Stretch.Uniform,
            };
            if (!string.IsNullOrEmpty(aCommand.IconName))
            {
                aImage.Source = FormImageSources.Singleton.GetIconSource(aCommand.IconName, IMAGESIZE, AppTheme.Singleton.ShinyColorTextSecondary);
            }

            aButton.Width = BUTTONSIZE;
            aButton.Height = BUTTONSIZE;
            aButton.Content = aImage;
            aButton.ToolTip = CommandHelper.GetToolTip(aCommand);
            aButton.IsEnabled = aCommand.IsEnabled;
            aButton.Command = new CommandRelay(aCommand);
            // Tag is what UpdateViewButtons and Command_EnabledChanged use to find the command
            // behind each button.
            aButton.Tag = aCommand;
        }

        private FrameworkElement _CreateDivider()
        {
            // The 1-pixel line with 8 pixels of margin on each side takes 17 pixels of width. It
            // is disabled and holds no command in Tag, so the Tag-based lookups ignore it.
            return new System.Windows.Shapes.Rectangle()
            {
                Width = 1,
                Height = 40,
                Margin = new System.Windows.Thickness(8, 0, 8, 0),
                Fill = (SolidColorBrush)m_aToolBar.FindResource("ShinyToolbarDivider"),
                IsEnabled = false,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
        }
        #endregion Methods

        #region Private fields and constants
        private const int BUTTONSIZE = 48;
        private const int IMAGESIZE = 24;

        private CommandRundruf m_aCommandRundruf;
        private CommandCheckAll m_aCommandCheckAll;
        private MenuRemittTools m_aMenuRemittTools;
        private MenuTools m_aMenuTools;
        private MenuView m_aMenuView;
        private ToolBar m_aToolBar;
        #endregion Private fields and constants
    }
    #endregion MainToolBar
}
