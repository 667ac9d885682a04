using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Event arguments for <see cref="CategoryComponent.CategorySelected"/> events.
  /// </summary>
  public class CategoryEventArgs : EventArgs
  {
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYEVENTARGS CONSTRUCTION


    Category m_aCategory;

    /// <summary>Constructs a new instance.</summary>
    public CategoryEventArgs(Category aCategory)
    {
      m_aCategory = aCategory;
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYEVENTARGS PROPERTIES


    /// <summary>
    /// The <see cref="Category"/> that has been selected
    /// from the category picker.
    /// </summary>
    public Category Category { get { return m_aCategory; } }


    #endregion
  }




  /// <summary>
  /// Text component holding a category's full name. It keeps CategoryIconName matched to that name
  /// through the Categories list.
  /// </summary>
  public abstract class CategoryComponent : FormTextBaseComponent
  {
    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYCOMPONENT CONSTRUCTION


    /// <summary>Constructs an empty instance.</summary>
    protected CategoryComponent(FormPanelImpl aParentFormPanel)
      : base(aParentFormPanel)
    {
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYCOMPONENT PROPERTIES


    CategoryList m_vCategories;

    /// <summary>
    /// The list of <see cref="Category"/>s that are displayed
    /// if the user requests a category selection dialog.
    /// You are responsible for updating this list on displayed/hidden events.
    /// </summary>
    public CategoryList Categories {
      get { return m_vCategories; }
      set {
        if (value != m_vCategories) {
          m_vCategories = value;
          OnCategoriesChanged(EventArgs.Empty);
          // The icon is recomputed because a name may resolve differently against the new list.
          _UpdateIcon();
        }
      }
    }


    string m_sCategoryIconName;

    /// <summary>
    /// The name of the category icon
    /// corresponding to the <see cref="Text"/> content, if any.
    /// </summary>
    public string CategoryIconName {
      get { return m_sCategoryIconName; }
      set {
        if (value != m_sCategoryIconName) {
          m_sCategoryIconName = value;
          OnCategoryIconNameChanged(EventArgs.Empty);
        }
      }
    }


    bool m_fEditable = true;

    /// <summary>
    /// Whether the user is allowed to edit the text manually.
    /// </summary>
    public bool Editable {
      get { return m_fEditable; }
      set {
        if (value != m_fEditable) {
          m_fEditable = value;
          OnEditableChanged(EventArgs.Empty);
        }
      }
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYCOMPONENT METHODS


    /// <summary>
    /// Call this method from the <see cref="FormToolbarComponent"/>
    /// that was configured for the picker tool.
    /// </summary>
    public void ToolPickCategory(FormToolbarComponent aToolbarComponent)
    {
      // Delegates to the platform-specific picker.
      OnToolPickCategory(aToolbarComponent);
    }


    protected abstract void OnToolPickCategory(FormToolbarComponent aToolbarComponent);


    /// <summary>
    /// Finds the given category name among the
    /// <see cref="Categories"/> list. Returns NULL if not found.
    /// </summary>
    protected Category FindCategory(string sFullName)
    {
      // Returns null when no list is set.
      return m_vCategories?.FindCategoryObject(sFullName);
    }


    /// <summary>
    /// Selects a category by the given value,
    /// and update the text.
    /// </summary>
    protected void SelectCategory(Category aCategory)
    {
      // A null category clears the text without raising CategorySelected. A non-null category sets
      // its FullName first, so handlers see the updated text.
      Text = (aCategory != null) ? aCategory.FullName : null;
      if (aCategory != null) {
        OnCategorySelected(new CategoryEventArgs(aCategory));
      }
    }


    /// <summary>
    /// Performs automatic processing of FormComponent values.
    /// </summary>
    protected override void OnTextChanged(EventArgs e)
    {
      // The icon is updated before the base raises TextChanged, so handlers already see the
      // matching CategoryIconName.
      _UpdateIcon();
      base.OnTextChanged(e);
    }


    /// <summary>
    /// Invokes the <see cref="CategorySelected"/> event.
    /// </summary>
    protected virtual void OnCategorySelected(CategoryEventArgs e)
    {
      if (CategorySelected != null)
        CategorySelected(this, e);
    }


    /// <summary>
    /// Invokes the <see cref="CategoriesChanged"/> event. 
    /// </summary>
    protected virtual void OnCategoriesChanged(EventArgs e)
    {
      if (CategoriesChanged != null)
        CategoriesChanged(this, e);
    }


    /// <summary>
    /// Invokes the <see cref="CategoryIconNameChanged"/> event.
    /// </summary>
    protected virtual void OnCategoryIconNameChanged(EventArgs e)
    {
      if (CategoryIconNameChanged != null)
        CategoryIconNameChanged(this, e);
    }


    /// <summary>
    /// Invokes the <see cref="EditableChanged"/> event.
    /// </summary>
    protected virtual void OnEditableChanged(EventArgs e)
    {
      if (EditableChanged != null)
        EditableChanged(this, e);
    }


    void _UpdateIcon()
    {
      // There are three outcomes. A known category gives its effective icon name. Unknown non-null
      // text gives "default". Null from Model.Trim gives no icon.
      string sText = Model.Trim(Text);
      Category aCategory = FindCategory(sText);
      if (aCategory != null) {
        CategoryIconName = aCategory.EffectiveIconName;
      } else if (sText != null) {
        CategoryIconName = "default";
      } else {
        CategoryIconName = null;
      }
    }


    #endregion


    ////////////////////////////////////////////////////////////////////////////////
    //
    #region CATEGORYCOMPONENT EVENTS


    /// <summary>
    /// Invoked when a category is selected from the category picker dialog.
    /// </summary>
    public event EventHandler<CategoryEventArgs> CategorySelected;


    /// <summary>Invoked when the <see cref="Categories"/> list has changed.</summary>
    public event EventHandler CategoriesChanged;


    /// <summary>The value of the <see cref="CategoryIconName"/> property has changed.</summary>
    public event EventHandler CategoryIconNameChanged;


    /// <summary>Invoked when the <see cref="Editable"/> property has changed.</summary>
    public event EventHandler EditableChanged;


    #endregion
  }
}
