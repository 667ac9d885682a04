/*
 * Builds an order without an account, from an HKPSA or DKPSA segment, with visualization class 63.
 */
namespace Galvira.FinTS
{
	public class FinRevokePinBlockBuilder : FinOrderBuilder {
		public FinRevokePinBlockBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro) {
			FinOrderSegmentInfo[] vInfo = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(
					"HKPSA", "HIPSAS", 1, 300),
				new FinOrderSegmentInfo("DKPSA", "DIPSAS", 1, 220)
			};
			Init(vInfo);
		}

		public FinOrder Build() {
			return new FinOrder(BuildOrderSegment(), null) {
				OrderVisualizationClass = 63
			};
		}
	}
}
