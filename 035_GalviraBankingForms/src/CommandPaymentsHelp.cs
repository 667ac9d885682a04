/*
 * Command that shows payment icon help for a payments view: Execute requires the context to be an
 * AcctPaymtsView and passes its view ID and possible payment icons to a Payments helper. It is
 * always enabled.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.BankingViews;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandPaymentsHelp : Command
	{
		public const string COMMANDID = "CommandPaymentsHelp";

		public CommandPaymentsHelp( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			IconName = "HelpHelp";
			Name = Txt.Get( "CommandPaymentsHelp_Caption" );
			Description = Txt.Get( "CommandPaymentsHelp_Description" );

			SetEnabled( true );
		}

		public override void RefreshEnabledState( object aContext )
		{
		}

		public override void Execute(object aContext)
		{
			var vView = (AcctPaymtsView) aContext;
			var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
			vPayments.ShowPaymtIconHelp( vView.ViewID, vView.GetPossiblePaymtIcons() );
		}
	}
}
