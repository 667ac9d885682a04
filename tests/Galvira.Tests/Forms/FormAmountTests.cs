using System.Globalization;
using Galvira.Forms;
using Xunit;

namespace Galvira.Tests
{
	public class FormAmountTests
	{
		[Fact]
		public void TrailingCurrencySignKeepsTheDecimalMark()
		{
			NumberFormatInfo aOld = FormAmount.NumberFormat;
			try
			{
				// the program's culture writes '.', the amount is pasted with ',' and the euro sign
				FormAmount.NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
				Assert.Equal(12.50m, FormAmount.ParseAmount("12,50 €", 2));
			}
			finally
			{
				FormAmount.NumberFormat = aOld;
			}
		}
	}
}
