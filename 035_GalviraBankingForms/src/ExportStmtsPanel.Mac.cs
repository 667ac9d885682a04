using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Galvira.AppBase;
using Galvira.Csv;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Form panel for exporting account booking statement entries (with Mac dependencies)
    /// </summary>
    public sealed class ExportStmtsPanel : BankingPanelImpl
    {
        //
        // Private members
        //

        AppSettings                 m_aSettings;
        /// <summary>
        /// Created in OnFormCreate, so every member reading these components assumes the form has
        /// been created first.
        /// </summary>
        FormSelectorComponent       m_aAcctSelectorComp;
        FormDateComponent           m_aFromDateComp;
        FormDateComponent           m_aToDateComp;
        FormSelectorComponent       m_aFileFormatSelectorComp;
        FormFolderPickerComponent   m_aFolderPickerComp;
        FormCheckBoxComponent       m_aExportUpdateCheckBox;

        /// <summary>
        /// Keys under which the panel's last choices are kept in the app settings, so the next
        /// opening of the form starts from them.
        /// </summary>
        const string SETTING_ACCTCHOICEOID          = "ExportStmtsPanel_AcctChoice";
        const string SETTING_FILTERNAME             = "ExportStmtsPanel_FilterName";
        const string SETTING_NOTYETEXPORTED         = "ExportStmtsPanel_NotYetExported";
        const string SETTING_FROMDATE               = "ExportStmtsPanel_FromDate";
        const string SETTING_TODATE                 = "ExportStmtsPanel_ToDate";
        const string SETTING_FOLDER                 = "ExportStmtsPanel_Folder";


        //
        // Public constructors
        //

        /// <summary>
        /// Constructs this form panel
        /// </summary>
        /// <param name="aModel">Monetary object database</param>
        public ExportStmtsPanel(Model aModel)
            : base(aModel)
        {
            // The panel keeps the app-wide settings store; choices are written back only when the
            // form is read out.
            m_aSettings = App.Singleton.Settings;
        }


        //
        // Public methods
        //

        /// <summary>
        /// Returns the text for a form submit button
        /// </summary>
        public override string FormSubmitButtonText
        {
            get { return Txt.Get("ExportStmtsPanel_ExportButton"); }
        }


        //
        // Protected methods
        //

        /// <summary>
        /// Called when the form is created
        /// </summary>
        protected override void OnFormCreate()
        {
            // Info text is optional: TryGet is used so that a missing text adds no empty
            // paragraph.
            FormTitle = Txt.Get("ExportStmtsPanel_FormTitle");
            AddHeader(Txt.Get("ExportStmtsPanel_Heading"));
            string sInfoText = Txt.TryGet("ExportStmtsPanel_InfoText");
            if (!string.IsNullOrEmpty(sInfoText))
            {
                AddSmallText(sInfoText);
            }
            // Add all other components
            m_aAcctSelectorComp = AddSelectorComponent(Txt.Get("ExportStmtsPanel_AcctLabel"));
            m_aAcctSelectorComp.Mandatory = true;
            // The empty label places the check box without a caption; its change handler shows or
            // hides the date pickers.
            m_aExportUpdateCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("ExportStmtsPanel_CheckBoxText"));
            m_aExportUpdateCheckBox.CheckedChanged += CheckBoxComp_CheckedChanged;
            m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportStmtsPanel_FromLabel"));
            m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportStmtsPanel_ToLabel"));
            m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ExportStmtsPanel_FileFormatLabel"));
            m_aFileFormatSelectorComp.Mandatory = true;
            m_aFolderPickerComp = AddFolderPickerComponent(Txt.Get("ExportStmtsPanel_FolderPickerLabel"));
            m_aFolderPickerComp.Mandatory = true;
        }

        /// <summary>
        /// Called when the form is filled in with data
        /// </summary>
        /// <param name="aObject">Object to take the data from</param>
        protected override void OnFormFillIn(object aObject)
        {
            // Only accounts that have a statement and either an IBAN or an account number are
            // listed; groups and account types are always listed, because they resolve to several
            // accounts at export time.
            AcctChoice[] aChoices = ModelSession.Singleton.GetChoices();

            var vItems = new List<FormSelectorItem>(aChoices.Length);
            // The saved choice is matched by OID. If nothing matches, including when no choice was
            // ever saved, the first item stays selected.
            int nSavedChoiceOID = m_aSettings.GetIntValue(SETTING_ACCTCHOICEOID);
            int nSelectedItem = 0;

            // Records the list index of the saved choice as items are added, so indices line up
            // with the filtered list rather than with aChoices.
            void __AddChoice(AcctChoice aChoice, string sItemText)
            {
                vItems.Add(new FormSelectorItem(aChoice, sItemText));
                if (aChoice.OID == nSavedChoiceOID) nSelectedItem = vItems.Count - 1;
            }

            foreach (AcctChoice aChoice in aChoices)
            {
                switch (aChoice.ChoiceType)
                {
                    case AcctChoiceType.Acct:
                        Acct aAcct = (Acct)aChoice;
                        if (aAcct.Stmt != null &&
                            (aAcct.IBAN != null || aAcct.AcctNo != null))
                        {
                            // Accounts that belong to a group are indented under it in the
                            // selector.
                            string sIndent = aAcct.Group != null ? "     " : string.Empty;
                            __AddChoice(aChoice, sIndent + aChoice.ListPrimaryText);
                        }
                        break;
                    case AcctChoiceType.AcctGroup:
                    case AcctChoiceType.AcctType:
                        __AddChoice(aChoice, aChoice.ListPrimaryText);
                        break;
                }
            }

            m_aAcctSelectorComp.SetItems(vItems.ToArray());
            m_aAcctSelectorComp.SelectedIndex = nSelectedItem;
            // The format selector is filled here rather than at creation, so the saved filter name
            // is applied each time the form is filled.
            _FillFilterSelection();
            // Restores the remaining fields; the dates and the folder come back exactly as they
            // were last exported.
            m_aExportUpdateCheckBox.Checked = m_aSettings.GetBoolValue(SETTING_NOTYETEXPORTED);
            m_aFromDateComp.Date = m_aSettings.GetDateTimeValue(SETTING_FROMDATE);
            m_aToDateComp.Date = m_aSettings.GetDateTimeValue(SETTING_TODATE);
            m_aFolderPickerComp.FolderPath = m_aSettings.GetValue(SETTING_FOLDER);
        }

        /// <summary>
        /// Called to determine of the form is acceptable, and the Save button should be enabled
        /// </summary>
        /// <returns>True if acceptable, false if not</returns>
        protected override bool OnFormAcceptable()
        {
            bool fAcceptable;

            // The base result covers mandatory components. The date check below is combined with
            // it only when both dates are enabled and set, so from <= to is required just then.
            fAcceptable = base.OnFormAcceptable(); // check for mandatory components

            // check the date range
            if (m_aFromDateComp.Enabled && 
                (m_aFromDateComp.Date > DateTime.MinValue) && 
                m_aToDateComp.Enabled &&
                (m_aToDateComp.Date > DateTime.MinValue))
            {
                fAcceptable = fAcceptable && m_aFromDateComp.Date <= m_aToDateComp.Date;
            }

            return fAcceptable;
        }

        /// <summary>
        /// Called when the form is read back out after changes have been made
        /// </summary>
        /// <param name="aObject">Object to write the data to</param>
        protected override void OnFormReadOut(object aObject)
        {
            // Settings are saved before the export runs, so the choices persist even if every
            // account fails.
            AcctChoice aChoice = (AcctChoice)m_aAcctSelectorComp.SelectedItem.Object;
            ImportExport aFormat = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
            string sFolderPath = m_aFolderPickerComp.FolderPath;
            m_aSettings.SetIntValue(SETTING_ACCTCHOICEOID,  aChoice.OID);
            m_aSettings.SetValue(SETTING_FILTERNAME,        aFormat.FilterName);
            m_aSettings.SetBoolValue(SETTING_NOTYETEXPORTED,m_aExportUpdateCheckBox.Checked);
            m_aSettings.SetDateTimeValue(SETTING_FROMDATE,  m_aFromDateComp.Date);
            m_aSettings.SetDateTimeValue(SETTING_TODATE,    m_aToDateComp.Date);
            m_aSettings.SetValue(SETTING_FOLDER,            sFolderPath);

            // do the work to export the entries
            Acct[] aAccts = aChoice.GetAccts();

            DateTime tFromDate;
            DateTime tToDate;
            // In update mode the date pickers are hidden, so the range becomes everything up to
            // today and the entry filter keeps only entries not yet exported.
            if (m_aExportUpdateCheckBox.Checked)
            {
                // using updates, so just get every statement entry, hide any that have already been loaded
                tFromDate = DateTime.MinValue;
                tToDate = DateTime.Today; // don't export statements after today
            }
            else
            {
                tFromDate = m_aFromDateComp.Date;
                // A To date earlier than From falls back to today. For example, From 2024-03-10
                // with To 2024-03-01 exports 2024-03-10 to today.
                if (m_aToDateComp.Date >= m_aFromDateComp.Date)
                {
                    tToDate = m_aToDateComp.Date;
                }
                else
                {
                    tToDate = DateTime.Today;
                }
            }
            int nCountSuccess = 0;
            int nCountEmpty = 0;
            int nCountFail = 0;
            // Each account gets its own file. The return value of _ExportStmt is sorted into
            // failed (negative), empty (zero) or succeeded (positive).
            foreach (Acct aAcct in aAccts)
            {
                if (aAcct.Stmt != null && (aAcct.IBAN != null || aAcct.AcctNo != null))
                {
                    int nExported = _ExportStmt(aAcct, aFormat, tFromDate, tToDate, sFolderPath);
                    if (nExported < 0)
                    {
                        ++nCountFail;
                    }
                    else if (nExported == 0)
                    {
                        ++nCountEmpty;
                    }
                    else
                    {
                        ++nCountSuccess;
                    }
                }
            }

            string sMessage;
            // Builds one summary: a success line (none, one or many with the folder), then extra
            // lines for empty and failed accounts only when their counts are non-zero.
            if (nCountSuccess == 0)
            {
                sMessage = Txt.Get("ExportStmtsPanel_ExportsSucceededNone");
            }
            else if (nCountSuccess == 1)
            {
                sMessage = Txt.Format("ExportStmtsPanel_ExportsSucceededOne", sFolderPath);
            }
            else
            {
                sMessage = Txt.Format("ExportStmtsPanel_ExportsSucceeded", nCountSuccess, sFolderPath);
            }

            if (nCountEmpty == 1)
            {
                sMessage += Environment.NewLine + Txt.Get("ExportStmtsPanel_ExportsEmptyOne");
            }
            else if (nCountEmpty > 1)
            {
                sMessage += Environment.NewLine + Txt.Format("ExportStmtsPanel_ExportsEmpty", nCountEmpty);
            }

            if (nCountFail == 1)
            {
                sMessage += Environment.NewLine + Txt.Get("ExportStmtsPanel_ExportsFailedOne");
            }
            else if (nCountFail > 1)
            {
                sMessage += Environment.NewLine + Txt.Format("ExportStmtsPanel_ExportsFailed", nCountFail);
            }

            ShowInfo(FormTitle, sMessage, null);
        }

        /// <summary>
        /// Helper to export the statement entries of an account
        /// </summary>
        /// <param name="aAcct">Account to export statmeent entries for</param>
        /// <param name="aExport">ImportExport implementation to use</param>
        /// <param name="tFromDate">Earliest date of statement entries to export</param>
        /// <param name="tToDate">Latest date of statement entries to export</param>
        /// <param name="sFolderPath">Folder path to save the file in</param>
        /// <returns>Number of statement entries exported, otherwise an error value</returns>
        int _ExportStmt(Acct aAcct, ImportExport aExport, DateTime tFromDate, DateTime tToDate, string sFolderPath)
        {
            // build a file name
            string sFileName = _BuildFileName(aAcct, aExport);

            // build a folder path
            string sFilePath = Path.Combine(sFolderPath, sFileName);

            // Read here so the entry filter and the date range in OnFormReadOut follow the same
            // mode.
            bool fExportUpdate = m_aExportUpdateCheckBox.Checked;

            // build a filtered list of statement entries
            List<AcctStmtEntry> aEntries = new List<AcctStmtEntry>();
            // Collects entries in the range into aEntries and returns the balance passed to the
            // format. Only booked entries that have an entry date are kept; in update mode,
            // entries already exported are skipped too.
            SwiftBalance aBalance = aAcct.Stmt.Export(
                aEntries,
                tFromDate,
                tToDate,
                (
                    AcctStmtEntrySplit.PurposeCode |
                    AcctStmtEntrySplit.StructInfo
                ),
                (aEntry =>
                    aEntry.BookingStatus == AcctStmtEntryStatus.Booked &&
                    !aEntry.EntryDate.IsNull &&
                    (!fExportUpdate || !aEntry.ExportedToBooks)
                ));

            int nExported = aEntries.Count;
            // No file is written when nothing matched, so an empty account produces 0 and no file.
            if (nExported > 0)
            {
                // do the export now
                var aResult = aExport.ExportStmt(sFilePath, aAcct, aBalance, aEntries);
                if (aResult.IsSuccess)
                {
                    // Entries are flagged only after a successful write, so a failed export leaves
                    // them eligible for the next update run. The flags are set inside
                    // Begin/EndUpdate so they change as one batch.
                    aAcct.Stmt.BeginUpdate();
                    foreach (AcctStmtEntry aEntry in aEntries)
                    {
                        aEntry.ExportedToBooks = true;
                    }
                    aAcct.Stmt.EndUpdate();
                }
                else
                {
                    // -1 marks failure for the caller's counters; a failure is never reported as a
                    // count.
                    nExported = -1;
                }
            }

            return nExported;
        }

        /// <summary>
        /// Fills the available filter formats into the selector component in a platform-specific order
        /// </summary>
        void _FillFilterSelection()
        {
            // Falls back to the current selection's name only when no name was saved.
            string sFilterNameDefault = m_aSettings.GetValue(SETTING_FILTERNAME);

            if (sFilterNameDefault == null)
            {
                ImportExport aExportDefault = (ImportExport)m_aFileFormatSelectorComp.SelectedObject;
                if (aExportDefault != null)
                {
                    sFilterNameDefault = aExportDefault.ToString();
                }
            }

            // The order of this list is the order shown in the selector, and index 0 is the
            // default when no saved name matches.
            var vFormats = new List<ImportExport>();

            vFormats.Add(new ImportExportSupa());
            vFormats.Add(new ImportExportSupa(true));
            vFormats.Add(new ImportExportJson());
            vFormats.Add(new ImportExportCAMT(ImportExportCAMT.FilterProvision.Camt052));
            vFormats.Add(new ImportExportCAMT(ImportExportCAMT.FilterProvision.Camt053));
            vFormats.Add(new ImportExportMT940());

            m_aFileFormatSelectorComp.SetObjects(vFormats.ToArray());

            int nItemDefault = 0;
            for (int i = 0; i < vFormats.Count; i++)
            {
                // Matching is by FilterName, the same value saved in OnFormReadOut.
                if (vFormats[i].FilterName == sFilterNameDefault)
                {
                    nItemDefault = i;
                    break;
                }
            }

            m_aFileFormatSelectorComp.SelectedIndex = nItemDefault;
        }

        /// <summary>
        /// Actions when the Selective Updates checkbox is toggled
        /// </summary>
        void CheckBoxComp_CheckedChanged(object sender, EventArgs e)
        {
            // Only visibility changes; the dates keep their values and are still saved on
            // read-out.
            if (m_aExportUpdateCheckBox.Checked)
            {
                m_aFromDateComp.Visible = false;
                m_aToDateComp.Visible = false;
            }
            else
            {
                m_aFromDateComp.Visible = true;
                m_aToDateComp.Visible = true;
            }
        }

        /// <summary>
        /// Builds a file name to export an account statement to
        /// </summary>
        /// <param name="aAcct">Account we're building the file name for</param>
        /// <param name="aExport">ImportExport implementation to use</param>
        /// <returns>File name without folder path</returns>
        static string _BuildFileName(Acct aAcct, ImportExport aExport)
        {
            // build a file name parts up staircase style, longest possible first, then 
            //  decreasing the components length as we construct the string, using fallbacks as needed

            string sFileName = null;

            // get today's date as YYYY-MM-DD
            string sDate = DateTime.Today.ToString("yyyy-MM-dd");

            // time
            string sTime = DateTime.Now.ToString("HHmmss");

            // format
            string sFormat = null;
            // Maps the format's display name to a short tag used in the file name. Any name not
            // listed here gets "CCC".
            switch (aExport.ToString())
            {
                case "Galvira SUPA":
                    sFormat = "SUPA";
                    break;
                case "Galvira JSON":
                    sFormat = "JSON";
                    break;
                case "CAMT 052 XML":
                    sFormat = "C52";
                    break;
                case "Swift MT-940 STA":
                    sFormat = "STA";
                    break;
                default:
                    sFormat = "CCC";
                    break;
            }

            // account/IBAN
            string sAccount = string.Empty;
            // The account part prefers the IBAN, then "bankcode.acctno", then the BIC11, and is
            // left empty if none of these is set.
            if (aAcct.IBAN != null)
                sAccount = aAcct.IBAN;
            else if (aAcct.AcctNo != null)
            {
                if (aAcct.BankCode != null)
                    sAccount = aAcct.BankCode + ".";
                sAccount += aAcct.AcctNo;
            }
            else if (aAcct.BIC11 != null)
                sAccount = aAcct.BIC11;

            // currency code
            string sCurrencyCode = string.IsNullOrEmpty(aAcct.CurrencyCode) ? "EUR" : aAcct.CurrencyCode;

            // build a filename
            sFileName = "." + aExport.FilterSuffix;
 
            // Example: 2024-05-02_STA_DE00..._EUR_143005.sta. The seconds in the time part keep
            // repeated exports on the same day from sharing a name.
            return sDate + "_" + sFormat + "_" + sAccount + "_" + sCurrencyCode + "_" + sTime + sFileName;
        }
    }
}
