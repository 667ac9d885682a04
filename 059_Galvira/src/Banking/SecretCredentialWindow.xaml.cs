/*
 * Dialog that asks the user for one online credential and writes the answer back into the
 * OnlineCredential it was given. The constructor fills in the texts, then shows or collapses four
 * optional parts, each decided by a field of the credential: an animated flicker panel, a
 * matrix-code image, the secret input and a save checkbox. The flicker panel turns the challenge
 * into a byte block. A DispatcherTimer then repaints five black-or-white borders from that block
 * step by step, looping until the window closes. The panel width, window width and timer interval
 * are kept in application settings and restored the next time the panel is shown.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinTS;


namespace Galvira.Banking
{
    public partial class SecretCredentialWindow : Window
    {
        /// <summary>
        /// Updated in place when OK is pressed, then set to null once the dialog has answered.
        /// </summary>
        private OnlineCredential    m_aCredential;
        private FinChallengeHHDUC   m_aChallengeHHDUC;
        /// <summary>
        /// Challenge block with two lead-in bytes in front. It is null when there is no challenge
        /// or no block was produced, and then the timer is not started.
        /// </summary>
        private byte[]              m_vbTransmissionBlock;
        /// <summary>
        /// Position in the block in quarter-bytes. Step / 4 is the byte index, and each byte gets
        /// four steps: two per half byte, with the clock line flipping between them.
        /// </summary>
        private int                 m_nTransmissionStep;
        /// <summary>
        /// Created only when the flicker panel is shown. Window_Closing checks it for null, while
        /// the ChallengeHHDUC setter and the interval code need it to exist.
        /// </summary>
        private DispatcherTimer     m_aDispatcherTimer;
        /// <summary>
        /// Decides whether closing stores the panel and window widths.
        /// </summary>
        private bool                m_fTanBeamerVisible;


        #region "Window lifecycle"


        /// <summary>
        /// The display calls come after InitializeComponent because they change named controls. The
        /// heading is set to 1.5 times the prompt's font size, so a prompt of 12 gives a heading of
        /// 18.
        /// </summary>
        public SecretCredentialWindow(OnlineCredential aCredential)
        {
            m_aCredential = aCredential;
            //
            InitializeComponent();
            //
            m_aHeadingTextBlock.FontSize = m_aPromptTextBlock.FontSize * 1.5;
            m_aHeadingTextBlock.Text = aCredential.Caption;
            m_aPromptTextBlock.Text = m_aCredential.Prompt;
            //
            m_aOKButton.Content = Txt.GetShortcut("OK", "_");
            m_aCancelButton.Content = Txt.GetShortcut("Cancel", "_");
            // The second OK button stays hidden unless the secret input is collapsed.
            m_aOK2Button.Visibility = Visibility.Collapsed;
            //
            _DisplayChallengeHHDUC(aCredential.ChallengeHHDUC != null);
            _DisplayChallengeMatrixCode(aCredential.ChallengeMatrixCode != null);
            _DisplaySecretInput(aCredential.SecretLabel != null);
            _DisplaySaveOption((aCredential.Flags & OnlineCredentialFlags.AllowSaveValue) != 0);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer keeps further ticks from repainting controls of a closing window.
            if (m_aDispatcherTimer != null)
            {
                m_aDispatcherTimer.Stop();
            }
            // Widths are saved only when the panel was shown, so a dialog without a flicker
            // challenge never overwrites the stored sizes.
            if (m_fTanBeamerVisible)
            {
                App.Singleton.Settings.SetDoubleValue("SecretCredentialWindow_TanBeamerWidth", m_aFinTanBeamerGrid.Width);
                App.Singleton.Settings.SetDoubleValue("SecretCredentialWindow_WindowWidth", this.Width);
            }
        }


        /// <summary>
        /// Restores the saved widths, falling back to the current widths. Creates the timer with
        /// the saved interval (default 50 ms, which is 20 Hz), then assigns the parsed challenge,
        /// and that assignment starts the animation.
        /// </summary>
        private void _DisplayChallengeHHDUC(bool Visible)
        {
            if (Visible)
            {
                m_fTanBeamerVisible = true;
                this.Width = App.Singleton.Settings.GetDoubleValue("SecretCredentialWindow_WindowWidth", this.Width);
                this.m_aFinTanBeamerGrid.Width = App.Singleton.Settings.GetDoubleValue("SecretCredentialWindow_TanBeamerWidth", this.m_aFinTanBeamerGrid.Width);
                m_aDispatcherTimer = new DispatcherTimer();
                _SetUpdateInterval(App.Singleton.Settings.GetIntValue("SecretCredentialWindow_TanBeamerInterval", 50));
                m_aDispatcherTimer.Tick += Timer_Tick;
                string sChallengeHHDUC = m_aCredential.ChallengeHHDUC;
                // An empty or null challenge string is skipped, so the panel is shown but the
                // timer never starts.
                if (sChallengeHHDUC != null && sChallengeHHDUC != "")
                {
                    ChallengeHHDUC = FinChallengeHHDUC.FromString(sChallengeHHDUC, m_aCredential.VersionHHDUC);
                }
                m_aFinTanBeamerBorder.Visibility = Visibility.Visible;
            }
            else
            {
                m_fTanBeamerVisible = false;
                // Sets MaxHeight as well as Visibility so the border takes no height.
                m_aFinTanBeamerBorder.MaxHeight = 0;
                m_aFinTanBeamerBorder.Visibility = Visibility.Collapsed;
            }
        }


        private void _DisplayChallengeMatrixCode(bool fVisible)
        {
            if (fVisible)
            {
                // The stream is read-only over the credential's image bytes. OnLoad makes the
                // bitmap read all of its data during EndInit.
                MemoryStream chip = new System.IO.MemoryStream(m_aCredential.ChallengeMatrixCode, false);
                BitmapImage aBitmapImage = new BitmapImage();
                aBitmapImage.BeginInit();
                aBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                aBitmapImage.StreamSource = chip;
                aBitmapImage.EndInit();
                m_aPictureBox.Source = aBitmapImage;
            }
            else
            {
                m_aPhotoTanBorder.Height = 0;
                m_aPhotoTanBorder.Visibility = Visibility.Collapsed;
            }
        }


        private void _DisplaySecretInput(bool fVisible)
        {
            if (fVisible)
            {
                // With SecurityMechanismOnly, the label and both inputs are hidden but the input
                // grid and the first OK button remain, so OK then stores the text box's content.
                if ((m_aCredential.Flags & OnlineCredentialFlags.SecurityMechanismOnly) != 0)
                {
                    m_aSecretLabelTextBlock.Visibility = Visibility.Collapsed;
                    m_aSecretPasswordBox.Visibility = Visibility.Collapsed;
                    m_aSecretTextBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_aSecretLabelTextBlock.Text = m_aCredential.SecretLabel + ":";
                    // LeakSecret selects the plain text box, which shows the value as typed.
                    // Otherwise the masked password box is used. Either way, the chosen box gets
                    // the preset value, the length limit, focus and an automation name taken from
                    // the label.
                    if ((m_aCredential.Flags & OnlineCredentialFlags.LeakSecret) != 0)
                    {
                        m_aSecretPasswordBox.Visibility = Visibility.Collapsed;
                        m_aSecretTextBox.Text = m_aCredential.SecretValue;
                        m_aSecretTextBox.MaxLength = m_aCredential.SecretMaxLength;
                        m_aSecretTextBox.Focus();
                        AutomationProperties.SetName(m_aSecretTextBox, m_aCredential.SecretLabel);
                    }
                    else
                    {
                        m_aSecretTextBox.Visibility = Visibility.Collapsed;
                        m_aSecretPasswordBox.Password = m_aCredential.SecretValue;
                        m_aSecretPasswordBox.MaxLength = m_aCredential.SecretMaxLength;
                        m_aSecretPasswordBox.Focus();
                        AutomationProperties.SetName(m_aSecretPasswordBox, m_aCredential.SecretLabel);
                    }
                }
            }
            else
            {
                // Without a secret label nothing is entered. The input grid shrinks to zero, and
                // the second OK button becomes the default button and closes the dialog without
                // touching SecretValue.
                m_aInputGrid.Height = 0;
                m_aInputGrid.Margin = new Thickness(0);
                m_aInputGrid.Visibility = Visibility.Collapsed;
                m_aOK2Button.Content = Txt.GetShortcut("OK", "_");
                m_aOK2Button.Click += OK2Button_Click;
                m_aOK2Button.IsDefault = true;
                m_aOK2Button.Visibility = Visibility.Visible;
            }
        }


        private void _DisplaySaveOption(bool fVisible)
        {
            if (fVisible)
            {
                // The checkbox caption comes from the credential's SaveOption text.
                m_aSaveOptionCheckBox.Content = m_aCredential.SaveOption;
                m_aSaveOptionCheckBox.Visibility = Visibility.Visible;
            }
            else
            {
                m_aSaveOptionCheckBox.Height = 0;
                m_aSaveOptionCheckBox.Visibility = Visibility.Collapsed;
            }
        }

        #endregion


        #region "TAN Beamer"


        /// <summary>
        /// Assigning a challenge resets the animation: the timer stops, the old block is dropped,
        /// and the timer restarts only if the new challenge yields a block.
        /// </summary>
        public FinChallengeHHDUC ChallengeHHDUC
        {
            get
            {
                return m_aChallengeHHDUC;
            }

            set
            {
                m_aDispatcherTimer.Stop();
                m_vbTransmissionBlock = null;
                m_nTransmissionStep = 0;

                m_aChallengeHHDUC = value;
                if (m_aChallengeHHDUC != null)
                {
                    byte[] vbTransmissionBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
                    if (vbTransmissionBlock != null)
                    {
                        // Example: a 10-byte block from the challenge becomes a 12-byte array,
                        // with the two lead-in bytes at index 0 and 1.
                        m_vbTransmissionBlock = new byte[2 + vbTransmissionBlock.Length];
                        m_vbTransmissionBlock[0] = 0x00;    // 1 LeadIn
                        m_vbTransmissionBlock[1] = 0xFF;    // 1 LeadIn

                        Buffer.BlockCopy(vbTransmissionBlock, 0, m_vbTransmissionBlock, 2, vbTransmissionBlock.Length);

                        // The first tick increments the step before painting, so the first painted
                        // step is 3.
                        m_nTransmissionStep = 2;    // Start after LeadIn
                        m_aDispatcherTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// The timer is stopped while a pattern is painted and started again afterwards.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            m_aDispatcherTimer.Stop();
            m_nTransmissionStep++;
            // Example with a 12-byte array: steps up to 47 stay in range (47 / 4 = 11). Step 48
            // gives 12, so the step is reset to 2, and step 2 is painted in this same tick.
            if ((m_nTransmissionStep / 4) >= m_vbTransmissionBlock.Length)
            {
                // Start over after LeadIn
                m_nTransmissionStep = 2;
            }
            _PaintFlickerImage(_GetCurrentPattern());
            m_aDispatcherTimer.Start();
        }


        /// <summary>
        /// White for a set bit and black for a clear one. Index 0 drives the clock border, and 1 to
        /// 4 drive the four data borders, lowest bit first.
        /// </summary>
        private void _PaintFlickerImage(BitArray vPattern)
        {
            m_aClockBorder.Background = vPattern[0] ? Brushes.White : Brushes.Black;
            m_aData0Border.Background = vPattern[1] ? Brushes.White : Brushes.Black;
            m_aData1Border.Background = vPattern[2] ? Brushes.White : Brushes.Black;
            m_aData2Border.Background = vPattern[3] ? Brushes.White : Brushes.Black;
            m_aData3Border.Background = vPattern[4] ? Brushes.White : Brushes.Black;
        }


        /// <summary>
        /// Returns five bits for the current step, all clear (all black) if no block exists. Step
        /// 9: 9 is odd, so the clock bit is clear; 9 &gt;&gt; 1 = 4 is the half-byte index, byte
        /// index 4 / 2 = 2, and 4 is even, so the lower half of byte 2 is used. Step 11 gives
        /// half-byte index 5, the upper half of the same byte.
        /// </summary>
        private BitArray _GetCurrentPattern()
        {
            BitArray vPattern = new BitArray(5);
            if (m_vbTransmissionBlock != null)
            {
                int nStep = m_nTransmissionStep;
                vPattern.Set(0, (nStep & 1) == 0);   // Clock line alternately black or white
                nStep >>= 1;                         // From now on steps in half bytes
                byte vb = m_vbTransmissionBlock[nStep / 2];
                if ((nStep & 1) != 0)                // Upper half byte in pattern first
                {
                    vb >>= 4;
                }
                vPattern.Set(1, (vb & 0x01) != 0);
                vPattern.Set(2, (vb & 0x02) != 0);
                vPattern.Set(3, (vb & 0x04) != 0);
                vPattern.Set(4, (vb & 0x08) != 0);
            }
            return vPattern;
        }

        #endregion


        #region "OK, Cancel"

        /// <summary>
        /// Takes the value from whichever input is visible, so with both hidden the text box is
        /// read. The save choice is copied only when saving is allowed; otherwise SaveSecretValue
        /// keeps its value.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_aSecretPasswordBox.Visibility == Visibility.Visible)
            {
                m_aCredential.SecretValue = m_aSecretPasswordBox.Password;
            }
            else
            {
                m_aCredential.SecretValue = m_aSecretTextBox.Text;
            }
            if ((m_aCredential.Flags & OnlineCredentialFlags.AllowSaveValue) != 0)
            {
                m_aCredential.SaveSecretValue = (m_aSaveOptionCheckBox.IsChecked == true);
            }
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            m_aCredential = null;
            DialogResult = true;
        }


        private void OK2Button_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OKButton_Click, this writes nothing into the credential.
            m_aCredential = null;
            DialogResult = true;    // Close window
        }
        #endregion


        #region "Beamer-Panel resize"

        // Resize using zoom factor
        private void _SetTanBeamerPanelSize(double ResizeFactor)
        {
            // A factor of 1, or a panel not yet laid out (ActualWidth 0), is ignored. Example: a
            // 300-wide border with 1-unit edges and 4-unit padding on each side leaves 290. A
            // 200-wide grid then grows to 210, while a 280-wide grid would reach 294 and is capped
            // at 290. Nothing shrinks below 5.
            if (ResizeFactor != 1 && m_aFinTanBeamerBorder.ActualWidth > 0)
            {
                // Calculate remaining space
                double dMaxWidth = m_aFinTanBeamerBorder.ActualWidth - m_aFinTanBeamerBorder.BorderThickness.Left - m_aFinTanBeamerBorder.BorderThickness.Right - m_aFinTanBeamerBorder.Padding.Left - m_aFinTanBeamerBorder.Padding.Right;
                if (dMaxWidth < 0)
                {
                    dMaxWidth = 0;
                }
                // Resize according to factor, but not wider than dMaxWidth
                double dWidth = m_aFinTanBeamerGrid.ActualWidth * ResizeFactor;
                if (dWidth > dMaxWidth)
                {
                    dWidth = dMaxWidth;
                }
                if (dWidth < 5)
                {
                    dWidth = 5;
                }
                m_aFinTanBeamerGrid.Width = dWidth;
            }
        }

        private void TanBeamerPanelBiggerButton_Click(object sender, RoutedEventArgs e)
        {
            _SetTanBeamerPanelSize(1.05);
        }

        private void TanBeamerPanelSmallerButton_Click(object sender, RoutedEventArgs e)
        {
            _SetTanBeamerPanelSize(0.95);
        }

        /// <summary>
        /// Wheel up grows the panel by 5 % and wheel down shrinks it by 5 %, the same steps as the
        /// two buttons. A zero delta does nothing.
        /// </summary>
        private void FinTanBeamerBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                _SetTanBeamerPanelSize(1.05);
            }
            else if (e.Delta < 0)
            {
                _SetTanBeamerPanelSize(0.95);
            }
        }

        #endregion


        #region "Beamer speed ("Repetitionsrate")"

        /// <summary>
        /// Cycles the interval 50 → 100 → 25 → 50 ms, shown as 20, 10 and 40 Hz, and saves the
        /// choice so the next dialog starts with it. Any interval under 50 ms moves to 50.
        /// </summary>
        private void IntervalButton_Click(object sender, RoutedEventArgs e)
        {
            int nInterval;
            if (m_aDispatcherTimer.Interval.Milliseconds >= 100)
            {
                nInterval = 25;
            }
            else if (m_aDispatcherTimer.Interval.Milliseconds >= 50)
            {
                nInterval = 100;
            }
            else
            {
                nInterval = 50;
            }
            _SetUpdateInterval(nInterval);
            App.Singleton.Settings.SetIntValue("SecretCredentialWindow_TanBeamerInterval", nInterval);
        }

        /// <summary>
        /// The label shows whole updates per second by integer division, for example 1000 / 25 =
        /// 40.
        /// </summary>
        private void _SetUpdateInterval(int nInterval)
        {
            m_aDispatcherTimer.Interval = TimeSpan.FromMilliseconds(nInterval);
            m_aIntervalButton.Content = String.Format("  {0} Hz  ", 1000 / nInterval);
        }
        #endregion
    }
}
