using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Galvira.Scraper
{
	/// <summary>
	/// ScraperHtmlUtil provides some utility functions for parsing HTML content.
	/// </summary>
	public static class ScraperHtmlUtil
	{
		/// <summary>
		/// Strips all HTML tags from a string.
		/// </summary>
		public static string StripHtmlTags(string sHtml)
		{
			// A null input yields null rather than an empty string, so callers can tell a missing
			// value from an empty one.
			if (sHtml == null) return null;

			// Each tag becomes a space so that words in neighbouring elements stay apart; for
			// example "a<br>b" becomes "a b". Only the outer ends are trimmed, so inner runs of
			// spaces remain.
			return Regex.Replace(sHtml, "<[^>]*>", " ").Trim();
		}

		/// <summary>
		/// Decodes all encoded HTML entities, i.e. convert substrings like "&nbsp;" to " " etc.
		/// </summary>
		public static string HtmlDecode(string sHtml)
		{
			if (sHtml == null) return null;

			// The output is never longer than the input, so the input length is enough capacity.
			StringBuilder sb = new StringBuilder(sHtml.Length);
			HtmlDecodeParseState nState = HtmlDecodeParseState.Plain;
			string sCollect = null;

			for (int i = 0; i < sHtml.Length; ++i)
			{
				char c = sHtml[i];

				switch (nState)
				{
				case HtmlDecodeParseState.Plain:
					if (c == '&')
					{
						nState = HtmlDecodeParseState.StartEntity;
						// This resets the collected name so that text from an earlier entity
						// cannot leak into this one.
						sCollect = String.Empty;
					}
					else
					{
						sb.Append(c);
					}
					break;
				case HtmlDecodeParseState.StartEntity:
					if (c == '#')
					{
						nState = HtmlDecodeParseState.StartNumericEntity;
					}
					else
					{
						// The character after "&" is the first letter of a named entity and starts
						// the buffer.
						sCollect = c.ToString();
						nState = HtmlDecodeParseState.CollectEntity;
					}
					break;
				case HtmlDecodeParseState.StartNumericEntity:
					if (c == 'x')
					{
						nState = HtmlDecodeParseState.CollectHexEntity;
					}
					else
					{
						sCollect = c.ToString();
						nState = HtmlDecodeParseState.CollectNumericEntity;
					}
					break;
				case HtmlDecodeParseState.CollectEntity:
					if (c == ';')
					{
						string s = _ResolveEntityName(sCollect);
						if (s == null) s = "&" + sCollect + ";";
						sb.Append(s);
						nState = HtmlDecodeParseState.Plain;
					}
					else
					{
						sCollect += c.ToString();
						// The name is looked up after every character, so the shortest known
						// prefix wins. For example "&ampx" gives "&" and then falls through to
						// WaitForSemicolon.
						string s = _ResolveEntityName(sCollect);
						if (s != null)
						{
							sb.Append(s);
							nState = HtmlDecodeParseState.WaitForSemicolon;
						}
					}
					break;
				// An optional ";" after an entity that matched early is swallowed. Any other
				// character is kept, and a new "&" starts another entity straight away.
				case HtmlDecodeParseState.WaitForSemicolon:
					if (c == ';')
					{
						nState = HtmlDecodeParseState.Plain;
					}
					else if (c == '&')
					{
						nState = HtmlDecodeParseState.StartEntity;
						sCollect = string.Empty;
					}
					else
					{
						sb.Append(c);
						nState = HtmlDecodeParseState.Plain;
					}
					break;
				case HtmlDecodeParseState.CollectNumericEntity:
					if (c == ';')
					{
						int n;
						if (Int32.TryParse(sCollect, out n))
						{
							// The cast keeps only the low 16 bits, so code points above 0xFFFF do
							// not produce a surrogate pair.
							sb.Append((char)n);
						}
						else
						{
							// Text that is not a number is written back unchanged, with its "&#"
							// and ";" restored.
							sb.Append("&#" + sCollect + ";");
						}
						nState = HtmlDecodeParseState.Plain;
					}
					else
					{
						sCollect += c.ToString();
					}
					break;
				case HtmlDecodeParseState.CollectHexEntity:
					if (c == ';')
					{
						int n;
						if (Int32.TryParse(sCollect, System.Globalization.NumberStyles.AllowHexSpecifier, null, out n))
						{
							sb.Append((char)n);
						}
						else
						{
							sb.Append("&#x" + sCollect + ";");
						}
						nState = HtmlDecodeParseState.Plain;
					}
					else
					{
						sCollect += c.ToString();
					}
					break;
				}
			}

			// Don't forget the rest!

			switch (nState)
			{
			case HtmlDecodeParseState.StartEntity:
				sb.Append("&");
				break;
			case HtmlDecodeParseState.StartNumericEntity:
				sb.Append("&#");
				break;
			case HtmlDecodeParseState.CollectEntity:
				sb.Append("&" + sCollect);
				break;
			case HtmlDecodeParseState.CollectNumericEntity:
				sb.Append("&#" + sCollect);
				break;
			case HtmlDecodeParseState.CollectHexEntity:
				sb.Append("&#x" + sCollect);
				break;
			}

			return sb.ToString();
		}

		private enum HtmlDecodeParseState
		{
			Plain, // Default state.
			StartEntity, // This is when we encounter an "&. We could be in an entity.
			StartNumericEntity, // We read a "#"
			CollectEntity, // We are reading an alphanumeric-only entity name.
			CollectNumericEntity, // We are reading an decimal numeric entity, like "&#1234;"
			CollectHexEntity, // We are reading an hexadecimal numeric entity, like "&#x123ABC;"
			WaitForSemicolon, // Some entities look a bit odd like "&gt2;"
		}

		private static string _ResolveEntityName(string sEntityName)
		{
			// The table holds name and value pairs in turn, so the loop steps by 2. Matching is
			// case-sensitive, so "Auml" and "auml" are different entries.
			for (int i = 0; i < g_vHtmlEntityNames.Length; i += 2)
			{
				if (sEntityName == g_vHtmlEntityNames[i])
				{
					return g_vHtmlEntityNames[i + 1];
				}
			}

			return null;
		}

		private static string[] g_vHtmlEntityNames = new string[]
		{
			"nbsp", " ",
			"ensp", " ",
			"emsp", " ",
			"lt", "<",
			"gt", ">",
			"amp", "&",
			"quot", "\"",
			"apos", "'",
			"euro", "€",
			"auml", "ä",
			"Auml", "Ä",
			"ouml", "ö",
			"Ouml", "Ö",
			"uuml", "ü",
			"Uuml", "Ü",
			"szlig", "ß"
		};

	}
}
