/*
 * Defines the ADDINFO block, which registers one field: a 19A amount with qualifier HOLP, exposed
 * as TotalValueOfPage.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsAdditionalInfo : SecuritiesBlock
{
	public const string BLOCKNAME = "ADDINFO";

	public SecuritiesHoldingsAdditionalInfo() : base("ADDINFO")
	{
		AddField(m_aTotalValueOfPage, true);
	}

    public SecuritiesAmountField TotalValueOfPage
    {
        get
        {
            return m_aTotalValueOfPage;
        }
    }




    private SecuritiesAmountField m_aTotalValueOfPage = new SecuritiesAmountField("19A","HOLP");
}

} // namespace
