using System;
using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// Extension methods for the IEbicsJsonConverter interface.
    /// </summary>

    public static class EbicsJsonConverterExtensions
    {
        /// <summary>
        /// Serializes the given IEbicsJsonConverter instance to a
        /// JSON object.
        /// </summary>
        /// <param name="aEbicsJsonConverter">
        /// The instance to serialize.
        /// </param>
        /// <returns>
        /// A new JsonObject instance.
        /// </returns>

        public static JsonObject ToJson(this IEbicsJsonConverter aEbicsJsonConverter)
        {
            // Passing null as the argument hands the choice of default settings to the converter.
            if (aEbicsJsonConverter == null) throw new ArgumentNullException("aEbicsJsonConverter");
            else return aEbicsJsonConverter.ToJson(null);
        }
    }
}
