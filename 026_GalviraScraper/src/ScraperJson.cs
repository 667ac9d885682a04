/*
 * Converts scraper data between in-memory objects and JSON objects. Balances and results are
 * mapped field by field here, each by a writer and a reader that must agree on short keys such as
 * "Amt" and "CdtDbtInd". Accounts and statement entries are passed on to SupaConverter.
 * ConvertStatement builds a whole statement from these pieces, and ConvertResult stores the
 * challenge data and diagnostic trace as Base64 text so binary and multi-line content fits in a
 * JSON string.
 */
using System;
using System.Text;

using Galvira.Json;
using Galvira.Supa;
using Galvira.Interweb;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// ScraperJson provides static methods to convert Scraper objects to JSON
	/// and vice versa.
	/// </summary>
	public static class ScraperJson
	{
		/// <summary>
		/// Serialize a SepaBalance to JSON.
		/// </summary>
		public static JsonObject ConvertBalance(SepaBalance aBalance)
		{
			if (aBalance == null) return null;

			JsonObject jsBalance = new JsonObject();

			jsBalance.SetIfNotEmpty("TpCd", aBalance.TypeCode);

			SepaAmount amt = aBalance.Amount;
			// The amount, its credit/debit indicator and its currency are written only together,
			// and only when the amount is not empty.
			if (!amt.IsEmpty)
			{
				jsBalance.SetIfNotEmpty("Amt", amt.Amount);
				jsBalance.SetIfNotEmpty("CdtDbtInd", amt.CreditDebitIndicatorCode);
				jsBalance.SetIfNotEmpty("Ccy", amt.Currency);
			}

			// CdtLineIncl is written only next to a non-empty credit line amount, and no separate
			// credit line currency is stored; the reader below depends on both of these.
			if (!aBalance.CreditLineAmount.IsEmpty)
			{
				jsBalance["CdtLineIncl"] = aBalance.CreditLineIncluded;
				jsBalance.SetIfNotEmpty("CdtLineAmt", aBalance.CreditLineAmount.Amount);
			}

			jsBalance.SetIfNotEmpty("Dt", JsonDate.ToDateString(aBalance.Date));

			return jsBalance;
		}

		/// <summary>
		/// Deserialize a SepaBalance from JSON.
		/// </summary>
		public static SepaBalance ConvertBalance(JsonObject jsBalance)
		{
			if (jsBalance == null) return null;

			SepaBalance aBalance = new SepaBalance();

			aBalance.TypeCode = jsBalance.GetIfNotEmpty("TpCd");

			aBalance.Amount.Amount = jsBalance.GetIfNotNaN<decimal>("Amt", 0);
			aBalance.Amount.CreditDebitIndicatorCode = jsBalance.GetIfNotEmpty("CdtDbtInd");
			aBalance.Amount.Currency = jsBalance.GetIfNotEmpty("Ccy");

			// Like the writer, the included flag is read only when a credit line amount is
			// present, so a CdtLineIncl key on its own is ignored.
			if (jsBalance.HasOwnProperty("CdtLineAmt"))
			{
				if (jsBalance.HasOwnProperty("CdtLineIncl"))
				{
					aBalance.CreditLineIncluded = (bool)jsBalance["CdtLineIncl"];
				}

				aBalance.CreditLineAmount.Amount = jsBalance.GetIfNotNaN<decimal>("CdtLineAmt", 0);
				// The credit line currency is never serialized, so it is copied from the main
				// amount's currency.
				aBalance.CreditLineAmount.Currency = aBalance.Amount.Currency;
			}

			aBalance.Date = JsonDate.Parse(jsBalance.GetIfNotEmpty("Dt"));

			return aBalance;
		}

		/// <summary>
		/// Serialize a SepaAccount to JSON.
		/// </summary>
		public static JsonObject ConvertAccount(SepaAccount aAccount)
		{
			return SupaConverter.ProduceJson(aAccount);
		}
		
		/// <summary>
		/// Deserialize a SepaAccount from JSON.
		/// </summary>
		public static SepaAccount ConvertAccount(JsonObject jsAccount)
		{
			return SupaConverter.ProduceAccount(jsAccount);
		}

		/// <summary>
		/// Serialize a SepaStatementEntry to JSON.
		/// </summary>
		public static JsonObject ConvertStatementEntry(SepaStatementEntry aEntry)
		{
			return ConvertStatementEntry(aEntry, null);
		}

		/// <summary>
		/// Serialize a SepaStatementEntry to JSON.
		/// </summary>
		public static JsonObject ConvertStatementEntry(SepaStatementEntry aEntry, SepaTransactionDetails aTxn)
		{
			return SupaConverter.ProduceJson(aEntry, aTxn);
		}
		
		/// <summary>
		/// Serialize a Sepa Account Statement to JSON.
		/// </summary>
		public static JsonObject ConvertStatement(SepaStatement aStmt)
		{
			if (aStmt == null) throw new ArgumentNullException(nameof(aStmt));

			JsonObject jsDoc = new JsonObject();

			jsDoc["Acct"] = ConvertAccount(aStmt.Account);

			// The "Bals" and "Ntrys" keys are left out entirely when their collections are empty.
			if (aStmt.Balances.Count > 0)
			{
				JsonArray jsBals = new JsonArray();
				foreach (SepaBalance bal in aStmt.Balances)
				{
					jsBals.Add(ConvertBalance(bal));
				}
				jsDoc["Bals"] = jsBals;
			}

			SepaStatementEntries entries = aStmt.Entries;

			if (entries.Count > 0)
			{
				JsonArray jsEntries = new JsonArray();
				// Each transaction detail becomes its own JSON item that repeats its parent entry.
				// An entry with three details gives three items, and an entry with no details
				// gives one item built from the entry alone.
				foreach (SepaStatementEntry entry in entries)
				{
					SepaTransactionDetailsCollection details = entry.TransactionDetails;
					if (details.Count > 0)
					{
						foreach (SepaTransactionDetails txn in details)
						{
							jsEntries.Add(ConvertStatementEntry(entry, txn));
						}
					}
					else
					{
						jsEntries.Add(ConvertStatementEntry(entry));
					}
				}
				jsDoc["Ntrys"] = jsEntries;
			}

			return jsDoc;
		}

		/// <summary>
		/// Serialize a Sepa Account Statement to JSON.
		/// </summary>
		public static JsonObject ConvertStatement(SepaDocument aDoc)
		{
			if (aDoc == null) throw new ArgumentNullException();

			SepaBankToCustomerMessage aMsg = aDoc.Message as SepaBankToCustomerMessage;
			if (aMsg == null) throw new ArgumentException();
			// Only a bank-to-customer message with exactly one statement is converted; a message
			// with two statements throws NotSupportedException and neither statement is dropped.
			if (aMsg.Statements.Count != 1) throw new NotSupportedException(); // Has to have exactly one statement

			return ConvertStatement(aMsg.Statement);
		}

		public static JsonObject ConvertResult(ScraperResult aRes)
		{
			if (aRes == null) throw new ArgumentNullException();

			JsonObject jsRes = new JsonObject();

			jsRes["Code"] = (int)aRes.Code;

			string sText = aRes.DisplayText;
			jsRes.SetIfNotEmpty("Text", sText);

			// ChallengeType is written only when it is not None, and the reader passes None as its
			// fallback, so a result without a challenge reads back the same.
			if (aRes.ChallengeType != ScraperResultChallengeType.None)
			{
				jsRes["ChallengeType"] = (int)aRes.ChallengeType;
			}
			if (aRes.ChallengeData != null)
			{
				jsRes["ChallengeData"] = Convert.ToBase64String(aRes.ChallengeData);
			}

			string sTrace = aRes.DiagnosticTrace;
			if (!String.IsNullOrEmpty(sTrace))
			{
				// The trace is encoded as UTF-8 bytes and then Base64, and
				// ConvertResult(JsonObject) undoes these two steps in reverse order.
				jsRes["Trace"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(sTrace));
			}

			return jsRes;
		}

		public static ScraperResult ConvertResult(JsonObject jsRes)
		{
			if (jsRes == null) throw new ArgumentNullException();

			// Success is passed as the fallback value for a result object that has no Code key.
			ScraperResultCode code = jsRes.GetIfNotNaN<ScraperResultCode>("Code", ScraperResultCode.Success);
			string sText = jsRes.GetIfNotEmpty("Text");

			string sTrace = jsRes.GetIfNotEmpty("Trace");
			if (!String.IsNullOrEmpty(sTrace))
			{
				sTrace = Encoding.UTF8.GetString(Convert.FromBase64String(sTrace));
			}

			ScraperResultChallengeType chlgType = jsRes.GetIfNotNaN<ScraperResultChallengeType>("ChallengeType", ScraperResultChallengeType.None);
			string sChlgData = jsRes.GetIfNotEmpty("ChallengeData");
			byte[] vChlgData = null;
			if (!String.IsNullOrEmpty(sChlgData))
			{
				vChlgData = Convert.FromBase64String(sChlgData);
			}

			// SetChallenge is called even when the type is None and the data is null, so the
			// challenge state comes only from the JSON.
			ScraperResult aRes = new ScraperResult(code, sText, sTrace);
			aRes.SetChallenge(chlgType, vChlgData);

			return aRes;
		}

	}
}
