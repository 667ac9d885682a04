/*
 * Builds the order that synchronizes a hardware TAN generator by chip card. The constructor
 * registers a single HKTSY segment version with the base builder, and Build fills a new order
 * segment with the counter value, the TAN and the optional card data.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Factory-Objekt zur Erzeugung von Auftragsobjekten, mit denen Hardware-Tan-Generatoren mittels Chipkarte synchronisert werden.
	/// </summary>
	public class FinTanGeneratorSyncBuilder : FinOrderBuilder
	{
		#region Construction...
		public FinTanGeneratorSyncBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vSegmentInfos = { new FinOrderSegmentInfo("HKTSY", "HITSYS", 1, 300) };
			Init(vSegmentInfos);
		}
		#endregion
		
		#region Public members...
		public bool CardNumberReqd
		{
			get { return GetBoolParameter(1); }
		}

		public bool CardSequenceNumberReqd
		{
			get { return GetBoolParameter(2); }
		}

		/// <summary>
		/// Only the TAN is required and must be non-empty. A null card number or sequence number
		/// leaves that element empty. Callers can check CardNumberReqd and CardSequenceNumberReqd,
		/// which come from the bank parameters, before passing null.
		/// </summary>
		public FinOrder Build(int nATC, string sTAN, string sCardNumber, string sCardSequenceNumber)
		{
			if (sTAN == null)
			{
				throw new ArgumentNullException();
			}
			if (sTAN == "")
			{
				throw new ArgumentException();
			}
			FinSegment aSegment = BuildOrderSegment();
			aSegment.SetIntegerElement(2, 1, nATC);
			aSegment.SetStringElement(3, 1, sTAN);
			if (sCardNumber != null)
			{
				aSegment.SetStringElement(4, 1, sCardNumber);
			}
			if (sCardSequenceNumber != null)
			{
				aSegment.SetStringElement(5, 1, sCardSequenceNumber);
			}
			return new FinOrder(aSegment, null);
		}
		#endregion
	}
}
