/*
 * Shows the step-by-step log of an online banking script and answers the script's requests while
 * it runs. On Loaded the window turns off the app's idle timeout, registers itself so a logout can
 * close it, and passes itself to RunScript as the docket. The script then calls back into Append,
 * GetCredential, SelectObject, PlaySound, Cancel and Finish, and each dialog request reports its
 * outcome through the script's matching Finished method. Closing saves the window position,
 * restores the timeout and unregisters the window. After it has closed, the script is aborted and
 * the banking object is told the docket closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
internal partial class OnlineDocketWindow : System.Windows.Window, IOnlineDocket
{
    /// <summary>
    /// Icon width and height in pixels, used both to load each icon and as the width of every row's
    /// image slot.
    /// </summary>
    private const int ICONSIZE = 16;
    private AppImpl m_aApp;
    private OnlineBankingImpl m_aBanking;
    private OnlineScript m_aScript;

        public OnlineDocketWindow(OnlineBankingImpl aBanking, OnlineScript aScript, string sCaption)
        {
            m_aBanking = aBanking;
            m_aScript = aScript;
            // The app object is held as AppImpl because SuppressTimeout is set through that type.
            m_aApp = (AppImpl)App.Singleton;

            this.InitializeComponent();

            this.Title = sCaption;

            m_aFinishButton.Content = Txt.GetShortcut("OnlineDocketWindow_Close", "_");
            m_aCancelButton.Content = Txt.GetShortcut("Cancel", "_");

            // Finish stays disabled until the script calls Finish, while Cancel is available from
            // the start.
            m_aFinishButton.IsEnabled = false;
            m_aCancelButton.IsEnabled = true;

            // Restores the last saved position, with the current Left and Top as defaults when no
            // setting exists; OnClosing writes these values back.
            this.Left = Galvira.AppBase.App.Singleton.Settings.GetDoubleValue("OnlineDocketWindow_WindowLeft", this.Left);
            this.Top = Galvira.AppBase.App.Singleton.Settings.GetDoubleValue("OnlineDocketWindow_WindowTop", this.Top);

        }
        #region WPF Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensure system proxy settings is setup.
            System.Net.WebRequest.GetSystemWebProxy();

            // Don't timeout regardless of the configured idle timeout interval.
            m_aApp.SuppressTimeout = true;

            // Register the window so it can get shut down if the user logs out.
            Galvira.Forms.FormWindows.RegisterWindow(this);

            // Start running the script.
            m_aScript.RunScript(m_aBanking, this);
        }        

        #endregion
        #region IOnlineDocket Members

        /// <summary>
        /// Only disables the Cancel button and does not stop the script itself.
        /// </summary>
        public void Cancel()
        {
            m_aCancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Each call adds one row to the log, then scrolls to the bottom so the newest entry stays
        /// visible.
        /// </summary>
        public void Append(OnlineDocketIcon nIcon, string sText)
        {

            var aBorder = new Border()
            {
            };

            // Half of the Padding resource goes above and half below, so adjacent rows end up one
            // full Padding apart; for example, a Padding of 8 gives 4 and 4, which is 8 between
            // rows.
            DockPanel aContainer = new DockPanel
            {
                LastChildFill = true,
                Margin = new Thickness(0, (double)FindResource("Padding") / 2.0, 0, (double)FindResource("Padding") / 2.0)
            };

            // For Heading, Title and any other value without an icon the Source is null, but the
            // fixed ICONSIZE width still reserves the slot so the text lines up with rows that
            // have icons.
            Image aImage = new Image
            {
                Source = _GetDocketIconImageSource(nIcon),
                Stretch = System.Windows.Media.Stretch.None,
                Width = ICONSIZE,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = (Thickness)FindResource("PaddingLeft")
            };
            DockPanel.SetDock(aImage, System.Windows.Controls.Dock.Left);

            TextBlock aLabel = new TextBlock
            {
                Text = sText,
                TextWrapping = TextWrapping.Wrap,
                Margin = (Thickness)FindResource("PaddingLeft"),
                Focusable = true
            };
            DockPanel.SetDock(aLabel, System.Windows.Controls.Dock.Left);
            // Heading and Title rows get a shaded background and the primary text colour, with
            // Heading bold and Title medium; all other rows keep default styling.
            switch(nIcon)
            {
                case OnlineDocketIcon.Heading: aLabel.FontWeight = FontWeights.Bold; aLabel.Foreground = new SolidColorBrush(AppTheme<System.Windows.Media.Color>.Singleton.ShinyColorTextPrimary); aBorder.Background = new SolidColorBrush(AppTheme<System.Windows.Media.Color>.Singleton.ShinyColorAlternateRow); break;
                case OnlineDocketIcon.Title:  aLabel.FontWeight = FontWeights.Medium; aLabel.Foreground = new SolidColorBrush(AppTheme<System.Windows.Media.Color>.Singleton.ShinyColorTextPrimary); aBorder.Background = new SolidColorBrush(AppTheme<System.Windows.Media.Color>.Singleton.ShinyColorAlternateRow); break;
            }

            aContainer.Children.Add(aImage);
            aContainer.Children.Add(aLabel);
            aBorder.Child = aContainer;

            m_aDocketStackPanel.Children.Add(aBorder);

            m_aScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// Ends the run by enabling Finish, disabling Cancel, stopping the progress animation and
        /// allowing the idle timeout again.
        /// </summary>
        public void Finish(bool fClose)
        {
            m_aFinishButton.IsEnabled = true;
            m_aCancelButton.IsEnabled = false;
            m_aProgressBar.IsIndeterminate = false;
            m_aApp.SuppressTimeout = false;

            // Setting DialogResult closes a window shown as a dialog, so passing true closes the
            // docket without waiting for the user.
            if (fClose)
            {
                this.DialogResult = true;
            }
        }
        /// <summary>
        /// Shows the credential prompt modally over the docket; any result other than true,
        /// including closing the prompt, is reported as UserCancelled.
        /// </summary>
        public void GetCredential(OnlineCredential aCredential)
        {
            SecretCredentialWindow aWin = new SecretCredentialWindow(aCredential);
            aWin.Owner = this; 
            var fOK = aWin.ShowDialog() == true;
            m_aScript.GetCredentialFinished(fOK
                                            ? OnlineContactResult.Success
                                            : OnlineContactResult.UserCancelled);
        }

        /// <summary>
        /// The chosen object is passed back only when the dialog returns true; otherwise the script
        /// receives null with UserCancelled.
        /// </summary>
        public void SelectObject(string sHeading, string sPrompt, Object aDefaultObject, Object[] vObjects)
        {
            Object aObject = null;
            var aWin = new SelectObjectWindow(sHeading, sPrompt, aDefaultObject, vObjects);
            aWin.Owner = this;
            var fOK = aWin.ShowDialog() == true;
            if (fOK)
            {
                SelectObjectWindow aSelectWindow = (SelectObjectWindow)aWin;
                aObject = aSelectWindow.SelectedObject;
            }
            m_aScript.SelectObjectFinished(fOK
                                                ? OnlineContactResult.Success
                                                : OnlineContactResult.UserCancelled,
                                                aObject);
        }
        /// <summary>
        /// Nothing plays when the sound value has no file mapping or the file is not in the app
        /// folder; SoundPlayer.Play returns without waiting for playback to end.
        /// </summary>
        public void PlaySound(OnlineDocketSound nSound)
        {
            string sFileName = null;

            switch(nSound)
            {
                case OnlineDocketSound.Finish:      sFileName = "finish.wav"; break;
                case OnlineDocketSound.Warning:     sFileName = "warning.wav"; break;
                case OnlineDocketSound.Ding:        sFileName = "ding.wav"; break;
            }

            if(sFileName != null)
            {
                String sPath = System.IO.Path.Combine(Galvira.AppBase.App.Singleton.AppPath, sFileName);

                if (System.IO.File.Exists(sPath))
                {
                    System.Media.SoundPlayer aPlayer = new System.Media.SoundPlayer(sPath);
                    aPlayer.Play();
                }
            }
        }

        #endregion

        /// <summary>
        /// The timeout is restored here as well as in Finish, so closing before the script finishes
        /// still re-enables it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Galvira.AppBase.App.Singleton.Settings.SetDoubleValue("OnlineDocketWindow_WindowLeft", this.Left);
            Galvira.AppBase.App.Singleton.Settings.SetDoubleValue("OnlineDocketWindow_WindowTop", this.Top);
            m_aApp.SuppressTimeout = false;
            Galvira.Forms.FormWindows.UnregisterWindow(this);

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The script is aborted after every close, whether it came from Finish, the Finish
            // button or the window frame.
            base.OnClosed(e);

            // Make sure the script is not still running.
            m_aScript.AbortScript();

            // Notify the provider that the docket closed.
            m_aBanking.OnDocketClosed(EventArgs.Empty);
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only forwards the request to the script; the buttons and log are left unchanged
            // here.
            m_aScript.DocketCancel();
        }

        /// <summary>
        /// Returns null for any icon not listed, including Heading and Title.
        /// </summary>
        private System.Windows.Media.ImageSource _GetDocketIconImageSource(OnlineDocketIcon Icon)
        {
            ImageSource aImage = null;
            switch(Icon)
            {
                case OnlineDocketIcon.Success:      aImage = MainResources.LoadIcon("Success16.ico",  ICONSIZE, ICONSIZE); break;
                case OnlineDocketIcon.Info:         aImage = MainResources.LoadIcon("Info16.ico",  ICONSIZE, ICONSIZE); break;
                case OnlineDocketIcon.Warning:      aImage = MainResources.LoadIcon("Warning16.ico",  ICONSIZE, ICONSIZE); break;
                case OnlineDocketIcon.Failed:       aImage = MainResources.LoadIcon("Critical16.ico",  ICONSIZE, ICONSIZE); break;
            }
            return aImage;
        }
    }
}
