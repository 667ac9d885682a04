using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

using Galvira;
using Galvira.SmartCard;
using Galvira.Crypto;

namespace Galvira.EBICS
{
	#region EbicsSecurityMediumSeccos class

	/// <summary>
	/// Implements the EBICS security operations based on the German Sparkassen/ZKA
	/// SECCOS smart card.
	/// </summary>
	/// <date>2020-09-30</date>
	[Obfuscation(Exclude = true, ApplyToMembers = false)]  // Do not obfuscate this class name (it is looked up through reflection).
	public class EbicsSecurityMediumSeccos : IEbicsSecurityMedium, IEbicsSecurityMediumClass2, IEbicsSecurityMediumSignature, IEbicsSecurityMediumSignatureClass2
	{
		#region Public constants

		/// <summary>
		/// Full name of this class type.
		/// </summary>
		/// <date>2013-01-14</date>
		public const string CLASSNAME = "Galvira.EBICS.EbicsSecurityMediumSeccos";

		#endregion

		#region Private members

		/// <summary>
		/// Public API object for the SECCOS API.
		/// </summary>
		private ZkaSigApi m_aSigApi;

		/// <summary>
		/// The state of the security medium.
		/// </summary>
		private EbicsSecurityMediumState m_nState;

		/// <summary>
		/// The token ID (4 bytes EFID) of the selected SC.
		/// </summary>
		private string m_sSelectedTokenID;

		/// <summary>
		/// The last SCARD SW (interindustry) or SECCOS SW.
		/// </summary>
		private int m_nLastSW;

		/// <summary>
		/// Whether the signature (PIN) has been verified or not.
		/// </summary>
		/// <date>2018-02-27</date>
		private bool m_fVerifiedSignaturePIN;

		#endregion

		#region Static methods

		/// <summary>
		/// Detects the presence of a SECCOS card and gets its token ID.
		/// </summary>
		/// <returns>A token ID or <b>null</b> if no SECCOS card has been detected.</returns>
		/// <date>2020-09-30</date>
		public static string Detect()
		{
			// The ID is the card's EFID written as hex, the same form that Select compares
			// against.
			string sTokenID = null;

			// Establish context.
			SCardResourceManager aCardResourceMgr = _GetCardResourceManager();
			// No PC/SC context (for example no smart card service) is reported as "no card", not
			// as an error.
			if (aCardResourceMgr == null)
				return null;

			try
			{
				// List all readers.
				ArrayList aReaderArray = new ArrayList();
				// The readers are listed once; a card put in later is not seen until the next
				// call.
				aCardResourceMgr.ListReaders(aReaderArray);

				// Find the first SECCOS token's ID.
				foreach (string sReaderName in aReaderArray)
				{
					// Connect opens the card with exclusive access, so a card used by another
					// process is skipped here.
					ZkaSigApi aSigApi = _ConnectCard(aCardResourceMgr, sReaderName);
					if (aSigApi != null)
					{
						sTokenID = CardHex.FromByteArray(aSigApi.EFID);
						// The session is closed and the card powered down straight away; Detect
						// only reports the ID and holds no connection.
						_ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
						break;  // we found the first SECCOS token
					}
				}
			}
			finally
			{
				// The context is always released, even when connecting throws.
				aCardResourceMgr.ReleaseContext();
				aCardResourceMgr.Dispose();
				aCardResourceMgr = null;
			}
			return sTokenID;
		}

		#endregion

		#region IEbicsSecurityMedium Members

		/// <summary>
		/// Gets the security medium type this Ebics security medium implementation supports.
		/// </summary>
		/// <value>EbicsSecurityMediumType.</value>
		/// <date>2011-12-27</date>
		public EbicsSecurityMediumType SecurityMediumType
		{
			// Reported as SmartCard, the type of every card medium.
			get { return EbicsSecurityMediumType.SmartCard; }
		}

		/// <summary>
		/// Gets the security code(s) this Ebics security medium instance
		/// supports.
		/// </summary>
		/// <value>One or more EbicsSecurityCode values ORed together.</value>
		/// <date>2011-12-27</date>
		public EbicsSecurityCode SupportedSecurityCodes
		{
			get
			{
				return (EbicsSecurityCode.A004 | EbicsSecurityCode.A005
						| EbicsSecurityCode.A006 | EbicsSecurityCode.X001
						| EbicsSecurityCode.X002
						| EbicsSecurityCode.E002 | EbicsSecurityCode.E001);
			}
		}

