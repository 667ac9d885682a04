/*
 * Supplies rows for a category totals table from an array snapshot of
 * CategoryTotalsView.GetObjects(), refreshed by ReloadCache. GetValue turns the tree column into
 * styled expand cells and the budget rating column into colored circle images. GetRowColor shades
 * header rows. Expansion is never changed on the items directly: clicks and keys map the item's
 * type to a CategoryTotalsBucket and ask the view to expand, collapse or toggle. Double click and
 * space open the selected payment or category.
 */
using System;
using Foundation;
using AppKit;
using Galvira.FinModel;
using System.Drawing;
using Galvira.Mac;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.Forms;

using Galvira.AppBase;
using CoreGraphics;
using ObjCRuntime;

namespace Galvira.MacBackingShared
{
	public class ModelTotalsTableSource : BaseModelTableSource, IContextMenuTableActions
	{
		private CategoryTotalsView  m_aTotalView;
		/// <summary>
		/// Snapshot array indexed directly by row number; ReloadCache replaces it as a whole.
		/// </summary>
		private CategoryTotalsItem[] m_vItems;

		public ModelTotalsTableSource(CategoryTotalsView aTotalView) : base(aTotalView)
		{
			// Initialize
			m_aTotalView = aTotalView;

			// Cache
			m_vItems = m_aTotalView.GetObjects();
		}

		public override void ReloadCache()
		{
			// Cache
			m_vItems = m_aTotalView.GetObjects();
		}


		public override ModelObject[] GetAllObjects()
		{
			// No clone
			var aCachedItems = m_vItems;

			// Return
			return aCachedItems;
		}

		public override ModelObject GetObject(int nRow)
		{
			// Cached item
			return m_vItems[nRow];
		}

		public override int GetRowCount()
		{
			// Rows
			return m_vItems.Length;
		}

		public override string GetStatusValueColumnTag()
		{
			// Not implemented
			return null;
		}

		/// <summary>
		/// The switch only reshapes values for the CategoryTree and BudgetRating columns. Every
		/// other identifier, and a CategoryTree value that is not tree cell content, goes on to the
		/// icon check and then returns the item's raw table value.
		/// </summary>
		public override object GetValue(ModelTableView tableView, string sIdentifer, int fRow)
		{
            // Get item
            var aItem  = m_vItems[fRow];

            // Get the value
            var aValue = aItem.GetTableValue(sIdentifer);

			// Check the identifier
			switch (sIdentifer)
			{
				// Name
				case "CategoryTree":
                {
                    // Category Tree
                    var aCategoryHeader = aValue as ICategoryTreeCellContent;
					if (aCategoryHeader != null)
					{
						// Use secondary color for withdrawl
						var bIsWithdrawl = (aItem.ItemType == CategoryTotalsItemType.Withdrawl);

						// Create
						var aTableCell = new CategoryExpandTableCell(aCategoryHeader, false);

						// Appearance
						var aTextColor  = bIsWithdrawl ?
						                      AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary :
						                      AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
						var aIconColor  = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;

						// Ghost
						if (aItem.IsGhost)
						{
							aIconColor  = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground.BlendedColor(.5f, aIconColor); 
							aTextColor  = aTextColor.ThemeDisabled();
						}

						aTableCell.IconColor = aIconColor;
						aTableCell.TextColor = aTextColor;

						// Show others as header
						if (aItem.IsHeader)
						{
							aTableCell.Font = NSFont.BoldSystemFontOfSize(12);
						}

						// On click
						aTableCell.Clicked += (object sender, EventArgs e) => {
							// Header
							_ToggleExpandItem(aItem);
						};
						

						// Return
						return aTableCell;
					}
				}
                // Reached only when the value is not tree cell content; a header cell returns
                // above, and clicking it toggles through _ToggleExpandItem.
                break;

                // Good, Caution and Exceeds map to 14 by 14 circles in the success, warning and
                // error colors. Any other rating, or an image that is not valid, leaves the enum
                // value as the cell value.
                case "BudgetRating":
                {
                    // The raw value is cast directly, so this column's table value must be a
                    // CategoryTotalsBudgetRating.
                    var aBudgetRating = (CategoryTotalsBudgetRating)aValue;

                    // Image and color
                    var aImage        = (NSImage)null;

                    // Check
                    switch (aBudgetRating)
                    {
                        // Good
                        case CategoryTotalsBudgetRating.Good:
                            // Create
                            aImage = Galvira.Mac.Image.CreateColorCircle(new CGSize(14, 14), AppThemeImplBase<NSColor>.Singleton.ShinyColorIconSuccess);
                            break;

                        // Caution
                        case CategoryTotalsBudgetRating.Caution:
							// Create
							aImage = Galvira.Mac.Image.CreateColorCircle(new CGSize(14, 14), AppThemeImplBase<NSColor>.Singleton.ShinyColorIconWarn);
                            break;

                        // Exceeds
                        case CategoryTotalsBudgetRating.Exceeds:
							// Create
							aImage = Galvira.Mac.Image.CreateColorCircle(new CGSize(14, 14), AppThemeImplBase<NSColor>.Singleton.ShinyColorIconError);
                            break;
                    }


                    // Create the picture (if needed)
                    if (aImage != null && aImage.IsValid)
                    {
                        // Create
                        aValue = TableCellHelpers.GetImageButton(aImage);
                    }
                }
                break;
			}

            // Icon
            if (TableCellHelpers.IsIcon(sIdentifer))
				return TableCellHelpers.GetIcon(sIdentifer, aItem);

			return aValue;
		}

