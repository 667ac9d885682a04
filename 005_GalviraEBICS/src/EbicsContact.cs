// EbicsContact, the EBICS subscriber (bank URL, host, partner and user IDs, key versions,
// the user's and the bank's public keys, the security medium that holds the private keys, spooler settings),
// with the members its callers use: sending orders, the key management orders, the INI letter, saving and loading.
namespace Galvira.EBICS
{
	using System;
	using System.IO;
	using System.Xml;
	using Galvira.Printing;

	//----------------------------------------------------------------------------------------
	public class EbicsContact : EbicsElement
	{
		/// <summary>
		/// Name of the root element that BuildXml writes and ParseXml requires; ParseXml rejects an
		/// element with any other local name.
		/// </summary>
		private const string ROOTTAG = "EbicsContact";

		/// <summary>
		/// Set to a new value for every constructed contact. Loading replaces it from the XML, or
		/// creates a fresh one when the element is missing.
		/// </summary>
		private Guid m_tContactGuid;
		private string m_sContactName;
		private string m_sCountryCode;
		private string m_sHostID;
		private string m_sHostURL;
		private string m_sPartnerID;
		private string m_sUserID;
		private string m_sSystemID;
		/// <summary>
		/// EBICS version of the contact; Save(string) writes the file in this version's namespace.
		/// </summary>
		private EbicsVersion m_nVersion;
		private EbicsSecurityCode m_nSignatureVersion;
		private EbicsSecurityCode m_nAuthenticationVersion;
		private EbicsSecurityCode m_nEncryptionVersion;
		private EbicsSecurityMediumType m_nSecurityMediumType;
		private string m_sSecurityMediumID;
		/// <summary>
		/// Full type name of the adopted medium class. CreateSecurityMedium compares it with the
		/// built-in class names or passes it on to the medium factories.
		/// </summary>
		private string m_sSecurityMediumClass;
		private string m_sSecurityMedium;
		private bool m_fUsesCertificates;
		private int m_nDefaultCertValidityYears;
		private bool m_fIniLetterNeeded;
		/// <summary>
		/// The constructor leaves this at DateTime.MinValue, the default of the type, and BuildXml
		/// and the property docs treat that value as not sent.
		/// </summary>
		private DateTime m_tDateTimeINI;
		private DateTime m_tDateTimeHIA;
		private EbicsAuthorisationLevel m_nDefaultAuthorisationLevel;
		/// <summary>
		/// Only public key information is held here; the matching private keys stay on the security
		/// medium and are written there by _StoreKeys or CopyPrivKeys.
		/// </summary>
		private EbicsPubKeyInfo m_aUserSignaturePubKey;
		private EbicsPubKeyInfo m_aUserAuthenticationPubKey;
		private EbicsPubKeyInfo m_aUserEncryptionPubKey;
		private EbicsPubKeyInfo m_aBankAuthenticationPubKey;
		private EbicsPubKeyInfo m_aBankEncryptionPubKey;
		private EbicsParameters m_vParameters;
		/// <summary>
		/// Lazily built cache behind ServiceMap. Null means the map is not built yet or could not
		/// be built; CountryCode and ParseXml reset it.
		/// </summary>
		private EbicsServiceMap m_aServiceMap;
		private EbicsFileSpoolerActions m_nSpoolerActions;
		private string m_sSpoolerOrderTypeC52;
		private string m_sSpoolerOrderTypeC53;
		private string m_sSpoolerOrderTypeC54;
		private string m_sSpoolerOrderTypeHAC;
		private string m_sSpoolerSecret;
		private IEbicsContactFolder m_aContactFolder;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; it never drops below zero because EndUpdate only
		/// decrements a positive count.
		/// </summary>
		private int m_nUpdateCount;
		/// <summary>
		/// Set by every setter through _Changed, and also by parameter edits. Cleared when
		/// EndUpdate hands the contact to its folder and at the end of ParseXml.
		/// </summary>
		private bool m_fChanged;

		//------------------------------------------------------------------------------------
		public EbicsContact()
		{
			m_tContactGuid = Guid.NewGuid();
			m_nVersion = EbicsVersion.Default;
			m_nSignatureVersion = EbicsSecurityCode.A006;
			m_nAuthenticationVersion = EbicsSecurityCode.X002;
			m_nEncryptionVersion = EbicsSecurityCode.E002;
			// The loader uses the same value when the file has no SecurityMedium element.
			m_sSecurityMedium = "0000";
			m_nDefaultCertValidityYears = 5;
			m_nDefaultAuthorisationLevel = EbicsAuthorisationLevel.Null;
			m_vParameters = new EbicsParameters();
			// Edits to the parameter collection mark the contact as changed, just as any setter
			// does. ParseXml clears and refills this same instance, so the subscription made here
			// stays in place.
			m_vParameters.Changed += (s, e) => _Changed();
		}

		//------------------------------------------------------------------------------------
		// Identity and bank access
		//------------------------------------------------------------------------------------
		public Guid ContactGuid
		{
			get { return m_tContactGuid; }
			set { m_tContactGuid = value; _Changed(); }
		}

		public string ContactName
		{
			get { return m_sContactName; }
			set { m_sContactName = value; _Changed(); }
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
			// The service map depends on the country, so the cached map is dropped here and
			// rebuilt on the next ServiceMap read.
			set { m_sCountryCode = value; m_aServiceMap = null; _Changed(); }
		}

		public string HostID
		{
			get { return m_sHostID; }
			set
			{
				string sID = EbicsUtil.Trim(value);
				// A null ID skips validation, so the host ID can be cleared. An invalid ID throws
				// before the field changes.
				if (sID != null && !EbicsUtil.IsValidHostID(sID)) throw new ArgumentException("HostID");
				m_sHostID = sID;
				_Changed();
			}
		}

		public string HostURL
		{
			get { return m_sHostURL; }
			set { m_sHostURL = EbicsUtil.Trim(value); _Changed(); }
		}

		public string PartnerID
		{
			get { return m_sPartnerID; }
			set { m_sPartnerID = EbicsUtil.Trim(value); _Changed(); }
		}

