/*
 * Supplies rows for a category table from an array snapshot of CategoriesView.GetObjects(). The
 * snapshot is taken in the constructor and again on each ReloadCache. Every row lookup indexes
 * that snapshot, so it must be reloaded after the view's category list changes. The sort column
 * and scroll position come from the view. Category header cells get theme colors and a click
 * handler that toggles expansion, and keyboard handlers expand, collapse or open the first
 * selected category.
 */
using System;
using Foundation;
using AppKit;
using Galvira.FinModel;
using System.Drawing;
using Galvira.Mac;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.BankingForms;

using Galvira.AppBase;
using System.Runtime.Versioning;

namespace Galvira.MacBackingShared
{
	public class ModelCategoriesTableSource : BaseModelTableSource
	{
		private CategoriesView  m_aCategoriesView;
		private Category[]      m_vCategory;

		public ModelCategoriesTableSource(CategoriesView aCategoriesView) : base(aCategoriesView)
		{
			// Initialize
			m_aCategoriesView = aCategoriesView;

			// Cache
			ReloadCache();
		}


        public override Int32 RowHeightInTextLines()
        {
            // We are using one line only
            return 1;
        }

        public override string GetTableSortedColumnIdentifer()
        {
            return m_aCategoriesView.SortColumn;
        }


		public override void ReloadCache()
		{
			// Cache
			m_vCategory = m_aCategoriesView.GetObjects();
		}

        public override TableScrollPosition GetScrollPosition()
        {
            // Scroll the the last selection message
            return m_aCategoriesView.DefaultScrollPosition;
        }


		public override bool CanUserResizeColumn(string sColumnIdentifier)
		{
			// Allow the user to resize any column
			return true;
		}

		/// <summary>
		/// Only columns found in the view's table layout with the Flexible style bit resize with
		/// the window; an unknown identifier returns false.
		/// </summary>
		public override bool CanWindowResizeColumn(string sColumnIdentifier)
		{
			// Istead of "extend", last column always gets space the rest
			var aColumn = m_aCategoriesView.TableLayout.FindColumn(sColumnIdentifier);
			if (aColumn != null && (aColumn.DisplayStyle & TableColumnStyle.Flexible) != 0)
			{
				return true;
			}

			return false;
		}

		public override bool IsColumnDefaultAscending(string sColumnIdentifier)
		{
			return false;
		}

		/// <summary>
		/// The row index is used directly on the cached array, so it must lie below GetRowCount().
		/// Header content is checked before the icon columns, so a CategoryTreeCellContent value
		/// always becomes an expand cell. Any other value in a non-icon column is returned
		/// unchanged.
		/// </summary>
		public override object GetValue(ModelTableView tableView, string sIdentifer, int fRow)
		{
            // Get object
            var aCategory = m_vCategory[fRow];

            // Get the value
            var aValue = aCategory.GetTableValue(sIdentifer);

			// Category Header
			var aCategoryHeader = aValue as CategoryTreeCellContent;
			if (aCategoryHeader != null)
			{
				string sTitle     = aCategoryHeader.Label;
				string sIconName  = aCategoryHeader.IconName;

				// Appearance
				var aTextColor  = aCategory.IsGhost ? 
					                  AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary.ThemeDisabled() : 
                    				  AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
				var aIconColor  = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;

				// Ghost
				if (aCategory.IsGhost)
				{
					aIconColor  = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground.BlendedColor(.5f, aIconColor); 
				}

				// Create
				var aTableCell = new CategoryExpandTableCell(aCategoryHeader, false)
				{
					TextColor     = aTextColor,
					IconColor     = aIconColor
				};

				// On click
				aTableCell.Clicked += (object e, EventArgs o) => {
					// Only categories with children toggle, so clicking a leaf header does
					// nothing; the lambda captures this row's category, not the row index.
					if (aCategory.HasChildCategories)
					{
						aCategory.ToggleExpanded();
					}
				};

                // Return
                return aTableCell;
			}

            // Icon
            else if (TableCellHelpers.IsIcon(sIdentifer))
            {
				// Header and normal
                return TableCellHelpers.GetIcon(sIdentifer, aCategory);
            }

            // Return the model value
            return aValue;
		}

		public override ModelObject GetObject(int nRow)
		{
            // Cached item
            return m_vCategory[nRow];
		}
		
		/// <summary>
		/// Returns the cache array itself, so a caller that changes an element changes what the
		/// table shows until the next ReloadCache.
		/// </summary>
		public override ModelObject[] GetAllObjects()
		{
			// No clone
			var aCachedItems = m_vCategory;

            // Return
            return aCachedItems;
		}

		public override int GetRowCount()
		{
            // Rows
            return m_vCategory.Length;
		}

		public override string GetStatusValueColumnTag()
		{
			// Not implemented
			return null;
		}

		public override void DoubleClick(ModelTableView aTableView)
		{
			// Get the category
			var aCategory = (Category)aTableView.GetFirstSelectedObject();
			if (aCategory == null)
				return;

			// Show the category
			_ShowCategory(aCategory);
		}

		public override void SpaceBarPressed(ModelTableView aTable)
		{
			// Get the current category
			var aCategory = (Category)aTable.GetFirstSelectedObject();

			// Show the category
			_ShowCategory(aCategory);
		}

		public override bool RightArrowPressed()
		{
            // Expand
            return _ExpandSelectedItem();
		}

		public override bool PlusPressed()
		{
            // Expand
			return _ExpandSelectedItem();
		}

		public override bool LeftArrowPressed()
		{
			// Collapse
			return _CollapseSelectedItem();
		}

		public override bool MinusPressed()
		{
			// Collapse
			return _CollapseSelectedItem();
		}


		/// <summary>
		/// Uses the first selected row only, and returns true only when a collapsed category with
		/// children was actually expanded; a leaf or an already expanded category yields false.
		/// </summary>
		private bool _ExpandSelectedItem()
		{
			var aCategory = (Category)Table.GetFirstSelectedObject();
			if (aCategory == null)
				return false;

			if (aCategory.HasChildCategories && !aCategory.IsExpanded)
			{
				aCategory.Expand();

				return true;
			}

			return false;
		}

        /// <summary>
        /// Mirror of _ExpandSelectedItem: returns true only when an expanded category with children
        /// was collapsed.
        /// </summary>
        private bool _CollapseSelectedItem()
		{
			var aCategory = (Category)Table.GetFirstSelectedObject();
			if (aCategory == null)
				return false;

			if (aCategory.HasChildCategories && aCategory.IsExpanded)
			{
				aCategory.Collapse();

				return true;
			}

			return false;
		}


		/// <summary>
		/// Both double click and space bar open the category in FormMode.ModelDoubleClick, so the
		/// two act the same.
		/// </summary>
		private void _ShowCategory(Category aCategory)
		{
			// Show category
			Payments.ShowCategory(aCategory, FormMode.ModelDoubleClick);
		}
    }
}
