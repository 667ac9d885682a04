/*
 * Resolves named text from the assembly's "Galvira.FinModel.Text" resources through one
 * ResourceManager built once in the static constructor; Get falls back to the name itself, TryGet
 * to null, and Format fills Get's result with arguments.
 */
using System.Resources;
using System.Reflection;


namespace Galvira.FinModel
{
	internal sealed class Txt
	{
		static ResourceManager g_aTextResource;

		// constructor:

		static Txt()
		{
			Assembly aAssembly = Assembly.GetExecutingAssembly();
			g_aTextResource = new ResourceManager("Galvira.FinModel.Text", aAssembly);
		}


		// static methods (public):

		// get string resource:

		public static string Get(string sResName)
		{
			if (sResName == null || sResName == string.Empty)
			{
				return null;
			}

			// The direct cast throws if the resource exists but is not a string, where TryGet's
			// as-cast yields null.
			string sResource = (string)g_aTextResource.GetObject(sResName);
			if (sResource == null)
			{
				return sResName;
			}

			return sResource;
		}

		// try get string resource:

		public static string TryGet(string sResName)
		{
			if (sResName == null || sResName == string.Empty)
			{
				return null;
			}

			return g_aTextResource.GetObject(sResName) as string;
		}


		// format string resource:

		public static string Format(string sResName, params object[] vaParams)
		{
			// An empty or null name makes Get return null, so string.Format throws here.
			return string.Format(Get(sResName), vaParams);
		}
	}
}
