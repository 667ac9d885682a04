/*
 * A notification that a ModelNotifications parent holds and shows to the user. It pairs an action,
 * either running a command or navigating to a view, with display fields. Each setter that really
 * changes a display field calls the parent's SetChanged so the owner can react. The collapsed
 * state is saved in LocalSettings under a key built from the ID. Update merges a freshly built
 * notification into an existing one, and CompareTo sorts by severity and then by ID.
 */
using System;

using Galvira.World;
using Galvira.AppBase;


namespace Galvira.FinModel {

  public class ModelNotification : IComparable<ModelNotification>, IComparable {

    public ModelNotification(string sID, string sCommandID, object aCommandContext, 
                string sIconName, ModelNotificationSeverity nSeverity, 
                string sSubject, string sBodyText, bool fDismissable, bool fCollapsible) {
      m_sID = sID;
      m_nAction = ModelNotificationAction.ExecuteCommand;
      m_sCommandID = sCommandID;
      m_aActionContext = aCommandContext;
      m_sIconName = sIconName;
      m_nSeverity = nSeverity;
      m_sSubject = sSubject;
      m_sBodyText = sBodyText;
      m_nDecValue = 0;
      m_fDismissable = fDismissable;
      // Collapsing needs a non-empty ID because the saved state is keyed by ID, and a null or
      // empty ID would make such items share one key.
      m_fCollapsible = (fCollapsible && !(string.IsNullOrEmpty(m_sID)));
      if (m_fCollapsible) {
        // Restores the flag that the IsCollapsed setter last saved for this ID.
        m_fIsCollapsed = LocalSettings.Settings.GetBoolValue("ModelNotification_IsCollapsed_" + m_sID);
      }
    }

    /// <summary>
    /// Unlike the command constructor, this one never sets m_sCommandID, so CommandID stays null.
    /// </summary>
    public ModelNotification(string sID, ModelNotificationAction nAction, object aActionContext, 
                string sIconName, ModelNotificationSeverity nSeverity, 
                string sSubject, string sBodyText, bool fDismissable, bool fCollapsible) {
      m_sID = sID;
      m_nAction = nAction;
      m_aActionContext = aActionContext;
      m_sIconName = sIconName;
      m_nSeverity = nSeverity;
      m_sSubject = sSubject;
      m_sBodyText = sBodyText;
      m_nDecValue = 0;
      m_fDismissable = fDismissable;
      m_fCollapsible = (fCollapsible && !(string.IsNullOrEmpty(m_sID)));
      if (m_fCollapsible) {
        m_fIsCollapsed = LocalSettings.Settings.GetBoolValue("ModelNotification_IsCollapsed_" + m_sID);
      }
    }

    /// <summary>
    /// View notifications take their icon name from the view and are never dismissable. They start
    /// collapsed without reading LocalSettings, so any saved state for this ID is ignored at
    /// creation.
    /// </summary>
    public ModelNotification(string sID, ViewID nViewID, 
                ModelNotificationSeverity nSeverity, 
                string sSubject, string sBodyText, decimal nDecValue = 0) {
      m_sID = sID;
      m_nAction = ModelNotificationAction.NavigateToView;
      m_aActionContext = nViewID;
      m_sIconName = ViewName.GetViewName(nViewID);
      m_nSeverity = nSeverity;
      m_sSubject = sSubject;
      m_sBodyText = sBodyText;
      m_nDecValue = nDecValue;
      m_fDismissable = false;
      m_fCollapsible = true;
      m_fIsCollapsed = true;
    }

    public string ID => m_sID;

    public ModelNotificationAction Action {
      get => m_nAction;
      set { m_nAction = value; }
    }

    public string CommandID => m_sCommandID;

    public object ActionContext {
      get => m_aActionContext;
      set { m_aActionContext = value; }
    }

    public string IconName {
      get => m_sIconName;
      set {
        if (value != m_sIconName) {
          m_sIconName = value;
          _Changed();
        }
      }
    }

    public ModelNotificationSeverity Severity {
      get => m_nSeverity;
      set {
        if (value != m_nSeverity) {
          m_nSeverity = value;
          _Changed();
        }
      }
    }

    public string Subject {
      get => m_sSubject;
      set {
        if (value != m_sSubject) {
          m_sSubject = value;
          _Changed();
        }
      }
    }

    public string BodyText {
      get => m_sBodyText;
      set {
        if (value != m_sBodyText) {
          m_sBodyText = value;
          _Changed();
        }
      }
    }

    public decimal DecValue {
      get => m_nDecValue;
      set {
        if (value != m_nDecValue) {
          m_nDecValue = value;
          _Changed();
        }
      }
    }

