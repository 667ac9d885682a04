using System;
using System.Collections.Generic;
using System.IO;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// A panel in which you can export account statement entries.
	/// </summary>
	public sealed class ExportStmtsPanel : BankingPanelImpl
	{
		// Private Fields
		private AppSettings m_aSettings;
	 	private FormSelectorComponent m_aAcctSelectorComp;
		private FormDateComponent m_aFromDateComp;
		private FormDateComponent m_aToDateComp;
		private FormSelectorComponent m_aFileFormatSelectorComp;
  	private FormFolderPickerComponent m_aFolderPickerComp;
			private FormCheckBoxComponent m_aExportUpdateCheckBox;
		
		private const string SETTING_ACCTCHOICEOID = "ExportStmtsPanel_AcctChoice";
		private const string SETTING_FILTERNAME = "ExportStmtsPanel_FilterName";
		private const string SETTING_NOTYETEXPORTED = "ExportStmtsPanel_NotYetExported";
		private const string SETTING_FROMDATE = "ExportStmtsPanel_FromDate";
		private const string SETTING_TODATE = "ExportStmtsPanel_ToDate";
		private const string SETTING_FOLDER = "ExportStmtsPanel_Folder";
	
		public ExportStmtsPanel(Model aModel)
			: base(aModel)
		{
			m_aSettings = App.Singleton.Settings;
		}
		
		// Form Methods
		public override string FormSubmitButtonText
		{
			get { return Txt.Get("ExportStmtsPanel_ExportButton"); }
		}
		
		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("ExportStmtsPanel_FormTitle");

			AddHeader(Txt.Get("ExportStmtsPanel_Heading"));
			string sInfoText = Txt.TryGet("ExportStmtsPanel_InfoText");
			if(!String.IsNullOrEmpty(sInfoText))
			{
				AddSmallText(sInfoText);
			}
			
			// Show a warning to the user.
			AddStaticComponent(null, Txt.Get("ExportStmtsPanel_Warning")).IconName = "status_info";
			AddSmallText(String.Empty);
						
			// Add the export settings
			m_aAcctSelectorComp = AddSelectorComponent(Txt.Get("ExportStmtsPanel_AcctLabel"));
			m_aAcctSelectorComp.Mandatory = true;

			m_aExportUpdateCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("ExportStmtsPanel_CheckBoxText"));
			m_aExportUpdateCheckBox.CheckedChanged += new EventHandler(CheckBoxComp_CheckedChanged);

			m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportStmtsPanel_FromLabel"));
			m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportStmtsPanel_ToLabel"));
			m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ExportStmtsPanel_FileFormatLabel"));
			m_aFileFormatSelectorComp.Mandatory = true;
			m_aFolderPickerComp = AddFolderPickerComponent(Txt.Get("ExportStmtsPanel_FolderPickerLabel"));
			m_aFolderPickerComp.Mandatory = true;
			
		}

		protected override void OnFormFillIn(Object aObject)
		{
			// Fill in the account choice list.
			AcctChoice[] aChoiceList = ModelSession.Singleton.GetChoices();
			List<FormSelectorItem> aItemList = new List<FormSelectorItem>(aChoiceList.Length);
			int nSavedChoiceOID = m_aSettings.GetIntValue(SETTING_ACCTCHOICEOID, 0);
			int nSelectedItem = 0;
			
			void __AddChoice(AcctChoice aChoice, String sItemText)
			{
				aItemList.Add(new FormSelectorItem(aChoice, sItemText, 
					null, null, null, FormSelectorItemFlags.Enabled | FormSelectorItemFlags.Option));
				
				// The last item whose OID matches the saved one is preselected; with no match the
				// first item stays selected.
				if(aChoice.OID == nSavedChoiceOID)
				{
					nSelectedItem = aItemList.Count-1;
				}
			}

			foreach(AcctChoice aChoice in aChoiceList)
			{
				switch(aChoice.ChoiceType)
				{
					case AcctChoiceType.AcctGroup:
					case AcctChoiceType.AcctSet:
						__AddChoice(aChoice, aChoice.ListPrimaryText);
						break;
						
					case AcctChoiceType.AllAccts:
						Acct aAcct = (Acct) aChoice;
						if(aAcct.Stmt != null)
						{
							if(aAcct.IBAN != null || aAcct.AcctNo != null)
							{
								// Accounts inside a group are indented under their group entry in
								// the list.
								String sAcctName = (aAcct.Group != null) ? "     " : String.Empty;
								sAcctName += aAcct.ListPrimaryText;
								__AddChoice(aChoice, sAcctName);
							}
						}
						break;
				}
			}
			
		 	m_aAcctSelectorComp.SetItems(aItemList.ToArray());
			m_aAcctSelectorComp.SelectedIndex = nSelectedItem;

			// Fill in the selection of exportable file formats.
			_FillFilterSelection();

			m_aExportUpdateCheckBox.Checked = m_aSettings.GetBoolValue(SETTING_NOTYETEXPORTED);
			
			m_aFromDateComp.Date = m_aSettings.GetDateTimeValue(SETTING_FROMDATE);
			m_aToDateComp.Date = m_aSettings.GetDateTimeValue(SETTING_TODATE);
			m_aFolderPickerComp.FolderPath = m_aSettings.GetValue(SETTING_FOLDER);
		}
				
		protected override bool OnFormAcceptable()
		{
			bool fResult = base.OnFormAcceptable();
			
			// Only when both dates are enabled and set is their order checked; an empty date,
			// stored as DateTime.MinValue, leaves the base result untouched.
			if (m_aFromDateComp.Enabled && m_aFromDateComp.Date > DateTime.MinValue &&
				m_aToDateComp.Enabled && m_aToDateComp.Date > DateTime.MinValue)
				fResult = fResult && m_aFromDateComp.Date <= m_aToDateComp.Date;
			
			return (fResult);
		}

		protected override void OnFormReadOut(Object aObject)
		{
			AcctChoice aChoice = (AcctChoice) m_aAcctSelectorComp.SelectedItem.Object;

			// Import-/ExportFilter
			ImportExport aExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;

			// Target Folder
			String sFolderPath = m_aFolderPickerComp.FolderPath;

			// Save choices for next time.
			m_aSettings.SetIntValue(SETTING_ACCTCHOICEOID, aChoice.OID);
			m_aSettings.SetValue(SETTING_FILTERNAME, aExport.FilterName);
			m_aSettings.SetBoolValue(SETTING_NOTYETEXPORTED, m_aExportUpdateCheckBox.Checked);
			m_aSettings.SetDateTimeValue(SETTING_FROMDATE, m_aFromDateComp.Date, false);
			m_aSettings.SetDateTimeValue(SETTING_TODATE, m_aToDateComp.Date, false);
			m_aSettings.SetValue(SETTING_FOLDER, sFolderPath);

			// Lets do the export
			Acct[] aAcctList = aChoice.GetAccts();

			// Fill in the dates to export
			DateTime tFromDate;
			DateTime tToDate;
			if(m_aExportUpdateCheckBox.Checked)
			{
				// We export a date span starting at the earliest possible date and ending on the actual day (Today).
				tFromDate = DateTime.MinValue;
				// Upper bound is today, so entries dated in the future are left out.
				tToDate = DateTime.Today;
			}
			else
			{
				// We export the date span from (inclusive) to (inclusive).
				tFromDate = m_aFromDateComp.Date;
				if(m_aToDateComp.Date >= m_aFromDateComp.Date)	
					tToDate = m_aToDateComp.Date;
				else
					tToDate = DateTime.Today;
			}

			// Now set up counters for the reporting result at the end. 
			int nExports = 0;
			int nNoExports = 0;
			int nFails = 0;
			
			foreach(Acct aAcct in aAcctList)
			{
				// Same filter as the account list, so a group or collection only exports accounts
				// that have a statement and an IBAN or account number.
				if(aAcct.Stmt != null)
				{
					if(aAcct.IBAN != null || aAcct.AcctNo != null)
					{
						// Each account gets its own file; one failing account does not stop the
						// others.
						int nResult = _ExportStmt(aAcct, aExport, tFromDate, tToDate, sFolderPath);
						if(nResult < 0)
						{
							nFails++;								// something is wrong, we could not export the entries
						}	
						else if(nResult == 0)
						{
							nNoExports++;							// not really an error, no entries match
						}							
						else
						{
							nExports++;								// success
						}
					}
				}
			}
			
			// Create the report string and show information.
			String sInfo;
			if(nExports == 0)
				sInfo = Txt.Get("ExportStmtsPanel_ExportsSucceededNone");	
			else if(nExports == 1)
				sInfo = Txt.Format("ExportStmtsPanel_ExportsSucceededOne", sFolderPath);	
			else
				sInfo = Txt.Format("ExportStmtsPanel_ExportsSucceeded", nExports, sFolderPath);	

			// Empty accounts are reported separately and do not count as failures.
			if (nNoExports == 1)
				sInfo += Environment.NewLine + Txt.Get("ExportStmtsPanel_ExportsEmptyOne");
			else if (nNoExports > 1)
				sInfo += Environment.NewLine + Txt.Format("ExportStmtsPanel_ExportsEmpty", nNoExports);
			
			if(nFails == 1)
                sInfo += Environment.NewLine + Txt.Get("ExportStmtsPanel_ExportsFailedOne");
            else if(nFails > 1)
                sInfo += Environment.NewLine + Txt.Format("ExportStmtsPanel_ExportsFailed", nFails);

			ShowInfo(FormTitle, sInfo);
		}
		
		/// <summary>
		/// Returns the number of entries written, 0 when none matched and no file is created, or -1
		/// when writing failed.
		/// </summary>
		int _ExportStmt(Acct aAcct, ImportExport aExport, DateTime tFromDate, DateTime tToDate, String sFolderPath)
		{
			String sFileName = _BuildFileName(aAcct, aExport);
            string sFilePath = Path.Combine(sFolderPath, sFileName);

			// Setup the Filter for the export, e.g. only exportable (not-yet-exported/imported) entries								
			bool fExportUpdate = m_aExportUpdateCheckBox.Checked;
			List<AcctStmtEntry> aEntryList = new List<AcctStmtEntry>();
			SwiftBalance aSwiftBalance = aAcct.Stmt.Export(
					aEntryList, 
					tFromDate, 
					tToDate, 
					AcctStmtEntrySplit.None, 
					delegate(AcctStmtEntry aEntry)
						{
							if(aEntry.BookingStatus == AcctStmtEntryStatus.Booked)
							{
								if(!aEntry.EntryDate.IsNull)
								{
									// With the "not yet exported" option only entries without the
									// exported flag pass; otherwise every booked, dated entry in
									// the range passes.
									if(!fExportUpdate || !aEntry.ExportedToBooks)
										return true;
								}
							}
							return false;
						});

			// Write the line items
			int nLineItems = aEntryList.Count;
			if(nLineItems > 0)
			{
				ImportExportResult aWriteResult = aExport.ExportStmt(sFilePath, aAcct, aSwiftBalance, aEntryList);
				if(aWriteResult.IsSuccess)
				{
					// Entries are flagged as exported only after the file was written
					// successfully, so a failed write leaves them eligible for the next run.
					aAcct.Stmt.BeginUpdate();
					foreach(AcctStmtEntry aEntry in aEntryList)
					{
						aEntry.ExportedToBooks = true;
					}
					aAcct.Stmt.EndUpdate();
				}									
				else
				{
					// On failure no entry is flagged, so the same entries are offered again next
					// time.
					nLineItems = -1;	// Failure marked by a negative result
				}
			}
			
			return nLineItems;
		}
		
		void _FillFilterSelection()
		{
			String sFilterName = m_aSettings.GetValue(SETTING_FILTERNAME);
			// With no saved filter name the current selection is used; on first fill this may also
			// be null, and then the first format is selected.
			if(sFilterName == null)
			{
				ImportExport aExport = (ImportExport) m_aFileFormatSelectorComp.SelectedObject;
				if(aExport != null)
					sFilterName = aExport.ToString();
			}
			
			// We will NOT provide the import-filter supplemental (Csv-File), as we will not use
			// in exporting account statements.

			List<ImportExport> aExportList = new List<ImportExport>();
			aExportList.Add(new ImportExportSupa());
			aExportList.Add(new ImportExportSupa(true));
			aExportList.Add(new ImportExportJson());
			aExportList.Add(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v02));
			aExportList.Add(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v08));
			aExportList.Add(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt053v02));
			aExportList.Add(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt053v08));
			aExportList.Add(new ImportExportMT940());
	
			// Now show all File-Selection-Filters that matter
			m_aFileFormatSelectorComp.SetObjects(aExportList.ToArray());

			// Select the chosen entry
			int nFileFormatEntry = 0;
			for(int i = 0; i < aExportList.Count; i++)
			{
				// The saved name is matched against FilterName, while the fallback above uses
				// ToString(), so the two only match when they agree.
				if(aExportList[i].FilterName == sFilterName)
				{
					nFileFormatEntry = i;
					break;
				}
			}

			m_aFileFormatSelectorComp.SelectedIndex = nFileFormatEntry;
		}
		
		private void CheckBoxComp_CheckedChanged(object sender , EventArgs e)
		{
			// Checked means hide the start and end dates on the form.
			if(m_aExportUpdateCheckBox.Checked)
			{
				m_aFromDateComp.Visible = false;
				m_aToDateComp.Visible = false;
			}
			// Unchecked means show the start and end dates on the form.
			else
			{
				m_aFromDateComp.Visible = true;
				m_aToDateComp.Visible = true;
			}
		}
		
		/// <summary>
		/// Example: 2024-05-31_C53_DE00123_EUR_142530.xml for a CAMT.053 export at 14:25:30. The
		/// time part keeps repeated exports on one day from sharing a name.
		/// </summary>
		private static string _BuildFileName(Acct aAcct, ImportExport aExport)
		{
			String sFileName = null;			
			
			String sExportDate = null;		// yyyy-MM-dd
			String sExportProvision = null;	// SUPA|JSON|C52|C53|STA
			String sExportTime = null;	    // HHmmss
			// Starts empty so an account with no IBAN, number or BIC still yields a file name.
			String sExportAccount = string.Empty;
			String sExportCurrency = null;	// Acct.CurrencyCode or EUR
			String sExtension = null;

			sExportDate = DateTime.Today.ToString("yyyy-MM-dd");
			sExportTime = DateTime.Now.ToString("HHmmss");
			
			// Determine provision
			switch(aExport.FilterIdentifier)
			{
				case "com.galvira.supa":
				case "com.galvira.supa.csv":
					sExportProvision = "SUPA";
					break;
				case "com.galvira.supa.json":
					sExportProvision = "JSON";
					break;
				case "org.iso20022.camt052.02.xml":
				case "org.iso20022.camt052.08.xml":
					sExportProvision = "C52";
					break;
				case "org.iso20022.camt053.02.xml":
				case "org.iso20022.camt053.08.xml":
					sExportProvision = "C53";
					break;
				case "com.swift.mt940.sta":
					sExportProvision = "STA";
					break;
			}

			// Bank-Account identification
			if(aAcct.IBAN != null)
			{
				sExportAccount = aAcct.IBAN;
			} 
			else if(aAcct.AcctNo != null)
			{
				// Without an IBAN the bank code, if any, prefixes the account number with a dot.
				if(aAcct.BankCode != null)
					sExportAccount = aAcct.BankCode + ".";
				sExportAccount += aAcct.AcctNo;
			}
			else if(aAcct.BIC11 != null)
			{
				sExportAccount = aAcct.BIC11;
			}
			
			// MonetaryObject.CurrencyCode is mandatory but to be on the safe side, we specify a default (EUR)
			sExportCurrency = string.IsNullOrEmpty(aAcct.CurrencyCode) ? "EUR" : aAcct.CurrencyCode;			
			
			// All export formats only live together with a filter name, it is save to take the suffix for the file selection
			sExtension = "." + aExport.FilterSuffix;
			
			// Finally build filename
			sFileName = sExportDate + "_" + 
				sExportProvision + "_" + 
				sExportAccount + "_" + 
				sExportCurrency + "_" +
				sExportTime + 
				sExtension;

			return (sFileName);
		}

	}
}
