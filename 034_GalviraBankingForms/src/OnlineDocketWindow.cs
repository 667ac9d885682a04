#pragma warning disable IDE0052 // unused private member

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Sepa.VerificationOfPayee;
using Galvira.Windows;

namespace Galvira.BankingForms
{
	/// <summary>
    /// Window for online docket script. Provides a realtime log of an online task.
    /// </summary>
	public partial class OnlineDocketWindow : Window, IOnlineDocket, IOnlineDecoupledPrompt
    {
        //- Private Constants ------------------------
        const int ICONSIZE = 16;

		//- Private Data Members -----------------------
		private AppImpl m_aApp;
		/// <summary>
		/// Set by RunScript before ShowDialog and cleared after it returns; the Loaded, closing and
		/// prompt handlers all dereference it, so it must not be null while the window is shown.
		/// </summary>
		private OnlineScript m_aScript;
        private SecretCredentialWindow m_aSecretCredentialWindow;

		//- Constructor -----------------------------
		//- Parameterized Constructor -----------------------------

		public OnlineDocketWindow(Window aParentWindow, string sCaption)
		{
			// Cast to AppImpl to reach Settings and SuppressTimeout, which the window changes
			// while the job runs.
			m_aApp = (AppImpl) App.Singleton;

			// Design Time Initialization
			InitializeComponent();

			//- Run Time Initialization
			// Initialize UI state
            this.Title = sCaption ?? String.Empty;
			this.m_aFinishButton.Content = Txt.Get("Close");
			this.m_aCancelButton.Content = Txt.Get("Cancel");
			// Close stays disabled until Finish is called, so the user can only cancel while the
			// script runs.
			m_aFinishButton.IsEnabled = false;
			m_aCancelButton.IsEnabled = true;

			// Position and size window
            this.Left = m_aApp.Settings.GetDoubleValue("OnlineDocketWindow_WindowLeft", this.Left);
            // Falls back to the current position when no value has been saved yet.
            this.Top = m_aApp.Settings.GetDoubleValue("OnlineDocketWindow_WindowTop", this.Top);
            // Caps the height at the work area, because SizeToContent lets the window grow as log
            // rows are added.
            this.MaxHeight = SystemParameters.WorkArea.Height;

			// Register global accellerator keys
			AccessKeyManager.Register("\x1b", m_aCancelButton);	// Esc

			// Set owner window, if specified
			if (aParentWindow != null)
				this.Owner = aParentWindow;
		}

		//- Window Overrides --------------------------

		/// <summary>
		/// Window Loaded handler. Start online task script after window is fully
		/// initialized and shown.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2021-12-06		Started.
		/// </history>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Disable timeout until banking operation completes
			m_aApp.SuppressTimeout = true;

			// Register this window as topmost
			FormWindows.RegisterWindow(this);

			// Start the script 
			m_aScript.RunScript(this, false);
		}

		/// <summary>
		/// Modal loop invokes the specified Action when window is closing.
		/// </summary>
		/// <history>
		/// Date			Description
		///------------------------------------------------------------------
		/// 2021-12-06		Started.
		/// </history>
		public void RunScript(OnlineScript aScript, Action fnOnDocketClose)
		{
			// Set our script
			m_aScript = aScript;
            
			// Show modal loop
			this.ShowDialog();

			// Invoke the specified action 
			fnOnDocketClose?.Invoke();

			// Release re "modal state" semaphore
			m_aScript = null;
		}

