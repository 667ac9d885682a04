/*
 * Models the AMT block: a 19A amount, an optional value date (98a, VALU) and an optional exchange
 * rate (92B, EXCH), registered with the base block in that order. ProcessField lets only the first
 * 19A through to the amount and silently drops any later 19A field.
 */
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
//
// SecuritiesAmountBlock
//
public class SecuritiesAmountBlock : SecuritiesBlock
{
public const string    BLOCKNAME = "AMT";

public
SecuritiesAmountBlock() : base(BLOCKNAME)
{
AddField(m_aAmount, true);
AddField(m_aValueDate, false);
AddField(m_aExchangeRate, false);
}

public SecuritiesAmountField    Amount
    {
    get { return  m_aAmount; }
    }

public SecuritiesDateTimeField    ValueDate
    {
    get { return  m_aValueDate; }
    }
    
public SecuritiesRateField    ExchangeRate
    {
    get { return  m_aExchangeRate; }
    }

// from SecuritiesBlock:

public override void
ProcessField(SwiftField aField)
{
// We want to accept only the first 19A field
if (aField.Tag == "19A")
    {
    // Once the amount is filled, a further 19A returns here and never reaches the base handler.
    if (m_aAmount.IsEmpty)
        m_aAmount.ProcessField(aField);
    else
        return;
    }
// All other tags, and the first 19A, go on to the base block's handling.
base.ProcessField(aField);
}

//private
private   SecuritiesAmountField    m_aAmount = new SecuritiesAmountField("19A", null);
private   SecuritiesDateTimeField    m_aValueDate = new SecuritiesDateTimeField("98a", "VALU");
private   SecuritiesRateField    m_aExchangeRate = new SecuritiesRateField("92B", "EXCH");
}


} // end of namespace Galvira.Swift.SecuritiesMarkets
