/*
 * Command that shows payment icon help for a standing orders view: the context must be an
 * AcctStosView, whose view ID and possible icons go to a Payments helper. It is always enabled.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.BankingViews;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandStandingOrdersHelp : Command
	{
		public const string COMMANDID = "CommandStandingOrdersHelp";

		public CommandStandingOrdersHelp( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			IconName = "HelpHelp";
			Name = Txt.Get("CommandStandingOrdersHelp_Caption");
			Description = Txt.Get( "CommandStandingOrdersHelp_Description" );

			SetEnabled(true);
		}

		public override void RefreshEnabledState( object aContext )
		{
		}

		public override void Execute( object aContext )
		{
			var vView = (AcctStosView) aContext;
			var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
			vPayments.ShowPaymtIconHelp( vView.ViewID, vView.GetPossiblePaymtIcons() );
		}
	}
}
