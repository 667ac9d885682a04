using FinTs = Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// Helper for SEPA category purpose codes.
    /// </summary>
    public static class SepaCategoryPurposeCodeConverter
    {
        public static string GetDescription(string sCtgyPurpCd)
        {
            // The code itself is always prefixed, so even unknown codes show as "CODE: " plus the
            // unknown text.
            string sDescription = sCtgyPurpCd + ": ";

            switch (sCtgyPurpCd) {
                case "CORT":
                    sDescription += Txt.Get("SepaCategoryPurposeCode_CORT");
                    break;
                case "INTC":
                    sDescription += Txt.Get("SepaCategoryPurposeCode_INTC");
                    break;
                default:
                    sDescription += Txt.Get("SepaCategoryPurposeCode_Unknown");
                    break;
            }

            return sDescription;
        }

        public static string[] GetAllCodes()
        {
            // Only CORT and INTC have their own text; every other code listed here gets the unknown
            // text in its description.
            return new string[] { "CORT", "INTC", "CHAR", "BONU", "SALA", "CBFF", "CBFR" };
        }

        public static string[] GetAllDescriptions()
        {
            string[] vCodes = GetAllCodes();
            string[] vDescriptions = new string[vCodes.Length];

            for (int i = 0; i < vCodes.Length; i++) {
                vDescriptions[i] = GetDescription(vCodes[i]);
            }

            return vDescriptions;
        }
    }
}
