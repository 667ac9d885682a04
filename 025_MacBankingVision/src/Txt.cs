using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace MacBanking.Vision
{
	/// <summary>
	/// Resources that contains the localized strings
	/// </summary>
	internal sealed class Txt
	{
		private static ResourceManager g_aTextResource;
		private static String g_sCaption;

		static Txt()
		{
			var aAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			Txt.g_aTextResource = new ResourceManager("MacBanking.Vision.Text", aAssembly);
			// The default caption is the assembly name until the setter replaces it.
			Txt.g_sCaption = aAssembly.GetName().Name;
		}


		/// <summary>
		/// Gets and sets the application name.
		/// </summary>
		public static String Caption
		//
		// Defines the capion of the application. This is usually the file name
		// of the executable file without the ending (e.g. Banking).
		//
		{
			get
			{
				return g_sCaption;
			}
			set
			{
				g_sCaption = value;
			}
		}


		/// <summary>
		/// Trims the string as well as it converts an empty string into a null reference.
		/// </summary>
		public static String Trim(String s)
		//
		// Recommended when applying Trim here. It converts an empty string into 
		// a null reference, which makes it consistent to other string operations as well.
		//
		{
			if (s != null)
			{
				s = s.Trim();
				// A string that contains only whitespace becomes null, just like an empty one.
				if (s.Length == 0)
					s = null;
			}
			return s;
		}


		/// <summary>
		/// Try to parse an integer.
		/// </summary>
		public static Int32 TryParseInt32(String s, Int32 nDefault)
		//
		// Attempts to convert a string value into an integer, or returns the default value otherwise.
		//
		{
			// Null and empty input return the default at once, without a parse attempt. Any parse
			// failure, such as overflow or bad format, also yields the default.
			if ((s != null) && (s != ""))
			{
				try
				{
					nDefault = Int32.Parse(s);
				}
				catch
				{
				}
			}
			return nDefault;
		}


		/// <summary>
		/// Gets the resource string with the specified name, e.g. "CatID_amygdalin"
		/// </summary>
		public static String Get(String sResName)
		//
		// Attempts to read a localized string by using the internal resource manager.
		// Returns the name if not found.
		//
		// Strings are assigned as follows:
		// Txt.Get("Name")
		//
		{
			// Null allowed
			if ((sResName == null) || (sResName == String.Empty))
				return null;

			// The cast throws if the resource with this name is not a string. A missing resource
			// yields null.
			var sResValue = (String)Txt.g_aTextResource.GetObject(sResName);
			if (sResValue == null)
				return sResName;
			return sResValue;
		}


		/// <summary>
		/// Gets the resource string with the specified name, e.g. "CatID_amygdalin"
		/// </summary>
		public static String TryGet(String sResName)
		//
		// Attempts to read a localized string by using the internal resource manager.
		// Returns null if not found.
		//
		// Strings are assigned as follows:
		// Txt.TryGet("sResName")
		//
		{
			if ((sResName == null) || (sResName == String.Empty))
				return null;
			// Unlike Get, a missing resource or a non-string value yields null instead of the key.
			return Txt.g_aTextResource.GetObject(sResName) as String;
		}


		/// <summary>
		/// Gets the resource string with the specified name and format with parameters.
		/// </summary>
		public static String Format(String sResName, params Object[] vaParams)
		//
		// Attempts to read a localized format string and put in the specified 
		// parameter values. Returns the name if not found.
		//
		// Strings are assigned as follows:
		// Txt.Format("Name", a, b, c)
		//
		{
			// If Get returns null because the name is null or empty, string.Format throws.
			return string.Format(Get(sResName), vaParams);
		}


		/// <summary>
		/// Splits a specified string.
		/// </summary>
		public static String[] Split(String sString, String[] vsSeparator)
		//
		// Separates a string into several parts.
		//
		{
			return Split(sString, vsSeparator, false);
		}


		/// <summary>
		/// Splits a specified string.
		/// </summary>
		public static String[] Split(String sString, String[] vsSeparator, Boolean fRemoveEmptyEntries)
		//
		// Separates a string into several parts.
		//
		{
			// A null separator array is not checked here and throws when the loop reaches it.
			if (sString == null)
				throw new ArgumentNullException();

			var vResults = new List<String>();
			Int32 nLastPos = 0;
			for ( ; ; )
			{
				String sMatch = null;
				Int32 nMatch = -1;
				// The earliest match among all separators wins. When two start at the same
				// position, the one listed first is used. Example: "a;b,c" with ";" and "," gives
				// "a", "b", "c".
				foreach (var sSeparator in vsSeparator)
				{
					// Null or empty separators are skipped, which keeps the loop from stalling at
					// one position.
					if (sSeparator != null && sSeparator.Length > 0)
					{
						var nPos = sString.IndexOf(sSeparator, nLastPos);
						if (nPos >= 0)
						{
							if (nMatch < 0 || nPos < nMatch)
							{
								sMatch = sSeparator;
								nMatch = nPos;
							}
						}
					}
				}
				if (nMatch < 0)
					break;
				var nLength = nMatch - nLastPos;
				{
					var sResult = sString.Substring(nLastPos, nLength);
					if (!fRemoveEmptyEntries || sResult.Length > 0)
						vResults.Add(sResult);
					nLastPos = nMatch + sMatch.Length;
				}
			}
			// The text after the last separator is always appended. "a;" therefore gives "a" and
			// "", unless empty entries are removed.
			var sResult2 = sString.Substring(nLastPos);
			if (!fRemoveEmptyEntries || sResult2.Length > 0)
				vResults.Add(sResult2);
			return vResults.ToArray();
		}
	}
}
