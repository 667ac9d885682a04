using System;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// Jobs of the banking forms (new-account wizard, payments) on a wallet the console made. (The panels
	/// derive from BankingPanelImpl, whose static WPF ResourceDictionary field Mono cannot load,
	/// so they cannot be shown here.)
	/// </summary>
	public class BankingFormsJobTests : IDisposable
	{
		private readonly string m_sFolder;
		private readonly FinModelTestConsole m_aConsole;

		public BankingFormsJobTests()
		{
			m_sFolder = FinModelTestConsole.NewFolder();
			m_aConsole = FinModelTestConsole.Open(m_sFolder);
		}

		public void Dispose()
		{
			m_aConsole.Close();
			m_aConsole.Dispose();
		}

		[Fact]
		public void NewAccountWizardOffersNoEbicsWithoutLicence()
		{
			// the test app has no licence: the EBICS check answers no, FinTS with PIN/TAN stays offered
			Assert.False(ModelLicense.Singleton.HasEBICS);
			Assert.False(ModelLicense.Singleton.HasEnterpriseLicense);

			var aWizard = new NewAcctWizard(m_aConsole.Model);

			// what the wizard offers is internal to BankingForms
			var nMethods = (BankingMethods)_Field(aWizard, "AllowedBankingMethods");
			var nAcctTypes = (AcctTypes)_Field(aWizard, "AllowedAcctTypes");
			Assert.Equal(BankingMethods.None, nMethods & BankingMethods.EBICS);
			Assert.NotEqual(BankingMethods.None, nMethods & BankingMethods.FinTSTan);
			Assert.NotEqual(AcctTypes.None, nAcctTypes & AcctTypes.Bank);
		}

		[Fact]
		public void TransferFromAScannedCodeThatIsNoPaymentIsReported()
		{
			// the wallet as the main window opens it: a model of the wallet file, prepared by the session
			var aModel = _OpenWallet();
			try
			{
				ModelSession.Create(aModel);
				var aHost = new BankingTestHost();
				var aPayments = new Payments(aHost);

				// the camera read a code that is no EPC payment code: no order form, the user is told what was read
				Assert.False(aPayments.NewSepaRemittFromQRCode("https://example.org/menu"));
				Assert.Empty(aHost.Orders);
				Assert.Single(aHost.Messages);
				Assert.EndsWith("https://example.org/menu", aHost.Messages[0]);
			}
			finally
			{
				aModel.KillEvents();
				aModel.WalletFile.Dispose();
			}
		}

		[Fact]
		public void RemittanceLinkWithoutAPaymentOpensNoOrder()
		{
			// a supa remittance link whose payment method the converter refuses: the payment cannot be built
			var aModel = _OpenWallet();
			try
			{
				ModelSession.Create(aModel);
				var aHost = new BankingTestHost();
				var aRequest = new SupaUrlRequest(new Uri("supa://remitt/Paymt?PmtMtd=CHQ&Amt=10.00"));
				Assert.Null(aRequest.GetPaymt(aModel));

				new Payments(aHost).ShowUrlRequest(aRequest);
				Assert.Empty(aHost.Orders);
			}
			finally
			{
				aModel.KillEvents();
				aModel.WalletFile.Dispose();
			}
		}

		[Fact]
		public void DeletingOnePayeeCallsBack()
		{
			// the wallet as the main window opens it, with one payee
			var aModel = _OpenWallet();
			try
			{
				ModelSession.Create(aModel);
				var aPayee = new Payee(aModel, PayeeTypes.Payee);
				aModel.Payees.Add(aPayee);
				var aPayments = new Payments(new BankingTestHost());

				// the panel that deletes one selected payee is told, as for several
				bool fDeleted = false;
				aPayments.DeletePayees(new[] { aPayee }, () => fDeleted = true);
				Assert.True(fDeleted);
			}
			finally
			{
				aModel.KillEvents();
				aModel.WalletFile.Dispose();
			}
		}

		[Fact]
		public void BatchMenuOfSelectedTransfersOffersATransferBatch()
		{
			var aModel = _OpenWallet();
			try
			{
				ModelSession.Create(aModel);
				var aAcct = new Acct(aModel, AcctTypes.Bank) { IBAN = "DE89370400440532013000", CountryCode = "DE", BankCode = "37040044", AcctNo = "532013000", CurrencyCode = "EUR", AcctHolderName = "Max Muster" };
				aModel.Accts.Add(aAcct);

				// two local SEPA transfers from that account, selected together
				var vSelected = new ModelObjectList();
				foreach (string sPurpose in new[] { "Miete", "Strom" })
				{
					var aGrab = new PaymtGrab(PaymtGrabSource.Text) { Name = "Vermieter GmbH", IBAN = "DE02120300000000202051", Amount = 100m, PaymtPurpose = new Galvira.Swift.SwiftTextLines(sPurpose) };
					var aPaymt = new AcctPaymt(aModel, aGrab, PaymtSchemeType.SepaCreditTransfer) { Acct = aAcct, CurrencyCode = "EUR" };
					aAcct.Paymts.Add(aPaymt);
					vSelected.Add(aPaymt);
				}

				// the menu offers to send them as a batch of transfers, not of direct debits
				PaymtMenu aMenu = PaymtMenu.CreateBatchPaymtsMenu(new Payments(new BankingTestHost()), null, vSelected);
				PaymtMenuItem aSendBatch = System.Linq.Enumerable.Single(aMenu.Items, i => i.ItemType == PaymtMenuItemType.SENDBATCH);
				Assert.Equal(OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaMultRemitt), aSendBatch.Name);
			}
			finally
			{
				aModel.KillEvents();
				aModel.WalletFile.Dispose();
			}
		}

		[Fact]
		public void AccountsTotalOfAQuickSearchIsThatOfTheListedAccounts()
		{
			var aModel = _OpenWallet();
			try
			{
				ModelSession.Create(aModel);
				string sCurrency = Galvira.World.WorldInfo.DefaultCurrencyCode;
				aModel.Accts.Add(new Acct(aModel, AcctTypes.Bank) { AcctName = "Giro", CurrencyCode = sCurrency, OnlineBalanceValue = 100m });
				aModel.Accts.Add(new Acct(aModel, AcctTypes.Bank) { AcctName = "Tagesgeld", CurrencyCode = sCurrency, OnlineBalanceValue = 50m });

				// the accounts view searched for one account: the total is that account's balance
				using (var aView = new Galvira.BankingViews.AcctsView(aModel))
				{
					aView.QuickSearch("Giro", true);
					Assert.Single(aView.GetObjects());
					Assert.Equal(100m, aView.StatusValue);
				}
			}
			finally
			{
				aModel.KillEvents();
				aModel.WalletFile.Dispose();
			}
		}

		[Fact]
		public void NewAssetAndPortfolioItemAreOffOnAnotherView()
		{
			// the shared new-item commands are refreshed while some other view is the context
			var aHost = new BankingTestHost();
			foreach (string sName in new[] { "Galvira.BankingForms.CommandNewAsset", "Galvira.BankingForms.CommandNewPortfItem" })
			{
				var aCommand = (Galvira.Forms.Command)Activator.CreateInstance(typeof(Payments).Assembly.GetType(sName), aHost);
				aCommand.RefreshEnabledState(new object());
				Assert.False(aCommand.IsEnabled);
			}
		}

		[Fact]
		public void AccountListWithoutTheSelectedAccountClearsIt()
		{
			// an account is picked before the list is set; the list then given lacks it
			var aAcct = new Acct(m_aConsole.Model, AcctTypes.Bank);
			var aOther = new Acct(m_aConsole.Model, AcctTypes.Bank);
			var aSelector = new TestAcctSelectorComponent(new EmptyPanel());
			aSelector.SelectedAcct = aAcct;
			aSelector.Accts = new[] { aOther };
			Assert.Null(aSelector.SelectedAcct);
		}

		[Fact]
		public void SepaOnlyIbanLeftEmptyIsNoError()
		{
			// the payee IBAN of a SEPA payment is SEPA-only; where the schema makes it optional, it may stay empty
			var aIban = new TestIbanComponent(new EmptyPanel());
			aIban.OnlySEPA = true;
			Assert.True(aIban.Validate());

			aIban.Text = "DE89370400440532013000";
			Assert.True(aIban.Validate());
		}

		[Fact]
		public void DefaultBanksOfACountryWithoutItsOwnListAreOnlyTheOemBanks()
		{
			// a bank list with Polish banks, one of them under a code that is also in the German default list
			string sFile = System.IO.Path.Combine(m_sFolder, Galvira.FinBanks.BankInfoService.FILENAME);
			using (var aSubFile = new SubFile())
			{
				Assert.Equal(SubFileResult.Success, aSubFile.Create(sFile, 0, Galvira.FinBanks.BankInfoService.FILENAME, Guid.NewGuid(), SubFileSecurityFlags.None, SubFileCipher.AES256));
				using (var aWriter = new System.IO.StreamWriter(aSubFile.RootDir.OpenWrite("PL", true)))
					aWriter.Write("BankCode;BIC;BankName\r\n10010010;PLBKPLPW;Bank Polski\r\n");
			}

			// the OEM's default country is Poland, which has no default list of its own: no bank is offered
			var aDefaultCountry = typeof(Galvira.World.WorldInfo).GetField("g_aDefaultCountry", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
			object aOldCountry = aDefaultCountry.GetValue(null);
			aDefaultCountry.SetValue(null, Galvira.World.WorldInfo.FindCountry("PL"));
			try
			{
				var aSearch = new BankSearch(new Galvira.FinBanks.BankInfoService(sFile), BankSearchMode.EBICS, null);
				aSearch.Search(string.Empty, true);
				Assert.Equal(0, aSearch.Count);
			}
			finally
			{
				aDefaultCountry.SetValue(null, aOldCountry);
			}
		}

		private sealed class EmptyPanel : Galvira.Forms.FormPanelImpl
		{
			protected override void OnFormCreate() { }
		}

		private sealed class TestIbanComponent : IbanComponent
		{
			public TestIbanComponent(Galvira.Forms.FormPanelImpl aPanel) : base(aPanel) { }
			protected override void SetInput(string sInputText) { }
		}

		private sealed class TestAcctSelectorComponent : AcctSelectorComponent
		{
			public TestAcctSelectorComponent(Galvira.Forms.FormPanelImpl aPanel) : base(aPanel) { }
			protected override void OnRefresh() { }
		}

		// closes the console's wallet and opens the wallet file again as a model, as the main window does
		private Model _OpenWallet()
		{
			m_aConsole.Close();
			var aSubFile = new SubFile();
			Assert.Equal(SubFileResult.Success, aSubFile.Select(System.IO.Path.Combine(m_sFolder, "Test.wallet"), false));
			Assert.Equal(SubFileResult.Success, aSubFile.Open(FinModelTestConsole.PASSWORD));
			return new Model(aSubFile, null, ModelFlags.None, false);
		}

		private static object _Field(object aObject, string sName)
		{
			return aObject.GetType().GetField(sName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(aObject);
		}
	}
}
