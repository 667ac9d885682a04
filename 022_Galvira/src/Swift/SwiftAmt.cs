/*
 * Represents an amount tagged with a currency, limited to 14 integer digits, and converts between
 * decimal values and SWIFT-style amount text in which a comma or point marks the decimals. Parse
 * and Format are static and usable on their own. An instance carries a currency and a value, and
 * the default instance, with no currency, counts as null. Amounts are ordered by currency first
 * and then by value, and Equals and every comparison operator are built on CompareTo.
 */
using System;

namespace Galvira.Swift
{
	public struct SwiftAmt : IComparable
	{
		private string f_sCurrency;
		private decimal f_dcValue;

		/// <summary>
		/// Fourteen nines: the bound enforced by the constructor and the Value setter, and the
		/// upper limit Format checks.
		/// </summary>
		public static readonly decimal MaxValue = (decimal)99999999999999L;

		// ============================================================
		// Methods
		// ============================================================
	
		public static decimal Parse(string sValue)
		{
			sValue = Txt.Squeeze(sValue);
			if (string.IsNullOrEmpty(sValue))
				return 0m;

			bool bNegative = false;
            decimal dc = 0m;
            char chDecimalPoint = '\0';
            char chOmissableSeparator = '\0';
			
			// One leading sign is removed; a lone sign leaves an empty string and yields 0.
			switch (sValue[0])
			{
                case '+' : 
                    sValue = sValue.Substring(1).Trim();
                    break;
                case '-': 
                    bNegative = true;
				    sValue = sValue.Substring(1).Trim();
                    break;
			}

			// The check scans right to left, so the rightmost ',' or '.' becomes the decimal point
			// and the other character, met further left, is a grouping separator that may repeat.
			// "1.234,56" reads as 1234.56, "1,234" as 1.234, and "1.234.567" throws because the
			// decimal point repeats.
			int nLength = sValue.Length;

			// 1. check format
			for (int i = nLength - 1; i >= 0; i--)
			{
				char chDigit = sValue[i];

				if (chDigit == ',' || chDigit == '.')
				{
					if (chDecimalPoint == '\0')
						chDecimalPoint = chDigit;
					else if (chOmissableSeparator == '\0')
					{
						if (chDigit == chDecimalPoint)
							throw new System.FormatException("Invalid value: " + sValue);

						chOmissableSeparator = chDigit;
					}
					else
					{
						if (chDigit != chOmissableSeparator)
							throw new System.FormatException("Invalid value: " + sValue);
					}
				}
				else if (chDigit < '0' || chDigit > '9')
					throw new System.FormatException("Invalid value: " + sValue);
			}
			// 2. compute it
            bool bUsingDecimalPlaces = false;
            // Digits after the decimal point are added at 0.1, 0.01 and so on; grouping separators
            // are skipped.
            decimal dcPrecision = (decimal)0.1;
			for (int i = 0; i < nLength; i++)
			{
				char c = sValue[i];

                if (c == chOmissableSeparator)
                    continue;
                else if (c == chDecimalPoint)
                {
					bUsingDecimalPlaces = true;
                    continue;
                }

				int nDigit = c - 48;

				if (!bUsingDecimalPlaces)
					dc = (dc * (decimal)10) + nDigit;
                else
                {
                    dc = dc + (decimal)nDigit * dcPrecision;
				    dcPrecision /= 10;
                }
			}

			return bNegative ? -dc : dc;
		} // Parse()

		/// <summary>
		/// Returns 0 on any failure, which cannot be told apart from a parsed zero.
		/// </summary>
		public static decimal TryParse(string sValue)
		{
			try
			{
				return SwiftAmt.Parse(sValue);
			}
			catch
			{
				return 0;
			}
		}

