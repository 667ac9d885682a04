namespace Galvira.Supa
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Galvira.Json;

    /// <summary>
    /// Container for dumy data 'template'. Derived from (json) file or resource.
    /// </summary>
    internal sealed class SupaDummyDataTemplate
    {
        /// <summary>
        /// Top-level entries in template order. Entries that carry a batch get a _BatchID written
        /// in during construction, and may also get Amt, AmtCcy and CdtDbtInd.
        /// </summary>
        readonly JsonObject[] m_vEntries;
        /// <summary>
        /// Maps each entry with a batch to the items of its batch. Named batches are cloned per
        /// entry, so two entries naming the same batch never share item objects.
        /// </summary>
        readonly Dictionary<JsonObject, JsonObject[]> m_vBatches;

        internal SupaDummyDataTemplate(JsonValue jsonRoot)
        {
            if (jsonRoot == null) {
                throw new ArgumentNullException(nameof(jsonRoot));
            }
            // The root may be an object with an "entries" array or a bare array. Only the object
            // form can supply a "batches" section.
            JsonArray jArrEntries = _GetEntriesArray(jsonRoot, out var jsonObject) ??
                throw new ArgumentException("missing entries array", nameof(jsonRoot));
            // Null when the root is a bare array or has no "batches" object. In that case any
            // entry that names a batch makes construction throw.
            var jsonBatches = /*section*/jsonObject?["batches"] as JsonObject;
            (m_vEntries, m_vBatches) = _CreateEntries(jArrEntries, jsonBatches);
        }

        internal IEnumerable<JsonObject> Entries { get => m_vEntries; }

        internal IEnumerable<JsonObject> TryGetBatches(JsonObject jsonEntry)
        {
            if (jsonEntry == null) {
                throw new ArgumentNullException(nameof(jsonEntry));
            }
            bool bIsEntry = m_vEntries.Contains(jsonEntry);
            // Returns null when the entry is not one of this template's entries with a batch.
            return m_vBatches.TryGetValue(jsonEntry, out var vBatchEntries) ? vBatchEntries : null;
        }

        static (JsonObject[], Dictionary<JsonObject, JsonObject[]>) _CreateEntries(JsonArray jsonEntries, JsonObject jsonBatches = null)
        {
            var dicBatches = new Dictionary<JsonObject, JsonObject[]>();
            foreach (JsonObject jsonItem in jsonEntries)
            {
                // _Batch is either a string naming a section under "batches" or an inline value
                // holding the items.
                var jsonBatch = jsonItem["_Batch"];
                if (jsonBatch == null) {
                    // A _BatchID with no _Batch cannot be resolved, so it is rejected rather than
                    // ignored.
                    if (jsonItem.HasOwnProperty("_BatchID")) {
                        throw new ArgumentException("entry with invalid _BatchID (or missing _Batch)", nameof(jsonEntries));
                    }
                    continue;
                }
                string sBatchName = jsonBatch.JsonType == JsonType.String ? jsonBatch.ValueAsString : null;
                // Only named batches count as new. Their shared section must be cloned before
                // per-entry properties are written into it.
                bool bNewBatch = sBatchName != null;
                if (sBatchName != null)
                {
                    if (jsonBatches == null) {
                        throw new ArgumentException("No batches section. Can not resolve reference to batch:" + sBatchName, nameof(jsonEntries));
                    }
                    if ((jsonBatch = jsonBatches[sBatchName]) == null) {
                        throw new ArgumentException("Can not resolve reference to batch:" + sBatchName,nameof(jsonEntries));
                    }
                }
                string sBatchID = (string)jsonItem["_BatchID"];
                if (sBatchID == null)
                {
                    // A named batch uses its name, so two entries naming the same batch without
                    // their own _BatchID share one ID; their items are kept per entry below.
                    // Inline batches get a fresh GUID on every load.
                    sBatchID = sBatchName ?? _CreateBatchID();
                    // This mutates the parsed input, so the entry later carries the ID that the
                    // generator builds its entry IDs from.
                    jsonItem["_BatchID"] = sBatchID;
                }
                JsonArray jArrBatchEntries = _GetEntriesArray(jsonBatch, out var _) ?? throw new ArgumentException("missing batch entries array");
                if (bNewBatch) {
                    // Without this clone, SyncProperties would write one entry's _Day into the
                    // shared batch section, and later entries would see it.
                    jArrBatchEntries = (JsonArray)jArrBatchEntries.Clone();
                }
                SyncProperties(jsonItem, jArrBatchEntries);
                dicBatches[jsonItem] = jArrBatchEntries.ToArray<JsonObject>();
            }
            return (jsonEntries.ToArray<JsonObject>(), dicBatches);
        }

        static void SyncProperties(JsonObject jsonEntry, JsonArray jsonBatchEntries)
        {
            // _Day is inherited before the amount is totalled. The two steps are independent, as
            // totalling does not read _Day.
            _InheritProperty(jsonEntry, jsonBatchEntries, "_Day");
            _CalcEntryAmount(jsonEntry, jsonBatchEntries);
        }

        static bool _InheritProperty(JsonObject jsonEntry, JsonArray jsonBatchEntries, string sName)
        {
            // Every batch item lacking the property receives it. Items that already have it are
            // skipped.
            bool bInherited = false;
            if (jsonEntry.HasOwnProperty(sName))
            {
                JsonValue jsonVal = jsonEntry[sName];
                foreach (JsonObject jsonItem in jsonBatchEntries)
                {
                    if (jsonItem.HasOwnProperty(sName)) {
                        continue;
                    }
                    jsonItem[sName] = jsonVal;
                    bInherited = true;
                }
            }
            return bInherited;
        }

        static bool _CalcEntryAmount(JsonObject jsonEntry, JsonArray vBatchEntries)
        {
            SupaRecordJson aEntryRec = new SupaRecordJson(jsonEntry);
            // Totalling runs only when the entry sets none of Amt, AmtCcy and CdtDbtInd. If any
            // one is present, the entry's own values are kept.
            if (!aEntryRec.HasValue("Amt") && !aEntryRec.HasValue("AmtCcy") && !aEntryRec.HasValue("CdtDbtInd"))
            {
                decimal dTotal = 0.00m;
                string sCurrencyCode = null;
                foreach (JsonObject jsonItem in vBatchEntries)
                {
                    var aRec = new SupaRecordJson(jsonItem);
                    string sAmtCcy = aRec.GetValue("AmtCcy");
                    if (sAmtCcy == null) {
                        // An item without a currency leaves the entry unset, with no exception.
                        // The same happens on a currency mismatch.
                        return false;
                    }
                    if (sCurrencyCode == null) {
                        sCurrencyCode = sAmtCcy;
                    } else if (sCurrencyCode != sAmtCcy) {
                        return false;
                    }

                    string sCdtDbtInd = aRec.GetValue("CdtDbtInd");
                    decimal dAmt = aRec.GetDecimal("Amt");
                    switch (sCdtDbtInd)
                    {
                        case "CRDT":
                            // Credits add and debits subtract. For example, CRDT 100.00 and DBIT
                            // 30.00 give a net of 70.00.
                            dTotal += dAmt; break;
                        case "DBIT":
                            dTotal -= dAmt; break;
                        case null:
                            throw new ArgumentException("invalid CdtDbtInd:null");
                        default:
                            throw new ArgumentException("invalid CdtDbtInd:" + sCdtDbtInd);
                    }
                }
                // A zero total, including an empty batch, is stored as CRDT. With an empty batch,
                // AmtCcy is written as null.
                if (dTotal >= 0.00m) {
                    aEntryRec.SetDecimal("Amt", dTotal);
                    aEntryRec.SetValue("CdtDbtInd", "CRDT");
                } else {
                    // The amount is stored as a positive magnitude, with the sign carried by
                    // CdtDbtInd. For example, a net of -25.50 is stored as 25.50 DBIT.
                    aEntryRec.SetDecimal("Amt", -dTotal);
                    aEntryRec.SetValue("CdtDbtInd", "DBIT");
                }
                aEntryRec.SetValue("AmtCcy", sCurrencyCode);
                return true;
            }
            return false;
        }

        static JsonArray _GetEntriesArray(JsonValue jsonSectionRoot, out JsonObject jsonObject)
        {
            jsonObject = jsonSectionRoot as JsonObject;
            // An object without an "entries" property is itself tried as the array, so the result
            // is null. Callers treat null as malformed input.
            return (jsonObject?["entries"] ?? jsonSectionRoot) as JsonArray;
        }

        static string _CreateBatchID()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary/>
        internal static SupaDummyDataTemplate Create(JsonValue jsonDummyData) => new SupaDummyDataTemplate(jsonDummyData);

        /// <summary>
        /// Parses a JSON file into a new <see cref="SupaDummyDataTemplate"/> instance and returns
        /// that object.
        /// </summary>
        /// <param name="aStream">
        /// Stream with data in SUPA-JSON format.
        /// </param>
        internal static SupaDummyDataTemplate FromStream(System.IO.Stream aStream)
        {
            if (aStream == null) {
                throw new ArgumentNullException(nameof(aStream));
            }
            var jsonValue = JsonValue.Load(aStream);
            return Create(jsonValue);
        }

        /// <summary>
        /// Calls <see cref="FromStream(System.IO.Stream)"/> on the stream of a manifest resource.
        /// </summary>
        /// <param name="sName">
        /// Name of the resource which relative to the <see cref="System.Reflection.Assembly"/> of <see cref="SupaDummyDataTemplate"/>.
        /// </param>
        internal static SupaDummyDataTemplate FromManifestResourceStream(string sName) => FromManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly() , sName);

        /// <summary>
        /// Calls <see cref="FromStream(System.IO.Stream)"/> on the stream of a manifest resource.
        /// </summary>
        /// <param name="aAssembly">
        /// The <see cref="System.Reflection.Assembly"/> that contains the manifest resource.
        /// </param>
        /// <param name="sName">
        /// Name of the resource which is relative to the given assembly.
        /// </param>
        internal static SupaDummyDataTemplate FromManifestResourceStream(System.Reflection.Assembly aAssembly, string sName)
        {
            if (aAssembly == null) {
                throw new ArgumentNullException(nameof(aAssembly));
            }
            // The stream is disposed after parsing. If the resource is not found, the stream is
            // null and FromStream throws ArgumentNullException.
            using (var aStream = aAssembly.GetManifestResourceStream(sName)) {
                return FromStream(aStream);
            }
        }
    }
}
