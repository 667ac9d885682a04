/*
 * Command that bulk-submits payments of the selected accounts. It starts disabled, and refresh
 * enables it only when no banking is in progress and the selected accounts have payments for
 * notification.
 */
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandPaymentsSubmit : Command
	{
		public const string COMMANDID = "CommandPaymentsSubmit";

		public CommandPaymentsSubmit( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			IconName = "ToolSend";
			Name = Txt.Get("CommandPaymentsSubmit_Caption");
			Description = Txt.Get( "CommandPaymentsSubmit_Description" );

			SetEnabled( false );
		}

		public override void RefreshEnabledState( object aContext )
		{
			bool fEnable = false;
			if( !ModelSession.Singleton.BankingInProgress )
			{
				var vView = (AcctPaymtsView) aContext;
				AcctPaymt[] vPaymts =
					AcctOrdersNotification.GetAllAcctPaymtsForNotification( vView.SelectedAccts );
				if( vPaymts.Length > 0 )
					fEnable = true;
			}
			SetEnabled( fEnable );
		}

		public override void Execute(object aContext)
		{
			// Execute checks the banking state again and rebuilds the payment list at call time,
			// since both may have changed since the last refresh; an empty list submits nothing.
			if ( Banking.InProgress( OwnerFormHost ) )
				return;

			var vView = (AcctPaymtsView)aContext;
			AcctPaymt[] vPaymts = AcctOrdersNotification.GetAllAcctPaymtsForNotification( vView.SelectedAccts );
			if( vPaymts.Length > 0 )
			{
				var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
				vPayments.BulkSubmit( vPaymts );
			}
		}
	}
}
