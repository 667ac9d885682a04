using System.Diagnostics.CodeAnalysis;

namespace Galvira.Swift
{
	/// <summary>
	/// Extends the SwiftStatementOfHoldingsContinuationIndicator enum class with some methods.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
	internal static class SwiftStatementOfHoldingsContinuationIndicatorExtensions
	{
		/// <summary>
		/// Returns the indicator in SWIFT-string format.
		/// </summary>
		/// <returns>Indicator string.</returns>
		internal static string GetContinuationIndicatorString(this SwiftStatementOfHoldingsContinuationIndicator nIndicator)
		{
			// Each page state maps to its 4-letter code; a value outside the three cases returns
			// null.
			switch(nIndicator)
			{
				case SwiftStatementOfHoldingsContinuationIndicator.SinglePage:
					return "ONLY";
				case SwiftStatementOfHoldingsContinuationIndicator.IntermediatePage:
					return "MORE";
				case SwiftStatementOfHoldingsContinuationIndicator.LastPage:
					return "LAST";
				default:
					return null;
			}
		}
	}
}
