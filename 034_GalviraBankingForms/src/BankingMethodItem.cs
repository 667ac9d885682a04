/*
 * Represents one choice in a form selector for how to set up banking: an existing online contact,
 * a scraper product, or a plain banking method. Each constructor sets only its own fields, so
 * Contact and ScraperInfo are null unless their constructor was used, and an item built from a
 * contact keeps BankingMethod at the enum's default value. The base class receives the title,
 * description, icon name and display flags.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
	public class BankingMethodItem : FormSelectorItem
	{
		#region Public methods

		public BankingMethodItem(OnlineContact aContact)
			: base(null, aContact.ContactName, Txt.Get("NewAcctBankAcctPanel_ExistingContact"), "PrefsBanking", null,
				FormSelectorItemFlags.ShowDescription | FormSelectorItemFlags.ShowIcon)
		{
			m_aContact = aContact;
		}

		/// <summary>
		/// Item for a scraper-based connection: the method is always Scraper and the scraper's
		/// display name is the title.
		/// </summary>
		public BankingMethodItem(ScraperProductInfo aScraperInfo)
			: base(null, aScraperInfo.ScraperDisplayName, BankingMethodsConverter.GetNewDescription(BankingMethods.Scraper),
				_GetBankingMethodIconName(BankingMethods.Scraper), null,
				FormSelectorItemFlags.ShowDescription | FormSelectorItemFlags.ShowIcon)
		{
			m_nBankingMethod = BankingMethods.Scraper;
			m_aScraperInfo = aScraperInfo;
		}

		public BankingMethodItem(BankingMethods nMethod)
			: base(null, BankingMethodsConverter.GetName(nMethod), BankingMethodsConverter.GetNewDescription(nMethod),
				_GetBankingMethodIconName(nMethod), null,
				FormSelectorItemFlags.ShowDescription | FormSelectorItemFlags.ShowIcon)
		{
			m_nBankingMethod = nMethod;
		}

		public BankingMethods BankingMethod
		{
			get { return m_nBankingMethod; }
		}

		public OnlineContact Contact
		{
			get { return m_aContact; }
		}

		public ScraperProductInfo ScraperInfo
		{
			get { return m_aScraperInfo; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Offline gets the "ViewAcct" icon; every other method gets "PrefsFavorites".
		/// </summary>
		private static string _GetBankingMethodIconName(BankingMethods nMethod)
		{
			if (nMethod == BankingMethods.Offline)
				return "ViewAcct";
			return "PrefsFavorites";
		}

		private BankingMethods		m_nBankingMethod;
		private OnlineContact		m_aContact;
		private ScraperProductInfo	m_aScraperInfo;

		#endregion
	}
}
