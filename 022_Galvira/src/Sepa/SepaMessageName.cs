using System;
using System.Collections.Generic;

namespace Galvira.Sepa {
    /// <summary>
    /// Mögliche Namen von SEPA-Nachrichtenformaten von Firmen an Banken, bzw. Bankserver an Firmmenserver: 
    /// 
    /// pain.001 Credit-Transfer
    /// pain.002 Payment Status Report
    /// pain.008 Direct-Debit
    /// camt.052 Bank To Customer Account Report
    /// camt.053 Bank To Customer Statement
    /// camt.054 Bank To Customer Debit Credit Notification
    /// </summary>
    public static class SepaMessageName {
        #region Funktionen

        /// <summary>
        /// Ermittelt den Message-Namen zum Message-Type.
        /// </summary>
        /// <param name="nMessageType">Nachrichtentyp (SepaMessageType).</param>
        /// <returns>In der SEPA-Spezifikation gültiger Wert für die Information des Nachrichtentyps.</returns>
        public static string GetMessageName(SepaMessageType nMessageType) {
            // Every type not listed here, including SepaMessageType.Null, has no message name and
            // yields null.
            switch (nMessageType) {
                case SepaMessageType.CreditTransferPaymentInitiation:
                    return "pain.001";
                case SepaMessageType.PaymentStatusReport:
                    return "pain.002";
                case SepaMessageType.DirectDebitPaymentInitiation:
                    return "pain.008";
                case SepaMessageType.BankToCustomerAccountReport:
                    return "camt.052";
                case SepaMessageType.BankToCustomerStatement:
                    return "camt.053";
                case SepaMessageType.BankToCustomerDebitCreditNotification:
                    return "camt.054";
            }

            // Callers must handle null, because unknown types do not throw.
            return null;
        }

        /// <summary>
        /// Ermittelt den Nachrichtentyp anhand der Nachrichteninformation (Message-Name).
        /// </summary>
        /// <param name="sMessageName">Nachrichteninformation.</param>
        /// <returns>Der zur Nachrichteninformation gültige Nachrichtentyp.</returns>
        public static SepaMessageType GetMessageType(string sMessageName) {
            // Matching is exact and case-sensitive; "PAIN.001", a name with spaces, null or any
            // other string maps to SepaMessageType.Null.
            switch (sMessageName) {
                case "pain.001":
                    return SepaMessageType.CreditTransferPaymentInitiation;
                case "pain.002":
                    return SepaMessageType.PaymentStatusReport;
                case "pain.008":
                    return SepaMessageType.DirectDebitPaymentInitiation;
                case "camt.052":
                    return SepaMessageType.BankToCustomerAccountReport;
                case "camt.053":
                    return SepaMessageType.BankToCustomerStatement;
                case "camt.054":
                    return SepaMessageType.BankToCustomerDebitCreditNotification;
            }

            return SepaMessageType.Null;
        }
        #endregion
    }

    /// <summary>
    /// Container für Summe über Transaktionen pro Buchungsstatus.
    /// </summary>
    public class SepaNumberOfTransactionsPerStatus : SepaObject {
        #region Member-Variable
        /// <summary>
        /// Anzahl Transaktionen.
        /// </summary>
        private int m_nDtldNbOfTxs;

        /// <summary>
        /// Transaktionsstatus, 4 Zeichen.
        /// </summary>
        private string m_sDtldSts;

