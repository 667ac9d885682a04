/*
 * Converts PayeeTypes values to and from short stored codes, and looks up a localized description
 * for each one. The three switches have to be kept in step whenever a type is added.
 */
namespace Galvira.FinModel
{
    public static class PayeeTypeConverter
    {
        /// <summary>
        /// Only the four listed values have a code. Any other value, such as Null, yields null.
        /// </summary>
        public static string ToCode(PayeeTypes nPayeeType)
        {
            switch (nPayeeType)
            {
                case PayeeTypes.Payee:
                    return "Payee";
                case PayeeTypes._LegacyMandate:
                    return "Mandate";
                case PayeeTypes.Auto:
                    return "Auto";
                case PayeeTypes.Acct:
                    return "Acct";
            }
            return null;
        }


        /// <summary>
        /// Works the other way from ToCode. "Mandate" maps back to _LegacyMandate, and an unknown
        /// string or null gives PayeeTypes.Null rather than throwing.
        /// </summary>
        public static PayeeTypes FromCode(string sPayeeType)
        {
            switch (sPayeeType)
            {
                case "Payee":
                    return PayeeTypes.Payee;
                case "Mandate":
                    return PayeeTypes._LegacyMandate;
                case "Auto":
                    return PayeeTypes.Auto;
                case "Acct":
                    return PayeeTypes.Acct;
            }
            return PayeeTypes.Null;
        }


        /// <summary>
        /// The text comes from Txt under one key per type. Values not listed give null.
        /// </summary>
        public static string GetDescription(PayeeTypes nPayeeType)
        {
            switch (nPayeeType)
            {
                case PayeeTypes.Payee:
                    return Txt.Get("PayeeType_Payee");
                case PayeeTypes._LegacyMandate:
                    return Txt.Get("PayeeType_Mandate");
                case PayeeTypes.Auto:
                    return Txt.Get("PayeeType_Auto");
                case PayeeTypes.Acct:
                    return Txt.Get("PayeeType_Acct");
            }
            return null;
        }
    }
}
