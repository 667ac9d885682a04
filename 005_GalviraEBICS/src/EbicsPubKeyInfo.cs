/*
 * Holds one RSA public key used in EBICS (modulus, exponent, optional timestamp, security code and
 * optional X.509 certificate) and converts it between XML, JSON and crypto objects. The security
 * code in m_nVersion drives most behaviour. ValidateKeys checks sizes against its limits, and
 * GetPubKeyDigest picks the hash algorithm and input format from it. BuildXml picks element names
 * and namespace from it, and Verify and Encrypt get their schemes from it. ParseXml and FromJson
 * overwrite every field, and ParseXml can fill modulus and exponent from an embedded certificate.
 * Digest, verify and encrypt operations call ValidateKeys first and throw
 * InvalidOperationException when it fails.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
	public class EbicsPubKeyInfo : EbicsElement, IEbicsJsonConverter
	{
		//----------------------------------------------------------------------
		#region Fields

		private EbicsDataBuffer m_dModulus;
		private EbicsDataBuffer m_dExponent;
		private DateTime        m_tTimeStamp;
		/// <summary>
		/// Security code where None means unset; the Version setter accepts only None or a code
		/// that EbicsSecurity.ValidateCode approves, while ParseXml and FromJson assign the field
		/// directly.
		/// </summary>
		private EbicsSecurityCode m_nVersion;

        private EbicsDataBuffer m_dX509Certificate;

        #endregion

        #region Properties

        public EbicsDataBuffer Modulus
		{
			get { return m_dModulus; }
			set { m_dModulus = value; }
		}

		/// <summary>
		/// Decodes the modulus bytes as a big number and reports its Bits value; with no modulus
		/// the result is 0.
		/// </summary>
		public int ModulusBitLength
		{
			get
			{
				if (m_dModulus == null)
					return 0;
				return Crypto.CryNN.Decode(m_dModulus.Bytes, m_dModulus.Offset, m_dModulus.Length).Bits;
			}
		}

		public EbicsDataBuffer Exponent
		{
			get { return m_dExponent; }
			set { m_dExponent = value; }
		}

		public DateTime TimeStamp
		{
			get { return m_tTimeStamp; }
			set { m_tTimeStamp = value; }
		}

		public EbicsSecurityCode Version
		{
			get { return m_nVersion; }
			set
			{
				// None is allowed so the key can be reset to unset; any other code must pass
				// ValidateCode, otherwise ArgumentException is thrown and the old value remains.
				if (value != EbicsSecurityCode.None && !EbicsSecurity.ValidateCode(value))
					throw new ArgumentException();
				m_nVersion = value;
			}
		}

        public EbicsDataBuffer X509Certificate
        {
            get { return m_dX509Certificate; }
            set { m_dX509Certificate = value; }
        }
        #endregion

        #region Methods - KeyDigest

        /// <summary>
        /// Returns true only when a code is set and the modulus length lies within the
        /// MinKeyLength..MaxKeyLength range EbicsSecurity gives for that code. The exponent must
        /// also be between one and MaxKeyLength long, compared as EbicsDataBuffer.Length. Timestamp
        /// and certificate are not checked.
        /// </summary>
        public bool ValidateKeys()
		{
			if ((m_nVersion == EbicsSecurityCode.None) || (m_dModulus == null) || (m_dExponent == null))
				return false;

			EbicsSecurity eSec = new EbicsSecurity(m_nVersion);

			if ((m_dModulus.Length < eSec.MinKeyLength) || (m_dModulus.Length > eSec.MaxKeyLength))
				return false;

			if ((m_dExponent.Length < 1) || (m_dExponent.Length > eSec.MaxKeyLength))
				return false;

			return true;
		}

        // If fFromCertificate is set and a certificate is present, the certificate itself is hashed,
        // otherwise the hash is computed from modulus and exponent.
        public EbicsDataBuffer GetPubKeyDigest(bool fFromCertificate)
		{
			if (!ValidateKeys())
				throw new InvalidOperationException("EbicsPubKeyInfo.GetPubKeyDigest");

			Crypto.CryDigest cryDigest;
			// A004 hashes with RIPEMD-160, X001 and E001 with SHA-1, and every other code with
			// SHA-256; PubKeyDigestAlgorithm must stay in step with the SHA-1/SHA-256 split.
			switch (m_nVersion)
			{
				case EbicsSecurityCode.A004:
				{
					cryDigest = new Crypto.CryRipeMD160();
					break;
				}
				case EbicsSecurityCode.X001:
				case EbicsSecurityCode.E001:
				{
					cryDigest = new Crypto.CrySHA1();
					break;
				}
				default:
				{
					cryDigest = new Crypto.CrySHA256();
					break;
				}
			}

			byte[] vbHashInput;
			// A004 ignores fFromCertificate and always hashes a 256-byte buffer with the exponent
			// ending at byte 127 and the modulus ending at byte 255. For example, a 3-byte
			// exponent lands in bytes 125 to 127 and a 128-byte modulus fills bytes 128 to 255,
			// with all other bytes left zero.
			if (m_nVersion == EbicsSecurityCode.A004)
			{
				// Special KeyDigest computation for A004!
				vbHashInput = new byte[256];
				// Modulus and Exponent are right aligned and zero padded!
				Buffer.BlockCopy(m_dExponent.Bytes, m_dExponent.Offset, vbHashInput, 128 - m_dExponent.Length, m_dExponent.Length);
				Buffer.BlockCopy(m_dModulus.Bytes,  m_dModulus.Offset,  vbHashInput, 256 - m_dModulus.Length,  m_dModulus.Length);
			}
			else if (fFromCertificate && m_dX509Certificate != null)
			{
				// The stored certificate bytes are hashed as they are, without being parsed.
				vbHashInput = m_dX509Certificate.ToArray();
			}
			else
			{
				// EBICS: "Hex encoded modulus and exponent pair, whitespace separated"
				// no leading units (0), no leading pairs of zeroes ("00")
				string sModHex = Crypto.CryUtil.LowerHexFromByteArray(m_dModulus.Bytes, m_dModulus.Offset, m_dModulus.Length);
				sModHex = sModHex.TrimStart('0');
				// Example: exponent bytes 01 00 01 give hex 010001, trimmed to 10001, and a
				// modulus starting 00 c3 becomes c3..., so the hashed ASCII text is 10001, one
				// space, then the modulus hex. TrimStart drops single zero digits too, so 0a
				// becomes a.
				string sStringToHash = Crypto.CryUtil.LowerHexFromByteArray(m_dExponent.Bytes, m_dExponent.Offset, m_dExponent.Length).TrimStart('0') + " " + sModHex;
				// EBICS: There is no (zero terminating) final 00 byte to be added!
				vbHashInput = System.Text.Encoding.ASCII.GetBytes(sStringToHash);
			}

			// A new digest object is created on every call, so one Initialize, one HashCore and
			// HashFinal cover the whole input.
			cryDigest.Initialize();
			cryDigest.HashCore(vbHashInput);
			return new EbicsDataBuffer(cryDigest.HashFinal());
		}

        // If fFromCertificate is set and a certificate is present, the certificate itself is hashed,
        // otherwise the hash is computed from modulus and exponent.
        public byte[] GetFingerprint(bool fFromCertificate)
		{
			return GetPubKeyDigest(fFromCertificate).ToArray();
		}

		/// <summary>
		/// Returns null for None and for A004, even though A004 digests use RIPEMD-160, so a digest
		/// built for A004 carries no algorithm name.
		/// </summary>
		public string PubKeyDigestAlgorithm
		{
			get
			{
				switch (m_nVersion)
				{
					case EbicsSecurityCode.None: return null;
					case EbicsSecurityCode.A004: return null;
					case EbicsSecurityCode.X001:
					case EbicsSecurityCode.E001: return "http://www.w3.org/2000/09/xmldsig#sha1";
					default: return "http://www.w3.org/2001/04/xmlenc#sha256";
				}
			}
		}

		/// <summary>
		/// Packages code, algorithm name and digest into an EbicsPubKeyDigest whose root element is
		/// sRootTag; failed validation throws before the object is created.
		/// </summary>
		public EbicsPubKeyDigest BuildPubKeyDigest(string sRootTag, bool fFromCertificate)
		{
			if (!ValidateKeys())
				throw new InvalidOperationException("EbicsPubKeyInfo.EbicsPubKeyDigest");

			return new EbicsPubKeyDigest(sRootTag)
			{
				Version         = m_nVersion,
				DigestAlgorithm = PubKeyDigestAlgorithm,
				DigestValue     = GetPubKeyDigest(fFromCertificate) // ValidateKeys() has been called, so fine, a new object!
			};
		}

        #endregion

        #region Methods - Certificate

        public void CreateSelfSignedCertificate(EbicsPrivKey aPrivKey, string sCommonName)
        {
            // Passing 0 selects the fixed validity window of the overload below.
            CreateSelfSignedCertificate(aPrivKey, sCommonName, 0);
        }

        /// <summary>
        /// Builds an X.509 certificate for this public key, self-issues it, signs it with
        /// aPrivKey's RSA key and stores the BER encoding in m_dX509Certificate, replacing any
        /// earlier certificate. Modulus, exponent and code must be set, but key sizes are not
        /// checked here.
        /// </summary>
        public void CreateSelfSignedCertificate(EbicsPrivKey aPrivKey, string sCommonName, int nValidityYears)
		{
			if (aPrivKey == null)
				throw new ArgumentNullException(nameof(aPrivKey));

			if (nValidityYears < 0)
				throw new ArgumentOutOfRangeException("nValidityYears must not be negative.");

			if (m_dModulus == null || m_dExponent == null || m_nVersion == EbicsSecurityCode.None)
				throw new InvalidOperationException();

			Crypto.CryRSA cryRSA = _GetRSA();

			Crypto.CryCertificateName csn = new Crypto.CryCertificateName();
            csn.CommonName = sCommonName ?? "EBICS";

            Crypto.CryCertificate cert = new Crypto.CryCertificate();
            cert.PublicKey = cryRSA;
            cert.SubjectName = csn;

		    // If the parameter is set to 0 a fixed validity period is used (starting no later than today),
            // else it's valid from today until the validity period has expired.

		    if (nValidityYears == 0)
		    {
		        // With 0 years the window ends at a fixed point and starts at today's UTC date or
		        // the fixed start, whichever is earlier, so every certificate issued after the
		        // fixed start gets the same NotValidBefore.
		        DateTime tFixedStart = new DateTime(2026, 7, 1, 0, 0, 0, DateTimeKind.Utc);
		        cert.NotValidBefore = DateTime.UtcNow.Date < tFixedStart ? DateTime.UtcNow.Date : tFixedStart;
		        cert.NotValidAfter  = new DateTime(2060, 12, 31, 0, 0, 0, DateTimeKind.Utc);
            }
		    else
		    {
                cert.NotValidBefore = DateTime.UtcNow.Date;
                // Example: nValidityYears 3 ends the window three calendar years after today's UTC
                // midnight.
                cert.NotValidAfter = cert.NotValidBefore.AddYears(nValidityYears);
            }

            // The masks are tested in the order signature, authentication, encryption, and the
            // first match decides KeyUsage; a code matching none leaves KeyUsage as the
            // certificate object had it.
            if ((m_nVersion & EbicsSecurityCode.SignatureMask) != 0)
                cert.KeyUsage = Crypto.CryKeyUsage.NonRepudiation;

            else if ((m_nVersion & EbicsSecurityCode.AuthenticationMask) != 0)
                cert.KeyUsage = Crypto.CryKeyUsage.DigitalSignature;

            else if ((m_nVersion & EbicsSecurityCode.EncryptionMask) != 0)
                cert.KeyUsage = Crypto.CryKeyUsage.KeyEncipherment;

            cert.SelfIssue();
            byte[] vbCert = cert.Produce(aPrivKey.RSA).Generate(Crypto.CryDataObjectEncoding.BER);

            m_dX509Certificate = new EbicsDataBuffer(vbCert);
        }

        /// <summary>
        /// Parses the stored certificate and checks its signature against the RSA key built from
        /// aAuthPubKey's modulus and exponent; parse errors from CryCertificate.Parse are not
        /// caught here.
        /// </summary>
        public bool CheckCertificateSignature(EbicsPubKeyInfo aAuthPubKey)
        {
            if (aAuthPubKey == null)
                throw new ArgumentNullException(nameof(aAuthPubKey));

            if (m_dX509Certificate == null)
                throw new InvalidOperationException();

            return Crypto.CryCertificate.Parse(m_dX509Certificate.ToArray()).CheckSignature(aAuthPubKey._GetRSA());
        }

        #endregion

        #region Methods - Xml

        /// <summary>
        /// Only the security code is required (_Validate); modulus, exponent, timestamp and
        /// certificate are each written only when present.
        /// </summary>
        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
		{
			if (!_Validate())
				throw new InvalidOperationException("EbicsPubKeyInfo.BuildXml");

			string sTagRoot, sTagVersion, sNamespace;

			// The code family picks root and version tag names; signature keys use the signature
			// namespace, and authentication and encryption keys use the EBICS namespace. These
			// match the lookups in ParseXml and EbicsPubKeyOrderData.ParseXml, and any code
			// outside these six throws.
			switch (m_nVersion)
			{
				case EbicsSecurityCode.A004:
				case EbicsSecurityCode.A005:
				case EbicsSecurityCode.A006:
				{
					sTagRoot    = "SignaturePubKeyInfo";
					sTagVersion = "SignatureVersion";
					sNamespace  = EbicsVersionConverter.GetSignatureNamespace(nVersion);
					break;
				}
				case EbicsSecurityCode.X001:
				case EbicsSecurityCode.X002:
				{
					sTagRoot    = "AuthenticationPubKeyInfo";
					sTagVersion = "AuthenticationVersion";
					sNamespace  = EbicsVersionConverter.GetEbicsNamespace(nVersion);
					break;
				}
				case EbicsSecurityCode.E001:
				case EbicsSecurityCode.E002:
				{
					sTagRoot    = "EncryptionPubKeyInfo";
					sTagVersion = "EncryptionVersion";
					sNamespace  = EbicsVersionConverter.GetEbicsNamespace(nVersion);
					break;
				}
				default: throw new InvalidOperationException();
			}

			const string sDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";

			// Root
			XmlElement xmlElemRoot = xmlDocument.CreateElement(sTagRoot, sNamespace);

		    // The PubKeyValue block with raw RSA values and timestamp is written only when the
		    // numeric value of nVersion is below 5; otherwise the key travels only in the
		    // certificate, and BuildXml does not require one.
		    if ((int)nVersion < 5)
		    {
		        // PubKeyValue
		        XmlElement xmlElemValue = xmlDocument.CreateElement("PubKeyValue", sNamespace);
		        xmlElemRoot.AppendChild(xmlElemValue);

                // ds::RSAKeyValue
                XmlElement xmlElemRSA = xmlDocument.CreateElement("ds:RSAKeyValue", sDSigNamespace);
		        xmlElemValue.AppendChild(xmlElemRSA);

		        if (m_dModulus != null)
		        {
		            // Modu
		            XmlElement xmlElemModu = xmlDocument.CreateElement("ds:Modulus", sDSigNamespace);
		            xmlElemModu.InnerText = m_dModulus.ToBase64();
		            xmlElemRSA.AppendChild(xmlElemModu);
		        }

		        if (m_dExponent != null)
		        {
		            // Expo
		            XmlElement xmlElemExpo = xmlDocument.CreateElement("ds:Exponent", sDSigNamespace);
		            xmlElemExpo.InnerText = m_dExponent.ToBase64();
		            xmlElemRSA.AppendChild(xmlElemExpo);
		        }

		        // TimeStamp
		        if (m_tTimeStamp != DateTime.MinValue)
		        {
		            // Reached only for a set timestamp, since MinValue means unset; the Utc
		            // serialization mode converts local times to UTC before writing.
		            XmlElement xmlElemStamp = xmlDocument.CreateElement("TimeStamp", sNamespace);
		            xmlElemStamp.InnerText =
		                XmlConvert.ToString(m_tTimeStamp, XmlDateTimeSerializationMode.Utc);
		            xmlElemValue.AppendChild(xmlElemStamp);
		        }
            }

            // X509Certificate
            if (m_dX509Certificate != null)
            {
                // X509Data
                XmlElement xmlElemX509 = xmlDocument.CreateElement("ds:X509Data", sDSigNamespace);
                // X509Data follows PubKeyValue and precedes the version element, so the child
                // order is PubKeyValue, X509Data, version tag.
                xmlElemRoot.AppendChild(xmlElemX509);

                // X509Cert
                XmlElement xmlElemX5C = xmlDocument.CreateElement("ds:X509Certificate", sDSigNamespace);
                xmlElemX5C.InnerText = m_dX509Certificate.ToBase64();
                xmlElemX509.AppendChild(xmlElemX5C);
            }

            // Version
			XmlElement xmlElemVersion = xmlDocument.CreateElement(sTagVersion, sNamespace);
			// The version element is appended last in every case, even when nothing else was
			// written.
			xmlElemVersion.InnerText = EbicsSecurity.CodeToString(m_nVersion);
			xmlElemRoot.AppendChild(xmlElemVersion);

			return xmlElemRoot;
		}


		/// <summary>
		/// Clears all fields first, so nothing from an earlier parse or setter survives. The root's
		/// local name alone decides version tag and namespace, and the root's own namespace is not
		/// checked.
		/// </summary>
		public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
		{
			m_dModulus         = null;
			m_dExponent        = null;
			m_tTimeStamp       = DateTime.MinValue;
			m_nVersion     = EbicsSecurityCode.None;
			m_dX509Certificate = null;

			const string sDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";

			string sNamespace;
			string sTagVersion;

			switch (xmlElement.LocalName)
			{
				case "SignaturePubKeyInfo":
				{
					sTagVersion = "SignatureVersion";
					sNamespace = EbicsVersionConverter.GetSignatureNamespace(nVersion);
					break;
				}
				case "AuthenticationPubKeyInfo":
				{
					sTagVersion = "AuthenticationVersion";
					sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
					break;
				}
				case "EncryptionPubKeyInfo":
				{
					sTagVersion = "EncryptionVersion";
					sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
					break;
				}
				default: throw new EbicsException("EbicsPubKeyInfo: Unknown tag!");
			}

			// PubKeyValue
			XmlElement xmlElemValue = xmlElement["PubKeyValue", sNamespace];
			if (xmlElemValue != null)
			{
				// ds::RSAKeyValue
				XmlElement xmlElemRSA = xmlElemValue["RSAKeyValue", sDSigNamespace];
				if (xmlElemRSA != null)
				{
					// Modu
					string sModBase64 = EbicsUtil.GetElement(xmlElemRSA, "Modulus", sDSigNamespace, false);
					if (!string.IsNullOrEmpty(sModBase64))
					{
						m_dModulus = new EbicsDataBuffer(sModBase64);
						m_dModulus.TrimLeadingNullBytes();
					}

					// Expo
					string sExpoBase64 = EbicsUtil.GetElement(xmlElemRSA, "Exponent", sDSigNamespace, false);
					if (!string.IsNullOrEmpty(sExpoBase64))
					{
						m_dExponent = new EbicsDataBuffer(sExpoBase64);
						m_dExponent.TrimLeadingNullBytes();
					}
				}

				string sStamp = EbicsUtil.GetElement(xmlElemValue, "TimeStamp", sNamespace, false);
				// Runs whenever PubKeyValue exists, even without a TimeStamp element, so the
				// result then depends on what EbicsUtil.ParseDateTime returns for a missing value.
				m_tTimeStamp = EbicsUtil.ParseDateTime(sStamp);
			}

			// X509Cert
			XmlElement xmlElemX509 = xmlElement["X509Data", sDSigNamespace];
			if (xmlElemX509 != null)
			{
				string X509Certificate = EbicsUtil.GetElement(xmlElemX509, "X509Certificate", sDSigNamespace, false);

				if (!string.IsNullOrEmpty(X509Certificate))
				{
					m_dX509Certificate = new EbicsDataBuffer(X509Certificate);

                    // Try to fill the values for modulus and exponent based on the certificate. Also
                    // if a certificate is used in addition to values for modulus and exponent we
                    // only do this if we don't have valid values for modulus and exponent already.
				    try
				    {
				        // If either value is missing, both are replaced from the certificate's
				        // public key, so a lone modulus from PubKeyValue is overwritten too.
				        if (m_dModulus == null || m_dExponent == null)
				        {
				            Crypto.CryRSA cryRsa = Crypto.CryCertificate.Parse(m_dX509Certificate.ToArray()).PublicKey;
				            m_dModulus = new EbicsDataBuffer(cryRsa.Modulus.ToBytes());
				            m_dExponent = new EbicsDataBuffer(cryRsa.PublicExponent.ToBytes());
        				}
				    }
				    catch (Exception ex)
				    {
                        // A certificate that cannot be parsed is only written to the trace output;
                        // parsing continues with the raw certificate still stored.
                        System.Diagnostics.Trace.WriteLine("---- Failed to parse Cert:");
                        System.Diagnostics.Trace.WriteLine(m_dX509Certificate.ToBase64());
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
				    }
				}
			}

			// Version
			string sVersion = EbicsUtil.GetElement(xmlElement, sTagVersion, sNamespace, false);
			// An absent version element leaves the code at None, which makes the _Validate check
			// below throw EbicsException.
			if (!string.IsNullOrEmpty(sVersion))
				m_nVersion = EbicsSecurity.CodeFromString(sVersion);

			if (!_Validate())
				throw new EbicsException("EbicsPubKeyInfo: Invalid data!");
		}

		#endregion

		#region Methods - Verify / Encrypt / Validate

		/// <summary>
		/// vbHash must already be a digest; the signature scheme and digest algorithm both come
		/// from EbicsSecurity for this key's code, and only the public key is used.
		/// </summary>
		public bool Verify(byte[] vbSignature, byte[] vbHash)
		{
			if (!ValidateKeys())
				throw new InvalidOperationException("EbicsPubKeyInfo.GetPubKeyDigest");

			Crypto.CryRSA cryRSA = _GetRSA();
			EbicsSecurity eSec = new EbicsSecurity(m_nVersion);
			Crypto.CrySignature cSig = eSec.GetSignatureScheme(cryRSA);
			Crypto.CryDigestAlgorithm cDigAlg = eSec.GetDigestAlgorithm();

			return cSig.VerifyHash(vbHash, cDigAlg, vbSignature);
		}

		/// <summary>
		/// The input is first encoded by the key exchange scheme of this key's code, and the
		/// encoded bytes, not vbInput itself, are encrypted with the public key.
		/// </summary>
		public byte[] Encrypt(byte[] vbInput)
		{
			if (!ValidateKeys())
				throw new InvalidOperationException("EbicsPubKeyInfo.Encrypt");
			
			Crypto.CryRSA cryRSA = _GetRSA();
			EbicsSecurity eSec = new EbicsSecurity(m_nVersion);
			Crypto.CryKeyExchange cKE = eSec.GetKeyExchange(cryRSA);

			byte[] vbEncoded = cKE.EncodeKey(vbInput);
			return cKE.Encrypt(vbEncoded);
		}

		/// <summary>
		/// Looser than ValidateKeys: only the code is required, so XML can be built or parsed for a
		/// key that has no modulus or exponent.
		/// </summary>
		private bool _Validate()
		{
			if (m_nVersion == EbicsSecurityCode.None)
				return false;

			return true; // because m_tTimeStamp is optional!
		}

		/// <summary>
		/// Decodes modulus and exponent into big numbers and builds a public-only RSA object.
		/// Callers must ensure both buffers are non-null, which ValidateKeys or the checks in
		/// CreateSelfSignedCertificate do.
		/// </summary>
		private Crypto.CryRSA _GetRSA()
		{
			Crypto.CryNN nModulus  = Crypto.CryNN.Decode(m_dModulus.Bytes,  m_dModulus.Offset,  m_dModulus.Length);
			Crypto.CryNN nExponent = Crypto.CryNN.Decode(m_dExponent.Bytes, m_dExponent.Offset, m_dExponent.Length);

			return new Crypto.CryRSA(nModulus, nExponent, null);
		}
		#endregion

		#region Methods - Json

		/// <summary>
		/// Writes into the given object, or a new one when null, and returns it; null buffers are
		/// written as null strings, and the key names must match those FromJson reads.
		/// </summary>
		public Json.JsonObject ToJson(Json.JsonObject jsonObject)
		{
			jsonObject = jsonObject  ?? new Json.JsonObject();

			EbicsJsonConverterHelper.SetTimeStamp(jsonObject, TimeStamp);
			EbicsJsonConverterHelper.SetStringValue(jsonObject, "version", EbicsSecurity.CodeToString(Version));
			_SetDataBuffer(jsonObject, "modulus", Modulus);
			_SetDataBuffer(jsonObject, "exponent", Exponent);
            _SetDataBuffer(jsonObject, "cerificate", X509Certificate);

            return jsonObject;
		}

		public void FromJson(Json.JsonObject jsonObject)
		{
			if (jsonObject == null)
				throw new ArgumentNullException(nameof(jsonObject));

			// Every value is read into a local before any field is assigned, so an exception while
			// reading leaves this object unchanged. Modulus and exponent are trimmed and the
			// certificate is not, and the Version setter's check is bypassed.
			DateTime          timeStamp = EbicsJsonConverterHelper.GetTimeStamp(jsonObject);
			EbicsSecurityCode version   = EbicsSecurity.CodeFromString(EbicsJsonConverterHelper.GetStringValue(jsonObject, "version"));
			EbicsDataBuffer   modulus   = _GetDataBuffer(jsonObject, "modulus", true);
			EbicsDataBuffer   exponent  = _GetDataBuffer(jsonObject, "exponent", true);
			EbicsDataBuffer   certificate = _GetDataBuffer(jsonObject, "cerificate", false);

			m_tTimeStamp = timeStamp;
			m_nVersion = version;
			m_dModulus   = modulus;
			m_dExponent  = exponent;
		    m_dX509Certificate = certificate;
        }

		/// <summary>
		/// Combines construction and FromJson; exceptions from FromJson propagate to the caller.
		/// </summary>
		public static EbicsPubKeyInfo CreatePubKeyInfo(Json.JsonObject jsonObject)
		{
			EbicsPubKeyInfo aKeyInfo = new EbicsPubKeyInfo();
			aKeyInfo.FromJson(jsonObject);
			return aKeyInfo;
		}

		private static void _SetDataBuffer(Json.JsonObject jsonObject, string sName, EbicsDataBuffer dBuffer)
		{
			EbicsJsonConverterHelper.SetStringValue(jsonObject, sName, dBuffer?.ToBase64());
		}

		private static EbicsDataBuffer _GetDataBuffer(Json.JsonObject jsonObject, string sName, bool fTrimLeadingNullBytes = false)
		{
			string sValue = EbicsJsonConverterHelper.GetStringValue(jsonObject, sName);
			// A missing entry gives null rather than an empty buffer.
			if (sValue == null)
				return null;

			EbicsDataBuffer dBuffer = new EbicsDataBuffer(sValue);
			if (fTrimLeadingNullBytes)
				dBuffer.TrimLeadingNullBytes();

			return dBuffer;
		}
        #endregion
    }
}
