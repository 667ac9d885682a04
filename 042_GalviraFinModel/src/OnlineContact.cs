using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.AuthUI;
using Galvira.AppBase;
using S = Galvira.FinModel.Model;
using Galvira.World;

namespace Galvira.FinModel
{
#region ObjOnlineContact

    /// <summary>
    /// Represents an online contact in the Galvira financial services model.
    /// </summary>

    public abstract class OnlineContact : ModelObject
    {
        #region Constants

        private const String SETTING_NUMERICPIN = "_NumericPIN";
        private const String SETTING_FORCEALPHAPIN = "_ForceAlphaPIN";
        private const String SETTING_FORCEALPHATAN = "_ForceAlphaTAN";
        private const String SETTING_OPENINGDATE = "OpeningDate";
        private const String SETTING_ATTENTIONNEEDED = "_AttentionNeeded";

        public const Int32 MAXCONTACTNAMELENGTH = 256;

        #endregion

        #region Online Status Block

        /// <summary>
        /// The current status of the online contact. To be implemented by subclass.
        /// </summary>

        public abstract OnlineContactStatus Status { get; }

        /// <summary>
        /// The user's online connectivity contact GUID.
        /// </summary>

        public abstract Guid ContactGuid { get; }

        /// <summary>
        /// The name of the online contact as displayed to the user.
        /// </summary>

        public abstract String ContactName { get; set; }

        /// <summary>
        /// Country code in which the service is offered, eg. "DE".
        /// </summary>

        public abstract String CountryCode { get; set; }

        /// <summary>
        /// Bank's bank code number.
        /// </summary>

        public abstract String BankCode { get; set; }

        /// <summary>
        /// User ID assigned to the user by the bank (online banking user name).
        /// </summary>

        public abstract String UserID { get; set; }

        /// <summary>
        /// Customer ID assigned to the user by the bank (Kundenkennung), if applicable.
        /// </summary>

        public abstract String CustomerID { get; set; }

        /// <summary>
        /// Bank's online API (URL) to connect at.
        /// </summary>

        public abstract String Internet { get; set; }

        /// <summary>
        /// Online banking protocol version to use.
        /// </summary>

        public abstract OnlineContactProtocol Protocol { get; }

        // MaybeNull
        /// <summary>
        /// Current TAN procedure. This includes additional information required by the LANRAVO2 protocol.
        /// </summary>

        public abstract String TanProcedure { get; set; }

        /// <summary>
        /// Security media type.
        /// </summary>

        public abstract OnlineContactSecurityMediaType SecurityMediaType { get; }

        /// <summary>
        /// Id of the key you are currently using (depend on the security media and the number of keys you have).
        /// </summary>

        public abstract String SecurityMediaID { get; set; }

        #endregion

        #region Online Status Methods

        /// <summary>
        /// Stores back information about this online contact to the application's
        /// persistent Model. To be implemented by subclass.
        /// </summary>

        public abstract void Save();

        /// <summary>
        /// Deletes the online contact from the data model. To be implemented by subclass.
        /// </summary>

        protected abstract void OnDelete();
                
        /// <summary>
        /// Assign an attribute of this Model object. An empty string or {null} value
        /// unassigns the attribute. To be implemented by subclass.
        /// </summary>

        /// <param name="sAttrName">AttributeName</param>
        /// <param name="sAttrValue">AttributeValue</param>

        public abstract void SetAttribute(String sAttrName, String sAttrValue);

        // MaybeNull
        /// <summary>
        /// Retrieves the value assigned to an attribute named in the parameter. Returns
        /// {null} when there is no such attribute assigned. To be implemented by subclass.
        /// </summary>

        public abstract String GetAttribute(String sAttrName);

        /// <summary>
        /// The maximum number of statement entries that we are willing to save at a time
        /// for this online contact. To be implemented by subclass.
        /// </summary>

        public abstract Int32 MaxStatementHistory { get; }

        /// <summary>
        /// Checks whether the account can be supported by the current online contact.
        /// To be implemented by subclass.
        /// </summary>

        public abstract Boolean SupportsAccount(Acct aAcct);

        /// <summary>
        /// Compute hex rep of byte buffer
        /// </summary>

