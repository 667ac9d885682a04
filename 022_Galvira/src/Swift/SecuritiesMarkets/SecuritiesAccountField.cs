/*
 * Holds a securities account as an optional bank code plus an account number, written out as
 * "code/number" or as the number alone. Parsing reads up to two subfields from the incoming field,
 * and validation requires the number and caps the combined text, slash included, at 35 characters.
 * A null tag falls back to 97A.
 */
using System;


using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.Swift.SecuritiesMarkets
{
//
// SecuritiesAccountField
//
public class SecuritiesAccountField : SecuritiesGenericField
{
public
SecuritiesAccountField(string sTag, string sQualifier) : base(sTag ?? "97A", sQualifier)
{
}

public string    BankCode
    {
    get { return  m_sBankCode; }
    set { m_sBankCode = value; }
    }

public string    AccountNumber
    {
    get { return  m_sAccountNumber; }
    set
        {
        // This caps only the number on its own; the combined length with the bank code is checked
        // in OnValidate.
        if (value != null && (value.Length > 35))
            throw new ArgumentException(value, "AccountNumber");
        m_sAccountNumber = value;
        }
    }

// from SwiftField:

public override bool    IsEmpty
    {
    get
        {
        return  m_sBankCode == null && m_sAccountNumber == null;
        }
    }
    
protected override string
OnValidate()
{
if (string.IsNullOrEmpty(m_sAccountNumber))
    return "Required AccountNumber missing.";
int nLength = m_sAccountNumber.Length;
// The +1 counts the slash separator: a 4-character code with a 30-character number gives 35 and
// passes, while a 31-character number would fail.
if (m_sBankCode != null)
    nLength += m_sBankCode.Length + 1;
if (nLength > 35)
    return  string.Format("Exceeding field length {0} > 35", nLength);
return  null;
}

protected override void
OnClear()
{
m_sBankCode = null;
m_sAccountNumber = null;
}

protected override string
OnGenerateFieldContent(string sTag, string sQualifier)
{
// An empty bank code writes the number alone, with no leading slash.
if (string.IsNullOrEmpty(m_sBankCode))
    return  m_sAccountNumber;
return  m_sBankCode + '/' + m_sAccountNumber;
}

protected override void
OnParseFieldContent(SwiftField aField)
{
string sBankCode = aField.ExtractSubfield(35, SwiftCharsets.All, SwiftSubfieldFlags.Optional);
string sAccountNumber = aField.ExtractSubfield(35, SwiftCharsets.All, SwiftSubfieldFlags.Optional);
// When the second extraction yields null, the single value read is taken as the account number, so
// it moves over and the bank code is cleared.
if (sAccountNumber != null)
    {
    m_sBankCode = sBankCode;
    m_sAccountNumber = sAccountNumber;
    }
else
    {
    m_sBankCode = null;
    m_sAccountNumber = sBankCode;
    }
}

//private:
private   string  m_sBankCode, m_sAccountNumber;
}


} // end of namespace Galvira.Swift.SecuritiesMarkets
