using Galvira.Crypto;
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
namespace Galvira.FinTS {
    /// <summary>
    /// <para>
    /// Represents a remote FinTS server and its associated local identities and access methods.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// The FinTS <c>Contact</c> is the principal gateway to access resources on remote FinTS servers
    /// via the FinTS protocol. It defines a profile of the remote server settings
    /// and identifies the credentials that are being used to access the resources on the remote FinTS servers as well
    /// as any helper objects that are required to support this access.
    /// Depending on the server configuration and associated rights of the <c>Contact</c> credentials,
    /// accessing the resources provided by the remote FinTS server may involve an asynchronous
    /// background-retrieval or invocation process. As a result, <c>Contact</c>
    /// objects are both persistent and automatically synchronized by this library.
    /// </para>
    /// <para>
    /// <b>Server Credentials (Narrow-Sense Profile).</b>
    /// The FinTS protocol distinguishes between the server credentials (i.e. the definition of the remote FinTS server)
    /// and the client credentials (i.e. the identities of local client users who want to access the remote FinTS server). The <c>Contact</c> object
    /// therefore defines two kinds of credentials, which it refers to as the <i>narrow-sense profile</i> and <i>wide-sense profile</i>,
    /// respectively. The narrow sense profile describes the remote FinTS server and connection parameters to
    /// access the FinTS service provided by the remote FinTS server by means of a network connection.
    /// The wide-sense profile describes information that has been obtained from the remote server, such as
    /// the FinTS protocol version, supported messages, languages, service descriptions, user accounts, and
    /// credit institute codes.
    /// </para>
    /// <para>
    /// <b>Client Credentials.</b> The FinTS protocol distinguishes between a client <i>Customer</i> and <i>User.</i>
    /// While these roles are often fulfilled by the same person or automated process acting in the name of a person
    /// or another legal entity, there are situations in which they are taken by separate parties. To access the remote FinTS server, the client
    /// therefore defines <i>UserID</i> (a.k.a. <i>Username,</i> <i>Till Number,</i> or <i>Account Name</i>) and <i>CustomerID</i>
    /// (a.k.a. <i>Account Number)</i> credentials that authenticate the client with the remote FinTS server.
    /// </para>
    /// <para>
    /// Furthermore, the FinTS protocol distinguishes between the <i>Pin/TAN</i> and <i>RDH</i> client authentication methods.
    /// The FinTS <c>Contact</c> manages either of these client authentication methods, depending on its <c>SecurityProcCode</c> configuration.
    /// While Pin/Tan authentication uses a simple password to verify user identity, RDH authentication uses asymmetric public/private keys.
    /// To improve data security, the RDH client keys are typically stored off-host in smart card microcontroller modules.
    /// In addition, when RDH client keys are stored on-host, they are intended to be encrypted by a symmetric mechanism.
    /// However, even in this case, off-host microcontroller storage is recommended whenever possible.
    /// </para>
    /// <para>
    /// <b>Security Media</b>. In order to support off-host RDH client keys, the FinTS <c>Contact</c> can therefore also
    /// associate a <see cref="IFinSecurityMedia">Galvira.FinTS.IFinSecurityMedia</see> object to store client
    /// security variables, which may or may not be off-host. Based on the type of this security medium, it may also be necessary to identify
    /// the particular media-id of the security medium instance so that the correct session key may be selected for any given
    /// request. Furthermore, since security media may be password-protected, authentication of the client passphrase may be required.
    /// </para>
    /// <para>
    /// <b>Public User Key.</b>
    /// Administrative provisioning of RDH clients at the remote server additionally requires the client public keys
    /// to be provided to the remote server via either a separate communication medium, or the public key can
    /// also be transferred via the FinTS protocol itself from the client to the remote FinTS server. The FinTS <c>Contact</c>
    /// provides a fingerprint identification to characterize and identify a public RSA user key.
    /// </para>
    /// <para>
    /// <b>Contact Data Persistence.</b> Many member values of this class represent specific elements of either the
    /// <i>narrow-sense profile</i> or the <i>wide-sense profile</i> of the remote FinTS server and as such do not need to be persisted.
    /// However, instead of repeatedly requesting this information from the remote server, this class automatically persists such data to
    /// simplify communication with the remote server and to avoid repeated server enquiries.
    /// </para>
    /// </remarks>
    public sealed class FinContact : FinPersist {

        public const int DEFAULTFINTSVERSION = 300;

        public const long MAXSIGNATUREID = 9999999999999999L;

        /// <summary>
        /// Construct FinContact.
        /// </summary>
        public FinContact() {
            // A new GUID per contact keys the global customer-system ID store.
            m_tContactGuid = CryUtil.GenerateGuid();

            m_sCountryCode = "280";
            m_nFinTSVersion = DEFAULTFINTSVERSION;
        }

        /// <summary>
        /// Construct FinContact with *PIN/TAN* security procedure.
        /// </summary>
        /// <param name="sCommAddress">Server communication address.</param>
        /// <param name="sBankCode">Credit institute code.</param>
        /// <param name="sUserID">User ID.</param>
        public FinContact(string sCommAddress, string sBankCode, string sUserID)
            : this() {

            if (sCommAddress == null || sBankCode == null || sUserID == null) throw new ArgumentNullException();
            // The bank code and user ID must each be 1..30 characters, the same limits the
            // property setters enforce.
            if (sCommAddress == "" || sBankCode == "" || sBankCode.Length > 30 || sUserID == "" || sUserID.Length > 30) throw new ArgumentException();

            m_sBankCode = sBankCode;
            m_sUserID = sUserID;

            // Fields are assigned before SetCommService, whose reset clears cached server data but
            // keeps the bank code and user ID.
            SetCommService(FinCommService.Https, sCommAddress);
            // New PIN/TAN contacts start with the base64 filter, which CreateFilter maps to
            // FinFilterBase64.
            SetFilterFunction("MIM");
        }

#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// Construct FinContact with *PIN/TAN* security procedure.
        /// </summary>
        /// <param name="sCommAddress">Server communication address.</param>
        /// <param name="nFinTSVersion">FinTS protocol version number.</param>
        /// <param name="sTanProcedure">TAN procedure identification.</param>
        /// <param name="sBankCode">Credit institute code.</param>
        /// <param name="sUserID">User ID.</param>
        [Obsolete]
        public FinContact(string sCommAddress, int nFinTSVersion, string sTanProcedure, string sBankCode, string sUserID)
            : this(sCommAddress, sBankCode, sUserID) {

            // This repeats the range check of the FinTSVersion setter, because the field is
            // assigned directly here.
            if (nFinTSVersion < 0 || nFinTSVersion > 999) throw new ArgumentOutOfRangeException();

            m_nFinTSVersion = nFinTSVersion;
            m_sTanProcedure = sTanProcedure;
        }
#pragma warning restore CS0618

        /// <summary>
        /// Construct FinContact for RSA security procedure.
        /// </summary>
        /// <param name="aSecurityMedia">FinTS security medium object; if unspecified/*null*/, a *void* security medium.</param>
        public FinContact(IFinSecurityMedia aSecurityMedia) {
            // A null medium is replaced by a void medium bound to this contact, so SecurityMedia
            // is never null for this constructor.
            if (aSecurityMedia == null) aSecurityMedia = new FinSecurityMediaVoid(this);

            // This constructor does not chain to the default one. The country code and FinTS
            // version stay unset, and their getters return 280 and 300.
            m_tContactGuid = CryUtil.GenerateGuid();

            Type tMediaType = aSecurityMedia.GetType();

            m_aSecurityMedia = aSecurityMedia;
            m_nSecurityMediaType = aSecurityMedia.SecurityMediaType;
            m_sSecurityMediaID = aSecurityMedia.SecurityMediaID;
            m_sSecurityMediaClassName = tMediaType.FullName;

            FinSecurityProfile[] vProfiles = aSecurityMedia.SecurityProfiles;
            // The procedure is adopted only when the medium offers exactly one profile. With
            // several, SecurityProcCode stays unset and reads as PIN.
            if (vProfiles.Length == 1) {
                m_sSecurityProcCode = vProfiles[0].SecurityProcCode;
                m_nSecurityProcVersion = vProfiles[0].SecurityProcVersion;
                m_nCustSysStat = 1;
            }
        }

        //#############################################################################

        /// <summary>
        /// Unique GUID that identifies this <c>Contact</c>.
        /// </summary>
        public Guid ContactGuid {
            get { return m_tContactGuid; }
        }

        /// <summary>
        /// Name for this <c>Contact</c>.
        /// </summary>
        public string ContactName {
            get { return m_sContactName ?? g_sDefaultContactName; }
            set {
                // The name is trimmed. Whitespace-only input is rejected, while null restores the
                // default name from the getter.
                string s = value?.Trim();
                if (s != null && s.Length == 0) throw new ArgumentException("ContactName");
                if (m_sContactName != s) {
                    m_sContactName = s;
                    Update();
                }
            }
        }

