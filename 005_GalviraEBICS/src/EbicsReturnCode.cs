using System;
using System.Collections.Generic;
namespace Galvira.EBICS
{
	/// <remarks>
	/// A class to store an EBICS technical or business return code.
	/// Technical and business return codes are entirely separate
	/// enumerations that have the same number space 000000 - 999999.
	/// </remarks>
	public class EbicsReturnCode
	{
		/// <remarks>
		/// Initializes a new return code from a six digit string and a flag
		/// indicating whether this is a business return code or not.
		/// </remarks>
		public EbicsReturnCode (string sReturnCode, bool fBusinessReturnCode = false)
		{
			// A code that passes these checks is later split by ErrorClass, which parses the first
			// two characters as an integer without further checks.
			if (sReturnCode == null) {
				throw new ArgumentNullException ("sReturnCode");
			}
			// Exactly six characters are required so that ErrorClass can always take a two digit
			// prefix and so that lookups in the symbolic name tables match their six digit keys.
			if (sReturnCode.Length != 6 || !EbicsUtil.IsDigits (sReturnCode)) {
				throw new ArgumentException ("Invalid return code " + sReturnCode, "sReturnCode");
			}

			// Technical and business codes share one number space, so the flag has to be kept with
			// the digits to say which table and meaning apply.
			m_sReturnCode = sReturnCode;
			m_fBusinessReturnCode = fBusinessReturnCode;
		}

		/// <remarks>
		/// Initializes a new return code from a six digit string, a full
		/// report text, and a flag indicating whether this is a business
		/// return code or not. The full report text can have a standard
		/// prefix containing the symbolic name of this return code. If
		/// present the symbolic name and the report text are separated.
		/// Otherwise, the report text is stored as is. If the report
		/// text is null or empty, the symbolic name and report text
		/// remain null.
		/// </remarks>
		public EbicsReturnCode (string sReturnCode, string sFullReportText, bool fBusinessReturnCode = false) : this (sReturnCode, fBusinessReturnCode)
		{
			// A null or empty text leaves both the symbolic name and the report text null, so
			// ToString falls back to the lookup tables.
			if (!string.IsNullOrEmpty (sFullReportText)) {
				// A closing bracket at index 0 gives 0, so the test below only accepts a ']' that
				// comes after the opening '['.
				int nEndBracket = sFullReportText.IndexOf (']');
				// Indexing [0] is safe because the text is known to be non-empty here. A text that
				// does not start with '[' is kept whole, even if it has a ']' later on.
				if (sFullReportText[0] == '[' && nEndBracket > 0) {
					// symbolic name extracted from ReportText
					this.m_sSymbolicName = sFullReportText.Substring (1, nEndBracket - 1).Trim ();
					// For example "[EBICS_OK] OK" gives the symbolic name "EBICS_OK" and the
					// report text "OK". For "[]", the name is empty and ToString looks it up
					// again.
					this.m_sReportText = sFullReportText.Substring (nEndBracket + 1).Trim ();
				}
				else {
					// default to taking the ReportText literally
					this.m_sSymbolicName = null;
					// Without a bracketed prefix there is no symbolic name, and ToString looks it
					// up from the code.
					this.m_sReportText = sFullReportText.Trim ();
				}
			}
		}

		/// <summary>
		/// Creates a technical return code that may hold a full report text.
		/// </summary>
		public static EbicsReturnCode Technical (string sReturnCode, string sFullReportText = null)
		{
			// Goes through the report text constructor, so a "[NAME] text" prefix is split the
			// same way as for direct construction.
			return new EbicsReturnCode (sReturnCode, sFullReportText);
		}

		/// <summary>
		/// Creates a business return code without a report text.
		/// </summary>
		public static EbicsReturnCode Business (string sReturnCode)
		{
			// The cast selects the constructor that takes a report text. Because the text is null,
			// the symbolic name and the report text both stay null.
			return new EbicsReturnCode (sReturnCode, null as string, true);
		}

