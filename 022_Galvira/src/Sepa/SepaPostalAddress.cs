using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ErrorContext = System.Collections.Generic.ICollection<Galvira.Sepa.SepaException>;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;

namespace Galvira.Sepa
{
    /// <summary>
    /// SEPA Postal Address
    /// </summary>
    public class SepaPostalAddress : SepaObject
    {
        public SepaPostalAddress( bool fIsMandatory )
            : base( "PstlAdr", fIsMandatory )
        {
        }

        /// <summary>
        /// Department
        /// </summary>
        /// <remarks>
        /// <para>
        /// Identification of a division of a large organisation or building.
        /// </para>
        /// <para>Length must not be longer than 70 characters.</para>
        /// </remarks>
        public string Department
        {
            get { return m_sDept; }
            set
            {
                m_sDept = SepaUtil.ValidateMaxText( value, 70, "Department" );
            }
        }

        /// <summary>
        /// Sub-Department
        /// </summary>
        /// <remarks>
        /// <para>
        /// Identification of a sub-division of a large organisation or building.
        /// </para>
        /// <para>Length must not be longer than 70 characters.</para>
        /// </remarks>
        public string SubDepartment
        {
            get { return m_sSubDept; }
            set
            {
                m_sSubDept = SepaUtil.ValidateMaxText( value, 70, "SubDepartment" );
            }
        }

        /// <summary>
        /// Street Name
        /// </summary>
        /// <remarks>
        /// <para>
        /// Name of a street or thoroughfare.
        /// </para>
        /// <para>Length must not be longer than 70 characters.</para>
        /// </remarks>
        public string StreetName
        {
            get { return m_sStrtNm; }
            set
            {
                m_sStrtNm = SepaUtil.ValidateMaxText( value, 70, "StreetName" );
            }
        }

        /// <summary>
        /// Building Number
        /// </summary>
        /// <remarks>
        /// <para>
        /// Number that identifies the position of a building on a street.
        /// </para>
        /// <para>Length must not be longer than 16 characters.</para>
        /// </remarks>
        public string BuildingNumber
        {
            get { return m_sBldgNb; }
            set
            {
                m_sBldgNb = SepaUtil.ValidateMaxText( value, 16, "BuildingNumber" );
            }
        }

        /// <summary>
        /// Building Name
        /// </summary>
        /// <remarks>
        /// <para>
        /// Name of the building or house.
        /// </para>
        /// <para>Length must not be longer than 35 characters.</para>
        /// </remarks>
        public string BuildingName
        {
            get { return m_sBldgNm; }
            set
            {
                m_sBldgNm = SepaUtil.ValidateMaxText( value, 35, "BuildingName" );
            }
        }

        /// <summary>
        /// Floor
        /// </summary>
        /// <remarks>
        /// <para>
        /// Floor or storey within a building.
        /// </para>
        /// <para>Length must not be longer than 70 characters.</para>
        /// </remarks>
        public string Floor
        {
            get { return m_sFlr; }
            set
            {
                m_sFlr = SepaUtil.ValidateMaxText( value, 70, "Floor" );
            }
        }

        /// <summary>
        /// Post Box
        /// </summary>
        /// <remarks>
        /// <para>
        /// Numbered box in a post office, assigned to a person or organization,
        /// where letters are kept until called for.
        /// </para>
        /// <para>Length must not be longer than 16 characters.</para>
        /// </remarks>
        public string PostBox
        {
            get { return m_sPstBx; }
            set
            {
                m_sPstBx = SepaUtil.ValidateMaxText( value, 16, "PostBox" );
            }
        }

        /// <summary>
        /// Room
        /// </summary>
        /// <remarks>
        /// <para>
        /// Name or number of a room in the building.
        /// </para>
        /// <para>Length must not be longer than 70 characters.</para>
        /// </remarks>
        public string Room
        {
            get { return m_sRoom; }
            set
            {
                m_sRoom = SepaUtil.ValidateMaxText( value, 70, "Room" );
            }
        }

        /// <summary>
        /// Post Code
        /// </summary>
        /// <remarks>
        /// <para>
        /// Identifier consisting of a group of letters and/or numbers 
        /// that is added to a postal address to assist the sorting of 
        /// mail.
        /// </para>
        /// <para>Length must not be longer than 16 characters.</para>
        /// </remarks>
        public string PostCode
        {
            get { return m_sPstCd; }
            set
            {
                m_sPstCd = SepaUtil.ValidateMaxText( value, 16, "PostCode" );
            }
        }