        /// <summary>
        /// Country code for the international bank code (BankCode).
        /// </summary>
        /// <remarks>
        /// The country code is the ISO 3166-1 numeric country identification.
        /// In particular, Germany is identified as 280.
        /// </remarks>
        public string CountryCode {
            get { return m_sCountryCode ?? "280"; }
            set {
                if (value != null) {
                    // Exactly three ASCII digits are required, for example 280. Null is accepted
                    // and reads back as 280.
                    if (value.Length != 3 || value[0] < '0' || value[0] > '9'
                        || value[1] < '0' || value[1] > '9' || value[2] < '0'
                        || value[2] > '9') {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                if (value != m_sCountryCode) {
                    m_sCountryCode = value;
                    // The country code, bank code, user ID, FinTS version and
                    // strong-authentication mode identify the server account. Changing any of them
                    // discards the customer-system ID, the parameter data and the cached PIN.
                    _ResetContact();
                }
            }
        }

        /// <summary>
        /// International bank code (BankCode)
        /// at the remote FinTS server.
        /// </summary>
        public string BankCode {
            get { return m_sBankCode; }
            set {
                // BankCode is of length [1..30]
                if (value != null) {
                    if (value.Length == 0 || value.Length > 30) {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                if (value != m_sBankCode) {
                    m_sBankCode = value;
                    _ResetContact();
                }
            }
        }

        internal bool IsSparkasse {
            get { return m_sBankCode != null && m_sBankCode.Length == 8 && FinUtil.IsDigits(m_sBankCode) && m_sBankCode[3] == '5' && m_sBankCode != "60050101"; }
        }

        internal bool IsCommerzbank {
            get { return m_sBankCode != null && m_sBankCode.Length == 8 && FinUtil.IsDigits(m_sBankCode) && (m_sBankCode[3] == '8' || m_sBankCode[3] == '4'); }
        }

        /// <summary>
        /// UserID (*Alias, Username*)
        /// at the remote FinTS server.
        /// </summary>
        /// <remarks>
        /// Often, the *User ID/Alias* corresponds to the *Customer ID.*
        /// Note that the *UserID* may be modified by the user, while the *CustomerID*
        /// is typically a static number that is known by the bank.
        /// </remarks>
        public string UserID {
            get { return m_sUserID; }
            set {
                // UserID is 1..30 char length of alphanumeric characters
                if (value != null) {
                    if (value.Length == 0 || value.Length > 30) {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                if (value != m_sUserID) {
                    m_sUserID = value;
                    _ResetContact();
                }
            }
        }

        /// <summary>
        /// Default customer-id within <c>UserID</c> credential set.
        /// </summary>
        /// <remarks>
        /// Optionally, FinTS supports support sub-accounting within a user-id facility.
        /// The customer-id (*Kunden ID, Kunden Kennung*) identifies a sub-portion
        /// of a begin-dialog request within a given user-id.
        /// By default, the customer-id is the same as the user-id.
        /// </remarks>
        public string DefaultCustID {
            get { return m_sDefaultCustID; }
            set {
                // DefaultCustID is 1..30 char length of alphanumeric characters
                if (value != null) {
                    if (value.Length == 0 || value.Length > 30) {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                if (value != m_sDefaultCustID) {
                    m_sDefaultCustID = value;
                    // The default customer ID does not identify the server account, so only
                    // persistence is triggered, without a reset.
                    Update();
                }
            }
        }

        /// <summary>
        /// Sets the user-id and default customer-id without validation and without resetting the contact.
        /// </summary>
        /// <param name="sUserID">User ID.</param>
        /// <param name="sDefaultCustID">Default customer ID.</param>
        public void InternalSetUserID(string sUserID, string sDefaultCustID = null) {
            // Validation and the reset are deliberately bypassed, so the parameter data and
            // customer-system ID survive the change.
            m_sUserID = sUserID;
            m_sDefaultCustID = sDefaultCustID;

            Update();
        }

        /// <summary>
        /// FinTS protocol version to use on this <c>Contact</c>.
        /// </summary>
        /// <remarks>
        /// Note that a FinTS <c>Contact</c> is statically bound to a FinTS
        /// protocol version. In order to use multiple FinTS protocol versions on the
        /// same remote server, two or more separate <c>Contact</c> objects must be
        /// created - one for each FinTS protocol version to be used.
        /// </remarks>
        public int FinTSVersion {
            // Zero means not set, so the getter falls back to 300 while HaveFinTSVersion stays
            // false.
            get { return (m_nFinTSVersion != 0) ? m_nFinTSVersion : FinContact.DEFAULTFINTSVERSION; }
            set {
                if (value < 0 || value > 999) throw new ArgumentOutOfRangeException();

                if (value != m_nFinTSVersion) {
                    m_nFinTSVersion = value;
                    _ResetContact();
                }
            }
        }

        /// <summary>
        /// Whether <c>FinTSVersion</c> has been defined.
        /// </summary>
        public bool HaveFinTSVersion {
            get { return m_nFinTSVersion != 0; }
        }

        /// <summary>
        /// Whether a strong customer authentication procedure should be used, as required for LANRAVO2.
        /// </summary>
        public FinContactSCA StrongCustomerAuthentication {
            get { return m_nSCA; }
            set {
                if (value != m_nSCA) {
                    m_nSCA = value;
                    _ResetContact();
                }
            }
        }

        public bool RequestSCA {
            get {
                bool fRequestSCA = false;

                string[] vsLANRAVO2 = new string[] { "50010517", "50025000" };

                // Strong authentication is only ever requested for PIN/TAN contacts. RSA contacts
                // always get false.
                if (IsPinTan) {
                    switch (m_nSCA) {
                    case FinContactSCA.RequestSCA:
                        fRequestSCA = true;
                        break;
                    case FinContactSCA.NoSCA:
                        fRequestSCA = false;
                        break;
                    default:
                        // In the default mode, strong authentication is requested for every bank
                        // code except those listed above.
                        fRequestSCA = (Array.IndexOf(vsLANRAVO2, m_sBankCode) < 0);
                        break;
                    }
                }

                return fRequestSCA;
            }
        }

        /// <summary>
        /// <para>
        /// Whether secure PIN entry on the card reader device is enabled.
        /// </para>
        /// <para>
        /// This value is only considered when using the *FinSecurityMediaMCS* media.
        /// use *false* to disable secure PIN entry and force host PIN entry,
        /// even when secure PIN entry is otherwise supported by the card/terminal.
        /// </para>
        /// </summary>
        public bool EnableSecurePinEntry {
            get {
                bool fEnableSecurePinEntry = true;
                string sEnableSecurePinEntry = _GetElement("EnableSecurePinEntry");
                if (sEnableSecurePinEntry != null) fEnableSecurePinEntry = XmlConvert.ToBoolean(sEnableSecurePinEntry);
                return fEnableSecurePinEntry;
            }
            set {
                _SetElement("EnableSecurePinEntry", XmlConvert.ToString(value));
                Update();
            }
        }
        //#############################################################################

        /// <summary>
        /// <see cref="IFinSecurityMedia"/> instance used to store secret client security variables.
        /// </summary>
        /// <remarks>
        /// For *PIN/TAN* security, the generic object *FinSecurityMediaVoid* may be returned if no specific
        /// *Contact* security medium has been configured.
        /// For *RSA/RDH* security, a specific security medium must usually be provided. However, to keep interoperability with
        /// the *PIN/TAN.* mechanism, a dummy module that performs no operations and contains no RSA key data of any kind
        /// may be returned instead of *null.*
        /// This method normally returns the same instance for repeated invocations on the same *FinContact* clas instance.
        /// In case of security media *authentication* failures, the media is reset upon the next invocation and a fresh,
        /// different instance is returned.
        /// </remarks>
        public IFinSecurityMedia SecurityMedia {
            get {
                // The medium is created lazily from the stored type and class name. Type None, or
                // an unknown key-file class name, leaves it null.
                if (m_aSecurityMedia == null) {
                    switch (m_nSecurityMediaType) {
                    case FinSecurityMediaType.Void:
                        m_aSecurityMedia = new FinSecurityMediaVoid(this);
                        break;
                    case FinSecurityMediaType.KeyFile:
                        m_aSecurityMedia = _CreateKeyFileSecurityMediaClass(m_sSecurityMediaClassName);
                        break;
                    case FinSecurityMediaType.SmartCard:
                        m_aSecurityMedia = _CreateSmartCardSecurityMediaClass(m_sSecurityMediaClassName);
                        break;
                    }
                }

                return m_aSecurityMedia;
            }
        }

        /// <summary>
        /// Indicates the intended security media type to be used by *SecurityMedia* for storage of secret security variables.
        /// </summary>
        public FinSecurityMediaType SecurityMediaType {
            get { return m_nSecurityMediaType; }
        }

        /// <summary>
        /// Identifies the smart card on which the secret security variables are stored.
        /// 
        /// This value is usually obtained from *IFinSecurityMedia.SecurityMediaID.*
        /// </summary>
        /// <remarks>
        /// Changing this value invalidates the *SecurityMedia* module, which is then created again
        /// the next time the *SecurityMedia* method is invoked. This allows for
        /// the identification of multiple smart cards that each bear identical RSA keys, while
        /// using the same security contact.
        /// </remarks>
        public string SecurityMediaID {
            get { return m_sSecurityMediaID; }
            set {
                if (value != m_sSecurityMediaID) {
                    m_sSecurityMediaID = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Identifies the intended security media module to be used by *SecurityMedia*
        /// for storage of secret security variables.
        /// </summary>
        public string SecurityMediaClassName {
            get { return m_sSecurityMediaClassName; }
        }

        /// <summary>
        /// Initializes and/or changes the security medium configuration.
        /// </summary>
        /// <param name="nSecurityMediaType">Specifies the type of security medium to be created.</param>
        /// <param name="sSecurityMediaClassName">Fully-qualified name of the class to be instantiated.</param>
        public void SetSecurityMedia(FinSecurityMediaType nSecurityMediaType, string sSecurityMediaClassName) {
            // The current instance is dropped without releasing it, and the next SecurityMedia
            // access builds a new one from the new settings.
            m_aSecurityMedia = null;
            m_nSecurityMediaType = nSecurityMediaType;
            m_sSecurityMediaClassName = sSecurityMediaClassName;

            Update();
        }

        /// <summary>
        /// <para>
        /// Ensures that the configured security medium, on which RSA key material is maintained, is ready for use.
        /// The RSA security medium must not be authenticated in any way.
        /// </para>
        /// </summary>
        /// <returns><see cref="FinAuthenticateResult.Success"/> or appropriate error code.</returns>
        /// <remarks>
        /// *SelectSecurityMedium* performs the following actions:
        /// 
        /// 1. Ensure that the security medium corresponds to *SecurityMediumID.*
        /// If the *SecurityMediumID* property is *null,* then any available medium will be accepted; otherwise,
        /// its property must correlate with the property provided by *IFinSecurityMedium.SecurityMediumID.*
        /// If *SecurityMediumID* refers to any external media, and the security medium can
        /// automatically detect the same media to be no longer present, then
        /// the user is typically prompted to insert the media and
        /// *FinAuthenticateResult.CardReset* is returned.
        /// 
        /// 2. If the security medium has already been selected, no further actions are taken and *FinAuthenticateResult.Success*
        /// is returned.
        /// 
        /// 3. Select the security medium.
        /// 
        /// Note that an authentication method may also invoke *SelectSecurityMedium* if not already selected.
        /// </remarks>
        public FinAuthenticateResult SelectSecurityMedia() {
            var nResult = FinAuthenticateResult.Success;

            if (m_nSecurityMediaType != FinSecurityMediaType.None) {
                IFinSecurityMedia aSecurityMedia = SecurityMedia;
                if (aSecurityMedia.State == FinSecurityMediaState.None || aSecurityMedia.State == FinSecurityMediaState.Error) {
                    nResult = aSecurityMedia.Select(m_sSecurityMediaID);
                }
            }

            return nResult;
        }

        /// <summary>
        /// <para>
        /// Ensures that the configured security medium, on which RSA key material is maintained, is ready for use.
        /// The RSA security medium must not be authenticated in any way.
        /// </para>
        /// </summary>
        /// <param name="sSecurityMediaID">Security medium ID to be selected.</param>
        /// <returns><see cref="FinAuthenticateResult.Success"/> or appropriate error code.</returns>
        /// <remarks>
        /// *SelectSecurityMedium* performs the following actions:
        /// 
        /// 1. Ensure that the security medium corresponds to *SecurityMediumID.*
        /// If the *SecurityMediumID* property is *null,* then any available medium will be accepted; otherwise,
        /// its property must correlate with the property provided by *IFinSecurityMedium.SecurityMediumID.*
        /// If *SecurityMediumID* refers to any external media, and the security medium can
        /// automatically detect the same media to be no longer present, then
        /// the user is typically prompted to insert the media and
        /// *FinAuthenticateResult.CardReset* is returned.
        /// 
        /// 2. If the security medium has already been selected, no further actions are taken and *FinAuthenticateResult.Success*
        /// is returned.
        /// 
        /// 3. Select the security medium.
        /// 
        /// Note that an authentication method may also invoke *SelectSecurityMedium* if not already selected.
        /// </remarks>
        public FinAuthenticateResult SelectSecurityMedia(string sSecurityMediaID) {
            if (sSecurityMediaID == null) throw new ArgumentNullException();
            if (sSecurityMediaID == "") throw new ArgumentException();

            // This check comes after the argument checks, so a missing ID is reported as an
            // argument error even when no medium type is set.
            if (m_nSecurityMediaType == FinSecurityMediaType.None) throw new InvalidOperationException();

            FinAuthenticateResult nResult = FinAuthenticateResult.Success;

            IFinSecurityMedia aSecurityMedia = SecurityMedia;
            // Only a medium in state None or Error is selected again. A selected or authenticated
            // medium is left as it is.
            if (aSecurityMedia.State == FinSecurityMediaState.None || aSecurityMedia.State == FinSecurityMediaState.Error) {
                nResult = aSecurityMedia.Select(sSecurityMediaID);
            }

            return nResult;
        }

        /// <summary>
        /// <para>
        /// Authenticates the user's identity and obtain access to security variables.
        /// </para>
        /// </summary>
        /// <param name="sPassphrase">Favoured passphrase by which to authenticate the user.</param>
        /// <returns><see cref="FinAuthenticateResult.Success"/>,
        /// <see cref="FinAuthenticateResult.Failed"/>, <see cref="FinAuthenticateResult.BlockedByHost"/>, <see cref="FinAuthenticateResult.BlockedByMedia"/>,
        /// <see cref="FinAuthenticateResult.WrongCredentialsMayDestroySecurityMedium"/>, <see cref="FinAuthenticateResult.StorageMediumError"/>.</returns>
        /// <remarks>
        /// If the security medium has not previously been selected, select the security medium.
        /// If no security medium type has been configured, the operation succeeds without any action.
        /// </remarks>
        public FinAuthenticateResult Authenticate(string sPassphrase) {
            if (sPassphrase == null) throw new ArgumentNullException();

            // With no medium type there is nothing to unlock, so success is returned without using
            // the passphrase.
            if (m_nSecurityMediaType == FinSecurityMediaType.None) return FinAuthenticateResult.Success;

            var nResult = FinAuthenticateResult.Success;

            IFinSecurityMedia aSecurityMedia = SecurityMedia;
            if (aSecurityMedia == null) nResult = FinAuthenticateResult.NoSecurityMedia;
            else {
                if (aSecurityMedia.State == FinSecurityMediaState.None || aSecurityMedia.State == FinSecurityMediaState.Error) {
                    nResult = aSecurityMedia.Select(m_sSecurityMediaID);
                    // Authentication is not attempted on a medium whose selection failed, and the
                    // selection result is returned instead.
                    if (nResult != FinAuthenticateResult.Success) return nResult;
                }

                if (aSecurityMedia.State == FinSecurityMediaState.Selected) {
                    // The user name passed to the medium comes from the generic UserName element,
                    // not from UserID.
                    string sUserID = _GetElement("UserName");
                    nResult = aSecurityMedia.Authenticate(sUserID, sPassphrase);
                    if (nResult != FinAuthenticateResult.Success) return nResult;
                }

                // For RSA contacts, the public key data is captured once, after the first
                // successful authentication, and kept afterwards.
                if (IsRSA && m_vbPublicUserKeyFingerprint == null) {
                    UpdatePublicUserKey(aSecurityMedia);
                }
            }

            return nResult;
        }

        /// <summary>
        /// Ensure that secure PIN entry can be configured for authentication, e.g. that a security medium is configured and is ready for secure PIN entry.
        /// </summary>
        /// <returns>*true* if secure PIN entry is supported; otherwise, *false.*</returns>
        public bool CanAuthenticateSecure() {
            // A false setting in the element disables secure entry even when the card reader
            // supports it.
            if (!EnableSecurePinEntry) return false;
            if (m_nSecurityMediaType != FinSecurityMediaType.SmartCard) return false;

            IFinSecurityMedia aSecurityMedia = SecurityMedia;
            if (aSecurityMedia == null) return false;

            return aSecurityMedia.CanAuthenticateSecure();
        }

        public FinAuthenticateResult AuthenticateSecure() {
            var nResult = FinAuthenticateResult.Success;

            if (!EnableSecurePinEntry) return FinAuthenticateResult.AuthenticateSecureNotSupported;
            // Without a medium type, secure authentication succeeds with no action, as
            // Authenticate does.
            if (m_nSecurityMediaType == FinSecurityMediaType.None) return FinAuthenticateResult.Success;
            if (m_nSecurityMediaType != FinSecurityMediaType.SmartCard) return FinAuthenticateResult.AuthenticateSecureNotSupported;

            IFinSecurityMedia aSecurityMedia = SecurityMedia;
            if (aSecurityMedia == null) return FinAuthenticateResult.NoSecurityMedia;

            if (aSecurityMedia.State == FinSecurityMediaState.None || aSecurityMedia.State == FinSecurityMediaState.Error) {
                nResult = aSecurityMedia.Select(m_sSecurityMediaID);
                if (nResult != FinAuthenticateResult.Success) return nResult;
            }

            if (aSecurityMedia.State == FinSecurityMediaState.Selected) {
                nResult = aSecurityMedia.AuthenticateSecure();
            }

            // The public key is captured only after a successful authentication, because
            // UpdatePublicUserKey requires the Authenticated state.
            if (nResult == FinAuthenticateResult.Success && IsRSA && m_vbPublicUserKeyFingerprint == null) {
                UpdatePublicUserKey(aSecurityMedia);
            }

            return nResult;
        }

        /// <summary>
        /// <para>
        /// Exports the RSA keys of this <c>Contact</c> to a new key file.
        /// </para>
        /// </summary>
        /// <param name="sFilename">Filename of the key file to create or truncate.</param>
        /// <param name="sContactPassword">Password to identify this <c>Contact</c>.</param>
        /// <param name="sKeyFilePassword">Passphrase to protect key file with.</param>
        /// <param name="fAdoptKeyFile">
        /// <para>
        /// *false* (recommended): continue using the original security medium: the key file is a disk copy only.
        /// </para>
        /// <para>
        /// *true:* Adopt key file: erase the keys from the original security medium and use the created file as security medium from henceforth.
        /// </para>
        /// </param>
        /// <returns><see cref="FinAuthenticateResult.Success"/>,
        /// <see cref="FinAuthenticateResult.Failed"/>, <see cref="FinAuthenticateResult.BlockedByHost"/>, <see cref="FinAuthenticateResult.BlockedByMedia"/>,
        /// <see cref="FinAuthenticateResult.WrongCredentialsMayDestroySecurityMedium"/>, <see cref="FinAuthenticateResult.StorageMediumError"/>.</returns>
        public FinAuthenticateResult ExportKeys(string sFilename, string sContactPassword, string sKeyFilePassword, bool fAdoptKeyFile) {
            if (sFilename == null || sContactPassword == null || sKeyFilePassword == null) throw new ArgumentNullException();
            if (sFilename == "") throw new ArgumentException();

            // Export is allowed only from a void or key-file medium, and only for RDH or RAH
            // contacts.
            if (m_nSecurityMediaType != FinSecurityMediaType.Void && m_nSecurityMediaType != FinSecurityMediaType.KeyFile) throw new InvalidOperationException();
            if (!IsRSA) throw new InvalidOperationException();

            IFinSecurityMedia aSecurityMedia = null;
            FinSecurityMediaRDH2 aKeyFileMedia = null;
            try {
                aSecurityMedia = SecurityMedia;
                if (aSecurityMedia == null) {
                    return FinAuthenticateResult.NoSecurityMedia;
                }

                // Authenticating first ensures that ObtainKey below can read the keys.
                FinAuthenticateResult nResult = Authenticate(sContactPassword);
                if (nResult != FinAuthenticateResult.Success) return nResult;

                aKeyFileMedia = new FinSecurityMediaRDH2(SecurityProfile);
                aKeyFileMedia.Create(sFilename, null, sKeyFilePassword);
                // The contact record is stored before the keys, so the new file is tied to this
                // contact.
                aKeyFileMedia.StoreContact(0, this);

                FinSecureKey aUserCipheringKey = aSecurityMedia.ObtainKey(this, FinSecureKeyType.UserCipheringKey, 999, 999);
                if (aUserCipheringKey != null) aKeyFileMedia.StoreKey(this, aUserCipheringKey);

                FinSecureKey aUserAuthenticationKey = aSecurityMedia.ObtainKey(this, FinSecureKeyType.UserAuthenticationKey, 999, 999);
                if (aUserAuthenticationKey != null) aKeyFileMedia.StoreKey(this, aUserAuthenticationKey);

                FinSecureKey aBankCipheringKey = aSecurityMedia.ObtainKey(this, FinSecureKeyType.BankCipheringKey, 999, 999);
                if (aBankCipheringKey != null) aKeyFileMedia.StoreKey(this, aBankCipheringKey);

                FinSecureKey aBankAuthenticationKey = aSecurityMedia.ObtainKey(this, FinSecureKeyType.BankAuthenticationKey, 999, 999);
                if (aBankAuthenticationKey != null) aKeyFileMedia.StoreKey(this, aBankAuthenticationKey);

                // The keys are erased from the old medium only after all of them are stored in the
                // file, so a failure while storing leaves the originals intact.
                if (fAdoptKeyFile) {
                    if (aUserCipheringKey != null) aSecurityMedia.EraseKey(this, aUserCipheringKey);
                    if (aUserAuthenticationKey != null) aSecurityMedia.EraseKey(this, aUserAuthenticationKey);
                    if (aBankCipheringKey != null) aSecurityMedia.EraseKey(this, aBankCipheringKey);
                    if (aBankAuthenticationKey != null) aSecurityMedia.EraseKey(this, aBankAuthenticationKey);

                    Release();

                    Type tMediaType = aKeyFileMedia.GetType();

                    // The in-memory instance is cleared, so the next access opens the new key file
                    // through its class name.
                    m_aSecurityMedia = null;
                    m_nSecurityMediaType = aKeyFileMedia.SecurityMediaType;
                    m_sSecurityMediaID = aKeyFileMedia.SecurityMediaID;
                    m_sSecurityMediaClassName = tMediaType.FullName;

                    Update();
                }
            }
            finally {
                // Both media are released even on early returns and exceptions. On adoption,
                // Release here acts on the cleared field and does nothing.
                if (aKeyFileMedia != null) aKeyFileMedia.Release();
                Release();
            }

            return FinAuthenticateResult.Success;
        }

        /// <summary>
        /// <para>
        /// Converts this <c>Contact</c> with a key-file security medium to a void medium with the user keys.
        /// </para>
        /// </summary>
        /// <param name="sPassword">User password to specified when the key file was created.</param>
        /// <returns><see cref="FinAuthenticateResult.Success"/> or descriptive error code.</returns>
        public FinAuthenticateResult ImportKeys(string sPassword) {
            if (sPassword == null) throw new ArgumentNullException();

            // Import only converts a key-file contact, and the keys end up in a void medium.
            if (m_nSecurityMediaType != FinSecurityMediaType.KeyFile) throw new InvalidOperationException();

            IFinSecurityMedia aKeyFileMedia = SecurityMedia;
            if (aKeyFileMedia == null) {
                return FinAuthenticateResult.NoSecurityMedia;
            }

            FinSecurityMediaVoid aVoidMedia = null;
            try {
                FinAuthenticateResult nResult = Authenticate(sPassword);
                if (nResult != FinAuthenticateResult.Success) return nResult;

                aVoidMedia = new FinSecurityMediaVoid(this);
                // The void medium is created with the key-file password, so the same password
                // unlocks the imported keys.
                aVoidMedia.Create(null, null, sPassword);

                FinSecureKey aKey;
                aKey = aKeyFileMedia.ObtainKey(this, FinSecureKeyType.UserCipheringKey, 999, 999);
                // Only the two user keys are copied, and bank keys are not part of the void
                // medium.
                if (aKey != null) aVoidMedia.StoreKey(this, aKey);

                aKey = aKeyFileMedia.ObtainKey(this, FinSecureKeyType.UserAuthenticationKey, 999, 999);
                if (aKey != null) aVoidMedia.StoreKey(this, aKey);
            }
            finally {
                if (aVoidMedia != null) aVoidMedia.Release();
                Release();
            }

            // The switch to the void medium happens only after the copy succeeded. An
            // authentication failure returns earlier and leaves the key-file configuration in
            // place.
            SetSecurityMedia(FinSecurityMediaType.Void, null);
            SecurityMediaID = null;
            Update();

            return FinAuthenticateResult.Success;
        }

        /// <summary>
        /// <para>
        /// Releases the security medium.
        /// </para>
        /// </summary>
        public void Release() {
            // Release FinSecurityMedia
            if (m_aSecurityMedia != null) m_aSecurityMedia.Release();
        }
        //#############################################################################

        /// <summary>
        /// Client authentication procedure at the remote server: Pin/Tan or RDH.
        /// </summary>
        /// <remarks>
        /// In the *RSA* security procedure family, *SecurityProcCode* is either
        /// *RAH* or *RDH*.
        /// By default, the *PIN/TAN* security procedure is assumed.
        /// </remarks>
        public string SecurityProcCode {
            get { return m_sSecurityProcCode ?? "PIN"; }
            set {
                // SecurityProcCode is PIN, RDH or RAH
                if (value == null) throw new ArgumentNullException();
                if (value.Length != 3) throw new ArgumentException();

                if (value != m_sSecurityProcCode) {
                    m_sSecurityProcCode = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Whether <c>SecurityProcCode</c> has been defined.
        /// </summary>
        public bool HaveSecurityProcCode {
            get { return m_sSecurityProcCode != null; }
        }

        /// <summary>
        /// Security procedure version.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If not explicitly set, the version is 1 for *RDH* and *RAH*.
        /// </para>
        /// <para>
        /// For *PIN/TAN*, the version is 2 if the *SecurityFunction* lies in [900..997]; otherwise, 1.
        /// </para>
        /// </remarks>
        public int SecurityProcVersion {
            get {
                // Zero means not set, and the default is then derived from the procedure code.
                if (m_nSecurityProcVersion != 0) return m_nSecurityProcVersion;

                int nSecurityProcVersion = 0;
                switch (m_sSecurityProcCode) {
                case "RDH":
                    nSecurityProcVersion = 1;
                    break;
                case "RAH":
                    nSecurityProcVersion = 1;
                    break;

                default:
                    int nFunction = SecurityFunction;
                    // For example, function 921 gives version 2, while function 999 gives 1.
                    if (nFunction >= 900 && nFunction <= 997) nSecurityProcVersion = 2;
                    else nSecurityProcVersion = 1;
                    break;
                }

                return nSecurityProcVersion;
            }
            set {
                if (value < 0 || value > 999) throw new ArgumentOutOfRangeException();
                if (value != m_nSecurityProcVersion) {
                    m_nSecurityProcVersion = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Whether or not <c>SecurityProcVersion</c> has been defined.
        /// </summary>
        public bool HaveSecurityProcVersion {
            get { return m_nSecurityProcVersion != 0; }
        }

        /// <summary>
        /// Return a composite *FinSecurityProfile* structure from the *SecurityProcCode* and *SecurityProcVersion* elements
        /// stored in this *FinContact* class instance.
        /// </summary>
        public FinSecurityProfile SecurityProfile {
            get { return new FinSecurityProfile(SecurityProcCode, SecurityProcVersion); }
        }

        /// <summary>
        /// Shortcut helper to detect RDH security procedure. Equivalent to *SecurityProcCode=="RDH".*
        /// </summary>
        public bool IsRDH {
            get { return m_sSecurityProcCode == "RDH"; }
        }

        /// <summary>
        /// Shortcut helper to detect RAH security procedure. Equivalent to *SecurityProcCode=="RAH".*
        /// </summary>
        public bool IsRAH {
            get { return m_sSecurityProcCode == "RAH"; }
        }

        /// <summary>
        /// Shortcut helper to detect either RDH or RAH security procedure.
        /// </summary>
        public bool IsRSA {
            get { return m_sSecurityProcCode == "RDH" || m_sSecurityProcCode == "RAH"; }
        }

        /// <summary>
        /// Shortcut helper to detect PIN/TAN. In case <c>SecurityProcCode</c> is undefined,
        /// an undefined *SecurityMediaType* is interpreted as *PIN/TAN.*
        /// </summary>
        public bool IsPinTan {
            get {
                // An explicit procedure code decides. Without one, a contact with no medium type
                // counts as PIN/TAN.
                if (m_sSecurityProcCode != null) return m_sSecurityProcCode == "PIN";
                return m_nSecurityMediaType == FinSecurityMediaType.None;
            }
        }

        //#############################################################################

        /// <summary>
        /// Client customer authentication method at the remote server.
        /// </summary>
        /// <remarks>
        /// If not explicitly set, *SecurityFunction* is *1* for RDH/RAH.
        /// For PIN/TAN, it is derived from *TanProcedure* if possible; otherwise, *999.*
        /// </remarks>
        public int SecurityFunction {
            get {
                // Zero means not set, so 0 can never be stored as an explicit function.
                if (m_nSecurityFunction != 0) return m_nSecurityFunction;

                int nSecurityFunction;

                if (IsRSA) {
                    nSecurityFunction = 1;
                } else {
                    nSecurityFunction = 999;

                    // The name is matched case-insensitively against the allowed TAN procedures.
                    // With no match, or no procedures available, the result stays 999.
                    int nFoundSecurityFunction = FindSecurityFunction(m_sTanProcedure);
                    if (nFoundSecurityFunction != 0) nSecurityFunction = nFoundSecurityFunction;
                }

                return nSecurityFunction;
            }
            set {
                if (value < 0 || value > 999) throw new ArgumentOutOfRangeException();

                if (value != m_nSecurityFunction) {
                    // Setting a non-zero function clears the procedure name, so the two settings
                    // never disagree. Setting 0 keeps the name, so the function can again be
                    // derived from it.
                    if (value != 0) m_sTanProcedure = null;
                    m_nSecurityFunction = value;
                    Update();
                }
            }
        }

        public bool HaveSecurityFunction {
            get { return m_nSecurityFunction != 0; }
        }

        /// <summary>
        /// <para>
        /// Convert any given *TanProcedure* string to its corresponding numeric *SecurityFunction* identification.
        /// </para>
        /// </summary>
        /// <param name="sTanProcedure">Symbolic TAN procedure name to look up.</param>
        /// <returns>Matched numeric *FinSecurityFunction* value; otherwise, zero.</returns>
        public int FindSecurityFunction(string sTanProcedure) {
            int nSecurityFunction = 0;

            if (!string.IsNullOrEmpty(sTanProcedure)) {
                FinTanProcInfo[] vTanProcInfos = FinTanProcInfo.GetAllowedTanProcs(this);
                if (vTanProcInfos != null) foreach (FinTanProcInfo aTanProcInfo in vTanProcInfos) {
                        if (string.Compare(aTanProcInfo.TechnicalIdentification, sTanProcedure, StringComparison.OrdinalIgnoreCase) == 0) {
                            nSecurityFunction = aTanProcInfo.SecurityFunction;
                            break;
                        }
                    }
            }

            return nSecurityFunction;
        }

        /// <summary>
        /// User-chosen TAN procedure name, e.g. a ChipTAN or other TAN generator device.
        /// </summary>
        /// <remarks>
        /// Note that the *TanProcedure* and *SecurityFunction* settings interact: setting
        /// *SecurityFunction* resets *TanProcedure* to *null.*
        /// 
        /// If *SecurityFunction* is 0 and *TanProcedure* has been set to a value other than *null,*
        /// then a security function will be derived based on the value of *TanProcedure.*
        /// </remarks>
        public string TanProcedure {
            get {
                // When only a function in 900..997 is stored, the procedure name is taken from the
                // bank's TAN parameters for that function. Outside that range, or without a
                // builder, the stored name (possibly null) is returned.
                if (m_sTanProcedure == null && m_nSecurityFunction >= 900 && m_nSecurityFunction <= 997) {
                    FinTanBuilder aTanBuilder = TanBuilder;
                    if (aTanBuilder != null) {
                        FinTanProcessParameters aTanProcParams = aTanBuilder.FindTanProcessParameters(m_nSecurityFunction);
                        if (aTanProcParams != null) return aTanProcParams.TechnicalIdentification;
                    }
                }

                return m_sTanProcedure;
            }
            set {
                if (value != m_sTanProcedure) {
                    // A non-null procedure name clears the explicit function, so the getter
                    // derives the function from the name instead.
                    if (value != null) m_nSecurityFunction = 0;
                    m_sTanProcedure = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// <para>
        /// Uses user preferences to determine TAN process parameters via the *FindTanProcessParameters* method.
        /// </para>
        /// </summary>
        public FinTanProcessParameters TanProcessParameters {
            get {
                FinTanProcessParameters aTanProcessParameters = null;

                if (IsPinTan) aTanProcessParameters = FindTanProcessParameters(SecurityFunction);

                return aTanProcessParameters;
            }
        }

        /// <summary>
        /// <para>
        /// Find parameters for the specified TAN procedure using the *FinBankParamData* and *FinUserParamData* for this *FinContact.*
        /// </para>
        /// </summary>
        /// <param name="nSecurityFunction">Security function value to look up.</param>
        /// <returns>matched *FinTanProcessParameters*; otherwise, *null.*</returns>
        public FinTanProcessParameters FindTanProcessParameters(int nSecurityFunction) {
            var aTanProcessParameters = default(FinTanProcessParameters);

            FinTanBuilder tanBuilder = TanBuilder;

            if (tanBuilder != null) aTanProcessParameters = tanBuilder.FindTanProcessParameters(nSecurityFunction);

            return aTanProcessParameters;
        }


        /// <summary>
        /// User-chosen TAN media, e.g. a physical TAN generator device.
        /// </summary>
        /// <remarks>
        /// For *TanProcessParameters.MediaRequirement == TanMediaRequired.No,* the *TanMediaName* need not be specified.
        /// </remarks>
        public string TanMediaName {
            get { return _GetElement("TanMediaName"); }
            set {
                _SetElement("TanMediaName", value);
                Update();
            }
        }

        /// <summary>
        /// <para>
        /// Uses user preferences to determine TAN media parameters via the *FindTanMedia* method.
        /// </para>
        /// </summary>
        public FinTanMedia TanMedia {
            get {
                FinTanMedia aTanMedia = null;
                string sTanMediaName = TanMediaName;
                // A medium is looked up only for PIN/TAN contacts with a non-empty name, and the
                // match is exact and case-sensitive.
                if (IsPinTan && !string.IsNullOrEmpty(sTanMediaName)) aTanMedia = FindTanMedia(sTanMediaName);
                return aTanMedia;
            }
        }

        /// <summary>
        /// Update collection of available TAN media names.
        /// </summary>
        public FinTanMedia[] TanMedias {
            get { return m_vTanMedias; }

            set {
                if (value != m_vTanMedias) {
                    m_vTanMedias = value;
                    m_tTanMediasTimestampUtc = DateTime.UtcNow;

                    // The timestamp also goes into the generic elements so that it is written with
                    // the contact. _LoadElement parses it back in round-trip format.
                    _SetElement("TanMediasTimestampUtc", m_tTanMediasTimestampUtc.ToString("O"));

                    Update();
                }
            }
        }

        public int TanMediasAgeSeconds {
            get {
                // A list that was never fetched, or has no timestamp, counts as infinitely old, so
                // callers refresh it.
                if (m_vTanMedias == null || m_tTanMediasTimestampUtc == DateTime.MinValue) return int.MaxValue;
                TimeSpan t = DateTime.UtcNow - m_tTanMediasTimestampUtc;

                double s = t.TotalSeconds;
                int i;
                // This clamps the age to the int range. A clock set back gives 0 rather than a
                // negative age.
                if (s > int.MaxValue) i = int.MaxValue;
                else if (s < 0) i = 0;
                else i = (int)s;

                return i;
            }
        }

        /// <summary>
        /// <para>
        /// Find TAN media in *TanMedias* for the specified name.
        /// </para>
        /// </summary>
        /// <param name="sTanMediaName">Name of TAN media to look up.</param>
        /// <returns>Matched *FinTanMedia*; otherwise, *null.*</returns>
        public FinTanMedia FindTanMedia(string sTanMediaName) {
            if (m_vTanMedias != null) foreach (FinTanMedia aTanMedia in m_vTanMedias) {
                    if (aTanMedia.TanMediaName == sTanMediaName) return aTanMedia;
                }

            return null;
        }

        /// <summary>
        /// Minimum passphrase length, for interactive input hints.
        /// </summary>
        /// <remarks>
        /// For PIN/TAN authentication, this value should be taken from the bank parameters.
        /// For RSA/RDH authentication, this value is provided by *SecurityMedia.PassphraseMinLength.*
        /// </remarks>
        public int PassphraseMinLength {
            get {
                if (IsPinTan) {
                    if (m_sBankCode == "70020270") return 1;

                    // With bank parameters, their PIN length limits apply, and otherwise 1.
                    if (m_aBPD != null) return m_aBPD.MinLenPin;
                    return 1;
                } else {
                   // The field is read directly, so these hints never create a medium. Until one
                   // exists, the limits are 0 and 256.
                   if (m_aSecurityMedia != null) return m_aSecurityMedia.PassphraseMinLength;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Maximum passphrase length, for interactive input hints and to set the input buffer size.
        /// </summary>
        /// <remarks>
        /// For PIN/TAN authentication, this value should be taken from the bank parameters.
        /// For RSA/RDH authentication, this value is provided by *SecurityMedia.PassphraseMaxLength.*
        /// </remarks>
        public int PassphraseMaxLength {
            get {
                if (IsPinTan) {
                    if (m_sBankCode == "70020270") return 99;

                    if (m_aBPD != null) return m_aBPD.MaxLenPin;
                    return 99;
                } else {
                    if (m_aSecurityMedia != null) return m_aSecurityMedia.PassphraseMaxLength;
                    return 256;  // fail-safe
                }
            }
        }

        /// <summary>
        /// Whether or not the input passphrase must consist of digits only, for interactive input hints.
        /// </summary>
        /// <remarks>
        /// This value is provided by the security medium; without a security medium, *false* is returned.
        /// </remarks>
        public bool PassphraseNumeric {
            get {
                if (m_aSecurityMedia == null) return false;
                return (m_aSecurityMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.Numeric) != 0;
            }
        }

        //#############################################################################

        /// <summary>
        /// RSA key identification number designated by the server to distinguish user authentication keys.
        /// Obtained from registration process or via the HPA business transaction.
        /// </summary>
        public int PublicUserKeyNumber {
            get { return m_nPublicUserKeyNumber; }
        }

        /// <summary>
        /// RSA key version identification designated by the server to distinguish user authentication keys.
        /// Obtained from registration process or via the HPA business transaction.
        /// </summary>
        public int PublicUserKeyVersion {
            get { return m_nPublicUserKeyVersion; }
        }

        /// <summary>
        /// RSA public key exponent corresponding to the authentication key.
        /// Obtained from registration process or via the HPA business transaction.
        /// </summary>
        public byte[] PublicUserKeyExponent {
            get { return m_vbPublicUserKeyExponent; }
        }

        /// <summary>
        /// RSA public key modulus corresponding to the authentication key.
        /// Obtained from registration process or via the HPA business transaction.
        /// </summary>
        public byte[] PublicUserKeyModulus {
            get { return m_vbPublicUserKeyModulus; }
        }

        /// <summary>
        /// Public key fingerprint identifying the public portion of the RSA key pair.
        /// </summary>
        /// <remarks>
        /// Prior to obtaining a fingerprint from *UpdatePublicUserKey,* the
        /// fingerprint may be retrieved via the *FinSecureKey.ComputeFingerprint* method.
        /// </remarks>
        public byte[] PublicUserKeyFingerprint {
            get { return m_vbPublicUserKeyFingerprint; }
        }

        /// <summary>
        /// Updates the RSA public key data in *FinContact* to match that of the user authentication key
        /// obtained from the security medium.
        /// </summary>
        /// <param name="aSecurityMedia">The source of the user authentication key.</param>
        public void UpdatePublicUserKey(IFinSecurityMedia aSecurityMedia) {
            if (aSecurityMedia == null) throw new ArgumentNullException("aSecurityMedia");
            if (aSecurityMedia.State != FinSecurityMediaState.Authenticated) throw new InvalidOperationException();

            // Only the user authentication key feeds the public key data. A missing key leaves the
            // previous values unchanged.
            FinSecureKey aKey = aSecurityMedia.ObtainKey(this, FinSecureKeyType.UserAuthenticationKey, 999, 999);

            if (aKey != null) UpdatePublicUserKey(aKey);
        }

        internal void UpdatePublicUserKey(FinSecureKey aKey) {
            m_nPublicUserKeyNumber = aKey.KeyNumber;
            m_nPublicUserKeyVersion = aKey.KeyVersion;
            m_vbPublicUserKeyExponent = aKey.GetPublicExponent();
            m_vbPublicUserKeyModulus = aKey.GetPublicModulus();
            // The fingerprint uses the same algorithm as FingerprintHashAlgorithm, so a stored
            // override in BankKeyHashAlg changes it.
            m_vbPublicUserKeyFingerprint = aKey.ComputeFingerprint(this.FingerprintHashAlgorithm);

            Update();
        }

        /// <summary>
        /// Fingerprint calculation method to use when performing fingerprint calculations
        /// over the public parts of RSA key exchange (INI letter), for the computed bank or user key fingerprints.
        /// </summary>
        /// <remarks>
        /// By default, the fingerprint hash algorithm of the *SecurityProfile* is used.
        /// </remarks>
        public FinHash FingerprintHashAlgorithm {
            get {
                FinHash nFingerprintHashAlgorithm = SecurityProfile.FingerprintHashAlgorithm;

                string sHashAlgo = _GetElement("BankKeyHashAlg");
                // An unparsable override falls back to the algorithm of the security profile.
                if (sHashAlgo != null) nFingerprintHashAlgorithm = (FinHash)FinUtil.TryParseInt32(sHashAlgo, (int)nFingerprintHashAlgorithm);

                return nFingerprintHashAlgorithm;
            }

            set {
                _SetElement("BankKeyHashAlg", ((int)value).ToString());
                Update();
            }
        }

        /// <summary>
        /// Expected fingerprint of the current bank key.
        /// </summary>
        public byte[] BankKeyFingerprint {
            get { return _GetBinaryElement("BankKeyHash"); }

            set {
                _SetBinaryElement("BankKeyHash", value);
                Update();
            }
        }

        //#############################################################################

        /// <summary>
        /// Retrieve a remote bank key.
        /// </summary>
        /// <param name="nKeyType">*FinSecureKeyType.BankCipheringKey* or *FinSecureKeyType.BankAuthenticationKey*
        /// to designate either of the two possible bank key types.</param>
        /// <returns>Matching *FinSecureKey.*</returns>
        public FinSecureKey GetBankKey(FinSecureKeyType nKeyType) {
            // Only the two bank key types are accepted. Anything else throws.
            switch (nKeyType) {
            case FinSecureKeyType.BankCipheringKey:
                _GetBankKey(ref m_aBankCipheringKey, nKeyType);
                return m_aBankCipheringKey;
            case FinSecureKeyType.BankAuthenticationKey:
                _GetBankKey(ref m_aBankAuthenticationKey, nKeyType);
                return m_aBankAuthenticationKey;
            default:
                throw new ArgumentException();
            }
        }

        internal FinSecureKey BankCipheringKey { get { return m_aBankCipheringKey; } }

        internal FinSecureKey BankAuthenticationKey { get { return m_aBankAuthenticationKey; } }

        /// <summary>
        /// Add the specified bank key to the system, in support of bank key update and activation processes.
        /// </summary>
        /// <param name="aBankKey">Bank key to submit.</param>
        public void PutBankKey(FinSecureKey aBankKey) {
            if (aBankKey == null) throw new ArgumentNullException();

            switch (aBankKey.KeyType) {
            case FinSecureKeyType.BankCipheringKey:
                m_aBankCipheringKey = aBankKey;
                break;

            case FinSecureKeyType.BankAuthenticationKey:
                m_aBankAuthenticationKey = aBankKey;
                break;

            default:
                throw new ArgumentException();
            }

            Update();

            // The key is kept in memory and persisted even when the medium is locked or cannot
            // hold bank keys.
            if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated) {
                // Store key in security medium
                if ((m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0) {
                    try {
                        m_aSecurityMedia.StoreKey(this, aBankKey);
                    }
                    catch (NotSupportedException) {
                        // This exception may be ignored
                    }
                }
            }
        }

        /// <summary>
        /// Activate bank keys to perform subsequent operations with the bank's new keys. Must be called after both keys are available.
        /// </summary>
        public void ActivateBankKeys() {
            bool fChanged = false;

            // Persistence is needed only when some present key is not yet Active.
            if (m_aBankCipheringKey != null && m_aBankCipheringKey.KeyState != FinSecureKeyState.Active) fChanged = true;
            if (m_aBankAuthenticationKey != null && m_aBankAuthenticationKey.KeyState != FinSecureKeyState.Active) fChanged = true;

            if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated) {
                // Store keys in security medium
                if ((m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0) {
                    try {
                        // The media-side activation is best effort. Any failure is ignored, and
                        // the in-memory state below is still set to Active.
                        if (m_aBankCipheringKey != null) m_aSecurityMedia.ElevateKey(this, m_aBankCipheringKey, FinSecureKeyState.Active);
                        if (m_aBankAuthenticationKey != null) m_aSecurityMedia.ElevateKey(this, m_aBankAuthenticationKey, FinSecureKeyState.Active);
                    }
                    catch {
                        // This exception may be ignored
                    }
                }
            }

            if (fChanged) {
                if (m_aBankCipheringKey != null) m_aBankCipheringKey.KeyState = FinSecureKeyState.Active;
                if (m_aBankAuthenticationKey != null) m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active;
                Update();
            }
        }

        /// <summary>
        /// Delete bank keys.
        /// </summary>
        public void DeleteBankKeys() {
            // Keys are erased from the medium only while it is authenticated. Failures are
            // ignored, and the in-memory references are always dropped afterwards.
            if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated) {
                // Erase keys in security medium
                if ((m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0) {
                    try {
                        FinSecureKey aKey;

                        aKey = m_aSecurityMedia.ObtainKey(this, FinSecureKeyType.BankCipheringKey, 999, 999);
                        if (aKey != null) m_aSecurityMedia.EraseKey(this, aKey);

                        aKey = m_aSecurityMedia.ObtainKey(this, FinSecureKeyType.BankAuthenticationKey, 999, 999);
                        if (aKey != null) m_aSecurityMedia.EraseKey(this, aKey);
                    }
                    catch {
                        // This exception may be ignored
                    }
                }
            }

            bool fChanged = false;

            // Release references to bank keys
            if (m_aBankCipheringKey != null) { m_aBankCipheringKey = null; fChanged = true; }
            if (m_aBankAuthenticationKey != null) { m_aBankAuthenticationKey = null; fChanged = true; }

            if (fChanged) Update();
        }

        //#############################################################################

        public string PIN {
            internal get { return m_sPIN; }
            set { m_sPIN = value; }
        }

        internal string PinCache {
            get {
                // TickCount is a wrapping int. The subtraction still gives the elapsed
                // milliseconds across the wrap, as long as less than about 24 days have passed.
                if (!string.IsNullOrEmpty(m_sPinCache) && System.Environment.TickCount - m_nPinAge < PINCACHETIMEOUT) {
                    // This is sliding expiry: each successful read restarts the 120000 ms window.
                    // An entry unread for two minutes is dropped.
                    m_nPinAge = System.Environment.TickCount;
                    return m_sPinCache;
                } else {
                    m_sPinCache = null;
                    return null;
                }
            }
            set {
                m_sPinCache = value;
                m_nPinAge = System.Environment.TickCount;
            }
        }

        //#############################################################################

        /// <summary>
        /// Default static customer system support object which manages global system Ids.
        /// </summary>
        public static IFinCustomerSystem CustSys {
            get { return g_aCustSys; }
            set { g_aCustSys = value; }
        }

        /// <summary>
        /// Whether or not a CustomerSystemId and SignatureId is to be exchanged.
        /// </summary>
        /// <remarks>
        /// Use 0 to disable this operation, e.g. for anonymous dialogs.
        /// Use 1 to request the CustomerSystemId exchange and,
        /// preferably, globally maintain this value via *FinContact.CustSys.*
        /// </remarks>
        public int CustSysStat {
            get { return m_nCustSysStat; }

            set {
                // Only 0 (no exchange) and 1 (exchange) are valid.
                if (value != 0 && value != 1) throw new ArgumentOutOfRangeException();
                if (value != m_nCustSysStat) {
                    m_nCustSysStat = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Customer System Id associated with this *FinContact.*
        /// </summary>
        public string CustSysID {
            // The global customer-system store, when set and holding an ID, takes precedence. The
            // field is only the fallback.
            get { return g_aCustSys?.RetrieveCustSysId(m_tContactGuid) ?? m_sCustSysID; }
            set {
                if (value != null) {
                    // Customer-system IDs are limited to 1..30 characters, and null clears the ID.
                    if (value.Length == 0 || value.Length > 30) throw new ArgumentOutOfRangeException();
                }

                // The global store is written even when the local value is unchanged, so both stay
                // in step.
                if (g_aCustSys != null) g_aCustSys.StoreCustSysId(m_tContactGuid, value);

                if (value != m_sCustSysID) {
                    m_sCustSysID = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Whether *CustomerSystemID* is required on the remote server.
        /// </summary>
        public bool NeedCustSysID {
            // This is true only while exchange is enabled (status 1) and no ID is known from
            // either the global store or the field.
            get { return m_nCustSysStat != 0 && string.IsNullOrEmpty(CustSysID); }
        }

        /// <summary>
        /// Signature-id to use in the next dialog or business request.
        /// </summary>
        public long SignatureID {
            get { return m_nSignatureID; }
        }

        /// <summary>
        /// Whether or not the client has successfully communicated with a
        /// remote FinTS server to complete parameter initialisation procedures,
        /// i.e. a *CustomerSystemId* is available (if required) and the
        /// bank parameter data (BPD) has been obtained.
        /// </summary>
        public bool IsSynchronised {
            // Both conditions must hold: a customer-system ID, when one is required, and bank
            // parameter data.
            get { return !NeedCustSysID && m_aBPD != null; }
        }

        internal void CountSignature() {
            long nNextSignatureID = _NextSignatureID();
            // The next signature ID is the larger of the clock-based value and the previous ID
            // plus one, so IDs never repeat or go backwards. For example, a stored 400000000 with
            // a clock value of 399999990 gives 400000001.
            m_nSignatureID = Math.Max(nNextSignatureID, m_nSignatureID + 1);  // Prevent Signature ID going backward

            // The contact is persisted per signature only once a stored signature ID has been
            // loaded. A clock-seeded ID is not written back on every signature.
            if (m_fLoadedSignatureID) Update();
        }

        //#############################################################################

        /// <summary>
        /// Reset client system Id on behalf of server.
        /// </summary>
        /// <remarks>
        /// When the server reports that the CustomerSystemID in use is no longer valid (e.g. it may already have been activated
        /// on another client instance), the client must invalidate its BPD/UPD and then reset and properly query
        /// for and obtain a new CustomerSystemID.
        /// </remarks>
        public void ResetCustSysID() {
            // Unlike a full reset, this keeps the parameter data and TAN media, and only renews
            // the system ID and signature counter.
            if (g_aCustSys != null) g_aCustSys.StoreCustSysId(m_tContactGuid, null);

            m_sCustSysID = null;
            m_nSignatureID = _NextSignatureID();
            m_fLoadedSignatureID = false;

            Update();
        }

        /// <summary>
        /// Reset all contact parameters.
        /// </summary>
        public void Reset() {
            _ResetContact();
        }

        //#############################################################################

        /// <summary>
        /// Bank parameter data describing keys and capabilities made available by the bank.
        /// </summary>
        /// <remarks>
        /// The bank parameters are discarded if the narrow sense profile changes or if *Reset* is called.
        /// </remarks>
        public FinBankParamData BPD {
            get { return m_aBPD; }
            set {
                // The old and new values are compared by their serialised base64 form. Assigning
                // an equal but distinct object therefore neither rebuilds the builders nor
                // triggers persistence.
                string sBPD1 = _GetBPDElement(m_aBPD);
                string sBPD2 = _GetBPDElement(value);

                if (sBPD1 != sBPD2) {
                    _SetBPD(value);
                    Update();
                }
            }
        }

        public int BPDVersion {
            get { return (m_aBPD != null && !m_aBPD.IsEmpty) ? m_aBPD.Version : 0; }
        }

        /// <summary>
        /// User parameter data describing the user.
        /// </summary>
        /// <remarks>
        /// The user parameters are discarded if the narrow sense profile changes or if *Reset* is called.
        /// </remarks>
        public FinUserParamData UPD {
            get { return m_aUPD; }
            set {
                // This compares by serialised form, as the bank parameter setter does.
                string sUPD1 = _GetUPDElement(m_aUPD);
                string sUPD2 = _GetUPDElement(value);

                if (sUPD1 != sUPD2) {
                    _SetUPD(value);
                    Update();
                }
            }
        }

        public int UPDVersion {
            get { return (m_aUPD != null && !m_aUPD.IsEmpty) ? m_aUPD.Version : 0; }
        }

        /// <summary>
        /// Allowed local FinTS user operation security functions with respect to TAN procedures during dialog initialisation.
        /// </summary>
        public string[] AllowedSecurityFunctions {
            get { return m_vsAllowedSecurityFunctions; }
            set {
                if (value != m_vsAllowedSecurityFunctions) {
                    // Arrays of equal length are compared element by element, so an equal copy
                    // causes no update. Any differing length, or a null on either side, counts as
                    // a change.
                    if (value != null && m_vsAllowedSecurityFunctions != null && value.Length == m_vsAllowedSecurityFunctions.Length) {
                        for (int i = 0; i < value.Length; i++) {
                            if (value[i] != m_vsAllowedSecurityFunctions[i]) {
                                m_vsAllowedSecurityFunctions = value;
                                Update();
                                return;
                            }
                        }
                    } else {
                        m_vsAllowedSecurityFunctions = value;
                        Update();
                    }
                }
            }
        }

        /// <summary>
        /// <para>
        /// Test the specified security function against *AllowedSecurityFunctions.*
        /// </para>
        /// </summary>
        /// <param name="nSecurityFunction">Security function to test.</param>
        /// <returns><c>true</c>  if the specified security function is allowed; otherwise, <c>false</c>.</returns>
        public bool IsAllowedSecurityFunction(int nSecurityFunction) {
            // Without an allowed list, only function 999 is accepted. That holds only when no
            // strong authentication is requested and no bank parameter data exists.
            if (m_vsAllowedSecurityFunctions == null) return (nSecurityFunction == 999 && !RequestSCA && TanBuilder == null);

            for (int i = 0; i < m_vsAllowedSecurityFunctions.Length; i++) {
                // Entries that do not parse become -1, which never equals a valid function in
                // 0..999.
                if (FinUtil.TryParseInt32(m_vsAllowedSecurityFunctions[i], -1) == nSecurityFunction) return true;
            }
            return false;
        }

        /// <summary>
        /// TAN parameter builder to obtain TAN procedure information for challenge data input, including the optional atc-header.
        /// </summary>
        public FinTanBuilder TanBuilder {
            get {
                FinTanBuilder aTanBuilder = m_aTanBuilder;
                // A builder is cached only when it reports support. Otherwise a new, unsupported
                // instance is returned on each call, so the result is null only while no bank
                // parameter data is loaded.
                if (aTanBuilder == null && m_aBPD != null) {
                    aTanBuilder = new FinTanBuilder(this);
                    if (aTanBuilder.IsSupported) m_aTanBuilder = aTanBuilder;
                }

                return aTanBuilder;
            }
        }

        /// <summary>
        /// Account info parameter builder to obtain account data from the bank's user parameter data.
        /// </summary>
        public FinSepaAcctInfoBuilder SepaAcctInfoBuilder {
            get {
                if (m_aSepaAcctInfoBuilder == null && m_aBPD != null) m_aSepaAcctInfoBuilder = new FinSepaAcctInfoBuilder(this);
                return m_aSepaAcctInfoBuilder;
            }
        }

        /// <summary>
        /// VOP opt-in parameter builder to declare a sender-side VOP-result obligation.
        /// </summary>
        public FinVopVerificationOptInBuilder VopOptInBuilder {
            get {
                if (m_aVopOptInBuilder == null && m_aBPD != null) m_aVopOptInBuilder = new FinVopVerificationOptInBuilder(this);
                return m_aVopOptInBuilder;
            }
        }

        /// <summary>
        /// VOP opt-out parameter builder to withdraw a sender-side VOP-result obligation.
        /// </summary>
        public FinVopVerificationOptOutBuilder VopOptOutBuilder {
            get {
                if (m_aVopOptOutBuilder == null && m_aBPD != null) m_aVopOptOutBuilder = new FinVopVerificationOptOutBuilder(this);
                return m_aVopOptOutBuilder;
            }
        }

        /// <summary>
        /// VOP confirmation parameter builder to confirm proceeding with a request despite a negative VOP result.
        /// </summary>
        internal FinVopConfirmationBuilder VopConfirmBuilder {
            get {
                if (m_aVopConfirmBuilder == null && m_aBPD != null) m_aVopConfirmBuilder = new FinVopConfirmationBuilder(this);
                return m_aVopConfirmBuilder;
            }
        }

        /// <summary>
        /// Determines which business transaction step is allowed or preferred for a given account,
        /// including *None, OptIn, and OptOut.*
        /// </summary>
        /// <param name="aOrder">Order used to determine the transaction count and order type.</param>
        /// <param name="fOptOutPreferred">Whether to request that OptOut step is preferred over OptIn, where available.</param>
        /// <returns>VOP process step indicating the allowed or preferred option.</returns>
        public FinVopProcessStep GetVopOption(FinOrder aOrder, bool fOptOutPreferred) {
            if (aOrder == null) throw new ArgumentNullException("aOrder");

            string sOrderType = aOrder.OrderType;
            if (string.IsNullOrEmpty(sOrderType)) throw new ArgumentException("OrderType not set in Order", "aOrder");

            int nTxCount = 0;
            FinSepaOrder aSepaOrder = aOrder as FinSepaOrder;
            if (aSepaOrder != null) nTxCount = aSepaOrder.TransactionCount;

            FinAcctInfo aAcctInfo = (UPD != null) ? UPD.FindAccount(aOrder.OrderAcct) : null;

            // Opt-out is offered only when preferred, when the transaction count is not exactly 1
            // (non-SEPA orders count 0), and when the account is unknown or allows the opt-out
            // segment.
            if (fOptOutPreferred && nTxCount != 1 && VopOptOutBuilder != null) {
                if (VopOptOutBuilder.IsSupported && VopOptOutBuilder.IsSupportedSegmentType(sOrderType)) {
                    if (aAcctInfo == null || aAcctInfo.IsAllowed(VopOptOutBuilder.OrderSegmentType)) return FinVopProcessStep.OptOut;
                }
            }

            // Opt-in does not check account permissions, only support for the order's segment
            // type.
            if (VopOptInBuilder != null) {
                if (VopOptInBuilder.IsSupported && VopOptInBuilder.IsSupportedSegmentType(sOrderType)) {
                    return FinVopProcessStep.OptIn;
                }
            }

            return FinVopProcessStep.None;
        }

        /// <summary>
        /// *FinAcct* factory object, which creates either a predefined *FinAcctInfo.Acct* or a new *FinAcct* to populate *FinDialog.Acct.*
        /// Note that *UPD* must have been downloaded to determine the availability of predefined *Acct* objects.
        /// </summary>
        /// <param name="nAcctTypeClass">Spec. for business process type class compatibility.</param>
        /// <param name="sAcctBankCode">Spec. for counterpart FinTS institute identification (i.e. bank code/BLZ/BIC) to match within *UPD,* otherwise *BankCode.*</param>
        /// <param name="sAcctNo">Spec. for counterpart FinTS account-id to match within *UPD* or use as replacement.</param>
        /// <param name="sAcctCurrency">Spec. for ISO/SNO currency identification to match within *UPD* or use as replacement.</param>
        /// <returns>*FinAcct* for assignment to *FinDialog.Acct* or from *WayTo* or *WayFrom* of an *FinOrder* derivative class.</returns>
        public FinAcct ProduceOrderAcct(FinAcctTypeClass nAcctTypeClass, string sAcctBankCode, string sAcctNo, string sAcctCurrency) {
            if (sAcctNo == null) throw new ArgumentNullException();

            FinAcctInfo aAcctInfo = null;
            if (m_aUPD != null) aAcctInfo = m_aUPD.FindAccount(sAcctBankCode, sAcctNo, sAcctCurrency, nAcctTypeClass);

            FinAcct aAcct;
            if (aAcctInfo == null) {
                // An unmatched account takes the given bank code, or this contact's own bank code
                // when none is given.
                aAcct = new FinAcct(sAcctNo, sAcctBankCode ?? m_sBankCode);
                if (!string.IsNullOrEmpty(sAcctCurrency)) aAcct.Currency = sAcctCurrency;
            } else {
                aAcct = aAcctInfo.Acct;
            }

            return aAcct;
        }

        /// <summary>
        /// *FinAcct* factory object, which creates either a predefined *FinAcctInfo.Acct* or a new *FinAcct* from German IBAN and BIC values.
        /// Note that *UPD* must have been downloaded to determine the availability of predefined *Acct* objects.
        /// </summary>
        /// <param name="nAcctTypeClass">Spec. for business process type class compatibility.</param>
        /// <param name="tAcctIBAN">Spec. for local/domestic or counterpart account IBAN to create or to match in *UPD.*</param>
        /// <param name="tAcctBIC">Spec. for SWIFT bank/institute BIC value which corresponds to *tAcctIBAN.*</param>
        /// <param name="sAcctCurrency">Spec. for ISO/SNO currency identification to match in *UPD* or otherwise use.</param>
        /// <returns>*FinAcct* for assignment to *FinDialog.Acct* or from *WayTo* or *WayFrom* of an *FinOrder* derivative class.
        /// Also *null* if no account matches in *UPD* and the IBAN is not German.</returns>
        public FinAcct ProduceOrderAcct(FinAcctTypeClass nAcctTypeClass, SepaIBAN tAcctIBAN, SepaBIC tAcctBIC, string sAcctCurrency) {
            if (tAcctIBAN.IsNull) throw new ArgumentException();

            FinAcct aAcct = null;
            if (m_aUPD != null)
            {
                FinAcctInfo aAcctInfo = m_aUPD.FindAccount(tAcctIBAN, sAcctCurrency);
                if (aAcctInfo != null) aAcct = aAcctInfo.Acct;
            }

            // Without a UPD match, an account is built only for German IBANs. Any other country
            // yields null.
            if (aAcct == null && tAcctIBAN.CountryCode == "DE") {
                string sAcctNo = SepaGermanIBAN.GetAcctNo(tAcctIBAN.IBAN);
                string sAcctBankCode = SepaGermanIBAN.GetBankCode(tAcctIBAN.IBAN);

                aAcct = new FinAcct(sAcctNo, sAcctBankCode);
                aAcct.IBAN = tAcctIBAN.IBAN;
                aAcct.BIC = tAcctBIC.BIC;

                if (!string.IsNullOrEmpty(sAcctCurrency)) aAcct.Currency = sAcctCurrency;
            }

            return aAcct;
        }

        /// <summary>
        /// Optional generic application data export and import folder.
        /// </summary>
        /// <remarks>
        /// This value is never read or written by the *FinContact.WriteXml* or *FinContact.ReadXml* methods.
        /// </remarks>
        public IFinContactFolder ContactFolder {
            get { return m_aContactFolder; }
            set { m_aContactFolder = value; }
        }

        //#############################################################################

        /// <summary>
        /// Set narrow sense profile for remote server.
        /// </summary>
        /// <param name="nCommService">Communication service type.</param>
        /// <param name="sCommAddress">Address/number/host name, e.g. URL such as http://HostOrIP:Port/Directory.</param>
        public void SetCommService(FinCommService nCommService, string sCommAddress) {
            // Setting the same service and address is a no-op and keeps the server data. Any
            // change clears the dependent overrides and resets the contact.
            if (nCommService == CommService && sCommAddress == CommAddress) return;

            _SetElement("CommService", ((int)nCommService).ToString());
            _SetElement("CommAddress", sCommAddress);

            _SetElement("CommAddressSuffix", null);
            _SetElement("CommServiceClassName", null);
            _SetElement("CommServiceAssemblyName", null);

            _ResetContact();
        }

        /// <summary>
        /// Determine the configured communication service communication type.
        /// </summary>
        public FinCommService CommService {
            get {
                FinCommService nCommService = FinCommService.Https;

                string sCommService = _GetElement("CommService");
                if (sCommService != null) nCommService = (FinCommService)FinUtil.TryParseInt32(sCommService, 3);

                return nCommService;
            }
        }

        /// <summary>
        /// Determine the configured communication service address.
        /// </summary>
        public string CommAddress {
            get { return _GetElement("CommAddress"); }
        }

        /// <summary>
        /// Common factory method to instantiate a communication service for a given <c>Contact</c>.
        /// </summary>
        /// <returns>New <c>FinCommServiceTcp</c> or <c>FinCommServiceHttp</c>, as configured by the <c>SetCommService</c> method.</returns>
        public IFinCommService CreateCommService() {
            switch (CommService) {
            case FinCommService.TcpIp: return new FinCommServiceTcp();
            case FinCommService.Https: return new FinCommServiceHttp();
            }

            return null;
        }

        //#############################################################################

        /// <summary>
        /// Activate filter service.
        /// </summary>
        /// <param name="sFilterFunction"><see cref="FinContact.FilterFunction"/></param>
        public void SetFilterFunction(string sFilterFunction) {
            if (sFilterFunction != FilterFunction) {
                // A filter always gets version 1, and clearing the filter also removes the
                // version.
                if (sFilterFunction != null) {
                    _SetElement("FilterFunction", sFilterFunction);
                    _SetElement("FilterFunctionVersion", "1");
                } else {
                    _SetElement("FilterFunction", null);
                    _SetElement("FilterFunctionVersion", null);
                }

                Update();
            }
        }

        /// <summary>
        /// Configured filter function, e.g. *"MIM"* for the base64 filter.
        /// </summary>
        public string FilterFunction {
            get { return _GetElement("FilterFunction"); }
        }

        /// <summary>
        /// Version of the configured filter function.
        /// </summary>
        public int FilterFunctionVersion {
            get {
                int nFilterFunctionVersion = 1;

                string sFilterFunctionVersion = _GetElement("FilterFunctionVersion");
                if (sFilterFunctionVersion != null) nFilterFunctionVersion = FinUtil.TryParseInt32(sFilterFunctionVersion, 1);

                return nFilterFunctionVersion;
            }
        }

        public IFinFilter CreateFilter() {
            if (this.FilterFunction == "MIM") {
                return new FinFilterBase64();
            }

            return null;
        }

        public void SetHttpHeader(string sHeaderName, string sHeaderValue) {
            // A null value removes the header, and any other value adds or replaces it.
            if (sHeaderValue == null) {
                m_vCustomHeaderValues.Remove(sHeaderName);
                return;
            }
            m_vCustomHeaderValues[sHeaderName] = sHeaderValue;
        }

        internal IReadOnlyDictionary<string, string> CustomHeaderValues { get { return m_vCustomHeaderValues; } }

        //#############################################################################

        /// <summary>
        /// Indexer to get and set contact data by element name.
        /// </summary>
        public string this[string sElementName] {
            get {
                if (sElementName == null) throw new ArgumentNullException();

                switch (sElementName) {
                case "ContactGuid": return ContactGuid.ToString();
                case "ContactName": return ContactName;
                case "CountryCode": return CountryCode;
                case "BankCode": return BankCode;
                case "UserID": return UserID;
                case "DefaultCustID": return DefaultCustID;
                case "FinTSVersion": return FinTSVersion.ToString();
                case "SecurityProcCode": return SecurityProcCode;
                case "SecurityProcVersion": return SecurityProcVersion.ToString();
                case "TanProcedure": return TanProcedure;
                case "SecurityFunction": return SecurityFunction.ToString();
                case "SecurityMediaType": return ((int)SecurityMediaType).ToString();
                case "SecurityMediaID": return SecurityMediaID;
                case "SecurityMediaClassName": return SecurityMediaClassName;
                case "CustSysStat": return CustSysStat.ToString();
                case "CustSysID": return CustSysID;
                case "SignatureID": return SignatureID.ToString();
                }

                return _GetElement(sElementName);
            }

            set {
                if (sElementName == null) throw new ArgumentNullException();
                if (sElementName == "ContactGuid") throw new ArgumentException();

                string s = value;
                // Through the indexer, an empty string means null, so it clears values rather than
                // storing "".
                if (s == "") s = null;

                try {
                    switch (sElementName) {
                    case "ContactName": ContactName = s; break;
                    case "CountryCode": CountryCode = s; break;
                    case "BankCode": BankCode = s; break;
                    case "UserID": UserID = s; break;
                    case "DefaultCustID": DefaultCustID = s; break;
                    // An unparsable version falls back to 300 instead of failing.
                    case "FinTSVersion": FinTSVersion = FinUtil.TryParseInt32(s, DEFAULTFINTSVERSION); break;
                        // invoke ResetContact internally above
                    case "SecurityMediaID": SecurityMediaID = s; break;
                    case "SecurityProcCode": SecurityProcCode = s; break;
                    case "SecurityProcVersion": SecurityProcVersion = FinUtil.TryParseInt32(s, 0); break;
                    case "SecurityFunction": SecurityFunction = FinUtil.TryParseInt32(s, 0); break;
                    case "TanProcedure": TanProcedure = s; break;
                    case "CustSysStat": CustSysStat = FinUtil.TryParseInt32(s, 1); break;
                    case "CustSysID": CustSysID = s; break;

                    default:
                        string s2 = _GetElement(sElementName);
                        // Generic elements trigger persistence only when the value actually
                        // changes. The element store treats null and "" as the same.
                        if (s != s2) {
                            _SetElement(sElementName, s);
                            Update();
                        }
                        break;
                    }
                }
                catch (FormatException) { throw new ArgumentOutOfRangeException(); }
                catch (OverflowException) { throw new ArgumentOutOfRangeException(); }
            }
        }

        public int GetInteger(string sElementName, int nDefaultValue) {
            if (sElementName == null) throw new ArgumentNullException();
            // This goes through the indexer, so named properties return their derived defaults
            // rather than raw stored values.
            return FinUtil.TryParseInt32(this[sElementName], nDefaultValue);
        }

        public void SetInteger(string sElementName, int nValue) {
            if (sElementName == null) throw new ArgumentNullException();
            this[sElementName] = nValue.ToString();
        }

        //#############################################################################

        /// <summary>
        /// Write this object to the specified *System.Xml.XmlWriter.*
        /// </summary>
        /// <param name="aXmlWriter">Target XML writer.</param>
        public override void WriteXml(XmlWriter aXmlWriter) {
            if (aXmlWriter == null) throw new ArgumentNullException();

            WriteXmlElement(aXmlWriter, "ContactGuid", m_tContactGuid.ToString());

            WriteXmlElement(aXmlWriter, "ContactName", m_sContactName);
            WriteXmlElement(aXmlWriter, "CountryCode", m_sCountryCode);
            WriteXmlElement(aXmlWriter, "BankCode", m_sBankCode);
            WriteXmlElement(aXmlWriter, "UserID", m_sUserID);
            WriteXmlElement(aXmlWriter, "DefaultCustID", m_sDefaultCustID);
            WriteXmlElementInt(aXmlWriter, "FinTSVersion", m_nFinTSVersion);
            WriteXmlElementInt(aXmlWriter, "StrongCustomerAuthentication", (int)m_nSCA);
            WriteXmlElement(aXmlWriter, "CustSysStat", m_nCustSysStat.ToString());
            WriteXmlElement(aXmlWriter, "CustSysID", m_sCustSysID);
            WriteXmlElement(aXmlWriter, "SignatureID", m_nSignatureID.ToString());
            WriteXmlElementInt(aXmlWriter, "SecurityFunction", m_nSecurityFunction);
            WriteXmlElement(aXmlWriter, "TanProcedure", m_sTanProcedure);
            if (m_vTanMedias != null) {
                foreach (FinTanMedia aTanMedia in m_vTanMedias) {
                    MemoryStream aTanMediaStream = new MemoryStream();
                    aTanMedia.Write(aTanMediaStream);
                    // Each TAN medium is written as its own base64 element, in array order.
                    string sBase64String = Convert.ToBase64String(aTanMediaStream.ToArray());
                    WriteXmlElement(aXmlWriter, "FinTanMediaBase64", sBase64String);
                }
            }
            if (m_vsAllowedSecurityFunctions != null) {
                foreach (string sAllowedSecurityFunction in m_vsAllowedSecurityFunctions) {
                    WriteXmlElement(aXmlWriter, "AllowedSecurityFunction", sAllowedSecurityFunction);
                }
            }
            WriteXmlElement(aXmlWriter, "SecurityProcCode", m_sSecurityProcCode);
            WriteXmlElementInt(aXmlWriter, "SecurityProcVersion", m_nSecurityProcVersion);
            WriteXmlElementInt(aXmlWriter, "SecurityMediaType", (int)m_nSecurityMediaType);
            WriteXmlElement(aXmlWriter, "SecurityMediaID", m_sSecurityMediaID);
            WriteXmlElement(aXmlWriter, "SecurityMediaClassName", m_sSecurityMediaClassName);

            // The bank keys can be serialised using the standard INKEY syntax even
            // when the form of original key material is the HIISA format.
            if (m_aBankAuthenticationKey != null && m_aBankAuthenticationKey.IsRSA) {
                FinSegment aSegment = m_aBankAuthenticationKey.GenerateINKEY(FinOperationMode.None);
                WriteXmlElementSegment(aXmlWriter, "BankAuthenticationKey", aSegment);
            }
            if (m_aBankCipheringKey != null && m_aBankCipheringKey.IsRSA) {
                FinSegment aSegment = m_aBankCipheringKey.GenerateINKEY(FinOperationMode.None);
                WriteXmlElementSegment(aXmlWriter, "BankCipheringKey", aSegment);
            }

            // The public user key is written only as a set, keyed on the fingerprint. The exponent
            // and modulus are optional within that set.
            if (m_vbPublicUserKeyFingerprint != null) {
                WriteXmlElementInt(aXmlWriter, "PublicUserKeyNumber", m_nPublicUserKeyNumber);
                WriteXmlElementInt(aXmlWriter, "PublicUserKeyVersion", m_nPublicUserKeyVersion);
                if (m_vbPublicUserKeyExponent != null) WriteXmlElement(aXmlWriter, "PublicUserKeyExponent", Convert.ToBase64String(m_vbPublicUserKeyExponent));
                if (m_vbPublicUserKeyModulus != null) WriteXmlElement(aXmlWriter, "PublicUserKeyModulus", Convert.ToBase64String(m_vbPublicUserKeyModulus));
                WriteXmlElement(aXmlWriter, "PublicUserKeyFingerprint", Convert.ToBase64String(m_vbPublicUserKeyFingerprint));
            }

            // Generic elements follow the named ones. On reading, any unrecognised name lands back
            // in this dictionary.
            foreach (KeyValuePair<string, string> aElement in m_aElements) {
                aXmlWriter.WriteElementString(aElement.Key, aElement.Value);
            }

            // Empty parameter data is not written, so after a reload BPDVersion and UPDVersion
            // read 0 either way.
            if (m_aBPD != null && !m_aBPD.IsEmpty) aXmlWriter.WriteElementString("BankParamData", _GetBPDElement(m_aBPD));
            if (m_aUPD != null && !m_aUPD.IsEmpty) aXmlWriter.WriteElementString("UserParamData", _GetUPDElement(m_aUPD));
        }

        /// <summary>
        /// Populate this object from the specified *System.Xml.XmlReader.*
        /// </summary>
        /// <param name="aXmlReader">Source XML reader.</param>
        public override void ReadXml(XmlReader aXmlReader) {
            try {
                // A missing GUID element gets a fresh GUID. The GUID must come first, because it
                // is read before the loop.
                if (aXmlReader.IsStartElement("ContactGuid")) m_tContactGuid = new Guid(aXmlReader.ReadElementContentAsString());
                else m_tContactGuid = CryUtil.GenerateGuid();

                var vAllowedSecurityFunction = new List<string>();
                var vTanMedia = new List<FinTanMedia>();

                // The loop reads sibling elements until the enclosing end element. Every branch
                // must advance the reader, or the loop never ends.
                while (aXmlReader.NodeType != XmlNodeType.EndElement) {
                    string sElementName = aXmlReader.Name;
                    string sElementValue = null;
                    // An empty element is skipped entirely, so the field keeps its constructor or
                    // initializer value rather than becoming null.
                    if (aXmlReader.IsEmptyElement) aXmlReader.Read();
                    else {
                        switch (sElementName) {
                        case "AllowedSecurityFunction":
                            sElementValue = aXmlReader.ReadElementContentAsString();
                            if (sElementValue == "") sElementValue = null;
                            vAllowedSecurityFunction.Add(sElementValue);
                            break;
                        // This case also accepts a TAN medium written as a nested XML element.
                        case "FinTanMedia":
                            aXmlReader.ReadStartElement();
                            FinTanMedia aTanMedia = new FinTanMedia();
                            aTanMedia.ReadXml(aXmlReader);
                            aXmlReader.ReadEndElement();
                            vTanMedia.Add(aTanMedia);
                            break;
                        case "FinTanMediaBase64":
                            sElementValue = aXmlReader.ReadElementContentAsString();
                            // ReadElementContentAsString has already moved past the element, so
                            // continuing is safe here.
                            if (string.IsNullOrEmpty(sElementValue)) continue;
                            // Content that is not valid base64 yields null from _Base64ToBytes,
                            // and the MemoryStream constructor then throws ArgumentNullException.
                            // That exception is wrapped as an XmlException below.
                            Stream aTanMediaBase64Stream = new MemoryStream(_Base64ToBytes(sElementValue));
                            FinTanMedia aTanMediaBase64 = new FinTanMedia();
                            aTanMediaBase64.Read(aTanMediaBase64Stream);
                            vTanMedia.Add(aTanMediaBase64);
                            break;
                        default:
                            sElementValue = aXmlReader.ReadElementContentAsString();
                            if (string.IsNullOrEmpty(sElementValue)) sElementValue = null;
                            _LoadElement(sElementName, sElementValue);
                            break;
                        }
                    }
                }

                // The arrays are replaced only when at least one entry was read. Otherwise any
                // earlier value is kept.
                if (vAllowedSecurityFunction.Count > 0) m_vsAllowedSecurityFunctions = vAllowedSecurityFunction.ToArray();
                if (vTanMedia.Count > 0) m_vTanMedias = vTanMedia.ToArray();
            }
            catch (ArgumentException x) {
                throw new XmlException(null, x);
            }
        }

        //#############################################################################

        /// <summary>
        /// Begin updating a batch of properties.
        /// </summary>
        /// <remarks>
        /// Calls to BeginUpdate must be matched by subsequent calls to EndUpdate.
        /// </remarks>
        public void BeginUpdate() {
            // This is a nesting counter. Every call must be paired with EndUpdate, or persistence
            // stays suspended.
            m_nSuspendUpdateCount++;
        }

        /// <summary>
        /// End updating a batch of properties.
        /// </summary>
        /// <remarks>
        /// Calls to BeginUpdate must be matched by subsequent calls to EndUpdate.
        /// Pending updates are written to the contact folder when the last EndUpdate is called.
        /// </remarks>
        public void EndUpdate() {
            m_nSuspendUpdateCount--;

            // Pending changes are written once, on the outermost EndUpdate, and only if an update
            // occurred while suspended.
            if (m_aContactFolder != null && m_fUpdate && m_nSuspendUpdateCount == 0) {
                m_aContactFolder.Update(this);
                m_fUpdate = false;
            }
        }

        internal void Update() {
            if (m_aContactFolder != null) {
                // While suspended, the change is only flagged. Without a contact folder, nothing
                // is persisted at all.
                if (m_nSuspendUpdateCount == 0) {
                    m_aContactFolder.Update(this);
                } else {
                    m_fUpdate = true;
                }
            }
        }

        /// <summary>
        /// Retrieve the name of the <c>Contact</c>.
        /// </summary>
        public override string ToString() {
            if (m_sContactName != null) return m_sContactName;
            // Without a name, the result is "bankcode:userid", for example "12345678:user1".
            return m_sBankCode + ":" + m_sUserID;
        }

        private void _LoadElement(string sElementName, string sElementValue) {
            FinSegment aSegment;

            switch (sElementName) {
            // Client Narrow Sense Profile
            case "ContactName": m_sContactName = sElementValue; break;
            case "CountryCode": m_sCountryCode = sElementValue; break;
            case "BankCode": m_sBankCode = sElementValue; break;
            case "UserID": m_sUserID = sElementValue; break;
            case "DefaultCustID": m_sDefaultCustID = sElementValue; break;
            case "FinTSVersion": m_nFinTSVersion = FinUtil.TryParseInt32(sElementValue, 0); break;
            case "StrongCustomerAuthentication": m_nSCA = (FinContactSCA)FinUtil.TryParseInt32(sElementValue, 0); break;
            case "CustSysStat": m_nCustSysStat = FinUtil.TryParseInt32(sElementValue, 1); break;
            case "CustSysID": m_sCustSysID = sElementValue; break;

            case "SignatureID":
                // long.Parse throws on malformed or null text. ArgumentNullException derives from
                // ArgumentException and is caught in ReadXml, where it becomes an XmlException.
                long nSignatureID = long.Parse(sElementValue);
                // A loaded value only ever raises the ID, because the field was already seeded
                // from the clock. A stored ID below the clock value is ignored, and then the
                // loaded flag stays false.
                if (nSignatureID > m_nSignatureID) {
                    m_nSignatureID = nSignatureID;
                    m_fLoadedSignatureID = true;
                }
                break;

            case "SecurityFunction": m_nSecurityFunction = FinUtil.TryParseInt32(sElementValue, 0); break;
            case "TanProcedure": m_sTanProcedure = sElementValue; break;

            case "SecurityProcCode": m_sSecurityProcCode = sElementValue; break;
            case "SecurityProcVersion": m_nSecurityProcVersion = FinUtil.TryParseInt32(sElementValue, 0); break;
            case "SecurityMediaType": m_nSecurityMediaType = (FinSecurityMediaType)FinUtil.TryParseInt32(sElementValue, 0); break;
            case "SecurityMediaID": m_sSecurityMediaID = sElementValue; break;
            case "SecurityMediaClassName": m_sSecurityMediaClassName = sElementValue; break;

            case "BankAuthenticationKey":
                aSegment = _Base64ToSegment(sElementValue);
                // Keys stored as HIISA segments are treated as already active. INKEY segments keep
                // the state they encode.
                if (aSegment.Type == "HIISA") {
                    m_aBankAuthenticationKey = FinSecureKey.ParseHIISA(aSegment);
                    m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active;
                } else {
                    m_aBankAuthenticationKey = FinSecureKey.ParseINKEY(aSegment);
                }
                break;

            case "BankCipheringKey":
                aSegment = _Base64ToSegment(sElementValue);
                if (aSegment.Type == "HIISA") {
                    m_aBankCipheringKey = FinSecureKey.ParseHIISA(aSegment);
                    m_aBankCipheringKey.KeyState = FinSecureKeyState.Active;
                } else {
                    m_aBankCipheringKey = FinSecureKey.ParseINKEY(aSegment);
                }
                break;

            case "PublicUserKeyNumber": m_nPublicUserKeyNumber = FinUtil.TryParseInt32(sElementValue, 0); break;
            case "PublicUserKeyVersion": m_nPublicUserKeyVersion = FinUtil.TryParseInt32(sElementValue, 0); break;
            case "PublicUserKeyExponent": m_vbPublicUserKeyExponent = _Base64ToBytes(sElementValue); break;
            case "PublicUserKeyModulus": m_vbPublicUserKeyModulus = _Base64ToBytes(sElementValue); break;
            case "PublicUserKeyFingerprint": m_vbPublicUserKeyFingerprint = _Base64ToBytes(sElementValue); break;

            // Bank Parameter Data
            case "BankParamData": _SetBPDElement(sElementValue); break;
            case "UserParamData": _SetUPDElement(sElementValue); break;

            case "TanMediasTimestampUtc": DateTime.TryParseExact(sElementValue, "O", null, DateTimeStyles.RoundtripKind, out m_tTanMediasTimestampUtc); break;

            default: _SetElement(sElementName, sElementValue); break;
            }
        }

        //#############################################################################

        private string _GetElement(string sFieldName) {
            string sFieldValue = null;
            m_aElements.TryGetValue(sFieldName, out sFieldValue);

            // Stored empty strings read as absent, so callers only ever see null or a non-empty
            // value.
            if (!string.IsNullOrEmpty(sFieldValue)) return sFieldValue;
            return null;
        }

        private void _SetElement(string sFieldName, string sFieldValue) {
            // Setting null or "" removes the entry, which keeps empty elements out of the XML.
            if (!string.IsNullOrEmpty(sFieldValue)) {
                if (m_aElements.ContainsKey(sFieldName))
                    m_aElements[sFieldName] = sFieldValue;
                else
                    m_aElements.Add(sFieldName, sFieldValue);
            } else {
                m_aElements.Remove(sFieldName);
            }
        }

        //#############################################################################

        private static string _GetBPDElement(FinBankParamData aBPD) {
            if (aBPD == null) return null;
            MemoryStream aStream = new MemoryStream();
            aBPD.Write(aStream);
            return Convert.ToBase64String(aStream.ToArray());
        }

        private void _SetBPDElement(string sBase64Data) {
            Stream aStream = new MemoryStream(Convert.FromBase64String(sBase64Data));
            _SetBPD(FinBankParamData.Read(aStream));
        }

        /// <summary>
        /// Every builder derives from the bank parameter data, so all are dropped and rebuilt
        /// lazily from the new data. User parameter data is left untouched.
        /// </summary>
        private void _SetBPD(FinBankParamData aBPD) {
            m_aBPD = aBPD;
            m_aTanBuilder = null;
            m_aSepaAcctInfoBuilder = null;
            m_aVopOptInBuilder = null;
            m_aVopOptOutBuilder = null;
            m_aVopConfirmBuilder = null;
        }

        //#############################################################################

        private static string _GetUPDElement(FinUserParamData aUPD) {
            if (aUPD == null) return null;

            MemoryStream aStream = new MemoryStream();
            aUPD.Write(aStream);

            byte[] vb = aStream.ToArray();
            return Convert.ToBase64String(vb, 0, vb.Length);
        }

        private void _SetUPDElement(string sBase64Data) {
            Stream aStream = new MemoryStream(Convert.FromBase64String(sBase64Data));
            m_aUPD = FinUserParamData.Read(aStream);
        }

        private void _SetUPD(FinUserParamData aUPD) {
            m_aUPD = aUPD;
        }

        //#############################################################################

        private static FinSegment _Base64ToSegment(string sBase64Data) {
            byte[] vb = Convert.FromBase64String(sBase64Data);

            FinSegment aSegment = new FinSegment();
            aSegment.ParseBytes(vb, 0, vb.Length);
            return aSegment;
        }

        private static byte[] _Base64ToBytes(string sBase64) {
            byte[] vb = null;

            // Missing or invalid base64 both yield null, so callers cannot tell them apart.
            if (!string.IsNullOrEmpty(sBase64)) {
                try {
                    vb = Convert.FromBase64String(sBase64);
                }
                catch {
                    // invalid base64 data is treated as missing
                }
            }
            return vb;
        }

        private byte[] _GetBinaryElement(string sElementName) {
            return _Base64ToBytes(_GetElement(sElementName));
        }

        private void _SetBinaryElement(string sElementName, byte[] vb) {
            if (vb != null) _SetElement(sElementName, Convert.ToBase64String(vb, 0, vb.Length));
            else _SetElement(sElementName, null);
        }

        //#############################################################################

        private void _GetBankKey(ref FinSecureKey aBankKey, FinSecureKeyType nKeyType) {
            // A key already held in memory takes precedence. The medium is asked only when none is
            // held and the medium is unlocked.
            if (aBankKey == null && m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated) {
                aBankKey = m_aSecurityMedia.ObtainKey(this, nKeyType, 999, 999);
                // The key is persisted once it has been obtained, so later loads can restore it
                // without the medium.
                if (aBankKey != null) Update();
            }
        }

        private static IFinSecurityMedia _CreateKeyFileSecurityMediaClass(string sClassName) {
            IFinSecurityMedia aSecurityMedia = null;

            switch (sClassName) {
            case "Galvira.FinTS.FinSecurityMediaRDH": aSecurityMedia = new FinSecurityMediaRDH(); break;
            case "Galvira.FinTS.FinSecurityMediaRDH2": aSecurityMedia = new FinSecurityMediaRDH2(); break;
            }

            return aSecurityMedia;
        }

        private static IFinSecurityMedia _CreateSmartCardSecurityMediaClass(string sClassName) {
            // The smart-card assembly is loaded by name at runtime. A class name it does not
            // contain, or a type that is not a medium, yields null.
            Assembly aAssembly = Assembly.Load(new AssemblyName("Galvira.FinTS.SmartCard"));
            return aAssembly.CreateInstance(sClassName) as IFinSecurityMedia;
        }

        //#############################################################################

        private void _ResetContact() {
            // A reset also removes the globally stored customer-system ID, so no other instance of
            // this contact keeps using it.
            if (g_aCustSys != null) g_aCustSys.StoreCustSysId(m_tContactGuid, null);

            m_sCustSysID = null;
            // A new signature ID is taken from the clock, and the loaded flag is cleared, so
            // signatures are no longer persisted individually.
            m_nSignatureID = _NextSignatureID();
            m_fLoadedSignatureID = false;

            m_aBPD = null;
            m_aUPD = null;
            m_vsAllowedSecurityFunctions = null;
            m_vTanMedias = null;

            m_aTanBuilder = null;
            m_aSepaAcctInfoBuilder = null;
            m_aVopOptInBuilder = null;
            m_aVopOptOutBuilder = null;
            m_aVopConfirmBuilder = null;
            // The cached PIN belonged to the old account data and is dropped as well.
            m_sPinCache = null;

            Update();
        }

        //#############################################################################

        private static long _NextSignatureID() {
            // Seconds elapsed since 1-Jan-2012 UTC
            DateTime aBaseTime = new DateTime(2012, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // This counts whole seconds since the base time. For example, one day after it gives
            // 86400. The default field value and every reset draw on this, so a fresh contact
            // starts near the current time rather than at zero.
            return (long)(DateTime.UtcNow - aBaseTime).TotalSeconds;
        }

//#############################################################################

        static FinContact() {
            // The default contact name is loaded once per process from the text resources.
            g_sDefaultContactName = Txt.Get("FinContact_DefaultName");
        }

        private Guid m_tContactGuid;

        private static string g_sDefaultContactName;

        private string m_sContactName;

        private string m_sCountryCode;
        private string m_sBankCode;
        private string m_sUserID;
        private string m_sDefaultCustID;
        private int m_nFinTSVersion;
        private FinContactSCA m_nSCA;

        private FinBankParamData m_aBPD;
        private FinUserParamData m_aUPD;
        private string[] m_vsAllowedSecurityFunctions;
        private FinTanMedia[] m_vTanMedias;
        private DateTime m_tTanMediasTimestampUtc;

        private FinTanBuilder m_aTanBuilder;

        private FinSepaAcctInfoBuilder m_aSepaAcctInfoBuilder;
        private FinVopVerificationOptInBuilder m_aVopOptInBuilder;
        private FinVopVerificationOptOutBuilder m_aVopOptOutBuilder;
        private FinVopConfirmationBuilder m_aVopConfirmBuilder;

        private int m_nCustSysStat = 1;

        private static IFinCustomerSystem g_aCustSys;

        private string m_sCustSysID;
        private bool m_fLoadedSignatureID;
        /// <summary>
        /// This seeds the ID from the clock, so a new contact never starts below IDs already used
        /// within the same time base.
        /// </summary>
        private long m_nSignatureID = _NextSignatureID();

        private IFinSecurityMedia m_aSecurityMedia;
        private FinSecurityMediaType m_nSecurityMediaType;
        private string m_sSecurityMediaID;
        private string m_sSecurityMediaClassName;

        private string m_sSecurityProcCode;
        private int m_nSecurityProcVersion;
        private int m_nSecurityFunction;
        private string m_sTanProcedure;

        private int m_nPublicUserKeyNumber;
        private int m_nPublicUserKeyVersion;
        private byte[] m_vbPublicUserKeyExponent;
        private byte[] m_vbPublicUserKeyModulus;
        private byte[] m_vbPublicUserKeyFingerprint;

        /// <summary>
        /// Bank cipher key for encryption of messages send to the bank.
        /// </summary>
        private FinSecureKey m_aBankCipheringKey;

        /// <summary>
        /// Bank authentication key for validation of bank messages.
        /// </summary>
        private FinSecureKey m_aBankAuthenticationKey;

        private string m_sPIN;

        private const int PINCACHETIMEOUT = 2 * 60 * 1000;  // expire after 2 minutes

        private string m_sPinCache;
        private int m_nPinAge;

        private IFinContactFolder m_aContactFolder;

        private Dictionary<string, string> m_aElements = new Dictionary<string, string>();

        private int m_nSuspendUpdateCount;
        private bool m_fUpdate;

        private Dictionary<string, string> m_vCustomHeaderValues = new Dictionary<string, string>();
    }
}
