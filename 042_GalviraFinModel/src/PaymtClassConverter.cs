/*
 * Converts PaymtClass values to and from fixed text codes, with a separate display form. Unknown
 * or null text parses to ANY, so PaymtClassFromString never fails, whereas PaymtClassToString
 * returns null for values it does not map.
 */
namespace Galvira.FinModel
{
	public static class PaymtClassConverter
	{
		const string DTAUS = "DTAUS";
		const string SEPA = "SEPA";
		const string DTAZV = "DTAZV";
		const string ANY = "ANY";

		public static string PaymtClassToString(PaymtClass nClass)
		{
			switch (nClass)
			{
				case PaymtClass.DTAUS: return DTAUS;
				case PaymtClass.SEPA: return SEPA;
				case PaymtClass.DTAZV: return DTAZV;
				case PaymtClass.ANY: return ANY;
				default: return null;
			}
		}

		public static PaymtClass PaymtClassFromString(string sClass)
		{
			switch (sClass)
			{
				case DTAUS: return PaymtClass.DTAUS;
				case SEPA: return PaymtClass.SEPA;
				case DTAZV: return PaymtClass.DTAZV;
				case ANY: return PaymtClass.ANY;
				default: return PaymtClass.ANY;
			}
		}

		public static string PaymtClassToDisplayString(PaymtClass nClass)
		{
			switch (nClass)
			{
				case PaymtClass.DTAUS: return DTAUS;
				case PaymtClass.SEPA: return SEPA;
				case PaymtClass.DTAZV: return DTAZV;
				// ANY and unmapped values are shown as an empty string rather than as a code.
				default: return string.Empty;
			}
		}
	}
}
