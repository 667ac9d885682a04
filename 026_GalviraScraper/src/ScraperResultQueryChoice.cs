using System;

namespace Galvira.Scraper
{
	/// <summary>
	/// A choice for an interactive query.
	/// </summary>
	public class ScraperResultQueryChoice
	{
		private string m_sValue;
		private string m_sText;
		private bool m_fDefault;


		/// <summary>
		/// Contructor.
		/// </summary>
		/// <param name="sValue">The value to submit in the query.</param>
		/// <param name="sText">The corresponding choice text to display in a user interface.</param>
		/// <param name="fDefault">Whether the choice is the default.</param>
		public ScraperResultQueryChoice(string sValue, string sText, bool fDefault = false)
		{
			// Both value and text are required; an empty string is allowed.
			if (sValue == null || sText == null)
				throw new ArgumentNullException();
			m_sValue = sValue;
			m_sText = sText;
			m_fDefault = fDefault;
		}


		/// <summary>
		/// Gets the form field string value to submit if selected.
		/// </summary>
		public string Value
		{
			get
			{
				return m_sValue;
			}
		}


		/// <summary>
		/// Gets the choice display text.
		/// </summary>
		public string Text
		{
			get
			{
				return m_sText;
			}
		}


		/// <summary>
		/// Gets whether the choice is the default.
		/// </summary>
		public bool Default
		{
			get
			{
				return m_fDefault;
			}
		}


		/// <summary>
		/// Overridden to return the display text.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_sText;
		}
	}
}