		/// <summary>
		/// Gets the security medium code this Ebics security medium implementation uses.
		/// </summary>
		/// <value>Always "0200".</value>
		/// <date>2012-01-04</date>
		public string SecurityMedium
		{
			// A fixed medium code; it does not depend on the card that was found.
			get { return "0200"; }
		}

		/// <summary>
		/// Gets the state of the security medium.
		/// </summary>
		/// <value>An EbicsSecurityMediumState value.</value>
		/// <date>2011-12-27</date>
		public EbicsSecurityMediumState State
		{
			get { return m_nState; }
		}

		/// <summary>
		/// Gets the hardware token ID of the selected security medium, if any.
		/// </summary>
		/// <value>String value or <b>null</b> if no security medium is selected.</value>
		/// <date>2012-01-18</date>
		public string SecurityMediumID
		{
			get { return m_sSelectedTokenID; }
		}

		/// <summary>
		/// Gets the password information for the authentication password (PIN) of this
		/// Ebics security medium.
		/// </summary>
		/// <returns>An EbicsPasswordInfo object.</returns>
		/// <date>2011-12-27</date>
		public EbicsPasswordInfo GetPasswordInfo()
		{
			// Translate the strings into the right language.
			return new EbicsPasswordInfo()
			{
				MinLength = 4,
				MaxLength = 8,
				DigitsOnly = false,
				Heading = Txt.Get("EbicsSecurityMediumSeccos_CardFormHeading"),
				Prompt = Txt.Get("EbicsSecurityMediumSeccos_CsaPinPrompt"),
				PasswordLabel = Txt.Get("EbicsSecurityMediumSeccos_CsaPinLabel"),
			};
		}

		/// <summary>
		/// Gets a value that indicates whether this instance can change
		/// its password (PIN).
		/// </summary>
		/// <value>True if password change is possible, False if not.</value>
		/// <date>2011-12-27</date>
		public bool CanChangePIN
		{
			get { return true; }
		}

		/// <summary>
		/// Changes the password (PIN) of the security medium.
		/// </summary>
		/// <param name="sOldPIN">The current PIN.</param>
		/// <param name="sNewPIN">The new PIN.</param>
		/// <returns>True if the security medium could be changed, False if not.</returns>
		/// <date>2012-01-10</date>
		public bool ChangePIN(string sOldPIN, string sNewPIN)
		{
			if (sOldPIN == null || sNewPIN == null)
				throw new ArgumentNullException();
			// Only allowed in the Selected state; after Authenticate the state is Authenticated and
			// this throws.
			if (m_nState != EbicsSecurityMediumState.Selected)
				throw new InvalidOperationException();

			try
			{
				m_nLastSW = m_aSigApi.ZkaChangeCsaPassword(sOldPIN, sNewPIN);
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}
			catch (ArgumentException)
			{
				// -7 is used for every ArgumentException, for example a PIN the API refuses by its
				// format, so it can be told apart from a card status word.
				m_nLastSW = -7;
			}

			// 0x9000 is the ISO 7816 success status word; every other value, including the local
			// negative codes, means failure.
			return m_nLastSW == 0x9000;
		}

		/// <summary>
		/// Customer initialization: Customizes the security medium for the EBICS customer.
		/// Not supported by this security medium.
		/// </summary>
		/// <param name="sSecurityMediaID">The hardware token ID of the selected
		/// security medium (hardware token).</param>
		/// <param name="sPIN">The new PIN.</param>
		/// <returns>Always False.</returns>
		/// <date>2012-01-10</date>
		public bool Create(string sSecurityMediaID, string sPIN)
		{
			// -1 marks "not supported" in LastError.
			m_nLastSW = -1;
			return false;
		}