    public string AmountText {
      get {
        // Zero means no amount, so DecValue 0 gives null rather than a formatted zero, while 12.5
        // gives text in the default currency.
        if (m_nDecValue != 0) {
          return ModelAmount.FormatCurrency(m_nDecValue, WorldInfo.DefaultCurrencyCode);
        }
        return null;
      }
    }

    public bool Dismissable {
      get => m_fDismissable;
      set {
        if (value != m_fDismissable) {
          m_fDismissable = value;
          _Changed();
        }
      }
    }

    public bool IsCollapsible {
      get => m_fCollapsible;
      set {
        if (value != m_fCollapsible) {
          m_fCollapsible = value;
          _Changed();
        }
      }
    }

    public bool IsCollapsed {
      // An item whose collapsibility is turned off reads as expanded, even when its stored flag is
      // true.
      get => ((m_fCollapsible) && (m_fIsCollapsed));
      set {
        // Compares with the raw flag, not the getter, so setting true on a non-collapsible item
        // still saves true and raises a change.
        if (value != m_fIsCollapsed) {
          m_fIsCollapsed = value;
          LocalSettings.Settings.SetBoolValue("ModelNotification_IsCollapsed_" + m_sID, m_fIsCollapsed);
          _Changed();
        }
      }
    }

    /// <summary>
    /// Copies the display fields from aNewNotification but keeps ID, action, command ID and the
    /// collapse flags. The action context is always replaced without counting as a change. The
    /// parent is signalled at most once, and the result tells whether any compared field differed.
    /// </summary>
    public bool Update(ModelNotification aNewNotification) {
      bool fChanged = false;
      if (m_sIconName != aNewNotification.m_sIconName) {
        m_sIconName = aNewNotification.m_sIconName;
        fChanged = true;
      }
      if (m_nSeverity != aNewNotification.m_nSeverity) {
        m_nSeverity = aNewNotification.m_nSeverity;
        fChanged = true;
      }
      if (m_sSubject != aNewNotification.m_sSubject) {
        m_sSubject = aNewNotification.m_sSubject;
        fChanged = true;
      }
      if (m_sBodyText != aNewNotification.m_sBodyText) {
        m_sBodyText = aNewNotification.m_sBodyText;
        fChanged = true;
      }
      if (m_nDecValue != aNewNotification.m_nDecValue) {
        m_nDecValue = aNewNotification.m_nDecValue;
        fChanged = true;
      }
      if (m_fDismissable != aNewNotification.m_fDismissable) {
        m_fDismissable = aNewNotification.m_fDismissable;
        fChanged = true;
      }
      m_aActionContext = aNewNotification.ActionContext;
      if (fChanged) {
        _Changed();
      }
      return fChanged;
    }

    public void Activate() {
      OnActivated();
    }

    /// <summary>
    /// Only a dismissable item that has a parent is removed, but OnDismissed runs either way, so
    /// subclasses see every dismiss request.
    /// </summary>
    public void Dismiss() {
      if ((m_fDismissable) && (m_aParent != null)) {
        m_aParent.Remove(this);
      }
      OnDismissed();
    }

    protected virtual void OnActivated() {
    }

    protected virtual void OnDismissed() {
    }

    /// <summary>
    /// This link is what lets _Changed and Dismiss reach the collection; while it is null both skip
    /// the parent.
    /// </summary>
    internal void SetParent(ModelNotifications aParent) {
      m_aParent = aParent;
    }

    public int CompareTo(ModelNotification aOther) {
      if (aOther == null) return 1;
      // The reversed subtraction puts larger severity values first: this 2 and other 1 gives -1,
      // so this sorts ahead. Ties fall back to ID only when both IDs are non-empty, otherwise they
      // stay 0.
      int nResult = ((int)(aOther.m_nSeverity) - (int)(m_nSeverity));
      if ((nResult == 0) && (!string.IsNullOrEmpty(m_sID)) && (!string.IsNullOrEmpty(aOther.m_sID))) {
        nResult = m_sID.CompareTo(aOther.m_sID);
      }
      return nResult;
    }

    public int CompareTo(Object aOther) {
      // A non-notification argument throws InvalidCastException, while null passes the cast and
      // yields 1.
      return CompareTo((ModelNotification)aOther);
    }

    private void _Changed() {
      if (m_aParent != null) {
        m_aParent.SetChanged();
      }
    }

    private ModelNotifications m_aParent;
    private string m_sID;
    private ModelNotificationAction m_nAction;
    private string m_sCommandID;
    private object m_aActionContext;
    private ModelNotificationSeverity m_nSeverity;
    private string m_sIconName;
    private string m_sSubject;
    private string m_sBodyText;
    private decimal m_nDecValue;
    private bool m_fDismissable;
    private bool m_fCollapsible;
    private bool m_fIsCollapsed;

  }

}
