/*
 * Holds the status of one registered portfolio order, read from a HIWSO response segment.
 * FromSegmentHIWSO fills the fields in segment order. The segment version decides whether the
 * order data and order timestamp group is present, which shifts the positions of the later groups.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// The information about a registered portfolio order.
	/// </summary>
	public class FinPortfOrderStatResp {
		// Member variables.
		private FinAcct m_aPortfAcct;
		/// <summary>
		/// Cast directly from the segment integer, so the value is not checked against the
		/// FinPortfOrderStatus members.
		/// </summary>
		private FinPortfOrderStatus m_nStatus;
		private bool m_fOrderSplit;
		private bool m_fOrderModifiable;
		private string m_sOrderID;
		private string m_sPortfOrderNo;
		private DateTime m_tRegistrationTimestamp;
		private DateTime m_tValidityTimestamp;
		/// <summary>
		/// Exposed as OrderData and filled only from segment versions above 3.
		/// </summary>
		private FinByteBuffer m_aMT502;
		private DateTime m_tOrderTimestamp;
		private FinByteBuffer m_aMT513;
		private FinByteBuffer m_aMT515;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FinPortfOrderStatResp() {
		}

		// Accessors.

		public FinAcct PortfAcct {
			get { return m_aPortfAcct; }
			set { m_aPortfAcct = value; }
		}

		public FinPortfOrderStatus Status {
			get { return m_nStatus; }
			set { m_nStatus = value; }
		}

		public bool OrderSplit {
			get { return m_fOrderSplit; }
			set { m_fOrderSplit = value; }
		}

		public bool OrderModifiable {
			get { return m_fOrderModifiable; }
			set { m_fOrderModifiable = value; }
		}

		public string OrderID {
			get { return m_sOrderID; }
			set {
				// Null is accepted. A string longer than 99 characters throws, and the old value
				// is kept.
				if (value != null && value.Length > 99)
					throw new ArgumentException();
				m_sOrderID = value;
			}
		}

		public string PortfOrderNo {
			get { return m_sPortfOrderNo; }
			set {
				if (value != null && value.Length > 99)
					throw new ArgumentException();
				m_sPortfOrderNo = value;
			}
		}

		public DateTime RegistrationTimestamp {
			get { return m_tRegistrationTimestamp; }
			set { m_tRegistrationTimestamp = value; }
		}

		public DateTime ValidityTimestamp {
			get { return m_tValidityTimestamp; }
			set { m_tValidityTimestamp = value; }
		}

		public FinByteBuffer OrderData {
			get { return m_aMT502; }
			set { m_aMT502 = value; }
		}

		public DateTime OrderTimestamp {
			get { return m_tOrderTimestamp; }
			set { m_tOrderTimestamp = value; }
		}

		public FinByteBuffer AdviceOfExecutionData {
			get { return m_aMT513; }
			set { m_aMT513 = value; }
		}

		public FinByteBuffer ConfirmationOfExecutionData {
			get { return m_aMT515; }
			set { m_aMT515 = value; }
		}

		// Parsing.

		internal static FinPortfOrderStatResp FromSegmentHIWSO(FinSegment aHIWSO) {
			// Structure: PortfAcct, Status, OrderSplit, OrderModifiable,
			//  OrderID, PortfOrderNo, RegistrationTimestamp, ValidityTimestamp,
			//  OrderData, OrderTimestamp, AdviceOfExecutionData,
			//  ConfirmationOfExecutionData.
			FinPortfOrderStatResp aStat = new FinPortfOrderStatResp();
			// Groups are read one after another, starting at group 2: account in 2, status in 3,
			// through to the validity timestamp in 9.
			int g = 2;
			int v = aHIWSO.Version;
			// The true argument asks for account data that includes a subaccount.
			aStat.m_aPortfAcct =
				aHIWSO.GetAccount(g++, true);
			aStat.m_nStatus = (FinPortfOrderStatus)aHIWSO.GetIntegerElement(g++, 1);
			aStat.m_fOrderSplit = aHIWSO.GetBoolElement(g++, 1);
			aStat.m_fOrderModifiable = aHIWSO.GetBoolElement(g++, 1);
			aStat.m_sOrderID = aHIWSO.GetStringElement(g++, 1);
			aStat.m_sPortfOrderNo = aHIWSO.GetStringElement(g++, 1);
			aStat.m_tRegistrationTimestamp = aHIWSO.GetTimestamp(g++, 1);
			aStat.m_tValidityTimestamp = aHIWSO.GetTimestamp(g++, 1);
			// For versions above 3, group 10 holds the order data as element 1 and the order
			// timestamp as element 2, and g moves on only once for both. With version 4, the
			// advice of execution is in group 11 and the confirmation of execution in group 12.
			// With version 3, they are in groups 10 and 11.
			if (v > 3) {
				aStat.m_aMT502 = aHIWSO.GetBinaryElement(g, 1);
				aStat.m_tOrderTimestamp = aHIWSO.GetTimestamp(g, 2);
				g++;
			}
			// These fields are set directly rather than through the property setters, so the
			// 99-character checks on OrderID and PortfOrderNo are not applied here.
			aStat.m_aMT513 = aHIWSO.GetBinaryElement(g++, 1);
			aStat.m_aMT515 = aHIWSO.GetBinaryElement(g++, 1);
			return aStat;
		}
	}
}
