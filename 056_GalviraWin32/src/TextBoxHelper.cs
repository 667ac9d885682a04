/*
 * TextBox that shows HintText as a Windows cue banner. The text can be set at any time, but it is
 * sent to the native edit control only once the handle exists, either from the setter or from
 * OnHandleCreated, so the hint is applied again whenever the handle is recreated.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Galvira.Win32
{

internal class TextBoxHelper : TextBox
{

  private string m_sHintText;

  public string HintText
  {
    get
    {
      return m_sHintText;
    }

    set
    {
      if (value != m_sHintText)
      {
        m_sHintText = value;
        _UpdateHintText();
      }
    }
  }

  protected override void OnHandleCreated(EventArgs e)
  {
    base.OnHandleCreated(e);
    if (!String.IsNullOrEmpty(m_sHintText))
    {
      _UpdateHintText();
    }
  }

  private void _UpdateHintText()
  {
    if (this.IsHandleCreated)
    {
      // A wParam of 1 asks the control to keep the hint visible even while it has focus.
      NativeMethods.SendMessage(Handle, NativeMethods.EM_SETCUEBANNER, new IntPtr(1), m_sHintText);
    }
  }

  ///
  /// NativeMethods.
  ///

  private static class NativeMethods
  {
    private const uint ECM_FIRST                                        = 0x1500;

    internal const uint EM_SETCUEBANNER                                 = ECM_FIRST + 1;

    [DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = false, CharSet = CharSet.Unicode)]
    public static extern IntPtr SendMessage(
        IntPtr hWnd,
        uint Msg,
        IntPtr wParam,
        string lParam);
  }

}

}
