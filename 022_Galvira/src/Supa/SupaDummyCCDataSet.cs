/*
 * Loads dummy transaction data from JSON into records ordered by _Day and can expand batch
 * references. The root is either a bare entries array or an object holding an entries array and an
 * optional batches object. _CreateEntries validates each entry's day and, depending on BatchMode,
 * keeps the entry, gives it an amount summed from its batch, or replaces it with the batch
 * records. Batch records are normalised by _CreateEntry and inherit the master's day properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galvira.Json;
using static Galvira.Json.JsonType;


namespace Galvira.Supa
{
	public sealed class SupaDummyCCDataSet : SupaDummyDataSetBase
	{
		/// <summary>
		/// Ignore leaves entries with _Batch as they are. Master keeps the entry and fills its
		/// total from the batch. Batches emits the batch records in its place.
		/// </summary>
		public enum BatchMode { Ignore, Master, Batches }
		

		private readonly SupaRecordJson[] m_vEntries;

		
		/* Json create */

		public SupaDummyCCDataSet(JsonValue jsonRoot, BatchMode nMode = BatchMode.Ignore)
		{
			if (jsonRoot == null)
			{
				throw new ArgumentNullException(nameof(jsonRoot));
			}

			JsonArray jsonEntries = _GetEntriesArray(jsonRoot, out JsonObject jsonObject) ??
				throw new ArgumentException("missing entries array", nameof(jsonRoot));
			
			// Null when the root is a bare array, so outside Ignore mode a string _Batch reference
			// then throws.
			JsonObject jsonBatches = jsonObject?["batches"] as JsonObject;
			
			m_vEntries = _CreateEntries(nMode, jsonEntries, jsonBatches);
		}



		public override SupaRecord[] Entries => m_vEntries;



		/// <summary>
		/// Returns null for every record; batches are already merged into Entries according to
		/// BatchMode.
		/// </summary>
		protected override SupaRecord[] OnGetBatchEntries(SupaRecord aRecord)
		{
			return null;
		}
		


		/* Record builders */
		
		private static SupaRecordJson[] _CreateEntries(BatchMode nMode, JsonArray jsonEntries, JsonObject jsonBatches = null)
		{
			List<SupaRecordJson> vEntries = new List<SupaRecordJson>(jsonEntries.Count);

			foreach (JsonObject jsonEntry in jsonEntries)
			{
				SupaRecordJson aEntry = new SupaRecordJson(jsonEntry);

				// Compares with the last record in the output list. In Batches mode that is the
				// last batch record added, not the previous source entry.
				_EnsureOrdered(vEntries.LastOrDefault(), aEntry);

				JsonValue jsonBatch = jsonEntry["_Batch"];
				if (jsonBatch != null && nMode != BatchMode.Ignore)
				{
					// A string _Batch names a member of the batches object. Any other value is
					// used as the batch section itself, either an array or an object with entries.
					string sBatchKey = jsonBatch.JsonType == JsonType.String ? jsonBatch.ValueAsString : null;
					if (sBatchKey != null)
					{
						if (jsonBatches == null)
						{
							throw new ArgumentException("No batches section. Can not resolve reference to batch:" + sBatchKey, nameof(jsonEntries));
						}

						jsonBatch = jsonBatches[sBatchKey];
						if (jsonBatch == null)
						{
							throw new ArgumentException("Can not resolve reference to batch:" + sBatchKey, nameof(jsonEntries));
						}
					}

					string sBatchID = (string)jsonEntry["_BatchID"];
					if (sBatchID == null)
					{
						// An existing _BatchID is kept. Otherwise the batch key, or for an inline
						// batch a fresh GUID string, is written back into the entry.
						sBatchID = sBatchKey ?? _CreateBatchID();
						jsonEntry["_BatchID"] = sBatchID;
					}

					JsonArray jsonBatchEntries = _GetEntriesArray(jsonBatch, out JsonObject _) ??
						throw new ArgumentException("missing batch entries array");

					// Batch records come from the single-argument overload, which rejects an empty
					// array and does not check _Day order.
					SupaRecordJson[] vBatchEntries = _CreateEntries(jsonBatchEntries);

					// inherit entry day props
					//
					_InheritProperty(jsonEntry, jsonBatchEntries, "_Day");
					_InheritProperty(jsonEntry, jsonBatchEntries, "_ValDay");
					_InheritProperty(jsonEntry, jsonBatchEntries, "_TxDay");

					// create/check sum amount (note: current currency criterion assumes only single currency)
					//
					_CalcEntryAmount(aEntry, vBatchEntries);


					// Master keeps one record per source entry; Batches adds every batch record,
					// so one source entry can yield several.
					if (nMode == BatchMode.Master)
					{
						vEntries.Add(aEntry);
					}
					else
					{
						vEntries.AddRange(vBatchEntries);
					}
				}
				else
				{
					// _BatchID without a _Batch is rejected, also when batches are
					// ignored.
					if (jsonBatch == null && jsonEntry.HasOwnProperty("_BatchID")) // invalid batch id
					{
						throw new ArgumentException("entry with invalid _BatchID (or missing _Batch)", nameof(jsonEntries));
					}

					vEntries.Add(aEntry);
				}
			}

			return vEntries.ToArray();
		}
		
		
		
		private static void _EnsureOrdered(SupaRecord aPrevEntry, SupaRecord aEntry)
		{
			if (!aEntry.HasValue("_Day"))
			{
				throw new ArgumentException("missing _Day property", nameof(aEntry));
			}

			int nDay = aEntry.GetNumber("_Day");
			// _Day must lie in 1 to 31 and must not drop below the previous record's; equal days
			// are allowed.
			if (!Enumerable.Range(1, 31).Contains(nDay))
			{
				throw new ArgumentException("invalid _Day property value", nameof(aEntry));
			}

			if (aPrevEntry != null && aPrevEntry.GetNumber("_Day") > nDay)
			{
				throw new ArgumentException("entries not ordered (by _Day)");
			}
		}



		private static SupaRecordJson[] _CreateEntries(JsonArray jsonEntries)
		{
			int nCount = jsonEntries.Count;
			// An empty top-level array just yields no entries, but an empty batch is rejected
			// here.
			if (nCount == 0)
			{
				throw new ArgumentException("unexpected empty json array", nameof(jsonEntries));
			}

			List<SupaRecordJson> vEntries = new List<SupaRecordJson>(nCount);

			foreach (JsonObject jsonEntry in jsonEntries)
			{
				vEntries.Add(_CreateEntry(jsonEntry));
			}

			return vEntries.ToArray();
		}
		
		
		
		private static SupaRecordJson _CreateEntry(JsonObject jsonEntry)
		{
			SupaRecordJson aRecord = new SupaRecordJson(jsonEntry);

			// default TX code
			aRecord.SetValue("BkTxCd", "NMSC");

			// GVC minimum
			aRecord.SetValue("GVCode", "835");

			// RMTINFCC always unstructured
			if (aRecord.HasValue("RmtInfCC"))
			{
				aRecord.SetValue("RmtInf", aRecord.GetValue("RmtInfCC"));
				aRecord.SetValue("RmtInfCC", null);
			}


			// removed properties that may be set in batch (or by generator)
			//
			aRecord.SetValue("BookgDt", null);
			aRecord.SetValue("ValDt", null);
			aRecord.SetValue("TxDt", null);

			// remove remittance properties that are not available for this type of transaction
			aRecord.SetValue("RmtdAcctCtry", null);
			// Each batch record ends with these dates and remittance account fields cleared,
			// whatever its JSON held.
			aRecord.SetValue("RmtdAcctBankCode", null);
			aRecord.SetValue("RmtdAcctNo", null);
			aRecord.SetValue("RmtdAcctBIC", null);
			aRecord.SetValue("RmtdAcctIBAN", null);

			return aRecord;
		}



		private static bool _InheritProperty(JsonObject jsonEntry, JsonArray jsonBatchEntries, string sName)
		{
			// Copies the master's value only into batch entries lacking the property, so a batch
			// entry's own value wins; returns true if any entry was filled.
			if (jsonEntry.HasOwnProperty(sName))
			{
				JsonValue rValue = jsonEntry[sName];
				bool bInherited = false;

				foreach (JsonObject jsonBatchEntry in jsonBatchEntries)
				{
					if (!jsonBatchEntry.HasOwnProperty(sName))
					{
						jsonBatchEntry[sName] = rValue;

						bInherited = true;
					}
				}

				return bInherited;
			}

			return false;
		}



		// pre-condition: all of entry's value invalid
		// returns true if calculated
		private static bool _CalcEntryAmount(SupaRecord aEntry, IEnumerable<SupaRecord> vBatchEntries)
		{
			// Runs only when the master has none of Amt, AmtCcy and CdtDbtInd. CRDT 100 and DBIT
			// 30 in EUR give Amt 70 CRDT, while DBIT 150 alone gives Amt 150 DBIT.
			if (!aEntry.HasValue("Amt") && !aEntry.HasValue("AmtCcy") && !aEntry.HasValue("CdtDbtInd"))
			{
				decimal nAmount = 0;
				string sCurrency = null;

				foreach (SupaRecordJson aBatchEntry in vBatchEntries)
				{
					// currency check
					string sCurrencyCode = aBatchEntry.GetValue("AmtCcy");
					// A batch record without a currency, or a second currency, abandons the sum
					// and leaves the master's amount fields unset.
					if (sCurrencyCode == null)
					{
						return false; // not calculated (internal) or provided (currency not set in any batch entry)
					}
					if (sCurrency == null)
					{
						sCurrency = sCurrencyCode;
					}
					else if (sCurrency != sCurrencyCode)
					{
						return false;
					}

					// sum content
					string sEntryCode = aBatchEntry.GetValue("CdtDbtInd");
					decimal nEntryAmount = aBatchEntry.GetDecimal("Amt");
					switch (sEntryCode)
					{
						case "CRDT":
							nAmount += nEntryAmount;
							break;

						case "DBIT":
							nAmount -= nEntryAmount;
							break;

						case null:
							throw new ArgumentException("invalid CdtDbtInd:null");

						default:
							throw new ArgumentException("invalid CdtDbtInd:" + sEntryCode);
					}
				}

				if (nAmount >= 0)
				{
					aEntry.SetDecimal("Amt", nAmount);
					aEntry.SetValue("CdtDbtInd", "CRDT");
				}
				else
				{
					aEntry.SetDecimal("Amt", -nAmount);
					aEntry.SetValue("CdtDbtInd", "DBIT");
				}

				aEntry.SetValue("AmtCcy", sCurrency);

				return true;
			}

			return false;
		}



		// resolves section root level (spec or sugar) for transactions or batch). returns array, (out) object is section root object if entries nested
		private static JsonArray _GetEntriesArray(JsonValue jsonSectionRoot, out JsonObject jsonObject)
		{
			jsonObject = jsonSectionRoot as JsonObject;

			// Without an entries member the value itself is used, which counts only if it is an
			// array; otherwise the result is null.
			return (jsonObject?["entries"] ?? jsonSectionRoot) as JsonArray; // nested version 'entries' or flat (invalid not detected)
		}



		private static string _CreateBatchID()
		{
			return Guid.NewGuid().ToString();
		}
		


		/* Static helpers */
		
		public static SupaDummyCCDataSet Create(JsonValue jsonDummyData)
		{
			return new SupaDummyCCDataSet(jsonDummyData);
		}



		public static SupaDummyCCDataSet FromStream(Stream aStream)
		{
			if (aStream == null)
			{
				throw new ArgumentNullException(nameof(aStream));
			}

			return Create(JsonValue.Load(aStream));
		}



		public static SupaDummyCCDataSet FromManifestResourceStream(string sName)
		{
			return FromManifestResourceStream(Assembly.GetExecutingAssembly(), sName);
		}



		public static SupaDummyCCDataSet FromManifestResourceStream(Assembly aAssembly, string sName)
		{
			if (aAssembly == null)
			{
				throw new ArgumentNullException(nameof(aAssembly));
			}

			// GetManifestResourceStream returns null for an unknown name, which FromStream turns
			// into ArgumentNullException. The stream is disposed once loading ends.
			using (Stream aStream = aAssembly.GetManifestResourceStream(sName))
			{
				return FromStream(aStream);
			}
		}
	}
}
