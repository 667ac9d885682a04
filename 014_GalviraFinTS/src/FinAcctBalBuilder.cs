using Galvira;

namespace Galvira.FinTS
{
	/* *******************************************************************/
	/// <summary>
	/// Builds a <see cref="FinAcctBal"/> order used to query the balance
	/// on all accounts assigned to the user.
	/// </summary>
	/* *******************************************************************/
	public class FinAcctBalBuilder : FinOrderBuilder
	{
		public FinAcctBal Build(FinAcct aOrderAcct, bool fAllAcct)
		{
			// Falls back to legacy currency handling below, so aOrderAcct must not be null.
			FinSegment aHKSAL = BuildOrderSegment(aOrderAcct);

			// all accounts flag
			aHKSAL.SetBoolElement(3, 1, fAllAcct);

			// output currency for legacy protocol support
			if (SegmentVersion <= 4 && aOrderAcct.Currency != null)
				aHKSAL.SetStringElement(4, 1, aOrderAcct.Currency);

			return new FinAcctBal(aHKSAL, aOrderAcct);
		}

		public FinAcctBalBuilder(FinContact aContact)
		: base(aContact, FinAcctTypeClass.Giro)
		{
			// Listed from newest to oldest, pairing each segment version with a number passed to
			// FinOrderSegmentInfo.
			var v = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKSAL", "HISALS", 8, 300, true),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 7, 300, true),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 6, 300),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 5, 220),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 4, 210),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 3, 201)
			};

			Init(v);
		}
	} // FinAcctBalBuilder
}
