/*
 * Repeated collection of holding instrument blocks, created with the block name FIN.
 */
namespace Galvira.Swift.SecuritiesMarkets
{






public class SecuritiesHoldingsFinancialInstruments : SecuritiesBlocks<SecuritiesHoldingsFinancialInstrument>
{
	public SecuritiesHoldingsFinancialInstruments() : base("FIN")
	{
	}
}

} // namespace
