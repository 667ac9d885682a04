/*
 * Wraps one choice in a banking method selector: an existing online contact, a scraper product or
 * a plain banking method. Each constructor passes a null object to the base item and keeps its
 * payload in its own field instead, exposed through read-only properties. Fields that a
 * constructor does not set keep their default values.
 */
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
    public class BankingMethodItem : FormSelectorItem
    {
        private BankingMethods      m_nBankingMethod;
        private OnlineContact       m_aContact;
        private ScraperProductInfo  m_aScraperInfo;

        public BankingMethods BankingMethod
        {
            get { return m_nBankingMethod; }
        }

        public OnlineContact Contact
        {
            get
            {
                return m_aContact;
            }
        }

        public ScraperProductInfo ScraperInfo
        {
            get
            {
                return m_aScraperInfo;
            }
        }

        /// <summary>
        /// The title is the contact name and the icon is fixed; BankingMethod keeps the enum's
        /// default value and ScraperInfo stays null.
        /// </summary>
        public BankingMethodItem(OnlineContact aContact)
         : base(null, aContact.ContactName, Txt.Get("NewAcctBankAcctPanel_ExistingContact"), "PrefsBanking", null, FormSelectorItemFlags.Mandatory | FormSelectorItemFlags.Active)
        {
            m_aContact = aContact;
        }

        /// <summary>
        /// This item is always tagged as BankingMethods.Scraper, with the scraper's display name as
        /// its title.
        /// </summary>
        public BankingMethodItem(ScraperProductInfo aScraperInfo)
         : base(null, aScraperInfo.ScraperDisplayName, BankingMethodsConverter.GetNewDescription(BankingMethods.Scraper), _GetBankingMethodIconName(BankingMethods.Scraper), null, FormSelectorItemFlags.Mandatory | FormSelectorItemFlags.Active)
        {
            m_nBankingMethod = BankingMethods.Scraper;
            m_aScraperInfo = aScraperInfo;
        }

        public BankingMethodItem(BankingMethods nMethod)
         : base(null, BankingMethodsConverter.GetName(nMethod), BankingMethodsConverter.GetNewDescription(nMethod), _GetBankingMethodIconName(nMethod), null, FormSelectorItemFlags.Mandatory | FormSelectorItemFlags.Active)
        {
            m_nBankingMethod = nMethod;
        }

        /// <summary>
        /// Offline gets "ViewAcct"; every other method, including Scraper, gets "PrefsFavorites".
        /// </summary>
        private static string _GetBankingMethodIconName(BankingMethods nMethod)
        {
            if(nMethod == BankingMethods.Offline)
            {
                return "ViewAcct";
            }
            else
            {
                return "PrefsFavorites";
            }
        }
    }
}
