/*
 * A dialog that lists the smart-card readers reported by the PC/SC subsystem. OnLoad fills the
 * list through _FillReaderList, which obtains a resource manager from FinSecurityMediaSmartCard,
 * queries the reader names and then releases the manager. It shows an error box when the subsystem
 * is unavailable or no reader is found. The single OK button is both accept and cancel button, so
 * Enter and Esc close the dialog with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Galvira.SmartCard;

namespace Galvira.FinTS.Forms
{
    /// <summary>
    /// Lists the installed SCard compatible readers
    /// </summary>
    public class FinSCardForm : Form
    {
        // Controls

        private Label m_aHeadingLabel;
        private Label m_aBodyLabel;
        private ListBox m_aReadersListBox;
        private Panel m_aCommandPanel;
        private Button m_aOKButton;

        // Construction

        public FinSCardForm() : this(null, "HBCI Chipkartenleser")
        {
        }

        public FinSCardForm(Icon aIcon, string sCaption)
        {
            _InitializeComponent();

            Icon = aIcon;
            Text = sCaption;
        }

        /// <summary>
        /// MinimumSize is taken from Size right after ClientSize is set, so the window can be
        /// enlarged but not shrunk below its initial size.
        /// </summary>
        private void _InitializeComponent()
        {
            m_aHeadingLabel = new Label();
            m_aBodyLabel = new Label();
            m_aReadersListBox = new ListBox();
            m_aCommandPanel = new Panel();
            m_aOKButton = new Button();

            m_aCommandPanel.SuspendLayout();
            SuspendLayout();

            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);

            Font = FinUI.FormFont;
            BackColor = FinUI.FormFillColor;
            ForeColor = FinUI.FormTextColor;
            ClientSize = new Size(536, 368);
            MinimumSize = Size;
            AcceptButton = m_aOKButton;
            CancelButton = m_aOKButton;

            // Heading label

            m_aHeadingLabel.Font = FinUI.HeadingTextFont;
            m_aHeadingLabel.ForeColor = FinUI.HeadingTextColor;
            m_aHeadingLabel.Text = "Chipkartenleser";
            m_aHeadingLabel.Bounds = new Rectangle(16, 16, 504, 24);
            m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            m_aBodyLabel.Font = FinUI.FormFont;
            m_aBodyLabel.ForeColor = FinUI.BodyTextColor;
            m_aBodyLabel.Text = "Die folgenden PC/SC kompatiblen Chipkartenleser sind installiert. Ist ihr Chipkartenleser in dieser Liste nicht enthalten, dann müssen Sie ggf. noch den PC/SC Treiber des Herstellers installieren.";
            m_aBodyLabel.Bounds = new Rectangle(16, 48, 504, 48);
            m_aBodyLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // List box
            
            m_aReadersListBox.Font = FinUI.FormFont;
            m_aReadersListBox.ForeColor = FinUI.ControlForeColor;
            m_aReadersListBox.Bounds = new Rectangle(16, 112, 504, 184);
            m_aReadersListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Command Panel

            m_aCommandPanel.BackColor = FinUI.CommandPanelColor;
            m_aCommandPanel.Bounds = new Rectangle(0, 312, 536, 56);
            m_aCommandPanel.Dock = DockStyle.Bottom;

            m_aOKButton.Font = FinUI.FormFont;
            m_aOKButton.ForeColor = FinUI.ControlForeColor;
            m_aOKButton.FlatStyle = FlatStyle.System;
            m_aOKButton.DialogResult = DialogResult.OK;
            m_aOKButton.Text = "OK";
            m_aOKButton.Bounds = new Rectangle(432, 16, 88, 24);
            m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // Final Assembly

            m_aHeadingLabel.Parent = this;
            m_aBodyLabel.Parent = this;
            m_aReadersListBox.Parent = this;
            m_aCommandPanel.Parent = this;
            m_aOKButton.Parent = m_aCommandPanel;

            m_aCommandPanel.ResumeLayout(false);

            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _FillReaderList();
        }

        /// <summary>
        /// Returns the number of readers. It returns 0 when no manager can be obtained, when the
        /// query throws, or when none is installed, and in each of these cases an error box is
        /// shown first.
        /// </summary>
        private int _FillReaderList()
        {
            m_aReadersListBox.Items.Clear();

            SCardResourceManager aCardManager = FinSecurityMediaSmartCard.GetCardResourceManager();

            if (aCardManager == null)
            {
                // PC/SC not available or service not responding

                string sMessage =
"Das PC/SC Chipkartensubsystem auf diesem PC funktioniert nicht oder der PC/SC Dienst wurde nicht gestartet!\r\n\r\n" +
"Installieren Sie den Chipkartenleser mit der Treibersoftware des Herstellers. Stellen Sie sicher, dass ihr Chipkartenleser den PC/SC-Standard unterstützt und installieren Sie gegebenenfalls dafür zusätzlich erforderliche Treiber des Herstellers.";

                MessageBox.Show(sMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }

            List<string> aProductList = new List<string>();
            int nDevices = 0;

            try
            {
                nDevices = aCardManager.ListReaders((System.Collections.IList)aProductList);
            }
            catch
            {
                // avoid crash when PC/SC support is unexpectedly missing
                // (e.g. on a terminal server no PC/SC readers can be used)
                // SCardListReaders returns [0x8010001D] if PC/SC is completely absent
            }

            // The context is released and the manager disposed whether or not the query succeeded,
            // since any exception from it is swallowed above.
            aCardManager.ReleaseContext();
            aCardManager.Dispose();
            aCardManager = null;

            if (nDevices == 0)
            {
                string sMessage = "Auf diesem PC ist kein PC/SC kompatibler Chipkartenleser installiert!\r\n\r\n" +
"Installieren Sie den Chipkartenleser mit der Treibersoftware des Herstellers. Stellen Sie sicher, dass ihr Chipkartenleser den PC/SC-Standard unterstützt und installieren Sie gegebenenfalls dafür zusätzlich erforderliche Treiber des Herstellers.";

                MessageBox.Show(sMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                foreach (string sProduct in aProductList)
                {
                    m_aReadersListBox.Items.Add(sProduct);
                }
            }

            return nDevices;
        }
    }
}
