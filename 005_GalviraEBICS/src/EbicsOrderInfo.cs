/*
 * Holds the summary of an order (format, accounts, execution date, amount with currency and credit
 * flag, typed descriptions) and converts it to and from an OrderInfo element in the EBICS
 * namespace of a given version. BuildXml writes the fields in a fixed order: OrderFormat, each
 * AccountInfo, ExecutionDate, Amount, then each Description. ParseXml calls Clear first, so a
 * parsed instance keeps nothing from an earlier use, and then reads the same elements back.
 * Descriptions are stored as EbicsOrderInfoDescription values, each pairing a type string with a
 * non-empty text.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.EBICS
{
    public class EbicsOrderInfo : EbicsElement
    {
        /// <summary>
        /// The account and description lists are created once here and are only cleared afterwards,
        /// so AccountInfos never returns null.
        /// </summary>
        public EbicsOrderInfo()
        {
            m_vAccountInfos = new EbicsAccountInfos();
            m_vtDescriptions = new List<EbicsOrderInfoDescription>();
        }

        /// <summary>
        /// Resets to the state of a fresh instance. DateTime.MinValue and a null IsCredit mean "not
        /// set" and keep ExecutionDate and isCredit out of BuildXml, while Amount 0 is still
        /// written.
        /// </summary>
        public void Clear()
        {
            m_sOrderFormat = null;
            m_vAccountInfos.Clear();
            m_tExecutionDate = DateTime.MinValue;

            m_nAmount = 0;
            m_sCurrency = null;
            m_fIsCredit = null;

            m_vtDescriptions.Clear();
        }

        public string OrderFormat
        {
            get { return m_sOrderFormat;  }
            set { m_sOrderFormat = value; }
        }
        private string m_sOrderFormat;

        public EbicsAccountInfos AccountInfos
        {
            get { return m_vAccountInfos; }
        }
        private EbicsAccountInfos m_vAccountInfos;
   
        public DateTime ExecutionDate
        {
            get { return m_tExecutionDate;  }
            set { m_tExecutionDate = value; }
        }
        private DateTime m_tExecutionDate;

        public decimal Amount
        {
            get { return m_nAmount;  }
            set { m_nAmount = value; }
        }
        private decimal m_nAmount;

        public string Currency
        {
            get { return m_sCurrency;  }
            set { m_sCurrency = value; }
        }
        private string m_sCurrency;

        public bool? IsCredit
        {
            get { return m_fIsCredit;  }
            set { m_fIsCredit = value; }
        }
        /// <summary>
        /// Null means the credit/debit direction is unknown; BuildXml writes isCredit only when
        /// this holds a value.
        /// </summary>
        bool? m_fIsCredit;

        public void ClearDescriptions()
        {
            m_vtDescriptions.Clear();
        }

        public void AddDescription(EbicsOrderInfoDescription tDescription)
        {
            m_vtDescriptions.Add(tDescription);
        }

        /// <summary>
        /// Null or empty text is dropped without an error, but an empty type still makes the struct
        /// constructor throw ArgumentNullException.
        /// </summary>
        public void AddDescription(string sType, string sDescription)
        {
            if (!string.IsNullOrEmpty(sDescription))
            {
                AddDescription(new EbicsOrderInfoDescription(sType, sDescription));
            }
        }

        /// <summary>
        /// Returns a new array holding only the texts, in insertion order, without their types;
        /// changing the array does not touch this object.
        /// </summary>
        public string[] Descriptions
        {
            get
            {
                List<string> vsDescriptions = new List<string>(m_vtDescriptions.Count);
                foreach (EbicsOrderInfoDescription d in m_vtDescriptions)
                {
                    vsDescriptions.Add(d.Description);
                }
                return vsDescriptions.ToArray();
            }
        }

        /// <summary>
        /// ToArray copies the list, and the elements are structs with get-only properties, so
        /// callers cannot alter the stored descriptions through the result.
        /// </summary>
        public EbicsOrderInfoDescription[] TypedDescriptions
        {
            get { return m_vtDescriptions.ToArray(); }
        }
        
        /// <summary>
        /// Matching is an exact, case-sensitive string comparison; a type that never occurs gives
        /// an empty array, not null.
        /// </summary>
        public string[] GetDescriptions(string sType)
        {
            if (string.IsNullOrEmpty(sType))
            {
                throw new ArgumentNullException("sType");
            }
            List<string> vsDescriptions = new List<string>(m_vtDescriptions.Count);
            foreach (EbicsOrderInfoDescription d in m_vtDescriptions)
            {
                if (d.Type == sType)
                {
                    vsDescriptions.Add(d.Description);
                }
            }
            return vsDescriptions.ToArray();
        }
        
        private List<EbicsOrderInfoDescription> m_vtDescriptions;

        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            if (xmlDocument == null)
            {
                throw new ArgumentNullException();
            }
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlOrderInfo = xmlDocument.CreateElement("OrderInfo", sEbicsNamespace);

            // Mandatory specification, but we allow nulls
            EbicsUtil.AppendElement(xmlOrderInfo, "OrderFormat", sEbicsNamespace, m_sOrderFormat);

            // Add AccountInfos (if any)
            foreach (EbicsAccountInfo aAccountInfo in m_vAccountInfos)
            {
                XmlElement xmlAccounInfo = aAccountInfo.BuildXml(xmlDocument, nVersion);
                xmlOrderInfo.AppendChild(xmlAccounInfo);
            }

            // MinValue marks an unset date, so only later dates are written, formatted as
            // yyyy-MM-dd.
            if (m_tExecutionDate > DateTime.MinValue)
            {
                EbicsUtil.AppendElement(xmlOrderInfo, "ExecutionDate", 
                    sEbicsNamespace, XmlConvert.ToString(m_tExecutionDate, "yyyy-MM-dd"));
            }

            // Amount is always emitted; when no value was set it reads 0.
            XmlElement xmlAmount = xmlDocument.CreateElement("Amount", sEbicsNamespace);
            if (m_fIsCredit.HasValue)
            {
                // XmlConvert writes booleans as lowercase true or false.
                xmlAmount.SetAttribute("isCredit", XmlConvert.ToString(m_fIsCredit.Value));
            }
            if (m_sCurrency != null)
            {
                xmlAmount.SetAttribute("Currency", m_sCurrency);
            }
            xmlAmount.InnerText = XmlConvert.ToString(m_nAmount);
            xmlOrderInfo.AppendChild(xmlAmount);

            // Each description becomes its own Description element, with its type in the Type
            // attribute, in the order the descriptions were added.
            foreach (EbicsOrderInfoDescription d in m_vtDescriptions)
            {
                XmlElement xmlDescription = EbicsUtil.AppendElement(xmlOrderInfo, "Description",
                    sEbicsNamespace, d.Description);
                xmlDescription.SetAttribute("Type", d.Type);
            }
      
            return xmlOrderInfo;
        }
        
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            // Only the local name is checked; the namespace of the OrderInfo element itself is not
            // compared.
            if (xmlElement.LocalName != "OrderInfo")
            {
                throw new EbicsException("EbicsOrderInfo: Bad XML");
            }
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            Clear();

            m_sOrderFormat = EbicsUtil.GetElement(xmlElement, "OrderFormat", sEbicsNamespace, false);
            
            // Starts at the first AccountInfo child in the version's namespace and moves on with
            // EbicsUtil.NextSibling until that returns null.
            for (XmlElement xmlAccountInfo = xmlElement["AccountInfo", sEbicsNamespace]; 
                xmlAccountInfo != null;
                xmlAccountInfo = EbicsUtil.NextSibling(xmlAccountInfo))
            {
                EbicsAccountInfo aAccountInfo = new EbicsAccountInfo();
                aAccountInfo.ParseXml(xmlAccountInfo, nVersion);
                m_vAccountInfos.Add(aAccountInfo);
            }

            string sExecutionDate = EbicsUtil.GetElement(xmlElement,
                "ExecutionDate", sEbicsNamespace, false);
            // A missing or empty ExecutionDate leaves the MinValue set by Clear.
            if (!string.IsNullOrEmpty(sExecutionDate))
            {
                m_tExecutionDate = EbicsUtil.ParseDate(sExecutionDate);
            }
            
            XmlElement xmlAmount = xmlElement["Amount", sEbicsNamespace];
            if (xmlAmount != null)
            {
                string sAmount = xmlAmount.InnerText;
                if (!string.IsNullOrEmpty(sAmount))
                {
                    // An empty Amount text keeps the 0 set by Clear; non-numeric text makes
                    // XmlConvert throw FormatException.
                    m_nAmount = XmlConvert.ToDecimal(sAmount);
                }
                // GetAttribute returns an empty string, not null, when Currency is absent, so a
                // parsed object without the attribute holds an empty currency.
                m_sCurrency = xmlAmount.GetAttribute("Currency");
                string sIsCredit = xmlAmount.GetAttribute("isCredit");
                if (!string.IsNullOrEmpty(sIsCredit))
                {
                    // XmlConvert.ToBoolean accepts true, false, 1 and 0; anything else throws
                    // FormatException.
                    m_fIsCredit = XmlConvert.ToBoolean(sIsCredit);
                }
            }
        
   
            for (XmlElement xmlDescription = xmlElement["Description", sEbicsNamespace]; 
                xmlDescription != null;
                xmlDescription = EbicsUtil.NextSibling(xmlDescription))
            {
                string sDescription = xmlDescription.InnerText;
                if (!string.IsNullOrEmpty(sDescription))
                {
                    // A Description without a Type attribute yields an empty string here, which
                    // the EbicsOrderInfoDescription constructor rejects with
                    // ArgumentNullException.
                    string sType = xmlDescription.GetAttribute("Type");
                    AddDescription(sType, sDescription);
                }
            }
        }
    }
    
    /// <summary>
    /// An immutable pair of description type and text; the constructor requires both to be
    /// non-empty. The three constants are the type values this code defines.
    /// </summary>
    public struct EbicsOrderInfoDescription
    {
        public EbicsOrderInfoDescription(string sType, string sDescription)
        {
            if (string.IsNullOrEmpty(sType))
            {
                throw new ArgumentNullException("sType");
            }
            if (string.IsNullOrEmpty(sDescription))
            {
                throw new ArgumentNullException("sDescription");
            }
            Type = sType;
            Description = sDescription;
        }

        public String Type
        {
            get;
        }

        public String Description
        {
            get;
        }

        public const string TYPE_COMMENT = "Comment";
        public const string TYPE_PURPOSE = "Purpose";
        public const string TYPE_DETAILS = "Details";
    }

}
