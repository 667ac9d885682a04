namespace Galvira.Sepa;

/// <summary>
/// Content of camt.054 SEPA debit/credit notification message.
/// </summary>
/// <remarks>
/// "BankToCustomerDebitCreditNotificationV10"
/// </remarks>
public class SepaBankToCustomerDebitCreditNotification : SepaBankToCustomerMessage
{
    public SepaBankToCustomerDebitCreditNotification(
        string sMessageTag = "BkToCstmrDbtCdtNtfctn")
        : base(sMessageTag, SepaMessageType.BankToCustomerDebitCreditNotification)
    {
    }

    /// <summary>
    /// Debit/credit notifications always map to EBICS order type C54, whatever fVopOptIn is.
    /// </summary>
    internal override string GetEbicsOrderType(bool fVopOptIn) => "C54";
} // SepaBankToCustomerDebitCreditNotification
