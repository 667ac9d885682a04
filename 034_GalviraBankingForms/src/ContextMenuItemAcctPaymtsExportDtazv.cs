using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  public class ContextMenuItemAcctPaymtsExportDtazv : ContextMenuItemGenericBase<AcctPaymt>
  {
    private const string MENUITEMIDEXPORTDTAZV = "ContextMenuItemAcctPaymtsExportDtazv";

    public ContextMenuItemAcctPaymtsExportDtazv(IBankingFormHost aOwnerFormHost)
      : base(MENUITEMIDEXPORTDTAZV, aOwnerFormHost)
    {
      Name        = Txt.Get("ContextMenuItemAcctPaymtsExportDtazv_Caption");
      OpensDialog = true;
    }

    /// <summary>
    /// Only DTAZV payments qualify. Single payments use ValidateDTAZV, and batches are validated as
    /// a MultIntRemitt order. Export goes through the same ExportBatch call as the SEPA item.
    /// </summary>
    protected override bool OnGetEnabledState(AcctPaymt aPaymt)
    {
      bool bEnabled = false;

      if (aPaymt.SchemeType == PaymtSchemeType.DtazvCreditTransfer)
      {
        switch (aPaymt.BatchPaymtType)
        {
        case BatchPaymtTypes.Null:
          
          bEnabled = aPaymt.ValidateDTAZV(null);          
          break;

        case BatchPaymtTypes.BatchMaster:

          bEnabled = OrderMultIntRemitt.ValidateOrder(aPaymt, OutboxOrderType.MultIntRemitt, null);
          break;
        }
      }

      return bEnabled;
    }

    protected override void OnActivated(AcctPaymt aPaymt)
    {
      Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

      aPayments.ExportBatch(aPaymt);
    }
  }
}
