/*
 * Stores an enum value as a field's content, writing it by name and reading it back with
 * Enum.Parse; the enum's default value means unset.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
public class SecuritiesIndicatorField<TEnum> : SecuritiesGenericField where TEnum : struct, Enum
{
	public SecuritiesIndicatorField(string sTag, string sQualifier) : base(sTag ?? "22a", sQualifier)
	{
	}

    public TEnum Indicator
    {
        get
        {
            return m_nIndicator;
        }
        set
        {
            m_nIndicator = value;
        }
    }

    public override bool IsEmpty
    {
        get
        {
            // default(TEnum) is the zero value, so an enum member numbered zero counts as empty
            // and fails OnValidate.
            return  (m_nIndicator.CompareTo(default(TEnum)) == 0);
        }
    }

    protected override string OnValidate()
    {
        if (this.IsEmpty)
        {
            return "SecuritiesIndicatorField.Indicator not set.";
        }

        return null;
    }

    protected override string OnChooseFieldTag()
    {
        string sQualifier = base.Qualifier;

        // Qualifiers REDE and PAYM choose tag 22H; every other qualifier, including null, chooses
        // 22F.
        if ((sQualifier == "REDE") || (sQualifier == "PAYM"))
        {
            return "22H";
        }
        else
        {
            return "22F";
        }
    }

    protected override void OnClear()
    {
        m_nIndicator = default(TEnum);
    }

    protected override string OnGenerateFieldContent(string sTag, string sQualifier)
    {
        // Format "g" writes the member name, or the number when the value matches no defined
        // member.
        return Enum.Format(typeof(TEnum), m_nIndicator, "g");
    }

    protected override void OnParseFieldContent(SwiftField aField)
    {
        // Enum.Parse here is case-sensitive and throws ArgumentException for an unknown name;
        // numeric text is also accepted.
        m_nIndicator = (TEnum)Enum.Parse(typeof(TEnum), aField.Content);
    }




    private TEnum m_nIndicator;
}

} // namespace
