/*
 * Defines one SUBBAL block for a sub-balance. It registers, in order, a 93C balance created
 * without a qualifier, a 94C SAFE place of safekeeping and the 70C sub-balance narrative.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsSubBalance : SecuritiesBlock
{
	public const string BLOCKNAME = "SUBBAL";

	/// <summary>
	/// The block name matches the name SecuritiesHoldingsSubBalances is built with.
	/// </summary>
	public SecuritiesHoldingsSubBalance() : base("SUBBAL")
	{
		AddField(m_aBalance, true);
		AddField(m_aPlaceOfSafekeeping, false);
		AddField(m_aSubBalanceDetailsNarrative, false);
	}

    public SecuritiesBalanceField Balance
    {
        get
        {
            return m_aBalance;
        }
    }

    public SecuritiesPlaceCountryField PlaceOfSafekeeping
    {
        get
        {
            return m_aPlaceOfSafekeeping;
        }
    }

    public SecuritiesHoldingsSubBalanceNarrativeField SubBalanceDetailsNarrative
    {
        get
        {
            return m_aSubBalanceDetailsNarrative;
        }
    }




    /// <summary>
    /// The null qualifier is passed to the balance field as it is, so this block fixes no qualifier
    /// for it.
    /// </summary>
    private SecuritiesBalanceField m_aBalance = new SecuritiesBalanceField("93C",null);
    private SecuritiesPlaceCountryField m_aPlaceOfSafekeeping = new SecuritiesPlaceCountryField("94C","SAFE");
    private SecuritiesHoldingsSubBalanceNarrativeField m_aSubBalanceDetailsNarrative = new SecuritiesHoldingsSubBalanceNarrativeField();
}

} // namespace
