/*
 * Shows a block of protocol text read-only in a resizable modal dialog and lets the user save it
 * to a file. The constructor builds every control and its layout in code. The static ShowProtocol
 * creates a form, runs the instance ShowProtocol, then disposes the form and returns the dialog
 * result. The instance method fills the title and the text box before calling ShowDialog. Save As
 * writes whatever the text box currently holds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Galvira.EBICS.Admin
{
  internal class EbicsProtocolForm : Form
  {
    private Label m_aTitleLabel = new Label();
    private TextBox m_aTraceTextBox = new TextBox();
    private Panel m_aCommandPanel = new Panel();
    private Button m_aSaveAsButton = new Button();
    private Button m_aCloseButton = new Button();

    public EbicsProtocolForm (string sCaption)
    {
      // Layout is suspended while bounds and anchors are set, and resumed at the end of the
      // constructor, so the anchored children are arranged once rather than after every change.
      SuspendLayout();
      m_aCommandPanel.SuspendLayout();

      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScaleDimensions = new SizeF(96f, 96f);
      
      Text = sCaption;
      Font = Galvira.Win32.Theme.FormFont;
      ForeColor = Galvira.Win32.Theme.FormTextColor;
      BackColor = Galvira.Win32.Theme.FormFillColor;
      FormBorderStyle = FormBorderStyle.Sizable;
      ControlBox = false;
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      ClientSize = new Size(640, 314);
      // Size is the outer window size once ClientSize is applied, so the window can never be
      // shrunk below a 640 by 314 client area.
      MinimumSize = Size;
      StartPosition = FormStartPosition.CenterParent;
      // Enter clicks Save As and Escape clicks Close.
      AcceptButton = m_aSaveAsButton;
      CancelButton = m_aCloseButton;

      m_aTitleLabel.ForeColor = Galvira.Win32.Theme.HeadingTextColor;
      m_aTitleLabel.Font = Galvira.Win32.Theme.HeadingTextFont;
      m_aTitleLabel.Bounds = new Rectangle(16, 16, 608, 20);
      m_aTitleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

      m_aTraceTextBox.ForeColor = Galvira.Win32.Theme.ControlForeColor;
      // A monospaced font at the theme's control size keeps columns in the trace aligned, and with
      // word wrap off, long lines scroll instead of breaking.
      m_aTraceTextBox.Font = new Font(FontFamily.GenericMonospace, Galvira.Win32.Theme.ControlFont.Size);
      m_aTraceTextBox.Multiline = true;
      m_aTraceTextBox.ScrollBars = ScrollBars.Both;
      m_aTraceTextBox.WordWrap = false;
      m_aTraceTextBox.ReadOnly = true;
      m_aTraceTextBox.Bounds = new Rectangle(16, 40, 608, 210);
      m_aTraceTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      m_aTraceTextBox.TabIndex = 1;    
      
      m_aCommandPanel.ForeColor = Galvira.Win32.Theme.CommandAreaTextColor;
      m_aCommandPanel.BackColor = Galvira.Win32.Theme.CommandAreaFillColor;
      m_aCommandPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // 266 plus 48 equals 314, the client height, so the panel sits flush with the bottom edge
      // across the full width.
      m_aCommandPanel.Bounds = new Rectangle(0, 266, 640, 48);
      m_aCommandPanel.TabIndex = 0;    

      m_aSaveAsButton.Font = Galvira.Win32.Theme.ControlFont;
      m_aSaveAsButton.ForeColor = Galvira.Win32.Theme.ControlForeColor;
      m_aSaveAsButton.FlatStyle = FlatStyle.System;
      m_aSaveAsButton.Text = Galvira.Txt.Get("EbicsProtocolForm_SaveAs");
      m_aSaveAsButton.Bounds = new Rectangle(16, 12, 88, 24);
      m_aSaveAsButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      m_aSaveAsButton.TabIndex = 1;

      m_aCloseButton.Font = Galvira.Win32.Theme.ControlFont;
      m_aCloseButton.ForeColor = Galvira.Win32.Theme.ControlForeColor;
      m_aCloseButton.FlatStyle = FlatStyle.System;
      m_aCloseButton.Text = Galvira.Txt.Get("EbicsProtocolForm_Close");
      // The button's right edge is at 624 (536 + 88), leaving the same 16-pixel margin as the Save
      // As button on the left.
      m_aCloseButton.Bounds = new Rectangle(536, 12, 88, 24);
      m_aCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_aCloseButton.TabIndex = 0;

      m_aTitleLabel.Parent = this;
      m_aTraceTextBox.Parent = this;
      m_aCommandPanel.Parent = this;
      // The buttons' bounds are relative to the command panel, not the form.
      m_aSaveAsButton.Parent = m_aCommandPanel;
      m_aCloseButton.Parent = m_aCommandPanel;

      m_aCommandPanel.ResumeLayout();
      ResumeLayout();

      m_aSaveAsButton.Click += new EventHandler(SaveAsButton_Click);
    }

    public static DialogResult ShowProtocol (IWin32Window hWndOwner, string sCaption, string sProtocol)
    {
      EbicsProtocolForm aForm = new EbicsProtocolForm(sCaption);
      DialogResult aResult = aForm.ShowProtocol(hWndOwner, sProtocol);
      // ShowDialog leaves the form alive after it closes, so it is disposed here once the result
      // is known.
      aForm.Dispose();
      return aResult;
    }

    public DialogResult ShowProtocol (IWin32Window hWndOwner, string sProtocol)
    {
      m_aTitleLabel.Text = Txt.Get("EbicsProtocolForm_Title");
      m_aTraceTextBox.Text = sProtocol;
      return ShowDialog(hWndOwner);
    }
    
    private void SaveAsButton_Click(object sender, EventArgs e)
    {
      SaveFileDialog aSaveFileDialog = new SaveFileDialog();
      aSaveFileDialog.Filter = Txt.Get("EbicsProtocolForm_FileFilter");
      aSaveFileDialog.FilterIndex = 1;
      aSaveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      if (aSaveFileDialog.ShowDialog() == DialogResult.OK)
      {
        string sFileName = aSaveFileDialog.FileName;
        // Text is written in code page 1252, so characters it cannot represent are not stored as
        // they appear.
        Encoding aEncoding = Encoding.GetEncoding(1252);
        StreamWriter aStreamWriter = null;
        try
        {
          // The append flag is false, so an existing file is overwritten.
          aStreamWriter = new StreamWriter(sFileName, false, aEncoding);
          aStreamWriter.Write(m_aTraceTextBox.Text);
          aStreamWriter.Close();
        }
        catch
        {
          // Any exception from opening or writing the file ends in this one error message and is
          // not passed on.
          MsgBox.ShowError("EbicsProtocolForm_SaveAsFailed");
        }
        finally
        {
          // The writer is still null if its constructor threw, so it is only disposed when it was
          // created.
          if (aStreamWriter != null)
          {
            aStreamWriter.Dispose(); ;
            aStreamWriter = null;
          }
        }
      }
      // The dialog is disposed whether the user confirmed or cancelled.
      aSaveFileDialog.Dispose();
      aSaveFileDialog = null;
    }
  }
}
