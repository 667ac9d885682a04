/*
 * Holds the whole data model of one wallet stored in a SubFile. The constructor records the file
 * and captures the current thread's synchronization context. Prepare, which may run only once,
 * then creates the key holder for secrets, loads the collections through lazy getters, produces
 * notifications, imports waiting SEPA payment files and starts watching for date changes.
 * Collections read and write their data through OpenFile, CreateFile and the other file helpers,
 * which resolve names against the sub file's root directory. BeginUpdate, EndUpdate and SetChanged
 * share one counter so that Changed fires at most once per outermost batch, and other threads
 * reach the model through RunOnModelThread. Static helpers compare and validate account numbers,
 * bank codes, BICs and mandate IDs, and the payment-file methods detect, load, import and export
 * SEPA, DTAZV and EBICS container files.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Galvira.FinTS;
using Galvira.EBICS;
using Galvira.SubFileSystem;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Dtazv;
using Galvira.Crypto;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Printing;
using Galvira.FinBanks;

namespace Galvira.FinModel;

//
//  Model
//
//  Top level object of data model.
//

public partial class Model : IModelSubject
{

    public static readonly string  NEWLINE       = Environment.NewLine;       // Default newline
    /// <summary>
    /// Unlike NEWLINE, which follows Environment.NewLine and is a bare line feed on non-Windows
    /// platforms, this is always carriage return plus line feed.
    /// </summary>
    public static readonly string  CRLF          = "\r\n";                    // Windows-style newline

    // Days
    public const int               SEVENDAYS     = 7;

    // Object IDs and timestamps:
    public const int               INVALIDOID         = -1;                   // Invalid Object ID
    public const int               INVALIDUPDATESTAMP = -1;                   // Invalid Timestamp

    // Max lengths of bank codes and account numbers:
    public const int               MAXBANKCODELENGTH      = 30;               // Limitation of Wallet
    /// <summary>
    /// IsValidGermanBankCode requires exactly this many characters, not at most this many.
    /// </summary>
    public const int               MAXGERMANBANKCODELENGTH = 8;               // Limitation of Germany (Bankleitzahl)
    /// <summary>
    /// IsValidAcctNo accepts from 2 up to this many alphanumeric characters.
    /// </summary>
    public const int               MAXACCTNOLENGTH        = 34;               // Limitation of IBAN
    /// <summary>
    /// IsValidGermanAcctNo compares against this only after stripping leading zeros, so
    /// '001234567890' (12 characters) still passes as the 10 digits '1234567890'.
    /// </summary>
    public const int               MAXGERMANACCTNOLENGTH  = 10;               // Limitation of Germany (Kontonummer)

    // OEM names:
    public const string            OEMNAME_VALNORIA = "VALNORIA";
    public const string            OEMNAME_GARDANIX = "GARDANIX";
    public const string            OEMNAME_OBLANEX = "OBLANEX";
    public const string            OEMNAME_SELNEVEX = "SELNEVEX";
    public const string            OEMNAME_LAMPE = "LAMPE";
    public const string            OEMNAME_BRABENIA = "BRABENIA";
    public const string            OEMNAME_RENBEVIA = "RENBEVIA";
    public const string            OEMNAME_ALRELOR = "ALRELOR";
    public const string            OEMNAME_POSTFINANCE = "POSTFINANCE";

    // Directory names:
    internal const string           DIRNAME_AVATARS           = "Avatars";
    internal const string           DIRNAME_CONTACTS          = "Contacts";          // Local Online Contacts
    internal const string           DIRNAME_CONTACTSHTML      = "ContactsHTML";      // Contact's HTML logos and icons
    internal const string           DIRNAME_EBICSCONTACTS     = "EbicsContacts";     // Local EbicsBank information
    internal const string           DIRNAME_SPOOLERCONTACTS   = "SpoolerContacts";   // Spooler contact information
    internal const string           DIRNAME_OUTBOXDATA        = "OutboxData";        // Attachments

    // File names:
    internal const string           FILENAME_GROUPS            = "AcctGroups";
    internal const string           FILENAME_ACCTS             = "Accts";
    /// <summary>
    /// The Accts getter reads this file when it exists and otherwise migrates the older
    /// FILENAME_ACCTS file into it.
    /// </summary>
    internal const string           FILENAME_ACCTSNEW          = "AcctsNew";
    internal const string           FILENAME_ONLINETRACES      = "OnlineTraces";
    internal const string           FILENAME_PAYEES            = "Payees";
    internal const string           FILENAME_PAYERS            = "Payers";
    internal const string           FILENAME_INVOICES          = "Invoices";
    internal const string           FILENAME_MANDATES          = "Mandates";
    /// <summary>
    /// Prepare loads the standard category catalog only while no file of this name exists in the
    /// wallet.
    /// </summary>
    internal const string           FILENAME_CATEGORIES        = "Categories";
    internal const string           FILENAME_OUTBOX            = "Outbox";
    internal const string           FILENAME_EXCHANGERATES     = "ExchangeRatesBIN";
    internal const string           FILENAME_FILTERS           = "AcctStmtFilters";
    internal const string           FILENAME_INSTRUMENTS       = "StockInstruments";
    internal const string           FILENAME_SETTINGS          = "ModelSettings";
    internal const string           FILENAME_ONLINECONTACTKEYS = "OnlineContactKeys";
    internal const string           FILENAME_IMPORTEXPORTPAYMTSLOG = "ImportExportPaymtsLog";

    // Encryption:
    private const string            SETTING_CRYPTORKEY         = "Model_CryptorKeyBase64";
    /// <summary>
    /// Encrypt prepends this marker before encrypting, and Decrypt returns null unless the
    /// decrypted text starts with it, which tells a decryption that gave back the original text
    /// from one that did not.
    /// </summary>
    private const string            CRYPTPREFIX                = "GALVIRACRYPTOR";

    // Private members:
    private SubFile                 m_aSubFile;
    private string                  m_sTouchKeyName;                       // Big round touch button on edit windows
    private string                  m_sWalletPath;                         // Path to .wlt file, if available
    private string                  m_sWalletDisplayName;                  // Display name of .wlt file, if available
    /// <summary>
    /// Captured in the constructor. A null value means the model was built on a thread without a
    /// context, and IsModelThread then reports true on every thread.
    /// </summary>
    private SynchronizationContext  m_aUIContext;                          // Model thread
    /// <summary>
    /// Set at the very end of Prepare; Prepare throws InvalidOperationException when it finds it
    /// already true.
    /// </summary>
    private bool                    m_fPrepared;                           // True when prepared
    private DateChangeMonitor       m_aDateChangeMonitor;                  // Catch date change events
    private bool                    m_fUnattended;                         // Unattended model? — no GUI available
    /// <summary>
    /// Only ever raised: GenerateOID hands out values above it and BumpLastOID lifts it to OIDs
    /// read from storage, so a new OID never equals one either of them has seen.
    /// </summary>
    private int                     m_nLastOID;                            // Last timestamp, for OID generation
    private bool                    m_fWasEmpty;                           // True if initially empty wallet
    private ModelSettings           m_aModelSettings;                      // Model settings
    private AcctGroups              m_vGroups;                             // Account groups
    private Accts                   m_aAccts;                              // [Accts]
    private OnlineContacts          m_aContacts;                           // Banks, Brokers
    private OnlineContactKeys       m_aContactKeys;                        // [ContactKeys]
    private OnlineTraces            m_vTraces;                             // Traces
    private Payees                  m_aPayees;                             // [Payees]
    private Payers                  m_aPayers;                             // [Payers]
    private Invoices                m_vInvoices;                           // Invoices
    private Mandates                m_vMandates;                           // Mandates
    private Categories              m_aCategories;                         // [Categories]
    private Outbox                  m_aOutbox;                             // [Outbox]
    private ExchangeRates           m_vExchangeRates;                      // Exchange rates
    private AcctStmtFilters         m_vFilters;                            // Account statement filters
    private StockInstruments        m_vInstruments;                        // StockInstruments
    private ImportExportLog         m_vImExPaymtsLog;                      // Import/export payments log
    private LocalModelSettings      m_aLocalModelSettings;                 // Settings on this machine
    private PaymtSchemas            m_aPaymtSchemas;                       // Payment schemas
    private Avatars                 m_vAvatars;                            // Avatars
    private ModelNotifications      m_vNotifications;                      // Notifications
    /// <summary>
    /// Set by SetChanged and cleared by _Flush just before Changed is raised.
    /// </summary>
    private bool                    m_fChanged;                            // Model has changed
    /// <summary>
    /// Zero means no open batch. SetChanged flushes immediately only at zero, and EndUpdate flushes
    /// when the counter drops back to zero.
    /// </summary>
    private int                     m_nBeginUpdateCount;                   // BeginUpdate() unbalanced call counter
    /// <summary>
    /// Index from a payment-information ID to every payment registered under it, kept by
    /// OnPaymtAdded and OnPaymtRemoved; a key stays present only while its list is non-empty.
    /// </summary>
    private IDictionary<string, List<AcctPaymt>> m_vMapPmtInfIDs = new Dictionary<string, List<AcctPaymt>>();
    private SepaGermanIBAN          m_aSepaGermanIBAN;                     // IBAN generator
    private BankInfoService         m_aBankInfoService;                    // BIC/IBAN service
    private OnlineSevDesk           m_aSevDesk;                            // SevDesk
    /// <summary>
    /// Created by Prepare before any collection is loaded. Encrypt and Decrypt dereference it, so
    /// they need a prepared model.
    /// </summary>
    private CrySimpleCrypt          m_aCryptor;                            // Encryption of secrets

    // Event to indicate that a user-visible model change has occured:
    public event EventHandler       Changed;

    // File types of payment files:
    private enum ModelFileType
    {
        Unknown = 0,
        XML = 1,
        DTAZV = 2,
        EBICS_CONTAINER = 3,
        SUPA = 4,
        SUPA_CSV = 5,
        SUPA_JSON = 6,
    }

    // C'tor:
    public Model(SubFile aSubFile, string sTouchKeyName, ModelFlags nModelFlags, bool fPrepare)
    {
        ModelTrace.TraceInfo("Start Model ctor");

        m_aSubFile = aSubFile;
        m_sTouchKeyName = sTouchKeyName;
        // Directory that holds the wallet file; AutoImportPathDefault builds the default import
        // folder inside it.
        m_sWalletPath = Path.GetDirectoryName(aSubFile.Filename);
        m_sWalletDisplayName = Path.GetFileNameWithoutExtension(aSubFile.Filename);
        m_fUnattended = (nModelFlags.HasFlag(ModelFlags.Unattended));
        // The model thread is whichever thread constructs the model; without a synchronization
        // context on that thread the field stays null.
        m_aUIContext = SynchronizationContext.Current;
        m_aSepaGermanIBAN = new SepaGermanIBAN();

        // With fPrepare false the caller must invoke Prepare exactly once later, because members
        // such as Encrypt rely on the cryptor it creates.
        if (fPrepare)
            Prepare();
    }

    /// <summary>
    /// Runs the one-time setup in a fixed order. The cryptor comes first, then every lazily loaded
    /// collection and each account's sub-collections, update housekeeping, license refresh,
    /// notifications, default categories, proxy, auto import and the date monitor, and finally the
    /// ModelLoaded callback. The prepared flag is set only after all of this, so an exception on
    /// the way leaves it false, while a second call after a successful run throws.
    /// </summary>
    public void Prepare()
    {
        ModelTrace.TraceInfo("Start Prepare");
        ModelTrace.TraceInfo("Date in Germany: " + FinUtil.Today);
        ModelTrace.TraceInfo("Time in Germany: " + FinUtil.Now);

        // Checked before anything else is touched. _CreateCryptor runs next because it reads
        // Settings and must set m_aCryptor before any later step can call Encrypt or Decrypt.
        if (m_fPrepared)
            throw new InvalidOperationException();

        // Try to load crypto key (or create new)
        _CreateCryptor();

        // This instantiates all objects:
        var vNoti = this.Notifications;
        var vGroups = this.Groups;
        var vAccts = this.Accts;
        var vContacts = this.Contacts;
        var vTraces = this.Traces;
        var vExchangeRates = this.ExchangeRates;
        var vSettings = this.Settings;
        var vCategories = this.Categories;
        var vPayees = this.Payees;
        var vMandates = this.Mandates;
        var vInvoices = this.Invoices;
        var vOutbox = this.Outbox;

        // Reading each property builds that account's sub-collection now, during Prepare, rather
        // than on first use; the local values are discarded.
        foreach (Acct aAcct in this.Accts)
        {
            // Make sure these sub-objectes are initialized:
            var vStmt = aAcct.Stmt;
            var vPaymts = aAcct.Paymts;
            var vStos = aAcct.Stos;
            var vAssets = aAcct.Assets;
            var vPayChecks = aAcct.PayChecks;
            var vPayCheckSplits = aAcct.PayCheckSplits;
            var vPortf = aAcct.Portf;
            var vFiles = aAcct.Files;
            var vTaxExemptions = aAcct.TaxExemptions;
        }

        ModelTrace.TraceInfo("Process Update");

        // When the running app was updated from a build below this number, the stored column
        // settings of every known table are cleared.
        if (App.Singleton.AppUpdateFromBuildNumber < 9362)
        {
            // Reset all table column settings:
            foreach (string sTableName in TableInfos.GetAllTableNames())
            {
                TableSettings.ClearAllTableColumnSettings(sTableName);
            }
        }
        
        ModelTrace.TraceInfo("Update License Status");

        AppLicense aAppLicense = App.Singleton.License;
        // Skipped when there is no license or the license has no online service.
        if (aAppLicense != null && aAppLicense.OnlineLicenseService != null)
        {
            // License information is downloaded for every status.
            aAppLicense.DownloadLicenseInformation();
        }

        ModelTrace.TraceInfo("ProduceNotifications");
        // ProduceNotifications returns early unless the Notifications list exists, which the
        // getter call at the top of Prepare guarantees at this point.
        ProduceNotifications();

        PurgeNotification.ProduceNotification(this);
        AcctPaymtsNotification.ProduceNotifications(this);
        AcctStosNotification.ProduceNotifications(this);
        AcctPayCheckNotification.ProduceNotifications(this);
        InvoiceNotification.ProduceNotifications(this);
        OutboxOrdersNotification.ProduceNotifications(this);
        OutboxReceivedNotification.ProduceNotifications(this);
        OutboxProtocolEntriesNotification.ProduceNotifications(this);
        
        // Initialize scraper contact's notifications
        Contacts.FactoryScraper.ProduceNotifications(this);

        // Default category catalog:
        if (!ModelOEM.NoCategories && !this.ExistsFile(FILENAME_CATEGORIES))
        {
            // The Categories getter already ran above. With no categories file, the standard
            // catalog, if it loads, replaces the category list through ResetCategories.
            ModelTrace.TraceInfo("LoadStandardCatalog");
            CategoryCatalog aCatCat = CategoryCatalog.LoadStandardCatalog(this);
            if (aCatCat != null)
                this.Categories.ResetCategories(aCatCat);
        }

        // Remember whether wallet was empty:
        m_fWasEmpty = this.Accts.IsEmpty;

        // A proxy failure is only logged, and Prepare carries on with the remaining steps.
        try
        {
            ModelTrace.TraceInfo("EstablishProxy");
            OnlineContactFinTSProxySettings.Singleton.EstablishProxy();
        }
        catch (Exception e)
        {
            App.Singleton.Logging.Exception(e, "Model.EstablishProxy");
        }

        // Automatically import SEPA pain files:
        ModelTrace.TraceInfo("AutoImportSepaPainFiles");
        // Does work only when auto import is enabled and its folder exists; its own errors are
        // logged and do not stop Prepare.
        this.AutoImportSepaPainFiles();

        // SevDesk
        this.SevDesk?.Install();

        // Date change monitor:
        m_aDateChangeMonitor = new DateChangeMonitor();
        // KillEvents later unsubscribes this handler and disposes the monitor; the handler itself
        // marshals the daily refresh onto the model thread.
        m_aDateChangeMonitor.DateChanged += DateChangeMonitor_DateChanged;

        ModelTrace.TraceInfo("ModelCallbacks.ModelLoaded");
        ModelCallbacks.ModelLoaded(this);

        m_fPrepared = true;

        ModelTrace.TraceInfo("Prepare finished");
    }

    /// <summary>
    /// Tidies the sub file. It deletes legacy entries, drops unused stock instruments and splits
    /// currencies in accounts of one type. It then removes account directories whose OID has no
    /// account, and files inside existing account directories that no AcctFile refers to. Delete
    /// failures are logged by DeleteFile and do not stop the pass.
    /// </summary>
    public void CleanupSubFile()
    {
        // Old stuff:
        this.DeleteFile("Layout"); 
        this.DeleteFile("TanLists");
        this.DeleteFile("ExchangeRates"); // Obsoleted; now 'ExchangeRatesBIN'
        this.DeleteFile("Traces");  // Obsoleted

        // Remove unused stock instruments:
        this.Instruments.RemoveUnused();

        // Separate PayPal currencies:
        List<Acct> vPayPalAccts = new List<Acct>();
        // Matching accounts are collected first, so SeparateCurrencies runs only after the
        // enumeration of Accts has finished.
        foreach (Acct aAcct in this.Accts)
        {
            if (aAcct.AcctType == AcctTypes.PayPal)
                vPayPalAccts.Add(aAcct);
        }

        foreach (Acct aAcct in vPayPalAccts)
        {
            aAcct.SeparateCurrencies(true);
        }

        // Orphan Acct files:
        foreach (string sPath in this.GetFiles(null))
        {
            // The pattern is not anchored, so any root entry containing 'Acct' followed by digits
            // counts; for 'Acct123' group 1 is '123' and the OID is 123.
            Match aMatchPath = Regex.Match(sPath, @"Acct(\d+)");
            if (aMatchPath.Success)
            {
                // ParseInt yields 0 for digits that do not fit an int.
                int nOID = ParseInt(aMatchPath.Groups[1].Value);
                Acct aAcct = this.Accts.GetAcct(nOID);
                if (aAcct == null)
                {
                    // Orphan Acct directory:
                    App.Singleton.Logging.Message("Deleting orphan " + sPath);
                    // The whole entry named by sPath is removed, since no account owns that OID.
                    this.DeleteFile(sPath);
                }
                else
                {
                    AcctFiles vAcctFiles = aAcct.Files;
                    if (vAcctFiles != null)
                    {
                        // Orphan Acct file in existing file directory:
                        foreach (string sFileName in this.GetFiles(sPath))
                        {
                            // Only names containing digits, a dot and lowercase letters, such as
                            // '456.pdf', are candidates; other names in the directory are left
                            // alone.
                            Match aMatchFile = Regex.Match(sFileName, @"\d+\.[a-z]+");
                            if (aMatchFile.Success)
                            {
                                // fMatch starts true, meaning the file is an orphan, and is
                                // cleared as soon as one AcctFile's stored path ends in the same
                                // file name.
                                bool fMatch = true;
                                foreach (AcctFile aAcctFile in aAcct.Files)
                                {
                                    string sAcctFileName = Path.GetFileName(vAcctFiles.GetFilePath(aAcctFile));
                                    if (sAcctFileName == sFileName)
                                    {
                                        fMatch = false;
                                        break;
                                    }
                                }

                                if (fMatch)
                                {
                                    // Rebuilds the relative path, e.g. 'Acct123' and '456.pdf'
                                    // give 'Acct123/456.pdf' where '/' is the separator, which
                                    // DeleteFile splits back apart through _GetDir.
                                    string sDeletePath = sPath + Path.DirectorySeparatorChar + sFileName;
                                    App.Singleton.Logging.Message("Deleting orphan " + sDeletePath);
                                    this.DeleteFile(sDeletePath);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Detaches everything that could still raise events. The date monitor is unsubscribed and
    /// disposed, all Changed subscribers are dropped, and each sub-collection that already exists
    /// kills its own events. The fields are read instead of the lazy getters, so nothing is loaded
    /// just to be shut down; ViewSettings is cleared last.
    /// </summary>
    public void KillEvents()
    {
        // Granular events:
        if (m_aDateChangeMonitor != null)
        {
            m_aDateChangeMonitor.DateChanged -= DateChangeMonitor_DateChanged;
            m_aDateChangeMonitor.Dispose();
            m_aDateChangeMonitor = null;
        }

        // Bulk event:
        this.Changed = null;

        // Sub-objects:
        this.m_aModelSettings?.KillEvents();
        this.m_vGroups?.KillEvents();
        this.m_aAccts?.KillEvents();
        this.m_aContacts?.KillEvents();
        this.m_aContactKeys?.KillEvents();
        this.m_vTraces?.KillEvents();
        this.m_aPayees?.KillEvents();
        this.m_aPayers?.KillEvents();
        this.m_vInvoices?.KillEvents();
        this.m_vMandates?.KillEvents();
        this.m_aCategories?.KillEvents();
        this.m_aOutbox?.KillEvents();
        this.m_vExchangeRates?.KillEvents();
        this.m_vFilters?.KillEvents();
        this.m_vInstruments?.KillEvents();
        this.m_vImExPaymtsLog?.KillEvents();
        this.m_vNotifications?.KillEvents();

        ViewSettings.KillEvents();    
    }

    public SubFile WalletFile => m_aSubFile;


    /// <summary>
    /// The sub file's creation stamp, converted with the same SubUtil conversion that turns OIDs
    /// into dates.
    /// </summary>
    public DateTime CreationDate => SubUtil.ConvertTimeStamp(m_aSubFile.CreateTimeStamp);
    public string TouchKeyName => m_sTouchKeyName;
    public string WalletDisplayName => m_sWalletDisplayName;

    /// <summary>
    /// Change the model on its home thread.
    /// </summary>
    /// <param name="fn"></param>
    public void UpdateModel(UpdateModelCallback fn)
    {
        // Blocks until fn has run on the model thread; an exception from fn reaches the caller
        // through RunOnModelThread, after EndUpdate has run.
        RunOnModelThread(p =>
        {
            var aModel = (Model)p;
            // BeginUpdate/EndUpdate batch the callback's changes into at most one Changed event.
            // EndUpdate runs even if fn throws, so the counter is always lowered again.
            aModel.BeginUpdate();
            try
            {
                fn(aModel);
            }
            finally
            {
                aModel.EndUpdate();
            }
        }, this);
    }

    /// <summary>
    /// Run an action on the model thread.
    /// Blocks until the model thread has performed the action.
    /// Exceptions are propagated it may got thrown in the model thread.
    /// </summary>
    /// <param name="fn"></param>
    /// <param name="aParam"></param>
    public void RunOnModelThread(SendOrPostCallback fn, Object? aParam = null)
    {
        // Holds an exception thrown by the callback, so that it can be rethrown on the calling
        // thread once Send returns.
        Exception xCallbackException = null;

        // On the model thread the callback runs inline and its exceptions propagate directly,
        // without going through the capture below or through Send.
        if (this.IsModelThread)
        {
            fn(aParam);
            return;
        }

        // Send waits until the delegate has finished on the model thread. m_aUIContext is non-null
        // here, because IsModelThread returns true whenever it is null.
        m_aUIContext.Send(a => {
            try
            {
                fn(a);
            }
            catch (Exception e)
            {
                xCallbackException = e;
            }
        }, aParam);

        if (xCallbackException != null)
        {
            // The caller receives the callback's own exception object, not a wrapper.
            throw xCallbackException;
        }
    }

    /// <summary>
    /// True either when no context was captured at construction or when the current thread's
    /// SynchronizationContext is the very instance captured then, compared by reference.
    /// </summary>
    public bool IsModelThread
    {
        get
        {
            if (m_aUIContext == null)
                return true; // Model created on background thread

            if (m_aUIContext == SynchronizationContext.Current)
                return true; // On model thread

            return false;
        }
    }

    /// <summary>
    /// Raised by DateChangeMonitor when the calendar day changes. It refreshes the today-dependent
    /// state of invoices and of each account's Stmt, Paymts and Stos collections on the model
    /// thread, inside one batch, so listeners get at most one Changed event.
    /// </summary>
    private void DateChangeMonitor_DateChanged(object sender, EventArgs e)
    {
        RunOnModelThread(a =>
        {
            ModelTrace.TraceInfo("☀️ A new day has begun!");
            this.BeginUpdate();
            this.Invoices?.UpdateToday();
            foreach (Acct aAcct in this.Accts)
            {
                aAcct.Stmt?.UpdateToday();
                aAcct.Paymts?.UpdateToday();
                aAcct.Stos?.UpdateToday();
            }
            this.EndUpdate();
        }, null);
    }

    // Whether wallet is password protected:
    public bool HasPassword => !m_aSubFile.HasEmptyPassword;

    // Whether model is unattended (no user interface available):
    public bool Unattended => m_fUnattended;

    // Whether wallet was empty on model setup:
    public bool WasEmpty => m_fWasEmpty;

    //
    // OID Generation
    //

    // Generate unique OID for new object:
    public int GenerateOID()
    {
        // OIDs come from the current timestamp but are forced to rise strictly. If GetTimeStamp
        // returns 500 while m_nLastOID is 502, the new OID is 503, and a following call at the
        // same timestamp gives 504.
        int nOID = SubUtil.GetTimeStamp();
        if (nOID <= m_nLastOID)
            nOID = m_nLastOID + 1;
        m_nLastOID = nOID;
        return nOID;
    }

    // Bump timestamp of latest OID, by known OID from XML stream:
    internal void BumpLastOID(int nKnownOID)
    {
        // Called with OIDs read from storage so that GenerateOID never hands out a value at or
        // below one already in use; smaller values leave the counter unchanged.
        if (nKnownOID > m_nLastOID)
            m_nLastOID = nKnownOID;
    }

    // Convert DateTime -> OID
    public static int ConvertDateTimeToOID(DateTime tTimeStamp)
    {
        // OIDs double as timestamps, so this method and ConvertOIDToDateTime convert in both
        // directions with SubUtil's own conversions.
        return SubUtil.ConvertDateTime(tTimeStamp);
    }

    // Convert OID -> DateTime
    public static DateTime ConvertOIDToDateTime(int nOID)
    {
        return SubUtil.ConvertTimeStamp(nOID);
    }

    // Get current updatestamp:
    public static int GetUpdateStamp()
    {
        return SubUtil.GetTimeStamp();
    }

    // Get UTC updatestamp from DateTime:
    public static int GetUpdateStamp(DateTime tUpdateTime)
    {
        // Converts to UTC first, whereas the overload without an argument takes SubUtil's current
        // stamp directly.
        return SubUtil.ConvertDateTime(tUpdateTime.ToUniversalTime());
    }

    //
    // File I/O
    //

    // Open file, return NULL on error:
    internal Stream OpenFile(string sFileName)
    {
        // Names may carry one leading directory, split at the first Path.DirectorySeparatorChar;
        // 'Acct123/456.pdf' opens '456.pdf' inside directory 'Acct123'.
        SubDir aSubDir = this._GetDir(sFileName);
        if (aSubDir == null)
            return null;
        // Path.GetFileName keeps the part after the last separator, so for 'a/b/c' the directory
        // is 'a', taken at the first separator, and the file is 'c'; deeper paths are not walked.
        sFileName = Path.GetFileName(sFileName);
        return aSubDir.OpenRead(sFileName);
    }

    // Create file, throw exception on error:
    internal Stream CreateFile(string sFileName, bool fEncrypt)
    {
        SubDir aSubDir = this._GetDir(sFileName);
        if (aSubDir == null)
            return null;
        sFileName = Path.GetFileName(sFileName);
        return aSubDir.OpenWrite(sFileName, fEncrypt);
    }

    // Delete file - Doesn't throw exception on error:
    public void DeleteFile(string sFileName)
    {
        SubDir aSubDir = this._GetDir(sFileName);
        if (aSubDir == null)
            return;
        // Any failure during deletion is logged and swallowed, so callers such as CleanupSubFile
        // go on with the next entry.
        try
        {
            sFileName = Path.GetFileName(sFileName);
            aSubDir.Delete(sFileName);
        }
        catch (Exception e)
        {
            App.Singleton.Logging.Exception(e, "DeleteFile(" + sFileName + ")");
        }
    }

    // Check existence:
    internal bool ExistsFile(string sFileName)
    {
        SubDir aSubDir = this._GetDir(sFileName);
        if (aSubDir == null)
            return false;
        sFileName = Path.GetFileName(sFileName);
        return aSubDir.Exists(sFileName);
    }

    // Get file/directory names, directory must be specified in platform independent Key style:
    // NULL means root directory! Return list of simple file/directory names:
    internal string[] GetFiles(string sDirName)
    {
        // A null name lists the root. Otherwise the named directory is opened with the same true
        // flag that _GetDir passes, and only entry names, not paths, are returned.
        SubDir aRootDir = m_aSubFile.RootDir;
        SubDir aDir = (sDirName != null) ? aRootDir.OpenDirectory(sDirName, true) : aRootDir;
        IList<SubDirEntry> vEntries = aDir.GetEntries();
        int nCount = vEntries.Count;
        string[] vResult = new string[nCount];
        for (int i = 0; i < nCount; i++)
            vResult[i] = vEntries[i].Name;
        return vResult;
    }

    // Get directory of a file name, which may be prefixed by a directory name:
    private SubDir _GetDir(string sFileName)
    {
        SubDir aRootDir = m_aSubFile.RootDir;
        // Only the first separator counts; a name without one lives in the root directory.
        int nSeparator = sFileName.IndexOf(Path.DirectorySeparatorChar);
        if (nSeparator < 0)
            return aRootDir;
        string sDirName = sFileName.Substring(0, nSeparator);
        return aRootDir.OpenDirectory(sDirName, true);
    }

    //
    // Change notification
    //

    public void BeginUpdate()
    {
        // Opens a batch. Calls nest, and each one must be matched by exactly one EndUpdate so the
        // counter returns to zero.
        m_nBeginUpdateCount++;
    }

    /// <summary>
    /// Closes a batch and raises Changed when the outermost batch closes and something was marked
    /// changed. BeginUpdate, BeginUpdate, SetChanged, EndUpdate leaves the count at 1 and raises no
    /// event; the second EndUpdate brings it to 0 and raises Changed once.
    /// </summary>
    public void EndUpdate()
    {
        m_nBeginUpdateCount--;
        if (m_nBeginUpdateCount == 0)
            _Flush();
    }

    /// <summary>
    /// Marks the model changed. Outside any batch Changed fires at once; inside a batch it waits
    /// for the closing EndUpdate, so three SetChanged calls in one batch give a single event.
    /// </summary>
    public void SetChanged()
    {
        m_fChanged = true;
        if (m_nBeginUpdateCount == 0)
            _Flush();
    }

    /// <summary>
    /// Clears the flag before invoking the handlers, so a handler that calls SetChanged outside a
    /// batch triggers a fresh flush instead of having its change swallowed.
    /// </summary>
    private void _Flush()
    {
        if (m_fChanged)
        {
            m_fChanged = false;
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    //
    //  Search
    //

    // Search entire model's contents, first argument selects Acct objects which must be searched:
    public void Search(PaymtType nPaymtTypes, string sSearchText, ModelObjectList vResult)
    {
        // A null or empty search text leaves vResult untouched.
        if (String.IsNullOrEmpty(sSearchText))
            return;

        string sTextToLower = sSearchText.ToLowerInvariant();
        // ParseAmount returns Decimal.MinValue when the text is not an amount. A negative amount
        // is made positive, so searching for minus 12.50 looks for the same value as 12.50.
        decimal nAmountSearch = ModelAmount.ParseAmount(sTextToLower);
        if (nAmountSearch != Decimal.MinValue && nAmountSearch < 0M)
            nAmountSearch = -nAmountSearch;

        // Every account is handed the search, whatever its type; nPaymtTypes is passed along for
        // each account to decide what it examines.
        foreach (ModelObject aObj in this.Accts)
        {
            Acct vAcct = (Acct)(aObj);
            vAcct.Search(nPaymtTypes, sTextToLower, nAmountSearch, vResult);
        }
    }

    /// <summary>
    /// Search for a payment by its PmtInfId.
    /// Search returns the payment if it is the only payment with this PmtInfId.
    /// </summary>
    /// <param name="sPmtInf"></param>
    /// <returns></returns>
    public AcctPaymt FindSinglePaymtByPmtInf(string sPmtInf)
    {
        // Uses the index kept by OnPaymtAdded and OnPaymtRemoved, so no payments are scanned. Null
        // or empty IDs, unknown IDs and IDs shared by two or more payments all give null; the
        // shared case also writes a trace line.
        if (String.IsNullOrEmpty(sPmtInf))
            return null;

        if (m_vMapPmtInfIDs.TryGetValue(sPmtInf, out var aList))
        {
            if (aList.Count == 1)
                return aList[0];
            
            Trace.WriteLine($"Found {aList.Count} payments for PmtInfId {sPmtInf}!");
        }

        return null;
    }

    /// <summary>
    /// Registers a payment under its payment-information ID; empty IDs are not indexed. Adding the
    /// same payment twice lists it twice, after which FindSinglePaymtByPmtInf returns null for that
    /// ID.
    /// </summary>
    internal void OnPaymtAdded(string sPmtInf, AcctPaymt aPaymt)
    {
        if (!String.IsNullOrEmpty(sPmtInf))
        {
            if (!m_vMapPmtInfIDs.TryGetValue(sPmtInf, out var aList))
            {
                aList = new List<AcctPaymt>();
                m_vMapPmtInfIDs.Add(sPmtInf, aList);
            }

            aList.Add(aPaymt);
        }
    }

    /// <summary>
    /// Removes one occurrence of the payment and drops the key once its list is empty, keeping the
    /// rule that every key has at least one payment. Unknown IDs or payments are ignored.
    /// </summary>
    internal void OnPaymtRemoved(string sPmtInf, AcctPaymt aPaymt)
    {
        if (!String.IsNullOrEmpty(sPmtInf) && m_vMapPmtInfIDs.TryGetValue(sPmtInf, out var aList))
        {
            aList.Remove(aPaymt);
            if (aList.Count == 0)
                m_vMapPmtInfIDs.Remove(sPmtInf);
        }
    }

    //
    //  Data model objects
    //

    // Account groups:
    public AcctGroups Groups
    {
        // Like the other collection getters below, this loads from its file on first access and
        // then returns the cached instance. When the OEM setting disables groups it returns null
        // on every call and nothing is loaded, so callers must check for null.
        get
        {
            if (ModelOEM.NoGroups) return null;

            if (m_vGroups == null)
            {
                m_vGroups = new AcctGroups(this);
                m_vGroups.Load(FILENAME_GROUPS);
            }
            return m_vGroups;
        }
    }

    // Accounts list:
    public Accts Accts
    {
        // Migrates the format on first access. The new file wins when it exists; otherwise the old
        // file is loaded, saved under the new name and deleted, and a placeholder is written back.
        // When neither file exists, Load is called with the new name.
        get
        {
            if (m_aAccts == null)
            {
                m_aAccts = new Accts(this);
                if (this.ExistsFile(FILENAME_ACCTSNEW))
                {
                    m_aAccts.Load(FILENAME_ACCTSNEW);
                }
                else if (this.ExistsFile(FILENAME_ACCTS))
                {
                    m_aAccts.Load(FILENAME_ACCTS);
                    m_aAccts.SaveAs(FILENAME_ACCTSNEW); // New file format
                    this.DeleteFile(FILENAME_ACCTS);    // Delete old file (necessary, because cannot use same path)

                    // Backward compatibility:
                    Accts vBackwardCompatible = new Accts(this);
                    // The old file name is then filled with a list holding one account of type
                    // None, in place of the real accounts.
                    vBackwardCompatible.Add(new Acct(this, AcctTypes.None));
                    vBackwardCompatible.SaveAs(FILENAME_ACCTS);
                }
                else
                {
                    m_aAccts.Load(FILENAME_ACCTSNEW);
                }
                    
            }
            return m_aAccts;
        }
    }

    // Contacts list:
    public OnlineContacts Contacts
    {
        get
        {
            if (m_aContacts == null)
            {
                m_aContacts = new OnlineContacts(this);
                m_aContacts.Load();
            }
            return m_aContacts;
        }
    }

    // Contact keys list:
    public OnlineContactKeys ContactKeys
    {
        get
        {
            if (m_aContactKeys == null)
            {
                m_aContactKeys = new OnlineContactKeys(this);
                m_aContactKeys.Load(FILENAME_ONLINECONTACTKEYS);
            }
            return m_aContactKeys;
        }
    }

    // Traces list:
    public OnlineTraces Traces
    {
        get
        {
            if (m_vTraces == null)
            {
                m_vTraces = new OnlineTraces(this);
                m_vTraces.Load(FILENAME_ONLINETRACES);
            }
            return m_vTraces;
        }
    }

    // Payees list:
    public Payees Payees
    {
        get
        {
            if (ModelOEM.NoPayees) return null;

            if (m_aPayees == null)
            {
                m_aPayees = new Payees(this);
                // Loading payees also loads payers and moves mandates across. Each payee with a
                // mandate ID gets a Payer built from it, and every payee's mandate is deleted
                // afterwards. This happens only when payers exist; with payers disabled by the OEM
                // settings the payee mandates stay where they are.
                m_aPayees.Load(FILENAME_PAYEES);

                // Move mandates from payees to payers:
                Payers aPayers = this.Payers;
                if (aPayers != null)
                {
                    // Both lists stay in update mode for the whole migration loop.
                    aPayers.BeginUpdate();
                    m_aPayees.BeginUpdate();
                    foreach (Payee aPayee in m_aPayees)
                    {
                        if (!String.IsNullOrEmpty(aPayee.MandateId))
                        {
                            Payer aPayer = new Payer(this, aPayee);
                            aPayers.Add(aPayer);
                        }
                        aPayee.DeleteMandate();
                    }
                    aPayers.EndUpdate();
                    m_aPayees.EndUpdate();
                }
            }
            return m_aPayees;
        }
    }

    // Payers list:
    public Payers Payers
    {
        get
        {
            // Disabled both by its own OEM flag and by the OEM flag for direct debits.
            if (ModelOEM.NoPayers || ModelOEM.NoDirDeb) return null;

            if (m_aPayers == null)
            {
                m_aPayers = new Payers(this);
                m_aPayers.Load(FILENAME_PAYERS);
            }
            return m_aPayers;
        }
    }

    // Invoices list:
    public Invoices Invoices
    {
        get
        {
            if (ModelOEM.NoInvoices) return null;

            if (m_vInvoices == null)
            {
                m_vInvoices = new Invoices(this);
                m_vInvoices.Load(FILENAME_INVOICES);
            }
            return m_vInvoices;
        }
    }

    // Mandates list:
    public Mandates Mandates
    {
        get
        {
            if (ModelOEM.NoMandates) return null;

            if (m_vMandates == null)
            {
                m_vMandates = new Mandates(this);
                m_vMandates.Load(FILENAME_MANDATES);
            }
            return m_vMandates;
        }
    }

    // Categories list:
    public Categories Categories
    {
        get
        {
            if (ModelOEM.NoCategories) return null;

            if (m_aCategories == null)
            {
                m_aCategories = new Categories(this);
                m_aCategories.Load(FILENAME_CATEGORIES);

                // Add stock categories when at least one category is available:
                if (m_aCategories.Count > 0)
                {
                    // Stock categories are added only to a non-empty loaded list, so a wallet
                    // without a categories file starts with an empty list here.
                    m_aCategories.AddStockCategories();
                }
            }
            return m_aCategories;
        }
    }

    /// <summary>
    /// False both when categories are disabled, so the list is null, and when the list is empty.
    /// </summary>
    public bool HaveCategories
    {
        get
        {
            Categories vCategories = this.Categories;
            return (vCategories != null) && (!vCategories.IsEmpty);
        }
    }

    /// <summary>
    /// Does nothing without categories. Inside one batch it first marks cross entries over the
    /// whole date range, unless the setting turns that off, and then categorizes the statement of
    /// each account GetAccts returns for the Stmt type.
    /// </summary>
    public void CategorizeAll()
    {
        if (this.Categories != null && this.Categories.Count > 0)
        {
            this.BeginUpdate();
            if (!this.Settings.DoNotAutoDetectCrossEntries)
                Ai.MarkAllCrossEntries(this, DateTime.MinValue, DateTime.MaxValue, null);
            foreach (Acct aAcct in this.Accts.GetAccts(AcctTypes.Stmt, true, true))
            {
                aAcct.Stmt.CategorizeAll();
            }
            this.EndUpdate();
        }
    }

    // Outbox:
    public Outbox Outbox
    {
        get
        {
            if (ModelOEM.NoOrders) return null;

            if (m_aOutbox == null)
            {
                m_aOutbox = new Outbox(this);
                m_aOutbox.Load(FILENAME_OUTBOX);
            }
            return m_aOutbox;

        }
    }

    // Payment schemas
    public PaymtSchemas PaymtSchemas
    {
        get
        {
            // Created without loading a file, unlike the collections above; Avatars and
            // Notifications work the same way.
            if (m_aPaymtSchemas == null)
                m_aPaymtSchemas = new PaymtSchemas(this);
            return m_aPaymtSchemas;
        }
    }

    // Exchange rates:
    public ExchangeRates ExchangeRates
    {
        get
        {
            if (m_vExchangeRates == null)
            {
                m_vExchangeRates = new ExchangeRates(this);
                m_vExchangeRates.Load(FILENAME_EXCHANGERATES);
            }
            return m_vExchangeRates;
        }
    }

    // Acct statement filters
    public AcctStmtFilters Filters
    {
        get
        {
            if (m_vFilters == null)
            {
                m_vFilters = new AcctStmtFilters(this);
                m_vFilters.Load(FILENAME_FILTERS);
            }
            return m_vFilters;
        }
    }

    // Stock instruments
    public StockInstruments Instruments
    {
        get
        {
            if (m_vInstruments == null)
            {
                m_vInstruments = new StockInstruments(this);
                m_vInstruments.Load(FILENAME_INSTRUMENTS);
            }
            return m_vInstruments;
        }
    }

    public ImportExportLog ImportExportPaymtsLog
    {
        get
        {
            if (m_vImExPaymtsLog == null)
            {
                m_vImExPaymtsLog = new ImportExportLog(this);
                m_vImExPaymtsLog.Load(FILENAME_IMPORTEXPORTPAYMTSLOG);
            }
            return m_vImExPaymtsLog;
        }
    }

    // Avatars:
    public Avatars Avatars
    {
        get
        {
            if (m_vAvatars == null)
                m_vAvatars = new Avatars(this);
            return m_vAvatars;
        }
    }

    // Notifications:
    public ModelNotifications Notifications
    {
        get
        {
            if (m_vNotifications == null)
            {
                // Created empty, with no file behind it; the notification producers called from
                // Prepare fill it.
                m_vNotifications = new ModelNotifications();
            }
            return m_vNotifications;
        }
    }

    /// <summary>
    /// Does nothing until the Notifications getter has created the list. Otherwise it runs the
    /// license, update, mobile-only welcome and URL-request producers between one BeginUpdate and
    /// EndUpdate on that list.
    /// </summary>
    public void ProduceNotifications()
    {
        if (m_vNotifications == null) return;

        m_vNotifications.BeginUpdate();

        ModelLicense.Singleton.ProduceNotifications(this);
        UpdateNotification.ProduceNotifications(this);

        // Mobile only notifications:
        if (App.Singleton.IsMobile)
        {
            WelcomeNotification.ProduceNotifications(this);
        }

        // Common notifications:
        UrlRequestNotification.ProduceNotifications(this);

        m_vNotifications.EndUpdate();
    }

    /// <summary>
    /// Turns one statement entry into an automatic payee or payer. It needs payees or payers
    /// enabled, automatic adding allowed by the settings, a counterparty name and a valid IBAN. A
    /// debited remittance without mandate ID becomes a payee, unless a wallet account of
    /// interest-rate type has that IBAN. A credited direct debit with a mandate ID becomes a payer,
    /// and any other entry is ignored.
    /// </summary>
    internal void AutoAddPayeePayerFromStmtEntry(AcctStmtEntry aStmtEntry)
    {
        // Neither Payees nor Payers exist?
        if (this.Payees == null && this.Payers == null)
            return;

        if (this.Settings.DoNotAutoAddPayees)
            return;

        if (String.IsNullOrEmpty(aStmtEntry.PayeePayerName))
            return;

        if (!SepaIBAN.IsValid(aStmtEntry.IBAN))
            return;

        // Example: an outgoing remittance to a counterparty with a valid IBAN and no mandate ID
        // adds a payee, while the same entry carrying a mandate ID matches neither branch and adds
        // nothing.
        if (this.Payees != null 
            && aStmtEntry.TransactionCode == AcctStmtEntryTranCode.Remittance
            && aStmtEntry.Debit
            && this.Accts.FindAcct(aStmtEntry.IBAN, null, null, AcctTypes.InterestRates) == null
            && String.IsNullOrEmpty(aStmtEntry.MandateId)
           )
        {
            this.Payees.AddPayeeFromPaymt(aStmtEntry, PayeeTypes.Auto, false);
        }
        else if (this.Payers != null
            && aStmtEntry.TransactionCode == AcctStmtEntryTranCode.Debit
            && !aStmtEntry.Debit
            && !String.IsNullOrEmpty(aStmtEntry.MandateId)
           )
        {
            this.Payers.AddPayerFromPaymt(aStmtEntry);
        }
    }

    /// <summary>
    /// Applies the per-entry rule to every statement entry of the bank accounts GetAccts returns
    /// for these arguments, keeping payees and payers in update mode for the whole run.
    /// </summary>
    public void AutoAddPayeePayerFromAccts()
    {
        // Neither Payees nor Payers exist?
        if (this.Payees == null && this.Payers == null)
            return;

        if (this.Settings.DoNotAutoAddPayees)
            return;

        if (this.Payees != null)
            this.Payees.BeginUpdate();

        if (this.Payers != null)
            this.Payers.BeginUpdate();

        foreach (Acct aAcct in this.Accts.GetAccts(AcctTypes.Bank, true, true, AcctFlags.Hide))
        {
            foreach (AcctStmtEntry aStmtEntry in aAcct.Stmt)
            {
                this.AutoAddPayeePayerFromStmtEntry(aStmtEntry);
            }
        }

        if (this.Payees != null)
            this.Payees.EndUpdate();

        if (this.Payers != null)
            this.Payers.EndUpdate();
    }

    // Automatically add new accts from a list of contact accts.
    // (If statment accounts was added an AutoSetup is required to be also executed for all
    // related accts.)
    internal Acct[] AutoSetupAccts(OnlineScript aScript, OnlineContact aContact, IList<Acct> vContactAccts, bool fSynchronisation)
    {
        // vAdd receives only the contact accounts that will be newly added. vRefs receives, for
        // each contact account, either the matching existing account or the contact account
        // itself, added or not, and is what the method returns.
        List<Acct> vAdd     = new List<Acct>(vContactAccts.Count);
        List<Acct> vRefs    = new List<Acct>(vContactAccts.Count);
        Accts      aAccts   = this.Accts;

        // The whole run, including AddList and the contact cleanup, sits inside one Accts batch
        // that is closed just before returning.
        aAccts.BeginUpdate();

        foreach (Acct aContactAcct in vContactAccts)
        {
            string sIBAN        = aContactAcct.IBAN;
            string sBIC         = aContactAcct.BIC;
            string sAcctNo      = aContactAcct.AcctNo;
            string sBankCode    = aContactAcct.BankCode;

            // Determine IBAN from bank code and account no. (Germany only):
            if (aContactAcct.AcctType == AcctTypes.Bank && String.IsNullOrEmpty(sIBAN)
                && aContactAcct.CountryCode == "DE" && aContactAcct.CurrencyCode == "EUR"
                && Model.IsValidGermanBankCode(sBankCode) && Model.IsValidGermanAcctNo(sAcctNo))
            {
                // Used only for German EUR bank accounts without IBAN whose bank code and account
                // number pass the German checks; sIBAN and sBIC come back null when no IBAN can be
                // derived.
                this.DetermineIBAN("DE", aContactAcct.BankCode, aContactAcct.AcctNo, out sIBAN, out sBIC);
            }

            // Examine IBAN:
            if (SepaIBAN.IsValid(sIBAN))
            {
                // A missing account number or bank code is taken from the IBAN and a missing BIC
                // is looked up; values the contact already supplied are kept.
                SepaIBAN sepaIBAN = SepaIBAN.TryCapture(sIBAN);

                if (String.IsNullOrEmpty(sAcctNo))
                    sAcctNo = sepaIBAN.AcctNo;
                if (String.IsNullOrEmpty(sBankCode))
                    sBankCode = sepaIBAN.BankCode;
                if (String.IsNullOrEmpty(sBIC))
                    sBIC = this.DetermineBIC(sIBAN);
            }

            AcctTypes nAcctTypes = aContactAcct.AcctType;
            if ((nAcctTypes & AcctTypes.InterestRates) != 0)
                nAcctTypes = AcctTypes.InterestRates; // Ignore -Div or other suffixes, map all interest rates to the same instance.

            Acct aAcct = null;

            // Check IBAN, AcctSubID and AcctType first:
            if (!String.IsNullOrEmpty(sIBAN))
            {
                // The IBAN search runs first; the search by country and account number is only a
                // fallback when it found nothing.
                aAcct = aAccts.FindAcct(sIBAN, aContactAcct.CurrencyCode, aContactAcct.HbciAcctSubID, nAcctTypes);
            }

            // Then check country code, account no., bank code, currency, AcctSubID and AcctType:
            if (aAcct == null && !String.IsNullOrEmpty(sAcctNo))
            {
                aAcct = aAccts.FindAcct(aContactAcct.CountryCode, sAcctNo, sBankCode, aContactAcct.CurrencyCode, aContactAcct.HbciAcctSubID, nAcctTypes);
            }

            // Account already exists:
            if (aAcct != null)
            {
                // An account name that is already set is never overwritten.
                if (!aAcct.HasAcctName)
                {
                    aAcct.AcctName = aContactAcct.AcctName;
                }

                // On synchronisation: Always update account holder name
                if (fSynchronisation || String.IsNullOrEmpty(aAcct.AcctHolderName))
                {
                    if (!String.IsNullOrEmpty(aContactAcct.AcctHolderName))
                    {
                        aAcct.AcctHolderName = aContactAcct.AcctHolderName;
                    }
                }

                // Always update IBAN & BIC:
                if (!String.IsNullOrEmpty(aContactAcct.IBAN))
                    aAcct.IBAN = aContactAcct.IBAN;
                else if (String.IsNullOrEmpty(aAcct.IBAN))
                    aAcct.IBAN = sIBAN;
                // Same rule as for the IBAN just above, and for account number and bank code
                // below: a non-empty value from the contact always replaces the stored one, while
                // a value derived here is stored only when the account has none yet. If the
                // contact reports no IBAN but one was derived, an account that already has an IBAN
                // keeps it.
                if (!String.IsNullOrEmpty(aContactAcct.BIC))
                    aAcct.BIC = aContactAcct.BIC;
                else if (String.IsNullOrEmpty(aAcct.BIC))
                    aAcct.BIC = sBIC;
                if (!String.IsNullOrEmpty(aContactAcct.AcctNo))
                    aAcct.AcctNo = aContactAcct.AcctNo;
                else if (String.IsNullOrEmpty(aAcct.AcctNo))
                    aAcct.AcctNo = sAcctNo;
                if (!String.IsNullOrEmpty(aContactAcct.BankCode))
                    aAcct.BankCode = aContactAcct.BankCode;
                else if (String.IsNullOrEmpty(aAcct.BankCode))
                    aAcct.BankCode = sBankCode;
                // Sub-ID and customer ID are copied unconditionally, even when the contact's
                // values are empty.
                aAcct.HbciAcctSubID = aContactAcct.HbciAcctSubID;
                aAcct.HbciCustID = aContactAcct.HbciCustID;

                if (aAcct.OpeningDate == DateTime.MinValue && aContactAcct.OpeningDate != DateTime.MinValue)
                    aAcct.OpeningDate = aContactAcct.OpeningDate;

                // On synchronisation the account is bound to this contact and any separate order
                // contact is cleared.
                if (fSynchronisation)
                {
                    aAcct.OrderContact = null;
                    aAcct.Contact = aContact;
                }

                vRefs.Add(aAcct);
            }
            // Create new account: Check Account Status:
            else
            {
                // Update BIC & IBAN:
                if (String.IsNullOrEmpty(aContactAcct.IBAN))
                    aContactAcct.IBAN = sIBAN;
                // A contact account without a match is completed in place with the derived values,
                // so the object returned in vRefs carries them even when it is not added.
                if (String.IsNullOrEmpty(aContactAcct.BIC))
                    aContactAcct.BIC = sBIC;
                if (String.IsNullOrEmpty(aContactAcct.AcctNo))
                    aContactAcct.AcctNo = sAcctNo;
                if (String.IsNullOrEmpty(aContactAcct.BankCode))
                    aContactAcct.BankCode = sBankCode;

                // Add?
                if ((aContactAcct.AcctType & ModelOEM.AutoAcctAcctTypes) != 0)
                {
                    // Added only when its type shares a flag with the OEM auto-account types, and
                    // then only on synchronisation or when automatic adding is not switched off in
                    // the settings.
                    if (fSynchronisation || (!this.Settings.DoNotAutoAddAccts))
                    {
                        aContactAcct.OrderContact = null;
                        aContactAcct.Contact = aContact;

                        vAdd.Add(aContactAcct);
                    }
                }

                // Returned either way, so callers see an account for every one the contact
                // reported.
                vRefs.Add(aContactAcct);
            }
        }

        if (vAdd.Count > 0)
            aAccts.AddList(vAdd.ToArray());

        // For FinTS contacts, Hbci-type accounts that still point at this contact as contact or
        // order contact but are not in vRefs lose that link, unless their nagging flag keeps it.
        if (aContact.Protocol == OnlineContactProtocol.FinTS)
        {
            // Cleanup contact references which are not used anymore:
            foreach (var aSubject in aAccts.GetAccts(AcctTypes.Hbci, true, false, AcctFlags.None))
            {
                if (!aSubject.IsNaggingContact && aSubject.Contact == aContact && !vRefs.Contains(aSubject))
                {
                    aSubject.Contact = null;
                }

                if (!aSubject.IsNaggingOrderContact && aSubject.OrderContact == aContact && !vRefs.Contains(aSubject))
                {
                    aSubject.OrderContact = null;
                }
            }

            // Scraper Contact:
            if (ModelOEM.NewAcctBankingMethods.HasFlag(BankingMethods.Scraper))
            {
                // Scraper contacts receive all referenced accounts on synchronisation, but only
                // the newly added ones otherwise.
                this.Contacts.ProduceScraperContacts((OnlineContactFinTS)aContact, fSynchronisation ? vRefs.ToArray() : vAdd.ToArray());
            }
        }

        aAccts.EndUpdate();

        return vRefs.ToArray();
    }

    // Mark a statement entry as read:
    public bool MarkAsRead(int nOID)
    {
        // Searches the account statements in order and marks the first entry with this OID as
        // read; it returns false when no statement has it. Accounts without a statement are
        // skipped.
        bool fResult = false;

        foreach (ModelObject aObj in this.Accts)
        {
            AcctStmt aStmt = ((Acct)(aObj)).Stmt;
            if (aStmt != null)
            {
                AcctStmtEntry aStmtEntry = (AcctStmtEntry)(aStmt.FindObject(nOID));
                if (aStmtEntry != null)
                {
                    aStmtEntry.ReadStatus = true; // Mark as read!
                    fResult = true;
                    break;
                }
            }
        }

        return fResult;
    }

    // Get number of unread statement entries:
    public int UnreadCount
    {
        get
        {
            int nUnreadCount = 0;

            // Sum of each account's own unread count over the accounts GetAccts returns for these
            // arguments.
            foreach (Acct aAcct in this.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.Hide))
            {
                nUnreadCount = nUnreadCount + aAcct.UnreadCount;
            }

            return nUnreadCount;
        }
    }

    public BankInfoService BankInfoService
    {
        get
        {
            // The service reads its data file from the application directory, not from the wallet.
            if (m_aBankInfoService == null)
                m_aBankInfoService = new BankInfoService(Path.Combine(App.Singleton.AppPath, BankInfoService.FILENAME));
            return m_aBankInfoService;
        }
    }

    public bool HaveStockInfoService
    {
        get
        {
            return (this.GetStockInfoService() != null);
        }
    }

    public IStockInfoService GetStockInfoService()
    {
        return null;
    }

    public OnlineSevDesk SevDesk
    {
        get
        {
            // Created only when the OEM setting supports it and otherwise stays null, which is why
            // Prepare calls Install through the null-conditional operator.
            if (m_aSevDesk == null && ModelOEM.SupportsSevDesk)
            {
                m_aSevDesk = new OnlineSevDesk(this);
            }
            return m_aSevDesk;
        }
    }

    // Import camt.053
    public SwiftBalance ConvertCamt053(SepaBankToCustomerMessage aCamt053, List<AcctStmtEntry> vAcctStmtEntries, Acct aAcct = null, DateTime tFromDate = default(DateTime), DateTime tToDate = default(DateTime))
    {
        // Appends the entries of every statement that matches aAcct, or of all statements when
        // aAcct is null, and returns the closing balance with the latest date. Ties go to the
        // later statement because of >=. Statements without a booked closing balance do not affect
        // the result, and null comes back when none has one.
        SwiftBalance aClosingBalance = null;

        foreach (SepaStatement aSepaStmt in aCamt053.Statements)
        {
            if (aAcct != null && !Model.MatchSepaAcct(aSepaStmt.Account, aAcct))
                continue;
            // The two false arguments keep each entry's booking status as loaded and keep
            // duplicates.
            this.ConvertCamtStmt(aSepaStmt, vAcctStmtEntries, tFromDate, tToDate, false, false);
            SwiftBalance aTmpBalance = FindClosingBalance(aSepaStmt);
            if (aTmpBalance != null && (aClosingBalance == null || aTmpBalance.Date >= aClosingBalance.Date))
            {
                aClosingBalance = aTmpBalance;
            }
        }
        return aClosingBalance;
    }

    // Import camt.052.001.02
    public void ConvertCamt052(SepaBankToCustomerAccountReport aCamt052, List<AcctStmtEntry> vAcctStmtEntries, Acct aAcct = null)
    {
        foreach (SepaStatement aSepaStmt in aCamt052.Statements)
        {
            if (aAcct != null && !Model.MatchSepaAcct(aSepaStmt.Account, aAcct))
                continue;
            // camt.052 intraday reports use today as the lower date bound with no upper bound,
            // mark every entry as pending and drop entries that duplicate ones already in the
            // list.
            ConvertCamtStmt(aSepaStmt, vAcctStmtEntries, DateTime.Today, DateTime.MinValue, true, true); // true = Pending TransactionCode, skip duplicates
        }
    }

    /// <summary>
    /// Converts one camt statement into AcctStmtEntry objects and appends them to vAcctStmtEntries.
    /// Each entry is dated by its booking date, or by its value date when the booking date is
    /// missing, and is kept only inside the inclusive range. A bound of DateTime.MinValue leaves
    /// that side open, and undated entries always pass. An entry with N transaction details yields
    /// N statement entries.
    /// </summary>
    public void ConvertCamtStmt(SepaStatement aCamtStmt, List<AcctStmtEntry> vAcctStmtEntries, DateTime tFromDate = default(DateTime), DateTime tToDate = default(DateTime), bool fSkipDuplicates = false, bool fForcePending = false)
    {
        List<AcctStmtEntry> vAcctStmtEntriesNew = new List<AcctStmtEntry>();

        foreach (SepaStatementEntry aSepaStmtEntry in aCamtStmt.Entries)
        {
            // Range example: with tFromDate on day D, an entry booked on D is kept and one booked
            // on D-1 is dropped.
            DateTime tDate = aSepaStmtEntry.BookingDate;
            if (tDate == DateTime.MinValue)
                tDate = aSepaStmtEntry.ValueDate;

            // Filter date range:
            if (tDate != DateTime.MinValue && tFromDate != DateTime.MinValue && tDate < tFromDate)
                continue;
            if (tDate != DateTime.MinValue && tToDate != DateTime.MinValue && tDate > tToDate)
                continue;
            
            // Transaction details?
            SepaTransactionDetailsCollection vTransactionDetails = aSepaStmtEntry.TransactionDetails;
            int nTransactionDetailsCount = vTransactionDetails.Count;
            if (nTransactionDetailsCount > 0) // One camt entry => Multiple transactions
            {
                // Only one transaction => Skip line details => Don't overwrite ITC:
                bool fHasMultipleTransactions = nTransactionDetailsCount > 1;

                foreach (SepaTransactionDetails aSepaTransDetails in vTransactionDetails)
                {
                    AcctStmtEntry aAcctStmtEntry = new AcctStmtEntry(this);
                    aAcctStmtEntry.LoadCamtEntry(aCamtStmt, aSepaStmtEntry, aSepaTransDetails, fHasMultipleTransactions);
                    // Pending is set after LoadCamtEntry, so it overrides whatever status loading
                    // assigned.
                    if (fForcePending)
                        aAcctStmtEntry.BookingStatus = AcctStmtEntryStatus.Pending;
                    vAcctStmtEntriesNew.Add(aAcctStmtEntry);
                }
            }
            else // One camt entry => One transaction
            {
                AcctStmtEntry aAcctStmtEntry = new AcctStmtEntry(this);
                // Without transaction details one camt entry becomes one statement entry.
                aAcctStmtEntry.LoadCamtEntry(aCamtStmt, aSepaStmtEntry);
                if (fForcePending)
                    aAcctStmtEntry.BookingStatus = AcctStmtEntryStatus.Pending;
                vAcctStmtEntriesNew.Add(aAcctStmtEntry);
            }
        }

        // Skip duplicate entries:
        if (fSkipDuplicates)
        {
            // Each existing entry removes at most one new duplicate because of the break: if the
            // old list holds one entry and the new list two identical copies of it, one copy
            // survives. The inner loop is left right after Remove, before its enumerator is used
            // again.
            foreach (AcctStmtEntry aAcctStmtEntriesInOld in vAcctStmtEntries)
            {
                foreach (AcctStmtEntry aAcctStmtEntriesInNew in vAcctStmtEntriesNew)
                {
                    if (aAcctStmtEntriesInNew.IsDuplicate(aAcctStmtEntriesInOld))
                    {
                        vAcctStmtEntriesNew.Remove(aAcctStmtEntriesInNew);
                        break;
                    }
                }
            }
        }

        vAcctStmtEntries.AddRange(vAcctStmtEntriesNew);
    }

    /// <summary>
    /// Only the booked closing balance counts; null when the statement has none. A date whose year
    /// is after 2100 is replaced by today before the SwiftBalance is built.
    /// </summary>
    public static SwiftBalance FindClosingBalance(SepaStatement aCamtStmt)
    {
        SwiftBalance aClosingBalance = null;

        SepaBalance aSepaBalance = aCamtStmt.Balances.FindBalance(SepaBalanceType.ClosingBooked);
        if (aSepaBalance != null)
        {
            SepaAmount sepaAmount = aSepaBalance.Amount;
            DateTime sepaDate = aSepaBalance.Date;
            if(sepaDate.Year > 2100) 
            {
                sepaDate = DateTime.Today;
            } 
            aClosingBalance = new SwiftBalance(sepaAmount.Value, sepaAmount.Currency, new SwiftDate(sepaDate));
        }
        return aClosingBalance;
    }

    /// <summary>
    /// Decides whether a SEPA account denotes a wallet account. Currencies must agree unless either
    /// is null. When both sides have an IBAN the result is just their equality, with no fallback to
    /// account numbers. Otherwise both account numbers must be present and equal ignoring blanks
    /// and leading zeros, and bank codes must agree ignoring leading zeros, a missing code on
    /// either side counting as agreement. So '0012345' at '01234567' matches '12345' at '1234567'.
    /// Anything else is no match.
    /// </summary>
    public static bool MatchSepaAcct(SepaAccount aSepaAcct, Acct aModelAcct)
    {
        // Null on either side counts as equal; only two different non-null strings are unequal.
        bool __EqualOrNull(string s1, string s2) { return s1 == null || s2 == null || s1 == s2; }

        // Check parameters:
        if (aSepaAcct == null || aModelAcct == null)
            return false;

        // Check currency:
        if (__EqualOrNull(aSepaAcct.Currency, aModelAcct.CurrencyCode) == false)
            return false;

        // Check IBAN:
        if (!String.IsNullOrEmpty(aSepaAcct.IBAN.IBAN) && !String.IsNullOrEmpty(aModelAcct.IBAN))
        {
            return (aSepaAcct.IBAN.IBAN == aModelAcct.IBAN);
        }

        // Check account no. and bank code:
        if (!String.IsNullOrEmpty(aSepaAcct.AcctNo) && !String.IsNullOrEmpty(aModelAcct.AcctNo))
        {
            if (Model.SameAcctNo(aSepaAcct.AcctNo, aModelAcct.AcctNo) == false)
                return false;

            return (__EqualOrNull(aSepaAcct.BankCode?.TrimStart('0'), aModelAcct.BankCode?.TrimStart('0')));
        }

        // No match:
        return false;
    }

    /// <summary>
    /// Returns the first wallet account accepted by MatchSepaAcct and makes it visible. Failing
    /// that, with fCreateAcct set it adds a new bank account filled from the SEPA account and
    /// institution data; without it, it returns null.
    /// </summary>
    public Acct FindSepaAcct(SepaAccount aSepaAcct, SepaFinancialInstitutionIdentification aSepaFI, bool fCreateAcct)
    {
        // Find matching account:
        foreach (Acct aAcct in this.Accts)
        {
            if (MatchSepaAcct(aSepaAcct, aAcct))
            {
                aAcct.IsHidden = false;
                return aAcct;
            }
        }

        // Create an account:
        Acct aNewAcct = null;
        if (fCreateAcct)
        {
            aNewAcct = new Acct(this, AcctTypes.Bank);
            // The country comes from the institution's postal address, else from the BIC's
            // country, else from the IBAN's country.
            aNewAcct.CountryCode = aSepaFI.PostalAddress.Country ?? aSepaFI.BIC.CountryCode ?? aSepaAcct.IBAN.CountryCode;
            aNewAcct.IBAN = aSepaAcct.IBAN.IBAN;
            aNewAcct.AcctNo = aSepaAcct.OtherId;
            aNewAcct.BIC = aSepaFI.BIC.BIC;
            // The clearing-system member ID is preferred over the institution's other ID.
            aNewAcct.BankCode = aSepaFI.ClearingSystemMemberIdentification ?? aSepaFI.OtherId;
            aNewAcct.CurrencyCode = aSepaAcct.Currency;
            aNewAcct.AcctName = aSepaAcct.Name;
            aNewAcct.AcctHolderName = aSepaAcct.Owner.Name;
            this.Accts.Add(aNewAcct);
        }
        return aNewAcct;
    }

    //
    // String functions
    //

    public static bool KeyFilesNotSupported(string sTcpCommAddress)
    {
        // True only when the address contains this fixed substring; a null address gives false.
        bool fResult = false;

        if (sTcpCommAddress != null)
        {
            fResult |= sTcpCommAddress.Contains(".s-fints-pt-");
        }

        return fResult;
    }

    // Convert string to int:
    public static int ParseInt(string s)
    {
        // Null, empty, non-numeric and out-of-range text all give 0, so a result of 0 cannot be
        // told apart from a real zero; '12a' and '99999999999' both yield 0.
        if (s == null || s.Length == 0) return 0;

        try
        {
            return Int32.Parse(s);
        }
        catch (Exception)
        {
            // Not meant to be an exception:
            return 0;
        }
    }

    // Convert DateTime to date or date/time string:
    public static string FormatDateTime(DateTime tDate)
    {
        // DateTime.MinValue means no date and gives null. The time is appended only when it is not
        // exactly midnight, so a value at 00:00 prints as the date alone, or as today, yesterday
        // or tomorrow.
        if (tDate == DateTime.MinValue)
            return null;
        string sDate = FormatDate(tDate);
        if (tDate.TimeOfDay != TimeSpan.Zero) // Include time?
            sDate = sDate + ", " + tDate.ToShortTimeString();
        return sDate;
    }

    /// <summary>
    /// Dates from yesterday through tomorrow become localized words, and the time of day only picks
    /// the day. If today is day D, any time on D-1 gives yesterday, on D today and on D+1 tomorrow,
    /// while D+2 or D-2 fall through to the current culture's short date string.
    /// </summary>
    public static string FormatDate(DateTime tDate)
    {
        if (tDate == DateTime.MinValue)
            return null;
        DateTime tDate0 = DateTime.Today;
        DateTime tDateYesterday = tDate0.AddDays(-1);
        DateTime tDateTomorrow = tDate0.AddDays(1);
        DateTime tDateDayAfterTomorrow = tDate0.AddDays(2);
        if (tDate >= tDateYesterday)
        {
            if (tDate < tDate0) // Yesterday?
                return Txt.Get("Model_DateYesterday");
            if (tDate < tDateTomorrow) // Today?
                return Txt.Get("Model_DateToday");
            if (tDate < tDateDayAfterTomorrow) // Tomorrow?
                return Txt.Get("Model_DateTomorrow");
        }
        return tDate.ToShortDateString();
    }

    // Returns NULL when empty, trimmed string otherwise: Wrapper for String.Trim:
    public static string Trim(string s)
    {
        // Example: '  ab ' gives 'ab', and '   ' gives null, just like an empty string.
        if (s != null)
        {
            s = s.Trim();
            if (s.Length == 0)
                s = null;
        }
        return s;
    }

    // Returns NULL when empty, trimmed string otherwise: Also limit string length:
    public static string Trim(string s, int nMaxLength)
    {
        if (s != null)
        {
            // Truncation happens before trimming, so '  ab' with a limit of 3 becomes '  a' and
            // then 'a'; the result can end up well below the limit.
            if (s.Length > nMaxLength)
                s = s.Substring(0, nMaxLength);
            s = s.Trim();
            if (s.Length == 0)
                s = null;
        }
        return s;
    }

    // Remove all whitepace characters from string: NULL for empty string or exclusive whitespace characters:
    public static string Squeeze(string s)
    {
        // Example: ' DE 12 34 ' becomes 'DE1234', and a string of blanks becomes null.
        // Char.IsWhiteSpace also removes tabs and line breaks.
        if (s == null)
            return null;
        StringBuilder sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (!Char.IsWhiteSpace(ch))
                sb.Append(ch);
        }
        if (sb.Length == 0)
            return null;
        return sb.ToString();
    }

    // Check account numbers for equality (cf. ModelTest):
    public static bool SameAcctNo(string sAcctNo1, string sAcctNo2)
    {
        // Blanks are removed first and leading zeros next, so '00 12 345' equals '12345'. A null
        // or blank value on either side gives false, while '0' and '000' both shrink to an empty
        // string and compare equal.
        sAcctNo1 = Model.Squeeze(sAcctNo1);
        sAcctNo2 = Model.Squeeze(sAcctNo2);
        if (sAcctNo1 == null || sAcctNo2 == null)
            return false;
        sAcctNo1 = sAcctNo1.TrimStart('0');
        sAcctNo2 = sAcctNo2.TrimStart('0');
        return (sAcctNo1 == sAcctNo2);
    }

    // Check credit card numbers for equality, taking masked credit card numbers into account:
    public static bool IsMaskedCreditCardNo(string sCreditCardNo, string sMaskedCreditCardNo, char chMaskChar = '*')
    {
        // Lengths must match. Each mask position accepts any character, and every other position
        // must equal the card number, so '1234567812345678' matches '1234********5678' but not a
        // masked value one character shorter.
        if (String.IsNullOrEmpty(sCreditCardNo))
            return false;
        if (String.IsNullOrEmpty(sMaskedCreditCardNo))
            return false;
        int nLength = sCreditCardNo.Length;
        if (nLength != sMaskedCreditCardNo.Length)
            return false;
        for (int i = 0; i < nLength; i++)
        {
            if (sMaskedCreditCardNo[i] != chMaskChar && sMaskedCreditCardNo[i] != sCreditCardNo[i])
                return false;
        }
        return true;
    }

    // Check BIC codes for equality:
    public static bool SameBIC(string sBIC1, string sBIC2)
    {
        // Blanks are removed and both codes are padded to 11 characters with 'X', so an
        // 8-character BIC equals the same BIC with 'XXX' appended. A null or blank value on either
        // side gives false.
        sBIC1 = Model.Squeeze(sBIC1);
        sBIC2 = Model.Squeeze(sBIC2);
        if (sBIC1 == null || sBIC2 == null)
            return false;
        sBIC1 = sBIC1.PadRight(11, 'X');
        sBIC2 = sBIC2.PadRight(11, 'X');
        return (sBIC1 == sBIC2);
    }

    // Compare mandate IDs:
    public static bool SameMandateId(string sMandateId1, string sMandateId2, bool fFuzzy = false)
    {
        // Keeps ASCII letters and digits only; a result with nothing left becomes null through
        // Model.Trim.
        string __Squeeze(string s)
        {
            // Keep only letters and digits:
            if (s != null)
            {
                StringBuilder aSB = new StringBuilder(s.Length);
                foreach (char c in s)
                {
                    if (('0' <= c && c <= '9') || ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z'))
                        aSB.Append(c);
                }
                s = Model.Trim(aSB.ToString());
            }
            return s;
        }

        // Without fFuzzy only surrounding whitespace and letter case are ignored. String.Compare
        // treats two nulls as equal, so two blank IDs compare as the same.
        sMandateId1 = Model.Trim(sMandateId1);
        sMandateId2 = Model.Trim(sMandateId2);
        // Fuzzy example: 'AB-12 x' and 'ab12X' both reduce to letters and digits that differ only
        // in case, so they match.
        if (fFuzzy)
        {
            sMandateId1 = __Squeeze(sMandateId1);
            sMandateId2 = __Squeeze(sMandateId2);
        }
        int nCompare = String.Compare(sMandateId1, sMandateId2, StringComparison.OrdinalIgnoreCase);
        return (nCompare == 0);
    }

    // Validate bank code:
    public static bool IsValidBankCode(string sBankCode)
    {
        if (String.IsNullOrEmpty(sBankCode))
            return false;
        // Any code of 1 to MAXBANKCODELENGTH alphanumeric characters passes.
        if (sBankCode.Length > MAXBANKCODELENGTH || !SwiftCharset.IsAlphaNumeric(sBankCode))
            return false;
        return true;
    }

    // Validate German bank code:
    public static bool IsValidGermanBankCode(string sBankCode)
    {
        if (String.IsNullOrEmpty(sBankCode))
            return false;
        // Exactly eight numeric characters are required; a seven-digit code fails rather than
        // being padded.
        if (sBankCode.Length != MAXGERMANBANKCODELENGTH || !SwiftCharset.IsNumeric(sBankCode))
            return false;
        return true;
    }

    // Is this a Commerzbank bank code?
    public static bool IsCommerzbankBankCode(string sBankCode)
    {
        // True for eight-character codes whose fourth character is '4' or '8'; the string is not
        // checked to be numeric.
        return sBankCode != null && sBankCode.Length == MAXGERMANBANKCODELENGTH && (sBankCode[3] == '4' || sBankCode[3] == '8');
    }

    // Validate account no.:
    public static bool IsValidAcctNo(string sAcctNo)
    {
        if (String.IsNullOrEmpty(sAcctNo))
            return false;
        // At least two and at most MAXACCTNOLENGTH alphanumeric characters.
        if (sAcctNo.Length < 2 || sAcctNo.Length > MAXACCTNOLENGTH || !SwiftCharset.IsAlphaNumeric(sAcctNo))
            return false;
        return true;
    }

    // Validate German account no.:
    public static bool IsValidGermanAcctNo(string sAcctNo)
    {
        if (String.IsNullOrEmpty(sAcctNo))
            return false;
        // Leading zeros are stripped before the checks: '0000000012' passes as '12', while
        // '0000000001' fails because only one digit remains.
        sAcctNo = sAcctNo.TrimStart('0');
        if (sAcctNo.Length < 2 || sAcctNo.Length > MAXGERMANACCTNOLENGTH || !SwiftCharset.IsNumeric(sAcctNo))
            return false;
        return true;
    }

    // Validate country code:
    public static bool IsValidCountryCode(string sCountryCode)
    {
        // Accepts exactly two letters as SwiftCharset judges them; whether such a country exists
        // is not checked.
        if (sCountryCode == null || sCountryCode.Length != 2 || !SwiftCharset.IsAlpha(sCountryCode))
            return false;
        return true;
    }

    // Count the number of address lines (for counterparty):
    public static int GetAddressLinesCount(string sAddress)
    {
        // Trim turns an empty or blank address into null before the lines are counted.
        SwiftTextLines vLines = new SwiftTextLines(Model.Trim(sAddress), true /*Compact*/);
        return vLines.Count;
    }

    // Is the max line length exceeded?
    public static bool IsAddressLineTooLong(string sAddress, int nMaxLength)
    {
        SwiftTextLines vLines = new SwiftTextLines(Model.Trim(sAddress), true /*Compact*/);
        return (vLines.MaxChars > nMaxLength);
    }

    //
    // Business Identifier Code (BIC):
    //

    public string DetermineBIC(string sIBAN)
    {
        // German IBANs go through the German IBAN rules via DetermineIBAN, with bank code and
        // account number taken from the IBAN. Others are looked up in the bank info service, and
        // null comes back when nothing is found.
        string sBIC = null;
        SepaIBAN sepaIBAN = SepaIBAN.TryCapture(sIBAN);

        // Germany: Determine BIC via IBAN rules
        if (sepaIBAN.CountryCode == "DE")
        {
            DetermineIBAN(sepaIBAN.CountryCode, sepaIBAN.BankCode, sepaIBAN.AcctNo, out var sIban, out sBIC);
        }
        else
        {
            var bankInfo = BankInfoService.FindBankInfo(sepaIBAN);
            sBIC = bankInfo?.BIC.BIC;
        }

        return sBIC;
    }

    public string DetermineBIC(string sCountryCode, string sBankCode)
    {
        // Plain lookup by country and bank code; null when the service has no entry.
        SepaBankInfo sepaBankInfo = this.BankInfoService.FindBankInfo(sCountryCode, sBankCode);
        if (sepaBankInfo != null)
            return sepaBankInfo.BIC.BIC;
        return null;
    }

    //
    // International Bank Account Number (IBAN):
    //

    // Determine IBAN & BIC, principally for Germany, to be extended:
    public bool DetermineIBAN(string sCountryCode, string sBankCode, string sAcctNo, out string sIBAN, out string sBIC)
    {
        // Initialize out parameters:
        sIBAN = null;
        // Both outputs start null, so every failing path reports null. Only German input that
        // passes the bank-code and account-number checks is processed, and the result is true only
        // when both IBAN and BIC were found.
        sBIC = null;

        // Only Germany so far *)
        if (sCountryCode == "DE" && IsValidGermanBankCode(sBankCode) && IsValidGermanAcctNo(sAcctNo))
        {
            // The special-case rule ID chosen for the bank code steers the IBAN generator.
            int nSpecialCaseRuleID = m_aSepaGermanIBAN.DetermineRuleID(sBankCode);
            m_aSepaGermanIBAN.DetermineIBAN(sBankCode, sAcctNo, nSpecialCaseRuleID, out sIBAN, out sBIC);
            if (sBIC == null && sIBAN != null)
            {
                // When the generator yields an IBAN but no BIC, the BIC is looked up by the bank
                // code inside the generated IBAN, rather than by the input code.
                sBankCode = SepaGermanIBAN.GetBankCode(sIBAN);
                SepaBankInfo sepaBankInfo = this.BankInfoService.FindBankInfo("DE", sBankCode);
                sBIC = (sepaBankInfo != null) ? sepaBankInfo.BIC.BIC : null;
            }
        }

        // (*) When not in Germany, the user may enter IBAN & BIC or choose One-Click Setup

        return (sIBAN != null && sBIC != null);
    }

    //
    // Model Settings
    //

    // Returns model settings:
    public ModelSettings Settings
    {
        get
        {
            if (m_aModelSettings == null)
            {
                // Loaded on first access; during Prepare, _CreateCryptor is among the first to
                // reach it.
                m_aModelSettings = new ModelSettings(this);
                m_aModelSettings.Load(FILENAME_SETTINGS);
            }
            return m_aModelSettings;
        }
    }

    //
    // Local Settings
    //

    public Galvira.AppBase.IAppSettings LocalModelSettings
    {
        get
        {
            if (m_aLocalModelSettings == null)
            {
                m_aLocalModelSettings = new LocalModelSettings(this);
            }
            return m_aLocalModelSettings;
        }
    }

    //
    // Get rundruf accts:
    //

    /// <summary>The online accounts whose statements a replenish run fills up (all of them, hidden ones left out).</summary>
    public Acct[] GetReplenishAccts()
    {
        return Accts.GetAccts(AcctTypes.OnlineBanking, true, false, AcctFlags.Hide);
    }

    /// <summary>
    /// Filters the online-banking accounts that GetAccts returns for these arguments down to those
    /// whose IsRundrufAcct is set. The arguments differ from GetReplenishAccts only in the flag
    /// argument.
    /// </summary>
    public Acct[] GetRundrufAccts()
    {
        List<Acct> vAccts = new List<Acct>();

        foreach (Acct aAcct in Accts.GetAccts(AcctTypes.OnlineBanking, true, false, AcctFlags.None))
        {
            // Only Rundruf accounts:
            if (aAcct.IsRundrufAcct)
                vAccts.Add(aAcct);
        }

        return vAccts.ToArray();
    }

    //
    // Printing
    //

    // Create report document:
    public ModelDocument CreateReportDocument(ViewID nViewID, Acct aAcct)
    {
        // The view's display name serves as the document name and ends the header. Account views
        // put the account's display name, or a localized all-accounts text when aAcct is null, in
        // front of it, separated by two tab characters; other views start the header with the two
        // tabs alone.
        string sDocumentName = ViewName.GetViewDisplayName(nViewID);
        ModelDocument aModelDoc = new ModelDocument(this, sDocumentName);
        aModelDoc.DocumentName = sDocumentName;
        if ((nViewID & ViewID.AllAcctViews) != 0)
        {
            string sHeaderText = (aAcct != null) ? aAcct.AcctDisplayName : Txt.Get("Model_ReportHeaderAllAccts");
            aModelDoc.HeaderText = sHeaderText + "\t\t" + sDocumentName;
        }
        else
        {
            aModelDoc.HeaderText = "\t\t" + sDocumentName;
        }
        return aModelDoc;
    }

    // Get report page format for tables; e.g. statement, payment history, etc.:
    public ReportPageFormat GetTablePageFormat()
    {
        // Landscape or portrait A4 depending on the model setting; GetFormsPageFormat follows the
        // same pattern with its own setting.
        if (this.Settings.PrintingTableLandscape)
        {
            return ReportPageFormat.DefaultLandscapeA4;
        }
        else
        {
            return ReportPageFormat.DefaultPortraitA4;
        }
    }

    // Get report page format for forms; e.g. transfers:
    public ReportPageFormat GetFormsPageFormat()
    {
        if (this.Settings.PrintingFormsLandscape)
        {
            return ReportPageFormat.DefaultLandscapeA4;
        }
        else
        {
            return ReportPageFormat.DefaultPortraitA4;
        }
    }

    //
    // OEM Unlocking
    //

    public bool IsBankCodeLocked
    {
        // Never locked once OEM unlocking is active. Otherwise it is locked only when OEM bank
        // codes or host IDs are configured and IsOEMBankCodeUsed finds none of them in use.
        get
        {
            if (ModelOEM.OEMUnlocked) return false; // OEM unlocked
            return ((ModelOEM.OEMBankCodes != null || ModelOEM.OEMHostIDs != null) && !this.IsOEMBankCodeUsed);
        }
    }

    /// <summary>
    /// Checks in order for an existing bank account at one of the OEM codes, a fixed approved host
    /// ID when EBICS is available, an approved OEM bank code among the contacts and then an
    /// approved OEM host ID; the first hit returns true. With neither list configured the result is
    /// false at once.
    /// </summary>
    public bool IsOEMBankCodeUsed
    {
        get
        {
            string[] vOEMBankCodes = ModelOEM.OEMBankCodes;
            string[] vOEMHostIDs = ModelOEM.OEMHostIDs;
            if (vOEMBankCodes == null && vOEMHostIDs == null)
                return false;
            if (vOEMBankCodes != null)
            {
                foreach (var sOEMBankCode in vOEMBankCodes)
                {
                    // An OEM bank code counts as used when a bank account with the German account
                    // number "9999999999" exists under that code.
                    if (this.Accts.FindAcct("DE", "9999999999", sOEMBankCode, null, null, AcctTypes.Bank) != null)
                        return true;
                }
            }
            if (!ModelOEM.NoEBICS && this.Contacts.ContainsApprovedHostID("SUBEBICS"))
            {
                return true;
            }
            if (vOEMBankCodes != null)
            {
                foreach (string sOEMBankCode in vOEMBankCodes)
                {
                    if (this.Contacts.ContainsApprovedBankCode(sOEMBankCode))
                        return true;
                }
            }
            if (vOEMHostIDs != null && !ModelOEM.NoEBICS)
            {
                foreach (string sOEMHostID in vOEMHostIDs)
                {
                    if (this.Contacts.ContainsApprovedHostID(sOEMHostID))
                        return true;
                }
            }
            return false;
        }
    }

    //
    // Automatic import of SEPA payment files
    //

    public void AutoImportSepaPainFiles()
    {
        // Imports every *.xml file in the auto-import folder as a SEPA document, without creating
        // accounts. A file is renamed to .done, replacing an older .done file of that name, only
        // when its import succeeded and skipped no transaction; other files keep their name and
        // are read again on the next run. The whole loop sits in one try, so the first exception
        // is logged and the remaining files wait for the next run.
        try
        {
            string sImportPath = this.AutoImportPath;
            if (!String.IsNullOrEmpty(sImportPath) && Directory.Exists(sImportPath))
            {
                foreach (string sFilename in Directory.GetFiles(sImportPath, "*.xml"))
                {
                    SepaDocument aSepaDocument = LoadSepaDocument(sFilename, out string sErrorText);
                    if (aSepaDocument != null)
                    {
                        ImportExportResult aResult = this.ImportSepaPainDocument(aSepaDocument, false);
                        // Example: a file with 5 transactions of which 3 reach a payment account
                        // reports 2 skipped, so it keeps its .xml name.
                        if (aResult.IsSuccess && aResult.ItemsSkipped == 0)
                        {
                            // Mark file as imported:
                            string sDoneFilename = Path.ChangeExtension(sFilename, ".done");
                            if (File.Exists(sDoneFilename))
                                File.Delete(sDoneFilename);
                            File.Move(sFilename, sDoneFilename);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            App.Singleton.Logging.Exception(e, "AutoImport");
        }
    }

    public string AutoImportPath
    {
        get
        {
            // Null when auto import is off or unsupported. A path set in the local settings
            // overrides the default folder next to the wallet.
            if (!this.AutoImportEnabled)
                return null;
            string sImportPath = LocalSettings.AutoImportPath;
            if (String.IsNullOrEmpty(sImportPath))
                sImportPath = this.AutoImportPathDefault;
            return sImportPath;
        }
    }

    /// <summary>
    /// The wallet's directory joined with the app base name plus 'Import'; a base name 'App' gives
    /// the folder 'AppImport' beside the wallet.
    /// </summary>
    public string AutoImportPathDefault => Path.Combine(m_sWalletPath, App.Singleton.Manifest.AppBaseName + "Import");

    public bool AutoImportEnabled => !this.Settings.DoNotAutoImportSepaFiles && this.AutoImportSupported;

    /// <summary>
    /// Requires the OEM business setting and an app that is not sandboxed.
    /// </summary>
    public bool AutoImportSupported => ModelOEM.Business && !App.Singleton.AppSandboxed;

    //
    // Encryption
    //

    private void _CreateCryptor()
    {
        // Generates a fresh key and stores it Base64-encoded in the model settings under
        // SETTING_CRYPTORKEY.
        void __CreateKey()
        {
            string sKeyBase64 = Convert.ToBase64String(m_aCryptor.GenerateKey());
            this.Settings.SetValue(SETTING_CRYPTORKEY, sKeyBase64);
        }

        m_aCryptor = new CrySimpleCrypt();
        string sStoredKey = this.Settings.GetValue(SETTING_CRYPTORKEY);
        // Without a stored key a new one is generated and saved.
        if (String.IsNullOrEmpty(sStoredKey))
        {
            __CreateKey();
            return;
        }

        // A stored key that is not valid Base64, or that SetKey rejects, is replaced by a newly
        // generated key.
        try
        {
            byte[] vKey = Convert.FromBase64String(sStoredKey);
            m_aCryptor.SetKey(vKey);
        }
        catch (Exception)
        {
            __CreateKey();
        }
    }

    /// <summary>
    /// Null stays null; otherwise the marker is prepended before encrypting, so 'abc' is encrypted
    /// as CRYPTPREFIX followed by 'abc'.
    /// </summary>
    internal string Encrypt(string sPlainText)
    {
        if (sPlainText == null)
            return null;
        return m_aCryptor.Encrypt(CRYPTPREFIX + sPlainText);
    }

    /// <summary>
    /// Reverses Encrypt. Null stays null, a decryption without the marker gives null, and an
    /// exception during decryption is logged and gives null as well, so every failure looks like a
    /// null input to the caller.
    /// </summary>
    internal string Decrypt(string sEncryptedText)
    {
        if (sEncryptedText == null)
            return null;
        try
        {
            string sPlainText = m_aCryptor.Decrypt(sEncryptedText);
            if (sPlainText.StartsWith(CRYPTPREFIX))
                return sPlainText.Substring(CRYPTPREFIX.Length);
            return null;
        }
        catch (Exception e)
        {
            App.Singleton.Logging.Exception(e, "Model.Decrypt");
            return null;
        }
    }

    //
    // Payment files
    //

    public SepaDocument[] LoadPaymtDocuments(string sFilename, out string sErrorText)
    {
        // The file type is sniffed first; failing to read the file ends with null and the
        // exception's message. XML and DTAZV files give a one-element array whose element is null,
        // with sErrorText set, when loading failed. An EBICS container goes through
        // LoadEbicsContainer, and every other type gives null and a localized unknown-type text.
        sErrorText = null;
        SepaDocument[] vDocuments;
        ModelFileType nFileType = ModelFileType.Unknown;

        try
        {
            nFileType = _DetermineFileType(sFilename);
        }
        catch (Exception e)
        {
            sErrorText = e.Message;
            return null;
        }

        switch (nFileType)
        {
            case ModelFileType.XML:
                vDocuments = new SepaDocument[1];
                vDocuments[0] = LoadSepaDocument(sFilename, out sErrorText);
                break;

            case ModelFileType.DTAZV:
                vDocuments = new SepaDocument[1];
                vDocuments[0] = LoadDtazvDocument(sFilename, out sErrorText);
                break;

            case ModelFileType.EBICS_CONTAINER:
                vDocuments = LoadEbicsContainer(sFilename, out sErrorText);
                break;

            default:
                vDocuments = null;
                sErrorText = Txt.Get("Model_UnknownPaymtFileType");
                break;
        }

        return vDocuments;
    }

    /// <summary>
    /// Never throws. SEPA exceptions become localized texts via _GetSepaExceptionMessage, every
    /// other exception contributes its own message, and on failure the document is null.
    /// </summary>
    public static SepaDocument LoadSepaDocument(string sFilename, out string sErrorText)
    {
        SepaDocument aSepaDocument = null;
        sErrorText = null;

        try
        {
            aSepaDocument = SepaDocument.NewDocument(sFilename);
        }
        catch (SepaException xSepa)
        {
            sErrorText = _GetSepaExceptionMessage(xSepa);
        }
        catch (IOException xIO)
        {
            sErrorText = xIO.Message;
        }
        catch (Exception x)
        {
            sErrorText = x.Message;
        }

        return aSepaDocument;
    }

    /// <summary>
    /// Loads the container in EBICS H004 form and parses each message document as a SEPA document.
    /// An error while loading the container gives null; an error while parsing a message stops
    /// there and returns the documents parsed so far, with sErrorText set.
    /// </summary>
    public static SepaDocument[] LoadEbicsContainer(string sFilename, out string sErrorText)
    {
        List<SepaDocument> vDocuments = null;
        sErrorText = null;

        try
        {
            EbicsXmlContainer aContainer = new EbicsXmlContainer(null, null);
            aContainer.Load(sFilename, EbicsVersion.H004);

            vDocuments = new List<SepaDocument>();
            foreach (EbicsXmlContainerMessage aMessage in aContainer)
            {
                SepaDocument aSepaDocument = SepaDocument.NewDocumentXml(new XmlNodeReader(aMessage.Document));
                vDocuments.Add(aSepaDocument);
            }
        }
        catch (EbicsException xEbics)
        {
            sErrorText = xEbics.Message;
        }
        catch (SepaException xSepa)
        {
            sErrorText = _GetSepaExceptionMessage(xSepa);
        }
        catch (IOException xIO)
        {
            sErrorText = xIO.Message;
        }
        catch (Exception x)
        {
            sErrorText = x.Message;
        }

        return vDocuments?.ToArray();
    }

    /// <summary>
    /// Parses a DTAZV file into a SEPA payment initiation and sets the service level code of every
    /// transaction; exceptions are turned into sErrorText.
    /// </summary>
    public static SepaDocument LoadDtazvDocument(string sFilename, out string sErrorText)
    {
        SepaDocument aSepaDocument = null;
        sErrorText = null;

        try
        {
            aSepaDocument = DtazvParser.ReadDTAZV(sFilename);

            // Mark all transactions as foreign payments:
            SepaPaymentInitiation aPain = (SepaPaymentInitiation)aSepaDocument.Message;
            foreach (SepaPaymentInformation aPmtInf in aPain.PaymentInformations)
            {
                foreach (SepaTransactionInformation aTxInf in aPmtInf.TransactionInformations)
                {
                    aTxInf.ServiceLevelCode = "AZV";
                }
            }
        }
        catch (DtazvException xDtazv)
        {
            sErrorText = xDtazv.Message;
        }
        catch (IOException xIO)
        {
            sErrorText = xIO.Message;
        }
        catch (Exception x)
        {
            sErrorText = x.Message;
        }

        return aSepaDocument;
    }

    /// <summary>
    /// Imports the payment initiation of a SEPA document as payments of matching wallet accounts.
    /// For credit transfers the debtor side names the account, for direct debits the creditor side,
    /// and other payment-information kinds are skipped and not counted. The result counts the
    /// imported payments and reports the rest of the counted transactions as skipped, so 5
    /// transactions with 3 imported give 3 imported and 2 skipped. A document that is no payment
    /// initiation gives zero counts.
    /// </summary>
    public ImportExportResult ImportSepaPainDocument(SepaDocument aSepaDocument, bool fCreateAccts)
    {
        int nTotalCount = 0;
        int nImportedCount = 0;
        ModelObjectList vBatches = new ModelObjectList();
        List<AcctPaymts> vUpdatedPaymts = new List<AcctPaymts>();

        // The Accts batch wraps any account creation; each AcctPaymts collection touched below is
        // opened once per payment information and closed after all of them.
        this.Accts.BeginUpdate();

        SepaPaymentInitiation aPain = aSepaDocument.Message as SepaPaymentInitiation;
        if (aPain != null)
        {
            foreach (SepaPaymentInformation aPmtInf in aPain.PaymentInformations)
            {
                SepaPartyIdentification aParty;
                SepaAccount aSepaAcct;
                SepaFinancialInstitutionIdentification aSepaFI;

                if (aPmtInf is SepaCreditTransferPaymentInformation aCdtTrfPmtInf)
                {
                    aParty = aCdtTrfPmtInf.Debtor;
                    aSepaAcct = aCdtTrfPmtInf.DebtorAccount;
                    aSepaFI = aCdtTrfPmtInf.DebtorAgentFinancialInstitutionIdentification;
                }
                else if (aPmtInf is SepaDirectDebitPaymentInformation aDrctDbtPmtInf)
                {
                    aParty = aDrctDbtPmtInf.Creditor;
                    aSepaAcct = aDrctDbtPmtInf.CreditorAccount;
                    aSepaFI = aDrctDbtPmtInf.CreditorAgentFinancialInstitutionIdentification;
                }
                else
                {
                    continue;
                }

                nTotalCount += aPmtInf.TransactionInformations.Count;

                // Null without an IBAN; only accounts of payment types with a matching currency
                // are considered.
                Acct aAcct = this.FindSepaPaymtAcct(aSepaAcct);
                if (aAcct == null && fCreateAccts)
                {
                    aAcct = new Acct(this, AcctTypes.Bank);
                    aAcct.CountryCode = aSepaFI.PostalAddress.Country ?? aSepaFI.BIC.CountryCode ?? aSepaAcct.IBAN.CountryCode;
                    aAcct.IBAN = aSepaAcct.IBAN.IBAN;
                    aAcct.AcctNo = SepaUtil.TrimReference(aSepaAcct.OtherId);
                    aAcct.BIC = aSepaFI.BIC.BIC;
                    aAcct.BankCode = SepaUtil.TrimReference(aSepaFI.ClearingSystemMemberIdentification) ?? SepaUtil.TrimReference(aSepaFI.OtherId);
                    aAcct.CurrencyCode = aSepaAcct.Currency;
                    aAcct.AcctName = aSepaAcct.Name;
                    // Falls back to the party's name when the account carries no owner name.
                    aAcct.AcctHolderName = aSepaAcct.Owner.Name ?? aParty.Name;
                    aAcct.AcctOriginatorName = aPain.InitiatingParty.Name;
                    this.Accts.Add(aAcct);
                }

                // Transactions of a payment information without an account, or whose account has
                // no payment collection, are counted in nTotalCount but not imported, so they
                // appear as skipped.
                if (aAcct != null)
                {
                    aAcct.IsHidden = false;
                    AcctPaymts vPaymts = aAcct.Paymts;
                    if (vPaymts != null)
                    {
                        List<AcctPaymt> vNewPaymts = new List<AcctPaymt>();
                        foreach (SepaTransactionInformation aTxInf in aPmtInf.TransactionInformations)
                        {
                            AcctPaymt aPaymt = new AcctPaymt(aAcct, PaymtSchemeType.Null);
                            aPaymt.InitiatorName = aPain.InitiatingParty.Name;
                            aPaymt.BatchBooking = aPmtInf.BatchBooking;
                            aPaymt.PmtInfId = aPmtInf.PaymentInformationIdentification;
                            aPaymt.ImportSepa(aPmtInf, aTxInf);
                            // Payments without a scheduled date get the current date.
                            if (aPaymt.ScheduledDate.IsNull)
                                aPaymt.ScheduledDate = SwiftDate.Now;
                            vNewPaymts.Add(aPaymt);
                        }

                        // A collection reached by two payment informations is listed twice,
                        // matching its two BeginUpdate calls, so the closing loop below ends each
                        // call.
                        vUpdatedPaymts.Add(vPaymts);
                        vPaymts.BeginUpdate();
                        // ImportPaymts returns the payments actually taken over; only those are
                        // counted and grouped into batch orders for the result.
                        AcctPaymt[] vImportedPaymts = vPaymts.ImportPaymts(vNewPaymts, true);
                        nImportedCount += vImportedPaymts.Length;
                        ModelObjectList vNewBatches = BatchOrders.MakeBatches(vImportedPaymts, true);
                        vBatches.AddList(vNewBatches);
                    }
                }
            }

            foreach (AcctPaymts vPaymts in vUpdatedPaymts)
            {
                vPaymts.EndUpdate();
            }
        }

        this.Accts.EndUpdate();

        return new ImportExportResult(vBatches, nImportedCount, nTotalCount - nImportedCount, 0);
    }

    public Acct FindSepaPaymtAcct(SepaAccount aSepaAcct)
    {
        Acct aAcct = null;
        if (aSepaAcct != null && !aSepaAcct.IBAN.IsNull)
        {
            aAcct = this.Accts.FindAcct(aSepaAcct.IBAN.IBAN, aSepaAcct.Currency, null, AcctTypes.Paymts);
        }
        return aAcct;
    }

    /// <summary>
    /// Builds the pain message from the master payment and wraps it, together with the message
    /// info, in a new document.
    /// </summary>
    public static SepaDocument CreateSepa(AcctPaymt aMasterPaymt, SepaMessageInfo aMessageInfo)
    {
        SepaPaymentInitiation aPain = aMasterPaymt.CreateSepa(aMessageInfo);
        return new SepaDocument(aMessageInfo, aPain);
    }

    /// <summary>
    /// Writes the SEPA document to sFileName, either plain or, for the container and service-center
    /// types, as the single message of an EBICS H004 container. For the service-center type, the
    /// initiating party's other identification is first filled with sContainerServiceCenterId and
    /// fixed scheme and issuer values, before the document is serialized.
    /// </summary>
    public static bool ExportSepaFile(AcctPaymt aMasterPaymt, string sFileName, SepaMessageInfo aMessageInfo, OnlineContactEbicsContainerType nContainerType, string sContainerServiceCenterId)
    {
        SepaDocument aSepaDocument = CreateSepa(aMasterPaymt, aMessageInfo);
        if (aSepaDocument == null)
            return false;

        // Service center identification of initiating party:
        if (nContainerType == OnlineContactEbicsContainerType.ServiceCenter)
        {
            SepaOtherId aOtherId = ((SepaPaymentInitiation)aSepaDocument.Message).InitiatingParty.OtherIdentification;
            aOtherId.Identification = sContainerServiceCenterId;
            aOtherId.SchemeNameProprietary = "SRZ";
            aOtherId.Issuer = "DK";
        }

        if (nContainerType == OnlineContactEbicsContainerType.Container || nContainerType == OnlineContactEbicsContainerType.ServiceCenter)
        {
            // Serialized to bytes first, because the container takes its message as a data buffer.
            byte[] vData = aSepaDocument.WriteDocumentData();
            EbicsXmlContainer aContainer = new EbicsXmlContainer(null, null);
            aContainer.AddMessage(new EbicsDataBuffer(vData), null, null);
            aContainer.SenderId = "ANON";
            aContainer.Save(sFileName, EbicsVersion.H004);
        }
        else
        {
            // File.Create overwrites an existing file of that name.
            using (FileStream aStream = File.Create(sFileName))
            {
                aSepaDocument.WriteDocument(aStream);
            }
        }

        return true;
    }

    /// <summary>
    /// Decides the payment-file type from at most the first 1024 bytes, and fewer than 8 bytes
    /// means Unknown. After an optional UTF-8 byte order mark, text starting with '&lt;?xml' is
    /// parsed just far enough to read the root element: 'conxml' means an EBICS container,
    /// 'Document' a SEPA XML file and any other root Unknown. Text without a byte order mark that
    /// starts with the fixed prefix checked below is DTAZV.
    /// </summary>
    private static ModelFileType _DetermineFileType(string sFilename)
    {
        byte[] vBuffer = new byte[1024];
        int nLength;

        using (Stream aStream = File.OpenRead(sFilename))
        {
            nLength = aStream.Read(vBuffer, 0, 1024);
            // The stream is closed here; only the buffer is used afterwards.
            if (nLength < 8)
                return ModelFileType.Unknown;
        }

        // Skip UTF-8 byte order mark:
        int nOffset = 0;
        bool fHasBOM = false;
        if (vBuffer[0] == 0xEF && vBuffer[1] == 0xBB && vBuffer[2] == 0xBF)
        {
            nOffset = 3;
            fHasBOM = true;
        }

        ModelFileType nFileType = ModelFileType.Unknown;
        // ASCII decoding turns non-ASCII bytes into '?', which does not disturb the checks because
        // only ASCII prefixes and the root element's name are compared.
        string sText = Encoding.ASCII.GetString(vBuffer, nOffset, nLength - nOffset);
        if (sText.StartsWith("<?xml", StringComparison.Ordinal))
        {
            StringReader aStringReader = new StringReader(sText);
            XmlReaderSettings aSettings = new XmlReaderSettings();
            aSettings.IgnoreWhitespace = true;
            aSettings.IgnoreComments = true;
            aSettings.IgnoreProcessingInstructions = true;
            aSettings.CloseInput = true;
            // MoveToContent stops at the root element, so the rest of the cut-off text is never
            // parsed; a root element lying beyond the buffer makes the reader throw, and
            // LoadPaymtDocuments reports that as error text.
            using (XmlReader aReader = XmlReader.Create(aStringReader, aSettings))
            {
                aReader.MoveToContent();
                // LocalName ignores a namespace prefix, so a root named 'ns:Document' also counts
                // as XML.
                switch (aReader.LocalName)
                {
                    case "conxml":
                        nFileType = ModelFileType.EBICS_CONTAINER;
                        break;
                    case "Document":
                        nFileType = ModelFileType.XML;
                        break;
                }
            }
        }
        else if (!fHasBOM && sText.StartsWith("0256Q", StringComparison.Ordinal))
        {
            nFileType = ModelFileType.DTAZV;
        }

        return nFileType;
    }

    /// <summary>
    /// Maps SEPA exception codes to localized messages. BIC, IBAN and element errors embed the
    /// exception's message, control-sum and transaction-count errors use fixed texts, and any other
    /// code uses the generic text with the message.
    /// </summary>
    private static string _GetSepaExceptionMessage(SepaException xSepa)
    {
        string sMessage;
        switch (xSepa.ExceptionCode)
        {
            case SepaExceptionCode.InvalidBIC:
                sMessage = Txt.Format("Model_SepaExceptionInvalidBIC", xSepa.Message);
                break;
            case SepaExceptionCode.InvalidIBAN:
                sMessage = Txt.Format("Model_SepaExceptionInvalidIBAN", xSepa.Message);
                break;
            case SepaExceptionCode.CtrlSum:
                sMessage = Txt.Get("Model_SepaExceptionCtrlSum");
                break;
            case SepaExceptionCode.NbOfTxs:
                sMessage = Txt.Get("Model_SepaExceptionNbOfTxs");
                break;
            case SepaExceptionCode.InvalidElement:
                sMessage = Txt.Format("Model_SepaExceptionInvalidElement", xSepa.Message);
                break;
            default:
                sMessage = Txt.Format("Model_SepaException", xSepa.Message);
                break;
        }
        return sMessage;
    }
}
