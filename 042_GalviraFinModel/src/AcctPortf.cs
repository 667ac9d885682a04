using System;
using System.Collections.Generic;

using Galvira.World;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{

#region AcctPortf

/// <summary>
/// Holds one account's securities holdings, along with shared formatters for values, quantities,
/// percentages and prices.
/// </summary>
public sealed class AcctPortf : ModelCollection
	{
		public const int		PERCENTDECIMALS = 2;
		public const int		MAXDECIMALS = 8;

		private static readonly string		TXT_PERCENTAGEPOINTS;

		static AcctPortf ()
		{
			TXT_PERCENTAGEPOINTS = Txt.Get("AcctPortf_PercentagePoints");
		}

		private Acct	m_aAcct;

		internal AcctPortf (Model aModel, Acct aAcct) : base(aModel, aAcct)
		{
			this.m_aAcct = aAcct;
		}

		/// <summary>
		/// A nonzero value below 0.5 in magnitude gets at least 3 decimals, so small values do not
		/// round to zero. For example, 0.0042 with (2, 8) becomes format "#,##0.000#####", which
		/// prints 0.0042.
		/// </summary>
		public static string FormatValue (decimal nValue, int nMinDecimals = PERCENTDECIMALS, int nMaxDecimals = MAXDECIMALS)
		{
			// The decimal constructor here builds 5 with scale 1, which is 0.5.
			if (nValue != decimal.Zero && Math.Abs(nValue) < new decimal(5, 0, 0, false, 1) && nMinDecimals < 3)
			{
				nMinDecimals = 3;
				if (nMaxDecimals < 3)
					nMaxDecimals = 3;
			}


			//	Build the format string; the number format info comes from
			//	ModelAmount, which uses the current culture unless overridden.

			string		sFormat = "#,##0";

			// With both limits at zero, no decimal point is added and the value prints as a whole
			// number.
			if (nMinDecimals > 0 || nMaxDecimals > 0)
				{
				sFormat += ".";

				if (nMinDecimals > 0)
					sFormat += new string('0', nMinDecimals);

				if (nMaxDecimals > nMinDecimals)
					sFormat += new string('#', nMaxDecimals - nMinDecimals);
				}

			return nValue.ToString(sFormat, ModelAmount.CurrentNumberFormatInfo);
		}

		public static string FormatCurrency (decimal nValue, string sCurrencyCode, bool fChange = false)
		{
			// An unknown currency falls back to 2 decimals and the raw code. A null code is
			// printed with no suffix.
			WorldCurrencyInfo	vCurrencyInfo = WorldInfo.FindCurrency(sCurrencyCode);

			int		nDecimals = 2;
			string	sCurrencyCodeOrSymbol = sCurrencyCode;

			if (vCurrencyInfo != null)
				{
				nDecimals = vCurrencyInfo.Decimals;
				sCurrencyCodeOrSymbol = vCurrencyInfo.SymbolOrCode;
				}

			string		sString = FormatValue(nValue, nDecimals, MAXDECIMALS);

			// The plus sign appears only for positive values when fChange is set; zero prints with
			// no sign.
			if (fChange && nValue > decimal.Zero)
				sString = "+" + sString;

			if (sCurrencyCodeOrSymbol != null)
				sString += " " + sCurrencyCodeOrSymbol;

			return sString;
		}

		public static string FormatQuantity (decimal nQuantityAmount, string sCurrencyCode, SwiftQuantityType nQuantityType)
		{
			string	sQuantity = null;

			switch (nQuantityType)
				{
				case SwiftQuantityType.FAMT:
				//	Nominal is face value

					sQuantity = ModelAmount.FormatCurrency(nQuantityAmount, sCurrencyCode);
					break;

				case SwiftQuantityType.UNIT:
				//	Quantities in units are shown as a number of shares

					sQuantity = FormatValue(nQuantityAmount, 0, MAXDECIMALS);
					sQuantity = sQuantity + " " + Txt.Get("AcctPortf_QuantityShares");

					break;

				default:
				//	Original (Currency) is face value; if we don't know type, we just create naked value

					if (SepaUtil.IsValidCurrencyCode(sCurrencyCode))
						sQuantity = ModelAmount.FormatCurrency(nQuantityAmount, sCurrencyCode);
					else if (nQuantityAmount != decimal.Zero)
						sQuantity = FormatValue(nQuantityAmount, 0, MAXDECIMALS);

					break;
				}

			return sQuantity;
		}

		/// <summary>
		/// An unknown format value returns null. Both change formats are fixed at exactly 2
		/// decimals.
		/// </summary>
		public static string FormatPercent (decimal nValue, AcctPortfPercentFormat nFormat)
		{
			string		sString = null;

			switch (nFormat)
				{
				case AcctPortfPercentFormat.Plain:
					sString = FormatValue(nValue, PERCENTDECIMALS, MAXDECIMALS);
					sString += " %";
					break;

				case AcctPortfPercentFormat.PercentChange:
					sString = FormatValue(nValue, PERCENTDECIMALS, PERCENTDECIMALS);
					if (nValue > decimal.Zero)
						sString = "+" + sString;
					sString += " %";
					break;

				case AcctPortfPercentFormat.PointChange:
					sString = FormatValue(nValue, PERCENTDECIMALS, PERCENTDECIMALS);
					if (nValue > decimal.Zero)
						sString = "+" + sString;
					sString = sString + " " + TXT_PERCENTAGEPOINTS;
					break;
				}

			return sString;
		}

		public static string FormatPrice (SwiftPriceType nPriceType, decimal nPrice, string sPriceCurrency, bool fAsPriceChange)
		{
			string		sString = null;

			// A zero price returns null unless it is shown as a change.
			if (fAsPriceChange || nPrice != decimal.Zero)
			{
				if (nPriceType == SwiftPriceType.PRCT)
					sString = FormatPercent(nPrice, fAsPriceChange ? AcctPortfPercentFormat.PercentChange : AcctPortfPercentFormat.Plain);
				else
					sString = FormatCurrency(nPrice, sPriceCurrency, fAsPriceChange);
			}

			return sString;
		}

	//	Public instance properties

		public Acct Acct
		{
			get { return this.m_aAcct; }
		}

	//	Public instance methods

		public AcctPortfItem[] GetPortfItems ()
		{
			List<AcctPortfItem>		vPortfItems = new List<AcctPortfItem>(this.Count);

			foreach (AcctPortfItem vPortfItem in this)
				vPortfItems.Add(vPortfItem);

			return vPortfItems.ToArray();
		}

		/// <summary>
		/// When importing as Bank, existing Bank items are first flagged Delete. Imported items
		/// that match by ISIN, quantity and portfolio key reuse and update those items; the rest
		/// are added as new. Bank items still flagged afterwards are removed.
		/// </summary>
		public void ImportDownload (AcctPortfItem[] vItems, AcctPortfItemState nImportAsState)
		{
			this.BeginUpdate();

		//	If updating our internal portfolio, mark all portf items as vulnerable:

			if (nImportAsState == AcctPortfItemState.Bank)
				foreach (AcctPortfItem vItem in this)
					if ((vItem.State & AcctPortfItemState.Bank) != 0)
						vItem.State = vItem.State | AcctPortfItemState.Delete;

		//	Import the items, reusing existing items where we can

			List<AcctPortfItem>			vItemsToAdd = new List<AcctPortfItem>();

			foreach (AcctPortfItem vItem in vItems)
				{
				//	Make sure the ISIN of the item identifies a current stock instrument:

					vItem.UpdateStockInstrument();

				//	Find any matching item that's vulnerable or that we want to import as state:

					AcctPortfItem		vExistingItem = this._FindExistingItem(vItem, AcctPortfItemState.Delete | nImportAsState);

					if (vExistingItem != null)
						{
						//	Update the existing item with any new information from the imported item

							vExistingItem.State = nImportAsState;
							vExistingItem.Name = vItem.Name;

							if (!vItem.MaturityDate.IsNull)
								vExistingItem.MaturityDate = vItem.MaturityDate;

							if (vItem.InterestRate != 0)
								vExistingItem.InterestRate = vItem.InterestRate;

							vExistingItem.PortfolioKey = vItem.PortfolioKey;

							bool		fQuantityChanged = vExistingItem.Quantity != vItem.Quantity;

							// Quantity is part of the matching key, so at this point it is always
							// equal; fQuantityChanged only reads it.
							vExistingItem.Quantity = vItem.Quantity;
							vExistingItem.QuantityType = vItem.QuantityType;
							vExistingItem.QuantityCurrency = vItem.QuantityCurrency;

							vExistingItem.PriceType = vItem.PriceType;

							if (vItem.PriceInvest != decimal.Zero)
								{
								//	PriceInvest is or should be based on the last transaction date, so
								//	if the quantity changed, that tells us a transaction has taken place
								//	in the interim, and so the updated PriceInvest should replace the
								//	existing PriceInvest, even if it seems less up to date.

									if (fQuantityChanged || vExistingItem.PriceInvest == decimal.Zero)
										vExistingItem.PriceInvest = vItem.PriceInvest;
								}

							if (vExistingItem.PriceInvestCurrency == null && vItem.PriceInvestCurrency != null)
								vExistingItem.PriceInvestCurrency = vItem.PriceInvestCurrency;

							if (vExistingItem.PriceInvestDate.IsNull)
								if (!vItem.PriceInvestDate.IsNull)
									vExistingItem.PriceInvestDate = vItem.PriceInvestDate;

							vExistingItem.UpdatePriceCurrent(
										vItem.PriceCurrent,
										vItem.PriceCurrentCurrency,
										vItem.PriceCurrentDate,
										vItem.PriceCurrentTime);
						}
					else
						{
						//	No matching existing item; add a new item:

							vItem.State = nImportAsState;

							vItemsToAdd.Add(vItem);
						}
				}

		//	Toss any remaining vulnerable items:

			this._Remove(AcctPortfItemState.Delete);

		//	Add the new items:

			foreach (AcctPortfItem vItem in vItemsToAdd)
				this.InsertObject(vItem);

		//	Notify the client that (probably) the total value may have changed:

			this.Acct.BeginUpdate();

			// Resetting the online balance makes it be recomputed from the updated holdings.
			this.Acct.OnlineBalanceValue = 0;
			this.Acct.OnlineBalanceDate = DateTime.MinValue;

			this.Acct.EndUpdate();

			this.EndUpdate();
		}

		public decimal GetTotalValueInvest (string sCurrency)
		{
			decimal		nSum = 0;

			foreach (AcctPortfItem vPortfItem in this)
				nSum += vPortfItem.ValueInvestInCurrency(sCurrency);

			return nSum;
		}

		public decimal GetTotalValueCurrent (string sCurrency)
		{
			decimal		nSum = 0;

			foreach (AcctPortfItem vPortfItem in this)
				nSum += vPortfItem.ValueCurrentInCurrency(sCurrency);

			return nSum;
		}

		public decimal GetTotalRevenue (string sCurrency)
		{
			decimal		nSum = 0;

			foreach (AcctPortfItem vPortfItem in this)
			{
				nSum += vPortfItem.RevenueInCurrency(sCurrency);
			}

			return nSum;
		}

		public string TotalSuccessLabel
		{
			get
			{
				return Txt.Get("AcctPortf_TotalSuccessLabel");
			}
		}

		public string TotalSuccessString
		{
			get
			{
				string		sString = null;
				string		sCurrency = this.m_aAcct.CurrencyCode ?? WorldInfo.DefaultCurrencyCode;

				decimal		nValueInvest = GetTotalValueInvest(sCurrency);
				decimal		nRevenue = GetTotalRevenue(sCurrency);

				// The value is null when either total is zero, which also avoids dividing by zero.
				// For example, a revenue of 50 on an invested total of 1000 gives "+5.00 % |
				// +50.00" followed by the currency.
				if (nValueInvest != decimal.Zero && nRevenue != decimal.Zero)
					sString = FormatPercent((nRevenue / nValueInvest) * (decimal) 100, AcctPortfPercentFormat.PercentChange)
								+ " | "
								+ FormatCurrency(nRevenue, sCurrency, true);

				return sString;
			}
		}

	//	Internal methods

		internal void GetSummaryItems (AcctSummaryItems vItems)
		{
			foreach (AcctPortfItem vItem in this)
				{
				string				sName = vItem.NameInTitleCaps;
				string				sCurrencyCode = vItem.ValueCurrentCurrency;
				DateTime			tModified = vItem.PriceCurrentDateTime;

				// Items with no name or no current currency are left out of the summary.
				if (sName != null && sCurrencyCode != null)
					{
					AcctSummaryItem	vSummaryItem = new AcctSummaryItem
															(this.m_aAcct,
																AcctSummaryFlags.None,
																sName,
																tModified,
																vItem.ValueCurrent,
																sCurrencyCode);

					vItems.Add(vSummaryItem);
					}
				}
		}

	//	Override methods inherited from ModelObjectCollection

		protected override ModelObject OnLoadObject (PersistBinData aBinData)
		{
			return new AcctPortfItem(this.Model, this.m_aAcct, aBinData);
		}

	//	Private instance methods

		private int _Remove (AcctPortfItemState nStates)
		{
			List<AcctPortfItem>		vItems = new List<AcctPortfItem>();

			foreach (AcctPortfItem vItem in this)
				if ((vItem.State & nStates) != 0)
					vItems.Add(vItem);

			this.RemoveObjects(vItems);

			return vItems.Count;
		}

		private AcctPortfItem _FindExistingItem (AcctPortfItem aItem, AcctPortfItemState nStates)
		{
			foreach (AcctPortfItem vItem in this)
				if ((vItem.State & nStates) != 0)
					if (aItem.ISIN == vItem.ISIN && aItem.Quantity == vItem.Quantity && aItem.PortfolioKey == vItem.PortfolioKey)
						return vItem;

			return null;
		}
	}

#endregion


}
