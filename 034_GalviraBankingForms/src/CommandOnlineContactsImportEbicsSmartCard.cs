using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Command Class
	/// Import EBICS contact from a smart card
	/// </summary>
	class CommandOnlineContactsImportEbicsSmartCard : CommandMain
	{
		public const string COMMANDID = "CommandOnlineContactsImportEbicsSmartCard";

		public CommandOnlineContactsImportEbicsSmartCard(IMainWindow aMainWindow)
			: base(COMMANDID, aMainWindow)
		{
			Name = Txt.Get("CommandOnlineContactsImportEbicsSmartCard_Caption");
			IconName = "ToolContactCardAdd";
			OpensDialog = true;
		}

		public override void Execute()
		{
			// Blocks the wizard during banking; uses the File medium type, where the key-file
			// import uses X002.
			if( Banking.InProgress(OwnerFormHost) )
				return;

			((IMainWindow)OwnerFormHost).CommandNewWizard(new NewEbicsImportWizard(ModelSession.Singleton.Model, Galvira.EBICS.EbicsSecurityMediumType.File));
		}
	}
}
