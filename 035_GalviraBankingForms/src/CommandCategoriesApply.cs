/*
 * Command that applies categories to payments: refresh enables it only while the session model has
 * at least one category, and Execute hands the work to a Payments helper created for the owning
 * form host.
 */
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class CommandCategoriesApply : Command
	{
		public const string COMMANDID = "CommandCategoriesApply";

		public CommandCategoriesApply( IBankingFormHost aFormHost )
			: base( COMMANDID, aFormHost )
		{
			Name = Txt.Get( "CommandCategoriesApply_Caption" );

			SetEnabled( true );
		}

		public override void RefreshEnabledState( object aContext )
		{
			Categories vCategories = ModelSession.Singleton.Model.Categories;
			SetEnabled( vCategories != null && vCategories.Count > 0 );
		}

		public override void Execute(object aContext)
		{
			var vPayments = new Payments( (IBankingFormHost)OwnerFormHost );
			vPayments.ApplyCategories();
		}
	}
}