		/// <summary>
		/// Selects the specified card / hardware token.
		/// </summary>
		/// <param name="sSecurityMediaID">The hardware token ID of the selected
		/// security medium (hardware token).</param>
		/// <returns>True if the selection succeeded, False if not.</returns>
		/// <date>2012-01-04</date>
		public bool Select(string sSecurityMediaID)
		{
			if (sSecurityMediaID == null)
				throw new ArgumentNullException();
			if (sSecurityMediaID == string.Empty)
				throw new ArgumentException();
			// Select works only once per Null state; Release must be called before selecting a
			// different card.
			if (m_nState != EbicsSecurityMediumState.Null)
				throw new InvalidOperationException();

			// Begin with no error.
			m_nLastSW = 0;

			SCardResourceManager aCardResourceMgr = _GetCardResourceManager();
			if (aCardResourceMgr == null)
			{
				// -3 means the card service could not be reached, as opposed to -2 for "card not
				// found".
				m_nLastSW = -3; // indicate card service access error to caller
				return false;
			}

			try
			{
				ArrayList aReaderArray = new ArrayList();

				// List all readers.
				aCardResourceMgr.ListReaders(aReaderArray);

				// Find the first SECCOS token.
				foreach (string sReaderName in aReaderArray)
				{
					// Each reader is connected in turn, so cards that are not SECCOS or that fail
					// to start the signature application are skipped.
					ZkaSigApi aSigApi = _ConnectCard(aCardResourceMgr, sReaderName);
					if (aSigApi != null)
					{
						string sTokenID = CardHex.FromByteArray(aSigApi.EFID);  // note: EFID is 4 bytes
						if (sTokenID == sSecurityMediaID)
						{
							// Transition from Null state to Selected state.
							m_aSigApi = aSigApi;
							// The connected API object is kept open for all later operations and
							// is only released in Release.
							m_nState = EbicsSecurityMediumState.Selected;
							m_sSelectedTokenID = sTokenID;
							break;  // we found the requested SECCOS token
						}
						// A card whose ID does not match is disconnected and powered down before
						// the next reader is tried.
						_ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
					}
				}

				// This also runs after a successful match, so LastError reads -2 even when Select
				// returns true; the return value is what shows success.
				m_nLastSW = -2;
			}
			catch
			{
				m_nLastSW = -3;  // report the problem, no exception
			}
			finally
			{
				// The context is released only when no card was selected; while Selected it stays
				// open, because the kept card handle depends on it.
				if (m_nState != EbicsSecurityMediumState.Selected)
				{
					// If no SECCOS card was found / connected / selected, release
					// the card resource manager. Otherwise we keep and reuse it.
					aCardResourceMgr.ReleaseContext();
					aCardResourceMgr.Dispose();
					aCardResourceMgr = null;
				}
			}

			return m_nState == EbicsSecurityMediumState.Selected;  // return whether we found it or not
		}

		/// <summary>
		/// Authenticates the customer towards the EBICS security medium.
		/// </summary>
		/// <param name="sPIN">The PIN or <b>null</b>.</param>
		/// <returns>True if the PIN was accepted, False if not.</returns>
		/// <date>2012-01-10</date>
		public bool Authenticate(string sPIN)
		{
			if (m_nState != EbicsSecurityMediumState.Selected)
				throw new InvalidOperationException();

            bool fAuthenticated = false;
			try
			{
				// A null PIN asks for entry on the reader's own PIN pad and gives -9 if the reader
				// has none.
				fAuthenticated = _VerifyCsaPassword(sPIN);
                // Only a successful check moves the state to Authenticated; a failure stays Selected
                // so another try is possible.
                if (fAuthenticated)
					m_nState = EbicsSecurityMediumState.Authenticated;
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}
			catch (ArgumentException)
			{
				m_nLastSW = -7;
			}

			return fAuthenticated;
		}

		/// <summary>
		/// Releases the Ebics security operations object and all its dependencies.
		/// </summary>
		/// <date>2012-01-10</date>
		public void Release()
		{
			if (m_aSigApi != null)
			{
				// Disconnect from the token (card).
				_ReleaseCard(m_aSigApi, SCardDisposition.UnpowerCard);
				// The state is set back after this even if disconnecting failed, because
				// _ReleaseCard ignores all errors.
				m_aSigApi = null;
			}

			// Transition to the Null state.
			m_nState = EbicsSecurityMediumState.Null;

			// No more a selected token.
			m_sSelectedTokenID = null;

			// We'll force the explicit signature password when needed again.
			m_fVerifiedSignaturePIN = false;
		}

