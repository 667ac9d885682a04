/*
 * Maps a transaction code string and a credit or debit direction to a fixed table entry. Each
 * entry holds a domain, family and subfamily code triple, optional purpose codes and a display
 * name. The static constructor builds two lists, one per direction, by routing every entry through
 * _Add, and no shown code changes them afterwards. FindBTC picks the list for the requested
 * direction, binary-searches it by code with GVCComparer and steps back to the first entry of that
 * code. It then scans that code's run for a matching purpose code and falls back to the run's
 * first entry. The binary search works only because each list is filled in ascending code order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Sepa
{
    /// <summary>
    /// Provides information about a bank transaction code.
    /// </summary>
    public class SepaBTC
    {
        /// <summary>
        /// Credit-side entries in the order _Add appended them. They must stay in ascending GVCode
        /// order under GVCComparer so that _FindFirstGVC can binary-search the list, and entries
        /// that share a code sit next to each other in table order.
        /// </summary>
        private static List<SepaBTC> g_vCreditBTCs;
        /// <summary>
        /// Debit-side counterpart with the same ordering rule. A code such as "079" appears in both
        /// lists as two separate entries with different triples, and the indicator decides which
        /// one a lookup sees.
        /// </summary>
        private static List<SepaBTC> g_vDebitBTCs;

        /// <summary>
        /// Full-entry constructor, used only by the static table. vsPurposeCodes and sName default
        /// to null, and an entry with null PurposeCodes can never match a purpose code in FindBTC.
        /// </summary>
        private SepaBTC(string sGVCode, char cCreditDebit, 
            string sDomainCode, string sFamilyCode, string sSubFamilyCode,
            string[] vsPurposeCodes = null, string sName = null)
        {
        // Values are stored as given, without validation. The purpose-code array reference is kept
        // as is, so each array literal in the table becomes that entry's own list.
        this.GVCode = sGVCode;
        this.DomainCode = sDomainCode;
        this.FamilyCode = sFamilyCode;
        this.SubFamilyCode = sSubFamilyCode;
        this.PurposeCodes = vsPurposeCodes;
        this.Name = sName;

        // Only 'C' and 'D' are accepted, and case matters. 'c' or any other char reaches the
        // default branch and throws, and a throw inside the static constructor leaves the type
        // unable to initialise.
        switch (cCreditDebit)
        {
            case 'C': 
                this.CreditDebitIndicator = SepaCreditDebitIndicator.Credit; 
                break;

            case 'D':
                this.CreditDebitIndicator = SepaCreditDebitIndicator.Debit; 
                break;

            default: 
                throw new ArgumentException();
        }
    }

        /// <summary>
        /// Key-only instance: only GVCode is set. It is fit only as the probe value passed to
        /// BinarySearch, because the comparer reads nothing but GVCode.
        /// </summary>
        private SepaBTC(string sGVCode)
        {
            this.GVCode = sGVCode; 
        }

        /// <summary>
        /// Returns the BTC that matches the specified GVC, 
        /// credit/debit indicator, and purpose code. 
        /// Null if there is no match.
        /// </summary>
        /// <param name="sGVC">The GVC (Geschäftsvorfallcode, or
        ///     Business Transaction Case) identifying the BTC</param>
        /// <param name="nCdtDbtInd">Identifies if the
        ///     BTC is for either debits or credits.</param>
        /// <param name="sPurpCd">Optional. A purpose code.
        ///     If empty or not matched, this method returns the first
        ///     BTC listed for the GVC.</param>
        public static SepaBTC FindBTC(string sGVC, 
            SepaCreditDebitIndicator nCdtDbtInd, string sPurpCd)
        {
            // Null and empty codes are both rejected with ArgumentNullException, so this path
            // never hands GVCComparer a null GVCode.
            if (String.IsNullOrEmpty(sGVC))
                throw new ArgumentNullException("sGVC");

            // An indicator other than Credit or Debit makes _GetList throw ArgumentException
            // before any search starts.
            List<SepaBTC> vList = _GetList(nCdtDbtInd);
            // i is the index of the first entry with this code, or negative when the chosen list
            // has no such code. For example, "058" exists only as a credit, so a debit lookup for
            // it returns null.
            int i = _FindFirstGVC(vList, sGVC);
            // A negative index ends the lookup whatever sPurpCd holds, because the purpose-code
            // scan can only search within an existing run.
            if (i<0)
                return null; // No match

            // The purpose-code scan is skipped for null or empty sPurpCd, and the result is then
            // simply the first entry for the code.
            if (!String.IsNullOrEmpty(sPurpCd))
            {
                // Walks forward from the first match through the contiguous run of equal codes.
                // For "106" debit that run is five entries, checked in table order.
                for (int j = i; j<vList.Count; j++)
                {
                    SepaBTC b = vList[j];
                    // The list is sorted by code, so the first different code marks the end of the
                    // run and no later entry can match.
                    if (b.GVCode != sGVC)
                        break;

                    // An entry without purpose codes is passed over here, but the fallback below
                    // can still return it when it is first in the run.
                    if (b.PurposeCodes==null)
                        continue;

                    // Array.IndexOf compares strings with ordinal equality, so "etup" does not
                    // match "ETUP". The first entry in table order that lists the code wins: for
                    // "106", Debit, "ETUP" the second run entry (subfamily SMRT) is returned.
                    if (Array.IndexOf(b.PurposeCodes, sPurpCd) >= 0)
                        return b;
                }
            }

            // Fallback when no purpose code was given or none matched. For example, "106", Debit,
            // "XXXX" returns the CWDL entry, because it was added first for that code.
            return vList[i];
        }

        /// <summary>
        /// The GVCode, or BTC code.
        /// </summary>
        public string GVCode { get; }

        /// <summary>
        /// The credit/debit identifier.
        /// </summary>
        private SepaCreditDebitIndicator CreditDebitIndicator { get; }

        /// <summary>
        /// The domain code.
        /// </summary>
        public string DomainCode { get; }

        /// <summary>
        /// The family code.
        /// </summary>
        public string FamilyCode { get; }

        /// <summary>
        /// The subfamily code.
        /// </summary>
        public string SubFamilyCode { get; }

        /// <summary>
        /// Zero or more codes to identify the BTC 
        /// for specific purposes. May be null.
        /// </summary>
        private string[] PurposeCodes { get; }

        /// <summary>
        /// Description of the BTC. May be null.
        /// </summary>
        public string Name { get; }

        public override string ToString()
        {
            // Joins the three codes with '/', giving "PMNT/CCRD/POSC" for the "006" debit entry.
            // Null parts concatenate as empty strings, so a key-only probe yields "//".
            return DomainCode + '/' + FamilyCode + '/' + SubFamilyCode;
        }

        /// <summary>
        /// Appends to the end of the list for the entry's direction. The order of calls in the
        /// static constructor therefore decides both the sort order that BinarySearch relies on and
        /// which entry of a shared code comes first.
        /// </summary>
        private static void _Add(SepaBTC aBTC)
        {
            _GetList(aBTC.CreditDebitIndicator).Add(aBTC);
        }

        /// <summary>
        /// Returns the lowest index whose GVCode equals sGVC, or a negative number when the code is
        /// absent.
        /// </summary>
        private static int _FindFirstGVC(List<SepaBTC> aList, string sGVC)
        {
            // List.BinarySearch returns the index of some element whose code compares equal, not
            // necessarily the first one. When nothing matches it returns a negative number, the
            // complement of the insertion point. That negative value fails the i > 0 loop test
            // below and is returned unchanged.
            int i = aList.BinarySearch(new SepaBTC(sGVC), new GVCComparer());

            if (i == aList.Count)
                return -1;

            // There may be more than one entry of the specified GVC
            // in the list, so we have to get to the first of the entries.
            while ((i > 0) && (aList[i - 1].GVCode == sGVC))
            {
                // Example: if the search lands on the third "106" debit entry, this loop steps
                // back twice and stops at the run's first entry, the one with subfamily CWDL.
                i--;
            }

            return i;
        }

        /// <summary>
        /// Hands out the shared static list itself, so _Add appends straight into the table. Only
        /// Credit and Debit are handled; any other value throws ArgumentException, both for _Add
        /// and for FindBTC.
        /// </summary>
        private static List<SepaBTC> _GetList(SepaCreditDebitIndicator nCdtDbtInd)
        {
            switch (nCdtDbtInd)
            {
                case SepaCreditDebitIndicator.Credit: return g_vCreditBTCs;
                case SepaCreditDebitIndicator.Debit: return g_vDebitBTCs;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Runs once, before the type is first used, and fills both lists. Each Name is fetched
        /// with Txt.Get at this point, using a key that joins the code and direction, and is kept
        /// in a get-only property afterwards.
        /// </summary>
        static SepaBTC()
        {
            // Both lists must exist before the first _Add call, because _Add reaches them through
            // _GetList.
            g_vCreditBTCs = new List<SepaBTC>();
            g_vDebitBTCs = new List<SepaBTC>();

            // Rows must stay in ascending code order within each direction, or binary search can
            // miss codes. Credit and debit rows may interleave freely, since each row goes only to
            // its own direction's list.
            _Add(new SepaBTC("006", 'D', "PMNT", "CCRD", "POSC", null, Txt.Get("BankTransactionCode_GVCode006Debit")));
            _Add(new SepaBTC("058", 'C', "PMNT", "RCDT", "FICT", null, Txt.Get("BankTransactionCode_GVCode058Credit")));
            _Add(new SepaBTC("072", 'C', "PMNT", "DRFT", "STLR", null, Txt.Get("BankTransactionCode_GVCode072Credit")));
            _Add(new SepaBTC("073", 'D', "PMNT", "DRFT", "STAM", null, Txt.Get("BankTransactionCode_GVCode073Debit")));
            _Add(new SepaBTC("079", 'C', "PMNT", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode079Credit")));
            _Add(new SepaBTC("079", 'D', "PMNT", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode079Debit")));
            _Add(new SepaBTC("082", 'C', "PMNT", "CNTR", "CDPT", null, Txt.Get("BankTransactionCode_GVCode082Credit")));
            _Add(new SepaBTC("083", 'D', "PMNT", "CNTR", "CWDL", null, Txt.Get("BankTransactionCode_GVCode083Debit")));
            _Add(new SepaBTC("084", 'D', "PMNT", "RDDT", "OODD", null, Txt.Get("BankTransactionCode_GVCode084Debit")));
            _Add(new SepaBTC("087", 'D', "PMNT", "ICDT", "SDVA", null, Txt.Get("BankTransactionCode_GVCode087Debit")));
            _Add(new SepaBTC("088", 'C', "PMNT", "RCDT", "SDVA", null, Txt.Get("BankTransactionCode_GVCode088Credit")));
            _Add(new SepaBTC("093", 'C', "PMNT", "DRFT", "DDFT", null, Txt.Get("BankTransactionCode_GVCode093Credit")));
            _Add(new SepaBTC("095", 'C', "TRAD", "GUAR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode095Credit")));
            _Add(new SepaBTC("095", 'D', "TRAD", "GUAR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode095Debit")));
            _Add(new SepaBTC("098", 'C', "PMNT", "MCRD", "SMCD", null, Txt.Get("BankTransactionCode_GVCode098Credit")));
            // FindBTC searches purpose-code arrays by exact string equality, so "101" debit
            // matches either of its two codes.
            _Add(new SepaBTC("101", 'D', "PMNT", "ICHQ", "CCHQ", new string[] { "BCDM", "BCFG" }, Txt.Get("BankTransactionCode_GVCode101Debit")));
            _Add(new SepaBTC("102", 'D', "PMNT", "ICHQ", "ORCQ", new string[] { "OCDM", "OCFG" }, Txt.Get("BankTransactionCode_GVCode102Debit")));
            _Add(new SepaBTC("103", 'D', "PMNT", "ICHQ", "CCHQ", new string[] { "TRVC" }, Txt.Get("BankTransactionCode_GVCode103Debit")));
            _Add(new SepaBTC("104", 'D', "PMNT", "RDDT", "BBDD", null, Txt.Get("BankTransactionCode_GVCode104Debit")));
            _Add(new SepaBTC("105", 'D', "PMNT", "RDDT", "ESDD", null, Txt.Get("BankTransactionCode_GVCode105Debit")));
            // The five "106" debit rows form one run, and their order decides results. The first
            // (CWDL) is the fallback, and each purpose code resolves to the first row in this run
            // that lists it.
            _Add(new SepaBTC("106", 'D', "PMNT", "CCRD", "CWDL", new string[] { "CDCD", "CDCS" }, Txt.Get("BankTransactionCode_GVCode106Debit1")));
            _Add(new SepaBTC("106", 'D', "PMNT", "CCRD", "SMRT", new string[] { "ETUP" }, Txt.Get("BankTransactionCode_GVCode106Debit2")));
            _Add(new SepaBTC("106", 'D', "PMNT", "CCRD", "POSD", new string[] { "IDCP", "CDDP", "DCRD", "CDCB", "CDQC" }, Txt.Get("BankTransactionCode_GVCode106Debit3")));
            _Add(new SepaBTC("106", 'D', "PMNT", "MCRD", "CHRG", new string[] { "FCOL" }, Txt.Get("BankTransactionCode_GVCode106Debit4")));
            _Add(new SepaBTC("106", 'D', "PMNT", "CCRD", "OTHR", new string[] { "MTUP" }, Txt.Get("BankTransactionCode_GVCode106Debit5")));
            _Add(new SepaBTC("107", 'D', "PMNT", "CCRD", "OTHR", new string[] { "CGDD" }, Txt.Get("BankTransactionCode_GVCode107Debit")));
            _Add(new SepaBTC("108", 'D', "PMNT", "IDDT", "UPDD", null, Txt.Get("BankTransactionCode_GVCode108Debit")));
            _Add(new SepaBTC("109", 'D', "PMNT", "IDDT", "UPDD", null, Txt.Get("BankTransactionCode_GVCode109Debit")));
            _Add(new SepaBTC("110", 'D', "PMNT", "MCRD", "UPCT", null, Txt.Get("BankTransactionCode_GVCode110Debit")));
            _Add(new SepaBTC("111", 'D', "PMNT", "ICHQ", "UPCQ", null, Txt.Get("BankTransactionCode_GVCode111Debit")));
            _Add(new SepaBTC("112", 'D', "PMNT", "ICHQ", "OTHR", new string[] { "DSMT" }, Txt.Get("BankTransactionCode_GVCode112Debit")));
            _Add(new SepaBTC("112", 'C', "PMNT", "RCHQ", "OTHR", new string[] { "DSMT" }, Txt.Get("BankTransactionCode_GVCode112Credit")));
            _Add(new SepaBTC("116", 'D', "PMNT", "ICDT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode116Debit")));
            _Add(new SepaBTC("117", 'D', "PMNT", "ICDT", "STDO", new string[] { "RINP" }, Txt.Get("BankTransactionCode_GVCode117Debit")));
            _Add(new SepaBTC("118", 'D', "PMNT", "IRCT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode118Debit")));
            _Add(new SepaBTC("119", 'D', "PMNT", "ICDT", "ESCT", new string[] { "CHAR" }, Txt.Get("BankTransactionCode_GVCode119Debit")));
            _Add(new SepaBTC("122", 'D', "PMNT", "ICHQ", "CCHQ", new string[] { "MCDM", "MCFG" }, Txt.Get("BankTransactionCode_GVCode122Debit")));
            _Add(new SepaBTC("152", 'C', "PMNT", "RCDT", "STDO", new string[] { "RINP" }, Txt.Get("BankTransactionCode_GVCode152Credit")));
            // The identical purpose-code lists on "153" and "157" do not conflict, because FindBTC
            // scans only within the run of the requested code.
            _Add(new SepaBTC("153", 'C', "PMNT", "RCDT", "SALA", new string[] { "BONU", "PENS", "SALA", "PAYR", "SPSP" }, Txt.Get("BankTransactionCode_GVCode153Credit")));
            _Add(new SepaBTC("154", 'C', "PMNT", "RCDT", "ESCT", new string[] { "CBFF" }, Txt.Get("BankTransactionCode_GVCode154Credit")));
            _Add(new SepaBTC("155", 'C', "PMNT", "RCDT", "ESCT", new string[] { "CBFR" }, Txt.Get("BankTransactionCode_GVCode155Credit")));
            _Add(new SepaBTC("156", 'C', "PMNT", "RCDT", "ESCT", new string[] { "GOVT", "SSBE", "BENE" }, Txt.Get("BankTransactionCode_GVCode156Credit")));
            _Add(new SepaBTC("157", 'C', "PMNT", "RRCT", "SALA", new string[] { "BONU", "PENS", "SALA", "PAYR", "SPSP" }, Txt.Get("BankTransactionCode_GVCode157Credit")));
            _Add(new SepaBTC("159", 'C', "PMNT", "ICDT", "RRTN", null, Txt.Get("BankTransactionCode_GVCode159Credit")));
            _Add(new SepaBTC("159", 'D', "PMNT", "RCDT", "RRTN", null, Txt.Get("BankTransactionCode_GVCode159Debit")));
            _Add(new SepaBTC("160", 'C', "PMNT", "IRCT", "RRTN", null, Txt.Get("BankTransactionCode_GVCode160Credit")));
            _Add(new SepaBTC("160", 'D', "PMNT", "RRCT", "RRTN", null, Txt.Get("BankTransactionCode_GVCode160Debit")));
            _Add(new SepaBTC("161", 'C', "PMNT", "RRCT", "ESCT", new string[] { "CBFF" }, Txt.Get("BankTransactionCode_GVCode161Credit")));
            _Add(new SepaBTC("162", 'C', "PMNT", "RRCT", "ESCT", new string[] { "CBFR" }, Txt.Get("BankTransactionCode_GVCode162Credit")));
            _Add(new SepaBTC("163", 'C', "PMNT", "RRCT", "ESCT", new string[] { "GOVT", "SSBE", "BENE" }, Txt.Get("BankTransactionCode_GVCode163Credit")));
            _Add(new SepaBTC("164", 'C', "PMNT", "RRCT", "ESCT", new string[] { "IVPT" }, Txt.Get("BankTransactionCode_GVCode164Credit")));
            _Add(new SepaBTC("165", 'C', "PMNT", "RRCT", "ESCT", new string[] { "CHAR" }, Txt.Get("BankTransactionCode_GVCode165Credit")));
            _Add(new SepaBTC("166", 'C', "PMNT", "RCDT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode166Credit")));
            _Add(new SepaBTC("167", 'C', "PMNT", "RCDT", "ESCT", new string[] { "IVPT" }, Txt.Get("BankTransactionCode_GVCode167Credit")));
            _Add(new SepaBTC("168", 'C', "PMNT", "RRCT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode168Credit")));
            _Add(new SepaBTC("169", 'C', "PMNT", "RCDT", "ESCT", new string[] { "CHAR" }, Txt.Get("BankTransactionCode_GVCode169Credit")));
            _Add(new SepaBTC("170", 'C', "PMNT", "RCHQ", "URCQ", null, Txt.Get("BankTransactionCode_GVCode170Credit")));
            _Add(new SepaBTC("171", 'C', "PMNT", "IDDT", "ESDD", null, Txt.Get("BankTransactionCode_GVCode171Credit")));
            _Add(new SepaBTC("174", 'C', "PMNT", "IDDT", "BBDD", null, Txt.Get("BankTransactionCode_GVCode174Credit")));
            _Add(new SepaBTC("177", 'D', "PMNT", "ICDT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode177Debit")));
            _Add(new SepaBTC("181", 'C', "PMNT", "RDDT", "UPDD", null, Txt.Get("BankTransactionCode_GVCode181Credit")));
            _Add(new SepaBTC("182", 'C', "PMNT", "CCRD", "RIMB", null, Txt.Get("BankTransactionCode_GVCode182Credit")));
            _Add(new SepaBTC("183", 'C', "PMNT", "RCHQ", "UPCQ", null, Txt.Get("BankTransactionCode_GVCode183Credit")));
            _Add(new SepaBTC("184", 'C', "PMNT", "RDDT", "UPDD", null, Txt.Get("BankTransactionCode_GVCode184Credit")));
            _Add(new SepaBTC("185", 'D', "PMNT", "ICHQ", "CCHQ", null, Txt.Get("BankTransactionCode_GVCode185Debit")));
            _Add(new SepaBTC("188", 'D', "PMNT", "IRCT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode188Debit")));
            _Add(new SepaBTC("189", 'C', "PMNT", "RRCT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode189Credit")));
            _Add(new SepaBTC("190", 'D', "PMNT", "CCRD", "OTHR", null, Txt.Get("BankTransactionCode_GVCode190Debit")));
            _Add(new SepaBTC("191", 'D', "PMNT", "ICDT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode191Debit")));
            _Add(new SepaBTC("192", 'C', "PMNT", "IDDT", "ESDD", null, Txt.Get("BankTransactionCode_GVCode192Credit")));
            _Add(new SepaBTC("193", 'D', "PMNT", "IDDT", "RCDD", null, Txt.Get("BankTransactionCode_GVCode193Debit")));
            _Add(new SepaBTC("194", 'C', "PMNT", "RCDT", "ESCT", null, Txt.Get("BankTransactionCode_GVCode194Credit")));
            _Add(new SepaBTC("195", 'D', "PMNT", "RDDT", "ESDD", null, Txt.Get("BankTransactionCode_GVCode195Debit")));
            _Add(new SepaBTC("196", 'C', "PMNT", "IDDT", "BBDD", null, Txt.Get("BankTransactionCode_GVCode196Credit")));
            _Add(new SepaBTC("197", 'D', "PMNT", "RDDT", "BBDD", null, Txt.Get("BankTransactionCode_GVCode197Debit")));
            _Add(new SepaBTC("198", 'C', "PMNT", "MCRD", "POSP", null, Txt.Get("BankTransactionCode_GVCode198Credit")));
            _Add(new SepaBTC("199", 'D', "PMNT", "MCRD", "DAJT", null, Txt.Get("BankTransactionCode_GVCode199Debit")));
            // The "201" debit rows and "202" credit rows alternate here, yet each list still
            // receives its own code's rows in a row. That keeps both lists sorted: debit holds
            // ...199, 201, 201, 201, 203... and credit holds ...198, 202, 202, 202, 203....
            _Add(new SepaBTC("201", 'D', "PMNT", "ICDT", "XBCT", null, Txt.Get("BankTransactionCode_GVCode201Debit1")));
            _Add(new SepaBTC("202", 'C', "PMNT", "RCDT", "XBCT", null, Txt.Get("BankTransactionCode_GVCode202Credit1")));
            _Add(new SepaBTC("201", 'D', "PMNT", "ICDT", "XBSA", null, Txt.Get("BankTransactionCode_GVCode201Debit2")));
            _Add(new SepaBTC("202", 'C', "PMNT", "RCDT", "XBSA", null, Txt.Get("BankTransactionCode_GVCode202Credit2")));
            _Add(new SepaBTC("201", 'D', "PMNT", "RCDT", "XRTN", null, Txt.Get("BankTransactionCode_GVCode201Debit3")));
            _Add(new SepaBTC("202", 'C', "PMNT", "ICDT", "XRTN", null, Txt.Get("BankTransactionCode_GVCode202Credit3")));
            _Add(new SepaBTC("203", 'C', "TRAD", "CLNC", "OTHR", null, Txt.Get("BankTransactionCode_GVCode203Credit")));
            _Add(new SepaBTC("203", 'D', "TRAD", "CLNC", "OTHR", null, Txt.Get("BankTransactionCode_GVCode203Debit")));
            _Add(new SepaBTC("204", 'C', "TRAD", "DCCT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode204Credit")));
            _Add(new SepaBTC("204", 'D', "TRAD", "DCCT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode204Debit")));
            _Add(new SepaBTC("205", 'C', "TRAD", "GUAR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode205Credit")));
            _Add(new SepaBTC("205", 'D', "TRAD", "GUAR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode205Debit")));
            _Add(new SepaBTC("206", 'C', "PMNT", "RCDT", "XBCT", null, Txt.Get("BankTransactionCode_GVCode206Credit")));
            _Add(new SepaBTC("208", 'C', "TRAD", "MCOP", "RIMB", null, Txt.Get("BankTransactionCode_GVCode208Credit")));
            _Add(new SepaBTC("208", 'D', "TRAD", "MDOP", "RIMB", null, Txt.Get("BankTransactionCode_GVCode208Debit")));
            _Add(new SepaBTC("209", 'D', "PMNT", "ICHQ", "CCCH", null, Txt.Get("BankTransactionCode_GVCode209Debit")));
            _Add(new SepaBTC("210", 'D', "PMNT", "ICDT", "XBCT", null, Txt.Get("BankTransactionCode_GVCode210Debit")));
            _Add(new SepaBTC("212", 'D', "PMNT", "ICDT", "XBST", null, Txt.Get("BankTransactionCode_GVCode212Debit")));
            _Add(new SepaBTC("213", 'D', "PMNT", "RDDT", "XBDD", null, Txt.Get("BankTransactionCode_GVCode213Debit")));
            _Add(new SepaBTC("214", 'D', "TRAD", "DOCC", "OTHR", null, Txt.Get("BankTransactionCode_GVCode214Debit")));
            _Add(new SepaBTC("215", 'C', "TRAD", "DOCC", "OTHR", null, Txt.Get("BankTransactionCode_GVCode215Credit")));
            _Add(new SepaBTC("216", 'D', "PMNT", "DRFT", "STAM", null, Txt.Get("BankTransactionCode_GVCode216Debit")));
            _Add(new SepaBTC("217", 'C', "PMNT", "DRFT", "STAM", null, Txt.Get("BankTransactionCode_GVCode217Credit1")));
            _Add(new SepaBTC("217", 'C', "PMNT", "DRFT", "STLR", null, Txt.Get("BankTransactionCode_GVCode217Credit2")));
            _Add(new SepaBTC("218", 'D', "TRAD", "DCCT", "SOSI", null, Txt.Get("BankTransactionCode_GVCode218Debit")));
            _Add(new SepaBTC("219", 'C', "TRAD", "DCCT", "SOSE", null, Txt.Get("BankTransactionCode_GVCode219Credit")));
            _Add(new SepaBTC("220", 'C', "PMNT", "RCHQ", "XRCQ", null, Txt.Get("BankTransactionCode_GVCode220Credit")));
            _Add(new SepaBTC("221", 'C', "PMNT", "RCHQ", "XBCQ", null, Txt.Get("BankTransactionCode_GVCode221Credit")));
            _Add(new SepaBTC("222", 'D', "PMNT", "ICHQ", "XBCQ", null, Txt.Get("BankTransactionCode_GVCode222Debit")));
            _Add(new SepaBTC("224", 'C', "PMNT", "CNTR", "FCDP", null, Txt.Get("BankTransactionCode_GVCode224Credit")));
            _Add(new SepaBTC("225", 'D', "PMNT", "CNTR", "FCWD", null, Txt.Get("BankTransactionCode_GVCode225Debit")));
            _Add(new SepaBTC("301", 'C', "SECU", "CUST", "OTHR", null, Txt.Get("BankTransactionCode_GVCode301Credit")));
            _Add(new SepaBTC("302", 'C', "SECU", "CUST", "DVCA", null, Txt.Get("BankTransactionCode_GVCode302Credit")));
            _Add(new SepaBTC("303", 'C', "SECU", "SETT", "TRAD", null, Txt.Get("BankTransactionCode_GVCode303Credit")));
            _Add(new SepaBTC("303", 'D', "SECU", "SETT", "TRAD", null, Txt.Get("BankTransactionCode_GVCode303Debit")));
            _Add(new SepaBTC("304", 'C', "SECU", "MCOP", "ADJT", null, Txt.Get("BankTransactionCode_GVCode304Credit")));
            _Add(new SepaBTC("304", 'D', "SECU", "MDOP", "ADJT", null, Txt.Get("BankTransactionCode_GVCode304Debit")));
            _Add(new SepaBTC("305", 'D', "SECU", "CUST", "OTHR", null, Txt.Get("BankTransactionCode_GVCode305Debit")));
            _Add(new SepaBTC("306", 'D', "SECU", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode306Debit")));
            _Add(new SepaBTC("307", 'D', "SECU", "SETT", "SUBS", null, Txt.Get("BankTransactionCode_GVCode307Debit")));
            _Add(new SepaBTC("308", 'C', "SECU", "CORP", "EXWA", null, Txt.Get("BankTransactionCode_GVCode308Credit")));
            _Add(new SepaBTC("308", 'D', "SECU", "CORP", "EXWA", null, Txt.Get("BankTransactionCode_GVCode308Debit")));
            _Add(new SepaBTC("309", 'C', "SECU", "CORP", "BONU", null, Txt.Get("BankTransactionCode_GVCode309Credit")));
            _Add(new SepaBTC("309", 'D', "SECU", "CORP", "BONU", null, Txt.Get("BankTransactionCode_GVCode309Debit")));
            _Add(new SepaBTC("310", 'C', "SECU", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode310Credit")));
            _Add(new SepaBTC("310", 'D', "SECU", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode310Debit")));
            _Add(new SepaBTC("311", 'C', "DERV", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode311Credit")));
            _Add(new SepaBTC("311", 'D', "DERV", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode311Debit")));
            _Add(new SepaBTC("320", 'D', "SECU", "CASH", "TRFE", null, Txt.Get("BankTransactionCode_GVCode320Debit")));
            _Add(new SepaBTC("321", 'D', "SECU", "CUST", "CHRG", null, Txt.Get("BankTransactionCode_GVCode321Debit")));
            _Add(new SepaBTC("321", 'C', "SECU", "CUST", "CHRG", null, Txt.Get("BankTransactionCode_GVCode321Credit")));
            _Add(new SepaBTC("330", 'C', "SECU", "CUST", "INTR", null, Txt.Get("BankTransactionCode_GVCode330Credit")));
            _Add(new SepaBTC("340", 'C', "SECU", "CUST", "REDM", null, Txt.Get("BankTransactionCode_GVCode340Credit")));
            _Add(new SepaBTC("399", 'C', "ACMT", "ACOP", "PSTE", null, Txt.Get("BankTransactionCode_GVCode399Credit")));
            _Add(new SepaBTC("399", 'D', "ACMT", "ADOP", "PSTE", null, Txt.Get("BankTransactionCode_GVCode399Debit")));
            _Add(new SepaBTC("403", 'D', "FORX", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode403Debit")));
            _Add(new SepaBTC("404", 'D', "FORX", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode404Debit")));
            _Add(new SepaBTC("405", 'D', "FORX", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode405Debit")));
            _Add(new SepaBTC("406", 'C', "FORX", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode406Credit")));
            _Add(new SepaBTC("406", 'D', "FORX", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode406Debit")));
            _Add(new SepaBTC("407", 'C', "FORX", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode407Credit")));
            _Add(new SepaBTC("407", 'D', "FORX", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode407Debit")));
            _Add(new SepaBTC("408", 'C', "FORX", "MCOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode408Credit")));
            _Add(new SepaBTC("409", 'C', "FORX", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode409Credit")));
            _Add(new SepaBTC("411", 'D', "FORX", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode411Debit")));
            _Add(new SepaBTC("412", 'C', "FORX", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode412Credit")));
            _Add(new SepaBTC("413", 'D', "FORX", "FWRD", "OTHR", null, Txt.Get("BankTransactionCode_GVCode413Debit")));
            _Add(new SepaBTC("414", 'C', "FORX", "FWRD", "OTHR", null, Txt.Get("BankTransactionCode_GVCode414Credit")));
            _Add(new SepaBTC("415", 'D', "FORX", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode415Debit")));
            _Add(new SepaBTC("416", 'C', "FORX", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode416Credit")));
            _Add(new SepaBTC("417", 'D', "FORX", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode417Debit")));
            _Add(new SepaBTC("418", 'C', "FORX", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode418Credit")));
            _Add(new SepaBTC("419", 'D', "FORX", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode419Debit")));
            _Add(new SepaBTC("420", 'C', "FORX", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode420Credit")));
            _Add(new SepaBTC("421", 'C', "FORX", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode421Credit")));
            _Add(new SepaBTC("421", 'D', "FORX", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode421Debit")));
            _Add(new SepaBTC("422", 'C', "FORX", "SWAP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode422Credit")));
            _Add(new SepaBTC("422", 'D', "FORX", "SWAP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode422Debit")));
            _Add(new SepaBTC("423", 'C', "PMET", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode423Credit")));
            _Add(new SepaBTC("424", 'D', "PMET", "SPOT", "OTHR", null, Txt.Get("BankTransactionCode_GVCode424Debit")));
            _Add(new SepaBTC("601", 'D', "LDAS", "FTLN", "OTHR", null, Txt.Get("BankTransactionCode_GVCode601Debit")));
            _Add(new SepaBTC("602", 'C', "LDAS", "FTLN", "OTHR", null, Txt.Get("BankTransactionCode_GVCode602Credit")));
            _Add(new SepaBTC("603", 'D', "LDAS", "FTLN", "PPAY", null, Txt.Get("BankTransactionCode_GVCode603Debit")));
            _Add(new SepaBTC("604", 'D', "LDAS", "MDOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode604Debit")));
            _Add(new SepaBTC("605", 'D', "LDAS", "MDOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode605Debit")));
            _Add(new SepaBTC("606", 'C', "LDAS", "FTLN", "DDWN", null, Txt.Get("BankTransactionCode_GVCode606Credit")));
            _Add(new SepaBTC("606", 'D', "LDAS", "FTLN", "DDWN", null, Txt.Get("BankTransactionCode_GVCode606Debit")));
            _Add(new SepaBTC("607", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode607Debit")));
            _Add(new SepaBTC("801", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode801Debit")));
            _Add(new SepaBTC("802", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode802Debit")));
            _Add(new SepaBTC("805", 'C', "ACMT", "OPCL", "ACCC", null, Txt.Get("BankTransactionCode_GVCode805Credit")));
            _Add(new SepaBTC("805", 'D', "ACMT", "OPCL", "ACCC", null, Txt.Get("BankTransactionCode_GVCode805Debit")));
            _Add(new SepaBTC("806", 'C', "ACMT", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode806Credit")));
            _Add(new SepaBTC("806", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode806Debit")));
            _Add(new SepaBTC("807", 'C', "ACMT", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode807Credit")));
            _Add(new SepaBTC("807", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode807Debit")));
            // "808" has three credit and three debit rows with no purpose codes. FindBTC therefore
            // returns the first of each, the ACMT row, whatever purpose code is passed.
            _Add(new SepaBTC("808", 'C', "ACMT", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Credit1")));
            _Add(new SepaBTC("808", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Debit1")));
            _Add(new SepaBTC("808", 'C', "PMNT", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Credit2")));
            _Add(new SepaBTC("808", 'D', "PMNT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Debit2")));
            _Add(new SepaBTC("808", 'C', "TRAD", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Credit3")));
            _Add(new SepaBTC("808", 'D', "TRAD", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode808Debit3")));
            // "809" lists a debit row first in source, but within each list the first "809" entry
            // is again the ACMT row, and that row is what every "809" lookup returns.
            _Add(new SepaBTC("809", 'D', "ACMT", "MDOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Debit1")));
            _Add(new SepaBTC("809", 'C', "ACMT", "MCOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Credit1")));
            _Add(new SepaBTC("809", 'D', "PMNT", "MDOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Debit2")));
            _Add(new SepaBTC("809", 'C', "PMNT", "MCOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Credit2")));
            _Add(new SepaBTC("809", 'D', "TRAD", "MDOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Debit3")));
            _Add(new SepaBTC("809", 'C', "TRAD", "MCOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Credit3")));
            _Add(new SepaBTC("809", 'D', "LDAS", "MDOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Debit4")));
            _Add(new SepaBTC("809", 'C', "LDAS", "MCOP", "COMM", null, Txt.Get("BankTransactionCode_GVCode809Credit4")));
            _Add(new SepaBTC("810", 'D', "ACMT", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode810Debit")));
            _Add(new SepaBTC("810", 'C', "ACMT", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode810Credit")));
            _Add(new SepaBTC("811", 'D', "LDAS", "MDOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode811Debit")));
            _Add(new SepaBTC("811", 'C', "LDAS", "MCOP", "CHRG", null, Txt.Get("BankTransactionCode_GVCode811Credit")));
            _Add(new SepaBTC("812", 'D', "LDAS", "MDOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode812Debit")));
            _Add(new SepaBTC("812", 'C', "LDAS", "MCOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode812Credit")));
            _Add(new SepaBTC("813", 'D', "LDAS", "MDOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode813Debit")));
            _Add(new SepaBTC("814", 'C', "ACMT", "MCOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode814Credit")));
            _Add(new SepaBTC("814", 'D', "ACMT", "MDOP", "INTR", null, Txt.Get("BankTransactionCode_GVCode814Debit")));
            _Add(new SepaBTC("815", 'C', "ACMT", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode815Credit")));
            _Add(new SepaBTC("816", 'C', "ACMT", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode816Credit")));
            _Add(new SepaBTC("817", 'C', "ACMT", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode817Credit")));
            _Add(new SepaBTC("818", 'D', "PMNT", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode818Debit")));
            _Add(new SepaBTC("819", 'C', "PMNT", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode819Credit")));
            _Add(new SepaBTC("820", 'C', "PMNT", "RCDT", "BOOK", null, Txt.Get("BankTransactionCode_GVCode820Credit")));
            _Add(new SepaBTC("820", 'D', "PMNT", "ICDT", "BOOK", null, Txt.Get("BankTransactionCode_GVCode820Debit")));
            _Add(new SepaBTC("821", 'D', "PMNT", "MDOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode821Debit")));
            _Add(new SepaBTC("822", 'C', "PMNT", "MCOP", "OTHR", null, Txt.Get("BankTransactionCode_GVCode822Credit")));
            // The "823" credit and debit rows carry different subfamilies, RPMT and DPST, so the
            // indicator chooses the triple as well as the list.
            _Add(new SepaBTC("823", 'C', "LDAS", "FTDP", "RPMT", null, Txt.Get("BankTransactionCode_GVCode823Credit")));
            _Add(new SepaBTC("823", 'D', "LDAS", "FTDP", "DPST", null, Txt.Get("BankTransactionCode_GVCode823Debit")));
            _Add(new SepaBTC("824", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode824Debit")));
            _Add(new SepaBTC("825", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode825Debit")));
            _Add(new SepaBTC("826", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode826Debit")));
            _Add(new SepaBTC("827", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode827Debit")));
            _Add(new SepaBTC("828", 'C', "LDAS", "FTDP", "RPMT", null, Txt.Get("BankTransactionCode_GVCode828Credit")));
            _Add(new SepaBTC("828", 'D', "LDAS", "FTDP", "DPST", null, Txt.Get("BankTransactionCode_GVCode828Debit")));
            _Add(new SepaBTC("829", 'C', "LDAS", "FTDP", "RPMT", null, Txt.Get("BankTransactionCode_GVCode829Credit")));
            _Add(new SepaBTC("829", 'D', "LDAS", "FTDP", "DPST", null, Txt.Get("BankTransactionCode_GVCode829Debit")));
            _Add(new SepaBTC("830", 'C', "LDAS", "FTDP", "INTR", null, Txt.Get("BankTransactionCode_GVCode830Credit")));
            _Add(new SepaBTC("831", 'D', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode831Debit")));
            _Add(new SepaBTC("832", 'D', "LDAS", "OTHR", "OTHR", null, Txt.Get("BankTransactionCode_GVCode832Debit")));
            _Add(new SepaBTC("833", 'C', "CAMT", "CAPL", "OTHR", null, Txt.Get("BankTransactionCode_GVCode833Credit")));
            _Add(new SepaBTC("833", 'D', "CAMT", "CAPL", "OTHR", null, Txt.Get("BankTransactionCode_GVCode833Debit")));
            _Add(new SepaBTC("834", 'C', "CAMT", "CAPL", "OTHR", null, Txt.Get("BankTransactionCode_GVCode834Credit")));
            _Add(new SepaBTC("834", 'D', "CAMT", "CAPL", "OTHR", null, Txt.Get("BankTransactionCode_GVCode834Debit")));
            _Add(new SepaBTC("835", 'C', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode835Credit")));
            _Add(new SepaBTC("835", 'D', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode835Debit")));
            _Add(new SepaBTC("836", 'C', "ACMT", "MCOP", "ADJT", null, Txt.Get("BankTransactionCode_GVCode836Credit")));
            _Add(new SepaBTC("836", 'D', "ACMT", "MDOP", "ADJT", null, Txt.Get("BankTransactionCode_GVCode836Debit")));
            _Add(new SepaBTC("837", 'D', "ACMT", "MDOP", "TAXE", null, Txt.Get("BankTransactionCode_GVCode837Debit")));
            _Add(new SepaBTC("888", 'C', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode888Credit")));
            _Add(new SepaBTC("888", 'D', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode888Debit")));
            _Add(new SepaBTC("899", 'C', "ACMT", "ACOP", "PSTE", null, Txt.Get("BankTransactionCode_GVCode899Credit")));
            _Add(new SepaBTC("899", 'D', "ACMT", "ADOP", "PSTE", null, Txt.Get("BankTransactionCode_GVCode899Debit")));
            _Add(new SepaBTC("997", 'D', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode997Debit")));
            _Add(new SepaBTC("999", 'C', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode999Credit")));
            // Both lists end with "999", so any new row with a higher code has to be placed after
            // these rows to keep the order.
            _Add(new SepaBTC("999", 'D', "XTND", "NTAV", "NTAV", null, Txt.Get("BankTransactionCode_GVCode999Debit")));
        }

        /// <summary>
        /// Orders entries by GVCode alone, which is the only ordering both the lists and the probe
        /// in _FindFirstGVC must agree on.
        /// </summary>
        private class GVCComparer : IComparer<SepaBTC>
        {
            /// <summary>
            /// Neither argument nor its GVCode may be null. Every table row has a code, and FindBTC
            /// rejects null or empty input before the probe is built.
            /// </summary>
            public int Compare(SepaBTC x, SepaBTC y)
            {
                // Uses string.CompareTo, which compares by the current culture. Entries of one
                // code compare equal regardless of direction or triple, which is why BinarySearch
                // may return any member of a run.
                return x.GVCode.CompareTo(y.GVCode);
            }
        }
    }
}

/* EOF; SepaBTC.cs */
