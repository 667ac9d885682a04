/*
 * Models the RCAP recap block: a repeating set of partial fills, followed by the ordered,
 * previously executed and remaining quantities. The three quantities are 36B quantity fields told
 * apart only by their qualifiers ORDR, PREX and REMA. The fills register as a repetitive block
 * flagged false, and the quantities as fields flagged true, in that order.
 */
namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesRecapDetails : SecuritiesBlock
	{
		public const string BLOCKNAME = "RCAP";

		public SecuritiesRecapDetails() : base(BLOCKNAME) 
		{
			AddRepetitiveBlock(m_vPartialFills, false);
			AddField(m_aOrderedQuantity, true);
			AddField(m_aPreviouslyExecutedQuantity, true);
			AddField(m_aRemainingQuantity, true);
		}

		/// <summary>
		/// Returns the collection this block registered, not a copy, so changes to it change the
		/// block.
		/// </summary>
		public SecuritiesPartialFills PartialFills
		{
			get { return m_vPartialFills; }
		}

		public SecuritiesQuantityField OrderedQuantity
		{
			get { return m_aOrderedQuantity; }
		}

		public SecuritiesQuantityField PreviouslyExecutedQuantity
		{
			get { return m_aPreviouslyExecutedQuantity; }
		}

		public SecuritiesQuantityField RemainingQuantity
		{
			get { return m_aRemainingQuantity; }
		}

		private SecuritiesPartialFills m_vPartialFills = new SecuritiesPartialFills();
		private SecuritiesQuantityField m_aOrderedQuantity = new SecuritiesQuantityField("36B", "ORDR");
		private SecuritiesQuantityField m_aPreviouslyExecutedQuantity = new SecuritiesQuantityField("36B", "PREX");
		private SecuritiesQuantityField m_aRemainingQuantity = new SecuritiesQuantityField("36B", "REMA");
	}
}
