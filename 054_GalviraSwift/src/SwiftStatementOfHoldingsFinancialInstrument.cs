/*
 * Holds one securities holding from a statement of holdings, either built through its properties
 * or filled by reading an MT535 or MT571 field stream, and writes it back out in MT535 form only.
 * Each static Read creates an instance tagged with its message type number and calls
 * ReadFinancialInstrument, which advances the reader one field at a time and hands each field to a
 * private parser that overwrites the matching members. After an MT535 read, price, quantity type
 * and quantity are filled in or corrected from each other and the holding value. WriteMT535 emits
 * the fields inside one block, with optional fields gated by the IsCompleteField methods.
 * UpdateQuantity can replace the aggregate quantity with the sum of the sub-balances before
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace Galvira.Swift
{
	//===============================================================================
	/// <summary>
	///   Represents a financial instrument from a Swift Statement of Holdings.
	/// </summary>
	public sealed class SwiftStatementOfHoldingsFinancialInstrument : IEnumerable
	{
		/// <summary>
		/// Returns the message type number passed to the constructor; Write uses it to choose the
		/// output format.
		/// </summary>
		internal int		MT { get { return m_nMT; } }

		//---------------------------------------------------------------------------
		public SwiftStatementOfHoldingsFinancialInstrument(int nMT)
		{
			// Stored without a check; the two Read factories pass 571 or 535, and only 535 can be
			// written later.
			m_nMT = nMT;
		}

		//---------------------------------------------------------------------------
		public int NumberOfSubBalances
		{
			// Counts sub-balances added by AddSubBalance or collected from B1 sequences while
			// reading an MT535.
			get { return m_vaSubBalances.Count; }
		}

		//---------------------------------------------------------------------------
		public void AddSubBalance(SwiftStatementOfHoldingsSubBalance aSubBalance, bool fUpdateQuantity = false)
		{
			// Null is rejected so that CalculateQuantity and WriteMT535 can call members on every
			// list entry without checks.
			if (aSubBalance == null)
				throw new ArgumentNullException("aSubBalance");

			m_vaSubBalances.Add(aSubBalance);

			// Without the flag the aggregate Quantity keeps whatever was read or set before, and
			// it may then differ from the sum of the sub-balances.
			if (fUpdateQuantity == true)
				UpdateQuantity();
		}
		
		//---------------------------------------------------------------------------
		public SwiftStatementOfHoldingsSubBalance GetSubBalance(int nIndex)
		{
			// On an empty list every index fails this check.
			if (nIndex < 0 || nIndex >= m_vaSubBalances.Count)
				throw new ArgumentOutOfRangeException();

			return m_vaSubBalances[nIndex];
		}

		//---------------------------------------------------------------------------
		public IEnumerator GetEnumerator()
		{
			// Yields the sub-balances in the order they were added or read, typed as object
			// because the interface is the non-generic one.
			return m_vaSubBalances.GetEnumerator();
		}

		//---------------------------------------------------------------------------
		public void UpdateQuantity()
		{
			// Overwrites any quantity taken from field 93B, field 35H or the Quantity setter.
			Quantity = CalculateQuantity();
		}
		//---------------------------------------------------------------------------
		public decimal CalculateQuantity()
		{
			// Starts at zero, so an instrument with no sub-balances sums to 0; sub-balances of 100
			// and -20 give 80.
			decimal dQuantity = 0;

			foreach (SwiftStatementOfHoldingsSubBalance aSubBalance in m_vaSubBalances)
				dQuantity += aSubBalance.Quantity;

			return dQuantity;
		}

		//---------------------------------------------------------------------------
		public string ISIN { get { return m_sISIN; } set { m_sISIN = value; } }
		//---------------------------------------------------------------------------
		public string WKN { get { return m_sWKN; } set { m_sWKN = value; } }
		//---------------------------------------------------------------------------
		public decimal Quantity { get { return m_dSignedQuantity; } set { m_dSignedQuantity = value; } }
		//---------------------------------------------------------------------------
		public SwiftQuantityType QuantityType { get { return m_nQuantityType; } set { m_nQuantityType = value; } }
		//---------------------------------------------------------------------------
		public string QuantityCurrency { get { return m_sQuantityCurrency; } set { m_sQuantityCurrency = value; } }
		//---------------------------------------------------------------------------
		public string OriginOfPrice { get { return m_sOriginOfPrice; } set { m_sOriginOfPrice = value; } }
		//---------------------------------------------------------------------------
		public string OriginOfPriceText { get { return m_sOriginOfPriceText; } set { m_sOriginOfPriceText = value; } }
		//---------------------------------------------------------------------------
		public SwiftTextLines SecurityName
		{
			// Null passes through as null in both directions; a non-null value goes through Clone
			// on the way in and on the way out.
			get { return m_vaSecurityName == null ? null : m_vaSecurityName.Clone(); }
			set { m_vaSecurityName = (value == null ? null : value.Clone()); }
		}
		//---------------------------------------------------------------------------
		public decimal Price { get { return m_dPrice; } set { m_dPrice = value; } }
		//---------------------------------------------------------------------------
		public string PriceCurrency { get { return m_sPriceCurrency; } set { m_sPriceCurrency = value; } }
		//---------------------------------------------------------------------------
		public SwiftPriceType PriceType { get { return m_nPriceType; } set { m_nPriceType = value; } }
		//---------------------------------------------------------------------------
		public string PriceQualifier { get { return m_sPriceQualifier; } set { m_sPriceQualifier = value; } }
		//---------------------------------------------------------------------------
		public SwiftDate QuotationDateOfPrice { get { return m_aQuotationDateOfPrice; } set { m_aQuotationDateOfPrice = value; } }
		//---------------------------------------------------------------------------
		public SwiftTime QuotationTimeOfPrice { get { return m_aQuotationTimeOfPrice; } set { m_aQuotationTimeOfPrice = value; } }
		//---------------------------------------------------------------------------
		public string TypeOfSecurity { get { return m_sTypeOfSecurity; } set { m_sTypeOfSecurity = value; } }
		//---------------------------------------------------------------------------
		public string SectorCode { get { return m_sSectorCode; } set { m_sSectorCode = value; } }
		//---------------------------------------------------------------------------
		public string IssuerCountry { get { return m_sIssuerCountry; } set { m_sIssuerCountry = value; } }
		//---------------------------------------------------------------------------
		public SwiftDate BuyingDate { get { return m_tBuyingDate; } set { m_tBuyingDate = value; } }
		//---------------------------------------------------------------------------
		public SwiftDate MaturityDate { get { return m_tMaturityDate; } set { m_tMaturityDate = value; } }
		//---------------------------------------------------------------------------
		public decimal CostPriceRate { get { return m_dCostPriceRate; } set { m_dCostPriceRate = value; } }
		//---------------------------------------------------------------------------
		public string CostPriceRateCurrency { get { return m_sCostPriceRateCurrency; } set { m_sCostPriceRateCurrency = value; } }
		//---------------------------------------------------------------------------
		public decimal InterestRate { get { return m_dInterestRate; } set { m_dInterestRate = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractSymbol { get { return m_sFutureContractSymbol; } set { m_sFutureContractSymbol = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractKey { get { return m_sFutureContractKey; } set { m_sFutureContractKey = value; } }
		//---------------------------------------------------------------------------
		public SwiftDate FutureContractExpiryDate { get { return m_tFutureContractExpiryDate; } set { m_tFutureContractExpiryDate = value; } }
		//---------------------------------------------------------------------------
		public decimal FutureContractBasicPrice { get { return m_dFutureContractBasicPrice; } set { m_dFutureContractBasicPrice = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractBasicPriceCurrency { get { return m_sFutureContractBasicPriceCurrency; } set { m_sFutureContractBasicPriceCurrency = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractVersion { get { return m_sFutureContractVersion; } set { m_sFutureContractVersion = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractSize { get { return m_sFutureContractSize; } set { m_sFutureContractSize = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractUnderlyingWKN { get { return m_sFutureContractUnderlyingWKN; } set { m_sFutureContractUnderlyingWKN = value; } }
		//---------------------------------------------------------------------------
		public string FutureContractUnderlyingISIN { get { return m_sFutureContractUnderlyingISIN; } set { m_sFutureContractUnderlyingISIN = value; } }
		//---------------------------------------------------------------------------
		public int NumberOfDaysAccrued { get { return m_nNumberOfDaysAccrued; } set { m_nNumberOfDaysAccrued = value; } }
		//---------------------------------------------------------------------------
		public string AccruedInterestCurrency { get { return m_sAccruedInterestCurrency; } set { m_sAccruedInterestCurrency = value; } }
		//---------------------------------------------------------------------------
		public decimal AccruedInterestAmount { get { return m_dAccruedInterestAmount; } set { m_dAccruedInterestAmount = value; } }
		//---------------------------------------------------------------------------
		public string HoldingCurrency { get { return m_sHoldingCurrency; } set { m_sHoldingCurrency = value; } }
		//---------------------------------------------------------------------------
		public decimal HoldingValue { get { return m_dHoldingValue; } set { m_dHoldingValue = value; } }
		//---------------------------------------------------------------------------
		public string ExchangeRateFirstCurrency { get { return m_sExchangeRateFirstCurrency; } set { m_sExchangeRateFirstCurrency = value; } }
		//---------------------------------------------------------------------------
		public string ExchangeRateSecondCurrency { get { return m_sExchangeRateSecondCurrency; } set { m_sExchangeRateSecondCurrency = value; } }
		//---------------------------------------------------------------------------
		public decimal ExchangeRate { get { return m_dExchangeRate; } set { m_dExchangeRate = value; } }

		//---------------------------------------------------------------------------
		internal string QuantityString
		{
			get
			{
				// The sign is moved to an "N" prefix because only the absolute value is handed to
				// SwiftAmt.Format; -1500 becomes "N" followed by the formatted 1500.
				bool fIsNegative = (m_dSignedQuantity < 0);
				decimal dQuantity = (fIsNegative ? -m_dSignedQuantity : m_dSignedQuantity);

				return (fIsNegative ? "N" : "") + SwiftAmt.Format(dQuantity);
			}
		}

		//---------------------------------------------------------------------------
		internal string NumberOfDaysAccruedString
		{
			get
			{
				// Pads to at least three digits, and a negative count gets an "N" prefix: 7 gives
				// "007", -12 gives "N012"; PadLeft never shortens, so 1234 stays "1234".
				if (m_nNumberOfDaysAccrued >= 0)
					return m_nNumberOfDaysAccrued.ToString().PadLeft(3, '0');
				else
					return "N" + (-m_nNumberOfDaysAccrued).ToString().PadLeft(3, '0');
			}
		}

		//---------------------------------------------------------------------------
		public void Write(SwiftWriter aWriter, bool fUpdateQuantity = false)
		{
			// An instance created by the MT571 Read factory holds 571 and lands in the else
			// branch.
			if (m_nMT == 535)
				WriteMT535(aWriter, fUpdateQuantity);
			else
				throw new NotImplementedException();
		}

		//---------------------------------------------------------------------------
		internal void WriteMT535(SwiftWriter aWriter, bool fUpdateQuantity = false)
		{
			// Runs before any field is generated so that field 93B carries the updated sum.
			if (fUpdateQuantity == true)
				UpdateQuantity();

			// Every field of the instrument goes between this start and the matching
			// WriteEndOfBlock with the same name.
			aWriter.WriteStartOfBlock("FIN");

			// Fields 35B, 93B and 70E are written every time; 90a, 94B, 98a and 99A only when
			// their IsComplete test passes. The order of the calls below is the order of the
			// fields in the output.
			aWriter.WriteField(_GenerateField35B());

			if (IsCompleteField90a() == true)
				aWriter.WriteField(_GenerateField90a());

			if (IsCompleteField94B() == true)
				aWriter.WriteField(_GenerateField94B());

			if (IsCompleteField98a() == true)
				aWriter.WriteField(_GenerateField98a());

			aWriter.WriteField(_GenerateField93B());

			// Sub-balances come after the aggregate quantity and before 99A, in list order, each
			// writing its own fields.
			foreach (SwiftStatementOfHoldingsSubBalance aSubBalance in m_vaSubBalances)
				aSubBalance.Write(aWriter);

			if (IsCompleteField99A() == true)
				aWriter.WriteField(_GenerateField99A());

			aWriter.WriteField(_GenerateField70E());

			aWriter.WriteEndOfBlock("FIN");
		}

		//---------------------------------------------------------------------------
		public bool IsCompleteField90a()
		{
			// Both parts are required: a price of 0 suppresses the field even when a price type is
			// set, and an Undefined type suppresses it even with a price.
			return (m_nPriceType != SwiftPriceType.Undefined && m_dPrice != 0);
		}

		//---------------------------------------------------------------------------
		public bool IsCompleteField94B()
		{
			// Depends only on the origin code; the free text alone does not cause the field to be
			// written.
			return (string.IsNullOrEmpty(m_sOriginOfPrice) == false);
		}

		//---------------------------------------------------------------------------
		public bool IsCompleteField98a()
		{
			// Only the date decides whether the field is written; the time only chooses between
			// 98A and 98C in _GenerateField98a.
			return (m_aQuotationDateOfPrice.IsNull == false);
		}

		//---------------------------------------------------------------------------
		public bool IsCompleteField99A()
		{
			// Any non-zero value, including a negative one from field 34H or an "N" prefix,
			// produces the field; zero omits it.
			return (m_nNumberOfDaysAccrued != 0);
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField35B()
		{
			// The first line is "ISIN " plus the ISIN, or "/DE/" plus the WKN when no ISIN is set;
			// with neither set it is just "/DE/", since a null string appends nothing.
			StringBuilder sbField35B = new StringBuilder();

			if (string.IsNullOrEmpty(m_sISIN) == false)
			{
				sbField35B.Append("ISIN");
				sbField35B.Append(' ');
				sbField35B.Append(m_sISIN);
			}
			else
			{
				sbField35B.Append("/DE/");
				sbField35B.Append(m_sWKN);
			}

			// Caps the number of lines after the first line; a WKN line below uses one of them.
			// With ISIN, WKN and five name lines the output is the ISIN line, the WKN line and
			// three name lines.
			int nMaxLines = 4;

			// The WKN gets a line of its own only when it is not already on the first line, which
			// happens when an ISIN is present.
			if ((string.IsNullOrEmpty(m_sISIN) == false) && (string.IsNullOrEmpty(m_sWKN) == false))
			{
				sbField35B.Append('\n');
				sbField35B.Append(m_sWKN);
				nMaxLines--;
			}

			// No name lines are written if no name was ever set.
			if (m_vaSecurityName != null)
				foreach (string sLine in m_vaSecurityName)
				{
					// The test runs before the decrement, so a budget of 4 lets exactly four name
					// lines through and stops on the fifth.
					if (nMaxLines-- == 0)
						break;

					sbField35B.Append('\n');
					sbField35B.Append(sLine);
				}

			string sValue = sbField35B.ToString();
			return new SwiftField("35B", sValue);
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField90a()
		{
			// Falls back to "INDC" when no qualifier was read from field 90a or set through the
			// property.
			string sQualifier = m_sPriceQualifier;
			if (string.IsNullOrEmpty(sQualifier) == true)
				sQualifier = "INDC";

			string sPrice = SwiftAmt.Format(m_dPrice);

			// Only PRCT goes out as 90A with "PRCT/" and the price; every other price type goes
			// out as 90B with "ACTU/", the currency and then the price, so an ACTU price in EUR
			// becomes "ACTU/EUR" followed by the formatted amount.
			if (m_nPriceType == SwiftPriceType.PRCT)
			{
				string sValue = "PRCT" + "/" + sPrice;
				return new SwiftField("90A", sQualifier, sValue);
			}
			else
			{
				string sValue = "ACTU" + "/" + m_sPriceCurrency + sPrice;
				return new SwiftField("90B", sQualifier, sValue);
			}
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField94B()
		{
			// The text is attached only to the code "LMAR", as "LMAR/" plus the text; for any
			// other code it is dropped.
			string sOriginOfPrice = m_sOriginOfPrice;
			if (string.IsNullOrEmpty(m_sOriginOfPriceText) == false && m_sOriginOfPrice == "LMAR")
				sOriginOfPrice += "/" + m_sOriginOfPriceText;

			return new SwiftField("94B", "PRIC", sOriginOfPrice);
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField98a()
		{
			// A null time gives 98A with the date alone; otherwise 98C with date and time joined.
			// The reader accepts these as 8 and 14 characters.
			if (m_aQuotationTimeOfPrice.IsNull)
				return new SwiftField("98A", "PRIC", m_aQuotationDateOfPrice.ToString());
			else
				return new SwiftField("98C", "PRIC", m_aQuotationDateOfPrice.ToString() + m_aQuotationTimeOfPrice.ToString());
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField93B()
		{
			// The value is the quantity type code, a slash and the signed quantity string, under
			// the qualifier AGGR.
			string sSwiftQuantityType = m_nQuantityType.GetSwiftQuantityTypeString();
			string sValue = sSwiftQuantityType + "/" + QuantityString;
			return new SwiftField("93B", "AGGR", sValue);
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField99A()
		{
			return new SwiftField("99A", "DAAC", NumberOfDaysAccruedString);
		}

		//---------------------------------------------------------------------------
		private SwiftField _GenerateField70E()
		{
			// A zero rate becomes an empty field rather than "0", so on reading it parses back to
			// the default of 0.
			string sCostPriceRate = (m_dCostPriceRate == 0 ? string.Empty : m_dCostPriceRate.ToString());
			string sInterestRate = (m_dInterestRate == 0 ? string.Empty : m_dInterestRate.ToString());

			var builder = SwiftStructuredFieldBuilder.CreateLineAppender().Append
				(
				SwiftStructuredFieldBuilder.CreateFieldAppender('+').Append
					(m_sQuantityCurrency, m_sTypeOfSecurity, m_sSectorCode, m_sIssuerCountry,
					(m_tBuyingDate.IsNull ? string.Empty : m_tBuyingDate.ToString()),
					(m_tMaturityDate.IsNull ? string.Empty : m_tMaturityDate.ToString())
					).ToString()
				).Append
				(
				SwiftStructuredFieldBuilder.CreateFieldAppender('+').Append
					(sCostPriceRate,
					(string.IsNullOrEmpty(sCostPriceRate) == true ? string.Empty : m_sCostPriceRateCurrency),
					sInterestRate
					).ToString()
				);

			if (string.IsNullOrEmpty(m_sFutureContractKey) == false)
			{
				builder.Append
				(
					SwiftStructuredFieldBuilder.CreateFieldAppender('+').Append
						(m_sFutureContractKey,
						(m_tFutureContractExpiryDate.IsNull ? string.Empty : m_tFutureContractExpiryDate.ToString()),
						m_sFutureContractVersion,
						m_sFutureContractSize,
						m_sFutureContractSymbol,
						m_sFutureContractUnderlyingWKN
						).ToString()
				);

				// Same rule as the cost price: a zero basic price and its currency are both
				// written as empty fields.
				string sFutureContractBasicPrice = (m_dFutureContractBasicPrice == 0 ? string.Empty : m_dFutureContractBasicPrice.ToString());
				builder.Append
				(
					SwiftStructuredFieldBuilder.CreateFieldAppender('+').Append
						(m_sFutureContractUnderlyingISIN,
						sFutureContractBasicPrice,
						(string.IsNullOrEmpty(sFutureContractBasicPrice) == true ? string.Empty : m_sFutureContractBasicPriceCurrency)
						).ToString()
				);
			}

			string sValue = builder.ToString();
			return new SwiftField("70E", "HOLD", sValue);
		}

		//---------------------------------------------------------------------------
		private void _SetSecurityIdentificationFromField35B(SwiftField aField)
		{
			// Splits field 35B into subfields at line ends and runs each through SwiftISIN.Parse;
			// the first one of ISIN kind becomes the ISIN, the first of German WKN kind becomes
			// the WKN, and every other subfield, including a second identifier, becomes a name
			// line.
			string sISIN = null;
			string sWKN = null;
			// A fresh list is built on each call, and all three members are assigned at the end,
			// so a repeated 35B replaces the earlier identification, and a 35B without an ISIN
			// clears one read before.
			SwiftTextLines vaSecurityName = new SwiftTextLines();

			int nIndex = 0;
			int nLength = aField.ContentLength;

			while (nIndex < nLength)
			{
				// The Optional flag lets an empty line yield null, which is skipped instead of
				// being stored as a name line.
				string sSubField = aField.Subfield(ref nIndex, Int32.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);

				if (sSubField != null)
				{
					SwiftISIN aSecurityIdentifier = SwiftISIN.Parse(sSubField);

					if ((sISIN == null) && (aSecurityIdentifier.IsNull == false) && (aSecurityIdentifier.Kind == SwiftISINKind.ISIN))
						sISIN = aSecurityIdentifier.ISIN;
					else if ((sWKN == null) && (aSecurityIdentifier.IsNull == false) && (aSecurityIdentifier.Kind == SwiftISINKind.GermanWKN))
						sWKN = aSecurityIdentifier.GermanWKN;
					else
						vaSecurityName.AddLine(sSubField);
				}

				// Steps one character past the point where the subfield stopped, so the loop
				// advances even when Subfield consumed nothing.
				nIndex++;
			}

			m_sISIN = sISIN;
			m_sWKN = sWKN;
			m_vaSecurityName = vaSecurityName;
		}

		//---------------------------------------------------------------------------
		private void _SetQuantityFromField35H(SwiftField aField)
		{
			// Field 35H must be a non-generic field whose content _ParseCurrencyAndValue accepts.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			if (aField.FieldType != SwiftFieldType.NonGenericField)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			if (_ParseCurrencyAndValue(aField.Content, out string sCurrency, out decimal dValue) == false)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// A three-character prefix from this list marks a count of units, which carries no
			// currency. Any other prefix, or none at all, gives a face amount with that prefix as
			// its currency: "UNT" then digits gives UNIT, "EUR" then digits gives FAMT in EUR, and
			// "N" then digits gives a negative FAMT with a null currency.
			switch (sCurrency)
			{
				case "MSC":
				case "PRC":
				case "PRS":
				case "RTE":
				case "RTS":
				case "UNT":
				case "BON":
				case "CER":
				case "CPN":
				case "FMT":
				case "OPC":
				case "OPS":
				case "SHS":
				case "WTS":
				case "STK":
					m_nQuantityType = SwiftQuantityType.UNIT;
					m_sQuantityCurrency = null;
					m_dSignedQuantity = dValue;
					break;
				default:
					m_nQuantityType = SwiftQuantityType.FAMT;
					m_sQuantityCurrency = sCurrency;
					m_dSignedQuantity = dValue;
					break;
			}
		}

		//---------------------------------------------------------------------------
		private void _SetQuantityFromField93B(SwiftField aField)
		{
			// Field 93B must be a generic field with qualifier AGGR and content of the form
			// "FAMT/" or "UNIT/" followed by an optional "N" and a decimal amount.
			string sCurrency = null;
			decimal dSignedQuantity = 0;

			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			if (aField.FieldType != SwiftFieldType.GenericField)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			if (aField.Qualifier == null || aField.Qualifier != "AGGR")
				throw new SwiftException(SwiftExceptionCode.MalformedQualifier, aField);

			int nIndex = 0;
			int nLength = aField.Content.Length;

			// Reads at most four characters up to the slash and then insists on one of the two
			// codes.
			sCurrency = aField.Subfield(ref nIndex, 4, SwiftCharsets.All, SwiftSubfieldFlags.EndsAtSlash);
			if (sCurrency == null || (sCurrency != "FAMT" && sCurrency != "UNIT"))
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// After a bare "FAMT" or "UNIT" the index sits at the end, meaning the slash is
			// missing, which is rejected.
			if (nIndex == nLength)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// Skips the slash; "UNIT/" with nothing after it is accepted and leaves the quantity
			// at 0.
			nIndex++;
			if (nIndex != nLength)
			{
				// A leading 'N' marks a negative amount; an "N" with no digits after it is
				// rejected below.
				bool fIsNegative = (aField.Content[nIndex] == 'N');

				if (fIsNegative == true)
				{
					nIndex++;
					if (nIndex == nLength)
						throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
				}

				// The amount is limited to 15 characters from the decimal character set and must
				// not be empty.
				string sValue = aField.Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
				if (sValue == null || sValue.Length == 0)
					throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

				dSignedQuantity = SwiftAmt.TryParse(sValue);

				if (fIsNegative == true)
					dSignedQuantity = -dSignedQuantity;
			}

			// Quantity and type are replaced, but the quantity currency is left as it was, so a
			// currency from an earlier field survives.
			m_dSignedQuantity = dSignedQuantity;
			m_nQuantityType = (sCurrency == "FAMT" ? SwiftQuantityType.FAMT : SwiftQuantityType.UNIT);
		}

		//---------------------------------------------------------------------------
		private void _SetPriceFromField33B(SwiftField aField)
		{
			// Field 33B is an optional three-letter code followed by a price of up to 15
			// characters, which gives at most 18 characters.
			string sContent = aField.Content;
			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nLength = sContent.Length;
			if (nLength > 18)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nIndex = 0;

			string sCurrency = aField.Subfield(ref nIndex, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
			string sPrice = aField.Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

			// The code and the price together must use up the whole content.
			if (nIndex != nLength)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			if (sPrice.Length < 1 || sPrice.Length > 15)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			decimal dPrice = SwiftAmt.TryParse(sPrice);

			// No code or "PCT" gives a percentage price, "YLD" a yield, and "REN" an Undefined
			// type; any other code is taken as the price currency of an actual price, so "EUR"
			// followed by digits gives an ACTU price in EUR.
			switch (sCurrency)
			{
				case null:
				case "PCT":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.PRCT;
					return;
				case "YLD":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.YIEL;
					return;
				case "REN":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.Undefined;
					return;
			}

			m_dPrice = dPrice;
			m_sPriceCurrency = sCurrency;
			m_nPriceType = SwiftPriceType.ACTU;
		}

		//---------------------------------------------------------------------------
		private void _SetPriceFromField90a(SwiftField aField)
		{
			// Field 90a takes qualifier MRKT or INDC. Structural faults throw ArgumentException,
			// while a wrong price code, a missing slash or leftover characters throw
			// SwiftException.
			string sContent = aField.Content;
			if (sContent == null)
				throw new ArgumentException();

			if (aField.Qualifier == null)
				throw new ArgumentException();

			if (aField.Qualifier != "MRKT" && aField.Qualifier != "INDC")
				throw new ArgumentException();

			int nIndex = 0;
			int nLength = sContent.Length;

			string sPriceType = null;
			string sPriceCurrency = null;
			string sPrice = null;

			if (aField.Tag == "90A")
			{
				// "PRCT/" plus one to fifteen price characters, which is 6 to 20 characters in
				// all.
				if (nLength < 6) throw new ArgumentException();
				if (nLength > 20) throw new ArgumentException();

				sPriceType = aField.Subfield(ref nIndex, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
				if (sPriceType != "PRCT")
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

				if (sContent[nIndex++] != '/')
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

				sPrice = aField.Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
			}
			else if (aField.Tag == "90B")
			{
				// "ACTU/" plus an optional three-letter currency and one to fifteen price
				// characters, which is 9 to 23 characters in all.
				if (nLength < 9) throw new ArgumentException();
				if (nLength > 23) throw new ArgumentException();

				sPriceType = aField.Subfield(ref nIndex, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
				if (sPriceType != "ACTU")
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

				if (sContent[nIndex++] != '/')
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

				// NOTE: 3a in '90B' Swift fields was really (3!a)

				sPriceCurrency = aField.Subfield(ref nIndex, 3, SwiftCharsets.Alpha | SwiftCharsets.LowerAlpha, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
				sPrice = aField.Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

				// A 90B without a currency is recorded as EUR.
				if (sPriceCurrency == null)
					sPriceCurrency = "EUR";
			}

			// Leftover characters after the price reject the field; for a tag other than 90A or
			// 90B nothing is consumed, so any non-empty content fails here.
			if (nIndex != nLength)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			m_dPrice = SwiftAmt.TryParse(sPrice);
			m_sPriceCurrency = sPriceCurrency;

			// By this point the checks above have left only PRCT for 90A or ACTU for 90B.
			if (sPriceType != null)
			{
				switch (sPriceType)
				{
					case "PRCT": m_nPriceType = SwiftPriceType.PRCT; break;
					case "ACTU": m_nPriceType = SwiftPriceType.ACTU; break;
					case "YIEL": m_nPriceType = SwiftPriceType.YIEL; break;
					default: m_nPriceType = SwiftPriceType.Undefined; break;
				}
			}
			else
			{
				m_nPriceType = SwiftPriceType.Undefined;
			}

			// Kept so that _GenerateField90a writes the same qualifier back instead of the INDC
			// default.
			m_sPriceQualifier = aField.Qualifier;
		}

		//---------------------------------------------------------------------------
		private void _SetOriginOfPriceFromField94B(SwiftField aField)
		{
			// Field 94B is a four-letter origin code, optionally followed by "/" and free text up
			// to the end of the line; "LMAR/" plus text stores both parts, and a bare four-letter
			// code leaves the text null.
			string sContent = aField.Content;
			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nLength = sContent.Length;
			if (nLength < 4)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nIndex = 0;
			string sOriginOfPrice = aField.Subfield(ref nIndex, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			string sOriginOfPriceText = null;

			if (nLength > 4)
			{
				if (sContent[nIndex] != '/')
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

				nIndex++;
				sOriginOfPriceText = aField.Subfield(ref nIndex, Int32.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);
			}

			m_sOriginOfPrice = sOriginOfPrice;
			m_sOriginOfPriceText = sOriginOfPriceText;
		}

		//---------------------------------------------------------------------------
		private void _SetQuotationDateOfPriceFromField98a(SwiftField aField)
		{
			// 98A must be exactly 8 characters for the date, and 98C exactly 14 for the date plus
			// six time characters; any other tag is rejected.
			string sContent = aField.Content;
			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nLength = sContent.Length;

			if (aField.Tag == "98A")
			{
				if (nLength != 8)
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
			else if (aField.Tag == "98C")
			{
				if (nLength != 14)
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
			else
			{
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}

			// The first 8 characters are the date in both variants and must be all digits before
			// parsing.
			string sDate = sContent.Substring(0, 8);
			if (SwiftCharset.IsNumeric(sDate) == false)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			SwiftDate aQuotationDateOfPrice = SwiftDate.Parse(sDate, SwiftDateFormat.SwiftDateYYYYMMDD);
			// Stays null for 98A, so writing the instrument again chooses 98A as well.
			SwiftTime aQuotationTimeOfPrice = SwiftTime.NullTime;

			if (nLength == 14)
			{
				string sTime = sContent.Substring(8, 6);
				aQuotationTimeOfPrice = SwiftTime.Parse(sTime);
			}

			m_aQuotationDateOfPrice = aQuotationDateOfPrice;
			m_aQuotationTimeOfPrice = aQuotationTimeOfPrice;
		}

		//---------------------------------------------------------------------------
		private void _SetAccruedInterestFromField34a(SwiftField aField)
		{
			// Field 34a is an optional three-digit day count, a three-letter currency and an
			// amount of up to 15 characters; a missing day count becomes 0.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField); ;

			int nIndex = 0;

			string sNumberOfDaysAccrued = aField.Subfield(ref nIndex, 3, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
			string sAccruedInterestCurreny = aField.Subfield(ref nIndex, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			string sAccrudInterestAmount = aField.Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.EndsAtCrLf);

			m_nNumberOfDaysAccrued = (sNumberOfDaysAccrued == null ? 0 : Int32.Parse(sNumberOfDaysAccrued));
			m_sAccruedInterestCurrency = sAccruedInterestCurreny;
			m_dAccruedInterestAmount = SwiftAmt.TryParse(sAccrudInterestAmount);

			// Tag 34H turns both the day count and the amount negative, so 30 days and 12 units
			// become -30 and -12; any other tag keeps them positive.
			if (aField.Tag == "34H")
			{
				m_nNumberOfDaysAccrued = -m_nNumberOfDaysAccrued;
				m_dAccruedInterestAmount = -m_dAccruedInterestAmount;
			}
		}

		//---------------------------------------------------------------------------
		private void _SetNumberOfAccruedDaysFromField99A(SwiftField aField)
		{
			// Field 99A is an optional 'N' followed by up to three digits; "N005" gives -5 and
			// "017" gives 17.
			string sContent = aField.Content;
			if (sContent == null || sContent.Length == 0)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			bool fIsNegative = false;
			int nIndex = 0;

			if (sContent[0] == 'N')
			{
				fIsNegative = true;
				nIndex++;
			}

			string sNumberOfDaysAccrued = aField.Subfield(ref nIndex, 3, SwiftCharsets.Numeric, SwiftSubfieldFlags.None);

			m_nNumberOfDaysAccrued = Int32.Parse(sNumberOfDaysAccrued);
			if (fIsNegative == true)
				m_nNumberOfDaysAccrued = -m_nNumberOfDaysAccrued;
		}

		//---------------------------------------------------------------------------
		private void _ProcessField19A(SwiftField aField)
		{
			// Field 19A with qualifier ACRU fills the accrued interest and HOLD fills the holding
			// value, each only while the stored amount is still zero, so the first non-zero
			// occurrence wins. Any other qualifier throws.
			if (_ParseCurrencyAndValue(aField.Content, out string sCurrency, out decimal dValue) == false)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			switch (aField.Qualifier)
			{
				case "ACRU":
					if (m_dAccruedInterestAmount == 0)
					{
						m_sAccruedInterestCurrency = sCurrency;
						m_dAccruedInterestAmount = dValue;
					}
					break;
				case "HOLD":
					if (m_dHoldingValue == 0)
					{
						m_sHoldingCurrency = sCurrency;
						m_dHoldingValue = dValue;
					}
					break;
				default:
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
		}

		//---------------------------------------------------------------------------
		private void _ProcessField32H(SwiftField aField)
		{
			// The parser writes straight into the holding members and resets them to null and 0
			// before it checks anything, so a failing 32H clears earlier values before the
			// exception.
			if (_ParseCurrencyAndValue(aField.Content, out m_sHoldingCurrency, out m_dHoldingValue) == false)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// The rate currencies are taken from the price and holding currencies only when a rate
			// is already known, which needs field 36 to come before 32H, and only when the two
			// currencies differ.
			if (m_dExchangeRate != 0 && m_sPriceCurrency != m_sHoldingCurrency)
			{
				m_sExchangeRateFirstCurrency = m_sPriceCurrency;
				m_sExchangeRateSecondCurrency = m_sHoldingCurrency;
			}
		}

		//---------------------------------------------------------------------------
		private void _ProcessField92B(SwiftField aField)
		{
			// Field 92B is read as first currency, slash, second currency, slash, rate; the
			// increments step over the slashes.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			int nIndex = 0;

			string sExchangeRateFirstCurrency = aField.Subfield(ref nIndex, Int32.MaxValue, SwiftCharsets.Word, SwiftSubfieldFlags.EndsAtSlash);
			nIndex++;

			string sExchangeRateSecondCurrency = aField.Subfield(ref nIndex, Int32.MaxValue, SwiftCharsets.Word, SwiftSubfieldFlags.EndsAtSlash);
			nIndex++;

			string sExchangeRate = aField.Subfield(ref nIndex, Int32.MaxValue, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

			// A field whose currencies are not two different three-letter alphabetic codes is
			// dropped without an error, and earlier rate values stay.
			if (sExchangeRateFirstCurrency.Length != 3 || sExchangeRateSecondCurrency.Length != 3 || sExchangeRateFirstCurrency == sExchangeRateSecondCurrency || !SwiftCharset.IsAlpha(sExchangeRateFirstCurrency) || !SwiftCharset.IsAlpha(sExchangeRateSecondCurrency))
				return;

			m_sExchangeRateFirstCurrency = sExchangeRateFirstCurrency;
			m_sExchangeRateSecondCurrency = sExchangeRateSecondCurrency;
			m_dExchangeRate = SwiftAmt.TryParse(sExchangeRate);
		}

		//---------------------------------------------------------------------------
		private void _ProcessField36(SwiftField aField)
		{
			// Field 36 is the whole content parsed as a rate; a later 32H relies on it being
			// non-zero.
			m_dExchangeRate = SwiftAmt.TryParse(aField.Content);
		}

		//---------------------------------------------------------------------------
		private void _ParseField70E(SwiftField aField)
		{
			// Reads field 70E line by line, splitting each line at '+', so that the line number
			// and the position within the line decide the meaning. Empty lines are skipped but
			// keep their number, so an empty second line still leaves the third line as future
			// contract data. Lines after the fourth are ignored.
			string[] asLines = aField.SplitLines();

			string sISIN_WKN = null;
			string sTypeOfSecurity = null;
			string sSectorCode = null;
			string sIssuerCountry = null;
			SwiftDate tBuyingDate = SwiftDate.NullDate;
			SwiftDate tMaturityDate = SwiftDate.NullDate;

			decimal dCostPriceRate = 0;
			string sCostPriceRateCurrency = null;
			decimal dInterestRate = 0;

			string sFutureContractSymbol = null;
			string sFutureContractKey = null;
			SwiftDate tFutureContractExpiryDate = SwiftDate.NullDate;
			string sFutureContractVersion = null;
			string sFutureContractSize = null;
			string sFutureContractUnderlyingWKN = null;
			string sFutureContractUnderlyingISIN = null;
			decimal dFutureContractBasicPrice = 0;
			string sFutureContractBasicPriceCurrency = null;

			for (int nLineIndex = 0; nLineIndex < asLines.Length; nLineIndex++)
			{
				string sLine = asLines[nLineIndex];
				if (string.IsNullOrEmpty(sLine) == true)
					continue;

				string[] asFields = sLine.Split('+');
				int nFieldIndex = 0;
				int nFieldCount = asFields.Length;

				switch (nLineIndex + 1)
				{
					case 1:
						if (nFieldCount >= 1) sISIN_WKN = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 2) sTypeOfSecurity = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 3) sSectorCode = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 4) sIssuerCountry = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 5)
						{
							string sBuyingDate = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sBuyingDate != null)
								tBuyingDate = SwiftDate.TryParse(sBuyingDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						if (nFieldCount >= 6)
						{
							string sMaturityDate = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sMaturityDate != null)
								tMaturityDate = SwiftDate.TryParse(sMaturityDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						break;

					case 2:
						if (nFieldCount >= 1)
						{
							string sCostPriceRate = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sCostPriceRate != null)
								dCostPriceRate = SwiftAmt.TryParse(sCostPriceRate);
						}
						if (nFieldCount >= 2) sCostPriceRateCurrency = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 3)
						{
							string sInterestRate = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sInterestRate != null)
								dInterestRate = SwiftAmt.TryParse(sInterestRate);
						}
						break;

					case 3:
						if (nFieldCount >= 1) sFutureContractKey = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 2)
						{
							string sFutureContractExpiryDate = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sFutureContractExpiryDate != null)
								tFutureContractExpiryDate = SwiftDate.TryParse(sFutureContractExpiryDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						if (nFieldCount >= 3) sFutureContractVersion = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 4) sFutureContractSize = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 5) sFutureContractSymbol = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 6) sFutureContractUnderlyingWKN = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						break;

					case 4:
						if (nFieldCount >= 1) sFutureContractUnderlyingISIN = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						if (nFieldCount >= 2)
						{
							string sFutureContractBasicPrice = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
							if (sFutureContractBasicPrice != null)
								dFutureContractBasicPrice = SwiftAmt.TryParse(sFutureContractBasicPrice);
						}
						if (nFieldCount >= 3) sFutureContractBasicPriceCurrency = SwiftUtil.NullTrim(asFields[nFieldIndex++]);
						break;
				}
			}

			// Sets the currency only for face amounts, so it relies on 93B having set the quantity
			// type earlier in the sequence; "USD" is taken, while "STK", "KON" or a longer value
			// is ignored.
			if (m_nQuantityType == SwiftQuantityType.FAMT &&
				sISIN_WKN != null && sISIN_WKN.Length == 3 &&
				sISIN_WKN != "STK" && sISIN_WKN != "KON")
			{
				m_sQuantityCurrency = sISIN_WKN;
			}

			m_sTypeOfSecurity = sTypeOfSecurity;
			m_sSectorCode = sSectorCode;
			m_sIssuerCountry = sIssuerCountry;
			m_tBuyingDate = tBuyingDate;
			m_tMaturityDate = tMaturityDate;

			m_dCostPriceRate = dCostPriceRate;
			m_sCostPriceRateCurrency = sCostPriceRateCurrency;
			m_dInterestRate = dInterestRate;

			m_sFutureContractKey = sFutureContractKey;
			m_tFutureContractExpiryDate = tFutureContractExpiryDate;
			m_sFutureContractVersion = sFutureContractVersion;
			m_sFutureContractSize = sFutureContractSize;
			m_sFutureContractSymbol = sFutureContractSymbol;
			m_sFutureContractUnderlyingWKN = sFutureContractUnderlyingWKN;

			m_sFutureContractUnderlyingISIN = sFutureContractUnderlyingISIN;
			m_dFutureContractBasicPrice = dFutureContractBasicPrice;
			m_sFutureContractBasicPriceCurrency = sFutureContractBasicPriceCurrency;
		}

		//---------------------------------------------------------------------------
		private void _ParseField72(SwiftField aField)
		{
			// Field 72 in MT571 is used only when its first line is empty or starts with a
			// slash-enclosed code of one to eight capital letters, such as "/ABC/"; otherwise the
			// whole field is ignored.
			if (aField.ContentLength == 0)
				return;

			string[] aLines = aField.Content.Split('\n');

			for (int nIndex = 0; nIndex < aLines.Length; nIndex++)
			{
				string sLine = aLines[nIndex];

				// The "//" continuation prefix is stripped only from lines after the first.
				if (nIndex > 0 && sLine.StartsWith("//"))
					sLine = sLine.Substring(2);

				switch (nIndex)
				{
					case 0:
						if (string.IsNullOrEmpty(sLine) == true || System.Text.RegularExpressions.Regex.IsMatch(sLine, "^/[A-Z]{1,8}/"))
							break;
						else
							return;
					case 1:
						if (sLine.Length >= 3)
						{
							// The first three characters of the second line decide the type: "STK"
							// means units without currency, "KON" keeps the current type, and
							// anything else is a face amount in that three-letter currency. Lines
							// after the second are ignored.
							string sNominalKind = sLine.Substring(0, 3);
							switch (sNominalKind)
							{
								case "STK":
									m_nQuantityType = SwiftQuantityType.UNIT;
									m_sQuantityCurrency = null;
									break;
								case "KON":
									break;
								default:
									m_nQuantityType = SwiftQuantityType.FAMT;
									m_sQuantityCurrency = sNominalKind;
									break;
							}
						}
						break;
				}
			}
		}

		//---------------------------------------------------------------------------
		internal void ReadFinancialInstrument(SwiftStatementOfHoldingsMT571Reader aReader)
		{
			// The caller must leave the reader on the 35H that opens the instrument; that field is
			// parsed first, and then the loop handles fields until one arrives that has no
			// handler.
			SwiftStatementOfHoldingsMT571ReaderState aReaderState = aReader.State;
			if (aReaderState != SwiftStatementOfHoldingsMT571ReaderState.B_35H)
				throw new InvalidOperationException();

			_SetQuantityFromField35H(aReader.Field);

			SwiftField aField;

			while (true)
			{
				aReaderState = aReader.ReadField();
				aField = aReader.Field;

				if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_35B)
					_SetSecurityIdentificationFromField35B(aField);
				else if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_33B)
					_SetPriceFromField33B(aField);
				else if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_34a)
					_SetAccruedInterestFromField34a(aField);
				else if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_36)		// exchange rate
					_ProcessField36(aField);
				else if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_32H)
					_ProcessField32H(aField);
				else if (aReaderState == SwiftStatementOfHoldingsMT571ReaderState.B_72)
					_ParseField72(aField);
				else
					break;
			}

			// Reading stops cleanly only at the next 35H or at C_18A, and the reader is left on
			// that field for the caller; any other field throws.
			switch (aReaderState)
			{
				case SwiftStatementOfHoldingsMT571ReaderState.B_35H:
				case SwiftStatementOfHoldingsMT571ReaderState.C_18A:
					break;
				default:
					throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
			}
		}

		//---------------------------------------------------------------------------
		internal void ReadFinancialInstrument(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			// The reader must stand on the 16R that opens the instrument. Fields with no case
			// below are passed over without error until 16S closes the sequence.
			SwiftStatementOfHoldingsMT535ReaderState aReaderState = aReader.State;
			if (aReaderState != SwiftStatementOfHoldingsMT535ReaderState.B_16R)
				throw new InvalidOperationException();

			while (true)
			{
				aReaderState = aReader.ReadField();
				if (aReaderState == SwiftStatementOfHoldingsMT535ReaderState.B_16S)
				{
					aReader.ReadField();		// read tag 16S
					break;
				}

				SwiftField aField = aReader.Field;

				switch (aReaderState)
				{
					case SwiftStatementOfHoldingsMT535ReaderState.B_35B:
						_SetSecurityIdentificationFromField35B(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_90a:
						_SetPriceFromField90a(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_94B:
						_SetOriginOfPriceFromField94B(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_98a:
						_SetQuotationDateOfPriceFromField98a(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_93B:
						_SetQuantityFromField93B(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B1_16R:
						// Read consumes the fields of the sub-balance itself; the B1 states listed
						// next are passed over if they still reach this loop.
						SwiftStatementOfHoldingsSubBalance aSubBalance = SwiftStatementOfHoldingsSubBalance.Read(aReader);
						m_vaSubBalances.Add(aSubBalance);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B1_93C:
					case SwiftStatementOfHoldingsMT535ReaderState.B1_94C:
					case SwiftStatementOfHoldingsMT535ReaderState.B1_70C:
					case SwiftStatementOfHoldingsMT535ReaderState.B1_16S:
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_99A:
						_SetNumberOfAccruedDaysFromField99A(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_19A:
						_ProcessField19A(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_92B:
						_ProcessField92B(aField);
						continue;
					case SwiftStatementOfHoldingsMT535ReaderState.B_70E:
						_ParseField70E(aField);
						continue;
				}
			}

			// If price is missing it may need to be calculated
			if (m_dPrice == 0 && m_dSignedQuantity != 0)
			{
				// For units the price is holding value per unit: 5000 over 200 units gives an ACTU
				// price of 25 in the holding currency.
				if (m_nQuantityType == SwiftQuantityType.UNIT)
				{
					m_dPrice = m_dHoldingValue / m_dSignedQuantity;
					m_sPriceCurrency = m_sHoldingCurrency;
					m_nPriceType = SwiftPriceType.ACTU;
				}
				else if (m_nQuantityType == SwiftQuantityType.FAMT)
				{
					// For a face amount the price is a percentage: 5000 over a face amount of
					// 10000 times 100 gives a PRCT price of 50.
					m_dPrice = m_dHoldingValue / m_dSignedQuantity * 100;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.PRCT;
				}
			}

			// Test for incorrect quantity type
			if (m_nQuantityType == SwiftQuantityType.UNIT && m_dPrice != 0 && m_dSignedQuantity != 0 && m_dHoldingValue != 0)
			{
				// Treats the price as a percentage of the quantity, converted by the exchange rate
				// when one is known, and reclassifies the holding as a face amount when the result
				// lies within 20% of the holding value. Price 101.5 and 10000 units against a
				// holding value of 10150 give exactly 10150 and flip; price 25 and 200 units
				// against 5000 give 50 and stay UNIT.
				decimal dCalculatedHoldingValue = m_dPrice * m_dSignedQuantity / 100;
				if (m_dExchangeRate != 0)
					dCalculatedHoldingValue = dCalculatedHoldingValue / m_dExchangeRate;

				if (Math.Abs(m_dHoldingValue - dCalculatedHoldingValue) / m_dHoldingValue < 0.2m)
				{
					m_nQuantityType = SwiftQuantityType.FAMT;
					m_sQuantityCurrency = m_sPriceCurrency;
					m_nPriceType = SwiftPriceType.PRCT;
					m_sPriceCurrency = null;
				}
			}

			// If price and holding value are known but the quantity is missing, calculate the quantity
			if (m_dSignedQuantity == 0 && m_dHoldingValue != 0 && m_dPrice != 0)
				m_dSignedQuantity = (m_nPriceType == SwiftPriceType.PRCT ? m_dHoldingValue * 100 : m_dHoldingValue) / m_dPrice;
		}

		//---------------------------------------------------------------------------
		internal static SwiftStatementOfHoldingsFinancialInstrument Read(SwiftStatementOfHoldingsMT571Reader aReader)
		{
			// Passing 571 makes a later Write throw, since only 535 is written.
			SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument = new SwiftStatementOfHoldingsFinancialInstrument(571);
			aFinancialInstrument.ReadFinancialInstrument(aReader);

			return aFinancialInstrument;
		}

		//---------------------------------------------------------------------------
		internal static SwiftStatementOfHoldingsFinancialInstrument Read(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			// Passing 535 lets the result be written back through Write.
			SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument = new SwiftStatementOfHoldingsFinancialInstrument(535);
			aFinancialInstrument.ReadFinancialInstrument(aReader);

			return aFinancialInstrument;
		}

		//---------------------------------------------------------------------------
		public override string ToString()
		{
			// Gives "null" when no name was read or set; otherwise the quantity, a space and the
			// name lines passed through Pack with 35.
			if (m_vaSecurityName == null)
				return "null";

			return m_dSignedQuantity.ToString() + " " + m_vaSecurityName.Pack(35);
		}

		//---------------------------------------------------------------------------
		private static bool _ParseCurrencyAndValue(string sContent, out string sCurrency, out decimal dValue)
		{
			// Both outputs are reset first, so any false return leaves a null currency and a value
			// of 0.
			sCurrency = null;
			dValue = 0;

			if (sContent == null || sContent == "")
				return false;

			// Looks for the first digit; the number of characters before it decides the form of
			// the prefix.
			int nFirstDigitPos = 0;
			while (nFirstDigitPos < sContent.Length)
			{
				if (sContent[nFirstDigitPos] >= '0' && sContent[nFirstDigitPos] <= '9')
					break;

				nFirstDigitPos++;
			}
			if (nFirstDigitPos == sContent.Length)
				return false;

			decimal dAbsoluteValue = SwiftAmt.TryParse(sContent.Substring(nFirstDigitPos));
			// A prefix of 0 gives a positive value, 1 must be 'N' for a negative value, 3 is a
			// currency, and 4 must be 'N' followed by a currency; "NEUR" then digits gives EUR
			// with a negative value. A prefix of 2 or of 5 or more characters is rejected, and the
			// currency characters are not checked to be letters.
			switch (nFirstDigitPos)
			{
				case 0:
					dValue = dAbsoluteValue;
					break;
				case 1:
					if (sContent[0] != 'N')
						return false;
					dValue = -dAbsoluteValue;
					break;
				case 3:
					sCurrency = sContent.Substring(0, 3);
					dValue = dAbsoluteValue;
					break;
				case 4:
					if (sContent[0] != 'N')
						return false;
					sCurrency = sContent.Substring(1, 3);
					dValue = -dAbsoluteValue;
					break;
				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Created with the instance so it is never null; AddSubBalance and the MT535 reader both
		/// append to it.
		/// </summary>
		private List<SwiftStatementOfHoldingsSubBalance>	m_vaSubBalances = new List<SwiftStatementOfHoldingsSubBalance>();
		private int											m_nMT;
		private string										m_sISIN;
		private string										m_sWKN;
		private SwiftTextLines								m_vaSecurityName;
		private SwiftQuantityType							m_nQuantityType;
		/// <summary>
		/// Carries the sign directly; output turns a negative value into an "N" prefix.
		/// </summary>
		private decimal										m_dSignedQuantity;
		private string										m_sQuantityCurrency;
		private SwiftPriceType								m_nPriceType;
		/// <summary>
		/// Zero means no price; the MT535 post-processing and IsCompleteField90a both test for
		/// that.
		/// </summary>
		private decimal										m_dPrice;
		private string										m_sPriceCurrency;
		private string										m_sPriceQualifier;
		private string										m_sOriginOfPrice;
		private string										m_sOriginOfPriceText;
		private SwiftDate									m_aQuotationDateOfPrice;
		private SwiftTime									m_aQuotationTimeOfPrice;
		/// <summary>
		/// Negative values come from tag 34H or an 'N' prefix in field 99A, and zero suppresses
		/// field 99A.
		/// </summary>
		private int											m_nNumberOfDaysAccrued;
		private string										m_sAccruedInterestCurrency;
		private decimal										m_dAccruedInterestAmount;
		private string										m_sHoldingCurrency;
		/// <summary>
		/// Zero means unknown; it is filled by 19A or 32H and drives the price and quantity
		/// derivations after an MT535 read.
		/// </summary>
		private decimal										m_dHoldingValue;
		private string										m_sExchangeRateFirstCurrency;
		private string										m_sExchangeRateSecondCurrency;
		/// <summary>
		/// Zero means no rate; it is used as a divisor only when non-zero.
		/// </summary>
		private decimal										m_dExchangeRate;
		private string										m_sTypeOfSecurity;
		private string										m_sSectorCode;
		private string										m_sIssuerCountry;
		private SwiftDate									m_tBuyingDate;
		private SwiftDate									m_tMaturityDate;
		private decimal										m_dCostPriceRate;
		private string										m_sCostPriceRateCurrency;
		private decimal										m_dInterestRate;
		private string										m_sFutureContractSymbol;
		private string										m_sFutureContractKey;
		private SwiftDate									m_tFutureContractExpiryDate;
		private decimal										m_dFutureContractBasicPrice;
		private string										m_sFutureContractBasicPriceCurrency;
		private string										m_sFutureContractVersion;
		private string										m_sFutureContractSize;
		private string										m_sFutureContractUnderlyingWKN;
		private string										m_sFutureContractUnderlyingISIN;
	}
}
