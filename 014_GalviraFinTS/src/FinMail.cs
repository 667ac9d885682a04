using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>Mailbox container which holds information about a received digital document.</summary>
	public class FinMail
	{
		// Proprietary data
		private string m_sDocumentID;
		/// <summary>
		/// All fields are filled only by the ParseSegment methods below; the public surface is
		/// read-only.
		/// </summary>
		private string m_sMailType;
		private string m_sSubject;
		private DateTime m_tProvisionDate;
		private bool m_fMessageRetrieved;
		private DateTime m_tRetrievalDate;
		private FinAcctStmtAckStatus m_nAckStatus;
		private DateTime m_tAckUntilDate;
		private DateTime m_tAckDoneDate;
		private FinAcct m_aReferenceAcct;
		private DateTime m_tStoredUntil;

		private string m_sMailBoxID;
		private FinMailArchiveStatus m_nArchiveStatus;

		// Data from response
		private List<FinDocFormatInfo> m_vFormatInfos;
		private FinDocFormatType m_nFormatType;
		private FinByteBuffer m_aDocumentData;
		private string m_sFileName;
		private DateTime m_tReferenceTimestamp;
		private FinByteBuffer m_aAcknowledgementCode;


		/// <summary>Returns an empty instance of the <see cref="FinMail" /> class.</summary>
		public FinMail()
		{
		}


		/// <summary>Document ID. Digital identifier of a mail. This ID has to be unique within the context of a dialog (e.g.
		/// bank's internal id)</summary>
		public string DocumentID {
			get {
				return m_sDocumentID;
			}
		}

		/// <summary>Document type for internal user data. Indicates the type of the information being received, such as bank account statement, credit card statement, securities statement, list of product offers, information on credit-agreement.<br />
		/// User-data document type (type of document, proprietary). Optional: The institute may code content and address to individual clients.</summary>
		public string MailType {
			get {
				return m_sMailType;
			}
		}

		/// <summary>Topic.</summary>
		public string Subject {
			get {
				return m_sSubject;
			}
		}

		/// <summary>The date a document/mail is provided by the Financial Institute to the customer.</summary>
		public DateTime ProvisionDate {
			get {
				return m_tProvisionDate;
			}
		}

		/// <summary>This data element informs the client that the message (e.g. account statements, information on credit-agreement, information on direct banking outages) has been retrieved.</summary>
		public bool MessageRetrieved {
			get {
				return m_fMessageRetrieved;
			}
		}

		/// <summary>Last retrieved date.</summary>
		public DateTime RetrievalDate {
			get {
				return m_tRetrievalDate;
			}
		}

		/// <summary>Acknowledgement status (enumeration).</summary>
		public FinAcctStmtAckStatus AcknowledgementStatus {
			get {
				return m_nAckStatus;
			}
		}

		/// <summary>Date: Reachable until this date and time (message has to be confirmed).</summary>
		public DateTime AcknowledgementUntilDate {
			get {
				return m_tAckUntilDate;
			}
		}

		/// <summary>Date: The date the message was confirmed (acknowledgement done).</summary>
		public DateTime AcknowledgementDoneDate {
			get {
				return m_tAckDoneDate;
			}
		}

		/// <summary>Acknowledgement code (has to be transmitted into an order, application security).</summary>
		public FinByteBuffer AcknowledgementCode {
			get {
				return m_aAcknowledgementCode;
			}
		}

		/// <summary>Account related to the document (optional, with default = Account supplied in the segment or order header).</summary>
		public FinAcct ReferenceAccount {
			get {
				return m_aReferenceAcct;
			}
		}

		/// <summary>After this point in time the message will be/has been deleted.</summary>
		public DateTime StoredUntil {
			get {
				return m_tStoredUntil;
			}
		}

		/// <summary>In case the parameters indicate the support of more than one mailbox, this element shall identify the mailbox where the message is stored.</summary>
		public string MailBoxID {
			get {
				return m_sMailBoxID;
			}
		}

		/// <summary>This element contains the current archive status of the message.</summary>
		public FinMailArchiveStatus ArchiveStatus {
			get {
				return m_nArchiveStatus;
			}
		}

		/// <summary>Format of document (e.g. MT940, MT942, PDF, XML..) (see appendix (Anlage) "Formatkatalog" in FinTS).</summary>
		public FinDocFormatInfo[] FormatInfos {
			get {
				return m_vFormatInfos != null ? m_vFormatInfos.ToArray() : null;
			}
		}


		/// <summary>Format of document (e.g. MT940, MT942, PDF, XML..) of <see cref="DocumentData" />. If this property is not available, then try to find it by name in <see cref="FormatInfos" />.</summary>
		public FinDocFormatType FormatType {
			get {
				return m_nFormatType;
			}
		}

		/// <summary>Document data. This data element shall contain the downloaded raw data and uses the MIME-Type "application/octet-stream". Technically this information is a byte string. Hint: In the case of signed documents, the signature is usually part of the document.</summary>
		public FinByteBuffer DocumentData {
			get {
				return m_aDocumentData;
			}
		}

		/// <summary>File name (for download versions, for provided files).</summary>
		public string FileName {
			get {
				return m_sFileName;
			}
		}

		/// <summary>Value of the reference time stamp including date, time, time zone and micro seconds fractions of the Financial Institute (e.g. 2017-03-26T14:45:16.123456789+01:00). If the financial institution allows differing time zones per account then this is the time zone of the reference account).</summary>
		public DateTime ReferenceTimeStamp {
			get {
				return m_tReferenceTimestamp;
			}
		}


		internal void ParseSegmentHIPOF(FinSegment aHIPOF)
		{
			// A fresh list on each parse, so formats from an earlier parse are not mixed in.
			m_vFormatInfos = new List<FinDocFormatInfo>();

			// Element 1 is the segment header; data elements start at 2 and are read strictly in
			// order, so reading one too many or too few shifts every field after it.
			int nElementNo = 2;

			m_sDocumentID = aHIPOF.GetStringElement(nElementNo++, 1);
			m_sMailType = aHIPOF.GetStringElement(nElementNo++, 1);
			m_sSubject = aHIPOF.GetStringElement(nElementNo++, 1);
			m_tProvisionDate = aHIPOF.GetDateElement(nElementNo++, 1).ToDateTime();
			m_fMessageRetrieved = aHIPOF.GetBoolElement(nElementNo++, 1);
			m_tRetrievalDate = aHIPOF.GetDateElement(nElementNo++, 1).ToDateTime();
			m_nAckStatus = (FinAcctStmtAckStatus)aHIPOF.GetIntegerElement(nElementNo++, 1);
			m_tAckUntilDate = aHIPOF.GetDateElement(nElementNo++, 1).ToDateTime();
			m_tAckDoneDate = aHIPOF.GetDateElement(nElementNo++, 1).ToDateTime();
			m_aReferenceAcct = aHIPOF.GetIntlAccount(nElementNo++, 1);
			m_tStoredUntil = aHIPOF.GetDateElement(nElementNo++, 1).ToDateTime();
			// Mailbox ID and archive status exist only from segment version 2 onwards; for version
			// 1 they stay at their defaults, and the format list starts two elements earlier.
			if(aHIPOF.Version >= 2) {
				m_sMailBoxID = aHIPOF.GetStringElement(nElementNo++, 1);
				m_nArchiveStatus = (FinMailArchiveStatus)aHIPOF.GetIntegerElement(nElementNo++, 1);
			}

			// The format infos take up all remaining elements until the first one that is missing.
			while(aHIPOF.ElementExists(nElementNo, 1)) {
				FinDocFormatInfo nFormatInfo = FinDocFormatInfo.FromSegment(aHIPOF, nElementNo++);
				m_vFormatInfos.Add(nFormatInfo);
			} 
		}

		internal void ParseSegmentHIKAA(FinSegment aHIKAA)
		{
			int nElementNo = 2;

			m_sDocumentID = aHIKAA.GetStringElement(nElementNo++, 1);
			m_nFormatType = (FinDocFormatType)aHIKAA.GetIntegerElement(nElementNo++, 1);

			// Document data is followed in version 2 and later by two elements this parser does
			// not read; they still have to be counted so the file name is read from the right
			// position.
			m_aDocumentData = aHIKAA.GetBinaryElement(nElementNo++, 1);
			if(aHIKAA.Version >= 2) {
				nElementNo++;	// Skipped element
				nElementNo++;	// Skipped element
			}

			m_sFileName = aHIKAA.GetStringElement(nElementNo++, 1);
			m_tReferenceTimestamp = aHIKAA.GetTimestamp(nElementNo++, 1);
			m_aReferenceAcct = aHIKAA.GetIntlAccount(nElementNo++, 1);
			m_aAcknowledgementCode = aHIKAA.GetBinaryElement(nElementNo++, 1);
		} 
	}
}
