using Galvira.Forms;
using Galvira.Csv;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// This wizard steps the user through importing a file saved in csv format.
	/// </summary>
	public class CSVImportWizard: FormWizard
	{
		/// <summary>
		/// Values are panel numbers in display order; OnWizardNext relies on Finish being the last
		/// one.
		/// </summary>
		protected enum PanelNumber: int
		{
			Welcome = 0,
			SelectFile,
			ConfigureTraits,
			ConfigureColumns,
			ImportFile,
			Finish
		}

		#region private variables

		private Model m_aModel;
		private Acct m_aAcct;
		private string m_sCsvFilePath;
		private ImportExportCsi m_aCsi;
		private CsvValues m_vFirstRow;
		private int m_nColumnCount;
		#endregion

		#region public constructors

		/// <summary>
		/// Creates a new CSV import wizard.
		/// </summary>
		/// <param name="aModel"></param>
		/// <param name="aCurrentAcct"> May be null.</param>
		public CSVImportWizard(Model aModel, Acct aCurrentAcct = null)
		{
			this.m_aModel = aModel;
			this.m_aAcct = aCurrentAcct;
		}

		#endregion

		#region public overloads

		/// <summary>
		/// Returns the wizard title.
		/// </summary>
		/// <returns></returns>
		public override string WizardTitle
		{
			get
			{
				return Txt.Get("CSVImportWizard_WizardTitle");
			}
		}

		/// <summary>
		/// Cancels the wizard.
		/// </summary>
		public override void WizardCancel()
		{
		}

		/// <summary>
		/// Called when the user has finished with the wizard and has panels
		/// that need to be OK'ed.
		/// </summary>
		public override void WizardOK()
		{
		}

		protected override FormPanel OnCreatePanel(int nPanelNumber)
		{
			switch ((PanelNumber)nPanelNumber)
			{
				case PanelNumber.Welcome:
					return new CSVImportWizardWelcomePanel(m_aModel);
				case PanelNumber.SelectFile:
					return new CSVImportWizardSelectFilePanel(m_aModel);
				case PanelNumber.ConfigureTraits:
					return new CSVImportWizardConfigureTraitsPanel(m_aModel);
				case PanelNumber.ConfigureColumns:
					return new CSVImportWizardConfigureColumnsPanel(this, m_aModel);
				case PanelNumber.ImportFile:
					return new CSVImportWizardImportFilePanel(m_aModel);
				case PanelNumber.Finish:
					return new CSVImportWizardFinishPanel(m_aModel);
			}

			// Numbers outside PanelNumber produce no panel.
			return null;
		}

		 /// <summary>
		 /// Steps one panel at a time through PanelNumber; -1 after Finish ends the wizard.
		 /// </summary>
		 public override int OnWizardNext(int nPanelNumber)
		{
			// Until the finish panel is reached, advance to the next panel.
			if (nPanelNumber < (int)PanelNumber.Finish)
			{
				return ++nPanelNumber;
			}
			else
			{ 
				// Otherwise, indicate to the wizard that the process is complete.
				return -1;
			}
		}

		#endregion

		#region public Properties

		public string CsvFilePath
		{
			get { return m_sCsvFilePath; }
			set { m_sCsvFilePath = value; }
		}

		/// <summary>
		/// Gets/sets the ImportExportCsi object. If it is null when the object is gotten, an empty
		/// ImportExportCsi object will be returned.
		/// </summary>
		public ImportExportCsi ImportExportCsi
		{
			get
			{
				if (m_aCsi == null)
				{
					m_aCsi = new ImportExportCsi();
				}
				return m_aCsi;
			}
			set { m_aCsi = value; }
		}

		/// <summary>
		/// Gets/sets the values of the first row in the file.
		/// </summary>
		public CsvValues FirstRow
		{
			get { return m_vFirstRow; }
			set { m_vFirstRow = value; }
		}

		/// <summary>
		/// Number of CSV columns; the column panel builds one selector per column from it.
		/// </summary>
		public int ColumnCount
		{
			get { return m_nColumnCount; }
			set { m_nColumnCount = value; }
		}

		/// <summary>
		/// Account to import to. May be null.
		/// </summary>
		public Acct Acct
		{
			get
			{
				return m_aAcct;
			}
			set
			{
				m_aAcct = value;
			}
		}
		#endregion
	}
}
