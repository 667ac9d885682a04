using System.Reflection;
using System.Resources;

namespace Galvira.Sepa {
    // A helper class for retrieving text values from a resource file
    // If the text is missing from the resource file then the resource
    // name is returned. This prevents a missing text resource from
    // stopping the app from running.
    internal sealed class Txt {
        private static readonly ResourceManager g_aTextResource;

        static Txt() {
            Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;
            g_aTextResource = new ResourceManager("Galvira.Sepa.Text", aAssembly);
        }

        // Retrieves a localized text from the text resource
        public static string Get(string sResName) {
            // Null is checked first because GetString throws on a null name.
            if (sResName == null || sResName == string.Empty)
                return null;

            string sText = g_aTextResource.GetString(sResName);
            if (sText == null)
                return sResName;

            return sText;
        }

        // Retrieves a localized text from the text resource
        public static string TryGet(string sResName) {
            if (sResName == null || sResName == string.Empty)
                return null;

            // Unlike Get, a missing text returns null so callers can detect absence.
            return g_aTextResource.GetString(sResName);
        }

        // Retrieves a localized text from the text resource and inserts arguments into the string
        public static string Format(string sResName, params object[] vaParams) {
            // A missing text makes the key itself the format string, while a null or empty name
            // gives a null format, which string.Format rejects with an exception.
            return string.Format(Get(sResName), vaParams);
        }
    }
}
