/*
 * Defines the PAFILL partial-fill block: a quantity qualified PAFI, a deal price, a type-of-price
 * indicator, a trade date and a place of trade. It also defines SecuritiesPartialFills, a
 * repeating collection of these blocks keyed by the same block name. Fields are registered with
 * the base in constructor order, the first two flagged true and the rest false.
 */
namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPartialFill : SecuritiesBlock
	{
		public const string BLOCKNAME = "PAFILL";
		public SecuritiesPartialFill() : base(BLOCKNAME) 
		{
			AddField(m_aQuantity, true);
			AddField(m_aDealPrice, true);
			AddField(m_aTypeOfPriceIndicator, false);
			AddField(m_aTradeDate, false);
			AddField(m_aPlaceOfTrade, false);
		}

		public SecuritiesQuantityField Quantity
		{
			get { return m_aQuantity; }
		}
	
		public SecuritiesPriceField DealPrice
		{
			get { return m_aDealPrice; }
		}

		/// <summary>
		/// Passes through to the wrapped indicator field's value.
		/// </summary>
		public SecuritiesTypeOfPriceIndicator TypeOfPriceIndicator
		{
			get { return m_aTypeOfPriceIndicator.Indicator; }
			set { m_aTypeOfPriceIndicator.Indicator = value; }
		}

		public SecuritiesDateTimeField TradeDate
		{
			get { return m_aTradeDate; }
		}

		public SecuritiesPlaceField PlaceOfTrade
		{
			get { return m_aPlaceOfTrade; }
		}

		/// <summary>
		/// Unlike the order-detail quantity, this one gets its qualifier, PAFI, at construction.
		/// </summary>
		private SecuritiesQuantityField m_aQuantity = new SecuritiesQuantityField("36B", "PAFI");
		private SecuritiesPriceField m_aDealPrice = new SecuritiesPriceField("90a", "DEAL");
		private SecuritiesIndicatorField<SecuritiesTypeOfPriceIndicator> m_aTypeOfPriceIndicator = new SecuritiesIndicatorField<SecuritiesTypeOfPriceIndicator>("22F", "PRIC");
		private SecuritiesDateTimeField m_aTradeDate = new SecuritiesDateTimeField("98a", "TRAD");
		private SecuritiesPlaceField m_aPlaceOfTrade = new SecuritiesPlaceField("94B", "TRAD");
	}

	public class SecuritiesPartialFills : SecuritiesBlocks<SecuritiesPartialFill>
	{
		/// <summary>
		/// Passing BLOCKNAME ties the collection to PAFILL blocks.
		/// </summary>
		public SecuritiesPartialFills() : base(SecuritiesPartialFill.BLOCKNAME) { }
	}
}
