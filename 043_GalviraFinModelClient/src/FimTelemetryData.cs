/*
 * Holds one telemetry record: identifying strings, named integer counters and a set of BIC codes,
 * and converts it to and from a JsonObject. Counters only grow through AddCount and read as 0 when
 * absent. BICs added through AddBic are checked by SepaBIC and stored as their BIC11 value, while
 * ParseJson copies BIC strings as given. BuildJson omits empty strings and leaves out the counters
 * and bics members when they hold nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Galvira.AppBase;
using Galvira.Json;
using Galvira.Sepa;


namespace Galvira.FinModelClient
{
    /// <summary>
    /// Telemetry data.
    /// </summary>
    /// 

    public class FimTelemetryData
    {
        // private members
        //

        private string m_sTelemetryId;
        private string m_sProductId;
        private string m_sProductVer;
        private string m_sDeviceType;
        /// <summary>
        /// Counter name to accumulated value; absent names read as 0.
        /// </summary>
        private Dictionary<string, int> m_vCounters = new Dictionary<string, int>();
        /// <summary>
        /// Set of BIC strings, so repeated additions of the same value are stored once.
        /// </summary>
        private HashSet<string> m_vsBics = new HashSet<string>();

        //
        // public constants

        public const string COUNTERGROUP_COUNTSECURITY = "countSecurity";
        public const string COUNTERGROUP_COUNTACCTS = "countAccts";
        public const string COUNTERGROUP_COUNTSCRAPER = "countScraper";
        public const string COUNTERGROUP_COUNTCONTACTS = "countContacts";
        public const string COUNTERGROUP_COUNTORDER = "countOrder";

        //
        // public methods

        /// <summary>
        /// Telemetry id.
        /// </summary>

        public string TelemetryId
        {
            get { return m_sTelemetryId; }
            set { m_sTelemetryId = value; }
        }

        /// <summary>
        /// Product id.
        /// </summary>

        public string ProductId
        {
            get { return m_sProductId; }
            set { m_sProductId = value; }
        }

        /// <summary>
        /// Product version.
        /// </summary>

        public string ProductVer
        {
            get { return m_sProductVer; }
            set { m_sProductVer = value; }
        }

        /// <summary>
        /// Platform.
        /// </summary>

        public string DeviceType
        {
            get { return m_sDeviceType; }
            set { m_sDeviceType = value; }
        }

        /// <summary>
        /// Add to counter.
        /// </summary>

        public void AddCount(string sCounterName, int nIncrement = 1)
        {
            // Zero or negative increments are ignored, so a counter never decreases through this
            // method.
            if (nIncrement > 0)
            {
                // TryGetValue leaves nCounter at 0 for a missing name: AddCount("countAccts", 3)
                // stores 3, then AddCount("countAccts", 2) makes it 5.
                m_vCounters.TryGetValue(sCounterName, out int nCounter);
                nCounter += nIncrement;
                m_vCounters[sCounterName] = nCounter;
            }
        }

        /// <summary>
        /// Get counter.
        /// </summary>

        public int GetCount(string sCounterName)
        {
            // A missing counter returns 0, indistinguishable from one stored as zero.
            m_vCounters.TryGetValue(sCounterName, out int nCounter);
            return nCounter;
        }

        /// <summary>
        /// Add BIC.
        /// </summary>

        public void AddBic(string sBIC)
        {
            SepaBIC aBIC = SepaBIC.TryCapture(sBIC);
            // Strings SepaBIC cannot capture are dropped silently.
            if (!aBIC.IsNull)
            {
                m_vsBics.Add(aBIC.BIC11);
            }
        }

        /// <summary>
        /// Get BICs.
        /// </summary>

        public string[] GetBics()
        {
            // Returns a new array; its order follows the hash set and is not sorted.
            return m_vsBics.ToArray();
        }

        /// <summary>
        /// Parse JSON.
        /// </summary>

        public static FimTelemetryData ParseJson(JsonObject jsTelemetryData)
        {
            // A null input gives null rather than an empty record.
            if (jsTelemetryData is null)
                return null;

            FimTelemetryData aTelemetryData = new FimTelemetryData();

            aTelemetryData.m_sTelemetryId = jsTelemetryData.GetIfNotEmpty("telemetryId");
            aTelemetryData.m_sProductId = jsTelemetryData.GetIfNotEmpty("productId");
            aTelemetryData.m_sProductVer = jsTelemetryData.GetIfNotEmpty("productVer");
            aTelemetryData.m_sDeviceType = jsTelemetryData.GetIfNotEmpty("deviceType");

            // The as cast yields null when counters is missing or not an object, leaving the
            // counter map empty.
            JsonObject jsCounters = jsTelemetryData["counters"] as JsonObject;
            if (jsCounters != null)
            {
                foreach (string sCounterName in jsCounters.GetOwnPropertyNames())
                {
                    // Each property overwrites any earlier value, with 0 passed as the fallback to
                    // GetIfNotNaN.
                    aTelemetryData.m_vCounters[sCounterName] = jsCounters.GetIfNotNaN<int>(sCounterName, 0);
                }
            }

            JsonArray jsBics = jsTelemetryData["bics"] as JsonArray;
            if (jsBics != null)
            {
                // Entries are added as given, without the SepaBIC check that AddBic applies.
                foreach (string sv in jsBics)
                {
                    aTelemetryData.m_vsBics.Add(sv);
                }
            }

            return aTelemetryData;
        }

        /// <summary>
        /// Build JSON.
        /// </summary>

        public JsonObject BuildJson()
        {
            JsonObject jsTelemetryData = new JsonObject();

            // Null or empty strings are not written, so their members are absent from the output.
            jsTelemetryData.SetIfNotEmpty("telemetryId", m_sTelemetryId);
            jsTelemetryData.SetIfNotEmpty("productId", m_sProductId);
            jsTelemetryData.SetIfNotEmpty("productVer", m_sProductVer);
            jsTelemetryData.SetIfNotEmpty("deviceType", m_sDeviceType);

            // The counters member appears only when at least one counter exists.
            if (m_vCounters.Count > 0)
            {
                JsonObject jsCounters = new JsonObject();
                foreach (var kv in m_vCounters)
                {
                    jsCounters[kv.Key] = kv.Value;
                }
				
                jsTelemetryData["counters"] = jsCounters;
            }

            if (m_vsBics.Count > 0)
            {
                // BICs are written as an array only when the set is non-empty.
                jsTelemetryData["bics"] = new JsonArray(m_vsBics);
            }

            return jsTelemetryData;
        }
    }
}