        public static string Format(decimal dcValue, char chDecimalPoint, int nDecimalPlaces)
        {
			// nDecimalPlaces -1 means as many decimals as the value needs; 0 to 13 fixes the
			// number of decimals, padding shorter values and rejecting longer ones.
			if (dcValue > SwiftAmt.MaxValue)
				throw new System.ArgumentOutOfRangeException("dcValue", dcValue, "Value exceeds MaxValue!");
			else if (chDecimalPoint != '.' && chDecimalPoint != ',')
				throw new System.ArgumentOutOfRangeException("chDecimalPoint", chDecimalPoint, string.Empty);
			else if (nDecimalPlaces < -1 || nDecimalPlaces > 13)
				throw new System.ArgumentOutOfRangeException("nDecimalPlaces", nDecimalPlaces, string.Empty);

			bool bNegative = false;
			if (dcValue < 0)
			{
				bNegative = true;
				dcValue = -dcValue;
			}

			int nActualDecimalPlaces = 0;

			// Scales the value until it is whole, counting decimals; trailing zeros in the
			// decimal's scale don't count, as 12.50m becomes whole after one step.
			while (decimal.Truncate(dcValue) != dcValue)
			{
				dcValue *= 10;
				nActualDecimalPlaces++;
			}

			if (nDecimalPlaces != -1 && nActualDecimalPlaces > nDecimalPlaces)
				throw new System.FormatException(string.Format("Number {0} has too many decimal places {1}!", dcValue, nActualDecimalPlaces));

			// 17 leaves room for 14 integer digits, the separator and the sign, plus the decimals.
			char[] vcValue = new char[17 + Math.Max(nDecimalPlaces, nActualDecimalPlaces)];
			int nPos = vcValue.Length;

			// Zeros pad the fraction up to the requested count. Format(12.5m, ',', 2): one actual
			// decimal, value becomes 125; one pad '0', then '5', the ',', then '2' and '1', giving
			// "12,50".
			if (nDecimalPlaces > 0)		// be tolerant about any values 
			{
				while (nDecimalPlaces > nActualDecimalPlaces)		// pad with trailing zeros
				{
					vcValue[--nPos] = '0';
					nDecimalPlaces--;
				}
			}

			while (nActualDecimalPlaces > 0)
			{
				vcValue[--nPos] = (char)((int)(dcValue % 10) + 48);
				dcValue = decimal.Truncate(dcValue / 10);
				nActualDecimalPlaces--;
			}

			// The separator is always written, so a whole value such as 100 formats as "100,".
			vcValue[--nPos] = chDecimalPoint;

			do
			{
				vcValue[--nPos] = (char)((int)(dcValue % 10) + 48);
				dcValue = decimal.Truncate(dcValue / 10);
			} while (dcValue != 0);

			int nLength = vcValue.Length - nPos;

			// The 15-character limit counts digits and separator but not the sign.
			if (nLength > 15)
				throw new System.FormatException("Value: " + new string(vcValue, nPos, nLength) + " is too long.");

			if (bNegative)
				vcValue[--nPos] = '-';

			return new string(vcValue, nPos, vcValue.Length - nPos);
        }

        public static string Format(decimal dcValue)
        {
            return SwiftAmt.Format(dcValue, ',', -1);
        }

		// ============================================================
		// Properties
		// ============================================================
	
		public bool IsNull
		{
			// Only the default instance lacks a currency, since the constructor and the setter
			// reject null.
			get { return f_sCurrency == null; }
		}

		public bool IsNegative
		{
			get { return f_dcValue < 0; }
		}

		public string Currency
		{
			get { return f_sCurrency; }

			set
			{
				if (value == null)
					throw new ArgumentNullException("Currency");

				if (value.Length != 3 || !SwiftCharset.IsAlphaNumeric(value))
					throw new ArgumentOutOfRangeException("Currency", value, string.Empty);

				f_sCurrency = value;
			}
		}

		public decimal Value
		{
			get { return f_dcValue; }

			set
			{
				if (value < -MaxValue || value > MaxValue)
					throw new ArgumentOutOfRangeException("Value", value, string.Empty);

				f_dcValue = value;
			}
		}

		public SwiftAmt Add(decimal dcValue)
		{
			// Returns a new amount; on a null amount the constructor throws ArgumentNullException
			// because the currency is null.
			return new SwiftAmt(f_dcValue + dcValue, f_sCurrency);
		}

		// ============================================================
		// Methods
		// ============================================================

		public SwiftAmt(decimal dcValue, string sCurrency)
		{
			if (sCurrency == null)
				throw new ArgumentNullException("sCurrency");

			if (dcValue < -MaxValue || dcValue > MaxValue)
				throw new ArgumentOutOfRangeException("dcValue", dcValue, string.Empty);

			if (sCurrency.Length != 3 || !SwiftCharset.IsAlphaNumeric(sCurrency))
				throw new ArgumentOutOfRangeException("sCurrency", sCurrency, string.Empty);

			f_dcValue = dcValue;
			f_sCurrency = sCurrency;
		}

		public SwiftAmt(string sValue, string sCurrency) : this(SwiftAmt.Parse(sValue), sCurrency)
		{
		}

		public override string ToString()
		{
			if (this.IsNull)
				return "null";

			return f_sCurrency + SwiftAmt.Format(f_dcValue);
		}

		public override int GetHashCode()
		{
			return (f_sCurrency == null ? 0 : f_sCurrency.GetHashCode()) ^ f_dcValue.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Equal means same currency and same value.
			return this.CompareTo(obj) == 0;
		}

		public int CompareTo(object obj)
		{
			SwiftAmt aRhs;

			// Anything other than a SwiftAmt is compared as NullAmt. A differing currency decides
			// the order through string.Compare, which puts a null currency first; values are
			// compared only when currencies match.
			if (obj is SwiftAmt)
				aRhs = (SwiftAmt)obj;
			else
				aRhs = NullAmt;

			if (f_sCurrency != aRhs.f_sCurrency)
				return string.Compare(f_sCurrency, aRhs.f_sCurrency);

			return f_dcValue.CompareTo(aRhs.f_dcValue);
		}

		public static readonly SwiftAmt NullAmt = new SwiftAmt();

		// ------------ Comparison operators ----------------

		public static bool operator == (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) == 0;
		}

		public static bool operator != (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) != 0;
		}

		public static bool operator < (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) < 0;
		}

		public static bool operator > (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) > 0;
		}

		public static bool operator <= (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) <= 0;
		}

		public static bool operator >= (SwiftAmt lhs, SwiftAmt rhs)
		{
			return lhs.CompareTo(rhs) >= 0;
		}
	}
}