		/// <summary>
		/// Gets the last error code.
		/// </summary>
		/// <value>An EbicsSecurityMediumErrorCode value.</value>
		/// <date>2012-01-10</date>
		public EbicsSecurityMediumErrorCode LastError
		{
			// Holds either a card status word or one of the local negative codes; the enum cast
			// assumes both kinds are defined values.
			get { return (EbicsSecurityMediumErrorCode)m_nLastSW; }
		}

		/// <summary>
		/// Gets the Ebics security operations interface of the specified security code.
		/// </summary>
		/// <param name="aContact">The contact, different contacts might have different keys.</param>
		/// <param name="nCode">The required security code.</param>
		/// <returns>An IEbicsSecurityOperations object, or <b>null</b>.</returns>
		/// <date>2012-01-04</date>
		public IEbicsSecurityOperations GetSecurityOperations(EbicsContact aContact, EbicsSecurityCode nCode)
		{
			// Get an operations object.
			return new EbicsSeccosSecurityOperations(this, nCode);
		}

		#endregion

		#region IEbicsSecurityMediumClass2 Members

		/// <summary>
		/// Gets a value indicating whether the connected card reader supports secure PIN entry.
		/// </summary>
		/// <value>True if the Ebics security module can use class 2 methods, False if not.</value>
		/// <date>2012-09-15</date>
		public bool IsClass2
		{
			// True only while a card is connected and its reader can take the PIN on its own pad.
			get { return m_aSigApi != null && m_aSigApi.CardHandle != null && m_aSigApi.CardHandle.CanVerifyPinSecure; }
		}

        /// <summary>
        /// Changes the password (PIN) of the security medium.
        /// </summary>
        /// <returns>True if the password change succeeded, False if not.</returns>
        /// <date>2012-09-15</date>
        public bool ChangePINSecure()
        {
            if (m_nState != EbicsSecurityMediumState.Selected)
                throw new InvalidOperationException();
            // The PIN is typed on the reader, so no PIN text goes through this code.
            m_nLastSW = m_aSigApi.ZkaChangeCsaPasswordSecure();

            // A zero result is turned into -1000 so that LastError does not show the starting
            // value "no error".
            if (m_nLastSW == 0)
            {
                m_nLastSW = -1000;
                return false;
            }

            return m_nLastSW == 0x9000;
        }

        /// <summary>
        /// Secure PIN version of the Authenticate() method.
        /// </summary>
        /// <returns>True if implemented and the PIN was accepted, False if not.</returns>
        /// <date>2012-09-15</date>
        public bool AuthenticateSecure()
        {
            // A null PIN sends Authenticate down the reader PIN pad path.
            return this.Authenticate(null);
        }
		#endregion

		#region IEbicsSecurityMediumSignature Members

		/// <summary>
		/// Gets the password information for the signature password (PIN) of this
		/// Ebics security medium.
		/// </summary>
		/// <returns>An EbicsPasswordInfo object.</returns>
		/// <date>2018-02-23</date>
		public EbicsPasswordInfo GetSignaturePasswordInfo()
		{
			// Translate the strings into the right language.
			return new EbicsPasswordInfo()
			{
				MinLength = 4,
				MaxLength = 12,
				DigitsOnly = true,
				Heading = Txt.Get("EbicsSecurityMediumSeccos_CardFormHeading"),
				Prompt = Txt.Get("EbicsSecurityMediumSeccos_SignaturePinPrompt"),
				PasswordLabel = Txt.Get("EbicsSecurityMediumSeccos_SignaturePinLabel"),
			};
		}

        /// <summary>
        /// Gets a value that indicates whether this instance can change the signature password.
        /// </summary>
        /// <value>True if password change is possible, False if not.</value>
        /// <date>2018-02-23</date>
        public bool CanChangeSignaturePassword
        {
            get { return true;  }
        }

		/// <summary>
		/// Changes the signature password (PIN) of the security medium.
		/// </summary>
		/// <param name="sOldPIN">The current PIN.</param>
		/// <param name="sNewPIN">The new PIN.</param>
		/// <returns>True if the security medium could be changed, False if not.</returns>
		/// <date>2018-02-23</date>
		public bool ChangeSignaturePassword(string sOldPIN, string sNewPIN)
        {
			if (sOldPIN == null || sNewPIN == null)
				throw new ArgumentNullException();
			if (m_nState != EbicsSecurityMediumState.Selected)
				throw new InvalidOperationException();

			try
			{
				m_nLastSW = m_aSigApi.ZkaChangeSignaturePin(sOldPIN, sNewPIN);
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}
			catch (ArgumentException)
			{
				m_nLastSW = -7;
			}

			return m_nLastSW == 0x9000;
        }

