/*
 * Shows the model's category tree and lets the user edit, delete, create and reset categories from
 * a context menu, keys, double click and the toolbar. Edit and create open the payments category
 * form, while delete and reset act on the model's Categories collection. While active, the view
 * listens to CategoriesView.Changed and rebuilds the tree through RefreshView, keeping the current
 * selection. Pseudo categories can be deleted but not edited, and deleting the All pseudo category
 * clears the whole collection.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinModel;
using Galvira.Telvolix;

namespace Galvira.Banking
{
	#region ViewCategories

	internal class ViewCategories : ViewBase
	{
		internal ViewCategories(MainForm aMainForm)
			: base(aMainForm, ViewID.Categories, false)
		{
			// The CategoriesView supplies change notifications and the print report, and this view
			// disposes it. m_vCategories is the model's own collection and is not disposed here.
			m_aCategoriesView = new CategoriesView(aMainForm.Model);
			m_vCategories = aMainForm.Model.Categories;
		}

		protected override void Dispose(Boolean fDisposing)
		{
			if (fDisposing)
			{
				if (m_aCategoriesView != null)
				{
					m_aCategoriesView.Dispose();
					m_aCategoriesView = null;
				}
			}

			base.Dispose(fDisposing);
		}

		#region Initialisation

		/// <summary>
		/// The tree fills the view except for VIEWMARGIN on the left, right and top, and
		/// VIEWPADDING plus the 56-pixel toolbar at the bottom. For an 800x600 view that gives a
		/// tree 752 wide and 600-24-56-16=504 high. NodeActivate fires on double click and opens
		/// the edit form. The context menu items are enabled per opening in ContextMenu_Opening.
		/// </summary>
		protected override void OnInitializeComponent(Int32 nViewWidth, Int32 nViewHeight)
		{
			m_aCategoryTreeView = new CategoryTreeView(Model, PseudoCategories.All, false);
			m_aCategoryTreeView.LabelEdit = false;
			m_aCategoryTreeView.AllowDrop = true;
			m_aCategoryTreeView.ShowDescription = true;
			m_aCategoryTreeView.Activate = CategoryTreeViewActivate.DoubleClick;
			m_aCategoryTreeView.BorderStyle = BorderStyle.None;
			m_aCategoryTreeView.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aCategoryTreeView.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aCategoryTreeView.LineColor = MainForm.ShinyTheme.ShinyColorTextSecondary;

			m_aContextMenu = new ContextMenuStrip();
			m_aContextEditCategoryMenuItem = new ToolStripMenuItem();
			m_aContextDeleteCategoryMenuItem = new ToolStripMenuItem();
			m_aContextNewCategoryMenuItem = new ToolStripMenuItem();

			m_aContextEditCategoryMenuItem.Text = Txt.Get("ViewCategories_EditCategoryMenuItem");
			m_aContextDeleteCategoryMenuItem.Text = Txt.Get("ViewCategories_DeleteCategoryMenuItem");
			m_aContextNewCategoryMenuItem.Text = Txt.Get("ViewCategories_NewCategoryMenuItem");

			m_aContextMenu.Items.Add(m_aContextEditCategoryMenuItem);
			m_aContextMenu.Items.Add(m_aContextDeleteCategoryMenuItem);
			m_aContextMenu.Items.Add(new ToolStripSeparator());
			m_aContextMenu.Items.Add(m_aContextNewCategoryMenuItem);

			m_aCategoryTreeView.ContextMenuStrip = m_aContextMenu;
			m_aCategoryTreeView.Bounds = new Rectangle(VIEWMARGIN, VIEWMARGIN, nViewWidth - 2*VIEWMARGIN, nViewHeight - VIEWMARGIN - 56 - VIEWPADDING);
			m_aCategoryTreeView.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			m_aCategoryTreeView.Parent = this;

			ViewToolBar aToolBar = AddToolBar();
			AddToolNew();
			AddToolPrint();

			TelvolixButton aResetButton = MainForm.CreateThemedButton();
			aResetButton.Text = Txt.Get("ViewCategories_ResetCategories");
			aResetButton.Size = new Size(136, 24);
			aToolBar.AddTool(aResetButton, 16);
			aResetButton.Click += new EventHandler(ResetButton_Click);

			m_aContextMenu.Opening += new System.ComponentModel.CancelEventHandler(ContextMenu_Opening);
			m_aContextEditCategoryMenuItem.Click += new EventHandler(ContextEditCategoryMenuItem_Click);
			m_aContextDeleteCategoryMenuItem.Click += new EventHandler(ContextDeleteCategoryMenuItem_Click);
			m_aContextNewCategoryMenuItem.Click += new EventHandler(ContextNewCategoryMenuItem_Click);
			m_aCategoryTreeView.NodeActivate += new EventHandler(CategoryTreeView_DoubleClick);
			m_aCategoryTreeView.KeyDown += new KeyEventHandler(CategoryTreeView_KeyDown);
		}

		protected override void OnSelectDefaultControl()
		{
			m_aCategoryTreeView.Select();
		}

		#endregion

		#region Module

		/// <summary>
		/// The Changed handler is attached only while the view is visible and removed in
		/// OnDeactivateView, so activations and deactivations must alternate or it runs twice.
		/// Incoming parameters are ignored.
		/// </summary>
		protected override void OnActivateView(NameValueCollection vaParameter)
		{
			m_aCategoriesView.Changed += new EventHandler(CategoriesView_Changed);
			_RefreshView(null);
		}

		protected override void OnDeactivateView(NameValueCollection vParameters)
		{
			m_aCategoriesView.Changed -= new EventHandler(CategoriesView_Changed);
		}

		protected override void OnRefreshView()
		{
			// Passing the current selection lets the rebuilt tree reselect the same category.
			_RefreshView(m_aCategoryTreeView.SelectedCategory);
		}

		protected override void OnNew()
		{
			_NewCategory(m_aCategoryTreeView.SelectedCategory);
		}

		#endregion

		#region Events

		private void CategoriesView_Changed(Object sender, EventArgs e)
		{
			RefreshView();
		}

		private void CategoryTreeView_DoubleClick(Object sender, EventArgs e)
		{
			_EditCategory(m_aCategoryTreeView.SelectedCategory);
		}

		/// <summary>
		/// Handled is true only when an action actually ran. For example, F2 on a pseudo category
		/// leaves the key unhandled.
		/// </summary>
		private void CategoryTreeView_KeyDown(Object sender, KeyEventArgs e)
		{
			Category aCategory = m_aCategoryTreeView.SelectedCategory;

			switch (e.KeyCode)
			{
				case Keys.Delete:
					e.Handled = _DeleteCategory(aCategory);
					break;

				case Keys.F2:
					e.Handled = _EditCategory(aCategory);
					break;
			}
		}

		/// <summary>
		/// Edit is allowed only for user categories (PseudoCategory None), while Delete and New
		/// accept any node carrying a category. With no selection the menu still opens, with all
		/// three items disabled.
		/// </summary>
		private void ContextMenu_Opening(Object sender, System.ComponentModel.CancelEventArgs e)
		{
			TreeNode aSelectedTreeNode = m_aCategoryTreeView.SelectedNode;
			Category aSelectedCategory = (aSelectedTreeNode != null ? aSelectedTreeNode.Tag as Category : null);

			Boolean fSelectedCategory = (aSelectedCategory != null);
			Boolean fUserCategory = (fSelectedCategory && aSelectedCategory.PseudoCategory == PseudoCategories.None);

			m_aContextEditCategoryMenuItem.Enabled = fUserCategory;
			m_aContextDeleteCategoryMenuItem.Enabled = fSelectedCategory;
			m_aContextNewCategoryMenuItem.Enabled = fSelectedCategory;
		}

		private void ResetButton_Click(Object sender, EventArgs e)
		{
			// warn if any user defined categories exist
			if (m_vCategories.Count > 0)
			{
				if (Txt.ShowWarning("ViewCategories_ConfirmReset"))
				{
					_ResetCategories();
				}
			}
			else
			{
				_ResetCategories();
			}
		}

		private void ContextEditCategoryMenuItem_Click(Object sender, EventArgs e)
		{
			_EditCategory(m_aCategoryTreeView.SelectedCategory);
		}

		private void ContextDeleteCategoryMenuItem_Click(Object sender, EventArgs e)
		{
			_DeleteCategory(m_aCategoryTreeView.SelectedCategory);
		}

		private void ContextNewCategoryMenuItem_Click(Object sender, EventArgs e)
		{
			_NewCategory(m_aCategoryTreeView.SelectedCategory);
		}

		#endregion

		#region RefreshView

		/// <summary>
		/// Expands the selected node's parent so the selection is visible. If no node is selected,
		/// or it is a root, the first root is expanded instead.
		/// </summary>
		private void _RefreshView(Category aSelectedCategory)
		{
			m_aCategoryTreeView.ReFill(aSelectedCategory, null);

			if (m_aCategoryTreeView.SelectedNode != null && m_aCategoryTreeView.SelectedNode.Parent != null)
			{
				m_aCategoryTreeView.SelectedNode.Parent.Expand();
			}
			else if (m_aCategoryTreeView.Nodes.Count > 0)
			{
				m_aCategoryTreeView.Nodes[0].Expand();
			}
		}

		#endregion

		#region EditCategory

		/// <summary>
		/// Returns whether the edit form was shown; KeyDown uses this as Handled.
		/// </summary>
		private Boolean _EditCategory(Category aSelectedCategory)
		{
			if (aSelectedCategory != null && aSelectedCategory.PseudoCategory == PseudoCategories.None)
			{
				MainForm.Payments.ShowCategory(aSelectedCategory, Galvira.Forms.FormMode.Edit);
				return true;
			}
			return false;
		}

		#endregion

		#region NewCategory

		/// <summary>
		/// A null parent creates a top-level name. If the combined name already exists, " 2", " 3"
		/// and so on are appended until FindCategory finds no match. The category opens in Add mode
		/// and is then selected by its full name.
		/// </summary>
		private void _NewCategory(Category aParentCategory)
		{
			String sParentName = (aParentCategory != null ? aParentCategory.FullName : null);

			String sNewCategory = Txt.Get("ViewCategories_NewCategoryName");
			String sNewCategoryName = Category.CombineFullName(sParentName, sNewCategory);
			String sNewCategoryFullName = sNewCategoryName;
			Int32 nIndex = 2;
			while (m_vCategories.FindCategory(sNewCategoryFullName) != null)
			{
				sNewCategoryFullName = sNewCategoryName + " " + nIndex;
				nIndex++;
			}

			Category aNewCategory = new Category(Model, sNewCategoryFullName);
			MainForm.Payments.ShowCategory(aNewCategory, Galvira.Forms.FormMode.Add);
			m_aCategoryTreeView.Select(aNewCategory.FullName);
		}

		#endregion

		#region DeleteCategory

		private Boolean _DeleteCategory(Category aCategory)
		{
			if (aCategory != null)
			{
				// The All pseudo category means delete everything, with its own confirmation.
				if (aCategory.PseudoCategory == PseudoCategories.All)
				{
					return _DeleteAllCategories();
				}

				if (Txt.ShowWarning("ViewCategories_ConfirmDelete", aCategory.FullName))
				{
					Category aParentCategory = null;
					Category aSelectedCategory = null;

					// select the parent node of current node or preceding/following node to be selected after deletion
					TreeNode aSelectedNode = m_aCategoryTreeView.SelectedNode;
					if (aSelectedNode != null && aSelectedNode.Tag != null)
					{
						// Holds the selected node's category, which may differ from aCategory.
						// When it differs, that same category is reselected after the deletion.
						aParentCategory = (Category)(aSelectedNode.Tag);

						if (aParentCategory == aCategory)
						{
							// focus on preceding or following node
							TreeNode aFocusNode = aSelectedNode.PrevNode;
							if (aFocusNode == null || aFocusNode.Tag == null)
							{
								aFocusNode = aSelectedNode.NextNode;
								if (aFocusNode == null || aFocusNode.Tag == null)
								{
									aFocusNode = aSelectedNode.Parent;
								}
							}
							if (aFocusNode != null && aFocusNode.Tag != null)
							{
								aSelectedCategory = (Category)aFocusNode.Tag;
							}
						}
						else
						{
							aSelectedCategory = aParentCategory;
						}
					}

					m_vCategories.DeleteCategory(aCategory);

					// aSelectedCategory stays null when no neighbouring node carries a category,
					// for example a lone root entry, and no selection is made then.
					if (aSelectedCategory != null)
					{
						m_aCategoryTreeView.Select(aSelectedCategory.FullName);
					}

					return true;
				}
			}
			return false;
		}

		private Boolean _DeleteAllCategories()
		{
			// An empty collection returns false without asking.
			Boolean fCategories = (m_vCategories.Count > 0);
			if (fCategories)
			{
				if (Txt.ShowWarning("ViewCategories_ConfirmDeleteAll"))
				{
					m_vCategories.Clear();
					return true;
				}
			}
			return false;
		}

		private void _ResetCategories()
		{
			m_vCategories.ResetStandardCatalog();
		}

		#endregion

		#region Printing

		internal override Boolean Printable
		{
			get { return true; }
		}

		/// <summary>
		/// Always prints the whole catalogue; fSelectionOnly is ignored, and PrintableSelection
		/// keeps its default of false.
		/// </summary>
		protected override ReportDocument OnCreateReport(Boolean fSelectionOnly)
		{
			return m_aCategoriesView.CreateReport(null);
		}

		#endregion

		#region Fields

		private CategoryTreeView m_aCategoryTreeView;
		private ContextMenuStrip m_aContextMenu;
		private ToolStripMenuItem m_aContextEditCategoryMenuItem;
		private ToolStripMenuItem m_aContextDeleteCategoryMenuItem;
		private ToolStripMenuItem m_aContextNewCategoryMenuItem;

		private CategoriesView m_aCategoriesView = null;
		private Categories m_vCategories;

		#endregion
	}

	#endregion
}
