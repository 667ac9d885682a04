/*
 * Dialog that shows one tab per SettingsPanel and moves settings between those panels and a
 * caller's object. Callers add panels with AddPanel and then call ShowSettings. ShowSettings asks
 * every panel to FillIn from the object and shows the form modally; only when the form closes with
 * OK does it ask every panel to ReadOut into the object. The OK button stays enabled only while
 * all panels report IsAcceptable, which is rechecked whenever any panel raises
 * IsAcceptableChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galvira.Win32;

namespace Galvira.Win32
{

public class SettingsForm : Form
{

  ///
  /// Constants.
  ///

  private const int WIDTH = 640;
  private const int HEIGHT = 480;

  private const int BUTTONWIDTH = 88;
  private const int BUTTONHEIGHT = 24;

  private const int TABCONTROLWIDTH = 608;
  private const int TABCONTROLHEIGHT = 408;

  ///
  /// Fields.
  ///

  private TabControl m_aTabControl;
  private Button m_aOKButton;
  private Button m_aCancelButton;
  private List<SettingsPanel> m_vPanels = new List<SettingsPanel>();


  public SettingsForm()
  {
    // Local function.
    int __ScaleX(int n)
    {
      // Converts a 96 DPI design value to pixels with the form's current scale factor, so at a
      // factor of 1.5 the padding of 8 by 4 becomes 12 by 6.
      return ((int)Math.Round((double)(n * this.AutoScaleFactor.Width)));
    }
    // Local function.
    int __ScaleY(int n)
    {
      return ((int)Math.Round((double)(n * this.AutoScaleFactor.Height)));
    }

    // Suspend Windows Forms layout logic whilst this method completes.
    this.SuspendLayout();

    // Ensure auto-scale logic.
    this.AutoScaleMode = AutoScaleMode.Dpi;
    this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);

    // The buttons are created up front so that the form's CancelButton
    // property can be set below.
    m_aOKButton = new Button();
    m_aCancelButton = new Button();

    // Establish form properties appropriate for settings dialog.
    this.Font = Theme.FormFont;
    this.BackColor = Theme.CommandAreaFillColor;
    this.ForeColor = Theme.CommandAreaTextColor;
    this.ClientSize = new System.Drawing.Size(WIDTH, HEIGHT);
    // Taken after ClientSize is set, so the minimum includes the borders and the form cannot
    // shrink below its initial size.
    this.MinimumSize = this.Size;
    this.FormBorderStyle = FormBorderStyle.Sizable;
    this.StartPosition = FormStartPosition.CenterParent;
    // Escape closes the dialog through the Cancel button, returning DialogResult.Cancel.
    this.CancelButton = m_aCancelButton;

    // Initialize and add tab controls.

    m_aTabControl = new TabControl();

    m_aTabControl.SuspendLayout();

    m_aTabControl.Font = Theme.ControlFont;
    m_aTabControl.Bounds = new System.Drawing.Rectangle(
        16, 16, 
        TABCONTROLWIDTH, TABCONTROLHEIGHT);
    m_aTabControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom 
        | AnchorStyles.Left | AnchorStyles.Right);

    m_aTabControl.Padding = new System.Drawing.Point(__ScaleX(8), __ScaleY(4));

    // Initialize and add button controls.

    m_aOKButton.Font = Theme.ControlFont;
    m_aOKButton.ForeColor = Theme.ControlForeColor;
    m_aOKButton.FlatStyle = FlatStyle.System;
    m_aOKButton.Text = Txt.Get("OK");
    m_aOKButton.DialogResult = DialogResult.OK;
    // The buttons sit 16 below the tab control (16 + 408 + 16 = 440), and Cancel is placed 16
    // after OK (432 + 88 + 16 = 536), so both end 16 from the edge of the 640 wide client area.
    m_aOKButton.Bounds = new System.Drawing.Rectangle(
        432, 440, BUTTONWIDTH, BUTTONHEIGHT);
    m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

    m_aCancelButton.Font = Theme.ControlFont;
    m_aCancelButton.ForeColor = Theme.ControlForeColor;
    m_aCancelButton.FlatStyle = FlatStyle.System;
    m_aCancelButton.DialogResult = DialogResult.Cancel;
    m_aCancelButton.Text = Txt.Get("Cancel");
    m_aCancelButton.DialogResult = DialogResult.Cancel;
    m_aCancelButton.Bounds = new System.Drawing.Rectangle(
        536, 440, BUTTONWIDTH, BUTTONHEIGHT);
    m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

    // Complete initialization.

    // Order of addition determines displayed order.
    this.Controls.Add(m_aTabControl);
    this.Controls.Add(m_aOKButton);
    this.Controls.Add(m_aCancelButton);

    // Resume Windows Forms layout logic.
    m_aTabControl.ResumeLayout();
    this.ResumeLayout();
  }

  public TabPage AddPanel(SettingsPanel aPanel)
  {
    var aTabPage = new TabPage(aPanel.TabCaption);
    aTabPage.BackColor = Theme.FormFillColor;
    aTabPage.ForeColor = Theme.FormTextColor;
    m_aTabControl.Controls.Add(aTabPage);
    aPanel.SuspendLayout();
    // The panel is scaled from its 96 DPI design before it is parented, then sized to fill the tab
    // page and anchored on all sides so it follows the tab page.
    aPanel.AutoScaleMode = AutoScaleMode.Dpi;
    aPanel.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
    aPanel.PerformAutoScale();
    aPanel.Parent = aTabPage;
    aPanel.Bounds = aTabPage.ClientRectangle;
    aPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom 
        | AnchorStyles.Left | AnchorStyles.Right);
    aPanel.ResumeLayout();
    aPanel.IsAcceptableChanged += new EventHandler(Panel_IsAcceptableChanged);
    m_vPanels.Add(aPanel);
    return aTabPage;
  }

  public DialogResult ShowSettings(
      IWin32Window        aOwner,
      object              aObject)
  {
    _FillIn(aObject);
    _Acceptable();

    // Requires at least one added panel, because indexing an empty TabPages collection throws.
    m_aTabControl.SelectedTab = m_aTabControl.TabPages[0];

    DialogResult tDialogResult;
    if (aOwner != null)
    {
      tDialogResult = this.ShowDialog(aOwner);
    }
    else
    {
      tDialogResult = this.ShowDialog();
    }
    if (tDialogResult == DialogResult.OK)
    {
      // Any other result skips ReadOut, so edits made in the panels are not written back.
      _ReadOut(aObject);
    }
    return tDialogResult;
  }

  ///
  /// Event Handlers.
  ///

  private void Panel_IsAcceptableChanged(object sender, EventArgs e)
  {
    _Acceptable();
  }

  ///
  /// Utilities.
  ///

  private void _FillIn(object aObject)
  {
    foreach (var aPanel in m_vPanels)
    {
      aPanel.FillIn(aObject);
    }
  }

  private void _Acceptable()
  {
    foreach (var aPanel in m_vPanels)
    {
      // The first unacceptable panel disables OK and stops the scan; with no panels, OK is
      // enabled.
      if (!aPanel.IsAcceptable)
      {
        m_aOKButton.Enabled = false;
        return;
      }
    }
    m_aOKButton.Enabled = true;
  }

  private void _ReadOut(object aObject)
  {
    foreach (var aPanel in m_vPanels)
    {
      aPanel.ReadOut(aObject);
    }
  }

}


/// <summary>
/// Base for pages shown by SettingsForm; the read-only caption given at construction becomes the
/// text of the panel's tab page.
/// </summary>
public abstract class SettingsPanel : ThemePanel
{

  private string m_sTabCaption;

  public SettingsPanel(string sTabCaption)
  {
    m_sTabCaption = sTabCaption;
  }

  public string TabCaption
  {
    get
    {
      return m_sTabCaption;
    }
  }

}

}
