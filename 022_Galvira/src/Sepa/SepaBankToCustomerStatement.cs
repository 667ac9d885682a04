namespace Galvira.Sepa;

/// <summary>
/// Content of camt.053 SEPA bank statement message.
/// </summary>
/// <remarks>
/// "BankToCustomerStatementV10"
/// </remarks>
public class SepaBankToCustomerStatement : SepaBankToCustomerMessage
{
    public SepaBankToCustomerStatement(string sMessageTag = "BkToCstmrStmt")
        : base(sMessageTag, SepaMessageType.BankToCustomerStatement)
    {
    }

    /// <summary>
    /// Statements always map to EBICS order type C53; fVopOptIn is ignored.
    /// </summary>
    internal override string GetEbicsOrderType(bool fVopOptIn) => "C53";
} // SepaBankToCustomerStatement
