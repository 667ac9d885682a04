namespace Galvira.FinModel {
  public static class ViewHelper {

    /// <summary>
    /// Gets a value indicating whether a View provides account related data.
    /// </summary>
    public static bool IsAcctView(ViewID nViewID) {
      // ViewID is used as bit flags; any overlap with AllAcctViews counts, so a combined value is
      // an account view if any of its bits is one.
      return (nViewID & ViewID.AllAcctViews) != 0;
    }
  }
}
