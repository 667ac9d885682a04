/*
 * Builds a context menu with one item for each default VAT rate; activating an item applies that
 * rate to every selected account statement entry.
 */
using System;
using AppKit;
using Forms=Galvira.Forms;
using Galvira.FinModel;
using Galvira.Mac;
using CoreGraphics;
using Foundation;

namespace Galvira.BankingForms {
    public class ContextMenuAcctStmtVat : ContextMenu {
        private const String MENUID = "ContextMenuAcctStmtVat";

        public ContextMenuAcctStmtVat(Galvira.Forms.IFormHost aOwnerFormHost)
        : base(MENUID, aOwnerFormHost) {
            IconName = "ToolVat";
            Name = Txt.Get("ContextMenuAcctStmtVat_Caption");
            this.CaptionAccessText = null;

            foreach (ModelRegionVatRate vVatRate in ModelRegionVatRate.GetDefaultVatRates(false)) {
                this.AddMenuItem(new ContextMenuItemAcctStmtVat(aOwnerFormHost, vVatRate));
            }
        }
    }

    /// <summary>
    /// Each item's ID appends the VAT rate ID, so every rate gets its own ID, and the rate's text
    /// is used as the caption.
    /// </summary>
    public class ContextMenuItemAcctStmtVat : ContextMenuItem {
        private ModelRegionVatRate m_aVatRate;
        public ContextMenuItemAcctStmtVat(Galvira.Forms.IFormHost aOwnerFormHost, ModelRegionVatRate aVatRate)
        : base("ContextMenuItemAcctStmtVat" + aVatRate.VatRateID, aOwnerFormHost) {
            Name = aVatRate.ToString();
            SetEnabled(true);
            m_aVatRate = aVatRate;
        }

        public ModelRegionVatRate VatRate {
            get { return m_aVatRate; }
        }


        /// <summary>
        /// Left empty, so every item stays enabled as set in the constructor.
        /// </summary>
        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems) {
        }
        /// <summary>
        /// Each selected object is cast to AcctStmtEntry before the rate is applied; a null list
        /// does nothing.
        /// </summary>
        public override void OnActivated(ModelObjectList vSelectedItems) {
            if (vSelectedItems != null) {
                vSelectedItems.ForEach(
                    delegate(ModelObject aObject)
                {
                    ((AcctStmtEntry)aObject).ApplyVatRate(m_aVatRate);
                }
               );
            }
        }
    }
}
