/*
 * Builds a form for exporting one kind of banking data (statements, payees, payers, payments,
 * invoices, categories, portfolio items or transactions, accounts) to a file through an
 * ImportExport format. OnFormCreate builds the components and wires their events, and OnFormFillIn
 * then restores the last choices from the app settings. Each change of subject goes through
 * _SelectSubject, which shows or hides the account, date and split components, rebuilds the format
 * list and calls _UpdateFileName. The export button validates the form and hands _ExportToPath to
 * the file-save component. _ExportToPath dispatches on the subject, reports the result and, only
 * on success, writes the choices back under the SETTING_ keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Charting;
using Galvira.Forms;

namespace Galvira.BankingForms {

/// <summary>
/// Every component field is assigned in OnFormCreate, except the filter id box, which may stay
/// null; the handlers and helpers below assume OnFormCreate has run first.
/// </summary>
public sealed class ExportPanel : BankingPanelImpl {

	public ExportPanel(Model aModel)
		: base(aModel) {
	}

	/// <summary>
	/// The order of the Add calls sets the order on screen; each component that is toggled or read
	/// later is kept in a field.
	/// </summary>
	protected override void OnFormCreate() {
		// Set panel title
		FormTitle = Txt.Get("ExportPanel_FormTitle");
		// Add form components ...
		AddHeader(Txt.Get("ExportPanel_DataType"));
		// The subject selector has no label and opens as a dialog; its items carry
		// ImportExportSupports values, which _GetSubject casts back.
		m_aSubjectSelectorComp = AddSelectorComponent(null);
		m_aSubjectSelectorComp.Mandatory = true;
		m_aSubjectSelectorComp.Flags = FormSelectorComponentFlags.SelectorDialog;
		m_aSubjectSelectorComp.SetItems(_GetSelectorItems());
		m_aSubjectSelectorComp.ItemSelected += SubjectSelectorComp_ItemSelected;
		// The account header and selector are shown and hidden as a pair by _SelectSubject.
		m_aAcctHeader = AddHeader(Txt.Get("ExportPanel_AcctHeader"));
		m_aAcctSelectorComp = AddAcctSelectorComponent(null);
		m_aAcctSelectorComp.Mandatory = true;
		m_aAcctSelectorComp.Accts = Model.Accts.GetAccts(AcctTypes.All,
			true, true, AcctFlags.ShowAcctHolderName);
		m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
		// The header, advice text and both date pickers are shown together only for subjects that
		// use a date range.
		m_aDateRangeHeader = AddHeader(Txt.Get("ExportPanel_DateRangeHeader"));
		m_aDateRangeAdvice = AddSmallText(Txt.Get("ExportPanel_DateRangeAdvice"));
		m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_FromLabel"));
		m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_ToLabel"));
		m_aExportSplitsSelectorComp = AddSelectorComponent(
			Txt.Get("ExportPanel_SplitsLabel"));
		m_aExportSplitsSelectorComp.Mandatory = true;
		m_aExportSplitsSelectorComp.SetItems(_GetSplitItems());
		AddHeader(Txt.Get("ExportPanel_FileHeader"));
		m_aFileFormatSelectorComp = AddSelectorComponent(
			Txt.Get("ExportPanel_FileFormatLabel"));
		m_aFileFormatSelectorComp.Mandatory = true;
		m_aFileFormatSelectorComp.SelectedIndexChanged +=
			FileFormatSelectorComp_SelectedIndexChanged;
		// The filter id box exists only when this platform test passes and ModelOEM.NoCmd is
		// false, so code that touches it must check for null.
		if (((App.Singleton.Platform & (AppPlatform.Windows |
				AppPlatform.Windows)) != 0) && !ModelOEM.NoCmd) {
			m_aFilterIdTextComp = AddTextComponent(
				Txt.Get("ExportPanel_FilterIdLabel"));
			// The box is disabled because it only displays the selected format's FilterIdentifier.
			m_aFilterIdTextComp.Enabled = false;
		}
		m_aFileSaveComp = AddFileSaveComponent(
			Txt.Get("ExportPanel_FileNameLabel"));
		m_aFileSaveComp.Mandatory = true;
		m_aExportButton = AddActionButtonComponent();
		m_aExportButton.Style = FormMessageStyle.Success;
		m_aExportButton.IconName = "ActionBullet";
		m_aExportButton.PrimaryText = Txt.Get("ExportPanel_ExportButton");
		// From here on, OnFormAcceptableChanged keeps Enabled equal to FormAcceptable.
		m_aExportButton.Enabled = true; // initial state
		m_aExportButton.Click += ExportButton_Click;
	}

	private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e) {
		// Select header/components to show/hide based on what
		_SelectSubject(_GetSubject());
	}

	private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e) {
		// Update file name
		_UpdateFileName();
	}

	/// <summary>
	/// A format change refreshes the filter id display and the file name, because the suffix and
	/// MIME type come from the format; with no format selected, the ?. clears the box to null.
	/// </summary>
	private void FileFormatSelectorComp_SelectedIndexChanged(object sender, EventArgs e) {
		if (m_aFilterIdTextComp != null) {
			ImportExport vExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
			m_aFilterIdTextComp.Text = vExport?.FilterIdentifier;
		}
		_UpdateFileName();
	}

	/// <summary>
	/// aObject may be an Acct to preselect; any other object or null falls back to the account
	/// saved by the last successful export. The subject falls back to the integer 2 when nothing is
	/// stored.
	/// </summary>
	protected override void OnFormFillIn(object aObject) {
		ImportExportSupports nSubject;
		Acct lgAcct = aObject as Acct;
		AppSettings aSettings = App.Singleton.Settings;
		// Try to restore subject
		nSubject = (ImportExportSupports)
			aSettings.GetIntValue(SETTING_EXPORTSUBJECT, 2);
		// Select subject ...
		m_aSubjectSelectorComp.SelectedObject = nSubject;
		// Prepare other components ...
		_SelectSubject(nSubject);
		// Try to restore acct if none has been passed in ...
		if (lgAcct == null) {
			// An OID of 0 means no account was saved; if GetAcct finds nothing, lgAcct stays null
			// and the account selector keeps its current value.
			int nLastAcctOID = aSettings.GetIntValue(SETTING_EXPORTACCTOID, 0);
			if (nLastAcctOID != 0) {
				lgAcct = Model.Accts.GetAcct(nLastAcctOID);
			}
		}
		// Fill in acct
		if (lgAcct != null) {
			m_aAcctSelectorComp.SelectedAcct = lgAcct;
		}
		// Fill in splits
		AcctStmtEntrySplit nSplits = (AcctStmtEntrySplit)
			aSettings.GetIntValue(SETTING_EXPORTSPLITS,
			(int)AcctStmtEntrySplit.Master);
		// Splits default to Master when nothing is stored.
		m_aExportSplitsSelectorComp.SelectedObject = nSplits;
		// Try to restore file format ...
		string sFilterName = aSettings.GetValue(SETTING_EXPORTFILTERNAME);
		// The format is matched by its display text; a null or empty saved name keeps whatever
		// _SelectSubject left selected.
		if (!string.IsNullOrEmpty(sFilterName)) {
			m_aFileFormatSelectorComp.Text = sFilterName;
		}
		// Prepare other components ...
		_UpdateFileName();
	}

	/// <summary>
	/// The export button follows the acceptability of the whole form.
	/// </summary>
	protected override void OnFormAcceptableChanged(EventArgs e) {
		m_aExportButton.Enabled = FormAcceptable;
		base.OnFormAcceptableChanged(e);
	}

	protected override bool OnFormAcceptable() {
		bool fAcceptable = base.OnFormAcceptable();
		// The range is checked only when both pickers are enabled and set; a blank end (MinValue)
		// counts as open-ended and is accepted. Example: from 1 March and to 28 February makes the
		// form unacceptable. When the range is checked, its result is combined with the base verdict.
		if (m_aFromDateComp.Enabled && (m_aFromDateComp.Date > DateTime.MinValue) &&
				m_aToDateComp.Enabled && (m_aToDateComp.Date > DateTime.MinValue)) {
			// Check that date range is valid ...
			fAcceptable = fAcceptable && (m_aFromDateComp.Date <= m_aToDateComp.Date);
		}
		return fAcceptable;
	}

	/// <summary>
	/// Checks that the selected account has the part the subject needs, and returns a message or
	/// null. The else-if chain stops at the first flag that matches, so statements are tested
	/// before payments, files and portfolio. With no account selected, no check is made here.
	/// </summary>
	protected override string OnFormValidate(object aObject) {
		ImportExportSupports nSubject = _GetSubject();
		Acct lgAcct = m_aAcctSelectorComp.SelectedAcct;
		if (lgAcct != null) {
			if ((nSubject & ImportExportSupports.ImportStmt) != 0) {
				if (lgAcct.Stmt == null) {
					return Txt.Get("ExportPanel_NeedAcctStmt");
				}
			}
			else if ((nSubject & ImportExportSupports.ImportPaymts) != 0) {
				if (lgAcct.Paymts == null) {
					return Txt.Get("ExportPanel_NeedAcctPaymts");
				}
			}
			else if ((nSubject & (ImportExportSupports.ImportFile |
					ImportExportSupports.ExportFiles)) != 0) {
				if (lgAcct.Files == null) {
					return Txt.Get("ExportPanel_NeedAcctFiles");
				}
			}
			else if ((nSubject & (ImportExportSupports.ImportPortfItems |
					ImportExportSupports.ImportPortfTxns)) != 0) {
				if (lgAcct.Portf == null) {
					return Txt.Get("ExportPanel_NeedAcctPortf");
				}
			}
		}
		return null; // OK!
	}

	/// <summary>
	/// Any validation message is shown as an alert and nothing is written. Otherwise the file-save
	/// component is given _ExportToPath as the writer, plus an empty second callback.
	/// </summary>
	private void ExportButton_Click(object sender, EventArgs e) {
		FormComponent aInvalidComp;
		string sError = FormValidate(out aInvalidComp);
		if (sError != null) {
			ShowAlert(null, sError);
			return;
		}
		m_aFileSaveComp.SaveFile(_ExportToPath, () => {});
	}

	/// <summary>
	/// Returns whether the export succeeded. Without a selected format it returns false at once,
	/// with no message and no saved settings.
	/// </summary>
	private bool _ExportToPath(string sFilePath) {
		ImportExportSupports nSubject = _GetSubject();
		Acct lgAcct = m_aAcctSelectorComp.SelectedAcct;
		DateTime dtmFrom = m_aFromDateComp.Date;
		DateTime dtmUntil = m_aToDateComp.Date;
		ImportExport aExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
		if (aExport == null) {
			return false;
		}
		ImportExportResult rSuccess;
		try {
			// The switch needs an exact match, unlike the flag tests elsewhere, so a subject that
			// combines flags or is not listed falls to default and fails.
			switch (nSubject) {
			case ImportExportSupports.ExportAccts:
				rSuccess = aExport.ExportAccts(sFilePath, Model.Accts.GetAccts(
					AcctTypes.All, true,
					true, AcctFlags.ShowAcctHolderName));
				break;
			case ImportExportSupports.ImportStmt:
				rSuccess = _ExportStmt(aExport, sFilePath);
				break;
			case ImportExportSupports.ImportPayees:
				PayeeTypes nTypes = PayeeTypes.Payee | PayeeTypes.Payee;
				rSuccess = aExport.ExportPayees(sFilePath, Model.Payees.GetPayees(
					nTypes, null));
				break;
			case ImportExportSupports.ImportPayers:
				rSuccess = aExport.ExportPayers(sFilePath, Model.Payers.GetPayers(
					null, true));
				break;
			case ImportExportSupports.ImportCategories:
				rSuccess = aExport.ExportCategories(sFilePath, Model.Categories);
				break;
			// Only payments in the three outbox states are exported, over the whole date range.
			case ImportExportSupports.ImportPaymts:
				rSuccess = aExport.ExportPaymts(sFilePath,
					lgAcct.Paymts.GetPaymts(AcctPaymtState.OutboxRemittSent |
					AcctPaymtState.OutboxRemitt | AcctPaymtState.OutboxCancelPostdatedRemitt,
					BatchPaymtTypes.Null, DateTime.MinValue,
					DateTime.MaxValue));
				break;
			case ImportExportSupports.ImportPortfItems:
				rSuccess = aExport.ExportPortfItems(sFilePath, lgAcct,
					lgAcct.Portf.GetPortfItems());
				break;
			case ImportExportSupports.ImportPortfTxns:
				// A blank "to" date means no upper bound. For example, from 1 January with no end
				// date exports every transaction from 1 January onward.
				if (dtmUntil == DateTime.MinValue) {
					dtmUntil = DateTime.MaxValue;
				}
				rSuccess = aExport.ExportPortfTxns(sFilePath, lgAcct,
					dtmFrom, dtmUntil,
					lgAcct.PortfTxns.Select(dtmFrom, dtmUntil));
				break;
			case ImportExportSupports.ImportInvoices:
				rSuccess = aExport.ExportInvoices(sFilePath,
					Model.Invoices.GetInvoices());
				break;
			default:
				rSuccess = ImportExportResult.Failure;
				break;
			}
		}
		catch (Exception ex) {
			App.Singleton.Logging.Exception(ex, "Export");
			rSuccess = new ImportExportResult(ex);
		}
		string sMessage = rSuccess.GetExportResultText();
		if (sMessage != null) {
			// The message title uses only the file name, not the full path.
			string sFileName = System.IO.Path.GetFileName(sFilePath);
			ShowInfo(sFileName, sMessage);
		}
		if (rSuccess.IsSuccess) {
			// Remember ...
			AppSettings aSettings = App.Singleton.Settings;
			aSettings.SetIntValue(SETTING_EXPORTSUBJECT, (int)nSubject);
			if (lgAcct != null) {
				aSettings.SetIntValue(SETTING_EXPORTACCTOID, lgAcct.OID);
			}
			// Splits are saved only when their selector is enabled, which _SelectSubject allows
			// only for statement subjects.
			if (m_aExportSplitsSelectorComp.Enabled) {
				aSettings.SetIntValue(SETTING_EXPORTSPLITS, (int)(AcctStmtEntrySplit)
					m_aExportSplitsSelectorComp.SelectedObject);
			}
			// OnFormFillIn writes this FilterName back into the format selector's Text.
			aSettings.SetValue(SETTING_EXPORTFILTERNAME, aExport.FilterName);
		}
		return rSuccess.IsSuccess;
	}

	/// <summary>
	/// Collects statement entries for the selected range and split mode. The last argument to
	/// Export is true when no "to" date is set, and Export also returns the balance passed to
	/// ExportStmt.
	/// </summary>
	private ImportExportResult _ExportStmt(ImportExport aExport,
			string sFilePath) {
		Acct lgAcct = m_aAcctSelectorComp.SelectedAcct;
		DateTime dtmFrom = m_aFromDateComp.Date;
		DateTime dtmUntil = m_aToDateComp.Date;
		AcctStmtEntrySplit nSplits = (AcctStmtEntrySplit)
			m_aExportSplitsSelectorComp.SelectedObject;
		List<AcctStmtEntry> vStmtEntrys = new List<AcctStmtEntry>();
		Galvira.Swift.SwiftBalance hBalance =
			lgAcct.Stmt.Export(vStmtEntrys, dtmFrom, dtmUntil, nSplits,
			dtmUntil == DateTime.MinValue);
		// An empty selection is reported as Uninitialized with its own message rather than writing
		// an empty file; IsSuccess then decides whether the choices get remembered.
		if (vStmtEntrys.Count == 0) {
			return new ImportExportResult(ImportExportResultCode.Uninitialized,
				Txt.Get("ExportPanel_NoStmtEntries"));
		}
		// Then export ...
		return aExport.ExportStmt(sFilePath, lgAcct, hBalance, vStmtEntrys);
	}

	/// <summary>
	/// With nothing selected, statements are assumed, which also drives the file name and the
	/// visible components.
	/// </summary>
	private ImportExportSupports _GetSubject() {
		// Get 'subject' to export ...
		object oSelected = m_aSubjectSelectorComp.SelectedObject;
		if (oSelected != null) {
			return (ImportExportSupports)oSelected;
		}
		return ImportExportSupports.ImportStmt; // Fall back
	}

	/// <summary>
	/// Toggles three groups of components by flag: the account group for statements, payments and
	/// portfolio subjects; the date range for statements and portfolio transactions; the splits
	/// selector for statements only. Disabled pickers are skipped by OnFormAcceptable's range
	/// check.
	/// </summary>
	private void _SelectSubject(ImportExportSupports nWhat) {
		// Select header/components to show/hide based on what
		if ((nWhat & (ImportExportSupports.ImportStmt |
				ImportExportSupports.ImportPaymts |
				ImportExportSupports.ImportPortfItems |
				ImportExportSupports.ImportPortfTxns)) != 0) {
			m_aAcctHeader.Visible = true;
			m_aAcctSelectorComp.Visible = true;
			m_aAcctSelectorComp.Enabled = true;
		}
		else {
			m_aAcctHeader.Visible = false;
			m_aAcctSelectorComp.Visible = false;
			m_aAcctSelectorComp.Enabled = false;
		}
		if ((nWhat & (ImportExportSupports.ImportStmt |
				ImportExportSupports.ImportPortfTxns)) != 0) {
			m_aDateRangeHeader.Visible = true;
			m_aDateRangeAdvice.Visible = true;
			m_aFromDateComp.Visible = true;
			m_aFromDateComp.Enabled = true;
			m_aToDateComp.Visible = true;
			m_aToDateComp.Enabled = true;
		}
		else {
			m_aDateRangeHeader.Visible = false;
			m_aDateRangeAdvice.Visible = false;
			m_aFromDateComp.Visible = false;
			m_aFromDateComp.Enabled = false;
			m_aToDateComp.Visible = false;
			m_aToDateComp.Enabled = false;
		}
		if (nWhat.HasFlag(ImportExportSupports.ImportStmt)) {
			m_aExportSplitsSelectorComp.Visible = true;
			m_aExportSplitsSelectorComp.Enabled = true;
		}
		else {
			m_aExportSplitsSelectorComp.Visible = false;
			m_aExportSplitsSelectorComp.Enabled = false;
		}
		// Select file format ...
		string sSelected = m_aFileFormatSelectorComp.Text;
		// Amend file format selection
		ImportExport[] vExports = ImportExportFactory.CreateAll(Model, nWhat).ToArray();
		// The formats offered for the subject are sorted with ImportExportNameComparer.
		Array.Sort(vExports, new ImportExportNameComparer());
		m_aFileFormatSelectorComp.SetObjects(vExports);
		// The previous text is set again so the same format stays selected when the new subject
		// also offers it.
		m_aFileFormatSelectorComp.Text = sSelected;
		_UpdateFileName();
	}

	private void _UpdateFileName() {
		ImportExportSupports nSubject = _GetSubject();
		Acct lgAcct = m_aAcctSelectorComp.SelectedAcct;
		string sFileName = ImportExport.GetTitle(nSubject);
		string sSuffix = null;
		string sMimeType = "*/*";
		if ((nSubject == ImportExportSupports.ImportStmt) && (lgAcct != null) &&
				!string.IsNullOrEmpty(lgAcct.AcctNo)) {
			sFileName = lgAcct.AcctNo;
		}
		ImportExport aSelected = (ImportExport)m_aFileFormatSelectorComp.SelectedObject;
		if (aSelected != null) {
			sSuffix = "." + aSelected.FilterSuffix;
			sFileName += sSuffix;
			if (!string.IsNullOrEmpty(aSelected.MimeType)) {
				sMimeType = aSelected.MimeType;
			}
		}
		m_aFileSaveComp.Text = sFileName;
		m_aFileSaveComp.DefaultFileNameExtension = sSuffix;
		m_aFileSaveComp.MimeType = sMimeType;
	}

	/// <summary>
	/// Statements and portfolio items are always offered. Payees, payers and payments also need
	/// NoOrders to be false, and the other items depend on their own ModelOEM flags. Accounts are
	/// offered only when the session model already holds at least one account.
	/// </summary>
	private static FormSelectorItem[] _GetSelectorItems() {
		List<FormSelectorItem> vItems = new List<FormSelectorItem>();
		void __Add(ImportExportSupports nWhat) {
			// Each item carries the subject value as its object, which _GetSubject casts back,
			// along with its title and view name.
			FormSelectorItem item = new FormSelectorItem(nWhat,
				ImportExport.GetTitle(nWhat),
				null, ViewName.GetViewName(ImportExport.GetViewID(nWhat)), null,
				FormSelectorItemFlags.Selectable | FormSelectorItemFlags.Exportable);
			vItems.Add(item);
		}
		__Add(ImportExportSupports.ImportStmt);
		if (!ModelOEM.NoOrders) {
			if (!ModelOEM.NoPayees) {
				__Add(ImportExportSupports.ImportPayees);
			}
			if (!ModelOEM.NoPayers) {
				__Add(ImportExportSupports.ImportPayers);
			}
			if (!ModelOEM.NoAcctPaymts) {
				__Add(ImportExportSupports.ImportPaymts);
			}
		}
		if (!ModelOEM.NoInvoices) {
			__Add(ImportExportSupports.ImportInvoices);
		}
		if (!ModelOEM.NoCategories) {
			__Add(ImportExportSupports.ImportCategories);
		}
		// Portf ...
		__Add(ImportExportSupports.ImportPortfItems);
		if (!ModelOEM.NoAcctPortfTxns) {
			__Add(ImportExportSupports.ImportPortfTxns);
		}
		if (ModelSession.Singleton.Model.Accts.Count > 0) {
			__Add(ImportExportSupports.ExportAccts);
		}
		return vItems.ToArray();
	}

	/// <summary>
	/// Two split choices; OnFormFillIn falls back to Master.
	/// </summary>
	private static FormSelectorItem[] _GetSplitItems() {
		List<FormSelectorItem> vItems = new List<FormSelectorItem>() {
			new FormSelectorItem(AcctStmtEntrySplit.Master,
				Txt.Get("ExportPanel_SplitMaster"), null, null, null,
				FormSelectorItemFlags.Selectable | FormSelectorItemFlags.Exportable),
			new FormSelectorItem(AcctStmtEntrySplit.Slave,
				Txt.Get("ExportPanel_SplitSlave"), null, null, null,
				FormSelectorItemFlags.Selectable | FormSelectorItemFlags.Exportable),
		};
		return vItems.ToArray();
	}

	/// <summary>
	/// Setting keys: the subject, account OID and split mode are stored as ints, the format as its
	/// FilterName string.
	/// </summary>
	private const string SETTING_EXPORTSUBJECT = "ExportPanel_Subject";
	private const string SETTING_EXPORTACCTOID = "ExportPanel_Acct";
	private const string SETTING_EXPORTFILTERNAME = "ExportPanel_FilterName";
	private const string SETTING_EXPORTSPLITS = "ExportPanel_Splits";

		private FormSelectorComponent m_aSubjectSelectorComp;
		private FormComponent m_aAcctHeader;
		private AcctSelectorComponent m_aAcctSelectorComp;
		private FormComponent m_aDateRangeHeader;
		private FormComponent m_aDateRangeAdvice;
		private FormDateComponent m_aFromDateComp;
		private FormDateComponent m_aToDateComp;
		private FormSelectorComponent m_aExportSplitsSelectorComp;
		private FormSelectorComponent m_aFileFormatSelectorComp;
		private FormTextComponent m_aFilterIdTextComp;
		private FormFileSaveComponent m_aFileSaveComp;
		private FormActionButtonComponent m_aExportButton;
}

} // Galvira.BankingForms