        /// <summary>
        /// Town Name
        /// </summary>
        /// <remarks>
        /// <para>
        /// Name of a built-up area, with defined boundaries, and a local government.
        /// </para>
        /// <para>Length must not be longer than 35 characters.</para>
        /// </remarks>
        public string TownName
        {
            get { return m_sTwnNm; }
            set
            {
                m_sTwnNm = SepaUtil.ValidateMaxText( value, 35, "TownName" );
            }
        }

        /// <summary>
        /// Town Location Name
        /// </summary>
        /// <remarks>
        /// <para>
        /// Specific location name within the town.
        /// </para>
        /// <para>Length must not be longer than 35 characters.</para>
        /// </remarks>
        public string TownLocationName
        {
            get { return m_sTwnLctnNm; }
            set
            {
                m_sTwnLctnNm = SepaUtil.ValidateMaxText( value, 35, "TownLocationName" );
            }
        }

        /// <summary>
        /// District Name
        /// </summary>
        /// <remarks>
        /// <para>
        /// Identifies a subdivision within a country subdivision.
        /// </para>
        /// <para>Length must not be longer than 35 characters.</para>
        /// </remarks>
        public string DistrictName
        {
            get { return m_sDstrctNm; }
            set
            {
                m_sDstrctNm = SepaUtil.ValidateMaxText( value, 35, "DistrictName" );
            }
        }

        /// <summary>
        /// Country Sub-Division
        /// </summary>
        /// <remarks>
        /// <para>
        /// Identifies a subdivision of a country such as state, region, county.
        /// </para>
        /// <para>Length must not be longer than 35 characters.</para>
        /// </remarks>
        public string CountrySubDivision
        {
            get { return m_sCtrySubDvsn; }
            set
            {
                m_sCtrySubDvsn = SepaUtil.ValidateMaxText( value, 35, "CountrySubDivision" );
            }
        }

        /// <summary>
        /// Country
        /// Nation with its own government.
        /// </summary>
        /// <remarks>
        /// Country of a postal address. ISO 3166, Alpha-2 code.
        /// </remarks>
        public string Country
        {
            get { return m_sCtry; }
            set
            {
                m_sCtry = SepaUtil.ValidateCountryCode( value, "Country" );
            }
        }

        /// <summary>
        /// Address line
        /// </summary>
        /// <remarks>
        /// <para>Information that locates and identifies a specific address, as defined by postal services.</para>
        /// <para>Each line must not be longer than 70 characters.</para>
        /// </remarks>
        [SuppressMessage( "Style", "IDE1006:Naming Styles", Justification = ".Net Naming conventions." )]
        public string[]? AddressLines
        {
            get { return m_vsAdrLines; }
            set
            {
                // A null array is accepted and clears the lines; a null entry inside the array is
                // rejected before anything is stored, so a failing set leaves the old lines in
                // place.
                if( value != null )
                {
                    foreach( var sLine in value )
                    {
                        if( sLine == null )
                            throw new ArgumentException( "Array contains null value.", nameof( AddressLines ) );
                        // Only the length is checked here; the line is stored as given, not
                        // trimmed.
                        SepaUtil.ValidateMaxText( sLine, 70, nameof( AddressLines ) );
                    }
                }
                m_vsAdrLines = value;
            }
        }

        public override void Clear()
        {
            m_sDept = null;
            m_sSubDept = null;
            m_sStrtNm = null;
            m_sBldgNb = null;
            m_sBldgNm = null;
            m_sFlr = null;
            m_sPstBx = null;
            m_sRoom = null;
            m_sPstCd = null;
            m_sTwnNm = null;
            m_sTwnLctnNm = null;
            m_sDstrctNm = null;
            m_sCtrySubDvsn = null;
            m_sCtry = null;
            m_vsAdrLines = null;
        }