		public string UserID
		{
			get { return m_sUserID; }
			set { m_sUserID = EbicsUtil.Trim(value); _Changed(); }
		}

		public string SystemID
		{
			get { return m_sSystemID; }
			set { m_sSystemID = EbicsUtil.Trim(value); _Changed(); }
		}

		public EbicsVersion Version
		{
			get { return m_nVersion; }
			set { m_nVersion = value; _Changed(); }
		}

		public EbicsSecurityCode SignatureVersion
		{
			get { return m_nSignatureVersion; }
			set { m_nSignatureVersion = value; _Changed(); }
		}

		public EbicsSecurityCode AuthenticationVersion
		{
			get { return m_nAuthenticationVersion; }
			set { m_nAuthenticationVersion = value; _Changed(); }
		}

		public EbicsSecurityCode EncryptionVersion
		{
			get { return m_nEncryptionVersion; }
			set { m_nEncryptionVersion = value; _Changed(); }
		}

		public EbicsAuthorisationLevel DefaultAuthorisationLevel
		{
			get { return m_nDefaultAuthorisationLevel; }
			set { m_nDefaultAuthorisationLevel = value; _Changed(); }
		}

		public EbicsParameters Parameters
		{
			get { return m_vParameters; }
		}

		/// <summary>The order types of the contact's country (the default map where the country has none).</summary>
		public EbicsServiceMap ServiceMap
		{
			get
			{
				// The map is built only on the first read after a reset. With no country code the
				// default map is returned and nothing is cached.
				if (m_aServiceMap == null && m_sCountryCode != null)
				{
					try
					{
						m_aServiceMap = EbicsServiceMap.CreateServiceMap(m_sCountryCode);
					}
					catch (ArgumentException)
					{
						// An unknown country leaves the cache null, so Default is returned and
						// creation is tried again on the next read.
						m_aServiceMap = null;
					}
				}
				return m_aServiceMap ?? EbicsServiceMap.Default;
			}
		}

		/// <summary>The folder that stores this contact; EndUpdate writes changes back to it.</summary>
		public IEbicsContactFolder ContactFolder
		{
			// Without a folder, EndUpdate still clears the changed flag but stores the contact
			// nowhere.
			get { return m_aContactFolder; }
			set { m_aContactFolder = value; }
		}

		//------------------------------------------------------------------------------------
		// Security medium
		//------------------------------------------------------------------------------------
		public EbicsSecurityMediumType SecurityMediumType
		{
			get { return m_nSecurityMediumType; }
			set { m_nSecurityMediumType = value; _Changed(); }
		}

		public string SecurityMediumID
		{
			get { return m_sSecurityMediumID; }
			set { m_sSecurityMediumID = value; _Changed(); }
		}

		/// <summary>The EBICS SecurityMedium code sent with requests (4 digits).</summary>
		public string SecurityMedium
		{
			get { return m_sSecurityMedium; }
			set { m_sSecurityMedium = value; _Changed(); }
		}

		public bool UsesCertificates
		{
			get { return m_fUsesCertificates; }
			set { m_fUsesCertificates = value; _Changed(); }
		}

		public int DefaultCertValidityYears
		{
			get { return m_nDefaultCertValidityYears; }
			set { m_nDefaultCertValidityYears = value; _Changed(); }
		}

		/// <summary>Takes over the medium's type, ID and class, so CreateSecurityMedium opens it again.</summary>
		public void AdoptSecurityMedium(IEbicsSecurityMedium aSecurityMedium)
		{
			if (aSecurityMedium == null) throw new ArgumentNullException("aSecurityMedium");
			// The bracket stores the contact once for all medium fields. Inside an outer
			// BeginUpdate, as in ImportKeys, the store waits for the outer EndUpdate.
			BeginUpdate();
			m_nSecurityMediumType = aSecurityMedium.SecurityMediumType;
			m_sSecurityMediumID = aSecurityMedium.SecurityMediumID;
			m_sSecurityMediumClass = aSecurityMedium.GetType().FullName;
			// A medium without its own code leaves the contact's current SecurityMedium value in
			// place.
			if (aSecurityMedium.SecurityMedium != null)
			{
				m_sSecurityMedium = aSecurityMedium.SecurityMedium;
			}
			_Changed();
			EndUpdate();
		}

		/// <summary>Drops the contact's security medium (not the keys it holds).</summary>
		public void ExpulseSecurityMedium()
		{
			BeginUpdate();
			// Type Undefined makes CreateSecurityMedium return null, and it lets
			// AdoptSecurityKeyFile take a file even when fAllowExpulsion is false.
			m_nSecurityMediumType = EbicsSecurityMediumType.Undefined;
			m_sSecurityMediumID = null;
			m_sSecurityMediumClass = null;
			_Changed();
			EndUpdate();
		}

		/// <summary>A new instance of the contact's security medium (not yet selected), or null.</summary>
		public IEbicsSecurityMedium CreateSecurityMedium()
		{
			switch (m_nSecurityMediumType)
			{
				// The class name picks the built-in contact medium or void medium. A null class
				// counts as the void medium, so contacts saved without a class still open.
				case EbicsSecurityMediumType.Void:
					if (m_sSecurityMediumClass == EbicsSecurityMediumContact.CLASSNAME)
					{
						return new EbicsSecurityMediumContact(this);
					}
					if (m_sSecurityMediumClass == null || m_sSecurityMediumClass == EbicsSecurityMediumVoid.CLASSNAME)
					{
						return new EbicsSecurityMediumVoid(this);
					}
					// Any other class name is resolved by the factory together with this
					// assembly's name.
					return EbicsSecurityMedium.CreateSecurityMediumVoid(this, typeof(EbicsContact).Assembly.GetName().Name, m_sSecurityMediumClass);

				case EbicsSecurityMediumType.File:
					// File and smart card media are created without a contact. ExportKeys and
					// ImportKeys then open them through Select with SecurityMediumID.
					return EbicsSecurityMedium.CreateSecurityMediumKeyFile(null, m_sSecurityMediumClass);

				case EbicsSecurityMediumType.SmartCard:
					return EbicsSecurityMedium.CreateSecurityMediumSmartCard(null, m_sSecurityMediumClass);

				default:
					return null;
			}
		}

