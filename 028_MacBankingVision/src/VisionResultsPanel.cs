/*
 * Shows the recognition candidates for payee name, IBAN, invoice ID, client ID and amount, one
 * selector each. Filling in reads the match lists from the grab collector held by the form object
 * and preselects any value already set on it. Reading out writes the chosen values back to that
 * object, plus the match texts for invoice and client. A null choice leaves the field null.
 */
using CoreGraphics;
using Foundation;
using AppKit;
using Galvira.Forms;
using Galvira.VisionML;
using Galvira.VisionML.Banking;
using Galvira.BankingForms;


namespace MacBanking.Vision
{
	public class VisionResultsPanel : FormPanelImpl
    {
        private FormSelectorComponent m_aNamesResultItem;
        private FormSelectorComponent m_aIBANsResultItem;
        private FormSelectorComponent m_aInvoiceIDsResultItem;
        private FormSelectorComponent m_aClientIDsResultItem;
        private FormSelectorComponent m_aAmountResultItem;

        public VisionResultsPanel() : base()
                                   {
        }

        protected override void OnFormCreate()
        {
			m_aNamesResultItem = AddSelectorComponent("PayeeNames");
            m_aIBANsResultItem = AddSelectorComponent("IBANs");
            m_aInvoiceIDsResultItem = AddSelectorComponent("Invoice ID");
            m_aClientIDsResultItem = AddSelectorComponent("Client ID");
            m_aAmountResultItem = AddSelectorComponent("Amount");
        }

        protected override void OnFormFillIn(object aObject)
        {
			base.OnFormFillIn(aObject);

			var v = (VisionResultsPanelObject)aObject;
            
            _SetOptions(m_aAmountResultItem, v.Options.AmountMatchList, v.Amount);
            _SetOptions(m_aClientIDsResultItem, v.Options.ClientNoMatchList, v.ClientNo);
            _SetOptions(m_aIBANsResultItem, v.Options.PayeeIbanMatchList, v.IBAN);
            _SetOptions(m_aInvoiceIDsResultItem, v.Options.InvoiceNoMatchList, v.InvoiceNo);
            _SetOptions(m_aNamesResultItem, v.Options.PayeeNameMatchList, v.Name);
        }

		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);

			var v = (VisionResultsPanelObject)aObject;

            // The selected object is the match's MatchValue, so each cast yields null when "Do not
            // use" is chosen or when the value has another type.
            v.Amount = m_aAmountResultItem.SelectedObject as decimal?; 
            v.ClientNo = m_aClientIDsResultItem.SelectedObject as string;
            // Besides the value, invoice and client also keep the selected item's primary text,
            // which _ConvertToPaymtGrab turns into payment purpose lines.
            v.ClientNoMatchText = m_aClientIDsResultItem.SelectedItem?.PrimaryText;
            v.IBAN = m_aIBANsResultItem.SelectedObject as string;
            v.InvoiceNo = m_aInvoiceIDsResultItem.SelectedObject as string;
            v.InvoiceNoMatchText = m_aInvoiceIDsResultItem.SelectedItem?.PrimaryText;
            v.Name = m_aNamesResultItem.SelectedObject as string;
		}

		/// <summary>
		/// A missing list, a null match array or an empty list clears and hides the selector.
		/// Otherwise each match adds an item whose object is MatchValue and whose text is
		/// MatchText, with "Do not use" as the null choice. A given aSelected is selected; if that
		/// leaves nothing selected, the first item is chosen. Example: two IBAN matches and a null
		/// aSelected select the first IBAN.
		/// </summary>
		private void _SetOptions(FormSelectorComponent aSelector, TextRecogMatchList vList, object aSelected)
        {
            if (vList == null || vList.FieldMatches == null || vList.FieldMatchCount < 1)
            {
                aSelector.SetItems(null);
                aSelector.Visible = false;
                return;
            }

            aSelector.Visible = true;

            aSelector.NullChoiceText = "Do not use";
            foreach (var m in vList.FieldMatches)
            {
                aSelector.AddItem(new FormSelectorItem(m.MatchValue, m.MatchText, null, null, null));
            }

            if (aSelected != null)
            {
                aSelector.SelectedObject = aSelected;
            }

            if (aSelector.SelectedObject == null && aSelector.ItemCount > 0)
            {
                aSelector.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Carries the form's values in and out. Options is the collector the selectors draw their
        /// choices from, and the constructor sets it.
        /// </summary>
        public class VisionResultsPanelObject
        {
            public string IBAN;
            public string ClientNo;
            public string ClientNoMatchText;
            public string InvoiceNo ;
            public string InvoiceNoMatchText;
            public string Name ;
            public decimal? Amount ;
            private VisionPaymtGrabPhoto m_aOptions;
            public VisionResultsPanelObject(VisionPaymtGrabPhoto aVisionPaymtGrabPhoto)
            {
                m_aOptions = aVisionPaymtGrabPhoto;
            }

            public VisionPaymtGrabPhoto Options
            {
                get{
                    return m_aOptions;
                }

                set{
                    m_aOptions = value;
                }
            }
        }
    }
}
