using System.Linq;
using Galvira.Forms;
using Galvira.World;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	// Panel to display statement entry information.
	internal sealed class StmtEntryPanel : PaymtSchemaPanelBase
	{
		private Payments                 m_aCreatorPayments = null;

		
		//------------------------------------------------------------------------
		public StmtEntryPanel(AcctStmtEntry aEntry, Payments aCreatorPayments) : base(aEntry.Model, 
		                                                                              aEntry.Model.PaymtSchemas.GetStmtEntrySchema(aEntry.Acct.AcctType, aEntry.Acct.IsOnlineAccount),
		                                                                              aEntry.Model.Accts.GetAccts(aEntry.Acct.AcctType, false, true, AcctFlags.Enabled),
		                                                                              PaymtType.kStmtEntry)
		{
			m_aCreatorPayments = aCreatorPayments;
		}
		

		//------------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			AddPaymtSchemaFields();
			AddPaymtExtraFields();
		}
		

		//------------------------------------------------------------------------
		protected override void OnFormDestroy()
		{
			base.OnFormDestroy();
		}
		
		
    	//------------------------------------------------------------------------
		// Called when form is about to be filled in with prepared data.
		// Editor should convert from object to view fields here.
    	protected override void OnFormFillIn(object aObject) 
    	{
			// The object must be an AcctStmtEntry; any other type throws here.
			AcctStmtEntry  vEntry = (AcctStmtEntry)aObject;
			
			// For online accounts the name label depends on direction: a debit shows a payee, a
			// credit shows a payer.
			if (vEntry.Acct.IsOnlineAccount)
			{
				SetPayeePayerNameLabel(vEntry.Debit ? Txt.Get("StmtEntryPanel_PayeeLabel") : Txt.Get("StmtEntryPanel_PayerLabel"));
			}
			
    		// The label is set before the base fill-in, which fills the schema fields.
    		base.OnFormFillIn(aObject);
    	}
    	
    	
		//------------------------------------------------------------------------
		// Called when form changes in Add mode.
		// In this method you should add new objects to their parents.
		protected override void OnFormAddObject(object aObject)
		{
			AcctStmtEntry vEntry = (AcctStmtEntry)aObject;
			
			// The entry is added to its account's statement only when it has no parent, so an
			// entry that is already placed is not added twice.
			if (vEntry.Parent == null)
			{
				vEntry.Acct.Stmt.AddStmtEntry(vEntry);
			}
		}
	}
}
