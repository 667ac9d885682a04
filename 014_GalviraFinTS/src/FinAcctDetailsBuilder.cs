using Galvira.Swift;

namespace Galvira.FinTS
{
	/* *******************************************************************/
	/// <summary>
	/// Builds a <see cref="FinAcctDetailsOrder"/> used to query the
	/// settings of an account.
	/// </summary>
	/* *******************************************************************/

	public class FinAcctDetailsBuilder : FinOrderBuilder
	{
		public FinAcctDetailsBuilder(FinContact aContact)
		: base(aContact, FinAcctTypeClass.Giro)
		{
			var v = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 7, 300, true),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 6, 300, true),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 5, 300, true),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 4, 300, true),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 3, 300, true),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 2, 300),
				new FinOrderSegmentInfo("HKKIF", "HIKIFS", 1, 220)
			};

			Init(v);
		}

		/* *******************************************************************/

		public FinAcctDetailsOrder Build(
			FinAcct aOrderAcct,
			bool fAllAcct = false,
			int nMaxNoEntries = 0,
			string sScrollRef = null)
		{
			if (aOrderAcct == null)
				throw new System.ArgumentNullException(nameof(aOrderAcct));

			// Zero means no limit and sends no element; negative values throw.
			if (nMaxNoEntries < 0)
				throw new System.ArgumentException();

			FinSegment aHKKIF = BuildOrderSegment(aOrderAcct);
			aHKKIF.SetBoolElement(3, 1, fAllAcct);

			// The limit is dropped without notice if the bank does not allow it.
			if (nMaxNoEntries > 0 && this.MaxEntriesAllowed)
				aHKKIF.SetIntegerElement(4, 1, nMaxNoEntries);

			if (!string.IsNullOrEmpty(sScrollRef))
				aHKKIF.SetStringElement(5, 1, sScrollRef);

			return new FinAcctDetailsOrder(aHKKIF, aOrderAcct);
		}

		/* *******************************************************************/
		/// <summary>
		/// Specifies whether upcoming request can add a limit
		/// on number of entries to return.
		/// </summary>
		/* *******************************************************************/

		public bool MaxEntriesAllowed
		{
			get
			{
				// Versions below 4 always allow a limit; from version 4 on it is decided by bank
				// parameter 1.
				return this.SegmentVersion < 4
					|| this.GetBoolParameter(1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Determines whether upcoming request allows inquiry on all accounts
		/// in addition to the one specified in the order.
		/// </summary>
		/* *******************************************************************/

		public bool AllAcctAllowed
		{
			get
			{
				// From version 4 on, bank parameter 2 decides this; Build does not check it before
				// setting the flag.
				return this.SegmentVersion < 4
					|| this.GetBoolParameter(2);
			}
		}
	} // FinAcctDetailsBuilder
} // Galvira.FinTS
