using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Command Class
	/// Make a new  payer
	/// </summary>
	class CommandNewPayer : Command
	{
		public const string COMMANDID = "CommandNewPayer";

		public CommandNewPayer(IBankingFormHost aFormHost)
			: base(COMMANDID, aFormHost, CommandType.Action)
		{
			IconName = "ToolAdd";
			Name = Txt.Get("CommandNewPayer_Caption");
			OpensDialog = true;

			// always enabled
			SetEnabled(true);
		}

		public override void RefreshEnabledState(object aContext)
		{
		}

		public override void Execute(object aContext)
		{
			// make a new empty payer
			var aPayer = new Payer(ModelSession.Singleton.Model);

			// show the form
			PayerPanel.ShowForm((IBankingFormHost)OwnerFormHost, aPayer, FormMode.New, null);
		}
	}
}
