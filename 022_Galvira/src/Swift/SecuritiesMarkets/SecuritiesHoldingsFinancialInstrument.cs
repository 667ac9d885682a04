/*
 * Models one holding: the constructor registers the inherited security and price fields, then the
 * balance, the repeated sub-balances, the amounts, the exchange rate and the narrative, in that
 * order. After the block's fields are read, FinishBlock reconciles quantity type, denomination
 * currency, price, balance and holding amount so they agree. It rewrites them in a fixed sequence
 * in which each later step can use values set by earlier ones. Every rewrite is reported through
 * Trace.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsFinancialInstrument : SecuritiesFinancialInstrument
{
	public SecuritiesHoldingsFinancialInstrument()
	{
		AddField(this.Security, true);
		AddField(this.Price, false);
		AddField(this.SourceOfPrice, false);
		AddField(this.PriceQuotationDate, false);
		AddField(m_aBalance, true);
		AddRepetitiveBlock(m_vSubBalances, true);
		AddField(m_aNumberOfDaysAccrued, false);
		AddField(m_aHoldingAmount, false);
		AddField(m_aAccruedInterestAmount, false);
		AddField(m_aExchangeRate, false);
		AddField(m_aHoldingsNarrative, false);
	}

    public SecuritiesBalanceField Balance
    {
        get
        {
            return m_aBalance;
        }
    }

    public SecuritiesHoldingsSubBalances SubBalances
    {
        get
        {
            return m_vSubBalances;
        }
    }

    public SecuritiesNumberCountField NumberOfDaysAccrued
    {
        get
        {
            return m_aNumberOfDaysAccrued;
        }
    }

    public SecuritiesAmountField HoldingAmount
    {
        get
        {
            return m_aHoldingAmount;
        }
    }

    public SecuritiesAmountField AccruedInterestAmount
    {
        get
        {
            return m_aAccruedInterestAmount;
        }
    }

    public SecuritiesRateField ExchangeRate
    {
        get
        {
            return m_aExchangeRate;
        }
    }

    public SecuritiesHoldingsNarrativeField HoldingsNarrative
    {
        get
        {
            return m_aHoldingsNarrative;
        }
    }

    public override void FinishBlock()
    {
        // A face-amount balance with no denomination currency becomes a unit balance, and a unit
        // balance drops any denomination currency, so the later steps start from a consistent
        // pair.
        if (m_aBalance.QuantityType == SwiftQuantityType.FAMT)
        {
            if (string.IsNullOrEmpty(m_aHoldingsNarrative.DenominationCurrencyCode))
            {
                System.Diagnostics.Trace.WriteLine("Overriding QuantityType to be UNIT!");
                m_aBalance.QuantityType = SwiftQuantityType.UNIT;
            }
        }
        else if (m_aBalance.QuantityType == SwiftQuantityType.UNIT)
        {
            if (!string.IsNullOrEmpty(m_aHoldingsNarrative.DenominationCurrencyCode))
            {
                System.Diagnostics.Trace.WriteLine("Overriding CurrencyOfDenomination to be null!");
                m_aHoldingsNarrative.DenominationCurrencyCode = null;
            }
        }

        // With no price but a nonzero balance, a price is derived as holding amount over balance;
        // the balance guard also prevents division by zero. Example: 10 units held at 1500 give
        // 150.000 ACTU in the holding currency; a face amount of 10000 held at 10150 in its own
        // denomination currency gives 101.500 PRCT.
        if (this.Price.Amount == 0 && m_aBalance.Value != 0)
        {
            if (m_aBalance.QuantityType == SwiftQuantityType.UNIT)
            {
                System.Diagnostics.Trace.WriteLine("Overriding Price from Balance!");
                this.Price.Amount = Math.Round(m_aHoldingAmount.Value / m_aBalance.Value, 3, MidpointRounding.AwayFromZero);
                this.Price.CurrencyCode = m_aHoldingAmount.CurrencyCode;
                this.Price.TypeCode = "ACTU";
            }
            else if ((m_aBalance.QuantityType == SwiftQuantityType.FAMT) &&
                     (m_aHoldingAmount.CurrencyCode == m_aHoldingsNarrative.DenominationCurrencyCode))
            {
                System.Diagnostics.Trace.WriteLine("Overriding Price from Balance!");
                this.Price.Amount = Math.Round(m_aHoldingAmount.Value / m_aBalance.Value * 100, 3, MidpointRounding.AwayFromZero);
                this.Price.CurrencyCode = null;
                this.Price.TypeCode = "PRCT";
            }
        }

        // Tests whether a unit price behaves like a percentage of face value. All three inputs
        // must be nonzero, which also protects the division by holding amount below.
        if ((m_aBalance.QuantityType == SwiftQuantityType.UNIT) &&
            (this.Price.Amount != 0) && (m_aBalance.Value != 0) && (m_aHoldingAmount.Value != 0))
        {

            if ((this.Price.CurrencyCode == m_aHoldingAmount.CurrencyCode) ||
                (m_aExchangeRate.Rate != 0.0M))
            {
                // This is the candidate amount if the price is read as a percentage of the
                // balance. Example: price 101.5 on a balance of 10000 gives 10150.
                decimal nHoldingsAmount = this.Price.Amount * m_aBalance.Value / 100;

                // The rate multiplies when it converts price currency into holding currency and
                // divides for the reverse pairing. If neither pairing fits and the currencies
                // differ, the candidate becomes 0, which for a positive holding amount gives a
                // relative difference of 1 and fails the test below.
                if (m_aExchangeRate.Rate != 0)
                {
                    if ((this.Price.CurrencyCode == m_aExchangeRate.FirstCurrencyCode) &&
                        (m_aHoldingAmount.CurrencyCode == m_aExchangeRate.SecondCurrencyCode))
                    {
                        nHoldingsAmount *= m_aExchangeRate.Rate;
                    }
                    else if ((m_aHoldingAmount.CurrencyCode == m_aExchangeRate.FirstCurrencyCode) &&
                             (this.Price.CurrencyCode == m_aExchangeRate.SecondCurrencyCode))
                    {
                        nHoldingsAmount /= m_aExchangeRate.Rate;
                    }
                    else if (this.Price.CurrencyCode != m_aHoldingAmount.CurrencyCode)
                    { // the amounts are not in the same currency and the exchange rate was not applicable
                        nHoldingsAmount = 0;
                    }
                }

                // Within 20% of the holding amount, the balance is reinterpreted as a face amount
                // in the price currency, and the price becomes a percentage with no currency. In
                // the example, 10150 against 10150 differs by 0, so the switch happens.
                if ((Math.Abs(m_aHoldingAmount.Value - nHoldingsAmount) / m_aHoldingAmount.Value) < 0.2M)
                {
                    System.Diagnostics.Trace.WriteLine("Overriding Price from HoldingAmount!");
                    m_aBalance.QuantityType = SwiftQuantityType.FAMT;
                    m_aHoldingsNarrative.DenominationCurrencyCode = this.Price.CurrencyCode;
                    this.Price.TypeCode = "PRCT";
                    this.Price.CurrencyCode = null;
                }
            }

        }

        // Runs last so it can use a price derived above; it fills in a missing balance as amount
        // over price (a percentage price as a share of face amount), rounded to three places.
        if ((m_aBalance.Value == 0) && (m_aHoldingAmount.Value != 0) && (this.Price.Amount != 0))
        {
            // A percentage price is used only when the holding amount's currency equals the
            // denomination currency; any other price type is used directly.
            if ((this.Price.TypeCode != "PRCT") || (m_aHoldingAmount.CurrencyCode == m_aHoldingsNarrative.DenominationCurrencyCode))
            {
                System.Diagnostics.Trace.WriteLine("Overriding Balance from HoldingAmount!");
                // Example: a holding of 10150 at a PRCT price of 101.5 gives 10150 × 100 / 101.5 =
                // 10000.000; a holding of 1500 at an ACTU price of 150 gives 10.000.
                m_aBalance.Value = Math.Round((this.Price.TypeCode == "PRCT" ? m_aHoldingAmount.Value * 100 : m_aHoldingAmount.Value) / this.Price.Amount, 3, MidpointRounding.AwayFromZero);
            }
        }
    }




    /// <summary>
    /// The QuantityType and Value of this aggregate balance decide every branch in FinishBlock.
    /// </summary>
    private SecuritiesBalanceField m_aBalance = new SecuritiesBalanceField("93B","AGGR");
    private SecuritiesHoldingsSubBalances m_vSubBalances = new SecuritiesHoldingsSubBalances();
    private SecuritiesNumberCountField m_aNumberOfDaysAccrued = new SecuritiesNumberCountField("99A","DAAC");
    private SecuritiesAmountField m_aHoldingAmount = new SecuritiesAmountField("19A","HOLD");
    private SecuritiesAmountField m_aAccruedInterestAmount = new SecuritiesAmountField("19A","ACRU");
    private SecuritiesRateField m_aExchangeRate = new SecuritiesRateField("92B","EXCH");
    private SecuritiesHoldingsNarrativeField m_aHoldingsNarrative = new SecuritiesHoldingsNarrativeField();
}

} // namespace
