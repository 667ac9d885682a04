/*
 * Implements a smart-card security medium for the FinTS layer as an abstract base class. It
 * connects to a card reader through an SCard resource manager, has a derived class identify the
 * card and check the PIN, and then passes contact, key, signing and crypto requests to protected
 * hooks. The state moves from Null to Selected when SelectCard or Select connects and identifies a
 * card, and from Selected to Authenticated when a PIN is accepted. Cancel drops back to Selected
 * and Release returns to Null, and most public methods check this state first. Derived classes
 * reach the card through the Card property and the helper methods, which turn error status words
 * into FinSecurityException. Keys that are read, stored or generated are kept in a list, and that
 * list is searched before the card is asked again.
 */
namespace Galvira.FinTS
{
	using System;
	using System.Diagnostics;
	using System.Text;
	using System.Collections.Generic;
	using Galvira.SmartCard;

	/// <summary>
	/// Derived classes must supply the hooks in the Abstract region. Many hooks in the Overridable
	/// region throw NotSupportedException until they are overridden, so the matching public
	/// operations fail or report a default result.
	/// </summary>
	public abstract class FinSecurityMediaSmartCard : IFinSecurityMedia, IFinSecurityMediaSmartCard
	{
		#region Construction

		/// <summary>
		/// Starts with an empty key cache and code page 1252 for text fields on the card.
		/// CardEncoding can replace the encoding.
		/// </summary>
		public FinSecurityMediaSmartCard()
		{
			m_vKeys = new List<FinSecureKey>();
			m_aEncoding = Encoding.GetEncoding(1252);
		}

		#endregion

		#region IFinSecurityMedia implementation

		public FinSecurityMediaType SecurityMediaType { get { return FinSecurityMediaType.SmartCard; } }

		public FinSecurityProfile[] SecurityProfiles { get { return OnGetSecurityProfiles(); } }

		public FinSecurityMediaState State { get { return m_nState; } }

		/// <summary>
		/// Hex text of the ID bytes that OnSelectCard returned. It is null while no card is held.
		/// </summary>
		public string SecurityMediaID
		{
			get
			{
				if (m_vbID == null)
					return null;
				return CardHex.FromByteArray(m_vbID);
			}
		}

		public int ContactCapacity { get { return OnGetContactCapacity(); } }

		public FinSecurityMediaCaps Capabilities { get { return OnGetCapabilities(); } }

		public int PassphraseMinLength { get { return OnGetPassphraseMinLength(); } }

		public int PassphraseMaxLength { get { return OnGetPassphraseMaxLength(); } }

		public FinSecurityMediaPassphraseFlags PassphraseFlags { get { return OnGetPassphraseFlags(); } }

		public int MaxKeyLength { get { return OnGetMaxKeyLength(); } }

		/// <summary>
		/// Connects only to the named reader. Returns the card ID as hex, or null when no context
		/// can be set up, the reader does not connect, or OnSelectCard gives no ID. On success the
		/// resource manager is kept in a field for as long as the card stays selected.
		/// </summary>
		public string SelectCard(string sReaderName)
		{
			if (sReaderName == null)
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Null)
				throw new InvalidOperationException();

			string sSecurityMediaID = null;

			SCardResourceManager aResourceManager = GetCardResourceManager();
			if (aResourceManager == null)
				return null;
			try
			{
				sSecurityMediaID = _SelectCard(aResourceManager, sReaderName);
				if (sSecurityMediaID != null)
				{
					m_aCardResourceManager = aResourceManager;
					m_nState = FinSecurityMediaState.Selected;
					// Clearing the local variable hands ownership to the field, so the finally
					// block does not release the context that the selected card still uses.
					aResourceManager = null;
				}
			}
			finally
			{
				// On every failure path the context is released and disposed here, because nothing
				// else refers to it.
				if (aResourceManager != null)
				{
					aResourceManager.ReleaseContext();
					aResourceManager.Dispose();
					aResourceManager = null;
				}
			}

			return sSecurityMediaID;
		}

