using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Galvira.Interweb;

namespace Galvira.Scraper
{
	/// <summary>
	/// A range of HTML text within a larger HTML document,
	/// with utility functions for scraping specific elements or values.
	/// </summary>
	public class ScraperRange
	{
		private string m_sHtml;		
		private int m_nOffset, m_nLength;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sHtml">The HTML page or page fragment.</param>
		/// <param name="nOffset">The start of the range to select.</param>
		/// <param name="nLength">The length of the range to select.</param>
		public ScraperRange(string sHtml, int nOffset, int nLength)
		{
			m_sHtml = sHtml;
			m_nOffset = nOffset;
			m_nLength = nLength;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sHtml">The HTML page or page fragment.</param>
		/// <param name="nOffset">The start of the range to select; the range extends to the end.</param>
		public ScraperRange(string sHtml, int nOffset)
		{
			m_sHtml = sHtml;
			m_nOffset = nOffset;
			// The offset must not exceed the string length, or the length goes negative; a null
			// string throws here, unlike the single-argument constructor.
			m_nLength = sHtml.Length - nOffset;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sHtml">The HTML page or page fragment.</param>
		public ScraperRange(string sHtml)
		{
			m_sHtml = sHtml;
			m_nOffset = 0;
			// A null page yields a zero-length range, so IsNull reports true and every scrape
			// returns its empty result.
			m_nLength = (sHtml != null ? sHtml.Length : 0);
		}

		/// <summary>
		/// Constructor for a null range.
		/// </summary>			
		private ScraperRange() 
		{ 
			m_sHtml = null;
			m_nOffset = 0;
			m_nLength = 0;
		}

		/// <summary>
		/// Gets a null range.
		/// </summary>
		public static readonly ScraperRange Null = new ScraperRange();
		

		/// <summary>
		/// Creates a sub-range.
		/// </summary>
		/// <param name="nOffset">The start of the new range to select.</param>
		/// <param name="nLength">The length of the new range to select.</param>
		/// <returns></returns>
		public ScraperRange SubRange(int nOffset, int nLength)
		{
			// Offsets are absolute positions in the whole page, not relative to this range, and
			// are not clamped to this range's bounds.
			return new ScraperRange(m_sHtml, nOffset, nLength);
		}

		/// <summary>
		/// Creates a sub-range.
		/// </summary>
		/// <param name="nOffset">The start of the new range to select.</param>
		/// <returns></returns>
		public ScraperRange SubRange(int nOffset)
		{
			// The new range ends where this one ends; an offset past EndOffset gives a negative
			// length.
			int nLength = EndOffset - nOffset;
			return new ScraperRange(m_sHtml, nOffset, nLength);
		}


		/// <summary>
		/// Gets the entire HTML page.
		/// </summary>
		public string HtmlPage
		{
			get
			{
				return m_sHtml;
			}
		}


		/// <summary>
		/// Gets the offset
		/// </summary>
		public int Offset
		{	
			get
			{
				return m_nOffset;
			}
		}


		/// <summary>
		/// Gets the offset of the first character beyond the end of the range.
		/// </summary>
		public int EndOffset
		{	
			get
			{
				return m_nOffset + m_nLength;
			}
		}


		/// <summary>
		/// Gets the HTML-decoded text of the range.
		/// </summary>
		public string HtmlRange
		{
			get
			{
				if (IsNull)
					return null;
				// Only the raw range is decoded here; HtmlText strips tags from the raw range and
				// then decodes once.
				return ScraperHtmlUtil.HtmlDecode(m_sHtml.Substring(m_nOffset, m_nLength));
			}
		}


		/// <summary>
		/// Gets the readable plain text of the range, stripped of all HTML tags and decoded.
		/// </summary>
		public string HtmlText
		{	
			get
			{
				string s = (IsNull ? null : m_sHtml.Substring(m_nOffset, m_nLength));
				if (!string.IsNullOrEmpty(s))
				{
					s = ScraperHtmlUtil.StripHtmlTags(s);
					// Decoding runs after tag stripping so that encoded angle brackets in text are
					// not taken for tags.
					s = ScraperHtmlUtil.HtmlDecode(s);
					s = ScraperUtil.Trim(s, int.MaxValue);
				}
				return s;
			}
		}


		/// <summary>
		/// Gets whether the range is null.
		/// </summary>
		public bool IsNull
		{
			get
			{
				// A zero-length range counts as null even over a real page, so an empty element's
				// inner HTML is reported as not found.
				return (m_sHtml == null || m_nLength == 0);
			}
		}

		/// <summary>
		/// Checks whether the range contains the specified string.
		/// </summary>
		/// <param name="s">The string to check.</param>
		/// <param name="nComparisonType">The type of comparison.</param>
		/// <returns>true if the string was found.</returns>
		public bool ContainsString(string s, StringComparison nComparisonType = StringComparison.OrdinalIgnoreCase)
		{
			if (IsNull)
				return false;
			return m_sHtml.IndexOf(s, m_nOffset, m_nLength, nComparisonType) >= 0;
		}


		/// <summary>
		/// Scrapes an HTML element from the range by its tag name.
		/// </summary>
		/// <param name="sTag">The tag name without "&lt;" or "&gt;".</param>
		/// <param name="nPart">The part of the element to capture.</param>
		/// <returns>A sub-range of this range, or Null if no matching element was found.</returns>
		public ScraperRange ScrapeElement(string sTag, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return ScrapeElement(sTag, null, null, nPart);
		}

		/// <summary>
		/// Scrapes an HTML element from the range.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sAttrName">Name of the attribute to find or null not search by attribute.</param>
		/// <param name="sWithAttrValue">Value of the attribute to find.</param>
		/// <param name="nPart">The part of the element to capture.</param>
		/// <returns>A sub-range of this range, or Null if no matching element was found.</returns>
		public ScraperRange ScrapeElement(string sTag, string sAttrName, string sWithAttrValue,
				ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			// Asks for at most one match, so only the first element that meets the attribute test
			// is returned.
			ScraperRange[] avRanges = ScrapeAllElements(sTag, sAttrName, sWithAttrValue, 1, nPart);
			if (avRanges != null && avRanges.Length == 1)
				return avRanges[0];
			return ScraperRange.Null;
		}


		/// <summary>
		/// Scrapes an HTML element from the range by its first CSS class name.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sClassnames">Name of a CSS class. The matching attribute may be a space-separated list of class names.</param>
		/// <param name="nPart">The part of the element to capture.</param>
		/// <returns>A sub-range of this range, or Null if no matching element was found.</returns>
		public ScraperRange ScrapeElementByClassname(string sTag, string sClassnames,
				ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return ScrapeElement(sTag, "class", sClassnames, nPart);
		}


		/// <summary>
		/// Scrapes an elements from the range at a given numeric position.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="nPos">The numeric position of the element, where 0 is the first.</param>
		/// <param name="nPart">The part of the element to capture</param>
		/// <returns>A sub-range of this range, or Null if no matching element was found.</returns>
		public ScraperRange ScrapeElementByPosition(string sTag, int nPos,
				ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return ScrapeElementByPosition(sTag, null, null, nPos, nPart);
		}

		/// <summary>
		/// Scrapes an elements from the range at a given numeric position.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sAttribute">Name of the attribute to find or null not search by attribute.</param>
		/// <param name="sValue">Value of the attribute to find.</param>
		/// <param name="nPos">The numeric position of the element, where 0 is the first.</param>
		/// <param name="nPart">The part of the element to capture.</param>
		/// <returns>A sub-range of this range, or Null if no matching element was found.</returns>
		public ScraperRange ScrapeElementByPosition(string sTag, string sAttribute, string sValue, int nPos, 
				ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			if (IsNull)
				return this;

			Regex aElementTagRegex = _BuildElementTagRegex(sTag);

			// Walks every start tag in order; nPos counts only tags that pass the attribute test.
			for (Match m = aElementTagRegex.Match(m_sHtml, m_nOffset, m_nLength); m.Success; m = m.NextMatch())
			{
				string sAttrDef = m.Groups[1].Value;
				if (sAttribute != null)
				{
					// Matching by specific attribute name (and value).
					string sValAttr = _ParseAttribute(sAttrDef, sAttribute);
					// Unlike ScrapeAllElements, the value must match exactly and case-sensitively,
					// with no class-list handling, and a null sValue never matches.
					if (sValAttr == null || sValAttr != sValue)
						continue;
				}

				if (nPos == 0)
				{
					// Found element.
					int nStart = 0, nEnd = 0;
					switch (nPart)
					{
						case ScraperElementPart.TagOnly:
							// Return just the tag.
							nStart = m.Index;
							nEnd = (m.Index + m.Length);
							break;

						case ScraperElementPart.OuterHtml:
							// Return the entire element and its content.
							nStart = m.Index;
							// The discarded out value is the end after the closing tag, so this
							// OuterHtml range stops before the end tag, while ScrapeAllElements
							// includes it.
							nEnd = _FindEndTag(sTag, (m.Index + m.Length), out _);
							break;

						case ScraperElementPart.InnerHtml:
							// Return the content without the element tags.
							nStart = (m.Index + m.Length);
							nEnd = _FindEndTag(sTag, (m.Index + m.Length), out _);
							break;
					}
					return new ScraperRange(m_sHtml, nStart, (nEnd - nStart));
				}
				nPos--;
			}

			// No match.
			return ScraperRange.Null;
		}	


		/// <summary>
		/// Scrapes multiple HTML elements from the range.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sAttrName">Name of the attribute to find or null not search by attribute.</param>
		/// <param name="sWithAttrValue">Value of the attribute to find.</param>
		/// <param name="nMaxCount">The maximum number of elements to scrape.</param>
		/// <param name="nPart">The part of the element to capture.</param>
		/// <returns>Array of sub-ranges of this range, empty if no matching elements were found.</returns>
		public ScraperRange[] ScrapeAllElements(string sTag, string sAttrName = null, string sWithAttrValue = null,
				int nMaxCount = int.MaxValue, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			if (string.IsNullOrEmpty(sTag))
				throw new ArgumentException("tag");
			if (nMaxCount < 0)
				throw new ArgumentException("maxCount");

			if (IsNull)
				return new ScraperRange[] { };

			List<ScraperRange> aRanges = new List<ScraperRange>();

			Regex aElementTagRegex = _BuildElementTagRegex(sTag);

			// Search for the next tag.
			
			int nSearchOffset = m_nOffset;
			int nSearchEndOffset = EndOffset;
			// Each pass restarts the regex after the previous element's end tag, so elements
			// nested inside a returned element are skipped.
			while (nSearchOffset < nSearchEndOffset  &&  nMaxCount > 0)
			{													
				Match m = null;
				m = aElementTagRegex.Match(m_sHtml, nSearchOffset, (nSearchEndOffset - nSearchOffset));
				for (; m.Success; m = m.NextMatch())
				{
					string sAttrDef = m.Groups[1].Value;
					// With no attribute filter the first tag found is taken.
					if (sAttrName == null) 
						break;
						
					string sAttrValue = _ParseAttribute(sAttrDef, sAttrName);
					// A null wanted value accepts any tag that has the attribute at all; for
					// "class" any shared class name is enough.
					if (sAttrValue != null  &&  (sWithAttrValue == null  ||
							_MatchAttribute(sAttrName, sAttrValue, sWithAttrValue)))
						break;
				}

				if (!m.Success)
					break;
				
				int nStartTag = m.Index;
				int nEndTag = (m.Index + m.Length);

				// The return value is where the end tag starts; nEndOfTag is just past it, or
				// EndOffset when no end tag exists.
				int nEndActualParent = _FindEndTag(sTag, (m.Index + m.Length),
						out int nEndOfTag);					

				// Compute the element range.
				
				int nStart = 0, nEnd = 0;
				switch (nPart)
				{
					case ScraperElementPart.TagOnly:
						// Return just the tag.
						nStart = nStartTag;
						nEnd = nEndTag;
						break;

					case ScraperElementPart.OuterHtml:
						// Return the entire element and its content.
						nStart = nStartTag;
						nEnd = nEndOfTag;
						break;

					case ScraperElementPart.InnerHtml:
						// Return the content without the element tags.
						nStart = nEndTag;
						nEnd = nEndActualParent;
						break;
				}
				
				aRanges.Add(new ScraperRange(m_sHtml, nStart, (nEnd - nStart)));

				nMaxCount--;

				// With no end tag found the search resumes just after the start tag.
				nSearchOffset = (nEndActualParent < EndOffset ? nEndOfTag : nEndTag);
			}
					 
			return aRanges.ToArray();
		}


		/// <summary>
		/// Scrapes a value from the HTML using a regular expression.
		/// </summary>
		/// <param name="sRegex">Regular expression to match.</param>
		/// <returns>The captured value, or NULL if the match failed.</returns>
		public string ScrapeValue(string sRegex)
		{
			if (sRegex == null)
				throw new ArgumentNullException();

			if (IsNull)
				return null;

			// A new case-insensitive regex is built on every call; the pattern is taken as is and
			// may cover text past the start of the range only within it.
			Regex rx = new Regex(sRegex, RegexOptions.IgnoreCase);
			Match m = rx.Match(m_sHtml, m_nOffset, m_nLength);

			string sVal = null;
			if (m.Success)
			{
				// The first capture group wins when the pattern has any group, even if that group
				// did not take part in the match.
				if (m.Groups.Count > 1)
				{
					// Return the captured group.
					sVal = m.Groups[1].Value;
				}
				else
				{
					// Return the entire match.
					sVal = m.Value;
				}				
				sVal = ScraperHtmlUtil.HtmlDecode(sVal);
			}
			return sVal;		
		}


		/// <summary>
		/// Scrapes the value of an input element item by its "name" attribute.
		/// </summary>
		/// <param name="sInputName">Name of the input field.</param>
		/// <returns>Text of the value to the next tag.</returns>
		public string ScrapeInputValue(string sInputName)
		{
			return ScrapeAttribute("input", sInputName, "name", "value");			
		}

		/// <summary>
		/// Scrapes the value of all input element items matching the given "name" attribute.
		/// </summary>
		/// <param name="sInputName">Name of the input field.</param>
		/// <returns>Array that is null or empty if no input elements were found.</returns>
		public string[] ScrapeInputValues(string sInputName)
		{
			return ScrapeAttributes("input", sInputName, "name", "value");			
		}


		/// <summary>
		/// Scrapes an HTML form from the range.
		/// </summary>
		/// <param name="sFormAction">Form's action (i.e. posting URL), or null if no matching form was found.</param>
		/// <param name="sFormName">Name of the form to find, or null to match the first form found.</param>
		/// <param name="sNameAttribute">Name of the attribute that specifies the form name, or null.</param>
		/// <returns>The found form, or NULL if no matching form was found.</returns>
		public ScraperRange ScrapeForm(out string sFormAction, string sFormName = null, string sNameAttribute = "name")
		{
			// An unnamed form matching pattern.

			if (sFormName == null)
				sNameAttribute = null;

			// Scrape the form.

			ScraperRange r = ScrapeElement("form", sNameAttribute, sFormName, ScraperElementPart.OuterHtml);

			// Runs on the scraped form's own range, so a missing form gives Null and the action
			// comes back null.
			sFormAction = r.ScrapeAttribute("form", "action");

			return r;
		}


		/// <summary>
		/// Scrapes an (X)HTML form's action (i.e. posting URL).
		/// </summary>
		/// <param name="sFormName">Name of the form to find, or null to match the first form found.</param>
		/// <param name="sNameAttribute">Name of the attribute that specifies the form name, or null.</param>
		/// <returns>Form's action (i.e. posting URL), or null if no matching form was found.</returns>
		public string ScrapeFormAction(string sFormName, string sNameAttribute = "name")
		{
			if (sFormName == null)
				sNameAttribute = null;
			return ScrapeAttribute("form", sFormName, sNameAttribute, "action");			
		}


		/// <summary>
		/// Scrapes the URL specified in the "href" attribute of a hyperlink identified by its "id" attribute.
		/// </summary>
		/// <param name="sLinkName">Name of the link to find.</param>
		/// <param name="sNameAttribute">Name of the attribute that specifies the link name.</param>
		/// <returns>The href URL, or NULL if not found.</returns>
		public string ScrapeLink(string sLinkName, string sNameAttribute = "id")
		{
			return ScrapeAttribute("a", sLinkName, sNameAttribute, "href");			
		}

		/// <summary>
		/// Scrapes a link (href URL) to which the anchor text range contains the specified string.
		/// </summary>
		/// <param name="sContains">Name of the link to find.</param>
		/// <returns>The href URL, or NULL if not found.</returns>
		public string ScrapeLinkContaining(string sContains)
		{
			if (IsNull)
				return null;

			string sLink = null;

			Regex aElementTagRegex = _BuildElementTagRegex("a");

			for (Match m = aElementTagRegex.Match(m_sHtml, m_nOffset, m_nLength); m.Success; m = m.NextMatch())
			{
				string sAttrDef = m.Groups[1].Value;

				// Find the anchor text range.

				int nStartOffset = (m.Index + m.Length);
				int nEndOffset = _FindEndTag("a", nStartOffset, out _);
				
				// Check whether the anchor text contains the string.
				
				if (nEndOffset >= nStartOffset  &&
						ScraperHtmlUtil.HtmlDecode(m_sHtml.Substring(nStartOffset, (nEndOffset - nStartOffset))).Contains(sContains))
				{
					// Return the "href" attribute of the link.
					sLink = ScraperHtmlUtil.HtmlDecode(_ParseAttribute(sAttrDef, "href"));
					break;
				}
			}

			return sLink;
		}
				

		/// <summary>
		/// Scrapes the value of an attribute name of a specific tag.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sValueAttribute">Name of the attribute whose value is to be scraped.</param>
		/// <returns>The value of the attribute, or NULL if not found.</returns>
		public string ScrapeAttribute(string sTag, string sValueAttribute)
		{
			return ScrapeAttribute(sTag, null, null, sValueAttribute);
		}


		/// <summary>
		/// Scrapes the value of an attribute name of a specific tag.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sName">Name of the element to find, or null to match the first element found.</param>
		/// <param name="sNameAttribute">Name of the attribute that specifies the element name, or NULL to match the first element found.</param>
		/// <param name="sValueAttribute">Name of the attribute whose value is to be scraped.</param>
		/// <returns>The value of the attribute, or NULL if not found.</returns>
		public string ScrapeAttribute(string sTag, string sName, string sNameAttribute, string sValueAttribute)
		{
			if (IsNull)
				return null;

			string sVal = null;

			Regex aElementTagRegex = _BuildElementTagRegex(sTag);

			for (Match m = aElementTagRegex.Match(m_sHtml, m_nOffset, m_nLength); m.Success; m = m.NextMatch())
			{
				string sAttrDef = m.Groups[1].Value;
				if (sNameAttribute != null)
				{
					// Matching with a specific attribute name (and optionally value).
					string sAttrValue = _ParseAttribute(sAttrDef, sNameAttribute);
					// Element name matching ignores case, and an empty name attribute never
					// matches.
					if (string.IsNullOrEmpty(sAttrValue) ||
							string.Compare(sAttrValue, sName, true) != 0)
						continue;
				}

				sVal = _ParseAttribute(sAttrDef, sValueAttribute);
				sVal = ScraperHtmlUtil.HtmlDecode(sVal);
				break;
			}

			return sVal;
		}


		/// <summary>
		/// Scrapes the values of all occurrences of an attribute name and/or value for a specific tag.
		/// </summary>
		/// <param name="sTag">The tag name without "<" or ">".</param>
		/// <param name="sName">Name of the element to find, or null to match the attribute name.</param>
		/// <param name="sNameAttribute">Name of the attribute that specifies the element name, or NULL to match the attribute name.</param>
		/// <param name="sValueAttribute">Name of the attribute whose value is to be scraped.</param>
		/// <returns>Array of the attribute values, or empty if the attribute was not found in any element.</returns>
		public string[] ScrapeAttributes(string sTag, string sName, string sNameAttribute, string sValueAttribute)
		{
			// A null range returns null, not an empty array as for no matches.
			if (IsNull)
				return null;

			List<string> aVals = new List<string>();

			Regex aElementTagRegex = _BuildElementTagRegex(sTag);

			for (Match m = aElementTagRegex.Match(m_sHtml, m_nOffset, m_nLength); m.Success; m = m.NextMatch())
			{
				string sAttrDef = m.Groups[1].Value;
				string sVal;

				if (sNameAttribute != null)
				{
					// Matching with a specific attribute name (and optionally value).
					string sAttrValue = _ParseAttribute(sAttrDef, sNameAttribute);
					if (string.IsNullOrEmpty(sAttrValue) ||
							string.Compare(sAttrValue, sName, true) != 0)
					{
						continue;
					}
				}

				sVal = _ParseAttribute(sAttrDef, sValueAttribute);
				// Empty attribute values are left out, so the array can be shorter than the number
				// of matching tags.
				if (!string.IsNullOrEmpty(sVal))
				{
					sVal = ScraperHtmlUtil.HtmlDecode(sVal);
					aVals.Add(sVal);
				}
			}

			return aVals.ToArray();
		}


		/// <summary>
		/// Adds all form input elements to a query parameter set.
		/// </summary>
		/// <param name="aQuery">The query into which to add the inputs.</param>
		/// <param name="fExceptSubmit">Whether to NOT add any inputs that have type "submit".</param>
		public void AddAllInputs(UrlQueryParams aQuery, bool fExceptSubmit = false)
		{
			int nOffset = Offset;
			// Each step scrapes the next input tag at or after nOffset and then jumps past it, so
			// every input tag is visited once.
			while (nOffset < EndOffset)
			{
				ScraperRange xInput = SubRange(nOffset)
						.ScrapeElement("input", ScraperElementPart.TagOnly);
				if (xInput.IsNull)
					break;

				string sInputName = xInput.ScrapeAttribute("input", "name");
				string sInputValue = xInput.ScrapeAttribute("input", "value");
				string sInputType = xInput.ScrapeAttribute("input", "type");
				if (sInputName != null)
				{
					// The type test is case-sensitive, so "SUBMIT" is still added.
					if (!fExceptSubmit  ||  sInputType != "submit")
						aQuery.Add(sInputName, sInputValue);
				}

				nOffset = xInput.EndOffset;
			}

		}


		/// <summary>
		/// Gets the range's HTML text.
		/// </summary>
		/// <returns>The HTML text.</returns>
		public override string ToString()
		{
			return HtmlRange;
		}

		
		//-------------
		//	PRIVATE

		private static Regex _BuildElementTagRegex(string sTag)
		{
			// The tag name is inserted unescaped into the pattern; it must not run on into a
			// longer name, so "a" does not match tags like "abbr".
			return new Regex("<" + sTag + @"(?![\w-])\s*([^>]*)>", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Finds the offset of the end tag matching a start tag.
		/// </summary>
		/// <param name="sTag"></param>		
		private int _FindEndTag(string sTag, int nStartOffset, out int nEndOffset)
		{
			Regex aElementStartTagRegex = _BuildElementTagRegex(sTag);
			string sEndTag = "</" + sTag + ">";

			// Starts one level deep, as the caller has already consumed the opening tag.
			int nNested = 1, nEndStartTag = EndOffset;
			nEndOffset = EndOffset;  

			while (nNested > 0)
			{
				nEndStartTag = m_sHtml.IndexOf(sEndTag, nStartOffset, (EndOffset - nStartOffset), StringComparison.OrdinalIgnoreCase);
				// With no closing tag the element runs to the end of this range, and the out value
				// stays at EndOffset.
				if (nEndStartTag < 0)
					return EndOffset;

				// Since it's nested, search for a deeper start tag.

				Match mDeeper = aElementStartTagRegex.Match(m_sHtml, nStartOffset, (EndOffset - nStartOffset) );
				// A start tag before the next end tag means one more level of nesting must be
				// closed first.
				int nStartDeeper = (mDeeper.Success ? mDeeper.Index : EndOffset);

				if (nStartDeeper < nEndStartTag)
				{
					nStartOffset = (nStartDeeper + mDeeper.Length);
					nNested++;
				}
				else
				{
					nNested--;
					// Searching resumes after this end tag; the loop stops when the count returns
					// to zero at the matching close.
					nStartOffset = (nEndStartTag + sEndTag.Length);
				}
			}

			// Example: for "<b>x</b>" starting after "<b>", the result is 4 and nEndOffset is 8.
			nEndOffset = nEndStartTag + sEndTag.Length;
			return nEndStartTag;
		}
		
		/// <summary>
		/// Matches an attribute name + value to a single- or multi-value definition.
		/// </summary>
		private static bool _MatchAttribute(string sAttrName, string sAttrValue, string sWithAttrValue)
		{
			// Special case for classnames since attribute could be a space-separated list.

			if (sAttrName == "class")
			{
				// Split with no arguments splits on any whitespace, so several wanted classes can
				// be given with spaces between them.
				string [] vsClasses = sWithAttrValue.Split();				
				return _MatchClass(sAttrValue, vsClasses);
			}

			// General case for all other attributes requiring exact match.

			return sAttrValue == sWithAttrValue;
		}

		/// <summary>
		/// Matches an attribute value that may be a space-delimited list of class names.
		/// </summary>
		private static bool _MatchClass(string sAttrValue, string[] vsClasses)
		{
			if (string.IsNullOrEmpty(sAttrValue))
				return false;

			string[] vsAttrClasses = sAttrValue.Split();

			// Return true if any source class name is present.
			
			bool fMatchesAny = false;
			foreach (string sClassName in vsClasses)
			{
				// Class names compare case-sensitively, and empty entries from repeated spaces can
				// match each other.
				if (Array.IndexOf(vsAttrClasses, sClassName) >= 0)
				{
					fMatchesAny = true;
					break;
				}
			}

			return fMatchesAny;
		}


		private enum State
		{
			STARTNAME = 0,
			COLLECTNAME = 1,
			FINDEQUAL = 2,
			STARTVALUE = 3,
			COLLECTVALUE = 4,
			COLLECTQUOTEDVALUE = 5,
			DONE = 6,
		}


		/// <summary>
		/// Parses an attribute's value from a list of attributes embedded in a tag.
		/// </summary>
		/// <param name="sAttrs"></param>
		/// <param name="sAttrName"></param>
		/// <returns></returns>
		private static string _ParseAttribute(string sAttrs, string sAttrName)
		{
			// A small state machine over the text inside a tag; a quoted value may hold spaces,
			// "/" and ">" no longer matter here.
			State nState = State.STARTNAME;
			StringBuilder	sbName = new StringBuilder(),
				sbValue = new StringBuilder();
			char cOpeningQuote = '\0';
			
			for (int i = 0; i < sAttrs.Length && nState != State.DONE; i++)
			{
				char c = sAttrs[i];
				bool fc_IsWhitespace = char.IsWhiteSpace(c);

				switch (nState)
				{																
					// State: STARTNAME
					// Find beginning of attribute name.

					case State.STARTNAME:				
						if (c == '/')
						{
							// Closing slash.
							nState = State.DONE;
						}
						else if (!fc_IsWhitespace)
						{
							// Start of name.
							sbName.Append(c);
							nState = State.COLLECTNAME;
						}
						break;
                
					// State: COLLECTNAME
					// Collect name.

					case State.COLLECTNAME:
						if (fc_IsWhitespace)
						{							
							// Equal sign may be pending...
							nState = State.FINDEQUAL;
						}
						else if (c == '=')
						{
							nState = State.STARTVALUE;
						}
						else if (c == '/')
						{
							// Closing slash.
							nState = State.DONE;
						}
						else
							sbName.Append(c);
						break;

					// State: FINDEQUAL
					// Look for equal sign.

					case State.FINDEQUAL:
						if (c == '=')
						{
							nState = State.STARTVALUE;
						}
						else if (c == '/')
						{
							nState = State.DONE;
						}
						else if (!fc_IsWhitespace)
						{
							// A bare attribute with no value ends the search when it is the one
							// wanted; the name is kept, so an empty string comes back.
							if (string.Compare(sbName.ToString(), sAttrName, true) == 0)
							{
								// Found the correct attribute name but no value.
								nState = State.DONE;
							}
							else
							{
								// Not a match and no value.
								sbName.Length = 0;
								sbName.Append(c);
								nState = State.COLLECTNAME;
							}
						}
						// Break and continue collecting.
						break;


					// State: STARTVALUE
					// Find the start of the value with or without quotes.

					case State.STARTVALUE:
						if (c == '\'' || c == '\"')
						{						
							// Opening quote.
							cOpeningQuote = c;
							nState = State.COLLECTQUOTEDVALUE;
						}
						else if (!fc_IsWhitespace)
						{
							// Collect start of unquoted value.
							sbValue.Append(c);
							nState = State.COLLECTVALUE;
						}					
						break;


					// State: COLLECTVALUE
					// Collect unquoted value.

					case State.COLLECTVALUE:
						// Only a "/" that closes the tag ends an unquoted value; any other belongs
						// to it, as in a URL without quotes.
						if (c == '/' && i == sAttrs.TrimEnd().Length - 1)
						{
							// Closing slash.
							nState = State.DONE;
						}
						else if (fc_IsWhitespace)
						{
							// End of value.
							if (string.Compare(sbName.ToString(), sAttrName, true) == 0)
							{
								// Success.
								nState = State.DONE;
							}
							else
							{
								// Not a match.
								sbName.Length = 0;
								sbValue.Length = 0;
								nState = State.STARTNAME;
							}                        
						}
						else
						{
							// Part of value.
							sbValue.Append(c);
						}
						break;

					// State: COLLECTQUOTEDVALUE
					// Collect quoted value.

					case State.COLLECTQUOTEDVALUE:
						if (c == cOpeningQuote)
						{
							// End with closing quote.

							if (string.Compare(sbName.ToString(), sAttrName, true) == 0)
							{
								// Success.
								nState = State.DONE;
							}
							else
							{
								// Not a match.
								sbName.Length = 0;
								sbValue.Length = 0;
								nState = State.STARTNAME;
							}                        
						}
						else
						{
							// Part of value.
							sbValue.Append(c);
						}
						break;
				} // switch
    		} // for

			// Also catches a value running to the end of the text with no trailing space or
			// closing quote; the name test ignores case.
			if (string.Compare(sbName.ToString(), sAttrName, true) == 0)
				return sbValue.ToString();

			return null;
		}
	}
}
