/*
 * Builds the order that enables a TAN list. The constructor chooses candidate segment versions
 * from the contact's security function. The two flag properties interpret the bank's parameter
 * segment, whose first parameter means different things for the DITLFS and HITLFS types.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Factory-Objekt zur Erzeugung des Auftrages zur Freischaltung einer TAN-Liste.
	/// </summary>
	public class FinTanListEnableBuilder : FinOrderBuilder
	{
		#region Construction...
		public FinTanListEnableBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vSegmentInfos;
			int nSecurityFunction = aContact.SecurityFunction;
			// Security functions 900 to 997 get version 2 of the DKTLF candidate, and all others
			// get version 1. The HKTLF candidates are identical in both branches.
			if (nSecurityFunction >= 900 && nSecurityFunction <= 997)
			{
				vSegmentInfos = new FinOrderSegmentInfo[] {
					new FinOrderSegmentInfo("HKTLF", "HITLFS", 2, 300),
					new FinOrderSegmentInfo("HKTLF", "HITLFS", 1, 300),
					new FinOrderSegmentInfo("DKTLF", "DITLFS", 2, 220)
				};
			}
			else
			{
				vSegmentInfos = new FinOrderSegmentInfo[] {
					new FinOrderSegmentInfo("HKTLF", "HITLFS", 2, 300),
					new FinOrderSegmentInfo("HKTLF", "HITLFS", 1, 300),
					new FinOrderSegmentInfo("DKTLF", "DITLFS", 1, 220)
				};
			}
			Init(vSegmentInfos);
		}
		#endregion
		
		public bool TanListNoReqd
		{
			get
			{
				// Without a bank parameter segment neither flag can be answered, so reading it
				// throws.
				if (BankParamSegment == null)
				{
					throw new InvalidOperationException();
				}
				// DITLFS carries this flag directly as a boolean. HITLFS carries a variant code
				// instead.
				if (BankParamSegment.Type == "DITLFS")
				{
					return GetBoolParameter(1);
				}
				// The variant code is shared with TanListTanReqd: 1 requires only a TAN, 2 only a
				// list number, and 3 both. Any other value requires neither.
				int nLockVariant = GetIntegerParameter(1);
				return nLockVariant == 2 || nLockVariant == 3;
			}
		}

		public bool TanListTanReqd
		{
			get
			{
				if (BankParamSegment == null)
				{
					throw new InvalidOperationException();
				}
				// For DITLFS a TAN is always required, whatever its parameters say.
				if (BankParamSegment.Type == "DITLFS")
				{
					return true;
				}
				int nLockVariant = GetIntegerParameter(1);
				return nLockVariant == 1 || nLockVariant == 3;
			}
		}

		/// <summary>
		/// Erzeugt den Auftrag zur Freischaltung einer TAN-Liste.
		/// </summary>
		/// <param name="sTanListNo">die Nummer der freizuschaltenden TAN-Liste, oder null</param>
		/// <param name="sTanListTan">eine TAN der TAN-Liste, oder null</param>
		public FinOrder Build(string sTanListNo, string sTanListTan)
		{
			FinSegment aSegment = BuildOrderSegment();
			// Null arguments leave their elements empty. Note that the TAN goes into element 2 and
			// the list number into element 3, the reverse of the parameter order.
			if (sTanListTan != null)
			{
				aSegment.SetStringElement(2, 1, sTanListTan);
			}
			if (sTanListNo != null)
			{
				aSegment.SetStringElement(3, 1, sTanListNo);
			}
			FinOrder aOrder = new FinOrder(aSegment, null);
			aOrder.OrderVisualizationClass = 64;
			return aOrder;
		}
	}
}
