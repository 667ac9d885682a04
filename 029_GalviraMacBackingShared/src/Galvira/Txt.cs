using System;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Collections.Generic;

namespace Galvira
{
	sealed internal class Txt
	{
		private static ResourceManager g_aTextResource;
		private static string g_sCaption;

		static Txt()
		{
			// The resource base name must match the embedded resx in this assembly; the assembly
			// name doubles as the default message caption.
			Assembly a = Assembly.GetExecutingAssembly();

			g_aTextResource = new ResourceManager("Galvira.MacBankingShared.Text", a);
			g_sCaption = a.GetName().Name;
		}

		public static string Caption
		{
			set { g_sCaption = value; }
			get { return g_sCaption; }
		}

		#region Helper methods

		/// <summary>
		/// Similar to String.Trim(), but returns null if result is an empty string.
		/// </summary>
		public static string Trim(string s)
		{
			if (s != null)
			{
				s = s.Trim();
				if (s.Length == 0)
				{
					s = null;
				}
			}
			return s;
		}

		/// <summary>
		/// Retturns a default value if parsing fails.
		/// </summary>
		public static int TryParseInt32(string s, int nDefault)
		{
			// Any parse failure, including overflow or surrounding letters, keeps the caller's
			// default; e.g. "12a" with default 0 gives 0.
			if (s != null && s != "")
			{
				try
				{
					nDefault = int.Parse(s);
				}
				catch { }
			}
			return nDefault;
		}

		#endregion

		#region Text resources (using resx file)

		public static string Get(string sResName)
		{
			if (sResName == null || sResName == string.Empty)
				return null;
			// A missing name comes back as the name itself, so an absent text shows up on screen
			// instead of as null; TryGet is the variant that returns null.
			string s = (string)g_aTextResource.GetObject(sResName);
			if (s == null)
				return sResName; // this is a debug aid: it immediately shows if a resource is missing
			return s;
		}

		public static string TryGet(string sResName)
		{
			if (sResName == null || sResName == string.Empty)
				return null;
			return g_aTextResource.GetObject(sResName) as string;
		}

		public static string Format(string sResName, params object[] vaParams)
		{
			// Get never returns null for a non-empty name, but an empty or null name gives null
			// here, which string.Format rejects.
			return string.Format(Get(sResName), vaParams);
		}

		public static void ShowError(string sResName, params object[] vaParams)
		{
			// Without arguments the text is not passed through string.Format, so braces in it are
			// shown literally rather than read as placeholders.
			MsgBox.ShowError((vaParams.Length != 0) ? Format(sResName, vaParams) : Get(sResName));
		}

		public static void ShowInfo(string sResName, params object[] vaParams)
		{
			MsgBox.ShowInfo((vaParams.Length != 0) ? Format(sResName, vaParams) : Get(sResName));
		}

		#endregion

		#region String.Split with Strings

		public static string[] Split(string sString, string[] vsSeparator)
		{
			return Split(sString, vsSeparator, false);
		}

		/// <summary>
		/// Splits a string at appearances of substrings
		/// </summary>
		/// <param name="sString">The string to split.</param>
		/// <param name="vsSeparator">
		/// An array of strings to split the string at. If more than one matches at the same
		/// position, the earlier in the list takes precedence (not: the longer).
		/// </param>
		/// <param name="fRemoveEmptyEntries">
		/// Specify true to remove empty strings from the result array.
		/// </param>
		/// <remarks>
		/// In contrast to String.Split, this implementation does not stop after removing empty
		/// entries.
		/// </remarks>
		public static string[] Split(string sString, string[] vsSeparator, bool fRemoveEmptyEntries)
		{
			if (sString == null)
			{
				throw new ArgumentNullException();
			}
			List<string> aResult = new List<string>();
			int nPos = 0;

			for (;;)
			{
				string sFoundSeparator = null;
				int nFoundSeparatorPos = -1;

				// search separator occuring earliest after previous entry
				foreach (string sSeparator in vsSeparator)
				{
					// Null and empty separators are skipped; an empty one would match at nPos
					// forever and never advance.
					if (sSeparator != null && sSeparator.Length > 0)
					{
						int nThisPos = sString.IndexOf(sSeparator, nPos);
						if (nThisPos >= 0)
						{
							// Strict less-than keeps the first listed separator on a tie; with
							// {"a", "ab"} on "xaby" the result is "x", "by".
							if (nFoundSeparatorPos < 0 || nThisPos < nFoundSeparatorPos)
							{
								sFoundSeparator = sSeparator;
								nFoundSeparatorPos = nThisPos;
							}
						}
					}
				}

				if (nFoundSeparatorPos < 0)
				{
					break; // no further separator found
				}

				int nLen = nFoundSeparatorPos - nPos;
				string sEntry = sString.Substring(nPos, nLen);
				if (!fRemoveEmptyEntries || sEntry.Length > 0)
				{
					aResult.Add(sEntry);
				}
				// Resuming after the separator means matches never overlap: "aaa" split at "aa"
				// gives "", "a".
				nPos = nFoundSeparatorPos + sFoundSeparator.Length;
			}

			// add final entry
			Debug.Assert(nPos <= sString.Length);
			// The tail is always added, so input without a separator yields one entry, and a
			// trailing separator yields a final "" unless empties are removed.
			string sLastEntry = sString.Substring(nPos);
			if (!fRemoveEmptyEntries || sLastEntry.Length > 0)
			{
				aResult.Add(sLastEntry);
			}

			return aResult.ToArray();
		}

		#endregion
	}
}
