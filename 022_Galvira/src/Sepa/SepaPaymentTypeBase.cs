/*
 * Holds the payment type information of a SEPA payment as eight trimmed strings: instruction
 * priority, service level, local instrument, sequence type and category purpose, the last three
 * each as a code or a proprietary value. The property setters check format and length as values
 * come in, and OnValidate later reports any pair where both the code and the proprietary value are
 * set. WritePmtTpInf and ReadPmtTpInf move the fields to and from a PmtTpInf XML element through
 * per-element helpers called in a fixed order. The service level and local instrument codes also
 * choose the EBICS order type that derived classes return.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Galvira.Sepa
{
    /// <summary>
    /// Abstract base: each derived payment type supplies GetEbicsOrderType and may use one of the
    /// two mapping helpers below.
    /// </summary>
    public abstract class SepaPaymentTypeBase : SepaObject
    {
        // Constructors
        //-----------------------------------------------------------------------
        #region Constructors

        public SepaPaymentTypeBase(string sTagName, bool fIsMandatory)
            : base(sTagName, fIsMandatory)
        {
        }
        #endregion

        // SepaObject Members
        //-----------------------------------------------------------------------
        #region SepaObject Members

        public void ClearPaymentTypeInformation() => _Clear();

        /// <summary>
        /// These non-virtual wrappers call the same private helpers as the Clear and IsEmpty
        /// overrides, so they reach these fields even if a derived class overrides Clear or
        /// IsEmpty.
        /// </summary>
        public bool IsEmptyPaymentTypeInformation => _IsEmpty();

        public string InstructionPriority
        {
            get { return m_sInstrPrty; }
            set 
            { 
                // The input is trimmed first, and a null or empty result skips the check and
                // clears the value. Anything else must be exactly four letters as judged by
                // SepaUtil.IsAlpha: "HIGH" is stored, while "HI" or "HIG1" throws.
                string sValue = SepaUtil.Trim(value);
                if (!string.IsNullOrEmpty(sValue))
                {
                    if (sValue.Length != 4 || !SepaUtil.IsAlpha(sValue))
                    {
                        throw new ArgumentException();
                    }
                }
                m_sInstrPrty = sValue;
            }
        }

        public string ServiceLevelCode
        {
            get { return m_sSvcLvlCd; }
            set 
            {
                string sValue = SepaUtil.Trim(value);
                // Only the length is checked here, with no character rules: "SEPA" or "URGP" is
                // stored and "SEPAX" throws. Null is stored as null.
                if (sValue != null && sValue.Length > 4)
                {
                    throw new ArgumentException();
                }
                m_sSvcLvlCd = sValue;
            }
        }

        public string ServiceLevelProprietary
        {
            get { return m_sSvcLvlPrtry; }
            set 
            { 
                string sValue = SepaUtil.Trim(value);
                // Proprietary service levels are free text of at most 35 characters after
                // trimming.
                if (sValue != null && sValue.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sSvcLvlPrtry = sValue;
            }
        }

        public string LocalInstrumentCode 
        {
            get { return m_sLclInstrmCd; }
            set
            {
                string sValue = SepaUtil.Trim(value);
                // Limit is 35 characters, so values such as "CORE", "COR1", "B2B" and "INST",
                // which the order type mapping looks for, all fit.
                if (sValue != null && sValue.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sLclInstrmCd = sValue;
            }
        }

        public string LocalInstrumentProprietary 
        {
            get { return m_sLclInstrmPrtry; }
            set 
            {
                string sValue = SepaUtil.Trim(value);
                // Same 35-character limit as the local instrument code; OnValidate rejects having
                // both set.
                if (sValue != null && sValue.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sLclInstrmPrtry = sValue;
            }
        }

        public string SequenceType
        {
            get { return m_sSeqTp; }
            set 
            { 
                string sValue = SepaUtil.Trim(value);
                // Null or empty after trimming clears the sequence type without checking it.
                if (!string.IsNullOrEmpty(sValue))
                {
                    // The comparison is case-sensitive, so "frst" or "First" throws; only these
                    // four exact codes are accepted.
                    if (sValue != "FRST" && sValue != "RCUR" && sValue != "OOFF" && sValue != "FNAL")
                    {
                        throw new ArgumentException();
                    }
                }
                m_sSeqTp = sValue;
            }
        }

        public string CategoryPurpose
        {
            get { return m_sCtgyPurpCd; }
            set
            { 
                string sValue = SepaUtil.Trim(value);
                // Same four-character limit as ServiceLevelCode, but this exception names the
                // property in its message.
                if (sValue != null && sValue.Length > 4)
                {
                    throw new ArgumentException("CategoryPurpose");
                }
                m_sCtgyPurpCd = sValue;
            }
        }

        public string CategoryPurposeProprietary
        {
            get { return m_sCtgyPurpPrtry; }
            set 
            { 
                string sValue = SepaUtil.Trim(value);
                // Free-text category purpose, up to 35 characters after trimming.
                if (sValue != null && sValue.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sCtgyPurpPrtry = sValue;
            }
        }

        public override void Clear() => _Clear();
        public override bool IsEmpty => _IsEmpty();

        /// <summary>
        /// A missing service level counts as compliant. Any other code than the exact string
        /// "SEPA", for example "URGP", makes this false. Derived classes may widen or narrow the
        /// rule.
        /// </summary>
        public virtual bool IsSepaCompliant => string.IsNullOrEmpty(m_sSvcLvlCd) || m_sSvcLvlCd == "SEPA";

        protected override void OnValidate(ICollection<SepaException> vErrors, string sPath)
        {
            // The setters let a code and a proprietary value coexist, so the exclusive choice is
            // checked only here. Each offending pair adds one error to vErrors instead of
            // throwing, giving zero to three errors per call.
            if (!string.IsNullOrEmpty(m_sSvcLvlCd) && !string.IsNullOrEmpty(m_sSvcLvlPrtry))
            {
                vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath, "Cannot set SvcLvlCd and SvcLvlPrtry!"));
            }
            if (!string.IsNullOrEmpty(m_sLclInstrmCd) && !string.IsNullOrEmpty(m_sLclInstrmPrtry))
            {
                vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath, "Cannot set LclInstrmCd and LclInstrmPrtry!"));
            }
            if (!string.IsNullOrEmpty(m_sCtgyPurpCd) && !string.IsNullOrEmpty(m_sCtgyPurpPrtry))
            {
                vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath, "Cannot set CtgyPurpCd and CtgyPurpPrtry!"));
            }
        }
        #endregion

        // Internal Members
        //-----------------------------------------------------------------------
        #region Internal Members

        internal abstract string GetEbicsOrderType(bool fVopOptIn);

        internal string GetCreditTransferEbicsOrderType(bool fVopOptIn)
        {
            // Example traces: "URGP" gives "CCU" whatever fVopOptIn is. A null or empty service
            // level is not "SEPA" and so gives "AXZ". "SEPA" with local instrument "INST" gives
            // "CIV" when fVopOptIn is true and "CIP" when it is false. "SEPA" with any other local
            // instrument gives "CTV" or "CCT".
            if (m_sSvcLvlCd == "URGP")
            {
                return "CCU";
            } 
            else if (m_sSvcLvlCd != "SEPA")
            {
                return "AXZ";
            }
            if (m_sLclInstrmCd == "INST")
            {
                return fVopOptIn ? "CIV" : "CIP";
            }
            return fVopOptIn ? "CTV" : "CCT";                
        }

        internal string GetDirectDebitEbicsOrderType()
        {
            // A C# string switch on null takes the default branch, so an unset local instrument
            // returns null just like an unknown code. The service level is not looked at here.
            switch (m_sLclInstrmCd)
            {
                // Core SDD
                case "CORE":
                    return "CDD";

                // Core SDD One-Off
                case "COR1":
                    return "CD1";

                // Business to Business SDD
                case "B2B":
                    return "CDB";

                default:
                    return null;
            }
        }

        internal void WritePmtTpInf(XmlWriter aXmlWriter)
        {
            // When all eight fields are null or empty, no PmtTpInf element is written at all.
            // Otherwise the children follow the same order that ReadPmtTpInf expects.
            if (!_IsEmpty())
            {
                aXmlWriter.WriteStartElement("PmtTpInf");

                WriteInstrPrty(aXmlWriter);
                WriteSvcLvl(aXmlWriter);
                WriteLclInstrm(aXmlWriter);
                WriteSeqTp(aXmlWriter);
                WriteCtgyPurp(aXmlWriter);

                aXmlWriter.WriteEndElement();
            }
        }

        internal void ReadPmtTpInf(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // The element is optional; if the reader is not on PmtTpInf in the message namespace,
            // nothing is read and no field changes. The child readers are order-sensitive because
            // each tests only the current start element.
            if (aXmlReader.IsStartElement("PmtTpInf", aMessageInfo.XmlNamespace))
            {
                aXmlReader.ReadStartElement();

                ReadInstrPrty(aXmlReader, aMessageInfo);
                // ClrChanl is stepped over and not stored, so it is lost when a read message is
                // written out again.
                SepaUtil.SkipElement(aXmlReader, "ClrChanl", aMessageInfo.XmlNamespace);
                ReadSvcLvl(aXmlReader, aMessageInfo);
                ReadLclInstrm(aXmlReader, aMessageInfo);
                ReadSeqTp(aXmlReader, aMessageInfo);
                ReadCtgyPurp(aXmlReader, aMessageInfo);

                aXmlReader.ReadEndElement();
            }
        }

        internal void WriteInstrPrty(XmlWriter aXmlWriter)
        {
            // InstrPrty
            if (!string.IsNullOrEmpty(m_sInstrPrty))
            {
                aXmlWriter.WriteElementString("InstrPrty", m_sInstrPrty);
            }
        }

        internal void ReadInstrPrty(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // InstrPrty
            if (aXmlReader.IsStartElement("InstrPrty", aMessageInfo.XmlNamespace))
            {
                // Values read from XML go straight to the field, bypassing the trimming and checks
                // of the InstructionPriority setter; OnValidate is what catches conflicting pairs
                // afterwards.
                m_sInstrPrty = aXmlReader.ReadElementContentAsString();
            }
        }

        internal void WriteSvcLvl(XmlWriter aXmlWriter)
        {
            // SvcLvl
            if (!string.IsNullOrEmpty(m_sSvcLvlCd) || !string.IsNullOrEmpty(m_sSvcLvlPrtry))
            {
                aXmlWriter.WriteStartElement("SvcLvl");
                // SvcLvl-Cd
                if (!string.IsNullOrEmpty(m_sSvcLvlCd))
                {
                    aXmlWriter.WriteElementString("Cd", m_sSvcLvlCd);
                }
                // SvcLvl-Prtry
                if (!string.IsNullOrEmpty(m_sSvcLvlPrtry))
                {
                    aXmlWriter.WriteElementString("Prtry", m_sSvcLvlPrtry);
                }
                aXmlWriter.WriteEndElement();
            }
        }

        internal void ReadSvcLvl(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // SvcLvl
            if (aXmlReader.IsStartElement("SvcLvl", aMessageInfo.XmlNamespace))
            {
                aXmlReader.ReadStartElement();
                // SvcLvl-Cd
                if (aXmlReader.IsStartElement("Cd", aMessageInfo.XmlNamespace))
                {
                    m_sSvcLvlCd = aXmlReader.ReadElementContentAsString();
                }
                // SvcLvl-Prtry
                if (aXmlReader.IsStartElement("Prtry", aMessageInfo.XmlNamespace))
                {
                    m_sSvcLvlPrtry = aXmlReader.ReadElementContentAsString();
                }
                aXmlReader.ReadEndElement();
            }
        }

        internal void WriteLclInstrm(XmlWriter aXmlWriter)
        {
            // LclInstrm
            if (!string.IsNullOrEmpty(m_sLclInstrmCd) || !string.IsNullOrEmpty(m_sLclInstrmPrtry))
            {
                aXmlWriter.WriteStartElement("LclInstrm");
                // LclInstrm-Cd
                if (!string.IsNullOrEmpty(m_sLclInstrmCd))
                {
                    aXmlWriter.WriteElementString("Cd", m_sLclInstrmCd);
                }
                // LclInstrm-Prtry
                if (!string.IsNullOrEmpty(m_sLclInstrmPrtry))
                {
                    aXmlWriter.WriteElementString("Prtry", m_sLclInstrmPrtry);
                }
                aXmlWriter.WriteEndElement();
            }
        }

        internal void ReadLclInstrm(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // LclInstrm
            if (SepaUtil.ReadStartElement(aXmlReader, "LclInstrm", aMessageInfo.XmlNamespace))
            {
                if (aXmlReader.IsStartElement("Cd", aMessageInfo.XmlNamespace))
                {
                    m_sLclInstrmCd = aXmlReader.ReadElementContentAsString();
                }
                // LclInstrm-Prtry
                if (aXmlReader.IsStartElement("Prtry", aMessageInfo.XmlNamespace))
                {
                    m_sLclInstrmPrtry = aXmlReader.ReadElementContentAsString();
                }
                aXmlReader.ReadEndElement();
            }
        }

        internal void WriteSeqTp(XmlWriter aXmlWriter)
        {
            // SeqTp
            if (!string.IsNullOrEmpty(m_sSeqTp))
            {
                aXmlWriter.WriteElementString("SeqTp", m_sSeqTp);
            }
        }

        internal void ReadSeqTp(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // SeqTp
            if (aXmlReader.IsStartElement("SeqTp", aMessageInfo.XmlNamespace))
            {
                // Read as-is, so a value outside FRST, RCUR, OOFF and FNAL is kept here, although
                // the SequenceType setter would have rejected it.
                m_sSeqTp = aXmlReader.ReadElementContentAsString();
            }
        }

        internal void WriteCtgyPurp(XmlWriter aXmlWriter)
        {
            // CtgyPurp
            if (!string.IsNullOrEmpty(m_sCtgyPurpCd) || !string.IsNullOrEmpty(m_sCtgyPurpPrtry))
            {
                aXmlWriter.WriteStartElement("CtgyPurp");
                // CtgyPurp-Cd
                if (!string.IsNullOrEmpty(m_sCtgyPurpCd))
                {
                    aXmlWriter.WriteElementString("Cd", m_sCtgyPurpCd);
                }
                // CtgyPurp-Prtry
                if (!string.IsNullOrEmpty(m_sCtgyPurpPrtry))
                {
                    aXmlWriter.WriteElementString("Prtry", m_sCtgyPurpPrtry);
                }
                aXmlWriter.WriteEndElement();
            }
        }

        internal void ReadCtgyPurp(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
        {
            // CtgyPurp 
            if (aXmlReader.IsStartElement("CtgyPurp", aMessageInfo.XmlNamespace))
            {
                aXmlReader.ReadStartElement();
                // CtgyPurp-Cd
                if (aXmlReader.IsStartElement("Cd", aMessageInfo.XmlNamespace))
                {
                    // This overload also checks that the current element is Cd in the message
                    // namespace before reading its content.
                    m_sCtgyPurpCd = aXmlReader.ReadElementContentAsString("Cd", aMessageInfo.XmlNamespace);
                }
                // CtgyPurp-Prtry
                if (aXmlReader.IsStartElement("Prtry", aMessageInfo.XmlNamespace))
                {
                    m_sCtgyPurpPrtry = aXmlReader.ReadElementContentAsString("Prtry", aMessageInfo.XmlNamespace);
                }
                aXmlReader.ReadEndElement();
            }
        }
        #endregion

        // Private Members
        //-----------------------------------------------------------------------
        #region Private Members

        private void _Clear()
        {
            // Fields are reset to null rather than to empty strings; _IsEmpty treats both alike.
            m_sInstrPrty = null;
            m_sSvcLvlCd = null;
            m_sSvcLvlPrtry = null;
            m_sLclInstrmCd = null;
            m_sLclInstrmPrtry = null;
            m_sSeqTp = null;
            m_sCtgyPurpCd = null;
            m_sCtgyPurpPrtry = null;
        }

        private bool _IsEmpty()
        {
            // True only when all eight fields are null or empty. This controls whether
            // WritePmtTpInf writes anything and what IsEmpty reports.
            return string.IsNullOrEmpty(m_sInstrPrty) &&
                   string.IsNullOrEmpty(m_sSvcLvlCd) &&
                   string.IsNullOrEmpty(m_sSvcLvlPrtry) &&
                   string.IsNullOrEmpty(m_sLclInstrmCd) &&
                   string.IsNullOrEmpty(m_sLclInstrmPrtry) &&
                   string.IsNullOrEmpty(m_sSeqTp) &&
                   string.IsNullOrEmpty(m_sCtgyPurpCd) &&
                   string.IsNullOrEmpty(m_sCtgyPurpPrtry);
        }

        /// <summary>
        /// Each field holds a trimmed setter value or raw text read from XML, and null while unset.
        /// </summary>
        private string m_sInstrPrty;
        private string m_sSvcLvlCd;
        private string m_sSvcLvlPrtry;
        private string m_sLclInstrmCd;
        private string m_sLclInstrmPrtry;
        private string m_sSeqTp;
        private string m_sCtgyPurpCd;
        private string m_sCtgyPurpPrtry;
        #endregion
    }
}
