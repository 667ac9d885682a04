using System;
using System.Text;

namespace Galvira.Swift
{

/// <summary>
/// <para>The SwiftBalance class represents a
/// SWIFT balance field structure such as an opening or closing
/// balance, consisting of debit/credit mark, date, currency
/// and amount.</para>
/// </summary>

public class SwiftBalance {

    // Public interface

    public SwiftBalance() {
        // Clears all fields.
    }

    public SwiftBalance(decimal dcValue, string sCurrency, SwiftDate tDate) {
        // Goes through the setters, so an invalid currency throws ArgumentException here.
        DecValue = dcValue;
        Currency = sCurrency;
        Date = tDate;
    }

    public decimal DecValue {
        // Balance amount as maintained in .NET's decimal format; sign determines debit
        // (negative) or credit (positive).
        get { return m_dcValue; }
        // The sign carries debit or credit: -10 makes IsDebit true and DebitCreditFlag 'D', while
        // zero counts as credit.
        set { m_dcValue = value; }
    }

    public decimal Amount {
        // Amount of this balance as absolute value; sign is determined by debit/credit flags only.
        get { return m_dcValue >= 0 ? m_dcValue : -m_dcValue; }
    }

    public bool IsDebit {
        // Debit flag. Same information as DecValue<0 or DebitCreditFlag=='D'.
        get { return m_dcValue < 0; }
    }

    public char DebitCreditFlag {
        // Debit/credit flag: 'D' if IsDebit, 'C' otherwise.
        get { return IsDebit ? 'D' : 'C'; }
    }

    public string Currency {
        // Currency of the balance. MT940 only allows three letters or digits -- if currency
        // code is not set we will return XXX according to ISO.
        get { return m_sCurrency != null ? m_sCurrency : "XXX"; }
        set {
	        if (value != null && (value.Length != 3 ||
		        !SwiftCharset.IsAlphaNumeric(value))) { throw new ArgumentException(); }
	        m_sCurrency = value;
        }
    }

    public SwiftDate Date {
        // Balance date.
        get { return m_tDate; }
        set { m_tDate = value; }
    }

    public SwiftTime Time {
        // Time of balance.
        get { return m_tTime; }
        set { m_tTime = value; }
    }

    public void Add(decimal dcValue) {
        // Adds amount to current balance.
        m_dcValue += dcValue;
    }

    public void Sub(decimal dcValue) {
        // Subtracts amount from current balance.
        m_dcValue -= dcValue;
    }

    public override string ToString() {
        // Formats balance for MT940 output.
        StringBuilder sb = new StringBuilder(25);
        sb.Append(DebitCreditFlag);
        sb.Append(m_tDate.ToString(SwiftDateFormat.SwiftDateYYMMDD));
        // For -1234.5 in EUR this writes "D", the date as YYMMDD, "EUR" and "1234,5". A null
        // currency is written as "XXX".
        sb.Append(m_sCurrency == null ? "XXX" : m_sCurrency);
        sb.Append(SwiftAmt.Format(Amount));
        return sb.ToString();
    }

    public SwiftBalance Clone() {
        return new SwiftBalance { m_dcValue = m_dcValue, m_sCurrency = m_sCurrency, m_tDate = m_tDate, m_tTime = m_tTime };
    }

    // Private implementation

    private decimal m_dcValue;
    // The balance. Negative is debit flag 'D' for MT940/MT950.
    private string m_sCurrency;
    // The three-letter alphanumeric currency code, or null.
    private SwiftDate m_tDate;
    // Date of balance.
    private SwiftTime m_tTime;
    // Time of balance, if any.
}

} // namespace Galvira.Swift