		/// <summary>
		/// A missing cache or a row past its end gives clear; e.g. with 3 items, row 3 is clear.
		/// Header rows get the alternate row color and all others clear.
		/// </summary>
		public override NSColor GetRowColor(NSTableView aTableView, nint nRow)
		{
			if (m_vItems == null || m_vItems.Length <= nRow)
				return NSColor.Clear;

			if (m_vItems[nRow].IsHeader)
				return AppThemeImplBase<NSColor>.Singleton.ShinyColorAlternateRow;

			return NSColor.Clear;
		}

		public override void SpaceBarPressed(ModelTableView sortableTableView)
		{
			this._ShowItem();
		}

		public override void DoubleClick(ModelTableView sortableTableView)
		{
			this._ShowItem();
		}

		//
		// Key handling
		//
		public override bool PlusPressed()
		{
			// Expand selection
			return _ExpandSeletedItem();
		}

		//
		// Key handling
		//
		public override bool MinusPressed()
		{
			// Collapse selection
			return _CollapseSeletedItem();
		}

		//
		// Key handling
		//
		public override bool RightArrowPressed()
		{
			// Expand selection
			return _ExpandSeletedItem();
		}

		//
		// Key handling
		//
		public override bool LeftArrowPressed()
		{
			// Collapse selection
			return _CollapseSeletedItem();
		}


		/// <summary>
		/// Requires exactly one selected row, unlike the category table source, and an item of the
		/// totals type; otherwise it returns false without touching the view.
		/// </summary>
		private bool _ExpandSeletedItem()
		{
			// Single selection
			if (Table.SelectedRowCount != 1)
				return false;

			// Get item
			var aItem = Table.GetFirstSelectedObject() as CategoryTotalsItem;
			if (aItem == null)
				return false;

			// Expand
			return this._ExpandItem(aItem);
		}

		private bool _CollapseSeletedItem()
		{
			// Single selection
			if (Table.SelectedRowCount != 1)
				return false;

			// Get item
			var aItem = Table.GetFirstSelectedObject() as CategoryTotalsItem;
			if (aItem == null)
				return false;

			// Collapse
			return this._CollapseItem(aItem);
		}

		/// <summary>
		/// Only Category and Summary items can expand, each in its own bucket; withdrawal and any
		/// other type return false. The result is whatever the view's Expand reports.
		/// </summary>
		private bool _ExpandItem(CategoryTotalsItem aItem)
		{
			// Category or summary type
			switch (aItem.ItemType)
			{
				// Category
				case CategoryTotalsItemType.Category:
					// Expand category
					return m_aTotalView.Expand(CategoryTotalsBucket.Category, aItem.Category);

				// Summary
				case CategoryTotalsItemType.Summary:
					// Expand summary
					return m_aTotalView.Expand(CategoryTotalsBucket.Summary, aItem.Category);
			}
			
            return false;
		}

        /// <summary>
        /// Collapse uses the same type-to-bucket mapping as _ExpandItem.
        /// </summary>
        private bool _CollapseItem(CategoryTotalsItem aItem)
        {
            // Category or summary type
            switch (aItem.ItemType)
            {
                // Category
                case CategoryTotalsItemType.Category:
                    // Collapse category
                    return m_aTotalView.Collapse(CategoryTotalsBucket.Category, aItem.Category);

                // Summary
                case CategoryTotalsItemType.Summary:
                    // Collapse summary
                    return m_aTotalView.Collapse(CategoryTotalsBucket.Summary, aItem.Category);
            }

            return false;
        }
        
        /// <summary>
        /// Called from a header cell click; items of any other type are ignored.
        /// </summary>
        private void _ToggleExpandItem(CategoryTotalsItem aItem)
        {
            // Category or summary type
            switch (aItem.ItemType)
            {
                // Category
                case CategoryTotalsItemType.Category:
                    // Toggle category
                   m_aTotalView.ToggleExpanded(CategoryTotalsBucket.Category, aItem.Category);
                    break;

                // Summary
                case CategoryTotalsItemType.Summary:
                    // Toggle summary
                    m_aTotalView.ToggleExpanded(CategoryTotalsBucket.Summary, aItem.Category);
                    break;
            }
        }

		/// <summary>
		/// A payment takes precedence over the category. The item opens as a statement entry only
		/// when its payment is an AcctStmtEntry; any other payment opens nothing, even if a
		/// category is set. Without a payment, the category opens unless its full name equals
		/// Categories.NeedCategoryName.
		/// </summary>
		private void _ShowItem()
		{
			var aItem = this.Table.GetFirstSelectedObject() as CategoryTotalsItem;
			if (aItem == null)
				return;

			var aPayments = BankingMainWindowController.Shared.Payments;

			if (aItem.Paymt != null)
			{
				var aStmtEntry = aItem.Paymt as AcctStmtEntry;
				if (aStmtEntry != null)
				{
					aPayments.ShowStmtEntry(aStmtEntry, FormMode.ModelDoubleClick);
				}
			}
			else if (aItem.Category != null && aItem.Category.FullName != Categories.NeedCategoryName)
			{
				aPayments.ShowCategory(aItem.Category, FormMode.ModelDoubleClick);
			}
		}
	}
}
