using System;
using System.Windows.Forms;

namespace Galvira.Win32
{

public static class DragDropHelper
{

  /// <summary>
  /// Each call adds another set of handlers, so install only once per control. A drop replaces the
  /// control's whole Text.
  /// </summary>
  public static void Install(Control aControl)
  {
    if (aControl == null) throw new ArgumentNullException();

    aControl.AllowDrop = true;
    aControl.DragEnter += new DragEventHandler(Control_DragEnter);
    aControl.DragOver += new DragEventHandler(Control_DragOver);
    aControl.DragDrop += new DragEventHandler(Control_DragDrop);
  }

  private static void Control_DragEnter(
      object              sender, 
      DragEventArgs       e)
  {
    _UpdateDrag(e);
  }

  private static void Control_DragOver(
      object              sender, 
      DragEventArgs       e)
  {
    _UpdateDrag(e);
  }

  private static void Control_DragDrop(
      object              sender, 
      DragEventArgs       e)
  {
    // The drop is checked again here, so holding a modifier key on release cancels it.
    string sData = _UpdateDrag(e);
    if (sData != null)
    {
      // Set the text of the control when the drop happens.
      ((Control)sender).Text = sData;
    }
  }

  private static string _UpdateDrag(
      DragEventArgs       e)
  {
    string sData = null;

    // Only allow Copy effect for text, with no key or button held other
    // than the left mouse button.
    if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy &&
        (e.KeyState & ~1) == 0 &&
        e.Data.GetDataPresent(DataFormats.Text))
    {
      sData = (string)e.Data.GetData(DataFormats.Text);
    }

    // Windows Forms raises DragDrop only if the last DragEnter or DragOver set an effect other
    // than None.
    e.Effect = (sData == null ? DragDropEffects.None : DragDropEffects.Copy);

    return sData;
  }

}

}
