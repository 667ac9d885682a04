using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// Data class for the SEPA Granular Payment Instruction (Remittance Information) data element.
	/// </summary>
	/// <remarks><para>
	/// Depending on the external payment types and text key of this remittance, this
	/// data element can represent a SEPA credit transfer order (external payment type
	/// SEPA credit transfer and text key 51), a bank foreign domestic
	/// debit note order (SEPA direct debit and text key 04) or a customer foreign
	/// domestic debit note order (SEPA direct debit and text key 05).
	/// </para></remarks>
	public class FinRemitt : FinPersist
	{
		// Member variables.
		private FinAcct m_aOrderingCustAcct;
		private FinAcct m_aPayeePayerAcct;
		private string m_sPayeePayerName1;
		private string m_sPayeePayerName2;
		private Swift.SwiftAmt m_tAmount;
		private string m_sTextKey;
		private string m_sTextKeyExt;
		private string[] m_vsPaymtPurpose;
		private Swift.SwiftDate m_tScheduledDate;
		private string m_sOrderID;
		private string m_sDtausReferenceNumber;
		private string m_sDtausCustNumber;

		/// <summary>
		/// Maximum characters per payment purpose line and payee/payer name.
		/// </summary>
		public const int MaxLineLength = 27;

		/// <summary>
		/// Maximum payment purpose lines.
		/// </summary>
		public const int MaxPaymtPurposeLines = 14;

		// Construction.

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aOrderingCustAcct">The ordering customer account, or
		/// null if there is only one applicable one.</param>
		/// <param name="aPayeePayerAcct">The payee or payer account in the
		/// remote bank.</param>
		/// <param name="sPayeePayerName">The name of the payee or payer in the
		/// remote bank.</param>
		/// <param name="aAmount">The order sum.</param>
		/// <param name="sTextKey">The text key.</param>
		/// <exception cref="ArgumentException">The text key is invalid.</exception>
		public FinRemitt(FinAcct aOrderingCustAcct, FinAcct aPayeePayerAcct,
			string sPayeePayerName, Swift.SwiftAmt aAmount, string sTextKey) : base("Remitt")
		{
			OrderingCustAcct = aOrderingCustAcct;
			PayeePayerAcct = aPayeePayerAcct;
			PayeePayerName = sPayeePayerName;
			Amount = aAmount;
			TextKey = sTextKey;
		}

		/// <summary>
		/// Initialization constructor.
		/// </summary>
		public FinRemitt() : base("Remitt")
		{
		}

		// Accessors.

		/// <summary>
		/// The ordering customer account, or
		/// null if it is the customer who initiates it.
		/// </summary>
		public FinAcct OrderingCustAcct {
			get { return m_aOrderingCustAcct; }
			set { m_aOrderingCustAcct = value; }
		}

		/// <summary>
		/// The payee or payer account in the remote bank.
		/// </summary>
		public FinAcct PayeePayerAcct {
			get { return m_aPayeePayerAcct; }
			set { m_aPayeePayerAcct = value; }
		}

		/// <summary>
		/// The name of the payee or payer in the remote bank (will be split
		/// into two elements).
		/// </summary>
		public string PayeePayerName {
			get {
				// Backwards compatibility. Join 27+27.
				string sName;
				if (m_sPayeePayerName1 != null &&
					m_sPayeePayerName1.Length == MaxLineLength)
				{
					sName = m_sPayeePayerName1 + m_sPayeePayerName2;
				} else {
					sName = m_sPayeePayerName1 + " " + m_sPayeePayerName2;
				}
				return sName.Trim();
			}
			set {
				if (value != null) {
					string sTrimmedName = value.Trim();
					// Names longer than 27 characters after trimming are split at character 27.
					// Anything beyond 54 characters stays in the second part, which is not
					// truncated here.
					if (sTrimmedName.Length <= MaxLineLength) {
						m_sPayeePayerName1 = sTrimmedName;
						m_sPayeePayerName2 = null;
					} else {
						m_sPayeePayerName1 = sTrimmedName.Substring(0, MaxLineLength).Trim();
						m_sPayeePayerName2 = sTrimmedName.Substring(MaxLineLength).Trim();
					}
				} else {
					m_sPayeePayerName1 = null;
					m_sPayeePayerName2 = null;
				}
			}
		}

		/// <summary>
		/// The name (27 chars) of the payee or payer in the remote bank.
		/// </summary>
		public string PayeePayerName1 {
			get { return m_sPayeePayerName1; }
			set { m_sPayeePayerName1 = FinUtil.Trim(value); }
		}

		/// <summary>
		/// The additional name (27 chars) of the payee or payer in the remote bank.
		/// </summary>
		public string PayeePayerName2 {
			get { return m_sPayeePayerName2; }
			set { m_sPayeePayerName2 = FinUtil.Trim(value); }
		}

		/// <summary>
		/// The order sum.
		/// </summary>
		public Swift.SwiftAmt Amount {
			get { return m_tAmount; }
			set { m_tAmount = value; }
		}

		/// <summary>
		/// The text key to use.
		/// </summary>
		/// <remarks>
		/// <para>
		/// For securitized external payment types, the only allowed text
		/// key values are:
		/// </para>
		/// <list type="table">
		/// <listheader>
		/// <term>Value</term><description>Description</description>
		/// </listheader>
		/// <item><term>01, 51</term>
		/// <description>Transfer / Credit Transfer</description></item>
		/// <item><term>04</term>
		/// <description>Foreign Debit Note (BankCollection)</description></item>
		/// <item><term>05</term>
		/// <description>Foreign Debit Note (CustomerCollection)</description></item>
		/// </list>
		/// </remarks>
		public string TextKey {
			get { return m_sTextKey; }
			set {
				if (value != null) {
					// Null clears the text key; otherwise exactly two digits are required.
					if (value.Length != 2 || !FinUtil.IsDigits(value)) {
						throw new ArgumentException();
					 }
				}
				m_sTextKey = value;
			}
		}

		/// <summary>
		/// The extended text key to use.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The only values that can be used by customers for transfers and
		/// bank-to-bank debit notes (SEPA external payment types 01, 51
		/// 04 and 3, 52, 55) are:
		/// </para>
		/// <list type="table">
		/// <listheader>
		/// <term>Value</term><description>Description</description>
		/// </listheader>
		/// <item><term>051</term>
		/// <description>SEPA Credit Transfer</description></item>
		/// <item><term>098</term>
		/// <description>S.W.I.F.T.</description></item>
		/// <item><term>808</term>
		/// <description>SEPA Direct Debit based on the SEPA Core Direct Debit Scheme</description></item>
		/// </list>
		/// </remarks>
		public string TextKeyExt {
			get { return m_sTextKeyExt; }
			set {
				if (value != null) {
					// Null clears the extended key; otherwise exactly three digits are required.
					if (value.Length != 3 || !FinUtil.IsDigits(value)) {
						throw new ArgumentException();
					 }
				}
				m_sTextKeyExt = value;
			}
		}

		/// <summary>
		/// Tells whether the text key indicates a debit order.
		/// </summary>
		public bool IsDebit {
			// The comparison is ordinal on the two-digit string, so "04" and "05" count as debits
			// and "51" does not.
			get { return m_sTextKey != null && m_sTextKey.CompareTo("50") < 0; }
		}

		/// <summary>
		/// The payment purpose lines (max. 27 chars each).
		/// </summary>
		/// <remarks><para>
		/// The <c>null</c> array object means "no data" and is different from a zero length array.
		/// </para></remarks>
		public string[] PaymtPurpose {
			get { return m_vsPaymtPurpose; }
			set { m_vsPaymtPurpose = value; }
		}

		/// <summary>
		/// The date when the collection is scheduled to be processed.
		/// </summary>
		public Swift.SwiftDate ScheduledDate {
			get { return m_tScheduledDate; }
			set { m_tScheduledDate = value; }
		}

		/// <summary>
		/// The client&apos;s unique order reference ID (35 chars).
		/// </summary>
		/// <remarks>
		/// Only valid for HKDSE/HKDME segments.
		/// </remarks>
		public string OrderID {
			get { return m_sOrderID; }
			set { m_sOrderID = FinUtil.Trim(value); }
		}

		/// <summary>
		/// The DTAUS Reference number (16 chars).
		/// </summary>
		public string DtausReferenceNumber {
			get { return m_sDtausReferenceNumber; }
			set { m_sDtausReferenceNumber = FinUtil.Trim(value); }
		}

		/// <summary>
		/// The DTAUS Customer number (max. 11 chars).
		/// </summary>
		public string DtausCustNumber {
			get { return m_sDtausCustNumber; }
			set { m_sDtausCustNumber = FinUtil.Trim(value); }
		}

		// Serialization.

		/// <summary>
		/// Initialize from a FinTS data element.
		/// </summary>
		/// <param name="aSegment">The segment.</param>
		/// <param name="fWithSubAcct">Tells whether a subaccount is expected in account data elements.</param>
		/// <exception cref="ArgumentNullException">A required parameter is null.</exception>
		public void FromSegment(FinSegment aSegment, bool fWithSubAcct)
		{
			if (aSegment == null)
			{
				throw new ArgumentNullException();
			}
			OrderingCustAcct = aSegment.GetAccount(2, fWithSubAcct);
			PayeePayerAcct = aSegment.GetAccount(3, fWithSubAcct);
			PayeePayerName1 = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(4, 1)));
			PayeePayerName2 = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(5, 1)));
			Amount = aSegment.GetAmount(6, 1);
			TextKey = aSegment.GetStringElement(7, 1);
			TextKeyExt = aSegment.GetStringElement(8, 1);
			// The payment purpose is left untouched when element 9 has no data elements, which
			// keeps null distinct from an empty array.
			int nMaxGD = aSegment.MaxGD(9);
			if (nMaxGD > 0) {
				string[] vsPaymtPurpose = new string[nMaxGD];
				for (int g = 0; g < nMaxGD; ++g) {
					vsPaymtPurpose[g] = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(9, 1 + g)));
				}
				PaymtPurpose = vsPaymtPurpose;
			}
			ScheduledDate = aSegment.GetDateElement(10, 1);
			OrderID = aSegment.GetStringElement(11, 1);
		}

		// Overrides.

		public override void WriteXml(XmlWriter aXmlWriter) {
			if (aXmlWriter == null) {
				throw new ArgumentNullException();
			}
			// The debit flag decides the Payer or Payee element names, and ReadXml accepts either.
			bool fIsDebit = IsDebit;
			if (m_aOrderingCustAcct != null) {
				aXmlWriter.WriteStartElement("OrderingCustAcct");
				m_aOrderingCustAcct.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
			if (m_aPayeePayerAcct != null) {
				aXmlWriter.WriteStartElement(fIsDebit ? "PayerAcct" : "PayeeAcct");
				m_aPayeePayerAcct.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
			if (m_sPayeePayerName1 != null) {
				aXmlWriter.WriteElementString(fIsDebit ? "PayerName_1" : "PayeeName_1",
					m_sPayeePayerName1);
			}
			if (m_sPayeePayerName2 != null) {
				aXmlWriter.WriteElementString(fIsDebit ? "PayerName_2" : "PayeeName_2",
					m_sPayeePayerName2);
			}
			if (!m_tAmount.IsNull) {
				aXmlWriter.WriteStartElement("Amount");
				aXmlWriter.WriteElementString("Value",
					Swift.SwiftAmt.Format(m_tAmount.Value, '.', -1));
				aXmlWriter.WriteElementString("Currency",
					m_tAmount.Currency);
				aXmlWriter.WriteEndElement();
			}
			if (m_sTextKey != null) {
				aXmlWriter.WriteElementString("TextKey", m_sTextKey);
			}
			if (m_sTextKeyExt != null) {
				aXmlWriter.WriteElementString("TextKeyExt", m_sTextKeyExt);
			}
			if (m_vsPaymtPurpose != null) {
				// Preserve NO DATA state across persistence.
				aXmlWriter.WriteStartElement("PaymtPurpose");
				for (int g = 0; g < m_vsPaymtPurpose.Length; ++g) {
					// Null lines are skipped, so their positions are not preserved when the record
					// is read back.
					if (m_vsPaymtPurpose[g] != null) {
						aXmlWriter.WriteElementString("PaymtPurposeLine", m_vsPaymtPurpose[g]);
					}
				}
				aXmlWriter.WriteEndElement();
			}
			if (!m_tScheduledDate.IsNull) {
				aXmlWriter.WriteElementString("ScheduledDate",
					m_tScheduledDate.ToString(Swift.SwiftDateFormat.StandardDate));
			}
			if (m_sOrderID != null) {
				aXmlWriter.WriteElementString("OrderID", m_sOrderID);
			}
		}
		/// <summary>
		/// The elements are read in the same fixed order WriteXml writes them; each one is
		/// optional, but an element out of order is not consumed.
		/// </summary>
		public override void ReadXml(XmlReader aXmlReader) {
			if (aXmlReader == null) {
				throw new ArgumentNullException();
			}

			if (aXmlReader.IsStartElement("OrderingCustAcct")) {
				aXmlReader.ReadStartElement();
				m_aOrderingCustAcct = new FinAcct();
				m_aOrderingCustAcct.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
			if (aXmlReader.IsStartElement("PayeeAcct") || aXmlReader.IsStartElement("PayerAcct")) {
				aXmlReader.ReadStartElement();
				m_aPayeePayerAcct = new FinAcct();
				m_aPayeePayerAcct.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
			// Older files used a single name element; it goes through the splitting setter, and
			// any _1 or _2 element that follows overwrites the result.
			if (aXmlReader.IsStartElement("PayeeName") || aXmlReader.IsStartElement("PayerName")) {
				// Backwards compatibility.
				PayeePayerName = aXmlReader.ReadElementContentAsString();
			}
			if (aXmlReader.IsStartElement("PayeeName_1") || aXmlReader.IsStartElement("PayerName_1")) {
				PayeePayerName1 = aXmlReader.ReadElementContentAsString();
			}
			if (aXmlReader.IsStartElement("PayeeName_2") || aXmlReader.IsStartElement("PayerName_2")) {
				PayeePayerName2 = aXmlReader.ReadElementContentAsString();
			}
			if (aXmlReader.IsStartElement("Amount")) {
				aXmlReader.ReadStartElement();
				string sValue = aXmlReader.ReadElementContentAsString("Value", "");
				string sCurrency = aXmlReader.ReadElementContentAsString("Currency", "");
				m_tAmount = new Swift.SwiftAmt(sValue, sCurrency);
				aXmlReader.ReadEndElement();
			}
			if (aXmlReader.IsStartElement("TextKey")) {
				TextKey = aXmlReader.ReadElementContentAsString();
			}
			if (aXmlReader.IsStartElement("TextKeyExt")) {
				TextKeyExt = aXmlReader.ReadElementContentAsString();
			}
			if (aXmlReader.IsStartElement("PaymtPurpose")) {
				// Preserve NO DATA state across persistence.
				List<string> vsLines = new List<string>();
				// The empty check must happen before ReadStartElement, since an empty element has
				// no end tag to read; it then yields a zero-length array, not null.
				bool fIsEmptyElement = aXmlReader.IsEmptyElement;
				aXmlReader.ReadStartElement();
				if (!fIsEmptyElement) {
					while (aXmlReader.IsStartElement("PaymtPurposeLine")) {
						vsLines.Add(aXmlReader.ReadElementContentAsString());
					}
					aXmlReader.ReadEndElement();
				}
				PaymtPurpose = vsLines.ToArray();
			}
			if (aXmlReader.IsStartElement("ScheduledDate")) {
				ScheduledDate = Swift.SwiftDate.Parse(
					aXmlReader.ReadElementContentAsString(),
					Swift.SwiftDateFormat.StandardDate);
			}
			if (aXmlReader.IsStartElement("OrderID")) {
				OrderID = aXmlReader.ReadElementContentAsString();
			}
		}
	}
}
