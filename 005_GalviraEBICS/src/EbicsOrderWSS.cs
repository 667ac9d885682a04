using System;

using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// An EbicsOrder class that is specialized for a download order of type "WSS".
    /// </summary>
    /// <remarks>
    /// WebSocket to retrieve status notifications
    /// Request for a bank-technical signaling line, which supplies status information
    /// about file processing as text push notifications.
    /// </remarks>
    public class EbicsOrderWSS : EbicsOrder
    {
        /// <summary>
        /// Initializes a new instance of the EbicsOrderWSS class.
        /// </summary>
        public EbicsOrderWSS() :
            base("WSS", EbicsTransferType.Download)
        {
        }

        /// <summary>
        /// An EbicsWebSocketConnectionData instance that holds the connection
        /// information amd authentication signature as received in the order data.
        /// </summary>
        public EbicsWebSocketConnectionData ConnectionData
        {
            get
            {
                EbicsWebSocketConnectionData aConnData = null;
                // Returns null instead of throwing when there is no order data or it is not valid
                // JSON.
                JsonObject aJsonObject = _TryParseOrderData(OrderData);
                if (aJsonObject != null)
                {
                    aConnData = new EbicsWebSocketConnectionData(aJsonObject);
                }
                return aConnData;
            }
        }

        /// <summary>
        /// Parse failures are traced on the transaction, when there is one, and swallowed, so
        /// callers see only a null result.
        /// </summary>
        private JsonObject _TryParseOrderData(EbicsDataBuffer aOrderData)
        {
            JsonObject aJsonObject = null;

            if (aOrderData != null)
            {
                try
                {
                    aJsonObject = JsonObject.Parse(aOrderData.ToArray());
                }
                catch(Exception ex)
                {
                    Transaction?.TraceData(System.Diagnostics.TraceLevel.Error,
                        "Failed to parse WSS connection data as JSON.",
                        aOrderData);
                    Transaction?.TraceLine(System.Diagnostics.TraceLevel.Error, ex.ToString());
                }
            }

            return aJsonObject;
        }
    }
}
