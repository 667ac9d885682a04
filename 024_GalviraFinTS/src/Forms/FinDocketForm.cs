/*
 * A progress-log window for an online banking session that another thread drives through a fixed
 * state sequence. InitDocket moves it from the initial zero state to Ready, ShowDocket to Running,
 * the Abbrechen button to Cancelled, Finish to Finished, and closing the window to Closed. Append
 * may be called from any thread: it is marshalled onto the window's thread through shared fields
 * and Invoke, then _Append turns a status code into an icon and list rows. _SwitchToState is the
 * single place that sets the state together with the matching button availability. InitDocket,
 * ShowDocket, Finish and Append throw ObjectDisposedException once the window is Closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Galvira.Swift;

namespace Galvira.FinTS.Forms
{
    /// <summary>
    /// Event logging dialog for HBCI client-server operations
    /// </summary>
    public class FinDocketForm : Form, Galvira.FinTS.Online.IFinDocket
    {
        // Instance Data

        private FinDocketState m_nState; 
        /// <summary>
        /// Trace text handed to Finish; when it is non-null, the Protokoll button is shown in the
        /// Finished state and opens it.
        /// </summary>
        private string m_sTrace;
        /// <summary>
        /// Arguments of a cross-thread Append, held here because Delegate_Append takes no
        /// parameters and reads them back on the window thread.
        /// </summary>
        private string m_sAppendSegmentType;
        private int m_nAppendStatusCode;
        private string m_sAppendStatusText;

        // Controls

        private ListView m_aDocketListView;
        private Panel m_aPanel;
        private Button m_aTraceButton;
        private Button m_aFinishButton;
        private Button m_aCancelButton;

        // Construction

        public FinDocketForm() : this("FinTS Online-Banking")
        {
        }

        /// <summary>
        /// Reading Handle at the end forces the native window to exist before the form is shown, so
        /// InvokeRequired and Invoke in Append already work when the script thread calls it.
        /// </summary>
        public FinDocketForm(string sCaption)
        {
            _InitializeComponent(sCaption);

            // trigger native window creation so we can be marshalled

            IntPtr hWndForm = this.Handle;
        }

        /// <summary>
        /// Lays out the list, command panel and buttons in 96-DPI coordinates that scale with the
        /// system DPI. The buttons keep DialogResult.None, so a click never closes the dialog by
        /// itself: Abbrechen only changes the state, and Schließen closes through its click
        /// handler. ControlBox is off, so there is no title-bar close box, and with CancelButton
        /// set, Esc triggers the Abbrechen click.
        /// </summary>
        private void _InitializeComponent(string sCaption)
        {
            ImageList aImageList = new ImageList();
            aImageList.ColorDepth = ColorDepth.Depth32Bit;
            aImageList.ImageSize = SystemInformation.SmallIconSize;
            aImageList.Images.Add("Success", FinUI.LoadSmallIconResource("Success.ico"));
            aImageList.Images.Add("Info", FinUI.LoadSmallIconResource("Info.ico"));
            aImageList.Images.Add("Warning", FinUI.LoadSmallIconResource("Warning.ico"));
            aImageList.Images.Add("Critical", FinUI.LoadSmallIconResource("Critical.ico"));
            aImageList.Images.Add("Bullet", FinUI.LoadSmallIconResource("Bullet.ico"));

            m_aDocketListView = new ListView();
            m_aPanel = new Panel();
            m_aTraceButton = new Button();
            m_aFinishButton = new Button();
            m_aCancelButton = new Button();

            m_aPanel.SuspendLayout();
            SuspendLayout();

            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);

            Font = FinUI.FormFont;
            ForeColor = FinUI.FormTextColor;
            BackColor = FinUI.FormFillColor;
            FormBorderStyle = FormBorderStyle.Sizable;
            ControlBox = false;
            Icon = new Icon(GetType(), "FinDocketForm.ico");
            Text = sCaption;
            SizeGripStyle = SizeGripStyle.Auto;
            ClientSize = new Size(560, 320);
            MinimumSize = new Size(240, 100);
            AcceptButton = m_aFinishButton;
            CancelButton = m_aCancelButton;
            StartPosition = FormStartPosition.CenterParent;

            m_aFinishButton.DialogResult = DialogResult.None;
            m_aCancelButton.DialogResult = DialogResult.None;

            // List View

            m_aDocketListView.Font = FinUI.FormFont;
            m_aDocketListView.HeaderStyle = ColumnHeaderStyle.None;
            m_aDocketListView.View = View.Details;
            m_aDocketListView.SmallImageList = aImageList;
            m_aDocketListView.Bounds = new Rectangle(16, 16, 528, 232);
            m_aDocketListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_aDocketListView.Columns.Add("", 528, HorizontalAlignment.Left);

            // Command Panel

            m_aPanel.BackColor = FinUI.CommandPanelColor;
            m_aPanel.Bounds = new Rectangle(0, 264, 560, 56);
            m_aPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            m_aTraceButton.Font = FinUI.FormFont;
            m_aTraceButton.FlatStyle = FlatStyle.System;
            m_aTraceButton.Text = "Protokoll";
            m_aTraceButton.Bounds = new Rectangle(16, 16, 88, 24);
            m_aTraceButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_aTraceButton.Visible = false;

            m_aFinishButton.Font = FinUI.FormFont;
            m_aFinishButton.FlatStyle = FlatStyle.System;
            m_aFinishButton.Text = "Schließen";
            m_aFinishButton.Bounds = new Rectangle(352, 16, 88, 24);
            m_aFinishButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            m_aCancelButton.Font = FinUI.FormFont;
            m_aCancelButton.FlatStyle = FlatStyle.System;
            m_aCancelButton.Text = "Abbrechen";
            m_aCancelButton.Bounds = new Rectangle(456, 16, 88, 24);
            m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // Final Assembly

            m_aDocketListView.Parent = this;
            m_aPanel.Parent = this;

            m_aTraceButton.Parent = m_aPanel;
            m_aFinishButton.Parent = m_aPanel;
            m_aCancelButton.Parent = m_aPanel;

            ResumeLayout(false);
            m_aPanel.ResumeLayout();

            m_aTraceButton.Click += new EventHandler(TraceButton_Click);
            m_aFinishButton.Click += new EventHandler(FinishButton_Click);
            m_aCancelButton.Click += new EventHandler(CancelButton_Click);
        }

        public FinDocketState State
        {
            get { return m_nState; }
        }

        public void InitDocket(string sHeading)
        {
            if (m_nState == FinDocketState.Closed)
            {
                throw new ObjectDisposedException("FinDocketForm");
            }

            // Only the initial zero state may be initialised, so a second InitDocket call throws.
            if (m_nState != 0)
            {
                throw new InvalidOperationException();
            }

            Text = sHeading;

            _SwitchToState(FinDocketState.Ready);
        }

        public void ShowDocket(IWin32Window aParentWindow)
        {
            if (m_nState == FinDocketState.Closed)
            {
                throw new ObjectDisposedException("FinDocketForm");
            }

            if (m_nState != FinDocketState.Ready)
            {
                throw new InvalidOperationException();
            }

            _SwitchToState(FinDocketState.Running);

            if (aParentWindow != null)
            {
                Show(aParentWindow);
            }
            else
            {
                Show();
            }

            // synchronize thread when "Show" window type

            IntPtr hWnd = this.Handle;
        }

        public void Finish(string sTrace = null)
        {
            if (m_nState == FinDocketState.Closed)
            {
                throw new ObjectDisposedException("FinDocketForm");
            }

            // The state is tested as a bit mask, so a cancelled session can still be finished; a
            // state sharing no bit with Running or Cancelled throws.
            if ((m_nState & (FinDocketState.Running | FinDocketState.Cancelled)) == 0)
            {
                throw new InvalidOperationException();
            }

            m_sTrace = sTrace;

            // Calls _Append directly without marshalling, so Finish has to run on the window's
            // thread, as StartScript does.
            _Append(null, 0, "Klicken Sie jetzt auf [Schließen]");

            _SwitchToState(FinDocketState.Finished);
        }

        public void Append(string sSegmentType, int nStatusCode, string sMessageText)
        {
            if (m_nState == FinDocketState.Closed)
            {
                throw new ObjectDisposedException("FinDocketForm");
            }

            // Rows can only be added while the state shares a bit with Visible.
            if ((m_nState & FinDocketState.Visible) == 0)
            {
                throw new InvalidOperationException();
            }

            // From another thread, the arguments are parked in fields and Invoke runs
            // Delegate_Append on the window thread. Invoke blocks until that has run, so the
            // window thread must be processing messages for the call to return.
            if (InvokeRequired)
            {
                m_sAppendSegmentType = sSegmentType;
                m_nAppendStatusCode = nStatusCode;
                m_sAppendStatusText = sMessageText;
                this.Invoke(new MethodInvoker(this.Delegate_Append));
                return;
            }

            _Append(sSegmentType, nStatusCode, sMessageText);
        }

        /// <summary>
        /// Setting Closed here makes later public calls throw ObjectDisposedException and ends the
        /// loop in StartScript that polls State.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _SwitchToState(FinDocketState.Closed);

            base.OnClosed(e);
        }

        private void TraceButton_Click(object sender, EventArgs e)
        {
            if (m_sTrace != null)
            {
                FinTraceForm.ShowTrace(this, m_sTrace);
            }
        }

        private void FinishButton_Click(object aSender, EventArgs aEventArgs)
        {
            Close();
        }

        /// <summary>
        /// Nothing here stops the script: it sees the cancel only by reading the state, and the
        /// dialog stays open until Finish enables Schließen.
        /// </summary>
        private void CancelButton_Click(object aSender, EventArgs aEventArgs)
        {
            _SwitchToState(FinDocketState.Cancelled);

            _Append(null, 0, "Vorgang wird abgebrochen. Bitte warten...");
        }

        private void Delegate_Append()
        {
            _Append(m_sAppendSegmentType, m_nAppendStatusCode, m_sAppendStatusText);
        }

        /// <summary>
        /// Picks an icon key from the status code and adds the text as one or more rows. For
        /// example, 20 gives Success and '0020 text', 9050 gives Warning and '9050 text', 10020
        /// gives Critical with no number, and 0 gives Bullet with no number.
        /// </summary>
        private void _Append(string sSegmentType, int nStatusCode, string sText)
        {
            string sImageKey = null;

            // fix error codes used by 2018 FinTS institutes for 
            // "HIKIM Anzeige für Information an Kunden"

            if (sSegmentType == "HIKIM")
            {
                // For HIKIM, only code 1000 gets an icon (Info). The code is zeroed so no number
                // is prefixed, and other HIKIM codes get no icon at all.
                if (nStatusCode == 1000)
                {
                    sImageKey = "Info";
                }

                nStatusCode = 0;
            }
            else
            {
                // derive the success code - see FinMessage

                if (nStatusCode >= 10000)
                {
                    // error

                    sImageKey = "Critical";
                }
                else if (nStatusCode >= 9000)
                {
                    // warning

                    sImageKey = "Warning";
                }
                else if (nStatusCode >= 1000)
                {
                    // informational

                    sImageKey = "Info";
                }
                else if (nStatusCode > 0)
                {
                    // success

                    sImageKey = "Success";
                }
                else
                {
                    // message without status code

                    sImageKey = "Bullet";
                }
            }

            // add status message

            SwiftTextLines aLines = new SwiftTextLines(sText, 80, true, true);

            // Only the first line carries the icon and the four-digit code; continuation lines
            // have neither.
            for (int i = 0; i < aLines.Count; i++)
            {
                string sLineText = aLines[i];
                ListViewItem aItem;

                if (i == 0)
                {
                    if ((nStatusCode > 0) && (nStatusCode < 10000))
                    {
                        sLineText = nStatusCode.ToString("D4") + " " + sLineText;
                    }

                    aItem = new ListViewItem(sLineText, sImageKey);
                }
                else
                {
                    aItem = new ListViewItem(sLineText);
                }

                m_aDocketListView.Items.Add(aItem);
            }

            // Width -1 resizes the single column to its widest item, and EnsureVisible scrolls to
            // the newest row.
            m_aDocketListView.Columns[0].Width = -1;
            m_aDocketListView.EnsureVisible(m_aDocketListView.Items.Count - 1);
        }

        /// <summary>
        /// Switching to the current state does nothing. Each case sets the three buttons; the trace
        /// button shows only in Finished with a non-null trace, and every state except Closed
        /// brings the window to the front.
        /// </summary>
        private void _SwitchToState(FinDocketState nNewState)
        {
            if (nNewState != m_nState)
            {
                switch (nNewState)
                {
                    case FinDocketState.Ready:

                        m_aTraceButton.Visible = false;
                        m_aFinishButton.Enabled = false;
                        m_aCancelButton.Enabled = true;
                        break;

                    case FinDocketState.Running:

                        m_aTraceButton.Visible = false;
                        m_aFinishButton.Enabled = false;
                        m_aCancelButton.Enabled = true;
                        m_aDocketListView.Select();
                        break;

                    case FinDocketState.Cancelled:

                        m_aTraceButton.Visible = false;
                        m_aFinishButton.Enabled = false;
                        m_aCancelButton.Enabled = false;
                        break;

                    case FinDocketState.Finished:

                        m_aTraceButton.Visible = (m_sTrace != null);
                        m_aFinishButton.Enabled = true;
                        m_aCancelButton.Enabled = false;
                        m_aFinishButton.Select();
                        break;

                    case FinDocketState.Closed:

                        m_aTraceButton.Visible = false;
                        m_aFinishButton.Enabled = false;
                        m_aCancelButton.Enabled = false;
                        break;
                }

                m_nState = nNewState;

                if (m_nState != FinDocketState.Closed)
                {
                    Activate();
                }
            }
        }
    }
}
