/*
 * Wraps an HTML string as a ScraperRange and adds no behavior of its own.
 */
namespace Galvira.Scraper
{
	public class ScraperPage: ScraperRange
	{
		public ScraperPage(string sHtml): base (sHtml)
		{
		}

	}

}
