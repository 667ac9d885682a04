using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinClient;
using Galvira.Forms;
using Galvira.World;
using Galvira.Swat;

namespace Galvira.BankingForms
{
	[CLSCompliant(false)]
	internal sealed class NewAcctCryptoAcctPanel : NewAcctAcctPanel
	{
		
		#region Konstruktoren
		
		public NewAcctCryptoAcctPanel(Model aModel) : base(aModel, AcctTypes.CryptoWallet)
		{
		}
		#endregion
		
		#region Interne Methoden

		protected override void OnFormCreate()
		{
			// Base adds the account type header first, so it stays above the info text.
			base.OnFormCreate();
			base.AddSmallText(Txt.Get("NewAcctCryptoAcctPanel_InfoText"));
			this.AddAcctNameComponent();
			this.AddAcctCurrencyComponent();
		}

		#endregion
	}
}
