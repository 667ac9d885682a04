/*
 * Builds and runs a form that exports one kind of banking data to a file the user picks: account
 * statements, accounts, payees, payers, categories, account payments, portfolios or invoices. The
 * chosen subject drives which account and date fields are shown, which export formats are offered,
 * and the suggested file name, extension and MIME type. Pressing Export validates the form, lets
 * the file-save component ask for a path, and then runs the matching exporter in _ExportToPath.
 * After a successful export, the subject, account, split mode and format name are stored in app
 * settings, and OnFormFillIn reads them back the next time the form opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using AppKit;

namespace Galvira.BankingForms
{
    using Galvira.AppBase;
    using Galvira.Forms;
    using Galvira.FinModel;
    using Galvira.Charting;
    using Galvira.Forms.Mac;
    using System.IO;

    public sealed class ExportPanel : BankingPanelImpl
    {
        /// <summary>
        /// The form components are created in OnFormCreate and shown, hidden or enabled by
        /// _SelectSubject, so every method after OnFormCreate expects them to be non-null. The one
        /// exception is m_aFilterIdTextComp, which only exists on some platforms.
        /// </summary>
        private FormSelectorComponent m_aSubjectSelectorComp;
        private FormComponent         m_aAcctHeader;
        private AcctSelectorComponent m_aAcctSelectorComp;
        private FormComponent         m_aDateRangeHeader;
        private FormComponent	      m_aDateRangeAdvice;
        private FormDateComponent     m_aFromDateComp;
        private FormDateComponent     m_aToDateComp;
        private FormSelectorComponent m_aExportSplitsSelectorComp;
        private FormSelectorComponent m_aFileFormatSelectorComp;
        private FormTextComponent     m_aFilterIdTextComp;
        private FormFileSaveComponent m_aFileSaveComp;
        private FormActionButtonComponent m_aExportButton;

        /// <summary>
        /// These settings keys are written only after a successful export in _ExportToPath and read
        /// in OnFormFillIn, so a failed or aborted export leaves the previous choices in place.
        /// </summary>
        private const string SETTING_EXPORTSUBJECT  = "ExportPanel_Subject";
        private const string SETTING_EXPORTACCTOID  = "ExportPanel_Acct";
        private const string SETTING_EXPORTFILTERNAME = "ExportPanel_FilterName";
        private const string SETTING_EXPORTSPLITS   = "ExportPanel_Splits";

        public ExportPanel(Model aModel) : base(aModel)
        {
        }
        
        /// <summary>
        /// The controls are added in the order they appear on screen. The file-format selector is
        /// left empty here and is filled by _SelectSubject, because the formats on offer depend on
        /// the subject.
        /// </summary>
        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("ExportPanel_FormTitle");
            AddHeader(Txt.Get("ExportPanel_DataType"));
            m_aSubjectSelectorComp = AddSelectorComponent(null);
            m_aSubjectSelectorComp.Mandatory = true;
            m_aSubjectSelectorComp.Flags = FormSelectorComponentFlags.OneLine;
            m_aSubjectSelectorComp.SetItems(_GetSelectorItems());
            m_aSubjectSelectorComp.ItemSelected += SubjectSelectorComp_ItemSelected;
            m_aAcctHeader = AddHeader(Txt.Get("ExportPanel_AcctHeader"));
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            m_aAcctSelectorComp.Mandatory = true;
            m_aAcctSelectorComp.Accts = Model.Accts.GetAccts(AcctTypes.All, /*bSelectable*/ true, /*bVisible*/ true, AcctFlags.Active);
            m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
            m_aDateRangeHeader = AddHeader(Txt.Get("ExportPanel_DateRangeHeader"));
            m_aDateRangeAdvice = AddSmallText(Txt.Get("ExportPanel_DateRangeAdvice"));
            m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_FromLabel"));
            m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_ToLabel"));
            m_aExportSplitsSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_SplitsLabel"));
            m_aExportSplitsSelectorComp.Mandatory = true;
            m_aExportSplitsSelectorComp.SetItems(_GetSplitItems());
            AddHeader(Txt.Get("ExportPanel_FileHeader"));
            m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_FileFormatLabel"));
            m_aFileFormatSelectorComp.Mandatory = true;
            m_aFileFormatSelectorComp.SelectedIndexChanged += FileFormatSelectorComp_SelectedIndexChanged;
            // The filter-id field is created only on iOS or Mac and only when ModelOEM.NoCmd is
            // false. Every later use must therefore check it for null.
            if ((App.Singleton.Platform & (AppPlatforms.iOS | AppPlatforms.Mac)) != 0 && !ModelOEM.NoCmd)
            {
                m_aFilterIdTextComp = AddTextComponent(Txt.Get("ExportPanel_FilterIdLabel"));
                // The field is disabled and only displays the FilterIdentifier of the selected
                // format, set in FileFormatSelectorComp_SelectedIndexChanged.
                m_aFilterIdTextComp.Enabled = false;
            }
            m_aFileSaveComp = AddFileSaveComponent(Txt.Get("ExportPanel_FileNameLabel"));
            m_aFileSaveComp.Mandatory = true;
            m_aExportButton = AddActionButtonComponent();
            m_aExportButton.Style = FormMessageStyle.Bullet;
            m_aExportButton.IconName = "ActionBullet";
            m_aExportButton.PrimaryText = Txt.Get("ExportPanel_ExportButton");
            m_aExportButton.Enabled = true;
            m_aExportButton.Click += ExportButton_Click;
        }
        
        /// <summary>
        /// The subject is restored first so that _SelectSubject sets the visible fields and the
        /// format list before the account, split mode and format name are applied. A stored
        /// subject, account or filter name is used only when a setting exists. An Acct passed in as
        /// aObject takes priority over the stored account.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            Acct           aAcct = aObject as Acct;
            AppSettings    aSettings = App.Singleton.Settings;

            ImportExportSupports nSubject = (ImportExportSupports)aSettings.GetIntValue(SETTING_EXPORTSUBJECT, (int)ImportExportSupports.AcctStmt);

            m_aSubjectSelectorComp.SelectedObject = nSubject;
            _SelectSubject(nSubject);

            if (aAcct == null)
            {
                // try to get settings
                int nAcctOID = aSettings.GetIntValue(SETTING_EXPORTACCTOID);
                // An OID of zero means no account is stored, so no lookup is made.
                if (nAcctOID != 0)
                {
                    aAcct = Model.Accts.GetAcct(nAcctOID);
                }
            }
            if (aAcct != null)
            {
                m_aAcctSelectorComp.SelectedAcct = aAcct;
            }
            // If no split mode has been stored, Split1 is used.
            AcctStmtEntrySplit nSplits = (AcctStmtEntrySplit)aSettings.GetIntValue(SETTING_EXPORTSPLITS, (int)AcctStmtEntrySplit.Split1);
            m_aExportSplitsSelectorComp.SelectedObject = nSplits;
            
            string sFilterName = aSettings.GetValue(SETTING_EXPORTFILTERNAME);
            if (!string.IsNullOrEmpty(sFilterName))
            {
                // Setting Text picks the format by its name. This runs after _SelectSubject has
                // filled the list for the restored subject.
                m_aFileFormatSelectorComp.Text = sFilterName;
            }
            
            // This recomputes the suggested file name now that the account and format are final.
            _UpdateFileName();
        }
        
        protected override void OnFormAcceptableChanged(EventArgs e)
        {
            // This keeps the Export button in step with form acceptability, so it is greyed out
            // whenever the form is not acceptable.
            m_aExportButton.Enabled = FormAcceptable;
            base.OnFormAcceptableChanged(e);
        }
        
        protected override bool OnFormAcceptable()
        {
            bool bAcceptable = base.OnFormAcceptable();
            // A date equal to DateTime.MinValue is treated as unset and skips the range check, as
            // do hidden subjects that disable the date pickers. Example: from 2 March and to 1
            // March makes the form unacceptable, while from 1 March and to 2 March keeps the base
            // result.
            if (m_aFromDateComp.Enabled && m_aFromDateComp.Date > DateTime.MinValue &&
                m_aToDateComp.Enabled && m_aToDateComp.Date > DateTime.MinValue)
            {
                // This is combined with the base result, so a from date after the to date blocks
                // the form, and an ordered range keeps the base verdict.
                bAcceptable = bAcceptable && (m_aFromDateComp.Date <= m_aToDateComp.Date);
            }
            return bAcceptable;
        }
        
        /// <summary>
        /// Returns a message when the selected account lacks the data the subject needs, and null
        /// when the form is valid. If no account is selected, nothing is checked here. The groups
        /// are tested with bit masks in order, and only the first group that overlaps the subject
        /// is checked.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            ImportExportSupports nSubject = _GetSubject();

            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            if (aAcct != null)
            {
                // if subject is acct-dependent, check that acct has required subject
                if ((nSubject & (ImportExportSupports.AcctStmtEntry|ImportExportSupports.AcctStmt)) != 0)
                {
                    if (aAcct.Stmt == null)
                    {
                        return Txt.Get("ExportPanel_NeedAcctStmt");
                    }
                }
                else if ((nSubject & (ImportExportSupports.AcctPaymts|ImportExportSupports.AcctPaymt)) != 0)
                {
                    if (aAcct.Paymts == null)
                    {
                        return Txt.Get("ExportPanel_NeedAcctPaymts");
                    }
                }
                else if ((nSubject & (ImportExportSupports.AcctFile|ImportExportSupports.AcctFileStmt)) != 0)
                {
                    if (aAcct.Files == null)
                    {
                        return Txt.Get("ExportPanel_NeedAcctFiles");
                    }
                }
                else if ((nSubject & (ImportExportSupports.AcctPortfItem|ImportExportSupports.AcctPortf)) != 0)
                {
                    if (aAcct.Portf == null)
                    {
                        return Txt.Get("ExportPanel_NeedAcctPortf");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This re-lays the form for the newly picked subject.
        /// </summary>
        private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            ImportExportSupports nSubject = _GetSubject();
            _SelectSubject(nSubject);
        }

        /// <summary>
        /// The statement file name depends on the account number, so it is refreshed.
        /// </summary>
        private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
        {
            _UpdateFileName();
        }
        
        private void FileFormatSelectorComp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The filter-id field exists only on some platforms, so it is updated only when
            // present. A null SelectedObject clears it through the ?. operator.
            if (m_aFilterIdTextComp != null)
            {
                ImportExport aExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
                m_aFilterIdTextComp.Text = aExport?.FilterIdentifier;
            }
            _UpdateFileName();
        }

        private void ExportButton_Click(object sender, EventArgs e)
        {
            // A non-null string is the validation error. It is shown as an alert and no file
            // dialog opens.
            string sError = FormValidate(out _);
            if (sError != null)
            {
                this.ShowAlert(null, sError, null);
                return;
            }

            // The first callback gets the chosen path and returns whether the export succeeded.
            // The second runs when the user cancels and does nothing.
            m_aFileSaveComp.SaveFile(
                (string sFilePath) =>
                {
                    return _ExportToPath(sFilePath);
                },
                () =>
                {
                    // aborted
                }
            );
        }
        
        /// <summary>
        /// Runs the exporter for the current subject and format, shows its result text, and stores
        /// the current choices only on success. Returns false at once if no format is selected,
        /// without writing any settings.
        /// </summary>
        private bool _ExportToPath(string sFilePath)
        {
            ImportExportSupports nSubject = _GetSubject();
            Acct           aAcct = m_aAcctSelectorComp.SelectedAcct;

            ImportExport aExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
            if (aExport == null)
            {
                return false;
            }

            ImportExportResult aResult;
            try
            {
                // Only these seven subjects have an exporter call. Any other subject yields
                // ImportExportResult.Failure.
                switch (nSubject)
                {
                case ImportExportSupports.Accts:
                    aResult = aExport.ExportAccts(sFilePath, Model.Accts.GetAccts(AcctTypes.All, /*bSelectable*/ true, /*bVisible*/ true, AcctFlags.Active));
                    break;
                case ImportExportSupports.AcctStmt:
                    aResult = _ExportStmt(aExport, sFilePath);
                    break;
                case ImportExportSupports.Payees:
                    PayeeTypes nPayeeTypes = PayeeTypes.Visible|PayeeTypes.Issuer;
                    aResult = aExport.ExportPayees(sFilePath, Model.Payees.GetPayees(nPayeeTypes, null));
                    break;
                case ImportExportSupports.Payers:
                    aResult = aExport.ExportPayers(sFilePath, Model.Payers.GetPayers(true));
                    break;
                case ImportExportSupports.Categories:
                    aResult = aExport.ExportCategories(sFilePath, Model.Categories);
                    break;
                case ImportExportSupports.AcctPaymts:
                    aResult = aExport.ExportPaymts(sFilePath, aAcct.Paymts.GetPaymts(AcctPaymtState.Todo | AcctPaymtState.NotBalanced, BatchPaymtTypes.Debit, DateTime.MinValue, DateTime.MaxValue));
                    break;
                case ImportExportSupports.AcctPortf:
                    aResult = aExport.ExportPortfItems(sFilePath, aAcct, aAcct.Portf.GetPortfItems());
                    break;
                case ImportExportSupports.Invoices:
                    aResult = aExport.ExportInvoices(sFilePath, Model.Invoices.GetInvoices());
                    break;
                default:
                    aResult = ImportExportResult.Failure;
                    break;
                }
            }
            catch (Exception x)
            {
                App.Singleton.Logging.Exception(x, "Export");
                aResult = new ImportExportResult(x);
            }
            
            // Only the file name, without its directory, is used as the message title and passed
            // to the result text.
            string sFileTitlePath = Path.GetFileName(sFilePath);
            string sResultText = aResult.GetExportResultText(sFileTitlePath);
            if (sResultText != null)
            {
                this.ShowInfo(sFileTitlePath, sResultText, null);
            }
            
            if (aResult.IsSuccess)
            {
                // save settings
                AppSettings    aSettings = App.Singleton.Settings;
                aSettings.SetIntValue(SETTING_EXPORTSUBJECT, (int)nSubject);
                if (aAcct != null)
                {
                    aSettings.SetIntValue(SETTING_EXPORTACCTOID, aAcct.OID);
                }
                // The splits selector is enabled only for the AcctStmt subject, so the split mode
                // is stored only for statement exports.
                if (m_aExportSplitsSelectorComp.Enabled)
                {
                    AcctStmtEntrySplit nSplits = (AcctStmtEntrySplit)m_aExportSplitsSelectorComp.SelectedObject;
                    aSettings.SetIntValue(SETTING_EXPORTSPLITS, (int)nSplits);
                }
                // The format is remembered by FilterName, which OnFormFillIn writes back into the
                // format selector Text.
                aSettings.SetValue(SETTING_EXPORTFILTERNAME, aExport.FilterName);
            }
            
            return aResult.IsSuccess;
        }

        /// <summary>
        /// Collects the selected account's statement entries for the date range and split mode into
        /// vEntries, then passes them with the returned balance to the exporter. The last argument
        /// to Stmt.Export is true only when the to date equals DateTime.MinValue.
        /// </summary>
        private ImportExportResult _ExportStmt(ImportExport aExport, string sFilePath)
        {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            DateTime dateFrom = m_aFromDateComp.Date;
            DateTime dateTo = m_aToDateComp.Date;
            AcctStmtEntrySplit nSplits = (AcctStmtEntrySplit)m_aExportSplitsSelectorComp.SelectedObject;
            List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
            Swift.SwiftBalance aBalanceAfter = aAcct.Stmt.Export(vEntries, dateFrom, dateTo, nSplits, dateTo == DateTime.MinValue);
            // When no entries match, a NotSuccess result with a message is returned and the
            // exporter is never called.
            if (vEntries.Count == 0)
            {
                return new ImportExportResult(ImportExportResultCode.NotSuccess, Txt.Get("ExportPanel_NoStmtEntries"));
            }
            return aExport.ExportStmt(sFilePath, aAcct, aBalanceAfter, vEntries);
        }

        /// <summary>
        /// When nothing is selected in the subject selector, this falls back to AcctStmt, the same
        /// default OnFormFillIn uses.
        /// </summary>
        private ImportExportSupports _GetSubject()
        {
            object aObject = m_aSubjectSelectorComp.SelectedObject;
            if (aObject != null)
            {
                return (ImportExportSupports)aObject;
            }
            return ImportExportSupports.AcctStmt;
        }

        /// <summary>
        /// This shows or hides the account block and the date and split block per subject. Subjects
        /// not listed in the switch leave visibility unchanged. Disabling the date pickers also
        /// turns off the range check in OnFormAcceptable.
        /// </summary>
        private void _SelectSubject(ImportExportSupports nWhat)
        {
            switch (nWhat)
            {
            case ImportExportSupports.AcctStmt:
                m_aAcctHeader.Visible = true;
                m_aAcctSelectorComp.Visible = true;
                m_aAcctSelectorComp.Enabled = true;
                m_aDateRangeHeader.Visible = true;
                m_aDateRangeAdvice.Visible = true;
                m_aFromDateComp.Visible = true;
                m_aFromDateComp.Enabled = true;
                m_aToDateComp.Visible = true;
                m_aToDateComp.Enabled = true;
                m_aExportSplitsSelectorComp.Visible = true;
                m_aExportSplitsSelectorComp.Enabled = true;
                break;

            case ImportExportSupports.Accts:
            case ImportExportSupports.Payees:
            case ImportExportSupports.Categories:
            case ImportExportSupports.Payers:
            case ImportExportSupports.Invoices:
                m_aAcctHeader.Visible = false;
                m_aAcctSelectorComp.Visible = false;
                m_aAcctSelectorComp.Enabled = false;
                m_aDateRangeHeader.Visible = false;
                m_aDateRangeAdvice.Visible = false;
                m_aFromDateComp.Visible = false;
                m_aFromDateComp.Enabled = false;
                m_aToDateComp.Visible = false;
                m_aToDateComp.Enabled = false;
                m_aExportSplitsSelectorComp.Visible = false;
                m_aExportSplitsSelectorComp.Enabled = false;
                break;

            case ImportExportSupports.AcctPaymts:
            case ImportExportSupports.AcctPortf:
                m_aAcctHeader.Visible = true;
                m_aAcctSelectorComp.Visible = true;
                m_aAcctSelectorComp.Enabled = true;
                m_aDateRangeHeader.Visible = false;
                m_aDateRangeAdvice.Visible = false;
                m_aFromDateComp.Visible = false;
                m_aFromDateComp.Enabled = false;
                m_aToDateComp.Visible = false;
                m_aToDateComp.Enabled = false;
                m_aExportSplitsSelectorComp.Visible = false;
                m_aExportSplitsSelectorComp.Enabled = false;
                break;
            }

            // The list is replaced with the formats that support nWhat. The previous Text is then
            // restored so the same format stays selected when the new list offers it.
            string sTextExt = m_aFileFormatSelectorComp.Text;
            m_aFileFormatSelectorComp.SetObjects(ImportExportFactory.CreateAll(Model, nWhat).ToArray());
            m_aFileFormatSelectorComp.Text = sTextExt;
            
            _UpdateFileName();
        }
        
        private void _UpdateFileName()
        {
            // update file saver component to suit
            ImportExportSupports nSubject = _GetSubject();
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

            string sFileName = ImportExport.GetTitle(nSubject);
            string sExt = null;
            string sMimeType = "*/*";
            if (nSubject == ImportExportSupports.AcctStmt)
            {
                // use account number as file name
                if (aAcct != null && !string.IsNullOrEmpty(aAcct.AcctNo))
                {
                    sFileName = aAcct.AcctNo;
                }
            }
            ImportExport aExport = (ImportExport)m_aFileFormatSelectorComp.SelectedObject;
            if (aExport != null)
            {
                sExt = "." + aExport.FilterSuffix;
                sFileName += sExt;
                if (!string.IsNullOrEmpty(aExport.MimeType))
                {
                    sMimeType = aExport.MimeType;
                }
            }
            
            m_aFileSaveComp.Text = sFileName;
            m_aFileSaveComp.DefaultFileNameExtension = sExt;
            m_aFileSaveComp.MimeType = sMimeType;
        }

        /// <summary>
        /// AcctStmt and AcctPortf are always offered. Payees, Payers and AcctPaymts appear only
        /// when orders are enabled and their own flag is off. Accts appears only when the session
        /// model has at least one account. As a static method, it reads the session model, not this
        /// panel's Model.
        /// </summary>
        private static FormSelectorItem[] _GetSelectorItems()
        {
            List<FormSelectorItem> vItems = new List<FormSelectorItem>();
            
            void __Add(ImportExportSupports nWhat)
            {
                FormSelectorItem aItem = new FormSelectorItem(
                    nWhat,
                    ImportExport.GetTitle(nWhat),
                    null,
                    ViewName.GetViewName(ImportExport.GetViewID(nWhat))
                    );
                vItems.Add(aItem);
            }
            
            __Add(ImportExportSupports.AcctStmt);
            if (!ModelOEM.NoOrders)
            {
                if (!ModelOEM.NoPayees)
                {
                    __Add(ImportExportSupports.Payees);
                }
                if (!ModelOEM.NoPayers)
                {
                    __Add(ImportExportSupports.Payers);			    
                }
                if (!ModelOEM.NoAcctPaymts)
                {
                    __Add(ImportExportSupports.AcctPaymts);
                }
            }
            if (!ModelOEM.NoInvoices)
            {
                __Add(ImportExportSupports.Invoices);
            }
            if (!ModelOEM.NoCategories)
            {
                __Add(ImportExportSupports.Categories);
            }
            __Add(ImportExportSupports.AcctPortf);
            if (ModelSession.Singleton.Model.Accts.Count > 0)
            {
                __Add(ImportExportSupports.Accts);
            }
            
            return vItems.ToArray();
        }

        /// <summary>
        /// Two split modes are offered, Split1 and Split2, with Split1 listed first.
        /// </summary>
        private static FormSelectorItem[] _GetSplitItems()
        {
            return new List<FormSelectorItem>{
                new FormSelectorItem(AcctStmtEntrySplit.Split1, Txt.Get("ExportPanel_SplitMaster")),
                new FormSelectorItem(AcctStmtEntrySplit.Split2, Txt.Get("ExportPanel_SplitSlave"))
                }.ToArray();
        }
    }
}
