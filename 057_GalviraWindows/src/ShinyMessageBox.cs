/*
 * A dialog window that stands in for MessageBox and can be owned by either a WPF Window or a raw
 * Win32 HWND. Every static Show overload builds an instance and calls an instance Show, which sets
 * the owner and calls InternalShow. InternalShow turns ShowDialog's bool? into a MessageBoxResult
 * based on the button set recorded by SetButtons. Only two visual buttons exist, the OK button and
 * the Cancel button, and SetButtons relabels them and hides the Cancel button when it is not
 * needed.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Galvira.Windows
{
	/// <_summary>
	/// WPF MessageBox is not skinnable and our dialog is functionally equivalent, so this class is provided
	/// as a drop-in replacement of MessageBox that supports HWND Win32 owner window handles in addition to
	/// just supporting WPF owner windows.
	/// Interaction logic for ShinyMessageBox.xaml
	/// </_summary>
	public partial class ShinyMessageBox : Window
	{
		//	Localized text.
		private static readonly String BUTTON_OK = Txt.Get("ShinyMessageBox_OK");
		/// <summary>
		/// These strings are looked up once, during type initialization, and are shared by every
		/// instance.
		/// </summary>
		private static readonly String BUTTON_CANCEL = Txt.Get("ShinyMessageBox_Cancel");
		private static readonly String BUTTON_YES = Txt.Get("ShinyMessageBox_Yes");
		private static readonly String BUTTON_NO = Txt.Get("ShinyMessageBox_No");

		//	Member data
		private MessageBoxButton m_nButtons;

		/// <summary>
		/// InitializeComponent must run first because it creates the named elements from the XAML
		/// that every property here writes to.
		/// </summary>
		public ShinyMessageBox()
		{
			InitializeComponent();

			SetButtons(MessageBoxButton.OKCancel);
		}

		/// <summary>
		/// The image argument is accepted but not used by this constructor. A YesNoCancel button
		/// set makes SetButtons throw NotSupportedException.
		/// </summary>
		public ShinyMessageBox(String sBodyText, String sHeading, MessageBoxButton nButtons, MessageBoxImage nImage)
		{
			InitializeComponent();

			this.BodyText = sBodyText;
			this.Heading = sHeading;

			SetButtons(nButtons);
		}

		public static MessageBoxResult Show(Window aOwnerWindow, String sBodyText)
		{
			return Show(aOwnerWindow, sBodyText, null, MessageBoxButton.OK, MessageBoxImage.None);
		}

		public static MessageBoxResult Show(Window aOwnerWindow, String sBodyText, String sHeading)
		{
			return Show(aOwnerWindow, sBodyText, sHeading, MessageBoxButton.OK, MessageBoxImage.None);
		}

		public static MessageBoxResult Show(Window aOwnerWindow, String sBodyText, String sHeading, MessageBoxButton nButtons)
		{
			return Show(aOwnerWindow, sBodyText, sHeading, nButtons, MessageBoxImage.None);
		}


		public static MessageBoxResult Show(Window aOwnerWindow, String sBodyText, String sHeading,
											MessageBoxButton nButtons, MessageBoxImage nImage)
		{
			var aMessageBox = new ShinyMessageBox(sBodyText, sHeading, nButtons, nImage);
			return aMessageBox.Show(aOwnerWindow);
		}

		public static MessageBoxResult Show(IntPtr aOwnerHWND, String sBodyText, String sHeading,
											MessageBoxButton nButtons, MessageBoxImage nImage)
		{
			var aMessageBox = new ShinyMessageBox(sBodyText, sHeading, nButtons, nImage);
			return aMessageBox.Show(aOwnerHWND);
		}

		public MessageBoxResult Show(Window aOwnerWindow)
		{
			this.Owner = aOwnerWindow;
			return InternalShow();
		}

		public MessageBoxResult Show(IntPtr aOwnerHWND)
		{
			// A zero handle leaves the dialog with no owner. Otherwise WindowInteropHelper assigns
			// the Win32 window as owner.
			if (aOwnerHWND != IntPtr.Zero)
			{
				WindowInteropHelper aInteropHelper = new WindowInteropHelper(this);
				aInteropHelper.Owner = aOwnerHWND;
			}
			return InternalShow();
		}

		internal MessageBoxResult InternalShow()
		{
			// Example: a null heading with body "Saved" gives " Saved", which trims to "Saved" for
			// screen readers.
			String sHelpText = this.Heading + " " + this.BodyText;
			AutomationProperties.SetHelpText(this, sHelpText.Trim());

			// ShowDialog returns null when the window closes without a DialogResult being set, so
			// that counts as false, the same as an explicit cancel.
			bool bDialogResult = this.ShowDialog().GetValueOrDefault();

			// Only the OK button handler sets DialogResult to true, so true means the OK or Yes
			// button was pressed. False maps to None for OK, Cancel for OKCancel, and No for the
			// Yes/No sets.
			switch (m_nButtons)
			{
				case MessageBoxButton.OK:			// OK button. (Escape key cancels.)
					if (!bDialogResult) return MessageBoxResult.None;
					return MessageBoxResult.OK;

				case MessageBoxButton.OKCancel:		// OK and Cancel buttons.
					if (!bDialogResult) return MessageBoxResult.Cancel;
					return MessageBoxResult.OK;

				case MessageBoxButton.YesNoCancel:	// Treated like Yes and No buttons.
				case MessageBoxButton.YesNo:		// Yes and No buttons. (No button, which returns False, default button.)
					if (!bDialogResult) return MessageBoxResult.No;
					return MessageBoxResult.Yes;
			}

			if (!bDialogResult) return MessageBoxResult.Cancel;				// Return something even if we ignore
			return MessageBoxResult.OK;				// setting of OK or Cancel button.
		}

		public String Heading
		{
			get
			{
				return m_aHeadingTextBlock.Text;
			}
			set
			{
				// An empty or null heading collapses the text block, so it takes no space in the
				// layout.
				if (String.IsNullOrEmpty(value))
				{
					m_aHeadingTextBlock.Visibility = Visibility.Collapsed;
					m_aHeadingTextBlock.Text = null;
				}
				else
				{
					m_aHeadingTextBlock.Visibility = Visibility.Visible;
					m_aHeadingTextBlock.Text = value;
				}
			}
		}

		public String BodyText
		{
			get
			{
				return m_aBodyTextBlock.Text;
			}
			set
			{
				m_aBodyTextBlock.Text = value;
			}
		}

		public String OptionCheckBoxText
		{
			get
			{
				return m_aOptionCheckBox.Content?.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					m_aOptionCheckBox.Visibility = Visibility.Collapsed;
					m_aOptionCheckBox.Content = null;
				}
				else
				{
					m_aOptionCheckBox.Visibility = Visibility.Visible;
					m_aOptionCheckBox.Content = value;
				}
			}
		}

		public bool OptionCheckBoxChecked
		{
			get
			{
				return m_aOptionCheckBox.IsChecked.GetValueOrDefault();
			}
			set
			{
				m_aOptionCheckBox.IsChecked = value;
			}
		}

		/// <summary>
		/// The OK button is always the default button, answering Enter. The Cancel button is the
		/// cancel button, answering Escape, except in OK-only mode. There the OK button holds both
		/// roles and the Cancel button is hidden by setting its text to null.
		/// </summary>
		public void SetButtons(MessageBoxButton nButtons)
		{
			m_nButtons = nButtons;

			switch (nButtons)
			{
				case MessageBoxButton.OK:			// OK button. (Escape key cancels.)
					this.OKButtonText = BUTTON_OK;
					m_aOKButton.IsDefault = true;
					m_aOKButton.IsCancel = true;

					this.CancelButtonText = null;
					m_aCancelButton.IsDefault = false;
					m_aCancelButton.IsCancel = false;
					break;

				case MessageBoxButton.OKCancel:		// OK and Cancel buttons.
					this.OKButtonText = BUTTON_OK;
					m_aOKButton.IsDefault = true;
					m_aOKButton.IsCancel = false;

					this.CancelButtonText = BUTTON_CANCEL;
					m_aCancelButton.IsDefault = false;
					m_aCancelButton.IsCancel = true;
					break;

				case MessageBoxButton.YesNoCancel:	// Still not supported.
					throw new NotSupportedException();

				case MessageBoxButton.YesNo:		// Yes and No buttons. (No button, which returns False, default button.)
					this.OKButtonText = BUTTON_YES;
					m_aOKButton.IsDefault = true;
					m_aOKButton.IsCancel = false;

					this.CancelButtonText = BUTTON_NO;
					m_aCancelButton.IsDefault = false;
					m_aCancelButton.IsCancel = true;
					break;
			}
		}

		/// <summary>
		/// Setting null or empty text collapses the button, which is how SetButtons hides a button.
		/// </summary>
		public String OKButtonText
		{
			get
			{
				return m_aOKButton.Content?.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					m_aOKButton.Visibility = Visibility.Collapsed;
					m_aOKButton.Content = null;
				}
				else
				{
					m_aOKButton.Visibility = Visibility.Visible;
					m_aOKButton.Content = value;
				}
			}
		}

		public String CancelButtonText
		{
			get
			{
				return m_aCancelButton.Content?.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					m_aCancelButton.Visibility = Visibility.Collapsed;
					m_aCancelButton.Content = null;
				}
				else
				{
					m_aCancelButton.Visibility = Visibility.Visible;
					m_aCancelButton.Content = value;
				}
			}
		}

		/// <summary>
		/// The only place DialogResult becomes true. A true DialogResult also closes the modal
		/// dialog.
		/// </summary>
		void OKButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}

}