		/// <summary>
		/// Obtains a symbolic name for a technical or business return code.
		/// </summary>
		public static string GetSymbolicName (string sReturnCode, bool fBusinessReturnCode)
		{
			// The two tables must stay separate because some numbers have different meanings. For
			// example, 091002 is EBICS_INVALID_USER_OR_USER_STATE as a technical code but
			// EBICS_DOWNLOAD_UNSIGNED_ONLY as a business code. Alias constants with a repeated
			// value, such as EBICS_INVALID_ORDER_IDENTIFIER, are not listed, because a second
			// entry with the same key would make the initializer throw.
			string sSymbolicName;
			(fBusinessReturnCode ? g_vBusinessSymbolicNames : g_vTechnicalSymbolicNames).TryGetValue (sReturnCode, out sSymbolicName);
			// Returns null for a code that is not in the chosen table. TryGetValue leaves the out
			// value at its default.
			return sSymbolicName;
		}

		/// <summary>
		/// Returns the localized report text for a given symbolic name, or null if none is available.
		/// </summary>
		public static string GetReportText (string sSymbolicName, bool fBusinessReturnCode)
		{
			// The lookup uses the symbolic name only. When no name is known, ToString passes the
			// six digit code in its place.
			return Txt.TryGet (sSymbolicName);
		}

		/// <summary>
		/// Flag indicating a business return code as opposed to a technical return code.
		/// </summary>
		public bool BusinessReturnCode {
			get { return m_fBusinessReturnCode; }
		}

		/// <summary>
		/// Returns the code as six numeric digit string, the first two of which determine the error class.
		/// </summary>
		public string ReturnCode {
			get { return m_sReturnCode; }
		}

		/// <summary>
		/// The error class is determined by the first two digits of the six digit return code.
		/// </summary>
		public EbicsErrorClass ErrorClass {
			get {
				// The constructor's length and digit checks make this parse valid. For example,
				// "091010" gives 9, "061001" gives 6 and "031001" gives 3.
				int iClass = int.Parse (m_sReturnCode.Substring (0, 2));
				// The class 00 covers EBICS_OK.
				if (iClass == 0) {
					return EbicsErrorClass.Information;
				}
				else if (iClass == 1) {
					return EbicsErrorClass.Note;
				}
				else if (iClass >= 2 && iClass <= 3) {
					return EbicsErrorClass.Warning;
				}
				else if (iClass >= 4 && iClass <= 6) {
					return EbicsErrorClass.RecoverableError;
				}
				else {
					// Class 07 and every class of 09 and above land here, for example 091010
					// EBICS_INVALID_XML.
					return EbicsErrorClass.NonRecoverableError;
				}
			}
		}

		/// <summary>
		/// True only for the EBICS_OK return code.
		/// </summary>
		public bool OK {
			// This compares digits only, so a business "000000" also counts as OK.
			get { return m_sReturnCode == EBICS_OK; }
		}

		/// <summary>
		/// True for all return codes whose error class is below the recoverable error class.
		/// </summary>
		public bool Success {
			// Information, Note and Warning (classes 00 to 03) count as success. This depends on
			// the declaration order of EbicsErrorClass.
			get { return ErrorClass < EbicsErrorClass.RecoverableError; }
		}

		/// <summary>
		/// This is the exact complement of Success for every valid code.
		/// </summary>
		public bool Error {
			get { return ErrorClass >= EbicsErrorClass.RecoverableError; }
		}

		public bool NoData {
			// 090005 is class 09 and therefore an Error. The business flag check keeps a technical
			// code with the same digits from being read as "no data".
			get { return m_fBusinessReturnCode && m_sReturnCode == EBICS_NO_DOWNLOAD_DATA_AVAILABLE; }
		}

		public bool SuccessOrNoData {
			// This is needed because NoData codes fail Success: class 09 is above the success
			// range.
			get { return Success || NoData; }
		}

		/// <summary>
		/// An optional symbolic name associated with this return code. Can be null.
		/// </summary>
		public string SymbolicName {
			get { return m_sSymbolicName; }
		}

		/// <summary>
		/// An optional but localized report text associated with this return code. Can be null.
		/// </summary>
		public string ReportText {
			get { return m_sReportText; }
		}

