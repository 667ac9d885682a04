using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Galvira.FinTS
{
	using Swift;

	/// <summary>
	/// Represents an ordered account statement.
	/// <para>See: <seealso cref="FinAcctStmt"/></para>
	/// <para>See: <seealso cref="FinAcctStmtBuilder"/></para>
	/// <para>See: <seealso cref="FinAcctStmtListBuilder"/></para>
	/// <para>See: <seealso cref="FinAcctStmtPdfBuilder"/></para>
	/// <para>See: <seealso cref="FinAcctStmtCamtBuilder"/></para>
	/// </summary>
	/// <seealso cref="FinAcctStmtBuilder"/>
	/// <seealso cref="FinAcctStmtListBuilder"/>
	/// <seealso cref="FinAcctStmtPdfBuilder"/>
	/// <seealso cref="FinAcctStmtCamtBuilder"/>
	/// <seealso cref="FinAcctStmt"/>
	public class FinAcctStmtOrder : FinOrder
	{
		#region FIELDS

		private FinAcctStmt[] m_vAcctStmts = null;
		private FinAcknowledgeableBuilder m_aBuilder = null;        
		#endregion

		#region CTOR

		public FinAcctStmtOrder()
		{
		}

		/// <summary>
		/// Initializes the FinAcctStmtOrder.
		/// </summary>
		/// <param name="aOrderSegment">The DKKKA, HKECA, HKEKA, HKEKP or HKKAU type segment that represents the order.</param>
		/// <param name="aOrderAcct">The account the order is tied to.</param>
		public FinAcctStmtOrder(FinSegment aOrderSegment, FinAcct aOrderAcct)
			: base(aOrderSegment, aOrderAcct) 
		{
			// Only statement-related segment types are accepted; any other type throws
			// ArgumentException.
			switch( aOrderSegment.Type )
			{
				case DKKKA.SegType:
				case HKECA.SegType:
				case HKEKA.SegType:
				case HKEKP.SegType:
				case HKKAU.SegType:
					break;
				default:
					throw new ArgumentException(aOrderSegment.Type, nameof(aOrderSegment));
			}
		}

		/// <summary>
		/// Initializes the FinAcctStmtOrder.
		/// </summary>
		/// <param name="aOrderSegment">The DKKKA, HKECA, HKEKA, HKEKP or HKKAU type segment that represents the order.</param>
		/// <param name="aOrderAcct">The account the order is tied to.</param>
		/// <param name="aBuilder">The FinOrderBuilder that created the order.</param>
		public FinAcctStmtOrder(FinSegment aOrderSegment, FinAcct aOrderAcct, FinAcknowledgeableBuilder aBuilder)
			: this(aOrderSegment, aOrderAcct)
		{
			m_aBuilder = aBuilder;
		}

		#endregion

		#region PROPS

		/// <summary>
		/// Gets the account statement results of the order. If the order has been
		/// executed successfully, AcctStmts is an array of FinAcctStmt
		/// instances which represent the resulting account statements.
		/// </summary>
		public FinAcctStmt[] AcctStmts => m_vAcctStmts;

		#endregion
		
		#region OVERRIDES of FinOrder

		protected override bool InsertScrollRef(string sScrollRef)
		{
			FinSegment aSegment = this.OrderSegment;
			switch( aSegment.Type )
			{
				case DKKKA.SegType:
					aSegment.SetStringElement(7, 1, sScrollRef);
					return true;
				case HKECA.SegType:
					aSegment.SetStringElement(7, 1, sScrollRef);
					return true;
				case HKEKA.SegType:
					// HKEKA versions below 3 lack the year element, so the scroll reference sits
					// one slot earlier, matching FinAcctStmtBuilder.
					if( aSegment.Version >= 3 )
						aSegment.SetStringElement(7, 1, sScrollRef);
					else
						aSegment.SetStringElement(6, 1, sScrollRef);
					return true;
				case HKEKP.SegType:
					aSegment.SetStringElement(6, 1, sScrollRef);
					return true;
				case HKKAU.SegType:
					// HKKAU has only the entry count before it, so its scroll reference is in slot
					// 4.
					aSegment.SetStringElement(4, 1, sScrollRef);
					return true;
				default:
					return false;
			}
		}
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			var vAcctStmt = new List<FinAcctStmt>();
			// Pairs are stored as (year, number), the order in which they are deconstructed below.
			var vStmtYN = new List<ValueTuple<int, int>>();
			if (this.StatusSegment != null)
			{
				// Status 3900 texts starting "Auszug NNN/YYYY " carry the number and year of each
				// returned statement; for "Auszug 012/2023 " that gives number 12, year 2023.
				var aRegex = new Regex(@"^Auszug\s(\d{3})\/(\d{4})\s");
				foreach (var aStatus in this.StatusSegment.FindAllStatus(3900))
				{
					var aMatch = aRegex.Match(aStatus.Text);
					if (aMatch.Success)
					{
						int nStmtNo = int.Parse(aMatch.Groups[1].Value);
						int nStmtYear = int.Parse(aMatch.Groups[2].Value);
						vStmtYN.Add((nStmtYear, nStmtNo));
					}
				}
			}
			var aResponseSegments = this.ResponseSegments;
			// The status pairs are only usable when there is exactly one per response segment,
			// because they are matched by index.
			if ((vStmtYN.Count > 0) && (vStmtYN.Count != aResponseSegments.Count))
				vStmtYN.Clear();
			for( int nGD = 0; nGD < aResponseSegments.Count; nGD++ )
			{
				var aRespAcctStmts = FinAcctStmt.ProcessResponseSegment(aResponseSegments[nGD], m_aBuilder);
				if (aRespAcctStmts != null && (aRespAcctStmts.Length == 1))
				{
					var aAcctStmt = aRespAcctStmts[0];
					// Only a single statement per segment without its own number receives the
					// number taken from the status text.
					if (aAcctStmt.StmtNo == 0 && vStmtYN.Count != 0)
					{
						var (nStmtYear, nStmtNo) = vStmtYN[nGD];
						aAcctStmt.SetStmtYearAndNo(nStmtYear, nStmtNo);
					}
				}
				if (aRespAcctStmts != null)
					vAcctStmt.AddRange(aRespAcctStmts);
			}
			m_vAcctStmts = vAcctStmt.ToArray();
		}

		#endregion
	}
}
