/*
 * Collects a secret such as a password or TAN for an AuthCredential and writes the entered values
 * back into it on submit. The constructor turns an HHDUC challenge into a transmission block. When
 * the credential carries no matrix code image, it also turns that challenge into a QR image. The
 * Loaded handler then shows the secret inputs and keeps only the optic, USB and photo tabs whose
 * data exists. Input changes revalidate the OK button, and a USB reader can fill in the TAN and
 * submit on its own. In decoupled mode the window is modeless and disables its owner until
 * CloseDecoupledPrompt re-enables it and closes the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Galvira.Sepa;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.FinTS;
using Galvira.FinTS.HHD;
using Galvira.Forms;
using Galvira.Windows;
using ZXing;
using ZXing.Common;

namespace Galvira.BankingForms
	{
	/// <summary>
	/// Simple auth credential window used for entering a password or TAN.
	/// Can also be shown as a decoupled wait prompt through
	/// SecretCredentialWindow.ShowDecoupledPrompt().
	/// </summary>
	public partial class SecretCredentialWindow : Window
		{
		/// <summary>
		/// Settings key holding the Name of the last selected challenge tab; it is read on load and
		/// written on close, in both cases only when an HHDUC challenge exists.
		/// </summary>
		const string SETTING_CHIPTANTABNAME = "SecretCredentialWindow_ChipTanTabName";

		/// <summary>
		/// Credential being edited; submit writes the secret, user name and save choice into it and
		/// then clears this reference.
		/// </summary>
		AuthCredential					m_aCredential;
		/// <summary>
		/// Optional cancel callback; when set, the cancel button calls it instead of closing the
		/// dialog, and a user close of a decoupled prompt is routed to it too.
		/// </summary>
		Action							m_fnOnCancel;
		FinChallengeHHDUC				m_aChallengeHHDUC;
		System.Windows.Media.ImageSource	m_aPhotoTanImage;
		/// <summary>
		/// Block sent to the USB reader on Generate; it is set only when an HHDUC challenge was
		/// parsed, and its presence decides whether the USB tab is kept.
		/// </summary>
		byte[]							m_vbTransmissionBlock;
		bool							m_fTransmissionBlockWithAMS;
		/// <summary>
		/// USB reader connection; it stays null when the reader reports no support, and then the
		/// Generate button does nothing.
		/// </summary>
		FinHHDUSB						m_aChipTanUSB;
		bool							m_fDecoupledPrompt;


		/// <summary>
		/// Shows a decoupled prompt for the specified credential.
		/// The decoupled prompt does not block user input, although the owner window
		/// is disabled while the prompt is active.
		/// </summary>
		/// <param name="fnOnCancel">Called when the user clicks cancel.</param>
		public static SecretCredentialWindow	ShowDecoupledPrompt (
														Window			aOwnerWindow,
														AuthCredential	aCredential,
														Action			fnOnCancel)
			{
			// The window is registered with FormWindows here and unregistered in
			// CloseDecoupledPrompt.
			SecretCredentialWindow aWindow = new SecretCredentialWindow(aCredential, fnOnCancel, true);

			FormWindows.RegisterWindow(aWindow);

			aWindow.Owner = aOwnerWindow;
			aWindow.Show();
			// The owner is disabled only after Show, and it stays disabled until
			// CloseDecoupledPrompt runs; Window_Closing uses this disabled state to tell a user
			// close from a programmatic one.
			aOwnerWindow.IsEnabled = false;
			return aWindow;
			}


		/// <summary>
		/// Can be called when a decoupled prompt window should be closed, without any
		/// further user interaction.
		/// </summary>
		public void	CloseDecoupledPrompt()
			{
			// Re-enabling the owner must come before Close, because Window_Closing cancels the
			// close of a decoupled prompt while its owner is still disabled.
			Owner.IsEnabled = true;
			FormWindows.UnregisterWindow(this);
			Close();
			}


		public SecretCredentialWindow (AuthCredential aCredential, Action fnOnCancel = null, bool fDecoupledPrompt = false)
			{
			InitializeComponent();

			m_aCredential = aCredential;
			m_fnOnCancel = fnOnCancel;
			m_fDecoupledPrompt = fDecoupledPrompt;

			// In decoupled mode nothing is submitted, so the prompt ends only through cancel or
			// CloseDecoupledPrompt.
			if (fDecoupledPrompt)
				{
				// The prompt window is being used without any user input, so only the cancel button is needed.
				m_aOKButton.Visibility = Visibility.Collapsed;
				m_aCancelButton.Visibility = Visibility.Visible;
				}
			else
				{
				m_aOKButton.Visibility = Visibility.Visible;
				m_aCancelButton.Visibility = Visibility.Visible;
				}

			if (!string.IsNullOrEmpty(aCredential.ChallengeHHDUC))
				{
				// The challenge is parsed with the credential's HHDUC version, and this one parsed
				// object feeds the USB block, the optic tab and, if needed, the QR image.
				m_aChallengeHHDUC = FinChallengeHHDUC.FromString(aCredential.ChallengeHHDUC, aCredential.VersionHHDUC);
				m_vbTransmissionBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
				m_fTransmissionBlockWithAMS = false;
				}

			// A matrix code image from the credential takes precedence, and a QR is generated from
			// the HHDUC challenge only when no such image exists; a credential with both shows the
			// matrix code under the header "Matrixcode".
			if (aCredential.ChallengeMatrixCode != null)
				{
				m_aPhotoTanImage = _GetBitmapImageFromData(aCredential.ChallengeMatrixCode);
				m_aTabPhotoTan.Header = "Matrixcode";
				}
			else if (m_aChallengeHHDUC != null)
				{
				m_aPhotoTanImage = _CreateBQR(m_aChallengeHHDUC);
				m_aTabPhotoTan.Header = "QR";
				}

			Title						= App.Singleton.Manifest.AppFullName;
			m_aHeadingTextBlock.Text	= aCredential.Caption;
			m_aPromptTextBlock.Text		= m_aCredential.Prompt;

			m_aOKButton.Content			= Txt.Get("OK");
			m_aCancelButton.Content		= Txt.Get("Cancel");

			Loaded						+= SecretCredentialWindow_Loaded;
			Activated					+= SecretCredentialWindow_Activated;
			}


		private void SecretCredentialWindow_Loaded (object sender, RoutedEventArgs e)
			{
			// With PromptOnly set, no input fields are shown, so _GetSecretValue returns null
			// and submit stores a null secret.
			if (!m_aCredential.Flags.HasFlag(AuthCredentialFlags.PromptOnly))
				{
				_DisplaySecretInput();
				}

			// Each tab whose data is missing is removed, and any tab that stays makes the tab
			// control visible.
			if (m_aChallengeHHDUC != null)
				{
				m_aTabControl.Visibility = Visibility.Visible;

				m_aTanBeamerControl.ChallengeHHDUC = m_aChallengeHHDUC;
				}
			else
				m_aTabControl.Items.Remove(m_aTabChipTanOptic);

			if (m_vbTransmissionBlock != null)
				{
				m_aTabControl.Visibility = Visibility.Visible;

				// Display challenge via USB ChipTAN HHD.

				_DisplayChallengeUSB();
				}
			else
				m_aTabControl.Items.Remove(m_aTabChipTanUSB);

			if (m_aPhotoTanImage != null)
				{
				m_aTabControl.Visibility = Visibility.Visible;

				m_aPictureBox.Source = m_aPhotoTanImage;
				}
			else
				m_aTabControl.Items.Remove(m_aTabPhotoTan);

			// The remembered tab is looked up by Name only among the tabs that survived the
			// removals above; a saved name that matches none of them leaves the default selection.
			if (m_aChallengeHHDUC != null)
				{
				var	sTabName = App.Singleton.Settings.GetValue(SETTING_CHIPTANTABNAME);

				if (!string.IsNullOrEmpty(sTabName))
					{
					for (int i = 0; i < m_aTabControl.Items.Count; i++)
						{
						var	aTabItem = m_aTabControl.Items[i] as TabItem;

						if ((aTabItem != null) && (aTabItem.Name == sTabName))
							{
							m_aTabControl.SelectedIndex = i;
							break;
							}
						}
					}
				}
			}


		private void	SecretCredentialWindow_Activated (object sender, EventArgs e)
			{
			Focus();
			}


		private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e)
			{
			// A decoupled prompt closed by the user is treated like the cancel button; the owner
			// is still disabled only when CloseDecoupledPrompt has not been called.
			if (m_fDecoupledPrompt && (Owner != null) && !Owner.IsEnabled)
				{
				// Cancelling keeps the window open, and the callback runs later through the
				// dispatcher, after this Closing event has finished; the window then closes only
				// once its owner is enabled again, as CloseDecoupledPrompt does.
				e.Cancel = true;
				Dispatcher.BeginInvoke(new Action(() => m_fnOnCancel?.Invoke()));
				return;
				}
			if (m_aChipTanUSB != null)
				{
				// Handlers are detached before Dispose so no device event reaches this window
				// after closing, and nulling the field makes a second Closing pass skip this
				// cleanup.
				m_aChipTanUSB.ReceiveTAN		-= ChipTanUSB_ReceiveTAN;
				m_aChipTanUSB.ReceiveFinalize	-= ChipTanUSB_ReceiveFinalize;
				m_aChipTanUSB.ReceiveError		-= ChipTanUSB_ReceiveError;

				m_aChipTanUSB.Dispose();
				m_aChipTanUSB = null;
				}

			if (m_aChallengeHHDUC != null)
				{
				// The tab selected at close is saved so that the next window with an HHDUC
				// challenge opens on the same tab.
				var		aTabItem = m_aTabControl.SelectedItem as TabItem;

				if (aTabItem != null)
					{
					var	sTabName = aTabItem.Name;

					App.Singleton.Settings.SetValue(SETTING_CHIPTANTABNAME, sTabName);
					}
				}
			}


		private void OKButton_Click (object sender, RoutedEventArgs e)
			{
			_SubmitPassword();
			}


		private void CancelButton_Click (object sender, RoutedEventArgs e)
			{
			// With a callback the window stays open and the callback decides what happens next;
			// without one, setting DialogResult to false closes the dialog.
			if (m_fnOnCancel != null)
				m_fnOnCancel();
			else
				DialogResult = false;
			}


		private void GenerateButton_Click (object sender, RoutedEventArgs e)
			{
			// Write the transmission block to the USB ChipTAN HHD.

			if (m_aChipTanUSB != null)
				{
				// Exceptions from the device call are caught and leave the button and prompt
				// unchanged.
				try
					{
					// On success the button stays disabled until ReceiveError re-enables it, so
					// the block cannot be sent again; any other code is shown as text through
					// FinHHD.GetErrorText.
					FinHHDError	eError = m_aChipTanUSB.TransmitHHDUC(m_vbTransmissionBlock, m_fTransmissionBlockWithAMS);

					if (eError == FinHHDError.Success)
						{
						m_aGenerateButton.IsEnabled = false;
						m_aGeneratePromptTextBlock.Text = Txt.Get("SecretCredentialWindow_PromptGeneratingTan");
						}
					else
						ShinyMessageBox.Show(this, FinHHD.GetErrorText(eError, 0));
					}
				catch
					{
					}
				}
			}


		/// <summary>
		/// The TAN is written into whichever secret input is visible, so submit sends it.
		/// </summary>
		private void ChipTanUSB_ReceiveTAN (object sender, FinHHDTanEventArgs e)
			{
			// The password box is checked first, in the same order _GetSecretValue reads the two
			// boxes, so the TAN lands where submit looks for it.
			if (m_aSecretPasswordBox.Visibility == Visibility.Visible)
				m_aSecretPasswordBox.Password = e.Tan;
			else
				m_aSecretTextBox.Text = e.Tan;

			// Confirm that we received the TAN.
			if (m_aChipTanUSB != null)
				m_aChipTanUSB.FinalizeHHDUC(true);
			}


		private void ChipTanUSB_ReceiveFinalize (object sender, FinHHDFinalizeEventArgs e)
			{
			// The reader's finalize event submits the TAN without the user pressing OK, so this
			// path does not depend on the OK button being enabled.
			_SubmitPassword();
			}


		private void ChipTanUSB_ReceiveError (object sender, FinHHDErrorEventArgs e)
			{
			ShinyMessageBox.Show(this, e.ErrorText);
			// Re-enabling the button and restoring the initial prompt let the user retry Generate
			// after a device error.
			m_aGenerateButton.IsEnabled = true;
			m_aGeneratePromptTextBlock.Text = Txt.Get("SecretCredentialWindow_PromptGenerateTan");
			}


		private void SecretPasswordBox_PasswordChanged (object sender, RoutedEventArgs e)
			{
			_UpdateSubmitButton();
			}


		private void SecretTextBox_TextChanged (object sender, TextChangedEventArgs e)
			{
			_UpdateSubmitButton();
			}


		private void UserPasswordBox_PasswordChanged (object sender, RoutedEventArgs e)
			{
			_UpdateSubmitButton();
			}


		private void UserTextBox_TextChanged (object sender, TextChangedEventArgs e)
			{
			_UpdateSubmitButton();
			}


		private void _DisplaySecretInput()
			{
			m_aSecretInputGrid.Visibility = Visibility.Visible;

			// A user name row appears only when UserNameLabel is non-empty; it is masked when
			// HiddenUserName is set, and otherwise it is read-only unless EditableUserName is set.
			if (!string.IsNullOrEmpty(m_aCredential.UserNameLabel))
				{
				m_aUserLabelTextBlock.Text = m_aCredential.UserNameLabel + ":";
				m_aUserLabelTextBlock.Visibility = Visibility.Visible;

				if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.HiddenUserName))
					{
					m_aUserPasswordBox.Visibility = Visibility.Visible;
					m_aUserPasswordBox.Password = m_aCredential.UserNameValue;
					m_aUserPasswordBox.MaxLength = m_aCredential.UserNameMaxLength;
					}
				else
					{
					m_aUserTextBox.Visibility = Visibility.Visible;
					m_aUserTextBox.Text = m_aCredential.UserNameValue;
					m_aUserTextBox.MaxLength = m_aCredential.UserNameMaxLength;
					m_aUserTextBox.IsReadOnly = !m_aCredential.Flags.HasFlag(AuthCredentialFlags.EditableUserName);
					}
				}

			if (!string.IsNullOrEmpty(m_aCredential.SecretLabel))
				{
				m_aSecretLabelTextBlock.Text = m_aCredential.SecretLabel + ":";
				m_aSecretLabelTextBlock.Visibility = Visibility.Visible;

				// The label becomes the automation name of both secret boxes, because which of the
				// two is visible is decided only below.
				AutomationProperties.SetName(m_aSecretTextBox, m_aCredential.SecretLabel);
				AutomationProperties.SetName(m_aSecretPasswordBox, m_aCredential.SecretLabel);
				}
			else
				{
				m_aSecretLabelTextBlock.Visibility = Visibility.Collapsed;
				}

			// VisibleInput selects the plain text box over the password box; exactly one of them
			// is made visible here, and _GetSecretValue reads whichever it is.
			if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.VisibleInput))
				{
				m_aSecretTextBox.Visibility			= Visibility.Visible;
				m_aSecretTextBox.Text				= m_aCredential.SecretValue;
				m_aSecretTextBox.MaxLength			= m_aCredential.SecretMaxLength;
				}
			else
				{
				m_aSecretPasswordBox.Visibility		= Visibility.Visible;
				m_aSecretPasswordBox.Password		= m_aCredential.SecretValue;
				m_aSecretPasswordBox.MaxLength		= m_aCredential.SecretMaxLength;
				}

			// The check box and its disclaimer appear only under SaveOption, and submit reads
			// IsChecked only under the same flag.
			if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.SaveOption))
				{
				m_aSaveOptionCheckBox.Content		= m_aCredential.SaveOption;
				m_aSaveOptionCheckBox.Visibility	= Visibility.Visible;

				if (!string.IsNullOrEmpty(m_aCredential.SaveOptionDisclaimer))
					{
					m_aSaveOptionDisclaimerTextBlock.Text	= m_aCredential.SaveOptionDisclaimer;
					m_aSaveOptionDisclaimerTextBlock.Visibility	= Visibility.Visible;
					}
				}

			// Focus and OK state are computed after every input has its initial value, so a
			// prefilled secret that already meets SecretMinLength enables OK at once.
			_SetFocus();
			_UpdateSubmitButton();
			}


		private void _SetFocus()
			{
			// Focus goes to the first field still needing input: an empty masked user name, then
			// an empty editable user name, then the secret box; with a prefilled read-only user
			// name, focus goes straight to the secret.
			if ((m_aUserPasswordBox.Visibility == Visibility.Visible) && (m_aUserPasswordBox.Password.Length == 0))
				m_aUserPasswordBox.Focus();
			else if ((m_aUserTextBox.Visibility == Visibility.Visible) && !m_aUserTextBox.IsReadOnly && (m_aUserTextBox.Text.Length == 0))
				m_aUserTextBox.Focus();
			else if (m_aSecretTextBox.Visibility == Visibility.Visible)
				m_aSecretTextBox.Focus();
			else if (m_aSecretPasswordBox.Visibility == Visibility.Visible)
				m_aSecretPasswordBox.Focus();
			}


		private void _DisplayChallengeUSB()
			{
			// Creating the reader is also the support test; when support is missing, the reader is
			// disposed at once and no handlers are attached.
			m_aChipTanUSB = new FinHHDUSB();

			if (m_aChipTanUSB.IsSupported)
				{
				m_aGeneratePromptTextBlock.Text = Txt.Get("SecretCredentialWindow_PromptGenerateTan");
				m_aGenerateButton.Content = Txt.Get("SecretCredentialWindow_ButtonGenerateTan");

				m_aChipTanUSB.ReceiveTAN		+= ChipTanUSB_ReceiveTAN;
				m_aChipTanUSB.ReceiveFinalize	+= ChipTanUSB_ReceiveFinalize;
				m_aChipTanUSB.ReceiveError		+= ChipTanUSB_ReceiveError;
				}
			else
				{
				m_aChipTanUSB.Dispose();
				m_aChipTanUSB	= null;
				}
			}


		private BitmapSource	_CreateBQR (FinChallengeHHDUC aChallengeHHDUC)
			{
			// The BQR string is encoded as a 300 by 300 pixel QR code, and the GDI bitmap is
			// converted into a WPF BitmapSource for the image control.
			string	sFlicker = aChallengeHHDUC.CreateBQR();
	
			EncodingOptions	aOptions = new ZXing.Common.EncodingOptions();
			aOptions.Width = 300;
			aOptions.Height = 300;
	
			BarcodeWriter	aWriter = new ZXing.BarcodeWriter();
			aWriter.Format = ZXing.BarcodeFormat.QR_CODE;
			aWriter.Options = aOptions;
	
			return Imaging.CreateBitmapSourceFromHBitmap(
				aWriter.Write(sFlicker).GetHbitmap(),
				IntPtr.Zero,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			}


		private string _DecodeBQR (byte[] vbImageData)
			{
			// Reads a QR code from encoded image bytes, decoding its text as ISO-8859-1; the
			// result is null when no code is found.
			DecodingOptions	aOptions = new DecodingOptions();
			aOptions.CharacterSet = "iso-8859-1";

			BarcodeReader	aReader = new BarcodeReader();
			aReader.Options = aOptions;

			Bitmap	aImage = (Bitmap)System.Drawing.Image.FromStream(new MemoryStream(vbImageData));

			return aReader.Decode(aImage)?.Text;
			}


		private static BitmapImage		_GetBitmapImageFromData (byte[] vbImageFileData)
			{
			MemoryStream	aStream = new MemoryStream(vbImageFileData, false);

			BitmapImage	aBitmapImage = new BitmapImage();
			aBitmapImage.BeginInit();
			// OnLoad decodes the whole image during EndInit, so the returned image no longer needs
			// the stream.
			aBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			aBitmapImage.StreamSource = aStream;
			aBitmapImage.EndInit();

			return aBitmapImage;
			}


		private void _SubmitPassword()
			{
			// Values are written in this order: the secret always, the user name only when it is
			// editable, and the save choice only when the option was offered.
			m_aCredential.SecretValue = _GetSecretValue();

			if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.EditableUserName))
				{
				m_aCredential.UserNameValue = _GetUserName();
				}

			if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.SaveOption))
				{
				m_aCredential.SaveSecretValue = m_aSaveOptionCheckBox.IsChecked.Value;
				}

			// The reference is cleared after the values are written, and setting DialogResult then
			// closes the dialog with a true result.
			m_aCredential = null;
			DialogResult = true;
			}


		private void _UpdateSubmitButton()
			{
			bool	fValid = true;

			// A missing secret counts as empty; with SecretMinLength 6, the secret "1234" gives 4
			// < 6 and disables OK, while a minimum of 0 accepts an empty secret.
			string	sSecret = _GetSecretValue() ?? string.Empty;
			string	sUser = _GetUserName();

			if (sSecret.Length < m_aCredential.SecretMinLength)
				fValid = false;

			if (m_aCredential.Flags.HasFlag(AuthCredentialFlags.EditableUserName))
				{
				if (string.IsNullOrEmpty(sUser))
					fValid = false;

				// The user name limit applies only when UserNameMaxLength is positive, so 0 means
				// no upper limit in this check.
				if ((m_aCredential.UserNameMaxLength > 0) && (sUser != null) && (sUser.Length > m_aCredential.UserNameMaxLength))
					fValid = false;
				}

			m_aOKButton.IsEnabled = fValid;
			}


		private string _GetSecretValue()
			{
			string	sText = null;

			// Returns null when neither secret box is visible, as under PromptOnly; the password
			// box is read first.
			if ((m_aSecretPasswordBox != null) && (m_aSecretPasswordBox.Visibility == Visibility.Visible))
				sText = m_aSecretPasswordBox.Password;
			else if ((m_aSecretTextBox != null) && (m_aSecretTextBox.Visibility == Visibility.Visible))
				sText = m_aSecretTextBox.Text;

			return sText;
			}


		private string _GetUserName()
			{
			string	sText = null;

			// Returns null when neither user name box is visible; the password box is read first,
			// as for the secret.
			if ((m_aUserPasswordBox != null) && (m_aUserPasswordBox.Visibility == Visibility.Visible))
				sText = m_aUserPasswordBox.Password;
			else if ((m_aUserTextBox != null) && (m_aUserTextBox.Visibility == Visibility.Visible))
				sText = m_aUserTextBox.Text;

			return sText;
			}
		}
	}
