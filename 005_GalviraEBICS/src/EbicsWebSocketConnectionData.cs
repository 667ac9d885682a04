/*
 * Holds the settings of one WebSocket connection (URL, token, one-time-token flag, validity time,
 * partner ID and user ID) and converts them to and from a JSON object with upper-case keys. The
 * JSON constructor copies the values straight into the fields, while the property setters trim
 * their input and check URL and ID values. ToJson always writes OTT as "Y" or "N" and leaves out
 * VALIDITY while it is DateTime.MinValue.
 */
using System;
using System.Net.WebSockets;

using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// Holds information about a HAA WebSocket connection.
    /// </summary>

    public class EbicsWebSocketConnectionData
    {
        private string m_sURL;
        private string m_sToken;
        private bool m_fOTT;
        private DateTime m_tValidity;
        private string m_sPartnerID;
        private string m_sUserID;

        /// <summary>
        /// Constructor.
        /// </summary>

        public EbicsWebSocketConnectionData()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>

        public EbicsWebSocketConnectionData(JsonObject jsConnectionData)
        {
            if (jsConnectionData == null) throw new ArgumentNullException("jsConnectionData");

            // Values are assigned to the fields directly, so the trimming and checks done by the
            // property setters are not applied here.
            m_sURL = jsConnectionData.GetIfNotEmpty("URL");
            m_sToken = jsConnectionData.GetIfNotEmpty("TOKEN");
            // Only the exact text "Y" gives true; "N", any other text or a missing key gives
            // false.
            m_fOTT = jsConnectionData.GetIfNotEmpty("OTT") == "Y";
            m_tValidity = jsConnectionData.GetDateIfNotEmpty("VALIDITY");
            m_sPartnerID = jsConnectionData.GetIfNotEmpty("PARTNERID");
            m_sUserID = jsConnectionData.GetIfNotEmpty("USERID");
        }

        /// <summary>
        /// Converts this object to a JSON object.
        /// </summary>
        /// <returns>JSON object.</returns>

        public JsonObject ToJson()
        {
            JsonObject js = new JsonObject();

            js.SetIfNotEmpty("URL", m_sURL);
            js.SetIfNotEmpty("TOKEN", m_sToken);

            // OTT is the one key that is always written, unlike the keys that go through
            // SetIfNotEmpty.
            js["OTT"] = m_fOTT ? "Y" : "N";

            // DateTime.MinValue stands for "no validity set", so the key is left out.
            if (m_tValidity != DateTime.MinValue)
            {
                // The time is converted to UTC before it is written as an ISO string.
                js["VALIDITY"] = JsonDate.ToISOString(m_tValidity.ToUniversalTime());
            }

            js.SetIfNotEmpty("PARTNERID", m_sPartnerID);
            js.SetIfNotEmpty("USERID", m_sUserID);

            return js;
        }

        /// <summary>
        /// </summary>

        public string URL
        {
            get { return m_sURL; }

            set
            {
                string s = EbicsUtil.Trim(value);
                // The trimmed value must pass EbicsUtil.IsValidHostURL; otherwise an
                // ArgumentException is thrown and the old URL is kept.
                if (!EbicsUtil.IsValidHostURL(s)) throw new ArgumentException();

                m_sURL = s;
            }
        }

        /// <summary>
        /// </summary>

        public string Token
        {
            get { return m_sToken; }
            set { m_sToken = EbicsUtil.Trim(value); }
        }

        /// <summary>
        /// </summary>

        public bool OneTimeToken
        {
            get { return m_fOTT; }
            set { m_fOTT = value; }
        }

        /// <summary>
        /// </summary>

        public DateTime Validity
        {
            get { return m_tValidity; }
            set { m_tValidity = value; }
        }

        /// <summary>
        /// </summary>

        public string PartnerID
        {
            get { return m_sPartnerID; }

            set
            {
                string s = EbicsUtil.Trim(value);
                // Null is accepted and clears the ID; after trimming, an empty value or one longer
                // than 35 characters throws, so a 36-character ID is rejected.
                if (s != null && (s.Length == 0 || s.Length > 35)) throw new ArgumentException("PartnerID");

                m_sPartnerID = s;
            }
        }

        /// <summary>
        /// </summary>

        public string UserID
        {
            get { return m_sUserID; }

            set
            {
                string s = EbicsUtil.Trim(value);
                // Same rule as PartnerID: null clears the value, while empty or longer than 35
                // characters after trimming throws.
                if (s != null && (s.Length == 0 || s.Length > 35)) throw new ArgumentException("UserID");

                m_sUserID = s;
            }
        }
    }
}
