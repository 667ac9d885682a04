/*
 * Maps three-digit Global Value codes to structured bank transaction codes (domain, family,
 * sub-family, optional purpose codes and a display name), using a fixed table built once when the
 * type is initialized. Lookups go through a chain of lazily evaluated filters. The int overloads
 * pad the number to a three-digit string and call the string overloads. The three-argument
 * overload filters the output of the two-argument one by purpose code, which filters the
 * one-argument scan by credit/debit. Results come back in table order, and a code can match
 * several rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.Sepa
{
	/// <summary>
	/// Each instance is immutable: every property is get-only and set in the constructor. Instances
	/// are created only by the static table below, and the public lookup methods return those
	/// shared rows.
	/// </summary>
	public class BankTransactionCode
	{
		#region Functions

		/// <summary>
		/// Returns the sequence of bank transaction codes for the specified Global Value code, debit/credit and purpose code.
		/// Bank transaction codes without purpose codes match any purpose code.
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(int nGVCode, SepaCreditDebitIndicator nCreditDebit, string sPurposeCode)
		{
			// The int is first turned into the padded string key (for example 58 becomes "058"),
			// so both overloads give identical results for the same code.
			return GetBankTransactionCodes(_MakeGVCode(nGVCode), nCreditDebit, sPurposeCode);
		}

		/// <summary>
		/// Returns the sequence of possible bank transaction codes for the specified Global Value code, debit/credit and purpose code.
		/// Bank transaction codes without purpose codes match any purpose code.
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(string sGVCode, SepaCreditDebitIndicator nCreditDebit, string sPurposeCode)
		{
			// This is an iterator, so nothing runs until the caller enumerates the result. That
			// includes the credit/debit check in the overload called here, which throws on the
			// first MoveNext rather than at this call.
			foreach (BankTransactionCode bt in BankTransactionCode.GetBankTransactionCodes(sGVCode, nCreditDebit))
			{
				// Read once per row so the null test and the Contains call below work on the same
				// array reference.
				string[] vsPurposeCodes = bt.PurposeCodes;
				// A row with a null purpose list accepts any purpose code, including a null one. A
				// row with a list matches only an exact, case-sensitive entry. Example: 106 debit
				// with "ETUP" passes only the SMRT row, because the other four 106 debit rows list
				// other codes. 106 debit with an unlisted code yields nothing, since every 106
				// debit row has a list.
				if((vsPurposeCodes == null) || vsPurposeCodes.Contains(sPurposeCode))
				{
					// Several rows can pass. For example, 201 debit has three rows with null
					// purpose lists (XBCT, XBSA, XRTN), so any purpose code returns all three, in
					// table order.
					yield return bt;
				}
			}
		}

		/// <summary>
		/// Returns the sequence of bank transaction codes for the specified Global Value code and debit/credit.
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(int nGVCode, SepaCreditDebitIndicator nCreditDebit)
		{
			// The int is padded the same way as in the other int overloads, so 6 and "006" select
			// the same rows.
			return GetBankTransactionCodes(_MakeGVCode(nGVCode), nCreditDebit);
		}

		/// <summary>
		/// Returns the sequence of bank transaction codes for the specified Global Value code and debit/credit.
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(string sGVCode, SepaCreditDebitIndicator nCreditDebit)
		{
			// Only Debit and Credit get past this check. Because the method is an iterator, the
			// ArgumentException surfaces when enumeration starts, not when the method is called.
			// The returned value is ignored here; only the throw matters.
			_Check(nCreditDebit);
			// Narrows the per-code rows to one direction. Codes such as "079", "095" and "808"
			// have both credit and debit rows, so the direction is needed to tell them apart.
			foreach (BankTransactionCode bt in BankTransactionCode.GetBankTransactionCodes(sGVCode))
			{
				// CreditDebitIndicator converts the stored 'C'/'D' on each access, and the enum is
				// compared against the checked argument.
				if (bt.CreditDebitIndicator == nCreditDebit)
				{
					yield return bt;
				}
			}
		}

		/// <summary>
		/// Returns the sequence of bank transaction codes for the specified Global Value code
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(int nGVCode)
		{
			// Padding uses the "D3" format in _MakeGVCode. A number with more than three digits
			// stays longer than three characters and so matches no row in the table.
			return GetBankTransactionCodes(_MakeGVCode(nGVCode));
		}

		/// <summary>
		/// Returns the sequence of bank transaction codes for the specified Global Value code
		/// </summary>
		public static IEnumerable<BankTransactionCode> GetBankTransactionCodes(string sGVCode)
		{
			// A linear scan over the whole table on every enumeration. There is no index, so the
			// cost grows with the table size, and results keep the array order, not sorted order.
			foreach (BankTransactionCode bt in g_vBTC)
			{
				// Uses ordinal string equality. The key must be exactly the three-character form
				// stored in the table: "58" or " 058" finds nothing, while "058" finds the one 058
				// credit row. A null key matches no row, because every row has a non-null code.
				if (bt.GVCode == sGVCode)
				{
					yield return bt;
				}
			}
		}

		/// <summary>
		/// Rejects any enum value other than Debit or Credit, for example an integer cast to the
		/// enum type. The argument is returned unchanged so the check could be used inline, but the
		/// only caller shown here ignores it.
		/// </summary>
		private static SepaCreditDebitIndicator _Check(SepaCreditDebitIndicator nCreditDebit)
		{
			if ((nCreditDebit != SepaCreditDebitIndicator.Debit) && (nCreditDebit != SepaCreditDebitIndicator.Credit))
			{
				// The message is empty. Only the parameter name identifies which argument failed.
				throw new ArgumentException(string.Empty, nameof(nCreditDebit));
			}

			return nCreditDebit;
		}

		/// <summary>
		/// This is the inverse of _GetCreditDebitIndicator below. The two must stay in step with the 'C'
		/// and 'D' characters that Credit and Debit test.
		/// </summary>
		private static char _GetCreditDebitChar(SepaCreditDebitIndicator nCreditDebit)
		{
			// Maps the enum to the single character stored in CreditDebit. Round trip: Credit
			// gives 'C', and _GetCreditDebitIndicator('C') gives Credit again.
			switch (nCreditDebit)
			{
				case SepaCreditDebitIndicator.Credit: return 'C';
				case SepaCreditDebitIndicator.Debit: return 'D';
				// Any value outside the two mapped cases throws, in the same way as _Check.
				default: throw new ArgumentException(string.Empty, nameof(nCreditDebit));
			}
		}

		/// <summary>
		/// Backs the CreditDebitIndicator property. For constructed instances the default branch
		/// cannot be reached, because the constructor already rejects every character other than
		/// 'C' and 'D'.
		/// </summary>
		private static SepaCreditDebitIndicator _GetCreditDebitIndicator(char cCreditDebit)
		{
			switch (cCreditDebit)
			{
				case 'C': return SepaCreditDebitIndicator.Credit;
				case 'D': return SepaCreditDebitIndicator.Debit;
				// The match is case-sensitive, so a lowercase 'c' or 'd' also lands here.
				default: throw new ArgumentException(string.Empty, nameof(cCreditDebit));
			}
		}

		/// <summary>
		/// The "D3" format pads with leading zeros to at least three digits but never truncates. 6
		/// gives "006" and 123 gives "123", while 1234 gives "1234" and -5 gives "-005". Neither of
		/// the last two matches any table key.
		/// </summary>
		private static string _MakeGVCode(int nGVCode)
		{
			return nGVCode.ToString("D3");	// the GV code is always a three-digit string
		}
		#endregion
		#region Construction

		/// <summary>
		/// Only the credit/debit character is validated. The code strings, purpose list and name
		/// are stored as given, and a null purpose list carries the meaning "any purpose code" in
		/// the lookups.
		/// </summary>
		public BankTransactionCode(
			string sGVCode,
			char cCreditDebit,
			string sDomainCode,
			string sFamilyCode,
			string sSubFamilyCode,
			string[] vsPurposeCodes = null,
			string sName = null)
		{
			// Every property is assigned before the validation below, because Credit and Debit
			// read CreditDebit and would otherwise see the default character.
			GVCode				= sGVCode;
			CreditDebit			= cCreditDebit;
			DomainCode			= sDomainCode;
			FamilyCode			= sFamilyCode;
			SubFamilyCode		= sSubFamilyCode;
			// The array reference is stored as passed. Rows in the table use either null or a
			// non-empty literal array.
			PurposeCodes		= vsPurposeCodes;
			Name				= sName;

			// Credit and Debit can never both be true, so equality here means both are false: the
			// character was neither 'C' nor 'D'. Example: 'X' gives false == false, so the
			// constructor throws.
			if (Credit == Debit)
			{
				// A throw here from one of the table rows would make static initialization fail,
				// so the first use of the type would raise a TypeInitializationException instead
				// of this exception.
				throw new ArgumentOutOfRangeException(nameof(cCreditDebit));
			}
		}
		#endregion
		#region Properties

		/// <summary>
		/// This table is the only data source for every lookup. Each row holds the GV code, 'C' or
		/// 'D', domain, family and sub-family codes, an optional purpose-code list and a name. The
		/// name is fetched through Txt.Get once, during type initialization, and is not refreshed
		/// afterwards. A GV code can repeat for different directions, domains or purpose lists, and
		/// rows are not strictly in numeric order (201 and 202 alternate). New rows need an exact
		/// three-character code and an uppercase 'C' or 'D', or initialization fails.
		/// </summary>
		private static BankTransactionCode[] g_vBTC = new BankTransactionCode[]
		{
			new BankTransactionCode("006", 'D', "PMNT", "CCRD", "POSC",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode006Debit))),
			new BankTransactionCode("058", 'C', "PMNT", "RCDT", "FICT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode058Credit))),
			new BankTransactionCode("072", 'C', "PMNT", "DRFT", "STLR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode072Credit))),
			new BankTransactionCode("073", 'D', "PMNT", "DRFT", "STAM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode073Debit))),
			new BankTransactionCode("079", 'C', "PMNT", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode079Credit))),
			new BankTransactionCode("079", 'D', "PMNT", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode079Debit))),
			new BankTransactionCode("082", 'C', "PMNT", "CNTR", "CDPT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode082Credit))),
			new BankTransactionCode("083", 'D', "PMNT", "CNTR", "CWDL",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode083Debit))),
			new BankTransactionCode("084", 'D', "PMNT", "RDDT", "OODD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode084Debit))),
			new BankTransactionCode("087", 'D', "PMNT", "ICDT", "SDVA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode087Debit))),
			new BankTransactionCode("088", 'C', "PMNT", "RCDT", "SDVA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode088Credit))),
			new BankTransactionCode("093", 'C', "PMNT", "DRFT", "DDFT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode093Credit))),
			new BankTransactionCode("095", 'C', "TRAD", "GUAR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode095Credit))),
			new BankTransactionCode("095", 'D', "TRAD", "GUAR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode095Debit))),
			new BankTransactionCode("098", 'C', "PMNT", "MCRD", "SMCD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode098Credit))),
			new BankTransactionCode("101", 'D', "PMNT", "ICHQ", "CCHQ",	new string[] {"BCDM", "BCFG"},	Txt.Get(nameof(Txt.BankTransactionCode_GVCode101Debit))),
			new BankTransactionCode("102", 'D', "PMNT", "ICHQ", "ORCQ",	new string[] {"OCDM", "OCFG"},	Txt.Get(nameof(Txt.BankTransactionCode_GVCode102Debit))),
			new BankTransactionCode("103", 'D', "PMNT", "ICHQ", "CCHQ",	new string[] {"TRVC"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode103Debit))),
			new BankTransactionCode("104", 'D', "PMNT", "RDDT", "BBDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode104Debit))),
			new BankTransactionCode("105", 'D', "PMNT", "RDDT", "ESDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode105Debit))),
			new BankTransactionCode("106", 'D', "PMNT", "CCRD", "CWDL",	new string[] {"CDCD", "CDCS"},	Txt.Get(nameof(Txt.BankTransactionCode_GVCode106Debit1))),
			new BankTransactionCode("106", 'D', "PMNT", "CCRD", "SMRT",	new string[] {"ETUP"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode106Debit2))),
			new BankTransactionCode("106", 'D', "PMNT", "CCRD", "POSD",
				new string[] {"IDCP", "CDDP", "DCRD", "CDCB", "CDQC"},							Txt.Get(nameof(Txt.BankTransactionCode_GVCode106Debit3))),
			new BankTransactionCode("106", 'D', "PMNT", "MCRD", "CHRG",	new string[] {"FCOL"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode106Debit4))),
			new BankTransactionCode("106", 'D', "PMNT", "CCRD", "OTHR",	new string[] {"MTUP"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode106Debit5))),
			new BankTransactionCode("107", 'D', "PMNT", "CCRD", "OTHR",	new string[] {"CGDD"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode107Debit))),
			new BankTransactionCode("108", 'D', "PMNT", "IDDT", "UPDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode108Debit))),
			new BankTransactionCode("109", 'D', "PMNT", "IDDT", "UPDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode109Debit))),
			new BankTransactionCode("110", 'D', "PMNT", "MCRD", "UPCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode110Debit))),
			new BankTransactionCode("111", 'D', "PMNT", "ICHQ", "UPCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode111Debit))),
			new BankTransactionCode("112", 'D', "PMNT", "ICHQ", "OTHR",	new string[] {"DSMT"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode112Debit))),
			new BankTransactionCode("112", 'C', "PMNT", "RCHQ", "OTHR",	new string[] {"DSMT"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode112Credit))),
			new BankTransactionCode("116", 'D', "PMNT", "ICDT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode116Debit))),
			new BankTransactionCode("117", 'D', "PMNT", "ICDT", "STDO",	new string[] {"RINP"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode117Debit))),
			new BankTransactionCode("118", 'D', "PMNT", "IRCT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode118Debit))),
			new BankTransactionCode("119", 'D', "PMNT", "ICDT", "ESCT",	new string[] {"CHAR"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode119Debit))),
			new BankTransactionCode("122", 'D', "PMNT", "ICHQ", "CCHQ",	new string[] {"MCDM", "MCFG"},	Txt.Get(nameof(Txt.BankTransactionCode_GVCode122Debit))),
			new BankTransactionCode("152", 'C', "PMNT", "RCDT", "STDO",	new string[] {"RINP"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode152Credit))),
			new BankTransactionCode("153", 'C', "PMNT", "RCDT", "SALA",	new string[] {"BONU", "PENS", "SALA", "PAYR", "SPSP"},
																						Txt.Get(nameof(Txt.BankTransactionCode_GVCode153Credit))),
			new BankTransactionCode("154", 'C', "PMNT", "RCDT", "ESCT",	new string[] {"CBFF"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode154Credit))),
			new BankTransactionCode("155", 'C', "PMNT", "RCDT", "ESCT",	new string[] {"CBFR"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode155Credit))),
			new BankTransactionCode("156", 'C', "PMNT", "RCDT", "ESCT",	new string[] {"GOVT", "SSBE", "BENE"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode156Credit))),
			new BankTransactionCode("157", 'C', "PMNT", "RRCT", "SALA",	new string[] {"BONU", "PENS", "SALA", "PAYR", "SPSP"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode157Credit))),
			new BankTransactionCode("159", 'C', "PMNT", "ICDT", "RRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode159Credit))),
			new BankTransactionCode("159", 'D', "PMNT", "RCDT", "RRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode159Debit))),
			new BankTransactionCode("160", 'C', "PMNT", "IRCT", "RRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode160Credit))),
			new BankTransactionCode("160", 'D', "PMNT", "RRCT", "RRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode160Debit))),
			new BankTransactionCode("161", 'C', "PMNT", "RRCT", "ESCT",	new string[] {"CBFF"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode161Credit))),
			new BankTransactionCode("162", 'C', "PMNT", "RRCT", "ESCT",	new string[] {"CBFR"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode162Credit))),
			new BankTransactionCode("163", 'C', "PMNT", "RRCT", "ESCT",	new string[] {"GOVT", "SSBE", "BENE"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode163Credit))),
			new BankTransactionCode("164", 'C', "PMNT", "RRCT", "ESCT",	new string[] {"IVPT"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode164Credit))),
			new BankTransactionCode("165", 'C', "PMNT", "RRCT", "ESCT",	new string[] {"CHAR"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode165Credit))),
			new BankTransactionCode("166", 'C', "PMNT", "RCDT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode166Credit))),
			new BankTransactionCode("167", 'C', "PMNT", "RCDT", "ESCT",	new string[] {"IVPT"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode167Credit))),
			new BankTransactionCode("168", 'C', "PMNT", "RRCT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode168Credit))),
			new BankTransactionCode("169", 'C', "PMNT", "RCDT", "ESCT",	new string[] {"CHAR"},			Txt.Get(nameof(Txt.BankTransactionCode_GVCode169Credit))),
			new BankTransactionCode("170", 'C', "PMNT", "RCHQ", "URCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode170Credit))),
			new BankTransactionCode("171", 'C', "PMNT", "IDDT", "ESDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode171Credit))),
			new BankTransactionCode("174", 'C', "PMNT", "IDDT", "BBDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode174Credit))),
			new BankTransactionCode("177", 'D', "PMNT", "ICDT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode177Debit))),
			new BankTransactionCode("181", 'C', "PMNT", "RDDT", "UPDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode181Credit))),
			new BankTransactionCode("182", 'C', "PMNT", "CCRD", "RIMB",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode182Credit))),
			new BankTransactionCode("183", 'C', "PMNT", "RCHQ", "UPCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode183Credit))),
			new BankTransactionCode("184", 'C', "PMNT", "RDDT", "UPDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode184Credit))),
			new BankTransactionCode("185", 'D', "PMNT", "ICHQ", "CCHQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode185Debit))),
			new BankTransactionCode("188", 'D', "PMNT", "IRCT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode188Debit))),
			new BankTransactionCode("189", 'C', "PMNT", "RRCT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode189Credit))),
			new BankTransactionCode("190", 'D', "PMNT", "CCRD", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode190Debit))),
			new BankTransactionCode("191", 'D', "PMNT", "ICDT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode191Debit))),
			new BankTransactionCode("192", 'C', "PMNT", "IDDT", "ESDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode192Credit))),
			new BankTransactionCode("193", 'D', "PMNT", "IDDT", "RCDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode193Debit))),
			new BankTransactionCode("194", 'C', "PMNT", "RCDT", "ESCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode194Credit))),
			new BankTransactionCode("195", 'D', "PMNT", "RDDT", "ESDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode195Debit))),
			new BankTransactionCode("196", 'C', "PMNT", "IDDT", "BBDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode196Credit))),
			new BankTransactionCode("197", 'D', "PMNT", "RDDT", "BBDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode197Debit))),
			new BankTransactionCode("198", 'C', "PMNT", "MCRD", "POSP",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode198Credit))),
			new BankTransactionCode("199", 'D', "PMNT", "MCRD", "DAJT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode199Debit))),
			new BankTransactionCode("201", 'D', "PMNT", "ICDT", "XBCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode201Debit1))),
			new BankTransactionCode("202", 'C', "PMNT", "RCDT", "XBCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode202Credit1))),
			new BankTransactionCode("201", 'D', "PMNT", "ICDT", "XBSA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode201Debit2))),
			new BankTransactionCode("202", 'C', "PMNT", "RCDT", "XBSA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode202Credit2))),
			new BankTransactionCode("201", 'D', "PMNT", "RCDT", "XRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode201Debit3))),
			new BankTransactionCode("202", 'C', "PMNT", "ICDT", "XRTN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode202Credit3))),
			new BankTransactionCode("203", 'C', "TRAD", "CLNC", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode203Credit))),
			new BankTransactionCode("203", 'D', "TRAD", "CLNC", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode203Debit))),
			new BankTransactionCode("204", 'C', "TRAD", "DCCT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode204Credit))),
			new BankTransactionCode("204", 'D', "TRAD", "DCCT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode204Debit))),
			new BankTransactionCode("205", 'C', "TRAD", "GUAR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode205Credit))),
			new BankTransactionCode("205", 'D', "TRAD", "GUAR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode205Debit))),
			new BankTransactionCode("206", 'C', "PMNT", "RCDT", "XBCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode206Credit))),
			new BankTransactionCode("208", 'C', "TRAD", "MCOP", "RIMB",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode208Credit))),
			new BankTransactionCode("208", 'D', "TRAD", "MDOP", "RIMB",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode208Debit))),
			new BankTransactionCode("209", 'D', "PMNT", "ICHQ", "CCCH",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode209Debit))),
			new BankTransactionCode("210", 'D', "PMNT", "ICDT", "XBCT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode210Debit))),
			new BankTransactionCode("212", 'D', "PMNT", "ICDT", "XBST",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode212Debit))),
			new BankTransactionCode("213", 'D', "PMNT", "RDDT", "XBDD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode213Debit))),
			new BankTransactionCode("214", 'D', "TRAD", "DOCC", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode214Debit))),
			new BankTransactionCode("215", 'C', "TRAD", "DOCC", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode215Credit))),
			new BankTransactionCode("216", 'D', "PMNT", "DRFT", "STAM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode216Debit))),
			new BankTransactionCode("217", 'C', "PMNT", "DRFT", "STAM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode217Credit1))),
			new BankTransactionCode("217", 'C', "PMNT", "DRFT", "STLR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode217Credit2))),
			new BankTransactionCode("218", 'D', "TRAD", "DCCT", "SOSI",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode218Debit))),
			new BankTransactionCode("219", 'C', "TRAD", "DCCT", "SOSE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode219Credit))),
			new BankTransactionCode("220", 'C', "PMNT", "RCHQ", "XRCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode220Credit))),
			new BankTransactionCode("221", 'C', "PMNT", "RCHQ", "XBCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode221Credit))),
			new BankTransactionCode("222", 'D', "PMNT", "ICHQ", "XBCQ",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode222Debit))),
			new BankTransactionCode("224", 'C', "PMNT", "CNTR", "FCDP",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode224Credit))),
			new BankTransactionCode("225", 'D', "PMNT", "CNTR", "FCWD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode225Debit))),
			new BankTransactionCode("301", 'C', "SECU", "CUST", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode301Credit))),
			new BankTransactionCode("302", 'C', "SECU", "CUST", "DVCA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode302Credit))),
			new BankTransactionCode("303", 'C', "SECU", "SETT", "TRAD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode303Credit))),
			new BankTransactionCode("303", 'D', "SECU", "SETT", "TRAD",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode303Debit))),
			new BankTransactionCode("304", 'C', "SECU", "MCOP", "ADJT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode304Credit))),
			new BankTransactionCode("304", 'D', "SECU", "MDOP", "ADJT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode304Debit))),
			new BankTransactionCode("305", 'D', "SECU", "CUST", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode305Debit))),
			new BankTransactionCode("306", 'D', "SECU", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode306Debit))),
			new BankTransactionCode("307", 'D', "SECU", "SETT", "SUBS",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode307Debit))),
			new BankTransactionCode("308", 'C', "SECU", "CORP", "EXWA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode308Credit))),
			new BankTransactionCode("308", 'D', "SECU", "CORP", "EXWA",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode308Debit))),
			new BankTransactionCode("309", 'C', "SECU", "CORP", "BONU",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode309Credit))),
			new BankTransactionCode("309", 'D', "SECU", "CORP", "BONU",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode309Debit))),
			new BankTransactionCode("310", 'C', "SECU", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode310Credit))),
			new BankTransactionCode("310", 'D', "SECU", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode310Debit))),
			new BankTransactionCode("311", 'C', "DERV", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode311Credit))),
			new BankTransactionCode("311", 'D', "DERV", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode311Debit))),
			new BankTransactionCode("320", 'D', "SECU", "CASH", "TRFE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode320Debit))),
			new BankTransactionCode("321", 'D', "SECU", "CUST", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode321Debit))),
			new BankTransactionCode("321", 'C', "SECU", "CUST", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode321Credit))),
			new BankTransactionCode("330", 'C', "SECU", "CUST", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode330Credit))),
			new BankTransactionCode("340", 'C', "SECU", "CUST", "REDM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode340Credit))),
			new BankTransactionCode("399", 'C', "ACMT", "ACOP", "PSTE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode399Credit))),
			new BankTransactionCode("399", 'D', "ACMT", "ADOP", "PSTE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode399Debit))),
			new BankTransactionCode("403", 'D', "FORX", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode403Debit))),
			new BankTransactionCode("404", 'D', "FORX", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode404Debit))),
			new BankTransactionCode("405", 'D', "FORX", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode405Debit))),
			new BankTransactionCode("406", 'C', "FORX", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode406Credit))),
			new BankTransactionCode("406", 'D', "FORX", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode406Debit))),
			new BankTransactionCode("407", 'C', "FORX", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode407Credit))),
			new BankTransactionCode("407", 'D', "FORX", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode407Debit))),
			new BankTransactionCode("408", 'C', "FORX", "MCOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode408Credit))),
			new BankTransactionCode("409", 'C', "FORX", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode409Credit))),
			new BankTransactionCode("411", 'D', "FORX", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode411Debit))),
			new BankTransactionCode("412", 'C', "FORX", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode412Credit))),
			new BankTransactionCode("413", 'D', "FORX", "FWRD", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode413Debit))),
			new BankTransactionCode("414", 'C', "FORX", "FWRD", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode414Credit))),
			new BankTransactionCode("415", 'D', "FORX", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode415Debit))),
			new BankTransactionCode("416", 'C', "FORX", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode416Credit))),
			new BankTransactionCode("417", 'D', "FORX", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode417Debit))),
			new BankTransactionCode("418", 'C', "FORX", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode418Credit))),
			new BankTransactionCode("419", 'D', "FORX", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode419Debit))),
			new BankTransactionCode("420", 'C', "FORX", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode420Credit))),
			new BankTransactionCode("421", 'C', "FORX", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode421Credit))),
			new BankTransactionCode("421", 'D', "FORX", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode421Debit))),
			new BankTransactionCode("422", 'C', "FORX", "SWAP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode422Credit))),
			new BankTransactionCode("422", 'D', "FORX", "SWAP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode422Debit))),
			new BankTransactionCode("423", 'C', "PMET", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode423Credit))),
			new BankTransactionCode("424", 'D', "PMET", "SPOT", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode424Debit))),
			new BankTransactionCode("601", 'D', "LDAS", "FTLN", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode601Debit))),
			new BankTransactionCode("602", 'C', "LDAS", "FTLN", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode602Credit))),
			new BankTransactionCode("603", 'D', "LDAS", "FTLN", "PPAY",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode603Debit))),
			new BankTransactionCode("604", 'D', "LDAS", "MDOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode604Debit))),
			new BankTransactionCode("605", 'D', "LDAS", "MDOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode605Debit))),
			new BankTransactionCode("606", 'C', "LDAS", "FTLN", "DDWN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode606Credit))),
			new BankTransactionCode("606", 'D', "LDAS", "FTLN", "DDWN",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode606Debit))),
			new BankTransactionCode("607", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode607Debit))),
			new BankTransactionCode("801", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode801Debit))),
			new BankTransactionCode("802", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode802Debit))),
			new BankTransactionCode("805", 'C', "ACMT", "OPCL", "ACCC",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode805Credit))),
			new BankTransactionCode("805", 'D', "ACMT", "OPCL", "ACCC",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode805Debit))),
			new BankTransactionCode("806", 'C', "ACMT", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode806Credit))),
			new BankTransactionCode("806", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode806Debit))),
			new BankTransactionCode("807", 'C', "ACMT", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode807Credit))),
			new BankTransactionCode("807", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode807Debit))),
			new BankTransactionCode("808", 'C', "ACMT", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Credit1))),
			new BankTransactionCode("808", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Debit1))),
			new BankTransactionCode("808", 'C', "PMNT", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Credit2))),
			new BankTransactionCode("808", 'D', "PMNT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Debit2))),
			new BankTransactionCode("808", 'C', "TRAD", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Credit3))),
			new BankTransactionCode("808", 'D', "TRAD", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode808Debit3))),
			new BankTransactionCode("809", 'D', "ACMT", "MDOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Debit1))),
			new BankTransactionCode("809", 'C', "ACMT", "MCOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Credit1))),
			new BankTransactionCode("809", 'D', "PMNT", "MDOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Debit2))),
			new BankTransactionCode("809", 'C', "PMNT", "MCOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Credit2))),
			new BankTransactionCode("809", 'D', "TRAD", "MDOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Debit3))),
			new BankTransactionCode("809", 'C', "TRAD", "MCOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Credit3))),
			new BankTransactionCode("809", 'D', "LDAS", "MDOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Debit4))),
			new BankTransactionCode("809", 'C', "LDAS", "MCOP", "COMM",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode809Credit4))),
			new BankTransactionCode("810", 'D', "ACMT", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode810Debit))),
			new BankTransactionCode("810", 'C', "ACMT", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode810Credit))),
			new BankTransactionCode("811", 'D', "LDAS", "MDOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode811Debit))),
			new BankTransactionCode("811", 'C', "LDAS", "MCOP", "CHRG",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode811Credit))),
			new BankTransactionCode("812", 'D', "LDAS", "MDOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode812Debit))),
			new BankTransactionCode("812", 'C', "LDAS", "MCOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode812Credit))),
			new BankTransactionCode("813", 'D', "LDAS", "MDOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode813Debit))),
			new BankTransactionCode("814", 'C', "ACMT", "MCOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode814Credit))),
			new BankTransactionCode("814", 'D', "ACMT", "MDOP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode814Debit))),
			new BankTransactionCode("815", 'C', "ACMT", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode815Credit))),
			new BankTransactionCode("816", 'C', "ACMT", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode816Credit))),
			new BankTransactionCode("817", 'C', "ACMT", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode817Credit))),
			new BankTransactionCode("818", 'D', "PMNT", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode818Debit))),
			new BankTransactionCode("819", 'C', "PMNT", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode819Credit))),
			new BankTransactionCode("820", 'C', "PMNT", "RCDT", "BOOK",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode820Credit))),
			new BankTransactionCode("820", 'D', "PMNT", "ICDT", "BOOK",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode820Debit))),
			new BankTransactionCode("821", 'D', "PMNT", "MDOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode821Debit))),
			new BankTransactionCode("822", 'C', "PMNT", "MCOP", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode822Credit))),
			new BankTransactionCode("823", 'C', "LDAS", "FTDP", "RPMT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode823Credit))),
			new BankTransactionCode("823", 'D', "LDAS", "FTDP", "DPST",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode823Debit))),
			new BankTransactionCode("824", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode824Debit))),
			new BankTransactionCode("825", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode825Debit))),
			new BankTransactionCode("826", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode826Debit))),
			new BankTransactionCode("827", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode827Debit))),
			new BankTransactionCode("828", 'C', "LDAS", "FTDP", "RPMT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode828Credit))),
			new BankTransactionCode("828", 'D', "LDAS", "FTDP", "DPST",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode828Debit))),
			new BankTransactionCode("829", 'C', "LDAS", "FTDP", "RPMT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode829Credit))),
			new BankTransactionCode("829", 'D', "LDAS", "FTDP", "DPST",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode829Debit))),
			new BankTransactionCode("830", 'C', "LDAS", "FTDP", "INTR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode830Credit))),
			new BankTransactionCode("831", 'D', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode831Debit))),
			new BankTransactionCode("832", 'D', "LDAS", "OTHR", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode832Debit))),
			new BankTransactionCode("833", 'C', "CAMT", "CAPL", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode833Credit))),
			new BankTransactionCode("833", 'D', "CAMT", "CAPL", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode833Debit))),
			new BankTransactionCode("834", 'C', "CAMT", "CAPL", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode834Credit))),
			new BankTransactionCode("834", 'D', "CAMT", "CAPL", "OTHR",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode834Debit))),
			new BankTransactionCode("835", 'C', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode835Credit))),
			new BankTransactionCode("835", 'D', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode835Debit))),
			new BankTransactionCode("836", 'C', "ACMT", "MCOP", "ADJT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode836Credit))),
			new BankTransactionCode("836", 'D', "ACMT", "MDOP", "ADJT",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode836Debit))),
			new BankTransactionCode("837", 'D', "ACMT", "MDOP", "TAXE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode837Debit))),
			new BankTransactionCode("888", 'C', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode888Credit))),
			new BankTransactionCode("888", 'D', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode888Debit))),
			new BankTransactionCode("899", 'C', "ACMT", "ACOP", "PSTE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode899Credit))),
			new BankTransactionCode("899", 'D', "ACMT", "ADOP", "PSTE",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode899Debit))),
			new BankTransactionCode("997", 'D', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode997Debit))),
			new BankTransactionCode("999", 'C', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode999Credit))),
			new BankTransactionCode("999", 'D', "XTND", "NTAV", "NTAV",					null, Txt.Get(nameof(Txt.BankTransactionCode_GVCode999Debit))),
		};

		/// <summary>
		/// Computed on every read instead of stored, so it always agrees with CreditDebit. The
		/// constructor's check guarantees the conversion cannot throw.
		/// </summary>
		public SepaCreditDebitIndicator CreditDebitIndicator => _GetCreditDebitIndicator(CreditDebit);

		/// <summary>
		/// Three-character lookup key compared with == by the GetBankTransactionCodes(string) scan.
		/// It is the only field that lookup matches on.
		/// </summary>
		public string	GVCode				{ get; }
		/// <summary>
		/// The constructor enforces this rule. Lookups filter on the enum derived from this
		/// character, not on the character itself.
		/// </summary>
		public char		CreditDebit			{ get; }	// "The valid codes for this data element are C (Credit) and D (Debit).
		/// <summary>
		/// Domain, family and sub-family are stored as given and take no part in any lookup.
		/// Several rows share the same triple under different GV codes, for example PMNT/RCDT/ESCT.
		/// </summary>
		public string	DomainCode			{ get; }
		public string	FamilyCode			{ get; }
		public string	SubFamilyCode		{ get; }
		/// <summary>
		/// An array that is present is searched with exact, case-sensitive matching. A null purpose
		/// code therefore matches only rows whose list is null.
		/// </summary>
		public string[]	PurposeCodes		{ get; }	// If the array is null, it means the purpose code doesn't matter
		/// <summary>
		/// No lookup reads this value. It holds whatever Txt.Get returned for the row's key when
		/// the table was built.
		/// </summary>
		public string	Name				{ get; }	// just for information

		/// <summary>
		/// Credit and Debit test exact uppercase characters. After construction exactly one of them
		/// is true, because the constructor rejects any other character.
		/// </summary>
		public bool Credit => (CreditDebit == 'C');
		public bool Debit => (CreditDebit == 'D');
		#endregion
	}
}
