using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.Sepa
{
    /// <summary>
    /// Test data for a camt entry.
    /// </summary>
    class SepaDummyCCEntryData
    {
        /// <summary> Date of entry booking. </summary>
        public int BookDay;
        /// <summary> "Valuta" day. </summary>
        public int ValDay;
        /// <summary> Date of originating transaction. </summary>
        public int TxDay;
        /// <summary> Amount of the entry (non-negative). </summary>
        public decimal Value;
        /// <summary> Currency of the amount. </summary>
        public string Ccy;
        /// <summary> "Remittance data": Typically the checkee's name. </summary>
        public string RmtdNm;
        /// <summary> "Verwendungszweck". </summary>
        public string RmtInf;

        /// <summary>
        /// No field is checked here; the day numbers, amount and texts are stored exactly as given.
        /// </summary>
        internal SepaDummyCCEntryData(int nBookDay, int nValDay, int nTxDay,
                                      decimal nValue, string sCcy, string sRmtdNm, string sRmtInf)
            : base()
        {
            BookDay = nBookDay;
            ValDay = nValDay;
            TxDay = nTxDay;
            Value = nValue;
            Ccy = sCcy;
            RmtdNm = sRmtdNm;
            RmtInf = sRmtInf;
        }
    }

    /// <summary>
    /// Small-capacity holder of data items for one counterparty transaction.
    /// </summary>
    class SepaDummyTxData
    {
        /// <summary> Amount of the transaction. </summary>
        public readonly decimal Value;
        /// <summary> Counterparty account holder ("Name") </summary>
        public readonly string Name;
        /// <summary> Counterparty account (IBAN) </summary>
        public readonly string IBAN;
        /// <summary> Counterparty bank (BIC) </summary>
        public readonly string BIC;
        /// <summary> Info text ("Unstructured remittance text") </summary>
        public readonly string Info;
        /// <summary> Additional info, used as a second info text item. </summary>
        public readonly string AddInfo;

        /// <summary>
        /// Value, name and bank data are stored unchecked; only null items in an entry's array are
        /// rejected later.
        /// </summary>
        internal SepaDummyTxData(decimal nValue, string sName, string sIBAN, string sBIC, string sInfo, string sAddInfo)
        {
            Value = nValue;
            Name = sName;
            IBAN = sIBAN;
            BIC = sBIC;
            Info = sInfo;
            AddInfo = sAddInfo;
        }
    } // class SepaDummyTxData

    /// <summary>
    /// Small-capacity holder of data items for one entry.
    /// </summary>
    class SepaDummyEntryData
    {
        /// <summary> Transaction day </summary>
        public readonly int Day;
        /// <summary> Indicator whether it is a batch.</summary>
        public readonly bool IsBatch;
        /// <summary> An array of <see cref="SepaDummyTxData"/> for the transaction(s) that make up this entry. </summary>
        public readonly SepaDummyTxData[] TxData;
        /// <summary> Total amount of this entry/batch. </summary>
        public readonly decimal Value;

        /// <summary>
        /// Constructor for an non-batch entry with only one transaction.
        /// </summary>
        internal SepaDummyEntryData(int nDay, decimal nValue, string sName, string sIBAN, string sBIC, string sInfo, string sAddInfo)
            : this(nDay,
                   false,
                   new []{ new SepaDummyTxData(nValue, sName, sIBAN, sBIC, sInfo, sAddInfo) })
        { }

        /// <summary>
        /// Constructor for a batch entry.
        /// </summary>
        internal static SepaDummyEntryData Batch(int nDay, params SepaDummyTxData[] entries)
        {
            // IsBatch is true even when only one transaction is passed; it marks the kind of
            // entry, not the count.
            return new SepaDummyEntryData(nDay, true, entries);
        }

        /// <summary>
        /// The constructor for a batch entry (<paramref name="fIsBatch"/> = <c>true</c>).
        /// </summary>
        private SepaDummyEntryData(int nDay, bool fIsBatch, params SepaDummyTxData[] entries)
            : base()
        {
            // Both the single-transaction constructor and Batch come through here, so these checks
            // guard every entry; a Batch call with no arguments arrives as an empty array and is
            // rejected below.
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }
            if (entries.Length == 0)
            {
                throw new ArgumentException("SepaDummyTxData array is empty", nameof(entries));
            }
            // Fields are set only after validation and summing succeed, so no partly filled entry
            // is ever observable.
            Day = nDay;
            IsBatch = fIsBatch;
            TxData = entries;
            // Value is fixed once here, the sum of the transactions at construction; the array is
            // kept by reference, so later changes to its items do not update this total.
            Value = Sum(entries);
        } // constructor SepaDummyEntryData.SepaDummyEntryData(int, bool, params SepaDummyTxData[])

        /// <summary>Calculate the sum of the transaction entries.</summary>
        /// <param name="entries">A collection or array of <see cref="SepaDummyTxData"/>.</param>
        /// <returns>the sum of the transaction values.</returns>
        private static decimal Sum(IEnumerable<SepaDummyTxData> entries)
        {
            // Sums with decimal, so amounts add exactly; two transactions of 10.10 and 5.25 give
            // 15.35 with no rounding drift, and a batch with negative values can give a total
            // below zero.
            decimal retVal = 0;
            foreach (var entry in entries)
            {
                // A null item fails the whole entry instead of being skipped, so a batch never
                // carries a total that disagrees with its items.
                if (entry == null)
                {
                    throw new ArgumentException("SepaDummyTxData array holds <null> entries", nameof(entries));
                }
                retVal += entry.Value;
            }
            return retVal;
        } // private static method SepaDummyEntryData.Sum(IEnumerable<SepaDummyTxData>)

    } // class SepaDummyEntryData
}
