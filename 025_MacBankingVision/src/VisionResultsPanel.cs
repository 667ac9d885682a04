/*
 * Form panel with five selectors, for payee name, IBAN, invoice ID, client ID and amount, whose
 * choices come from the match lists of a VisionPaymtGrabPhoto. The nested VisionResultsPanelObject
 * carries values in and out. OnFormFillIn fills each selector from Options and preselects a value.
 * OnFormReadOut writes the chosen values back, plus the display text of the chosen invoice and
 * client items. OnFormCreate has to run before both, since they use the selector fields it sets.
 */
using CoreGraphics;
using Galvira.Forms;
using Galvira.VisionML;
using Galvira.VisionML.Banking;

namespace MacBanking.Vision
{
    public class VisionResultsPanel : FormPanelImpl
    {
        public class VisionResultsPanelObject
        {
            /// <summary>
            /// Values read back from the form; ClientNoMatchText and InvoiceNoMatchText hold the
            /// display text of the chosen client and invoice items.
            /// </summary>
            public string? IBAN;
            public string? ClientNo;
            public string? ClientNoMatchText;
            public string? InvoiceNo;
            public string? InvoiceNoMatchText;
            public string? Name;
            public decimal? Amount;

            /// <summary>
            /// Source of the match lists offered by every selector.
            /// </summary>
            private VisionPaymtGrabPhoto m_aOptions;

            public VisionResultsPanelObject(
                VisionPaymtGrabPhoto aVisionPaymtGrabPhoto)
            {
                m_aOptions = aVisionPaymtGrabPhoto;
            }

            public VisionPaymtGrabPhoto Options
            {
                get { return m_aOptions; }
                set { m_aOptions = value; }
            }
        }

        private FormSelectorComponent m_aNamesResultItem;
        private FormSelectorComponent m_aIBANsResultItem;
        private FormSelectorComponent m_aInvoiceIDsResultItem;
        private FormSelectorComponent m_aClientIDsResultItem;
        private FormSelectorComponent m_aAmountResultItem;

        public VisionResultsPanel() { }

        protected override void OnFormCreate()
        {
            m_aNamesResultItem =
                AddSelectorComponent("PayeeNames");

            m_aIBANsResultItem =
                AddSelectorComponent("IBANs");

            m_aInvoiceIDsResultItem =
                AddSelectorComponent("Invoice ID");

            m_aClientIDsResultItem =
                AddSelectorComponent("Client ID");

            m_aAmountResultItem =
                AddSelectorComponent("Amount");
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);
            VisionResultsPanelObject aPanelObject =
                (VisionResultsPanelObject)aObject;

            _SetOptions(m_aAmountResultItem, aPanelObject.Options.AmountMatchList, aPanelObject.Amount);
            _SetOptions(m_aClientIDsResultItem, aPanelObject.Options.ClientNoMatchList, aPanelObject.ClientNo);
            _SetOptions(m_aIBANsResultItem, aPanelObject.Options.PayeeIbanMatchList, aPanelObject.IBAN);
            _SetOptions(m_aInvoiceIDsResultItem, aPanelObject.Options.InvoiceNoMatchList, aPanelObject.InvoiceNo);
            _SetOptions(m_aNamesResultItem, aPanelObject.Options.PayeeNameMatchList, aPanelObject.Name);
        }

        protected override void OnFormReadOut(object aObject)
        {
            base.OnFormReadOut(aObject);

            VisionResultsPanelObject aPanelObject =
                (VisionResultsPanelObject)aObject;

            // A null selection, or one that is not a decimal, reads back as null, which
            // VisionController turns into an amount of 0.
            aPanelObject.Amount =
                m_aAmountResultItem.SelectedObject as decimal?;

            aPanelObject.ClientNo =
                m_aClientIDsResultItem.SelectedObject as string;

            // Only the client and invoice selectors also read the item's PrimaryText, which is
            // null when no item is selected.
            aPanelObject.ClientNoMatchText =
                m_aClientIDsResultItem.SelectedItem?.PrimaryText;

            aPanelObject.IBAN =
                m_aIBANsResultItem.SelectedObject as string;

            aPanelObject.InvoiceNo =
                m_aInvoiceIDsResultItem.SelectedObject as string;

            aPanelObject.InvoiceNoMatchText =
                m_aInvoiceIDsResultItem.SelectedItem?.PrimaryText;

            aPanelObject.Name =
                m_aNamesResultItem.SelectedObject as string;
        }

        /// <summary>
        /// Fills one selector from a match list: each match's MatchValue becomes the item's object
        /// and its MatchText the item's text.
        /// </summary>
        private void _SetOptions(
            FormSelectorComponent aSelector,
            TextRecogMatchList vList,
            object? aSelected)
        {
            // A null list, null matches or a count below 1 clear the selector and hide it, so only
            // fields that have matches are shown.
            if (vList == null ||
                vList.FieldMatches == null ||
                vList.FieldMatchCount < 1)
            {
                aSelector.SetItems(null);
                aSelector.Visible = false;
                return;
            }

            aSelector.Visible = true;
            aSelector.NullChoiceText = "Do not use";
            foreach (TextRecogMatch aMatch in vList.FieldMatches)
            {
                aSelector.AddItem(new FormSelectorItem(
                    aMatch.MatchValue,
                    aMatch.MatchText,
                    flags: FormSelectorItemFlags.NullValid | FormSelectorItemFlags.Active));
            }

            // A value already in the panel object is preselected first.
            if (aSelected != null)
            {
                aSelector.SelectedObject = aSelected;
            }

            // If nothing is selected yet, the first match is chosen; for example, a fresh panel
            // object with two amount matches starts on the first one.
            if (aSelector.SelectedObject is null &&
                aSelector.ItemCount > 0)
            {                
                aSelector.SelectedIndex = 0;
            }
        }
    }
}