		/// <summary>Makes the key file the contact's medium; false with a message where it is not usable.</summary>
		public bool AdoptSecurityKeyFile(string sFileName, string sPassword, bool fAllowExpulsion, bool fAllowAmbiguity, out string sErrorMessage)
		{
			sErrorMessage = null;
			if (string.IsNullOrEmpty(sFileName)) throw new ArgumentException("sFileName");
			// The current medium is kept unless the caller allows replacing it; a contact with
			// type Undefined always passes this check.
			if (!fAllowExpulsion && m_nSecurityMediumType != EbicsSecurityMediumType.Undefined)
			{
				sErrorMessage = Txt.Get("EbicsContact_SecurityMediumInUse");
				return false;
			}
			// The file's format decides the medium class. When no class recognises the file, the
			// error text is built with BadSecurityMediaID.
			string sClass = EbicsSecurityMedium.DetectSecurityMediumKeyFile(sFileName);
			IEbicsSecurityMedium aMedium = sClass != null ? EbicsSecurityMedium.CreateSecurityMediumKeyFile(null, sClass) : null;
			if (aMedium == null || !aMedium.Select(sFileName))
			{
				sErrorMessage = EbicsSecurityMediumError.GetErrorText(EbicsSecurityMediumType.File, sFileName,
					aMedium != null ? aMedium.LastError : EbicsSecurityMediumErrorCode.BadSecurityMediaID);
				return false;
			}
			try
			{
				// Once Select has succeeded, the finally block releases the medium on every path,
				// including a failed password.
				if (!aMedium.Authenticate(sPassword))
				{
					sErrorMessage = EbicsSecurityMediumError.GetErrorText(EbicsSecurityMediumType.File, sFileName, aMedium.LastError);
					return false;
				}
				AdoptSecurityMedium(aMedium);
				// The file name replaces the ID taken from the medium. This setter runs after
				// AdoptSecurityMedium's EndUpdate has stored the contact, so this change stays
				// pending until the next EndUpdate.
				SecurityMediumID = sFileName;
			}
			finally
			{
				aMedium.Release();
			}
			return true;
		}

		/// <summary>Copies the private keys into a new key file; with fAdoptKeyFile the file becomes the medium.</summary>
		public EbicsSecurityMediumErrorCode ExportKeys(string sFileName, string sContactPassword, string sKeyFilePassword, bool fAdoptKeyFile)
		{
			// The source is the contact's own medium, opened with its stored ID. The destination
			// is always a new key file of class EbicsSecurityMediumFileSMB.
			IEbicsSecurityMedium aSource = CreateSecurityMedium();
			if (aSource == null) return EbicsSecurityMediumErrorCode.NoSecurityMedia;
			IEbicsSecurityMedium aDest = new EbicsSecurityMediumFileSMB();
			try
			{
				// Authenticate runs only after Select has succeeded. Either failure returns that
				// medium's error code, and the finally block still releases both media.
				if (!aSource.Select(m_sSecurityMediumID) || !aSource.Authenticate(sContactPassword)) return aSource.LastError;
				if (!aDest.Create(sFileName, sKeyFilePassword)) return aDest.LastError;
				// Copying starts only once both media are open, so a failed Select, password or
				// Create returns before any key is copied.
				EbicsPrivKey.CopyPrivKeys(this, aSource, aDest);
				if (fAdoptKeyFile)
				{
					// Adopting the destination switches the medium's type, class and ID to the new
					// file, and the file name then replaces the ID.
					AdoptSecurityMedium(aDest);
					SecurityMediumID = sFileName;
				}
			}
			finally
			{
				aSource.Release();
				aDest.Release();
			}
			return EbicsSecurityMediumErrorCode.Success;
		}

		/// <summary>Copies the private keys of the contact's key file into the contact itself (a void medium
		/// with the same password) and makes that its medium.</summary>
		public EbicsSecurityMediumErrorCode ImportKeys(string sPassword)
		{
			// Only a key-file medium can be imported; any other medium type throws.
			if (m_nSecurityMediumType != EbicsSecurityMediumType.File) throw new InvalidOperationException();
			IEbicsSecurityMedium aExternal = CreateSecurityMedium();
			if (aExternal == null) return EbicsSecurityMediumErrorCode.NoSecurityMedia;
			try
			{
				if (!aExternal.Select(m_sSecurityMediumID) || !aExternal.Authenticate(sPassword)) return aExternal.LastError;
				// Inside this outer bracket, the adoption below does not store on its own
				// EndUpdate. The store happens once at the EndUpdate in finally, which runs even
				// if copying throws.
				BeginUpdate();
				try
				{
					// The internal void medium gets the file's password, so the imported keys open
					// afterwards with the same password.
					EbicsSecurityMediumVoid aInternal = new EbicsSecurityMediumVoid(this);
					aInternal.Create(null, sPassword);
					EbicsPrivKey.CopyPrivKeys(this, aExternal, aInternal);
					AdoptSecurityMedium(aInternal);
					aInternal.Release();
				}
				finally
				{
					EndUpdate();
				}
			}
			finally
			{
				aExternal.Release();
			}
			return EbicsSecurityMediumErrorCode.Success;
		}

		//------------------------------------------------------------------------------------
		// Keys
		//------------------------------------------------------------------------------------
		public EbicsPubKeyInfo UserSignaturePubKey
		{
			get { return m_aUserSignaturePubKey; }
			set { m_aUserSignaturePubKey = value; _Changed(); }
		}

		public EbicsPubKeyInfo UserAuthenticationPubKey
		{
			get { return m_aUserAuthenticationPubKey; }
			set { m_aUserAuthenticationPubKey = value; _Changed(); }
		}

		public EbicsPubKeyInfo UserEncryptionPubKey
		{
			get { return m_aUserEncryptionPubKey; }
			set { m_aUserEncryptionPubKey = value; _Changed(); }
		}

