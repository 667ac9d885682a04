using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// Represents a single statement line of a Swift account statement.
	/// </summary>
	public class SwiftStatementLine
	{
		/// <summary>
		/// An entry date of null means no specific date.
		/// </summary>
		public SwiftDate EntryDate
		{
			get { return m_aEntryDate; }
			set { m_aEntryDate = value; }
		}
		private SwiftDate m_aEntryDate;

		/// <summary>
		/// A value date of null means no specific date.
		/// </summary>
		public SwiftDate ValueDate
		{
			get { return m_aValueDate; }
			set { m_aValueDate = value; }
		}
		private SwiftDate m_aValueDate;

		/// <summary>
		/// A debit/credit mark of null means no specific mark.
		/// </summary>
		public string DebitCreditMark
		{
			get
			{
				return m_sDebitCreditMark;
			}
			set
			{
				// Only these six marks are accepted; R marks a reversal and E is used for SEPA
				// clearing.
				if(	value == null || value == "C" || value == "D" 
					||
					value == "RC" || value == "RD" 
					|| 
					value == "EC" || value == "ED"	// needed for SEPA Clearing
					)
				{
					m_sDebitCreditMark = value;
					return;
				}
				throw new ArgumentOutOfRangeException();
			}
		}
		private string m_sDebitCreditMark;

        /// <summary>
        /// DebitCreditMark in binary format.
        /// </summary>
        public bool IsDebit
        {
            get
            {
                // A reversal of a credit ("RC") counts as a debit, while "RD" does not.
                return(m_sDebitCreditMark != null
                    && (
                            m_sDebitCreditMark == "D"
                            ||
                            m_sDebitCreditMark == "RC"
                            ||
                            m_sDebitCreditMark == "ED"
                        )
                    );
            }
        }

		/// <summary>
		/// Indicates a reversal.
		/// Gets whether the line is a reversal.
		/// Only meaningful in connection with IsDebit.
		/// </summary>
		public bool IsReversal
		{
			get
			{
                return(m_sDebitCreditMark != null
                    && (
                            m_sDebitCreditMark == "RD"
                            ||
                            m_sDebitCreditMark == "RC"
                        )
                    );
			}
		}

		/// <summary>
		/// Amount and currency.
		/// </summary>
		public SwiftAmt Amount
		{
			get
			{
				// "XXX" is used when no currency is set, so Amount always gets a code.
				return new SwiftAmt(m_dAmount, m_sCurrency == null ? "XXX" : m_sCurrency);
			}
		}

		/// <summary>
		/// ISO 3-character currency code for amount.
		/// Null if none is present.
		/// </summary>

		public string Currency
		{
			get
			{
				return m_sCurrency;
			}
			set
			{
				m_sCurrency = value;
			}
		}
		private string m_sCurrency;

		/// <summary>
		/// Amount in currency. Alway non-negative.
		/// </summary>
		/// <value></value>
		public decimal Value
		{
			get { return m_dAmount; }
			set
			{
				if(value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_dAmount = value;
			}
		}
		private decimal m_dAmount;

		/// <summary>
		/// Sets and gets the decimal value of the line according to DebitCreditMark.
		/// </summary>
		public decimal DecValue
		{
			get
			{
				if(IsDebit)
				{
					return -m_dAmount;
				}
				return m_dAmount;
			}
			set
			{
				// Negative input stores the absolute amount with "D", otherwise "C", so a reversal
				// or E mark is replaced by a plain one.
				if(value < 0)
				{
					m_dAmount = -value;
					m_sDebitCreditMark = "D";
				}
				else
				{
					m_dAmount = value;
					m_sDebitCreditMark = "C";
				}
			}
		}


		/// <summary>
		/// A funds code of '\0' means no fund code.
		/// </summary>
		public char FundsCode
		{
			get
			{
				if(m_sCurrency == null)
				{
					return '\0';
				}
				// Only the third character is the funds code; the Currency setter does not check
				// the length, so a shorter string fails here.
				return m_sCurrency[2];
			}
			set
			{
				if(value == '\0' || SwiftCharset.IsAlpha(value))
				{
					// The funds code is stored as the third character of the currency, so setting
					// it replaces any currency set before; '\0' is stored as a character too and
					// does not clear the currency.
					m_sCurrency = "XX" + value;
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Payment purpose.
		/// Returns an array with a maximum of 14 strings.
		/// </summary>
		public string[] PaymtPurpose
		{
			get
			{
				return m_aPaymtPurpose.ToArray();
			}
			set
			{
				m_aPaymtPurpose.SetLines(value);
			}
		}

		/// <summary>
		/// Returns those SEPA-tags from the SEPA-payment purpose that were not parsed and set in their respective properties.
		/// These include for example the fields "DDAT+", "MSGID+", "CREDATE+", "NBOFTX+" or any other, unknown fields.
		/// </summary>
		public string SepaPaymtPurpose
		{
			get
			{
                string sPurpose = this.m_sSepaPaymtPurpose;

                foreach(KeyValuePair<string, string> kvField in m_vUnknownSepaFields)
                {
                    // Unknown tags follow the purpose text, one per line, as tag then value.
                    sPurpose+= Environment.NewLine + kvField.Key + kvField.Value;
                }

				return sPurpose;
			}
		}

        /// <summary>
        /// Returns the PurposeCode of the SEPA Transaction.
        /// </summary>
        public string PurposeCode
        {
            get
            {
                return this.m_sPurposeCode;
            }

            set
            {
                if (value != null) {
                    if (value.Length != 4 || !SwiftCharset.IsAlphaNumeric(value)) {
                        throw new ArgumentException();
                    }
                }

                m_sPurposeCode = value;
            }
        }

		/// <summary>
		/// Account number of payee/payer (max 34 chars, SWIFT field 86 only). 
		/// Null if not present.
		/// </summary>
		public string PayeePayerAcctNo
		{
			get
			{
				return m_sPayeePayerAcctNo;
			}
			set
			{
				if(value == null
					||
					(value.Length <= MaxPayeePayerAcctNoLength
					&& SwiftCharset.IsAlphaNumeric(value))
				)
				{
					m_sPayeePayerAcctNo = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sPayeePayerAcctNo;

		/// <summary>
		/// Bank code of payee/payer (max 12 chars, SWIFT field 86 only).
		/// Null if not present.
		/// </summary>
		public string PayeePayerBankCode
		{
			get
			{
				return m_sPayeePayerBankCode;
			}
			set
			{
				if(value == null
					||
					(value.Length <= MaxPayeePayerBankCodeLength
					&& SwiftCharset.IsAlphaNumeric(value))
				)
				{
					m_sPayeePayerBankCode = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sPayeePayerBankCode;

        /// <summary>
		/// Name of payee/payer (first line of max 27 chars, SWIFT field 86 only).
		/// Null if not present.
        /// If the entire Name is shorter, it is returned as is.
		/// </summary>
		public string PayeePayerName1
		{
			get
			{
				if(m_sPayeePayerName == null
					||
					m_sPayeePayerName.Length <= MaxPayeePayerNameLength)
				{
					return m_sPayeePayerName;
				}
				// A name longer than 27 characters is split: the first 27 here, the next up to 27
				// in PayeePayerName2; anything past 54 is not returned by either.
				return m_sPayeePayerName.Substring(0, MaxPayeePayerNameLength);
			}
		}
        /// <summary>
		/// Name of payee/payer (second line of max 27 chars, SWIFT field 86 only).
		/// Null if not present.
        /// It returns null, if the entire Name fits in a single line.
		/// </summary>
		public string PayeePayerName2
		{
			get
			{
				if(m_sPayeePayerName == null
					||
					m_sPayeePayerName.Length <= MaxPayeePayerNameLength)
				{
					return null;
				}
				if(m_sPayeePayerName.Length <= MaxPayeePayerNameLength*2)
				{
					return m_sPayeePayerName.Substring(MaxPayeePayerNameLength);
				}
				return m_sPayeePayerName.Substring(MaxPayeePayerNameLength, MaxPayeePayerNameLength);
			}
		}
        public string PayeePayerName
        {
            get
            {
                return m_sPayeePayerName;
            }
            set
            {
                m_sPayeePayerName = value;

            }
        }
		private string m_sPayeePayerName;

		/// <summary>
		/// Text key extension (3 numeric chars, SWIFT field 86 only).
		/// Null if not present.
		/// </summary>
		public string TextKeyExt
		{
			get
			{
				return m_sTextKeyExt;
			}
			set
			{
				if(value == null
					||
					(value.Length == 3
					&& SwiftCharset.IsNumeric(value))
				)
				{
					m_sTextKeyExt = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sTextKeyExt;

		/// <summary>
		/// Transaction type identification code (4 alphanumeric chars).
		/// Null if not present.
		/// </summary>
		public string TranTypeIdCode
		{
			get
			{
				return m_sTranTypeIdCode;
			}
			set
			{
				if(value == null
					||
					(value.Length == 4
					&& SwiftCharset.IsAlpha(value[0])
					&& SwiftCharset.IsAlphaNumeric(value))
				)
				{
					m_sTranTypeIdCode = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sTranTypeIdCode;

		/// <summary>
		/// Owner/customer reference (max 35 chars).
		/// Null if none.
		/// </summary>
		public string OwnerRef
		{
			get
			{
				return m_sOwnerRef;
			}
			set
			{
				if(	value == null
					|| value.Length <= MaxOwnerRefLength
				)
				{
					m_sOwnerRef = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sOwnerRef;

		/// <summary>
		/// Bank reference (max 16 chars).
		/// Null if none.
		/// </summary>
		public string BankRef
		{
			get
			{
				return m_sBankRef;
			}
			set
			{
				m_sBankRef = value;
			}
		}
		private string m_sBankRef;

		/// <summary>
		/// Supplementary details (max 34 chars).
		/// Null if none.
		/// </summary>
		public string SupplementaryDetails
		{
			get
			{
				return m_sSupplementaryDetails;
			}
			set
			{
				m_sSupplementaryDetails = value;
			}
		}
		private string m_sSupplementaryDetails;

		/// <summary>
		/// ZKA transaction code (3 chars, SWIFT field 86 only).
		/// Null if not present.
		/// </summary>
		public string ZkaTranCode
		{
			get
			{
				return m_sZkaTranCode;
			}
			set
			{
				if(value == null
					||
					(value.Length == 3
					&& SwiftCharset.IsNumeric(value))
				)
				{
					m_sZkaTranCode = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sZkaTranCode;

		/// <summary>
		/// Entry text (max 27 chars, SWIFT field 86 only).
		/// Null if not present.
		/// </summary>
		public string EntryText
		{
			get
			{
				return m_sEntryText;
			}
			set
			{
				if(value == null
					|| value.Length <= MaxEntryTextLength
				)
				{
					m_sEntryText = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sEntryText;

		/// <summary>
		/// Prima Nota number (max 10 chars, SWIFT field 86 only).
		/// Null if not present.
		/// </summary>
		public string PrimaNotaNo
		{
			get
			{
				return m_sPrimaNotaNo;
			}
			set
			{
				if(value == null
					|| value.Length <= MaxPrimaNotaNoLength
				)
				{
					m_sPrimaNotaNo = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sPrimaNotaNo;

		/// <summary>
		/// SEPA transaction reference. Max 35 chars.
		/// Null if not present.
		/// </summary>
		public string EndToEndId
		{
			get 
			{
				return m_sEndToEndId;
			}
			set
			{
				if(value == null
					|| value.Length <= MaxEndToEndIdLength
				)
				{
					m_sEndToEndId = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sEndToEndId;

		/// <summary>
		/// SEPA mandate reference. Max 35 characters.
		/// </summary>
		public string MandateId
		{
			get
			{ 
				return m_sMandateId; 
			}
			set
			{
				if(value == null
					|| value.Length <= MaxMandateIdLength
				)
				{
					m_sMandateId = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sMandateId;

		/// <summary>
		/// SEPA creditor reference. Max 35 characters.
		/// </summary>
		public string CreditorId
		{
			get
			{ 
				return m_sCreditorId; 
			}
			set
			{
				if(value == null
					|| value.Length <= MaxCreditorIdLength
				)
				{
					m_sCreditorId = value;
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}
		private string m_sCreditorId;

		/// <summary>
		/// SEPA ultimate originator name. Maximum length implied by the size of the SWIFT fields it appears in.
		/// </summary>
		public string UltimateOriginatorName
		{
			get
			{ 
				return m_sUltimateOriginatorName; 
			}
			set
			{
                m_sUltimateOriginatorName = value;
			}
		}
		private string m_sUltimateOriginatorName;

		/// <summary>
		/// SEPA ultimate payee/payer name. Maximum length implied by the size of the SWIFT fields it appears in.
		/// </summary>
		public string UltimatePayeePayerName
		{
			get
			{ 
				return m_sUltimatePayeePayerName; 
			}
			set
			{
                m_sUltimatePayeePayerName = value;
			}
		}
		private string m_sUltimatePayeePayerName;

		/// <summary>
		/// Constructor
		/// </summary>
		public SwiftStatementLine()
		{
			m_aPaymtPurpose = new SwiftTextLines();
			m_vUnknownSepaFields = new List<KeyValuePair<string,string> >();
		}

		/// <summary>
		/// Constructor, initializes from SWIFT Field 61.
		/// </summary>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		public SwiftStatementLine(SwiftField aField61)
		{
			m_aPaymtPurpose = new SwiftTextLines();
			m_vUnknownSepaFields = new List<KeyValuePair<string,string> >();
			if(aField61 == null)
			{
				throw new ArgumentNullException();
			}
			if(	aField61.FieldType != SwiftFieldType.NonGenericField
				|| aField61.Tag != "61" || aField61.Content == null)
			{
				throw new ArgumentOutOfRangeException();
			}

			_ProcessField61(aField61);
		}

		/// <summary>
		/// Augments statement line with associated field 86 information.
		/// </summary>
		/// <param name="aField86">Swift field 86</param>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		public void AugmentInfoToAcctOwner(SwiftField aField86)
		{
			if(aField86 == null)
			{
				throw new ArgumentNullException();
			}
			if(	aField86.FieldType != SwiftFieldType.NonGenericField
				|| aField86.Tag != "86" || aField86.Content == null)
			{
				throw new ArgumentOutOfRangeException();
			}

			_ProcessField86(aField86);
		}

		/// <summary>
		/// Augments statement line with non-SWIFT information.
		/// </summary>
		/// <remarks>
		/// WARNING: This method is deprecated!
		/// Non SWIFT data is specifically disencouraged in the latest SWIFT documentation and may not be used for any new products.
		/// </remarks>
		/// <param name="aFieldNS">Non-SWIFT field NS</param>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		internal void AugmentNonSwift(SwiftField aFieldNS)
		{
			if(aFieldNS == null)
			{
				throw new ArgumentNullException();
			}
			if(	aFieldNS.FieldType != SwiftFieldType.NonGenericField
				|| aFieldNS.Tag != "NS" || aFieldNS.Content == null)
			{
				throw new ArgumentException();
			}

			_ProcessFieldNS(aFieldNS);
		}

		/// <summary>
		/// Creates a SWIFT field 61 from this instance.
		/// Throws an exception if ValueDate, DebitCreditMark or TranTypeIdCode is null.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public SwiftField BuildField61()
		{
			// ValueDate, DebitCreditMark and TranTypeIdCode are required parts of field 61.
			if(m_aValueDate.IsNull || m_sDebitCreditMark == null || m_sTranTypeIdCode == null)
			{
				throw new InvalidOperationException();
			}
			// 102 is only the starting capacity; the builder grows as needed.
			StringBuilder aContent = new StringBuilder(102);
			aContent.Append(m_aValueDate.ToString(SwiftDateFormat.SwiftDateYYMMDD));
			if(!m_aEntryDate.IsNull)
			{
				aContent.Append(m_aEntryDate.ToString(SwiftDateFormat.SwiftDateMMDD));
			}
			aContent.Append(m_sDebitCreditMark);
			if(m_sCurrency != null)
			{
				// Only the funds code at index 2 is written, not the full currency.
				aContent.Append(m_sCurrency[2]);
			}
			aContent.Append(SwiftAmt.Format(m_dAmount));
			aContent.Append(m_sTranTypeIdCode);
			if(m_sOwnerRef != null && m_sOwnerRef != "")
			{
				aContent.Append(m_sOwnerRef);
			}
			else
			{
				aContent.Append("NONREF");
			}
			if(m_sBankRef != null && m_sBankRef != "")
			{
				aContent.Append("//");
				aContent.Append(m_sBankRef);
			}
			if(m_sSupplementaryDetails != null)
			{
				aContent.Append('\n');
				aContent.Append(m_sSupplementaryDetails);
			}
			return new SwiftField("61", aContent.ToString());
		}

		/// <summary>
		/// Creates a SWIFT field 86 from this instance.
		/// Returns null if no 86 info is present.
		/// </summary>
		public SwiftField BuildField86()
		{
			StringBuilder aContent = new StringBuilder(396);
			// With no transaction code the purpose lines are written as plain text, one per line.
			if(m_sZkaTranCode == null)
			{
				if(m_aPaymtPurpose != null)
				{
					aContent.Append(m_aPaymtPurpose.Join("\n"));
				}				
			}
			else
			{
				aContent.Append(m_sZkaTranCode);

				// Check if it is a 9-statement
				if(m_sZkaTranCode.StartsWith("9"))
				{
					if(m_aPaymtPurpose != null)
					{
						aContent.Append(m_aPaymtPurpose.Join("\n"));
					}				
				}
				else
				{
					if(!string.IsNullOrEmpty(m_sEntryText))
					{
						aContent.Append("?00");
						aContent.Append(m_sEntryText);
					}
					if(!string.IsNullOrEmpty(m_sPrimaNotaNo))
					{
						aContent.Append("?10");
						aContent.Append(m_sPrimaNotaNo);
					}
					if(m_aPaymtPurpose != null)
					{
						// Purpose lines 0-9 go to ?20-?29 and lines 10-14 to ?60-?64.
						for(int i = 0; i < 10; i++)
						{
							if(i >= m_aPaymtPurpose.Count)
							{
								break;
							}
							aContent.Append("?2");
							aContent.Append((char)('0' + i));
							aContent.Append(m_aPaymtPurpose[i]);
						}
					}
					if(!string.IsNullOrEmpty(m_sPayeePayerBankCode))
					{
						aContent.Append("?30");
						aContent.Append(m_sPayeePayerBankCode);
					}
					if(!string.IsNullOrEmpty(m_sPayeePayerAcctNo))
					{
						aContent.Append("?31");
						aContent.Append(m_sPayeePayerAcctNo);
					}
					if(!string.IsNullOrEmpty(PayeePayerName1))
					{
						aContent.Append("?32");
						aContent.Append(PayeePayerName1);
					}
					if(!string.IsNullOrEmpty(PayeePayerName2))
					{
						aContent.Append("?33");
						aContent.Append(PayeePayerName2);
					}
					if(!string.IsNullOrEmpty(m_sTextKeyExt))
					{
						aContent.Append("?34");
						aContent.Append(m_sTextKeyExt);
					}
					if(m_aPaymtPurpose != null)
					{
						for(int i = 0; i < 5; i++)
						{
							if(i+10 >= m_aPaymtPurpose.Count)
							{
								break;
							}
							aContent.Append("?6");
							aContent.Append((char)('0' + i));
							aContent.Append(m_aPaymtPurpose[i+10]);
						}
					}

					// Now insert linefeeds every 66 chars into output
					for(int i = 65; i < aContent.Length; i += 66)
					{
						aContent.Insert(i, '\n');
					}
				}
			}

			// Non-empty 86 info?
			if(aContent.Length > 0)
			{
				return new SwiftField("86", aContent.ToString());
			}
			return null;
		}

		/// <summary>
		/// Returns true if the two objects are semantically equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			SwiftStatementLine aOther = obj as SwiftStatementLine;
			if(aOther == null)
			{
				return false;
			}
			return
				m_aEntryDate == aOther.m_aEntryDate
				&& m_aValueDate ==	aOther.m_aValueDate
				&& m_sDebitCreditMark == aOther.m_sDebitCreditMark
				&& m_dAmount == aOther.m_dAmount
				&& m_sCurrency == aOther.m_sCurrency
				&& m_sPayeePayerAcctNo == aOther.m_sPayeePayerAcctNo
				&& m_sPayeePayerBankCode == aOther.m_sPayeePayerBankCode
				&& m_sPayeePayerName == aOther.m_sPayeePayerName
				&& m_sTextKeyExt == aOther.m_sTextKeyExt
				&& m_aPaymtPurpose == aOther.m_aPaymtPurpose
				&& m_sTranTypeIdCode == aOther.m_sTranTypeIdCode
				&& m_sOwnerRef == aOther.m_sOwnerRef
				&& m_sBankRef == aOther.m_sBankRef
				&& m_sSupplementaryDetails == aOther.m_sSupplementaryDetails
				&& m_sZkaTranCode == aOther.m_sZkaTranCode
				&& m_sEntryText == aOther.m_sEntryText
				&& m_sPrimaNotaNo == aOther.m_sPrimaNotaNo
				&& m_sEndToEndId == aOther.m_sEndToEndId
				&& m_sMandateId == aOther.m_sMandateId
				&& m_sCreditorId == aOther.m_sCreditorId
				&& m_sUltimateOriginatorName == aOther.m_sUltimateOriginatorName
				&& m_sUltimatePayeePayerName == aOther.m_sUltimatePayeePayerName
				;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			// Only entry date and amount are hashed, so lines equal under Equals always hash the
			// same.
			return m_aEntryDate.GetHashCode() ^ m_dAmount.GetHashCode();
		}

		/// <summary>
		/// Initializes a SWIFT statement line from a SWIFT Field 61.
		/// </summary>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		[SuppressMessage("Reliability", "CA2001:AvoidCallingProblematicMethods")]
		private void _ProcessField61(SwiftField aField61)
		{
			string sField61 = aField61.Content;
			string sSubField;

			int nPos = 0;

			try
			{
				sSubField = aField61.Subfield(ref nPos, 6, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
				m_aValueDate = SwiftDate.Parse(sSubField, SwiftDateFormat.SwiftDateYYMMDD);

				sSubField = aField61.Subfield(ref nPos, 4, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
				if(sSubField != null)
				{
					// The optional 4 digits are MMDD of the entry date; only range checks are done
					// here, so a day such as 31 in a 30-day month reaches the SwiftDate
					// constructor.
					int nEntryMonth = (sSubField[0]-'0')*10 + sSubField[1]-'0';
					int nEntryDay = (sSubField[2]-'0')*10 + sSubField[3]-'0';
					if(nEntryMonth < 1 || nEntryMonth > 12 || nEntryDay < 1 || nEntryDay > 31)
					{
						throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField61);
					}

					// determine the year from value date (which is in same fiscal year as posting date)
					int nEntryYear;
					if(m_aValueDate.IsNull)
					{
						nEntryYear = DateTime.Now.Year;
					}
					else
					{
						nEntryYear = m_aValueDate.Year;
						int nMonthDiff = m_aValueDate.Month - nEntryMonth;
						if(nMonthDiff < -6)
						{
							nEntryYear -= 1;
						}
						else if(nMonthDiff > 6)
						{
							nEntryYear += 1;
						}
					}

					m_aEntryDate = new SwiftDate(nEntryYear, nEntryMonth, nEntryDay);
				}

				// A funds code, when present, sits after the mark and is stored as "XX" plus that
				// letter in the currency field, so FundsCode reads it back from index 2.
				if(sField61[nPos] == 'C' || sField61[nPos] == 'D')
				{
					m_sDebitCreditMark = sField61.Substring(nPos, 1);
					nPos += 1;
				}
				else if(
					(sField61[nPos] == 'R' || sField61[nPos] == 'E') &&
					(sField61[nPos+1] == 'C' || sField61[nPos+1] == 'D'))
				{
					m_sDebitCreditMark = sField61.Substring(nPos, 2);
					nPos += 2;
				}
				else
				{
					throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField61);
				}

				if(SwiftCharset.IsAlpha(sField61[nPos]))
				{
					FundsCode = sField61[nPos];
					nPos++;
				}
				else
				{
					m_sCurrency = null;
				}

				sSubField = aField61.Subfield(ref nPos, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
				m_dAmount = SwiftAmt.Parse(sSubField);

				// Up to 39 characters hold the 4-character transaction type code followed by the
				// owner reference; the subfield stops before "//" or a line break so the bank
				// reference and supplementary details stay separate.
				sSubField = aField61.Subfield(ref nPos, 39, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtDoubleSlash | SwiftSubfieldFlags.EndsAtCrLf);
				m_sTranTypeIdCode = null;
				m_sOwnerRef = null;
				if(sSubField != null)
				{
					if(sSubField.Length > 4)
					{
						m_sTranTypeIdCode = sSubField.Substring(0, 4);
                        m_sOwnerRef = sSubField.Substring(4);
						// "NONREF" is the placeholder BuildField61 writes for an empty owner
						// reference, so it is mapped back to null to round-trip.
						if(m_sOwnerRef == "NONREF")
						{
							m_sOwnerRef = null;
						}
					}
					else
					{
						m_sTranTypeIdCode = sSubField;
					}
				}

				// Both characters of "//" are checked, and the bound nPos < Length-1 keeps the
				// second index inside the string.
				if(nPos < sField61.Length-1 && sField61[nPos] == '/' && sField61[nPos+1] == '/')
				{
					nPos += 2;
					m_sBankRef = aField61.Subfield(ref nPos, int.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);
				}

				if(nPos < sField61.Length)
				{
					if(sField61[nPos] == '\n')
					{
						nPos++;
					}
					m_sSupplementaryDetails = aField61.Subfield(ref nPos, int.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional);
				}

				// Any text left after the supplementary details means the content did not follow
				// the expected layout.
				if(nPos != sField61.Length)
				{
					throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField61);
				}
				
			}
			catch(FormatException)
			{
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField61);
			}
		}

		/// <summary>
		/// Augments a SWIFT statement line from a SWIFT Field 86.
		/// </summary>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		private void _ProcessField86(SwiftField aField86)
		{
			int nPos = 0;
			int i = 0;
			string sContent = aField86.Content;
			
			// A "999" code marks unstructured text; everything after the code becomes the payment
			// purpose and SEPA tags are parsed from it.
			if(sContent.StartsWith("999"))
			{
				m_sZkaTranCode = "999"; // For SEPA necessary
				m_aPaymtPurpose.SetText(sContent.Substring(3));
				_ProcessSepa();
				return;
			}

			// Check for accounting statement code
			Regex aRegex = new Regex(@"^(\d{2,5})(.)\d\d");
			Match aMatch = aRegex.Match(sContent); 
			if(!aMatch.Success)
			{
				// This should not happen, but we're tolerant anyway
				// and just parse it as 6-91 code.
				m_aPaymtPurpose.SetText(sContent);
				_ProcessSepa();
				return;
			}

			// Extract ZKA code
			m_sZkaTranCode = aMatch.Groups[1].Value;
			
			// Extract delimiter
			char cDelimiter = aMatch.Groups[2].Value[0];
			
			// Extract content without ZKA code
			sContent = sContent.Substring(aMatch.Groups[1].Length);
			
			// Strip off linefeeds embedded in subfields
			sContent = sContent.Replace("\n", "");

			// Reset subfields
			m_aPaymtPurpose.Clear();
			m_vUnknownSepaFields.Clear();

			// Iterate subfields
			while(nPos < sContent.Length-2)
			{
				// Extract tag
				if(!SwiftCharset.IsNumeric(sContent[nPos+1]) || !SwiftCharset.IsNumeric(sContent[nPos+2]))
				{
					throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField86);
				}
				int nSubTag = (sContent[nPos+1]-'0')*10 + sContent[nPos+2]-'0';
				i = nPos;
				nPos = i + 3;

				// Find end of subfield
				for(i = nPos; i < sContent.Length; i++)
				{
					if(sContent[i] == cDelimiter
						&& i+2 < sContent.Length
						&& SwiftCharset.IsNumeric(sContent[i+1])
						&& SwiftCharset.IsNumeric(sContent[i+2])
					)
					{
						break;
					}
				}

				// Extract subfield content
				string sSubFieldContent = sContent.Substring(nPos, i-nPos);
				nPos = i;

				try
				{
					// Trim subfield content
					string sSubFieldContentTrimmed = sSubFieldContent.Trim();

					switch(nSubTag)
					{
						case 0: // "?00"
							m_sEntryText = sSubFieldContentTrimmed;
							break;
						case 10: // "?10"
							m_sPrimaNotaNo = sSubFieldContentTrimmed;
							break;
						case 20: case 21: case 22: case 23: case 24:
						case 25: case 26: case 27: case 28: case 29:
						case 60: case 61: case 62: case 63:
							// Purpose lines keep their untrimmed content, because the spaces at
							// line joins matter when the lines are joined for SEPA parsing.
							m_aPaymtPurpose.AddLine(sSubFieldContent);
							break;
						case 30: // "?30"
							m_sPayeePayerBankCode = sSubFieldContentTrimmed;
							break;
						case 31: // "?31"
							m_sPayeePayerAcctNo = sSubFieldContentTrimmed;
							break;
						case 32: case 33: // "?32", "?33":
                            // Name parts from ?32 and ?33 are appended untrimmed so the second
                            // line continues the first; a name already set before this call is
                            // extended as well.
                            m_sPayeePayerName += sSubFieldContent;
							break;
						case 34: // "?34"
							m_sTextKeyExt = sSubFieldContentTrimmed;
							break;
						default:
							break;
					}
				}
				catch(ArgumentException)
				{
				}
			}

			_ProcessSepa();
		}

		/// <summary>
		/// Augments a SWIFT statement line from a non-SWIFT Field NS.
		/// </summary>
		/// <exception cref="SwiftException">Thrown if a parse error occurred.</exception> 
		private void _ProcessFieldNS(SwiftField aFieldNS)
		{
			// Each line starts with a 2-digit tag; lines of 2 characters or fewer carry no value
			// and are skipped.
			string[] vsLines = aFieldNS.Content.Split('\n');
			foreach(string sLine in vsLines)
			{
				string sSubField = sLine;
				if(sSubField.Length > 2)
				{
					string sStartTag = sSubField.Substring(0, 2);
					sSubField = sSubField.Substring(2).Trim();
					switch(sStartTag)
					{
						case "01": case "02": case "03": case "04": case "05":
						case "06": case "07": case "08": case "09": case "10":
						case "11": case "12": case "13": case "14":
							m_aPaymtPurpose.AddLine(sSubField);
							break;
						case "15":
							m_sPayeePayerName = sSubField;
							break;
						case "17":
							// These go through the property setters, so an overlong or invalid
							// value throws ArgumentException out of this method.
							EntryText = sSubField;
							break;
						case "18":
							PrimaNotaNo = sSubField;
							break;
						case "33":
							PayeePayerBankCode = sSubField;
							break;
						case "34":
							PayeePayerAcctNo = sSubField;
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Detects SEPA payment purposes (starting with "SVWZ+") and parses them into the respective properties.
		/// Any fields that are unknown are simply not parsed.
		/// </summary>
		private void _ProcessSepa()
		{
			if(m_aPaymtPurpose == null || m_aPaymtPurpose.IsEmpty())
			{
				return;
			}


			// Purpose lines are joined without a separator because SEPA tags and values may be
			// split across line boundaries.
			string sPaymtPurpose = m_aPaymtPurpose.Join("");
            m_sSepaPaymtPurpose = null;

			// Find first tag
			int nFoundIndex = _FindEndOfSepaTag(sPaymtPurpose, 0);

			// No known tag anywhere: the whole text is packed as the purpose, and mandate and
			// creditor ids are extracted from plain-text keywords when present.
			if(nFoundIndex >= sPaymtPurpose.Length)
            {
                // fallback for banks that don't use SEPA-Tags

                m_sSepaPaymtPurpose = m_aPaymtPurpose.Pack(Math.Max(SwiftStatementLine.MaxPayeePayerNameLength, m_aPaymtPurpose.MaxChars));

                Regex aMandateRegex = new Regex(@" Mandat ([^ ]{1,35}) ");
                Regex aGlaeubigerIdRegex = new Regex(@" Einreicher-ID ([A-Z]{2}\d{2}[^ ]{6,31}) ");

                Match aMatch = aMandateRegex.Match(m_sSepaPaymtPurpose);
                if( aMatch != null && aMatch.Success)
                {
                    m_sMandateId = aMatch.Groups[1].Value;
                    // The matched phrase, including its surrounding spaces, is replaced by a
                    // single space so the adjoining words stay separated.
                    m_sSepaPaymtPurpose = m_sSepaPaymtPurpose.Substring(0, aMatch.Index) + " " + m_sSepaPaymtPurpose.Substring(aMatch.Index + aMatch.Length);
                }

                aMatch = aGlaeubigerIdRegex.Match(m_sSepaPaymtPurpose);
                if( aMatch != null && aMatch.Success)
                {
                    m_sCreditorId = aMatch.Groups[1].Value;
                    m_sSepaPaymtPurpose = m_sSepaPaymtPurpose.Substring(0, aMatch.Index) + " " + m_sSepaPaymtPurpose.Substring(aMatch.Index + aMatch.Length);
                }

                return;
            }

            // Parse tags

			if(nFoundIndex > 0)
			{
				m_sSepaPaymtPurpose = sPaymtPurpose.Substring(0, nFoundIndex).Trim();
			}

			int nStringLength = sPaymtPurpose.Length;

			while(nFoundIndex < nStringLength)
			{
				// The position always points at the start of a tag here, so the tag is never null.
				string sSepaTag = _GetSepaTag(sPaymtPurpose, nFoundIndex);

				nFoundIndex += sSepaTag.Length;

				int nNextFoundIndex = _FindEndOfSepaTag(sPaymtPurpose, nFoundIndex);

				string sSepaValue = sPaymtPurpose.Substring(nFoundIndex, nNextFoundIndex - nFoundIndex);

				nFoundIndex = nNextFoundIndex;

				_ProcessSepaTag(sSepaTag, sSepaValue.Trim());
			}
		}

		/// <summary>
		/// Extracts SEPA tag, beginning at a given index of a string.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="i"></param>
		/// <returns></returns>
		private static string _GetSepaTag(string s, int i)
		{
			// Tags are matched in array order, so a tag that is a prefix of another longer tag
			// would hide the longer one.
			s = s.Substring(i);

			for(int j = 0; j < g_vsSepaTags.Length; j++)
			{
				string sSepaTag = g_vsSepaTags[j];

				if(s.StartsWith(sSepaTag))
				{
					return sSepaTag;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the index of the next recognized SEPA-tag in a string, returns end of string if no more tag is found.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="i"></param>
		/// <returns></returns>
		private static int _FindEndOfSepaTag(string s, int i)
		{
			while(i < s.Length)
			{
				if(_GetSepaTag(s, i) != null)
				{
					break;
				}
				i++;
			}
			return i;
		}

		/// <summary>
		/// Sets a property corresponding to a SEPA tag, or adds an unknown SEPA tag/value pair to the UnknownSepaFields list.
		/// <param name="sSepaTag">The SEPA tag</param>
		/// <param name="sSepaValue">The text value of the SEPA tag</param>
		/// </summary>
		private void _ProcessSepaTag(string sSepaTag, string sSepaValue)
		{
			switch(sSepaTag)
			{
				case "EREF+": 
					m_sEndToEndId = sSepaValue;
					break;

				case "KREF+": 
					m_sOwnerRef = sSepaValue;
					break;

				case "MREF+": 
					m_sMandateId = sSepaValue;
					break;

				case "CRED+": 
					m_sCreditorId = sSepaValue;
					break;

				case "SVWZ+": 
					_AppendSepaPaymtPurpose(sSepaValue);
					break;

                case "PURP+":

                    // Only the first 4 characters are kept, matching the length the PurposeCode
                    // setter accepts.
                    if(sSepaValue.Length > 4)
                    {
                        // This should not usually be the case, PurposeCode is a BIC ExternalCodeSet
                        // only Invalid Input from the user could cause this, so cutting is intended behavior
                        sSepaValue = sSepaValue.Substring(0, 4);
                    }

					m_sPurposeCode = sSepaValue;
					break;

				case "ABWA+":
					m_sUltimateOriginatorName = sSepaValue;
					break;

				case "ABWE+":
					m_sUltimatePayeePayerName = sSepaValue;
					break;

				case "IBAN+":
					m_sPayeePayerAcctNo = sSepaValue;
					break;

				case "BIC+":
					m_sPayeePayerBankCode = sSepaValue;
					break;

				default:
                    // This is done because SWIFT recommends Applications to skip unspecified fields
					m_vUnknownSepaFields.Add(new KeyValuePair<string, string>(sSepaTag, sSepaValue));
					break;
			}
		}

		/// <summary>
		/// Appends text for SVWZ+ field and inserts spaces between occurences.
		/// </summary>
		private void _AppendSepaPaymtPurpose(string sText)
		{
			// Several SVWZ+ parts are joined with a single space.
			if(string.IsNullOrEmpty(m_sSepaPaymtPurpose))
			{
				m_sSepaPaymtPurpose = sText;
				return;
			}
			else
			{
				m_sSepaPaymtPurpose += ' ' + sText;
				return;
			}
		}

		#region Constants

        public const int MaxPayeePayerAcctNoLength = 34;
        public const int MaxPayeePayerBankCodeLength = 12;
        public const int MaxPayeePayerNameLength = 27;
        public const int MaxEntryTextLength = 27;
        public const int MaxPrimaNotaNoLength = 10;
        public const int MaxPaymtPurposeLines = 14;
        public const int MaxPaymtPurposeLineLength = 65;
		public const int MaxOwnerRefLength = 35;
		public const int MaxBankRefLength = 16;
		public const int MaxSupplementaryDetailsLength = 34;
		public const int MaxEndToEndIdLength = 35;
		public const int MaxMandateIdLength = 35;
		public const int MaxCreditorIdLength = 35;

		#endregion
		
		#region Data

		/// <summary>
		/// A list of possible tags in 86 subfields for SEPA transactions. 
		/// Used for detecting those tags and splitting them apart.
		/// </summary>
		private static string[] g_vsSepaTags = new string[]{
			"EREF+",	// eref
			"KREF+",	// kref
			"MREF+",	// mref
			"CRED+",	// cred
			"DEBT+",	// debt
			"SVWZ+",	// svwz
			"ABWA+",	// abwa
			"ABWE+",	// abwe
			"PURP+",	// purp
			"IBAN+",	// iban
			"BIC+",		// bic
			"COAM+",	// coam
			"OAMT+",	// oamt
			"MDAT+",	// mdat
			"SQTP+",	// sqtp
			"ORCR+",	// orcr
			"ORMR+",	// ormr
			"DDAT+",	// ddat
			"MSGID+",	// msgid
			"CREDATE+",	// credate
			"NBOFTX+"	// nboftx
		};

        /// <summary>
        /// Purpose code of the SEPA transaction.
        /// </summary>
        private string m_sPurposeCode;

        /// <summary>
        /// Payment purpose.
        /// </summary>
        private SwiftTextLines m_aPaymtPurpose;

		/// <summary>
		/// SEPA payment purpose.
		/// </summary>
		private string m_sSepaPaymtPurpose;

		/// <summary>
		/// Unknown SEPA payment purpose fields.
		/// </summary>
		private List<KeyValuePair<string, string>> m_vUnknownSepaFields;
		
        #endregion
	}

	/// <summary>
	/// A SwiftStatementLine Comparer
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
	internal sealed class SwiftStatementLineEntryDateComparer : System.Collections.Generic.IComparer<SwiftStatementLine>
	{
		/// <summary>
		/// Singleton instance
		/// </summary>
		public static SwiftStatementLineEntryDateComparer Singleton
		{
			get { return g_aComparer; }
		}
		/// <summary>
		/// Tells whether the leftLine is before or after the rightLine.
		/// </summary>
		public int Compare(SwiftStatementLine aLeftLine, SwiftStatementLine aRightLine)
		{
			// Ordering is by entry date alone; lines on the same date compare as equal.
			if (aLeftLine.EntryDate < aRightLine.EntryDate)
			{
				return -1;
			}
			else if (aLeftLine.EntryDate > aRightLine.EntryDate)
			{
				return 1;
			}
			return 0;
		}


		/// <summary>
		/// Constructor
		/// </summary>
		private SwiftStatementLineEntryDateComparer()
		{
		}

		/// <summary>
		/// The singleton instance
		/// </summary>
		private static SwiftStatementLineEntryDateComparer g_aComparer = new SwiftStatementLineEntryDateComparer();

	}
}
