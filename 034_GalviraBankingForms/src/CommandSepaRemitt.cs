using Galvira.FinModel;
using Galvira.Forms;


namespace Galvira.BankingForms
{
	/// <summary>
	/// Command that opens a new SEPA credit transfer for the first account, with Ctrl+Shift+U as
	/// its shortcut.
	/// </summary>
	public class CommandSepaRemitt: CommandMain
	{
		public const string COMMANDID = "SEPAREMITT";

		public CommandSepaRemitt( IBankingFormHost aFormHost )
		: base( COMMANDID, aFormHost )
		{
			IconName = "Remitt";
			// The caption is taken from the SepaSingRemitt order type, the same type the menus
			// check before adding this command.
			Name = OutboxOrderTypeConverter.GetOrderTypeText( OutboxOrderType.SepaSingRemitt );
			ShortcutKeys = CommandShortcutKey.CtrlShift | CommandShortcutKey.U;
		}

		public override void Execute()
		{
			if ( Banking.InProgress( OwnerFormHost ) )
				return;
			Payments iPayments = new Payments( (IBankingFormHost)OwnerFormHost );
			iPayments.NewSepaRemitt( ModelSession.Singleton.FirstAcct );
		}
	}
}