        /// <summary>
        /// Empty strings count as unset, matching the writer, which is expected to skip null or
        /// empty values.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return
                    String.IsNullOrEmpty( m_sDept )
                    && String.IsNullOrEmpty( m_sSubDept )
                    && String.IsNullOrEmpty( m_sStrtNm )
                    && String.IsNullOrEmpty( m_sBldgNb )
                    && String.IsNullOrEmpty( m_sBldgNm )
                    && String.IsNullOrEmpty( m_sFlr )
                    && String.IsNullOrEmpty( m_sPstBx )
                    && String.IsNullOrEmpty( m_sRoom )
                    && String.IsNullOrEmpty( m_sPstCd )
                    && String.IsNullOrEmpty( m_sTwnNm )
                    && String.IsNullOrEmpty( m_sTwnLctnNm )
                    && String.IsNullOrEmpty( m_sDstrctNm )
                    && String.IsNullOrEmpty( m_sCtrySubDvsn )
                    && String.IsNullOrEmpty( m_sCtry )
                    && ( m_vsAdrLines == null || m_vsAdrLines.Length == 0 );
            }
        }

        protected override void OnValidate( ErrorContext vErrors, string sPath )
        {
        }

        protected override void OnWriteXml( XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo )
        {
            bool fCslGrp = false;

            // The message types and version thresholds below decide whether Flr, PstBx, Room,
            // TwnLctnNm and DstrctNm are written; any other message type leaves them out entirely.
            // Example: a credit transfer initiation of version 8 writes no Floor, while version 9
            // does.
            switch( aMessageInfo.MessageType )
            {
                case SepaMessageType.BankToCustomerAccountReport:
                case SepaMessageType.BankToCustomerStatement:
                case SepaMessageType.BankToCustomerDebitCreditNotification:
                    fCslGrp = ( aMessageInfo.Version >= 8 );
                    break;

                case SepaMessageType.CreditTransferPaymentInitiation:
                    fCslGrp = ( aMessageInfo.Version >= 9 );
                    break;

                case SepaMessageType.DirectDebitPaymentInitiation:
                    fCslGrp = ( aMessageInfo.Version >= 8 );
                    break;

                case SepaMessageType.PaymentStatusReport:
                    fCslGrp = ( aMessageInfo.Version >= 10 );
                    break;
            }

            // Elements are written in schema sequence order; moving a line changes the element
            // order in the output and can make the document fail schema validation.
            SepaUtil.WriteElementString( aXmlWriter, "Dept", m_sDept );
            SepaUtil.WriteElementString( aXmlWriter, "SubDept", m_sSubDept );
            SepaUtil.WriteElementString( aXmlWriter, "StrtNm", m_sStrtNm );
            SepaUtil.WriteElementString( aXmlWriter, "BldgNb", m_sBldgNb );
            SepaUtil.WriteElementString( aXmlWriter, "BldgNm", m_sBldgNm );

            // Values set on these properties are kept in memory but silently dropped when the
            // target message version does not support them, so a write and read round trip can
            // lose them.
            if( fCslGrp )
            {
                SepaUtil.WriteElementString( aXmlWriter, "Flr", m_sFlr );
                SepaUtil.WriteElementString( aXmlWriter, "PstBx", m_sPstBx );
                SepaUtil.WriteElementString( aXmlWriter, "Room", m_sRoom );
            }

            SepaUtil.WriteElementString( aXmlWriter, "PstCd", m_sPstCd );
            SepaUtil.WriteElementString( aXmlWriter, "TwnNm", m_sTwnNm );

            if( fCslGrp )
            {
                SepaUtil.WriteElementString( aXmlWriter, "TwnLctnNm", m_sTwnLctnNm );
                SepaUtil.WriteElementString( aXmlWriter, "DstrctNm", m_sDstrctNm );
            }

            SepaUtil.WriteElementString( aXmlWriter, "CtrySubDvsn", m_sCtrySubDvsn );
            SepaUtil.WriteElementString( aXmlWriter, "Ctry", m_sCtry );

            // AdrLine is no choice list element.
            if( m_vsAdrLines != null )
            {
                foreach( var sLine in m_vsAdrLines )
                    SepaUtil.WriteElementString( aXmlWriter, "AdrLine", sLine );
            }
        }

        protected override void OnReadXml( XmlReader aXmlReader, SepaMessageInfo aMessageInfo )
        {
            // AdrTp is skipped and not kept, so an address type present in the input is lost when
            // the object is written again.
            SepaUtil.SkipElement( aXmlReader, "AdrTp", aMessageInfo.XmlNamespace );
            // Reads follow the same fixed element order as the writer; each read is assumed to
            // consume only a matching element and otherwise leave the reader where it is, so
            // absent optional elements yield null.
            m_sDept = SepaUtil.ReadElementString( aXmlReader, "Dept", aMessageInfo.XmlNamespace );
            m_sSubDept = SepaUtil.ReadElementString( aXmlReader, "SubDept", aMessageInfo.XmlNamespace );
            m_sStrtNm = SepaUtil.ReadElementString( aXmlReader, "StrtNm", aMessageInfo.XmlNamespace );
            m_sBldgNb = SepaUtil.ReadElementString( aXmlReader, "BldgNb", aMessageInfo.XmlNamespace );
            m_sBldgNm = SepaUtil.ReadElementString( aXmlReader, "BldgNm", aMessageInfo.XmlNamespace );
            // Flr, PstBx and Room are read regardless of message version, even though the writer
            // only emits them for newer versions.
            m_sFlr = SepaUtil.ReadElementString( aXmlReader, "Flr", aMessageInfo.XmlNamespace );
            m_sPstBx = SepaUtil.ReadElementString( aXmlReader, "PstBx", aMessageInfo.XmlNamespace );
            m_sRoom = SepaUtil.ReadElementString( aXmlReader, "Room", aMessageInfo.XmlNamespace );
            m_sPstCd = SepaUtil.ReadElementString( aXmlReader, "PstCd", aMessageInfo.XmlNamespace );
            m_sTwnNm = SepaUtil.ReadElementString( aXmlReader, "TwnNm", aMessageInfo.XmlNamespace );
            m_sTwnLctnNm = SepaUtil.ReadElementString( aXmlReader, "TwnLctnNm", aMessageInfo.XmlNamespace );
            m_sDstrctNm = SepaUtil.ReadElementString( aXmlReader, "DstrctNm", aMessageInfo.XmlNamespace );
            m_sCtrySubDvsn = SepaUtil.ReadElementString( aXmlReader, "CtrySubDvsn", aMessageInfo.XmlNamespace );
            m_sCtry = SepaUtil.ReadElementString( aXmlReader, "Ctry", aMessageInfo.XmlNamespace );

            var vsAdrLines = new List<string>();
            // IsStartElement checks the message namespace too, like the reads above.
            while( aXmlReader.IsStartElement( "AdrLine", aMessageInfo.XmlNamespace ) )
            {
                var sAdrLine = SepaUtil.ReadElementString( aXmlReader, "AdrLine", aMessageInfo.XmlNamespace );
                vsAdrLines.Add( sAdrLine );
            }

            // An empty list is stored as null, so IsEmpty and the writer treat an address without
            // AdrLine elements the same as one never set.
            if( vsAdrLines.Count > 0 )
                m_vsAdrLines = vsAdrLines.ToArray();
            else
                m_vsAdrLines = null;
        }

        /// <summary>
        /// Builds up to two unstructured lines from the structured fields; blank results are
        /// dropped and each line is cut to 70 characters. Example: street "Main St" and building
        /// "5" give "Main St 5".
        /// </summary>
        private string[]? _BuildAddressLines()
        {
            var vsAdrLines = new List<string>();

            void __Add( string sAdrLine )
            {
                if( !String.IsNullOrEmpty( sAdrLine ) )
                    vsAdrLines.Add( SepaUtil.Trim( sAdrLine, 70 ) );
            }

            // Trimming the joined text removes the separator space when one part is null, e.g. a
            // null building number gives "Main St" rather than "Main St ".
            __Add( SepaUtil.Trim( m_sStrtNm + " " + m_sBldgNb ) );
            __Add( SepaUtil.Trim( m_sPstCd + " " + m_sTwnNm ) );

            if( vsAdrLines.Count > 0 )
                return vsAdrLines.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Prefers the structured street name and falls back to the first address line only when no
        /// street name is set.
        /// </summary>
        public string? StreetNameAndBuildingNumber
        {
            get
            {
                if( !String.IsNullOrEmpty( m_sStrtNm ) )
                    return SepaUtil.Trim( m_sStrtNm + " " + m_sBldgNb );
                else if( m_vsAdrLines != null && m_vsAdrLines.Length >= 1 )
                    return m_vsAdrLines[ 0 ];
                else
                    return null;
            }
            // The setter stores the whole value as the street name, cut to 70 characters, and
            // leaves BuildingNumber untouched, so the getter may append an older building number.
            set
            {
                m_sStrtNm = SepaUtil.Trim( value, 70 );
            }
        }

        /// <summary>
        /// Prefers the structured town name; the second address line is used only when no town name
        /// is set, even if a post code exists.
        /// </summary>
        public string? PostCodeAndTownName
        {
            get
            {
                if( !String.IsNullOrEmpty( m_sTwnNm ) )
                    return SepaUtil.Trim( m_sPstCd + " " + m_sTwnNm );
                else if( m_vsAdrLines != null && m_vsAdrLines.Length >= 2 )
                    return m_vsAdrLines[ 1 ];
                else
                    return null;
            }
            set
            {
                // Both parts are replaced together, so a value without a recognizable post code
                // may clear an existing one.
                var (sPostCode, sTown) = SepaUtil.SplitPostCodeAndTownName( value );
                m_sPstCd = sPostCode;
                m_sTwnNm = sTown;
            }
        }

        private string? m_sDept;
        private string? m_sSubDept;
        private string? m_sStrtNm;
        private string? m_sBldgNb;
        private string? m_sBldgNm;
        private string? m_sFlr;
        private string? m_sPstBx;
        private string? m_sRoom;
        private string? m_sPstCd;
        private string? m_sTwnNm;
        private string? m_sTwnLctnNm;
        private string? m_sDstrctNm;
        private string? m_sCtrySubDvsn;
        private string? m_sCtry;
        private string[]? m_vsAdrLines;
    }
}
