/////////////////////////////////////////////////////////////////////////////////////////////
//
//            MODULE:     AcctStmtFilterAmountConverter.cs
//            CONTENT:    AcctStmtFilterAmountConverter module
//
/////////////////////////////////////////////////////////////////////////////////////////////

/////////////////////////////////////////////////////////////////////////////////////////////
// Named Directives

namespace Galvira.FinModel
{
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	///		The <c>AcctStmtFilterAmountConverter</c> class contains methods
	///		to convert between a <see cref="AcctStmtFilterAmount"/> constant
	///		and its textual representations.
	/// </summary>

	public static class AcctStmtFilterAmountConverter
	{
		// Converter

		/// <summary>
		///		Returns the descriptive text of the specified <see cref="AcctStmtFilterAmount"/> constant.
		/// </summary>
		///
		/// <param name="nAmountFilter">An <see cref="AcctStmtFilterAmount"/> constant.</param>
		///
		/// <returns>
		///		The descriptive text.
		/// </returns>

		public static string GetDescription(AcctStmtFilterAmount nAmountFilter)
		{ 
			// Stays null for any value outside the four cases below, so an undefined or combined
			// constant yields null rather than a description.
			string sText = null;

			switch (nAmountFilter)
			{
				case AcctStmtFilterAmount.IgnoreAmount:
					sText = Txt.Get("AcctStmtFilterAmount_IgnoreAmount");
					break;

				case AcctStmtFilterAmount.IncludeCredit:
					sText = Txt.Get("AcctStmtFilterAmount_IncludeCredit");
					break;

				case AcctStmtFilterAmount.IncludeDebit:
					sText = Txt.Get("AcctStmtFilterAmount_IncludeDebit");
					break;

				case AcctStmtFilterAmount.IncludeBoth:
					sText = Txt.Get("AcctStmtFilterAmount_IncludeBoth");
					break;
			}

			return sText;
		}

		/// <summary>
		/// Lists the four constants in a fixed order. GetAllDescriptions relies on this order, so
		/// index i of both arrays refers to the same constant, which makes the arrays suitable for
		/// filling a selection list in parallel.
		/// </summary>
		public static AcctStmtFilterAmount[] GetAllValues()
		{
			return new AcctStmtFilterAmount[]
			{
				AcctStmtFilterAmount.IgnoreAmount,
				AcctStmtFilterAmount.IncludeCredit,
				AcctStmtFilterAmount.IncludeDebit,
				AcctStmtFilterAmount.IncludeBoth
			};
		}

		public static string[] GetAllDescriptions()
		{
			AcctStmtFilterAmount[] vValues = GetAllValues();
			string[] vDescriptions = new string[vValues.Length];

			// Each slot is filled from GetDescription. A constant added to GetAllValues without a
			// matching case there would leave a null entry at its index.
			for (int i1 = 0; i1 < vValues.Length; ++i1)
			{
				vDescriptions[i1] = GetDescription(vValues[i1]);
			}

			return vDescriptions;
		}

		/// <summary>
		/// A bound of zero means that side is open. For example, (0, 0) gives the any-amount text,
		/// (0, 50) the up-to text with 50 formatted to two decimals, (10, 0) the from text with 10,
		/// and (10, 50) the range text with both bounds.
		/// </summary>
		public static string GetAmountRangeText(decimal nMinAmount, decimal nMaxAmount)
		{
			// Both bounds being zero is tested first. Otherwise the min-zero branch below would
			// catch this case and show an up-to text with a zero limit.
			if (nMinAmount == 0.0M && nMaxAmount == 0.0M)
			{
				return Txt.Get("AcctStmtFilterAmount_RangeAny");
			}
			else if (nMinAmount == 0.0M)
			{
				return Txt.Format("AcctStmtFilterAmount_RangeTo",
					new object[] { ModelAmount.FormatAmount(nMaxAmount, 2) });
			}
			else if (nMaxAmount == 0.0M)
			{
				return Txt.Format("AcctStmtFilterAmount_RangeFrom",
					new object[] { ModelAmount.FormatAmount(nMinAmount, 2) });
			}
			else
			{
				return Txt.Format("AcctStmtFilterAmount_Range", new object[]
				{
					ModelAmount.FormatAmount(nMinAmount, 2),
					ModelAmount.FormatAmount(nMaxAmount, 2)
				});
			}
		}
	}
}