		/// <summary>
		/// Closing is refused while the script is in any state other than Finished or Aborted; the
		/// close request is turned into a cancel, so the user must close again once the script
		/// reaches one of those states.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
        {
            // Prevent close if script is still executing
            if (m_aScript.DocketState != OnlineDocketState.Finished && m_aScript.DocketState != OnlineDocketState.Aborted)
            {
                // Cancellation runs through the script so it can stop its online work before the
                // window goes away.
                m_aScript.CancelScript();
                // Setting Cancel keeps the window open; without it the modal loop in RunScript
                // would end while the script is still running.
                e.Cancel = true;
                return;
            }

            // Save window location
            m_aApp.Settings.SetDoubleValue("OnlineDocketWindow_WindowLeft", this.Left);
            // The saved position is read back in the constructor, so the next docket window
            // reopens where this one closed.
            m_aApp.Settings.SetDoubleValue("OnlineDocketWindow_WindowTop", this.Top);

            // Allow timeout timer to operate again
            m_aApp.SuppressTimeout = false;

            // Unregister this window as topmost
            FormWindows.UnregisterWindow(this);

            base.OnClosing(e);
        }

        /// <summary>
        /// The field is also cleared after ShowDialog in RunScript; clearing it here as well drops
        /// the script reference once the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Release script
            m_aScript = null;

