using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;

using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.EBICS
{
	/// <summary>Provides EBICS utility methods.
	/// </summary>
	public static class EbicsUtil 
	{
		/// <summary>
		/// Runs once before first use of any member. The code-page provider must be registered
		/// before GetEncoding("iso-8859-1") is called, because .NET Standard does not guarantee
		/// that encoding is available without it.
		/// </summary>
		static EbicsUtil()
		{
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

			// Passing false suppresses the byte order mark, so encoded output never starts with a
			// preamble.
			g_aUTF8Encoding = new UTF8Encoding(false);
			g_aLatinEncoding = Encoding.GetEncoding("iso-8859-1");
		}

		/// <summary>Gets the UTF-8 encoding (without pre-amble) as of the EBICS specification.
		/// </summary>
		public static Encoding UTF8Encoding
		{
			get
			{
				Helper.AssertNotNull(g_aUTF8Encoding);
				return g_aUTF8Encoding;
			}
		}

		/// <summary>Gets the Latin encoding (ISO-8859-1) as of the EBICS specification.
		/// </summary>
		public static Encoding LatinEncoding
		{
			get
			{
				Helper.AssertNotNull(g_aLatinEncoding);
				return g_aLatinEncoding;
			}
		}

		/// <summary>Checks whether the specified host ID is valid. No connection to
		/// the host is made to check this ID.
		/// </summary>
		/// <param name="sHostID">Host identification.</param>
		/// <returns>True if host ID is valid, false otherwise.</returns>
		public static bool IsValidHostID(string sHostID)
		{
			//== Null is invalid.

			if (sHostID == null)
				return false;

			//== Otherwise should be 1 to 35 characters

			if (sHostID.Length == 0 || sHostID.Length > 35)
				return false;

			// Only the length is checked here; any characters are accepted, unlike IsValidID.
			return true;  
		}

		/// <summary>Checks whether the specified host URL is valid. This method
		/// <b>does not</b> check whether a connection to the URL can be 
		/// established.
		/// </summary>
		/// <param name="sHostURL">HTTP(S) URL of bank server.</param>
		public static bool IsValidHostURL(string sHostURL)
		{
			bool fValid = false;

			Uri aURL;
			// Only absolute URIs qualify. Null, empty and relative strings all fall through as
			// invalid.
			if (!string.IsNullOrEmpty(sHostURL) && Uri.TryCreate(sHostURL, UriKind.Absolute, out aURL))
			{
				// Any scheme other than HTTPS or HTTP (for example FTP or file) leaves fValid
				// false.
				if (aURL.Scheme == Uri.UriSchemeHttps)
				{
					fValid = true;
				}
				else if (aURL.Scheme == Uri.UriSchemeHttp)
				{
					//== HTTP is only valid if it is localhost.

					fValid = (aURL.Host == "localhost");
				}
			}

			return fValid;
		}

		/// <summary>Returns the default HTTP URL to a particular bank host, 
		/// given a host ID. May return null, if there is no standard URL
		/// for the ID.
		/// </summary>
		/// <param name="sHostID">Host ID of a given bank server. See
		/// IsValidHostID().</param>
		public static string GetKnownHostURL(string sHostID)
		{
			// Null and empty throw instead of returning null, so a null result always means a
			// well-formed ID with no entry in the table.
			if (sHostID == null)
				throw new ArgumentNullException();

			if (sHostID == "")
				throw new ArgumentException();

			string sURL = null;
			// The table holds flat pairs: even index is the host ID, odd index its URL. The step
			// of 2 and the i + 1 lookup depend on the table keeping an even length. The first
			// match wins if an ID appears twice.
			for (int i = 0; i < g_vsHostTable.Length; i += 2)
			{
				if (g_vsHostTable[i] == sHostID)
				{
					sURL = g_vsHostTable[i + 1];
					break;
				}
			}

			return sURL;
		}

		/// <summary>Gets all known host IDs with standard URLs.
		/// </summary>
		public static string[] GetAllKnownHosts()
		{
			// The table has one ID per pair, so the result length is half the table length, 146 /
			// 2 = 73 in the current table.
			string[] vsHostIDs = new string[g_vsHostTable.Length / 2];

			for (int i = 0; i < vsHostIDs.Length; i++)
				vsHostIDs[i] = g_vsHostTable[2 * i];

			//== Sort IDs alphabetically.

			Array.Sort(vsHostIDs);

			return vsHostIDs;
		}

		/// <summary>Formats the specified key pair's public key into a
		/// human-readable fingerprint as a multi-line string.
		/// </summary>
		/// <param name="aContact">Contact.</param>
		/// <param name="aPubKey">Public key of contact.</param>
		public static string FormatFingerprint(EbicsContact aContact, EbicsPubKeyInfo aPubKey)
		{
			return EbicsUtil.FormatFingerprint(aContact, aPubKey, EbicsFingerprintPart.Multiline);
		}

		/// <summary>Formats the specified key pair's public key into a
		/// human-readable fingerprint, in a specific format.
		/// </summary>
		/// <param name="aContact">Contact.</param>
		/// <param name="aPubKey">Public key of contact.</param>
		/// <param name="nPart">Selects format of fingerprint.</param>
		public static string FormatFingerprint(EbicsContact aContact, EbicsPubKeyInfo aPubKey, 
			EbicsFingerprintPart nPart)
		{
			if (aContact == null)
				throw new ArgumentNullException("aContact");

			if (aPubKey == null)
				throw new ArgumentNullException("aPubKey");

			// Casting any int to the enum is legal, so values outside the four formats are
			// rejected up front. Without this check the switch would silently return null.
			if (nPart != EbicsFingerprintPart.Multiline &&
				nPart != EbicsFingerprintPart.Singleline &&
				nPart != EbicsFingerprintPart.FirstHalf &&
				nPart != EbicsFingerprintPart.SecondHalf)
				throw new ArgumentException(nPart.ToString(), "nPart");

			// The digest depends on whether the contact uses certificates, so the same key can
			// give two different fingerprints.
			byte[] vbDigest = aPubKey.GetFingerprint(aContact.UsesCertificates);
			int nLength = vbDigest.Length;
			// Integer division: for a 32-byte digest this gives 16. For an odd length the middle
			// byte belongs to neither FirstHalf nor SecondHalf.
			int nHalfLength = nLength / 2;

			string sFingerprint = null;
			switch (nPart)
			{
				case EbicsFingerprintPart.Multiline :
					// Multiline breaks after every nHalfLength bytes. A 32-byte digest becomes two
					// lines of 16 hex pairs.
					sFingerprint = FormatHex(vbDigest, nHalfLength);
				break;
				case EbicsFingerprintPart.Singleline :
					sFingerprint = FormatHex(vbDigest, nLength);
				break;
				case EbicsFingerprintPart.FirstHalf :
					// The column count equals the length, so each half comes out on a single line
					// with no newline.
					sFingerprint = FormatHex(vbDigest, 0, nHalfLength, nHalfLength);
				break;
				case EbicsFingerprintPart.SecondHalf :
					sFingerprint = FormatHex(vbDigest, nHalfLength, nHalfLength, nHalfLength);
				break;
			}

			return sFingerprint;
		}

		/// <summary>Compares a key pair's public key to the copy of a 
		/// fingerprint, in a specific format. The possible formats are those
		/// polled by the FormatFingerprint method. 
		/// </summary>
		/// <param name="fFromCertificate">Whether to compare public key to the
		/// fingerprint seen in an X.509 certificate.
		/// </param>
		/// <param name="aPubKey">Public key of contact.</param>
		/// <param name="sFingerprint">Entered copy of a fingerprint.</param>
		/// <returns>True if the fingerprint is equal to the public key, false
		/// if not or the format is invalid.</returns>
		public static bool CheckFingerprint(bool fFromCertificate, 
			EbicsPubKeyInfo aPubKey, string sFingerprint)
		{
			if (aPubKey == null)
				throw new ArgumentNullException();

			// Whitespace is removed first so that any format produced by FormatFingerprint
			// (spaces, newlines) can be pasted back in. The result is compared as one hex run.
			sFingerprint = Squeeze(sFingerprint);

			if (string.IsNullOrEmpty(sFingerprint))
				return false;

			byte[] vbDigest;

			// Any failure, such as odd-length or non-hex input or an error from GetFingerprint, is
			// reported as a mismatch rather than thrown.
			try
			{
				vbDigest = CryUtil.HexToByteArray(sFingerprint);
				return CryUtil.CompareBytes(aPubKey.GetFingerprint(fFromCertificate), vbDigest);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>Checks whether a string contains only digits.
		/// </summary>
		/// <param name="s">A string.</param>
		/// <returns>True if string only contains digits (or is empty), false 
		/// otherwise.</returns>
		public static bool IsDigits(string s)
		{
			// Null is false, but an empty string passes. Callers needing a non-empty value must
			// check the length themselves.
			if (s == null)
				return false;

			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] < '0' || s[i] > '9')
					return false;
			}

			return true;
		}

		/// <summary>Checks whether a string contains only upper ASCII characters.
		/// </summary>
		/// <param name="s">A string.</param>
		/// <returns>True if string only contains uppercase ASCII characters (or is 
		/// empty), false otherwise.</returns>
		public static bool IsUpperAscii(string s)
		{
			if (s == null)
				return false;

			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] < 'A' || s[i] > 'Z')
					return false;
			}

			return true;
		}

		/// <summary>Checks whether a string contains only upper ASCII or digits.
		/// </summary>
		/// <param name="s">A string.</param>
		/// <returns>True if string only contains uppercase ASCII characters or digits (or is 
		/// empty), false otherwise.</returns>
		public static bool IsDigitsOrUpperAscii(string s)
		{
			if (s == null)
				return false;

			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];

				// A character passes if it falls in either range A–Z or 0–9. Lower case is
				// rejected.
				if (ch < 'A' || ch > 'Z')
				{
					if (ch < '0' || ch > '9')
						return false;
				}
			}

			return true;
		}

		/// <summary>Checks whether a string is a valid EBICS ID (like user or partner ID).
		/// </summary>
		/// <param name="sID">EBICS ID.</param>
		/// <returns>True if EBICS ID valid, false otherwise.</returns>
		public static bool IsValidID(string sID)
		{
			// IDs are 1 to 35 characters, each from IsValidIDChar's set.
			if (string.IsNullOrEmpty(sID))
				return false;

			if (sID.Length > 35)
				return false;

			for (int i = 0; i < sID.Length; i++)
			{
				if (!IsValidIDChar(sID[i]))
					return false;
			}

			return true;
		}

		/// <summary>Checks whether a character is a valid EBICS ID (like may occur in user or partner ID).
		/// </summary>
		/// <param name="ch">The character.</param>
		/// <returns>True if EBICS ID character is valid, false otherwise.</returns>
		public static bool IsValidIDChar(char ch)
		{
			// Accepted characters are ASCII letters of either case, digits, ',' and '='.
			// Everything else, including space and '-', is rejected.
			if (ch < 'a' || ch > 'z')
			{
				if (ch < 'A' || ch > 'Z')
				{
					if (ch < '0' || ch > '9')
					{
						if (ch != ',' && ch != '=')
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>Checks whether a string is valid BIC.
		/// </summary>
		/// <param name="sBIC"></param>
		public static bool IsBIC(string sBIC)
		{
			return SepaBIC.IsValid(sBIC);
		}

		/// <summary>Checks whether a string is valid IBAN.
		/// </summary>
		/// <param name="sIBAN"></param>
		public static bool IsIBAN(string sIBAN)
		{
			return SepaIBAN.IsValid(sIBAN);
		}

		/// <summary>Performs a Trim() on the string. Does not throw an exception
		/// if the string is null, returns null instead.
		/// </summary>
		/// <param name="s">String to trim or null.</param>
		/// <returns>Trimmed string or null.</returns>
		public static string Trim(string s)
		{
			return (s == null) ? null : s.Trim();
		}

		/// <summary>Like Trim(s), but additionally truncates the string to a given
		/// maximum length.
		/// </summary>
		/// <param name="s">String to trim or null.</param>
		/// <param name="nMaxLength">Maximum length.</param>
		/// <returns>Trimmed string or null.</returns>
		public static string Trim(string s, int nMaxLength)
		{
			// Negative lengths are rejected before Substring could throw on them. Zero is allowed
			// and yields "" for any non-null input.
			if (nMaxLength < 0)
				throw new ArgumentNullException();

			// Trimming happens before truncation, so leading spaces never use up the length
			// budget.
			s = (s == null) ? null : s.Trim();

			if (s != null && s.Length > nMaxLength)
				s = s.Substring(0, nMaxLength); 

			return s;
		}

		/// <summary>Squeezes a string of all whitespaces.
		/// </summary>
		/// <param name="s">String to squeeze; null returns null.</param>
		/// <returns>Squeezed string or null.</returns>
		public static string Squeeze(string s)
		{
			//== Null returns null.

			if (s == null)
				return null;

			StringBuilder aResult = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// char.IsWhiteSpace covers Unicode whitespace such as non-breaking space, not just
				// ASCII blanks.
				if (!char.IsWhiteSpace(c))
				{
					aResult.Append(c);
				}
			}

			return aResult.ToString();
		}

		/// <summary>Like ParseDateTime(), but does not throw an exception if the
		/// date/time string coult not be parsed, but returns DateTime.MinValue instead.
		/// </summary>
		/// <param name="sDateTime">XML date/time string.</param>
		/// <returns>Date/time value.</returns>
		public static DateTime TryParseDateTime(string sDateTime)
		{
			// Every parse failure, including an invalid format, maps to DateTime.MinValue.
			// MinValue therefore also stands for empty input, so the two cases cannot be told
			// apart.
			try
			{
				return EbicsUtil.ParseDateTime(sDateTime);
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>Parses a XML date(time) string, according to EBICS specification.
		/// Empty strings return DateTime.MinValue.
		/// </summary>
		/// <param name="sDateTime">XML date/time string.</param>
		/// <returns>Date/time value.</returns>
		public static DateTime ParseDateTime(string sDateTime)
		{
			DateTime tResult = DateTime.MinValue;

			sDateTime = Trim(sDateTime);
			if (!string.IsNullOrEmpty(sDateTime))
			{
				// RoundtripKind keeps the offset information. "Z" gives DateTimeKind.Utc, no
				// suffix gives Unspecified, and an offset converts to Local.
				tResult = XmlConvert.ToDateTime(sDateTime, XmlDateTimeSerializationMode.RoundtripKind);
			}

			return tResult;
		}

		/// <summary>Parses a XML date string, according to EBICS specification.
		/// Empty strings return DateTime.MinValue.
		/// </summary>
		/// <param name="sDate">XML date string.</param>
		/// <returns>Date value.</returns>
		public static DateTime ParseDate(string sDate)
		{
			if (string.IsNullOrWhiteSpace(sDate))
				return DateTime.MinValue;

			sDate = sDate.Trim();

			int nLength = sDate.Length;
			// Fewer than 10 characters cannot hold yyyy-MM-dd, so this throws. Longer input keeps
			// only its first 10 characters. For example, "2020-01-31+01:00" or a full timestamp is
			// read as 2020-01-31.
			if (nLength < 10)
				throw new FormatException(sDate);

			if (nLength > 10)
				sDate = sDate.Substring(0, 10);
			
			// A null provider means the current culture. With a fixed numeric pattern, that
			// culture does not change which digits match.
			return DateTime.ParseExact(sDate, "yyyy-MM-dd", null);
		}

		/// <summary>Formats a date/time value to a XML date string, according to EBICS specification.
		/// </summary>
		/// <param name="tDate">Date/time value.</param>
		/// <returns>XML date string.</returns>
		public static string FormatDate(DateTime tDate)
		{
			// MinValue is the "no date" marker (see ParseDate), so it formats to null instead of
			// "0001-01-01".
			if (tDate == DateTime.MinValue)
				return null;

			return XmlConvert.ToString(tDate, "yyyy-MM-dd");
		}

		/// <summary>Formats a date/time value to a XML date string, according to EBICS specification.
		/// </summary>
		/// <param name="tTimestamp">Date/time value.</param>
		/// <returns>XML date string.</returns>
		public static string FormatDateTime(DateTime tTimestamp)
		{
			if (tTimestamp == DateTime.MinValue)
				return null;

			//== Return UTC time, in order to grant that the server does not change the time

			return tTimestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "Z";
		}

        /// <summary>Constructs a general message for the tachnical and/or business return code, 
        /// suitable for a client application.
        /// </summary>
        /// <param name="aTechnicalReturnCode">Technical return code.</param>
        /// <param name="aBusinessReturnCode">Business return code</param>
		/// <returns>Message or null, if return codes indicate <b>neither</b> error.</returns>
		public static string BuildReturnCodeMessage(EbicsReturnCode aTechnicalReturnCode, 
            EbicsReturnCode aBusinessReturnCode)
        {
			//== Only severe error or warning codes have a message; 000000 simply means OK.

			if (aTechnicalReturnCode != null && aTechnicalReturnCode.ReturnCode == "000000")
				aTechnicalReturnCode = null;

			// "000000" means OK and is treated the same as a missing code. If both codes are OK,
			// no message is built.
			if (aBusinessReturnCode != null && aBusinessReturnCode.ReturnCode == "000000")
				aBusinessReturnCode = null;

			if (aTechnicalReturnCode == null && aBusinessReturnCode == null)
				return null;

			//== Construct message.

            StringBuilder aBuilder = new StringBuilder();

            aBuilder.Append(Txt.Get("EbicsUtil_TransactionError"));
			aBuilder.Append(Environment.NewLine);
			aBuilder.Append(Environment.NewLine);

			if (aTechnicalReturnCode != null)
            {
                aBuilder.Append(aTechnicalReturnCode.ToString());
                aBuilder.Append(Environment.NewLine);
            }

            if (aBusinessReturnCode != null)
            {
                aBuilder.Append(aBusinessReturnCode.ToString());
                aBuilder.Append(Environment.NewLine);
            }

            return aBuilder.ToString();
        }

		/// <summary>Evaluates result of an ORDER object. Only relevant after the submit
		/// phase (final = true).
		/// </summary>
        public static string EvaluateOrderResult(EbicsOrder aOrder)
        {
			if (aOrder == null)
				throw new ArgumentNullException();

			//== Only possible after submit phase.

            EbicsReturnCode aTRC = aOrder.TechnicalReturnCode;
			if (aTRC == null)
				return null;

			// A message is returned only when one of the codes carries an error flag. Codes that
			// are non-zero but not flagged as errors yield null here.
			if (aTRC.Error || (aOrder.BusinessReturnCode != null && aOrder.BusinessReturnCode.Error))
			{
                string sMessage = EbicsUtil.BuildReturnCodeMessage(aOrder.TechnicalReturnCode,
                    aOrder.BusinessReturnCode);

                return sMessage;
			}

			return null;
		}

		/// <summary>Converts an XML document to an EBICS data buffer.
		/// </summary>
		public static EbicsDataBuffer XmlToData(XmlDocument xmlDocument)
		{
			if (xmlDocument == null)
				throw new ArgumentNullException();

			byte[] vbRaw = EbicsUtil.XmlToBytes(xmlDocument);

			return new EbicsDataBuffer(vbRaw);
		}

		/// <summary>Converts an XML document to a byte buffer.
		/// </summary>
		public static byte[] XmlToBytes(XmlDocument xmlDocument)
		{
			if (xmlDocument == null)
				throw new ArgumentNullException();

			using (MemoryStream aStream = new MemoryStream())
			{ 
				EbicsUtil.XmlToStream(xmlDocument, aStream);
				return aStream.ToArray();
			}
		}

		/// <summary>Writes an XML document to a stream.
		/// </summary>
		public static void XmlToStream(XmlDocument xmlDocument, Stream aStream)
		{
			if (xmlDocument == null || aStream == null)
				throw new ArgumentNullException();

			// This changes the caller's document, and the setting persists after the call.
			xmlDocument.PreserveWhitespace = true;

			XmlWriterSettings aSettings = new XmlWriterSettings();
			// The caller owns aStream, so disposing the writer must not close it. XmlToBytes still
			// needs to read the MemoryStream afterwards.
			aSettings.CloseOutput = false;
			aSettings.Encoding = new UTF8Encoding(false);	//== No pre-amble allowed

			using (XmlWriter aWriter = XmlWriter.Create(aStream, aSettings))
			{
				xmlDocument.WriteTo(aWriter);
				// The flush happens inside the using block, so all bytes are in the stream before
				// the caller reads it.
				aWriter.Flush();
			}
		}

		/// <summary>Converts an EBICS data buffer to an XML document.
		/// </summary>
		public static XmlDocument DataToXml(EbicsDataBuffer d)
		{
			if (d == null)
				throw new ArgumentNullException();

			XmlDocument xmlDocument = null;

			using (Stream aStream = d.OpenRead())
			{
				xmlDocument = EbicsUtil.StreamToXml(aStream);
			}

			return xmlDocument;
		}

		/// <summary>Converts a byte buffer to an XML document.
		/// </summary>
		public static XmlDocument BytesToXml(byte[] vb)
		{
			if (vb == null)
				throw new ArgumentNullException();

			if (vb.Length == 0)
				throw new ArgumentException();

			// The MemoryStream is never disposed. It holds no unmanaged resources.
			return EbicsUtil.StreamToXml(new MemoryStream(vb));
		}

		/// <summary>Reads an XML document from a stream.
		/// </summary>
		public static XmlDocument StreamToXml(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.PreserveWhitespace = true;
			// With a null resolver, external DTDs and entities are never fetched while loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(aStream);

			return xmlDocument;
		}

		/// <summary>Converts an XML document to a "nicely formatted" string for logging, UI presentation,
		/// etc.
		/// </summary>
		public static string FormatXml(XmlDocument xmlDocument)
		{
			if (xmlDocument == null)
				throw new ArgumentNullException();
			
			// 40000 is only an initial capacity, and the builder grows as needed. Writing to a
			// StringBuilder produces UTF-16 text, so the Encoding setting does not change the
			// output.
			StringBuilder aDisplay = new StringBuilder(40000);

			XmlWriterSettings aSettings = new XmlWriterSettings();
			aSettings.Indent = true;
			aSettings.IndentChars = "\t";
			aSettings.Encoding = new UTF8Encoding(false);	//== No pre-amble allowed

			using (XmlWriter writer = XmlWriter.Create(aDisplay, aSettings))
			{
				xmlDocument.WriteTo(writer);
				writer.Flush();
			}

			return aDisplay.ToString();
		}

		/// <summary>Appends a new XML element to a given parent element.
		/// </summary>
		/// <param name="xmlParent">Parent element.</param>
		/// <param name="sElementTag">Local tag of new element.</param>
		/// <param name="sElementNamespace">Namespace URI of new subelement. Must not be null or "".</param>
		/// <param name="sElementValue">Simple text value of new element; can be null, in which case no
		/// new element is created.</param>
		/// <returns>Pointer to new element or null, if value was null.</returns>
		public static XmlElement AppendElement(XmlElement xmlParent, string sElementTag, 
			string sElementNamespace, string sElementValue)
		{
			if (xmlParent == null || sElementTag == null || sElementNamespace == null)
				throw new ArgumentNullException();

			if (sElementTag == "" || sElementNamespace == "")
				throw new ArgumentException();

			if (sElementValue == null)
				return null;

			// Elements are created in the parent's owner document. Creating them elsewhere would
			// make AppendChild throw.
			XmlElement xmlElement = xmlParent.OwnerDocument.CreateElement(sElementTag, sElementNamespace);
			xmlElement.InnerText = sElementValue;
			xmlParent.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>Gets an element's value, if any.
		/// </summary>
		/// <param name="xmlParent">Parent element.</param>
		/// <param name="sElementTag">Local tag of element.</param>
		/// <param name="sElementNamespace">Namespace URI of element. Can be null or empty, in which case no
		/// namespace matching occurs.</param>
		/// <param name="fMandatory">Whether the element is mandatory, resulting in an exception if not found.
		/// </param>
		/// <returns>Element value or null, if not found.</returns>
		public static string GetElement(XmlElement xmlParent, string sElementTag, 
			string sElementNamespace = null, bool fMandatory = false)
		{
			if (xmlParent == null || sElementTag == null)
				throw new ArgumentNullException();

			if (sElementTag == "")
				throw new ArgumentException();

			XmlElement xmlElement;

			if (string.IsNullOrEmpty(sElementNamespace))
			{
				// Without a namespace, the indexer matches by qualified name, so a prefixed
				// element will only match "prefix:tag".
				xmlElement = xmlParent[sElementTag];
			}
			else
			{
				xmlElement = xmlParent[sElementTag, sElementNamespace];
			}
			
			// The non-short-circuit & is harmless here because both operands are plain bools. Only
			// the first child with a matching name is read.
			if ((xmlElement == null) & fMandatory)
				throw new EbicsException("Mandatory <" + sElementTag + "> missing.");

			string sValue = null;
			if (xmlElement != null)
				sValue = xmlElement.InnerText.Trim();

			return sValue;
		}

		/// <summary>Sets an attribute's value, if any.
		/// </summary>
		/// <param name="xmlElement">Element.</param>
		/// <param name="sAttributeName">Attribute name.</param>
		/// <param name="sAttributeValue">Attribute value; can be null, in which case no attribute
		/// is set.</param>
		public static void SetAttribute(XmlElement xmlElement, string sAttributeName, string sAttributeValue)
		{
			if (xmlElement == null || sAttributeName == null)
				throw new ArgumentNullException();

			if (sAttributeName.Length == 0)
				throw new ArgumentException();

			if (sAttributeValue != null)
				xmlElement.SetAttribute(sAttributeName, sAttributeValue);
		}

		/// <summary>Gets an attribute's value, if any.
		/// </summary>
		/// <param name="xmlElement">Element.</param>
		/// <param name="sAttributeName">Attribute name.</param>
		/// <returns>Attribute value or null, if not found.</returns>
		public static string GetAttribute(XmlElement xmlElement, string sAttributeName)
		{
			if (xmlElement == null || sAttributeName == null)
				throw new ArgumentNullException();

			if (sAttributeName.Length == 0)
				throw new ArgumentException();

			// XmlElement.GetAttribute returns "" for a missing attribute. Mapping that to null
			// means an attribute that is present but empty reads as absent.
			string sAttributeValue = xmlElement.GetAttribute(sAttributeName);
			if (!string.IsNullOrEmpty(sAttributeValue))
				return sAttributeValue;

			return null;
		}

		/// <summary>Returns next XML element matching the initial element's tag.
		/// </summary>
		/// <param name="xmlElement">The current element.</param>
		/// <returns>Next sibling element with same tag, if any; null, if there is no
		/// more sibling.</returns>
		public static XmlElement NextSibling(XmlElement xmlElement)
		{
			if (xmlElement == null)
				throw new ArgumentNullException();

			// Non-element nodes such as whitespace, comments and text are skipped. The first
			// element found decides the result: the same local name returns it, a different one
			// ends the run with null. Namespaces are not compared.
			XmlNode siblingNode = xmlElement.NextSibling;
			while (siblingNode != null)
			{
				//== Require that sibling is a XML element.

				if (siblingNode.NodeType == XmlNodeType.Element)
				{
					//== Yes, it is an element. Now check whether its tag name matches.

					if (siblingNode.LocalName == xmlElement.LocalName)
					{
						//== Yes, same name, return this element.

						xmlElement = (XmlElement)siblingNode;
					}
					else
					{
						//== The sibling is a different element; stop here.

						xmlElement = null;
					}

					break;
				}

				siblingNode = siblingNode.NextSibling;
			}

			//== If we didn't find a next element, reset the result

			if (siblingNode == null)
			{
				xmlElement = null;
			}

			return xmlElement;
		}

		/// <summary>Formats a binary array as a hexadecimal ASCII string.
		/// </summary>
		/// <param name="vb">Binary array.</param>
		/// <param name="nOffset">Offset in binary array.</param>
		/// <param name="nLength">Number of byte to format.</param>
		/// <param name="nColumns">Number of columns after which to insert a newline.</param>
		/// <returns>Formatted hexadecimal string.</returns>
		public static string FormatHex(byte[] vb, int nOffset, int nLength, int nColumns)
		{
			StringBuilder aHex = new StringBuilder(256);

			// Hex pairs are separated by a space, or by a newline after every nColumns pairs.
			// Nothing follows the last pair. For example, 4 bytes with nColumns 2 give "0A
			// 1B\r\n2C 3D" on Windows. nColumns must be positive, otherwise % throws.
			for (int i = 0; i < nLength; i++)
			{
				aHex.Append(vb[nOffset + i].ToString("X2"));

				if (i + 1 < nLength)
				{
					if (((i + 1) % nColumns) == 0)
					{
						aHex.Append(Environment.NewLine);
					}
					else
					{
						aHex.Append(' ');
					}
				}
			}

			return aHex.ToString();
		}

		/// <summary>Formats an entire binary array as a hexadecimal ASCII string.
		/// </summary>
		/// <param name="vb">Binary array.</param>
		/// <param name="nColumns">Number of columns after which to insert a newline.</param>
		/// <returns>Formatted hexadecimal string.</returns>
		public static string FormatHex(byte[] vb, int nColumns)
		{
			return EbicsUtil.FormatHex(vb, 0, vb.Length, nColumns);
		}

		/// <summary>Gets the API's software version;
		/// </summary>
		/// <returns>Version.</returns>
        public static Version ApiVersion
        {
            get
            {
                return typeof(EbicsUtil).GetTypeInfo().Assembly.GetName().Version;
            }
        }

		/// <summary>Gets the localized description of a given order type code.
		/// </summary>
		/// <param name="sOrderType">Order type code.</param>
		/// <returns>Status description.</returns>
		public static string GetOrderTypeDescription(string sOrderType)
		{
			if (sOrderType == null)
				throw new ArgumentNullException();

			if (sOrderType.Length == 0)
				throw new ArgumentException();

			// A localized text keyed by the order type itself is preferred. Otherwise a generic
			// template is filled in with the code.
			string sDescription = Txt.TryGet(sOrderType);
			if (string.IsNullOrEmpty(sDescription))
			{
				sDescription = Txt.Format("EbicsUtil_OrderTypeDescription", sOrderType);
			}

			return sDescription;
		}

		/// <summary>Returns whether the given order type is defined to be an administrative
		/// order type.
		/// </summary>
		/// <param name="sOrderType">Order type code.</param>
		/// <returns>True if order type is administrative, false otherwise.</returns>
		public static bool IsAdminOrderType(string sOrderType)
		{
			if (sOrderType == null)
				throw new ArgumentNullException();

			// Anything other than three characters of A–Z or 0–9 throws, rather than being
			// reported as non-admin.
			if (!EbicsUtil.IsValidOrderType(sOrderType))
				throw new ArgumentException();

			// The comparison is ordinal and case-sensitive, and only exact entries from the list
			// below match.
			return Array.IndexOf(g_vsAdminOrderTypes, sOrderType) >= 0;
		}

		/// <summary>Returns whether the given string contains a valid order
		/// type code. Note that this does not mean that this is a standard 
		/// order type.
		/// </summary>
		/// <param name="sOrderType">Order type candidate.</param>
		/// <returns>True if string is valid, false otherwise.</returns>
		public static bool IsValidOrderType(string sOrderType)
		{
			if (sOrderType == null)
				return false;
			
			if (sOrderType.Length != 3 || !IsDigitsOrUpperAscii(sOrderType))
				return false;

			return true;
		}

		/// <summary>Returns whether the given string contains a valid order
		/// ID.
		/// </summary>
		/// <param name="sOrderID">Order ID candidate.</param>
		/// <returns>True if string is valid, false otherwise.</returns>
		public static bool IsValidOrderID(string sOrderID)
		{
			if (sOrderID == null || sOrderID.Length != 4)
				return false;

			// The first character must be a letter A–Z; the remaining three may be A–Z or 0–9.
			// Exactly 4 characters are required.
			if (!EbicsUtil.IsUpperAscii(sOrderID.Substring(0, 1)) 
                || !EbicsUtil.IsDigitsOrUpperAscii(sOrderID.Substring(1)))
				return false;

			return true;
		}

        public const string DSigNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
        public const string DSigSHA1URI = "http://www.w3.org/2000/09/xmldsig#sha1";
        public const string DSigSHA256URI = "http://www.w3.org/2001/04/xmlenc#sha256";

		private static Encoding g_aUTF8Encoding;
		private static Encoding g_aLatinEncoding;

		/// <summary>
		/// Flat list of ID, URL pairs read by GetKnownHostURL and GetAllKnownHosts. Entries must
		/// always be added in pairs. Several IDs may share one URL.
		/// </summary>
		private static string[] g_vsHostTable = new string[] 
		{
            "AAREAL", "https://bk01kom.first-financial.biz/ebics/EbicsServlet",
            "TELLALIX", "https://ebics.valnoria.de/",
            "BARCLAYS", "https://ebicsh2hde.barclays.com/",
            "BBKEBIXT", "https://ebics-t.bundesbank.de/ebicsweb/ebicsweb",
            "BEGO", "https://mc.berenberg.de/",
            "BELADEBE", "https://ebics.berliner-sparkasse.de",
            "BFS", "https://ebics.sozialbank.de",
            "BHYP-AG", "https://www.bv-corporatebanking.de/ebics/",
            "BIKEBICS", "https://www.genogate.de/servlets/CS",
            "BNPP", "https://www.bv-corporatebanking.de/ebics/",                    
            "CBD", "https://multiversa.olisnet.com/mv-ebics/ebics",
            "CBKEBIX1", "https://ebicsveu.commerzbank.com/ebicsweb/ebicsweb",
            "CLSPR001", "https://ebicsweb3.efdis.de/prod",
            "DEUBAGTB", "https://ebics.db.com/ebicsweb/ebicsweb",
            "DRESDNER", "https://ebics.dresdner-bank.de/cs/CS",
            "DZEBICS", "https://www.genogate.de/servlets/CS",
            "EBICS", "https://ebics.lbbw-business.de/",
            "EBICSGAD", "https://ebics.multivia-suite.de/ebicsweb/ebicsweb",
            "EBICSKBC", "https://ebics.kbc.com/EBICS",
            "EBICSOBK", "https://ebics.oberbank.de/EBICS",
            "EBICSSPK", "https://ebics.ebp.f-i.de/",
            "EBICSVB", "https://ebics.zv-mittelhessen.de/",
            "EBXDXC", "https://ebics.valnoria.de/",
            "ELKOKL02", "https://ebanking.hcob-bank.com/ebicsweb/ebicsweb",
            "FIDUCIA1", "https://ebics.fiducia.de/apps/CS",
            "FIDUCIA2", "https://ebics.fiducia.de/apps/CS",
            "FIDUCIA3", "https://ebics.fiducia.de/apps/CS",
            "FIDUCIA4", "https://ebics.fiducia.de/apps/CS",
            "HAUCKAUF", "https://www.bv-corporatebanking.de/ebics/",
            "HELABA", "https://ebics2.helaba.de/",
            "HVB", "https://multiweb.hypovereinsbank.de/mv-ebics/ebics", 
            "KTBANK", "https://ebics.kt-bank.de",
            "LAMPE001", "https://www.bv-corporatebanking.de/ebics/",
            "MULTIVIA", "https://ebics.multivia-suite.de/ebicsweb/ebicsweb",
            "NATIONAL", "https://www.bv-corporatebanking.de/ebics/",
            "OLBOLDEN", "https://ebanking.olb.de/ebics/EbicsServlet",           
            "POSTBANK", "https://ebanking.postbank.de/tristan/ebics",
            "SALPR001", "https://ebicsweb3.efdis.de/prod",
            "SANEBICS", "https://ebics.santanderbank.de/ebics",
            "SBKPR01", "https://ebics.handelsbank.com/ebicsprod",
            "SEBAGIBS", "https://www.seb-multiweb.de/mv-ebics",
            "SGEB", "https://www.ebics.de.sgcib.com/ebics",
            "SPBPR001", "https://ebicsweb3.efdis.de/prod",
            "SYDBANK1", "https://www.bv-corporatebanking.de/ebics/Sydbank",
            "ARZEBICS", "https://ebics.arz.at/ebicsweb/ebicsweb",
            "EBICS_MC", "https://multicash.vbservices.at/EBICS/",
            "EBICSBTV", "https://ebics.btv.at/EBICS",
            "ELOOE01", "https://ebicsbanking.raiffeisen.at",
            "ERSTE", "https://banking.multicash.at/",
            "RLBBHP", "https://banking.multicash.at",
            "RLBVIE", "https://ebics.raiffeisen.at/",
            "RVS", "https://banking.multicash.at/",
            "BANKCICCH", "https://ebics.cic.ch/EBICS-Server/ebics.aspx",
            "CSEBICS", "https://ebics.directlink-server.ch/ebicsserver/ebics.aspx", 
            "EBXUBSCH", "https://ebics.ubs.com/ebicsweb/ebicsweb",
            "PFEBICS", "https://ebics.postfinance.ch/ebics/ebics.aspx",
            "TGKBEBICS", "https://www.ebics.swisscom.com/ebics-server/",
            "VABEBICS", "https://www.ebics.swisscom.com/ebics-server/",
            "VLHEBI", "https://www.ebics.swisscom.com/ebics-server/",
            "VPBVLI2X", "https://www.ebics.swisscom.com/EBICS-Server/EBICS.aspx",
            "ZKBKCHZZ", "https://ebicsweb.zkb.ch/ebicsweb",
            "AGRIFRPP882", "https://www.paris-ediweb.credit-agricole.fr/EBX882/Ebics.rq",
            "CRMUTUEL", "https://cmcicash.e-i.com/EBICS/",
            "DDBHAM", "https://multicash-ebics.danskebank.de/",
            "BS2", "https://xbe.bancsabadell.com/",
            "ING", "https://insidebusinessconnect.ingwb.com/ebics/EbicsServlet",
            "BSAG001", "https://fints.datadesign.de/j2hbci-gateway/ebics",
            "DZTEST", "https://mvi.genogate.de/mv-ebics/ebics",
            "EBIXQUAL", "https://server-ebics.webank.fr:28103/WbkPortalFileTransfert/EbicsProtocol",
            "EMENTEXX", "https://testbank.ennoxx.cloud/ebicsresponder/EbicsResponder.svc/ebics",
            "PFEBICST1", "https://ebics-test.postfinance.ch/ebics/ebics.aspx",
            "SAMEBICS", "https://ebics.galvira.net/ebics",
            "SUBEBICS", "https://ebics.galvira.net/ebics",
		};

		private static string[] g_vsAdminOrderTypes = new string[] 
		{
			"BTD", "BTU", "HAA", "HAC", "HCA", "HCS", "HEV", "HIA", "HKD", "HPB", "HPD", "HTD",
			"HVD", "HVE", "HVS", "HVT", "HVU", "HVZ", "H3K", "INI", "PTK", "PUB", "SPR", 
		};
	
		/// <summary>Writes a verbose line to the EBICS trace switch's listeners.</summary>
		public static void TraceLine(string sFormat, params object[] vaParams)
		{
			System.Diagnostics.Trace.WriteLineIf(EbicsTrace.TraceSwitch.TraceVerbose, string.Format(sFormat, vaParams));
		}
	}
}
