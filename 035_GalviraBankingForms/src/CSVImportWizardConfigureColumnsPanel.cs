using System;
using System.Collections.Generic;

using Galvira.Csv;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Supa;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Maps each CSV column to a destination field, by header name when the file has one, otherwise
	/// by position.
	/// </summary>
	public class CSVImportWizardConfigureColumnsPanel : BankingPanelImpl
	{
		#region private fields
		private List<FormSelectorComponent> m_vComponents;
		private CSVImportWizard m_aWizard;
		#endregion

		#region public constructors

		public CSVImportWizardConfigureColumnsPanel(CSVImportWizard aWizard, Model aModel)
			: base(aModel)
		{
			m_aWizard = aWizard;
		}
		#endregion

		#region public overloads

		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				return FormWizardButton.Next;
			}
		}
		#endregion

		#region protected overloads

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("CSVImportWizardConfigureColumnsPanel_Header"));
			AddSmallText(Txt.Get("CSVImportWizardConfigureColumnsPanel_Info"));
			FormStaticComponent aStaticComponent = AddStaticComponent(Txt.Get("CSVImportWizardConfigureColumnsPanel_SourceColumn"), Txt.Get("CSVImportWizardConfigureColumnsPanel_DestinationField"));
			aStaticComponent.LayoutStyle = FormComponentLayoutStyle.TwoColumn;
			m_vComponents = new List<FormSelectorComponent>();
			FormSelectorItem[] vItems = _ProduceSupaColumnItems();
			// m_aWizard.ColumnCount tells us how much to iterate through.
			for (int i = 0; i < m_aWizard.ColumnCount; i++)
			{
				FormSelectorComponent aSelectorComponent = AddSelectorComponent(_ProduceColumnName(i));
				// The header text is kept in the Tag so filling in can match columns by name; it
				// is null when there is no header row.
				aSelectorComponent.Tag = _GetCsvHeaderName(i);
				aSelectorComponent.NullChoiceText = Txt.Get("CSVImportWizardConfigureColumnsPanel_DoNotImport");
				aSelectorComponent.SetItems(vItems);
				aSelectorComponent.LayoutStyle = FormComponentLayoutStyle.TwoColumn;
				m_vComponents.Add(aSelectorComponent);
			}
		}

		protected override void OnFormFillIn(object aObject)
		{
			// now, we need to find the column matches based on csvheadername and columnposition.
			ImportExportCsiColumn[] aColumnList = ((CSVImportWizard)aObject).ImportExportCsi.Columns;
			for (int i = 0; i < m_vComponents.Count; i++)
			{
				FormSelectorComponent aComponent = m_vComponents[i];
				ImportExportCsiColumn aColumn = null;
				// A column with a header matches by header name, one without matches by its index.
				string sHeaderName = (string)aComponent.Tag;
				if (!string.IsNullOrEmpty(sHeaderName))
				{
					foreach (ImportExportCsiColumn column in aColumnList)
					{
						if (column.ContainsHeaderName(sHeaderName))
						{
							aColumn = column;
							break;
						}
					}
				}
				else
				{
					foreach (ImportExportCsiColumn column in aColumnList)
					{
						if (column.Position == i)
						{
							aColumn = column;
							break;
						}
					}
				}
				// No matching column leaves the selector on the "do not import" choice.
				aComponent.SelectedObject = aColumn != null ? aColumn.Tag : null;
			}
		}

		/// <summary>
		/// Next is enabled as soon as at least one column is mapped; full checks happen in
		/// OnFormValidate.
		/// </summary>
		protected override bool OnFormAcceptable()
		{
			// return true if any component selected
			foreach (FormSelectorComponent aComponent in m_vComponents)
			{
				object o = aComponent.SelectedObject;
				if (o != null)
				{
					return true;
				}
			}
			return false;
		}

		protected override string OnFormValidate(object aObject)
		{
			// Names are collected so a destination field used twice is reported by its readable
			// name.
			SortedSet<string> aSelectedColumns = new SortedSet<string>();
			// Make sure that no column has been mapped to more than once in the select list and that it is a unique value
			// and that the column is not empty.
			foreach (FormSelectorComponent aComponent in m_vComponents)
			{
				IFormSelectorItem aItem = aComponent.SelectedItem;
				if (aItem != null)
				{
					string sSupaNameValue = (string)(aItem.Object);
					if (!string.IsNullOrEmpty(sSupaNameValue))
					{
						if (aSelectedColumns.Contains(sSupaNameValue))
						{
							// error. Tell the user exactly the name of the duplicated item
							return Txt.Format("CSVImportWizardConfigureColumnsPanel_SupaColumnDuplicate", aItem.PrimaryText);
						}
						else
						{
							aSelectedColumns.Add(sSupaNameValue);
						}
					}
				}
			}

			// Make sure that all mandatory columns are set.
			// For this to be true, all of the *supacolumn names* which are mandatory must be in the list
			// of selected columns.
			SupaColumn[] aSupaColumns = _GetSupaColumns();

			foreach (SupaColumn aSupaColumn in aSupaColumns)
			{
				// Error if a column is mandatory, and that mandatory column isn't present in the selected
				// list of columns.
				// unless, it is 'Amt' and ('_DecValue' or '_NegDecValue' are present)
				if (aSupaColumn.IsMandatory && !aSelectedColumns.Contains(aSupaColumn.Name))
				{
					// "Amt" need not be mapped when "_DecValue" or "_NegDecValue" is, since the
					// amount can come from those.
					if (aSupaColumn.Name != "Amt" || !(aSelectedColumns.Contains("_DecValue") || aSelectedColumns.Contains("_NegDecValue")))
					{
						return Txt.Format("CSVImportWizardConfigureColumnsPanel_SupaColumnMandatory", aSupaColumn.ReadableName);
					}
				}
			}
			// Base validation runs only after both column checks pass.
			return base.OnFormValidate(aObject);
		}

		protected override void OnFormReadOut(object aObject)
		{
			CSVImportWizard aWizard = (CSVImportWizard) aObject;
			List<ImportExportCsiColumn> aColumns = new List<ImportExportCsiColumn>();
			for (int i = 0; i < m_vComponents.Count; i++) {
				string sSupaColumnName = (string)m_vComponents[i].SelectedObject;
				if (!string.IsNullOrEmpty(sSupaColumnName)){
					ImportExportCsiColumn aColumn = new ImportExportCsiColumn();
					aColumn.Tag = sSupaColumnName;
					// Without a header, or for an empty header cell, columns are saved by index;
					// otherwise by header text, so the mapping still holds if column order
					// changes.
					if (aWizard.ImportExportCsi.NoHeader) {
						aColumn.Position = i;
					} else {
						// Indexes past the header's actual values are saved by index.
						string sTitle = _GetCsvHeaderName(i);
						if (string.IsNullOrEmpty(sTitle)) {
							aColumn.Position = i;
						} else {
							aColumn.HeaderName = sTitle;
						}
					}
					aColumns.Add(aColumn);
				}
			}
			aWizard.ImportExportCsi.Columns = aColumns.ToArray();
		}

		#endregion

		#region private methods

		private FormSelectorItem[] _ProduceSupaColumnItems()
		{
			SupaColumn[] aColumns = _GetSupaColumns();
			FormSelectorItem[] vItems = new FormSelectorItem[aColumns.Length];
			for (int i = 0; i < aColumns.Length; i++)
			{
				SupaColumn aColumn = aColumns[i];
				vItems[i] = new FormSelectorItem(aColumn.Name, aColumn.ReadableName);
			}
			return vItems;
		}

		/// <summary>
		/// Destination fields depend on what the import supports; any other value returns null.
		/// </summary>
		private SupaColumn[] _GetSupaColumns()
		{
			SupaColumn[] aSupaColumns = null;
			switch (m_aWizard.ImportExportCsi.Supports)
			{
				case ImportExportSupports.ImportStmt:
					aSupaColumns = SupaColumnHelper.GetNtryColumns(false);
					break;
				case ImportExportSupports.ImportPaymts:
					aSupaColumns = SupaColumnHelper.GetPaymtColumns(false);
					break;
				case ImportExportSupports.ImportPayees:
					aSupaColumns = SupaColumnHelper.GetPayeeColumns();
					break;
				case ImportExportSupports.ImportPayers:
					aSupaColumns = SupaColumnHelper.GetPayerColumns();
					break;
				case ImportExportSupports.ImportInvoices:
					aSupaColumns = SupaColumnHelper.GetInvcColumns();
					break;
			}
			return aSupaColumns;
		}

		private string _ProduceColumnName(int nColumn)
		{
			string sHeaderName = _GetCsvHeaderName(nColumn);
			if (string.IsNullOrEmpty(sHeaderName)) 
			{
				// Columns without a header show a generated column name instead.
				sHeaderName = Txt.Format("CSVImportWizardConfigureColumnsPanel_ColumnIndex", CsvUtil.ProduceColumnName(nColumn));
			}
			return sHeaderName;
		}

		private string _GetCsvHeaderName(int nColumn)
		{
			string sName = null;
			// Indexes past the first row's actual values give null, as do files without a header.
			if (!m_aWizard.ImportExportCsi.NoHeader && m_aWizard.FirstRow != null && nColumn < m_aWizard.FirstRow.ActualValues)
			{
				sName = m_aWizard.FirstRow[nColumn];
			}
			return sName;
		}

		#endregion
	}
}
