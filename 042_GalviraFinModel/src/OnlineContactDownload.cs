/*
 * Groups a contact with an account, an account payment and a SEPA document as plain settable
 * properties.
 */
namespace Galvira.FinModel {
    //##################################################################################
    public class OnlineContactDownload {
        public OnlineContact Contact { get; set; }
        public Acct Acct { get; set; }
        public AcctPaymt Paymt { get; set; }

        public Sepa.SepaDocument Document { get; set; }
    }
}