        /// <summary>
        /// Kontrollsumme der übermittelten Zahlungsaufträge bei SEPA-Datenstruktur, Zeicheneingabe = 18d.2 (also 17 Vorkommastellen, 2 Nachkommastellen).
        /// </summary>
        private decimal m_nDtldCtrlSum;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public SepaNumberOfTransactionsPerStatus()
            : base("NbOfTxsPerSts", true) {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Anzahl der Transaktionen.
        /// Pflicht: Wenn SepaNumberOfTransactionsPerStatus vorhanden ist, dann muss DetailedNumberOfTransactions gefüllt werden.
        /// </summary>
        public int DetailedNumberOfTransactions {
            get {
                return m_nDtldNbOfTxs;
            }
            set {
                // Negative counts are rejected; zero is allowed and, together with an empty status
                // and a zero sum, marks the object as empty.
                if (value < 0) {
                    throw new ArgumentException();
                }

                m_nDtldNbOfTxs = value;
            }
        }

        /// <summary>
        /// Transaktionsstatus.
        /// Pflicht: Wenn SepaNumberOfTransactionsPerStatus vorhanden ist, dann muss DetailedStatus gefüllt werden.    
        /// </summary>
        public string DetailedStatus {
            get {
                return m_sDtldSts;
            }
            set {
                // The value is trimmed before checking, so " ACSC " is stored as "ACSC"; null or
                // empty after trimming is accepted and stored, which leaves the status unset.
                string sStatus = SepaUtil.Trim(value);

                if (!string.IsNullOrEmpty(sStatus)) {
                    // A non-empty status must be exactly 4 characters after trimming and pass the
                    // charset check; anything else throws and leaves the old value in place.
                    if (sStatus.Length != 4) {
                        throw new ArgumentException();
                    }

                    if (!SepaUtil.CheckCharset(sStatus)) {
                        throw new ArgumentException();
                    }
                }

                m_sDtldSts = sStatus;
            }
        }

        /// <summary>
        /// Kontrollsumme Berträge der Transaktionen.
        /// Kann Null sein.
        /// </summary>
        public decimal DetailedControlSum {
            get {
                return m_nDtldCtrlSum;
            }
            set {
                // Zero is allowed and means the sum is left out of the XML; only negative values
                // are rejected.
                if (value < decimal.Zero) {
                    throw new ArgumentException();
                }

                m_nDtldCtrlSum = value;
            }
        }
        #endregion

        #region überschriebene Funktionen
        /// <summary>
        /// Löscht das Objekt auf den Status "neu erzeugt".
        /// </summary>
        public override void Clear() {
            // Resets to the same values IsEmpty tests for, so a cleared object always reports
            // itself as empty.
            m_nDtldNbOfTxs = 0;
            m_sDtldSts = null;
            m_nDtldCtrlSum = decimal.Zero;
        }

        /// <summary>
        /// true, wenn das Element im Nachrichtenformat frei gelassen werden kann, da es optional ist und keinen Informationswert hat.
        /// Wird z.B. verwendet, um anzuzeigen, daß ein Element im Zahlungsverkehrsaufruf (Request) nicht gesetzt wurde.
        /// </summary>
        public override bool IsEmpty {
            get {
                // All three fields must be at their Clear values for the block to count as empty;
                // any count, status or sum above zero makes it non-empty.
                return (m_nDtldNbOfTxs == 0)
                    && (string.IsNullOrEmpty(m_sDtldSts))
                    && (m_nDtldCtrlSum == decimal.Zero);
            }
        }

        /// <summary>
        /// Validiert ein Objekt dahingehend, ob es nach SEPA-Spezifikation erlaubt ist.
        /// </summary>
        /// <param name="vErrors">Liste der Validierungsfehler.</param>
        /// <param name="sPath">XML-Pfad des aktuellen Objektes.</param>
        protected override void OnValidate(ICollection<SepaException> vErrors, string sPath) {
        }

        /// <summary>
        /// XML-Daten im SEPA-Format in aXmlWriter schreiben.
        /// </summary>
        /// <param name="aXmlWriter">XML-Writer.</param>
        /// <param name="aMessageInfo">(Optionale) Nachrichten-Information, wird für Namespace benutzt.</param>
        protected override void OnWriteXml(System.Xml.XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo) {
            aXmlWriter.WriteElementString("DtldNbOfTxs", System.Xml.XmlConvert.ToString(m_nDtldNbOfTxs));
            // DtldSts is written as it stands, even when it is null or empty, because the element
            // is required inside this block.
            aXmlWriter.WriteElementString("DtldSts", m_sDtldSts);

            // A zero control sum is treated as absent and not written, so zero and "not set"
            // cannot be told apart in the output; positive values are written with two decimals.
            if (m_nDtldCtrlSum > decimal.Zero) {
                aXmlWriter.WriteElementString("DtldCtrlSum", SepaUtil.ConvertAmount(m_nDtldCtrlSum, 2));
            }
        }

        /// <summary>
        /// Daten im SEPA-Format aus aXmlReader lesen.
        /// </summary>
        /// <param name="aXmlReader">XML-Reader.</param>
        /// <param name="aMessageInfo">(Optionale) Nachrichten-Information, wird für Namespace benutzt.</param>
        protected override void OnReadXml(System.Xml.XmlReader aXmlReader, SepaMessageInfo aMessageInfo) {
            // Reading order is fixed: DtldNbOfTxs and DtldSts must come first and in this order,
            // and only then may an optional DtldCtrlSum follow; a missing or misplaced required
            // element makes the reader call throw.
            m_nDtldNbOfTxs = aXmlReader.ReadElementContentAsInt("DtldNbOfTxs", aMessageInfo.XmlNamespace);
            m_sDtldSts = aXmlReader.ReadElementContentAsString("DtldSts", aMessageInfo.XmlNamespace);

            // Optional innerhalb Block: 
            if (aXmlReader.IsStartElement("DtldCtrlSum", aMessageInfo.XmlNamespace)) {
                m_nDtldCtrlSum = aXmlReader.ReadElementContentAsDecimal();

                // Fields are set directly here, bypassing the property checks, so a negative sum
                // from the XML is rejected by this explicit test instead.
                if (m_nDtldCtrlSum < decimal.Zero) {
                    throw new SepaException(SepaExceptionCode.InvalidElement);
                }
            }
        }
        #endregion
    }
}
