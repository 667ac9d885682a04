using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Command to send the orders of the outbox
	/// </summary>
	public class CommandOutboxSend : Command
	{
		public const string COMMANDID = "CommandOutboxSend";

		public CommandOutboxSend(IBankingFormHost aFormHost)
			: base(COMMANDID, aFormHost, CommandType.Action)
		{
			IconName = "ToolSend";
			Name = Txt.Get("CommandOutboxSend_Name");
			Description = Txt.Get("CommandOutboxSend_Description");
		}

		/// <summary>
		/// Enabled only when no banking session runs and the outbox has active orders.
		/// </summary>
		public override void RefreshEnabledState(object aContext)
		{
			// we are enabled if not banking in progress
			bool bEnabled;
			if( ModelSession.Singleton.BankingInProgress )
				bEnabled = false;
			else
				bEnabled = ModelSession.Singleton.Model.Outbox.HaveActiveOrders;
			SetEnabled(bEnabled);
		}

		public override void Execute(object aContext)
		{
			var aOutbox = ModelSession.Singleton.Model.Outbox;
			// Unlike the other commands, Execute does not check Banking.InProgress and relies on
			// the enabled state alone.
			Banking.SendOutbox((IBankingFormHost)OwnerFormHost, aOutbox);
		}
	}
}