		public EbicsPubKeyInfo BankAuthenticationPubKey
		{
			get { return m_aBankAuthenticationPubKey; }
			set { m_aBankAuthenticationPubKey = value; _Changed(); }
		}

		public EbicsPubKeyInfo BankEncryptionPubKey
		{
			get { return m_aBankEncryptionPubKey; }
			set { m_aBankEncryptionPubKey = value; _Changed(); }
		}

		public bool HaveUserKeys
		{
			// All three user keys must be present; CanCreateIniLetter depends on this.
			get { return m_aUserSignaturePubKey != null && m_aUserAuthenticationPubKey != null && m_aUserEncryptionPubKey != null; }
		}

		public bool HaveBankKeys
		{
			// Both bank keys must be present. _AcceptBankKeys only ever sets them as a pair.
			get { return m_aBankAuthenticationPubKey != null && m_aBankEncryptionPubKey != null; }
		}

		public bool IniLetterNeeded
		{
			get { return m_fIniLetterNeeded; }
			set { m_fIniLetterNeeded = value; _Changed(); }
		}

		/// <summary>When INI was sent (MinValue: not yet).</summary>
		public DateTime DateTimeINI
		{
			get { return m_tDateTimeINI; }
			set { m_tDateTimeINI = value; _Changed(); }
		}

		/// <summary>When HIA was sent (MinValue: not yet).</summary>
		public DateTime DateTimeHIA
		{
			get { return m_tDateTimeHIA; }
			set { m_tDateTimeHIA = value; _Changed(); }
		}

		//------------------------------------------------------------------------------------
		// File spooler
		//------------------------------------------------------------------------------------
		public EbicsFileSpoolerActions SpoolerActions
		{
			get { return m_nSpoolerActions; }
			set { m_nSpoolerActions = value; _Changed(); }
		}

		public string SpoolerOrderTypeC52
		{
			get { return m_sSpoolerOrderTypeC52; }
			set { m_sSpoolerOrderTypeC52 = value; _Changed(); }
		}

		public string SpoolerOrderTypeC53
		{
			get { return m_sSpoolerOrderTypeC53; }
			set { m_sSpoolerOrderTypeC53 = value; _Changed(); }
		}

		public string SpoolerOrderTypeC54
		{
			get { return m_sSpoolerOrderTypeC54; }
			set { m_sSpoolerOrderTypeC54 = value; _Changed(); }
		}

		public string SpoolerOrderTypeHAC
		{
			get { return m_sSpoolerOrderTypeHAC; }
			set { m_sSpoolerOrderTypeHAC = value; _Changed(); }
		}

		/// <summary>The spooler password, encrypted (EbicsFileSpooler keeps it).</summary>
		public string SpoolerSecret
		{
			get { return m_sSpoolerSecret; }
			set { m_sSpoolerSecret = value; _Changed(); }
		}

		//------------------------------------------------------------------------------------
		// Change tracking
		//------------------------------------------------------------------------------------
		public void BeginUpdate()
		{
			m_nUpdateCount++;
		}

		/// <summary>The last EndUpdate stores a changed contact in its folder.</summary>
		public void EndUpdate()
		{
			// Worked example: ImportKeys calls BeginUpdate (count 1) and AdoptSecurityMedium
			// raises it to 2. Adopt's EndUpdate drops it to 1 without storing, and the final
			// EndUpdate reaches 0 and calls Update once. A setter used outside any bracket only
			// marks the contact, and the next EndUpdate that reaches 0 stores it.
			if (m_nUpdateCount > 0) m_nUpdateCount--;
			if (m_nUpdateCount == 0 && m_fChanged)
			{
				m_fChanged = false;
				// With no folder set, the flag is still cleared, so that change is not stored.
				m_aContactFolder?.Update(this);
			}
		}

		private void _Changed()
		{
			m_fChanged = true;
		}

		//------------------------------------------------------------------------------------
		// Orders
		//------------------------------------------------------------------------------------
		public EbicsErrorClass Send(EbicsOrder aOrder, IEbicsSecurityMedium aSecurityMedium)
		{
			// Uses the transport from EbicsTransportFactory.
			return Send(aOrder, aSecurityMedium, null);
		}

		/// <summary>Runs the order's transaction with the bank (the medium gives the keys to decrypt and
		/// to sign the requests); the default transport where none is given.</summary>
		public EbicsErrorClass Send(EbicsOrder aOrder, IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport)
		{
			if (aOrder == null) throw new ArgumentNullException("aOrder");
			// A null medium gives null operations to the transaction. The encryption version
			// selects the operations that decrypt, and the authentication version selects those
			// that sign requests.
			IEbicsSecurityOperations aDecrypt = aSecurityMedium?.GetSecurityOperations(this, m_nEncryptionVersion);
			IEbicsSecurityOperations aAuthSign = aSecurityMedium?.GetSecurityOperations(this, m_nAuthenticationVersion);
			EbicsTransaction aTransaction = new EbicsTransaction(this, aOrder, aDecrypt, aAuthSign);
			// When the caller passes no transport, a new one is created from the factory for this
			// single transaction.
			return aTransaction.Execute(aTransport ?? EbicsTransportFactory.CreateTransport());
		}

		public EbicsSecurityMediumErrorCode Sign(EbicsOrder aOrder, IEbicsSecurityMedium aSecurityMedium)
		{
			if (aOrder == null) throw new ArgumentNullException("aOrder");
			// The order signs itself with the contact's data and the medium's keys; the result is
			// the medium's error code.
			return aOrder.Sign(this, aSecurityMedium);
		}

