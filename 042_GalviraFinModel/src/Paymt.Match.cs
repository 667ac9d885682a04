/*
 * Pairs a payment with a match score. CompareTo subtracts this score from the other's, so a sort
 * puts higher scores first: comparing 80 with 50 gives -30.
 */
using System;

namespace Galvira.FinModel {
	//################################ PaymtMatch
	public class PaymtMatch : IComparable {
		private Paymt m_aPaymt;

		private int m_nScore;

		public PaymtMatch (Paymt aPaymt, int nScore) {
			m_aPaymt = aPaymt;
			m_nScore = nScore;
		}

		public Paymt Paymt { get { return m_aPaymt; } }

		public int MatchScore { get { return m_nScore; } }

		public int CompareTo (Object aObject) {
			return ((PaymtMatch)aObject).m_nScore - m_nScore;
		}
	}
} // Galvira.FinModel