		/// <summary>
		/// Returns "[" + symbolic_name + "] " + report_text if report_text is not null or empty, otherwise "[" + symbolic_name + "]".
		/// Missing symbolic names and report texts are looked up; if no symbolic name is found, the return code itself is used.
		/// </summary>
		public override string ToString ()
		{
			// The fields are copied into locals so that the lookups never change the instance.
			string sSymbolicName = m_sSymbolicName;
			string sReportText = m_sReportText;

			// The symbolic name must be resolved before the report text, because the report text
			// is looked up by name.
			if (string.IsNullOrEmpty (sSymbolicName)) {
				sSymbolicName = GetSymbolicName (m_sReturnCode, m_fBusinessReturnCode);
			}
			// An unknown code falls back to its six digits, for example "[091999]".
			if (string.IsNullOrEmpty (sSymbolicName)) {
				sSymbolicName = m_sReturnCode;
			}
			// A report text taken from the server takes precedence over the looked up text.
			if (string.IsNullOrEmpty (sReportText)) {
				sReportText = GetReportText (sSymbolicName, m_fBusinessReturnCode);
			}
			// Without any text, the output is just the bracketed name, with no trailing space.
			if (string.IsNullOrEmpty (sReportText)) {
				return "[" + sSymbolicName + "]";
			} else {
				return "[" + sSymbolicName + "] " + sReportText;
			}
		}

		/// <summary>
		/// Flag indicating a business return code.
		/// </summary>
		private readonly bool m_fBusinessReturnCode;
		/// <summary>
		/// The six digit return code.
		/// </summary>
		private readonly string m_sReturnCode;
		/// <summary>
		/// The optional symbolic name.
		/// </summary>
		private readonly string m_sSymbolicName;
		/// <summary>
		/// The optional report text.
		/// </summary>
		private readonly string m_sReportText;

		/// <summary>
		/// Predefined technical return codes defined by the EBICS specification.
		/// </summary>
		private static readonly Dictionary<string, string> g_vTechnicalSymbolicNames = new Dictionary<string, string> () {
			{ EBICS_OK, "EBICS_OK" },

			{ EBICS_DOWNLOAD_POSTPROCESS_DONE, "EBICS_DOWNLOAD_POSTPROCESS_DONE" },
			{ EBICS_DOWNLOAD_POSTPROCESS_SKIPPED, "EBICS_DOWNLOAD_POSTPROCESS_SKIPPED" },
			{ EBICS_TX_SEGMENT_NUMBER_UNDERRUN, "EBICS_TX_SEGMENT_NUMBER_UNDERRUN" },
			{ EBICS_ORDER_PARAMS_IGNORED, "EBICS_ORDER_PARAMS_IGNORED" },

			{ EBICS_AUTHENTICATION_FAILED, "EBICS_AUTHENTICATION_FAILED" },
			{ EBICS_INVALID_REQUEST, "EBICS_INVALID_REQUEST" },
			{ EBICS_INTERNAL_ERROR, "EBICS_INTERNAL_ERROR" },
			{ EBICS_TX_RECOVERY_SYNC, "EBICS_TX_RECOVERY_SYNC" },

			{ EBICS_INVALID_USER_OR_USER_STATE, "EBICS_INVALID_USER_OR_USER_STATE" },
			{ EBICS_USER_UNKNOWN, "EBICS_USER_UNKNOWN" },
			{ EBICS_INVALID_USER_STATE, "EBICS_INVALID_USER_STATE" },
			{ EBICS_INVALID_ORDER_TYPE, "EBICS_INVALID_ORDER_TYPE" },
			{ EBICS_UNSUPPORTED_ORDER_TYPE, "EBICS_UNSUPPORTED_ORDER_TYPE" },
			{ EBICS_DISTRIBUTED_SIGNATURE_AUTHORISATION_FAILED, "EBICS_DISTRIBUTED_SIGNATURE_AUTHORISATION_FAILED" },
			{ EBICS_BANK_PUBKEY_UPDATE_REQUIRED, "EBICS_BANK_PUBKEY_UPDATE_REQUIRED" },
			{ EBICS_SEGMENT_SIZE_EXCEEDED, "EBICS_SEGMENT_SIZE_EXCEEDED" },
			{ EBICS_INVALID_XML, "EBICS_INVALID_XML" },
			{ EBICS_INVALID_HOST_ID, "EBICS_INVALID_HOST_ID" },

			{ EBICS_TX_UNKNOWN_TXID, "EBICS_TX_UNKNOWN_TXID" },
			{ EBICS_TX_ABORT, "EBICS_TX_ABORT" },
			{ EBICS_TX_MESSAGE_REPLAY, "EBICS_TX_MESSAGE_REPLAY" },
			{ EBICS_TX_SEGMENT_NUMBER_EXCEEDED, "EBICS_TX_SEGMENT_NUMBER_EXCEEDED" },

			{ EBICS_INVALID_ORDER_PARAMS, "EBICS_INVALID_ORDER_PARAMS" },
			{ EBICS_INVALID_REQUEST_CONTENT, "EBICS_INVALID_REQUEST_CONTENT" },
			{ EBICS_MAX_ORDER_DATA_SIZE_EXCEEDED, "EBICS_MAX_ORDER_DATA_SIZE_EXCEEDED" },
			{ EBICS_MAX_SEGMENTS_EXCEEDED, "EBICS_MAX_SEGMENTS_EXCEEDED" },
			{ EBICS_MAX_TRANSACTIONS_EXCEEDED, "EBICS_MAX_TRANSACTIONS_EXCEEDED" },
			{ EBICS_PARTNER_ID_MISMATCH, "EBICS_PARTNER_ID_MISMATCH" },
			{ EBICS_INCOMPATIBLE_ORDER_ATTRIBUTE, "EBICS_INCOMPATIBLE_ORDER_ATTRIBUTE" },
			{ EBICS_ORDER_ALREADY_EXISTS, "EBICS_ORDER_ALREADY_EXISTS" }
		};

