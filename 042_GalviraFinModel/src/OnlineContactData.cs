/*
 * Holds an online contact's identity fields and a free-form set of named attributes, and persists
 * them as XML through the Persist base. Each setter normalizes its input and marks the object
 * dirty only when the stored value really changes. Outside an update block that change is saved at
 * once, and Save writes only when dirty. BeginUpdate and EndUpdate nest through a counter, so a
 * batch of changes is saved once when the outermost EndUpdate runs. Reading XML assigns fields
 * directly without marking dirty, and any unrecognized child element is kept as an attribute, so
 * it is written back on the next save.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Galvira.Crypto;

namespace Galvira.FinModel {
    //##################################################################################
    public class OnlineContactData : Persist {
        /// <summary>
        /// Set by a setter or SetAttribute when a value changes, and cleared only after base.Save
        /// succeeds, so a failed save leaves it set and the next flush tries again.
        /// </summary>
        private bool m_fDirty;
        /// <summary>
        /// Depth of open BeginUpdate calls; while it is above zero, changes mark the object dirty
        /// but are not saved.
        /// </summary>
        private int m_nLockCount;

        private Guid m_tContactGuid;
        private string m_sContactName;
        private string m_sCountryCode;
        private string m_sBankCode;
        private string m_sUserID;
        private string m_sCustomerID;
        private string m_sInternet;
        private Dictionary<string, string> m_vAttributes;

        //----------------------------------------------------------------------------------
        public OnlineContactData(Model aModel) : base(aModel, PersistFormat.Xml) {
            // Generated for each new instance; OnReadXml replaces it only when the XML contains a
            // ContactGuid element.
            m_tContactGuid = CryUtil.GenerateGuid();
            m_vAttributes = new Dictionary<string, string>();
        }

        //----------------------------------------------------------------------------------
        public Guid ContactGuid {
            get { return m_tContactGuid; }
        }

        //----------------------------------------------------------------------------------
        public string ContactName {
            get { return m_sContactName; }
            set {
                // The comparison uses the normalized value, so assigning text that normalizes to
                // the current value neither marks dirty nor saves.
                string sContactName = Model.Trim(value);
                if (m_sContactName != sContactName) {
                    m_sContactName = sContactName;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string CountryCode {
            get { return m_sCountryCode; }
            set {
                string sCountryCode = Model.Trim(value);
                if (m_sCountryCode != sCountryCode) {
                    m_sCountryCode = sCountryCode;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string BankCode {
            get { return m_sBankCode; }
            set {
                // Unlike the other string properties, BankCode is normalized with Squeeze rather
                // than Trim.
                string sBankCode = Model.Squeeze(value);
                if (m_sBankCode != sBankCode) {
                    m_sBankCode = sBankCode;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string UserID {
            get { return m_sUserID; }
            set {
                string sUserID = Model.Trim(value);
                if (m_sUserID != sUserID) {
                    m_sUserID = sUserID;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string CustomerID {
            get { return m_sCustomerID; }
            set {
                string sCustomerID = Model.Trim(value);
                if (m_sCustomerID != sCustomerID) {
                    m_sCustomerID = sCustomerID;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string Internet {
            get { return m_sInternet; }
            set {
                string sInternet = Model.Trim(value);
                if (m_sInternet != sInternet) {
                    m_sInternet = sInternet;
                    _SetDirty();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string GetAttribute(string sName) {
            string sValue;
            // TryGetValue leaves sValue null when the name is absent, so a missing attribute reads
            // as null.
            m_vAttributes.TryGetValue(sName, out sValue);
            return sValue;
        }

        //----------------------------------------------------------------------------------
        public void SetAttribute(string sName, string sValue) {
            sValue = Model.Trim(sValue);
            // A value that Model.Trim turns into null removes the attribute instead of storing it,
            // and removing a name that isn't present changes nothing and does not mark dirty.
            if (sValue != null) {
                // A null current value counts as different, so a new name is always stored, while
                // setting the same value again causes no save.
                if (GetAttribute(sName) != sValue) {
                    m_vAttributes[sName] = sValue;
                    _SetDirty();
                }
            } else if (m_vAttributes.ContainsKey(sName)) {
                m_vAttributes.Remove(sName);
                _SetDirty();
            }
        }

        //----------------------------------------------------------------------------------
        protected override void OnReadXml(XmlReader aXmlReader) {
            // Fields are reset first so elements absent from the file end up null rather than
            // keeping earlier values.
            m_sContactName = null;
            m_sCountryCode = null;
            m_sBankCode = null;
            m_sUserID = null;
            m_sCustomerID = null;
            m_sInternet = null;
            m_vAttributes.Clear();

            // Fields are assigned directly rather than through the setters, so loading neither
            // marks the object dirty nor triggers a save.
            aXmlReader.ReadStartElement("Contact");
            while (aXmlReader.IsStartElement()) {
                string sElementName = aXmlReader.LocalName;
                // ReadElementContentAsString consumes the whole element and leaves the reader on
                // the next sibling, so the loop advances without an explicit Read.
                string sContent = aXmlReader.ReadElementContentAsString();
                switch (sElementName) {
                    case "ContactName" :
                        m_sContactName = sContent;
                        break;
                    case "CountryCode" :
                        m_sCountryCode = sContent;
                        break;
                    case "BankCode" :
                        m_sBankCode = sContent;
                        break;
                    case "UserID" :
                        m_sUserID = sContent;
                        break;
                    case "CustomerID" :
                        m_sCustomerID = sContent;
                        break;
                    case "Internet" :
                        m_sInternet = sContent;
                        break;
                    case "ContactGuid":
                        // The Guid constructor throws on text that isn't a valid GUID, which stops
                        // the read partway through.
                        m_tContactGuid = new Guid(sContent);
                        break;
                    default :
                        // Unrecognized elements become attributes keyed by element name, which is
                        // how attributes written by OnWriteXml come back; for example, an element
                        // Branch with content 12 makes GetAttribute("Branch") return "12".
                        m_vAttributes[sElementName] = sContent;
                        break;
                }
            }
            aXmlReader.ReadEndElement();
        }

        //----------------------------------------------------------------------------------
        protected override void OnWriteXml(XmlWriter aXmlWriter) {
            aXmlWriter.WriteStartElement("Contact");
            // Null fields are left out, and the reset in OnReadXml turns a missing element back
            // into null, so null survives a round trip.
            if (m_sContactName != null) {
                aXmlWriter.WriteElementString("ContactName", m_sContactName);
            }
            if (m_sCountryCode != null) {
                aXmlWriter.WriteElementString("CountryCode", m_sCountryCode);
            }
            if (m_sBankCode != null) {
                aXmlWriter.WriteElementString("BankCode", m_sBankCode);
            }
            if (m_sUserID != null) {
                aXmlWriter.WriteElementString("UserID", m_sUserID);
            }
            if (m_sCustomerID != null) {
                aXmlWriter.WriteElementString("CustomerID", m_sCustomerID);
            }
            if (m_sInternet != null) {
                aXmlWriter.WriteElementString("Internet", m_sInternet);
            }
            // Written in every case so the contact keeps its identity across a save and load;
            // OnReadXml does not depend on element order.
            aXmlWriter.WriteElementString("ContactGuid", ContactGuid.ToString());
            foreach (KeyValuePair<string, string> aPair in m_vAttributes) {
                // Each attribute name is written as an element name, so OnReadXml's default branch
                // can restore it.
                aXmlWriter.WriteElementString(aPair.Key, aPair.Value);
            }
            aXmlWriter.WriteEndElement();
        }

        //----------------------------------------------------------------------------------
        public override bool Save() {
            // Not being dirty counts as success; for example, calling Save right after a
            // successful save returns true without writing anything.
            bool fSaved = true;
            if (m_fDirty) {
                fSaved = base.Save();
                if (fSaved) {
                    m_fDirty = false;
                }
            }
            return fSaved;
        }

        //----------------------------------------------------------------------------------
        public void BeginUpdate() {
            // Each call must be paired with EndUpdate, or changes stay unsaved because the count
            // never returns to zero.
            m_nLockCount++;
        }

        //----------------------------------------------------------------------------------
        public void EndUpdate() {
            // Only the outermost EndUpdate flushes; with two BeginUpdate calls, the first
            // EndUpdate takes the count from 2 to 1 and saves nothing, and the second takes it
            // from 1 to 0 and saves every change once.
            if (--m_nLockCount == 0) {
                _Flush();
            }
        }

        //----------------------------------------------------------------------------------
        private void _SetDirty() {
            m_fDirty = true;
            // Outside an update block, every change is saved immediately.
            if (m_nLockCount == 0) {
                _Flush();
            }
        }

        //----------------------------------------------------------------------------------
        private void _Flush() {
            // Save checks m_fDirty too; this check only avoids an unneeded call.
            if (m_fDirty) {
                Save();
            }
        }
    }
}
