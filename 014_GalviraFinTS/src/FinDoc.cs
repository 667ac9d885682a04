using System;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Information about a document (e.g., a financial report).
    /// </summary>
    public class FinDoc
    {
        private string m_sDocumentID;
        private string m_sSubject;
        private string m_sDocumentType;
        private FinDocFormatInfo m_aFormatInfo;
        private DateTime m_tReferenceTimestamp;
        private SwiftDate m_tProvisionDate;
        private int m_nDocumentSize;
        private string m_sAdditionalInformation;
        private FinByteBuffer m_aDocumentData;

        /// <summary>
        /// Document type constant: Financial data.
        /// </summary>
        public const string DOCTYPE_FINANCEDATAFORMAT = "Finanzdatenformat";
        /// <summary>
        /// Document type constant: Account statement.
        /// </summary>
        public const string DOCTYPE_ACCOUNTSTATEMENT = "Kontoauszug";
        /// <summary>
        /// Document type constant: Portfolio report.
        /// </summary>
        public const string DOCTYPE_ASSETREPORT = "Vermögensbericht";
        /// <summary>
        /// Document type constant: Securities settlement report.
        /// </summary>
        public const string DOCTYPE_SECURITIESSETTLEMENTREPORT = "Wertpapierabrechnung";
        /// <summary>
        /// Document type constant: General information from institution.
        /// </summary>
        public const string DOCTYPE_GENERALINFORMATION = "Allgemeine Informationen";


        /// <summary>
        /// Used only by the segment parsers, which fill the fields directly from the reply.
        /// </summary>
        private FinDoc()
        {
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sDocumentID">Document ID.</param>
        /// <param name="aFormatInfo">Document format.</param>
        /// <param name="tReferenceTimestamp">Timestamp to which the document applies, UTC.</param>
        public FinDoc(string sDocumentID, FinDocFormatInfo aFormatInfo, DateTime tReferenceTimestamp)
        {
            m_sDocumentID = sDocumentID;
            m_aFormatInfo = aFormatInfo;
            m_tReferenceTimestamp = tReferenceTimestamp;
        }


        /// <summary>
        /// Returns the document ID assigned by the bank.
        /// </summary>
        public string DocumentID
        {
            get { return m_sDocumentID; }
        }


        /// <summary>
        /// Returns the document subject.
        /// </summary>
        public string Subject
        {
            get { return m_sSubject; }
        }


        /// <summary>
        /// Returns the document type, possibly with a subtype:
        /// 
        /// Kontoauszug
        /// Kontoauszug:Kreditkartenabrechnung
        /// Kontoauszug:Sparkassenkontoauszug
        /// Kontoauszug:Kontokorrentkonto
        /// Kontoauszug:Sparkassenbuch
        /// 
        /// Wertpapierabrechnung
        /// Wertpapierabrechnung:Kaufabrechnung
        /// Wertpapierabrechnung:Ausgabeabrechnung
        /// Wertpapierabrechnung:Einlösungsverrechnung
        /// Wertpapierabrechnung:Umtauschverrechnung
        /// Wertpapierabrechnung:Zinsgutschrift
        /// Wertpapierabrechnung:Dividendengutschrift
        /// 
        /// Vermögensbericht
        /// Vermögensbericht:Investmentdepotbericht
        /// Vermögensbericht:Rentenpapiertitelbestand
        /// Vermögensbericht:Namensaktientitelbestand
        /// 
        /// Allgemeine Informationen
        /// </summary>
        public string DocumentType
        {
            get { return m_sDocumentType; }
        }


        /// <summary>
        /// Returns the document format of the document.
        /// </summary>
        public FinDocFormatInfo FormatInfo
        {
            get { return m_aFormatInfo; }
        }


        /// <summary>
        /// Returns a timestamp indicating the date or timestamp to which the document applies (UTC).
        /// For example, for an account statement this is the timestamp of the related account booking.
        /// </summary>
        public DateTime ReferenceTimeStamp
        {
            get { return m_tReferenceTimestamp; }
        }


        /// <summary>
        /// Returns the date on which the document is expected to become/became available (can be in the future).
        /// This field will have the null value if not applicable.
        /// </summary>
        public SwiftDate ProvisionDate
        {
            get { return m_tProvisionDate; }
        }


        /// <summary>
        /// Returns the document size in bytes.
        /// </summary>
        public int DocumentSize
        {
            get { return m_nDocumentSize; }
        }


        /// <summary>
        /// Returns additional discretionary information from institution.
        /// </summary>
        public string AdditionalInformation
        {
            get { return m_sAdditionalInformation; }
        }

        
        /// <summary>
        /// Returns the inline document data, null if the document is returned separately.
        /// </summary>
        public FinByteBuffer DocumentData
        {
            get { return m_aDocumentData; }
        }


        internal static FinDoc FromSegmentHIFDL(FinSegment aHIFDL)
        {
            FinDoc aDoc = new FinDoc();

            switch (aHIFDL.Version)
            {
                // Version 2 carries no ID, subject, type, provision date, size or extra text;
                // those fields stay at their defaults.
                case 2:
                    aDoc.m_aFormatInfo = FinDocFormatInfo.FromSegment(aHIFDL, 2);
                    aDoc.m_tReferenceTimestamp = aHIFDL.GetTimestamp(3, 1);
                    break;

                case 3:
                    aDoc.m_sDocumentID = aHIFDL.GetStringElement(2, 1);
                    aDoc.m_sSubject = aHIFDL.GetStringElement(3, 1);
                    aDoc.m_sDocumentType = aHIFDL.GetStringElement(4, 1);
                    aDoc.m_aFormatInfo = FinDocFormatInfo.FromSegment(aHIFDL, 5);
                    aDoc.m_tReferenceTimestamp = aHIFDL.GetTimestamp(6, 1);
                    aDoc.m_tProvisionDate = aHIFDL.GetDateElement(7, 1);
                    aDoc.m_nDocumentSize = aHIFDL.GetIntegerElement(8, 1);
                    aDoc.m_sAdditionalInformation = aHIFDL.GetStringElement(9, 1);
                    break;

                default:
                    // Unknown versions throw rather than returning a half-filled document.
                    throw new InvalidOperationException();
            }
            return aDoc;
        }


        internal static FinDoc[] FromSegmentXIDOB(FinSegment aXIDOB)
        {
            List<FinDoc> aDocs = new List<FinDoc>();
            // Each document is its own group, starting at group 2; an empty ID ends the list and
            // the bound only stops a runaway loop.
            for (int con = 2; con < 1000000; con++)
            {
                string id = aXIDOB.GetStringElement(con, 1);
                if (string.IsNullOrEmpty(id))
                    break;
                string format = aXIDOB.GetStringElement(con, 3);
                // Only entries whose format looks like "MT" plus three digits are kept; others are
                // skipped but the scan goes on.
                if (FinDocFormatInfo.IsSwiftFormatType(format))
                {
                    FinDoc aDoc = new FinDoc();
                    aDoc.m_sDocumentID = id;
                    aDoc.m_sSubject = aXIDOB.GetStringElement(con, 2);
                    aDoc.m_sDocumentType = FinDoc.DOCTYPE_FINANCEDATAFORMAT;
                    aDoc.m_aFormatInfo = new FinDocFormatInfo(FinDocFormatType.Swift, format, null);
                    // The creation date is read but not stored; the provision date serves as both
                    // reference timestamp and provision date.
                    SwiftDate tCreationDate = aXIDOB.GetDateElement(con, 4);
                    SwiftDate tProvisionDate = aXIDOB.GetDateElement(con, 5);
                    aDoc.m_nDocumentSize = aXIDOB.GetIntegerElement(con, 6);
                    aDoc.m_sAdditionalInformation = aXIDOB.GetStringElement(con, 7);
                    // The reference timestamp therefore has no time of day from this segment.
                    aDoc.m_tReferenceTimestamp = tProvisionDate.ToDateTime();
                    aDoc.m_tProvisionDate = tProvisionDate;
                    aDocs.Add(aDoc);
                }
            }

            return aDocs.ToArray();
        }


        internal static FinDoc FromSegmentHIFDA(FinSegment aHIFDA)
        {
            FinDoc aDoc = new FinDoc();

            switch (aHIFDA.Version)
            {
                case 2:
                    aDoc.m_aFormatInfo = FinDocFormatInfo.FromSegment(aHIFDA, 2);
                    aDoc.m_aDocumentData = aHIFDA.GetBinaryElement(3, 1);
                    aDoc.m_tReferenceTimestamp = aHIFDA.GetTimestamp(4, 1);
                    break;

                case 3:
                    aDoc.m_sDocumentID = aHIFDA.GetStringElement(2, 1);
                    aDoc.m_aFormatInfo = FinDocFormatInfo.FromSegment(aHIFDA, 3);
                    aDoc.m_tReferenceTimestamp = aHIFDA.GetTimestamp(4, 1);
                    aDoc.m_aDocumentData = aHIFDA.GetBinaryElement(5, 1);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            return aDoc;
        }


        internal static FinDoc FromSegmentXIDOA(FinSegment aXKDOA, FinSegment aXIDOA)
        {
            // The ID comes from the request segment, not the reply, so the reply only supplies the
            // data.
            return new FinDoc()
            {
                m_sDocumentID = aXKDOA.GetStringElement(4, 1),
                m_aDocumentData = aXIDOA.GetBinaryElement(2, 1)
            };
        }
    }
}
