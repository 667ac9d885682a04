/*
 * Wraps an account group or a single account as a bindable list row, copying its display text and
 * flags into fields when the row is built. Setters store through _SetProperty, which raises
 * PropertyChanged for the view. The four flag setters raise the name of the matching icon property
 * instead of their own, so a bound view re-reads the icon, which is worked out from the flag on
 * each read. ToString joins the name with four localized texts for the flag states.
 */
using System.ComponentModel;
using System.Windows.Media;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
  public class AcctChoiceListRow : INotifyPropertyChanged
  {

    private AcctChoice m_aChoice;
    private string m_sAcctIconName;
    private string m_sAcctName;
    private string m_sHolderName;
    private string m_sAcctInfo;
    private bool m_fIsHidden;
    private bool m_fExcludeFromTotals;
    private bool m_fExcludeFromCategoryTotals;
    private bool m_fNoRefresh;
    private bool m_fIsDeleted;
    private int m_nGroupOID;
    private bool m_fIsGroupHeader;
    private bool m_fIsSelected;
    private bool m_fShowIcon;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Stores and raises the event on every call, even when the value is unchanged; property
    /// defaults to the calling member's name, so the AcctName setter raises "AcctName".
    /// </summary>
    private void _SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
    {
      storage = value;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }


    public AcctChoiceListRow()
    {
    }

    /// <summary>
    /// Builds a group header row: hidden when the group is anonymous, icon shown per the group's
    /// setting. Icon name, holder and NoRefresh stay at their defaults (null, null, false).
    /// </summary>
    public AcctChoiceListRow(AcctGroup aGroup)
    {
      m_aChoice = aGroup;
      m_fExcludeFromTotals = aGroup.ExcludeFromTotals;
      m_fExcludeFromCategoryTotals = false;
      m_fIsDeleted = false;
      m_fIsGroupHeader = true;
      m_fIsHidden = aGroup.AnonymousGroup;
      m_fIsSelected = false;
      m_fShowIcon = aGroup.ShowFirstAcctIcon;
      m_nGroupOID = aGroup.OID;
      m_sAcctInfo = aGroup.Description;
      m_sAcctName = aGroup.ListPrimaryText;
    }


    /// <summary>
    /// Builds an account row: ShowIcon stays false, and the group OID links the row to its group's
    /// header row.
    /// </summary>
    public AcctChoiceListRow(Acct aAcct)
    {
      m_aChoice = aAcct;
      m_sAcctIconName = aAcct.AcctIconName;
      m_fExcludeFromTotals = aAcct.ExcludeFromTotals;
      m_fExcludeFromCategoryTotals = aAcct.Flags.HasFlag(AcctFlags.ExcludeFromCategoryTotals);
      m_fIsDeleted = false;
      m_fIsGroupHeader = false;
      m_fIsHidden = aAcct.IsHidden;
      m_fIsSelected = false;
      // True when the ExcludeFromGeneralSendRecv bit is set in Flags, since the masked value is
      // then nonzero.
      m_fNoRefresh = ((aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) != 0);
      m_nGroupOID = aAcct.GroupOID;
      m_sAcctInfo = aAcct.AcctInfoDisplayString;
      m_sAcctName = aAcct.AcctName;
      m_sHolderName = aAcct.AcctHolderName;
    }

    /// <summary>
    /// Reads the theme singleton on each access, so icons pick up the theme current at the time
    /// they are read.
    /// </summary>
    private static Color _TextSecondaryColor
    {
      get => ((AppThemeImplBase<Color>)AppThemeImplBase<Color>.Singleton).ShinyColorTextSecondary;
    }

    public string AcctIconName {
      get => m_sAcctIconName;
    }

    public string AcctName {
      get => m_sAcctName;
      set => _SetProperty(ref m_sAcctName, value);
    }


    public string AcctHolder {
      get => m_sHolderName;
    }

    public string AcctInfo
    {
      get => m_sAcctInfo;
      set => _SetProperty(ref m_sAcctInfo, value);
    }


    public bool IsHidden {
      get => m_fIsHidden;
      // Notifies only IsHiddenIconSource, not IsHidden, so bindings on the icon refresh while the
      // flag itself raises no change of its own name.
      set => _SetProperty(ref m_fIsHidden, value, nameof(IsHiddenIconSource) );
    }

    public ImageSource IsHiddenIconSource {
      // Fetches a new 18-unit icon in the secondary text color on each read; a true flag selects
      // the "Off" variant.
      get => FormImageSources.Singleton.GetIconSource(m_fIsHidden ? "ToolVisibilityOff" : "ToolVisibilityOn", 18, _TextSecondaryColor);
    }


    public bool ExcludeFromTotals {
      get => m_fExcludeFromTotals;
      // Same pattern as IsHidden: the change is announced under the icon property's name.
      set => _SetProperty(ref m_fExcludeFromTotals, value, nameof(ExcludeFromTotalsIconSource));
    }

    public ImageSource ExcludeFromTotalsIconSource {
      get => FormImageSources.Singleton.GetIconSource(m_fExcludeFromTotals ? "ToolBalanceOff" : "ToolBalanceOn", 18, _TextSecondaryColor);
    }
 

    public bool ExcludeFromCategoryTotals {
      get => m_fExcludeFromCategoryTotals;
      set => _SetProperty(ref m_fExcludeFromCategoryTotals, value, nameof(ExcludeFromCategoryTotalsIconSource));
    }

    public ImageSource ExcludeFromCategoryTotalsIconSource {
      get => FormImageSources.Singleton.GetIconSource(m_fExcludeFromCategoryTotals ? "ToolTotalsOff" : "ToolTotalsOn", 18, _TextSecondaryColor);
    }

    
    public bool NoRefresh {
      get => m_fNoRefresh;
      set => _SetProperty(ref m_fNoRefresh, value, nameof(NoRefreshIconSource));
    }

    public ImageSource NoRefreshIconSource
    {
      get => FormImageSources.Singleton.GetIconSource(m_fNoRefresh ? "ToolRundrufOff" : "ToolRundrufOn", 18, _TextSecondaryColor);
    }

    public AcctChoice Choice
    {
      get => m_aChoice;
      set => _SetProperty(ref m_aChoice, value);
    }

    public bool IsDeleted
    {
      get => m_fIsDeleted;
      set => _SetProperty(ref m_fIsDeleted, value);
    }

    public int GroupOID
    {
      get => m_nGroupOID;
      set => _SetProperty(ref m_nGroupOID, value);
    }

    public bool IsGroupHeader
    {
      get => m_fIsGroupHeader;
      set => _SetProperty(ref m_fIsGroupHeader, value);
    }

    public bool IsSelected
    {
      get => m_fIsSelected;
      set => _SetProperty(ref m_fIsSelected, value);
    }

    public bool ShowIcon
    {
      get => m_fShowIcon;
      set => _SetProperty(ref m_fShowIcon, value);
    }


    public override string ToString()
    {
      // Gives, for a row named "Savings", the name, a colon, then four comma-separated texts, each
      // chosen by its flag, in the order hidden, balance, totals, sync.
      return AcctName + ": " + (IsHidden ? Txt.Get("AcctsListEditWindow_HideButtonToolTip") : Txt.Get("AcctsListEditWindow_ShowButtonToolTip") ) + ", "
                         + (ExcludeFromTotals ? Txt.Get("AcctsListEditWindow_NoBalanceButtonToolTip") : Txt.Get("AcctsListEditWindow_AddBalanceButtonToolTip") ) + ", "
                         + (ExcludeFromCategoryTotals ? Txt.Get("AcctsListEditWindow_NoTotalsButtonToolTip") : Txt.Get("AcctsListEditWindow_TotalsButtonToolTip") ) + ", "
                         + (NoRefresh ? Txt.Get("AcctsListEditWindow_NoSyncButtonToolTip") : Txt.Get("AcctsListEditWindow_SyncButtonToolTip") );
    }

  }
}
