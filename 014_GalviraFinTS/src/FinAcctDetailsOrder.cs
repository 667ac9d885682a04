using System.Collections.Generic;

namespace Galvira.FinTS
{
	/* ***********************************************************************/
	/// <summary>
	/// Order for receiving information on the account settings of an account,
	/// such as opening date, interest rates, type, and account identification.
	/// </summary>
	/* ***********************************************************************/

	public class FinAcctDetailsOrder : FinOrder
	{
		/* *******************************************************************/

		public FinAcctDetailsOrder()
		: base()
		{
		}

		public FinAcctDetailsOrder(FinSegment aHKKIF, FinAcct aOrderAcct)
		: base(aHKKIF, aOrderAcct)
		{
		}

		/* *******************************************************************/
		/// <summary>
		/// Returned array of information on the account settings of the accounts.
		/// </summary>
		/* *******************************************************************/

		public FinAcctDetails[] AcctDetails
		{
			get
			{
				return m_vAcctDetails;
			}
		}

		/* *******************************************************************/
		// Protected
		/* *******************************************************************/

		protected override bool InsertScrollRef(string sScrollRef)
		{
			// An empty reference is reported as not inserted, unlike FinAcctBal, which always
			// returns true.
			if (!string.IsNullOrEmpty(sScrollRef))
			{
				OrderSegment.SetStringElement(5, 1, sScrollRef);
				return true;
			}

			return false;
		}

		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			List<FinAcctDetails> v = new List<FinAcctDetails>();
			// Each HIKIF response becomes one entry; a segment above version 7 throws
			// NotSupportedException here.
			foreach (FinSegment aHIKIF in this.ResponseSegments)
			{
				v.Add(new FinAcctDetails(aHIKIF));
			}

			m_vAcctDetails = v.ToArray();
		}

		/* *******************************************************************/
		// Private
		/* *******************************************************************/

		private FinAcctDetails[] m_vAcctDetails;
	} // FinAcctDetailsOrder
} // Galvira.FinTS
