/*
 * Holds the 70E HOLD structured narrative of a holding as typed subfields. The first line carries
 * an instrument class marker or denomination currency, two numeric codes, an issuer country, and
 * the purchase and maturity dates. The second line carries the purchase price, its currency and an
 * interest rate. Setters check values as they are assigned, and the protected overrides supply
 * emptiness, validity, clearing, output and parsing per subfield. FinishBlock in the holding block
 * both reads and rewrites DenominationCurrencyCode.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsNarrativeField : SecuritiesStructuredNarrativeField
{
	public SecuritiesHoldingsNarrativeField() : base("70E", "HOLD")
	{
	}

    public string DenominationCurrencyCode
    {
        get
        {
            return m_sDenominationCurrencyCode;
        }
        set
        {
            // Null clears the value. Anything else must pass SepaUtil.IsValidCurrencyCode, or an
            // ArgumentException is thrown with the rejected value as its message.
            if (value != null)
            {
                if (!Galvira.Sepa.SepaUtil.IsValidCurrencyCode(value))
                {
                    throw new ArgumentException(value, "DenominationCurrencyCode");
                }
            }

            m_sDenominationCurrencyCode = value;
        }
    }

    public SecuritiesHoldingsFinancialInstrumentClass InstrumentClass
    {
        get
        {
            return m_nInstrumentClass;
        }
        // The class is not validated. Equity and Contract make OnGenerateSubFields write a fixed
        // marker in place of the denomination currency.
        set
        {
            m_nInstrumentClass = value;
        }
    }

    public string InstrumentTypeGD195
    {
        get
        {
            return m_sInstrumentTypeGD195;
        }
        set
        {
            // Must be exactly three characters accepted by SwiftCharset.IsNumeric; null is
            // allowed.
            if (value != null)
            {
                if (value.Length != 3 || !SwiftCharset.IsNumeric(value))
                {
                    throw new ArgumentException(value, "InstrumentTypeGD195");
                }
            }

            m_sInstrumentTypeGD195 = value;
        }
    }

    public string InstrumentSectorCodeGD200
    {
        get
        {
            return m_sInstrumentSectorCodeGD200;
        }
        set
        {
            // Same rule as the three-character code, but with five characters.
            if (value != null)
            {
                if (value.Length != 5 || !SwiftCharset.IsNumeric(value))
                {
                    throw new ArgumentException(value, "InstrumentSectorCodeGD200");
                }
            }

            m_sInstrumentSectorCodeGD200 = value;
        }
    }

    public string IssuerCountryCode
    {
        get
        {
            return m_sIssuerCountryCode;
        }
        set
        {
            if (value != null)
            {
                if (!Galvira.Sepa.SepaUtil.IsValidCountryCode(value))
                {
                    throw new ArgumentException(value, "IssuerCountryCode");
                }
            }

            m_sIssuerCountryCode = value;
        }
    }

    public DateTime PurchaseDate
    {
        get
        {
            return m_tPurchaseDate;
        }
        set
        {
            m_tPurchaseDate = value;
        }
    }

    public decimal PurchasePrice
    {
        get
        {
            return m_nPurchasePrice;
        }
        set
        {
            // Negative prices throw. Zero is the unset value that OnAreSubFieldsEmpty tests for.
            if (value < 0)
            {
                throw new ArgumentException("PurchasePrice");
            }

            m_nPurchasePrice = value;
        }
    }

    public string PurchasePriceCurrencyCode
    {
        get
        {
            return m_sPurchasePriceCurrencyCode;
        }
        set
        {
            if (value != null)
            {
                if (!Galvira.Sepa.SepaUtil.IsValidCurrencyCode(value))
                {
                    throw new ArgumentException(value, "PurchasePriceCurrencyCode");
                }
            }

            m_sPurchasePriceCurrencyCode = value;
        }
    }

    public DateTime MaturityDate
    {
        get
        {
            return m_tMaturityDate;
        }
        set
        {
            m_tMaturityDate = value;
        }
    }

    public decimal InterestRate
    {
        get
        {
            return m_nInterestRate;
        }
        set
        {
            // Negative rates throw, and zero counts as unset.
            if (value < 0)
            {
                throw new ArgumentException("InterestRate");
            }

            m_nInterestRate = value;
        }
    }




    /// <summary>
    /// Empty only when every subfield holds its unset value: null strings, Undefined class,
    /// DateTime.MinValue dates and zero numbers.
    /// </summary>
    protected override bool OnAreSubFieldsEmpty()
    {
        return  (m_sDenominationCurrencyCode == null) &&
                (m_nInstrumentClass == SecuritiesHoldingsFinancialInstrumentClass.Undefined) &&
                (m_sInstrumentTypeGD195 == null) &&
                (m_sInstrumentSectorCodeGD200 == null) &&
                (m_sIssuerCountryCode == null) &&
                (m_tPurchaseDate == DateTime.MinValue) &&
                (m_nPurchasePrice == 0) &&
                (m_sPurchasePriceCurrencyCode == null) &&
                (m_tMaturityDate == DateTime.MinValue) &&
                (m_nInterestRate == 0);
    }

    /// <summary>
    /// Only the currency and country codes are rechecked here. Length and digits of the two numeric
    /// codes and the sign of the amounts are enforced only by the setters, which parsing does not
    /// go through.
    /// </summary>
    protected override bool OnAreSubFieldsValid()
    {
        return  ((m_sDenominationCurrencyCode == null) || Galvira.Sepa.SepaUtil.IsValidCurrencyCode(m_sDenominationCurrencyCode)) &&
                ((m_sIssuerCountryCode == null) || Galvira.Sepa.SepaUtil.IsValidCountryCode(m_sIssuerCountryCode)) &&
                ((m_sPurchasePriceCurrencyCode == null) || Galvira.Sepa.SepaUtil.IsValidCurrencyCode(m_sPurchasePriceCurrencyCode));
    }

    /// <summary>
    /// Resets to exactly the values OnAreSubFieldsEmpty tests for, so a cleared field reports
    /// empty.
    /// </summary>
    protected override void OnClearSubFields()
    {
        m_sDenominationCurrencyCode = null;
        m_nInstrumentClass = SecuritiesHoldingsFinancialInstrumentClass.Undefined;
        m_sInstrumentTypeGD195 = null;
        m_sInstrumentSectorCodeGD200 = null;
        m_sIssuerCountryCode = null;
        m_tPurchaseDate = DateTime.MinValue;
        m_nPurchasePrice = 0;
        m_sPurchasePriceCurrencyCode = null;
        m_tMaturityDate = DateTime.MinValue;
        m_nInterestRate = 0;
    }

    /// <summary>
    /// Writes line one (class marker or currency, two codes, country, purchase date, maturity
    /// date), then line two (price, its currency, interest rate). Null values are passed to the
    /// builder as they are.
    /// </summary>
    protected override void OnGenerateSubFields(SecuritiesNarrativeSubFieldBuilder aBuilder)
    {
        // Example: Equity writes STK and Contract writes KON, whatever DenominationCurrencyCode
        // holds. Bond and Undefined write the currency, which may be null.
        if (m_nInstrumentClass == SecuritiesHoldingsFinancialInstrumentClass.Equity)
        {
            aBuilder.AppendSubField("STK");
        }
        else if (m_nInstrumentClass == SecuritiesHoldingsFinancialInstrumentClass.Contract)
        {
            aBuilder.AppendSubField("KON");
        }
        else
        {
            aBuilder.AppendSubField(m_sDenominationCurrencyCode);
        }

        aBuilder.AppendSubField(m_sInstrumentTypeGD195);
        aBuilder.AppendSubField(m_sInstrumentSectorCodeGD200);
        aBuilder.AppendSubField(m_sIssuerCountryCode);
        aBuilder.AppendSubFieldDate(m_tPurchaseDate);
        aBuilder.AppendSubFieldDate(m_tMaturityDate);
        aBuilder.AppendLine();

        aBuilder.AppendSubFieldAmount(m_nPurchasePrice);
        aBuilder.AppendSubField(m_sPurchasePriceCurrencyCode);
        aBuilder.AppendSubFieldAmount(m_nInterestRate);
        aBuilder.AppendLine();
    }

    protected override int[] OnGetSubFieldCountPerLine()
    {
        return new int[]{6,3,6,3};
    }

    /// <summary>
    /// Subfield numbers 2 to 7 and 9 to 11 are mapped; 1, 8 and any others are ignored. Strings are
    /// stored without the setter checks, while dates go through SwiftDate.Parse and amounts through
    /// SwiftAmt.Parse.
    /// </summary>
    protected override void OnParseSubField(int nSubFieldNo, string sValue)
    {
        switch (nSubFieldNo)
        {
            case 2:
                // STK and KON are matched only inside this currency-code check, so they set their
                // class only if the check accepts them. A value the check rejects leaves class and
                // currency unchanged.
                if (Galvira.Sepa.SepaUtil.IsValidCurrencyCode(sValue))
                {
                    switch (sValue)
                    {
                        case "STK":
                            m_nInstrumentClass = SecuritiesHoldingsFinancialInstrumentClass.Equity;
                            m_sDenominationCurrencyCode = null;
                            break;

                        case "KON":
                            m_nInstrumentClass = SecuritiesHoldingsFinancialInstrumentClass.Contract;
                            m_sDenominationCurrencyCode = null;
                            break;

                        // Any other accepted code marks the instrument as Bond and keeps the code
                        // as the denomination currency; for example, EUR gives Bond with EUR.
                        default:
                            m_nInstrumentClass = SecuritiesHoldingsFinancialInstrumentClass.Bond;
                            m_sDenominationCurrencyCode = sValue;
                            break;
                    }

                }

                break;

            case 3:
                m_sInstrumentTypeGD195 = sValue;
                break;

            case 4:
                m_sInstrumentSectorCodeGD200 = sValue;
                break;

            case 5:
                m_sIssuerCountryCode = sValue;
                break;

            case 6:
                // The text must be in the YYYYMMDD form passed to SwiftDate.Parse; the parsed date
                // is then converted to DateTime.
                m_tPurchaseDate = SwiftDate.Parse(sValue, SwiftDateFormat.SwiftDateYYYYMMDD).ToDateTime();
                break;

            case 7:
                m_tMaturityDate = SwiftDate.Parse(sValue, SwiftDateFormat.SwiftDateYYYYMMDD).ToDateTime();
                break;

            case 9:
                m_nPurchasePrice = SwiftAmt.Parse(sValue);
                break;

            case 10:
                m_sPurchasePriceCurrencyCode = sValue;
                break;

            case 11:
                m_nInterestRate = SwiftAmt.Parse(sValue);
                break;
        }
    }




    private string m_sDenominationCurrencyCode;
    private SecuritiesHoldingsFinancialInstrumentClass m_nInstrumentClass;
    private string m_sInstrumentTypeGD195;
    private string m_sInstrumentSectorCodeGD200;
    private string m_sIssuerCountryCode;
    private DateTime m_tPurchaseDate;
    private decimal m_nPurchasePrice;
    private string m_sPurchasePriceCurrencyCode;
    private DateTime m_tMaturityDate;
    private decimal m_nInterestRate;
}

} // namespace