		public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}

		// throws FinSecurityException
		public FinAuthenticateResult Select(string sSecurityMediaID)
		{
			if (sSecurityMediaID == null)
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Null)
				throw new InvalidOperationException();

			SCardResourceManager aResourceManager = GetCardResourceManager();
			if (aResourceManager == null)
				return FinAuthenticateResult.NoSecurityMedia;
			// The result stays NoSecurityMedia when no reader holds a card that answers.
			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;
			try
			{
				List<string> vReaders = new List<string>();
				// Readers are tried in the order ListReaders returns them. The first card whose
				// hex ID equals sSecurityMediaID in an exact, case-sensitive string comparison is
				// kept.
				aResourceManager.ListReaders(vReaders);
				foreach (string sReaderName in vReaders)
				{
					// _SelectCard stores any answering card in m_aCard and m_vbID, even one with
					// the wrong ID. That is why a mismatch must be released before the next reader
					// is tried.
					string sCardID = _SelectCard(aResourceManager, sReaderName);
					if (sCardID == sSecurityMediaID)
					{
						m_aCardResourceManager = aResourceManager;
						m_nState = FinSecurityMediaState.Selected;
						aResourceManager = null;
						nResult = FinAuthenticateResult.Success;
						break;
					}
					// Another card answered with a different ID. It is unpowered and released, and
					// WrongSecurityMedia is reported unless a later reader holds the wanted card.
					if (sCardID != null)
					{
						nResult = FinAuthenticateResult.WrongSecurityMedia;
						_ReleaseCard(SCardDisposition.UnpowerCard);
					}
				}
			}
			finally
			{
				if (aResourceManager != null)
				{
					aResourceManager.ReleaseContext();
					aResourceManager.Dispose();
					aResourceManager = null;
				}
			}

			return nResult;
		}

		// sPassphrase is the PIN of the card. Must be of length PassphraseMinLength .. PassphraseMaxLength.
		public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
		{
			if (sPassphrase == null)
				throw new ArgumentNullException();
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// A PIN with the wrong length, or with non-digits where digits are required, returns
			// BadPassphrase without reaching the card.
			if (!_CheckPin(sPassphrase))
				return FinAuthenticateResult.BadPassphrase;

			// throws FinSecurityException
			FinAuthenticateResult nResult = OnVerifyPin(sPassphrase);
			// Only the first success moves Selected to Authenticated and runs OnVerifyPinOK. A
			// repeat call while Authenticated returns the result without running the hook again.
			if ((m_nState == FinSecurityMediaState.Selected) && (nResult == FinAuthenticateResult.Success))
			{
				m_nState = FinSecurityMediaState.Authenticated;
				OnVerifyPinOK();
			}

			return nResult;
		}

		public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sAdminPassphrase)
		{
			throw new NotSupportedException();
		}

		public bool CanAuthenticateSecure()
		{
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// m_aCard is set whenever the state is Selected or Authenticated, which the state
			// check above guarantees before this access.
			return m_aCard.CanVerifyPinSecure;
		}

		public FinAuthenticateResult AuthenticateSecure()
		{
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// Returns AuthenticateSecureNotSupported instead of throwing when the card object
			// reports no secure verification. Exceptions from OnVerifyPinSecure propagate.
			if (!m_aCard.CanVerifyPinSecure)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;

			// throws FinSecurityException
			FinAuthenticateResult nResult = OnVerifyPinSecure();
			if ((m_nState == FinSecurityMediaState.Selected) && (nResult == FinAuthenticateResult.Success))
			{
				m_nState = FinSecurityMediaState.Authenticated;
				OnVerifyPinOK();
			}

			return nResult;
		}

		public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
		{
			if (sPassphrase == null)
				throw new ArgumentNullException();
			// Allowed only in Selected state, unlike the other PIN methods, which also accept
			// Authenticated.
			if (m_nState != FinSecurityMediaState.Selected)
				throw new InvalidOperationException();

			if (!_CheckPin(sPassphrase))
				return FinAuthenticateResult.BadPassphrase;

			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;

			try
			{
				// throws FinSecurityException
				nResult = OnInitPin(sPassphrase);
			}
			catch
			{
			}

			if ((m_nState == FinSecurityMediaState.Selected) && (nResult == FinAuthenticateResult.Success))
			{
				m_nState = FinSecurityMediaState.Authenticated;
				OnVerifyPinOK();
			}

			return nResult;
		}

		public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase, string sNewPassphrase)
		{
			if ((sOldPassphrase == null) || (sNewPassphrase == null))
				throw new ArgumentNullException();
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// Both the old and the new PIN must pass the local format check before the card is
			// contacted.
			if (!_CheckPin(sOldPassphrase) || !_CheckPin(sNewPassphrase))
				return FinAuthenticateResult.BadPassphrase;

			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;

			try
			{
				// throws FinSecurityException
				nResult = OnChangePin(sOldPassphrase, sNewPassphrase);
			}
			catch
			{
			}

			// A successful PIN change while only Selected also counts as authentication, just as a
			// verification does.
			if ((m_nState == FinSecurityMediaState.Selected) && (nResult == FinAuthenticateResult.Success))
			{
				m_nState = FinSecurityMediaState.Authenticated;
				OnVerifyPinOK();
			}

			return nResult;
		}

		public bool CanChangePassphraseSecure()
		{
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();
			return m_aCard.CanModifyPinSecure;
		}

		public FinAuthenticateResult ChangePassphraseSecure()
		{
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// Secure change has its own capability flag, CanModifyPinSecure, separate from the one
			// used for secure verification.
			if (!m_aCard.CanModifyPinSecure)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;

			// throws FinSecurityException
			FinAuthenticateResult nResult = OnChangePinSecure();
			if ((m_nState == FinSecurityMediaState.Selected) && (nResult == FinAuthenticateResult.Success))
			{
				m_nState = FinSecurityMediaState.Authenticated;
				OnVerifyPinOK();
			}

			return nResult;
		}

		/// <summary>
		/// Forgets every cached key and drops back to Selected, so key and contact writes need a
		/// new PIN check. The card stays connected and the ID is kept.
		/// </summary>
		public void Cancel()
		{
			if ((m_nState != FinSecurityMediaState.Selected) && (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			m_vKeys.Clear();
			m_nState = FinSecurityMediaState.Selected;
		}

		/// <summary>
		/// Accepts any state. It ejects and disconnects a held card, disposes the kept resource
		/// manager, clears the key cache and sets the state to Null.
		/// </summary>
		public void Release()
		{
			if ((m_nState == FinSecurityMediaState.Selected) || (m_nState == FinSecurityMediaState.Authenticated))
				_ReleaseCard(SCardDisposition.EjectCard);

			if (m_aCardResourceManager != null)
			{
				m_aCardResourceManager.Dispose();
				m_aCardResourceManager = null;
			}

			m_vKeys.Clear();
			m_nState = FinSecurityMediaState.Null;
		}

		/// <summary>
		/// Needs no selected card. The new contact is bound to this medium and filled only by
		/// OnInitContact, which does nothing by default.
		/// </summary>
		public FinContact CreateContact()
		{
			FinContact aContact = new FinContact(this);
			OnInitContact(aContact);
			return aContact;
		}

		// nContactIndex = zero-based index
		// throws FinSecurityException
		public FinContact ObtainContact(int nContactIndex)
		{
			if ((nContactIndex < 0) || (nContactIndex >= OnGetContactCapacity()))
				throw new ArgumentOutOfRangeException();

			FinContact aContact = new FinContact(this);
			// The index is written into the contact before the read, so the read hook can fetch it
			// through GetContactIndex.
			_SetContactIndex(aContact, nContactIndex);

			// Errors from reading or from the key update are swallowed, so a contact comes back
			// even for an empty or unreadable slot, holding at least its index.
			try
			{
				OnReadContact(aContact, nContactIndex);
				aContact.UpdatePublicUserKey(this);
			}
			catch
			{
			}
			return aContact;
		}

		// nContactIndex = zero-based index
		// throws FinSecurityException
		public void StoreContact(int nContactIndex, FinContact aContact)
		{
			if ((nContactIndex < 0) || (nContactIndex >= OnGetContactCapacity()))
				throw new ArgumentOutOfRangeException();
			if (aContact == null)
				throw new ArgumentNullException();
			// Requires Authenticated. With the default OnWriteContact, nothing is written to the
			// card.
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			_SetContactIndex(aContact, nContactIndex);
			OnWriteContact(aContact, nContactIndex);
		}

		// nContactIndex = zero-based index
		// throws FinSecurityException
		public void EraseContact(int nContactIndex)
		{
			if ((nContactIndex < 0) || (nContactIndex >= OnGetContactCapacity()))
				throw new ArgumentOutOfRangeException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			OnEraseContact(nContactIndex);
		}

		// nKeyNumber 999 = wildcard, 0..998 = defined
		// nKeyVersion 999 = wildcard, 0..998 = defined
		// Returns null if not found or not usable
		public FinSecureKey ObtainKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if ((nKeyNumber < 0) || (nKeyNumber > 999) || (nKeyVersion < 0) || (nKeyVersion > 999))
				throw new ArgumentOutOfRangeException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			// The cache is checked first, and the card is asked only on a miss. A key read from
			// the card is added to the cache, and read failures give null rather than an
			// exception. Example: number 999 with version 2 matches the first cached key of this
			// type for the contact that has version 2.
			FinSecureKey aKey = _FindKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, nKeyType,
				nKeyNumber, nKeyVersion);
			if (aKey == null)
			{
				try
				{
					aKey = OnReadKey(aContact, nKeyType, nKeyNumber, nKeyVersion);
				}
				catch
				{
				}
				if (aKey != null)
					m_vKeys.Add(aKey);
			}

			return aKey;
		}

		public void StoreKey(FinContact aContact, FinSecureKey aKey)  // throws FinSecurityException
		{
			if ((aContact == null) || (aKey == null))
				throw new ArgumentNullException();
			// Only key types at or above BankCipheringKey can be stored. Lower (user) key types
			// are created through GenerateKey instead.
			if (aKey.KeyType < FinSecureKeyType.BankCipheringKey)
				throw new ArgumentException();
			// Keys that are Null (invalid) or only New (generated) cannot be stored.
			if ((aKey.KeyState == FinSecureKeyState.Null) ||
				(aKey.KeyState == FinSecureKeyState.New))
				throw new ArgumentException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			// The first cached key of this type for the contact is dropped first, with wildcard
			// number and version. Otherwise _FindKey, which returns the first match in list order,
			// would keep finding the older key before the new one.
			_RemoveKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, aKey.KeyType);

			// throws FinSecurityException
			OnWriteKey(aContact, aKey);

			// The key is cached only after OnWriteKey returns, so a failed write leaves the old
			// key removed from the cache and the new one not added.
			m_vKeys.Add(aKey);
		}

		// nKeyLength = length in bytes
		// nKeyNumber: 0..998
		// nKeyVersion: 0..998
		// throws FinSecurityException
		public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType,
			int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			// This is the mirror of StoreKey: only user key types below BankCipheringKey are
			// accepted.
			if (nKeyType >= FinSecureKeyType.BankCipheringKey)
				throw new ArgumentException();
			// Key lengths run from 32 to 512 bytes. 999 is refused for the number and the version
			// because ObtainKey and _FindKey read it as a wildcard.
			if ((nKeyLength < 32) || (nKeyLength > 512) ||
				(nKeyNumber < 0) || (nKeyNumber > 998) || (nKeyVersion < 0) || (nKeyVersion > 998))
				throw new ArgumentOutOfRangeException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			_RemoveKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, nKeyType);

			// throws FinSecurityException
			FinSecureKey aKey = OnGenerateKey(aContact, nKeyType, nKeyLength, nKeyNumber, nKeyVersion);
			if (aKey != null)
				m_vKeys.Add(aKey);

			return aKey;
		}

		// throws FinSecurityException
		public void EraseKey(FinContact aContact, FinSecureKey aKey)
		{
			if (aKey == null)
				throw new ArgumentNullException();
			if (aKey.KeyState == FinSecureKeyState.Null)
				throw new ArgumentException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			// Only bank key types can be erased. The user key type check comes after the state
			// check, so an unauthenticated call raises InvalidOperationException first.
			if (aKey.KeyType < FinSecureKeyType.BankCipheringKey)
				throw new NotSupportedException();

			// The key leaves the cache before the card is changed. If OnEraseKey throws, the key
			// is gone from the cache but not marked Null (invalid).
			_RemoveKey(aKey);

			// throws FinSecurityException
			OnEraseKey(aContact, aKey);

			aKey.KeyState = FinSecureKeyState.Null;
		}

		// Throws FinSecurityException
		public void ElevateKey(FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState)
		{
			if (aKey == null)
				throw new ArgumentNullException();
			// The target state must be Passive or higher, and it may not order below the key's
			// current state.
			if ((aKey.KeyState == FinSecureKeyState.Null) || (nNewKeyState < FinSecureKeyState.Passive))
				throw new ArgumentException();
			if ((nNewKeyState < aKey.KeyState) || (m_nState != FinSecurityMediaState.Authenticated))
				throw new InvalidOperationException();

			// The new state is set on the object before OnUpdateKeyState writes it, so the object
			// keeps the new state even if the write throws.
			aKey.KeyState = nNewKeyState;

			// throws FinSecurityException
			OnUpdateKeyState(aContact, aKey);
		}

		// Throws FinSecurityException
		public void ResetKey(FinContact aContact, FinSecureKey aKey)
		{
			if (aKey == null)
				throw new ArgumentNullException();
			if (aKey.KeyState == FinSecureKeyState.Null)
				throw new ArgumentException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			FinSecureKeyState nNewKeyState;
			// Public (bank) keys reset to Passive and private (user) keys to New.
			if (aKey.KeyType >= FinSecureKeyType.BankCipheringKey)
				nNewKeyState = FinSecureKeyState.Passive;
			else
				nNewKeyState = FinSecureKeyState.New;

			// Nothing is written to the card when the key already has its reset state.
			if (aKey.KeyState == nNewKeyState)
				return;

			aKey.KeyState = nNewKeyState;

			// throws FinSecurityException
			OnUpdateKeyState(aContact, aKey);
		}

		// Throws FinSecurityException
		public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode,
			FinHash nHash, byte[] vbHash)
		{
			// Only the key and the hash are checked here. The hook receives aContact exactly as it
			// was passed.
			if ((aKey == null) || (vbHash == null))
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			return OnSignHash(aContact, aKey, nOpMode, nHash, vbHash);
		}

		// returns true for verified
		public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode,
			FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			if ((aKey == null) || (vbHash == null) || (vbSignature == null))
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			bool bVerified = false;
			// Any exception from OnVerify counts as not verified, so a false result does not
			// distinguish a bad signature from a failing key or card.
			try
			{
				bVerified = OnVerify(aContact, aKey, nOpMode, nHash, vbHash, vbSignature);
			}
			catch
			{
			}
			return bVerified;
		}

		public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			if ((aKey == null) || (vbData == null))
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			// throws FinSecurityException
			return OnEncrypt(aContact, aKey, nOpMode, vbData);
		}

		// Throws FinSecurityException
		public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			if ((aKey == null) || (vbCrypt == null))
				throw new ArgumentNullException();
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			// Ciphertext shorter than the key length is left-padded with zero bytes to that
			// length, compared directly with the byte count. Example: KeyLength 128 and 126 data
			// bytes give two zero bytes followed by the 126 bytes. Data of key length or longer
			// passes unchanged.
			int nDualByteLength = vbCrypt.Length;
			int nCardKeyLength = aKey.KeyLength;
			if (nDualByteLength < nCardKeyLength)
			{
				byte[] vbPaddedCrypt = new byte[nCardKeyLength];
				Buffer.BlockCopy(vbCrypt, 0, vbPaddedCrypt, nCardKeyLength - nDualByteLength, nDualByteLength);
				vbCrypt = vbPaddedCrypt;
			}

			return OnDecrypt(aContact, aKey, nOpMode, vbCrypt);
		}

		#endregion

		#region Abstract

		protected abstract int OnGetContactCapacity();
		protected abstract FinSecurityMediaCaps OnGetCapabilities();
		protected abstract int OnGetPassphraseMaxLength();
		protected abstract FinSecurityMediaPassphraseFlags OnGetPassphraseFlags();

		// Called after media selection
		// Must return ID byte[] or null on error
		protected abstract byte[] OnSelectCard(CardExpress aCard);

		// Called before disconnect
		protected abstract void OnReleaseCard(CardExpress aCard);

		// Throws FinSecurityException
		// Use Card property to access SCard
		protected abstract FinAuthenticateResult OnVerifyPin(string sPin);

		// Throws FinSecurityException
		// Use Card property to access SCard
		protected abstract FinAuthenticateResult OnVerifyPinSecure();

		// Throws FinSecurityException
		// Use Card property to access SCard
		protected abstract void OnReadContact(FinContact aContact, int nContactIndex);

		// Returns null if not found.
		// Throws FinSecurityException
		// nKeyType: a User* or Bank* key type
		// nKeyNumber: 999 = wildcard
		// nKeyVersion: 999 = wildcard
		// Use Card property to access SCard
		protected abstract FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType,
			int nKeyNumber, int nKeyVersion);

		// Throws FinSecurityException
		// Use Card property to access SCard
		protected abstract byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode,
			FinHash nHash, byte[] vbHash);

		// returns plain-text of decrypted data.
		// Throws FinSecurityException
		// Use Card property to access SCard
		protected abstract byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode,
			byte[] vbCrypt);

		#endregion

		#region Overridable

		protected virtual FinSecurityProfile[] OnGetSecurityProfiles()
		{
			// By default the medium offers one profile, built from "RDH" and 1. Override this to
			// offer others.
			return new FinSecurityProfile[] { new FinSecurityProfile("RDH", 1) };
		}

		protected virtual int OnGetPassphraseMinLength() { return 0; }

		/// <summary>
		/// Default for the MaxKeyLength property. GenerateKey applies its own 32 to 512 range and
		/// does not consult this value.
		/// </summary>
		protected virtual int OnGetMaxKeyLength() { return 96; }

		protected virtual FinAuthenticateResult OnInitPin(string sPin)
		{
			throw new NotSupportedException();
		}

		protected virtual FinAuthenticateResult OnChangePin(string sOldPin, string sNewPin)
		{
			throw new NotSupportedException();
		}

		protected virtual FinAuthenticateResult OnChangePinSecure()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Runs on each move from Selected to Authenticated, through any of the four PIN paths,
		/// before the caller receives Success.
		/// </summary>
		protected virtual void OnVerifyPinOK()
		{
		}

		// Throws FinSecurityException
		protected virtual void OnInitContact(FinContact aContact)
		{
		}

		// Throws FinSecurityException
		protected virtual void OnWriteContact(FinContact aContact, int nContactIndex)
		{
		}

		// Throws FinSecurityException
		protected virtual void OnEraseContact(int nContactIndex)
		{
			throw new NotSupportedException();
		}

		// Throws FinSecurityException
		protected virtual void OnWriteKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		// Throws FinSecurityException
		protected virtual FinSecureKey OnGenerateKey(FinContact aContact, FinSecureKeyType nKeyType,
			int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			throw new NotSupportedException();
		}

		// Throws FinSecurityException
		protected virtual void OnEraseKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		// Throws FinSecurityException
		protected virtual void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		// Returns false if not verified
		// Throws FinSecurityException
		// Use Card property to access SCard
		protected virtual bool OnVerify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash,
			byte[] vbHash, byte[] vbSignature)
		{
			// By default verification is done by the key object itself, not by the card.
			// Encryption below works the same way.
			return aKey.Verify(nOpMode, nHash, vbHash, vbSignature);
		}

		// Throws FinSecurityException
		// Use Card property to access SCard
		protected virtual byte[] OnEncrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			return aKey.Encrypt(nOpMode, vbData);
		}

		#endregion
		#region Card Helper

		/// <summary>
		/// Set by a successful selection and cleared by release. Null outside that span.
		/// </summary>
		protected byte[] CardID { get { return m_vbID; } }

		protected CardExpress Card { get { return m_aCard; } }

		protected int GetContactIndex(FinContact aContact)
		{
			// Reads back the text stored by _SetContactIndex. A contact without it, or with an
			// index outside ContactCapacity, raises InvalidOperationException. Non-numeric text
			// makes int.Parse throw.
			string sContactIndex = aContact["ContactIndex"];
			if (sContactIndex == null)
				throw new InvalidOperationException();
			int nContactIndex = int.Parse(sContactIndex);
			if ((nContactIndex < 0) || (nContactIndex >= ContactCapacity))
				throw new InvalidOperationException();
			return nContactIndex;
		}

		protected CardResponseAPDU SendCommand(CardCommandAPDU aCmdAPDU)
		{
			// An error response becomes SmartCardFailure with the status word as four upper-case
			// hex digits in the message. Example: SW 0x6A82 gives "6A82".
			CardResponseAPDU aRespAPDU = m_aCard.SendCommandEx(aCmdAPDU);
			if (aRespAPDU.IsError)
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure, aRespAPDU.SW.ToString("X4"));
			return aRespAPDU;
		}

		protected FinAuthenticateResult VerifyPin(CardPinControl aPinControl, string sPin)
		{
			return _ProcessVerifyResult(m_aCard.VerifyPin(aPinControl, sPin));
		}

		protected FinAuthenticateResult VerifyPinSecure(CardPinControl aPinControl)
		{
			// MustConfirm is forced on the caller's control object and stays set after the call. A
			// null response is mapped to AuthenticateSecureNotSupported.
			aPinControl.MustConfirm = true;
			CardResponseAPDU aRespAPDU = m_aCard.VerifyPinSecure(aPinControl);
			if (aRespAPDU == null)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			return _ProcessVerifyResult(aRespAPDU);
		}

		protected FinAuthenticateResult ChangePin(CardPinControl aPinControl, string sOldPin, string sNewPin)
		{
			return _ProcessVerifyResult(m_aCard.ModifyPin(aPinControl, sOldPin, sNewPin));
		}

		protected FinAuthenticateResult ChangePinSecure(CardPinControl aPinControl)
		{
			// Same pattern as VerifyPinSecure, for changing the PIN on the reader.
			aPinControl.MustConfirm = true;
			CardResponseAPDU aRespAPDU = m_aCard.ModifyPinSecure(aPinControl);
			if (aRespAPDU == null)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			return _ProcessVerifyResult(aRespAPDU);
		}

		protected void SelectFile(int nFileID)
		{
			CardResponseAPDU aRespAPDU = m_aCard.SelectFile(nFileID);
			if (aRespAPDU.IsError)
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		protected byte[] ReadBinary(int nOffset, int nLength)
		{
			// The length goes out as a single byte, so callers keep nLength within 0 to 255. A
			// reply shorter than requested is an error; a longer one is returned as it came.
			CardResponseAPDU aRespAPDU = m_aCard.ReadBinary(nOffset, (byte)nLength);
			if (aRespAPDU.IsError || (aRespAPDU.Lr < nLength))
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			return aRespAPDU.GetData();
		}

		protected void UpdateBinary(int nOffset, byte[] vbData)
		{
			CardResponseAPDU aRespAPDU = m_aCard.UpdateBinary(nOffset, vbData);
			if (aRespAPDU.IsError)
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		protected byte ReadByte(int nOffset)
		{
			// Exactly one byte must come back, otherwise SmartCardFailure is thrown.
			CardResponseAPDU aRespAPDU = m_aCard.ReadBinary(nOffset, 1);
			if (aRespAPDU.IsError || (aRespAPDU.Lr != 1))
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			return aRespAPDU.GetData()[0];
		}

		protected void UpdateByte(int nOffset, byte nByte)
		{
			byte[] vbData = new byte[1];
			vbData[0] = nByte;
			CardResponseAPDU aRespAPDU = m_aCard.UpdateBinary(nOffset, vbData);
			if (aRespAPDU.IsError)
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		protected byte[] ReadRecord(int nRecNo, int nLength)
		{
			CardResponseAPDU aRespAPDU = m_aCard.ReadRecord((byte)nRecNo, (byte)nLength);
			// An nLength of 0 skips the length check and returns whatever the record holds. Any
			// other length must match the reply exactly.
			if (aRespAPDU.IsError || ((nLength != 0) && (aRespAPDU.Lr != nLength)))
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			return aRespAPDU.GetData();
		}

		protected void UpdateRecord(int nRecNo, byte[] vbData)
		{
			CardResponseAPDU aRespAPDU = m_aCard.UpdateRecord((byte)nRecNo, vbData);
			if (aRespAPDU.IsError)
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		protected string ExtractField(byte[] vbData, int nOffset, int nLength)
		{
			// Trailing spaces, NULs and U+00FF are trimmed. Under code page 1252, byte 0xFF
			// decodes to U+00FF, so fields padded with 0x20, 0x00 or 0xFF all come back clean.
			// Example: "ABC" followed by two spaces gives "ABC". A field of padding only gives
			// null.
			string s = m_aEncoding.GetString(vbData, nOffset, nLength);
			s = s.TrimEnd(new char[] { ' ', '\x00', '\xff' });
			if (s.Length <= 0)
				return null;
			return s;
		}

		protected void InsertField(byte[] vbData, int nOffset, int nLength, string sValue)
		{
			// The field is space-filled first, so a shorter or null value leaves spaces behind it.
			// A longer value is cut off. Example: "HELLO" in 3 bytes writes "HEL".
			for (int i = 0; i < nLength; ++i)
				vbData[nOffset + i] = (byte)' ';
			if (sValue != null)
			{
				byte[] vbValue = m_aEncoding.GetBytes(sValue);
				nLength = Math.Min(nLength, vbValue.Length);
				for (int i = 0; i < nLength; ++i)
					vbData[nOffset + i] = vbValue[i];
			}
		}

		protected int ExtractInteger(byte[] vbData, int nOffset, int nLength)
		{
			// Blank or non-numeric fields give 0, so a stored 0 cannot be told apart from a
			// missing value. Example: "0042" padded with spaces gives 42.
			string sValue = ExtractField(vbData, nOffset, nLength);
			if (sValue == null)
				return 0;
			try
			{
				return int.Parse(sValue);
			}
			catch
			{
			}
			return 0;
		}

		protected void InsertInteger(byte[] vbData, int nOffset, int nLength, int nValue)
		{
			// Pads with '0' on the left to exactly nLength characters and throws when the digits
			// do not fit. The characters are cast straight to bytes, without CardEncoding.
			// Example: 42 in 4 bytes writes "0042"; 12345 in 4 bytes throws.
			string sValue = nValue.ToString();
			int nValueLength = sValue.Length;
			if (nValueLength > nLength)
				throw new ArgumentException();
			if (nValueLength < nLength)
				sValue = new string('0', nLength - nValueLength) + sValue;
			for (int i = 0; i < nLength; ++i)
				vbData[nOffset + i] = (byte)sValue[i];
		}

		protected bool IsBlank(byte[] vbData)
		{
			// True when every byte equals the first one, whatever that fill byte is, such as all
			// 0x00 or all 0xFF. The array must hold at least one byte, and a one-byte array counts
			// as blank.
			bool bBlank = true;
			byte nFill = vbData[0];
			for (int i = 1; i < vbData.Length; ++i)
			{
				if (vbData[i] != nFill)
				{
					bBlank = false;
					break;
				}
			}
			return bBlank;
		}

		#endregion

		#region Configuration

		protected Encoding CardEncoding
		{
			get { return m_aEncoding; }
			set { m_aEncoding = value; }
		}

		#endregion

		#region Helper

		public static SCardResourceManager GetCardResourceManager()
		{
			// The trace level follows FinDialog's switch. The caller owns the returned manager:
			// callers in this class either release and dispose it or hand it to
			// m_aCardResourceManager.
			SCardResourceManager.TraceSwitch.Level = FinDialog.TraceSwitch.Level;
			SCardResourceManager aResourceManager = new SCardResourceManager();
			try
			{
				// The context is user-scoped. If it cannot be established, null is returned, which
				// SelectCard turns into null and Select into NoSecurityMedia.
				if (!aResourceManager.EstablishContext(SCardContextScope.User))
				{
					aResourceManager.Dispose();
					aResourceManager = null;
				}
			}
			catch
			{
				aResourceManager.Dispose();
				aResourceManager = null;
			}
			return aResourceManager;
		}

		private string _SelectCard(SCardResourceManager aCardResourceManager, string sReaderName)
		{
			CardExpress aCard = new CardExpress(aCardResourceManager);
			bool bOK = false;
			try
			{
				// The card is connected in shared mode. A false result and an exception are both
				// treated as no card.
				bOK = aCard.Connect(sReaderName,
				SCardAccessMode.Shared, SCardProtocolIdentifiers.Tx);
			}
			catch
			{
			}
			if (!bOK)
			{
				aCard.Dispose();
				aCard = null;
				return null;
			}

			// Selects specific application for this smart-media
			string sMediaID = _SelectCard(aCard);
			// A card that connects but gives no ID is unpowered and disposed here, so only an
			// identified card stays connected.
			if (sMediaID == null)
			{
				aCard.Disconnect(SCardDisposition.UnpowerCard);
				aCard.Dispose();
				aCard = null;
			}

			return sMediaID;
		}

		private string _SelectCard(CardExpress aCard)
		{
			byte[] vbID = null;
			try
			{
				// Exceptions from OnSelectCard count as no ID. On success, m_aCard and m_vbID are
				// set, which makes Card and CardID usable by the hooks.
				vbID = OnSelectCard(aCard);
			}
			catch
			{
			}
			if (vbID != null)
			{
				m_aCard = aCard;
				m_vbID = vbID;
				return CardHex.FromByteArray(m_vbID);
			}
			return null;
		}

		private void _ReleaseCard(SCardDisposition nDisposition)
		{
			// Errors from the hook, the disconnect or the dispose are swallowed. The fields below
			// are cleared either way, so they are null afterwards even if the card was already
			// gone.
			try
			{
				OnReleaseCard(m_aCard);

				m_aCard.Disconnect(nDisposition);
				m_aCard.Dispose();
			}
			catch
			{
			}

			m_aCard = null;
			m_vbID = null;
		}

		private bool _CheckPin(string sPin)
		{
			// Example with minimum 4, maximum 6 and the Numeric flag set: "1234" passes, "123"
			// fails on length, and "12a4" fails on the letter.
			if (sPin.Length < OnGetPassphraseMinLength())
				return false;
			if (sPin.Length > OnGetPassphraseMaxLength())
				return false;

			if ((OnGetPassphraseFlags() & FinSecurityMediaPassphraseFlags.Numeric) != 0)
			{
				for (int i = 0; i < sPin.Length; ++i)
				{
					char c = sPin[i];
					if ((c < '0') || (c > '9'))
						return false;
				}
			}
			return true;
		}

		private static FinAuthenticateResult _ProcessVerifyResult(CardResponseAPDU aRespAPDU)
		{
			if (aRespAPDU.IsSuccessful)
				return FinAuthenticateResult.Success;
			switch (aRespAPDU.SW)
			{
				case 0x63c0: return FinAuthenticateResult.WrongPassphraseNoTriesLeft; // no tries left
				case 0x63c1: return FinAuthenticateResult.WrongPassphraseOneTryLeft; // 1 try left
				case 0x63c2: return FinAuthenticateResult.WrongPassphraseTwoTriesLeft; // 2 tries left
				case 0x63c3: return FinAuthenticateResult.WrongPassphraseThreeTriesLeft; // 3 tries left
				case 0x6985: return FinAuthenticateResult.Cancelled; // aborted by user
				case 0x6983: return FinAuthenticateResult.MediaBlocked; // PIN blocked
			}
			// Any other 0x63xx status, for example 0x63C5, becomes plain WrongPassphrase. All
			// remaining errors throw SmartCardFailure.
			if (aRespAPDU.SW1 == 0x63)
				return FinAuthenticateResult.WrongPassphrase;
			throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		private FinSecureKey _FindKey(string sCountryCode, string sBankCode, string sUserID, FinSecureKeyType nKeyType,
			int nKeyNumber, int nKeyVersion)
		{
			// Null country, bank or user fields on a cached key match any value. The user ID is
			// compared only for user key types. 999 in the number or version matches any value.
			// The first match in insertion order wins.
			foreach (FinSecureKey aKey in m_vKeys)
			{
				if (aKey.KeyType != nKeyType)
					continue;
				if ((aKey.CountryCode != null) && (aKey.CountryCode != sCountryCode))
					continue;
				if ((aKey.BankCode != null) && (aKey.BankCode != sBankCode))
					continue;
				if ((nKeyNumber != 999) && (nKeyNumber != aKey.KeyNumber))
					continue;
				if ((nKeyVersion != 999) && (nKeyVersion != aKey.KeyVersion))
					continue;
				if ((nKeyType < FinSecureKeyType.BankCipheringKey) &&
					(aKey.UserID != null) && (aKey.UserID != sUserID))
					continue;
				return aKey;
			}
			return null;
		}

		private void _RemoveKey(string sCountryCode, string sBankCode, string sUserID, FinSecureKeyType nKeyType)
		{
			// Number and version are wildcards here, so the first cached key of that type for the
			// contact goes, whatever its number or version.
			FinSecureKey aKey = _FindKey(sCountryCode, sBankCode, sUserID, nKeyType, 999, 999);
			if (aKey != null)
				m_vKeys.Remove(aKey);
		}

		private void _RemoveKey(FinSecureKey aKey)
		{
			// The entry that the lookup finds is the one removed. It can be a different object
			// with the same identifying fields as the key passed in.
			aKey = _FindKey(aKey.CountryCode, aKey.BankCode, aKey.UserID, aKey.KeyType, aKey.KeyNumber, aKey.KeyVersion);
			if (aKey != null)
				m_vKeys.Remove(aKey);
		}

		private void _SetContactIndex(FinContact aContact, int nContactIndex)
		{
			aContact["ContactIndex"] = nContactIndex.ToString();
		}

		#endregion
		#region Data

		/// <summary>
		/// Set only by a successful selection and kept until Release disposes it.
		/// </summary>
		private SCardResourceManager m_aCardResourceManager;
		private CardExpress m_aCard;
		private byte[] m_vbID;
		/// <summary>
		/// Drives every state check above. Only the selection, PIN, Cancel and Release methods
		/// change it.
		/// </summary>
		private FinSecurityMediaState m_nState;

		/// <summary>
		/// Key cache, searched in insertion order by _FindKey and cleared by Cancel and Release.
		/// </summary>
		private List<FinSecureKey> m_vKeys;

		private Encoding m_aEncoding;

		#endregion
	}
}
