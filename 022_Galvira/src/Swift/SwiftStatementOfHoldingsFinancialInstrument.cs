using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	///////////////////////////////////////////////////////////////////////////
	/// <summary>Financial instrument subsection within MT571/MT535 statement of holdings sequence B.</summary>
	///
	public sealed class SwiftStatementOfHoldingsFinancialInstrument: IEnumerable
	{
		// MT number.
		private int m_nMT;

		// Identification of financial instrument tuple.
		private string m_sISIN;					// ISIN  ...
		private string m_sWKN;					// WKN ...
		private SwiftTextLines m_vaSecurityName;		// Description of financial instrument.
		private SwiftQuantityType m_nQuantityType;		// Quantity type.
		private decimal m_dSignedQuantity;				// Signed quantity.
		private string m_sQuantityCurrency;				// Quantity currency, when applicable.
		private SwiftPriceType m_nPriceType;			// Type of price.
		private decimal m_dPrice;				// Price amount.
		private string m_sPriceCurrency;				// Price currency, if applicable.
		private SwiftPriceQualifier m_nPriceQualifier;	// Price qualifier. 
		private string m_sOriginOfPrice;			// Origin of price details.
		private string m_sOriginOfPriceText;	   		// Free text for price source.
		private SwiftDate m_aQuotationDateOfPrice;		// Quoation date of price.
		private SwiftTime m_aQuotationTimeOfPrice;		// Quoation time of price.
		private int m_nNumberOfDaysAccrued;			// Number of days accrued.
		private string m_sAccruedInterestCurrency;	// Accrued interest currency.
		private decimal m_dAccruedInterestAmount;		// Accrued interest amount.
		private string m_sHoldingCurrency;			// Holding currency.
		private decimal m_dHoldingValue;				// Holding value in holding currency.
		private string m_sExchangeRateFirstCurrency;	// First currency of the exchange rate.
		private string m_sExchangeRateSecondCurrency;	// Second currency of the exchange rate.
		private decimal m_dExchangeRate;				// Exchange rate between currency 1 and 2.
		// Extended element block.
		private string m_sTypeOfSecurity;	// Type of security: Category.
		private string m_sSectorCode;		// Sector code.
		private string m_sIssuerCountry;	// Country of the issuer.
		private SwiftDate m_tBuyingDate;			// Buying date.
		private SwiftDate m_tMaturityDate;		// Maturity date.
		private decimal m_dCostPriceRate;				// Costprice.
		private string m_sCostPriceRateCurrency;	// Cost price currency.
		private decimal m_dInterestRate;				// Interest rate.
		// Future contract block.
		private string m_sFutureContractSymbol;				// Eurex trading code.
		private string m_sFutureContractKey;				// Future/option key (contract name code).
		private SwiftDate m_tFutureContractExpiryDate;		// Expiry date.
		private decimal m_dFutureContractBasicPrice;			// Basic (exercise) price.
		private string m_sFutureContractBasicPriceCurrency;	// Basic price currency.
		private string m_sFutureContractVersion;				// Future/option version number.
		private string m_sFutureContractSize;				// Contract size.
		private string m_sFutureContractUnderlyingWKN;		// WKN of underlying security.
		private string m_sFutureContractUnderlyingISIN;		// ISIN of underlying security.

		///////////////////////////////////////////////////////////////////////
		/// <summary>MT number.</summary>
		///
		internal int MT	{ get { return m_nMT; } }


		///////////////////////////////////////////////////////////////////////
		/// <summary>Financial instrument subsalances.</summary>
		///
		private List<SwiftStatementOfHoldingsSubBalance> m_vaSubBalances = new List<SwiftStatementOfHoldingsSubBalance>();


		////////////////////////////////////////////////////////////////////////////////
		/// <summary>Constructor.</summary>
		///
		/// <param name="nMT">MT number.</param>
		///
		public SwiftStatementOfHoldingsFinancialInstrument(int nMT)
		{
			m_nMT = nMT;
		}
			
		///////////////////////////////////////////////////////////////////////
		/// <summary>Number of subbalances.</summary>
		///
		public int NumberOfSubBalances
		{
			// Counts the sub-balances added or read. It does not depend on the Quantity value.
			get { return m_vaSubBalances.Count; }
		}
		
		
		////////////////////////////////////////////////////////////////////////////////
		/// <summary>Add financial instrument subbalance.</summary>
		///
		/// <param name="aSubBalance">Subbalance to add.</param>
		/// <param name="fUpdateQuantity">If true, quantity is updated on adding the sub balance.</param>
		///
		public void AddSubBalance(SwiftStatementOfHoldingsSubBalance aSubBalance, bool fUpdateQuantity = false)
		{
			if (aSubBalance == null)
				throw new ArgumentNullException(nameof(aSubBalance));

			m_vaSubBalances.Add(aSubBalance);

			// The quantity is only recomputed when asked, so by default a set Quantity is kept
			// even if sub-balances differ.
			if (fUpdateQuantity)
				UpdateQuantity();
		}
		
		////////////////////////////////////////////////////////////////////////////////
		/// <summary>Retrieve financial instrument subsalances.</summary>
		///
		/// <param name="nIndex">Index.</param>
		///
		public SwiftStatementOfHoldingsSubBalance GetSubBalance(int nIndex)
		{
			if (nIndex < 0 || nIndex >= m_vaSubBalances.Count)
				throw new ArgumentOutOfRangeException();
			
			return m_vaSubBalances[nIndex];
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Collection underlying this sequence.</summary>
		///
		public IEnumerator GetEnumerator()
		{
			return m_vaSubBalances.GetEnumerator();
		}
		
		
		/// <summary>Update quantity from subbalances.</summary>
		///
		public void UpdateQuantity()
		{
			// Replaces the quantity with the sum of the sub-balances. With none it becomes zero.
			Quantity = CalculateQuantity();
		}
		
		
		/// <summary>Calculate quantity from subbalances.</summary>
		///
		public decimal CalculateQuantity()
		{
			// An empty list gives zero.
			decimal d = 0;
			
			foreach (SwiftStatementOfHoldingsSubBalance subBalance in m_vaSubBalances)
				d += subBalance.Quantity;
			
			return d;
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>ISIN securities identification code. May be null.</summary>
		///
		public string ISIN
		{
			get { return m_sISIN; }
			set { m_sISIN = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>WKN securities identification code. May be null.</summary>
		///
		public string WKN
		{
			get { return m_sWKN; }
			set { m_sWKN = value; }
		}
		


		///////////////////////////////////////////////////////////////////////
		/// <summary>Signed quantity of financial instruments.</summary>
		///
		/// <remarks>
		/// Positive values indicate a non-negative quantity,
		/// negative values indicate a negative quantity.
		/// </remarks>
		///
		public decimal Quantity
		{
			get { return m_dSignedQuantity; }
			set { m_dSignedQuantity = value; }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Type of quantity.</summary>
		///
		public SwiftQuantityType QuantityType
		{
			get { return m_nQuantityType; }
			set { m_nQuantityType = value; }
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Quantity currency, in case @QtyType is FAMT.</summary>
		///
		public string QuantityCurrency
		{
			get { return m_sQuantityCurrency; }
			set { m_sQuantityCurrency = value; }
		}
		
	

		///////////////////////////////////////////////////////////////////////
		/// <summary>Source of price.</summary>
		///
		public string OriginOfPrice
		{
			get { return m_sOriginOfPrice; }
			set { m_sOriginOfPrice = value; }
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Origin of price text.</summary>
		///
		public string OriginOfPriceText
		{
			get { return m_sOriginOfPriceText; }
			set { m_sOriginOfPriceText = value; }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Name of security.</summary>
		///
		/// <remarks>
		/// Holds the unstructured text lines of the [35B] field that are not
		/// an ISIN or WKN identification.
		/// </remarks>
		///
		public SwiftTextLines SecurityName
		{
			get
			{
				if (m_vaSecurityName == null)
					return null;
				// The getter and setter both clone the name lines, so callers can never change the
				// stored lines.
				return m_vaSecurityName.Clone();
			}
			set { m_vaSecurityName = value?.Clone(); }
		}
		
	

		///////////////////////////////////////////////////////////////////////
		/// <summary>Price amount.</summary>
		///
		public decimal Price
		{
			get { return m_dPrice; }
			set { m_dPrice = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Price currency.</summary>
		///
		public string PriceCurrency
		{
			get { return m_sPriceCurrency; }
			set { m_sPriceCurrency = value; }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Price type.</summary>
		///
		public SwiftPriceType PriceType
		{
			get { return m_nPriceType; }
			set { m_nPriceType = value; }
		}
	

		///////////////////////////////////////////////////////////////////////
		/// <summary>Price qualifier.</summary>
		///
		public SwiftPriceQualifier PriceQualifier
		{
			get { return m_nPriceQualifier; }
			set { m_nPriceQualifier = value; }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Date when prices are valid.</summary>
		///
		public SwiftDate QuotationDateOfPrice
		{
			get { return m_aQuotationDateOfPrice; }
			set { m_aQuotationDateOfPrice = value; }
		}
	
	
		///////////////////////////////////////////////////////////////////////
		/// <summary>Time when prices are valid.</summary>
		///
		public SwiftTime QuotationTimeOfPrice
		{
			get { return m_aQuotationTimeOfPrice; }
			set { m_aQuotationTimeOfPrice = value; }
		}
		
		
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>Type of security: Category.</summary>
		///
		public string TypeOfSecurity
		{
			get { return m_sTypeOfSecurity; }
			set { m_sTypeOfSecurity = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Sector code of the issuer of the security.</summary>
		///
		public string SectorCode
		{
			get { return m_sSectorCode; }
			set { m_sSectorCode = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>Country of the issuer of the security.</summary>
		///
		public string IssuerCountry
		{
			get { return m_sIssuerCountry; }
			set { m_sIssuerCountry = value; }
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Buying date.</summary>
		///
		public SwiftDate BuyingDate
		{
			get { return m_tBuyingDate; }
			set { m_tBuyingDate = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Maturity date.</summary>
		///
		public SwiftDate MaturityDate
		{
			get { return m_tMaturityDate; }
			set { m_tMaturityDate = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Cost price or money market rate.</summary>
		///
		public decimal CostPriceRate
		{
			get { return m_dCostPriceRate; }
			set { m_dCostPriceRate = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>Currency of this cost price or money market rate.</summary>
		///
		public string CostPriceRateCurrency
		{
			get { return m_sCostPriceRateCurrency; }
			set { m_sCostPriceRateCurrency = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Interest rate, money market rate.</summary>
		///
		public decimal InterestRate
		{
			get { return m_dInterestRate; }
			set { m_dInterestRate = value; }
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Eurex trading code.</summary>
		///
		public string FutureContractSymbol
		{
			get { return m_sFutureContractSymbol; }
			set { m_sFutureContractSymbol = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>Future/option key (contract name code).</summary>
		///
		public string FutureContractKey
		{
			get { return m_sFutureContractKey; }
			set { m_sFutureContractKey = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Expiry date.</summary>
		///
		public SwiftDate FutureContractExpiryDate
		{
			get { return m_tFutureContractExpiryDate; }
			set { m_tFutureContractExpiryDate = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Basic (exercise) price.</summary>
		///
		public decimal FutureContractBasicPrice
		{
			get { return m_dFutureContractBasicPrice; }
			set { m_dFutureContractBasicPrice = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>Currency of the basic price.</summary>
		///
		public string FutureContractBasicPriceCurrency
		{
			get { return m_sFutureContractBasicPriceCurrency; }
			set { m_sFutureContractBasicPriceCurrency = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Future/option version number.</summary>
		///
		public string FutureContractVersion
		{
			get { return m_sFutureContractVersion; }
			set { m_sFutureContractVersion = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Size of contract.</summary>
		///
		public string FutureContractSize
		{
			get { return m_sFutureContractSize; }
			set { m_sFutureContractSize = value; }
		}
		

		///////////////////////////////////////////////////////////////////////
		/// <summary>WKN of the underlying security.</summary>
		///
		public string FutureContractUnderlyingWKN
		{
			get { return m_sFutureContractUnderlyingWKN; }
			set { m_sFutureContractUnderlyingWKN = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>ISIN of the underlying security.</summary>
		///
		public string FutureContractUnderlyingISIN
		{
			get { return m_sFutureContractUnderlyingISIN; }
			set { m_sFutureContractUnderlyingISIN = value; }
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Number of days accrued.</summary>
		///
		/// <remarks>
		/// Negative values indicate days to be counted before the coupon date.
		/// </remarks>
		///
		public int NumberOfDaysAccrued
		{
			get { return m_nNumberOfDaysAccrued; }
			set { m_nNumberOfDaysAccrued = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>ISO code of the currency of this accrued interest amount.</summary>
		///
		public string AccruedInterestCurrency
		{
			get { return m_sAccruedInterestCurrency; }
			set { m_sAccruedInterestCurrency = value; }
		}
		
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Accrued interest amount.</summary>
		///
		public decimal AccruedInterestAmount
		{
			get { return m_dAccruedInterestAmount; }
			set { m_dAccruedInterestAmount = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>ISO code of the currency of the holding value.</summary>
		///
		public string HoldingCurrency
		{
			get { return m_sHoldingCurrency; }
			set { m_sHoldingCurrency = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Holding value.</summary>
		///
		public decimal HoldingValue
		{
			get { return m_dHoldingValue; }
			set { m_dHoldingValue = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>First ISO currency code of the exchange rate.</summary>
		///
		public string ExchangeRateFirstCurrency
		{
			get { return m_sExchangeRateFirstCurrency; }
			set { m_sExchangeRateFirstCurrency = value; }
		}
		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Second ISO currency code of the exchange rate.</summary>
		///
		public string ExchangeRateSecondCurrency
		{
			get { return m_sExchangeRateSecondCurrency; }
			set { m_sExchangeRateSecondCurrency = value; }
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Exchange rate between first and second currency.</summary>
		///
		public decimal ExchangeRate
		{
			get { return m_dExchangeRate; }
			set { m_dExchangeRate = value; }
		}

		
		
		
		///////////////////////////////////////////////////////////////////////
		// ROUTINES FOR QUERYING.
		///////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////
		/// <summary>Quantity as SWIFT string.</summary>
		///
		/// <value>
		/// The absolute quantity, prefixed with the character 'N' if the signed
		/// quantity is negative.
		/// </value>
		///
		internal string QuantityString
		{
			get {
				// Example: -250 gives "N250". The sign becomes a prefix because the amount format
				// has no minus sign.
				bool fNegative = m_dSignedQuantity < 0;
				decimal d = fNegative ? -m_dSignedQuantity : m_dSignedQuantity;
				return (fNegative ? "N" : "") + SwiftAmt.Format(d);
			}
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Number of days accrued as SWIFT string.</summary>
		///

		internal string NumberOfDaysAccruedString
		{
			get {
				// Pads to three digits, so 7 gives "007" and -7 gives "N007". Values of 1000 or
				// more come out longer than three digits.
				if (m_nNumberOfDaysAccrued >= 0)
					return m_nNumberOfDaysAccrued.ToString().PadLeft(3, '0');
				else
					return "N" + (-m_nNumberOfDaysAccrued).ToString().PadLeft(3, '0');
			}
		}


		///////////////////////////////////////////////////////////////////////
		// ROUTINES FOR GENERATION.
		///////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////
		/// <summary>Write financial instrument to SWIFT text.</summary>
		///
		public void Write(SwiftWriter aWriter, bool fUpdateQuantity = false)
		{
			// Only MT535 output exists. An instance read from MT571 throws here.
			if (m_nMT == 535)
				WriteMT535(aWriter, fUpdateQuantity);
			else
				throw new NotImplementedException();
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>Write financial instrument to MT535 SWIFT text.</summary>
		///
		internal void WriteMT535(SwiftWriter aWriter, bool fUpdateQuantity = false)
		{
			// Recomputing first lets the written [93B] agree with the sub-balances written after
			// it.
			if (fUpdateQuantity)
				UpdateQuantity();

			// Start sequence B.
			aWriter.WriteStartOfBlock("FIN");

			// [35B] Identification of Financial Instrument
			aWriter.WriteField(_GenerateField35B());

			if (IsCompleteField90a())
			{
				// [90a] Price
				aWriter.WriteField(_GenerateField90a());
			}

			if (IsCompleteField94B())
			{
				// [94B] Origin of Price Details
				aWriter.WriteField(_GenerateField94B());
			}

			if (IsCompleteField98a())
			{
				// [98a] PRIC
				aWriter.WriteField(_GenerateField98a());
			}

			// [93B] Quantity of Financial Instrument
			aWriter.WriteField(_GenerateField93B());

			// Financial instrument sub-balance subsequence
			foreach (SwiftStatementOfHoldingsSubBalance subBalance in m_vaSubBalances)
				subBalance.Write(aWriter);

			if (IsCompleteField99A())
			{
				// [99A] Number of Days Accrued
				aWriter.WriteField(_GenerateField99A());
			}

			// [70E] Financial Instrument/Holding attribute
			aWriter.WriteField(_GenerateField70E());

			// End sequence B.
			aWriter.WriteEndOfBlock("FIN");
		}


		public bool IsCompleteField90a()
		{
			// The [90a] field is skipped when the price is zero. A zero price therefore cannot be
			// written.
			return m_nPriceType != SwiftPriceType.Undefined && m_dPrice != 0
				&& m_nPriceQualifier != SwiftPriceQualifier.Undefined;
		}

		public bool IsCompleteField94B()
		{
			return !string.IsNullOrEmpty(m_sOriginOfPrice);
		}

		public bool IsCompleteField98a()
		{
			return !m_aQuotationDateOfPrice.IsNull;
		}
		
		public bool IsCompleteField99A()
		{
			// Zero days is treated as absent, so [99A] is never written with a zero value.
			return m_nNumberOfDaysAccrued != 0;
		}

		/// <summary>Generate [35B] identification of financial instrument field.</summary>
		///
		private SwiftField _GenerateField35B()
		{
			// Identification of a security
			/////////////////////////////////

			StringBuilder sb = new StringBuilder();

			int nTextLineCount = 0;

			// Helper to append line.
			void __Append(string n)
			{
				// Don't attempt to append more than five text lines.
				if (nTextLineCount >= 5)
					return;

				// Lines are separated, not terminated, by '\n', so there is no trailing break.
				if (nTextLineCount > 0)
					sb.Append('\n');
				sb.Append(n);
				++nTextLineCount;
			}

			if (!string.IsNullOrEmpty(m_sISIN))
				__Append("ISIN " + m_sISIN);

			if (!string.IsNullOrEmpty(m_sWKN))
				__Append("/DE/" + m_sWKN);

			if (m_vaSecurityName != null)
			{
				foreach (string s in m_vaSecurityName)
					__Append(s);
			}

			string sField35B = sb.ToString();

			return new SwiftField("35B", sField35B);
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Generate [90x] price field.</summary>
		///
		// Option A: PRCT/price
		// Option B: ACTU/currency price
		private SwiftField _GenerateField90a()
		{
			// [90a] Price type.  
			///////////////////////
		 
			string sPrice = SwiftAmt.Format(m_dPrice);

			string sField90a;

			if (m_nPriceType == SwiftPriceType.PRCT)
			{
				sField90a = "PRCT/" + sPrice;

				return new SwiftField("90A", SwiftPriceQualifierExtensions.ToToken(m_nPriceQualifier), sField90a);
			}
			else
			{
				// Any non-PRCT type, including YIEL, is written as ACTU with the price currency.
				string sField90b = "ACTU/" + m_sPriceCurrency + sPrice;

				return new SwiftField("90B", SwiftPriceQualifierExtensions.ToToken(m_nPriceQualifier), sField90b);
			}
		}


		/// <summary>Generage [94B] origin of price field.</summary>
		///
		// [/4!c][/30x]
		// Exchange option or OTCO + 30 character free text
		private SwiftField _GenerateField94B()
		{
			string sField94B = m_sOriginOfPrice;

			// The free text is only written for the LMAR origin; for other origins it is dropped.
			if (!string.IsNullOrEmpty(m_sOriginOfPriceText) && m_sOriginOfPrice == "LMAR")
				sField94B = sField94B + "/" + m_sOriginOfPriceText;

			return new SwiftField("94B", "PRIC", sField94B);
		}



		/// <summary>Generate [98a] PRIC field.</summary>
		///
		// Format Option A:     [8!n]						YYYYMMDD
		// Format Option C:     [8!n][6!n]				YYYYMMDDHHmmss
		//
		private SwiftField _GenerateField98a()
		{
			// Without a time the date-only 98A option is used, and with a time the 98C date-time
			// option.
			if (m_aQuotationTimeOfPrice.IsNull)
			{
				string sField98A = m_aQuotationDateOfPrice.ToString();
				return new SwiftField("98A", "PRIC", sField98A);
			}
			else
			{
				string sField98C = m_aQuotationDateOfPrice.ToString() + m_aQuotationTimeOfPrice.ToString();
				return new SwiftField("98C", "PRIC", sField98C);
			}
		}


		/// <summary>Generate [93B] quantity field.</summary>
		///
		/// <remarks>
		/// :93B::AGGR//[FAMT|UNIT|PROG]/[N]15d
		/// </remarks>
		///
		private SwiftField _GenerateField93B()
		{
			string sContent93B = SwiftQuantityTypeExtensions.ToToken(m_nQuantityType) + '/' + QuantityString;

			return new SwiftField("93B", "AGGR", sContent93B);
		}



		/// <summary>Generate [99A] field.</summary>
		///
		/// <remarks>
		/// Number of days accrued, prefixed with a sign character if negative.
		/// </remarks>
		///
		private SwiftField _GenerateField99A()
		{
			return new SwiftField("99A", "DAAC", NumberOfDaysAccruedString);
		}



		/// <summary>Generate [70E] field.</summary>
		///
		private SwiftField _GenerateField70E()
		{
			string sField70E;

			/// [Curr.+AssetType.+SectorCode.+CountryOfIssuer.+BuyingDate.+MaturityDate]
			/// [CostPrice.+CurrencyOfCostPrice.+InterestRate]

			string sCostPriceRate = m_dCostPriceRate != 0 ? m_dCostPriceRate.ToString() : string.Empty;
			string sInterestRate = m_dInterestRate != 0 ? m_dInterestRate.ToString() : string.Empty;

			SwiftStructuredFieldBuilder aBuilder = SwiftStructuredFieldBuilder.CreateLineAppender(null)
				.Append(SwiftStructuredFieldBuilder.CreateFieldAppender('+', null).Append(new string[] {
					m_sQuantityCurrency, 
					m_sTypeOfSecurity, 
					m_sSectorCode, 
					m_sIssuerCountry, 
					m_tBuyingDate.IsNull ? string.Empty : m_tBuyingDate.ToString(),
					m_tMaturityDate.IsNull ? string.Empty : m_tMaturityDate.ToString() }).ToString())
				.Append(SwiftStructuredFieldBuilder.CreateFieldAppender('+', null).Append(new string[] {
					sCostPriceRate,
					string.IsNullOrEmpty(sCostPriceRate) ? string.Empty : m_sCostPriceRateCurrency,
					sInterestRate }).ToString());
			
			/// [FutureOptionKey.+ExpiryDate.+ContractVersion.+ContractSize.+TradingCode.+WKNOfUnderlyingSecurity]
			/// [ISINOfUnderlyingSecurity.+BasicPrice.+CurrencyOfBasicPrice]

			if (!string.IsNullOrEmpty(m_sFutureContractKey))
			{
				aBuilder.Append(SwiftStructuredFieldBuilder.CreateFieldAppender('+', null).Append(new string[] {
					m_sFutureContractKey, 
					m_tFutureContractExpiryDate.IsNull ? string.Empty : m_tFutureContractExpiryDate.ToString(),
					m_sFutureContractVersion,
					m_sFutureContractSize, 
					m_sFutureContractSymbol,
					m_sFutureContractUnderlyingWKN }).ToString());

				// A zero basic price is left empty and takes its currency with it.
				string sBasicPrice = m_dFutureContractBasicPrice != 0 ? m_dFutureContractBasicPrice.ToString() : string.Empty;

				aBuilder.Append(SwiftStructuredFieldBuilder.CreateFieldAppender('+', null).Append(new string[] {
					m_sFutureContractUnderlyingISIN,
					sBasicPrice,
					string.IsNullOrEmpty(sBasicPrice) ? string.Empty : m_sFutureContractBasicPriceCurrency }).ToString());
			}

			sField70E = aBuilder.ToString();

			return new SwiftField("70E", "HOLD", sField70E);
		}


		/// <summary>Set securities identification from [35B] field.</summary>
		///
		private void _SetSecurityIdentificationFromField35B(SwiftField aField)
		{
			string sISIN = null;
			string sWKN = null;
			SwiftTextLines aSecurityName = new SwiftTextLines();

			// The subfield call advances nPos to the line end, and the loop's increment then steps
			// over the line break.
			for (int nPos = 0, nEnd = aField.ContentLength; nPos < nEnd; ++nPos)
			{
				string s = aField.Subfield(ref nPos, int.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);
				// Skips empty optional subfields so blank lines do not enter the security name.
				if (s == null)
					continue;

				SwiftISIN isin = SwiftISIN.Parse(s);

				// Only the first ISIN and the first German national code are taken. Repeats and
				// any other lines become security name lines.
				if (sISIN == null && !isin.IsNull && isin.Kind == SwiftISINKind.ISIN)
					sISIN = isin.ISIN;
				else if (sWKN == null && !isin.IsNull && isin.Kind == SwiftISINKind.National && isin.CountryCode == "DE")
					sWKN = isin.GermanWKN;
				else
					aSecurityName.AddLine(s);
			}

			m_sISIN = sISIN;
			m_sWKN = sWKN;
			// Replaces all three identification values, so a [35B] without an ISIN clears any
			// earlier one.
			m_vaSecurityName = aSecurityName;
		}
		
		
		
		/// <summary>Set asset quantity from MT571 [35H] field.</summary>
		///
		/// <param name="aField">SWIFT [35H] field to parse.</param>
		///
		/// <remarks>
		/// The quantity is given as a code or currency followed by the amount.
		/// Known unit codes yield a number of units, anything else a face amount
		/// in the given currency.
		/// </remarks>
		///
		private void _SetQuantityFromField35H(SwiftField aField)
		{
			// Check the field.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
			if (aField.FieldType != SwiftFieldType.NonGenericField)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// Get the field content currency and value.
			string sCurrency;
			decimal dValue;
			if (!_ParseCurrencyAndValue(aField.Content, out sCurrency, out dValue))
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// Guess whether it is a number of units or a face amount quantity.
			switch (sCurrency)
			{
				case "BON":
				case "CER":
				case "CPN":
				case "OPC":
				case "OPS":
				case "FMT":
				case "MSC":
				case "PRC":
				case "PRS":
				case "RTE":
				case "RTS":
				case "WTS":
				case "STK":
				case "SHS":
				case "UNT":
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


		/// <summary>Set asset quantity directly from MT535 [93B] field.</summary>
		///
		/// <param name="aField">[93B] field to parse.</param>
		///
		/// <remarks>
		/// The MT535 uses the following syntax for asset quantity:
		/// <para/>
		/// :93B::AGGR//[PROG/UNIT/FAMT]/[N]15d
		/// </remarks>
		///
		private void _SetQuantityFromField93B(SwiftField aField)
		{
			string s_QtyType = null;
			decimal d_QtyValue = 0;

			// Basic error checks.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
			if (aField.FieldType != SwiftFieldType.GenericField)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
			if (aField.Qualifier == null || aField.Qualifier != "AGGR")
				throw new SwiftException(SwiftExceptionCode.MalformedQualifier, aField);

			int nPos = 0;
			int nEnd = aField.Content.Length;

			// Get quantity type: PROG/UNIT/FAMT.
			s_QtyType = aField.Subfield(ref nPos, 4, SwiftCharsets.All, SwiftSubfieldFlags.EndsAtSlash);
			// The quantity type must be followed by a separator, so type-only content is rejected.
			if (nPos == nEnd)
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// Get optional negative sign and quantity.
			nPos++;
			// If nothing follows the separator, the quantity stays zero.
			if (nPos != nEnd)
			{
				bool fNegative = aField.Content[nPos] == 'N';
				// An 'N' with no digits after it is rejected.
				if (fNegative) { ++nPos; if (nPos == nEnd) throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField); }

				string sValue = aField.Subfield(ref nPos, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
				if (sValue == null || sValue.Length == 0)
					throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

				d_QtyValue = SwiftAmt.TryParse(sValue);
				if (fNegative)
					d_QtyValue = -d_QtyValue;
			}

			m_dSignedQuantity = d_QtyValue;
			m_nQuantityType = SwiftQuantityTypeExtensions.FromToken(s_QtyType);
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>Set security price from MT571 [33B] field.</summary>
		///
		private void _SetPriceFromField33B(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;

			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			int nEnd = sContent.Length;
			if (nEnd > 18)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			// Extract currency and price amount.
			int nPos = 0;

			// The currency is optional, so content starting with a digit gives a null currency,
			// which is read as a percentage below.
			string sCurrency = aField.Subfield(ref nPos, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
			string sPrice = aField.Subfield(ref nPos, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

			if (nPos != nEnd)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			// Without this check a missing price would reach parsing as an empty string.
			if (sPrice.Length < 1 || sPrice.Length > 15)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			decimal dPrice = SwiftAmt.TryParse(sPrice);

			// Update price.
			switch (sCurrency)
			{
				// A null, PCT or YLD code stores the price with no currency. Any other
				// three-letter code becomes an actual price in that currency.
				case null:
				case "PCT":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.PRCT;
					break;
				case "YLD":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.YIEL;
					break;
				case "REN":
					m_dPrice = dPrice;
					m_sPriceCurrency = null;
					// REN leaves the price type Undefined, so the price is never written back out
					// by [90a].
					m_nPriceType = SwiftPriceType.Undefined;
					break;
				default:
					m_dPrice = dPrice;
					m_sPriceCurrency = sCurrency;
					m_nPriceType = SwiftPriceType.ACTU;
					break;
			}
		}


		/// <summary>Set price from MT535 [90x] field.</summary>
		///
		private void _SetPriceFromField90a(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;
			if (sContent == null) throw new ArgumentException();

			// Read price type.
			int nPos = 0;
			string sPriceType = aField.Subfield(ref nPos, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			// The price type must be followed directly by '/'. Content ending after the type fails
			// with an index error.
			if (sContent[nPos++] != '/')
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			string sCurrency = null;
			if (aField.Tag == "90B")
			{
				sCurrency = aField.Subfield(ref nPos, 3, SwiftCharsets.Alpha | SwiftCharsets.LowerAlpha, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
				// A [90B] without a currency takes EUR.
				if (sCurrency == null) sCurrency = "EUR";
			}

			// Read price.
			string sPrice = aField.Subfield(ref nPos, 15, SwiftCharsets.Numeric | SwiftCharsets.Comma | SwiftCharsets.Blank, SwiftSubfieldFlags.None);
			// Blanks are allowed in the subfield and trimmed here before parsing.
			sPrice = sPrice.Trim();

			decimal dPrice = SwiftAmt.TryParse(sPrice);

			// Update position data structure.
			m_dPrice = dPrice;
			m_sPriceCurrency = sCurrency;

			m_nPriceType = SwiftPriceTypeExtensions.FromToken(sPriceType);
			m_nPriceQualifier = SwiftPriceQualifierExtensions.FromToken(aField.Qualifier);
		}


		/// <summary>Set origin of price from MT535 [94B] field.</summary>
		///
		private void _SetOriginOfPriceFromField94B(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;

			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			int nEnd = sContent.Length;
			if (nEnd < 4)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			// Extract origin of price and optional origin of price text.
			int nPos = 0;
			string sOriginOfPrice = aField.Subfield(ref nPos, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			string sOriginOfPriceText = null;
			// Any content beyond the four-letter code must start with '/'.
			if (nEnd > 4)
			{
				if (sContent[nPos] != '/')
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
				++nPos;

				sOriginOfPriceText = aField.Subfield(ref nPos, int.MaxValue, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);
			}

			// Update price data structure.
			m_sOriginOfPrice = sOriginOfPrice;
			m_sOriginOfPriceText = sOriginOfPriceText;
		}


		/// <summary>Set quotation time from MT535 [98x] field.</summary>
		///
		private void _SetQuotationDateOfPriceFromField98a(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;

			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			int nEnd = sContent.Length;
			if (aField.Tag == "98A")
			{
				// 98A carries a date only, YYYYMMDD; 98C carries the date plus HHMMSS, 14
				// characters.
				if (nEnd != 8)
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
			else if (aField.Tag == "98C")
			{
				if (nEnd != 14)
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
			else
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			// Extract date.
			string sDateValue = sContent.Substring(0, 8);
			// The date must be all digits before it is parsed.
			if (!SwiftCharset.IsNumeric(sDateValue))
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			SwiftDate aDate = SwiftDate.Parse(sDateValue, SwiftDateFormat.SwiftDateYYYYMMDD);

			// Extract time.
			SwiftTime aTime = SwiftTime.NullTime;

			if (nEnd == 14)
				aTime = SwiftTime.Parse(sContent.Substring(8, 6));

			// Update price data structure.
			m_aQuotationDateOfPrice = aDate;
			m_aQuotationTimeOfPrice = aTime;
		}
		
	
		/// <summary>Set accrued interest and number of days accrued from MT571 [34a] field.</summary>
		///
		private void _SetAccruedInterestFromField34a(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;

			if (sContent == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			// Extract days, currency and amount.
			int nPos = 0;

			string sDays = aField.Subfield(ref nPos, 3, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
			string sCurrency = aField.Subfield(ref nPos, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			string sAmount = aField.Subfield(ref nPos, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.EndsAtCrLf);

			// Update accrued interest.
			m_nNumberOfDaysAccrued = sDays == null ? 0 : int.Parse(sDays);
			m_sAccruedInterestCurrency = sCurrency;
			m_dAccruedInterestAmount = SwiftAmt.TryParse(sAmount);

			// If negative sign indicated, set nNumberOfDaysAccrued and dAccruedInterestAmount
			// to negative values.
			if (aField.Tag == "34H")
			{
				m_nNumberOfDaysAccrued = -m_nNumberOfDaysAccrued;
				m_dAccruedInterestAmount = -m_dAccruedInterestAmount;
			}
		}


		/// <summary>Set number of days accrued from MT535 [99A] field.</summary>
		///
		private void _SetNumberOfAccruedDaysFromField99A(SwiftField aField)
		{
			// Check the field.
			string sContent = aField.Content;

			if (sContent == null || sContent.Length == 0)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			bool fNegative = false;
			int nPos = 0;

			// A leading 'N' marks a negative day count. The writer uses the same prefix, so written
			// output reads back with its sign.
			if (sContent[0] == 'N') { fNegative = true; nPos++; }

			string sDays = aField.Subfield(ref nPos, 3, SwiftCharsets.Numeric, SwiftSubfieldFlags.None);

			m_nNumberOfDaysAccrued = int.Parse(sDays);
			if (fNegative)
				m_nNumberOfDaysAccrued = -m_nNumberOfDaysAccrued;
		}


		/// <summary>Process MT535 field 19A.</summary>
		///
		/// <param name="aField">[19A] field to process.</param>
		///
		/// <remarks>
		/// The MT535 message generally contains a [19A::HOLD//] field for the holding
		/// value and a [19A::ACRU//] field for the accrued interest amount. Each value
		/// is only taken if it has not already been set.
		/// </remarks>
		///
		private void _ProcessField19A(SwiftField aField)
		{
			string sCurrency;
			decimal dValue;

			if (!_ParseCurrencyAndValue(aField.Content, out sCurrency, out dValue))
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			switch (aField.Qualifier)
			{
				case "ACRU":
					// A value is only taken while the stored amount is still zero, so the first
					// non-zero [19A] of each kind wins.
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
					// Any qualifier other than ACRU or HOLD rejects the whole field.
					throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			}
		}


		/// <summary>Process field 32H.</summary>
		///
		/// <param name="aField">[32H] field to process.</param>
		///
		/// <remarks>
		/// Sets the holding currency and value. If an exchange rate is known and
		/// the price currency differs from the holding currency, these currencies
		/// become the currencies of the exchange rate.
		/// </remarks>
		///
		private void _ProcessField32H(SwiftField aField)
		{
			// Writes the holding currency and value directly into the fields. If parsing fails,
			// they have already been reset to null and zero before the exception.
			if (!_ParseCurrencyAndValue(aField.Content, out m_sHoldingCurrency, out m_dHoldingValue))
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			// The price currency is used as the first currency of the rate. This relies on [36]
			// and [33B] having been read before [32H].
			if (m_dExchangeRate != 0 && m_sPriceCurrency != m_sHoldingCurrency)
			{
				m_sExchangeRateFirstCurrency = m_sPriceCurrency; 
				m_sExchangeRateSecondCurrency = m_sHoldingCurrency;
			}
		}


		/// <summary>Process MT535 field 92B.</summary>
		///
		/// <param name="aField">[92B] field to process.</param>
		///
		/// <remarks>
		/// The [92B] field holds the exchange rate between two currencies.
		/// </remarks>
		///
		private void _ProcessField92B(SwiftField aField)
		{
			// Check the field.
			if (aField.Content == null)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			// This field specifies an exchange rate between two currencies [3!a]/[3!a]
			// followed by the rate [15d].

			int nPos = 0;

			string sFirstCurrency = aField.Subfield(ref nPos, int.MaxValue, SwiftCharsets.Word, SwiftSubfieldFlags.EndsAtSlash);
			// Steps over the slash that ends each currency.
			nPos++;
			string sSecondCurrency = aField.Subfield(ref nPos, int.MaxValue, SwiftCharsets.Word, SwiftSubfieldFlags.EndsAtSlash);
			nPos++;

			string sExchangeRate = aField.Subfield(ref nPos, int.MaxValue, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

			// Update exchange rate only if both currencies are valid and different.
			if (sFirstCurrency.Length == 3 && sSecondCurrency.Length == 3 && sFirstCurrency != sSecondCurrency
				&& SwiftCharset.IsAlpha(sFirstCurrency) && SwiftCharset.IsAlpha(sSecondCurrency))
			{
				m_sExchangeRateFirstCurrency = sFirstCurrency;
				m_sExchangeRateSecondCurrency = sSecondCurrency;
				m_dExchangeRate = SwiftAmt.TryParse(sExchangeRate);
			}
		}
		
		
		/// <summary>Process MT571 [36] field: Exchange rate.</summary>
		///
		/// <param name="aField">[36] field to process.</param>
		///
		private void _ProcessField36(SwiftField aField)
		{
			m_dExchangeRate = SwiftAmt.TryParse(aField.Content);
		}


		/// <summary>Parse MT535 [70E] field for security attributes.</summary>
		///
		/// <param name="aField">[70E] field to parse.</param>
		///
		/// <remarks>
		/// Line 1: currency+type of security+sector code+issuer country+buying date+maturity date<br/>
		/// Line 2: cost price+cost price currency+interest rate<br/>
		/// Line 3: future/option key+expiry date+version+contract size+trading code+WKN of underlying<br/>
		/// Line 4: ISIN of underlying+basic price+basic price currency
		/// </remarks>
		///
		private void _ParseField70E(SwiftField aField)
		{
			string[] vaLine = aField.SplitLines();

			// Security attributes.
			string sCurrency = null;				// Currency or unit code
			string sSecurityType = null;			// Type of Security as category (string-code)
			string sSectorCode = null;				// Sector code of the issuer of this security (string-code)
			string sIssuerCountry = null;			// Country of the issuer of this security (string-code)
			SwiftDate tBuyingDate = SwiftDate.NullDate; // Buying date
			SwiftDate tMaturityDate = SwiftDate.NullDate;	// Maturity date
			decimal dCostPriceRate = 0;			// Cost price or money market rate
			string sCostPriceRateCurrency = null; // Currency of this cost price or money market rate
			decimal dInterestRate = 0;					// Interest rate, money market rate

			// Future/option contract block.
			string sFutureContractKey = null;		// Future/option key
			SwiftDate tFutureContractExpiryDate = SwiftDate.NullDate;	// Expiry date
			string sFutureContractVersion = null;	// Contract version number
			string sFutureContractSize = null;		// Size of contract
			string sFutureContractSymbol = null;	// Eurex trading code (string-code)
			string sFutureContractUnderlyingWKN = null;	// WKN of the underlying security
			string sFutureContractUnderlyingISIN = null;	// ISIN of the underlying security
			decimal dFutureContractBasicPrice = 0;			// Basic (exercise) price
			string sFutureContractBasicPriceCurrency = null;	// Currency of the Basic (exercise) price

			for (int n = 0; n < vaLine.Length; ++n)
			{
				string sLine = vaLine[n];
				if (string.IsNullOrEmpty(sLine))
					continue;

				string[] vaWord = sLine.Split('+');
				int nWordCount = vaWord.Length;

				// The line number decides the meaning of each '+'-separated word. Empty lines are
				// skipped but still use up their position.
				switch (n + 1)
				{
					case 1:
						if (nWordCount >= 1)
							sCurrency = Txt.NullTrim(vaWord[0]);
						if (nWordCount >= 2)
							sSecurityType = Txt.NullTrim(vaWord[1]);
						if (nWordCount >= 3)
							sSectorCode = Txt.NullTrim(vaWord[2]);
						if (nWordCount >= 4)
							sIssuerCountry = Txt.NullTrim(vaWord[3]);
						if (nWordCount >= 5)
						{
							string sDate = Txt.NullTrim(vaWord[4]);
							if (sDate != null)
								tBuyingDate = SwiftDate.TryParse(sDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						if (nWordCount >= 6)
						{
							string sDate = Txt.NullTrim(vaWord[5]);
							if (sDate != null)
								tMaturityDate = SwiftDate.TryParse(sDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						break;
					case 2:
						if (nWordCount >= 1)
						{
							string sValue = Txt.NullTrim(vaWord[0]);
							if (sValue != null)
								dCostPriceRate = SwiftAmt.TryParse(sValue);
						}
						if (nWordCount >= 2)
							sCostPriceRateCurrency = Txt.NullTrim(vaWord[1]);
						if (nWordCount >= 3)
						{
							string sValue = Txt.NullTrim(vaWord[2]);
							if (sValue != null)
								dInterestRate = SwiftAmt.TryParse(sValue);
						}
						break;
					case 3:
						if (nWordCount >= 1)
							sFutureContractKey = Txt.NullTrim(vaWord[0]);
						if (nWordCount >= 2)
						{
							string sDate = Txt.NullTrim(vaWord[1]);
							if (sDate != null)
								tFutureContractExpiryDate = SwiftDate.TryParse(sDate, SwiftDateFormat.SwiftDateYYYYMMDD);
						}
						if (nWordCount >= 3)
							sFutureContractVersion = Txt.NullTrim(vaWord[2]);
						if (nWordCount >= 4)
							sFutureContractSize = Txt.NullTrim(vaWord[3]);
						if (nWordCount >= 5)
							sFutureContractSymbol = Txt.NullTrim(vaWord[4]);
						if (nWordCount >= 6)
							sFutureContractUnderlyingWKN = Txt.NullTrim(vaWord[5]);
						break;
					case 4:
						if (nWordCount >= 1)
							sFutureContractUnderlyingISIN = Txt.NullTrim(vaWord[0]);
						if (nWordCount >= 2)
						{
							string sValue = Txt.NullTrim(vaWord[1]);
							if (sValue != null)
								dFutureContractBasicPrice = SwiftAmt.TryParse(sValue);
						}
						if (nWordCount >= 3)
							sFutureContractBasicPriceCurrency = Txt.NullTrim(vaWord[2]);
						break;
				}
			}

			// Take quantity currency from the first word for face amounts.
			if (m_nQuantityType == SwiftQuantityType.FAMT
			&& sCurrency != null && sCurrency.Length == 3
				&& sCurrency != "STK" && sCurrency != "KON")
			{
				m_sQuantityCurrency = sCurrency;
			}

			// Override quantity type if 'STK' is used as quantity currency.
			if (m_nQuantityType == SwiftQuantityType.FAMT && sCurrency == "STK")
				m_nQuantityType = SwiftQuantityType.UNIT;

			// Update security attributes.
			m_sTypeOfSecurity = sSecurityType;
			m_sSectorCode = sSectorCode;
			m_sIssuerCountry = sIssuerCountry;
			m_tBuyingDate = tBuyingDate;
			m_tMaturityDate = tMaturityDate;
			m_dCostPriceRate = dCostPriceRate;
			m_sCostPriceRateCurrency = sCostPriceRateCurrency;
			m_dInterestRate = dInterestRate;

			// Update future/option contract block.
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

		/// <summary>Parse Field 72.</summary>
		///
		private void _ParseField72(SwiftField aField)
		{
			if (aField.ContentLength == 0)
				return;

			string[] vaLine = aField.Content.Split('\n');

			for (int n = 0; n < vaLine.Length; ++n)
			{
				string sLine = vaLine[n];

				// Continuation lines may start with "//", which is stripped before they are read.
				if (n > 0 && sLine.StartsWith("//"))
					sLine = sLine.Substring(2);

				switch (n)
				{
					case 0:
						// A first line that is empty or starts with a /CODE/ marker lets parsing
						// go on. Any other first line stops the whole field.
						if (string.IsNullOrEmpty(sLine) || Regex.IsMatch(sLine, @"^/[A-Z]{1,8}/"))
							continue;
						// An unrecognised first line ends parsing, so the second line is never
						// read.
						return;

					case 1:
						if (sLine.Length < 3)
							break;

						// Only the first three characters of the second line decide the quantity
						// kind.
						string sType = sLine.Substring(0, 3);

						// STK or KON specify units, anything else a face amount currency.
						if (sType == "STK" || sType == "KON")
						{
							m_nQuantityType = SwiftQuantityType.UNIT;
							m_sQuantityCurrency = null;
						}
						else
						{
							m_nQuantityType = SwiftQuantityType.FAMT;
							m_sQuantityCurrency = sType;
						}

						break;
				}
			}
		}


		/// <summary>Read from MT571 SWIFT reader.</summary>
		///
		internal void ReadFinancialInstrument(SwiftStatementOfHoldingsMT571Reader aReader)
		{
			SwiftStatementOfHoldingsMT571ReaderState nState = aReader.State;
			// The MT571 reader must be on the [35H] field that opens sequence B, which is consumed
			// first.
			if (nState != SwiftStatementOfHoldingsMT571ReaderState.B_35H)
				throw new InvalidOperationException();

			// Step to sequence B first field.
			_SetQuantityFromField35H(aReader.Field);

			// Step to sequence B fields.
			SwiftField aField;
			while (true)
			{
				nState = aReader.ReadField();
				aField = aReader.Field;

				if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_35B)
					_SetSecurityIdentificationFromField35B(aField);
				else if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_33B)
					_SetPriceFromField33B(aField);
				else if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_34a)
					_SetAccruedInterestFromField34a(aField);
				else if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_36)
					_ProcessField36(aField);
				else if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_32H)
					_ProcessField32H(aField);
				else if (nState == SwiftStatementOfHoldingsMT571ReaderState.B_72)
					_ParseField72(aField);
				else
					break;
			}

			// The loop only ends normally at the next [35H] or at C_18A. Any other field there is
			// unexpected.
			if (nState != SwiftStatementOfHoldingsMT571ReaderState.B_35H && nState != SwiftStatementOfHoldingsMT571ReaderState.C_18A)
				throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
		}
		
		
		/// <summary>Read from MT535 SWIFT reader.</summary>
		///
		internal void ReadFinancialInstrument(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			SwiftStatementOfHoldingsMT535ReaderState nState = aReader.State;
			// Must be called with the reader on the B_16R start of sequence B.
			if (nState != SwiftStatementOfHoldingsMT535ReaderState.B_16R)
				throw new InvalidOperationException();

			// Reads fields until the B_16S end marker. States not listed in the switch are skipped
			// without error.
			while ((nState = aReader.ReadField()) != SwiftStatementOfHoldingsMT535ReaderState.B_16S)
			{
				SwiftField aField = aReader.Field;

				switch (nState)
				{
					case SwiftStatementOfHoldingsMT535ReaderState.B_35B:
						_SetSecurityIdentificationFromField35B(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_90a:
						_SetPriceFromField90a(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_94B:
						_SetOriginOfPriceFromField94B(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_98a:
						_SetQuotationDateOfPriceFromField98a(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_93B:
						_SetQuantityFromField93B(aField);
						break;
					// -------------------------------------------------------------------------
					case SwiftStatementOfHoldingsMT535ReaderState.B1_16R:
						// The sub-balance reader advances the shared reader itself. The loop's
						// next ReadField continues from wherever that reader left it.
						SwiftStatementOfHoldingsSubBalance aSubBalance = SwiftStatementOfHoldingsSubBalance.Read(aReader);
						m_vaSubBalances.Add(aSubBalance);
						break;
					// B1_93C, B1_94C, B1_70C and B1_16S are ignored.
					// -------------------------------------------------------------------------
					case SwiftStatementOfHoldingsMT535ReaderState.B_99A:
						_SetNumberOfAccruedDaysFromField99A(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_19A:
						_ProcessField19A(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_92B:
						_ProcessField92B(aField);
						break;
					case SwiftStatementOfHoldingsMT535ReaderState.B_70E:
						_ParseField70E(aField);
						break;
					default:
						break;
				}
			}

			// Step past the end of sequence B.
			aReader.ReadField();

			// Compute price from holding value and quantity if not given.

			if (m_dPrice == 0 && m_dSignedQuantity != 0)
			{
				if (m_nQuantityType == SwiftQuantityType.UNIT)
				{
					// Derives a unit price from holding value over quantity, rounded to 3 places.
					// Example: holding 1234.50 over 100 units gives a price of 12.345.
					m_dPrice = Math.Round(m_dHoldingValue / m_dSignedQuantity, 3, MidpointRounding.AwayFromZero);
					m_sPriceCurrency = m_sHoldingCurrency;
					m_nPriceType = SwiftPriceType.ACTU;
				}
				else if (m_nQuantityType == SwiftQuantityType.FAMT && m_sHoldingCurrency == m_sQuantityCurrency)
				{
					// For a face amount in the holding currency the price is a percentage of face
					// value. Example: holding 9875 over a face amount of 10000 gives 98.75.
					m_dPrice = Math.Round((m_dHoldingValue / m_dSignedQuantity) * 100, 3, MidpointRounding.AwayFromZero);
					m_sPriceCurrency = null;
					m_nPriceType = SwiftPriceType.PRCT;
				}
			}

			// If the quantity is given as units but the holding value matches a
			// percentage price applied to a face amount, treat it as face amount.
			if (m_nQuantityType == SwiftQuantityType.UNIT && m_dPrice != 0 && m_dSignedQuantity != 0 && m_dHoldingValue != 0)
			{
				// A units quantity is checked against a percentage reading. If the holding value
				// is within 20% of price × quantity / 100, the position is taken as a face amount.
				if (m_sPriceCurrency == m_sHoldingCurrency || m_dExchangeRate != 0)
				{
					// Example: price 101.5 and quantity 50000 give a nominal amount of 50750; a
					// holding value of 50800 differs by about 0.1%, so the quantity becomes FAMT.
					decimal dNominalAmount = (m_dPrice * m_dSignedQuantity) / 100;

					// Exchange nominal amount by exchange rate if price and holding currency are different.
					if (m_dExchangeRate != 0)
					{
						// The rate converts first currency into second, so price-currency amounts
						// are multiplied when price is the first currency and divided when it is
						// the second.
						if (m_sPriceCurrency == m_sExchangeRateFirstCurrency && m_sHoldingCurrency == m_sExchangeRateSecondCurrency)
						{
							dNominalAmount = dNominalAmount * m_dExchangeRate;
						}
						else if (m_sHoldingCurrency == m_sExchangeRateFirstCurrency && m_sPriceCurrency == m_sExchangeRateSecondCurrency)
						{
							dNominalAmount = dNominalAmount / m_dExchangeRate;
						}
						else if (m_sPriceCurrency != m_sHoldingCurrency)
						{
							// With differing currencies and no matching rate pair, the nominal
							// amount is zeroed. The ratio then becomes 1, which never passes the
							// 20% test.
							dNominalAmount = 0;
						}
					}

					// Division is safe here because the enclosing condition already requires a
					// non-zero holding value.
					decimal d = Math.Abs(m_dHoldingValue - dNominalAmount) / m_dHoldingValue;
					if (d < 0.2M)
					{
						m_nQuantityType = SwiftQuantityType.FAMT;
						// The price currency becomes the face amount currency before it is cleared
						// below, so these two assignments must stay in this order.
						m_sQuantityCurrency = m_sPriceCurrency;

						m_nPriceType = SwiftPriceType.PRCT;
						m_sPriceCurrency = null;
					}
				}
			}

			// Compute quantity if not given by MT535.
			if (m_dSignedQuantity == 0 && m_dHoldingValue != 0 && m_dPrice != 0)
			{
				// Rounded to 3 places like the derived prices.
				m_dSignedQuantity = Math.Round((m_nPriceType == SwiftPriceType.PRCT ? m_dHoldingValue * 100 : m_dHoldingValue) / m_dPrice, 3, MidpointRounding.AwayFromZero);
			}
		}
		
		
		/// <summary>Read from MT571 SWIFT reader.</summary>
		///
		internal static SwiftStatementOfHoldingsFinancialInstrument Read(SwiftStatementOfHoldingsMT571Reader aReader)
		{
			SwiftStatementOfHoldingsFinancialInstrument aFI = new SwiftStatementOfHoldingsFinancialInstrument(571);
			aFI.ReadFinancialInstrument(aReader);
			return aFI;
		}
		
		
		/// <summary>Read from MT535 SWIFT reader.</summary>
		///
		internal static SwiftStatementOfHoldingsFinancialInstrument Read(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			SwiftStatementOfHoldingsFinancialInstrument aFI = new SwiftStatementOfHoldingsFinancialInstrument(535);
			aFI.ReadFinancialInstrument(aReader);
			return aFI;
		}


		///////////////////////////////////////////////////////////////////////
		/// <summary>ToString override.</summary>
		///
		public override string ToString()
		{
			// An instance with no name lines shows as "null" even when it has a quantity.
			if (m_vaSecurityName == null)
				return "null";
			// The quantity is followed by the name lines packed at width 35.
			return m_dSignedQuantity + " " + m_vaSecurityName.Pack(35);
		}


		///////////////////////////////////////////////////////////////////////
		// UTILITIES.
		///////////////////////////////////////////////////////////////////////

		/// <summary>Parse content as currency code and value.</summary>
		///
		private static bool _ParseCurrencyAndValue(string sContent, out string sCurrency, out decimal dValue)
		{
			sCurrency = null;
			dValue = 0;

			// Null or empty content returns false and leaves the currency null and the value zero.
			if (sContent == null || sContent == "")
				return false;

			// Find first digit in sContent.
			int i;
			// The first digit splits the content into prefix and amount. The prefix length is the
			// only thing that decides how it is read.
			for (i = 0; i < sContent.Length; i++)
				if (sContent[i] >= '0' && sContent[i] <= '9')
					break;
			// Content with no digit at all is rejected.
			if (i == sContent.Length)
				return false;

			decimal dAmount = SwiftAmt.TryParse(sContent.Substring(i));

			// Accepted prefix lengths: 0 for a bare amount, 1 for an 'N' sign, 3 for a currency,
			// and 4 for 'N' plus currency. Example: "NEUR12,5" gives EUR and -12.5.
			switch (i)
			{
				case 0:
					dValue = dAmount;
					break;
				case 1:
					if (sContent[0] != 'N')
						return false;
					dValue = -dAmount;
					break;
				case 3:
					sCurrency = sContent.Substring(0, 3);
					dValue = dAmount;
					break;
				case 4:
					if (sContent[0] != 'N')
						return false;
					sCurrency = sContent.Substring(1, 3);
					dValue = -dAmount;
					break;
				default:
					return false;
			}

			return true;
		}
		
		

	}
}
