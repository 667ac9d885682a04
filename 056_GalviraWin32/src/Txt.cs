/*
 * Looks up strings by key in the executing assembly's "Galvira.Win32.Text" resources, returning
 * the key itself when no entry exists.
 */
using System.Resources;
using System.Reflection;

namespace Galvira.Win32
{
	internal static class Txt
	{

	#region Member variables

		//--- for localization ---
		static private ResourceManager g_aTextResource;

		static Txt()
		{
			Assembly aAssembly = Assembly.GetExecutingAssembly();
			g_aTextResource = new ResourceManager("Galvira.Win32.Text",aAssembly);
		}

		static public string Get(string sResName)
		{
			// A null or empty key yields null, not the key.
			if (sResName == null ||
				sResName == string.Empty) 
				return null;

			string sText = g_aTextResource.GetString(sResName);
			if (sText == null)
				return sResName;

			return sText;
		}

	#endregion

	}
}
