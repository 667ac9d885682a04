using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.EBICS
{
    //==================================================================
    /// <summary>
    /// Defines a simple non-modal progress window to be used by EBICS
    /// administration operations, which may involve communication with
    /// a remote server.
    /// <para>
    /// The window will continuously display a progress sequence in a
    /// closed loop that never ends. It's not an exact measurement of
    /// the processing progress, only an indication that something is
    /// being done. For that reason, this code specifies the option
    /// "PBS_MARQUEE" when creating the progress bar.
    /// </para>
    /// </summary>
    public sealed class EbicsProgressForm : Form
    {
        private Label m_aHeadingLabel = new Label();
        private Label m_aBodyTextLabel = new Label();
        private ProgressBar m_aProgressBar = new ProgressBar();

        //--------------------------------------------------------------
        private EbicsProgressForm(
            string                      sHeading,
            string                      sBodyText
            )
        {
            // Layout is suspended while the controls are created and placed, so the form is laid
            // out only once, at ResumeLayout.
            this.SuspendLayout();
            // Scaling is by DPI from a 96 DPI design base, so the fixed pixel bounds below grow
            // with the display's DPI setting.
            AutoScaleMode        = AutoScaleMode.Dpi;
            AutoScaleDimensions  = new SizeF(96, 96);

            FormBorderStyle      = FormBorderStyle.FixedDialog;
            // Without a control box the user has no close button; the window stays open until the
            // calling code closes or hides it.
            ControlBox           = false;
            ShowInTaskbar        = false;
            MaximizeBox          = false;
            MinimizeBox          = false;
            ClientSize           = new System.Drawing.Size(320, 160);
            StartPosition        = FormStartPosition.CenterParent;

            // Both labels take the system dialog font, and the heading is set 4 points larger and
            // bold.
            Font aDlgFont = SystemFonts.DialogFont;

            m_aHeadingLabel.Font      = new Font(
                aDlgFont.FontFamily,
                aDlgFont.Size + 4,
                FontStyle.Bold);

            m_aHeadingLabel.ForeColor = SystemColors.WindowText;
            m_aHeadingLabel.Text      = sHeading;
            // The 288 pixel width leaves a 16 pixel margin on each side of the 320 pixel client
            // area.
            m_aHeadingLabel.Bounds    = new Rectangle(16, 16, 288, 24);
            m_aHeadingLabel.Anchor    = 
                AnchorStyles.Left   |
                AnchorStyles.Right  |
                AnchorStyles.Top    |
                AnchorStyles.Bottom ;
            m_aHeadingLabel.Parent    = this;

            m_aBodyTextLabel.Font      = aDlgFont;
            m_aBodyTextLabel.ForeColor = SystemColors.WindowText;
            m_aBodyTextLabel.Text      = sBodyText;
            m_aBodyTextLabel.Bounds    = new Rectangle(16, 48, 288, 48);
            m_aBodyTextLabel.Anchor    =
                AnchorStyles.Left   |
                AnchorStyles.Right  |
                AnchorStyles.Top    |
                AnchorStyles.Bottom ;
            m_aBodyTextLabel.Parent    = this;

            // Marquee style shows activity without a value, so no code ever has to set a position
            // on the bar.
            m_aProgressBar.Style       = ProgressBarStyle.Marquee;
            m_aProgressBar.Bounds      = new Rectangle(16, 112, 288, 20);
            m_aProgressBar.MarqueeAnimationSpeed = 100;
            m_aProgressBar.Parent      = this;

            this.ResumeLayout();
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Changes the header text of the progress window.
        /// </summary>
        public string Heading
        {
            // A null value is turned into an empty string, so the label always gets a string.
            set { m_aHeadingLabel.Text = value ?? String.Empty; }
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Changes the body text of the progress window.
        /// </summary>
        public string BodyText
        {
            set { m_aBodyTextLabel.Text = value ?? String.Empty; }
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Shows a modeless progress form with the specified parameters.
        /// </summary>
        public static EbicsProgressForm ShowProgressForm(
            IWin32Window                aOwnerWindow,
            string                      sHeading,
            string                      sBodyText
            )
        {
            // The form is shown without a modal loop, so control returns at once and the caller
            // must close or hide the returned form.
            var aForm = new EbicsProgressForm(sHeading, sBodyText);
            EbicsMessageBox.ShowModeless(aOwnerWindow, aForm);
            return aForm;
        }
    }
}
