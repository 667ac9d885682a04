/*
 * Places a ModelObjectDataGrid as a row of a form panel and keeps it in step with the component. A
 * layout change sets up the grid's layout, and a change of model objects reloads its data, each
 * before the base class handles the event.
 */
using System.Windows;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// A FormPanelComponent containing a dynamically generated DataGrid
    /// </summary>
    public class TableViewComponentImpl : TableViewComponent
		{
		#region -	Fields	----


		private ModelObjectDataGrid		m_aGrid;

		#endregion

		#region -	Methods	----


		public TableViewComponentImpl (FormPanelImpl aPanel) : base(aPanel)
			{
			m_aGrid			= new ModelObjectDataGrid(null, 1, false, null);

			SetRow(m_aGrid, false);
			}


		protected override void Dispose (bool fDisposing)
			{
			if (fDisposing)
				{
				m_aGrid			= null;
				}

			base.Dispose (fDisposing);
			}


		protected override void OnTableLayoutChanged (System.EventArgs e)
			{
			m_aGrid.GridSetup(TableLayout);

			base.OnTableLayoutChanged (e);
			}


		protected override void OnModelObjectsChanged (System.EventArgs e)
			{
			// Data is loaded with TableSortOrder.None, so no sort order is applied to the rows.
			m_aGrid.GridSetData(ModelObjects, null, TableSortOrder.None);

			base.OnModelObjectsChanged (e);
			}


		#endregion
		}
	}
