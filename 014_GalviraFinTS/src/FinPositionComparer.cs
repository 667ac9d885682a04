using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// An IComparer&lt;FinDataElement&gt; to sort a collection of Data Elements by
	/// position (Segment Element No. and Data Element No.).
	/// </summary>
	internal sealed class FinPositionComparer : IComparer<FinDataElement> {
		// Singleton.
		private static FinPositionComparer g_aPositionComparer =
			new FinPositionComparer();

		/// <summary>
		/// Accessor to the singleton.
		/// </summary>
		public static FinPositionComparer Singleton
			{ get { return g_aPositionComparer; } }

		/// <summary>
		/// Compares two Data Elements by position (Segment Element No. and Data
		/// Element No.).
		/// </summary>
		/// <param name="aLeftDE">The left Data Element.</param>
		/// <param name="aRightDE">The right Data Element.</param>
		/// <returns>-1 if left &lt; right, 0 if left == right, 1 if left &gt; right.</returns>
		public int Compare(FinDataElement aLeftDE, FinDataElement aRightDE) {
			// Orders by segment element number first and data element number second, for example
			// (3,2) before (4,1) and (4,1) before (4,2).
			if (aLeftDE.DEG < aRightDE.DEG || aLeftDE.DEG == aRightDE.DEG && aLeftDE.GD < aRightDE.GD) {
				return -1;
			} else if (aLeftDE.DEG == aRightDE.DEG && aLeftDE.GD == aRightDE.GD) {
				return 0;
			} else {
				return 1;
			}
		}
	}
}
