/*
 * Feeds invoice rows from an InvoicesView into a model table. It caches the view's invoice array
 * and answers row counts, objects and cell values from that cache. It also builds clickable
 * category cells and opens an invoice in view mode on double-click or space.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.MacBackingShared
{
	internal class ModelInvoicesTableSource : BaseModelTableSource, IContextMenuTableActions
	{
		private InvoicesView m_aInvoicesView;
		private Invoice[] m_vInvoices;

		public ModelInvoicesTableSource(InvoicesView aInvoicesView) : base(aInvoicesView)
		{
			m_aInvoicesView = aInvoicesView;
			ReloadCache();
		}

		public override int RowHeightInTextLines()
		{
			return 2;
		}

		/// <summary>
		/// Row indexes in GetObject, GetValue and GetRowCount all refer to this snapshot, so it
		/// must be reloaded whenever the view's invoices change.
		/// </summary>
		public override void ReloadCache()
		{
			m_vInvoices = m_aInvoicesView.GetObjects();
		}

		public override ModelObject GetObject(int nRow)
		{
			return m_vInvoices[nRow];
		}

		public override ModelObject[] GetAllObjects()
		{
			ModelObject[] theInvoices = m_vInvoices;
			return theInvoices;
		}

		public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
		{
			Invoice aInvoice = m_vInvoices[fRow];

			if (TableCellHelpers.IsIcon(sColumnIdentifier))
			{
				return TableCellHelpers.GetIcon(sColumnIdentifier, aInvoice);
			}

			// A null UserCategory is shown as an empty name. A click first selects the clicked
			// row, then opens category selection for just this invoice.
			if (sColumnIdentifier == "Category")
			{
				string sCategroyName = String.Empty;
				if (aInvoice.UserCategory != null)
				{
					sCategroyName = aInvoice.UserCategory;
				}
				CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategroyName);
				aButton.Clicked += (sender, e) =>
				{
					tableView.SelectRow(fRow, false);
					SelectCategory(aButton, new ModelObjectList() { aInvoice });
				};
				return aButton;
			}

			// The icon variant does the same through Activated, taking its icon name and tooltip
			// from the invoice.
			if (sColumnIdentifier == "CategoryIcon")
			{
				string sCategoryIconName = aInvoice.GetUserCategoryIconName();
				var aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(sCategoryIconName, aInvoice.GetUserCategoryToolTip());
				aCatgoryIconButton.Activated += (sender, e) =>
				{
					tableView.SelectRow(fRow, false);
					SelectCategory(aCatgoryIconButton, new ModelObjectList() { aInvoice });
				};
				return aCatgoryIconButton;
			}

			// Any other column falls back to the invoice's own table value.
			return aInvoice.GetTableValue(sColumnIdentifier);
		}

		public override int GetRowCount()
		{
			return m_vInvoices.Length;
		}

		public override string GetStatusValueColumnTag()
		{
			return null;
		}
		
		public void ShowInvoice(Invoice aInvoice, bool fEdit = false)
		{
			// A null invoice, for example when the first selected object is not an Invoice, does
			// nothing.
			if (aInvoice == null)
				return;

			Payments.ShowInvoice(aInvoice, fEdit ? FormMode.Edit : FormMode.View);
		}

		public override void DoubleClick(ModelTableView aTable)
		{
			Invoice aInvoice = (aTable.GetFirstSelectedObject() as Invoice);
			ShowInvoice(aInvoice);
		}

		public override void SpaceBarPressed(ModelTableView aTable)
		{
			Invoice aInvoice = (aTable.GetFirstSelectedObject() as Invoice);
			ShowInvoice(aInvoice);
		}

	}
}
