using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/* ***********************************************************************/
	/// <summary>
	/// Order used to query the balance on all accounts assigned to the user.
	/// </summary>
	/* ***********************************************************************/

	public class FinAcctBal : FinOrder
	{
		/* *******************************************************************/

		public FinAcctBal()
		: base()
		{
		}

		public FinAcctBal(FinSegment aHKSAL, FinAcct aOrderAcct)
		: base(aHKSAL, aOrderAcct)
		{
		}

		/* *******************************************************************/
		/// <summary>
		/// Balance on each account as returned by the bank.
		/// </summary>
		/* *******************************************************************/

		public FinAcctBalResp[] AcctBals
		{
			get
			{
				return m_vAcctBals;
			}
		}

		/* *******************************************************************/
		// Protected
		/* *******************************************************************/

		protected override bool InsertScrollRef(string sScrollRef)
		{
			// The scroll reference moved from element 6 to element 5 starting with segment version
			// 5.
			OrderSegment.SetStringElement(OrderSegment.Version < 5 ? 6 : 5, 1, sScrollRef);
			return true;
		}

		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			List<FinAcctBalResp> v = new List<FinAcctBalResp>();
			// Each response segment becomes one balance entry, so with the all-accounts flag set
			// there can be several.
			foreach (FinSegment aHISAL in this.ResponseSegments)
			{
				v.Add(new FinAcctBalResp(aHISAL));
			}

			m_vAcctBals = v.ToArray();
		}

		/* *******************************************************************/
		// Private
		/* *******************************************************************/

		private FinAcctBalResp[] m_vAcctBals;
	} // FinAcctBal


	/* ***********************************************************************/
	/// <summary>
	/// Bank response returned by <see cref="FinAcctBal" />.
	/// </summary>
	/* ***********************************************************************/

	public class FinAcctBalResp
	{
		/* *******************************************************************/
		/// <summary>
		/// Account object for which the returned info applies.
		/// </summary>
		/* *******************************************************************/

		public FinAcct Account
		{
			get
			{
				FinAcct aAcct;

				// From version 7 on the account is in international form; earlier versions use the
				// national layout, with an extra part from version 5.
				if (m_aHISAL.Version >= 7)
					aAcct = m_aHISAL.GetIntlAccount(2, 1);
				else
					aAcct = m_aHISAL.GetAccount(2, m_aHISAL.Version >= 5);

				// The account's currency comes from element 4; an invalid code there makes the
				// Currency setter throw.
				if (aAcct != null)
					aAcct.Currency = this.AcctCcy;

				return aAcct;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account number for which the returned info applies
		/// </summary>
		/// <remarks>
		/// This is optional field for legacy use. <see cref="Account"/> is preferred.
		/// </remarks>
		/* *******************************************************************/

		public string AcctNo
		{
			get
			{
				return m_aHISAL.GetStringElement(2, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account name as defined by the bank.
		/// </summary>
		/* *******************************************************************/

		public string AcctName
		{
			get
			{
				return m_aHISAL.GetStringElement(3, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account currency as defined by the bank.
		/// </summary>
		/* *******************************************************************/

		public string AcctCcy
		{
			get
			{
				return m_aHISAL.GetStringElement(4, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Balance as of the time of the <see cref="FinAcctBalResp.BalBookingDate"/>
		/// and  <see cref="FinAcctBalResp.BalBookingTime"/>.
		/// </summary>
		/* *******************************************************************/

		public SwiftBalance CurrentBal
		{
			get
			{
				return m_aHISAL.GetBalance(5, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Balance including pending transactions.
		/// </summary>
		/* *******************************************************************/

		public SwiftBalance IncludingPendingTransBal
		{
			get
			{
				return m_aHISAL.GetBalance(6, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Overdraft limit.
		/// </summary>
		/* *******************************************************************/

		public SwiftAmt OverdraftLim
		{
			get
			{
				return m_aHISAL.GetAmount(7, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Balance that could be either drawn from the bank or transferred to
		/// another account.
		/// </summary>
		/* *******************************************************************/

		public SwiftAmt AvailableFunds
		{
			get
			{
				return m_aHISAL.GetAmount(8, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Amount overdrawn from bank on this account. Can be zero.
		/// </summary>
		/* *******************************************************************/

		public SwiftAmt AlreadyDrawnOnAmt
		{
			get
			{
				return m_aHISAL.GetAmount(9, 1);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Date to which the balance applies.
		/// </summary>
		/* *******************************************************************/

		public SwiftDate BalBookingDate
		{
			get
			{
				SwiftDate aDate;
				switch (m_aHISAL.Version)
				{
					// The date element moved from 10 to 11 in version 6, where it shares element
					// 11 with the time.
					case 4:
					case 5:
						aDate = m_aHISAL.GetDateElement(10, 1);
						break;
					case 6:
					case 7:
					case 8:
						aDate = m_aHISAL.GetDateElement(11, 1);
						break;
					default:
						// Version 3 has no separate booking date, so it always falls back to the
						// booked balance below.
						aDate = new SwiftDate();
						break;
				}

				if (aDate.IsNull) // fall back to the date of the booked balance
					aDate = m_aHISAL.GetDateElement(5, 4);

				return aDate;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Time to which the balance applies.
		/// </summary>
		/* *******************************************************************/

		public SwiftTime BalBookingTime
		{
			get
			{
				SwiftTime aTime;
				switch (m_aHISAL.Version)
				{
					case 4:
					case 5:
						aTime = m_aHISAL.GetTimeElement(11, 1);
						break;
					case 6:
					case 7:
					case 8:
						aTime = m_aHISAL.GetTimeElement(11, 2);
						break;
					default:
						aTime = new SwiftTime();
						break;
				}

				if (aTime.IsNull) // fall back to the time of the booked balance
					aTime = m_aHISAL.GetTimeElement(5, 5);

				return aTime;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Maturity date of the balance.
		/// </summary>
		/* *******************************************************************/

		public SwiftDate MaturityDate
		{
			get
			{
				return m_aHISAL.GetDateElement(12, 1);
			}
		}

		/* *******************************************************************/

		public FinAcctBalResp(FinSegment aHISAL)
		{
			if (aHISAL == null)
				throw new System.ArgumentNullException();

			// Only HISAL segments from version 3 through 8 are accepted, matching the versions the
			// getters handle.
			if (aHISAL.Type != "HISAL" || aHISAL.Version < 3 || aHISAL.Version > 8)
				throw new System.ArgumentOutOfRangeException();

			m_aHISAL = aHISAL;
		}

		/* *******************************************************************/
		// Private
		/* *******************************************************************/

		private readonly FinSegment m_aHISAL;
	}
}