		/// <summary>Sends the user's signature key (INI); on success the contact keeps the key and the date.</summary>
		public EbicsOrderINI SendUserKey(IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport = null)
		{
			// The order reads the signature key from the medium. The contact keeps that key even
			// if sending fails, and only a result ranked below RecoverableError records the send
			// time.
			EbicsOrderINI aOrder = new EbicsOrderINI(this, aSecurityMedium);
			BeginUpdate();
			try
			{
				UserSignaturePubKey = aOrder.UserSignaturePubKey;
				if (Send(aOrder, aSecurityMedium, aTransport) < EbicsErrorClass.RecoverableError)
				{
					// Local time. A value other than MinValue marks INI as sent, and BuildXml
					// saves it.
					DateTimeINI = DateTime.Now;
				}
			}
			finally
			{
				EndUpdate();
			}
			return aOrder;
		}

		/// <summary>Sends the user's authentication and encryption keys (HIA).</summary>
		public EbicsOrderHIA SendSystemKeys(IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport = null)
		{
			EbicsOrderHIA aOrder = new EbicsOrderHIA(this, aSecurityMedium);
			BeginUpdate();
			try
			{
				// As with INI, both keys are kept before sending and the date is set only on
				// success.
				UserAuthenticationPubKey = aOrder.UserAuthenticationPubKey;
				UserEncryptionPubKey = aOrder.UserEncryptionPubKey;
				if (Send(aOrder, aSecurityMedium, aTransport) < EbicsErrorClass.RecoverableError)
				{
					DateTimeHIA = DateTime.Now;
				}
			}
			finally
			{
				EndUpdate();
			}
			return aOrder;
		}

		/// <summary>Downloads the bank's keys (HPB) and keeps them.</summary>
		public EbicsOrderHPB DownloadBankKeys(IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport = null)
		{
			EbicsOrderHPB aOrder = new EbicsOrderHPB();
			// The bank keys are taken only when the transaction result ranks below
			// RecoverableError.
			if (Send(aOrder, aSecurityMedium, aTransport) < EbicsErrorClass.RecoverableError)
			{
				_AcceptBankKeys(aOrder);
			}
			return aOrder;
		}

		private void _AcceptBankKeys(EbicsOrderHPB aOrder)
		{
			// The response must contain both bank keys; otherwise the stored bank keys stay as
			// they were.
			if (aOrder.AuthenticationPubKeyInfo == null || aOrder.EncryptionPubKeyInfo == null) return;
			BeginUpdate();
			BankAuthenticationPubKey = aOrder.AuthenticationPubKeyInfo;
			BankEncryptionPubKey = aOrder.EncryptionPubKeyInfo;
			EndUpdate();
		}

		/// <summary>Blocks the user's keys at the bank (SPR).</summary>
		public EbicsOrderSPR BlockKeys(IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport = null)
		{
			EbicsOrderSPR aOrder = new EbicsOrderSPR();
			// A signing failure returns null and sends nothing. The transaction result is not
			// checked here, so callers read the outcome from the returned order.
			EbicsSecurityMediumErrorCode nError = aOrder.Sign(this, aSecurityMedium);
			if (nError != EbicsSecurityMediumErrorCode.Success) return null;
			Send(aOrder, aSecurityMedium, aTransport);
			return aOrder;
		}

		/// <summary>Replaces the signature key with a new one of nSignatureVersion (PUB).</summary>
		public EbicsOrder ChangeUserKey(IEbicsSecurityMedium aSecurityMedium, EbicsSecurityCode nSignatureVersion, IEbicsTransport aTransport = null)
		{
			// The new private key exists only in memory until the bank accepts the PUB order.
			EbicsPrivKey aSigKey = _GenerateKey(nSignatureVersion);
			EbicsOrderPUB aOrder = new EbicsOrderPUB(this, aSigKey.GetPublicKeyInfo());
			// On a signing or sending failure the order is returned, and both the contact and the
			// medium keep the old key.
			if (!_SendKeyChange(aOrder, aSecurityMedium, aTransport)) return aOrder;
			// Keys are stored on the medium before the contact changes. If the medium cannot store
			// keys, the NotSupportedException leaves the contact's versions and public keys
			// unchanged.
			_StoreKeys(aSecurityMedium, aSigKey);
			BeginUpdate();
			// The version and the public key change inside one bracket, so the folder receives
			// them in a single store.
			SignatureVersion = nSignatureVersion;
			UserSignaturePubKey = aSigKey.GetPublicKeyInfo();
			EndUpdate();
			return aOrder;
		}

		/// <summary>Replaces the authentication and encryption keys (HCA).</summary>
		public EbicsOrder ChangeSystemKeys(IEbicsSecurityMedium aSecurityMedium, EbicsSecurityCode nAuthenticationVersion, EbicsSecurityCode nEncryptionVersion, IEbicsTransport aTransport = null)
		{
			EbicsPrivKey aAuthKey = _GenerateKey(nAuthenticationVersion);
			// Each key gets its own version's default length; the authentication and encryption
			// codes may differ.
			EbicsPrivKey aEncKey = _GenerateKey(nEncryptionVersion);
			EbicsOrderHCA aOrder = new EbicsOrderHCA(this, aAuthKey.GetPublicKeyInfo(), aEncKey.GetPublicKeyInfo());
			// Same rule as in ChangeUserKey: a failure returns the order and keeps the old keys
			// everywhere.
			if (!_SendKeyChange(aOrder, aSecurityMedium, aTransport)) return aOrder;
			_StoreKeys(aSecurityMedium, aAuthKey, aEncKey);
			BeginUpdate();
			AuthenticationVersion = nAuthenticationVersion;
			EncryptionVersion = nEncryptionVersion;
			UserAuthenticationPubKey = aAuthKey.GetPublicKeyInfo();
			UserEncryptionPubKey = aEncKey.GetPublicKeyInfo();
			EndUpdate();
			return aOrder;
		}

