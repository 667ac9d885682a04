/*
 * Models an EBICS response and moves its data to and from XML through overrides of EbicsMessage's
 * header and body builder and parser methods. The static header carries only the TransactionID.
 * The mutable header carries the OrderID and the technical return code with its report text. The
 * body holds the base content, then the business return code and an optional bank-parameter
 * timestamp. The property setters and SetReturnCode keep each return-code slot limited to codes of
 * its own kind, so building and parsing stay mirror images.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
    /// <summary>
    ///  Represents an EBICS response message containing corresponding response data.
    /// </summary>
    public class EbicsResponse : EbicsMessage
    {
#region Fields

        private EbicsResponseType m_nResponseType;

        string m_sTransactionID; // Contained in header
        string m_sOrderID; // Contained in header
        EbicsReturnCode m_aTechnicalReturnCode; // Contained in header
        EbicsReturnCode m_aBusinessReturnCode; // Contained in body

        /// <summary>
        /// DateTime.MinValue, the default, means unset: BuildBody then omits
        /// TimestampBankParameter, and ParseBody leaves it untouched when the element is absent.
        /// </summary>
        DateTime m_tTimestampBankParameter;

#endregion

        /// <summary>
        /// The type is turned into the message name by EbicsResponseTypeConverter.ToString, which
        /// throws InvalidOperationException for anything other than Response or
        /// KeyManagementResponse.
        /// </summary>
        public EbicsResponse(EbicsResponseType nResponseType)
            : base(EbicsResponseTypeConverter.ToString(nResponseType),
                (nResponseType & EbicsResponseType.Response) != 0) {
            m_nResponseType = nResponseType;
        }

        public EbicsResponseType ResponseType {
            get { return m_nResponseType; }
        }


        public string TransactionID {
            get { return m_sTransactionID; }
            set { m_sTransactionID = value; }
        }

        public string OrderID {
            get { return m_sOrderID; }
            set { m_sOrderID = value; }
        }

        public EbicsReturnCode TechnicalReturnCode {
            get { return m_aTechnicalReturnCode; }
            // Null is accepted and clears the slot, which also makes BuildHeaderMutable skip
            // ReturnCode and ReportText.
            set {
                // Must NOT be business error return code
                if (value != null && value.BusinessReturnCode)
                    throw new ArgumentException();
                m_aTechnicalReturnCode = value;
            }
        }

        public EbicsReturnCode BusinessReturnCode {
            get { return m_aBusinessReturnCode; }
            set {
                // Must be business error return code
                if (value != null && !value.BusinessReturnCode)
                    throw new ArgumentException();
                m_aBusinessReturnCode = value;
            }
        }


        /// <summary>
        /// The code is routed by its BusinessReturnCode flag, and the other slot gets "000000" of
        /// the matching kind. For example, a business code leaves a technical "000000" in the
        /// header and the given code in the body. The argument must not be null, because its flag
        /// is read directly.
        /// </summary>
        public void SetReturnCode(EbicsReturnCode aReturnCode) {
            if (aReturnCode.BusinessReturnCode) {
                m_aTechnicalReturnCode = new EbicsReturnCode("000000", false);
                m_aBusinessReturnCode = aReturnCode;
            } else {
                m_aTechnicalReturnCode = aReturnCode;
                m_aBusinessReturnCode = new EbicsReturnCode("000000", true);
            }
        }

        /// <summary>
        /// The optional report text travels inside the code object and is later written as
        /// ReportText through its ToString.
        /// </summary>
        public void SetTechnicalReturnCode(string sReturnCode, string sFullReportText = null) {
            SetReturnCode(EbicsReturnCode.Technical(sReturnCode, sFullReportText));
        }

        public void SetBusinessReturnCode(string sReturnCode) {
            SetReturnCode(EbicsReturnCode.Business(sReturnCode));
        }


        public DateTime TimestampBankParameter {
            get { return m_tTimestampBankParameter; }
            set { m_tTimestampBankParameter = value; }
        }

        /**
         *  Xml Builder Methods.
         */

        /// <inheritdoc/>
        protected override void BuildHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            EbicsUtil.AppendElement(xmlStatic, "TransactionID", sNsEbics, m_sTransactionID);
        }

        /// <inheritdoc/>
        protected override void BuildHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            // OrderID goes before the return code so the element order matches ParseHeaderMutable.
            EbicsUtil.AppendElement(xmlMutable, "OrderID", sNsEbics, m_sOrderID);
            if (m_aTechnicalReturnCode != null) {
                EbicsUtil.AppendElement(xmlMutable, "ReturnCode", sNsEbics, m_aTechnicalReturnCode.ReturnCode);
                // ReportText comes from the code object's ToString, not from a separate field.
                EbicsUtil.AppendElement(xmlMutable, "ReportText", sNsEbics, m_aTechnicalReturnCode.ToString());
            }
        }

        /// <inheritdoc/>
        protected override void BuildBody(XmlElement xmlBody, EbicsVersion nVersion) {
            // The base body is written first, so ReturnCode and TimestampBankParameter follow it;
            // ParseBody keeps the same order.
            base.BuildBody(xmlBody, nVersion);

            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            if (m_aBusinessReturnCode != null) {
                XmlElement xmlReturnCode = EbicsUtil.AppendElement(xmlBody, "ReturnCode", sNsEbics,
                    m_aBusinessReturnCode.ReturnCode);
                // The authenticate attribute is set only on the business ReturnCode, not on
                // TimestampBankParameter.
                xmlReturnCode.SetAttribute("authenticate", "true");
            }
            if (m_tTimestampBankParameter != DateTime.MinValue) {
                EbicsUtil.AppendElement(xmlBody, "TimestampBankParameter", sNsEbics,
                    XmlConvert.ToString(m_tTimestampBankParameter, XmlDateTimeSerializationMode.Utc));
            }
        }



        /**
         *  Xml Parser Methods.
         */

        /// <inheritdoc/>
        protected override void ParseHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            m_sTransactionID = EbicsUtil.GetElement(xmlStatic, "TransactionID", sNsEbics, false);
        }

        /// <inheritdoc/>
        protected override void ParseHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            m_sOrderID = EbicsUtil.GetElement(xmlMutable, "OrderID", sNsEbics, false);
            string sReturnCode = EbicsUtil.GetElement(xmlMutable, "ReturnCode", sNsEbics, true);
            string sReportText = EbicsUtil.GetElement(xmlMutable, "ReportText", sNsEbics, true);
            // The parsed code is always built as technical (false flag), whatever its value.
            m_aTechnicalReturnCode = new EbicsReturnCode(sReturnCode, sReportText, false);
        }

        /// <inheritdoc/>
        protected override void ParseBody(XmlElement xmlBody, EbicsVersion nVersion) {
            base.ParseBody(xmlBody, nVersion);

            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            string sBusinessReturnCode = EbicsUtil.GetElement(xmlBody, "ReturnCode", sNsEbics, true);
            // A business code object is always created from the body's ReturnCode, so after
            // parsing this slot is replaced even if it was set before.
            m_aBusinessReturnCode = new EbicsReturnCode(sBusinessReturnCode, true);

            string sTimestampBankParameter = EbicsUtil.GetElement(xmlBody, "TimestampBankParameter", sNsEbics, false);
            if (sTimestampBankParameter != null) {
                m_tTimestampBankParameter = EbicsUtil.ParseDateTime(sTimestampBankParameter);
            }

        }





    }

}
