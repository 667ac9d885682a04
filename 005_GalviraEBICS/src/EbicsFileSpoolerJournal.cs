/*
 * Holds the journal of one outbox folder: the date and result of the last protocol fetch, plus a
 * list of entries matched by order ID. It is persisted as XML in a .journal file in that outbox.
 * LoadJournal and SaveJournal go through the spooler folder's OpenRead and OpenWrite, so the
 * journal follows the same key handling as other outbox files. ProcessProtocolData merges fetched
 * protocol entries into the journal entries with matching order IDs and reports whether any of
 * them changed. ParseXml resets the object before filling it, so loading replaces the contents
 * rather than merging.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace Galvira.EBICS
{
    public class EbicsFileSpoolerJournal : EbicsElement
    {
        public EbicsFileSpoolerJournal()
        {
        }

        /// <summary>
        /// Load and save both build the name here, so they address the same file. OpenWrite still
        /// sets the name's IsEncrypted from the spooler's protection state.
        /// </summary>
        internal static EbicsFileName ProduceJournalFileName(EbicsFileSpoolerFolder aSpoolerFolder)
        {
            return new EbicsFileName(".journal", true, aSpoolerFolder.IsProtected);
        }

        /// <summary>
        /// A missing journal file is not an error: an empty journal is returned, with no date, no
        /// result and no entries.
        /// </summary>
        public static EbicsFileSpoolerJournal LoadJournal(EbicsFileSpoolerFolder aSpoolerFolder,
            EbicsFileFolder aOutboxFolder)
        {
            if (aSpoolerFolder == null) {
                throw new ArgumentNullException("aSpoolerFolder");
            }
            if (aOutboxFolder == null) {
                throw new ArgumentNullException("aOutboxFolder");
            }
            EbicsFileSpoolerJournal aFolderJournal = new EbicsFileSpoolerJournal();
            EbicsFileName aFileName = ProduceJournalFileName(aSpoolerFolder);
            if (aOutboxFolder.FileExists(aFileName)) {
                using (Stream aInputStream = aSpoolerFolder.OpenRead(aOutboxFolder, aFileName)) {
                    aFolderJournal.Load(aInputStream, EbicsVersion.H005);
                }
            }
            return aFolderJournal;
        }

        /// <summary>
        /// Rewrites the whole file; OpenWrite removes any existing journal before the new content
        /// is written.
        /// </summary>
        public void SaveJournal(EbicsFileSpoolerFolder aSpoolerFolder, EbicsFileFolder aOutboxFolder)
        {
            EbicsFileName aFileName = ProduceJournalFileName(aSpoolerFolder);
            using (Stream aOutputStream = aSpoolerFolder.OpenWrite(aOutboxFolder, aFileName)) {
                this.Save(aOutputStream, EbicsVersion.H005);
            }
        }

        public DateTime LastProtocolDate
        {
            get { return m_tLastProtocolDate; }
            // Only the date part is kept, so a value at 14:30 on some day is stored as midnight of
            // that day.
            internal set { m_tLastProtocolDate = value.Date; }
        }

        public EbicsFileTransferResult LastProtocolResult
        {
            get { return m_aLastProtocolResult; }
            internal set { m_aLastProtocolResult = value; }
        }

        public EbicsFileSpoolerJournalEntry[] JournalEntries
        {
            // Returns a copy, so changes to the array do not reach the journal; AddJournalEntry is
            // the way to add.
            get { return m_vJournalEntries.ToArray(); }
        }

        public void AddJournalEntry(EbicsFileSpoolerJournalEntry aJournalEntry)
        {
            m_vJournalEntries.Add(aJournalEntry);
        }

        /// <summary>
        /// Linear scan that returns the first entry whose order ID is equal under ordinal,
        /// case-sensitive string comparison. A null or empty ID returns null before the scan.
        /// </summary>
        public EbicsFileSpoolerJournalEntry FindJournalEntry(string sOrderID)
        {
            if (String.IsNullOrEmpty(sOrderID)) {
                return null;
            }
            foreach (EbicsFileSpoolerJournalEntry aJournalEntry in m_vJournalEntries) {
                if (aJournalEntry.OrderID == sOrderID) {
                    return aJournalEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Protocol entries with no order ID, or with one the journal does not hold, are skipped.
        /// The result is true if at least one journal entry reported a change from
        /// AdoptProtocolEntry. A null entry list counts as no change.
        /// </summary>
        public bool ProcessProtocolData(EbicsOrderProtocol aOrder)
        {
            if (aOrder == null) {
                throw new ArgumentNullException("aOrder");
            }
            if (aOrder.ProtocolEntries == null) {
                return false;
            }
            bool fJournalUpdated = false;
            foreach (EbicsProtocolEntry aProtocolEntry in aOrder.ProtocolEntries) {
                if (!String.IsNullOrEmpty(aProtocolEntry.OrderID)) {
                    EbicsFileSpoolerJournalEntry aJournalEntry;
                    aJournalEntry = FindJournalEntry(aProtocolEntry.OrderID);
                    if (aJournalEntry != null) {
                        if (aJournalEntry.AdoptProtocolEntry(aProtocolEntry)) {
                            fJournalUpdated = true;
                        }
                    }
                }
            }
            return fJournalUpdated;
        }

        /// <summary>
        /// Restores the state of a newly constructed journal; DateTime.MinValue is the value
        /// BuildXml treats as having no date.
        /// </summary>
        internal void Clear()
        {
            m_tLastProtocolDate = DateTime.MinValue;
            m_aLastProtocolResult = null;
            m_vJournalEntries.Clear();
        }

        // =========================== XML ================================

        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            string sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlElement = xmlDocument.CreateElement("EbicsFileSpoolerJournal", sNamespace);
            // Each optional part is written only when set, so ParseXml reads an absent element as
            // not set.
            if (m_tLastProtocolDate != DateTime.MinValue) {
                string sLastProtocolDate = EbicsUtil.FormatDate(m_tLastProtocolDate);
                EbicsUtil.AppendElement(xmlElement, "LastProtocolDate", sNamespace, sLastProtocolDate);
            }
            if (m_aLastProtocolResult != null) {
                XmlElement xmlLastProtocolResult = m_aLastProtocolResult.BuildXml(xmlDocument, nVersion);
                xmlElement.AppendChild(xmlLastProtocolResult);
            }
            if (m_vJournalEntries.Count > 0) {
                XmlElement xmlJournalEntries = xmlDocument.CreateElement("JournalEntries", sNamespace);
                xmlElement.AppendChild(xmlJournalEntries);
                foreach (EbicsFileSpoolerJournalEntry aJournalEntry in m_vJournalEntries) {
                    XmlElement xmlJournalEntry = aJournalEntry.BuildXml(xmlDocument, nVersion);
                    xmlJournalEntries.AppendChild(xmlJournalEntry);
                }
            }
            return xmlElement;
        }

        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            // Clearing first makes a reused journal hold only what this element contains.
            Clear();
            string sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            string sLastProtocolDate;
            sLastProtocolDate = EbicsUtil.GetElement(xmlElement, "LastProtocolDate", sNamespace, false);
            if (!String.IsNullOrEmpty(sLastProtocolDate)) {
                // Assigned to the field directly, so the setter's truncation to the date part does
                // not run here.
                m_tLastProtocolDate = EbicsUtil.ParseDate(sLastProtocolDate);
            }
            XmlElement xmlLastProtocolResult = xmlElement["EbicsFileTransferResult", sNamespace];
            if (xmlLastProtocolResult != null) {
                m_aLastProtocolResult = new EbicsFileTransferResult();
                m_aLastProtocolResult.ParseXml(xmlLastProtocolResult, nVersion);
            }
            XmlElement xmlJournalEntries = xmlElement["JournalEntries", sNamespace];
            if (xmlJournalEntries != null) {
                // Starts at the first journal entry element and moves through
                // EbicsUtil.NextSibling until it returns null, adding one parsed entry per step.
                for (XmlElement xmlJournalEntry = xmlJournalEntries["EbicsFileSpoolerJournalEntry", sNamespace];
                    xmlJournalEntry != null; xmlJournalEntry = EbicsUtil.NextSibling(xmlJournalEntry)) {
                    EbicsFileSpoolerJournalEntry aJournalEntry = new EbicsFileSpoolerJournalEntry();
                    aJournalEntry.ParseXml(xmlJournalEntry, nVersion);
                    m_vJournalEntries.Add(aJournalEntry);
                }
            }
        }

        private DateTime m_tLastProtocolDate;
        private EbicsFileTransferResult m_aLastProtocolResult;
        private List<EbicsFileSpoolerJournalEntry> m_vJournalEntries
            = new List<EbicsFileSpoolerJournalEntry>();
    }
}
