/*
 * Builds the general block of a holdings statement. It registers preparation date, statement date
 * and safekeeping account, and when written emits them between fixed-value fields.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsGeneralBlock : SecuritiesGeneralBlock
{
	public SecuritiesHoldingsGeneralBlock(SecuritiesStatementOfHoldings aMessage)
	{
		AddField(this.PreparationDate, false);
		AddField(m_aStatementDate, true);
		AddField(this.SafekeepingAccount, true);

		// The message is kept so WriteSequence can read its holdings.
		m_aMessage = aMessage;
	}

    public SecuritiesDateTimeField StatementDate
    {
        get
        {
            return m_aStatementDate;
        }
    }



    public override void WriteSequence(SwiftWriter aWriter)
    {
        aWriter.WriteStartOfBlock(this.BlockName);
            aWriter.WriteField("28E", "1/ONLY");
            aWriter.WriteField("20C", "SEME", "NONREF");
            aWriter.WriteField("23G", "NEWM");
            aWriter.WriteField(this.PreparationDate, false);
            aWriter.WriteField(m_aStatementDate, true);
            aWriter.WriteField("22F", "STTY", "CUST");
            aWriter.WriteField(this.SafekeepingAccount, true);
            // The 17B ACTI value is Y when the owning message has at least one holding at write
            // time, otherwise N.
            aWriter.WriteField("17B", "ACTI", (m_aMessage.Holdings.Count > 0) ? "Y" : "N");
        aWriter.WriteEndOfBlock(this.BlockName);
    }




    private SecuritiesStatementOfHoldings m_aMessage;

    private SecuritiesDateTimeField m_aStatementDate = new SecuritiesDateTimeField("98a","STAT");
}

} // namespace