		/// <summary>
		/// Authenticates pending digital signature creation operations with the card.
		/// </summary>
		/// <param name="sPIN">The PIN.</param>
		/// <returns>True if the PIN was accepted, False if not.</returns>
		/// <date>2018-02-26</date>
		public bool AuthenticateSignature(string sPIN)
        {
			// The access PIN must be checked first: this needs the Authenticated state.
			if (m_nState != EbicsSecurityMediumState.Authenticated)
				throw new InvalidOperationException();

			try
			{
				// A failed check sets the flag back to false, but an exception from the API leaves
				// it as it was.
				m_fVerifiedSignaturePIN = _VerifySignaturePin(sPIN);
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}
			catch (ArgumentException)
			{
				m_nLastSW = -7;
			}
			return m_fVerifiedSignaturePIN;
		}

		/// <summary>
		/// Gets a value indicating whether the signature password (PIN) is ncessary for creating a digital signature.
		/// </summary>
		/// <value>True if the Ebics security module needs to authenticate each signature opration explicitly, False if not.</value>
		public bool NeedAuthenticateSignature
        {
			// Stays false after a successful check until Release, so one signature PIN entry
			// covers all later signatures in the session.
			get { return !m_fVerifiedSignaturePIN; }
        }

		/// <summary>
		/// Secure PIN version of the ChangeSignaturePassword() method (including the old PIN).
		/// </summary>
		/// <returns>True if the password change succeeded, False if not.</returns>
		/// <date>2018-02-25</date>
		public bool ChangeSignaturePasswordSecure()
        {
			// Like ChangePINSecure this needs Selected, so it must be called before Authenticate.
			if (m_nState != EbicsSecurityMediumState.Selected)
				throw new InvalidOperationException();
			m_nLastSW = m_aSigApi.ZkaChangeSignaturePinSecure();

			if (m_nLastSW == 0)
			{
				m_nLastSW = -1000;
				return false;
			}

			return m_nLastSW == 0x9000;
		}

		/// <summary>
		/// Secure signature PIN version of the AuthenticateSignature().
		/// </summary>
		/// <returns>True if implemented and the PIN was accepted, False if not.</returns>
		/// <date>2018-02-25</date>
		public bool AuthenticateSignatureKeySecure()
        {
			// Null sends the check down the reader PIN pad path.
			return AuthenticateSignature(null);
        }

		#endregion

		#region Public interface (called from SECCOS operations object)

		/// <summary>
		/// Gets the public key of the specified security code.
		/// </summary>
		/// <param name="nCode">Security code.</param>
		/// <returns>An EbicsPubKeyInfo instance or <b>null</b>.</returns>
		/// <date>2011-08-20</date>
		internal EbicsPubKeyInfo GetPubKey(EbicsSecurityCode nCode)
		{
			// Reading a public key needs the Authenticated state, like signing and decrypting.
			if (m_nState != EbicsSecurityMediumState.Authenticated)
				throw new InvalidOperationException();

			EbicsPubKeyInfo aPubKeyInfo = null;

			try
			{
				// Get the public key BER TLV structure from the card.
				byte[] vbPubKroKte = m_aSigApi.ZkaReadPublicKey(_GetKeyID(nCode));
				// A missing key is reported as null with LastError set to 0, not as a status word.
				if (vbPubKroKte == null)
				{
					m_nLastSW = 0;
					return null;
				}

				// Get the modulus from the PubKroKte.
				CryDataObjectList aPubKroKte = new CryDataObjectList();
				aPubKroKte.Parse(vbPubKroKte);
				// Tag 0x81 holds the modulus and 0x82 the public exponent; if either tag is
				// missing the result of Find is dereferenced here.
				byte[] vbModulus = aPubKroKte.Find(0x81, false).Value;

				// Get the public exponent from the PubKroKte.
				byte[] vbPubExp = aPubKroKte.Find(0x82, false).Value;

				// Create an EbicsPubKeyInfo instance.
				aPubKeyInfo = new EbicsPubKeyInfo();
				aPubKeyInfo.Modulus = new EbicsDataBuffer(vbModulus);
				aPubKeyInfo.Exponent = new EbicsDataBuffer(vbPubExp);
				// The security code is given back as the key version, so the caller can tell which
				// key this is.
				aPubKeyInfo.Version = nCode;
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}

			return aPubKeyInfo;
		}

