/*
 * For asset accounts, adds an info text and the name and currency inputs below whatever the
 * NewAcctAcctPanel base creates.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.ES;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Form panel for adding an asset account
	/// </summary>
	internal sealed class NewAcctAssetAcctPanel : NewAcctAcctPanel
	{
		#region Public Construction

		public NewAcctAssetAcctPanel(Model aModel) : base(aModel, AcctTypes.Asset)
		{
		}

		#endregion

		#region Overrides

		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			AddSmallText(Txt.Get("NewAcctAssetAcctPanel_InfoText"));

			AddAcctNameComponent();
			AddAcctCurrencyComponent();
		}
		#endregion
	}
}
