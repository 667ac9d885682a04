namespace Galvira.TORVETO {
    using Galvira.Json;

    /// <summary>
    /// Represents a list of trades.
    /// </summary>
    public class TorvetoBrokerTrades : JsonArray {
        /// <summary>
        /// Every array element is created as a trade, whatever its index.
        /// </summary>
        protected override JsonObject OnCreateChildObject(int nIndex) {
            return new TorvetoBrokerTrade();
        }
    }
}
