/*
 * Reads text from an embedded resource set loaded once by the static constructor; Get falls back
 * to the key, TryGet returns null, and Format fills Get's result.
 */
using System;
using System.Resources;
using System.Reflection;

namespace Galvira.EBICS
{
internal sealed class Txt
{
	private static ResourceManager g_aTextResource;

	static Txt()
	{
		Assembly aAssembly = Assembly.GetExecutingAssembly();
		g_aTextResource = new ResourceManager("Galvira.EBICS.SmartCard.Text", aAssembly);
	}

	public static string Get(string sResName)
	{
		if (sResName == null || sResName == String.Empty) return(null);
		string sText = (string)g_aTextResource.GetObject(sResName);
		// A missing entry returns the key itself, so callers still get readable text.
		if (sText == null) return(sResName);
		else return(sText);
	}

	public static string TryGet(string sResName)
	{
		if (sResName == null || sResName == String.Empty) return(null);
		// A non-string resource gives null here instead of Get's cast exception.
		return(g_aTextResource.GetObject(sResName) as string);
	}

	public static string Format(string sResName, params object[] vaParams)
	{
		return(String.Format(Get(sResName), vaParams));
	}
}
}
