/*
 * Looks up text from the "Galvira.SuperWallet.Text" resources of the executing assembly through
 * one manager that the static constructor creates and every method shares. Format and GetShortcut
 * build on Get.
 */
namespace Galvira.SuperWallet {
using System;
using System.Resources;
using System.Reflection;




	// Strongly-typed resource access.

internal sealed class Txt
{

	// Content constants
public const string SHORTCUT_WINFORMS = "&";
public const string SHORTCUT_WPF = "_";
public const string SHORTCUT_NONE = "";

static ResourceManager  g_aTextResource;

	static Txt()
	{
   		Assembly  vaAssembly = Assembly.GetExecutingAssembly();
   		  g_aTextResource = new ResourceManager("Galvira.SuperWallet.Text", vaAssembly);
	}





public static string Get(string sResName)
{
	if (sResName == null || sResName == String.Empty)
	{
		return null;
	}
	string  s = (string)g_aTextResource.GetObject(sResName);
	if (s == null)
	{
		// A missing key returns the key itself, so callers still get text to show.
		return sResName;
	}
	return s;
}

//
// Returns null for a non-existent resource
//
public static string TryGet(string sResName)
{
	if (sResName == null || sResName == String.Empty)
	{
		return null;
	}
	// The "as" cast yields null both for a missing key and for a non-string resource.
	return g_aTextResource.GetObject(sResName) as string;
}




public static string Format(string sResName, params object[]  vaParams)
{
	return String.Format(Txt.Get(sResName), vaParams);
}




public static string GetShortcut(string sResName, string sShortcut)
{
	string  s = Txt.Get(sResName);
	
	if (s != null  &&  sShortcut != Txt.SHORTCUT_WINFORMS)
	{
		// Example: "&Open" becomes "_Open" with SHORTCUT_WPF and "Open" with SHORTCUT_NONE.
		s = s.Replace(Txt.SHORTCUT_WINFORMS, sShortcut);
	}
	return s;
}




}

}
