/*
 * Runs wallet operations from command-line options without a user interface. A caller first calls
 * OpenOrCreate, which wraps the wallet file in a Model. To do so it either selects and opens an
 * existing wallet file by password or decoded token, or creates a new AES-256 wallet. Next comes
 * Execute, which reads account, date, id and export options into fields and runs each requested
 * command handler in a fixed order, stopping at the first non-success code. Dispose then releases
 * the wallet. Handlers share the parsed fields and the model, and report problems as console text
 * plus one of the RC_ integer codes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Galvira.AppBase;
using Galvira.Interweb;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.SubFileSystem;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.FinModel
{
    /// <summary>
    /// Holds the open model and the options parsed by Execute between calls. Subclasses can
    /// override GetPassword and CreateOnlineDocket to supply the wallet password and the docket
    /// used when the model is not unattended.
    /// </summary>
    public class ModelConsole : IDisposable
    {
        /// <summary>
        /// Result codes returned by OpenOrCreate, Execute and the command handlers. Zero means
        /// success, and any other value from a handler makes Execute stop running further commands.
        /// </summary>
        public const int RC_SUCCESS = 0;
        public const int RC_WARNING = 1;
        public const int RC_USER_CANCELED = 1000;
        /// <summary>
        /// Returned when an online script's worst docket icon is at Error level but below Fatal.
        /// </summary>
        public const int RC_ERROR_CODE_FROM_BANK = 9000;
        public const int RC_INVALID_PARAMETER = 10000;
        public const int RC_WALLET_SELECT_FAILED = 10001;
        public const int RC_WALLET_OPEN_FAILED = 10002;
        public const int RC_WALLET_CREATE_FAILED = 10003;
        public const int RC_INVALID_IMPORT_FILE = 10004;
        public const int RC_BUSINESS_LICENSE_REQUIRED = 10005;
        /// <summary>
        /// Returned when an online script's worst docket icon is Fatal or above.
        /// </summary>
        public const int RC_FATAL_FAILURE = 15000;
        /// <summary>
        /// Returned for import/export results other than success, cancel or bad file, for failed
        /// document exports, and when a command handler throws.
        /// </summary>
        public const int RC_INTERNAL_ERROR = 20000;

        // Mandatory arguments.
        public const string ARG_UNATTENDED = "-Unattended";
        public const string ARG_CMD = "-Cmd";
        /// <summary>
        /// Path of the wallet file. If no file exists there, OpenOrCreate creates one, which needs
        /// -Password.
        /// </summary>
        public const string ARG_WALLET = "-Wallet";

        // Wallet password arguments.
        public const string ARG_PASSWORD = "-Password";
        /// <summary>
        /// Encoded token that opens an existing wallet in place of a password. It is ignored when
        /// -Password is also given, and it cannot create a wallet.
        /// </summary>
        public const string ARG_TOKEN = "-Token";

        // Account arguments.
        public const string ARG_ACCTS = "-Accts";
        /// <summary>
        /// An IBAN selects one bank account. Otherwise -AcctNo with -AcctCountry and -AcctBankCode
        /// selects one account of any type. Accounts from -Accts are added after that single
        /// account.
        /// </summary>
        public const string ARG_ACCTIBAN = "-AcctIBAN";
        public const string ARG_ACCTBANKCODE = "-AcctBankCode";
        public const string ARG_ACCTNO = "-AcctNo";
        public const string ARG_ACCTCURRENCY = "-AcctCurrency";
        public const string ARG_ACCTCOUNTRY = "-AcctCountry";

        // Date arguments.
        // -ExportFrom "yyyy-mm-dd"
        // -ExportTo "yyyy-mm-dd"

        // Export arguments.
        private const string ARG_VERBOSE = "-Verbose";
        /// <summary>
        /// Filter identifiers naming an importer or exporter; when set, they override choosing the
        /// format from the file extension.
        /// </summary>
        private const string ARG_IMPORTFORMAT = "-ImportFormat";
        private const string ARG_EXPORTFORMAT = "-ExportFormat";
        /// <summary>
        /// -ExportBatches wins over -ExportSplits when both are present; see Execute.
        /// </summary>
        private const string ARG_EXPORTSPLITS = "-ExportSplits";
        private const string ARG_EXPORTBATCHES = "-ExportBatches";
        private const string ARG_EXPORTADVISED = "-ExportAdvised";
        private const string ARG_EXPORTFROM = "-ExportFrom"; // Starting yyyy-mm-dd INCLUSIVE.
        /// <summary>
        /// For document lists, document files and outbox reports, an omitted end date means no
        /// upper limit.
        /// </summary>
        private const string ARG_EXPORTTO = "-ExportTo";     // Ending yyyy-mm-dd.
        private const string ARG_EXPORTIDS = "-ExportIds";   // Comma delimited object ids.
        /// <summary>
        /// Lets the bulk document export replace existing files.
        /// </summary>
        private const string ARG_EXPORTOVERWRITE = "-ExportOverwrite";
        private const string ARG_EXPORTPERACCTFOLDER = "-ExportPerAcctFolder";
        private const string ARG_EXPORTSWIFTMERGE = "-ExportSwiftMerge";
        /// <summary>
        /// When set, document export skips files already marked as exported.
        /// </summary>
        private const string ARG_EXPORTREPLENISH = "-ExportReplenish";

        /// <summary>
        /// Command options. Each one present runs its handler with the option's value, usually a
        /// file or directory name, in the order listed in Execute.
        /// </summary>
        private const string ARG_TESTAUTHUI = "-TestAuthUI";
        private const string ARG_IMPORTSTMT = "-ImportStmt";
        private const string ARG_IMPORTMT940 = "-ImportMT940";
        private const string ARG_IMPORTCAMT = "-ImportCAMT";
        private const string ARG_IMPORTSEPA = "-ImportSEPA";
        private const string ARG_SUBMITSEPA = "-SubmitSEPA";
        private const string ARG_IMPORTDTAZV = "-ImportDTAZV";
        private const string ARG_IMPORTPAYMTS = "-ImportPaymts";
        /// <summary>
        /// Value is either the literal Rundruf or a comma list of send/receive flag names; see
        /// _SendRecv.
        /// </summary>
        private const string ARG_SENDRECV = "-SendRecv";
        private const string ARG_EXPORTACCTS = "-ExportAccts";
        private const string ARG_EXPORTSTMT = "-ExportStmt";
        private const string ARG_EXPORTMT940 = "-ExportMT940";
        private const string ARG_EXPORTCAMT = "-ExportCAMT";
        private const string ARG_EXPORTPAYMTS = "-ExportPaymts";
        private const string ARG_EXPORTDOCLIST = "-ExportDocList";
        private const string ARG_EXPORTDOCUMENTS = "-ExportDocuments";
        private const string ARG_EXPORTOUTBOXDOCUMENTS = "-ExportOutboxDocuments";

        /// <summary>
        /// Pairs a command option name with the handler that receives that option's string value
        /// and returns an RC_ code.
        /// </summary>
        private class ModelConsoleAction
        {
            public string ArgName { get; set; }
            public Func<string, int> ArgAction { get; set; }
            public ModelConsoleAction(string sArgName, Func<string, int> fnArgAction)
            {
                ArgName = sArgName;
                ArgAction = fnArgAction;
            }
        }

        private SubFile m_aSubFile;
        /// <summary>
        /// Set only by OpenOrCreate. Account parsing and every command handler read it, so
        /// OpenOrCreate must succeed before Execute.
        /// </summary>
        private Model m_aModel;

        /// <summary>
        /// Accounts chosen by the account options, filled by _ParseAcct. An empty array means none
        /// were named: single-account commands reject that, and multi-account commands treat it as
        /// all accounts of the wanted type.
        /// </summary>
        private Acct[] m_vAccts;
        private bool m_fVerbose;
        /// <summary>
        /// Export date bounds parsed from yyyy-mm-dd options; each is SwiftDate.NullDate when its
        /// option is absent.
        /// </summary>
        private SwiftDate m_tExportFrom;
        private SwiftDate m_tExportTo;
        /// <summary>
        /// Object ids from -ExportIds with empty entries removed. Only _ExportDocuments reads them,
        /// and when present they replace the account and date selection.
        /// </summary>
        private string[] m_vsIds;
        /// <summary>
        /// Which statement entries _ExportStmt asks Stmt.Export for; chosen in Execute.
        /// </summary>
        private AcctStmtEntrySplit m_nExportSplits;
        private bool m_fExportAdvised;
        private bool m_fExportOverwrite;
        private bool m_fExportPerAcctFolder;
        private bool m_fExportSwiftMerge;
        private bool m_fExportReplenish;
        /// <summary>
        /// Passed to _GetImportExport as filter identifiers; null or empty means the file extension
        /// picks the format.
        /// </summary>
        private string m_sImportFormat;
        private string m_sExportFormat;

        /// <summary>
        /// Opens or creates the wallet named by -Wallet and builds the model around it. It fails
        /// with RC_INVALID_PARAMETER when the path is missing or when neither a password nor a
        /// token is given. An existing file is selected and then opened by password, or else by
        /// decoded token. A missing file is created, which requires a password. It also records
        /// -Unattended as a model flag and -Verbose for later SEPA output.
        /// </summary>
        public int OpenOrCreate(AppArgs vArgs)
        {
            SubFile aNewSubFile = new SubFile();
            string sWalletFileName = vArgs.GetStringOption(ARG_WALLET);
            // Goes through the virtual GetPassword so a subclass can supply the password another
            // way.
            string sWalletPassword = GetPassword(vArgs);
            string sWalletToken = vArgs.GetStringOption(ARG_TOKEN);

            if ((sWalletFileName == null) || ((sWalletPassword == null) && (sWalletToken == null)))
            {
                Console.WriteLine(Txt.Get("ModelConsole_NoWalletArgs"));
                return RC_INVALID_PARAMETER;
            }

            SubFileResult nResult = SubFileResult.Success;
            if (File.Exists(sWalletFileName))
            {
                // The file is selected first; the Open or OpenWithToken call below acts on the
                // selected file.
                nResult = aNewSubFile.Select(sWalletFileName, false);
                if (nResult != SubFileResult.Success)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_FailedToSelectWallet", sWalletFileName));
                    Console.WriteLine(nResult.GetDescription());
                    return RC_WALLET_SELECT_FAILED;
                }

                // A password wins when both a password and a token are given.
                if (sWalletPassword != null)
                {
                    nResult = aNewSubFile.Open(sWalletPassword);
                }
                else if (sWalletToken != null)
                {
                    byte[] vbToken = ModelToken.DecodeToken(sWalletToken);
                    // A token that cannot be decoded is reported as a bad parameter rather than as
                    // an open failure.
                    if (vbToken == null)
                    {
                        Console.WriteLine(Txt.Get("ModelConsole_BadWalletToken"));
                        return RC_INVALID_PARAMETER;
                    }
                    nResult = aNewSubFile.OpenWithToken(vbToken, "TopBankingCmd");
                }
                if (nResult != SubFileResult.Success)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_FailedToOpenWallet", sWalletFileName));
                    Console.WriteLine(nResult.GetDescription());
                    return RC_WALLET_OPEN_FAILED;
                }
            }
            else
            {
                // A token alone cannot create a wallet; creation needs a password.
                if (sWalletPassword == null)
                {
                    Console.WriteLine(Txt.Get("ModelConsole_NeedPasswordToCreateWallet"));
                    return RC_INVALID_PARAMETER;
                }

                nResult = aNewSubFile.Create(sWalletFileName, 4 * 1024, sWalletPassword,
                    new Guid("6ab4f284-82a0-46fd-83f4-438632912ba7"), SubFileSecurityFlags.None, SubFileCipher.AES256);
                if (nResult != SubFileResult.Success)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_FailedToCreateWallet", sWalletFileName));
                    Console.WriteLine(nResult.GetDescription());
                    return RC_WALLET_CREATE_FAILED;
                }
            }

            ModelFlags nModelFlags = ModelFlags.None;

            // The Unattended flag goes into the model, and _CreateOnlineDocket later reads it back
            // to force the unattended docket.
            if (vArgs.GetBoolOption(ARG_UNATTENDED))
            {
                nModelFlags |= ModelFlags.Unattended;
            }
            m_fVerbose = vArgs.GetBoolOption(ARG_VERBOSE);
            // m_aModel is assigned only here, so every failure path above leaves it null.
            m_aModel = new Model(aNewSubFile, null, nModelFlags, true); // Takes ownership of aNewSubFile.

            return RC_SUCCESS;
        }

        /// <summary>
        /// Releases the wallet through the model's WalletFile and clears the parsed options. Each
        /// disposal is wrapped, so an exception is logged through the application singleton and the
        /// rest of the cleanup still runs. Fields are nulled, so a second call disposes nothing
        /// again.
        /// </summary>
        public void Dispose()
        {
            if (m_aSubFile != null)
            {
                try
                {
                    m_aSubFile.Dispose();
                }
                catch (Exception ex)
                {
                    var app = App.Singleton;
                    app.Logging.Exception(ex, nameof(ModelConsole) + "." + nameof(Dispose) + "()");
                }
                m_aSubFile = null;
            }
            if (m_aModel != null)
            {
                try
                {
                    // The model owns the wallet file, so the file is released through the model.
                    m_aModel.WalletFile.Dispose();
                }
                catch (Exception ex)
                {
                    var app = App.Singleton;
                    app.Logging.Exception(ex, nameof(ModelConsole) + "." + nameof(Dispose) + "()");
                }
                m_aModel = null;
            }
            m_vAccts = null;
            m_tExportFrom = SwiftDate.NullDate;
            m_tExportTo = SwiftDate.NullDate;
            m_vsIds = null;
            m_nExportSplits = AcctStmtEntrySplit.None;
        }

        /// <summary>
        /// Gives subclasses the opened model; it is null before OpenOrCreate succeeds and after
        /// Dispose.
        /// </summary>
        protected Model Model
        {
            get { return m_aModel; }
        }

        /// <summary>
        /// Parses the shared options into fields, then runs every command option present. Commands
        /// run in the fixed list order below, not in command-line order. The loop stops at the
        /// first handler that returns a non-success code or throws, and that code is returned. With
        /// no command option present, the result is RC_SUCCESS from date parsing. OpenOrCreate must
        /// have succeeded first, because account parsing reads the model.
        /// </summary>
        public int Execute(AppArgs vArgs)
        {
            // Under a license that forbids command-line use, nothing is parsed or run.
            if (ModelOEM.NoCmd)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NoCommandLineLicense"));
                return RC_BUSINESS_LICENSE_REQUIRED;
            }

            // Accounts are parsed before dates, and the first failing step returns its code
            // without running any command.
            int nRC = _ParseAcct(vArgs);
            if (nRC != RC_SUCCESS)
            {
                return nRC;
            }

            nRC = _ParseDateRange(vArgs);
            if (nRC != RC_SUCCESS)
            {
                return nRC;
            }

            string sIds = vArgs.GetStringOption(ARG_EXPORTIDS);
            if (!string.IsNullOrEmpty(sIds))
            {
                // Example: the value 12,,34, gives the ids 12 and 34, because empty entries are
                // removed.
                m_vsIds = sIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Batch export takes precedence: with both options, all four split and batch
            // master/slave flags are set. -ExportSplits alone asks for slave entries, and neither
            // option asks for master entries.
            if (vArgs.GetBoolOption(ARG_EXPORTBATCHES))
            {
                m_nExportSplits = AcctStmtEntrySplit.SplitMaster | AcctStmtEntrySplit.SplitSlave
                    | AcctStmtEntrySplit.BatchMaster | AcctStmtEntrySplit.BatchSlave;
            }
            else if (vArgs.GetBoolOption(ARG_EXPORTSPLITS))
            {
                m_nExportSplits = AcctStmtEntrySplit.Slave;
            }
            else
            {
                m_nExportSplits = AcctStmtEntrySplit.Master;
            }

            m_fExportAdvised = vArgs.GetBoolOption(ARG_EXPORTADVISED);
            m_fExportOverwrite = vArgs.GetBoolOption(ARG_EXPORTOVERWRITE);
            m_fExportPerAcctFolder = vArgs.GetBoolOption(ARG_EXPORTPERACCTFOLDER);
            m_fExportSwiftMerge = vArgs.GetBoolOption(ARG_EXPORTSWIFTMERGE);
            m_fExportReplenish = vArgs.GetBoolOption(ARG_EXPORTREPLENISH);

            m_sImportFormat = vArgs.GetStringOption(ARG_IMPORTFORMAT);
            m_sExportFormat = vArgs.GetStringOption(ARG_EXPORTFORMAT);

            // List order is execution order, so imports and send/receive run before any export in
            // the same call.
            var vActionList = new List<ModelConsoleAction>
            {
                new ModelConsoleAction(ARG_TESTAUTHUI, _TestAuthUI)
                , new ModelConsoleAction(ARG_IMPORTSTMT, _ImportStmt)
                , new ModelConsoleAction(ARG_IMPORTMT940, _ImportMT940)
                , new ModelConsoleAction(ARG_IMPORTCAMT, _ImportCAMT)
                , new ModelConsoleAction(ARG_IMPORTSEPA, _ImportSEPA)
                , new ModelConsoleAction(ARG_SUBMITSEPA, _SubmitSEPA)
                , new ModelConsoleAction(ARG_IMPORTDTAZV, _ImportDTAZV)
                , new ModelConsoleAction(ARG_IMPORTPAYMTS, _ImportPaymts)
            
                , new ModelConsoleAction(ARG_SENDRECV, _SendRecv)

                , new ModelConsoleAction(ARG_EXPORTACCTS, _ExportAccts)
                , new ModelConsoleAction(ARG_EXPORTSTMT, _ExportStmt)
                , new ModelConsoleAction(ARG_EXPORTMT940, _ExportMT940)
                , new ModelConsoleAction(ARG_EXPORTCAMT, _ExportCAMT)
                , new ModelConsoleAction(ARG_EXPORTPAYMTS, _ExportPaymts)
                , new ModelConsoleAction(ARG_EXPORTDOCLIST, _ExportDocList)
                , new ModelConsoleAction(ARG_EXPORTDOCUMENTS, _ExportDocuments)
                , new ModelConsoleAction(ARG_EXPORTOUTBOXDOCUMENTS, _ExportOutboxDocuments)
            };

            foreach (ModelConsoleAction item in vActionList)
            {
                // Only options that carry a string value run. For -SendRecv the value is the flag
                // list rather than a file name.
                string sFileName = vArgs.GetStringOption(item.ArgName);
                if (sFileName != null)
                {
                    try
                    {
                        nRC = item.ArgAction(sFileName);
                    }
                    catch (Exception)
                    {
                        // Any exception from a handler becomes RC_INTERNAL_ERROR with a message
                        // naming the option, and the remaining commands are skipped.
                        Console.WriteLine(Txt.Format("ModelConsole_Exception", item.ArgName));
                        nRC = RC_INTERNAL_ERROR;
                    }
                    if (nRC != RC_SUCCESS)
                    {
                        break;
                    }
                }
            }

            // The code of the last handler run, which is RC_SUCCESS unless the loop stopped early.
            return nRC;
        }

        /// <summary>
        /// Reads -Password; null means no password was given. Subclasses can override this to
        /// obtain the wallet password differently.
        /// </summary>
        protected virtual string GetPassword(AppArgs vArgs)
        {
            return vArgs.GetStringOption(ARG_PASSWORD);
        }

        /// <summary>
        /// Docket used for online scripts when the model is not unattended; this base version also
        /// returns the unattended docket.
        /// </summary>
        protected virtual IOnlineDocket CreateOnlineDocket()
        {
            return new OnlineDocketUnattended();
        }

        /// <summary>
        /// Builds m_vAccts from the account options. A single account from -AcctIBAN, or failing
        /// that from -AcctNo, goes first. -Accts then appends either all accounts for * or each
        /// comma-separated spec resolved through SwiftAcct. Any account that cannot be found fails
        /// with RC_INVALID_PARAMETER. Duplicates are kept, so an account named by -AcctIBAN and
        /// again by -Accts appears twice, and single-account commands then reject the list.
        /// </summary>
        private int _ParseAcct(AppArgs vArgs)
        {
            // Cleared first so that a failure leaves m_vAccts null, which single-account commands
            // report as missing and multi-account commands treat as all accounts.
            m_vAccts = null;

            List<Acct> vAccts = new List<Acct>();
            Acct aAcct = null;

            string sAcctIBAN = vArgs.GetStringOption(ARG_ACCTIBAN);
            string sAcctNo = vArgs.GetStringOption(ARG_ACCTNO);
            string sCurrency = vArgs.GetStringOption(ARG_ACCTCURRENCY);

            if (sAcctIBAN != null)
            {
                // -AcctIBAN wins over -AcctNo. Only Bank accounts are searched here, while the
                // account-number lookup below searches all types; the currency option, possibly
                // null, is passed along in both.
                aAcct = m_aModel.Accts.FindAcct(sAcctIBAN, sCurrency, null, AcctTypes.Bank);
                if (aAcct == null)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_NoAcctWithIBAN", sAcctIBAN));
                    return RC_INVALID_PARAMETER;
                }
            }
            else if (sAcctNo != null)
            {
                string sCountry = vArgs.GetStringOption(ARG_ACCTCOUNTRY);
                string sBankCode = vArgs.GetStringOption(ARG_ACCTBANKCODE);

                aAcct = m_aModel.Accts.FindAcct(sCountry, sAcctNo, sBankCode, sCurrency, null, AcctTypes.All);
                if (aAcct == null)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_NoAcctWithAcctNo", sAcctNo, sBankCode));
                    return RC_INVALID_PARAMETER;
                }
            }
            if (aAcct != null)
            {
                vAccts.Add(aAcct);
            }

            string sAccts = vArgs.GetStringOption(ARG_ACCTS);
            if (sAccts != null)
            {
                // Exactly * adds every account GetAccts returns; any other value is treated as a
                // comma list of specs.
                if (sAccts == "*")
                {
                    vAccts.AddRange(m_aModel.Accts.GetAccts());
                }
                else
                {
                    string[] vsAccts = sAccts.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string sAcctSpec in vsAccts)
                    {
                        SwiftAcct aSwiftAcct = new SwiftAcct(sAcctSpec);
                        aAcct = m_aModel.Accts.FindSwiftAcct(aSwiftAcct, AcctTypes.All);
                        if (aAcct == null)
                        {
                            Console.WriteLine(Txt.Format("ModelConsole_NoAcctWithAcctSpec", sAcctSpec));
                            return RC_INVALID_PARAMETER;
                        }
                        vAccts.Add(aAcct);
                    }
                }
            }

            m_vAccts = vAccts.ToArray();

            return RC_SUCCESS;
        }

        /// <summary>
        /// Parses -ExportFrom and -ExportTo in the standard date format, leaving NullDate for an
        /// absent option. Any parse exception becomes RC_INVALID_PARAMETER, and Execute then stops.
        /// A start later than the end is not rejected; the inclusive range tests in the document
        /// exports then select nothing.
        /// </summary>
        private int _ParseDateRange(AppArgs vArgs)
        {
            m_tExportFrom = SwiftDate.NullDate;
            m_tExportTo = SwiftDate.NullDate;

            string sExportFrom = vArgs.GetStringOption(ARG_EXPORTFROM);
            string sExportTo = vArgs.GetStringOption(ARG_EXPORTTO);

            try
            {
                if (sExportFrom != null)
                {
                    m_tExportFrom = SwiftDate.Parse(sExportFrom, SwiftDateFormat.StandardDate);
                }
                if (sExportTo != null)
                {
                    m_tExportTo = SwiftDate.Parse(sExportTo, SwiftDateFormat.StandardDate);
                }
            }
            catch (Exception)
            { 
                Console.WriteLine(Txt.Get("ModelConsole_BadDate"));
                return RC_INVALID_PARAMETER;
            }

            return RC_SUCCESS;
        }

        /// <summary>
        /// Runs the test script built by OnlineScript; the option value is ignored.
        /// </summary>
        private int _TestAuthUI(string sDummy)
        {
            OnlineScript aScript = OnlineScript.CreateTestScript(m_aModel);
            return _RunScript(aScript);
        }

        /// <summary>
        /// Imports a statement file into the one selected account, which must have a statement. The
        /// format comes from -ImportFormat or from the file extension.
        /// </summary>
        private int _ImportStmt(string sFileName)
        {
            Acct aAcct = _GetSingleAcct();
            if (aAcct == null)
            {
                return RC_INVALID_PARAMETER;
            }
            if (aAcct.Stmt == null)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NeedAcctStmt"));
                return RC_INVALID_PARAMETER;
            }

            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ImportStmt, sFileName, m_sImportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _TranslateImExResToReturnCode(aImportExport.ImportStmt(sFileName, aAcct));
        }

        /// <summary>
        /// Imports MT940 statements. The importer receives the whole model, so no account option is
        /// needed here.
        /// </summary>
        private int _ImportMT940(string sFileName)
        {
            ImportExportMT940 aImportExport = new ImportExportMT940();

            return _TranslateImExResToReturnCode(aImportExport.ImportStmtFile(sFileName, m_aModel));
        }

        /// <summary>
        /// Imports CAMT statements into the model, with the importer built for the Import
        /// provision; no account option is needed.
        /// </summary>
        private int _ImportCAMT(string sFileName)
        {
            ImportExportCAMT aImportExport = new ImportExportCAMT(ImportExportCAMT.Provision.Import);

            return _TranslateImExResToReturnCode(aImportExport.ImportStmtFile(sFileName, m_aModel));
        }

        /// <summary>
        /// Shared by -ImportSEPA and -SubmitSEPA; only -SubmitSEPA passes true, which submits the
        /// imported payments.
        /// </summary>
        private int _ImportSEPA(string sFileName)
        {
            return _ImportSEPA(sFileName, false);
        }

        private int _SubmitSEPA(string sFileName)
        {
            return _ImportSEPA(sFileName, true);
        }

        /// <summary>
        /// Loads a SEPA document and imports it into the model. When fSubmit is set, it also
        /// submits to the outbox each imported payment whose derived order type is not None.
        /// RC_INVALID_IMPORT_FILE is returned only when loading fails. Failed or skipped items
        /// still yield RC_SUCCESS, and their counts are printed only with -Verbose.
        /// </summary>
        private int _ImportSEPA(string sFileName, bool fSubmit)
        {
            string sLoadError;
            SepaDocument aSepaDocument = Model.LoadSepaDocument(sFileName, out sLoadError);

            if (aSepaDocument == null)
            {
                Console.WriteLine(sLoadError);
                return RC_INVALID_IMPORT_FILE;
            }

            ImportExportResult aResult = m_aModel.ImportSepaPainDocument(aSepaDocument, false);
            if (m_fVerbose)
            {
                Console.WriteLine($"ImportExportResult Imported={aResult.ItemsPorted} "
                    + $"Failed={aResult.ItemsFailed} Skipped={aResult.ItemsSkipped}");
            }

            IEnumerable<ModelObject> vImports = aResult.ImportedObjects;
            if (fSubmit && (vImports != null))
            {
                foreach (AcctPaymt aPaymt in vImports)
                {
                    // A payment whose order type derives to None stays imported but is not
                    // submitted.
                    OutboxOrderType nOrderType = aPaymt.DeriveOrderType();
                    if (nOrderType != OutboxOrderType.None)
                    {
                        aPaymt.SubmitOrder(m_aModel.Outbox, nOrderType);
                    }
                }
            }

            return RC_SUCCESS;
        }

        /// <summary>
        /// Imports DTAZV payments into the model without needing an account option.
        /// </summary>
        private int _ImportDTAZV(string sFileName)
        {
            ImportExportDTAZV aImportExport = new ImportExportDTAZV();

            return _TranslateImExResToReturnCode(aImportExport.ImportPaymtsFile(sFileName, m_aModel));

        }

        /// <summary>
        /// Imports payments into the one selected account, which must have a payments list; the
        /// format comes from -ImportFormat or from the extension.
        /// </summary>
        private int _ImportPaymts(string sFileName)
        {
            Acct aAcct = _GetSingleAcct();
            if (aAcct == null)
            {
                return RC_INVALID_PARAMETER;
            }
            if (aAcct.Paymts == null)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NeedAcctPaymts"));
                return RC_INVALID_PARAMETER;
            }

            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ImportPaymts, sFileName, m_sImportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _TranslateImExResToReturnCode(aImportExport.ImportPaymts(sFileName, aAcct));

        }

        /// <summary>
        /// Turns the option value into OnlineSendReceiveFlags and runs a send/receive script. The
        /// literal Rundruf leaves no flags set; otherwise each comma-separated name is ORed in, so
        /// Balances,Statements sets both bits. Names match case-sensitively. An unknown or empty
        /// name, such as the gap in Balances,,Statements, fails with RC_INVALID_PARAMETER.
        /// </summary>
        private int _SendRecv(string sSendRecvFlags)
        {
            OnlineSendReceiveFlags nSRF = OnlineSendReceiveFlags.None;
            if (sSendRecvFlags == "Rundruf")
            {
                nSRF = OnlineSendReceiveFlags.None;
            }
            else
            {
                string[] vsSRF = sSendRecvFlags.Split(new char[] { ',' });
                foreach (string sSRF in vsSRF)
                {
                    switch (sSRF)
                    {
                        case "Balances":
                            nSRF |= OnlineSendReceiveFlags.Balances;
                            break;
                        case "Statements":
                            nSRF |= OnlineSendReceiveFlags.Statements;
                            break;
                        case "DirectDebitAdvice":
                            nSRF |= OnlineSendReceiveFlags.DirectDebitAdvice;
                            break;
                        case "StandingOrders":
                            nSRF |= OnlineSendReceiveFlags.StandingOrders;
                            break;
                        case "PostdatedRemitts":
                            nSRF |= OnlineSendReceiveFlags.PostdatedRemitts;
                            break;
                        case "Portfolio":
                            nSRF |= OnlineSendReceiveFlags.Portfolio;
                            break;
                        case "PortfolioStatement":
                            nSRF |= OnlineSendReceiveFlags.PortfolioStatement;
                            break;
                        case "Assets":
                            nSRF |= OnlineSendReceiveFlags.Assets;
                            break;
                        case "Files":
                            nSRF |= OnlineSendReceiveFlags.Files;
                            break;
                        case "PayChecks":
                            nSRF |= OnlineSendReceiveFlags.PayChecks;
                            break;
                        default:
                            Console.WriteLine(Txt.Format("ModelConsole_UnknownSendRecvFlag", sSRF));
                            return RC_INVALID_PARAMETER;
                    }
                }
            }

            OnlineScript aScript = null;
            // Named accounts limit the script to them; without any, the script covers all
            // accounts.
            if ((m_vAccts != null) && (m_vAccts.Length > 0))
            {
                aScript = OnlineScript.CreateSendReceiveAcctsScript(m_aModel, m_vAccts, nSRF);
            }
            else
            {
                aScript = OnlineScript.CreateSendReceiveAllScript(m_aModel, nSRF);
            }

            // A null script means no accounts matched. This counts as success, so later commands
            // still run.
            if (aScript == null)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NoSendRecvAcctsFound"));
                return RC_SUCCESS; // Not an error.
            }
            return _RunScript(aScript);
        }

        /// <summary>
        /// Runs the script on a docket, waits for it to finish and maps its outcome to a code.
        /// Severity is checked first: an icon at or above Fatal gives RC_FATAL_FAILURE, and one at
        /// or above Error gives RC_ERROR_CODE_FROM_BANK. Only after that does cancellation give
        /// RC_USER_CANCELED, so a cancelled script with an Error icon returns
        /// RC_ERROR_CODE_FROM_BANK.
        /// </summary>
        private int _RunScript(OnlineScript aScript)
        {
            OnlineDocketIcon nWorstIcon = OnlineDocketIcon.Success;
            bool fCancelled = false;

            IOnlineDocket aDocket = _CreateOnlineDocket();

            aDocket.RunScript(aScript, null);
            // The worst icon and the cancel state are read only after AwaitScript returns.
            aScript.AwaitScript();
            nWorstIcon = aScript.WorstDocketIcon;
            fCancelled = aScript.IsCancelled;

            if (nWorstIcon >= OnlineDocketIcon.Fatal)
            {
                return RC_FATAL_FAILURE;
            }
            else if (nWorstIcon >= OnlineDocketIcon.Error)
            {
                return RC_ERROR_CODE_FROM_BANK;
            }
            else if (fCancelled)
            {
                return RC_USER_CANCELED;
            }

            return RC_SUCCESS;
        }

        /// <summary>
        /// Exports the named accounts, or all accounts when none were named, using -ExportFormat or
        /// the file extension.
        /// </summary>
        private int _ExportAccts(string sFileName)
        {
            Acct[] vAccts = _GetMultipleAccts(AcctTypes.All);
            if (vAccts == null)
            {
                return RC_INVALID_PARAMETER;
            }

            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ExportAccts, sFileName, m_sExportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _TranslateImExResToReturnCode(aImportExport.ExportAccts(sFileName, vAccts));
        }

        /// <summary>
        /// Exports a statement in the format from -ExportFormat or from the file extension, through
        /// the shared statement export below.
        /// </summary>
        private int _ExportStmt(string sFileName)
        {
            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ExportStmt, sFileName, m_sExportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _ExportStmt(aImportExport, sFileName);
        }

        /// <summary>
        /// Uses the shared statement export, so the same account, date and split rules apply to
        /// MT940.
        /// </summary>
        private int _ExportMT940(string sFileName)
        {
            ImportExportMT940 aImportExport = new ImportExportMT940();

            return _ExportStmt(aImportExport, sFileName);
        }

        private int _ExportCAMT(string sFileName)
        {
            // CAMT export uses the camt.052 version 02 provision, also through the shared
            // statement export.
            ImportExportCAMT aImportExport = new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v02);

            return _ExportStmt(aImportExport, sFileName);
        }

        /// <summary>
        /// Needs exactly one account that has a statement. Stmt.Export fills vStmtEntries using the
        /// date range, split selection and advised flag. The balance it returns is passed to the
        /// exporter together with the entries.
        /// </summary>
        private int _ExportStmt(ImportExport aExport, string sFileName)
        {
            Acct aAcct = _GetSingleAcct();
            if (aAcct == null)
            {
                return RC_INVALID_PARAMETER;
            }
            if (aAcct.Stmt == null)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NeedAcctStmt"));
                return RC_INVALID_PARAMETER;
            }

            List<AcctStmtEntry> vStmtEntries = new List<AcctStmtEntry>();
            SwiftBalance aOpening = aAcct.Stmt.Export(vStmtEntries, m_tExportFrom.ToDateTime(),
                m_tExportTo.ToDateTime(), m_nExportSplits, m_fExportAdvised);

            return _TranslateImExResToReturnCode(aExport.ExportStmt(sFileName, aAcct, aOpening, vStmtEntries));
        }

        /// <summary>
        /// Collects the payments of every named account, or of all payments-type accounts when none
        /// were named, and exports them in one file. Any named account without a payments list
        /// fails the whole command before anything is exported.
        /// </summary>
        private int _ExportPaymts(string sFileName)
        {
            Acct[] vAccts = _GetMultipleAccts(AcctTypes.Paymts);
            if (vAccts == null)
            {
                return RC_INVALID_PARAMETER;
            }

            List<AcctPaymt> vPaymts = new List<AcctPaymt>();

            foreach(Acct aAcct in vAccts)
            {
                AcctPaymts aPaymts = aAcct.Paymts;
                if (aPaymts == null)
                {
                    Console.WriteLine(Txt.Get("ModelConsole_NeedAcctPaymts"));
                    return RC_INVALID_PARAMETER;
                }

                // MinValue to MaxValue means the date options do not limit the payment export.
                AcctPaymt[] vX = aPaymts.GetPaymts(AcctPaymtState.AllPaymtsForExport, BatchPaymtTypes.BatchSlave,
                    DateTime.MinValue, DateTime.MaxValue);
                vPaymts.AddRange(vX);
            }

            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ExportPaymts, sFileName, m_sExportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _TranslateImExResToReturnCode(aImportExport.ExportPaymts(sFileName, vPaymts));
        }

        /// <summary>
        /// Lists stored documents of the selected accounts in one export file. A document is kept
        /// when its status is Contained and its SortByDate lies within the range, both ends
        /// inclusive. An absent end date becomes DateTime.MaxValue, so a document dated exactly on
        /// the start day is included and there is no upper limit.
        /// </summary>
        private int _ExportDocList(string sFileName)
        {
            Acct[] vAccts = _GetMultipleAccts(AcctTypes.All);
            if (vAccts == null)
            {
                return RC_INVALID_PARAMETER;
            }

            List<AcctFile> vFiles = new List<AcctFile>();

            DateTime tExportFrom = m_tExportFrom.ToDateTime();
            DateTime tExportTo = m_tExportTo.IsNull ? DateTime.MaxValue : m_tExportTo.ToDateTime();

            foreach (Acct aAcct in vAccts)
            {
                AcctFiles aFiles = aAcct.Files;
                if (aFiles == null)
                {
                    Console.WriteLine(Txt.Get("ModelConsole_NeedAcctFiles"));
                    return RC_INVALID_PARAMETER;
                }

                foreach (AcctFile aFile in aFiles)
                {
                    if (aFile.Status == AcctFileStatus.Contained)
                    {
                        // This is a negated out-of-range test, so a date equal to either bound is
                        // kept.
                        if (!((aFile.SortByDate < tExportFrom) || (aFile.SortByDate > tExportTo)))
                        {
                            vFiles.Add(aFile);
                        }
                    }
                }
            }

            ImportExport aImportExport = _GetImportExport(ImportExportSupports.ExportFiles, sFileName, m_sExportFormat);

            if (aImportExport == null)
            {
                return RC_INVALID_PARAMETER;
            }

            return _TranslateImExResToReturnCode(aImportExport.ExportFiles(sFileName, vFiles));
        }

        /// <summary>
        /// Writes document files into an existing directory. With -ExportIds, exactly those
        /// documents are exported and the account and date options are ignored; an id that is not
        /// found fails the command. Otherwise it selects documents the way _ExportDocList does,
        /// also skipping already exported ones when -ExportReplenish is set. An empty selection
        /// writes nothing and still returns RC_SUCCESS.
        /// </summary>
        private int _ExportDocuments(string sDirectoryName)
        {
            if (!Directory.Exists(sDirectoryName))
            {
                Console.WriteLine(Txt.Get("ModelConsole_ErrorDirectoryDoesNotExist"));
                return RC_INVALID_PARAMETER;
            }

            List<AcctFile> vFiles = new List<AcctFile>();

            if ((m_vsIds != null) && (m_vsIds.Length > 0))
            {
                foreach (string sOID in m_vsIds)
                {
                    // A non-numeric id makes _FindFile throw, which Execute reports as
                    // RC_INTERNAL_ERROR.
                    AcctFile aFile = _FindFile(sOID);
                    if (aFile == null)
                    {
                        Console.WriteLine(Txt.Format("ModelConsole_NoFileWithOID", sOID));
                        return RC_INVALID_PARAMETER;
                    }
                    vFiles.Add(aFile);
                }
            }
            else
            {
                DateTime tExportFrom = m_tExportFrom.ToDateTime();
                DateTime tExportTo = m_tExportTo.IsNull ? DateTime.MaxValue : m_tExportTo.ToDateTime();

                Acct[] vAccts = _GetMultipleAccts(AcctTypes.All);
                if (vAccts == null)
                {
                    return RC_INVALID_PARAMETER;
                }

                foreach (Acct aAcct in vAccts)
                {
                    AcctFiles aFiles = aAcct.Files;
                    if (aFiles == null)
                    {
                        Console.WriteLine(Txt.Get("ModelConsole_NeedAcctFiles"));
                        return RC_INVALID_PARAMETER;
                    }

                    foreach (AcctFile aFile in aFiles)
                    {
                        if (aFile.Status == AcctFileStatus.Contained)
                        {
                            if (!((aFile.SortByDate < tExportFrom) || (aFile.SortByDate > tExportTo)))
                            {
                                if (!m_fExportReplenish || !aFile.Exported)
                                {
                                    vFiles.Add(aFile);
                                }
                            }
                        }
                    }
                }
            }

            if (vFiles.Count > 0)
            {
                // ExportBulk returns an error count, and any nonzero count fails the command with
                // RC_INTERNAL_ERROR.
                int nErrors = AcctFiles.ExportBulk(vFiles, sDirectoryName, m_fExportOverwrite, true,
                    m_fExportPerAcctFolder, m_fExportSwiftMerge);
                if (nErrors > 0)
                {
                    Console.WriteLine(Txt.Format("ModelConsole_ExportDocumentsFailed", nErrors));
                    return RC_INTERNAL_ERROR;
                }
            }

            return RC_SUCCESS;
        }

        /// <summary>
        /// Writes a PDF report for each outbox order that is in one of the listed states and whose
        /// entry date is within the range. The range is inclusive at both ends, with no upper limit
        /// when -ExportTo is absent. The file name joins the entry date and time, order type
        /// abbreviation, account IBAN and object id. The first PDF that fails to write stops the
        /// command with RC_INTERNAL_ERROR; files written before it remain.
        /// </summary>
        private int _ExportOutboxDocuments(string sDirectoryName)
        {
            if (!Directory.Exists(sDirectoryName))
            {
                Console.WriteLine(Txt.Get("ModelConsole_ErrorDirectoryDoesNotExist"));
                return RC_INVALID_PARAMETER;
            }

            // The page format is fetched once and reused for every report.
            ReportPageFormat aReportFormat = m_aModel.GetFormsPageFormat();
            foreach (OutboxOrder aOrder in m_aModel.Outbox)
            {
                OutboxOrderState nState = aOrder.State;
                if ((nState == OutboxOrderState.Received) || (nState == OutboxOrderState.Pending)
                    || (nState == OutboxOrderState.Succeeded) || (nState == OutboxOrderState.SucceededInfo)
                    || (nState == OutboxOrderState.SucceededWarning) || (nState == OutboxOrderState.Failed)
                    || (nState == OutboxOrderState.Cancelled))
                {
                    if (aOrder.EntryDate >= m_tExportFrom)
                    {
                        if (m_tExportTo.IsNull || (aOrder.EntryDate <= m_tExportTo))
                        {
                            var aReport = aOrder.CreateReport(null);
                            // Entry date and time are written back to back with no separator;
                            // underscores separate the remaining parts.
                            string sFileName = Path.Combine(sDirectoryName, String.Format("{0}{1}_{2}_{3}_{4}.pdf",
                                aOrder.EntryDate, aOrder.EntryTime, aOrder.OrderTypeAbbr, aOrder.OrderAcctIBAN, aOrder.OID));
                            if (!aReport.WritePDF(aReportFormat, sFileName))
                            {
                                Console.WriteLine(Txt.Format("ModelConsole_ErrorExportOutboxDocument", sFileName));
                                return RC_INTERNAL_ERROR;
                            }
                        }
                    }
                }
            }

            return RC_SUCCESS;
        }

        /// <summary>
        /// Maps an import/export result code to an RC_ code. Success, Cancelled and BadFile each
        /// have their own code, while IOException and every other value give RC_INTERNAL_ERROR.
        /// </summary>
        private static int _TranslateImExResToReturnCode(ImportExportResult aImExRes)
        {
            switch (aImExRes.ResultCode)
            {
                case ImportExportResultCode.Success:
                    return RC_SUCCESS;
                case ImportExportResultCode.Cancelled:
                    return RC_USER_CANCELED;
                case ImportExportResultCode.BadFile:
                    return RC_INVALID_IMPORT_FILE;
                case ImportExportResultCode.IOException:
                // Fall through
                default:
                    break;
            }
            return RC_INTERNAL_ERROR;
        }

        /// <summary>
        /// Chooses the importer or exporter. A nonempty filter identifier is looked up among all
        /// implementations the factory offers for nWhat. Otherwise the file extension decides:
        /// .json gives the JSON class, while .csv and any other extension give ImportExportSupa,
        /// with the .csv case constructed with true. That choice is dropped when its Supports flags
        /// lack nWhat. A null result is reported here as an unknown format.
        /// </summary>
        private ImportExport _GetImportExport(ImportExportSupports nWhat, string sFileName, string sFilterIdentifier)
        {
            ImportExport aImportExport = null;

            if (!string.IsNullOrEmpty(sFilterIdentifier))
            {
                var vExporters = ImportExportFactory.CreateAll(m_aModel, nWhat);
                aImportExport = vExporters.Find(sFilterIdentifier);
            }
            else
            {
                // Path.GetExtension keeps the dot and the switch is case-sensitive, so data.CSV
                // takes the default branch.
                switch (Path.GetExtension(sFileName))
                {
                    case ".json":
                        aImportExport = new ImportExportJson();
                        break;
                    case ".csv":
                        aImportExport = new ImportExportSupa(true);
                        break;
                    default:
                        aImportExport = new ImportExportSupa();
                        break;
                }
                // Bitwise test: the chosen instance must support the requested operation, or the
                // method returns null.
                if ((aImportExport.Supports & nWhat) == 0)
                {
                    aImportExport = null;
                }
            }

            if (aImportExport == null)
            {
                Console.WriteLine(Txt.Get("ModelConsole_UnknownFormat"));
            }
            return aImportExport;
        }

        /// <summary>
        /// Returns the only selected account. When none or several were named, it prints a message
        /// and returns null, and callers then return RC_INVALID_PARAMETER.
        /// </summary>
        private Acct _GetSingleAcct()
        {
            if ((m_vAccts == null) || (m_vAccts.Length < 1))
            {
                Console.WriteLine(Txt.Get("ModelConsole_NeedAcct"));
                return null;
            }
            if (m_vAccts.Length > 1)
            {
                Console.WriteLine(Txt.Get("ModelConsole_NeedSingleAcct"));
                return null;
            }
            return m_vAccts[0];
        }

        /// <summary>
        /// Returns the named accounts unchanged when any exist, so nAcctTypes filters only the
        /// fallback list of all accounts.
        /// </summary>
        private Acct[] _GetMultipleAccts(AcctTypes nAcctTypes)
        {
            Acct[] vAccts = m_vAccts;
            if ((vAccts == null) || (vAccts.Length < 1))
            {
                vAccts = m_aModel.Accts.GetAccts(nAcctTypes);
            }
            return vAccts;
        }

        /// <summary>
        /// Finds a document by numeric object id and returns the first match. It searches every
        /// account in the model regardless of the account options, skipping accounts without files.
        /// int.Parse throws for ids that are not whole numbers.
        /// </summary>
        private AcctFile _FindFile(string sOID)
        {
            int nOID = int.Parse(sOID);

            AcctFile aFile = null;

            foreach(Acct aAcct in m_aModel.Accts.GetAccts())
            {
                if (aAcct.Files == null)
                {
                    continue;
                }
                aFile = (AcctFile)aAcct.Files.FindObject(nOID);
                if (aFile != null)
                {
                    break;
                }
            }

            return aFile;
        }

        /// <summary>
        /// An unattended model always gets the unattended docket; only otherwise is the overridable
        /// CreateOnlineDocket consulted.
        /// </summary>
        private IOnlineDocket _CreateOnlineDocket()
        {
            if (m_aModel.Unattended)
            {
                return new OnlineDocketUnattended();
            }
            return CreateOnlineDocket();
        }
    }
}
