/*
 * Command that resets categories to the standard catalog loaded for the session model, applied
 * through a Payments helper; it stays enabled because its refresh does nothing.
 */
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandCategoriesReset : Command
	{
		public const string COMMANDID = "CommandCategoriesReset";

		public CommandCategoriesReset( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			Name = Txt.Get( "CommandCategoriesReset_Caption" );

			SetEnabled( true );
		}

		public override void RefreshEnabledState( object aContext )
		{
		}

		public override void Execute(object aContext)
		{
			CategoryCatalog vCatalog = CategoryCatalog.LoadStandardCatalog( ModelSession.Singleton.Model );
			var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
			vPayments.ResetCategories( vCatalog );
		}
	}
}