		/// <summary>
		/// Signs the specified input.
		/// </summary>
		/// <param name="nCode">Security code.</param>
		/// <param name="vbHash">Hash value.</param>
		/// <returns>A signature value or <b>null</b>.</returns>
		/// <date>2011-08-20</date>
		internal byte[] SignHash(EbicsSecurityCode nCode, byte[] vbHash)
		{
			// Only card errors become a null result; a wrong hash length or an unsupported code
			// throws to the caller.
			if (vbHash == null)
				throw new ArgumentNullException();
			if (m_nState != EbicsSecurityMediumState.Authenticated)
				throw new InvalidOperationException();

			byte[] vbSignature = null;

			try
			{
				// Sign the hash value with the appropriate ZKA signing algorithm.
				switch (nCode)
				{
					// A004, A005 and A006 all sign with the
					// signature key (see _GetKeyID); they differ in algorithm and hash length.
					case EbicsSecurityCode.A004:
						{
							// Check for matching hash value length.
							if (vbHash.Length != 20)
								throw new ArgumentException("RIPEMD-160 hash value expected.", "vbInput");
							vbSignature = m_aSigApi.ZkaDigitalSignature(ZkaAlgRef.SignatureRMD160 | ZkaAlgRef.SignatureISO97962, vbHash);
							break;
						}
					case EbicsSecurityCode.A005:
						{
							// Check for matching hash value length.
							if (vbHash.Length != 32)
								throw new ArgumentException("SHA-256 hash value expected.", "vbInput");
							vbSignature = m_aSigApi.ZkaDigitalSignature(ZkaAlgRef.SignatureSHA256 | ZkaAlgRef.SignaturePKCS1, vbHash);
							break;
						}
					case EbicsSecurityCode.A006:
						{
							// Check for matching hash value length.
							if (vbHash.Length != 32)
								throw new ArgumentException("SHA-256 hash value expected.", "vbInput");
							// The card's ISO 9796 signing is given the SHA-256 of the incoming
							// SHA-256, so the input is hashed a second time here.
							vbHash = _HashHash(vbHash);
							vbSignature = m_aSigApi.ZkaDigitalSignature(ZkaAlgRef.SignatureSHA256 | ZkaAlgRef.SignatureISO97962, vbHash);
							break;
						}
					case EbicsSecurityCode.X001:
						{
							// Check for matching hash value length.
							if (vbHash.Length != 20)
								throw new ArgumentException("SHA-1 hash value expected.", "vbInput");
							// For PKCS#1 v1.5 the card is given the DER DigestInfo (algorithm ID
							// plus hash), not the bare hash.
							byte[] vbPkcs1DigestInfo = CrySignaturePKCS.GetDigestInfo(vbHash, CryDigestAlgorithm.SHA1);
							// These PKCS#1 codes go through the card's authentication command,
							// which matches the authentication key picked in _GetKeyID.
							vbSignature = m_aSigApi.ZkaCsAuthentication(ZkaAlgRef.AuthenticationPKCS1, vbPkcs1DigestInfo);
							break;
						}
					case EbicsSecurityCode.X002:
						{
							// Check for matching hash value length.
							if (vbHash.Length != 32)
								throw new ArgumentException("SHA-256 hash value expected.", "vbInput");
							byte[] vbPkcs1DigestInfo = CrySignaturePKCS.GetDigestInfo(vbHash, CryDigestAlgorithm.SHA256);
							vbSignature = m_aSigApi.ZkaCsAuthentication(ZkaAlgRef.AuthenticationPKCS1, vbPkcs1DigestInfo);
							break;
						}
					default:
						throw new NotSupportedException();
				}
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}

			return vbSignature;
		}

