/*
 * Holds a bank code with its BIC, replacement code and rule number, and orders entries by bank
 * code.
 */
namespace Galvira.Sepa {
    internal class SepaGermanBundesbankInfo : System.IComparable {
        public SepaGermanBundesbankInfo(string sBankCode) {
            BankCode = sBankCode;
            RuleID = -1;
        }

        public int CompareTo(object obj) {
            SepaGermanBundesbankInfo o = obj as SepaGermanBundesbankInfo;
            // Any other object is compared through its ToString text, so a plain bank-code string
            // can serve as a search key.
            var s = (o != null) ? o.BankCode : obj.ToString();
            return BankCode.CompareTo(s);
        }

        public string BankCode;
        public string BIC;
        public string NewBankCode;
        public int RuleID;
    }
}
