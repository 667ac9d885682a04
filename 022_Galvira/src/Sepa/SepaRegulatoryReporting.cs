/*
 * Holds a regulatory reporting block: a debit/credit indicator, an optional authority name and
 * country, and a list of structured detail entries. Setters trim and validate input, and IsEmpty
 * and Clear cover all four parts. OnReadXml collects values into locals and assigns the fields at
 * the end, while OnWriteXml emits the indicator, an Authrty group only when a name or country is
 * set, then each detail. The private _ReadXml and _WriteXml helpers handle simple elements and
 * skip absent or empty values.
 */
using System;
using System.Collections.Generic;
using ErrorContext = System.Collections.Generic.ICollection<Galvira.Sepa.SepaException>;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;

namespace Galvira.Sepa
{
    /// <summary>
    /// SEPA Regulatory Reporting.
    /// </summary>
    public sealed class SepaRegulatoryReporting : SepaObject
    {
        /// <summary>
        /// The element name is RgltryRptg, and the false argument marks it as not mandatory.
        /// </summary>
        public SepaRegulatoryReporting( )
            : base( "RgltryRptg", false )
        {
        }

        /// <summary>
        /// Debit/Credit Reporting Indicator.
        /// </summary>
        /// <remarks>
        /// Indication of whether the direct debit reporting relates to an incoming or an out going payment, from a debtor or creditor perspective.
        /// </remarks>
        public SepaDebitCreditReportingIndicator DebitCreditReportingIndicator
        {
            get { return m_nDbtCdtRptgInd; }
            set { m_nDbtCdtRptgInd = value; }
        }

        /// <summary>
        /// Authority Name.
        /// </summary>
        /// <remarks>
        /// Information or data attached to a statement to show that a document or transaction has been compliant with the requirements of legislation or a
        /// regulatory body.
        /// Maximum length is 140 characters.
        /// </remarks>
        public string? AuthorityName
        {
            get { return m_sAuthrtyNm; }
            set
            {
                // Trimming runs before the length check, so surrounding whitespace does not count
                // towards the 140 limit; a null result skips the check and clears the name.
                var sName = SepaUtil.Trim( value );
                if( sName != null && sName.Length > 140 )
                    throw new ArgumentException( "too long" );
                m_sAuthrtyNm = sName;
            }
        }

        /// <summary>
        /// Authority Country.
        /// </summary>
        /// <remarks>
        /// Foreign country concerned regarding the flow of funds.
        /// Should contain a valid SWIFT bank country code.
        /// </remarks>
        public string? AuthorityCountry
        {
            get { return m_sAuthrtyCtry; }
            set
            {
                var sCountry = SepaUtil.Trim( value );
                // Only a non-null trimmed value is checked; an invalid code throws and leaves the
                // previous value in place.
                if( sCountry != null && !SepaUtil.IsValidCountryCode( sCountry ) )
                    throw new ArgumentException( "not a valid country code" );
                m_sAuthrtyCtry = sCountry;
            }
        }

        /// <summary>
        /// List contains details on the reported authorities and associated financial information.
        /// </summary>
        public SepaStructuredRegulatoryReporting[] Details => m_vDetails.ToArray();

        public void AddDetail( SepaStructuredRegulatoryReporting aDetail )
        {
            // Rejecting null here keeps the write loop from meeting a null entry.
            if( aDetail == null )
                throw new ArgumentNullException( nameof( aDetail ) );
            m_vDetails.Add( aDetail );
        }

        public void ClearDetails()
        {
            m_vDetails.Clear();
        }

        public override bool IsEmpty
        {
            get
            {
                // An Undefined indicator counts as empty; any set text field or any detail makes
                // the object non-empty.
                return
                    m_nDbtCdtRptgInd == SepaDebitCreditReportingIndicator.Undefined &&
                    String.IsNullOrEmpty( m_sAuthrtyNm ) &&
                    String.IsNullOrEmpty( m_sAuthrtyCtry ) &&
                    m_vDetails.Count == 0;
            }
        }

        public override void Clear()
        {
            m_nDbtCdtRptgInd = SepaDebitCreditReportingIndicator.Undefined;
            m_sAuthrtyNm = null;
            m_sAuthrtyCtry = null;
            m_vDetails.Clear();
        }