            base.OnClosed(e);
        }



        //- IOnlineDocket Implementation ----------

        /// <summary>
        /// Close button clicked. Close the window.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
        /// 2021-12-06		Started.
        /// </history>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Close the window
            this.Close();
        }

        /// <summary>
        /// Cancel button clicked. Issue cancel command to script.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
        /// 2021-12-06		Started.
        /// </history>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel the script
            m_aScript.CancelScript();
        }

        /// <summary>
        /// The specified operation has been cancelled, most likely by the user.
        /// Prevent further cancellation, and wait for the script to run to completion.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void Cancel()
        {
            // Cancel is disabled so only one cancel request goes out while the script winds down.
            m_aCancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Append text item to list box
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void Append(OnlineDocketIcon nIcon, string sText)
        {
            // Each log row is a two-column grid: a fixed 32 pixel icon column and a star column
            // that wraps the text.
            var aDocketGrid = new Grid();

            var colDef1 = new ColumnDefinition();
            colDef1.Width = new GridLength(32, GridUnitType.Pixel);
            var colDef2 = new ColumnDefinition();
            colDef2.Width = new GridLength(1, GridUnitType.Star);
            aDocketGrid.ColumnDefinitions.Add(colDef1);
            aDocketGrid.ColumnDefinitions.Add(colDef2);

            var image = new Image();
            Grid.SetColumn(image, 0);
            image.Source = _GetDocketIconImageSource(nIcon);
            image.Stretch = Stretch.None;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Center;
            image.Margin = new Thickness(8, 0, 0, 0);
            aDocketGrid.Children.Add(image);

            var aDocketTextBlock = new TextBlock();
            Grid.SetColumn(aDocketTextBlock, 1);
            aDocketTextBlock.Text = sText;
            aDocketTextBlock.TextWrapping = TextWrapping.Wrap;
            aDocketTextBlock.Margin = new Thickness(0, 4, 8, 4);
            // Focusable so keyboard users can move onto each log line.
            aDocketTextBlock.Focusable = true;
            aDocketGrid.Children.Add(aDocketTextBlock);

            // Only the progress label and heading kinds get bold or medium text and a shaded row;
            // other kinds keep the default style.
            switch (nIcon)
            {
                case OnlineDocketIcon.Heading1:
                    aDocketTextBlock.FontWeight = FontWeights.Bold;
                    aDocketTextBlock.Foreground = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorTextPrimary);
                    aDocketGrid.Background = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorAlternateRow);
                    break;

                case OnlineDocketIcon.Heading2:
                    aDocketTextBlock.FontWeight = FontWeights.Medium;
                    aDocketTextBlock.Foreground = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorTextPrimary);
                    aDocketGrid.Background = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorAlternateRow);
                    break;
            }

            // Add to stack panel
            m_aDocketStackPanel.Children.Add(aDocketGrid);

            // Scroll list to last item
            m_aScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// The specified operation is complete. Clean up.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void Finish(bool fClose)
        {
            // Update UI state
            m_aFinishButton.IsEnabled = true;
            // Once the job is done, Cancel is disabled, so Escape, which is mapped to Cancel, no
            // longer acts.
            m_aCancelButton.IsEnabled = false;

            // Force progress bar to be full
            this.m_aProgressBar.IsIndeterminate = false;

            // Restore login timeout
            m_aApp.SuppressTimeout = false;

            // Close the window if specified
            if (fClose)
                this.Close();
        }

        /// <summary>
        /// Log into the specified credentials. 
        /// Display UI for user to enter credentials to authenticate againsst currently selected bank,
        /// and then update this.m_aCredential.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void GetCredential(AuthCredential aCredential)
		{
			// Show credential window
			SecretCredentialWindow aCredentialUI = new SecretCredentialWindow(aCredential, null, fDecoupledPrompt: false);
			aCredentialUI.Owner = this;
			// A null or false result counts as not OK.
			bool? isOk = aCredentialUI.ShowDialog();

			// Return result to script
            m_aScript.GetCredentialFinished(isOk == true);
        }

        /// <summary>
        /// Prompt user to select from options list.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
        {
            // Display select object window
            object aSelectedObject = null;
            var vSelect = new SelectObjectWindow(sHeading, sPrompt, aDefaultObject, vObjects);
            vSelect.Owner = this;
			bool? result = vSelect.ShowDialog();

            // A cancelled selection passes null to the script.
            if (result == true)
                aSelectedObject = vSelect.SelectedObject;

            // Return result to script
            m_aScript.SelectObjectFinished(aSelectedObject);
        }

        /// <summary>
        /// Display Verification of Payee confirmation prompt, and finish script with user result.
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2021-12-06		Started.
        /// </history>
        public void ConfirmVerificationOfPayee(OnlineContact aContact, OutboxOrder aOrder, VopResult aVopResult)
        {
            // The callback passes the user's choice back to the script when the confirmation panel
            // finishes.
            VopConfirmationPanel.ShowVopConfirmation(
                    new FormHost(this), aOrder.Model, aOrder, aVopResult, FormMode.EditMode,
                    nConfirmation => {
                        // Script Finish
                        m_aScript.ConfirmVerificationOfPayeeFinished(nConfirmation);
                    });
        }

        // Show prompt to instruct user to confirm payment in mobile app.
        public bool StartDecoupledPrompt(AuthCredential aCredential, Action fnOnCancel)
        {
            // The window is kept so FinishDecoupledPrompt can close it later; a second call
            // replaces the stored reference.
            m_aSecretCredentialWindow = SecretCredentialWindow.ShowDecoupledPrompt(this, aCredential, fnOnCancel);
            // Always reports that the prompt was shown.
            return true;
        }

        // Close the decoupled prompt.
        public void FinishDecoupledPrompt()
        {
            // Null-safe, so calling Finish without an open prompt, or calling it twice, does
            // nothing.
            m_aSecretCredentialWindow?.CloseDecoupledPrompt();
            m_aSecretCredentialWindow = null;
        }

        // Play the specified sound.
        public void PlaySound(OnlineDocketSound nSound)
        {
            BankingSound.PlaySound(nSound);
        }
        //- Private Methods -------------------

        /// <summary>
        /// Return image source for specified docket message icon
        /// </summary>
        /// <history>
        /// Date			Description
        ///------------------------------------------------------------------
		/// 2022-02-01		Started.
        /// </history>
        private ImageSource _GetDocketIconImageSource(OnlineDocketIcon nIcon)
        {
            // Kinds with no case here, including the progress kinds, give null and the row shows
            // no icon.
            ImageSource aImageSource = null;
            switch (nIcon)
            {
                case OnlineDocketIcon.Success:
                    aImageSource = ShinyResource.ShinyIconStatusSuccess;
                    break;
                case OnlineDocketIcon.Info:
                    aImageSource = ShinyResource.ShinyIconStatusInfo;
                    break;
                case OnlineDocketIcon.Error:
                    aImageSource = ShinyResource.ShinyIconStatusWarn;
                    break;
                case OnlineDocketIcon.Fatal:
                    aImageSource = ShinyResource.ShinyIconStatusFail;
                    break;
            }
            return aImageSource;
        }
    }


}
