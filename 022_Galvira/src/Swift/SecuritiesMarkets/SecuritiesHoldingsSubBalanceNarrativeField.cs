/*
 * Holds the 70C SUBB structured narrative of a sub-balance as typed subfields on four lines. Line
 * one is a portfolio key; line two is repository type, place of deposit and blocked-until date;
 * lines three and four are one remark each. Setters limit lengths and check SwiftCharset.IsSwift.
 * Generation writes the four lines in order, and parsing maps numbered subfields back without
 * those checks.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesHoldingsSubBalanceNarrativeField : SecuritiesStructuredNarrativeField
{
	public SecuritiesHoldingsSubBalanceNarrativeField() : base("70C", "SUBB")
	{
	}

    public string PortfolioKey
    {
        get
        {
            return m_sPortfolioKey;
        }
        set
        {
            if (value != null)
            {
                // Null clears the value. Otherwise the key may have at most 34 characters accepted
                // by SwiftCharset.IsSwift; place of deposit allows 15 characters and each remark
                // 34.
                if (value.Length > 34 || !SwiftCharset.IsSwift(value))
                {
                    throw new ArgumentException(value, "PortfolioKey");
                }
            }

            m_sPortfolioKey = value;
        }
    }

    public SwiftStatementOfHoldingsRepositoryType RepositoryType
    {
        get
        {
            return m_nRepositoryType;
        }
        set
        {
            m_nRepositoryType = value;
        }
    }

    public string PlaceOfDeposit
    {
        get
        {
            return m_sPlaceOfDeposit;
        }
        set
        {
            if (value != null)
            {
                if (value.Length > 15 || !SwiftCharset.IsSwift(value))
                {
                    throw new ArgumentException(value, "PlaceOfDeposit");
                }
            }

            m_sPlaceOfDeposit = value;
        }
    }

    public DateTime BlockedUntil
    {
        get
        {
            return m_tBlockedUntil;
        }
        set
        {
            m_tBlockedUntil = value;
        }
    }

    public string BlockingOtherBankRemarks1
    {
        get
        {
            return m_sBlockingOtherBankRemarks1;
        }
        set
        {
            if (value != null)
            {
                if (value.Length > 34 || !SwiftCharset.IsSwift(value))
                {
                    throw new ArgumentException(value, "BlockingOtherBankRemarks1");
                }
            }

            m_sBlockingOtherBankRemarks1 = value;
        }
    }

    public string BlockingOtherBankRemarks2
    {
        get
        {
            return m_sBlockingOtherBankRemarks2;
        }
        set
        {
            if (value != null)
            {
                if (value.Length > 34 || !SwiftCharset.IsSwift(value))
                {
                    throw new ArgumentException(value, "BlockingOtherBankRemarks2");
                }
            }

            m_sBlockingOtherBankRemarks2 = value;
        }
    }




    protected override bool OnAreSubFieldsEmpty()
    {
        return  (m_sPortfolioKey == null) &&
                (m_nRepositoryType == SwiftStatementOfHoldingsRepositoryType.Undefined) &&
                (m_sPlaceOfDeposit == null) &&
                (m_tBlockedUntil == DateTime.MinValue) &&
                (m_sBlockingOtherBankRemarks1 == null) &&
                (m_sBlockingOtherBankRemarks2 == null);
    }

    /// <summary>
    /// Only lengths are rechecked here. The character set is checked only by the setters, and
    /// parsed values do not go through them.
    /// </summary>
    protected override bool OnAreSubFieldsValid()
    {
        return  ((m_sPortfolioKey == null) || (m_sPortfolioKey.Length <= 34)) &&
                ((m_sPlaceOfDeposit == null) || (m_sPlaceOfDeposit.Length <= 15)) &&
                ((m_sBlockingOtherBankRemarks1 == null) || (m_sBlockingOtherBankRemarks1.Length <= 34)) &&
                ((m_sBlockingOtherBankRemarks2 == null) || (m_sBlockingOtherBankRemarks2.Length <= 34));
    }

    /// <summary>
    /// Resets to the exact values OnAreSubFieldsEmpty tests for, so a cleared field reports empty.
    /// </summary>
    protected override void OnClearSubFields()
    {
        m_sPortfolioKey = null;
        m_nRepositoryType = SwiftStatementOfHoldingsRepositoryType.Undefined;
        m_sPlaceOfDeposit = null;
        m_tBlockedUntil = DateTime.MinValue;
        m_sBlockingOtherBankRemarks1 = null;
        m_sBlockingOtherBankRemarks2 = null;
    }

    /// <summary>
    /// Repository type is written as its number, and a BlockedUntil of DateTime.MinValue is the
    /// unset value handed to the date builder.
    /// </summary>
    protected override void OnGenerateSubFields(SecuritiesNarrativeSubFieldBuilder aBuilder)
    {
        aBuilder.AppendSubField(m_sPortfolioKey);
        aBuilder.AppendLine();
        aBuilder.AppendSubField(_RepositoryTypeString);
        aBuilder.AppendSubField(m_sPlaceOfDeposit);
        aBuilder.AppendSubFieldDate(m_tBlockedUntil);
        aBuilder.AppendLine();

        aBuilder.AppendSubField(m_sBlockingOtherBankRemarks1);
        aBuilder.AppendLine();

        aBuilder.AppendSubField(m_sBlockingOtherBankRemarks2);
        aBuilder.AppendLine();
    }

    /// <summary>
    /// Matches the four lines OnGenerateSubFields writes, which hold 1, 3, 1 and 1 subfields.
    /// </summary>
    protected override int[] OnGetSubFieldCountPerLine()
    {
        return new int[]{1,3,1,1};
    }

    /// <summary>
    /// Subfields 2, 4, 5, 6, 8 and 10 are mapped; every other number is ignored.
    /// </summary>
    protected override void OnParseSubField(int nSubFieldNo, string sValue)
    {
        switch (nSubFieldNo)
        {
            case 2:
                m_sPortfolioKey = sValue;
                break;

            case 4:
                // The text must be an integer or int.Parse throws. The cast accepts any integer,
                // even one no enum member names, and _RepositoryTypeString writes it back as the
                // same number.
                m_nRepositoryType = (SwiftStatementOfHoldingsRepositoryType)int.Parse(sValue);
                break;

            case 5:
                m_sPlaceOfDeposit = sValue;
                break;

            case 6:
                m_tBlockedUntil = SwiftDate.Parse(sValue, SwiftDateFormat.SwiftDateYYYYMMDD).ToDateTime();
                break;

            case 8:
                m_sBlockingOtherBankRemarks1 = sValue;
                break;

            case 10:
                m_sBlockingOtherBankRemarks2 = sValue;
                break;
        }
    }




    /// <summary>
    /// Returns null for Undefined, so the builder receives null. Any other value becomes its
    /// numeric text; for example, a member with value 2 gives "2".
    /// </summary>
    private string _RepositoryTypeString
    {
        get
        {
            string sRepositoryType = null;

            if (m_nRepositoryType != SwiftStatementOfHoldingsRepositoryType.Undefined)
            {
                sRepositoryType = ((int)m_nRepositoryType).ToString();
            }

            return sRepositoryType;
        }
    }




    private string m_sPortfolioKey;
    private SwiftStatementOfHoldingsRepositoryType m_nRepositoryType;
    private string m_sPlaceOfDeposit;
    private DateTime m_tBlockedUntil;
    private string m_sBlockingOtherBankRemarks1;
    private string m_sBlockingOtherBankRemarks2;
}

} // namespace
