/*
 * Reads text from the assembly's embedded "Galvira.FinTS.Core.Text" resources: Get falls back to
 * the key, TryGet returns null when the key is missing, and Format fills placeholders in Get's
 * result.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Galvira.FinTS {
	internal sealed class Txt {
		static private ResourceManager g_aTextResource;
		static Txt() {
			var aAssembly = typeof(Txt).GetTypeInfo().Assembly;
			g_aTextResource = new ResourceManager(
				"Galvira.FinTS.Core.Text", aAssembly
				);
		}

		public static string Get(string sResName) {
			if (sResName == null || sResName == string.Empty) return null;
			String sText = g_aTextResource.GetString(sResName);
			// An unknown key comes back unchanged, so a missing entry shows its key rather than
			// null.
			if (sText == null) return sResName;
			return sText;
		}

		public static string TryGet(string sResName) {
			if (sResName == null || sResName == string.Empty) return null;
			return g_aTextResource.GetString(sResName);
		}

		public static string Format(string sResName, params object[] vaParams) {
			// A null or empty key makes Get return null, so string.Format throws
			// ArgumentNullException.
			return string.Format(Txt.Get(sResName), vaParams);
		}
	}
}
