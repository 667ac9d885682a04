using System;
using System.Diagnostics.CodeAnalysis;
using ErrorContext = System.Collections.Generic.ICollection<Galvira.Sepa.SepaException>;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;

namespace Galvira.Sepa
{
    /// <summary>
    /// SEPA Proxy Account Identification.
    /// </summary>
    [SuppressMessage( "Style", "IDE1006:Naming Styles", Justification = ".Net Naming conventions." )]
    public sealed class SepaProxyAccountIdentification : SepaObject
    {
        public SepaProxyAccountIdentification( bool fIsMandatory )
            : base( "Prxy", fIsMandatory )
        {
        }

        /// <summary>
        /// Identification.
        /// </summary>
        /// <remarks>
        /// Identification used to reference the account. Can be a proxy account.
        /// This is an alternate method of identifying the account when the account is not identifiable either as an IBAN or via the Other.
        /// For example, an e-mail address could be used as an identification for an account when it cannot be identified via the IBAN or Other.
        /// </remarks>
        public string? Identification
        {
            get { return m_sId; }
            set
            {
                var sId = SepaUtil.Trim( value );
                // After trimming, an all-whitespace value becomes empty and is rejected; null is
                // allowed and clears the identification. The upper limit is 2048 characters.
                if( sId != null && ( sId.Length == 0 || sId.Length > 2048 ) )
                    throw new ArgumentException( "SepaProxyAccountIdentification: Invalid Identification: " + sId );
                m_sId = sId;
            }
        }

        /// <summary>
        /// Code of the Proxy Account Type.
        /// </summary>
        /// <remarks>
        /// Proxy account type, as published in an external list.
        /// Pass any code that complies to the external code list.
        /// </remarks>
        public string? TypeCode
        {
            get { return m_sTpCd; }
            set { m_sTpCd = SepaUtil.Trim( value ); }
        }

        /// <summary>
        /// Proprietary Code of the Proxy Account Type.
        /// </summary>
        public string? TypeProprietary
        {
            get { return m_sTpPrtry; }
            set { m_sTpPrtry = SepaUtil.Trim( value ); }
        }

        public override void Clear()
        {
            m_sId = null;
            m_sTpCd = null;
            m_sTpPrtry = null;
        }

        public override bool IsEmpty
        {
            get
            {
                return
                    String.IsNullOrEmpty( m_sId )
                    && String.IsNullOrEmpty( m_sTpCd )
                    && String.IsNullOrEmpty( m_sTpPrtry );
            }
        }

        protected override void OnValidate( ErrorContext vErrors, string sPath )
        {
            // Identification is mandatory here even though the setter accepts null.
            if( String.IsNullOrEmpty( m_sId ) )
                vErrors.Add( new SepaException( SepaExceptionCode.InvalidElement, sPath, "Mandatory Id must be set!" ) );

            // Type code and proprietary type are a choice; only one may be set, and the setters do
            // not enforce this, so it is caught only on validation.
            if( !String.IsNullOrEmpty( m_sTpCd ) && !String.IsNullOrEmpty( m_sTpPrtry ) )
                vErrors.Add( new SepaException( SepaExceptionCode.InvalidElement, sPath, "TpCd and TpPrtry cannot be set both!" ) );
        }

        protected override void OnWriteXml( XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo )
        {
            // Tp is written before Id to follow schema order, and only when one of its two choices
            // has a value.
            if( !String.IsNullOrEmpty( m_sTpCd ) || !String.IsNullOrEmpty( m_sTpPrtry ) )
            {
                aXmlWriter.WriteStartElement( "Tp" );
                SepaUtil.WriteElementString( aXmlWriter, "Cd", m_sTpCd );
                SepaUtil.WriteElementString( aXmlWriter, "Prtry", m_sTpPrtry );
                aXmlWriter.WriteEndElement();
            }

            SepaUtil.WriteElementString( aXmlWriter, "Id", m_sId );
        }

        protected override void OnReadXml( XmlReader aXmlReader, SepaMessageInfo aMessageInfo )
        {
            // Tp is optional and precedes Id, so it must be consumed first or the Id read would
            // not match.
            if( SepaUtil.ReadStartElement( aXmlReader, "Tp", aMessageInfo.XmlNamespace) )
            {
                m_sTpCd = SepaUtil.ReadElementString( aXmlReader, "Cd", aMessageInfo.XmlNamespace );
                m_sTpPrtry = SepaUtil.ReadElementString( aXmlReader, "Prtry", aMessageInfo.XmlNamespace );
                aXmlReader.ReadEndElement();
            }

            m_sId = SepaUtil.ReadElementString( aXmlReader, "Id", aMessageInfo.XmlNamespace );
        }

        private string? m_sTpCd;
        private string? m_sTpPrtry;
        private string? m_sId;
    }

    /// <summary>
    /// SEPA Structured QR Code's Character Set.
    /// As defined by EPC069-12.
    /// </summary>
    public static class SepaQrCodeCharacterSetExtensions
    {
        /// <summary>
        /// Returns the mapping of the first character of the specified Character Set ID to a valid
        /// SEPA Structured QR Code Character Set <see cref="SepaQrCodeCharacterSet"/>.
        /// </summary>
        /// <param name="sCharacterSetID">Character Set ID</param>
        /// <returns>A valid SEPA Structured QR Code Character Set or <see cref="SepaQrCodeCharacterSet.Undefined"/>.</returns>
        public static SepaQrCodeCharacterSet GetCharacterSet( string? sCharacterSetID )
        {
            var nCharSet = SepaQrCodeCharacterSet.Undefined;

            // Only a single decimal digit maps to a character set; longer strings, null or
            // non-digits give Undefined. Example: "1" maps to enum value 1.
            if( sCharacterSetID != null &&
                sCharacterSetID.Length == 1 &&
                SepaUtil.IsNumeric( sCharacterSetID[ 0 ] ) )
            {
                // The digit value is cast without checking that the enum defines it, so a digit
                // without a named member yields an unnamed enum value.
                nCharSet = (SepaQrCodeCharacterSet)( ( sCharacterSetID[ 0 ] - '0' ) );
            }

            return nCharSet;
        }

        /// <summary>
        /// Returns the single digit code for the specified SEPA Structured QR Code character set.
        /// </summary>
        /// <param name="nCharSet">SEPA Character Set.</param>
        /// <returns>Single digit character set code.</returns>
        public static string GetCharacterSetCode( this SepaQrCodeCharacterSet nCharSet )
        {
            // Inverse of GetCharacterSet; assumes the enum value is between 0 and 9, otherwise the
            // result is not a digit.
            return ( (char)( '0' + (int)nCharSet ) ).ToString();
        }
    }
}
