/*
 * Turns the response segments of a building savings query into an array of contract records.
 * FinBuildingSavingsInfos runs as a FinOrder, writes any scroll reference it is given into its
 * order segment, and on completion builds one FinBuildingSavingsInfo per element group of every
 * response segment. Each record reads owner, contract number, account type, optional status and
 * balance from fixed element positions of its group. BuildingSavingsInfos stays null until
 * OnExecuteComplete has run.
 */
using System.Collections.Generic;

namespace Galvira.FinTS
{
	using Swift;

	public class FinBuildingSavingsInfo
	{
		private string m_sContractOwnerName;
		private string m_sContractNumber;
		private FinBuildingSavingsAcctType m_nAcctType;
		/// <summary>
		/// Starts as Null so that a group without element 13 still gives a defined status.
		/// </summary>
		private FinBuildingSavingsContractStatus m_nContractStatus = FinBuildingSavingsContractStatus.Null;
		private SwiftBalance m_aBalance;

		public string ContractOwnerName => m_sContractOwnerName;
		public string ContractNumber => m_sContractNumber;

		/// <summary>
		/// Gives the numeric account type code as text.
		/// </summary>
		public string BuildingSavingsAcctType => ((int) m_nAcctType).ToString();

		public FinBuildingSavingsAcctType AcctType => m_nAcctType;

		public FinBuildingSavingsContractStatus ContractStatus => m_nContractStatus;
		public SwiftBalance Balance => m_aBalance;

		/// <summary>
		/// Reads elements 1, 3, 11, 13 and 14 of group nDEG; the other positions of the group are
		/// not read.
		/// </summary>
		internal FinBuildingSavingsInfo(FinSegment aDIBKU, int nDEG)
		{
			m_sContractOwnerName = aDIBKU.GetStringElement(nDEG, 1);
			m_sContractNumber = aDIBKU.GetStringElement(nDEG, 3);
			// The integer code is cast to the enum without a check, so a code with no named member
			// still becomes an enum value.
			m_nAcctType = (FinBuildingSavingsAcctType) aDIBKU.GetIntegerElement(nDEG, 11);
			// Element 13 is optional; without it the status stays Null.
			if (aDIBKU.ElementExists(nDEG, 13))
				m_nContractStatus = (FinBuildingSavingsContractStatus) aDIBKU.GetIntegerElement(nDEG, 13);
			m_aBalance = aDIBKU.GetBalance(nDEG, 14);
		}
	}

	public class FinBuildingSavingsInfos : FinOrder
	{
		FinBuildingSavingsInfo[] m_vInfos;

		public FinBuildingSavingsInfos()
		{
		}

		public FinBuildingSavingsInfos(FinSegment aDKBKU, FinAcct aOrderAcct)
			:base(aDKBKU, aOrderAcct)
		{

		}
		public FinBuildingSavingsInfo[] BuildingSavingsInfos => m_vInfos;
		
		protected override bool InsertScrollRef(string sScrollRef)
		{
			// The reference goes into element 1 of element group 4; returning true reports that it
			// was placed.
			this.OrderSegment.SetStringElement(4, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// Each element group from 2 to the last in every response segment describes one contract.
		/// </summary>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			var vInfos = new List<FinBuildingSavingsInfo>();
			foreach (FinSegment aHIKAZ in this.ResponseSegments)
			{
				// A segment whose MaxDEG is below 2 adds no contracts; with MaxDEG 4 it adds
				// three, from groups 2, 3 and 4.
				var nMaxDEG = aHIKAZ.MaxDEG;
				// DEGs starting with #2
				for (int nDEG = 2; nDEG <= nMaxDEG; nDEG++)
				{
					var aInfo = new FinBuildingSavingsInfo(aHIKAZ, nDEG);
					vInfos.Add(aInfo);
				}
			}
			// Each completion replaces the array, holding the contracts of all response segments
			// in their order.
			m_vInfos = vInfos.ToArray();
		}
	}
}
