/*
 * Models EBICS-style file names made of parts joined by "_": a date, an order type, an optional
 * account block (account, currency, sequence ID) and any further free parts. Instances come from
 * three paths. The constructor wraps an arbitrary name without reading its parts. The
 * BuildFileName overloads validate the parts and all end in the six-argument overload.
 * ParseFileName splits an existing name and fills fields until it meets a part it cannot read. For
 * built instances, FileName renders the name lazily and caches it; FileSystemFileName adds the
 * hidden-dot prefix and the ".cryptd" suffix. CompareTo orders names by date, then by sequence ID.
 */
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galvira.EBICS
{
	/// <summary>
	/// Instances sort by Date and, when both have one, by SequenceID.
	/// </summary>
	public class EbicsFileName : IComparable<EbicsFileName>
	{
		/// <summary>
		/// Both sets are checked by validation and replaced by sanitizing, so a character in either
		/// one counts as invalid.
		/// </summary>
		private static char[] g_vchInvalidPathChars = Path.GetInvalidPathChars();
		private static char[] g_vchInvalidFileNameChars = Path.GetInvalidFileNameChars();

		private DateTime m_tDate;
		private string m_sOrderType;
		private EbicsAccountInfo m_aAccount;
		private string m_sSequenceID;
		private string[] m_vsAdditionalInfo;
		/// <summary>
		/// Holds the base name without suffix. Built instances leave it null until FileName first
		/// renders and caches it; constructed and parsed instances hold the given text, which is
		/// never re-rendered from the parts.
		/// </summary>
		private string m_sFileName;
		/// <summary>
		/// Includes the leading dot, e.g. ".xml", and may be empty when the name has no extension.
		/// </summary>
		private string m_sSuffix;
		private bool m_fIsHidden;
		private bool m_fIsEncrypted;
		/// <summary>
		/// Set only internally; it plays no part in the name or in comparison.
		/// </summary>
		private long m_nByteSize;


		/// <summary>
		/// Leaves Date, OrderType, Account and the other parts at their defaults. A leading dot or
		/// a trailing ".cryptd" can only switch the flags on, never off; e.g. ".report.xml.cryptd"
		/// gives hidden, encrypted, base "report" and suffix ".xml".
		/// </summary>
		public EbicsFileName(string sFileName, bool fIsHidden = false, bool fIsEncrypted = false)
		{
			if (sFileName == null)
				throw new ArgumentNullException(nameof(sFileName));
			if (sFileName.Length == 0 || _HasInvalidFileNameChars(sFileName))
				throw new ArgumentException(sFileName, nameof(sFileName));

			if (sFileName.StartsWith("."))
			{
				fIsHidden = true;
				sFileName = sFileName.Substring(1);
			}
			if (sFileName.EndsWith(ENCRYPTEDFILENAMESUFFIX))
			{
				fIsEncrypted = true;
				sFileName = sFileName.Substring(0, sFileName.Length - ENCRYPTEDFILENAMESUFFIX.Length);
			}
			sFileName = Path.GetFileName(sFileName);
			this.m_sFileName = Path.GetFileNameWithoutExtension(sFileName);
			this.m_sSuffix = Path.GetExtension(sFileName);
			this.m_fIsHidden = fIsHidden;
			this.m_fIsEncrypted = fIsEncrypted;
		}

		private EbicsFileName()
		{
		}

		/// <summary>
		/// The additional-info array is copied so the clone and the original don't share it; the
		/// account object is shared.
		/// </summary>
		public EbicsFileName Clone()
		{
			return new EbicsFileName()
			{
				m_tDate = this.m_tDate,
				m_sOrderType = this.m_sOrderType,
				m_aAccount = this.m_aAccount,
				m_sSequenceID = this.m_sSequenceID,
				m_vsAdditionalInfo = (string[])this.m_vsAdditionalInfo?.Clone(),
				m_sFileName = this.m_sFileName,
				m_sSuffix = this.m_sSuffix,
				m_fIsHidden = this.m_fIsHidden,
				m_fIsEncrypted = this.m_fIsEncrypted,
				m_nByteSize = this.m_nByteSize
			};
		}


		public DateTime Date
		{
			get { return this.m_tDate; }
		}

		public string OrderType
		{
			get { return this.m_sOrderType; }
		}

		public EbicsAccountInfo Account
		{
			get { return this.m_aAccount; }
		}

		public string SequenceID
		{
			get { return this.m_sSequenceID; }
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the stored parts; null when there are none.
		/// </summary>
		public string[] AdditionalInfo
		{
			get { return (string[])this.m_vsAdditionalInfo?.Clone(); }
		}


		public string FileName
		{
			get
			{
				// The cached base name is kept after the first read, but Suffix is appended on
				// every call, so a later Suffix change still shows.
				if (this.m_sFileName == null)
					this.m_sFileName = _BuildFileName();
				return this.m_sFileName + this.m_sSuffix;
			}
		}

		/// <summary>
		/// Reverses the constructor's stripping: the dot goes in front of name plus suffix, and
		/// ".cryptd" goes after everything.
		/// </summary>
		public string FileSystemFileName
		{
			get
			{
				string s = this.FileName;
				if (this.m_fIsHidden)
					s = "." + s;
				if (this.m_fIsEncrypted)
					s += ENCRYPTEDFILENAMESUFFIX;
				return s;
			}
		}

		public string FileNameWithoutSuffix
		{
			// For a built instance this stays null until FileName has been read once.
			get { return this.m_sFileName; }
		}

		public string Suffix
		{
			get { return this.m_sSuffix; }
			set { this.m_sSuffix = value; }
		}


		public bool IsHidden
		{
			get { return this.m_fIsHidden; }
			internal set { this.m_fIsHidden = value; }
		}

		public bool IsEncrypted
		{
			get { return this.m_fIsEncrypted; }
			internal set { this.m_fIsEncrypted = value; }
		}

		public long ByteSize
		{
			get { return this.m_nByteSize; }
			internal set { this.m_nByteSize = value; }
		}


		public static EbicsFileName BuildFileName(DateTime tDate, string sOrderType, string[] vsAdditionalInfo, string sSuffix)
		{
			// Without an account or sequence ID the name takes the form date_ordertype followed by
			// the info parts.
			return BuildFileName(tDate, sOrderType, null, null, vsAdditionalInfo, sSuffix);
		}

		public static EbicsFileName BuildFileName(SepaDocument aDocument, string[] vsAdditionalInfo = null)
		{
			// Falls back to order type "XXX" when the document carries none, and always uses
			// ".xml".
			return BuildFileName(aDocument, aDocument.EbicsOrderType ?? "XXX", ".xml", vsAdditionalInfo);
		}

		public static EbicsFileName BuildFileName(SepaDocument aDocument, string sOrderType, string sSuffix, string[] vsAdditionalInfo = null)
		{
			if (aDocument == null)
				throw new ArgumentNullException(nameof(aDocument));
			if (sOrderType == null)
				throw new ArgumentNullException(nameof(sOrderType));
			if (sSuffix == null)
				throw new ArgumentNullException(nameof(sSuffix));

			var tDate = aDocument.Message.CreationDateTime;
			var aBtcMessage = aDocument.Message as SepaBankToCustomerMessage;
			// Only a bank-to-customer message with exactly one statement gets an account block;
			// any other message gets the short form.
			if (aBtcMessage != null && aBtcMessage.Statements.Count == 1)
			{
				var aStatement = aBtcMessage.Statement;
				var aAccountInfo = EbicsAccountInfo.FromSepaStatement(aStatement);
				var nSequenceID = (long)aStatement.ElectronicSequenceNumber;
				// Takes the time of day as HHmmss when the statement has no electronic sequence
				// number or the message is not a BankToCustomerStatement; 14:05:09 gives 140509,
				// formatted "140509".
				if (nSequenceID == 0 || aDocument.MessageType != SepaMessageType.BankToCustomerStatement)
					nSequenceID = tDate.Hour * 10000L + tDate.Minute * 100L + tDate.Second;
				string sSequenceID = nSequenceID.ToString("D6", CultureInfo.InvariantCulture);
				// Appends the page number for multi-page messages; a single page (page 1 marked as
				// last) adds nothing. Sequence 12 on page 2 gives "000012" + "00002" =
				// "00001200002".
				if (aBtcMessage.PageNumber != null && !(aBtcMessage.PageNumber.Value == 1 && aBtcMessage.LastPageIndicator.GetValueOrDefault()))
					sSequenceID += aBtcMessage.PageNumber.Value.ToString("D5");
				return BuildFileName(tDate, sOrderType, aAccountInfo, sSequenceID, vsAdditionalInfo, sSuffix);
			}
			// Without caller-supplied info, the message identification is used instead, keeping
			// names unique within a day. Characters a file name cannot hold (a SEPA ID may contain
			// "/") become "-".
			if (vsAdditionalInfo == null)
				vsAdditionalInfo = new string[] { _ToFileNamePart(aDocument.Message.MessageIdentification) };
			return BuildFileName(tDate, sOrderType, vsAdditionalInfo, sSuffix);
		}

		/// <summary>
		/// Enforces these rules: the date is not MinValue, the order type is valid, an account has
		/// an IBAN or an AcctNo, and a sequence ID requires an account. Null entries in
		/// vsAdditionalInfo pass and later render as empty parts.
		/// </summary>
		public static EbicsFileName BuildFileName(DateTime tDate, string sOrderType, EbicsAccountInfo aAccount, string sSequenceID, string[] vsAdditionalInfo, string sSuffix)
		{
			if (tDate == DateTime.MinValue)
				throw new ArgumentException("Creation date must not be null.");
			if (sOrderType == null)
				throw new ArgumentNullException(nameof(sOrderType));
			if (!EbicsUtil.IsValidOrderType(sOrderType))
				throw new ArgumentException("Invalid OrderType specification.");
			if (aAccount != null && String.IsNullOrEmpty(aAccount.IBAN) && String.IsNullOrEmpty(aAccount.AcctNo))
				throw new ArgumentException("Either IBAN or AcctNo must be specified.", nameof(aAccount));
			if (!String.IsNullOrEmpty(sSequenceID))
			{
				if (_HasInvalidFileNameChars(sSequenceID))
					throw new ArgumentException("SequenceID contains invalid characters!");
				if (aAccount == null)
					throw new ArgumentException("If a sequence ID is given, an account must be specified, too.");
			}
			if (vsAdditionalInfo != null)
			{
				foreach (var sAdditionalInfo in vsAdditionalInfo)
				{
					if (sAdditionalInfo != null && _HasInvalidFileNameChars(sAdditionalInfo))
						throw new ArgumentException("AdditionalInfo contains invalid characters!", nameof(vsAdditionalInfo));
				}
			}
			if (sSuffix == null)
				throw new ArgumentNullException(nameof(sSuffix));
			if (!sSuffix.StartsWith("."))
				throw new ArgumentException("Suffix must start with a dot character.", nameof(sSuffix));
			if (_HasInvalidFileNameChars(sSuffix))
				throw new ArgumentException("Suffix contains invalid characters!");

			return new EbicsFileName()
			{
				m_tDate = tDate,
				m_sOrderType = sOrderType,
				m_aAccount = aAccount,
				m_sSequenceID = sSequenceID,
				m_vsAdditionalInfo = vsAdditionalInfo,
				m_sSuffix = sSuffix
			};
		}


		public const string ENCRYPTEDFILENAMESUFFIX = ".cryptd";


		/// <summary>
		/// Standard names start with the date. The other variant starts with a free part and has
		/// "B" plus yyyyMMdd as its second part.
		/// </summary>
		private enum EbicsFileNameVariant
		{
			Standard, Aareal
		}

		/// <summary>
		/// Strips in a fixed order: ".cryptd" first (case-insensitive), then a leading dot, then
		/// the extension. Any early return yields a partially filled instance; the finally block
		/// stores the info parts collected so far on every exit path.
		/// </summary>
		public static EbicsFileName ParseFileName(string sFileName, EbicsFileNameStyle nFileNameStyle = EbicsFileNameStyle.Unknown)
		{
			sFileName = Path.GetFileName(sFileName);
			if (sFileName == null)
				throw new ArgumentNullException(nameof(sFileName));
			if (sFileName.Length == 0)
				throw new ArgumentException("File name must not be empty.", nameof(sFileName));

			var vAdditionalInfo = new List<string>();
			var aFileName = new EbicsFileName();
			try
			{
				if (_HasEncryptedSuffix(sFileName))
				{
					aFileName.m_fIsEncrypted = true;
					sFileName = sFileName.Substring(0, sFileName.Length - ENCRYPTEDFILENAMESUFFIX.Length);
				}
				if (sFileName.StartsWith("."))
				{
					aFileName.m_fIsHidden = true;
					sFileName = sFileName.Substring(1);
				}
				var sSuffix = Path.GetExtension(sFileName);
				if (!String.IsNullOrEmpty(sSuffix))
				{
					aFileName.m_sSuffix = sSuffix;
					sFileName = sFileName.Substring(0, sFileName.Length - sSuffix.Length);
				}
				aFileName.m_sFileName = sFileName;

				var vsParts = sFileName.Split('_');
				var nParts = vsParts.Length;
				// A name with no "_" keeps only its base name and suffix.
				if (nParts < 2)
					return aFileName;

				var nVariant = EbicsFileNameVariant.Standard;
				DateTime aDate;
				int i = 0;
				if (_TryParseDateExact(vsParts[i++], out aDate))
				{
					aFileName.m_tDate = aDate;
				}
				else
				{
					if (nParts >= 3)
					{
						var vsPart = vsParts[i];
						// Needs a 9-character part, "B" followed by a valid yyyyMMdd date. The
						// unread first part is then kept as additional info.
						if (vsPart.Length == 9 && vsPart.StartsWith("B") && _TryParseDateExact_yyyyMMdd(vsPart.Substring(1), out aDate))
						{
							i++;
							nVariant = EbicsFileNameVariant.Aareal;
							aFileName.m_tDate = aDate;
							vAdditionalInfo.Add(vsParts[0]);
						}
					}
					if (nVariant == EbicsFileNameVariant.Standard)
						return aFileName;
				}

				var sOrderType = vsParts[i++];
				// Maps order type EKO to BKA in the alternate variant only; standard names keep
				// the order type as written.
				sOrderType = _MapOrderType(nVariant, sOrderType);
				if (EbicsUtil.IsValidOrderType(sOrderType))
					aFileName.m_sOrderType = sOrderType;
				else
					return aFileName;

				// The alternate variant carries one more free part after the order type, stored as
				// info. A name that ends there returns without an account.
				if (nVariant == EbicsFileNameVariant.Aareal)
				{
					if (i < nParts)
						vAdditionalInfo.Add(vsParts[i++]);
					else
						return aFileName;
				}

				if (i >= nParts)
					return aFileName;

				// An explicit style from the caller overrides the style derived from the order
				// type.
				if (nFileNameStyle == EbicsFileNameStyle.Unknown)
					nFileNameStyle = _DeriveFileNameStyle(sOrderType);

				if (nFileNameStyle == EbicsFileNameStyle.WithAccount)
				{
					if (nVariant == EbicsFileNameVariant.Standard)
					{
						// Standard names need date, type, account, currency and sequence, so 5
						// parts. The alternate variant has two free parts but no currency part, so
						// it needs 6.
						if (nParts < 5)
							return aFileName;
					}
					else if (nVariant == EbicsFileNameVariant.Aareal)
					{
						if (nParts < 6)
							return aFileName;
					}

					aFileName.m_aAccount = _ParseAccountPart(vsParts[i++]);
					if (nVariant == EbicsFileNameVariant.Standard)
					{
						var sCurrency = vsParts[i++];
						if (!String.IsNullOrEmpty(sCurrency))
							aFileName.m_aAccount.Currency = sCurrency;
					}
					else if (nVariant == EbicsFileNameVariant.Aareal)
					{
						// The alternate variant has no currency part, so the currency is set to
						// "EUR".
						aFileName.m_aAccount.Currency = "EUR";
					}
					var sSeqNo = vsParts[i++];
					if (!String.IsNullOrEmpty(sSeqNo))
						aFileName.m_sSequenceID = sSeqNo;
				}

				// Remaining parts become additional info, after any already collected by the
				// alternate variant.
				while (i < nParts)
				{
					var sPart = vsParts[i++];
					vAdditionalInfo.Add(sPart);
				}

				return aFileName;
			}
			finally
			{
				if (vAdditionalInfo.Count > 0)
					aFileName.m_vsAdditionalInfo = vAdditionalInfo.ToArray();
			}
		}


		/// <summary>
		/// A null other sorts first. When either name lacks a sequence ID, equal dates compare as
		/// 0. Sequence IDs are compared as strings, so equal-width zero-padded IDs such as those
		/// from BuildFileName sort numerically.
		/// </summary>
		public int CompareTo(EbicsFileName aOtherFileName)
		{
			if (aOtherFileName == null)
				return 1;

			int nCompareTo = Date.CompareTo(aOtherFileName.Date);
			if (nCompareTo == 0 && !String.IsNullOrEmpty(this.SequenceID) && !String.IsNullOrEmpty(aOtherFileName.SequenceID))
				nCompareTo = this.SequenceID.CompareTo(aOtherFileName.SequenceID);
			return nCompareTo;
		}


		public override string ToString()
		{
			return this.FileSystemFileName;
		}


		/// <summary>
		/// With an account, empty currency or sequence still emit their "_" so ParseFileName finds
		/// the parts by position. IBAN X, currency EUR, sequence "000012" and info "a" give
		/// "yyyy-MM-dd_STA_X_EUR_000012_a" (date shown as its format).
		/// </summary>
		private string _BuildFileName()
		{
			var sb = new StringBuilder();

			sb.Append(m_tDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

			sb.Append("_");
			sb.Append(m_sOrderType);

			if (m_aAccount != null)
			{
				sb.Append("_");
				sb.Append(_BuildAccountPart(m_aAccount));
				sb.Append("_");
				sb.Append(m_aAccount.Currency ?? String.Empty);
				sb.Append("_");
				sb.Append(m_sSequenceID ?? String.Empty);
			}

			if (m_vsAdditionalInfo != null)
			{
				foreach (var sAdditionalInfo in m_vsAdditionalInfo)
				{
					sb.Append("_");
					sb.Append(sAdditionalInfo);
				}
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// An IBAN stands alone. Otherwise the bank code, or the BIC when there is none, is joined
		/// to the account number by "."; bank code "12345678" with account "999" gives
		/// "12345678.999".
		/// </summary>
		private static string _BuildAccountPart(EbicsAccountInfo aAccountInfo)
		{
			var sb = new StringBuilder();
			if (!String.IsNullOrEmpty(aAccountInfo.IBAN))
			{
				sb.Append(aAccountInfo.IBAN);
			}
			else
			{
				if (!String.IsNullOrEmpty(aAccountInfo.BankCode))
					sb.Append(aAccountInfo.BankCode);
				else if (!String.IsNullOrEmpty(aAccountInfo.BIC))
					sb.Append(aAccountInfo.BIC);
				if (!String.IsNullOrEmpty(aAccountInfo.AcctNo))
				{
					if (sb.Length > 0)
						sb.Append(".");
					sb.Append(aAccountInfo.AcctNo);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverses _BuildAccountPart. Without a dot the part is read as an IBAN, else a BIC, else
		/// an account number. With a dot, the left side is a BIC or bank code and the right side an
		/// IBAN or account number.
		/// </summary>
		private static EbicsAccountInfo _ParseAccountPart(string sAccountPart)
		{
			var aAccountInfo = new EbicsAccountInfo();
			var i = sAccountPart.IndexOf('.');
			if (i < 0)
			{
				var aCapturedIBAN = SepaIBAN.TryCapture(sAccountPart);
				if (!aCapturedIBAN.IsNull)
				{
					aAccountInfo.IBAN = aCapturedIBAN.IBAN;
				}
				else
				{
					var aCapturedBIC = SepaBIC.TryCapture(sAccountPart);
					if (!aCapturedBIC.IsNull)
						aAccountInfo.BIC = aCapturedBIC.BIC;
					else
						aAccountInfo.AcctNo = sAccountPart;
				}
			}
			else
			{
				var sPart1 = sAccountPart.Substring(0, i);
				var sPart2 = sAccountPart.Substring(i + 1);
				// A 13-character right side of 10 digits plus a valid currency code is split:
				// "0000000999EUR" gives account "0000000999" and currency "EUR".
				if (sPart2.Length == 13 && SepaUtil.IsNumeric(sPart2.Substring(0, 10)) && SepaUtil.IsValidCurrencyCode(sPart2.Substring(10)))
				{
					aAccountInfo.Currency = sPart2.Substring(10);
					sPart2 = sPart2.Substring(0, 10);
				}
				var aCapturedBIC = SepaBIC.TryCapture(sPart1);
				var aCapturedIBAN = SepaIBAN.TryCapture(sPart2);
				aAccountInfo.BIC = aCapturedBIC.BIC;
				aAccountInfo.BankCode = aCapturedBIC.IsNull ? sPart1 : null;
				aAccountInfo.IBAN = aCapturedIBAN.IBAN;
				aAccountInfo.AcctNo = aCapturedIBAN.IsNull ? sPart2 : null;
			}
			return aAccountInfo;
		}

		/// <summary>
		/// Only the listed order types carry the account block; every other type, known or not,
		/// gets the simple form.
		/// </summary>
		private static EbicsFileNameStyle _DeriveFileNameStyle(string sOrderType)
		{
			switch (sOrderType)
			{
				case "EKO":
					return EbicsFileNameStyle.WithAccount;

				case "BKA":
				case "STA":
				case "BKI":
				case "C52":
				case "Z52":
				case "C53":
				case "Z53":
				case "C54":
				case "C5N":
				case "VMK":
					return EbicsFileNameStyle.WithAccount;

				default:
					// Note: This will return also proprietary order types.
					return EbicsFileNameStyle.Simple;
			}
		}

		private static bool _HasEncryptedSuffix(string sFileName)
		{
			// Requires the name to be longer than the suffix, so a name that is only ".cryptd" is
			// not taken as encrypted.
			return sFileName != null && sFileName.Length > ENCRYPTEDFILENAMESUFFIX.Length && sFileName.EndsWith(ENCRYPTEDFILENAMESUFFIX, StringComparison.OrdinalIgnoreCase);
		}

		private static bool _HasInvalidFileNameChars(string s)
		{
			return s.IndexOfAny(g_vchInvalidFileNameChars) >= 0 || s.IndexOfAny(g_vchInvalidPathChars) >= 0;
		}

		/// <summary>
		/// Replaces each invalid character with "-"; a null input is passed through as null.
		/// </summary>
		private static string _ToFileNamePart(string s)
		{
			if (s == null)
				return null;
			foreach (char ch in g_vchInvalidFileNameChars)
				s = s.Replace(ch, '-');
			foreach (char ch in g_vchInvalidPathChars)
				s = s.Replace(ch, '-');
			return s;
		}

		private static bool _TryParseDateExact(string sDate, out DateTime tDate)
		{
			return _TryParseDateExact(sDate, "yyyy-MM-dd", out tDate);
		}

		private static bool _TryParseDateExact_yyyyMMdd(string sDate, out DateTime tDate)
		{
			return _TryParseDateExact(sDate, "yyyyMMdd", out tDate);
		}

		private static bool _TryParseDateExact(string sDate, string sDateFormat, out DateTime tDate)
		{
			// An exact parse with the invariant culture, so the part must match the format
			// character for character.
			return DateTime.TryParseExact(sDate, sDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out tDate);
		}

		private static string _MapOrderType(EbicsFileNameVariant nVariant, string sOrderType)
		{
			if (nVariant == EbicsFileNameVariant.Aareal)
			{
				if (sOrderType == "EKO")
					sOrderType = "BKA";
			}
			return sOrderType;
		}
	}
}
