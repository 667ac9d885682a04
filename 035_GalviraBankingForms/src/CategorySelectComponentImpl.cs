using System;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
#if __MACOS__
using AppKit;
#endif

namespace Galvira.BankingForms
{
/// <summary>
/// Base for a form component that selects one or more categories from a list; selection changes
/// update the form, raise events and recompute the icon name.
/// </summary>
public abstract class CategorySelectorComponent : FormComponentImpl
{
	private CategoryList m_vAvailableCategories;
	private Category[] m_vSelectedCategories;
	private string m_sCategoryIconName;
	private bool m_fMultiSelect;
	private string m_sNullChoiceText;

	protected CategorySelectorComponent(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
	{
	}

	/// <summary>
	/// Empty or null selection shows the null-choice text, one category its full name, several a
	/// fixed "multiple" text.
	/// </summary>
	public sealed override string Text
	{
		get
		{
			if (m_vSelectedCategories == null || m_vSelectedCategories.Length == 0)
			{
				return NullChoiceText;
			}
			else if (m_vSelectedCategories.Length == 1)
			{
				return m_vSelectedCategories[0].FullName;
			}
			else
			{
				return Txt.Get("CategorySelectorComponent_MultipleCategories");
			}
		}
		set { } // Setter does nothing, because this property is calculated from SelectedCategories
	}
	
	public string CategoryIconName
	{
		get { return m_sCategoryIconName; }
	}
	
	public CategoryList Categories
	{
		set
		{
			// Changing the category list clears the selection first, since old selections may not
			// belong to the new list.
			if (value != m_vAvailableCategories)
			{
				SelectedCategories = null;
				m_vAvailableCategories = value;
				OnCategoriesChanged(EventArgs.Empty);
			}
		}
		get { return m_vAvailableCategories; }
	}
	
	public bool MultiSelect
	{
		set
		{
			if (value != m_fMultiSelect)
			{
				// Switching to single selection drops a selection of several categories; a single
				// one is kept.
				if (!value)
				{
					// Clear the selection if it holds more than one category
					if (m_vSelectedCategories != null && m_vSelectedCategories.Length > 1)
					{
						SelectedCategories = null;
					}
				}
				
				m_fMultiSelect = value;
				OnMultiSelectChanged(EventArgs.Empty);
			}
		}
		get { return m_fMultiSelect; }
	}
	
	public string NullChoiceText
	{
		get
		{
			// An empty string counts as unset and falls back to the standard text.
			if (String.IsNullOrEmpty(m_sNullChoiceText))
			{
				return Txt.Get("CategorySelectorComponent_NullText");
			}
			else
			{
				return m_sNullChoiceText;
			}
		}
		set
		{
			if (value != m_sNullChoiceText)
			{
				m_sNullChoiceText = value;
				OnNullChoiceTextChanged(EventArgs.Empty);
			}
		}
	}
	
	public Category[] SelectedCategories
	{
		set
		{
			// Reference comparison only: assigning a new array with the same contents still raises
			// all change notifications.
			if (value != m_vSelectedCategories)
			{
				// Note: A 'compare' would really be better than a simple equality check here,
				// because e.g. for the multi-select comparison, we don't care about the order of categories.
				// But a simple equality check should be better performance-wise.
				m_vSelectedCategories = value;
				// The form is notified before the component's own event and the icon update, so
				// form validation sees the new value first.
				Form.FormComponentValueChanged(this);
				
				OnSelectedCategoriesChanged(EventArgs.Empty);
				
				_UpdateIconName();
			}
		}
		get { return m_vSelectedCategories; }
	}
	
	/// <summary>
	/// Uses the categories' equality via Array.IndexOf; null selection contains nothing.
	/// </summary>
	public bool IsSelectedCategory(Category aCat)
	{
		if (m_vSelectedCategories == null)
		{
			return false;
		}

		return (Array.IndexOf(m_vSelectedCategories, aCat) >= 0);
	}
	
	public void ToolPickCategory(FormToolbarComponent aToolbarComponent)
	{
		OnToolPickCategory(aToolbarComponent);
	}
	
	public event EventHandler CategoriesChanged;
	public event EventHandler SelectedCategoriesChanged;
	public event EventHandler CategoryIconNameChanged;
	public event EventHandler MultiSelectChanged;
	public event EventHandler NullChoiceTextChanged;

	protected abstract void OnToolPickCategory(FormToolbarComponent aToolbarComponent);
	
	protected virtual void OnCategoriesChanged(EventArgs e)
	{
		if (CategoriesChanged != null)
		{
			CategoriesChanged(this, e);
		}
	}
	
	protected virtual void OnSelectedCategoriesChanged(EventArgs e)
	{
		if (SelectedCategoriesChanged != null)
		{
			SelectedCategoriesChanged(this, e);
		}
	}
	
	protected virtual void OnCategoryIconNameChanged(EventArgs e)
	{
		if (CategoryIconNameChanged != null)
		{
			CategoryIconNameChanged(this, e);
		}
	}
	
	protected virtual void OnMultiSelectChanged(EventArgs e)
	{
		if (MultiSelectChanged != null)
		{
			MultiSelectChanged(this, e);
		}
	}
	
	protected virtual void OnNullChoiceTextChanged(EventArgs e)
	{
		if (NullChoiceTextChanged != null)
		{
			NullChoiceTextChanged(this, e);
		}
	}
	
	private void _UpdateIconName()
	{
		string sIconName = CategoryIcon.DetermineIconName(m_vSelectedCategories);
		if (sIconName != m_sCategoryIconName)
		{
			m_sCategoryIconName = sIconName;
			OnCategoryIconNameChanged(EventArgs.Empty);
		}
	}
}//class

#if __MACOS__
/// <summary>
/// AppKit version: a button showing the selection text and category icon, which opens a category
/// tree popover on click.
/// </summary>
public class CategorySelectComponentImpl : CategorySelectorComponent
{
	private NSButton m_aButton;
	
