/*
 * Command that makes payments from the selected accounts' standing orders in bulk. It starts
 * disabled, and refresh enables it only when no banking is in progress and standing orders for
 * notification exist.
 */
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandStandingOrdersMakePayments : Command
	{
		public const string COMMANDID = "CommandStandingOrdersMakePayments";

		public CommandStandingOrdersMakePayments( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			IconName = "ToolMagicOrder";
			Name = Txt.Get("CommandStandingOrdersMakePayments_Caption");
			Description = Txt.Get( "CommandStandingOrdersMakePayments_Description" );

			SetEnabled( false );
		}

		public override void RefreshEnabledState( object aContext )
		{
			bool fEnable = false;
			if( !ModelSession.Singleton.BankingInProgress )
			{
				var vView = (AcctStosView) aContext;
				AcctSto[] vStos =
					AcctOrdersNotification.GetAllAcctStosForNotification( vView.SelectedAccts );
				if( vStos.Length > 0 )
					fEnable = true;
			}
			SetEnabled( fEnable );
		}

		public override void Execute(object aContext)
		{
			// Execute repeats the banking-in-progress check and reads the standing orders again at
			// call time, so nothing runs when the list has become empty since the last refresh.
			if ( Banking.InProgress( OwnerFormHost ) )
				return;

			var vView = (AcctStosView)aContext;
			AcctSto[] vStos = AcctOrdersNotification.GetAllAcctStosForNotification( vView.SelectedAccts );
			if( vStos.Length > 0 )
			{
				var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
				vPayments.BulkMakePaymts( vStos );
			}
		}
	}
}