		/// <summary>
		/// Decrypts the specified input.
		/// </summary>
		/// <param name="nCode">Security code.</param>
		/// <param name="vbCrypt">The cryptogram.</param>
		/// <returns>Decrypted value or null.</returns>
		/// <date>2011-08-20</date>
		internal byte[] Decrypt(EbicsSecurityCode nCode, byte[] vbCrypt)
		{
			if (vbCrypt == null)
				throw new ArgumentNullException();
			if (m_nState != EbicsSecurityMediumState.Authenticated)
				throw new InvalidOperationException();

			byte[] vbBlz = null;

			try
			{
				// Decrypt the input with the corresponding ZKA algorithm.
				switch (nCode)
				{
					// Both encryption codes use the same decrypt command; which card key it uses
					// is not chosen here.
					case EbicsSecurityCode.E002:
					case EbicsSecurityCode.E001:
						vbBlz = m_aSigApi.ZkaDecrypt(vbCrypt);
						break;
					default:
						throw new NotSupportedException();
				}
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}

			return vbBlz;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Gets the resource manager instance for the smart card.
		/// </summary>
		/// <returns>A SCardResourceManager instance or <b>null</b>.</returns>
		/// <date>2012-01-27</date>
		private static SCardResourceManager _GetCardResourceManager()
		{
			// Make all PC/SC diagnostic messages go into the class trace log.
			SCardResourceManager.TraceSwitch.Level = EbicsTrace.TraceSwitch.Level;

			// Inititialize the resource manager.
			SCardResourceManager aCardResourceMgr = new SCardResourceManager();
			try
			{
				// The context is set to user scope; a failure gives null and the object is
				// disposed so nothing is left open.
				if (!aCardResourceMgr.EstablishContext(SCardContextScope.User))
				{
					// Failure.
					aCardResourceMgr.Dispose();
					aCardResourceMgr = null;
				}
			}
			catch
			{
				aCardResourceMgr.Dispose();
				aCardResourceMgr = null;
			}
			return aCardResourceMgr;
		}

		/// <summary>
		/// Connects to the SECCOS token in the specified reader.
		/// </summary>
		/// <param name="aCardResourceManager">The card resource manager instance.</param>
		/// <param name="sReaderName">The name of the reader.</param>
		/// <returns>The ZkaSigApi instance or <b>null</b>.</returns>
		/// <date>2012-01-27</date>
		private static ZkaSigApi _ConnectCard(SCardResourceManager aCardResourceManager, string sReaderName)
		{
			// Prepare an initialized, initially unconnected session.
			CardExpress aCardHandle = new CardExpress(aCardResourceManager);
			ZkaSigApi aSigApi = new ZkaSigApi();
			bool fConnected = false;
			bool fReady = false;
			try
			{
				// Connect to the SCARD (card reader).
				fConnected = aCardHandle.Connect(sReaderName, SCardAccessMode.Exclusive,
					SCardProtocolIdentifiers.T0 | SCardProtocolIdentifiers.T1);
				if (fConnected)
				{
					// Initialize the Ebics security operations session.
					fReady = aSigApi.ZkaInitSignatureApplication(aCardHandle);
				}
			}
			catch
			{
				// Any error while connecting or starting the application just means "no card
				// here".
				; // not ready: we return null
			}
			finally
			{
				// The handle is disposed only when it connected but did not become ready; when
				// Connect itself failed or threw, it is not disposed here.
				if (!fReady & fConnected)
				{
					aCardHandle.Dispose();
					aCardHandle = null;
				}
			}
			if (fReady)
			{
				// Once ready, the caller owns the card handle and must free it with _ReleaseCard.
				return aSigApi;
			}
			return null;
		}

		/// <summary>
		/// Releases a card session along with its resources.
		/// </summary>
		/// <param name="aSigApi">The ZkaSigApi instance handle.</param>
		/// <param name="nDisposition">The PC/SC disconnect disposition.</param>
		/// <date>2012-01-27</date>
		private static void _ReleaseCard(ZkaSigApi aSigApi, SCardDisposition nDisposition)
		{
			// All errors are ignored so that releasing always finishes and calls from finally
			// blocks or Release cannot throw.
			try
			{
				// Get the handle of the PC/SC session.
				CardExpress aCardHandle = aSigApi.CardHandle;

				// Finalize the Ebics security operations session.
				aSigApi.ZkaFiniSignatureApplication();

				// Disconnect the card session.
				if (aCardHandle != null)
				{
					aCardHandle.Disconnect(nDisposition);
					aCardHandle.Dispose();
				}
			}
			catch
			{
				;
			}
		}

		/// <summary>
		/// Maps a security code to a key ID on a SECCOS smart card.
		/// </summary>
		/// <param name="nOperation">Ebics security code.</param>
		/// <returns>A ZkaKeyID code.</returns>
		/// <date>2012-09-15</date>
		private ZkaKeyID _GetKeyID(EbicsSecurityCode nOperation)
		{
			switch (nOperation)
			{
				// RSA operations with the signature key.
				case EbicsSecurityCode.A004:
				case EbicsSecurityCode.A005:
				case EbicsSecurityCode.A006:
					return ZkaKeyID.CertificateSignature;
				// RSA operations with the authentication key.
				case EbicsSecurityCode.X001:
				case EbicsSecurityCode.X002:
					return ZkaKeyID.CertificateCertification;
				// Encryption with whichever encryption key exists.
				case EbicsSecurityCode.E002:
				case EbicsSecurityCode.E001:
					// KeyFlag chooses the key for decrypting: the encipherment key when it is
					// false, otherwise the authentication key.
					if (!m_aSigApi.KeyFlag)
						return ZkaKeyID.CertificateEncryption;
					return ZkaKeyID.CertificateCertification;
				default:
					// Codes not listed here throw, which GetPubKey does not catch.
					throw new ArgumentException("SecurityOperation");
			}
		}

		/// <summary>
		/// Verifies the card holder's password.
		/// </summary>
		/// <param name="sPIN">The password, may be <b>null</b>.</param>
		/// <returns>True if successful, False if not.</returns>
		/// <date>2012-01-27</date>
		private bool _VerifyCsaPassword(string sPIN)
		{
			m_nLastSW = 0;
			if (sPIN == null)
			{
				// If no password is passed, CAD class 2 features may be used to obtain a password.
				if (IsClass2)
				{
					m_nLastSW = m_aSigApi.ZkaVerifyCsaPasswordSecure();
					// A zero result from PIN pad entry becomes -1000, so a session that returned
					// no status is never read as success.
					if (m_nLastSW == 0)
					{
						m_nLastSW = -1000;
						return false;
					}
				}
				else
				{
					// -9 means that no PIN was given and the reader has no PIN pad.
					m_nLastSW = -9;
					return false;
				}
			}
			else
			{
				m_nLastSW = m_aSigApi.ZkaVerifyCsaPassword(sPIN);  // verify the CHC password/PIN
			}

			// Unlike _VerifySignaturePin, exceptions are not caught here; Authenticate catches
			// them.
			return m_nLastSW == 0x9000;
		}

		/// <summary>
		/// Verifies the signature password.
		/// </summary>
		/// <param name="sPIN">The password, may be <b>null</b>.</param>
		/// <returns>True if successful, False if not.</returns>
		/// <date>2018-02-26</date>
		private bool _VerifySignaturePin(string sPIN)
		{
			// Begin with no error.
			m_nLastSW = 0;

			try
			{
				if (sPIN == null)
				{
					// If no password is passed, CAD class 2 features may be used to obtain a password.
					if (IsClass2)
					{
						m_nLastSW = m_aSigApi.ZkaVerifySignaturePinSecure();
						if (m_nLastSW == 0)
						{
							m_nLastSW = -1000;
							return false;
						}
					}
					else
					{
						m_nLastSW = -9;
						return false;
					}
				}
				else
				{
					m_nLastSW = m_aSigApi.ZkaVerifySignaturePin(sPIN);  // verify the signature PIN
				}
			}
			catch (ZkaSigException x)
			{
				m_nLastSW = x.SW;
			}
			catch (ArgumentException)
			{
				m_nLastSW = -7;
			}
			return m_nLastSW == 0x9000;
		}

		/// <summary>
		/// Computes the SHA-256 of the specified hash value.
		/// </summary>
		/// <param name="vbHash">The SHA-256 hash value.</param>
		/// <returns>A SHA-256 value of the 32-byte input.</returns>
		/// <date>2012-01-27</date>
		private static byte[] _HashHash(byte[] vbHash)
		{
            CryDigest aDigest = CryDigestFactory.Create(CryDigestAlgorithm.SHA256);
			aDigest.HashCore(vbHash);
			// The digest is made new for each call, so nothing carries over between signatures.
			return aDigest.HashFinal();
        }
        #endregion
    }

	#endregion
}
