namespace Galvira.Sepa;

/// <summary>
/// Content of camt.052 SEPA account report message.
/// </summary>
/// <remarks>
/// "BankToCustomerAccountReportV11"
/// </remarks>
public class SepaBankToCustomerAccountReport : SepaBankToCustomerMessage
{
    public SepaBankToCustomerAccountReport(
        string sMessageTag = "BkToCstmrAcctRpt")
        : base(sMessageTag, SepaMessageType.BankToCustomerAccountReport)
    {
    }

    /// <summary>
    /// Account reports always map to EBICS order type C52; fVopOptIn does not affect the result.
    /// </summary>
    internal override string GetEbicsOrderType(bool fVopOptIn) => "C52";
} // SepaBankToCustomerAccountReport
