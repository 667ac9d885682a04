using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingViews;


namespace Galvira.BankingForms
{
	/// <summary>
	/// Option that switches the statement view to show master entries only; it shows a check mark
	/// while that mode is active.
	/// </summary>
	public class CommandStmtShowMasters: Command
	{
		public const string COMMANDID = "CommandStmtShowMasters";

		public CommandStmtShowMasters( IFormHost aFormHost ): base( COMMANDID, aFormHost, CommandInfo.CommandType.Other )
		{
			// Caption (and Name) ...
			// Note: no Icon ...
			Name = Txt.Get( "CommandStmtShowMasters_Caption" );
		}


		public override void RefreshEnabledState( object aContext )
		{
			AcctStmtView vStmtView = (AcctStmtView)aContext;
			SetEnabled( true );
			// It is checked only in ShowMastersOnly mode, so at most one of the two display modes is
			// checked.
			SetChecked( vStmtView.ShowSplits == ViewSettingsShowSplits.ShowMastersOnly );
		}

		public override void Execute( object aContext )
		{
			((AcctStmtView)aContext).ShowSplits = ViewSettingsShowSplits.ShowMastersOnly;
		}
	}
}
