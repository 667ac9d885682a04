/*
 * Code-behind for a user control with minimize, maximize/restore and close buttons, each acting on
 * the window that hosts the control. When the control loads, it subscribes to that window's
 * StateChanged event. On every state change it swaps the maximize icon and resizes the window's
 * border element named PART_WindowChromeBorder. The border's thickness from the first update that
 * finds it is kept, so it can be put back after a maximize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyCaptionButtons/Class/*" />
    public partial class ShinyCaptionButtons : UserControl
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyCaptionButtons/M[@Name='.ctor']/*" />
		public ShinyCaptionButtons()
		{
			InitializeComponent();

			// Window.GetWindow finds a host only once the control sits in a window's tree, so the
			// lookup waits for Loaded.
			Loaded += ShinyCaptionButtons_Loaded;
		}

		private void ShinyCaptionButtons_Loaded(object sender, RoutedEventArgs e)
		{
			// Subscribe to parent window events
			Window aWindow = Window.GetWindow(this);
			if (aWindow != null)
			{
				aWindow.StateChanged += Window_StateChanged;
			}

			// StateChanged reports only later changes, so the icon is set once here for the state
			// the window already has.
			_UpdateMaximizeButton();
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			_UpdateMaximizeButton();
		}

		private void MinimizeButton_Click(object sender, RoutedEventArgs e)
		{
			SystemCommands.MinimizeWindow(Window.GetWindow(this));
		}

		private void MaximizeButton_Click(object sender, RoutedEventArgs e)
		{
			Window aWindow = Window.GetWindow(this);
			// One button both maximizes and restores, depending on the current state.
			if (aWindow.WindowState == WindowState.Maximized)
			{
				SystemCommands.RestoreWindow(aWindow);
			}
			else
			{
				SystemCommands.MaximizeWindow(aWindow);
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			SystemCommands.CloseWindow(Window.GetWindow(this));
		}

		// Set Maximize button icon based on window state
		void _UpdateMaximizeButton()
		{
			Window aWindow = Window.GetWindow(this);
			if (aWindow != null)
			{
				// Border of the window chrome, if the window defines one
                var aBorder = aWindow.FindName("PART_WindowChromeBorder") as Border;

				// Remember the initial window border thickness
				if (!m_fHaveInitialBorderThickness && aBorder != null)
				{
					// This is captured before the maximized branch can overwrite the border, so
					// restoring returns to the window's own thickness rather than 6.
					m_tInitialBorderThickness = aBorder.BorderThickness;
					m_fHaveInitialBorderThickness = true;
				}

	            if (aWindow.WindowState == WindowState.Maximized)
				{
					// FindResource throws if the icon resource cannot be found.
					m_aMaximizeImage.Source = (DrawingImage)FindResource("ShinyCaptionRestoreIcon");
					if (aBorder != null)
					{
						aBorder.BorderThickness = new Thickness(6);
					}
				}
				else
				{
					m_aMaximizeImage.Source = (DrawingImage)FindResource("ShinyCaptionMaximizeIcon");
					if (aBorder != null)
					{
						aBorder.BorderThickness = m_tInitialBorderThickness;
					}
				}
			}
		}
		
		// Initial window border thickness
		Thickness m_tInitialBorderThickness;
		/// <summary>
		/// Thickness is a struct with no null, and zero is a valid captured value, so a separate
		/// flag marks whether one was taken.
		/// </summary>
		bool m_fHaveInitialBorderThickness;
	}
}
