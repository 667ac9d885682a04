using System;
using System.Xml;

using Galvira.Swift;


namespace Galvira.FinTS
{
	/// <summary>
	/// Represents standing order interruption information, i.e. the ZKUE tag element in the CAMT XML.
	/// </summary>

	public class FinStoInterruption : FinPersist
	{
		// Attributes

		private bool m_fAnnualInterruption;
		private SwiftDate m_tInterruptionFrom;
		private SwiftDate m_tInterruptionTo;
		private int m_nPaymtSkippedNo;
		private SwiftAmt m_tDifferingAmt;


		/// <summary>
		/// Constructor.
		/// </summary>

		public FinStoInterruption () : base ("Interruption")
		{
		}


		/// <summary>
		/// Indicates whether the interruption occurs annually. 
		/// Must be specified as true for HKCDE and HKDUE order segment versions 3
		/// and higher and must not be specified as false.
		/// </summary>

		public bool AnnualInterruption
		{
			get { return m_fAnnualInterruption; }
			set { m_fAnnualInterruption = value; }
		}


		/// <summary>
		/// Beginning of a time period in which the Standing Order (Credit Note) is to be interrupted.
		/// For an annual interruption for a standing order (credit note) not previously caught by the bank,
		/// the Y/M format is prescribed for the time from. Format is D for DE
		/// and DF for other countries.
		/// </summary>

		public SwiftDate InterruptionFrom
		{
			get { return m_tInterruptionFrom; }
			set { m_tInterruptionFrom = value; }
		}


		/// <summary>
		/// End of a time period in which the Standing Order (Credit Note) is to be interrupted.
		/// Format is D for DE and DF for other countries.
		/// </summary>

		public SwiftDate InterruptionTo
		{
			get { return m_tInterruptionTo; }
			set { m_tInterruptionTo = value; }
		}


		/// <summary>
		/// Number of execution intervals in which the Standing Order (Credit Note) is not executed.
		/// This data element can, in principle, have any value. However, it should not be specified
		/// unless interruption data have been input.
		/// </summary>
		/// <remarks>
		/// 	In the HKCDE and HKDUE order segments versions 3 and higher, this data element is still allowed,
		/// 	but must no longer be used, as values not equal to zero are no longer supported.
		/// </remarks>

		public int PaymtSkippedNo
		{
			get { return m_nPaymtSkippedNo; }
			set
			{
				if (value < 0 || value > 99)
					throw new ArgumentOutOfRangeException ();
				m_nPaymtSkippedNo = value;
			}
		}


		/// <summary>
		/// Differing amount per CreditTransfer payment per month.
		/// </summary>

		public SwiftAmt DifferingAmt
		{
			get { return m_tDifferingAmt; }
			set { m_tDifferingAmt = value; }
		}


		/// <summary>
		/// Validate this object.
		/// </summary>

		public bool Validate ()
		{
			// The check applies only when both ends are set; an open-ended range passes.
			if (!m_tInterruptionFrom.IsNull && !m_tInterruptionTo.IsNull && this.m_tInterruptionTo < m_tInterruptionFrom)
				return false;

			// An end date and a skip count are mutually exclusive ways to bound the interruption.
			if (!m_tInterruptionTo.IsNull && m_nPaymtSkippedNo != 0)
				return false;

			return true;
		}


		public override void WriteXml (XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
				throw new ArgumentNullException ();

			// This flag is always written, even when false, because ReadXml requires it as the
			// first element.
			aXmlWriter.WriteElementString ("AnnualInterruption", XmlConvert.ToString (m_fAnnualInterruption));
			if (!m_tInterruptionFrom.IsNull) { aXmlWriter.WriteElementString ("Interruption_From", m_tInterruptionFrom.ToString (SwiftDateFormat.SwiftDateYYYYMMDD)); }
			if (!m_tInterruptionTo.IsNull) { aXmlWriter.WriteElementString ("Interruption_To", m_tInterruptionTo.ToString (SwiftDateFormat.SwiftDateYYYYMMDD)); }
			// Only positive counts are written; 0 reads back as the default 0.
			if (m_nPaymtSkippedNo > 0) { aXmlWriter.WriteElementString ("PaymtSkipped_No", XmlConvert.ToString (m_nPaymtSkippedNo)); }

			if (!m_tDifferingAmt.IsNull)
			{
				aXmlWriter.WriteStartElement ("DifferingAmt");
				// The amount is written with '.' as the decimal separator and passed -1 for its
				// digit count.
				aXmlWriter.WriteElementString ("Value", SwiftAmt.Format (m_tDifferingAmt.Value, '.', -1));
				aXmlWriter.WriteElementString ("Currency", m_tDifferingAmt.Currency);
				aXmlWriter.WriteEndElement ();
			}
		}
	

		public override void ReadXml (XmlReader aXmlReader)
		{
			if (aXmlReader == null)
				throw new ArgumentNullException ();

			// AnnualInterruption must be the current element, or ReadElementContentAsString
			// throws. The optional elements that follow are read in write order.
			AnnualInterruption = XmlConvert.ToBoolean (aXmlReader.ReadElementContentAsString ("AnnualInterruption", ""));
			if (aXmlReader.IsStartElement ("Interruption_From")) { InterruptionFrom = SwiftDate.Parse (aXmlReader.ReadElementContentAsString (), SwiftDateFormat.SwiftDateYYYYMMDD); }
			if (aXmlReader.IsStartElement ("Interruption_To")) { InterruptionTo = SwiftDate.Parse (aXmlReader.ReadElementContentAsString (), SwiftDateFormat.SwiftDateYYYYMMDD); }
			if (aXmlReader.IsStartElement ("PaymtSkipped_No")) { PaymtSkippedNo = XmlConvert.ToInt32 (aXmlReader.ReadElementContentAsString ()); }

			if (aXmlReader.IsStartElement ("DifferingAmt"))
			{
				// This steps into DifferingAmt. Value must come before Currency, and
				// ReadEndElement then consumes the closing tag.
				aXmlReader.ReadStartElement ();
				string sAmt  = aXmlReader.ReadElementContentAsString ("Value", "");
				string sCurr = aXmlReader.ReadElementContentAsString ("Currency", "");
				// The backing field is set directly, bypassing the property setter.
				m_tDifferingAmt = new SwiftAmt (sAmt, sCurr);
				aXmlReader.ReadEndElement ();
			}
		}
	}
}
