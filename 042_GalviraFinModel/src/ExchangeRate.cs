using System;
using System.Globalization;
using Galvira.World;

namespace Galvira.FinModel
{
	/// <summary>
	/// A quote of one currency against the euro as the ECB publishes it (the "cube"): QuoteRate
	/// units of the target currency for one euro. Precious metals are quoted the other way round
	/// (euros for one unit), which QuoteDisplayPrice gives back.
	/// </summary>
	public class ExchangeRate : ModelObject
	{
		public const string BASECURRENCY = "EUR";

		private string		m_sBaseCurrencyCode;		// currency quoted against (EUR, or another for a cross rate)
		private string		m_sTargetCurrencyCode;		// quoted currency
		private DateTime	m_tQuoteDateTime;			// date of the quote
		private decimal		m_nQuoteRate;				// target units for one base unit

		public ExchangeRate(Model aModel)
			: base(aModel)
		{
			m_sBaseCurrencyCode = BASECURRENCY;
			m_tQuoteDateTime = DateTime.Today;
		}

		internal ExchangeRate(Model aModel, string sBaseCurrencyCode, string sTargetCurrencyCode, DateTime tQuoteDateTime, decimal nQuoteRate)
			: base(aModel)
		{
			m_sBaseCurrencyCode = sBaseCurrencyCode;
			m_sTargetCurrencyCode = sTargetCurrencyCode;
			m_tQuoteDateTime = tQuoteDateTime;
			m_nQuoteRate = nQuoteRate;
		}

		internal ExchangeRate(Model aModel, PersistBinData aBinData)
			: base(aModel, aBinData)
		{
			m_sBaseCurrencyCode = aBinData.ReadString();
			m_sTargetCurrencyCode = aBinData.ReadString();
			m_tQuoteDateTime = aBinData.ReadDateTime();
			m_nQuoteRate = aBinData.ReadDecimal();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sBaseCurrencyCode);
			aBinData.WriteString(m_sTargetCurrencyCode);
			aBinData.WriteDateTime(m_tQuoteDateTime);
			aBinData.WriteDecimal(m_nQuoteRate);
		}


		// Properties
		//---------------------------------------------------------------------

		public string TargetCurrencyCode
		{
			get { return m_sTargetCurrencyCode; }
			set
			{
				if (value != m_sTargetCurrencyCode)
				{
					m_sTargetCurrencyCode = value;
					SetDirty(true);
				}
			}
		}

		public WorldCurrencyInfo TargetCurrency => m_sTargetCurrencyCode == null ? null : WorldInfo.FindCurrency(m_sTargetCurrencyCode);

		public WorldCurrencyTypes TargetCurrencyType
		{
			get
			{
				WorldCurrencyInfo aInfo = TargetCurrency;
				return aInfo == null ? WorldCurrencyTypes.None : aInfo.CurrencyType;
			}
		}

		public DateTime QuoteDateTime
		{
			get { return m_tQuoteDateTime; }
			set
			{
				if (value != m_tQuoteDateTime)
				{
					m_tQuoteDateTime = value;
					SetDirty();
				}
			}
		}

		public decimal QuoteRate
		{
			get { return m_nQuoteRate; }
			set
			{
				if (value != m_nQuoteRate)
				{
					m_nQuoteRate = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// The rate as people read it: euros for one unit of a precious metal, else QuoteRate.
		/// </summary>
		public decimal QuoteDisplayPrice
		{
			get
			{
				if ((TargetCurrencyType & WorldCurrencyTypes.PreciousMetal) != 0 && m_nQuoteRate != 0)
					return decimal.One / m_nQuoteRate;
				return m_nQuoteRate;
			}
		}

		/// <summary>
		/// E.g. "1 EUR = 1.0823 USD".
		/// </summary>
		public string QuoteDisplayString
		{
			get
			{
				return string.Format(CultureInfo.CurrentCulture, "1 {0} = {1:0.######} {2}", m_sBaseCurrencyCode, m_nQuoteRate, m_sTargetCurrencyCode);
			}
		}

		/// <summary>
		/// Rates of the currencies that the euro replaced are fixed for good.
		/// </summary>
		public bool Fixed => (TargetCurrencyType & WorldCurrencyTypes.Historic) != 0;

		public decimal ConvertToTargetCurrency(decimal nValue)
		{
			return nValue * m_nQuoteRate;
		}


		// ModelObject
		//---------------------------------------------------------------------

		public override DateTime SortByDate => m_tQuoteDateTime;

		public override string Caption => Txt.Get("ExchangeRate_Caption");

		public override string ListPrimaryText => WorldInfo.GetCurrencyName(m_sTargetCurrencyCode) ?? m_sTargetCurrencyCode;

		public override string ListSecondaryText => QuoteDisplayString;

		public override int CompareTo(object aObject)
		{
			ExchangeRate aRate = aObject as ExchangeRate;
			if (aRate == null)
				return -1;
			return string.CompareOrdinal(m_sTargetCurrencyCode, aRate.m_sTargetCurrencyCode);
		}

		public override object GetTableValue(string sColumnTag)
		{
			WorldCurrencyInfo aInfo = TargetCurrency;
			switch (sColumnTag)
			{
				case "ListText":			return ListPrimaryText;
				case "CountryCode":			return aInfo?.CountryCode;
				case "CountryIcon":			return aInfo?.IconName;
				case "CountryName":			return aInfo == null || aInfo.CountryCode == null ? null : WorldInfo.FindCountry(aInfo.CountryCode)?.ToString();
				case "CurrencyCode":		return m_sTargetCurrencyCode;
				case "CurrencyName":		return aInfo?.Name;
				case "CurrencySymbol":		return aInfo?.SymbolOrCode;
				case "ExchangeQuoteDate":	return m_tQuoteDateTime;
				case "ExchangeQuoteRate":	return QuoteDisplayPrice;
				default:					return base.GetTableValue(sColumnTag);
			}
		}

		public override string ToString()
		{
			return QuoteDisplayString;
		}
	}
}
