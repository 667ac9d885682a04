/*
 * Holds one four-character alphabetic indicator as a field's content, using tag 22F when no tag is
 * given. The value is checked when set and checked again on validation, but parsed content is
 * stored as it is.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesGenericIndicatorField : SecuritiesGenericField
{
	public SecuritiesGenericIndicatorField(string sTag, string sQualifier) : base(sTag ?? "22F", sQualifier)
	{
	}

    public string Indicator
    {
        get
        {
            return m_sIndicator;
        }
        set
        {
            // Null is allowed and clears the field. Any other value must be exactly four
            // characters and pass SepaUtil.IsAlpha, so an empty string throws.
            if (value != null)
            {
                if (value.Length != 4 || !Galvira.Sepa.SepaUtil.IsAlpha(value))
                {
                    throw new ArgumentException(value, "Indicator");
                }
            }

            m_sIndicator = value;
        }
    }

    public override bool IsEmpty
    {
        get
        {
            return m_sIndicator == null;
        }
    }

    protected override string OnValidate()
    {
        if (string.IsNullOrEmpty(m_sIndicator))
        {
            return "SecuritiesGenericIndicatorField.Indicator not set.";
        }

        if (m_sIndicator.Length != 4 || !Galvira.Sepa.SepaUtil.IsAlpha(m_sIndicator))
        {
            return "SecuritiesGenericIndicatorField.Indicator " + m_sIndicator + " not valid.";
        }

        return null;
    }

    protected override void OnClear()
    {
        m_sIndicator = null;
    }

    protected override string OnGenerateFieldContent(string sTag, string sQualifier)
    {
        return m_sIndicator;
    }

    /// <summary>
    /// Nothing is checked here, so a bad value is reported only when OnValidate runs.
    /// </summary>
    protected override void OnParseFieldContent(SwiftField aField)
    {
        m_sIndicator = aField.Content;
    }




    private string m_sIndicator;
}

} // namespace
