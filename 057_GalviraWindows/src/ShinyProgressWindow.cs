using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Galvira.Windows
{
    /// <summary>
    /// Progress message slip window.
    /// </summary>
    public partial class ShinyProgressWindow : Window
    {
        /// <summary>
        /// Returns the already visible window; the caller must Close it to re-enable the owner.
        /// With a cancel label the window shows a button of that label that calls fnCancel.
        /// </summary>
        public static ShinyProgressWindow Show(
            Window aOwner, string sHeading, string sBodyText, string sCancel = null, Action fnCancel = null)
        {
            var aWindow = new ShinyProgressWindow()
            {
                Owner    = aOwner,
                Heading  = sHeading,
                BodyText = sBodyText
            };

            if (!string.IsNullOrEmpty(sCancel))
            {
                aWindow.m_aCancelButton.Content    = sCancel;
                aWindow.m_aCancelButton.Visibility = Visibility.Visible;
                aWindow.m_fnCancel                 = fnCancel;
            }

            aWindow.ShowProgress();
            return aWindow;
        }

        //--------------------------------------------------------------------------------

        private Action m_fnCancel;

        public ShinyProgressWindow()
        {
            InitializeComponent();
        }

        public string Heading
        {
            get { return m_aHeadingTextBlock.Text; }
            set { m_aHeadingTextBlock.Text = value; }
        }

        public string BodyText
        {
            get { return m_aBodyTextBlock.Text; }
            set { m_aBodyTextBlock.Text = value; }
        }

        public void ShowProgress()
        {
            // Help text is fixed when shown, so Heading or BodyText changed later is not reflected
            // for assistive tools.
            AutomationProperties.SetHelpText(this, m_aHeadingTextBlock.Text + " " + m_aBodyTextBlock.Text);

            if (Owner != null)
            {
                // Disabling the owner makes the non-modal window act modal without blocking the
                // caller.
                Owner.IsEnabled = false;
            }

            // Show as non-modal window.
            Show();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_fnCancel != null) m_fnCancel();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Owner is cleared before re-enabling so the closing window no longer holds the owner
            // link; the disabled owner is restored only when one was set at show time.
            Window aOwnerWindow = Owner;
            if (aOwnerWindow != null)
            {
                Owner = null;
                aOwnerWindow.IsEnabled = true;

                // Focus back on main window, so keyboard events are routed the right way.
                aOwnerWindow.Focus();
            }

            base.OnClosed(e);
        }
    }
}
