/*
 * A wizard page for a new credit card account that lists every credit card scraper plus a leading
 * offline entry, and stores the user's pick in the NewAcctWizard. OnFormFillIn rebuilds the list
 * each time the page is filled, and OnFormReadOut copies the selected item's attached object into
 * ScraperInfo. Picking an item submits the page at once.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.Scraper;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    class NewAcctScraperCreditCardPanel : BankingPanelImpl
    {
        FormListBoxComponent                                m_aScraperListBox;

        #region Create/Destroy

        public NewAcctScraperCreditCardPanel(FinModel.Model aModel)
         : base(aModel)
        {
            FormTitle = Txt.Get("NewAcctScraperCreditCardPanel_FormTitle");
        }

        #endregion //Create/Destroy

        #region Form Implementation

        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewAcctScraperCreditCardPanel_Header"));
            AddSmallText(Txt.Get("NewAcctScraperCreditCardPanel_Info"));

            // The list is mandatory both as a property and through its flags, so a selection is
            // required.
            m_aScraperListBox = AddListBoxComponent(null);
            m_aScraperListBox.Mandatory = true;
            m_aScraperListBox.Flags = FormSelectorComponentFlags.Active | FormSelectorComponentFlags.Mandatory;

            m_aScraperListBox.ItemSelected += ScraperListBox_ItemSelected;
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);
            NewAcctWizard aNewAcct = (NewAcctWizard)aObject;

            List<FormSelectorItem> aItems = new List<FormSelectorItem>();

            ScraperProductInfo[] aInfos = ScraperService.GetAllScrapers(ScraperProductType.CreditCard);
            // The scrapers are sorted with ScraperProductInfo's own comparison before the offline
            // entry is put in front, so only the scrapers are ordered.
            Array.Sort(aInfos);

            // This entry has a null object, so choosing it sets ScraperInfo to null in
            // OnFormReadOut.
            FormSelectorItem aNoChoiceItem = new FormSelectorItem(null, Txt.Get("NewAcctScraperCreditCardPanel_OtherCreditCard"), Txt.Get("NewAcctScraperCreditCardPanel_OfflineCreditCard"), "AcctIcon_CreditCardAcct", null, FormSelectorItemFlags.Mandatory | FormSelectorItemFlags.Active);
            aItems.Add(aNoChoiceItem);
            
            foreach(ScraperProductInfo aInfo in aInfos)
            {
                // Each scraper item carries its ScraperProductInfo as the object that
                // OnFormReadOut reads back; its icon name gets the account icon prefix.
                FormSelectorItem aItem = new FormSelectorItem(aInfo, aInfo.ProductName, aInfo.ScraperDisplayName, ICONNAME_ACCTICONPREFIX + aInfo.IconName, null, FormSelectorItemFlags.Mandatory | FormSelectorItemFlags.Active);
                aItems.Add(aItem);
            }

            m_aScraperListBox.Items = aItems.ToArray();
        }

        protected override void OnFormReadOut(object aObject)
        {
            NewAcctWizard aNewAcct = (NewAcctWizard)aObject;

            FormSelectorItem aItem = m_aScraperListBox.SelectedItem as FormSelectorItem;
            // With no selection, ScraperInfo keeps whatever value the wizard already held.
            if(aItem != null)
            {
                aNewAcct.ScraperInfo = (ScraperProductInfo)aItem.Object;
            }
        }
        #endregion //Form Implementation

        #region Properties

        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                return FormWizardButton.Next;
            }
        }


        #endregion //Properties

        #region UI events

        /// <summary>
        /// Selecting an item submits the form right away, so a single click moves the wizard on
        /// without the Next button.
        /// </summary>
        void ScraperListBox_ItemSelected(object sender, FormSelectorIndexEventArgs e)
        {
            FormSubmit();
        }

        #endregion //UI events
    }
}