        protected override void OnValidate( ErrorContext vErrors, string sPath )
        {
        }

        protected override void OnReadXml( XmlReader aXmlReader, SepaMessageInfo aMessageInfo )
        {
            // Elements are expected in the order DbtCdtRptgInd, Authrty, details; when the
            // indicator is absent, _ReadXml yields null and that null is passed to FromString.
            var nDbtCdtRptgInd = SepaDebitCreditReportingIndicator_Extensions.FromString( _ReadXml( aXmlReader, "DbtCdtRptgInd" ) );
            string? sAuthrtyNm = null;
            string? sAuthrtyCtry = null;
            if( aXmlReader.IsStartElement( "Authrty" ) )
            {
                aXmlReader.ReadStartElement();
                sAuthrtyNm = _ReadXml( aXmlReader, "Nm" );
                sAuthrtyCtry = _ReadXml( aXmlReader, "Ctry" );
                aXmlReader.ReadEndElement();
            }

            var vDetails = new List<SepaStructuredRegulatoryReporting>();
            // Consumes every remaining sibling start element: empty ones, ones outside the message
            // namespace and any name other than Dtls are skipped, so unknown content does not stop
            // parsing.
            while( aXmlReader.IsStartElement() )
            {
                if( aXmlReader.IsEmptyElement || aXmlReader.NamespaceURI != aMessageInfo.XmlNamespace )
                {
                    aXmlReader.Skip();
                }
                else if( aXmlReader.LocalName == "Dtls" )
                {
                    var aDetails = new SepaStructuredRegulatoryReporting();
                    aDetails.ReadXml( aXmlReader, aMessageInfo );
                    vDetails.Add( aDetails );
                }
                else
                {
                    aXmlReader.Skip();
                }
            }

            // Values read from XML are stored directly, without the setters' trimming and checks.
            m_nDbtCdtRptgInd = nDbtCdtRptgInd;
            m_sAuthrtyNm = sAuthrtyNm;
            m_sAuthrtyCtry = sAuthrtyCtry;
            m_vDetails = vDetails;
        }

        protected override void OnWriteXml( XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo )
        {
            // If AsString gives null or empty, _WriteXml writes no indicator element.
            var sDbtCdtRptgInd = SepaDebitCreditReportingIndicator_Extensions.AsString( m_nDbtCdtRptgInd );
            _WriteXml( aXmlWriter, "DbtCdtRptgInd", sDbtCdtRptgInd );
            if( !String.IsNullOrEmpty( m_sAuthrtyNm ) || !String.IsNullOrEmpty( m_sAuthrtyCtry ) )
            {
                aXmlWriter.WriteStartElement( "Authrty" );
                _WriteXml( aXmlWriter, "Nm", m_sAuthrtyNm );
                _WriteXml( aXmlWriter, "Ctry", m_sAuthrtyCtry );
                aXmlWriter.WriteEndElement();
            }

            foreach( var aDetails in m_vDetails )
                aDetails.WriteXml( aXmlWriter, aMessageInfo );
        }

        /// <summary>
        /// Returns the text of sTag when the reader is on that element, moving past it; otherwise
        /// returns null and leaves the reader where it is.
        /// </summary>
        private static string? _ReadXml( XmlReader aXmlReader, string sTag )
        {
            if( aXmlReader.IsStartElement( sTag ) )
                return aXmlReader.ReadElementContentAsString();
            return null;
        }

        /// <summary>
        /// Writes sTag only for a non-empty value and reports whether it wrote; callers here ignore
        /// the result.
        /// </summary>
        private static bool _WriteXml( XmlWriter aXmlWriter, string sTag, string? sValue )
        {
            if( !String.IsNullOrEmpty( sValue ) )
            {
                aXmlWriter.WriteElementString( sTag, sValue );
                return true;
            }
            return false;
        }

        private SepaDebitCreditReportingIndicator m_nDbtCdtRptgInd;
        private string? m_sAuthrtyNm;
        private string? m_sAuthrtyCtry;
        /// <summary>
        /// Created with the object so it is never null; OnReadXml replaces it with a fresh list.
        /// </summary>
        private List<SepaStructuredRegulatoryReporting> m_vDetails = new List<SepaStructuredRegulatoryReporting>();
    }
}