        internal static string ToHex(byte[] vb, Int32 nColumns)
        {
            // MAXCONTACTNAMELENGTH is only the initial buffer capacity; the builder grows as
            // needed.
            var sb = new System.Text.StringBuilder(MAXCONTACTNAMELENGTH);

            for (Int32 ii = 0; ii < vb.Length; ii++)
            {
                sb.Append(vb[ii].ToString("X2"));

                if (ii + 1 < vb.Length)
                {
                    // nColumns must be positive, or the modulo throws DivideByZeroException. For
                    // example, bytes 0A FF 10 with nColumns 2 give "0A FF", a newline, then "10".
                    // There is no separator after the last byte.
                    if ((ii + 1) % nColumns == 0)
                    {
                        sb.Append(Environment.NewLine);
                    }
                    else
                    {
                        sb.Append(' ');
                    }
                }
            }

            return sb.ToString();
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of this online contact type that resides
        /// in the given Model object.
        /// </summary>

        protected OnlineContact(Model aModel)
            : base(aModel)
        {
        }

        #endregion

        #region ModelObject Display Methods
            
        /// <summary>
        /// The current status description of the object.
        /// </summary>
            
        public virtual String StatusDescription
        {
            get
            {
                String sString = null;
            
                switch (this.Status)
                {
                    case OnlineContactStatus.New:
                        sString = Txt.Get("OnlineContact_Status_New");
                        break;

                    case OnlineContactStatus.NeedSynchronization:
                        sString = Txt.Get("OnlineContact_Status_NeedSynchronization");
                        break;

                    case OnlineContactStatus.WaitForActivation:
                        sString = Txt.Get("OnlineContact_Status_WaitForActivation");
                        break;

                    case OnlineContactStatus.Ready:
                        sString = Txt.Get("OnlineContact_Status_Ready");
                        break;
                }

                return sString;
            }
        }
            
        /// <summary>
        /// The current protocol (FinTS version) description of the object.
        /// </summary>
            
        public String ProtocolName
        {
            get
            {
                return OnlineContactProtocolConverter.GetName( this.Protocol );
            }
        }
            
        /// <summary>
        /// The current TAN procedure description of the object.
        /// </summary>
            
        public virtual OnlineContactTanProcType TanProcedureType
        {
            get
            {
                return OnlineContactTanProcType.Unknown;
            }
        }

        /// <summary>
        /// The icon name used to visualize fixed properties of the object (eg. Type).
        /// </summary>

        public override String IconName
        {
            get
            {
                String sName = "SecurityDefault";

                switch (this.SecurityMediaType)
                {
                    case OnlineContactSecurityMediaType.TanList:
                        // TAN procedures map onto icons. Unknown or unlisted procedures fall back
                        // to the TAN list icon.
                        switch (this.TanProcedureType)
                        {
                            case OnlineContactTanProcType.TanList:
                                sName = "SecurityTanList";
                                break;

                            case OnlineContactTanProcType.TanGenerator:
                            case OnlineContactTanProcType.ChipTan:
                                sName = "SecurityChipTan";
                                break;

                            case OnlineContactTanProcType.MobileTan:
                                sName = "SecurityMobileTan";
                                break;

                            case OnlineContactTanProcType.PushTan:
                                sName = "SecurityPushTan";
                                break;
                                    
                            case OnlineContactTanProcType.PhotoTan:
                                sName = "SecurityPhotoTan";
                                break;
                                    
                            case OnlineContactTanProcType.BestSign:
                                sName = "SecurityUsb";
                                break;
                                    
                            case OnlineContactTanProcType.Unknown:
                            default:
                                sName = "SecurityTanList";
                                break;
                        }
                        break;
                            
                    case OnlineContactSecurityMediaType.KeyFile:
                    case OnlineContactSecurityMediaType.KeyData:
                        sName = "SecurityKeyFile";
                        break;

                    case OnlineContactSecurityMediaType.SmartCard:
                        sName = "SecuritySmartCard";
                        break;
                            
                    case OnlineContactSecurityMediaType.None:
                        sName = "SecurityPassword";
                        break;
                }
                    
                return sName;
            }

            // The setter stores into the base, but the getter above always computes the name from
            // the security media and never reads that value.
            set
            {
                base.IconName = value;
            }
        }

        /// <summary>
        /// The icon overlay used to visualize the current status of the object.
        /// </summary>

        public override ModelIconOverlay IconOverlay
        {
            get
            {
                ModelIconOverlay nIconOverlay = ModelIconOverlay.None;
            
                switch (this.Status)
                {
                    case OnlineContactStatus.New:
                        nIconOverlay = ModelIconOverlay.Fail;
                        break;
                            
                    case OnlineContactStatus.WaitForActivation:
                        nIconOverlay = ModelIconOverlay.Warning;
                        break;
                            
                    case OnlineContactStatus.NeedSynchronization:
                        nIconOverlay = ModelIconOverlay.Sync;
                        break;

                    case OnlineContactStatus.Ready:
                        nIconOverlay = ModelIconOverlay.Success;
                        break;
                }

                return nIconOverlay;
            }
        }
            
        /// <summary>
        /// The description text for the current icon shown for the object.
        /// </summary>

        public override String IconText
        {
            get
            {
                String sDescription = GetIconDescription(this.IconName);
                String sStatus      = this.StatusDescription;

                return sDescription + Environment.NewLine + sStatus;
            }
        }

        /// <summary>
        /// The error text for a contact name the user typed, null when it will do: it must not be
        /// blank and, like the names GetUniqueContactName makes, at most 30 characters long.
        /// </summary>
        public static string CheckContactName(string sName)
        {
            if (string.IsNullOrWhiteSpace(sName))
                return Txt.Get("OnlineContact_ErrorNameEmpty");
            if (sName.Trim().Length > 30)
                return Txt.Get("OnlineContact_ErrorNameTooLong");
            return null;
        }

        /// <summary>
        /// Returns the description text for the icon specified by name.
        /// </summary>

        public static String GetIconDescription(String sIconName)
        {
            String sDescription;

            switch (sIconName)
            {
                case "SecurityChipTan":
                    sDescription = Txt.Get("OnlineContactIcon_ChipTan");
                    break;

                case "SecurityDefault":
                    sDescription = Txt.Get("OnlineContactIcon_Default");
                    break;

                case "SecurityKeyFile":
                    sDescription = Txt.Get("OnlineContactIcon_KeyFile");
                    break;

                case "SecurityMobileTan":
                    sDescription = Txt.Get("OnlineContactIcon_MobileTan");
                    break;

                case "SecurityPassword":
                    sDescription = Txt.Get("OnlineContactIcon_Password");
                    break;
                            
                case "SecurityPhotoTan":
                    sDescription = Txt.Get("OnlineContactIcon_PhotoTan");
                    break;
                            
                case "SecurityPushTan":
                    sDescription = Txt.Get("OnlineContactIcon_PushTan");
                    break;
                            
                case "SecuritySmartCard":
                    sDescription = Txt.Get("OnlineContactIcon_SmartCard");
                    break;
                            
                case "SecurityTanList":
                    sDescription = Txt.Get("OnlineContactIcon_TanList");
                    break;
                            
                case "SecurityUsb":
                    sDescription = Txt.Get("OnlineContactIcon_Usb");
                    break;
                            
                // Unrecognised icon names give null. IconText then shows only the status line
                // after the newline.
                default:
                    sDescription = null;
                    break;
            }
                
            return sDescription;
        }

        /// <summary>
        /// Checks if this online contact is a test platform that doesn't move real money.
        /// We can safely do automatic tests with these instances.
        /// </summary>

        public virtual Boolean IsTestSystem
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Opening date of the online contact account, or tNull if not known or available.
        /// </summary>

        public DateTime OpeningDate
        {
            get
            {
                String   s  = GetAttribute( SETTING_OPENINGDATE );
                // Stored as yyyyMMdd, for example 20240131. A missing attribute gives the null
                // date.
                SwiftDate dt = ( s != null ? SwiftDate.Parse( s, SwiftDateFormat.SwiftDateYYYYMMDD ) : SwiftDate.NullDate );
                return dt.ToDateTime();
            }

            set
            {
                SwiftDate dt = new SwiftDate( value );
                // The date is always written in the same yyyyMMdd format that the getter parses.
                SetAttribute( SETTING_OPENINGDATE, dt.ToString( SwiftDateFormat.SwiftDateYYYYMMDD ) );
            }
        }

        /// <summary>
        /// When set true, this online contact needs attention from admin
        /// (eg. TAN requests).
        /// </summary>

        public Boolean AttentionNeeded
        {
            get
            {
                return _GetBoolAttribute( SETTING_ATTENTIONNEEDED, false );
            }

            set
            {
                _SetBoolAttribute( SETTING_ATTENTIONNEEDED, value );
            }
        }

        /// <summary>
        /// Deletes the online contact from the data model.
        /// </summary>

        public void Delete()
        {
            OnDelete();
        }

        /// <summary>
        /// Returns the possibly empty array of accounts that are assigned to this online
        /// contact in the data model.
        /// </summary>

        public Acct[] Accts
        {
            get
            {
                return Model.Accts.SelectAcctsByContact( this );
            }
        }

        /// <summary>
        /// Checks if the given online contact is the primary one of its contact accts.
        /// </summary>

        protected Boolean IsPrimaryContactAcct( Acct aAcct )
        {
            if ( aAcct == null )
            {
                return false;
            }

            // This is a reference comparison against the current primary account.
            return ( aAcct == GetPrimaryContactAcct() );
        }

        /// <summary>
        /// Returns the online contact's primary online contact acct, or {null} if currently not
        /// assigned to any acct.
        /// </summary>

        protected Acct GetPrimaryContactAcct()
        {
            Acct[] vAccts = Accts;

            if ( vAccts == null || vAccts.Length == 0 )
            {
                return null;
            }

            foreach ( Acct aAcct in vAccts )
            {
                // The first Bank-type account is preferred. Otherwise the first account in the
                // list is returned.
                if ( aAcct.AcctType == AcctTypes.Bank )
                {
                    return aAcct;
                }
            }

            return vAccts[0];
        }

        #endregion

        #region Approval

        // We store which bank/user pair this contact has been approved for, as
        // a way to make sure it gets re-validated in case of accidental
        // replacement while retaining the same GUID.

        public Boolean IsApproved
        {
            get
            {
                // An uninitialized contact is obviously not approved.
                if ( String.IsNullOrEmpty( BankCode ) || String.IsNullOrEmpty( UserID ) )
                {
                    return false;
                }

                // Fetch saved approval pair value.
                var sApprovalValue = GetAttribute( "_ApprovalValue" );

                // A blank is obviously not approved.
                if ( String.IsNullOrEmpty( sApprovalValue ) )
                {
                    return false;
                }

                // Check if stored pair matches this contact.
                return ( sApprovalValue == ( BankCode + ":" + UserID ) );
            }

            set
            {
                // We only remember affirmative nonblank approvals. Otherwise we erase.
                if ( value && !String.IsNullOrEmpty( BankCode ) && !String.IsNullOrEmpty( UserID ) )
                {
                    String sApprovalValue = ( BankCode + ":" + UserID );

                    // Don't bother writing to Model if approval is unchanged.
                    if ( GetAttribute( "_ApprovalValue" ) != sApprovalValue )
                    {
                        SetAttribute( "_ApprovalValue", sApprovalValue );
                    }
                }
                else
                {
                    SetAttribute( "_ApprovalValue", null );
                }
            }
        }

        /// <summary>
        /// Returns null unless the current bank:user pair is approved and the issuer is non-empty.
        /// </summary>
        public String ComputeApprovalSeal( String sIssuer, String sSecret )
        {
            if ( !IsApproved )
            {
                return null;
            }
                
            var sBankCode = BankCode;
            var sUserID   = UserID;
                
            if ( String.IsNullOrEmpty( sIssuer ) || String.IsNullOrEmpty( sBankCode ) || String.IsNullOrEmpty( sUserID ) )
            {
                return null;
            }
                
            // Create a seal by which the owning app can later verify
            // the validity and source of the approval.

            JsonObject joClaims = new JsonObject
            {
                ["iss"]       = sIssuer,
                ["sub"]       = sUserID,
                ["iat"]       = Math.Floor( JsonDate.Now / 1000.0 ), // issued at time, in seconds since epoch as specified by JWT/JWS
                ["bank_code"] = sBankCode,
            };
            // The claims are iss (issuer), sub (the UserID), iat and bank_code. iat is in whole
            // seconds; for example, 1700000000123 ms becomes 1700000000.
            var jwt = new JsonJwt( joClaims );
            
            // Create and return the JWS or JWT, depending.

            String sJws;
            // With an empty secret the token is unsigned. Otherwise it is signed with HMAC-SHA256
            // using the secret.
            if ( String.IsNullOrEmpty( sSecret ) )
            {
                sJws = jwt.CreateUnsecured();
            }
            else
            {
                sJws = jwt.CreateHS256( sSecret );
            }

            return sJws;
        }

        #endregion

        #region Listing

        public sealed override String ListPrimaryText
        {
            get
            {
                return this.ContactName + " (" + OnlineContactProtocolConverter.GetName( this.Protocol ) + ")";
            }
        }

        public sealed override String ListSecondaryText
        {
            get
            {
                // Note that a blank space may be considered whitespace so we don't use Trim here.

                String sListText = this.BankCode;

                // A null UserID shows only the bank code. Otherwise the two parts are joined by
                // three spaces, for example "12345678   user1". An empty bank code gives just the
                // user ID.
                if ( this.UserID != null )
                {
                    if ( !String.IsNullOrEmpty( sListText ) )
                    {
                        sListText += "   ";
                    }

                    sListText += this.UserID;
                }

                return sListText;
            }
        }

        #endregion
                
        #region Table Display Methods

        public sealed override Boolean IsGhost
        {
            get
            {
                Acct[] vAccts = this.Accts;
                // A contact with no accounts is shown as a ghost.
                return ( vAccts == null || vAccts.Length == 0 );
            }
        }

        /// <summary>
        /// Gets the table column value for the column with the given tag name.
        /// </summary>
            
        public override Object GetTableValue(String sColumnTag)
        {
            Object oValue = null;
            
            switch (sColumnTag)
            {
                case "CountryCode":
                    oValue = this.CountryCode;
                    break;

                case "CountryName":
                {
                    var ci = WorldInfo.FindCountry( this.CountryCode );
                    oValue = ( ci != null ? ci.Name : null );
                    break;
                }

                case "CountryIcon":
                {
                    var ci = WorldInfo.FindCountry( this.CountryCode );
                    oValue = ( ci != null ? ci.IconName : null );
                    break;
                }
                            
                case "ContactName":
                    oValue = this.ContactName;
                    break;

                case "BankingBankCode":
                case "BankCode":
                    oValue = this.BankCode;
                    break;

                case "BankingUserID":
                    oValue = this.UserID;
                    break;

                case "BankingCustomerID":
                    oValue = this.CustomerID;
                    break;

                case "BankingProtocol":
                    oValue = this.Protocol;
                    break;

                case "BankingUrl":
                    oValue = this.Internet;
                    break;

                case "BankingTanProcedure":
                    oValue = this.TanProcedure;
                    break;

                case "BankingSecMediaID":
                    oValue = this.SecurityMediaID;
                    break;

                case "BankingContactGuid":
                    oValue = this.ContactGuid;
                    break;

                default:
                    oValue = base.GetTableValue(sColumnTag);
                    break;
            }
            
            return oValue;
        }
        
        /// <summary>
        /// Returns a formatted String value for the given value to display in a table cell
        /// according to the TableColumnInfo.
        /// </summary>

        public override string FormatTableValue(TableColumnInfo tci, Object aValue)
        {
            String sValue;

            if (tci.Tag == "BankingProtocol")
            {
                // aValue must be an OnlineContactProtocol, as produced by GetTableValue for this
                // tag. Any other type throws on the cast.
                sValue = OnlineContactProtocolConverter.GetName((OnlineContactProtocol)aValue);
            }
            else
            {
                sValue = base.FormatTableValue(tci, aValue);
            }

            return sValue;
        }

        #endregion

        #region Creating Reports

        /// <summary>
        /// Creates a new {ModelReport} containing an account list for this online contact.
        /// Used by subclasses.
        /// </summary>

        protected void CreateReportAddAccts(ModelDocument aReport)
        {
            Acct[] vAccts = Accts;

            if (vAccts == null || vAccts.Length == 0)
            {
                return;
            }

            aReport.AddSubHeader(Txt.Get("OnlineContact_ReportAcctsSubHeader"));

            // Table

            var rtAccts = new ReportTable();
            rtAccts.TopMargin = 20;

            // Header

            ReportTableColumn rtc = new ReportTableColumn();

            rtc.HeaderText = Txt.Get("OnlineContact_ReportAcctName");
            rtc.Width = 40;
            rtAccts.Columns.Add(rtc);

            rtc = new ReportTableColumn();
            rtc.HeaderText = Txt.Get("OnlineContact_ReportAcctNo");
            rtc.Width = 30;
            rtAccts.Columns.Add(rtc);

            rtc = new ReportTableColumn();
            rtc.HeaderText = Txt.Get("OnlineContact_ReportCurrency");
            rtc.Width = 10;
            rtAccts.Columns.Add(rtc);

            // Body

            ReportTableRow rtr;

            foreach (Acct aAcct in vAccts)
            {
                rtr = new ReportTableRow(rtAccts);

                rtr.AddCell(aAcct.AcctName);
                // The IBAN is preferred, with the account number as the fallback.
                rtr.AddCell(aAcct.IBAN ?? aAcct.AcctNo);
                rtr.AddCell(aAcct.CurrencyCode);

                rtAccts.Rows.Add(rtr);
            }

            aReport.AddSnippet(rtAccts);
        }

        #endregion

        #region IComparable Members

        public sealed override int CompareTo(object aObject)
        {
            OnlineContact ocOther = aObject as OnlineContact;

            if (this == ocOther)
            {
                return 0;
            }

            if (this == null)
            {
                return -1;
            }

            if (ocOther == null)
            {
                return 1;
            }

            // Ordinal, case-sensitive comparison of names. Ties fall back to the base ordering.
            int nResult = String.CompareOrdinal(this.ContactName, ocOther.ContactName);

            if (nResult == 0)
            {
                nResult = base.CompareTo(aObject);
            }

            return nResult;
        }

        #endregion

        #region ModelObject Overrides

        public sealed override String ToString()
        {
            return this.ListPrimaryText;
        }

        #endregion

        #region Internals

        private Boolean _GetBoolAttribute( String sAttrName, Boolean fDefault = false )
        {
            var s = GetAttribute( sAttrName );

            if ( !String.IsNullOrEmpty( s ) )
            {
                // A non-empty value counts as true only if it is exactly "true". For example,
                // "True" or "1" reads as false. Empty or missing values give the default.
                fDefault = ( s == "true" );
            }

            return fDefault;
        }

        private void _SetBoolAttribute( String sAttrName, Boolean fValue )
        {
            String s = fValue ? "true" : "false";
            SetAttribute( sAttrName, s );
        }

        #endregion

    #endregion

    #region ModOnlineContact

        #region Instance Fields

        /// <summary>
        /// Whether a connection is currently established.
        /// </summary>

        private Boolean m_fConnected;

        /// <summary>
        /// The online script of the current operation.
        /// </summary>

        private OnlineScript m_aScript;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns {true} when the end user is connected to this online contact or
        /// {false} otherwise.
        /// </summary>

        public Boolean Connected
        {
            get
            {
                return m_fConnected;
            }
        }

        /// <summary>
        /// The online script that was passed to Open(OnlineScript).
        /// </summary>

        public OnlineScript Script
        {
            get
            {
                return m_aScript;
            }

            protected set
            {
                m_aScript = value;
            }
        }

        /// <summary>
        /// If this instance can do initialization from a specific protocol (eg. Key Management).
        /// </summary>

        public virtual Boolean CanInitialize { get { return false; } } // abstract protocol INI

        #endregion Public Properties

        #region Basic Methods

        /// <summary>
        /// Initialize communication between the App and the bank. This method will update the users public keys. This method might require to request a TAN.
        /// </summary>

        public Boolean Initialize( OnlineScript aScript )
        {
            Boolean fSuccess = false;

            // The script is attached only for the duration of this call and is always detached in
            // finally, even on failure.
            m_aScript = aScript;

            try
            {
                fSuccess = OnInitialize();
                // Contact listeners are notified through the script's model update, even when
                // OnInitialize returned false.
                aScript.UpdateModel( delegate( Model aModel ) { Model.Contacts.FireChanged(); } );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "Initialize" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                fSuccess = false;
            }
            finally
            {
                m_aScript = null;
            }

            return fSuccess;
        }
        
        protected virtual Boolean OnInitialize()
        {
            return true;
        }

        /// <summary>
        /// Synchronise the list of accounts the user owns at the bank with the App (according to {vAcctList} list.
        /// Update the account properties with available information. Create new accounts if needed and hide/lock accounts in lack of better information.
        /// This method might require to request a TAN.
        /// </summary>

        public Boolean Synchronise( OnlineScript aScript, IList<Acct> vAcctList )
        {
            Boolean fSuccess = false;

            m_aScript = aScript;

            try
            {
                fSuccess = OnSynchronise(vAcctList);
                // Listeners are notified even when OnSynchronise returned false.
                aScript.UpdateModel(delegate (Model aModel) { Model.Contacts.FireChanged(); });
            }
            catch (Exception x)
            {
                App.Singleton.Logging.Exception(x, "Synchronise");
                m_aScript.DocketAppend(OnlineDocketIcon.Fatal, x.Message);
                fSuccess = false;
            }
            finally
            {
                m_aScript = null;
            }

            return fSuccess;
        }

        protected virtual Boolean OnSynchronise( IList<Acct> vAcctList )
        {
            Boolean fSuccess = OnConnect( vAcctList );

            if ( fSuccess )
            {
                // The connection is wrapped up properly (no abort), and only when the connect
                // succeeded.
                OnDisconnect( false );
            }

            return fSuccess;
        }

        /// <summary>
        /// Open a connection from the App to the bank (used before the following commands start sending streams of data. 
        /// Process could be begin by jumping/initializing to a specific dialog number. The communication does not end with this function.
        /// This method might require a PIN.
        /// </summary>

        public Boolean Connect( OnlineScript aScript, IList<Acct> vAcctList )
        {
            Boolean fSuccess = false;

            m_aScript = aScript;

            try
            {
                // m_aScript is set before OnConnect so the subclass can prompt for a PIN or TAN
                // during connect.
                fSuccess = OnConnect( vAcctList );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "Connect" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }
            finally
            {
                // On success the script stays attached for the following Download or Send calls,
                // until Disconnect clears it. On failure both the flag and the script are reset.
                if ( fSuccess )
                {
                    m_fConnected = true;
                }
                else
                {
                    m_fConnected = false;
                    m_aScript    = null;
                }
            }

            return fSuccess;
        }

        protected abstract Boolean OnConnect( IList<Acct> vAcctList );

        /// <summary>
        /// Closes the current open network connection. If {Abort} is {false} then the dialog connection will be wrapped-up and closed properly, otherwise (true) the connection will be immediatly closed without 
        /// finishing the current dialog).
        /// </summary>

        public void Disconnect( Boolean fAbort )
        {
            try
            {
                // Don't try if not connected.
                if ( m_fConnected )
                {
                    OnDisconnect( fAbort );
                }
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "Disconnect" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }
            finally
            {
                m_fConnected = false;
                m_aScript    = null;
            }
        }

        protected abstract void OnDisconnect( Boolean fAbort );

        #endregion Basic Methods

        #region Preload Methods

        /// <summary>
        /// Returns {ReceiveDirectDebit} when this online contact supports downloading of
        /// messages about direct debits, or {None} otherwise.
        ///
        /// This method does not rely on an acct so that we can query this for contacts
        /// selected by their GUID that might not even have an acct.
        /// </summary>

        public virtual OnlineSendReceiveFlags SupportsPreload()
        {
            return OnlineSendReceiveFlags.None;
        }

        /// <summary>
        /// This method gives hint to this online contact which will be downloaded from the server
        /// for subsequent offline use. The caller shouldn't rely on the data being downloaded in
        /// the calls to <code>DownloadBalance</code> or <code>DownloadEntries</code>, but may use
        /// those methods as a subset of calling this method that fits their needs, if any.
        ///
        /// This method does not rely on an acct so that we can select all contacts by their GUID.
        /// </summary>

        public OnlineContactResult Preload(
            OnlineSendReceiveFlags  nSendRecvFlags,
            DateTime                tFromDate,
            DateTime                tToDate )
        {
            try
            {
                // Exceptions are turned into ErrorDisconnect, and the message is appended to the
                // current script's docket.
                return OnPreload( nSendRecvFlags, tFromDate, tToDate );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "Preload" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                return OnlineContactResult.ErrorDisconnect;
            }
        }

        protected virtual OnlineContactResult OnPreload(
            OnlineSendReceiveFlags  nSendRecvFlags,
            DateTime                tFromDate,
            DateTime                tToDate )
        {
            return OnlineContactResult.SuccessContinue;
        }

        #endregion

        #region Balance Methods
            
        /// <summary>
        /// Returns YES when this online contact supports downloading of balances.
        /// </summary>
            
        public virtual Boolean SupportsBalance( Acct aAcct )
        {
            return false;
        }
            
        /// <summary>
        /// Downloads the current balance of the given account. Please use the provided callback function
        /// in order to update the data model appropriately.
        /// </summary>
            
        public OnlineContactResult DownloadBalance( Acct aAcct, out OnlineContactBalance aBalance )
        {
            OnlineContactResult nResult;

            try
            {
                nResult = OnDownloadBalance( aAcct, out aBalance );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadBalance" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                nResult  = OnlineContactResult.ErrorDisconnect;
                aBalance = null;
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadBalance( Acct aAcct, out OnlineContactBalance aBalance )
        {
            aBalance = null;
            return OnlineContactResult.NotSupportedContinue;
        }
            
        #endregion

        #region Statement Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading of statements.
        /// </summary>
        
        public virtual Boolean SupportsStatement( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the available statement entries for the given account and date range. Please
        /// use the provided callback function in order to update the data model appropriately.
        /// </summary>

        public OnlineContactResult DownloadEntries(
            Acct                 aAcct,
            DateTime             tFromDate,
            DateTime             tToDate,
            List<AcctStmtEntry>  vEntries,
            out SwiftBalance     aBookedBalance,
            ref String           sLastDownloadToken )
        {
            OnlineContactResult nResult;
            
            try
            {
                // sLastDownloadToken is passed by ref, so the subclass may advance it even when
                // the post-processing below fails.
                nResult = OnDownloadEntries( aAcct, tFromDate, tToDate, vEntries, out aBookedBalance, ref sLastDownloadToken );

                // make sure everything is consistent
                
                Int32 nCount = vEntries.Count;

                // the sorted ones
                List<AcctStmtEntry> vSortedEntries = new List<AcctStmtEntry>(nCount);

                // the unsorted ones
                List<AcctStmtEntry> vUnsortedEntries = new List<AcctStmtEntry>(nCount);
                
                // Entries dated before tFromDate are dropped below. Entries after tToDate are not
                // filtered here.
                SwiftDate tFromSwift = new SwiftDate(tFromDate);

                // nCount was taken before the loop, and vEntries is only read inside it. It is
                // rebuilt after the loop.
                for ( Int32 ii = 0; ii < nCount; ii++ )
                {
                    AcctStmtEntry se = vEntries[ii];

                    // Every entry is forced to the account's currency, overriding whatever the
                    // download set.
                    se.CurrencyCode = aAcct.CurrencyCode;

                    switch (se.BookingStatus)
                    {
                        case AcctStmtEntryStatus.Booked:
                            break;

                        case AcctStmtEntryStatus.Pending:
                            break;
                        
                        case AcctStmtEntryStatus.Information:
                            break;
                    }
                    
                    // sort regular ones and add them to the (reverse) sorted list
                    // sort the one without a date as they keep their original order

                    SwiftDate tDT = se.EntryDate;

                    // Entries without a date keep their arrival order and are appended after all
                    // dated entries.
                    if (tDT.IsNull)
                    {
                        // the ones without date go into the unsorted list
                        vUnsortedEntries.Add(se);
                    }
                    else if (!(tDT < tFromSwift))
                    {
                        // the ones in question we have to sort into the sorted list
                        Int32 nPos = vSortedEntries.Count;
                        while (nPos > 0)
                        {
                            // This is an insertion sort into ascending date order. Using <= puts
                            // equal dates after the existing ones, so their download order is
                            // kept. For example, dates 03, 01, 02a, 02b become 01, 02a, 02b, 03.
                            if (vSortedEntries[nPos - 1].EntryDate <= tDT)
                            {
                                break;
                            }

                            nPos--;
                        }

                        vSortedEntries.Insert(nPos, se);
                    }
                }
                
                // put it all together and redump the sorted collection

                vEntries.Clear();
                // The final order is dated entries ascending, then undated entries in arrival
                // order. The same list instance given by the caller is refilled.
                vEntries.AddRange(vSortedEntries);
                
                vEntries.AddRange(vUnsortedEntries);
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadEntries" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                nResult = OnlineContactResult.ErrorDisconnect;

                // On any failure the caller receives an empty list and a null balance, never
                // partial data.
                vEntries.Clear();
                aBookedBalance = null;
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadEntries(
            Acct                 aAcct,
            DateTime             tFromDate,
            DateTime             tToDate,
            List<AcctStmtEntry>  vEntries,
            out SwiftBalance     aBookedBalance,
            ref String           sLastDownloadToken )
        {
            aBookedBalance = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Standing Order Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading of standing order.
        /// </summary>

        public virtual Boolean SupportsStandingOrders( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the currently available list of account standing orders.
        /// </summary>

        public OnlineContactResult DownloadStandingOrders( Acct aAcct, out AcctSto[] vaStos )
        {
            // The result defaults to ErrorDisconnect and the out value to null, so an exception
            // yields a disconnect result with no data. The other download wrappers below follow
            // the same pattern.
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vaStos = null;

            try
            {
                nResult = OnDownloadStandingOrders( aAcct, out vaStos );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadStandingOrders" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadStandingOrders( Acct aAcct, out AcctSto[] vaStos )
        {
            vaStos = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion
        
        #region Postdated Direct Debit and Remitt Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading of postdated remitts.
        /// </summary>

        public virtual Boolean SupportsPostdatedRemitts( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the currently available list of account postdated remitts.
        /// </summary>

        public OnlineContactResult DownloadRemitts( Acct aAcct, out AcctPaymt[] vaRemitts )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vaRemitts = null;

            try
            {
                nResult = OnDownloadRemitts( aAcct, out vaRemitts );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadRemitts" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadRemitts( Acct aAcct, out AcctPaymt[] vaRemitts )
        {
            vaRemitts = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion
        
        #region Direct Debit Advice Methods

        /// <summary>
        /// Returns YES when this online contact supports downloading of direct debit advices.
        /// </summary>
        
        public virtual Boolean SupportsDirectDebitAdvice( Acct aAcct )
        {
            return false;
        }

        /// <summary>
        /// Downloads the currently available list of account direct debit advices (aka UMsätze),
        /// which are pending direct debit debits.
        ///
        /// Direct debit advices are not returned as statement entries. Subsequent calls to
        /// DownloadEntries will not include any direct debit advices, whether they were downloaded
        /// or not.
        /// </summary>

        public OnlineContactResult DownloadDirectDebitAdvice( Acct aAcct, out IEnumerable<AcctStmtEntry> vEntries )
        {
            OnlineContactResult nResult;
            // The caller always gets a non-null collection. It is empty after a failure.
            List<AcctStmtEntry> vEntryStore = new List<AcctStmtEntry>();
            
            try
            {
                nResult = OnDownloadDirectDebitAdvice( aAcct, vEntryStore );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadDirectDebitAdvice" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                nResult = OnlineContactResult.ErrorDisconnect;
                vEntryStore.Clear();
            }
            
            vEntries = vEntryStore;
            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadDirectDebitAdvice( Acct aAcct, ICollection<AcctStmtEntry> vEntries )
        {
            return OnlineContactResult.NotSupportedContinue;
        }
        
        #endregion

        #region Portfolio Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading a portfolio of an acct.
        /// </summary>
        
        public virtual Boolean SupportsPortfolio( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the currently available list of portfolio items of an acct.
        /// </summary>

        public OnlineContactResult DownloadPortfolio( Acct aAcct, out AcctPortfItem[] vaItems )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vaItems = null;

            try
            {
                nResult = OnDownloadPortfolio( aAcct, out vaItems );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadPortfolio" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadPortfolio( Acct aAcct, out AcctPortfItem[] vaItems )
        {
            vaItems = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Portfolio Transaction Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading a portfolio transaction
        /// statement of an acct.
        /// </summary>
        
        public virtual Boolean SupportsPortfolioStatement( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the currently available list of portfolio transactions (busienss transactions)
        /// of an acct.
        /// </summary>
        
        public OnlineContactResult DownloadPortfolioStatement( Acct aAcct, out AcctPortfTxn[] vTxns )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vTxns = null;

            try
            {
                nResult = OnDownloadPortfolioStatement( aAcct, out vTxns );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadPortfolioStatement" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadPortfolioStatement( Acct aAcct, out AcctPortfTxn[] vTxns )
        {
            vTxns = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Asset Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading of assets.
        /// </summary>
        
        public virtual Boolean SupportsAssets( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads the currently available asset collection.
        /// </summary>
        
        public OnlineContactResult DownloadAssets( Acct aAcct, out AcctAsset[] vAssets )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vAssets = null;

            try
            {
                nResult = OnDownloadAsset( aAcct, out vAssets );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadAsset" );
                m_aScript.DocketAppend(OnlineDocketIcon.Fatal, x.Message);
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadAsset( Acct aAcct, out AcctAsset[] vAssets )
        {
            vAssets = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region File Methods
        
        /// <summary>
        /// Indicates which kinds of accts this online contact supports downloading files for.
        /// </summary>

        public virtual OnlineContactAcctFileSupport SupportsFiles( Acct aAcct )
        {
            return OnlineContactAcctFileSupport.None;
        }

        /// <summary>
        /// Downloads the file directory for an account.
        /// </summary>

        public OnlineContactResult DownloadFileDirectory( Acct aAcct, out AcctFile[] vFiles )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vFiles = null;

            try
            {
                nResult = OnDownloadFileDirectory( aAcct, out vFiles );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadFileDirectory" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadFileDirectory( Acct aAcct, out AcctFile[] vFiles )
        {
            vFiles = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        /// <summary>
        /// Downloads an individual file.
        /// </summary>

        public OnlineContactResult DownloadFile( AcctFile aFileRequest, out AcctFile aFileResponse )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            aFileResponse = null;

            try
            {
                nResult = OnDownloadFile( aFileRequest, out aFileResponse );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadFile" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadFile( AcctFile aFileRequest, out AcctFile aFileResponse )
        {
            aFileResponse = null;
            return OnlineContactResult.NotSupportedContinue;
        }
        
        /// <summary>
        /// Download all files recorded on a bank.
        /// </summary>

        public OnlineContactResult DownloadFiles( Acct aAcct, out AcctFile[] vFiles )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vFiles = null;

            try
            {
                nResult = OnDownloadFiles( aAcct, out vFiles );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadFiles" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }
        
        protected virtual OnlineContactResult OnDownloadFiles( Acct aAcct, out AcctFile[] vFiles )
        {
            vFiles = null;
            return OnlineContactResult.NotSupportedContinue;
        }
        
        /// <summary>
        /// Acknowledges a downloaded file.
        /// </summary>

        public OnlineContactResult AcknowledgeFile( Acct aAcct, AcctFile aFile )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;

            try
            {
                nResult = OnAcknowledgeFile( aAcct, aFile );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "AcknowledgeFile" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }
        
        protected virtual OnlineContactResult OnAcknowledgeFile( Acct aAcct, AcctFile aFile )
        {
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Account Info Methods
        
        /// <summary>
        /// Returns YES when this online contact supports downloading account information.
        /// </summary>
        
        public virtual Boolean SupportsAcctInfo( Acct aAcct )
        {
            return false;
        }
        
        /// <summary>
        /// Downloads account information.
        /// </summary>

        public OnlineContactResult DownloadAcctInfo( Acct aAcct, out Acct aAcctInfo, out IEnumerable<AcctTaxExemption> vTaxExemptions )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            aAcctInfo = null;
            vTaxExemptions = null;

            try
            {
                nResult = OnDownloadAcctInfo( aAcct, out aAcctInfo, out vTaxExemptions );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadAcctInfo" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadAcctInfo( Acct aAcct, out Acct aAcctInfo, out IEnumerable<AcctTaxExemption> vTaxExemptions )
        {
            aAcctInfo = null;
            vTaxExemptions = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Payee Methods

        /// <summary>
        /// Returns YES when this online contact supports downloading payee templates.
        /// </summary>

        public virtual Boolean SupportsPayees( Acct aAcct )
        {
            return false;
        }

        /// <summary>
        /// Downloads the list of known payees and stores it for subsequent use in the data
        /// model.
        /// </summary>

        public OnlineContactResult DownloadPayees( Acct aAcct, out Payee[] vPayees )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vPayees = null;

            try
            {
                nResult = OnDownloadPayees( aAcct, out vPayees );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadPayees" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadPayees( Acct aAcct, out Payee[] vPayees )
        {
            vPayees = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region PayCheck Methods

        /// <summary>
        /// Returns YES when this online contact supports downloading of payment checks.
        /// </summary>

        public virtual Boolean SupportsPayChecks( Acct aAcct )
        {
            return false;
        }

        /// <summary>
        /// Downloads the unused payment checks stored at the bank and stores them in the app for subsequent use
        /// in the data model.
        /// </summary>

        public OnlineContactResult DownloadPayChecks( Acct aAcct, IList<AcctPayCheck> vPayChecks, IList<AcctPayCheckSplit> vPayCheckSplits )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;

            try
            {
                nResult = OnDownloadPayChecks( aAcct, vPayChecks, vPayCheckSplits );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadPayChecks" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadPayChecks( Acct aAcct, IList<AcctPayCheck> vPayChecks, IList<AcctPayCheckSplit> vPayCheckSplits )
        {
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Order Methods
            
        /// <summary>
        /// Returns {true} when the given outbox order is technically supported for the given acct by
        /// this online contact.
        /// </summary>
            
        public virtual Boolean SupportsOrder( Acct aAcct, OutboxOrderType nOrderType )
        {
            return false;
        }
            
        /// <summary>
        /// Returns a display text for the requested order parameter, or {null} if the tag is unknown.
        /// </summary>
            
        public virtual String GetOrderParameter( OutboxOrderType nOrderType, String sParameterTag )
        {
            return null;
        }
            
        /// <summary>
        /// Sends the outbox order to the bank. Please use the provided callback function
        /// in order to update the data model appropriately.
        /// </summary>

        public OnlineContactResult SendOrder( Acct aAcct, OutboxOrder aOrder )
        {
            try
            {
                return OnSendOrder( aAcct, aOrder );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "SendOrder" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                // A failed send reports ErrorContinue, unlike the download wrappers, which report
                // ErrorDisconnect.
                return OnlineContactResult.ErrorContinue;
            }
        }

        protected virtual OnlineContactResult OnSendOrder( Acct aAcct, OutboxOrder aOrder )
        {
            return OnlineContactResult.ErrorContinue;
        }

        #endregion

        #region Payment Status Methods

        /// <summary>
        /// Returns how this online contact supports downloading of a payment status report.
        /// </summary>
        public virtual OnlineContactSupportsDownload SupportsDownloadPaymentStatusReport( Acct aAcct, AcctPaymt aPaymt )
        {
            return OnlineContactSupportsDownload.None;
        }

        /// <summary>
        /// Downloads the given payment's status report.
        /// </summary>

        public OnlineContactResult DownloadPaymentStatusReport( Acct aAcct, AcctPaymt aPaymt, Func<OnlineContactDownload, OnlineContactResult> fnCallback )
        {
            try
            {
                return OnDownloadPaymentStatusReport( aAcct, aPaymt, fnCallback );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadPaymentStatusReport" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
                return OnlineContactResult.ErrorDisconnect;
            }
        }

        protected virtual OnlineContactResult OnDownloadPaymentStatusReport( Acct aAcct, AcctPaymt aPaymt, Func<OnlineContactDownload, OnlineContactResult> fnCallback )
        {
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

        #region Protocol Methods

        /// <summary>
        /// Returns YES when this online contact supports downloading the order protocol.
        /// </summary>

        public virtual Boolean SupportsProtocol
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Download the order protocol.
        /// </summary>

        public OnlineContactResult DownloadProtocol( out OutboxOrderProtocolEntry[] vProtocol )
        {
            OnlineContactResult nResult = OnlineContactResult.ErrorDisconnect;
            vProtocol = null;

            try
            {
                nResult = OnDownloadProtocol( out vProtocol );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "DownloadProtocol" );
                m_aScript.DocketAppend( OnlineDocketIcon.Fatal, x.Message );
            }

            return nResult;
        }

        protected virtual OnlineContactResult OnDownloadProtocol( out OutboxOrderProtocolEntry[] vProtocol )
        {
            vProtocol = null;
            return OnlineContactResult.NotSupportedContinue;
        }

        #endregion

    #endregion

    #region ModOnlineContactCreds

        #region Static and Instance Fields

        /// <summary>
        /// Minimum password length.
        /// </summary>

        public const Int32 DEFAULT_PASSWORDMINLENGTH = 6;

        /// <summary>
        /// Cached copy of the current PIN.
        /// </summary>

        private String m_sPinCache;

        /// <summary>
        /// Environment.TickCount value from the latest read from storage when the
        /// current pin cache was filled. Used to decide pin expiration.
        /// </summary>

        private int m_nPinAge;

        /// <summary>
        /// If set, the current PIN is to be stored after the PIN has been
        /// successfully verified.
        /// </summary>

        private Boolean m_fStoreApprovedPin;

        /// <summary>
        /// How long we wait until we re-read the PIN from the database. In milliseconds.
        /// </summary>

        private const Int32 PINCACHETIMEOUT = 5 * 60 * 1000; // 5 minutes

        #endregion Static and Instance Fields

        #region Credentials Interface

        public virtual Boolean CanChangePassword { get { return false; } } // FinTS INI
        public virtual Boolean CanCreateIniLetter { get { return false; } } // abstract protocol INI message

        public virtual Boolean CanExternalizeKeyFile
        {
            get
            {
                // Only an established contact (not New) whose keys live in the data model can be
                // exported.
                return SecurityMediaType == OnlineContactSecurityMediaType.KeyData && Status != OnlineContactStatus.New;
            }
        }

        public virtual Boolean CanInternalizeKeyFile
        {
            get
            {
                return SecurityMediaType == OnlineContactSecurityMediaType.KeyFile && Status != OnlineContactStatus.New;
            }
        }

        public Boolean ChangePassword( String sOldPassword, String sNewPassword, out String sMessage )
        {
            sMessage = null;
            Boolean fResult = false;

            // When the protocol cannot change passwords, this returns false without calling the
            // subclass, and sMessage stays null.
            if ( CanChangePassword )
            {
                try
                {
                    fResult = OnChangePassword( sOldPassword, sNewPassword, out sMessage );
                }
                catch ( Exception x )
                {
                    App.Singleton.Logging.Exception( x, "ChangePassword" );
                }
            }

            return fResult;
        }

        public ReportDocument CreateIniLetter()
        {
            ReportDocument aResult = null;

            if ( CanCreateIniLetter )
            {
                try
                {
                    aResult = OnCreateIniLetter();
                }
                catch ( Exception x )
                {
                    App.Singleton.Logging.Exception( x, "CreateIniLetter" );
                }
            }

            return aResult;
        }

        public String ExternalizeKeyFile( String sFilename, String sContactPassword, String sKeyFilePassword, Boolean fAdoptKeyFile )
        {
            String sResult = null;

            try
            {
                sResult = OnExternalizeKeyFile( sFilename, sContactPassword, sKeyFilePassword, fAdoptKeyFile );

                if ( sResult == null & fAdoptKeyFile )
                {
                    // The stored PIN is cleared only when the export succeeded (null result) and
                    // the key file was adopted.
                    ClearPin();
                }
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "ExternalizeKeyFile" );
                sResult = x.Message;
            }

            return sResult;
        }

        public String InternalizeKeyFile( String sPassword )
        {
            String sResult = null;

            try
            {
                sResult = OnInternalizeKeyFile( sPassword );
            }
            catch ( Exception x )
            {
                App.Singleton.Logging.Exception( x, "InternalizeKeyFile" );
                sResult = x.Message;
            }

            return sResult;
        }

        protected virtual Boolean OnChangePassword( String sOldPassword, String sNewPassword, out String sMessage )
        {
            sMessage = null;
            return false;
        }

        protected virtual ReportDocument OnCreateIniLetter()
        {
            return null;
        }

        protected virtual String OnExternalizeKeyFile( String sFilename, String sContactPassword, String sKeyFilePassword, Boolean fAdoptKeyFile )
        {
            return null;
        }

        protected virtual String OnInternalizeKeyFile( String sPassword )
        {
            return null;
        }

        #endregion

        #region Key Exchange Interface

        /// <summary>
        /// Queries is supported by the protocol - only subclass would know.
        /// </summary>
        /// <param name="nAction">What key management function is about to run</param>
        /// <returns>If supported</returns>
        public virtual Boolean SupportsKeyManagement(OnlineKeyManagementAction nAction)
        {
            return false;
        }

        public Boolean KeyManagement(OnlineScript aScript, OnlineKeyManagementAction nAction)
        {
            return OnKeyManagement(aScript, nAction);
        }

        /// <summary>
        /// Performs key management from this protocol - only subclass would know.
        /// </summary>
        /// <param name="aScript">Where to get credentials</param>
        /// <param name="nAction">What key management function is about to run</param>
        /// <returns>If ran successfully</returns>
        protected virtual Boolean OnKeyManagement(OnlineScript aScript, OnlineKeyManagementAction nAction)
        {
            return false;
        }

        #endregion

        #region TAN and PIN Authentication Dialogs

        /// <summary>
        /// Queries the server (if doable) for what TAN procedures are supported.
        /// </summary>
        /// <returns>How many entries are returned</returns>
        public virtual Int32 GetSupportedTanProcedures(System.Collections.IList vTanProcIDs, System.Collections.IList vTanProcNames)
        {
            return 0;
        }

        /// <summary>
        /// Gets display string to prompt for this contact, when used in UI.
        /// </summary>

        public virtual String PinLabel
        {
            get
            {
                switch ( SecurityMediaType )
                {
                    case OnlineContactSecurityMediaType.TanList:
                        return Txt.Get("OnlineContact_PinLabelTanList");

                    case OnlineContactSecurityMediaType.KeyFile:
                        return Txt.Get("OnlineContact_PinLabelKeyFile");

                    case OnlineContactSecurityMediaType.KeyData:
                        return Txt.Get("OnlineContact_PinLabelKeyData");

                    case OnlineContactSecurityMediaType.SmartCard:
                        return Txt.Get("OnlineContact_PinLabelSmartCard");

                    default:
                        return Txt.Get("OnlineContact_PinLabelNone");
                }
            }
        }

        /// <summary>
        /// Whether the PIN is likely to be a 0-9 number.
        /// </summary>

        public Boolean LikelyNumericPIN
        {
            get
            {
                return _GetBoolAttribute(SETTING_NUMERICPIN, false);
            }

            set
            {
                _SetBoolAttribute(SETTING_NUMERICPIN, value);
            }
        }

        public Boolean ForceAlphaPIN
        {
            get
            {
                return _GetBoolAttribute(SETTING_FORCEALPHAPIN, false);
            }

            set
            {
                _SetBoolAttribute(SETTING_FORCEALPHAPIN, value);
            }
        }

        /// <summary>
        /// Whether to force the user to enter a TAN as alphabet (wins over <see cref="LikelyNumericPIN"/>, defaut NO).
        /// </summary>

        public Boolean ForceAlphaTAN
        {
            get
            {
                return _GetBoolAttribute(SETTING_FORCEALPHATAN, false);
            }

            set
            {
                _SetBoolAttribute(SETTING_FORCEALPHATAN, value);
            }
        }

        internal virtual AuthCredential CreatePinCredential( Boolean fWithSaveOption, Int32 nMaxLength )
        {
            var acPinPrompt = new AuthCredential();

            switch ( SecurityMediaType )
            {
                case OnlineContactSecurityMediaType.TanList:
                    acPinPrompt.Caption                = ContactName;
                    acPinPrompt.Prompt                 = Txt.Get("OnlineContact_PinTextTanList");
                    acPinPrompt.SecretLabel            = Txt.Get("OnlineContact_PinLabelTanList");
                    acPinPrompt.SaveOption             = Txt.Get("OnlineContact_PinSaveQuestionTanList");
                    // TAN-list PINs may be a single character. The other media keep the
                    // credential's default minimum.
                    acPinPrompt.SecretMinLength        = 1;
                    break;

                case OnlineContactSecurityMediaType.KeyFile:
                    acPinPrompt.Caption                = ContactName;
                    acPinPrompt.Prompt                 = Txt.Get("OnlineContact_PinTextKeyFile");
                    acPinPrompt.SecretLabel            = Txt.Get("OnlineContact_PinLabelKeyFile");
                    acPinPrompt.SaveOption             = Txt.Get("OnlineContact_PinSaveQuestionKeyFile");
                    break;

                case OnlineContactSecurityMediaType.KeyData:
                    acPinPrompt.Caption                = ContactName;
                    acPinPrompt.Prompt                 = Txt.Get("OnlineContact_PinTextKeyData");
                    acPinPrompt.SecretLabel            = Txt.Get("OnlineContact_PinLabelKeyData");
                    acPinPrompt.SaveOption             = Txt.Get("OnlineContact_PinSaveQuestionKeyData");
                    break;

                case OnlineContactSecurityMediaType.SmartCard:
                    acPinPrompt.Caption                = ContactName;
                    acPinPrompt.Prompt                 = Txt.Get("OnlineContact_PinTextSmartCard");
                    acPinPrompt.SecretLabel            = Txt.Get("OnlineContact_PinLabelSmartCard");
                    acPinPrompt.SaveOption             = Txt.Get("OnlineContact_PinSaveQuestionSmartCard");
                    break;

                case OnlineContactSecurityMediaType.None:
                default:
                    acPinPrompt.Caption                = ContactName;
                    acPinPrompt.Prompt                 = Txt.Get("OnlineContact_PinTextNone");
                    acPinPrompt.SecretLabel            = Txt.Get("OnlineContact_PinLabelNone");
                    acPinPrompt.SaveOption             = Txt.Get("OnlineContact_PinSaveQuestionNone");
                    break;
            }

            acPinPrompt.SecretMaxLength      = nMaxLength;
            acPinPrompt.SaveOptionDisclaimer = Txt.Get("OnlineContact_PinSaveDisclaimerTanList");

            // A numeric on-screen keyboard is shown only for PINs known to be numeric, unless
            // ForceAlphaPIN overrides it.
            var nPinFlags = this.LikelyNumericPIN && !this.ForceAlphaPIN ? AuthCredentialFlags.ShowNumericOSK : AuthCredentialFlags.None;

            if ( fWithSaveOption )
            {
                nPinFlags |= AuthCredentialFlags.SaveSecret;
            }

            acPinPrompt.Flags = nPinFlags;

            return acPinPrompt;
        }

        /// <summary>
        /// Queries the cache, or prompts the user, for the PIN. Return <c>null</c> when canceled.
        /// </summary>

        internal virtual String GetPinForContact( OnlineScript aScript, Int32 nMaxLength )
        {
            if ( aScript == null )
            {
                aScript = m_aScript;
            }

            // Is the cache viable?

            if ( m_sPinCache != null )
            {
                // If not expired, reuse cached PIN.

                if ( Environment.TickCount - m_nPinAge < PINCACHETIMEOUT )
                {
                    // Refresh the session cache age.
                    m_nPinAge = Environment.TickCount;
                    // Returning the cached PIN does not consult storage, so a PIN cleared
                    // elsewhere stays in use until the cache expires or ClearPin or DisputePin
                    // runs.
                    return m_sPinCache;
                }

                // Otherwise forget the cached PIN.
                m_sPinCache         = null;
                m_fStoreApprovedPin = false;
            }

            // Is there a PIN stored already?
            m_sPinCache = GetStoredPin();

            if ( !String.IsNullOrEmpty( m_sPinCache ) )
            {
                m_nPinAge = Environment.TickCount;
                return m_sPinCache;
            }

            // From here on, we know we need to ask the user.

            var acPinPrompt = CreatePinCredential( Model.HasPassword, nMaxLength );

            var fOkay = aScript.GetCredential( acPinPrompt, this );

            if ( !fOkay )
            {
                return null;
            }

            // Enter and internalize any username changes.
            if ( acPinPrompt.Flags.HasFlag( AuthCredentialFlags.UsernamePrompt ) )
            {
                // Username prompts are optional. UserID changes only when the credential dialog
                // actually asked for it. A new UserID also changes the bank:user pair that
                // IsApproved compares against.
                UserID = acPinPrompt.UserNameValue;
            }
            m_nPinAge           = Environment.TickCount;
            m_sPinCache         = acPinPrompt.SecretValue;
            // The save choice is only remembered here. The PIN is written to storage later, in
            // ApprovePin, once the bank has accepted it, so a mistyped PIN is never persisted.
            m_fStoreApprovedPin = acPinPrompt.SaveSecretValue;

            return m_sPinCache;
        }

        /// <summary>
        /// Returns the PIN stored in the data model if there is one or null if not.
        /// </summary>

        public String GetStoredPin()
        {
            String sPin = OnGetStoredPin();

            // Update every time we retrieve the PIN from storage.

            if ( !String.IsNullOrEmpty( sPin ) )
            {
                m_sPinCache = sPin;
                m_nPinAge   = Environment.TickCount;
            }

            return sPin;
        }

        public virtual Boolean HaveCredentials
        {
            get
            {
                // OnGetStoredPin normally trims an empty PIN to null, so an empty stored value
                // does not count as credentials.
                return ( GetStoredPin() != null );
            }
        }

        /// <summary>
        /// Stores new credentials for this contact. A PIN that trims to {null}
        /// clears the stored credentials instead.
        /// </summary>

        public void StorePin( String sPin )
        {
            m_sPinCache = S.Trim( sPin );

            // A PIN that trims to null goes through ClearPin. That also erases the stored copy and
            // resets LikelyNumericPIN.
            if ( m_sPinCache == null )
            {
                ClearPin();
                return;
            }

            m_nPinAge = Environment.TickCount;

            OnStorePin( m_sPinCache );
        }

        /// <summary>
        /// Clears the stored pin in memory and in the data model.
        /// </summary>

        public void ClearPin()
        {
            m_sPinCache            = null;
            m_fStoreApprovedPin    = false;
            // Forgetting the PIN also forgets the numeric hint, because the next PIN may not be
            // numeric.
            LikelyNumericPIN       = false;

            OnClearPin();
        }

        /// <summary>
        /// Checks whether the given string is the same as the string in the
        /// cache. This test is always performed without respect to the current
        /// cache age.
        ///
        /// You can get the string to be compared using
        /// <code>GetPinForContact</code> or <code>GetStoredPin</code>.
        /// </summary>

        public virtual Boolean ConfirmPinCache( String sPin )
        {
            // This is a plain string comparison with the cache, regardless of its age. A null
            // argument matches when the cache is also null.
            return ( sPin == m_sPinCache );
        }

        /// <summary>
        /// This method should be called when the bank has confirmed the stored PIN.
        /// </summary>

        internal virtual void ApprovePin()
        {
            // Establish a fresh lease on the current pin.

            m_nPinAge = Environment.TickCount;

            // Store the PIN if so desired.

            if ( !String.IsNullOrEmpty( m_sPinCache ) )
            {
                // StorePin trims the PIN and may replace m_sPinCache with the trimmed value. The
                // digit test below therefore sees the stored form.
                if ( m_fStoreApprovedPin )
                {
                    StorePin( m_sPinCache );
                    m_fStoreApprovedPin = false;
                }

                // Investigate if it's a numeric PIN.

                Boolean fLikelyNumericPin = true;

                // Only ASCII '0' to '9' count as digits. For example, "123456" gives true and
                // "12a456" gives false. An empty cache never reaches this loop.
                for ( Int32 ii = 0; ii < m_sPinCache.Length; ii++ )
                {
                    if ( ( m_sPinCache[ii] < '0' ) || ( m_sPinCache[ii] > '9' ) )
                    {
                        fLikelyNumericPin = false;
                        break;
                    }
                }

                // This drives the numeric on-screen keyboard in CreatePinCredential for later
                // prompts, unless ForceAlphaPIN is set.
                LikelyNumericPIN = fLikelyNumericPin;

                // Check the box for successful approval.
                IsApproved = true;
            }
        }

        /// <summary>
        /// This method should be called when the bank has disputed the stored PIN.
        /// </summary>

        internal virtual void DisputePin()
        {
            // Only the in-memory copy is dropped. Any PIN in the data model stays, so the next
            // GetPinForContact reads it again through GetStoredPin.
            m_sPinCache         = null;
            m_fStoreApprovedPin = false;
        }

        #region Subclass Methods

        /// <summary>
        /// Reads the customer's internalized password credential. The default
        /// implementation stores PINs encrypted in the persistent data model.
        /// </summary>

        protected internal virtual String OnGetStoredPin()
        {
            // Read from special table and possibly migrate.

            String sPin = GetAttribute( "_PIN" );

            // Plaintext PINs may still sit under "_PIN" or the older "Pin" attribute. Either one
            // is migrated below.
            if ( String.IsNullOrEmpty( sPin ) )
            {
                // Read legacy attribute (from some early version).
                sPin = GetAttribute( "Pin" );
            }

            if ( !String.IsNullOrEmpty( sPin ) )
            {
                // Convert stored PIN to new format.
                String sPinCrypt = Model.Encrypt( sPin );
                // The PIN is encrypted into "PinCrypt" before the plaintext attributes are erased,
                // so the credential is never absent from the model between the two steps.
                SetAttribute(   "PinCrypt", sPinCrypt );
                SetAttribute(   "_PIN",     null );
                SetAttribute(   "_PINState",null     ); // deprecated
                SetAttribute(   "Pin",      null );
                SetAttribute(   "PinState", null     ); // deprecated
            }
            else
            {
                // Read existing stored crypted PIN.
                String sPinCrypt = GetAttribute( "PinCrypt" );

                if ( !String.IsNullOrEmpty( sPinCrypt ) )
                {
                    // Decrypt runs only when "PinCrypt" is non-empty. With no stored PIN at all,
                    // sPin stays null or empty.
                    sPin = Model.Decrypt( sPinCrypt );
                }
            }

            // Both the migration path and the decrypt path return the trimmed PIN, matching what
            // StorePin writes.
            return S.Trim( sPin );
        }

        /// <summary>
        /// This method should be called to store the PIN if externally stored.
        /// </summary>

        protected internal virtual void OnStorePin( String sPin )
        {
            // Storage always goes through Model.Encrypt. Only "PinCrypt" is written; the legacy
            // attributes are not touched here.
            String sPinCrypt = Model.Encrypt( sPin );
            SetAttribute( "PinCrypt", sPinCrypt );
        }

        /// <summary>
        /// This method should be called to clear the PIN if externally stored.
        /// </summary>

        protected internal virtual void OnClearPin()
        {
            // Every attribute the PIN has ever been kept under is cleared, including the legacy
            // plaintext ones, so OnGetStoredPin cannot resurrect an old value.
            SetAttribute( "_PIN",     null );
            SetAttribute( "_PINState",null     ); // deprecated
            SetAttribute( "Pin",      null );
            SetAttribute( "PinState", null     ); // deprecated
            SetAttribute( "PinCrypt", null );
        }

        #endregion Subclass Methods

        #region Dialog Emitters

        /// <summary>
        /// Prompts for a TAN and, if there's an existing order, remembers the TAN with it.
        /// </summary>

        internal Boolean GetTan( OutboxOrder aOrder, AuthCredential aCredential )
        {
            if ( ForceAlphaTAN )
            {
                // ForceAlphaTAN removes the numeric keyboard even if the caller requested it.
                aCredential.Flags &= ~AuthCredentialFlags.ShowNumericOSK;
            }

            if ( !m_aScript.GetCredential( aCredential, this ) )
            {
                return false;
            }

            var sTan = aCredential.SecretValue;

            // Remember what the TAN was, if there's an order.

            if ( aOrder != null && sTan != null )
            {
                // The TAN is recorded on the order inside the script's model update, and only when
                // both an order and a TAN exist.
                m_aScript.UpdateModel( ( aModel ) =>
                {
                    aOrder.UsedTAN = sTan;
                } );
            }

            return true;
        }

        #endregion Dialog Emitters

        #endregion TAN Authentication Dialogs
    }

    #endregion
}