		/// <summary>Replaces all three user keys at once (HCS).</summary>
		public EbicsOrder ChangeKeys(IEbicsSecurityMedium aSecurityMedium, EbicsSecurityCode nSignatureVersion, EbicsSecurityCode nAuthenticationVersion, EbicsSecurityCode nEncryptionVersion, IEbicsTransport aTransport = null)
		{
			EbicsPrivKey aSigKey = _GenerateKey(nSignatureVersion);
			EbicsPrivKey aAuthKey = _GenerateKey(nAuthenticationVersion);
			EbicsPrivKey aEncKey = _GenerateKey(nEncryptionVersion);
			// HCS takes the keys in the order authentication, encryption, signature, which differs
			// from the order in which they were generated above.
			EbicsOrderHCS aOrder = new EbicsOrderHCS(this, aAuthKey.GetPublicKeyInfo(), aEncKey.GetPublicKeyInfo(), aSigKey.GetPublicKeyInfo());
			if (!_SendKeyChange(aOrder, aSecurityMedium, aTransport)) return aOrder;
			// All three private keys go to the medium before any contact field changes.
			_StoreKeys(aSecurityMedium, aSigKey, aAuthKey, aEncKey);
			BeginUpdate();
			SignatureVersion = nSignatureVersion;
			AuthenticationVersion = nAuthenticationVersion;
			EncryptionVersion = nEncryptionVersion;
			UserSignaturePubKey = aSigKey.GetPublicKeyInfo();
			UserAuthenticationPubKey = aAuthKey.GetPublicKeyInfo();
			UserEncryptionPubKey = aEncKey.GetPublicKeyInfo();
			EndUpdate();
			return aOrder;
		}

		private static EbicsPrivKey _GenerateKey(EbicsSecurityCode nCode)
		{
			// The key length is the default that EbicsSecurity gives for the code.
			return EbicsPrivKey.Generate(nCode, new EbicsSecurity(nCode).DefaultKeyLength);
		}

		private bool _SendKeyChange(EbicsOrder aOrder, IEbicsSecurityMedium aSecurityMedium, IEbicsTransport aTransport)
		{
			// Signing comes first, and any signing error counts as a failure with nothing sent.
			// Sending counts as success when the result ranks below RecoverableError.
			if (aOrder.Sign(this, aSecurityMedium) != EbicsSecurityMediumErrorCode.Success) return false;
			return Send(aOrder, aSecurityMedium, aTransport) < EbicsErrorClass.RecoverableError;
		}

		private void _StoreKeys(IEbicsSecurityMedium aSecurityMedium, params EbicsPrivKey[] vKeys)
		{
			// Only media that implement IEbicsSecurityMediumPrivKeys can take new keys; each key
			// is stored for this contact in turn.
			IEbicsSecurityMediumPrivKeys aPrivKeys = aSecurityMedium as IEbicsSecurityMediumPrivKeys;
			if (aPrivKeys == null) throw new NotSupportedException("The security medium does not store keys.");
			foreach (EbicsPrivKey aKey in vKeys)
			{
				aPrivKeys.StorePrivKey(this, aKey);
			}
		}

		//------------------------------------------------------------------------------------
		// INI letter
		//------------------------------------------------------------------------------------
		/// <summary>An INI letter can be made once the user's three public keys are there.</summary>
		public bool CanCreateIniLetter
		{
			get { return HaveUserKeys; }
		}

		/// <summary>The INI letter with the user's public keys (null where a key is missing).</summary>
		public ReportDocument CreateIniLetter(string sRecipientAddress, string sPaymentReference = null)
		{
			EbicsIniLetter aLetter = new EbicsIniLetter(this);
			aLetter.AddressLines = sRecipientAddress;
			// A null or empty reference leaves the letter's footer as EbicsIniLetter sets it.
			if (!string.IsNullOrEmpty(sPaymentReference))
			{
				aLetter.FooterText = sPaymentReference;
			}
			return aLetter.CreateReportDocument();
		}

		//------------------------------------------------------------------------------------
		// Save and load
		//------------------------------------------------------------------------------------
		public void Save(string sFileName)
		{
			// File.Create overwrites an existing file, and the contact's own version decides the
			// namespace.
			using (Stream aStream = File.Create(sFileName))
			{
				Save(aStream, m_nVersion);
			}
		}

		public void Load(string sFileName)
		{
			using (Stream aStream = File.OpenRead(sFileName))
			{
				// The Default version is used only when the root's namespace matches none of the
				// known versions, because Load(Stream) reads the version from the file.
				Load(aStream, EbicsVersion.Default);
			}
		}

		/// <summary>Reads a contact written by Save; the namespace of the file tells its version.</summary>
		public override void Load(Stream aStream, EbicsVersion nVersion)
		{
			XmlDocument xmlDocument = EbicsUtil.StreamToXml(aStream);
			XmlElement xmlRoot = xmlDocument.DocumentElement;
			EbicsVersion nFileVersion = nVersion;
			// The root's namespace is compared with each known version's namespace. A match
			// replaces the caller's version; with no match, nVersion is kept.
			foreach (EbicsVersion n in new[] { EbicsVersion.H003, EbicsVersion.H004, EbicsVersion.H005 })
			{
				if (EbicsVersionConverter.GetEbicsNamespace(n) == xmlRoot.NamespaceURI) nFileVersion = n;
			}
			ParseXml(xmlRoot, nFileVersion);
		}

