/*
 * Builds one FinTS request message from queued orders, signs and encrypts it, and parses the
 * bank's reply back into the same object. A caller adds orders while the message is in Init state,
 * may call Sign one or more times, and the dialog then calls GenerateReqMsgBuf to produce the wire
 * buffer and ParseRespMsgBuf to consume the answer. The state field moves Init → Signed → Sent →
 * Done, and each step checks it, so this call order is enforced. Parsed reply segments are routed
 * to orders by reference segment number, and unmatched ones are kept as orphans.
 * EvaluateMessageResult then folds every status code into a single result value and some dialog
 * flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Galvira.Crypto;
using Galvira.Swift;

namespace Galvira.FinTS
{
	// A FinTS message.

	public sealed class FinMessage
	{
		private int m_nFinTSVersion;
		private string m_sDialogID;
		private int m_nMsgNo;
		/// <summary>
		/// Set once, either by the caller or by the first Sign call. Together with
		/// m_nNumSignaturesAdded it fixes the segment numbers given to the signature heads.
		/// </summary>
		private int m_nNumSignaturesRequired;
		private int m_nNumSignaturesAdded;
		/// <summary>
		/// Reply segments whose reference segment number matches no queued order land here, split
		/// into status segments (HIRMS) and all other segments.
		/// </summary>
		private List<FinSegment> m_vOrphanResponseSegments;
		private List<FinStatusSegment> m_vOrphanStatusSegments;
		private List<FinOrder> m_vOrders;
		/// <summary>
		/// Lifecycle Init → Signed → Sent → Done. Signing and adding orders are allowed only before
		/// the message is sent.
		/// </summary>
		private FinMessageState m_nState;
		/// <summary>
		/// Only ever raised through _SetMessageResult, so it holds the highest FinMessageResult
		/// value seen so far.
		/// </summary>
		private FinMessageResult m_nMessageResult;
		private FinStatusSegment m_aStatusSegment;
		/// <summary>
		/// Created by the first Sign call or by GenerateReqMsgBuf, then reused. Signature and
		/// envelope segments are inserted into it in place.
		/// </summary>
		private FinMessageBuffer m_aReqMsgBuf;
		private FinMessageBankSignature m_nBankSignature;
		private bool m_fMustChangePin;
		private bool m_fDialogTerminated;
		private string m_sNewUserID;
		private string m_sNewDefaultCustID;


		// PUBLIC CONSTRUCTORS:

		public FinMessage(int nFinTSVersion)
		{
			// FinTS version 220, 300, ...

			if (nFinTSVersion < 201 || nFinTSVersion > 999)
				throw new ArgumentOutOfRangeException();

			// Every other member assumes these lists exist, so they are created here and never
			// replaced.
			m_nFinTSVersion = nFinTSVersion;
			m_vOrphanResponseSegments = new List<FinSegment>();
			m_vOrphanStatusSegments = new List<FinStatusSegment>();
			m_vOrders = new List<FinOrder>();
			m_nState = FinMessageState.Init;
			m_nMessageResult = FinMessageResult.Success;
		}

		// PUBLIC PROPERTIES:

		public int FinTSVersion
		{
			get { return m_nFinTSVersion; }
		}

		public string DialogID
		{
			get { return m_sDialogID; }
		}

		public int MsgNo
		{
			get { return m_nMsgNo; }
		}

		public int NumSignaturesRequired
		{
			get { return m_nNumSignaturesRequired; }
			set
			{
				// Only 1 to 3 signatures are accepted, and only before any signing. _BeforeSign
				// has already sized the segment numbering once the state leaves Init.
				if (value <= 0 || value > 3)
					throw new ArgumentOutOfRangeException();
				if (m_nState != FinMessageState.Init)
					throw new InvalidOperationException("set_NumSignaturesRequired: Message not in Init state.");
				m_nNumSignaturesRequired = value;
			}
		}

		public FinStatusSegment StatusSegment
		{
			get { return m_aStatusSegment; }
		}

		/// <summary>
		/// False whenever no HIRMG segment has been parsed yet, including before any reply arrives.
		/// </summary>
		public bool Success
		{
			get
			{
				if (m_aStatusSegment == null)
					return false;
				return m_aStatusSegment.Success;
			}
		}

		/// <summary>
		/// The live internal lists are returned, not copies, so callers can see and change the
		/// stored segments.
		/// </summary>
		public IList OrphanResponseSegments
		{
			get { return m_vOrphanResponseSegments; }
		}

		public IList OrphanStatusSegments
		{
			get { return m_vOrphanStatusSegments; }
		}

		public IList Orders
		{
			get { return m_vOrders; }
		}

		public FinMessageState State
		{
			get { return m_nState; }
		}

		public FinMessageBankSignature BankSignature
		{
			get { return m_nBankSignature; }
		}

		public bool MustChangePin
		{
			get { return m_fMustChangePin; }
		}

		public bool DialogTerminated
		{
			get { return m_fDialogTerminated; }
		}

		public string NewUserID
		{
			get { return m_sNewUserID; }
		}

		public string NewDefaultCustID
		{
			get { return m_sNewDefaultCustID; }
		}


		// PUBLIC METHODS:

		public void AddOrderSegment(FinSegment aOrderSegment)
		{
			// Wraps the bare segment in a FinOrder that has no second argument. It then goes
			// through AddOrder, so the same state check applies.
			if (m_nState != FinMessageState.Init)
				throw new InvalidOperationException("AddOrderSegment: Message not in Init state.");

			AddOrder(new FinOrder(aOrderSegment, null));
		}

		public void AddOrder(FinOrder aOrder)
		{
			if (m_nState != FinMessageState.Init)
				throw new InvalidOperationException("AddOrder: Message not in Init state.");

			// A null order is silently ignored rather than rejected.
			if (aOrder != null)
				m_vOrders.Add(aOrder);
		}

		/// <summary>
		/// Linear search returning the first order whose segment number matches. Order segment
		/// numbers are only assigned when the request buffer is built, so a lookup before that
		/// relies on whatever SegNo the segment already had.
		/// </summary>
		public FinOrder FindOrder(int nSegNo)
		{
			foreach (FinOrder aOrder in m_vOrders)
			{
				if (aOrder.OrderSegNo == nSegNo)
					return aOrder;
			}
			return null;
		}

		/// <summary>
		/// PIN/TAN signing: the head carries the caller's security function and no key. The trailer
		/// carries the PIN and TAN instead of a signature value.
		/// </summary>
		public void Sign(FinContact aContact, FinSignerRole nSignerRole, int nSecurityFunction, string sPin, string sTan)
		{
			//
			// PIN/TAN
			//
			int nSegNo = _BeforeSign();

			// The signature head is inserted at the front. When several signatures are added, each
			// new head ends up outside the earlier ones.
			FinSegment aSegmentHNSHK = CreateHNSHK(aContact, nSecurityFunction, null, nSignerRole, nSegNo);
			m_aReqMsgBuf.Insert(0, aSegmentHNSHK.GenerateBytes());

			// Same numbering formula as the key-based Sign: the trailer's number is offset from
			// the head's number by the buffer's current entry count.
			int nSigSegNo = nSegNo + m_aReqMsgBuf.Count - 2;
			// HNSHA segment version 2 is used from FinTS 3.0 (version 300) on, and version 1
			// before that.
			FinSegment aSegmentHNSHA = CreateHNSHA((m_nFinTSVersion >= 300) ? 2 : 1, nSigSegNo, null, sPin, sTan);
			m_aReqMsgBuf.Add(aSegmentHNSHA.GenerateBytes());

			_AfterSign(aContact);
		}

		/// <summary>
		/// Key-based signing. It chooses the security function, inserts the head, hashes the whole
		/// current buffer including that head, and has the security media sign the hash before the
		/// trailer is appended.
		/// </summary>
		public void Sign(FinContact aContact, FinSignerRole nSignerRole, FinSecureKey aKey)
		{
			//
			// RDH/RAH, RSA, DDV, HBCI, HITAN
			//
			int nSegNo = _BeforeSign();

			//
			// Determine the security function for HNSHK.
			//
			int nSFunc;
			// Non-RSA contacts, pre-300 versions and security procedure version 1 always use
			// function 1. Otherwise function 1 is used only for a UserSignatureKey, and 2 for any
			// other key or no key.
			if (aContact.IsRSA)
			{
				if (m_nFinTSVersion >= 300)
				{
					if (aContact.SecurityProcVersion == 1)
						nSFunc = 1;
					else
					{
						if (aKey != null)
							nSFunc = (aKey.KeyType == FinSecureKeyType.UserSignatureKey) ? 1 : 2;
						else
							nSFunc = 2;
					}
				}
				else
					nSFunc = 1;
			}
			else
				nSFunc = 1;

			//
			// Create and insert HNSHK
			//
			FinSegment aSegmentHNSHK = CreateHNSHK(aContact, nSFunc, aKey, nSignerRole, nSegNo);
			// The head must be in the buffer before hashing, because the hash below covers the
			// head as well as the order segments.
			m_aReqMsgBuf.Insert(0, aSegmentHNSHK.GenerateBytes());

			byte[] vbSignature = null;

			//
			// Sign the message (HNSHA section)
			//
			byte[] vbHashValue = null;

			FinSecurityProfile aPro = aContact.SecurityProfile;
			// aKey must not be null here, since its KeyType is read without a check. When the type
			// is UserAuthenticationKey the profile's Signature* hash and mode are used, otherwise
			// its DigitalSignature* ones.
			bool bUserSignatureKey = (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey);
			FinHash nHashAlgo = (bUserSignatureKey) ? aPro.SignatureHashAlgorithm : aPro.DigitalSignatureHashAlgorithm;
			FinOperationMode nOpMode = (bUserSignatureKey) ? aPro.SignatureOperationMode : aPro.DigitalSignatureOperationMode;

			IFinHashAlgorithm aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(nHashAlgo);
			// For RSA profiles with the double SHA-256 hash, procedure versions 7 and 9 hash only
			// once. The algorithm code still passed to SignHash stays Sha256Sha256.
			if (aPro.IsRSA && nHashAlgo == FinHash.Sha256Sha256)
			{
				//
				// For RSA with SHA256-SHA256, security procedure versions 7 and 9 only
				// hash once, i.e. the second hashing step is omitted.
				//
				if (aPro.SecurityProcVersion == 7 || aPro.SecurityProcVersion == 9)
					aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(FinHash.Sha256);
			}

			// [1]
			vbHashValue = m_aReqMsgBuf.Hash(aHashAlgo);

			// [2]
			vbSignature = aContact.SecurityMedia.SignHash(aContact, aKey, nOpMode, nHashAlgo, vbHashValue);

			//
			// Create and append HNSHA
			//
			int nSigSegNo = nSegNo + m_aReqMsgBuf.Count - 2;
			// The signature bytes go into the trailer, which is appended after hashing, so the
			// trailer itself is never part of the signed data.
			FinSegment aSegmentHNSHA = CreateHNSHA((m_nFinTSVersion >= 300) ? 2 : 1, nSigSegNo, vbSignature, null, null);
			m_aReqMsgBuf.Add(aSegmentHNSHA.GenerateBytes());

			_AfterSign(aContact);
		}

		/// <summary>
		/// Joins the HIRMG text, then orphan status segments, then (optionally) per-order HIRMS
		/// texts, separated by "; ". Orders without a status segment are skipped.
		/// </summary>
		public string BuildStatusText(bool fIncludeOrders)
		{
			StringBuilder sb = new StringBuilder(200);

			// Requires a parsed reply: m_aStatusSegment is dereferenced without a check.
			sb.Append(m_aStatusSegment.ToString());

			foreach (FinStatusSegment aStatusSegment in m_vOrphanStatusSegments)
			{
				sb.Append("; ");
				sb.Append(aStatusSegment.ToString());
			}

			if (fIncludeOrders)
			{
				foreach (FinOrder aOrder in m_vOrders)
				{
					FinStatusSegment aStatusSegment = aOrder.StatusSegment;
					if (aStatusSegment != null)
					{
						sb.Append("; ");
						sb.Append(aStatusSegment.ToString());
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Search order is HIRMG first, then orphan status segments, then order status segments.
		/// The first status with the code wins, and null is returned when none matches.
		/// </summary>
		public FinStatus FindStatusCode(int nStatusCode, bool fSearchOrphan, bool fSearchOrders)
		{
			FinStatus aStatus = m_aStatusSegment.FindStatus(nStatusCode);
			if (aStatus != null)
				return aStatus;

			if (fSearchOrphan)
			{
				foreach (FinStatusSegment aStatusSegment in m_vOrphanStatusSegments)
				{
					aStatus = aStatusSegment.FindStatus(nStatusCode);
					if (aStatus != null)
						return aStatus;
				}
			}

			if (fSearchOrders)
			{
				foreach (FinOrder aOrder in m_vOrders)
				{
					FinStatusSegment aStatusSegment = aOrder.StatusSegment;
					if (aStatusSegment != null)
					{
						aStatus = aStatusSegment.FindStatus(nStatusCode);
						if (aStatus != null)
							return aStatus;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the stored result only. The value is computed by the internal
		/// EvaluateMessageResult(FinDialog) overload, so calling this first yields the initial
		/// Success.
		/// </summary>
		public FinMessageResult EvaluateMessageResult()
		{
			return m_nMessageResult;
		}

		public FinMessageResult MessageResult
		{
			get { return m_nMessageResult; }
		}


		// INTERNAL METHODS:

		internal FinMessageBuffer GenerateReqMsgBuf(FinDialog aDialog)
		{
			// In Init state the unsigned buffer is built here. In Signed state the buffer produced
			// by Sign is reused and only its dialog ID and message number are refreshed.
			if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
				throw new InvalidOperationException("GenerateReqMsgBuf: Message not in Init or Signed state.");

			if (aDialog.Contact.FinTSVersion != m_nFinTSVersion)
				throw new InvalidOperationException("GenerateReqMsgBuf: FinTS version of contact does not match message.");

			// The dialog's current ID and message number are captured here. ParseRespMsgBuf later
			// compares the reply against them.
			m_sDialogID = aDialog.DialogID;
			m_nMsgNo = aDialog.MsgNo;
			
			// With no signature heads present, order numbering starts at 2, directly after the
			// message header.
			if (m_nState == FinMessageState.Init)
				m_aReqMsgBuf = _GenerateReqMsgBuf(2);					// Start segment number = 2
			else
			{
				m_aReqMsgBuf.DialogID = m_sDialogID;
				m_aReqMsgBuf.MsgNo = m_nMsgNo;
			}

			aDialog.TraceMsgBuf(TraceLevel.Verbose,
				"---- FinTS request " + DateTime.UtcNow.ToString("o"),
				m_aReqMsgBuf);

			// Encryption wraps the already signed content. The envelope head HNVSK is inserted
			// only after Encrypt, so it stays outside the encrypted data.
			if (aDialog.Encryption != FinEncryption.None)
			{
				byte[] vbCryptogram = null;
				FinSecureKey aBankCipheringKey = null;
				FinSegment aEnvelopSegment;

				if (aDialog.Encryption == FinEncryption.PlainText)
				{
					// This mechanism is for testing purposes only...
					m_aReqMsgBuf.Encrypt(null, null);
					// The PlainText mode calls Encrypt with no key or algorithm and uses the
					// static 8-byte array as the cryptogram, so no bank key is needed.
					vbCryptogram = g_vbPinTanDefaultValue;
				}
				else
				{
					//
					// Encrypt the message
					//
					FinContact aContact = aDialog.Contact;
					FinSecurityProfile aPro = aContact.SecurityProfile;
					
					aBankCipheringKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
					if (aBankCipheringKey == null)
						throw new FinSecurityException(FinSecurityExceptionCode.IncompleteSecurityMedia, "Missing key for encryption.");

					// A fresh session key is generated per message, used to encrypt the buffer,
					// and then itself encrypted with the bank's ciphering key for transport in
					// HNVSK.
					IFinCipherAlgorithm aCipherAlgo = FinCipherAlgorithmFactory.CreateCipherAlgorithm(aPro.CipherAlgorithm);
					byte[] vbSessionKey = aCipherAlgo.GenerateSessionKey();
					m_aReqMsgBuf.Encrypt(vbSessionKey, aCipherAlgo);


					vbCryptogram = aBankCipheringKey.Encrypt(aPro.CipherOperationMode, vbSessionKey);
				}

				//
				// Create and insert HNVSK
				//
				aEnvelopSegment = _CreateHNVSK(aDialog.Contact, aBankCipheringKey, vbCryptogram, aDialog.Encryption, FinCompression.None);

				// HNVSK gets segment number 998 inside _CreateHNVSK, matching the number that
				// _EvaluateMessageResult maps back to "HNVSK".
				m_aReqMsgBuf.Insert(0, aEnvelopSegment.GenerateBytes());
			}

			// Once Sent, Sign, AddOrder and another GenerateReqMsgBuf all throw. Only
			// ParseRespMsgBuf is accepted.
			m_nState = FinMessageState.Sent;

			return m_aReqMsgBuf;
		}

		internal void ParseRespMsgBuf(FinDialog aDialog, FinMessageBuffer aRespMsgBuf)
		{
			// A reply buffer with two or fewer entries is treated as having no content segments
			// and is rejected.
			if (m_nState != FinMessageState.Sent)
				throw new InvalidOperationException("ParseRespMsgBuf: Message has not been sent.");
			if (aRespMsgBuf.Count <= 2)
				throw new InvalidOperationException("ParseRespMsgBuf: Buffer contains no content segments.");

			FinContact aContact = aDialog.Contact;
			FinSecurityProfile aPro = aContact.SecurityProfile;
			IFinSecurityMedia aMedia = aContact.SecurityMedia;

			// A dialog ID of "0" means no ID was assigned yet, so the bank's ID from the reply is
			// adopted. Any other mismatch, like a message number mismatch, is only traced and
			// processing continues.
			if (m_sDialogID == "0")
				m_sDialogID = aRespMsgBuf.DialogID;
			else if (m_sDialogID != aRespMsgBuf.DialogID)
			{
				aDialog.TraceLine(TraceLevel.Error,
					"*** Dialog ID of response message does not match dialog ID of request!");
			}

			if (m_nMsgNo != aRespMsgBuf.MsgNo)
			{
				aDialog.TraceLine(TraceLevel.Error,
					"*** Message number of response message does not match message number of request!");
			}

			//
			// Check if HNVSK / HNVSD
			//
			if (aRespMsgBuf.Encrypted)
			{
				// Without real encryption configured, or without security media, an encrypted
				// reply is unwrapped with no key.
				if (aDialog.Encryption == FinEncryption.PlainText
					|| aDialog.Encryption == FinEncryption.None
					|| aMedia == null)
				{
					// This mechanism is for testing purposes only...
					aRespMsgBuf.Decrypt(null, null);
				}
				else
				{
					FinSegmentBuffer aSegBuf = aRespMsgBuf.FirstBuffer;
					FinSegment aSegment = new FinSegment();
					aSegment.ParseBytes(aSegBuf);

					int nEnvelopSeg, nEncryptedDataElem;
					// The envelope head's layout depends on its version. From version 3 on a
					// security profile element comes first, shifting the key-name and
					// encryption-algorithm elements one position right (7 and 8 instead of 6 and
					// 7).
					if (aSegment.Version >= 3)
					{
						nEnvelopSeg = 7;
						nEncryptedDataElem = 8;
					}
					else
					{
						nEnvelopSeg = 6;
						nEncryptedDataElem = 7;
					}

					// The key version and key type the bank used are read from the key-name
					// element. They select which user ciphering key the media must supply.
					int nUserKeyVersion = aSegment.GetIntegerElement(nEncryptedDataElem, 5);
					int nUserKeyType = aSegment.GetIntegerElement(nEncryptedDataElem, 6);
					FinSecureKey aUserKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey,
						nUserKeyVersion, nUserKeyType);
					if (aUserKey == null)
						throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure, "Missing key for decryption!");

					FinOperationMode nOpMode = (FinOperationMode) aSegment.GetIntegerElement(nEnvelopSeg, 2);

					FinCipher nCipher = (FinCipher) aSegment.GetIntegerElement(nEnvelopSeg, 3);
					IFinCipherAlgorithm aCipherAlgo = FinCipherAlgorithmFactory.CreateCipherAlgorithm(nCipher);
					if (aCipherAlgo == null)
						throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure, "Unknown cipher algorithm!");

					// The encrypted session key sits in the fourth data element group field of the
					// encryption-algorithm element. The media decrypts it, and the result decrypts
					// the body.
					int nCryptoElem = (aSegment.Version >= 3) ? 7 : 6;
					FinByteBuffer aBin = aSegment.GetBinaryElement(nCryptoElem, 4);
					byte[] vbCryptogram = aBin.ToArray();

					byte[] vbSessionKey = aMedia.Decrypt(aContact, aUserKey, nOpMode, vbCryptogram);

					aRespMsgBuf.Decrypt(vbSessionKey, aCipherAlgo);
				}
			}

			aDialog.TraceMsgBuf(TraceLevel.Verbose,
				"---- FinTS response " + DateTime.UtcNow.ToString("o"),
				aRespMsgBuf);

			//
			// Verify signature
			//
			if (aRespMsgBuf.Signed)
			{
				// The first segment is taken as the signature head and the last as the signature
				// trailer. The signature value is read from element 3 of the trailer.
				FinSegmentBuffer aSegBuf = aRespMsgBuf.FirstBuffer;
				FinSegment aSegment = new FinSegment();
				aSegment.ParseBytes(aSegBuf);

				FinSegmentBuffer aLastSegBuf = aRespMsgBuf.LastBuffer;
				FinSegment aLastSegment = new FinSegment();
				aLastSegment.ParseBytes(aLastSegBuf);

				FinByteBuffer aSignature = aLastSegment.GetBinaryElement(3, 1);

				aRespMsgBuf.RemoveAt(aRespMsgBuf.Count - 3);

				// The security function sits in element 3 of a version 4 head and element 2 of
				// older heads. This mirrors the profile element added in CreateHNSHK.
				int nSegment = (aSegment.Version >= 4) ? 3 : 2;

				int nSecurityFunction = aSegment.GetIntegerElement(nSegment, 1);
				// Function 0 or any value from 900 upward is recorded as a dummy signature, and no
				// verification is attempted.
				if (nSecurityFunction == 0
					|| nSecurityFunction >= 900)
				{
					m_nBankSignature = FinMessageBankSignature.DummySignature;
				}
				else
				{
					bool fDistKey;
					FinSecureKey aKey;

					// In case the dialog was initiated to receive the bank key for the first time, the bank key is included in the response. 
					if (aDialog.DialogType == FinDialogType.InitBankKey && aRespMsgBuf.MsgNo == 1)
					{
						fDistKey = true;
						aKey = _ExtractHIISA(aRespMsgBuf);
					}
					else
					{
						fDistKey = false;
						aKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
					}

					// With no bank key, PIN/TAN contacts accept the reply as a dummy signature.
					// All other procedures fail with BankKeyNotFound and an exception.
					if (aKey == null)
					{
						// There is no bank key. For PIN/TAN unsigned responses are accepted.
						if (aContact.IsPinTan)
							m_nBankSignature = FinMessageBankSignature.DummySignature;
						else
						{
							m_nBankSignature = FinMessageBankSignature.BankKeyNotFound;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Missing key for signature verification!");
						}
					}
					else
					{
						// Each failure path sets BankSignature to VerifyFailed before throwing, so
						// callers can read the reason after catching.
						if (aSignature == null)
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Bank signature value not found!");
						}

						// The hash and signature-algorithm elements also shift by one for version
						// 4 heads (10/11 instead of 9/10).
						int nHashElem = (aSegment.Version >= 4) ? 10 : 9;
						int nOpModeElem = (aSegment.Version >= 4) ? 11 : 10;

						FinOperationMode nOpMode = (FinOperationMode) aSegment.GetIntegerElement(nOpModeElem, 3);

						FinHash nHashAlgo = (FinHash) aSegment.GetIntegerElement(nHashElem, 2);

						// The bank may state a hash algorithm that differs from the security profile.
						if (aContact.IsCommerzbank
							&& aPro.SecurityProcCode == "RAH"
							&& nHashAlgo != aPro.SignatureHashAlgorithm)
						{
							// For this contact flag with the RAH procedure, the profile's hash
							// algorithm replaces whatever algorithm the bank stated.
							nHashAlgo = aPro.SignatureHashAlgorithm;
						}

						IFinHashAlgorithm aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(nHashAlgo);
						if (aHashAlgo == null)
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Unknown hash algorithm!");
						}
						// The hash is taken over the reply buffer after the entry at Count - 3 has
						// been removed and while the head is still present, which makes it
						// parallel to how the request was hashed.
						byte[] vbHashValue = aRespMsgBuf.Hash(aHashAlgo);


						byte[] vbSignature = aSignature.ToArray();
						if (!aKey.Verify(nOpMode, nHashAlgo, vbHashValue, vbSignature))
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Bank signature is invalid!");
						}

						// When the key came from the HIISA segment in the first message of an
						// InitBankKey dialog, VerifiedWithNewKAK is recorded instead of Verified.
						m_nBankSignature = fDistKey ? FinMessageBankSignature.VerifiedWithNewKAK : FinMessageBankSignature.Verified;
					}
				}

				// Remove HNSHK
				aRespMsgBuf.RemoveAt(0);
			}
			else
				m_nBankSignature = FinMessageBankSignature.None;


			//
			// Construct FinSegment objects from segment buffers and add to
			// the appropriate FinOrders.
			//
			foreach (FinSegmentBuffer aSegBuf in aRespMsgBuf.Buffers)
			{
				// Every remaining buffer, the signature head already removed, is parsed and routed
				// to HIRMG, an order, or the orphan lists.
				FinSegment aSegment = new FinSegment();
				aSegment.ParseBytes(aSegBuf);

				_AddResponseSegment(aSegment);
			}

			//
			// Set in each FinOrder its corresponding message reference
			//
			foreach (FinOrder aOrder in m_vOrders)
				aOrder.SetMessageRef(m_sDialogID, m_nMsgNo);
			

			// Done is terminal. No member moves the state out of it.
			m_nState = FinMessageState.Done;
		}

		/// <summary>
		/// Must run after ParseRespMsgBuf so that the status segments exist, otherwise the result
		/// becomes Error.
		/// </summary>
		internal void EvaluateMessageResult(FinDialog aDialog)
		{
			_EvaluateMessageResult(aDialog);
		}


		// PRIVATE METHODS:

		private void _AddResponseSegment(FinSegment aSegment)
		{
			//
			// add HIRMG
			//
			if (aSegment.Type == "HIRMG")
			{
				// A later HIRMG in the same reply replaces an earlier one. Only the last one is
				// kept.
				m_aStatusSegment = new FinStatusSegment(aSegment);
				return;
			}


			//
			// find matching FinOrder
			//
			FinOrder aOrder = null;

			// Segments whose reference segment number is 0 or less are never matched to an order
			// and go straight to the orphan lists.
			int nRefSegNo = aSegment.RefSegNo;
			if (nRefSegNo > 0)
				aOrder = FindOrder(nRefSegNo);

			// An order keeps one status segment. A second HIRMS for the same order replaces the
			// first through SetStatusSegment.
			if (aOrder != null)
			{
				// add HIRMS
				if (aSegment.Type == "HIRMS")
					aOrder.SetStatusSegment(new FinStatusSegment(aSegment));
				else
					aOrder.AddResponseSegment(aSegment);
			}
			else
			{
				// add orphaned response segment
				if (aSegment.Type == "HIRMS")
					m_vOrphanStatusSegments.Add(new FinStatusSegment(aSegment));
				else
					m_vOrphanResponseSegments.Add(aSegment);
			}
		}


		/// <summary>
		/// Decides the segment number of the next signature head. The first call builds the buffer
		/// with orders starting at NumSignaturesRequired + 2, leaving room for one head per
		/// signature below them.
		/// </summary>
		private int _BeforeSign()
		{
			if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
				throw new InvalidOperationException("_BeforeSign: Message not in Init or Signed state.");

			if (m_nState == FinMessageState.Init)
			{
				// An unset count defaults to one signature.
				if (m_nNumSignaturesRequired == 0)
					m_nNumSignaturesRequired = 1;
				m_aReqMsgBuf = _GenerateReqMsgBuf(m_nNumSignaturesRequired + 2);	// Start segment number = (NoOfSigRequired + 2)
			}
			else
			{
				// Rejects a signature beyond the required count.
				if (m_nNumSignaturesAdded >= m_nNumSignaturesRequired)
					throw new InvalidOperationException("_BeforeSign: Added more signatures than required.");
			}

			// Heads are numbered downward. With 2 required, the first call returns 2 - 0 + 1 = 3
			// and the second 2 - 1 + 1 = 2, while the orders start at 4.
			return (m_nNumSignaturesRequired - m_nNumSignaturesAdded + 1);
		}

		/// <summary>
		/// Raising the count here is what moves the next _BeforeSign result down by one. The
		/// contact's own signature counter is advanced too.
		/// </summary>
		private void _AfterSign(FinContact aContact)
		{
			m_nNumSignaturesAdded++;

			aContact.CountSignature();

			m_nState = FinMessageState.Signed;
		}

		/// <summary>
		/// A missing HIRMG is treated as an error and stops evaluation. Orphans and orders are only
		/// examined when a global status exists.
		/// </summary>
		private void _EvaluateMessageResult(FinDialog aDialog)
		{
			//
			// Evaluate HIRMG
			//
			if (m_aStatusSegment == null)
			{
				_SetMessageResult(FinMessageResult.Error);
				return;
			}

			_EvaluateStatusSegment(aDialog, m_aStatusSegment);

			//
			// Evaluate orphans
			//
			foreach (FinStatusSegment aStatusSegment in m_vOrphanStatusSegments)
			{
				// The referenced segment number picks the request segment type. 2 is the outermost
				// signature head, 998 and 999 the encryption envelope, and any other number is
				// treated as the trailer.
				int nRefSegNo = aStatusSegment.Segment.RefSegNo;
				string sRefSegType = (nRefSegNo == 2)
					? "HNSHK"
					: nRefSegNo == 998
						? "HNVSK"
						: nRefSegNo == 999
							? "HNVSD"
							: "HNSHA";
				_EvaluateStatusSegment(aDialog, aStatusSegment, sRefSegType);
			}

			//
			// Evaluate each FinOrder's HIRMS
			//
			foreach (FinOrder aOrder in m_vOrders)
			{
				FinStatusSegment aSegment = aOrder.StatusSegment;
				if (aSegment != null)
					_EvaluateStatusSegment(aDialog, aSegment, aOrder.OrderType);
			}
		}
		

		/// <summary>
		/// A null request segment type marks the global HIRMG. Orphans pass the type derived from
		/// the segment number, and orders pass their order type.
		/// </summary>
		private void _EvaluateStatusSegment(FinDialog aDialog, FinStatusSegment aHIRMX, string sRequestSegmentType = null)
		{
			bool bIsPinTan = aDialog.Contact.IsPinTan;

			// The user-data synchronisation checks apply only to the first message of a dialog.
			bool bInit = (m_nMsgNo == 1);

			foreach (FinStatus aStatus in aHIRMX)
			{
				int nCode = aStatus.Code;
				int nDEG = aStatus.DEG;
				int nGD = aStatus.GD;


				//
				// Set the m_fDialogTerminated flag true
				//
				if (sRequestSegmentType == null) // HIRMG
				{
					// These two codes end the dialog only when they appear in the global HIRMG.
					if (nCode == 100
						|| nCode == 9800)
					{
						m_fDialogTerminated = true;
					}
				}

				// In message 1 any code of 9000 or more also ends the dialog, in addition to the
				// error result below.
				if (bInit)
				{
					if (nCode >= 9000)
						m_fDialogTerminated = true;


					//
					// Initial synchronization of user data in message #1
					//
					if (bIsPinTan)
					{
						// Each matched PIN/TAN code sets its specific flag or result and
						// continues, so it skips the generic check at the end. That check would
						// only raise the result to Error, and _SetMessageResult's ordering decides
						// whether that would matter.
						if (nCode == 3916 ||
							nCode == 3932 ||
							nCode == 9932)
						{
							m_fMustChangePin = true;
							continue;
						}
						else if (nCode == 9315 ||
							     nCode == 9931 || 
							     nCode == 9941 ||
							     nCode == 9942 ||
							     (nCode == 9210 && sRequestSegmentType == "HNSHK"))
						{
							_SetMessageResult(FinMessageResult.ErrorPin);
							continue;
						}
						else if (nCode == 9075)
						{
							_SetMessageResult(FinMessageResult.ErrorNeedSCA);
							continue;
						}
						else if (nCode == 9955 ||
							     nCode == 9980 ||
							     nCode == 9380)
						{
							_SetMessageResult(FinMessageResult.ErrorTanProcess);
							continue;
						}
					}

					//
					// Check customer ID / system ID / signature ID for conflicts
					//
					if (nCode == 9390)
					{
						// These two codes map directly to signature-ID and customer/system-ID
						// results in message 1, regardless of which segment they reference.
						_SetMessageResult(FinMessageResult.ErrorSignatureID);
						continue;
					}
					else if (nCode == 9391)
					{
						_SetMessageResult(FinMessageResult.ErrorCustSysID);
						continue;
					}
					else if (nCode == 3072
						&& aStatus.Parameters != null
						&& aStatus.Parameters.Length >= 1)
					{
						// This code carries a new user ID and optionally a new default customer ID
						// in its parameters. They are stored for the caller, and the code is not
						// counted as an error.
						m_sNewUserID = aStatus.Parameters[0];
						m_sNewDefaultCustID = (aStatus.Parameters.Length >= 2) ? aStatus.Parameters[1] : null;
						continue;
					}


					// No customer ID / system ID match between bank and user:
					switch (sRequestSegmentType)
					{
						// The referenced element position (DEG and GD) that signals a customer or
						// system ID problem differs between pre-300 and later versions, following
						// the element shift in the version 4 head.
						case "HNSHK":
							if (nCode >= 9000)
							{
								if (m_nFinTSVersion < 300)
								{
									if (nDEG == 6 && nGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
								else
								{
									if (nDEG == 7 && nGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}

								if (nCode == 9200)
								{
									_SetMessageResult(FinMessageResult.ErrorCustSysID);
									continue;
								}
							}
							break;

						case "HNVSK":
							if (nCode >= 9000)
							{
								if (m_nFinTSVersion < 300)
								{
									if (nDEG == 4 && nGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
								else
								{
									if (nDEG == 5 && nGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
							}
							break;

						case "HKIDN":
							if (nCode >= 9000 && nDEG == 4 && nGD == 0)
							{
								_SetMessageResult(FinMessageResult.ErrorCustSysID);
								continue;
							}
							break;
					}
				}


				//
				// Check for error
				//
				if (nCode >= 9000)
					_SetMessageResult(FinMessageResult.Error);
			}
		}

		/// <summary>
		/// The result only ever moves to a greater enum value. For example, after ErrorPin a later
		/// Error is ignored if it compares lower, so the enum's declaration order sets severity.
		/// </summary>
		private void _SetMessageResult(FinMessageResult nMsgRes)
		{
			if (nMsgRes > m_nMessageResult)
				m_nMessageResult = nMsgRes;
		}

		/// <summary>
		/// Returns the first HIISA segment that parses to a BankAuthenticationKey. HIISA segments
		/// holding other key types are skipped, and null is returned when none qualifies.
		/// </summary>
		private FinSecureKey _ExtractHIISA(FinMessageBuffer aMsgBuf)
		{
			FinSecureKey aKey = null;

			foreach (FinSegmentBuffer aSegBuf in aMsgBuf.Buffers)
			{
				if (aSegBuf.SegmentType == "HIISA")
				{
					FinSegment aSegment = new FinSegment();
					aSegment.ParseBytes(aSegBuf);

					aKey = FinSecureKey.ParseHIISA(aSegment);
					if (aKey != null && aKey.KeyType == FinSecureKeyType.BankAuthenticationKey)
						break;

					aKey = null;
				}
			}

			return aKey;
		}

		/// <summary>
		/// Builds the order part of the request only, with no signature heads or envelope. The
		/// numbering starts at nStartSegNo and increases by one per segment.
		/// </summary>
		private FinMessageBuffer _GenerateReqMsgBuf(int nStartSegNo)
		{
			//
			// Construct buffer from segments
			//
			FinMessageBuffer aReqMsgBuf = new FinMessageBuffer(m_nFinTSVersion, m_sDialogID, m_nMsgNo, 0);


			//
			// Check if any FinOrder requires validation through BPD analysation
			// (HVB / HVD) order. In such cases, add the BNLSK [HBCI 2.2 B.5.3.5]
			// segment before all orders.
			//
			bool bNeedBNLSK = false;
			foreach (FinOrder aOrder in m_vOrders)
			{
				if (aOrder.HvbDistOrder)
				{
					bNeedBNLSK = true;
					break;
				}
			}

			// When any order needs it, BNLSK and BNLSA bracket all orders. For example, starting
			// at 2 with one such order gives BNLSK 2, the order 3, and BNLSA 4.
			if (bNeedBNLSK)
			{
				FinSegment aBNLSK = new FinSegment("BNLSK", 1);
				aBNLSK.SegNo = nStartSegNo++;
				aReqMsgBuf.Add(aBNLSK.GenerateBytes());
			}


			//
			// Add FinOrder message segments in order and assign segment numbers
			//
			foreach (FinOrder aOrder in m_vOrders)
			{
				// Set segment number of Order segment
				aOrder.OrderSegment.SegNo = nStartSegNo++;

				// Each order segment's SegNo is written back into the order. FindOrder relies on
				// this to match reply segments by reference number.
				aReqMsgBuf.Add(aOrder.OrderSegment.GenerateBytes());
			}


			// The closing segment takes the next number after the last order.
			if (bNeedBNLSK)
			{
				FinSegment aBNLSA = new FinSegment("BNLSA", 1);
				aBNLSA.SegNo = nStartSegNo++;
				aReqMsgBuf.Add(aBNLSA.GenerateBytes());
			}

			return aReqMsgBuf;
		}

		/// <summary>
		/// aKey is null in PlainText mode, in which case fixed placeholder values are written
		/// instead of the key's algorithm and name.
		/// </summary>
		private FinSegment _CreateHNVSK(FinContact aContact, FinSecureKey aKey, byte[] vbCryptogram,
			FinEncryption nEncryption, FinCompression nCompression)
		{
			FinSecurityProfile aPro = aContact.SecurityProfile;

			// Pad the cryptogram to the key length
			if (aKey != null && vbCryptogram.Length < aKey.KeyLength)
			{
				// The cryptogram is right-aligned into a zero-filled array of key length. For
				// example, 120 bytes with KeyLength 128 gets 8 leading zero bytes.
				byte[] vbPadded = new byte[aKey.KeyLength];
				Buffer.BlockCopy(vbCryptogram, 0, vbPadded, aKey.KeyLength - vbCryptogram.Length, vbCryptogram.Length); // align right
				vbCryptogram = vbPadded;
			}

			FinSegment aHNVSK = new FinSegment("HNVSK",
				(m_nFinTSVersion >= 300) ? 3 : 2);
			// 998 is also the number that _EvaluateMessageResult maps back to HNVSK when reading
			// orphan status segments.
			aHNVSK.SegNo = 998;

			int i = 2;
			

			//
			// For FinTS 3.0, the security profile is added
			//
			if (aHNVSK.Version == 3)
			{
				// Only version 3 envelopes carry the profile element, which shifts every later
				// element index by one.
				aHNVSK.SetStringElement(i, 1, aPro.SecurityProcCode);
				aHNVSK.SetIntegerElement(i, 2, aPro.SecurityProcVersion);
				i++;
			}

			aHNVSK.SetIntegerElement(i++, 1, (int) nEncryption);	// Verschlüsselungsfunktion (S.101) [Code]
			aHNVSK.SetStringElement(i++, 1, "1");
			aHNVSK.SetStringElement(i, 1, "1");

			// Element 3 holds the security identification. The CID and customer system ID are
			// added only when available and supported, with "0" standing in for an unknown system
			// ID.
			if (aKey != null && aKey.CID != null)
				aHNVSK.SetBinaryElement(i, 2, aKey.CID);

			if (aContact.CustSysStat != FinCustSysStat.SyncNotSupported)
			{
				if (aContact.CustSysID != null)
					aHNVSK.SetStringElement(i, 3, aContact.CustSysID);
				else
					aHNVSK.SetStringElement(i, 3, "0");
			}

			i++;

			DateTime aUtcTimeNow = FinUtil.Now;

			aHNVSK.SetStringElement(i, 1, "1");
			aHNVSK.SetDateElement(i, 2, new SwiftDate(aUtcTimeNow));
			aHNVSK.SetTimeElement(i, 3, new SwiftTime(aUtcTimeNow));

			i++;

			// With a bank key, the cipher mode, algorithm, cryptogram and full key name come from
			// the profile and key. The key name element is written after the index advances.
			if (aKey != null)
			{
				aHNVSK.SetStringElement(i, 1, "2");
				aHNVSK.SetIntegerElement(i, 2, (int) aPro.CipherOperationMode);

				aHNVSK.SetIntegerElement(i, 3, (int) aPro.CipherAlgorithm);
				aHNVSK.SetBinaryElement(i, 4, vbCryptogram);
				string sKeyName = aContact.IsRSA ? "6" : "5";
				aHNVSK.SetStringElement(i, 5, sKeyName);
				aHNVSK.SetStringElement(i, 6, "1");
				i++;
				aHNVSK.SetStringElement(i, 1, aKey.CountryCode);
				aHNVSK.SetStringElement(i, 2, aKey.BankCode);
				aHNVSK.SetStringElement(i, 3, aKey.UserID);
				aHNVSK.SetStringElement(i, 4, aKey.KeyTypeLetter);
				aHNVSK.SetIntegerElement(i, 5, aKey.KeyNumber);
				aHNVSK.SetIntegerElement(i, 6, aKey.KeyVersion);
			}
			else
			{
				// Without a key, fixed codes and the contact's own bank and user identity are
				// written, with key numbers of "0".
				aHNVSK.SetStringElement(i, 1, "2");
				aHNVSK.SetStringElement(i, 2, "2");
				aHNVSK.SetStringElement(i, 3, "13");
				aHNVSK.SetBinaryElement(i, 4, vbCryptogram);
				aHNVSK.SetStringElement(i, 5, "5");
				aHNVSK.SetStringElement(i, 6, "1");
				i++;
				aHNVSK.SetStringElement(i, 1, aContact.CountryCode);
				aHNVSK.SetStringElement(i, 2, aContact.BankCode);
				aHNVSK.SetStringElement(i, 3, aContact.UserID);
				aHNVSK.SetStringElement(i, 4, "V");
				aHNVSK.SetStringElement(i, 5, "0");
				aHNVSK.SetStringElement(i, 6, "0");
			}

			i++;

			aHNVSK.SetIntegerElement(i, 1, (int) nCompression);

			return aHNVSK;
		}


		// INTERNAL STATIC HELPER METHODS:

		static readonly byte[] g_vbPinTanDefaultValue = new byte[8];
		/// <summary>
		/// Written by both CreateHNSHK and CreateHNSHA, so a head and its trailer always carry the
		/// same control reference.
		/// </summary>
		static string g_sSecurityControlReference;

		/// <summary>
		/// Built once per process from a fixed prefix and the API revision number.
		/// </summary>
		static FinMessage()
		{
			g_sSecurityControlReference = "Galvira" + FinUtil.ApiVersion.Revision.ToString();
		}

		/// <summary>
		/// The signature value goes into element 3 for key-based signing. The PIN and TAN go into
		/// element 4, and the TAN is written only when a PIN is present.
		/// </summary>
		internal static FinSegment CreateHNSHA(int nSegVersion, int nSegNo, byte[] vbSignature, string sPin, string sTan)
		{
			FinSegment aHNSHA = new FinSegment("HNSHA", nSegVersion);
			aHNSHA.SegNo = nSegNo;
			aHNSHA.SetStringElement(2, 1, g_sSecurityControlReference);

			if (vbSignature != null)
				aHNSHA.SetBinaryElement(3, 1, vbSignature);
			
			if (!string.IsNullOrEmpty(sPin))
			{
				aHNSHA.SetStringElement(4, 1, sPin);
				if (!string.IsNullOrEmpty(sTan))
					aHNSHA.SetStringElement(4, 2, sTan);
			}

			return aHNSHA;
		}
		
		/// <summary>
		/// Element indices advance through i. The version 4 head (FinTS 300 and later) begins with
		/// an extra security profile element, so every later element sits one position further
		/// right than in version 3.
		/// </summary>
		internal static FinSegment CreateHNSHK(FinContact aContact, int nSecurityFunction,
			FinSecureKey aKey, FinSignerRole nSignerRole, int nSegNo)
		{
			//
			// Create HNSHK segment
			//
			int nSegVersion = (aContact.FinTSVersion >= 300) ? 4 : 3;
			FinSegment aHNSHK = new FinSegment("HNSHK", nSegVersion);
			aHNSHK.SegNo = nSegNo;

			FinSecurityProfile aPro = aContact.SecurityProfile;

			int i = 2;
			
			//
			// "[...] Dabei wird das Security-Profil aus proVersion der Security-Methode abgeleitet,
			// die für den Dialog während der Dialogeröffnung verhandelt wurde." [DFÜV Anlage 2 §2.3.1.1, 02-01]
			//
			if (aHNSHK.Version == 4)
			{
				// PIN/TAN contacts take the procedure code from the contact. An unknown procedure
				// version is derived from the security function: 900 to 997 gives 2, and anything
				// else gives 1.
				if (aContact.IsPinTan)
				{
					aHNSHK.SetStringElement(i, 1, aContact.SecurityProcCode);

					int nSecurityProcVersion = aContact.SecurityProcVersion;
					if (!aContact.HaveSecurityProcVersion)
					{
						//
						// Without a known security procedure version, derive it from the security function.
						//
						if (nSecurityFunction >= 900  &&  nSecurityFunction <= 997)
							nSecurityProcVersion = 2;
						else
							nSecurityProcVersion = 1;
					}						

					aHNSHK.SetIntegerElement(i, 2, nSecurityProcVersion);
				}
				else
				{
					aHNSHK.SetStringElement(i, 1, aPro.SecurityProcCode);
					aHNSHK.SetIntegerElement(i, 2, aPro.SecurityProcVersion);
				}

				i++;
			}

			aHNSHK.SetIntegerElement(i++, 1, nSecurityFunction);
			aHNSHK.SetStringElement(i++, 1, g_sSecurityControlReference);

			aHNSHK.SetStringElement(i++, 1, "1");
			// Signer role values of 1000 or more are written as role 1.
			aHNSHK.SetIntegerElement(i++, 1, ((int) nSignerRole < 1000) ? (int) nSignerRole : 1);

			aHNSHK.SetStringElement(i, 1, "1");

			if (aKey != null && aKey.CID != null)
				aHNSHK.SetBinaryElement(i, 2, aKey.CID);

			//
			// System ID / Customer ID
			//
			long nSignatureID = aContact.SignatureID;
			// A key's own signature ID takes precedence when it is 0 or greater. Otherwise the
			// contact's counter is used.
			if (aKey != null && aKey.SignatureID >= 0)
				nSignatureID = aKey.SignatureID;

			string sSignatureID = nSignatureID.ToString();
			string sCustSysID = aContact.CustSysID;
			// These roles override both IDs. The two synchronisation-start roles send customer
			// system ID "0" with signature ID "1", and SignerSyncSigID sends a fixed 16-digit
			// value.
			switch (nSignerRole)
			{
				case FinSignerRole.SignerInitUserKey:
					sCustSysID = "0";
					sSignatureID = "1"; // FUEB: [3.8.10]: Signaturzähler <> 0
					break;
				case FinSignerRole.SignerSyncCustSysID:
					sCustSysID = "0";
					sSignatureID = "1"; // FUEB: [3.8.10]: Signaturzähler <> 0
					break;
				case FinSignerRole.SignerSyncSigID:
					sSignatureID = "9999999999999999";
					break;
			}
			// The customer system ID is written only when the contact supports synchronisation,
			// with "0" replacing a null ID.
			if (aContact.CustSysStat != FinCustSysStat.SyncNotSupported)
			{
				if (sCustSysID == null)
					sCustSysID = "0";
				aHNSHK.SetStringElement(i, 3, sCustSysID);
			}

			i++;

			aHNSHK.SetStringElement(i++, 1, sSignatureID);

			DateTime aUtcTimeNow = FinUtil.Now;
			aHNSHK.SetStringElement(i, 1, "1");
			aHNSHK.SetDateElement(i, 2, new SwiftDate(aUtcTimeNow));
			aHNSHK.SetTimeElement(i, 3, new SwiftTime(aUtcTimeNow));

			i++;

			//
			// Signaturalgorithmus
			//
			FinHash nHashAlgo = aPro.SignatureHashAlgorithm;
			FinOperationMode nOpMode = aPro.SignatureOperationMode;

			//
			// special digital signature code for the user signature key
			//
			if (aKey != null)
			{
				// A user signature key switches the hash and mode to the profile's
				// DigitalSignature* settings. The same split is used by the key-based Sign.
				if (aKey.KeyType == FinSecureKeyType.UserSignatureKey)
				{
					nHashAlgo = aPro.DigitalSignatureHashAlgorithm;
					nOpMode = aPro.DigitalSignatureOperationMode;
				}
			}


			aHNSHK.SetStringElement(i, 1, "1");
			aHNSHK.SetIntegerElement(i, 2, (int) nHashAlgo);
			aHNSHK.SetStringElement(i, 3, "1");
			i++;

			aHNSHK.SetStringElement(i, 1, "6");
			aHNSHK.SetStringElement(i, 2, "10");
			aHNSHK.SetIntegerElement(i, 3, (int) nOpMode);
			i++;

			// The key name comes from the key when one is given. PIN/TAN signing uses the
			// contact's identity with key type "S" and numbers "0".
			if (aKey != null)
			{
				aHNSHK.SetStringElement(i, 1, aKey.CountryCode);
				aHNSHK.SetStringElement(i, 2, aKey.BankCode);
				aHNSHK.SetStringElement(i, 3, aKey.UserID);
				aHNSHK.SetStringElement(i, 4, aKey.KeyTypeLetter);
				aHNSHK.SetIntegerElement(i, 5, aKey.KeyNumber);
				aHNSHK.SetIntegerElement(i, 6, aKey.KeyVersion);
			}
			else
			{
				aHNSHK.SetStringElement(i, 1, aContact.CountryCode);
				aHNSHK.SetStringElement(i, 2, aContact.BankCode);
				aHNSHK.SetStringElement(i, 3, aContact.UserID);
				aHNSHK.SetStringElement(i, 4, "S");
				aHNSHK.SetStringElement(i, 5, "0");
				aHNSHK.SetStringElement(i, 6, "0");
			}
			
			i++;

			//
			// For RAH version 7, add the user's certificate if available.
			//
			if (aKey != null
				&& aPro.SecurityProcCode == "RAH"
				&& aPro.SecurityProcVersion == 7)
			{
				// The certificate element is added only for RAH version 7 with a user
				// authentication or signature key, and only when both a positive certificate type
				// and certificate bytes exist.
				if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey || aKey.KeyType == FinSecureKeyType.UserSignatureKey)
				{
					int nCertDataType = aKey.CertificateType;
					byte[] vbCertificate = aKey.Certificate;
					if (nCertDataType > 0 && vbCertificate != null)
					{
						aHNSHK.SetIntegerElement(i, 1, nCertDataType);
						aHNSHK.SetBinaryElement(i, 2, vbCertificate);
					}
				}
			}

			return aHNSHK;
		}
	}
}