		/// <summary>
		/// Predefined business return codes defined by the EBICS specification.
		/// </summary>
		private static readonly Dictionary<string, string> g_vBusinessSymbolicNames = new Dictionary<string, string> () {
			{ EBICS_OK, "EBICS_OK" },

			{ EBICS_NO_ONLINE_CHECKS, "EBICS_NO_ONLINE_CHECKS" },
			{ EBICS_DOWNLOAD_SIGNED_ONLY, "EBICS_DOWNLOAD_SIGNED_ONLY" },
			{ EBICS_DOWNLOAD_UNSIGNED_ONLY, "EBICS_DOWNLOAD_UNSIGNED_ONLY" },

			{ EBICS_AUTHORISATION_ORDER_TYPE_FAILED, "EBICS_AUTHORISATION_ORDER_TYPE_FAILED" },
			{ EBICS_INVALID_ORDER_DATA_FORMAT, "EBICS_INVALID_ORDER_DATA_FORMAT" },
			{ EBICS_NO_DOWNLOAD_DATA_AVAILABLE, "EBICS_NO_DOWNLOAD_DATA_AVAILABLE" },

			{ EBICS_UNSUPPORTED_REQUEST_FOR_ORDER_INSTANCE, "EBICS_UNSUPPORTED_REQUEST_FOR_ORDER_INSTANCE" },
			{ EBICS_RECOVERY_NOT_SUPPORTED, "EBICS_RECOVERY_NOT_SUPPORTED" },
			{ EBICS_INVALID_SIGNATURE_FILE_FORMAT, "EBICS_INVALID_SIGNATURE_FILE_FORMAT" },
			{ EBICS_ORDERID_UNKNOWN, "EBICS_ORDERID_UNKNOWN" },
			{ EBICS_ORDERID_ALREADY_EXISTS, "EBICS_ORDERID_ALREADY_EXISTS" },
			{ EBICS_PROCESSING_ERROR, "EBICS_PROCESSING_ERROR" },
			{ EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE, "EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE" },
			{ EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION, "EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION" },
			{ EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION, "EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION" },
			{ EBICS_KEYMGMT_KEYLENGTH_ERROR_SIGNATURE, "EBICS_KEYMGMT_KEYLENGTH_ERROR_SIGNATURE" },
			{ EBICS_KEYMGMT_KEYLENGTH_ERROR_AUTHENTICATION, "EBICS_KEYMGMT_KEYLENGTH_ERROR_AUTHENTICATION" },
			{ EBICS_KEYMGMT_KEYLENGTH_ERROR_ENCRYPTION, "EBICS_KEYMGMT_KEYLENGTH_ERROR_ENCRYPTION" },
			{ EBICS_KEYMGMT_NO_X509_SUPPORT, "EBICS_KEYMGMT_NO_X509_SUPPORT" },
			{ EBICS_X509_CERTIFICATE_EXPIRED, "EBICS_X509_CERTIFICATE_EXPIRED" },
			{ EBICS_X509_CERTIFICATE_NOT_VALID_YET, "EBICS_X509_CERTIFICATE_NOT_VALID_YET" },
			{ EBICS_X509_WRONG_KEY_USAGE, "EBICS_X509_WRONG_KEY_USAGE" },
			{ EBICS_X509_WRONG_ALGORITHM, "EBICS_X509_WRONG_ALGORITHM" },
			{ EBICS_X509_INVALID_THUMBPRINT, "EBICS_X509_INVALID_THUMBPRINT" },
			{ EBICS_X509_CTL_INVALID, "EBICS_X509_CTL_INVALID" },
			{ EBICS_X509_UNKNOWN_CERTIFICATE_AUTHORITY, "EBICS_X509_UNKNOWN_CERTIFICATE_AUTHORITY" },
			{ EBICS_X509_INVALID_POLICY, "EBICS_X509_INVALID_POLICY" },
			{ EBICS_X509_INVALID_BASIC_CONSTRAINTS, "EBICS_X509_INVALID_BASIC_CONSTRAINTS" },
			{ EBICS_ONLY_X509_SUPPORT, "EBICS_ONLY_X509_SUPPORT" },
			{ EBICS_KEYMGMT_DUPLICATE_KEY, "EBICS_KEYMGMT_DUPLICATE_KEY" },
			{ EBICS_CERTIFICATES_VALIDATION_ERROR, "EBICS_CERTIFICATES_VALIDATION_ERROR" },

			{ EBICS_SIGNATURE_VERIFICATION_FAILED, "EBICS_SIGNATURE_VERIFICATION_FAILED" },
			{ EBICS_ACCOUNT_AUTHORISATION_FAILED, "EBICS_ACCOUNT_AUTHORISATION_FAILED" },
			{ EBICS_AMOUNT_CHECK_FAILED, "EBICS_AMOUNT_CHECK_FAILED" },
			{ EBICS_SIGNER_UNKNOWN, "EBICS_SIGNER_UNKNOWN" },
			{ EBICS_INVALID_SIGNER_STATE, "EBICS_INVALID_SIGNER_STATE" },
			{ EBICS_DUPLICATE_SIGNATURE, "EBICS_DUPLICATE_SIGNATURE" }
		};
		/// <summary>
		/// EBICS return code: EBICS OK.
		/// </summary>
		public const string EBICS_OK = "000000";
		/// <summary>
		/// EBICS return code: Download post-processing has been successfully completed (OrderData element absent).
		/// </summary>
		public const string EBICS_DOWNLOAD_POSTPROCESS_DONE = "011000";
		/// <summary>
		/// EBICS return code: Download post-processing has been ignored by the receiver (no response necessary).
		/// </summary>
		public const string EBICS_DOWNLOAD_POSTPROCESS_SKIPPED = "011001";
		/// <summary>
		/// EBICS return code: Initialization segment processed, further segments expected.
		/// </summary>
		public const string EBICS_TX_SEGMENT_NUMBER_UNDERRUN = "011101";
		/// <summary>
		/// EBICS return code: At least one request parameter was ignored by the receiver.
		/// </summary>
		public const string EBICS_ORDER_PARAMS_IGNORED = "031001";
		/// <summary>
		/// EBICS return code: The authentication signature could not be verified.
		/// </summary>
		public const string EBICS_AUTHENTICATION_FAILED = "061001";
		/// <summary>
		/// EBICS return code: Invalid request (e.g. invalid ID).
		/// </summary>
		public const string EBICS_INVALID_REQUEST = "061002";
		/// <summary>
		/// EBICS return code: A technical error has occurred on the receiver's end.
		/// </summary>
		public const string EBICS_INTERNAL_ERROR = "061099";
		/// <summary>
		/// EBICS return code: Request for distributed upload transaction recovery. Synchronization necessary.
		/// </summary>
		public const string EBICS_TX_RECOVERY_SYNC = "061101";
		/// <summary>
		/// EBICS return code: Invalid user or user status.
		/// </summary>
		public const string EBICS_INVALID_USER_OR_USER_STATE = "091002";
		/// <summary>
		/// EBICS return code: Unknown customer, subscriber, or user ID.
		/// </summary>
		public const string EBICS_USER_UNKNOWN = "091003";
		/// <summary>
		/// EBICS return code: Invalid user status.
		/// </summary>
		public const string EBICS_INVALID_USER_STATE = "091004";
		/// <summary>
		/// EBICS return code: Invalid order type or order parameters.
		/// </summary>
		public const string EBICS_INVALID_ORDER_TYPE = "091005";
		/// <summary>
		/// EBICS return code: Alternative for EBICS_INVALID_ORDER_TYPE.
		/// </summary>
		public const string EBICS_INVALID_ORDER_IDENTIFIER = "091005";
		/// <summary>
		/// EBICS return code: Unsupported order type.
		/// </summary>
		public const string EBICS_UNSUPPORTED_ORDER_TYPE = "091006";
		/// <summary>
		/// EBICS return code: Alternative for EBICS_UNSUPPORTED_ORDER_TYPE.
		/// </summary>
		public const string EBICS_UNSUPPORTED_ORDER_IDENTIFIER = "091006";
		/// <summary>
		/// EBICS return code: Distributed signature: Collective signature is incomplete.
		/// </summary>
		public const string EBICS_DISTRIBUTED_SIGNATURE_AUTHORISATION_FAILED = "091007";
		/// <summary>
		/// EBICS return code: Public key update requested.
		/// </summary>
		public const string EBICS_BANK_PUBKEY_UPDATE_REQUIRED = "091008";
		/// <summary>
		/// EBICS return code: Requested segment size exceeds the server's maximum segment size.
		/// </summary>
		public const string EBICS_SEGMENT_SIZE_EXCEEDED = "091009";
		/// <summary>
		/// EBICS return code: Invalid XML.
		/// </summary>
		public const string EBICS_INVALID_XML = "091010";
		/// <summary>
		/// EBICS return code: Invalid Host ID.
		/// </summary>
		public const string EBICS_INVALID_HOST_ID = "091011";
		/// <summary>
		/// EBICS return code: Unknown transaction ID.
		/// </summary>
		public const string EBICS_TX_UNKNOWN_TXID = "091101";
		/// <summary>
		/// EBICS return code: Transaction abort. The transaction has been aborted.
		/// </summary>
		public const string EBICS_TX_ABORT = "091102";
		/// <summary>
		/// EBICS return code: Transaction initialization failed because an initialization segment is being replayed.
		/// </summary>
		public const string EBICS_TX_MESSAGE_REPLAY = "091103";
		/// <summary>
		/// EBICS return code: Segment number exceeds the transaction's segment number counter.
		/// </summary>
		public const string EBICS_TX_SEGMENT_NUMBER_EXCEEDED = "091104";
		/// <summary>
		/// EBICS return code: Order parameters are invalid (e.g. invalid currency).
		/// </summary>
		public const string EBICS_INVALID_ORDER_PARAMS = "091112";
		/// <summary>
		/// EBICS return code: Invalid request content.
		/// </summary>
		public const string EBICS_INVALID_REQUEST_CONTENT = "091113";
		/// <summary>
		/// EBICS return code: Maximum order data size exceeded.
		/// </summary>
		public const string EBICS_MAX_ORDER_DATA_SIZE_EXCEEDED = "091117";
		/// <summary>
		/// EBICS return code: Segment number of the initialization segment exceeds the maximum number of segments supported by the bank's system.
		/// </summary>
		public const string EBICS_MAX_SEGMENTS_EXCEEDED = "091118";
		/// <summary>
		/// EBICS return code: Maximum number of concurrent upload transactions exceeded.
		/// </summary>
		public const string EBICS_MAX_TRANSACTIONS_EXCEEDED = "091119";
		/// <summary>
		/// EBICS return code: PartnerId mismatch (= different PartnerIDs within a distributed-signature upload transaction).
		/// </summary>
		public const string EBICS_PARTNER_ID_MISMATCH = "091120";
		/// <summary>
		/// EBICS return code: Incompatible order attributes (e.g. [FUL/DZHNN], [DZHNN/OZHNN])
		/// </summary>
		public const string EBICS_INCOMPATIBLE_ORDER_ATTRIBUTE = "091121";
		/// <summary>
		/// EBICS return code: Upload order with the given OrderID already exists and is not yet complete.
		/// </summary>
		public const string EBICS_ORDER_ALREADY_EXISTS = "091122";
		/// <summary>
		/// EBICS return code: No online verification has been executed in the EBICS protocol.
		/// </summary>
		public const string EBICS_NO_ONLINE_CHECKS = "011301";
		/// <summary>
		/// EBICS return code: A signed order has been requested with option DZHNN.
		/// </summary>
		public const string EBICS_DOWNLOAD_SIGNED_ONLY = "091001";
		/// <summary>
		/// EBICS return code: An unsigned order has been requested with option OZHNN.
		/// </summary>
		public const string EBICS_DOWNLOAD_UNSIGNED_ONLY = "091002";
		/// <summary>
		/// EBICS return code: Authorisation for the order type failed.
		/// </summary>
		public const string EBICS_AUTHORISATION_ORDER_TYPE_FAILED = "090003";
		/// <summary>
		/// EBICS return code: Alternative for EBICS_AUTHORISATION_ORDER_TYPE_FAILED.
		/// </summary>
		public const string EBICS_AUTHORISATION_ORDER_IDENTIFIER_FAILED = "090003";
		/// <summary>
		/// EBICS return code: Incorrect format of the order data.
		/// </summary>
		public const string EBICS_INVALID_ORDER_DATA_FORMAT = "090004";
		/// <summary>
		/// EBICS return code: No order data (e.g. statement) is available in the system.
		/// </summary>
		public const string EBICS_NO_DOWNLOAD_DATA_AVAILABLE = "090005";
		/// <summary>
		/// EBICS return code: The bank's system does not support this request for an order instance.
		/// </summary>
		public const string EBICS_UNSUPPORTED_REQUEST_FOR_ORDER_INSTANCE = "090006";
		/// <summary>
		/// EBICS return code: EBICS recovery not possible.
		/// </summary>
		public const string EBICS_RECOVERY_NOT_SUPPORTED = "091105";
		/// <summary>
		/// EBICS return code: Invalid signature file format.
		/// </summary>
		public const string EBICS_INVALID_SIGNATURE_FILE_FORMAT = "091111";
		/// <summary>
		/// EBICS return code: The OrderID assigned by the bank's system is unknown.
		/// </summary>
		public const string EBICS_ORDERID_UNKNOWN = "091114";
		/// <summary>
		/// EBICS return code: The OrderID assigned by the bank's system already exists.
		/// </summary>
		public const string EBICS_ORDERID_ALREADY_EXISTS = "091115";
		/// <summary>
		/// EBICS return code: Error when processing the order data.
		/// </summary>
		public const string EBICS_PROCESSING_ERROR = "091116";
		/// <summary>
		/// EBICS return code: The version of the signature key is not supported.
		/// </summary>
		public const string EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE = "091201";
		/// <summary>
		/// EBICS return code: The version of the authentication key is not supported.
		/// </summary>
		public const string EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION = "091202";
		/// <summary>
		/// EBICS return code: The version of the encryption key is not supported.
		/// </summary>
		public const string EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION = "091203";
		/// <summary>
		/// EBICS return code: The signature key length is insufficient.
		/// </summary>
		public const string EBICS_KEYMGMT_KEYLENGTH_ERROR_SIGNATURE = "091204";
		/// <summary>
		/// EBICS return code: The authentication key length is insufficient.
		/// </summary>
		public const string EBICS_KEYMGMT_KEYLENGTH_ERROR_AUTHENTICATION = "091205";
		/// <summary>
		/// EBICS return code: The encryption key length is insufficient.
		/// </summary>
		public const string EBICS_KEYMGMT_KEYLENGTH_ERROR_ENCRYPTION = "091206";
		/// <summary>
		/// EBICS return code: X509 data is not supported.
		/// </summary>
		public const string EBICS_KEYMGMT_NO_X509_SUPPORT = "091207";
		/// <summary>
		/// EBICS return code: The X509 certificate is expired.
		/// </summary>
		public const string EBICS_X509_CERTIFICATE_EXPIRED = "091208";
		/// <summary>
		/// EBICS return code: The X509 certificate is not valid yet.
		/// </summary>
		public const string EBICS_X509_CERTIFICATE_NOT_VALID_YET = "091209";
		/// <summary>
		/// EBICS return code: The X509 certificate does not support the requested key usage.
		/// </summary>
		public const string EBICS_X509_WRONG_KEY_USAGE = "091210";
		/// <summary>
		/// EBICS return code: Wrong algorithm used in the X509 certificate.
		/// </summary>
		public const string EBICS_X509_WRONG_ALGORITHM = "091211";
		/// <summary>
		/// EBICS return code: The thumbprint does not match the expected value.
		/// </summary>
		public const string EBICS_X509_INVALID_THUMBPRINT = "091212";
		/// <summary>
		/// EBICS return code: The X509 certificate trust list (CTL) is invalid.
		/// </summary>
		public const string EBICS_X509_CTL_INVALID = "091213";
		/// <summary>
		/// EBICS return code: The X509 certificate is issued by an unknown authority.
		/// </summary>
		public const string EBICS_X509_UNKNOWN_CERTIFICATE_AUTHORITY = "091214";
		/// <summary>
		/// EBICS return code: The X509 certificate does not match the expected validation policy.
		/// </summary>
		public const string EBICS_X509_INVALID_POLICY = "091215";
		/// <summary>
		/// EBICS return code: The X509 certificate has invalid basic constraints.
		/// </summary>
		public const string EBICS_X509_INVALID_BASIC_CONSTRAINTS = "091216";
		/// <summary>
		/// EBICS return code: The server only supports X509 keys.
		/// </summary>
		public const string EBICS_ONLY_X509_SUPPORT = "091217";
		/// <summary>
		/// EBICS return code: Duplicate key.
		/// </summary>
		public const string EBICS_KEYMGMT_DUPLICATE_KEY = "091218";
		/// <summary>
		/// EBICS return code: Certificates validation error.
		/// </summary>
		public const string EBICS_CERTIFICATES_VALIDATION_ERROR = "091219";
		/// <summary>
		/// EBICS return code: The verification of a signature provided by the customer has been unsuccessful.
		/// </summary>
		public const string EBICS_SIGNATURE_VERIFICATION_FAILED = "091301";
		/// <summary>
		/// EBICS return code: Authorisation of the originator of an order by means of the signatures received failed for account-related reasons.
		/// </summary>
		public const string EBICS_ACCOUNT_AUTHORISATION_FAILED = "091302";
		/// <summary>
		/// EBICS return code: The user's limit has been exceeded.
		/// </summary>
		public const string EBICS_AMOUNT_CHECK_FAILED = "091303";
		/// <summary>
		/// EBICS return code: The signer (customer identifier) is unknown.
		/// </summary>
		public const string EBICS_SIGNER_UNKNOWN = "091304";
		/// <summary>
		/// EBICS return code: The signer or the signer status does not permit the execution of the order.
		/// </summary>
		public const string EBICS_INVALID_SIGNER_STATE = "091305";
		/// <summary>
		/// EBICS return code: The order has already been signed by the user (customer identifier).
		/// </summary>
		public const string EBICS_DUPLICATE_SIGNATURE = "091306";
	}

}
