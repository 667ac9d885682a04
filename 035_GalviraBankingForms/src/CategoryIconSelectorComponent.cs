using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Picker that selects one CategoryIcon out of Icons. The selected icon's name serves as the
  /// component's Text.
  /// </summary>
  public abstract class CategoryIconSelectorComponent : FormComponentImpl
  {
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYICONSELECTORCOMPONENT CONSTRUCTION


    /// <summary>Constructs an empty instance.</summary>
    protected CategoryIconSelectorComponent(FormPanelImpl aPanel)
      : base(aPanel)
    {
    }


    #endregion

    
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYICONSELECTORCOMPONENT PROPERTIES


    public override string Text {
      get {
        // With no selection, Text is null.
        return m_aSelectedIcon == null ? null : m_aSelectedIcon.IconName;
      }
      set {
        CategoryIcon aIcon = null;
        if (value != null) {
          // Picks the first icon whose name matches exactly. A null or unmatched name clears the
          // selection instead of keeping the old one.
          foreach (var aCategoryIcon in Icons) {
            if (aCategoryIcon.IconName == value) {
              aIcon = aCategoryIcon;
              break;
            }
          }
        }
        // SelectedIcon raises its events only when the icon actually changes.
        SelectedIcon = aIcon;
      }
    }


    CategoryIcon[] m_vIcons;

    /// <summary>
    /// The category icon chosen by the user.
    /// </summary>
    public CategoryIcon SelectedIcon {
      get { return m_aSelectedIcon; }
      set {
        if (value != m_aSelectedIcon) {
          m_aSelectedIcon = value;
          OnSelectedIconChanged(EventArgs.Empty);
          // The form is notified after SelectedIconChanged handlers have run.
          Form.FormComponentValueChanged(this);
        }
      }
    }


    CategoryIcon m_aSelectedIcon;

    /// <summary>
    /// The list of category icons that may be chosen.
    /// </summary>
    public CategoryIcon[] Icons {
      // Callers never see null. An unset list reads as empty, so the Text setter can iterate it
      // safely.
      get { return m_vIcons ?? new CategoryIcon[0]; }
      set {
        if (value != m_vIcons) {
          m_vIcons = value;
          OnIconsChanged(EventArgs.Empty);
          // A new icon list can change validity, so the form revalidates. The current selection is
          // kept even if it is missing from the new list.
          Form.FormRevalidateComponents();
        }
      }
    }
    

    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYICONSELECTORCOMPONENT METHODS


    /// <summary>
    /// Executed after the <see cref="Icons"/> property has changed.
    /// Raises the <see cref="IconsChanged"/> event.
    /// </summary>
    protected virtual void OnIconsChanged(EventArgs e)
    {
      if (IconsChanged != null)
        IconsChanged(this, e);
    }


    /// <summary>
    /// Executed after the <see cref="SelectedIcon"/> property has changed.
    /// Raises the <see cref="SelectedIconChanged"/> event.
    /// </summary>
    protected virtual void OnSelectedIconChanged(EventArgs e)
    {
      if (SelectedIconChanged != null)
        SelectedIconChanged(this, e);
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYICONSELECTORCOMPONENT EVENTS


    /// <summary>Invoked when the <see cref="Icons"/> property has changed.</summary>
    public event EventHandler IconsChanged;


    /// <summary>Invoked when the <see cref="SelectedIcon"/> property has changed.</summary>
    public event EventHandler SelectedIconChanged;


    #endregion    
  }
}
