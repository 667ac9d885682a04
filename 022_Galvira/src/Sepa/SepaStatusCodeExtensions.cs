/*
 * Converts SepaStatusCode values to and from four-letter text codes and looks up a description
 * text for a code. The enum overload of GetDescription goes through ToString and then the string
 * overload, so a value with no text code yields null without any lookup.
 */
namespace Galvira.Sepa
{
	#region Static Extension Methods for enum SepaStatusCode

	public static class SepaStatusCodeExtensions
	{
		#region Public Methods

		/// <summary>
		/// Both switch statements below use these constants, so changing one changes both
		/// conversion directions.
		/// </summary>
		public const string RCVD = "RCVD";
		public const string PDNG = "PDNG";
		public const string PART = "PART";
		public const string ACTC = "ACTC";
		public const string ACCP = "ACCP";
		public const string ACWC = "ACWC";
		public const string ACSP = "ACSP";
		public const string ACCC = "ACCC";
		public const string ACSC = "ACSC";
		public const string RJCT = "RJCT";


		/// <summary>
		/// Any value without a case, such as Unknown, maps to null.
		/// </summary>
		public static string ToString(SepaStatusCode nCode)
		{
			string sCode;

			switch (nCode)
			{
				case SepaStatusCode.Received:
					sCode = RCVD;
					break;

				case SepaStatusCode.AcceptedTechnicalValidation:
					sCode = ACTC;
					break;

				case SepaStatusCode.AcceptedCustomerProfile:
					sCode = ACCP;
					break;

				case SepaStatusCode.AcceptedWithChange:
					sCode = ACWC;
					break;

				case SepaStatusCode.AcceptedSettlementInProcess:
					sCode = ACSP;
					break;

				case SepaStatusCode.AcceptedSettlementCompletedCreditorAccount:
					sCode = ACCC;
					break;

				case SepaStatusCode.AcceptedSettlementCompletedDebitorAccount:
					sCode = ACSC;
					break;

				case SepaStatusCode.Pending:
					sCode = PDNG;
					break;

				case SepaStatusCode.PartiallyAccepted:
					sCode = PART;
					break;

				case SepaStatusCode.Rejected:
					sCode = RJCT;
					break;

				default:
					sCode = null;
					break;
			}

			return sCode;
		}


		/// <summary>
		/// Matching is exact and case-sensitive, so "rcvd" gives Unknown rather than Received.
		/// </summary>
		public static SepaStatusCode FromString(string sCode)
		{
			switch (sCode)
			{
				case RCVD:
					return SepaStatusCode.Received;

				case ACTC:
					return SepaStatusCode.AcceptedTechnicalValidation;

				case ACCP:
					return SepaStatusCode.AcceptedCustomerProfile;

				case ACWC:
					return SepaStatusCode.AcceptedWithChange;

				case ACSP:
					return SepaStatusCode.AcceptedSettlementInProcess;

				case ACCC:
					return SepaStatusCode.AcceptedSettlementCompletedCreditorAccount;

				case ACSC:
					return SepaStatusCode.AcceptedSettlementCompletedDebitorAccount;

				case PDNG:
					return SepaStatusCode.Pending;

				case PART:
					return SepaStatusCode.PartiallyAccepted;

				case RJCT:
					return SepaStatusCode.Rejected;

				// Null and empty input give the enum's zero value, which is kept apart from the
				// Unknown returned for unrecognised text.
				case null:
				case "":
					return default(SepaStatusCode);

				default:
					return SepaStatusCode.Unknown;
			}
		}


		public static bool IsValid(string sSepaStatusCode)
		{
			return SepaUtil.IsAlphaNumeric(sSepaStatusCode, 4);
		}


		public static string GetDescription(string sSepaStatusCode)
		{
			if (!IsValid(sSepaStatusCode))
				return null;

			// The lookup key is the prefix plus the code, for example "ACSC" becomes
			// "SepaStatusCode_ACSC"; the IsValid check keeps strings it rejects out of the key.
			return Txt.TryGet("SepaStatusCode_" + sSepaStatusCode);
		}

		
		public static string GetDescription(SepaStatusCode nCode)
		{
			return GetDescription(SepaStatusCodeExtensions.ToString(nCode));
		}

		#endregion
	}

	#endregion
}
