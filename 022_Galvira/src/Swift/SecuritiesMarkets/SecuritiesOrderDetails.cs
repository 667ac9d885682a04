/*
 * Models one of two variants of an order-detail block, chosen by block name: ORDRDET or CONFDET.
 * The name sets the quantity field's qualifier (CONF or ADVI) and decides whether the settlement
 * date and settlement amount take part. The constructor registers fields and sub-blocks with the
 * base in a fixed order, each with a boolean flag. WriteSequence emits them in the same order and
 * adds a fixed 22H PAYM/APMT field after the indicators. Clear resets the base state and then
 * reapplies the qualifier.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesOrderDetails : SecuritiesBlock
	{
		public const string BLOCKNAME_ORDRDET = "ORDRDET";
		public const string BLOCKNAME_CONFDET = "CONFDET";
		public SecuritiesOrderDetails(string sBlockName) : base(sBlockName) 
		{
			// Any other name throws ArgumentException before any field is registered.
			if (sBlockName != BLOCKNAME_ORDRDET && sBlockName != BLOCKNAME_CONFDET) throw new ArgumentException(sBlockName, "sBlockName");

			// The quantity field is created with a null qualifier, so the block name supplies it
			// here.
			if (sBlockName == BLOCKNAME_CONFDET)
			{
				m_aQuantity.Qualifier = "CONF";
			}
			else
			{
				m_aQuantity.Qualifier = "ADVI";
			}

			// Registration order mirrors WriteSequence. The settlement date and amount are
			// registered only for CONFDET, so an ORDRDET block leaves them out.
			AddField(m_aTradeDate, true);
			if (sBlockName == BLOCKNAME_CONFDET)
			{
				AddField(m_aSettlementDate, true);
			}

			AddField(m_aDealPrice, true);
			AddField(m_aNumberOfDaysAccrued, false);
			AddField(m_aPlaceOfTrade, false);
			if (sBlockName == BLOCKNAME_CONFDET)
			{
				AddField(m_aSettlementAmount, true);
			}
			AddField(m_aBuySellIndicator, true);
			AddField(m_aTypeOfPriceIndicator, false);
			AddField(m_aTradeTransactionConditionIndicator, false);
			AddBlock(m_aConfirmationParty, true);
			AddField(m_aQuantity, true);
			AddField(m_aSecurity, true);
			AddBlock(m_aFinancialInstrumentAttributes, false);
		}

		public SecuritiesDateTimeField TradeDate
		{
			get { return m_aTradeDate; }
		}

		/// <summary>
		/// Always returns the field object, even though only a CONFDET block registers and writes
		/// it.
		/// </summary>
		public SecuritiesDateTimeField SettlementDate
		{
			get { return m_aSettlementDate; }
		}

		public SecuritiesPriceField DealPrice
		{
			get { return m_aDealPrice; }
		}

		public SecuritiesNumberCountField NumberOfDaysAccrued
		{
			get { return m_aNumberOfDaysAccrued; }
		}

		public SecuritiesPlaceField PlaceOfTrade
		{
			get { return m_aPlaceOfTrade; }
		}

		public SecuritiesAmountField SettlementAmount
		{
			get { return m_aSettlementAmount; }
		}

		public SecuritiesBuySellIndicator BuySellIndicator
		{
			// The three indicator properties pass straight through to the wrapped indicator
			// fields, so callers see the enum value rather than the field.
			get { return m_aBuySellIndicator.Indicator; }
			set { m_aBuySellIndicator.Indicator = value; }
		}

		public SecuritiesTypeOfPriceIndicator TypeOfPriceIndicator
		{
			get { return m_aTypeOfPriceIndicator.Indicator; }
			set { m_aTypeOfPriceIndicator.Indicator = value; }
		}

		public SecuritiesTradeTransactionConditionIndicator TradeTransactionConditionIndicator
		{
			get { return m_aTradeTransactionConditionIndicator.Indicator; }
			set { m_aTradeTransactionConditionIndicator.Indicator = value; }
		}

		public SecuritiesConfirmationParty ConfirmationParty
		{
			get { return m_aConfirmationParty; }
		}

		public SecuritiesQuantityField Quantity
		{
			get { return m_aQuantity; }
		}

		public SecuritiesSecurityField Security
		{
			get { return m_aSecurity; }
		}

		public SecuritiesFinancialInstrumentAttributes FinancialInstrumentAttributes
		{
			get { return m_aFinancialInstrumentAttributes; }
		}

		/// <summary>
		/// The qualifier is reassigned after base.Clear so that it again matches the block name, as
		/// the constructor set it.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			if (BlockName == BLOCKNAME_CONFDET)
			{
				m_aQuantity.Qualifier = "CONF";
			}
			else
			{
				m_aQuantity.Qualifier = "ADVI";
			}
		}

		public override void WriteSequence(SwiftWriter aWriter)
		{
			// Writes in the constructor's registration order, with the same CONFDET-only branches,
			// so the two lists must be changed together.
			aWriter.WriteStartOfBlock(BlockName);
			aWriter.WriteField(m_aTradeDate, true);
			if (BlockName == BLOCKNAME_CONFDET)
			{
				aWriter.WriteField(m_aSettlementDate, true);
			}
			aWriter.WriteField(m_aDealPrice, true);
			aWriter.WriteField(m_aNumberOfDaysAccrued, false);
			aWriter.WriteField(m_aPlaceOfTrade, false);
			if (BlockName == BLOCKNAME_CONFDET)
			{
				aWriter.WriteField(m_aSettlementAmount, true);
			}
			aWriter.WriteField(m_aBuySellIndicator, true);
			aWriter.WriteField(m_aTypeOfPriceIndicator, false);
			aWriter.WriteField(m_aTradeTransactionConditionIndicator, false);

			// This 22H field with qualifier PAYM and value APMT is written every time. It has no
			// backing member, so callers can't change it, and it is not among the registered
			// fields.
			aWriter.WriteField("22H", "PAYM", "APMT");

			aWriter.WriteSequence(m_aConfirmationParty, true);
			aWriter.WriteField(m_aQuantity, true);
			aWriter.WriteField(m_aSecurity, true);

			aWriter.WriteSequence(m_aFinancialInstrumentAttributes, false);
			aWriter.WriteEndOfBlock(BlockName);
		}

		private SecuritiesDateTimeField m_aTradeDate = new SecuritiesDateTimeField("98a", "TRAD");
		private SecuritiesDateTimeField m_aSettlementDate = new SecuritiesDateTimeField("98C", "SETT");
		/// <summary>
		/// Passed "90a". SecuritiesPriceField picks 90A or 90B at write time, depending on whether
		/// a currency is set.
		/// </summary>
		private SecuritiesPriceField m_aDealPrice = new SecuritiesPriceField("90a", "DEAL");
		private SecuritiesNumberCountField m_aNumberOfDaysAccrued = new SecuritiesNumberCountField("99A", "DAAC");
		private SecuritiesPlaceField m_aPlaceOfTrade = new SecuritiesPlaceField("94B", "TRAD");
		private SecuritiesAmountField m_aSettlementAmount = new SecuritiesAmountField("19A", "SETT");
		private SecuritiesIndicatorField<SecuritiesBuySellIndicator> m_aBuySellIndicator = new SecuritiesIndicatorField<SecuritiesBuySellIndicator>("22H", "BUSE");
		private SecuritiesIndicatorField<SecuritiesTypeOfPriceIndicator> m_aTypeOfPriceIndicator = new SecuritiesIndicatorField<SecuritiesTypeOfPriceIndicator>("22F", "PRIC");
		private SecuritiesIndicatorField<SecuritiesTradeTransactionConditionIndicator> m_aTradeTransactionConditionIndicator = new SecuritiesIndicatorField<SecuritiesTradeTransactionConditionIndicator>("22F", "TTCO");
		private SecuritiesConfirmationParty m_aConfirmationParty = new SecuritiesConfirmationParty();
		/// <summary>
		/// Created with a null qualifier. The constructor and Clear assign CONF or ADVI.
		/// </summary>
		private SecuritiesQuantityField m_aQuantity = new SecuritiesQuantityField("36B", null);
		private SecuritiesSecurityField m_aSecurity = new SecuritiesSecurityField();
		private SecuritiesFinancialInstrumentAttributes m_aFinancialInstrumentAttributes = new SecuritiesFinancialInstrumentAttributes();
	}
}
