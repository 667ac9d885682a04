/*
 * Loads master entries and their batch items from JSON and serves them through
 * SupaDummyDataSetBase. The constructor splits the root into an entries array and an optional
 * top-level "batches" object. _CreateEntries wraps each entry as a record and checks its _Day
 * order. For a batched entry, it also resolves the batch, assigns a "_BatchID", wraps the items,
 * fills the master's totals and files the items under that id. OnGetBatchEntries later finds them
 * again through the record's "_BatchID".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Supa
{
	public sealed class SupaDummyDataSet : SupaDummyDataSetBase
	{
		private readonly SupaRecordJson[]						m_vEntries;
		/// <summary>
		/// Entries naming the same batch without their own "_BatchID" share one key. The later
		/// entry's records, built over the same JSON, replace the earlier ones.
		/// </summary>
		private readonly Dictionary<string, SupaRecordJson[]>	m_vBatches;

		public SupaDummyDataSet(JsonValue jsonRoot)
		{
			if (jsonRoot == null) throw new ArgumentNullException(nameof(jsonRoot));

			var jsonEntries = _GetEntriesArray(jsonRoot, out JsonObject jsonMainBatch);
			if (jsonEntries == null) throw new ArgumentException("missing entries array", nameof(jsonRoot));
			var jsonBatches = jsonMainBatch?["batches"] as JsonObject;

			(m_vEntries, m_vBatches) = _CreateEntries(jsonEntries, jsonBatches);
		}

		public override SupaRecord[] Entries
		{
			get
			{
				return m_vEntries;
			}
		}

		protected override SupaRecord[] OnGetBatchEntries(SupaRecord aRecord)
		{
			string sBatchID = aRecord.GetValue("_BatchID");
			// An id missing from the map makes the Dictionary indexer throw KeyNotFoundException.
			return sBatchID == null ? null : m_vBatches[sBatchID];
		}

		private static (SupaRecordJson[] schema, Dictionary<string, SupaRecordJson[]> vBatches) _CreateEntries(JsonArray jsonEntries, JsonObject jsonBatches = null)
		{
			var schema = new List<SupaRecordJson>(jsonEntries.Count);
			var vBatches = new Dictionary<string, SupaRecordJson[]>();
			foreach (JsonObject jsonEntry in jsonEntries)
			{
				var aEntry = new SupaRecordJson(jsonEntry);
				// Each entry is checked against the previously added master, and the first entry
				// is compared with null.
				_EnsureOrdered(schema.LastOrDefault(), aEntry);
				schema.Add(aEntry);

				var jsonBatchRef = jsonEntry["_Batch"];
				if (jsonBatchRef != null)
				{
					string sBatchRefID = jsonBatchRef.JsonType == JsonType.String ? jsonBatchRef.ValueAsString : null;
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

					var jsonBatchEntries = _GetEntriesArray(jsonBatchRef, out JsonObject jsonBatchMainBatch)
						?? throw new ArgumentException("missing batch entries array");
					// Named batches are not cloned here, so the shared batch JSON itself is
					// wrapped and written to.
					var vBatchEntries = _CreateEntries(jsonBatchEntries);

					// Only items lacking "_Day" take it. With two entries on days 5 and 20 sharing
					// a batch, the items keep 5 from the first.
					_InheritProperty(jsonEntry, jsonBatchEntries, "_Day");
					_CalcEntryAmount(aEntry, vBatchEntries);

					vBatches[sBatchID] = vBatchEntries;
				}
				else if (jsonEntry.HasOwnProperty("_BatchID"))
				{
					throw new ArgumentException("entry with invalid _BatchID (or missing _Batch)", nameof(jsonEntries));
				}
			}
			return (schema.ToArray(), vBatches);
		}

		private static void _EnsureOrdered(SupaRecord aPrevEntry, SupaRecord aEntry)
		{
			if (!aEntry.HasValue("_Day")) throw new ArgumentException("missing _Day property", nameof(aEntry));
			int nDay = aEntry.GetNumber("_Day");
			// Range(1, 31) allows 1 through 31 only. Equal days pass, so the sequence 1, 5, 5, 3
			// fails only at the 3.
			if (!Enumerable.Range(1, 31).Contains(nDay)) throw new ArgumentException("invalid _Day property value", nameof(aEntry));

			// Ensure that entries are increasingly ordered
			if (aPrevEntry != null && aPrevEntry.GetNumber("_Day") > nDay) throw new ArgumentException("entries not ordered (by _Day)");
		}

		private static SupaRecordJson[] _CreateEntries(JsonArray jsonEntries)
		{
			int nEntryCount = jsonEntries.Count;
			// Only batch arrays come through here, so an empty batch is an error while an empty
			// top-level entries array is accepted.
			if (nEntryCount == 0) throw new ArgumentException("unexpected empty json array", nameof(jsonEntries));

			var vEntries = new List<SupaRecordJson>(nEntryCount);
			foreach (JsonObject jsonEntry in jsonEntries)
			{
				vEntries.Add(_CreateEntry(jsonEntry));
			}
			return vEntries.ToArray();
		}

		private static SupaRecordJson _CreateEntry(JsonObject jsonEntry)
		{
			return new SupaRecordJson(jsonEntry);
		}

		private static bool _InheritProperty(JsonObject jsonEntry, JsonArray jsonBatchEntries, string sName)
		{
			bool bInherited = false;
			if (jsonEntry.HasOwnProperty(sName))
			{
				var jsonValue = jsonEntry[sName];
				foreach (JsonObject jsonBatchEntry in jsonBatchEntries)
				{
					if (!jsonBatchEntry.HasOwnProperty(sName))
					{
						jsonBatchEntry[sName] = jsonValue;
						bInherited = true;
					}
				}
			}
			return bInherited;
		}

		/// <summary>
		/// Runs only when the master lacks amount, currency and indicator. 40 DBIT and 15 CRDT sum
		/// to -25, stored as 25 DBIT. A missing or mixed currency returns false unchanged, and any
		/// other indicator throws.
		/// </summary>
		private static bool _CalcEntryAmount(SupaRecord aEntry, IEnumerable<SupaRecord> vBatchEntries)
		{
			if (!aEntry.HasValue(SupaRecord.Amt) && !aEntry.HasValue(SupaRecord.AmtCcy) && !aEntry.HasValue(SupaRecord.CdtDbtInd))
			{
				decimal aAmt = default;
				string sAmtCcy = null;

				foreach (var aBatchEntry in vBatchEntries)
				{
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
			jsonObject = jsonSectionRoot as JsonObject;
			return (jsonObject?["entries"] ?? jsonSectionRoot) as JsonArray;
		}

		private static string _CreateBatchID()
		{
			return Guid.NewGuid().ToString();
		}

		public static SupaDummyDataSet Create(JsonValue jsonDummyData) => new SupaDummyDataSet(jsonDummyData);

		public static SupaDummyDataSet FromStream(Stream aStream)
		{
			if (aStream == null) throw new ArgumentNullException(nameof(aStream));
			return Create(JsonValue.Load(aStream));
		}

		public static SupaDummyDataSet FromManifestResourceStream(string sName) => FromManifestResourceStream(Assembly.GetExecutingAssembly(), sName);

		public static SupaDummyDataSet FromManifestResourceStream(Assembly aAssembly, string sName)
		{
			if (aAssembly == null) throw new ArgumentNullException(nameof(aAssembly));

			// An unknown resource name yields a null stream, which FromStream rejects.
			using (var aStream = aAssembly.GetManifestResourceStream(sName))
			{
				return FromStream(aStream);
			}
		}
	}
}
