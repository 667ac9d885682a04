/*
 * Turns a JSON dummy-data document into a flat array of entry objects, optionally expanding
 * batched entries. The constructor splits the root into an entries array and an optional top-level
 * "batches" object. _CreateEntries then visits each entry in order. It stamps fixed default fields
 * on the entry. Unless the mode is Ignore, it also resolves the entry's "_Batch", gives the entry
 * a "_BatchID", prepares the batch items and derives the master's totals from them. The static
 * factories only load JSON from a stream or an embedded resource and pass it to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Galvira.Json;

namespace Galvira.Supa
{
	sealed internal class SupaDummyCCDataTemplate
	{
		/// <summary>
		/// Ignore keeps every entry as written. Master keeps each batched entry with its batch
		/// resolved and its totals filled in. Batches puts the prepared batch items in place of
		/// their master.
		/// </summary>
		internal enum BatchMode { Ignore, Master, Batches };
		private const BatchMode DefaultBatchMode = BatchMode.Ignore;

		private readonly JsonObject[] m_vEntries;

		internal SupaDummyCCDataTemplate(JsonValue jsonRoot, BatchMode nMode = BatchMode.Ignore)
		{
			if (jsonRoot == null) throw new ArgumentNullException(nameof(jsonRoot));

			JsonArray jsonEntries;
			// The root may be the entries array itself or an object holding it under "entries".
			// Only the object case sets jsonMainBatch, so a bare array has no batches section.
			jsonEntries = _GetEntriesArray(jsonRoot, out JsonObject jsonMainBatch)
				?? throw new ArgumentException("missing entries array", nameof(jsonRoot));
			var jsonBatches = jsonMainBatch?["batches"] as JsonObject;
			m_vEntries = _CreateEntries(nMode, jsonEntries, jsonBatches);
		}

		internal IEnumerable<JsonObject> Entries
		{
			get { return m_vEntries; }
		}

		private static JsonObject[] _CreateEntries(BatchMode nMode, JsonArray jsonEntries, JsonObject jsonBatches = null)
		{
			var schema = new List<JsonObject>();
			// Entries are edited in place, so the caller's JSON tree keeps the defaults and any
			// assigned "_BatchID" afterwards.
			foreach (JsonObject jsonEntry in jsonEntries)
			{
				SetDefaultValues(jsonEntry);

				var jsonBatchRef = jsonEntry["_Batch"];
				if (jsonBatchRef != null && nMode != BatchMode.Ignore)
				{
					// A string "_Batch" names a batch in the top-level batches section. Any other
					// value is taken as the batch itself, either an array or an object with
					// "entries".
					string sBatchRefID = jsonBatchRef.JsonType == JsonType.String ? jsonBatchRef.ValueAsString : null;
					bool fIsSharedRef = sBatchRefID != null;
					if (sBatchRefID != null)
					{
						if (jsonBatches == null) throw new ArgumentException("No batches section. Can not resolve reference to batch:" + sBatchRefID, nameof(jsonEntries));
						jsonBatchRef = jsonBatches[sBatchRefID];
						if (jsonBatchRef == null) throw new ArgumentException("Can not resolve reference to batch:" + sBatchRefID, nameof(jsonEntries));
					}

					string sBatchID = (string)jsonEntry["_BatchID"];
					if (sBatchID == null)
					{
						// If this is a batch reference, reuse reference id, otherwise create our own id.
						sBatchID = sBatchRefID ?? _CreateBatchID();
						jsonEntry["_BatchID"] = sBatchID;
					}

					// A named batch may be shared by several entries, so its items are cloned
					// before anything is written to them. An inline batch is edited in place.
					var jsonBatchEntries = _GetEntriesArray(jsonBatchRef, out JsonObject jsonBatchMainBatch)
						?? throw new ArgumentException("missing batch entries array");
					if (fIsSharedRef)
					{
						// Clone JSON to ensure this will not be modified
						jsonBatchEntries = (JsonArray)jsonBatchEntries.Clone();
					}

					SetDefaultValues(jsonBatchEntries);

					SyncProperties(jsonEntry, jsonBatchEntries);

					if (nMode == BatchMode.Master)
					{
						schema.Add(jsonEntry);
					}
					else
					{
						// In this mode the master is left out, and only its items, with the
						// inherited days, reach the result.
						schema.AddRange(jsonBatchEntries.ToArray<JsonObject>());
					}
				}
				else
				{
					// Reached for unbatched entries and for every entry in Ignore mode; a
					// "_BatchID" there fails only when "_Batch" is missing.
					if (jsonBatchRef == null && jsonEntry.HasOwnProperty("_BatchID")) throw new ArgumentException("entry with invalid _BatchID (or missing _Batch)", nameof(jsonEntries));
					schema.Add(jsonEntry);
				}
			}
			return schema.ToArray();
		}

		private static void SetDefaultValues(JsonArray jsonEntries)
		{
			foreach (JsonObject jsonEntry in jsonEntries)
			{
				SetDefaultValues(jsonEntry);
			}
		}

		private static void SetDefaultValues(JsonObject jsonEntry)
		{
			// Every master and batch item gets the same "BkTxCd" and "GVCode", and the five
			// "RmtdAcct" fields are nulled whatever they held.
			jsonEntry["BkTxCd"] = "NMSC";
			jsonEntry["GVCode"] = "835";
			if (jsonEntry.HasOwnProperty("RmtInfCC"))
			{
				// This dummy entry has a "RmtInfCC" tag, use it as "RmtInf" tag
				jsonEntry["RmtInf"] = jsonEntry["RmtInfCC"];
				jsonEntry["RmtInfCC"] = null;
			}
			jsonEntry["RmtdAcctCtry"] = null;
			jsonEntry["RmtdAcctBankCode"] = null;
			jsonEntry["RmtdAcctNo"] = null;
			jsonEntry["RmtdAcctBIC"] = null;
			jsonEntry["RmtdAcctIBAN"] = null;
		}

		private static void SyncProperties(JsonObject jsonEntry, JsonArray jsonBatchEntries)
		{
			_InheritProperty(jsonEntry, jsonBatchEntries, "_Day");
			_InheritProperty(jsonEntry, jsonBatchEntries, "_ValDay");
			_InheritProperty(jsonEntry, jsonBatchEntries, "_TxDay");

			_CalcEntryAmount(jsonEntry, jsonBatchEntries);
		}

		/// <summary>
		/// Copies the value to every item lacking the property; items that have it keep their own.
		/// </summary>
		private static bool _InheritProperty(JsonObject jsonEntry, JsonArray jsonBatchEntries, string sName)
		{
			bool fInherited = false;
			if (jsonEntry.HasOwnProperty(sName))
			{
				var jsonValue = jsonEntry[sName];
				foreach (JsonObject jsonBatchEntry in jsonBatchEntries)
				{
					if (!jsonBatchEntry.HasOwnProperty(sName))
					{
						jsonBatchEntry[sName] = jsonValue;
						fInherited = true;
					}
				}
			}
			return fInherited;
		}

		/// <summary>
		/// Acts only when the master has no amount, currency or indicator. Items are summed with
		/// credits added and debits subtracted, and the sign picks the indicator: 100 CRDT and 250
		/// DBIT give -150, stored as Amt 150 with DBIT. A missing or differing item currency
		/// returns false before anything is written. Any indicator other than CRDT or DBIT throws.
		/// An empty batch gives 0 CRDT and passes a null currency.
		/// </summary>
		private static bool _CalcEntryAmount(JsonObject jsonEntry, JsonArray vBatchEntries)
		{
			var aEntry = new SupaRecordJson(jsonEntry);
			if (!aEntry.HasValue(SupaRecord.Amt) && !aEntry.HasValue(SupaRecord.AmtCcy) && !aEntry.HasValue(SupaRecord.CdtDbtInd))
			{
				decimal aAmt = default;
				string sAmtCcy = null;

				foreach (JsonObject jsonBatchEntry in vBatchEntries)
				{
					var aBatchEntry = new SupaRecordJson(jsonBatchEntry);
					var sBatchAmtCcy = aBatchEntry.GetValue(SupaRecord.AmtCcy);
					if (sBatchAmtCcy == null) return false;
					if (sAmtCcy == null) sAmtCcy = sBatchAmtCcy;
					if (sAmtCcy != sBatchAmtCcy) return false;

					var sCdtDbtInd = aBatchEntry.GetValue(SupaRecord.CdtDbtInd);
					decimal aBatchAmt = aBatchEntry.GetDecimal(SupaRecord.Amt);
					switch (sCdtDbtInd)
					{
						case SupaRecord.CRDT:
							aAmt += aBatchAmt;
							break;
						case SupaRecord.DBIT:
							aAmt -= aBatchAmt;
							break;
						case null:
							throw new ArgumentException("invalid " + SupaRecord.CdtDbtInd + ":null");
						default:
							throw new ArgumentException("invalid " + SupaRecord.CdtDbtInd + ":" + sCdtDbtInd);
					}
				}

				if (aAmt >= 0)
				{
					aEntry.SetDecimal(SupaRecord.Amt, aAmt);
					aEntry.SetValue(SupaRecord.CdtDbtInd, SupaRecord.CRDT);
				}
				else
				{
					aEntry.SetDecimal(SupaRecord.Amt, -aAmt);
					aEntry.SetValue(SupaRecord.CdtDbtInd, SupaRecord.DBIT);
				}

				aEntry.SetValue(SupaRecord.AmtCcy, sAmtCcy);
				return true;
			}
			return false;
		}

		private static JsonArray _GetEntriesArray(JsonValue jsonSectionRoot, out JsonObject jsonObject)
		{
			// For an object without "entries" the fallback is the object itself, which is no
			// array, so null comes back and callers throw.
			jsonObject = jsonSectionRoot as JsonObject;
			return (jsonObject?["entries"] ?? jsonSectionRoot) as JsonArray;
		}

		static private string _CreateBatchID()
		{
			return Guid.NewGuid().ToString();
		}

		internal static SupaDummyCCDataTemplate Create(JsonValue jsonDummyData, BatchMode nBatchMode = BatchMode.Ignore) => new SupaDummyCCDataTemplate(jsonDummyData, nBatchMode);

		internal static SupaDummyCCDataTemplate FromStream(Stream aStream, BatchMode nBatchMode = BatchMode.Ignore)
		{
			if (aStream == null) throw new ArgumentNullException(nameof(aStream));
			// The nBatchMode argument is passed on to Create.
			return Create(JsonValue.Load(aStream), nBatchMode);
		}

		internal static SupaDummyCCDataTemplate FromManifestResourceStream(string sName, BatchMode nBatchMode = BatchMode.Ignore) => FromManifestResourceStream(Assembly.GetExecutingAssembly(), sName, nBatchMode);

		internal static SupaDummyCCDataTemplate FromManifestResourceStream(Assembly aAssembly, string sName, BatchMode nBatchMode = BatchMode.Ignore)
		{
			if (aAssembly == null) throw new ArgumentNullException(nameof(aAssembly));

			// GetManifestResourceStream returns null for an unknown name, which FromStream rejects
			// with ArgumentNullException.
			using (var aStream = aAssembly.GetManifestResourceStream(sName))
			{
				return FromStream(aStream, nBatchMode);
			}
		}
	}
}
