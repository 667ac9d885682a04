/*
 * Repeated collection of sub-balance blocks, created with the block name SUBBAL.
 */
namespace Galvira.Swift.SecuritiesMarkets
{






public class SecuritiesHoldingsSubBalances : SecuritiesBlocks<SecuritiesHoldingsSubBalance>
{
	public SecuritiesHoldingsSubBalances() : base("SUBBAL")
	{
	}
}

} // namespace