	public CategorySelectComponentImpl(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
	{
		m_aButton = new NSButton();
		m_aButton.WantsLayer = true;
		m_aButton.Cell = new Forms.Elements.ButtonBasicCell();
		SetComponentView(m_aButton);

		m_aButton.Activated += AccessoryButton_Clicked;
	}
	
	protected override void Dispose(bool fDisposing)
	{
		if (m_aButton != null)
		{
			m_aButton.Activated -= AccessoryButton_Clicked;
		}
		
		base.Dispose(fDisposing);
	}
	
	public override NSView GetKeyView()
	{
		return m_aButton;
	}

	public override void SetNextKeyView(NSView aView)
	{
		m_aButton.NextKeyView = aView;
	}
	
	/// <summary>
	/// Fixed height in points for layout.
	/// </summary>
	public override nfloat GetComponentHeight()
	{
		return 28;
	}

	protected override void OnSelectedCategoriesChanged(EventArgs e)
	{
		// Text can be null when a null-choice text resolves to null, so the title gets an empty
		// string instead.
		m_aButton.Title = Text ?? String.Empty;
		base.OnSelectedCategoriesChanged(e);
	}
	
	protected override void OnEnabledChanged(EventArgs e)
	{
		m_aButton.Enabled = EffectiveEnabled;
		base.OnEnabledChanged(e);
	}
	
	private void AccessoryButton_Clicked(object sender, EventArgs e)
	{
		if (MultiSelect)
		{
			CategoryTreeViewController aCategoryTreeViewController = CategoryTreeViewController.CreateMultiSelection(
				null, SelectedCategories, Categories);
			// Each change in the multi-select tree replaces the selection with the tree's full
			// chosen set.
			aCategoryTreeViewController.CategoryTable.ChoosenChanged += (a,o) => SelectedCategories
				= aCategoryTreeViewController.CategoryTable.ChoosenCategories;
			aCategoryTreeViewController.ShowPopover(m_aButton);
		}
				
		else
		{
			Category aSelectedCategory = null;
			// The tree preselects a category only when exactly one is selected.
			if (SelectedCategories != null && SelectedCategories.Length == 1)
			{
				aSelectedCategory = SelectedCategories[0];
			}
			CategoryTreeViewController aCategoryTreeViewController = CategoryTreeViewController.CreateSingleSelection(
				aSelectedCategory, Categories);
			// Single selection wraps the picked category into a one-element array.
			aCategoryTreeViewController.CategoryTable.Selected += (a,x) => SelectedCategories
				= new Category[]{aCategoryTreeViewController.CategoryTable.SelectedCategory};
			aCategoryTreeViewController.ShowPopover(m_aButton);
		}
	}
	
	protected override void OnCategoryIconNameChanged(EventArgs e)
	{
		base.OnCategoryIconNameChanged(e);
		
		_SetImage();
	}
	
	private void _SetImage()
	{
		// Note: The image gets resized automatically; no need to take care of it explicitly.
		
		// The category icon should always reflect the theme's text color.
		NSImage aImage = FinModelImages.GetCategory18px(FormIconsSourceCollection.Singleton, CategoryIconName, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
		m_aButton.Image = aImage;
	}
	
	/// <summary>
	/// Toolbar picking is not supported by this component.
	/// </summary>
	protected override void OnToolPickCategory(FormToolbarComponent aToolbarComponent)
	{
		throw new NotSupportedException();
	}
}//class
#endif
}//namespace
