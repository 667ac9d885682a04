/*
 * Holds free text lines as a field's content, checks line width and line count, and always writes
 * them under tag 70E.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesNarrativeField : SecuritiesGenericField
{
	public SecuritiesNarrativeField(string sTag, string sQualifier) : base(sTag ?? "70a", sQualifier)
	{
	}

    public SwiftTextLines Narrative
    {
        get
        {
            return m_vTextLines;
        }
        set
        {
            m_vTextLines = value;
        }
    }

    public override bool IsEmpty
    {
        get
        {
            return ((m_vTextLines == null) || m_vTextLines.IsEmpty());
        }
    }

    protected override string OnValidate()
    {
        // Unset text passes validation, and IsEmpty also treats an empty line collection as empty.
        if (m_vTextLines == null)
        {
            return null;
        }

        // Each line may hold at most 35 characters. Tag 70C allows 4 lines and any other tag
        // allows 10.
        if (m_vTextLines.MaxChars > 35)
        {
            return "SecuritiesNarrativeField too many characters in line.";
        }

        switch (this.Tag)
        {
            case "70C":
                if (m_vTextLines.Count > 4)
                {
                    return "SecuritiesNarrativeField too many lines.";
                }

                break;

            default:
                if (m_vTextLines.Count > 10)
                {
                    return "SecuritiesNarrativeField too many lines.";
                }

                break;
        }

        return null;
    }

    protected override string OnChooseFieldTag()
    {
        return "70E";
    }

    protected override void OnClear()
    {
        m_vTextLines = null;
    }

    protected override string OnGenerateFieldContent(string sTag, string sQualifier)
    {
        // Unset text is written as an empty string; otherwise the lines are joined with a newline.
        if (m_vTextLines == null)
        {
            return "";
        }
        else
        {
            return m_vTextLines.Join("\n");
        }
    }

    protected override void OnParseFieldContent(SwiftField aField)
    {
        m_vTextLines = new SwiftTextLines(aField.Content,true);
    }




    SwiftTextLines m_vTextLines;
}

} // namespace