		//------------------------------------------------------------------------------------
		public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
		{
			// Every child element uses the root's namespace, which is how Load later detects the
			// version.
			string sNs = EbicsVersionConverter.GetEbicsNamespace(nVersion);
			XmlElement xmlRoot = xmlDocument.CreateElement(ROOTTAG, sNs);
			EbicsUtil.AppendElement(xmlRoot, "ContactGuid", sNs, m_tContactGuid.ToString());
			EbicsUtil.AppendElement(xmlRoot, "ContactName", sNs, m_sContactName);
			EbicsUtil.AppendElement(xmlRoot, "CountryCode", sNs, m_sCountryCode);
			EbicsUtil.AppendElement(xmlRoot, "HostID", sNs, m_sHostID);
			EbicsUtil.AppendElement(xmlRoot, "HostURL", sNs, m_sHostURL);
			EbicsUtil.AppendElement(xmlRoot, "PartnerID", sNs, m_sPartnerID);
			EbicsUtil.AppendElement(xmlRoot, "UserID", sNs, m_sUserID);
			EbicsUtil.AppendElement(xmlRoot, "SystemID", sNs, m_sSystemID);
			EbicsUtil.AppendElement(xmlRoot, "Version", sNs, EbicsVersionConverter.ToString(m_nVersion));
			EbicsUtil.AppendElement(xmlRoot, "SignatureVersion", sNs, EbicsSecurity.CodeToString(m_nSignatureVersion));
			EbicsUtil.AppendElement(xmlRoot, "AuthenticationVersion", sNs, EbicsSecurity.CodeToString(m_nAuthenticationVersion));
			EbicsUtil.AppendElement(xmlRoot, "EncryptionVersion", sNs, EbicsSecurity.CodeToString(m_nEncryptionVersion));
			// The medium type is written by its enum name and read back with Enum.Parse.
			EbicsUtil.AppendElement(xmlRoot, "SecurityMediumType", sNs, m_nSecurityMediumType.ToString());
			EbicsUtil.AppendElement(xmlRoot, "SecurityMediumID", sNs, m_sSecurityMediumID);
			EbicsUtil.AppendElement(xmlRoot, "SecurityMediumClass", sNs, m_sSecurityMediumClass);
			EbicsUtil.AppendElement(xmlRoot, "SecurityMedium", sNs, m_sSecurityMedium);
			EbicsUtil.AppendElement(xmlRoot, "UsesCertificates", sNs, m_fUsesCertificates ? "true" : "false");
			EbicsUtil.AppendElement(xmlRoot, "DefaultCertValidityYears", sNs, m_nDefaultCertValidityYears.ToString());
			EbicsUtil.AppendElement(xmlRoot, "IniLetterNeeded", sNs, m_fIniLetterNeeded ? "true" : "false");
			// MinValue means not sent and is written as null; ParseXml turns a missing value back
			// into MinValue.
			EbicsUtil.AppendElement(xmlRoot, "DateTimeINI", sNs, m_tDateTimeINI != DateTime.MinValue ? EbicsUtil.FormatDateTime(m_tDateTimeINI) : null);
			EbicsUtil.AppendElement(xmlRoot, "DateTimeHIA", sNs, m_tDateTimeHIA != DateTime.MinValue ? EbicsUtil.FormatDateTime(m_tDateTimeHIA) : null);
			// Written as numbers so that ParseXml can cast them back after int.Parse.
			EbicsUtil.AppendElement(xmlRoot, "DefaultAuthorisationLevel", sNs, ((int)m_nDefaultAuthorisationLevel).ToString());
			EbicsUtil.AppendElement(xmlRoot, "SpoolerActions", sNs, ((int)m_nSpoolerActions).ToString());
			EbicsUtil.AppendElement(xmlRoot, "SpoolerOrderTypeC52", sNs, m_sSpoolerOrderTypeC52);
			EbicsUtil.AppendElement(xmlRoot, "SpoolerOrderTypeC53", sNs, m_sSpoolerOrderTypeC53);
			EbicsUtil.AppendElement(xmlRoot, "SpoolerOrderTypeC54", sNs, m_sSpoolerOrderTypeC54);
			EbicsUtil.AppendElement(xmlRoot, "SpoolerOrderTypeHAC", sNs, m_sSpoolerOrderTypeHAC);
			EbicsUtil.AppendElement(xmlRoot, "SpoolerSecret", sNs, m_sSpoolerSecret);
			// A missing key writes no wrapper element, and ParseXml then returns null for it.
			_AppendKey(xmlRoot, "UserSignaturePubKey", m_aUserSignaturePubKey, nVersion);
			_AppendKey(xmlRoot, "UserAuthenticationPubKey", m_aUserAuthenticationPubKey, nVersion);
			_AppendKey(xmlRoot, "UserEncryptionPubKey", m_aUserEncryptionPubKey, nVersion);
			_AppendKey(xmlRoot, "BankAuthenticationPubKey", m_aBankAuthenticationPubKey, nVersion);
			_AppendKey(xmlRoot, "BankEncryptionPubKey", m_aBankEncryptionPubKey, nVersion);
			m_vParameters.AppendXml(xmlRoot, nVersion);
			return xmlRoot;
		}

		private static void _AppendKey(XmlElement xmlRoot, string sTag, EbicsPubKeyInfo aKey, EbicsVersion nVersion)
		{
			if (aKey == null) return;
			// Each key gets a wrapper named after its role, with the key's own XML as its only
			// child; _ParseKey reads that first child.
			XmlElement xmlKey = xmlRoot.OwnerDocument.CreateElement(sTag, xmlRoot.NamespaceURI);
			xmlKey.AppendChild(aKey.BuildXml(xmlRoot.OwnerDocument, nVersion));
			xmlRoot.AppendChild(xmlKey);
		}

