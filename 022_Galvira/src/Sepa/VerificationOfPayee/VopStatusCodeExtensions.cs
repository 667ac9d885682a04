using System;

namespace Galvira.Sepa.VerificationOfPayee
{
	/// <summary>
	/// The ISO codes of the verification-of-payee transaction statuses: RCVC match, RVMC close
	/// match, RVNM no match, RVNA not applicable, PDNG pending.
	/// </summary>
	public static class VopStatusCodeExtensions
	{
		public const string RCVC = "RCVC";
		public const string RVMC = "RVMC";
		public const string RVNM = "RVNM";
		public const string RVNA = "RVNA";
		public const string PDNG = "PDNG";

		public static string ToString(VopStatusCode nCode)
		{
			switch (nCode)
			{
				case VopStatusCode.Undefined: return null;
				case VopStatusCode.Match: return RCVC;
				case VopStatusCode.CloseMatch: return RVMC;
				case VopStatusCode.NoMatch: return RVNM;
				case VopStatusCode.NotApplicable: return RVNA;
				case VopStatusCode.Pending: return PDNG;
			}
			throw new ArgumentException(string.Format("Unknown {0} value {1}!", nameof(VopStatusCode), nCode));
		}

		/// <summary>Short text of the status, as VopTransactionResult.Caption; null for Undefined.</summary>
		public static string GetCaption(this VopStatusCode nCode)
		{
			return (nCode == VopStatusCode.Undefined) ? null : Txt.Get("VopStatusCode_Caption_" + nCode);
		}

		/// <summary>The status text with the creditor name the bank gave (FinModel's payee and pay-check icons).</summary>
		public static string GetDescription(this VopStatusCode nCode, string sCreditorName)
		{
			if (nCode == VopStatusCode.Undefined)
				return null;
			string s = Txt.Get("VopStatusCode_Description_" + nCode);
			return (String.IsNullOrEmpty(sCreditorName) ? s : s + " (" + sCreditorName + ")");
		}

		/// <exception cref="ArgumentException">No verification-of-payee status code.</exception>
		public static VopStatusCode FromString(string sCode)
		{
			switch (sCode)
			{
				case null:
				case "": return VopStatusCode.Undefined;
				case RCVC: return VopStatusCode.Match;
				case RVMC: return VopStatusCode.CloseMatch;
				case RVNM: return VopStatusCode.NoMatch;
				case RVNA: return VopStatusCode.NotApplicable;
				case PDNG: return VopStatusCode.Pending;
			}
			throw new ArgumentException("Unknown code value " + sCode + "!");
		}
	}
}
