///////////////////////////////////////////////////////////
//
// BankingForms/Dlg/Payments.cs
//
// Summary: Payments class
//
///////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.AppBase;
using Galvira.World;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
	/// <summary>The Payments class encapsulates code useful in managing payment-
	/// related tasks from UI elements of the form layer.</summary>
	public sealed class Payments
	{
		private IBankingFormHost m_aFormHost;
		private Model m_aModel;
		private Accts m_vAccts;

		#region Construction

		/// <summary>
		/// The form amount format is set once per process from the model's current number format.
		/// </summary>
		static Payments()
		{
			FormAmount.NumberFormat = ModelAmount.CurrentNumberFormatInfo;
		}

		public Payments(IBankingFormHost aFormHost)
		{
			m_aFormHost = aFormHost;
			// The model and accounts come from the session at construction time and are not
			// refreshed afterwards.
			m_aModel = ModelSession.Singleton.Model;
			m_vAccts = m_aModel.Accts;
		}

		#endregion

		#region Properties

		public IBankingFormHost FormHost
		{
			get { return m_aFormHost; }
		}

		public Model Model
		{
			get { return m_aModel; }
		}

		#endregion

		#region 'Show' methods

		/// <summary>Shows a notice-of-payment (AcctStmtEntry) object that has
		/// been downloaded in a statement.</summary>
		public void ShowStmtEntry(AcctStmtEntry aStmtEntry, FormMode nInitialMode,
			AcctStmtEntry[] vStmtEntries)
		{
			// Without a list to page through, or for a split master, the entry goes through
			// _ShowPaymt, which sends split masters to the split panel. Otherwise the panel is
			// shown with navigation over the list.
			if (vStmtEntries == null || (aStmtEntry.Split == AcctStmtEntrySplit.Master))
			{
				_ShowPaymt(aStmtEntry, nInitialMode, OrderFormMode.Null);
			}
			else
			{
				StmtEntryPanel aPanel = new StmtEntryPanel(aStmtEntry, this);

				// If the entry is not in the list, IndexOf returns -1 and that index is passed to
				// the host unchanged.
				int nIndex = Array.IndexOf(vStmtEntries, aStmtEntry);
				m_aFormHost.ShowForm(aPanel, vStmtEntries, nIndex, nInitialMode);
			}
		}

		/// <summary>Shows an Acct object.</summary>
		public void ShowAcctDetails(Acct aAcct, FormMode nMode = FormMode.Default)
		{
			var aPanel = new AcctDetailsPanel(aAcct.Model, aAcct.AcctType);
			m_aFormHost.ShowForm(aPanel, aAcct, nMode);
		}

		/// <summary>Shows an SupaUrlRequest object.</summary>
		public void ShowUrlRequest(SupaUrlRequest aSupaUrlRequest)
		{
			switch (aSupaUrlRequest.Action)
			{
				case Galvira.Supa.SupaRecordUriAction.Remitt:
					_ShowSupaRequestRemitt(aSupaUrlRequest);
					break;
				case Galvira.Supa.SupaRecordUriAction.Import:
					_ShowSupaRequestImport(aSupaUrlRequest);
					break;
			}
		}

		/// <summary>Shows the balance of an account.</summary>
		public void ShowAcctBalance(Acct aAcct, FormMode nMode = FormMode.Default)
		{
			var aPanel = new AcctBalancePanel(aAcct.Model, aAcct.AcctType);
			m_aFormHost.ShowForm(aPanel, aAcct, nMode);
		}

		/// <summary>Shows an Acct object for view only.</summary>
		public void ShowAcctInfo(Acct aAcct)
		{
			var aPanel = new AcctInfoPanel(aAcct.Model, this);
			m_aFormHost.ShowForm(aPanel, aAcct, FormMode.View);
		}

		/// <summary>Shows the payee panel with a new payee that is created from the
		/// specified grabbed payment data.</summary>
		public void NewGrabbedPayee(PaymtGrab aPaymtGrab)
		{
			Payee aPayee = new Payee(m_aModel, aPaymtGrab, PayeeTypes.Payee);
			PayeePanel.ShowForm(m_aFormHost, aPayee, FormMode.Default, null);
		}

		#endregion

		#region 'Show' methods - real things

		/// <summary>
		/// Shows a payee in the payee form.
		/// </summary>
		public void ShowPayee(Payee aPayee, FormMode nMode = FormMode.Edit)
		{
			PayeePanel.ShowForm(m_aFormHost, aPayee, nMode);
		}

		/// <summary>
		/// Shows a payee in the shiny payee form (avatar, IBAN, e-mail, category).
		/// </summary>
		public void ShowShinyPayee(Payee aPayee, FormMode nMode = FormMode.Edit)
		{
			ShinyPayeePanel aPanel = new ShinyPayeePanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aPayee, nMode);
		}

		/// <summary>Shows a Category object.</summary>
		public void ShowCategory(Category aCategory, FormMode nMode = FormMode.Default)
		{
			// Pseudo categories are always read-only. A category without a parent is not yet in
			// the model, so it is opened for creation.
			if (aCategory.PseudoCategory != PseudoCategories.None)
				nMode = FormMode.Display;	// force readonly
			else if (aCategory.Parent == null)
				nMode = FormMode.Create;	// force new

			CategoryPanel aPanel = new CategoryPanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aCategory, nMode);
		}

		/// <summary>Shows an AcctGroup object.</summary>
		public void ShowGroup(AcctGroup aGroup, FormMode nMode = FormMode.Default)
		{
			if (aGroup.Parent == null)
				nMode = FormMode.Create;	// force new

			AcctGroupPanel aPanel = new AcctGroupPanel(m_aModel, null);
			m_aFormHost.ShowForm(aPanel, aGroup, nMode);
		}

		/// <summary>Shows an AcctAsset object.</summary>
		public void ShowAsset(AcctAsset aAsset, FormMode nMode = FormMode.Default)
		{
			// Assets without a parent are opened for creation; assets of online accounts are
			// read-only because the bank supplies them.
			if (aAsset.Parent == null)
				nMode = FormMode.Create;	// force new
			else if (aAsset.Acct.IsOnlineAccount)
				nMode = FormMode.Display;	// readonly for online

			AssetPanel aPanel = new AssetPanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aAsset, nMode);
		}

		/// <summary>Shows an AcctPortfItem object.</summary>
		public void ShowPortfItem(AcctPortfItem aPortfItem, FormMode nMode =
			FormMode.Default)
		{
			if (aPortfItem.Parent == null)
				nMode = FormMode.Create;	// force new

			// A new item, or one without an account, gets the new-item state; otherwise the
			// account's online status selects the online or offline panel state.
			var nState = (nMode == FormMode.Create || aPortfItem.Acct == null ?
				PortItemPanelState.NewItem : aPortfItem.Acct.IsOnlineAccount ?
				PortItemPanelState.Online : PortItemPanelState.Offline);

			PortfItemPanel aPanel = new PortfItemPanel(m_aModel, nState);	// [v4.4]
			m_aFormHost.ShowForm(aPanel, aPortfItem, nMode);
		}

		/// <summary>Shows an AcctFile object.</summary>
		public void ShowFile(AcctFile aFile, FormMode nMode = FormMode.Default)
		{
			if (aFile.Parent == null)
				nMode = FormMode.Create;	// force new

			// Hidden accounts are passed as the excluded flag to the account list offered by the
			// file panel.
			var vMatchingAccts = m_aModel.Accts.GetAccts(AcctTypes.All, true, true,
				AcctFlags.Hide);

			// Opening a file marks it as read before its panel is shown.
			aFile.ReadStatus = true;
			AcctFilePanel aPanel = new AcctFilePanel(m_aModel, vMatchingAccts);
			m_aFormHost.ShowForm(aPanel, aFile, nMode);
		}

		/// <summary>Shows an AcctFile object for a file request.</summary>
		public void ShowFileRequest(AcctFile aFile)
		{
			var nMode = (aFile.Parent == null ? FormMode.Create : FormMode.Edit);
			var vMatches = m_aModel.Accts.GetFileRequestAccts();
			aFile.ReadStatus = true;
			AcctFilePanel aPanel = new AcctFilePanel(m_aModel, vMatches);
			m_aFormHost.ShowForm(aPanel, aFile, nMode);
		}

		/// <summary>Shows a Mandate object.</summary>
		public void ShowMandate(Mandate aMandate, FormMode nMode = FormMode.Default)
		{
			var aPanel = new MandatePanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aMandate, nMode);
		}

		/// <summary>Shows an Invoice object.</summary>
		public void ShowInvoice(Invoice aInvoice, FormMode nMode = FormMode.Default)
		{
			if (aInvoice.Parent == null)
				nMode = FormMode.Create;	// force new

			InvoicePanel aPanel = new InvoicePanel(m_aModel, aInvoice.InvoiceType);
			m_aFormHost.ShowForm(aPanel, aInvoice, nMode);
		}

		/// <summary>Confirms the deletion of the specified Invoice object and then
		/// deletes it.</summary>
		public void DeleteInvoice(Invoice aInvoice, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aInvoice.Name, Txt.Get("Payments_ConfirmDeleteInvoice"),
				() =>
			{
				m_aModel.Invoices.Remove(aInvoice);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms the deletion of the specified invoices and then deletes
		/// them.</summary>
		public void DeleteInvoices(Invoice[] vInvoices, Action fnDeleted = null)
		{
			int nCount = vInvoices.Length;
			if (nCount == 0)
				return;

			// A single invoice goes through the single-item confirmation, which shows its name.
			// fnDeleted is passed on in this case as well.
			if (nCount == 1)
			{
				DeleteInvoice(vInvoices[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteInvoices", nCount),
				() =>
			{
				m_aModel.Invoices.RemoveList(vInvoices);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Shows an ExchangeRate object.</summary>
		public void ShowExchangeRate(ExchangeRate aExchangeRate,
			FormMode nMode = FormMode.Default)
		{
			// Fixed exchange rates are shown read-only, matching the rule that they cannot be
			// deleted.
			if (aExchangeRate.Parent == null)
				nMode = FormMode.Create;	// force new
			else if (aExchangeRate.Fixed)
				nMode = FormMode.Display;	// readonly for fixed

			ExchangeRatePanel aPanel = new ExchangeRatePanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aExchangeRate, nMode);
		}

		/// <summary>Confirms the deletion of the specified exchange rates and then
		/// deletes them.</summary>
		public void DeleteExchangeRates(ModelObjectList vSelection, Action fnDeleted = null)
		{
			if (vSelection == null || vSelection.Count == 0)
				return;

			// fixed exchange rates cannot be deleted
			foreach (ExchangeRate aRate in vSelection)
			{
				if (aRate.Fixed)
					return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteExchangeRates"),
				() =>
			{
				m_aModel.ExchangeRates.RemoveList(vSelection);
				if (fnDeleted != null)
					fnDeleted();	// closes the panel
			});

		}

		/// <summary>Shows an OutboxOrder object and allows its resubmission.</summary>
		public void ShowOutboxOrder(OutboxOrder aOutboxOrder)
		{
			var aPanel = new OutboxOrderPanel(m_aModel, m_aFormHost);
			m_aFormHost.ShowForm(aPanel, aOutboxOrder, FormMode.Display);
		}

		/// <summary>Shows the export panel.</summary>
		public void ShowExport(Acct aCurrentAcct = null, FormMode nMode = FormMode.View)
		{
			ExportPanel aPanel = new ExportPanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aCurrentAcct, nMode);
		}

		/// <summary>Shows the import panel.</summary>
		public void ShowImport(Acct aCurrentAcct = null, FormMode nMode = FormMode.View)
		{
			ImportPanel aPanel = new ImportPanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aCurrentAcct, nMode);
		}

		/// <summary>Shows the export statements panel.</summary>
		public void ShowExportStmts(Acct aCurrentAcct = null)
		{
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.FirstAcct;

			BankingPanel aPanel = new ExportStmtsPanel(m_aModel);
			m_aFormHost.ShowForm(aPanel, aCurrentAcct, FormMode.Edit);
		}

		/// <summary>Shows a shiny remittance panel with an OrderShinyRemitt object
		/// that asks the user to pay for the license, if the online license
		/// information indicates that payment is required.</summary>
		public void ShowLicensePayment()
		{
			var aLicense = App.Singleton.License;
			var aInfo = aLicense?.GetOnlineLicenseInformation();

			// A payment panel opens only when the online license information asks for payment; the
			// order is read-only, prioritised and sent as an instant payment.
			if ((aInfo != null) && aInfo.PaymentRequired)	// [v5]
			{
				var aOrder = new OrderShinyRemitt
				{
					PayeeName = aInfo.PaymentPayeeName,
					PayeeIBAN = SepaIBAN.TryCapture(aInfo.PaymentPayeeIban),
					Purpose = aInfo.PaymentRemittanceInfo + " " + aLicense.Policy.Title,
					Amount = aInfo.PaymentAmount,
					ReadOnly = true,
					PriorityOrder = true,
					InstPaymt = true
				};
				NewShinyRemitt(aOrder);
			}
		}

		#endregion

		#region 'New' methods for Paymt and subclasses

		/// <summary>Opens an online order panel with a paymt whose type is expected
		/// to be appropriate to the specified order type.  If the order type is not
		/// supported, no panel is opened.</summary>
		public void OpenOrder(Paymt aPaymt, OutboxOrderType nOrderType,
			OrderFormMode nInitialState)
		{
			// When the OEM settings remove orders, no panel opens at all.
			if (ModelOEM.NoOrders)
				return;

			BankingPanel aPanel = null;						// create panel
			switch (nOrderType)								// depending on order type
			{
				// single orders
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.SepaUrgntPaymt:
				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.IntRemittIso20022:
					aPanel = new PaymtPanel(m_aModel, false, nOrderType);
					break;

				// batch orders
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
					aPanel = new SepaMultRemittPanel(m_aModel, false, nOrderType, SepaMultRemittPanelFlags.Default);
					break;

				// dtazv batch orders
				case OutboxOrderType.MultIntRemitt:
					aPanel = new MultIntRemittPanel(m_aModel, false, nOrderType);
					break;

				// standing orders
				case OutboxOrderType.SepaSetupStandingOrder:
				case OutboxOrderType.SepaSetupStandingDirDeb:
				case OutboxOrderType.SepaSetupStandingDirDebB2B:
				case OutboxOrderType.SepaSetupStandingInstPaymt:
					aPanel = new StandingOrderPanel(m_aModel, false, nOrderType);
					break;

				// the others are not supported
				default:
					// Unsupported order types open nothing and show no message.
					return;
			}
			_ShowOrderForm(aPanel, (ISubmitOrder)aPaymt, nOrderType, nInitialState);
		}

		/// <summary>Creates an OrderReclass, chooses the default acct to send the
		/// order from, and shows the order panel.</summary>
		public void NewReclass(Acct aCurrentAcct)
		{
			var aSourceAcct = OrderReclass.ChooseDefaultReclassAcct(m_vAccts,
				aCurrentAcct);

			// Without a suitable source account, the user is told instead of an empty panel being
			// opened.
			if (aSourceAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoReclassAccts") + Txt.Get(
					"Payments_Clue"));
				return;
			}

			var aOrder = new OrderReclass();
			aOrder.SourceAcct = aSourceAcct;

			var aPanel = new ReclassPanel(m_aModel);
			_ShowOrderForm(aPanel, aOrder, OutboxOrderType.SepaReclassification,
				OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with a SEPA remitt payment scheme type and
		/// the specified account, chooses a default account to send the order to, and
		/// shows up the order panel.</summary>
		public void NewSepaRemitt(Acct aCurrentAcct)
		{
			var aPaymt = new AcctPaymt(m_aModel, PaymtSchemeType.SepaCreditTransfer);
			// New SEPA, instant and urgent paymts for an account default to euro.
			aPaymt.CurrencyCode = "EUR";
			aPaymt.Acct = aCurrentAcct;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with a SEPA remitt payment scheme type and
		/// the specified template, chooses a default account to send the order to,
		/// and shows up the order panel.</summary>
		public void NewSepaRemitt(IPaymtTemplate aTemplate)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtSchemeType.SepaCreditTransfer);
			// Template-based paymts clear the scheduled date, so the template's date is not
			// reused.
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with the SEPA instant payment scheme type
		/// and the specified account, chooses a default account to send the order
		/// to, and shows up the order panel.</summary>
		public void NewInstPaymt(Acct aCurrentAcct)
		{
			var aPaymt = new AcctPaymt(m_aModel, PaymtSchemeType.SepaInstantCreditTransfer);
			aPaymt.CurrencyCode = "EUR";
			aPaymt.Acct = aCurrentAcct;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with the SEPA instant payment scheme type
		/// and the specified template, chooses a default account to send the order
		/// to, and shows up the order panel.</summary>
		public void NewInstPaymt(IPaymtTemplate aTemplate)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtSchemeType.SepaInstantCreditTransfer);
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with an urgent remitt payment scheme type and the
		/// specified account, chooses a default account to send the order to, and
		/// shows up the order panel.</summary>
		public void NewUrgntPaymt(Acct aCurrentAcct)
		{
			var aPaymt = new AcctPaymt(m_aModel, PaymtSchemeType.GbicUrgentCreditTransfer);
			aPaymt.CurrencyCode = "EUR";
			aPaymt.Acct = aCurrentAcct;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with an urgent remitt payment scheme type and the
		/// specified template, chooses a default account to send the order to, and
		/// shows up the order panel.</summary>
		public void NewUrgntPaymt(IPaymtTemplate aTemplate)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtSchemeType.GbicUrgentCreditTransfer);
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new OrderShinyRemitt with the specified account,
		/// chooses a default account to send the order to, and shows up the order
		/// panel.</summary>
		public void NewShinyRemitt(Acct aCurrentAcct)
		{
			var aShinyRemitt = new OrderShinyRemitt();
			aShinyRemitt.OrderingCustAcct = aCurrentAcct;
			_NewShinyRemittOrder(aShinyRemitt);
		}

		/// <summary>Creates a new OrderShinyRemitt with the specified shiny remitt
		/// data, chooses a default account to send the order to, and shows up the
		/// order panel.</summary>
		public void NewShinyRemitt(IPaymtTemplate aTemplate)
		{
			var aShinyRemitt = new OrderShinyRemitt(aTemplate);
			_NewShinyRemittOrder(aShinyRemitt);
		}

		/// <summary>Chooses a default account to send the order to and shows up the
		/// order panel.</summary>
		public void NewShinyRemitt(OrderShinyRemitt aShinyRemitt)
		{
			_NewShinyRemittOrder(aShinyRemitt);
		}

		/// <summary>Creates a new SEPA remitt with the specified grabbed remitt
		/// data, chooses a default account to send the order to, and shows up the
		/// order panel.</summary>
		public void NewGrabbedRemitt(PaymtGrab aGrab)
		{
			NewSepaRemitt(aGrab);
		}

		/// <summary>Creates a new Direct Debit Core order for the specified
		/// account.</summary>
		public void NewSepaDirDebCore(Acct aCurrentAcct)
		{
			AcctPaymt aPaymt = new AcctPaymt(aCurrentAcct,
				PaymtSchemeType.SepaDirectDebitCore);
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new Direct Debit Core order with the specified
		/// template.</summary>
		public void NewSepaDirDebCore(IPaymtTemplate aTemplate)
		{
			AcctPaymt aPaymt = new AcctPaymt(m_aModel, aTemplate,
				PaymtSchemeType.SepaDirectDebitCore);
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new Direct Debit B2B order for the specified
		/// account.</summary>
		public void NewSepaDirDebB2B(Acct aCurrentAcct)
		{
			AcctPaymt aPaymt = new AcctPaymt(aCurrentAcct, PaymtSchemeType.SepaDirectDebitB2B);
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new Direct Debit B2B order with the specified
		/// template.</summary>
		public void NewSepaDirDebB2B(IPaymtTemplate aTemplate)
		{
			AcctPaymt aPaymt = new AcctPaymt(m_aModel, aTemplate,
				PaymtSchemeType.SepaDirectDebitB2B);
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		#region CancelPostdatedOrder
		/// <summary>
		/// Issues a cancellation order (depending on the paymt scheme of the
		/// Paymt), presenting the cancellation order panel.  Removes the local
		/// paymt if no cancellation order is possible or supported.
		/// </summary>
		/// <param name="aPaymt"></param>
		public void CancelPostdatedOrder(AcctPaymt aPaymt)
		{
			// A zero order type means the scheme has no cancel order, so only the local copy is
			// removed and nothing is sent to the bank.
			OutboxOrderType nOrderType = aPaymt.SchemeType.DeriveCancelOrderType();
			if (nOrderType == 0)						// no cancel order possible
			{
				aPaymt.Remove();						// remove local
				return;
			}

			// If the account does not support the cancel order, an info is shown and the local
			// paymt is removed anyway.
			if (!_SupportsOrder(aPaymt.Acct, nOrderType))	// task type support check
			{
				aPaymt.Remove();						// remove local
				return;
			}

			// The order ID identifies the postdated order at the bank, so a paymt that was never
			// sent cannot be cancelled online.
			if (aPaymt.OrderID == null)					// cannot cancel if not sent
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoPaymtOrderID"));
				return;
			}
			PaymtPanel aPanel = new PaymtPanel(m_aModel, true, nOrderType);
			_ShowOrderForm(aPanel, aPaymt, nOrderType, OrderFormMode.CancelOrder);
		}
		#endregion

		#endregion

		#region 'New' methods for AcctSto and subclasses

		/// <summary>Creates a new AcctPaymt with an international remitt payment
		/// scheme type and the specified account, chooses a default account to send
		/// the order to, and shows up the order panel.</summary>
		public void NewIntRemitt(Acct aCurrentAcct)
		{
			var aPaymt = new AcctPaymt(m_aModel, PaymtSchemeType.DtazvCreditTransfer);
			// International remittances start with no country or currency, so the user must choose
			// both.
			aPaymt.PayeePayerCountryCode = null;
			aPaymt.CurrencyCode = null;
			aPaymt.Acct = aCurrentAcct;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with an international remitt payment
		/// scheme type and the specified template, chooses a default account to send
		/// the order to, and shows up the order panel.</summary>
		public void NewIntRemitt(IPaymtTemplate aTemplate)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtSchemeType.DtazvCreditTransfer);
			aPaymt.ScheduledDate= SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with international remitt payment scheme
		/// type ISO 20022 and the specified account, chooses a default account to
		/// send the order to, and shows up the order panel.
		/// </summary>
		public void NewIntRemittIso20022(Acct aCurrentAcct)
		{
			var aPaymt = new AcctPaymt(m_aModel, PaymtSchemeType.GbicForeignCreditTransfer);
			aPaymt.PayeePayerCountryCode = null;
			aPaymt.CurrencyCode = null;
			aPaymt.Acct = aCurrentAcct;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Creates a new AcctPaymt with international remitt payment scheme
		/// type ISO 20022 and the specified template, chooses a default account to
		/// send the order to, and shows up the order panel.
		/// </summary>
		public void NewIntRemittIso20022(IPaymtTemplate aTemplate)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate,
				PaymtSchemeType.GbicForeignCreditTransfer);
			aPaymt.ScheduledDate = SwiftDate.NullDate;
			NewPaymtOrder(aPaymt, OrderFormMode.NewOrder);
		}

		/// <summary>Chooses a default account supporting the customer message
		/// order type.  Opens the message entry form.</summary>
		public void NewCustMsg(Acct aCurrentAcct)
		{
			Acct aOrderingAcct = _ChooseDefaultOrderAcct(aCurrentAcct,
				OutboxOrderType.CustMsg);

			if (aOrderingAcct == null)
				return;

			var vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.CustMsg);
			OrderCustMsg aOrder = new OrderCustMsg();
			aOrder.OrderingCustAcct = aOrderingAcct;

			var aPanel = new OrderCustMsgPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aPanel, aOrder, OutboxOrderType.CustMsg,
				OrderFormMode.NewOrder);
		}

		/// <summary>Chooses a default account supporting the prepaid load order
		/// type and opens the prepaid load order form.</summary>
		public void NewPrepaidLoad(Acct aCurrentAcct)
		{
			Acct aOrderingAcct = _ChooseDefaultOrderAcct(aCurrentAcct,
				OutboxOrderType.PrepaidLoad);

			if (aOrderingAcct == null)
				return;

			var vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.PrepaidLoad);
			OrderPrepaidLoad aOrder = new OrderPrepaidLoad(m_aModel);
			aOrder.OrderingCustAcct = aOrderingAcct;

			var aPanel = new OrderPrepaidLoadPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aPanel, aOrder, OutboxOrderType.PrepaidLoad,
				OrderFormMode.NewOrder);
		}

		/// <summary>Shows the batch order panel for the specified master paymt and
		/// batch order type, if the account of the master paymt opens such
		/// orders.</summary>
		public void NewSepaMultRemitt(AcctPaymt aMasterPaymt, OutboxOrderType nMultOrderType)
		{
			// The batch panel opens only if the master paymt's account opens the batch order type;
			// otherwise an info is shown.
			if (!_OpensOrder(aMasterPaymt.Acct, nMultOrderType))
				return;

			SepaMultRemittPanel aPanel = new SepaMultRemittPanel(m_aModel, true,
				nMultOrderType, SepaMultRemittPanelFlags.Default);
			_ShowOrderForm(aPanel, aMasterPaymt, nMultOrderType, OrderFormMode.NewOrder);
		}

		/// <summary>Prepares a new multi-payer direct debit order.</summary>
		public void NewSepaMultDirDeb(IList<Payer> vPayers, Acct aCurrentAcct)
		{
			// A Null result means the payers cannot form one order; the check has already told the
			// user.
			OutboxOrderType nOrderType = OrderMultPayerDirDeb.CanCreateOrderMultDirDeb(vPayers);
			if (nOrderType == OutboxOrderType.None)
				return;											// already complained

			Acct aOrderingAcct = _ChooseDefaultOrderAcct(aCurrentAcct, nOrderType);

			if (aOrderingAcct == null)
				return;

			var vOrderAccts = m_vAccts.GetOrderAccts(nOrderType);
			OrderMultPayerDirDeb aOrder = new OrderMultPayerDirDeb(vPayers, nOrderType);
			aOrder.OrderingCustAcct = aOrderingAcct;

			var aPanel = new OrderMultPayerDirDebPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aPanel, aOrder, nOrderType, OrderFormMode.NewOrder);
		}

		/// <summary>Shows the international batch order panel for the specified
		/// master paymt.</summary>
		public void NewMultIntRemitt(AcctPaymt aMasterPaymt)
		{
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.MultIntRemitt))
				return;

			MultIntRemittPanel aPanel = new MultIntRemittPanel(m_aModel, true,
				OutboxOrderType.MultIntRemitt);
			_ShowOrderForm(aPanel, aMasterPaymt, OutboxOrderType.MultIntRemitt, OrderFormMode.NewOrder);
		}
		#endregion

		#region Executable checks online payment order is supported against acct

		public void SignPayCheck(AcctPayCheck aPayCheck, OutboxOrderType nOrderType)
		{
			if (!_SupportsOrder(aPayCheck.Acct, nOrderType))
				return;
			AcctPayCheckPanel aPanel = new AcctPayCheckPanel(m_aModel, this, nOrderType);
			// Signing a pay check uses the cancel order mode of the panel.
			_ShowOrderForm(aPanel, aPayCheck, nOrderType, OrderFormMode.CancelOrder);
		}

		public void ShowPayCheck(AcctPayCheck aPayCheck)
		{
			// Display mode needs no order type, so zero is passed.
			AcctPayCheckPanel aPanel = new AcctPayCheckPanel(m_aModel, this, 0);
			m_aFormHost.ShowForm(aPanel, aPayCheck, FormMode.Display);
		}
		#endregion

		#region Payment Icon Help

		public void ShowPaymtIconHelp(ViewID nViewID, String[] vsPaymtIcons)
		{
			var aPanel = new PaymtIconHelpPanel(m_aModel, nViewID, vsPaymtIcons);
			m_aFormHost.ShowForm(aPanel, null, FormMode.Display);
		}
		#endregion

		#region Methods that choose the default acct to send an online order to and may display an info

		/// <summary>Checks whether at least one visible bank account opens remitt
		/// orders.</summary>
		public bool SupportsRemitt()	// [v5.1]
		{
			return SupportsOrder(OutboxOrderType.SepaSingRemitt);
		}

		public bool SupportsOrder(OutboxOrderType nOrderType)
		{
			if (nOrderType == OutboxOrderType.None)
				return false;

			if (ModelOEM.NoOrders)
				return false;

			if (!ModelOEM.SupportsOrder(nOrderType))
				return false;

			Acct[] vAccts = m_vAccts.GetAccts(AcctTypes.Bank, true, true,
				AcctFlags.Hide);
			foreach (Acct aAcct in vAccts)
			{
				if (aAcct.OpensOrder(nOrderType))
					return true;
			}
			return false;
		}
		#endregion

		#region Methods that save or e-mail the trace log

		public void HelpSaveTrace(OnlineTrace aTrace)
		{
			var aAttachment = SupportEmail.CreateTraceAttachment(aTrace);
			// Emergency transfer files are saved without the encryption confirmation.
			if (aTrace.Type == OnlineTraceType.AppLog)	// [v4.31]
			{	// no confirmation about unencrypted attachments
				_SaveTrace(aAttachment);
				return;
			}

			// The confirmation wording depends on whether the attachment is encrypted.
			string sMessage = aAttachment.IsEncrypted ?
				Txt.Get("Payments_SaveTraceConfirmEncryptedSave") :
					Txt.Get("Payments_SaveTraceConfirmPlainTextSave");
			m_aFormHost.ShowConfirm(null, sMessage, () => _SaveTrace(aAttachment));
		}

		private void _SaveTrace(AppEmailAttachment aAttachmentParam)
		{
			Action<System.IO.Stream, object, string> fnWriteToFile =
			(aStream, aObject, sFilePath) =>
			{
				// A write failure is reported by an alert inside the write callback and is not
				// rethrown.
				try
				{
					byte[] aBuf = ((AppEmailAttachment) aObject).FileContent;
					aStream.Write(aBuf, 0, aBuf.Length);
				}
				catch
				{
					m_aFormHost.ShowAlert(null, Txt.Get("Payments_SaveTraceFailed"));
				}
			};

			// The save dialog needs an extension without a leading dot; "staf" is used when the
			// file name has none. For example, "trace.zip" gives "zip".
			var sExt = System.IO.Path.GetExtension(aAttachmentParam.FileName);
			if (string.IsNullOrEmpty(sExt))
				sExt = "staf";
			else if (sExt.StartsWith("."))
				sExt = sExt.Substring(1);

			m_aFormHost.SaveFileAs(aAttachmentParam, Txt.Get("Payments_SaveTraceCaption"),
				Txt.Get("Payments_SaveTraceFileType"), aAttachmentParam.FileName, sExt, null,
				fnWriteToFile, null);
		}

		public void HelpSendTraceByEMail(OnlineTrace aTrace)
		{
			AppEmail aEmail = SupportEmail.CreateTraceEmail(aTrace);
			if (aEmail == null)
				return;

			// Emergency transfer files are mailed without the encryption confirmation.
			if (aTrace.Type == OnlineTraceType.AppLog)	// [v4.31]
			{	// no confirmation about unencrypted attachments
				SendEMail(aEmail);
				return;
			}

			var sMsg = aEmail.HasEncryptedAttachments ?
				Txt.Get("Payments_ConfirmEncryptedAttachment") : Txt.Get(
				"Payments_ConfirmPlainTextAttachment");

			m_aFormHost.ShowConfirm(null, sMsg, () => SendEMail(aEmail));
		}

		public void HelpSendSupportEMail(string sBodyText)
		{
			AppEmail aEmail = SupportEmail.CreateSupportEmail(sBodyText);
			if (aEmail != null)
				SendEMail(aEmail);
		}

		#endregion

		#region Methods that send e-mail

		public void SendEMail(AppEmail aEmail)
		{
			bool fLaunch;
			// A host that can send mail itself is preferred; otherwise the application launches
			// the mail client.
			var aMailHost = m_aFormHost as IFormSendMailHost;
			if (aMailHost != null)
				fLaunch = aMailHost.SendEMail(aEmail);
			else
				fLaunch = App.Singleton.LaunchEMail(aEmail);

			// If sending fails, the info shows the support address so the user can write manually.
			if (fLaunch == false)
			{
				var sMsg = Txt.Format("Payments_SendEMailFailed", App.Singleton.Manifest.AppSupportEMail);	// [v5]
				m_aFormHost.ShowInfo(App.Singleton.Manifest.AppFullName, sMsg);
			}
		}
		#endregion

		#region 'EditPaymt', 'NewPaymt', 'DeleteStmtEntry' and 'DeleteStmtEntries' methods

		/// <summary>Activates the form that shows the paymt.</summary>
		public void ShowPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return;
			_ShowPaymt(aPaymt, FormMode.Default, OrderFormMode.ShowOrder);
		}

		/// <summary>Activates the specific form for editing the paymt.  A failed
		/// outbox remitt is reset to a local instruction first.</summary>
		public void EditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return;

			var aAcctPaymt = aPaymt as AcctPaymt;						// [v5]
			if ((aAcctPaymt != null) && aAcctPaymt.IsFailedOutboxRemitt)	// [v5]
			{
				// The state and outbox ID are reset inside one update bracket, so listeners see a
				// single change. Clearing OutboxOID detaches the paymt from its failed outbox
				// order before it is edited again.
				aAcctPaymt.BeginUpdate();
				aAcctPaymt.State = AcctPaymtState.OutboxRemitt;
				aAcctPaymt.OutboxOID = 0;
				aAcctPaymt.EndUpdate();
			}

			_ShowPaymt(aPaymt, FormMode.Edit, OrderFormMode.EditOrder);
		}

		/// <summary>Activates the panel for entering a new paymt.</summary>
		public bool NewPaymt(Paymt aPaymt)
		{
			// Returns false whenever no panel was shown: a null paymt, no usable account, or an
			// unsupported type.
			if (aPaymt == null)
				return false;

			if (!_ChooseDefaultPaymtAcct(aPaymt, aPaymt.Type))
				return false;

			var aPanel = _CreatePaymtForm(aPaymt);
			if (aPanel == null)
				return false;

			m_aFormHost.ShowForm(aPanel, aPaymt, FormMode.Create);
			return true;
		}

		/// <summary>Decodes a text string obtained by scanning the specified QR code
		/// image and then activates the panel for entering a new SEPA remittance, if
		/// possible, to complete the grabbing task with the data that was scanned in.
		/// </summary>
		/// <param name="sQRCode">Text string obtained from QR code scan.</param>
		/// <returns>True if decoding was successful, else false.</returns>
		public bool NewSepaRemittFromQRCode(string sQRCode)
		{
			PaymtGrabResult aResult = PaymtGrabber.GrabQrCode(sQRCode);

			if (aResult.ResultCode == PaymtGrabResultCode.Success)
			{
				NewSepaRemitt(aResult.ResultPaymt);
				return true;
			}
			if (aResult.ResultCode == PaymtGrabResultCode.Failure)
			{
				m_aFormHost.ShowInfo(null, aResult.ErrorMessage);
				return false;
			}
			// Other results return false without any message.
			return false;	// not Success, not Failure
		}

		/// <summary>Decodes a text string obtained by scanning the specified QR code
		/// image and then activates the panel for entering a new shiny remittance,
		/// if possible, to complete the grabbing task with the data that was scanned
		/// in.</summary>
		/// <param name="sQRCode">Text string obtained from QR code scan.</param>
		/// <returns>True if decoding was successful, else false.</returns>
		public bool NewShinyRemittFromQRCode(string sQRCode)
		{
			PaymtGrabResult aResult = PaymtGrabber.GrabQrCode(sQRCode);

			if (aResult.ResultCode == PaymtGrabResultCode.Success)
			{
				NewShinyRemitt(aResult.ResultPaymt);
				return true;
			}
			if (aResult.ResultCode == PaymtGrabResultCode.Failure)
			{
				m_aFormHost.ShowInfo(null, aResult.ErrorMessage);
				return false;
			}
			return false;	// not Success, not Failure
		}

		/// <summary>Activates the panel for entering a new notice of payment.</summary>
		public bool NewStmtEntry(Acct aAcct, bool fDebit)
		{
			var aEntry = new AcctStmtEntry(aAcct);
			aEntry.Debit = fDebit;
			return NewPaymt(aEntry);
		}

		/// <summary>Activates the panel for entering a new notice of payment based on
		/// the specified template and for the specified account type.</summary>
		public bool NewStmtEntry(IPaymtTemplate aTemplate, AcctTypes nAcctType)
		{
			if (aTemplate == null)
				return false;

			// Only bank, credit card, cash, Paypal and manual account types accept hand-entered
			// notices of payment.
			if ((nAcctType & (AcctTypes.Bank | AcctTypes.CreditCard | AcctTypes.Cash |
				AcctTypes.PayPal | AcctTypes.Cash)) == AcctTypes.None)
				return false;

			var aAcct = _ChooseDefaultStmtEntryAcct(null, nAcctType);
			if (aAcct == null)
				return false;

			var aPaymt = new AcctStmtEntry(m_aModel, aTemplate, nAcctType);
			aPaymt.Acct = aAcct;
			var aPanel = new StmtEntryPanel(aPaymt, this);

			// A constructor never returns null, so this check cannot fail.
			if (aPanel == null)
				return false;

			m_aFormHost.ShowForm(aPanel, aPaymt, FormMode.Create);
			return true;
		}

		/// <summary>Activates the panel for entering a new remittance (or direct
		/// debit) with the target account.</summary>
		public bool NewAcctPaymt(Acct aAcct, bool fDebit)
		{
			// The debit flag selects the originator scheme, and otherwise the terminal scheme.
			var aPaymt = new AcctPaymt(aAcct, fDebit ? PaymtSchemeType.SepaCreditTransfer :
				PaymtSchemeType.SepaCreditTransfer);
			return NewPaymt(aPaymt);
		}

		/// <summary>Activates the panel for entering a new remittance (or direct
		/// debit) with the target account and the specified template.</summary>
		public bool NewAcctPaymt(IPaymtTemplate aTemplate, bool fDebit)
		{
			var aPaymt = new AcctPaymt(m_aModel, aTemplate, fDebit ?
				PaymtSchemeType.SepaCreditTransfer : PaymtSchemeType.SepaCreditTransfer);
			return NewPaymt(aPaymt);
		}

		/// <summary>Activates the panel for setting up a new standing order
		/// with the target account.</summary>
		public bool NewAcctSto(Acct aAcct, bool fDebit)
		{
			var aSto = new AcctSto(aAcct, fDebit ? PaymtSchemeType.SepaCreditTransfer :
				PaymtSchemeType.SepaCreditTransfer);
			return NewPaymt(aSto);
		}

		/// <summary>Activates the panel for setting up a new standing order for the
		/// specified payment scheme based on the specified template.</summary>
		public bool NewAcctSto(IPaymtTemplate aTemplate, PaymtSchemeType nSchemeType)
		{
			var aSto = new AcctSto(m_aModel, aTemplate, nSchemeType);
			return NewPaymt(aSto);
		}

		/// <summary>Checks whether the specified Paymt can be edited.</summary>
		public static bool CanEditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return false;

			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
					// Remitt and SepaDirDeb types are assumed to be AcctPaymt instances; any other
					// instance leaves this null and the next line throws.
					AcctPaymt aAcctPaymt = aPaymt as AcctPaymt;
					// A batch slave can be edited only while it is local; the failed-outbox
					// exception applies only to paymts that are not batch slaves.
					if (aAcctPaymt.IsBatchSlave)
						return aAcctPaymt.IsLocal;

					return aAcctPaymt.IsLocal || aAcctPaymt.IsFailedOutboxRemitt;	// [v5.1]

				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
					return ((AcctSto) aPaymt).IsEditable;

				case PaymtType.StatementEntry:
					return true;

				default:
					return false;
			}
		}

		/// <summary>Handles edits on split entries.</summary>
		public void EditSplit(AcctStmtEntry aSplitEntry)
		{
			if (aSplitEntry == null)
				return;

			AcctStmtEntrySplitSlaves aSlaveCollection =
				new AcctStmtEntrySplitSlaves(aSplitEntry);

			var aPanel = new SplitPanel(m_aModel, this,
				aSlaveCollection.MasterEntry.Split == AcctStmtEntrySplit.None);
			m_aFormHost.ShowForm(aPanel, aSlaveCollection, FormMode.Edit);
		}
		#endregion

		#region 'SendBatch' and 'MakeBatches' methods

		/// <summary>Builds a batch of the specified paymts and shows the
		/// appropriate order panel with the resulting paymt.</summary>
		public AcctPaymt SendBatch(ModelObjectList vPaymts)
		{
			AcctPaymt aMasterPaymt = BatchOrders.ObtainBatchOrder(vPaymts, false);

			if (aMasterPaymt == null)
			{
				m_aFormHost.ShowAlert(null, Txt.Get("Payments_CannotCreateBatch"));
				return null;
			}

			// Order types other than the listed batch types get no panel, yet the master paymt is
			// still returned.
			OutboxOrderType nOrderType = aMasterPaymt.DeriveOrderType();
			switch (nOrderType)
			{
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
					NewSepaMultRemitt(aMasterPaymt, nOrderType);
					break;

				case OutboxOrderType.MultIntRemitt:
					NewMultIntRemitt(aMasterPaymt);
					break;
			}

			return aMasterPaymt;
		}

		/// <summary>Shows a panel displaying export of the specified batch.</summary>
		public void ExportBatch(AcctPaymt aMasterPaymt)
		{
			BankingPanel aPanel = null;
			// Schemes not listed get no export panel and nothing is shown.
			switch (aMasterPaymt.SchemeType)
			{
				case PaymtSchemeType.DtazvCreditTransfer:
					aPanel = new DtazvExportPanel(m_aModel);
					break;

				case PaymtSchemeType.SepaCreditTransfer:
				case PaymtSchemeType.SepaDirectDebitCore:
				case PaymtSchemeType.SepaDirectDebitB2B:
				case PaymtSchemeType.SepaInstantCreditTransfer:
				case PaymtSchemeType.GbicUrgentCreditTransfer:
				case PaymtSchemeType.GbicForeignCreditTransfer:
					aPanel = new SepaExportPanel(m_aModel, aMasterPaymt.SchemeType);
					break;
			}
			if (aPanel != null)
				m_aFormHost.ShowForm(aPanel, aMasterPaymt, FormMode.Edit);
		}

		/// <summary>Confirms and then makes batches from the specified
		/// paymts.</summary>
		public void MakeBatches(ICollection vPaymts, Action<ModelObjectList> fnOnCompletion)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_MakeBatchesConfirm"), () =>
			{
				var vBatches = BatchOrders.MakeBatches(vPaymts, false);	// [v5]

				// if nothing was merged, no batch has been made
				if (vBatches.Count == vPaymts.Count)
				{
					// The completion callback still runs, with null, after the alert is dismissed,
					// so callers must handle a null list.
					m_aFormHost.ShowAlert(null, Txt.Get("Payments_MakeBatchesInvalid"), () =>
						fnOnCompletion(null));
					return;
				}

				fnOnCompletion(vBatches);
			});
		}
		#endregion

		#region 'BreakBatch' methods

		public void BreakBatch(ModelObjectList vBatchPaymts,
			Action<ModelObjectList> fnAfter)
		{
			if (!BatchOrders.CanBreakBatch(vBatchPaymts))
				return;

			// Confirmation is needed only when some paymt has left the OutboxRemitt state; a batch
			// of plain local instructions is broken at once.
			bool fConfirm = false;
			foreach (var aPaymt in vBatchPaymts)
			{
				// The list is assumed to hold only AcctPaymt items, which CanBreakBatch has
				// accepted; any other type makes this cast throw.
				if (((AcctPaymt) aPaymt).State != AcctPaymtState.OutboxRemitt)
				{
					fConfirm = true;
					break;
				}
			}
			Action fnBreak = () =>
			{
				var vCancelMasters = BatchOrders.BreakBatch(vBatchPaymts);
				if (fnAfter != null)
					fnAfter(vCancelMasters);
			};

			if (fConfirm)
			{
				m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmBreakBatch"),
					fnBreak);
			}
			else
			{
				fnBreak();
			}
		}
		#endregion

		#region 'BulkSubmit' method

		/// <summary>Issues a confirmation inquiry that infos about how many accts
		/// and how much money is involved and then executes the BulkSubmitTask.
		/// </summary>
		/// <param name="vPaymts">Collection of AcctPaymt objects that can be
		/// submitted to the bank.</param>
		public void BulkSubmit(IEnumerable<AcctPaymt> vPaymts)
		{
			int nCountOrders = 0, nCountAccts = 0;
			decimal nTotalAmount = 0;
			string sCurrency = WorldInfo.DefaultCurrencyCode;

			Acct aCurrentAcct = null;
			foreach (var aPaymt in vPaymts)
			{
				nCountOrders++;
				// Amounts are summed as absolute values converted to the default currency, so
				// debits and credits both add to the total; for example, a -50.00 debit and a
				// 30.00 credit give 80.00.
				nTotalAmount += Math.Abs(aPaymt.DecValueInCurrency(sCurrency));
				// Accounts are counted by change of account between consecutive items, not by
				// distinct accounts. Input grouped by account gives the true count, but
				// interleaved input such as A, B, A counts 3.
				if (aPaymt.Acct != aCurrentAcct)
				{
					nCountAccts++;
					aCurrentAcct = aPaymt.Acct;
				}
			}

			string sMessage;

			// With a single order the account count is necessarily 1, so the single-order text is
			// checked first and the multi-account text is used only when there are two or more
			// orders.
			if (nCountOrders == 1)
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitSingle",
					nTotalAmount, sCurrency);
			else if (nCountAccts == 1)
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMulti",
					nCountOrders, nTotalAmount, sCurrency);
			else
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMultiAcct",
					nCountOrders, nCountAccts, nTotalAmount, sCurrency);

			m_aFormHost.ShowConfirm(Txt.Get("Payments_ConfirmBulkSubmitTitle"), sMessage,
				() => new BulkSubmitTask(m_aModel, m_aFormHost, vPaymts).Run());
		}
		#endregion

		#region 'BulkMakePaymt' method
		public void BulkMakePaymts(ICollection vStos)
		{
			if (!AcctStos.CanMakePaymts(vStos))
				return;

			string sMessage;
			if (vStos.Count == 1)
				sMessage = Txt.Get("Payments_ConfirmBulkMakePaymtsOne");
			else
				sMessage = Txt.Format("Payments_ConfirmBulkMakePaymtsMany", vStos.Count);

			m_aFormHost.ShowConfirm(Txt.Get("Payments_ConfirmBulkMakePaymtsTitle"),
				sMessage, () =>
			{
				AcctStos.MakePaymts(vStos);
			});

		}
		#endregion

		#region Methods that delete stmt entries

		/// <summary>Confirms the deletion of the specified notice of payment and then
		/// deletes it.</summary>
		public void DeleteStmtEntry(AcctStmtEntry aStmtEntry, Action fnDeleted = null)
		{
			// Single deletions go through the list path, so the partial-split check and split
			// messages apply as well.
			ModelObjectList vEntries = new ModelObjectList(1);
			vEntries.Add(aStmtEntry);
			DeleteStmtEntries(vEntries, fnDeleted);
		}

		/// <summary>Confirms the deletion of the specified stmt entries and then
		/// deletes them.</summary>
		public void DeleteStmtEntries(ModelObjectList vStmtEntries, Action fnDeleted = null)
		{
			int nCount = vStmtEntries.Count;

			AcctStmtEntrySplit nSplit;
			// Deleting only part of a split is refused. The returned flags tell the message
			// whether split slaves or batch slaves are removed as well.
			if (AcctStmt.ContainsPartialSplits(vStmtEntries, out nSplit))
			{
				m_aFormHost.ShowAlert(null, Txt.Get("Payments_ErrorDeletePartialSplit"));
				return;
			}

			string sMessage = (nCount == 1 ? Txt.Get("Payments_ConfirmDeleteStmtEntry") :
				Txt.Format("Payments_ConfirmDeleteStmtEntries", nCount));

			if ((nSplit & AcctStmtEntrySplit.Master) != 0)
				sMessage += " " + Txt.Get("Payments_ConfirmDeleteSplitSlaves");

			if ((nSplit & AcctStmtEntrySplit.BatchMaster) != 0)
				sMessage += "\r\n\r\n" + Txt.Get("Payments_ConfirmDeleteBatchSlaves");

			m_aFormHost.ShowConfirm(null, sMessage, () =>
			{
				// Entries are grouped per account statement, so each statement removes its own
				// entries in a single call. Entries whose statement belongs to no account are
				// skipped.
				foreach (Acct aAcct in m_aModel.Accts)
				{
					AcctStmt aStmt = aAcct.Stmt;
					if (aStmt != null)
					{
						ModelObjectList vList = new ModelObjectList();
						foreach (AcctStmtEntry aEntry in vStmtEntries)
						{
							if (aEntry.Stmt == aStmt)
								vList.Add(aEntry);
						}
						if (vList.Count > 0)
							aStmt.RemoveStmtEntries(vList);
					}
				}
				if (fnDeleted != null)
					fnDeleted(); // closes this panel, if any
			});
		}
		#endregion

		#region Methods that delete standing orders, assets and portfolio items

		public void DeleteStandingOrder(AcctSto aSto, Action fnDeleted = null)
		{
			string sMessage;
			// Only the life-cycle bits of the state select the message. States with an order at
			// the bank get the online wording, auto-update states get their own wording, and the
			// rest count as local.
			switch (aSto.State & AcctStoState.All)
			{
				case AcctStoState.OutboxSetupSto:
				case AcctStoState.OutboxModifySto:
				case AcctStoState.OutboxCancelSto:
				case AcctStoState.Bank:
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlineSto");
					break;

				case AcctStoState.AutoSto:
					sMessage = Txt.Get("Payments_ConfirmDeleteAutoSto");
					break;

				default:
					sMessage = Txt.Get("Payments_ConfirmDeleteLocalSto");
					break;
			}

			m_aFormHost.ShowConfirm(aSto.Caption, sMessage, () =>
			{
				aSto.Remove();
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		public void DeleteStandingOrders(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int nCount = vObjectList.Count;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DeleteStandingOrder((AcctSto) vObjectList[0], fnDeleted);
				return;
			}

			string sMessage = Txt.Format("Payments_ConfirmDeleteLocalStos", nCount);
			foreach (AcctSto aSto in vObjectList)
			{
				// One standing order that is neither local nor auto-updated switches the whole
				// confirmation to the online wording.
				if ((aSto.State & (AcctStoState.Local | AcctStoState.AutoSto)) == 0)
				{
					sMessage = Txt.Format("Payments_ConfirmDeleteOnlineStos", nCount);
					break;
				}
			}

			m_aFormHost.ShowConfirm(null, sMessage, () =>
			{
				Util.RemoveList(vObjectList);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		public void DeleteAsset(AcctAsset aAsset, Action fnDeleted = null)
		{
			// The single-asset path goes through DeleteAssets, so the online or offline wording is
			// chosen the same way.
			ModelObjectList vAssets = new ModelObjectList(aAsset);
			DeleteAssets(vAssets, fnDeleted);
		}

		public void DeleteAssets(ModelObjectList vAssets, Action fnDeleted = null)
		{
			int nCount = vAssets.Count;
			if (nCount == 0)
				return;

			bool fOnline = false;
			foreach (AcctAsset aAsset in vAssets)
			{
				if (aAsset.Acct.IsOnlineAccount)
				{
					fOnline = true;
					break;
				}
			}

			string sMessage;
			if (nCount == 1)
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeleteAssetOnline") :
					Txt.Get("Payments_ConfirmDeleteAssetOffline");
			else
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeleteAssetsOnline", nCount) :
					Txt.Format("Payments_ConfirmDeleteAssetsOffline", nCount);

			DeleteObjects(vAssets, sMessage, fnDeleted);	// closes this panel, if any
		}

		public void DeletePortfItem(AcctPortfItem aPortfItem, Action fnDeleted = null)
		{
			ModelObjectList vPortfItems = new ModelObjectList(1);
			vPortfItems.Add(aPortfItem);
			DeletePortfItems(vPortfItems, fnDeleted);
		}

		public void DeletePortfItems(ModelObjectList vPortfItems, Action fnDeleted = null)
		{
			int nCount = vPortfItems.Count;
			if (nCount == 0)
				return;

			bool fOnline = false;
			foreach (AcctPortfItem aPortfItem in vPortfItems)
			{
				if (aPortfItem.Acct.IsOnlineAccount)
				{
					fOnline = true;
					break;
				}
			}

			string sMessage;
			if (nCount == 1)
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeletePortfItemOnline") :
					Txt.Get("Payments_ConfirmDeletePortfItemOffline");
			else
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeletePortfItemsOnline", nCount) :
					Txt.Format("Payments_ConfirmDeletePortfItemsOffline", nCount);

			DeleteObjects(vPortfItems, sMessage, fnDeleted);	// closes this panel, if any
		}

		#endregion

		#region Methods that delete contacts, accts, acct groups and files

		/// <summary>Confirms the deletion of the specified contact and then
		/// deletes it.</summary>
		public void DeleteContact(OnlineContact aContact, Action fnDeleted = null)
		{
			string sMessage = aContact.SecurityMediaType ==
				OnlineContactSecurityMediaType.KeyData ?
				Txt.Get("Payments_ConfirmDeleteContactWithKeyFile") :
				Txt.Get("Payments_ConfirmDeleteContact");

			m_aFormHost.ShowConfirm(aContact.ContactName, sMessage, () =>
			{
				m_aModel.Contacts.Remove(aContact);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified contacts and then deletes
		/// them.</summary>
		public void DeleteContacts(IList<OnlineContact> vContacts, Action fnDeleted = null)
		{
			int nCount = vContacts.Count;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DeleteContact(vContacts[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteContacts",
				nCount), () =>
			{
				foreach (OnlineContact aContact in vContacts)
				{
					m_aModel.Contacts.Remove(aContact);
				}
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified acct and then deletes
		/// it.</summary>
		public void DeleteAcct(Acct aAcct, Action fnDeleted = null)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeleteAcct");
			// The extra note is added only for accounts with a contact when automatic adding of
			// accounts is enabled.
			if (!m_aModel.Settings.DoNotAutoAddAccts && (aAcct.Contact != null))
			{
				sMessage += Txt.Get("Payments_ConfirmDeleteAcctExtraInfo");
			}

			m_aFormHost.ShowConfirm(aAcct.Caption, sMessage, () =>
			{
				aAcct.Remove();
				if (fnDeleted != null)
					fnDeleted();	// closes this form, if any
			});
		}

		/// <summary>Confirms the deletion of the specified accts and then deletes
		/// them.</summary>
		public void DeleteAccts(Acct[] vAccts, Action fnDeleted = null)
		{
			int nCount = vAccts.Length;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DeleteAcct(vAccts[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAccts"), () =>
			{
				m_vAccts.RemoveList(vAccts);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the hiding of the specified acct and then hides
		/// it.</summary>
		public void HideAcct(Acct aAcct, Action fnHidden = null)
		{
			string sMessage = Txt.Format("Payments_ConfirmHideAcct",
				aAcct.AcctDisplayName);
			m_aFormHost.ShowConfirm(aAcct.Caption, sMessage, () =>
			{
				aAcct.HideAcct(true);
				if (fnHidden != null)
					fnHidden();
			});
		}

		/// <summary>Confirms the deletion of the specified acct group and then
		/// deletes it.</summary>
		public void DeleteAcctGroup(AcctGroup aAcctGroup, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroup"), () =>
			{
				m_aModel.Groups.Remove(aAcctGroup);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified acct groups and then
		/// deletes them.</summary>
		public void DeleteAcctGroups(AcctGroup[] vAcctGroups, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroups"), () =>
			{
				m_aModel.Groups.RemoveList(vAcctGroups);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified acct choices and then
		/// deletes them.</summary>
		public void DeleteAcctChoices(AcctChoice[] vAcctChoices, Action fnDeleted = null)
		{
			List<Acct> vAcct = new List<Acct>();
			List<AcctChoice> vNonAcct = new List<AcctChoice>();
			foreach (AcctChoice aChoice in vAcctChoices)
			{
				if (aChoice.ChoiceType == AcctChoiceType.Acct)
					vAcct.Add((Acct) aChoice);
				else
					vNonAcct.Add(aChoice);
			}

			// If only real accounts are selected, deletion goes through DeleteAccts, which also
			// handles the single-account confirmation.
			if (vNonAcct.Count == 0)
			{
				DeleteAccts(vAcct.ToArray(), fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAcctChoices"),
				() =>
			{
				// Accounts and other choices are removed within one update bracket on the account
				// list.
				m_vAccts.BeginUpdate();
				m_vAccts.RemoveList(vAcct);
				foreach (AcctChoice aChoice in vNonAcct)
				{
					aChoice.Remove();
				}
				m_vAccts.EndUpdate();

				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified payments and then deletes
		/// them.</summary>
		public void DeletePayments(ModelObjectList vObjectList)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeleteLocalPaymts");
			foreach (AcctPaymt aPaymt in vObjectList)
			{
				// The loop does not stop at the first online paymt; the result is the same, since
				// any online paymt selects the online wording.
				if (!aPaymt.IsLocal)
				{
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlinePaymts");
				}
			}

			m_aFormHost.ShowConfirm(null, sMessage, () =>
			{
				AcctPaymts.DeletePaymts(m_aModel, vObjectList);
			});
		}

		/// <summary>Confirms the deletion of the specified payee and then deletes
		/// it.</summary>
		public void DeletePayee(Payee aPayee, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aPayee.Name, Txt.Get("Payments_ConfirmDeletePayee"),
				() =>
			{
				m_aModel.Payees.Remove(aPayee);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified payees and then
		/// deletes them.</summary>
		public void DeletePayees(Payee[] vPayees, Action fnDeleted = null)
		{
			int nCount = vPayees.Length;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				// The single-payee path passes fnDeleted on, so the callback also runs when exactly
				// one payee is deleted.
				DeletePayee(vPayees[0], fnDeleted);
				return;
			}

			string sMessage = Txt.Format("Payments_ConfirmDeletePayees", nCount);

			m_aFormHost.ShowConfirm(null, sMessage, () =>
			{
				m_aModel.Payees.RemoveList(vPayees);
				if (fnDeleted != null)
					fnDeleted();	// closes this panel, if any
			});
		}

		/// <summary>Confirms the deletion of the specified payer and then deletes
		/// it.</summary>
		public void DeletePayer(Payer aPayer, Action fnDeleted = null)
		{
			DeleteObject(aPayer, Txt.Get("Payments_ConfirmDeletePayer"), fnDeleted);
		}

		/// <summary>Confirms the deletion of the specified payers and then
		/// deletes them.</summary>
		public void DeletePayers(ModelObjectList vPayers, Action fnDeleted = null)
		{
			int nCount = vPayers.Count;

			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				// The single-payer path passes fnDeleted on, so the callback also runs when exactly
				// one payer is deleted.
				DeletePayer((Payer) vPayers[0], fnDeleted);
				return;
			}

			DeleteObjects(vPayers, Txt.Format("Payments_ConfirmDeletePayers", nCount), fnDeleted);
		}

		/// <summary>Confirms the deletions of the given Category list and then
		/// performs them.</summary>
		/// <param name="vCats">The categories to remove.</param>
		/// <param name="fnDeleted">An Action to call after the given
		/// categories have been removed.</param>
		public void DeleteCategories(IList<Category> vCats, Action fnDeleted = null)
		{
			if (vCats.Count == 0)
				return;

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteCategories"), () =>
			{
				Categories aCategories = m_aModel.Categories;
				aCategories.BeginUpdate();
				foreach (Category aCat in vCats)
				{
					aCategories.DeleteCategory(aCat);
				}
				aCategories.EndUpdate();

				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms the deletion of all categories and then performs
		/// it.</summary>
		public void DeleteAllCategories()
		{
			Categories aModelCategories = m_aModel.Categories;
			if ((aModelCategories == null) || (aModelCategories.Count == 0))
				return;

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAllCategories"), () =>
			{
				aModelCategories.DeleteAllCategories();
			});
		}

		/// <summary>Confirms applying the categories to all entries and then
		/// applies them.</summary>
		public void ApplyCategories()
		{
			Categories aModelCategories = m_aModel.Categories;
			if ((aModelCategories == null) || (aModelCategories.Count == 0))
				return;

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmApplyCategories"), () =>
			{
				m_aModel.CategorizeAll();
			});
		}

		/// <summary>Resets the categories with the given catalog.  If there are
		/// categories already, the user is asked for confirmation first.</summary>
		/// <param name="aCatalog">The CategoryCatalog to use.</param>
		public void ResetCategories(CategoryCatalog aCatalog)
		{
			Categories aModelCategories = m_aModel.Categories;
			if (aModelCategories == null)
				return;

			// An empty category set is reset without asking, since there is nothing to lose.
			if (aModelCategories.Count > 0)
			{
				string sCaption = Txt.Get("Payments_CategoryCatalog");
				// A catalog without a caption leaves the dialog caption plain, and null is passed
				// into the message format.
				string sTitle = aCatalog == null ? null : aCatalog.Caption;

				if (!string.IsNullOrEmpty(sTitle))
					sCaption += ": " + sTitle;

				string sMessage = Txt.Format("Payments_ConfirmResetCategories", sTitle);

				m_aFormHost.ShowConfirm(sCaption, sMessage, () =>
				{
					aModelCategories.ResetCategories(aCatalog);
				});
			}
			else
				aModelCategories.ResetCategories(aCatalog);
		}

		/// <summary>Confirms the deletion of the specified file and then deletes
		/// it.</summary>
		public void DeleteFile(AcctFile aFile, Action fnDeleted = null)
		{
			ModelObjectList vFiles = new ModelObjectList(1);
			vFiles.Add(aFile);
			DeleteFiles(vFiles, fnDeleted);
		}

		/// <summary>Confirms the deletion of the specified files and then deletes
		/// them.</summary>
		public void DeleteFiles(ModelObjectList vFiles, Action fnDeleted = null)
		{
			int nCount = vFiles.Count;
			if (nCount == 0)
				return;

			bool fOnline = false;
			foreach (AcctFile aFile in vFiles)
			{
				// Any file that is not a request counts as online and selects the online wording.
				if (aFile.FileType != AcctFileType.Empty)
				{
					fOnline = true;
					break;
				}
			}

			string sMessage;
			if (nCount == 1)
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeleteFileOnline") :
					Txt.Get("Payments_ConfirmDeleteFileOffline");
			else
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeleteFilesOnline", nCount) :
					Txt.Format("Payments_ConfirmDeleteFilesOffline", nCount);

			DeleteObjects(vFiles, sMessage, fnDeleted);	// closes this panel, if any
		}
		#endregion

		#region Methods that delete outbox orders, received files and filters
		/// <summary>Confirms the deletion of the specified outbox order and then
		/// deletes it.</summary>
		public void DeleteOutboxOrder(OutboxOrder aOutboxOrder, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aOutboxOrder.Caption, Txt.Get(
				"Payments_ConfirmDeleteOutboxOrder"), () =>
			{
				aOutboxOrder.Outbox.DeleteOrder(aOutboxOrder);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms the deletion of the specified outbox orders and then
		/// deletes them.</summary>
		public void DeleteOutboxOrders(ModelObjectList vOutboxOrders,
			Action fnDeleted = null)
		{
			int nCount = vOutboxOrders.Count;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DeleteOutboxOrder((OutboxOrder) vOutboxOrders[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null,
				Txt.Format("Payments_ConfirmDeleteOutboxOrders", nCount), () =>
			{
				m_aModel.Outbox.DeleteOrders(vOutboxOrders);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms discarding the download in the specified file and then
		/// discards it.</summary>
		public void DiscardDownload(AcctFile aFile, Action fnDiscarded = null)
		{
			if (!aFile.CanDiscardDownload)
				return;

			m_aFormHost.ShowConfirm(aFile.FileTitle, Txt.Get("Payments_ConfirmDiscardDownload"),
				() =>
			{
				aFile.DiscardDownload();
				if (fnDiscarded != null)
					fnDiscarded();
			});
		}

		/// <summary>Confirms discarding the downloads in the specified files and
		/// then discards them.</summary>
		public void DiscardDownloads(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int nCount = vObjectList.Count;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DiscardDownload((AcctFile) vObjectList[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDiscardDownloads"), () =>
			{
				ModelObjectList.ForEach(vObjectList, (aModelObject) =>
					(aModelObject as AcctFile).DiscardDownload());

				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms acknowledging the specified downloaded files and then
		/// sends the acknowledgement orders.</summary>
		public void AcknowledgeDownloads(ModelObjectList vObjectList)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmAcknowledgeDownloads"),
				() =>
			{
				OutboxOrder[] vOrders = AcctFile.BulkSubmitAcknowledgeFiles(
					m_aModel.Outbox, vObjectList);

				Banking.SendOrders(m_aFormHost, vOrders);
			});
		}

		/// <summary>Confirms the deletion of the specified filter and then deletes
		/// it.</summary>
		public void DeleteFilter(string sFilterName, Action fnDeleted = null)
		{
			if (!m_aModel.Filters.CanDeleteFilter(sFilterName))
				return;

			m_aFormHost.ShowConfirm(null, Txt.Format(
				"Payments_ConfirmDeleteFilter", sFilterName), () =>
			{
				bool fDeleted = m_aModel.Filters.DeleteFilter(sFilterName);

				// The callback runs only when the filter was actually removed.
				if (fDeleted && (fnDeleted != null))
					fnDeleted();
			});
		}
		#endregion

		#region Common methods that delete objects

		/// <summary>Confirms the deletion of the specified object and then deletes
		/// it.</summary>
		public void DeleteObject(ModelObject aObject, string sConfirmMessage,
			Action fnDeleted = null)
		{
			if (aObject == null)
				return;

			// A null message falls back to the generic text; DeleteObjects passes its message
			// through in the single-object case.
			if (sConfirmMessage == null)
				sConfirmMessage = Txt.Get("Payments_ConfirmDeleteObject");

			m_aFormHost.ShowConfirm(aObject.Caption, sConfirmMessage, () =>
			{
				aObject.Remove();
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		/// <summary>Confirms the deletion of the specified objects and then removes
		/// them.</summary>
		public void DeleteObjects(IList<ModelObject> vObjectList, string sConfirmMessage,
			Action fnDeleted = null)
		{
			int nCount = vObjectList.Count;
			if (nCount == 0)
				return;

			if (nCount == 1)
			{
				DeleteObject(vObjectList[0], sConfirmMessage, fnDeleted);
				return;
			}

			if (sConfirmMessage == null)
				sConfirmMessage = Txt.Format("Payments_ConfirmDeleteObjects", nCount);

			m_aFormHost.ShowConfirm(null, sConfirmMessage, () =>
			{
				Util.RemoveList(vObjectList);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		#endregion

		#region Methods for opening new orders

		public void NewPaymtOrder(AcctPaymt aAcctPaymt, OrderFormMode nMode = OrderFormMode.NewOrder)
		{
			OutboxOrderType nOrderType =
				PaymtSchemeTypeExtensions.DeriveSingleOrderType(aAcctPaymt.SchemeType);

			if (!_ChooseDefaultOrderAcct(aAcctPaymt, nOrderType))
				return;

			PaymtPanel aPanel = new PaymtPanel(m_aModel, true, nOrderType);
			_ShowOrderForm(aPanel, aAcctPaymt, nOrderType, nMode);
		}

		/// <summary>Chooses a default account to send the order from and shows the
		/// shiny remitt order form.</summary>
		private void _NewShinyRemittOrder(OrderShinyRemitt aShinyRemitt,
			Payee aSelectPayee = null)
		{
			// Without an ordering account, the session's single account is the starting point.
			Acct aCurrentAcct = aShinyRemitt.OrderingCustAcct;
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;

			Acct aSourceAcct = OrderShinyRemitt.ChooseDefaultOrderAcct(
				m_vAccts, aCurrentAcct);

			if (aSourceAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoShinyRemittAccts")
					+ Txt.Get("Payments_Clue"));
				return;
			}

			aShinyRemitt.OrderingCustAcct = aSourceAcct;

			BankingPanel aPanel = new ShinyRemittPanel(
				m_aModel, aSelectPayee);

			OrderFormMode nMode = OrderFormMode.NewOrder;

			// Shiny remittances use the Remitt order type for the OEM checks in _ShowOrderForm.
			_ShowOrderForm(aPanel, aShinyRemitt, OutboxOrderType.SepaSingRemitt, nMode);
		}
		#endregion

		#region Private chooser methods

		/// <summary>Chooses a default account given the specified paymt type.
		/// Assigns the account to the paymt unless the paymt is already part of an
		/// acct.</summary>
		private bool _ChooseDefaultPaymtAcct(Paymt aPaymt, PaymtType nPaymtType)	// [v4.66]
		{
			// A paymt without a parent gets a default account chosen and assigned. One already
			// inside an account keeps that account and must support the paymt type.
			if (aPaymt.Parent == null)
			{
				Acct aAcct = _ChooseDefaultPaymtAcct(aPaymt.Acct, nPaymtType);
				if (aAcct == null)
					return false;
				aPaymt.Acct = aAcct;
			}
			else if (!_SupportsPaymtType(aPaymt.Acct, nPaymtType))
				return false;
			return true;
		}

		/// <summary>Chooses a default account given the current paymt type and the
		/// currently specified one as a starting point.</summary>
		private Acct _ChooseDefaultPaymtAcct(Acct aCurrentAcct, PaymtType nPaymtType)	// [v4.66]
		{
			// With no current account, the session's single account, if any, becomes the starting
			// point for the choice.
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			Acct aAcct = m_vAccts.ChooseDefaultPaymtAcct(nPaymtType, aCurrentAcct);

			if (aAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorNoPaymtAccts"));
			}

			return aAcct;
		}

		/// <summary>Chooses a default account given the current stmt entry type and
		/// the currently specified one as a starting point.</summary>
		private Acct _ChooseDefaultStmtEntryAcct(Acct aCurrentAcct, AcctTypes nAcctType)	// [v4.66]
		{
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			Acct aAcct = m_vAccts.ChooseDefaultStmtEntryAcct(nAcctType, aCurrentAcct);

			if (aAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorNoPaymtAccts"));
			}

			return aAcct;
		}

		/// <summary>Returns a boolean indicating whether the specified account
		/// supports the specified paymt type.</summary>
		private bool _SupportsPaymtType(Acct aAcct, PaymtType nPaymtType)			// [v4.66]
		{
			bool fResult = false;
			if (aAcct != null)
			{
				switch (nPaymtType)
				{
					case PaymtType.Expense:
					case PaymtType.Income:
						fResult = (aAcct.Paymts != null);
						break;

					case PaymtType.StandingExpense:
					case PaymtType.StandingIncome:
						fResult = (aAcct.Stos != null);
						break;

					case PaymtType.StatementEntry:
						// Notices of payment can be entered by hand only on offline accounts that
						// have a statement.
						fResult = ((aAcct.Stmt != null) && (aAcct.IsOfflineAccount));
						break;
				}
			}
			// Every refusal, including a null account or an unlisted paymt type, shows the
			// not-supported info before returning false.
			if (!fResult)
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorPaymtTypeNotSupported"));

			return fResult;
		}

		/// <summary>Chooses a default account given the specified order type.
		/// Assigns the account to the paymt unless the paymt is already part of an
		/// acct.</summary>
		private bool _ChooseDefaultOrderAcct(Paymt aPaymt, OutboxOrderType nOrderType)
		{
			// A paymt without a parent gets a default order account chosen and assigned. One
			// already inside an account keeps it and must open the order type there.
			if (aPaymt.Parent == null)
			{
				Acct aAcct = _ChooseDefaultOrderAcct(aPaymt.Acct, nOrderType);
				if (aAcct == null)
					return false;
				aPaymt.Acct = aAcct;
			}
			else if (!_OpensOrder(aPaymt.Acct, nOrderType))
				return false;
			return true;
		}

		/// <summary>Chooses a default account given the current order type and the
		/// currently specified one as a starting point.</summary>
		private Acct _ChooseDefaultOrderAcct(Acct aCurrentAcct, OutboxOrderType nOrderType)
		{
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			Acct aAcct = m_vAccts.ChooseDefaultOrderAcct(nOrderType, aCurrentAcct);

			if (aAcct == null)
			{
				string sMsg = Txt.Format("Payments_ErrorNoOrderAccts",
					OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
					+ Txt.Get("Payments_Clue");
				m_aFormHost.ShowInfo(null, sMsg);
			}
			return aAcct;
		}

		/// <summary>Checks whether the specified account opens orders of the
		/// specified type and shows an info if not.</summary>
		private bool _OpensOrder(Acct aAcct, OutboxOrderType nOrderType)			// [v4.66]
		{
			// _OpensOrder asks OpensOrder, while _SupportsOrder asks SupportsOrder. Cancel and
			// modify paths use the latter, creation and batch paths the former.
			if ((aAcct != null) && aAcct.OpensOrder(nOrderType))
				return true;

			string sMsg = Txt.Format("Payments_ErrorOrderTypeNotSupported",
				OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
				+ Txt.Get("Payments_Clue");
			m_aFormHost.ShowInfo(null, sMsg);
			return false;
		}

		/// <summary>Checks whether the specified account supports orders of the
		/// specified type and shows an info if not.</summary>
		private bool _SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			if ((aAcct != null) && aAcct.SupportsOrder(nOrderType))
				return true;

			string sMsg = Txt.Format("Payments_ErrorOrderTypeNotSupported",
				OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
				+ Txt.Get("Payments_Clue");
			m_aFormHost.ShowInfo(null, sMsg);
			return false;
		}

		/// <summary>Shows an order panel with the specified order, order type and
		/// initial editing state by sending it to the host through the host's
		/// ShowOrderForm method, unless the order type has been removed by the
		/// OEM settings.</summary>
		private void _ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder,
			OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			// OEM switches can disable batches or direct debits; batch direct debits are blocked
			// when either switch is set, and the batch check comes first.
			switch (nOrderType)
			{
				// batch orders
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.MultIntRemitt:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
					if (ModelOEM.NoBatch)							// remove batch on EOM
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					break;

				// batch direct debits
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
					if (ModelOEM.NoBatch)							// remove batch on EOM
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					if (ModelOEM.NoDirDeb)							// remove DD on EOM
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;

				// direct debits
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaSetupStandingDirDeb:
				case OutboxOrderType.SepaModifyStandingDirDeb:
				case OutboxOrderType.SepaCancelStandingDirDeb:
				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaSetupStandingDirDebB2B:
				case OutboxOrderType.SepaModifyStandingDirDebB2B:
				case OutboxOrderType.SepaCancelStandingDirDebB2B:
					if (ModelOEM.NoDirDeb)							// remove DD on EOM
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;
			}

			m_aFormHost.ShowOrderForm(aForm, aOrder, nOrderType, nInitialState);
		}
		#endregion

		#region Private methods that derive panel and display it

		/// <summary>Shows a stmt entry, paymt, or standing order based on the type
		/// of paymt.  Local paymts whose account opens the derived order type are
		/// shown in the order panel instead.</summary>
		private void _ShowPaymt(Paymt aPaymt, FormMode nMode, OrderFormMode nOrderMode)
		{
			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
				{
					// First of all, derive what order type is applicable
					AcctPaymt aAcctPaymt = (AcctPaymt) aPaymt;
					OutboxOrderType nOrderType = aAcctPaymt.DeriveOrderType();

					// If the order can be opened on the account ...
					if (aPaymt.IsLocal && aPaymt.Acct.OpensOrder(nOrderType)
						&& !ModelOEM.NoOrders)		// ... and has not been removed by EOM
					{
						OpenOrder(aPaymt, nOrderType, nOrderMode);
						return;
					}

					// don't allow editing online paymts
					if (!aPaymt.IsLocal)
					{
						nMode = FormMode.Display;
					}

					// batch order cards
					switch (nOrderType)
					{
						// Batch masters that cannot be opened as orders still get the batch panel,
						// in Display mode when they are no longer local.
						case OutboxOrderType.SepaMultRemitt:
						case OutboxOrderType.SepaMultInstPaymt:
						case OutboxOrderType.SepaMultDirDeb:
						case OutboxOrderType.SepaMultDirDebB2B:
						case OutboxOrderType.MultIntRemittIso20022:
							SepaMultRemittPanel aSepaPanel = new SepaMultRemittPanel(m_aModel,
								nMode == FormMode.Create, nOrderType, SepaMultRemittPanelFlags.Default);
							m_aFormHost.ShowForm(aSepaPanel, aPaymt, nMode);
							return;

						case OutboxOrderType.MultIntRemitt:
							MultIntRemittPanel aDtazvPanel = new MultIntRemittPanel(m_aModel,
								nMode == FormMode.Create, nOrderType);
							m_aFormHost.ShowForm(aDtazvPanel, aPaymt, nMode);
							return;
					}
				}
				// Single remittances and direct debits fall through to the generic PaymtPanel
				// built by _CreatePaymtForm.
				break;

				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
				{
					AcctSto aAcctSto = (AcctSto) aPaymt;
					OutboxOrderType nOrderType = PaymtSchemeTypeExtensions.DeriveStandingOrderType(aAcctSto.SchemeType);

					if (aPaymt.IsLocal && aPaymt.Acct.OpensOrder(nOrderType)
						&& !ModelOEM.NoOrders)
					{
						OpenOrder(aAcctSto, nOrderType, nOrderMode);
						return;
					}

					if (!aAcctSto.IsEditable)
					{
						nMode = FormMode.Display;
					}
				}
				break;

				case PaymtType.StatementEntry:
					AcctStmtEntry aStmtEntry = (AcctStmtEntry) aPaymt;
					// A split master is edited through the split panel, not shown as a single
					// entry.
					if (aStmtEntry.Split == AcctStmtEntrySplit.Master)
					{
						EditSplit(aStmtEntry);
						return;
					}
					// Split and batch slaves are read-only; they change only through their master.
					if ((aStmtEntry.Split & (AcctStmtEntrySplit.Slave |
						AcctStmtEntrySplit.BatchSlave)) != 0)
					{
						nMode = FormMode.Display;
					}
					break;
			}

			// _CreatePaymtForm returns null for other paymt types, and that null is passed on to
			// ShowForm as it is.
			BankingPanel aPanel = _CreatePaymtForm(aPaymt);
			m_aFormHost.ShowForm(aPanel, aPaymt, nMode);
		}

		/// <summary>Creates a paymt form with the given paymt.</summary>
		private BankingPanel _CreatePaymtForm(Paymt aPaymt)					// [v4.66]
		{
			BankingPanel aPanel = null;
			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
					aPanel = new PaymtPanel((AcctPaymt) aPaymt, this);
					break;

				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
					aPanel = new StandingOrderPanel((AcctSto) aPaymt, this);
					break;

				case PaymtType.StatementEntry:
					aPanel = new StmtEntryPanel((AcctStmtEntry) aPaymt, this);
					break;
			}
			return aPanel;
		}
		#endregion

		#region Supa convenience

		/// <summary>Handles the submission of payments through a SupaRecord.</summary>
		private void _ShowSupaRequestRemitt(SupaUrlRequest aSupaUrlRequest)
		{
			AcctPaymt aPaymt = aSupaUrlRequest.GetPaymt(m_aModel);
			if (aPaymt == null)
				return;
			// Supa remittances open in the confirm mode, not as fresh orders.
			NewPaymtOrder(aPaymt, OrderFormMode.ConfirmOrder);
		}

		/// <summary>Handles importing data through a SupaRecord.</summary>
		private void _ShowSupaRequestImport(SupaUrlRequest aSupaUrlRequest)
		{
			switch (aSupaUrlRequest.RecordType)
			{
				case Galvira.Supa.SupaRecordType.Payee:
					Payee aPayee = aSupaUrlRequest.GetPayee(m_aModel);
					// Null results from the request are ignored without any message.
					if (aPayee != null)
						PayeePanel.ShowForm(m_aFormHost, aPayee, FormMode.Default, null);
					break;

				case Galvira.Supa.SupaRecordType.Payer:
					Payer aPayer = aSupaUrlRequest.GetPayer(m_aModel);
					if (aPayer != null)
						PayerPanel.ShowForm(m_aFormHost, aPayer, FormMode.Default, null);
					break;

				case Galvira.Supa.SupaRecordType.Ntry:
					AcctStmtEntry aStmtEntry = aSupaUrlRequest.GetStmtEntry(m_aModel);
					if (aStmtEntry != null)
						NewPaymt(aStmtEntry);
					break;

				case Galvira.Supa.SupaRecordType.Paymt:
					AcctPaymt aPaymt = aSupaUrlRequest.GetPaymt(m_aModel);
					if (aPaymt != null)
						NewPaymt(aPaymt);
					break;
				case Galvira.Supa.SupaRecordType.Invc:
					Invoice aInvoice = aSupaUrlRequest.GetInvoice(m_aModel);
					if (aInvoice != null)
						ShowInvoice(aInvoice, FormMode.Default);
					break;
			}
		}
		#endregion

		#region OnlineTransfer Payment compatibility

		public void OpenStandingOrder(AcctSto aAcctSto)
		{
			// First of all, derive what order type is applicable
			OutboxOrderType nOrderType = aAcctSto.SchemeType.DeriveStandingOrderType();

			// standing order cards
			StandingOrderPanel aPanel = new StandingOrderPanel(m_aModel, false, nOrderType);
			// Existing standing orders are shown through the order panel even when the OEM
			// settings remove orders; only the direct debit switch is checked.
			_ShowOrderForm(aPanel, aAcctSto, nOrderType, OrderFormMode.ShowOrder);
		}

		public void SetupStandingOrder(Acct aCurrentAcct)
		{
			var aAcctSto = new AcctSto(m_aModel, PaymtSchemeType.SepaCreditTransfer);
			aAcctSto.Acct = aCurrentAcct;
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingOrder(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(m_aModel, aTemplate,
				PaymtSchemeType.SepaCreditTransfer);
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingInstPaymt(Acct aCurrentAcct)
		{
			var aAcctSto = new AcctSto(m_aModel, PaymtSchemeType.SepaInstantCreditTransfer);
			aAcctSto.Acct = aCurrentAcct;
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingInstPaymt(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(m_aModel, aTemplate,
				PaymtSchemeType.SepaInstantCreditTransfer);
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingDirDeb(Acct aCurrentAcct)
		{
			var aAcctSto = new AcctSto(m_aModel, PaymtSchemeType.SepaDirectDebitCore);
			aAcctSto.Acct = aCurrentAcct;
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingDirDeb(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(m_aModel, aTemplate, PaymtSchemeType.SepaDirectDebitCore);
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingDirDebB2B(Acct aCurrentAcct)
		{
			var aAcctSto = new AcctSto(m_aModel,
				PaymtSchemeType.SepaDirectDebitB2B);
			aAcctSto.Acct = aCurrentAcct;
			_NewSetupStandingOrder(aAcctSto);
		}

		public void SetupStandingDirDebB2B(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(m_aModel, aTemplate,
				PaymtSchemeType.SepaDirectDebitB2B);
			_NewSetupStandingOrder(aAcctSto);
		}

		public void ModifyStandingOrder(AcctSto aAcctSto)
		{
			// Derive order type
			OutboxOrderType nOrderType = GetModifyStandingOrderType(aAcctSto);

			// Check the order type is okay and supported before sending:
			if ((nOrderType == 0) ||
				!_SupportsOrder(aAcctSto.Acct, nOrderType))
			{
				return;
			}

			// Only monthly periods of 1, 2, 3, 6 or 12 months can be modified online. For example,
			// a weekly order, or a monthly order with a 4-month period, is refused.
			if ((aAcctSto.TimeUnit != AcctStoTimeUnit.Month) ||
				!_IsSupportedPeriodLen(aAcctSto.PeriodLen))
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoModifyStoTimeUnit"));
				return;
			}

			if (aAcctSto.OrderID == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoModifyStoOrderID"));
				return;
			}

			// Show regular STO edit panel but with new panel type:
			StandingOrderPanel aPanel = new StandingOrderPanel(m_aModel, true, nOrderType);
			_ShowOrderForm(aPanel, aAcctSto, nOrderType, OrderFormMode.NewOrder);
		}

		public static OutboxOrderType GetModifyStandingOrderType(AcctSto aAcctSto)
		{
			// Derive order type
			OutboxOrderType nOrderType = 0;
			// Only bank standing orders map to modify order types; any other, or an unlisted
			// scheme, yields 0.
			if (aAcctSto.IsBank)
			{
				switch (aAcctSto.SchemeType)
				{
					case PaymtSchemeType.SepaCreditTransfer:
						nOrderType = OutboxOrderType.SepaModifyStandingOrder;
						break;
					case PaymtSchemeType.SepaInstantCreditTransfer:
						nOrderType = OutboxOrderType.SepaModifyStandingInstPaymt;
						break;
					case PaymtSchemeType.SepaDirectDebitCore:
						nOrderType = OutboxOrderType.SepaModifyStandingDirDeb;
						break;
					case PaymtSchemeType.SepaDirectDebitB2B:
						nOrderType = OutboxOrderType.SepaModifyStandingDirDebB2B;
						break;
				}
			}
			return nOrderType;
		}

		public void CancelStandingOrder(AcctSto aAcctSto)
		{
			// Derive order type
			OutboxOrderType nOrderType = GetCancelStandingOrderType(aAcctSto);

			// Check the account supports the order:
			if (nOrderType == 0)
			{	// no cancel order possible, just remove what's local
				aAcctSto.Remove();
				return;
			}
			else if (!aAcctSto.Acct.SupportsOrder(nOrderType))
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoCancelSto"));
				aAcctSto.Remove();
				return;
			}

			// Without an order ID, the target STO cannot be found
			if (aAcctSto.OrderID == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoCancelStoOrderID"));
				return;
			}

			// Show regular STO edit panel but with new panel type:
			StandingOrderPanel aPanel = new StandingOrderPanel(m_aModel, true, nOrderType);
			_ShowOrderForm(aPanel, aAcctSto, nOrderType, OrderFormMode.CancelOrder);
		}

		public static OutboxOrderType GetCancelStandingOrderType(AcctSto aAcctSto)
		{
			// Derive order type
			OutboxOrderType nOrderType = 0;
			// Only bank standing orders map to delete order types; any other, or an unlisted
			// scheme, yields 0.
			if (aAcctSto.IsBank)
			{
				switch (aAcctSto.SchemeType)
				{
					case PaymtSchemeType.SepaCreditTransfer:
						nOrderType = OutboxOrderType.SepaCancelStandingOrder;
						break;
					case PaymtSchemeType.SepaInstantCreditTransfer:
						nOrderType = OutboxOrderType.SepaCancelStandingInstPaymt;
						break;
					case PaymtSchemeType.SepaDirectDebitCore:
						nOrderType = OutboxOrderType.SepaCancelStandingDirDeb;
						break;
					case PaymtSchemeType.SepaDirectDebitB2B:
						nOrderType = OutboxOrderType.SepaCancelStandingDirDebB2B;
						break;
				}
			}
			return nOrderType;
		}
		#endregion

		#region Private convenience stubs for STO methods

		/// <summary>Chooses a default account for the standing order and shows the
		/// standing order panel for setting it up.</summary>
		private void _NewSetupStandingOrder(AcctSto aAcctSto)
		{
			OutboxOrderType nOrderType =
				PaymtSchemeTypeExtensions.DeriveStandingOrderType(aAcctSto.SchemeType);

			if (!_ChooseDefaultOrderAcct(aAcctSto, nOrderType))
				return;

			StandingOrderPanel aPanel = new StandingOrderPanel(m_aModel, true, nOrderType);
			_ShowOrderForm(aPanel, aAcctSto, nOrderType, OrderFormMode.NewOrder);
		}

		/// <summary>
		/// The allowed period lengths are 1, 2, 3, 6 and 12 months.
		/// </summary>
		private bool _IsSupportedPeriodLen(int nPeriod)
		{
			switch (nPeriod)
			{
				case 1:
				case 2:
				case 3:
				case 6:
				case 12:
					return true;
				default:
					return false;
			}
		}
		#endregion
	}
}