		//------------------------------------------------------------------------------------
		public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
		{
			if (xmlElement == null) throw new ArgumentNullException("xmlElement");
			if (xmlElement.LocalName != ROOTTAG) throw new EbicsException("EbicsContact: Bad XML");
			string sNs = EbicsVersionConverter.GetEbicsNamespace(nVersion);
			string s;

			s = EbicsUtil.GetElement(xmlElement, "ContactGuid", sNs, false);
			// A file without a GUID gets a fresh one each time it is loaded.
			m_tContactGuid = s != null ? new Guid(s) : Guid.NewGuid();
			m_sContactName = EbicsUtil.GetElement(xmlElement, "ContactName", sNs, false);
			m_sCountryCode = EbicsUtil.GetElement(xmlElement, "CountryCode", sNs, false);
			// The cache is cleared because the country may have changed.
			m_aServiceMap = null;
			// Fields are assigned directly, so the setters' trimming, host ID check and change
			// marks are not applied while loading.
			m_sHostID = EbicsUtil.GetElement(xmlElement, "HostID", sNs, false);
			m_sHostURL = EbicsUtil.GetElement(xmlElement, "HostURL", sNs, false);
			m_sPartnerID = EbicsUtil.GetElement(xmlElement, "PartnerID", sNs, false);
			m_sUserID = EbicsUtil.GetElement(xmlElement, "UserID", sNs, false);
			m_sSystemID = EbicsUtil.GetElement(xmlElement, "SystemID", sNs, false);
			s = EbicsUtil.GetElement(xmlElement, "Version", sNs, false);
			// A missing version falls back to the version passed in.
			m_nVersion = s != null ? EbicsVersionConverter.FromString(s) : nVersion;
			s = EbicsUtil.GetElement(xmlElement, "SignatureVersion", sNs, false);
			// A missing security code becomes None, not the constructor's A006, X002 and E002
			// defaults.
			m_nSignatureVersion = s != null ? EbicsSecurity.CodeFromString(s) : EbicsSecurityCode.None;
			s = EbicsUtil.GetElement(xmlElement, "AuthenticationVersion", sNs, false);
			m_nAuthenticationVersion = s != null ? EbicsSecurity.CodeFromString(s) : EbicsSecurityCode.None;
			s = EbicsUtil.GetElement(xmlElement, "EncryptionVersion", sNs, false);
			m_nEncryptionVersion = s != null ? EbicsSecurity.CodeFromString(s) : EbicsSecurityCode.None;
			s = EbicsUtil.GetElement(xmlElement, "SecurityMediumType", sNs, false);
			// Enum.Parse throws ArgumentException for an unknown name.
			m_nSecurityMediumType = s != null ? (EbicsSecurityMediumType)Enum.Parse(typeof(EbicsSecurityMediumType), s) : EbicsSecurityMediumType.Undefined;
			m_sSecurityMediumID = EbicsUtil.GetElement(xmlElement, "SecurityMediumID", sNs, false);
			m_sSecurityMediumClass = EbicsUtil.GetElement(xmlElement, "SecurityMediumClass", sNs, false);
			m_sSecurityMedium = EbicsUtil.GetElement(xmlElement, "SecurityMedium", sNs, false) ?? "0000";
			// Any text other than exactly "true", including a missing element, reads as false.
			m_fUsesCertificates = EbicsUtil.GetElement(xmlElement, "UsesCertificates", sNs, false) == "true";
			s = EbicsUtil.GetElement(xmlElement, "DefaultCertValidityYears", sNs, false);
			// int.Parse throws FormatException for non-numeric text; a missing element gives the
			// constructor's 5 years.
			m_nDefaultCertValidityYears = s != null ? int.Parse(s) : 5;
			m_fIniLetterNeeded = EbicsUtil.GetElement(xmlElement, "IniLetterNeeded", sNs, false) == "true";
			s = EbicsUtil.GetElement(xmlElement, "DateTimeINI", sNs, false);
			m_tDateTimeINI = s != null ? EbicsUtil.ParseDateTime(s) : DateTime.MinValue;
			s = EbicsUtil.GetElement(xmlElement, "DateTimeHIA", sNs, false);
			m_tDateTimeHIA = s != null ? EbicsUtil.ParseDateTime(s) : DateTime.MinValue;
			s = EbicsUtil.GetElement(xmlElement, "DefaultAuthorisationLevel", sNs, false);
			// The numbers written by BuildXml are cast back; a missing element gives the
			// constructor's level.
			m_nDefaultAuthorisationLevel = s != null ? (EbicsAuthorisationLevel)int.Parse(s) : EbicsAuthorisationLevel.Null;
			s = EbicsUtil.GetElement(xmlElement, "SpoolerActions", sNs, false);
			m_nSpoolerActions = s != null ? (EbicsFileSpoolerActions)int.Parse(s) : EbicsFileSpoolerActions.None;
			m_sSpoolerOrderTypeC52 = EbicsUtil.GetElement(xmlElement, "SpoolerOrderTypeC52", sNs, false);
			m_sSpoolerOrderTypeC53 = EbicsUtil.GetElement(xmlElement, "SpoolerOrderTypeC53", sNs, false);
			m_sSpoolerOrderTypeC54 = EbicsUtil.GetElement(xmlElement, "SpoolerOrderTypeC54", sNs, false);
			m_sSpoolerOrderTypeHAC = EbicsUtil.GetElement(xmlElement, "SpoolerOrderTypeHAC", sNs, false);
			m_sSpoolerSecret = EbicsUtil.GetElement(xmlElement, "SpoolerSecret", sNs, false);
			m_aUserSignaturePubKey = _ParseKey(xmlElement, "UserSignaturePubKey", sNs, nVersion);
			m_aUserAuthenticationPubKey = _ParseKey(xmlElement, "UserAuthenticationPubKey", sNs, nVersion);
			m_aUserEncryptionPubKey = _ParseKey(xmlElement, "UserEncryptionPubKey", sNs, nVersion);
			m_aBankAuthenticationPubKey = _ParseKey(xmlElement, "BankAuthenticationPubKey", sNs, nVersion);
			m_aBankEncryptionPubKey = _ParseKey(xmlElement, "BankEncryptionPubKey", sNs, nVersion);
			// The collection is cleared and refilled rather than replaced, so the Changed
			// subscription made in the constructor survives.
			m_vParameters.Clear();
			m_vParameters.ExtractXml(xmlElement, nVersion);
			// The flag is reset last so that a freshly loaded contact counts as unchanged,
			// including any marks made while the parameters were refilled.
			m_fChanged = false;
		}

		private static EbicsPubKeyInfo _ParseKey(XmlElement xmlRoot, string sTag, string sNs, EbicsVersion nVersion)
		{
			XmlElement xmlKey = xmlRoot[sTag, sNs];
			// A missing wrapper, or one whose first child is not an element, gives null, the same
			// as having no key.
			if (xmlKey == null || !(xmlKey.FirstChild is XmlElement xmlKeyInfo)) return null;
			EbicsPubKeyInfo aKey = new EbicsPubKeyInfo();
			aKey.ParseXml(xmlKeyInfo, nVersion);
			return aKey;
		}

		public override string ToString()
		{
			// Without a name, the IDs are joined with slashes and null parts become empty: HostID
			// "H1" with no partner or user gives "H1//".
			return m_sContactName ?? (m_sHostID + "/" + m_sPartnerID + "/" + m_sUserID);
		}
	}
}
