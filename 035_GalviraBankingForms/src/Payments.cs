using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.Swift;
using Galvira.Supa;
using Galvira.World;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.Scraper;
using Galvira.FinBanks;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Launching and closing of payment forms.
	/// </summary>
	public sealed class Payments
	{
		/// <summary>
		/// Runs once before the first Payments is created, so every amount field formats numbers
		/// the same way the model does.
		/// </summary>
		static Payments()
		{
			FormAmount.NumberFormat = ModelAmount.CurrentNumberFormatInfo;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BankingForms.Payments"/> class.
		/// </summary>
		/// <param name="aFormHost">A form host.</param>
		public Payments(IBankingFormHost aFormHost)
		{
			// The host shows every form, confirmation and info message this class produces; the
			// class never opens a window by itself.
			m_aFormHost = aFormHost;

			// Model and account list are read once here, so an instance keeps working on the model
			// that was current when it was created.
			m_aModel = ModelSession.Singleton.Model;

			m_vAccts = m_aModel.Accts;
		}




		/// <summary>
		/// Gets the form host.
		/// </summary>
		/// <value>The form host.</value>
		public IBankingFormHost FormHost
		{
			get { return m_aFormHost; }
		}



		#region Show views ............................................................................................
		/// <summary>
		/// Shows the statement entry.
		/// </summary>
		/// <param name="aStmtEntry">A statement entry.</param>
		/// <param name="nInitialMode">The initial mode.</param>
		public void ShowStmtEntry(AcctStmtEntry aStmtEntry, FormMode nInitialMode, AcctStmtEntry[] vStmtEntries)
		{
			// Without an entry list there is nothing to step through, and a split slave has to
			// open in the split editor, so both go the single-payment way.
			if (vStmtEntries == null || aStmtEntry.Split == AcctStmtEntrySplit.Slave)
			{
				_ShowPaymt(aStmtEntry, nInitialMode, OrderFormMode.Null);
				return;
			}

			StmtEntryPanel		hForm = new StmtEntryPanel(aStmtEntry, this);
			// Gives the host the entry's position so it can step back and forth through the list.
			// This is -1 if the entry is not in the list.
			int					nIndex = Array.IndexOf(vStmtEntries, aStmtEntry);

			m_aFormHost.ShowForm(hForm, vStmtEntries, nIndex, nInitialMode);
		}


		/// <summary>
		/// Shows the acct details.
		/// </summary>
		/// <param name="aAcct">A acct.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowAcctDetails(Acct aAcct, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			AcctDetailsPanel		hForm = new AcctDetailsPanel(aAcct.Model, aAcct.AcctType);

			m_aFormHost.ShowForm(hForm, aAcct, nMode);
		}


		/// <summary> 
		/// Shows a Sales/Request Payment URL.
		/// </summary>
		/// <param name="aSupaUrlRequest">The URL request.</param>
		public void ShowUrlRequest(SupaUrlRequest aSupaUrlRequest)
		{
			switch (aSupaUrlRequest.Action)
			{
				case SupaRecordUriAction.RemittPaymt:
					_ShowSupaRequestRemitt(aSupaUrlRequest);
					break;
				case SupaRecordUriAction.ImportPaymt:
					_ShowSupaRequestImport(aSupaUrlRequest);
					break;
			}
		}


		/// <summary>
		/// Shows the acct balance.
		/// </summary>
		/// <param name="aAcct">A acct.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowAcctBalance(Acct aAcct, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			AcctBalancePanel		hForm = new AcctBalancePanel(aAcct.Model, aAcct.AcctType);

			m_aFormHost.ShowForm(hForm, aAcct, nMode);
		}


		/// <summary>
		/// Shows the acct info.
		/// </summary>
		/// <param name="aAcct">A acct.</param>
		public void ShowAcctInfo(Acct aAcct)
		{
			AcctInfoPanel		hForm = new AcctInfoPanel(aAcct.Model, this);

			m_aFormHost.ShowForm(hForm, aAcct, FormMode.Detail);
		}
		

		/// <summary>
		/// Makes a new payee from the grab result of a payment.
		/// </summary>
		/// <param name="aPaymtGrab">A paymt grab.</param>
		public void NewGrabbedPayee(PaymtGrab aPaymtGrab)
		{
			Payee		aPayee = new Payee(m_aModel, aPaymtGrab, PayeeTypes.Explicit);

			PayeePanel.ShowForm(m_aFormHost, aPayee, FormMode.ReadOnlyDetail, null);
		}


		/// <summary>
		/// Shows the category.
		/// </summary>
		/// <param name="aCategory">A category.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowCategory(Category aCategory, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			// A pseudo category is always read-only. A category with no parent is not yet in the
			// model and opens as new, whatever mode was passed.
			if (aCategory.PseudoCategory != PseudoCategories.Null)
			{
				nMode = FormMode.ReadOnly;
			}
			else if (aCategory.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}

			CategoryPanel			hForm = new CategoryPanel(m_aModel);

			m_aFormHost.ShowForm(hForm, aCategory, nMode);
		}


		/// <summary>
		/// Shows the group.
		/// </summary>
		/// <param name="aGroup">A group.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowGroup(AcctGroup aGroup, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			// A group with no parent is not yet in the model, so it opens as new and the passed
			// mode is ignored.
			if (aGroup.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}

			AcctGroupPanel			hForm = new AcctGroupPanel(m_aModel, null);

			m_aFormHost.ShowForm(hForm, aGroup, nMode);
		}


		/// <summary>
		/// Shows the asset.
		/// </summary>
		/// <param name="aAsset">A asset.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowAsset(AcctAsset aAsset, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			// A new asset wins over the online check, so it can still be edited before it belongs
			// to an account. Assets of online accounts are read-only.
			if (aAsset.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}
			else if (aAsset.Acct.IsOnlineAccount)
			{
				nMode = FormMode.ReadOnly;
			}

			AssetPanel				hForm = new AssetPanel(m_aModel);

			m_aFormHost.ShowForm(hForm, aAsset, nMode);
		}


		/// <summary>
		/// Shows the portf item.
		/// </summary>
		/// <param name="aPortfItem">A portf item.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowPortfItem(AcctPortfItem aPortfItem, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			if (aPortfItem.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}

			PortItemPanelState		nState;

			// A new item, or one with no account, gets the new-item panel state. Only items with
			// an account get the online or offline state.
			if (nMode == FormMode.NewDetail || aPortfItem.Acct == null)
			{
				nState = PortItemPanelState.NewItem;
			}
			else
			{
				nState = aPortfItem.Acct.IsOnlineAccount ? PortItemPanelState.AcctOnline : PortItemPanelState.AcctOffline;
			}

			PortfItemPanel		hForm = new PortfItemPanel(m_aModel, nState);

			m_aFormHost.ShowForm(hForm, aPortfItem, nMode);
		}


		/// <summary>
		/// Shows the file.
		/// </summary>
		/// <param name="aFile">A file.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowFile(AcctFile aFile, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			if (aFile.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}

			// The file panel offers only visible accounts of the ACCTS types as default choices.
			Acct[]		vDefaultAccts = m_aModel.Accts.GetAccts(AcctTypes.ACCTS, true, true, AcctFlags.Visible);

			// Opening a file marks it as read, even if the form is then closed without a change.
			aFile.ReadStatus = true;

			AcctFilePanel		hForm = new AcctFilePanel(m_aModel, vDefaultAccts);

			m_aFormHost.ShowForm(hForm, aFile, nMode);
		}


		/// <summary>
		/// Shows a file request.
		/// </summary>
		/// <param name="aFile">A file.</param>
		public void ShowFileRequest(AcctFile aFile)
		{
			// File requests ignore any mode passed in. They open as new when unparented and as
			// editable otherwise.
			FormMode		nMode = (aFile.Parent == null) ? FormMode.NewDetail : FormMode.Normal;
			Acct[]			vDefaultAccts = m_aModel.Accts.GetFileRequestAccts();

			aFile.ReadStatus = true;

			AcctFilePanel		hForm = new AcctFilePanel(m_aModel, vDefaultAccts);

			m_aFormHost.ShowForm(hForm, aFile, nMode);
		}


		/// <summary>
		/// Shows a mandate.
		/// </summary>
		/// <param name="aMandate">A mandate.</param>
		/// <param name="nMode">Form mode.</param>
		public void ShowMandate(Mandate aMandate, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			MandatePanel		hForm = new MandatePanel(m_aModel);

			m_aFormHost.ShowForm(hForm, aMandate, nMode);
		}


		/// <summary>
		/// Shows an invoice.
		/// </summary>
		/// <param name="aInvoice">A invoice.</param>
		/// <param name="nMode">Form mode.</param>
		public void ShowInvoice(Invoice aInvoice, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			if (aInvoice.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}

			InvoicePanel		hForm = new InvoicePanel(m_aModel, aInvoice.InvoiceType);

			m_aFormHost.ShowForm(hForm, aInvoice, nMode);
		}


		/// <summary>
		/// Deletes an invoice.
		/// </summary>
		/// <param name="aInvoice">A invoice.</param>
		/// <param name="fnDeleted">The invoice deleted action.</param>
		public void DeleteInvoice(Invoice aInvoice, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aInvoice.Name, Txt.Get("Payments_ConfirmDeleteInvoice"),
				delegate
				{
					m_aModel.Invoices.Remove(aInvoice);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some invoices.
		/// </summary>
		/// <param name="vInvoices">The invoices.</param>
		/// <param name="fnDeleted">The invoices deleted action.</param>
		public void DeleteInvoices(Invoice[] vInvoices, Action fnDeleted = null)
		{
			int		nDeleteInvoices = vInvoices.Length;

			// An empty selection does nothing and asks nothing.
			if (nDeleteInvoices == 0)
			{
				return;
			}
			// A single invoice uses the named confirmation, with the invoice's name as the title.
			if (nDeleteInvoices == 1)
			{
				DeleteInvoice(vInvoices[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteInvoices", nDeleteInvoices),
				delegate
				{
					m_aModel.Invoices.RemoveList(vInvoices);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Shows the exchange rate.
		/// </summary>
		/// <param name="aExchangeRate">A exchange rate.</param>
		/// <param name="nMode">Form mode.</param>
		public void ShowExchangeRate(ExchangeRate aExchangeRate, FormMode nMode = FormMode.ReadOnlyDetail)
		{
			if (aExchangeRate.Parent == null)
			{
				nMode = FormMode.NewDetail;
			}
			else if (aExchangeRate.Fixed)
			{
				nMode = FormMode.ReadOnly;
			}

			ExchangeRatePanel		hForm = new ExchangeRatePanel(m_aModel);

			m_aFormHost.ShowForm(hForm, aExchangeRate, nMode);
		}


		/// <summary>
		/// Deletes some exchange rates.
		/// </summary>
		/// <param name="vSelection">The exchange rates.</param>
		/// <param name="fnDeleted">The invoices deleted action.</param>
		public void DeleteExchangeRates(ModelObjectList vSelection, Action fnDeleted = null)
		{
			// A null or empty selection returns without asking.
			if (vSelection == null || vSelection.Count == 0)
			{
				return;
			}
			// If even one selected rate is fixed, nothing is deleted and no message is shown.
			foreach (ExchangeRate aExchangeRate in vSelection)
			{
				if (aExchangeRate.Fixed)
				{
					return;
				}
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteExchangeRates"),
				delegate
				{
					m_aModel.ExchangeRates.RemoveList(vSelection);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Shows an outbox order.
		/// </summary>
		/// <param name="aOutboxOrder">The outbox order.</param>
		public void ShowOutboxOrder(OutboxOrder aOutboxOrder)
		{
			OutboxOrderPanel		hForm = new OutboxOrderPanel(m_aModel, m_aFormHost);

			m_aFormHost.ShowForm(hForm, aOutboxOrder, FormMode.ReadOnly);
		}


		/// <summary>
		/// Shows the export form.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowExport(Acct aCurrentAcct = null, FormMode nMode = FormMode.Detail)
		{
			ExportPanel		hPanel = new ExportPanel(m_aModel);

			m_aFormHost.ShowForm(hPanel, aCurrentAcct, nMode);
		}


		/// <summary>
		/// Shows the import form.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		/// <param name="nMode">The mode.</param>
		public void ShowImport(Acct aCurrentAcct = null, FormMode nMode = FormMode.Detail)
		{
			ImportPanel		hPanel = new ImportPanel(m_aModel);

			m_aFormHost.ShowForm(hPanel, aCurrentAcct, nMode);
		}


		/// <summary>
		/// Shows the export statements.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void ShowExportStmts(Acct aCurrentAcct = null)
		{
			if (aCurrentAcct == null)
			{
				aCurrentAcct = ModelSession.Singleton.FirstAcct;
			}

			BankingPanel		hPanel = new ExportStmtsPanel(m_aModel);

			m_aFormHost.ShowForm(hPanel, aCurrentAcct, FormMode.Normal);
		}


		/// <summary>
		/// Shows the ExportToCSVAccts panel.
		/// </summary>
		/// <param name="aLayout">The layout.</param>
		/// <param name="vModelObjects">The MOs.</param>
		public void ExportToCSV(TableLayout aLayout, ModelObjectList vModelObjects)
		{
			BankingPanel		hPanel = new ExportToCSVPanel(m_aModel, aLayout);

			m_aFormHost.ShowForm(hPanel, vModelObjects, FormMode.Detail);
		}
		#endregion



		#region Launch order panels ...................................................................................
		/// <summary>
		/// Opens an order panel.
		/// </summary>
		/// <param name="aPaymt">The paymt to fill in.</param>
		/// <param name="nOrderType">The order type.</param>
		/// <param name="nInitialState">The order panel initial state.</param>
		public void OpenOrder(Paymt aPaymt, OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			// When the OEM build has no orders, no order panel of any kind is opened.
			if (ModelOEM.NoOrders)
			{
				return;
			}

			BankingPanel		hPanel = null;

			switch (nOrderType)
			{
				case OutboxOrderType.SepaRemitt:
				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.SepaDirDeb:
				case OutboxOrderType.InstRemitt:
				case OutboxOrderType.SwissCH01Remitt:
				case OutboxOrderType.SwissCH02Remitt:
				case OutboxOrderType.SwissCH03Remitt:
					hPanel = new PaymtPanel(m_aModel, nOrderType);
					break;

				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
					hPanel = new SepaMultRemittPanel(m_aModel, nOrderType, SepaMultRemittPanelFlags.Default);
					break;

				case OutboxOrderType.MultIntRemitt:
					hPanel = new MultIntRemittPanel(m_aModel);
					break;

				case OutboxOrderType.SetupSto:
				case OutboxOrderType.SetupStoDirDeb:
					hPanel = new StandingOrderPanel(m_aModel, nOrderType);
					break;

				// These order types open only through their own launch methods, which first set up
				// the order object, so here they return without a form.
				case OutboxOrderType.PayCheck:
				case OutboxOrderType.PrepaidLoad:
				case OutboxOrderType.CustMsg:
				case OutboxOrderType.Reclass:
				case OutboxOrderType.CancelPostdatedSingSepaRemitt:
				case OutboxOrderType.CancelPostdatedSingSepaDirDeb:
				case OutboxOrderType.CancelSto:
				case OutboxOrderType.CancelStoDirDeb:
				case OutboxOrderType.ModifySto:
				case OutboxOrderType.ModifyStoDirDeb:
					return;

				default:
					// Only the Null type should reach this. Any other type without a case is
					// silently ignored in a release build.
					Debug.Assert(nOrderType == OutboxOrderType.Null);
					return;
			}

			_ShowOrderForm(hPanel, aPaymt, nOrderType, nInitialState);
		}


		/// <summary>
		/// Launches a new reclassification order.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewReclass(Acct aCurrentAcct)
		{
			// Returns null when no account can be the source of a reclassification. The user is
			// then told why instead of getting an empty form.
			Acct		aSourceAcct = OrderReclass.ChooseDefaultReclassAcct(m_vAccts, aCurrentAcct);

			if (aSourceAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoReclassAccts") + Txt.Get("Payments_Clue"));
				return;
			}

			OrderReclass		aOrderReclass = new OrderReclass();

			aOrderReclass.SourceAcct = aSourceAcct;

			ReclassPanel		hPanel = new ReclassPanel(m_aModel);

			_ShowOrderForm(hPanel, aOrderReclass, OutboxOrderType.Reclass, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new SEPA remittance order. Will create a new SEPA remittance payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSepaRemitt(Acct aCurrentAcct)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			// A new SEPA remittance is always a debit in EUR. The account may still be changed
			// when the default order account is chosen.
			aAcctPaymt.CurrencyCode = "EUR";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new CH.1 (Switzerland Payment YellowBill) order.  Will create a new payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSwissCH01Remitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			// The three Swiss variants share the same setup: a CHF debit. They differ only in
			// order type and so in panel layout.
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH01Remitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new CH.2 (Switzerland Payment YellowBill ESR) order.  Will create a new payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSwissCH02Remitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH02Remitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new CH.3 (Switzerland Payment YellowBill QR Code) order.  Will create a new payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSwissCH03Remitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH03Remitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// A new SEPA remittance payment has been created, send an order.
		/// </summary>
		/// <param name="aAcctPaymt">The new payment..</param>
		/// <param name="nOrderFormMode">The order form mode.</param>
		public void NewSepaRemitt(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaRemitt, nOrderFormMode);
		}


		/// <summary>
		/// Launches a new SEPA remittance order, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void NewSepaRemitt(IPaymtTemplate aTemplate)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtClass.Remitt, true);

			// A template may carry an old execution date, so it is cleared and the new order has
			// no scheduled date.
			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new instant SEPA remittance order. Will create a new instant SEPA remittance payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewInstPaymt(Acct aCurrentAcct)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			aAcctPaymt.CurrencyCode = "EUR";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			// The INST instrument code is what marks this SEPA remittance as instant. The EUR
			// debit setup is the same as a plain remittance.
			aAcctPaymt.LocalInstrumentCode = "INST";

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// A new instant SEPA remittance payment has been created, send an order.
		/// </summary>
		/// <param name="aAcctPaymt">The new payment..</param>
		/// <param name="nOrderFormMode">The order form mode.</param>
		public void NewInstPaymt(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstRemitt, nOrderFormMode);
		}


		/// <summary>
		/// Launches a new instant SEPA remittance order, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void NewInstPaymt(IPaymtTemplate aTemplate)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtClass.Remitt, true);

			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;
			// As for the plain template path, the old date is cleared, and the INST code is added
			// on top.
			aAcctPaymt.LocalInstrumentCode = "INST";

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new shiny remittance order. Will create a new SEPA transfer order in a simplified
		/// user interface.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewShinyRemitt(Acct aCurrentAcct)
		{
			OrderShinyRemitt		aShinyRemitt = new OrderShinyRemitt();

			aShinyRemitt.OrderingCustAcct = aCurrentAcct;

			_NewShinyRemittOrder(aShinyRemitt);
		}


		/// <summary>
		/// Launches a new shiny remittance order. Will create a new SEPA transfer order in a simplified
		/// user interface.
		/// </summary>
		/// <param name="aTemplate">A template.</param>
		public void NewShinyRemitt(IPaymtTemplate aTemplate)
		{
			OrderShinyRemitt		aShinyRemitt = new OrderShinyRemitt(aTemplate);
			
			_NewShinyRemittOrder(aShinyRemitt);
		}


		/// <summary>
		/// Launches a new shiny remittance order. Will create a new SEPA transfer order in a simplified
		/// user interface.
		/// </summary>
		/// <param name="aPayee">A payee.</param>
		public void NewShinyRemitt(Payee aPayee)
		{
			// A new empty order. The payee is handed to the panel to preselect, not copied into
			// the order here.
			_NewShinyRemittOrder(new OrderShinyRemitt(), aPayee);
		}


		/// <summary>
		/// Makes and launches a remittance order for a PaymtGrab object.
		/// </summary>
		/// <param name="aGrab">The PaymtGrab object.</param>
		public void NewGrabbedRemitt(PaymtGrab aGrab)
		{
			// A grabbed payment is passed on as a payment template.
			NewSepaRemitt(aGrab);
		}


		/// <summary>
		/// Launches a new SEPA direct debit order. Will create a new SEPA direct debit payment.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSepaDirDeb(Acct aCurrentAcct)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			aAcctPaymt.Class = PaymtClass.Remitt;
			aAcctPaymt.CurrencyCode = "EUR";
			// A direct debit is the credit side. Debit false is what separates it from a
			// remittance of the same class.
			aAcctPaymt.Debit = false;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// A new SEPA direct debit payment has been created, send an order.
		/// </summary>
		/// <param name="aAcctPaymt">The new payment.</param>
		/// <param name="nOrderFormMode">The order form mode.</param>
		public void NewSepaDirDeb(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaDirDeb, nOrderFormMode);
		}


		/// <summary>
		/// Launches a new SEPA direct debit order, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void NewSepaDirDeb(IPaymtTemplate aTemplate)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtClass.Remitt, false);

			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new SEPA standing remittance order setup. Will create a new SEPA standing remittance.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void SetupStandingOrder(Acct aCurrentAcct)
		{
			AcctSto		aAcctSto = new AcctSto(m_aModel);

			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.Remitt;
			aAcctSto.Debit = true;

			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupSto, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// A new SEPA standing remittance has been created, send an order.
		/// </summary>
		/// <param name="aAcctSto">The new standing remittance.</param>
		/// <param name="nOrderFormMode">The order form mode.</param>
		public void SetupStandingOrder(AcctSto aAcctSto, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupSto, nOrderFormMode);
		}


		/// <summary>
		/// Launches a new SEPA standing remittance order setup, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void SetupStandingOrder(IPaymtTemplate aTemplate)
		{
			AcctSto		aAcctSto = new AcctSto(m_aModel, aTemplate, PaymtClass.Remitt, true);

			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupSto, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new SEPA standing remittance order modification.
		/// </summary>
		/// <param name="aAcctSto">A standing order.</param>
		public void ModifyStandingOrder(AcctSto aAcctSto)
		{
			// Null means the standing order cannot be changed by a SEPA order at all, and the user
			// is not told.
			OutboxOrderType		nOrderType = GetModifyStandingOrderType(aAcctSto);

			if (nOrderType == OutboxOrderType.Null || !_SupportsOrder(aAcctSto.Acct, nOrderType))
			{
				return;
			}

			// Only monthly standing orders with a period length that _IsSupportedPeriodLen accepts
			// can be changed.
			if (aAcctSto.TimeUnit != AcctStoTimeUnit.Monthly || !_IsSupportedPeriodLen(aAcctSto.PeriodLen))
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoModifyStoTimeUnit"));
				return;
			}

			// Without the bank's order ID the modification order cannot refer to the existing
			// standing order.
			if (aAcctSto.OrderID == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoModifyStoOrderID"));
				return;
			}

			StandingOrderPanel		hPanel = new StandingOrderPanel(m_aModel, nOrderType);

			_ShowOrderForm(hPanel, aAcctSto, nOrderType, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Gets the SEPA modification order type that applies to this standing order.
		/// </summary>
		/// <param name="aAcctSto">The paymt.</param>
		/// <returns>The order type.</returns>
		public static OutboxOrderType GetModifyStandingOrderType(AcctSto aAcctSto)
		{
			OutboxOrderType		nOrderType = OutboxOrderType.Null;

			// Only bank-held remittance-class standing orders that can produce a SEPA single order
			// map to an order type. A debit maps to the remittance variant, a credit to the
			// direct-debit variant.
			if (aAcctSto.IsBank && aAcctSto.Class == PaymtClass.Remitt && aAcctSto.CanCreateSepaSingOrder())
			{
				nOrderType = aAcctSto.Debit ? OutboxOrderType.ModifySto : OutboxOrderType.ModifyStoDirDeb;
			}

			return nOrderType;
		}


		/// <summary>
		/// Launches a new SEPA standing remittance order cancellation.
		/// </summary>
		/// <param name="aAcctSto">A standing order.</param>
		public void CancelStandingOrder(AcctSto aAcctSto)
		{
			OutboxOrderType		nOrderType = GetCancelStandingOrderType(aAcctSto);

			// A standing order that has no cancel order type exists only locally, so it is removed
			// straight away, without a confirmation.
			if (nOrderType == OutboxOrderType.Null)
			{
				aAcctSto.Remove();
				return;
			}
			// If the account cannot send the cancel order, the user is told and the local copy is
			// still removed.
			if (!aAcctSto.Acct.SupportsOrder(nOrderType))
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoCancelSto"));
				aAcctSto.Remove();
				return;
			}

			// Unlike the cases above, a missing order ID keeps the standing order, because the
			// bank still holds it.
			if (aAcctSto.OrderID == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoCancelStoOrderID"));
				return;
			}

			StandingOrderPanel		hPanel = new StandingOrderPanel(m_aModel, nOrderType);

			_ShowOrderForm(hPanel, aAcctSto, nOrderType, OrderFormMode.CancelOrder);
		}


		/// <summary>
		/// Gets the SEPA cancel order type that applies to this standing order.
		/// </summary>
		/// <param name="aAcctSto">The paymt.</param>
		/// <returns>The order type.</returns>
		public static OutboxOrderType GetCancelStandingOrderType(AcctSto aAcctSto)
		{
			OutboxOrderType		nOrderType = OutboxOrderType.Null;

			// Uses the same rule as GetModifyStandingOrderType, with the cancel order types
			// instead.
			if (aAcctSto.IsBank && aAcctSto.Class == PaymtClass.Remitt && aAcctSto.CanCreateSepaSingOrder())
			{
				nOrderType = aAcctSto.Debit ? OutboxOrderType.CancelSto : OutboxOrderType.CancelStoDirDeb;
			}

			return nOrderType;
		}


		/// <summary>
		/// Launches a new SEPA direct debit standing order setup. Will create a new SEPA standing direct debit.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void SetupStandingDirDeb(Acct aCurrentAcct)
		{
			AcctSto		aAcctSto = new AcctSto(m_aModel);

			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.Remitt;
			aAcctSto.Debit = false;

			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupStoDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// A new SEPA standing direct debit has been created, send an order.
		/// </summary>
		/// <param name="aAcctSto">The new standing direct debit.</param>
		/// <param name="nOrderFormMode">The order form mode.</param>
		public void SetupStandingDirDeb(AcctSto aAcctSto, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupStoDirDeb, nOrderFormMode);
		}


		/// <summary>
		/// Launches a new SEPA standing direct debit order setup, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void SetupStandingDirDeb(IPaymtTemplate aTemplate)
		{
			AcctSto		aAcctSto = new AcctSto(m_aModel, aTemplate, PaymtClass.Remitt, false);

			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SetupStoDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new SEPA remittance order cancellation.
		/// </summary>
		/// <param name="aPaymt">A postdated payment.</param>
		public void CancelPostdatedSingRemitt(AcctPaymt aPaymt)
		{
			OutboxOrderType		nOrderType;

			// Only remittance-class payments can be cancelled by order. Any other postdated
			// payment is just removed locally.
			if (aPaymt.Class == PaymtClass.Remitt)
			{
				nOrderType = aPaymt.Debit ? OutboxOrderType.CancelPostdatedSingSepaRemitt : OutboxOrderType.CancelPostdatedSingSepaDirDeb;
			}
			else
			{
				aPaymt.Remove();
				return;
			}

			// _SupportsOrder has already told the user the order type is not supported. The
			// payment is then dropped locally.
			if (!_SupportsOrder(aPaymt.Acct, nOrderType))
			{
				aPaymt.Remove();
				return;
			}

			// No order ID means there is nothing at the bank to refer to. The payment is kept and
			// the user is told.
			if (aPaymt.OrderID == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoPaymtOrderID"));
				return;
			}

			PaymtPanel			hPanel = new PaymtPanel(m_aModel, nOrderType);

			_ShowOrderForm(hPanel, aPaymt, nOrderType, OrderFormMode.CancelOrder);
		}


		/// <summary>
		/// Launches a new international remittance order. Will create a new international remittance.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewIntRemitt(Acct aCurrentAcct)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.NewLocalOrder);

			// International remittances start with no country and no currency, so the user has to
			// choose both.
			aAcctPaymt.Class = PaymtClass.NonEUCheck;
			aAcctPaymt.Debit = true;
			aAcctPaymt.PayeePayerCountryCode = null;
			aAcctPaymt.CurrencyCode = null;
			aAcctPaymt.Acct = aCurrentAcct;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new international remittance order, based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt template.</param>
		public void NewIntRemitt(IPaymtTemplate aTemplate)
		{
			AcctPaymt		aAcctPaymt = new AcctPaymt(m_aModel, aTemplate, PaymtClass.NonEUCheck, true);

			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;

			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new customer message order. Will create a new customer message.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewCustMsg(Acct aCurrentAcct)
		{
			// _ChooseDefaultOrderAcct has already shown a message when it returns null.
			Acct		aAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.CustMsg);

			if (aAcct == null)
			{
				return;
			}

			OrderCustMsg		aOrderCustMsg = new OrderCustMsg();
			Acct[]				vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.CustMsg);

			aOrderCustMsg.OrderingCustAcct = aAcct;

			OrderCustMsgPanel		hPanel = new OrderCustMsgPanel(m_aModel, vOrderAccts);

			_ShowOrderForm(hPanel, aOrderCustMsg, OutboxOrderType.CustMsg, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new pre-paid card load order.
		/// </summary>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewPrepaidLoad(Acct aCurrentAcct)
		{
			Acct		aAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.PrepaidLoad);

			if (aAcct == null)
			{
				return;
			}

			Acct[]						vPrepaidAccts = m_vAccts.GetOrderAccts(OutboxOrderType.PrepaidLoad);
			OrderPrepaidLoad			aOrderPrepaidLoad = new OrderPrepaidLoad(m_aModel);

			aOrderPrepaidLoad.OrderingCustAcct = aAcct;

			OrderPrepaidLoadPanel		hPanel = new OrderPrepaidLoadPanel(m_aModel, vPrepaidAccts);

			_ShowOrderForm(hPanel, aOrderPrepaidLoad, OutboxOrderType.PrepaidLoad, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new multiple SEPA remittance order. Will create a new multiple SEPA remittance.
		/// </summary>
		/// <param name="aMasterPaymt">The master paymt.</param>
		public void NewSepaMultRemitt(AcctPaymt aMasterPaymt)
		{
			// A batch order needs its master's account to open that order type. If it cannot,
			// _OpensOrder tells the user.
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.SepaMultRemitt))
			{
				return;
			}

			SepaMultRemittPanel		hPanel = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultRemitt, SepaMultRemittPanelFlags.Default);

			_ShowOrderForm(hPanel, aMasterPaymt, OutboxOrderType.SepaMultRemitt, OrderFormMode.NewOrder);
		}
		

		/// <summary>
		/// Launches a new multiple SEPA direct debit payments order. Will create a new multiple SEPA remittance.
		/// </summary>
		/// <param name="aMasterPaymt">The master paymt.</param>
		public void NewSepaMultDirDeb(AcctPaymt aMasterPaymt)
		{
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.SepaMultDirDeb))
			{
				return;
			}

			SepaMultRemittPanel		hPanel = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultDirDeb, SepaMultRemittPanelFlags.Default);

			_ShowOrderForm(hPanel, aMasterPaymt, OutboxOrderType.SepaMultDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new multiple SEPA direct debit payments order from a list of payers.
		/// </summary>
		/// <param name="vPayers">The payer list.</param>
		/// <param name="aCurrentAcct">The current account.</param>
		public void NewSepaMultDirDeb(IList<Payer> vPayers, Acct aCurrentAcct)
		{
			Acct	aAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.SepaMultDirDeb);

			if (aAcct == null)
			{
				return;
			}

			Acct[]	vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.SepaMultDirDeb);

			OrderMultPayerDirDeb	aOrder = new OrderMultPayerDirDeb(vPayers);

			aOrder.OrderingCustAcct = aAcct;

			OrderMultPayerDirDebPanel		hPanel = new OrderMultPayerDirDebPanel(m_aModel, vOrderAccts);

			_ShowOrderForm(hPanel, aOrder, OutboxOrderType.SepaMultDirDeb, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches a new multiple international remittance order. Will create a new multiple international remittance.
		/// </summary>
		/// <param name="aMasterPaymt">The master paymt.</param>
		public void NewMultIntRemitt(AcctPaymt aMasterPaymt)
		{
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.MultIntRemitt))
			{
				return;
			}

			MultIntRemittPanel		hPanel = new MultIntRemittPanel(m_aModel);

			_ShowOrderForm(hPanel, aMasterPaymt, OutboxOrderType.MultIntRemitt, OrderFormMode.NewOrder);
		}


		/// <summary>
		/// Launches the order to cancel a pay check.
		/// </summary>
		/// <param name="aPayCheck">The paycheck.</param>
		public void SignPayCheck(AcctPayCheck aPayCheck, OutboxOrderType nOrderType)
		{
			// This checks SupportsOrder, not OpensOrder, so the account only has to support the
			// order type.
			if (!_SupportsOrder(aPayCheck.Acct, nOrderType))
			{
				return;
			}

			AcctPayCheckPanel		hPanel = new AcctPayCheckPanel(m_aModel, this, nOrderType);

			_ShowOrderForm(hPanel, aPayCheck, nOrderType, OrderFormMode.CancelOrder);
		}


		/// <summary>
		/// Launches an inspector of an outgoing paycheck.
		/// </summary>
		/// <param name="aPayCheck">The paycheck.</param>
		public void ShowPayCheck(AcctPayCheck aPayCheck)
		{
			// Order type Null gives a view-only pay-check panel.
			AcctPayCheckPanel		hPanel = new AcctPayCheckPanel(m_aModel, this, OutboxOrderType.Null);

			m_aFormHost.ShowForm(hPanel, aPayCheck, FormMode.ReadOnly);
		}


		/// <summary>
		/// Shows the paymt icon help.
		/// </summary>
		/// <param name="nViewID">A view identifier.</param>
		/// <param name="vsPaymtIcons">The array of paymt icon names.</param>
		public void ShowPaymtIconHelp(ViewID nViewID, string[] vsPaymtIcons)
		{
			PaymtIconHelpPanel		hPanel = new PaymtIconHelpPanel(m_aModel, nViewID, vsPaymtIcons);

			m_aFormHost.ShowForm(hPanel, null, FormMode.ReadOnly);
		}
		#endregion




		#region Inquire orders ........................................................................................
		/// <summary>
		/// Tells whether any kind of remittance order must be offered.
		/// </summary>
		/// <returns>True if at least one remittance order must be offered.</returns>
		public bool SupportsRemitt()
		{
			return SupportsOrder(OutboxOrderType.SepaRemitt);
		}


		/// <summary>
		/// Tells whether the account supports an order type.
		/// </summary>
		/// <returns>True if the account must be supported.</returns>
		public bool SupportsOrder(OutboxOrderType nOrderType)
		{
			// This is the order of checks: the OEM flags first, then at least one visible online
			// account able to open the order.
			if (ModelOEM.NoOrders)
			{
				return false;
			}

			if (!ModelOEM.SupportsOrder(nOrderType))
			{
				return false;
			}

			// Hidden and offline accounts never make an order type available.
			foreach (Acct aAcct in m_vAccts.GetAccts(AcctTypes.ONLINE_ACCTS, true, true, AcctFlags.Visible))
			{
				if (aAcct.OpensOrder(nOrderType))
				{
					return true;
				}
			}

			return false;
		}
		#endregion




		#region Help for diagnostics and support ......................................................................
		/// <summary>
		/// Saves a trace of online actions to a file, with one click.
		/// </summary>
		/// <param name="aTrace">Particular online actions.</param>
		/// <param name="fnSaveTrace">A save function.</param>
		public void HelpSaveTrace(OnlineTrace aTrace, Action<AppEmailAttachment> fnSaveTrace)
		{
			AppEmailAttachment aAttachment = SupportEmail.CreateTraceAttachment(aTrace);
			// The confirmation text depends on whether the trace is encrypted, so the user knows
			// what leaves the app before saving.
			string			sMessage = aAttachment.IsEncrypted
									? Txt.Get("Payments_ConfirmEncryptedSave")
									: Txt.Get("Payments_ConfirmPlainTextSave");

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					fnSaveTrace(aAttachment);
				});
		}


		/// <summary>
		/// Sends a trace of online actions by e-mail.
		/// </summary>
		/// <param name="aTrace">Particular online actions.</param>
		public void HelpSendTraceByEMail(OnlineTrace aTrace)
		{
			AppEmail	aEmail = SupportEmail.CreateTraceEmail(aTrace);

			// A null e-mail means there is nothing to send. Then no confirmation is shown.
			if (aEmail == null)
			{
				return;
			}

			string		sMessage = aEmail.HasEncryptedAttachments
									? Txt.Get("Payments_ConfirmEncryptedAttachment")
									: Txt.Get("Payments_ConfirmPlainTextAttachment");

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					SendEMail(aEmail);
				});
		}


		/// <summary>
		/// Sends support e-mail text.
		/// </summary>
		/// <param name="sBodyText">The body text of the e-mail.</param>
		public void HelpSendSupportEMail(String sBodyText)
		{
			AppEmail	aEmail = SupportEmail.CreateSupportEmail(sBodyText);

			if (aEmail != null)
			{
				SendEMail(aEmail);
			}
		}


		/// <summary>
		/// Composes an e-mail.
		/// </summary>
		/// <param name="aEmail">An email description.</param>
		public void SendEMail(AppEmail aEmail)
		{
			bool					fSuccess = false;
			// A host that can compose mail itself is preferred. Otherwise the app launches the
			// system mail client.
			IFormSendMailHost		aMailFormHost = m_aFormHost as IFormSendMailHost;

			if (aMailFormHost != null)
			{
				fSuccess = aMailFormHost.SendEMail(aEmail);
			}
			else
			{
				fSuccess = App.Singleton.LaunchEMail(aEmail);
			}

			// On failure the support address is shown, so the user can still write by hand.
			if (!fSuccess)
			{
				string	sMessage = Txt.Format("Payments_SendEMailFailed", App.Singleton.Manifest.AppSupportEMail);

				m_aFormHost.ShowInfo(App.Singleton.Manifest.AppFullName, sMessage);
			}
		}
		#endregion



		#region Edit paymts ...........................................................................................
		/// <summary>
		/// Shows a paymt object.
		/// </summary>
		/// <param name="aPaymt">The paymt to inspect.</param>
		public void ShowPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return;
			}

			_ShowPaymt(aPaymt, FormMode.ReadOnlyDetail, OrderFormMode.ShowOrder);
		}


		/// <summary>
		/// Edits a paymt object.
		/// </summary>
		/// <param name="aPaymt">The paymt to edit.</param>
		public void EditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return;
			}

			AcctPaymt	aAcctPaymt = aPaymt as AcctPaymt;

			// A failed outbox remittance is turned back into a new local order and unlinked from
			// its outbox entry (OutboxOID 0) before the editor opens.
			if (aAcctPaymt != null && aAcctPaymt.IsFailedOutboxRemitt)
			{
				// BeginUpdate and EndUpdate group the two changes into one update.
				aAcctPaymt.BeginUpdate();
				aAcctPaymt.State = AcctPaymtState.NewLocalOrder;

				aAcctPaymt.OutboxOID = 0;
				aAcctPaymt.EndUpdate();
			}

			_ShowPaymt(aPaymt, FormMode.Normal, OrderFormMode.EditOrder);
		}


		/// <summary>
		/// Creates a new paymt object, by copying.
		/// </summary>
		/// <param name="aPaymt">The paymt to copy.</param>
		/// <returns>True if the payment form has been launched.</returns>
		public bool NewPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return false;
			}
			// Assigns a default account to an unparented payment, or checks the existing account.
			// Both paths show a message when they fail.
			if (!_ChooseDefaultPaymtAcct(aPaymt, aPaymt.Type))
			{
				return false;
			}

			BankingPanel	hForm = _CreatePaymtForm(aPaymt);

			if (hForm == null)
			{
				return false;
			}

			m_aFormHost.ShowForm(hForm, aPaymt, FormMode.NewDetail);

			return true;
		}


		/// <summary>
		/// Makes a new SEPA remittance payment from a QR code.
		/// </summary>
		/// <param name="sQRCode">The QR code text.</param>
		/// <returns>True if a remittance editor was launched.</returns>
		public bool NewSepaRemittFromQRCode(string sQRCode)
		{
			PaymtGrabResult		aGrabResult = PaymtGrabber.GrabQrCode(sQRCode);

			// Only a grabbed new payment opens an editor. A format error is reported, and any
			// other result returns false silently.
			if (aGrabResult.ResultCode == PaymtGrabResultCode.HasNewPaymt)
			{
				NewSepaRemitt(aGrabResult.ResultPaymt);

				return true;
			}

			if (aGrabResult.ResultCode == PaymtGrabResultCode.FormatError)
			{
				m_aFormHost.ShowInfo(null, aGrabResult.ErrorMessage);

				return false;
			}

			return false;
		}


		/// <summary>
		/// Makes a new shiny remittance payment from a QR code.
		/// </summary>
		/// <param name="sQRCode">The QR code text.</param>
		/// <returns>True if a shiny remittance editor was launched.</returns>
		public bool NewShinyRemittFromQRCode(string sQRCode)
		{
			PaymtGrabResult		aGrabResult = PaymtGrabber.GrabQrCode(sQRCode);

			if (aGrabResult.ResultCode == PaymtGrabResultCode.HasNewPaymt)
			{
				NewShinyRemitt(aGrabResult.ResultPaymt);

				return true;
			}

			if (aGrabResult.ResultCode == PaymtGrabResultCode.FormatError)
			{
				m_aFormHost.ShowInfo(null, aGrabResult.ErrorMessage);

				return false;
			}

			return false;
		}


		/// <summary>
		/// Creates a new statement entry.
		/// </summary>
		/// <param name="aAcct">The account of an empty statement entry.</param>
		/// <param name="fDebit">True if a debit entry, false for credit.</param>
		/// <returns>True if the statement editor form was launched.</returns>
		public bool NewStmtEntry(Acct aAcct, bool fDebit)
		{
			AcctStmtEntry	aStmtEntry = new AcctStmtEntry(aAcct, fDebit);

			return NewPaymt(aStmtEntry);
		}


		/// <summary>
		/// Creates a new statement entry based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt information.</param>
		/// <param name="nAcctType">The class of the statement entry.</param>
		/// <returns>True if the statement editor form was launched.</returns>
		public bool NewStmtEntry(IPaymtTemplate aTemplate, AcctTypes nAcctType)
		{
			if (aTemplate == null)
			{
				return false;
			}
			// The account type must include at least one statement-account flag. Otherwise nothing
			// opens.
			if ((nAcctType & AcctTypes.STMT_ACCTS) == 0)
			{
				return false;
			}

			Acct	aAcct = _ChooseDefaultStmtEntryAcct(null, nAcctType);

			if (aAcct == null)
			{
				return false;
			}

			AcctStmtEntry	aStmtEntry = new AcctStmtEntry(m_aModel, nAcctType, aTemplate);

			aStmtEntry.Acct = aAcct;

			BankingPanel	hForm = new StmtEntryPanel(aStmtEntry, this);

			if (hForm == null)
			{
				return false;
			}

			m_aFormHost.ShowForm(hForm, aStmtEntry, FormMode.NewDetail);

			return true;
		}


		/// <summary>
		/// Creates a new online paymt order.
		/// </summary>
		/// <param name="aAcct">The account of an empty paymt order.</param>
		/// <param name="fDebit">True if a debit entry, false for credit.</param>
		/// <returns>True if the order editor form was launched.</returns>
		public bool NewAcctPaymt(Acct aAcct, bool fDebit)
		{
			AcctPaymt	aAcctPaymt = new AcctPaymt(aAcct, fDebit);

			return NewPaymt(aAcctPaymt);
		}


		/// <summary>
		/// Creates a new online paymt order based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt information.</param>
		/// <param name="nClass">The class of the statement entry.</param>
		/// <param name="fDebit">True if a debit entry, false for credit.</param>
		/// <returns>True if the order editor form was launched.</returns>
		public bool NewAcctPaymt(IPaymtTemplate aTemplate, PaymtClass nClass, bool fDebit)
		{
			AcctPaymt	aAcctPaymt = new AcctPaymt(m_aModel, aTemplate, nClass, fDebit);

			return NewPaymt(aAcctPaymt);
		}


		/// <summary>
		/// Creates a new standing order.
		/// </summary>
		/// <param name="aAcct">The account of an empty standing order.</param>
		/// <param name="fDebit">True if a debit entry, false for credit.</param>
		/// <returns>True if the standing order editor form was launched.</returns>
		public bool NewAcctSto(Acct aAcct, bool fDebit)
		{
			AcctSto		aAcctSto = new AcctSto(aAcct, fDebit);
				
			return NewPaymt(aAcctSto);
		}


		/// <summary>
		/// Creates a new standing order based on a paymt template.
		/// </summary>
		/// <param name="aTemplate">A paymt information.</param>
		/// <param name="nClass">The class of the standing order.</param>
		/// <param name="fDebit">True if a debit entry, false for credit.</param>
		/// <returns>True if the standing order editor form was launched.</returns>
		public bool NewAcctSto(IPaymtTemplate aTemplate, PaymtClass nClass, bool fDebit)
		{
			AcctSto		aAcctSto = new AcctSto(m_aModel, aTemplate, nClass, fDebit);

			return NewPaymt(aAcctSto);
		}


		/// <summary>
		/// Tells whether a paymt can be edited in a paymt editor panel.
		/// </summary>
		/// <param name="aPaymt">The paymt to edit.</param>
		/// <returns>True if the paymt can be edited.</returns>
		public static bool CanEditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return false;
			}

			switch (aPaymt.Type)
			{
				case PaymtType.AcctPaymt:
				case PaymtType.OutboxOrder:
				{
					AcctPaymt	aAcctPaymt = aPaymt as AcctPaymt;

					// A payment that is part of a batch is editable only while it is local. A
					// failed outbox remittance does not make it editable.
					if (aAcctPaymt.IsBatchSlave)
					{
						return aAcctPaymt.IsLocal;
					}

					return aAcctPaymt.IsLocal || aAcctPaymt.IsFailedOutboxRemitt;
				}

				case PaymtType.AcctSto:
				case PaymtType.AutoAcctSto:
					return (aPaymt as AcctSto).IsEditable;

				case PaymtType.AcctStmtEntry:
					return true;

				default:
					return false;
			}
		}


		/// <summary>
		/// Edits a split statement entry in a split panel editor.
		/// </summary>
		/// <param name="aSplitEntry">The split statement entry to edit.</param>
		public void EditSplit(AcctStmtEntry aSplitEntry)
		{
			if (aSplitEntry == null)
			{
				return;
			}

			AcctStmtEntrySplitSlaves	aSplitSlaves = new AcctStmtEntrySplitSlaves(aSplitEntry);

			// The flag is true when the master entry is not yet split. The panel then starts a new
			// split rather than editing an existing one.
			SplitPanel		hForm = new SplitPanel(m_aModel, this, aSplitSlaves.MasterEntry.Split == AcctStmtEntrySplit.Null);

			m_aFormHost.ShowForm(hForm, aSplitSlaves, FormMode.Normal);
		}


		/// <summary>
		/// Opens the batch remitt order editor for a batch of remittances.
		/// </summary>
		/// <param name="vPaymts">The paymt templates to copy from.</param>
		/// <returns>The AcctPaymt object assigned to the order, or null if cancelled.</returns>
		public AcctPaymt SendBatch(ModelObjectList vPaymts)
		{
			AcctPaymt	aMasterPaymt = BatchOrders.ObtainBatchOrder(vPaymts, false);

			// A null master means the selection could not be made into a batch.
			if (aMasterPaymt == null)
			{
				m_aFormHost.ShowAlert(null, Txt.Get("Payments_CannotCreateBatch"));

				return null;
			}

			// Only these three batch types get an editor. For any other type the master is still
			// returned, but no form is shown.
			switch (aMasterPaymt.DeriveOrderType())
			{
				case OutboxOrderType.SepaMultRemitt:
					NewSepaMultRemitt(aMasterPaymt);
					break;

				case OutboxOrderType.SepaMultDirDeb:
					NewSepaMultDirDeb(aMasterPaymt);
					break;

				case OutboxOrderType.MultIntRemitt:
					NewMultIntRemitt(aMasterPaymt);
					break;
			}

			return aMasterPaymt;
		}


		/// <summary>
		/// Opens the batch export panel for a batch remittance order.
		/// </summary>
		/// <param name="aMasterPaymt">The master paymt.</param>
		/// <param name="nBatchFormat">The batch format for file export.</param>
		public void ExportBatch(AcctPaymt aMasterPaymt, BatchFormat nBatchFormat)
		{
			BankingPanel	hPanel = null;

			switch (nBatchFormat)
			{
				case BatchFormat.PAIN001:
				case BatchFormat.PAIN008:
					hPanel = new SepaExportPanel(m_aModel, nBatchFormat);
					break;

				case BatchFormat.DTAZV:
					hPanel = new DtazvExportPanel(m_aModel);
					break;
			}

			if (hPanel != null)
			{
				m_aFormHost.ShowForm(hPanel, aMasterPaymt, FormMode.Normal);
			}
		}


		/// <summary>
		/// Makes a batch order for a remittance slave paymt.
		/// </summary>
		/// <param name="vPaymts">The paymts.</param>
		/// <param name="fnOnCompletion">A function for handling return of the master batch set.</param>
		public void MakeBatches(ICollection vPaymts, Action<ModelObjectList> fnOnCompletion)
		{
			// The batches are made only after the user confirms. fnOnCompletion is not called if
			// the user declines.
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_MakeBatchesConfirm"),
				delegate
				{
					ModelObjectList		vMasterPaymts = BatchOrders.MakeBatches(vPaymts, false);

					// As many masters as inputs means nothing was grouped. For example, 4 payments
					// giving 4 results is refused, while 4 giving 2 is passed on.
					if (vMasterPaymts.Count == vPaymts.Count)
					{
						m_aFormHost.ShowAlert(null, Txt.Get("Payments_MakeBatchesInvalid"),
											delegate
											{
												fnOnCompletion(null);
											});
						return;
					}

					fnOnCompletion(vMasterPaymts);
				});
		}


		/// <summary>
		/// Breaks a batch order back into its remittance slaves.
		/// </summary>
		/// <param name="vBatchPaymts">The master paymts.</param>
		/// <param name="fnAfter">A function to perform after running.</param>
		public void BreakBatch(ModelObjectList vBatchPaymts, Action<ModelObjectList> fnAfter)
		{
			if (!BatchOrders.CanBreakBatch(vBatchPaymts))
			{
				return;
			}

			bool fHasSlaves = false;
			foreach(AcctPaymt aBatch in vBatchPaymts)
			{
				// Breaking a batch asks first only when some batch is past the new local state.
				// Batches that are all new local orders break at once.
				if (aBatch.State != AcctPaymtState.NewLocalOrder)
				{
					fHasSlaves = true;
					break;
				}
			}

			if (fHasSlaves)
			{
				m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmBreakBatch"),
						delegate { _ConfirmedBreakBatch(vBatchPaymts, fnAfter); });
			}
			else
			{
				_ConfirmedBreakBatch(vBatchPaymts, fnAfter);
			}

		}

		void _ConfirmedBreakBatch(ModelObjectList vBatchPaymts, Action<ModelObjectList> fnAfter)
		{
			ModelObjectList		vSlavePaymts = BatchOrders.BreakBatch(vBatchPaymts);

			if (fnAfter != null)
			{
				fnAfter(vSlavePaymts);
			}
		}
		#endregion




		#region Do something bulky ....................................................................................
		/// <summary>
		/// Performs confirmation checks and submits a set of paymt orders to the outbox.
		/// </summary>
		/// <param name="vPaymts"></param>
		public void BulkSubmit(IEnumerable<AcctPaymt> vPaymts)
		{
			int		nPaymts = 0;
			int		nAccts = 0;
			decimal	dSum = 0;
			Acct	aLastAcct = null;

			string	sCurrencyCode = WorldInfo.DefaultCurrencyCode;
			string	sMessage;

			// vPaymts is enumerated here and again inside the confirmation, so it has to give the
			// same items both times.
			foreach (AcctPaymt aPaymt in vPaymts)
			{
				nPaymts++;
				// Amounts are added as absolute values in the default currency, so credits do not
				// cancel debits. For example, -100 and +50 show as 150.
				dSum += Math.Abs(aPaymt.DecValueInCurrency(sCurrencyCode));

				// Only a change from the previous item counts as a new account. The count is exact
				// only when payments come grouped by account; the order A, B, A counts 3.
				if (aPaymt.Acct != aLastAcct)
				{
					nAccts++;
					aLastAcct = aPaymt.Acct;
				}
			}

			// The three confirmation texts are for one payment, several payments from one account,
			// and several accounts.
			if (nPaymts == 1)
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitSingle", dSum, sCurrencyCode);
			}
			else if (nAccts == 1)
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMulti", nPaymts, dSum, sCurrencyCode);
			}
			else
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMultiAcct", nPaymts, nAccts, dSum, sCurrencyCode);
			}

			m_aFormHost.ShowConfirm(Txt.Get("Payments_ConfirmBulkSubmitTitle"), sMessage,
				delegate
				{
					OutboxOrder[]		vOrders = BulkOrders.BulkSubmitOrder(m_aModel, vPaymts);

					Banking.SendOrders(m_aFormHost, vOrders);
				});
		}
		

		/// <summary>
		/// Performs confirmation checks and turns a set of standing orders into paymts.
		/// </summary>
		/// <param name="vStos"></param>
		public void BulkMakePaymts(ICollection vStos)
		{
			// When CanMakePaymts refuses, nothing is shown and no payments are made.
			if (!AcctStos.CanMakePaymts(vStos))
			{
				return;
			}

			string	sMessage;

			if (vStos.Count == 1)
			{
				sMessage = Txt.Get("Payments_ConfirmBulkMakePaymtsOne");
			}
			else
			{
				sMessage = Txt.Format("Payments_ConfirmBulkMakePaymtsMany", vStos.Count);
			}

			m_aFormHost.ShowConfirm(Txt.Get("Payments_ConfirmBulkMakePaymtsTitle"), sMessage,
				delegate
				{
					AcctStos.MakePaymts(vStos);
				});
		}
		#endregion



		#region Ask for mass deletion .................................................................................
		/// <summary>
		/// Deletes a statement entry.
		/// </summary>
		/// <param name="aStmtEntry">A statement entry.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteStmtEntry(AcctStmtEntry aStmtEntry, Action fnDeleted = null)
		{
			ModelObjectList		vStmtEntries = new ModelObjectList(1);

			vStmtEntries.Add(aStmtEntry);

			DeleteStmtEntries(vStmtEntries, fnDeleted);
		}


		/// <summary>
		/// Deletes statement entries.
		/// </summary>
		/// <param name="vStmtEntries">Statement entries.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteStmtEntries(ModelObjectList vStmtEntries, Action fnDeleted = null)
		{
			int						nEntries	= vStmtEntries.Count;
			AcctStmtEntrySplit		nSplit;

			// Deleting only part of a split or batch is refused. nSplit reports which kinds of
			// split entries are in the selection, for the text below.
			if (AcctStmt.ContainsPartialSplits(vStmtEntries, out nSplit))
			{
				m_aFormHost.ShowAlert(null, Txt.Get("Payments_ErrorDeletePartialSplit"));
				return;
			}

			string					sMessage;

			if (nEntries == 1)
			{
				sMessage = Txt.Get("Payments_ConfirmDeleteStmtEntry");
			}
			else
			{
				sMessage = Txt.Format("Payments_ConfirmDeleteStmtEntries", nEntries);
			}

			// Extra warnings are added to the text when split slaves or batch slaves will go too.
			if ((nSplit & AcctStmtEntrySplit.Slave) != 0)
			{
				sMessage += " " + Txt.Get("Payments_ConfirmDeleteSplitSlaves");
			}
			if ((nSplit & AcctStmtEntrySplit.BatchSlave) != 0)
			{
				sMessage += "\r\n\r\n" + Txt.Get("Payments_ConfirmDeleteBatchSlaves");
			}

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					// Entries are grouped by the statement they belong to, so each statement
					// removes its own entries in one call.
					foreach (Acct aAcct in m_aModel.Accts)
					{
						AcctStmt	aStmt = aAcct.Stmt;

						if (aStmt != null)
						{
							ModelObjectList	vStmtEntriesForAcct = new ModelObjectList();

							foreach (AcctStmtEntry aStmtEntry2 in vStmtEntries)
							{
								if (aStmtEntry2.Stmt == aStmt)
								{
									vStmtEntriesForAcct.Add(aStmtEntry2);
								}
							}

							if (vStmtEntriesForAcct.Count > 0)
							{
								aStmt.RemoveStmtEntries(vStmtEntriesForAcct);
							}
						}
					}

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes a standing order.
		/// </summary>
		/// <param name="aSto">A standing order.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteStandingOrder(AcctSto aSto, Action fnDeleted = null)
		{
			string	sMessage;

			// Only the state bits under StateMask choose the text. Unknown states get the local
			// text.
			switch (aSto.State & AcctStoState.StateMask)
			{
				case AcctStoState.Null:
				case AcctStoState.New:
				case AcctStoState.SubmittedNew:
				default:
					sMessage = Txt.Get("Payments_ConfirmDeleteLocalSto");
					break;

				case AcctStoState.Online:
				case AcctStoState.Cancelled:
				case AcctStoState.TobeCancelled:
				case AcctStoState.TobeModified:
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlineSto");
					break;

				case AcctStoState.Automatic:
					sMessage = Txt.Get("Payments_ConfirmDeleteAutoSto");
					break;
			}

			m_aFormHost.ShowConfirm(aSto.Caption, sMessage,
				delegate
				{
					aSto.Remove();

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some standing orders.
		/// </summary>
		/// <param name="vObjectList">An object list of standing orders.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteStandingOrders(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int			nDeleteStos = vObjectList.Count;

			if (nDeleteStos == 0)
			{
				return;
			}
			if (nDeleteStos == 1)
			{
				DeleteStandingOrder((AcctSto)vObjectList[0], fnDeleted);
				return;
			}

			string		sMessage = Txt.Format("Payments_ConfirmDeleteLocalStos", nDeleteStos);

			foreach (AcctSto aSto in vObjectList)
			{
				// A standing order with neither the New nor the Automatic flag makes the whole
				// selection use the online warning.
				if ((aSto.State & (AcctStoState.New | AcctStoState.Automatic)) == 0)
				{
					sMessage = Txt.Format("Payments_ConfirmDeleteOnlineStos", nDeleteStos);
					break;
				}
			}

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					Util.RemoveList(vObjectList);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes a asset.
		/// </summary>
		/// <param name="aAsset">A asset.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAsset(AcctAsset aAsset, Action fnDeleted = null)
		{
			ModelObjectList		vList = new ModelObjectList(aAsset);

			DeleteAssets(vList, fnDeleted);
		}


		/// <summary>
		/// Deletes some assets.
		/// </summary>
		/// <param name="vAssets">Some assets.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAssets(ModelObjectList vAssets, Action fnDeleted = null)
		{
			int		nAssets = vAssets.Count;

			if (nAssets == 0)
			{
				return;
			}

			bool	fOnline = false;

			foreach (AcctAsset aAsset in vAssets)
			{
				// One asset of an online account is enough to use the online wording for the whole
				// selection.
				if (aAsset.Acct.IsOnlineAccount)
				{
					fOnline = true;
					break;
				}
			}

			string		sMessage;

			if (nAssets == 1)
			{
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeleteAssetOnline")
									: Txt.Get("Payments_ConfirmDeleteAssetOffline");
			}
			else
			{
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeleteAssetsOnline", nAssets)
									: Txt.Format("Payments_ConfirmDeleteAssetsOffline", nAssets);
			}

			DeleteObjects(vAssets, sMessage, fnDeleted);
		}


		/// <summary>
		/// Deletes a portf item.
		/// </summary>
		/// <param name="aPortfItem">A portf item.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePortfItem(AcctPortfItem aPortfItem, Action fnDeleted = null)
		{
			ModelObjectList		vList = new ModelObjectList(1);

			vList.Add(aPortfItem);

			DeletePortfItems(vList, fnDeleted);
		}


		/// <summary>
		/// Deletes some portf items.
		/// </summary>
		/// <param name="vPortfItems">Some portf items.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePortfItems(ModelObjectList vPortfItems, Action fnDeleted = null)
		{
			int		nPortfItems = vPortfItems.Count;

			if (nPortfItems == 0)
			{
				return;
			}

			bool	fOnline = false;

			foreach (AcctPortfItem aPortfItem in vPortfItems)
			{
				if (aPortfItem.Acct.IsOnlineAccount)
				{
					fOnline = true;
					break;
				}
			}

			string		sMessage;

			if (nPortfItems == 1)
			{
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeletePortfItemOnline")
									: Txt.Get("Payments_ConfirmDeletePortfItemOffline");
			}
			else
			{
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeletePortfItemsOnline", nPortfItems)
									: Txt.Format("Payments_ConfirmDeletePortfItemsOffline", nPortfItems);
			}

			DeleteObjects(vPortfItems, sMessage, fnDeleted);
		}


		/// <summary>
		/// Deletes a bank contact. The bank contact must not have an account attached.
		/// </summary>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteContact(OnlineContact aContact, Action fnDeleted = null)
		{
			string	sMessage = aContact.SecurityMediaType == OnlineContactSecurityMediaType.CryptoKeyFile
								? Txt.Get("Payments_ConfirmDeleteContactWithKeyFile")
								: Txt.Get("Payments_ConfirmDeleteContact");

			m_aFormHost.ShowConfirm(aContact.ContactName, sMessage,
				delegate
				{
					m_aModel.Contacts.Remove(aContact);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some bank contacts. The bank contacts must not have accounts attached.
		/// </summary>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteContacts(IList<OnlineContact> vContacts, Action fnDeleted = null)
		{
			int		nContacts = vContacts.Count;

			if (nContacts == 0)
			{
				return;
			}
			if (nContacts == 1)
			{
				DeleteContact(vContacts[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteContacts", nContacts),
				delegate
				{
					foreach (OnlineContact aContact in vContacts)
					{
						m_aModel.Contacts.Remove(aContact);
					}

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes an account.
		/// </summary>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAcct(Acct aAcct, Action fnDeleted = null)
		{
			string	sMessage = Txt.Get("Payments_ConfirmDeleteAcct");

			// The extra text is added only when accounts are added automatically and the account
			// has a bank contact.
			if (!m_aModel.Settings.DoNotAutoAddAccts && aAcct.Contact != null)
			{
				sMessage += Txt.Get("Payments_ConfirmDeleteAcctExtraInfo");
			}

			m_aFormHost.ShowConfirm(aAcct.Caption, sMessage,
				delegate
				{
					aAcct.Remove();

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some accounts.
		/// </summary>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAccts(Acct[] vAccts, Action fnDeleted = null)
		{
			int		nAccts = vAccts.Length;

			if (nAccts == 0)
			{
				return;
			}
			if (nAccts == 1)
			{
				DeleteAcct(vAccts[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAccts"),
				delegate
				{
					m_vAccts.RemoveList(vAccts);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Hides an account.
		/// </summary>
		/// <param name="aAcct">The account to hide.</param>
		/// <param name="fnHidden">The account hidden action.</param>
		public void HideAcct(Acct aAcct, Action fnHidden = null)
		{
			string	sMessage = Txt.Format("Payments_ConfirmHideAcct", aAcct.AcctDisplayName);

			m_aFormHost.ShowConfirm(aAcct.Caption, sMessage,
				delegate
				{
					aAcct.HideAcct(true);

					if (fnHidden != null)
					{
						fnHidden();
					}
				});
		}


		/// <summary>
		/// Deletes an account group.
		/// </summary>
		/// <param name="aAcctGroup">An account group.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAcctGroup(AcctGroup aAcctGroup, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroup"),
				delegate
				{
					m_aModel.Groups.Remove(aAcctGroup);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some account groups.
		/// </summary>
		/// <param name="vAcctGroups">An array of account groups.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAcctGroups(AcctGroup[] vAcctGroups, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroups"),
				delegate
				{
					m_aModel.Groups.RemoveList(vAcctGroups);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some account list items.
		/// </summary>
		/// <param name="vAcctChoices">An array of account list items.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteAcctChoices(AcctChoice[] vAcctChoices, Action fnDeleted = null)
		{
			List<Acct>			vAcct = new List<Acct>();
			List<AcctChoice>	vNonAcct = new List<AcctChoice>();

			foreach (AcctChoice aItem in vAcctChoices)
			{
				if (aItem.ChoiceType == AcctChoiceType.Account)
				{
					vAcct.Add((Acct)aItem);
				}
				else
				{
					vNonAcct.Add(aItem);
				}
			}

			// A selection that holds only accounts takes the account deletion path and its
			// confirmation texts.
			if (vNonAcct.Count == 0)
			{
				DeleteAccts(vAcct.ToArray(), fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAcctChoices"),
				delegate
				{
					// Removing accounts and other choices inside one update.
					m_vAccts.BeginUpdate();

					m_vAccts.RemoveList(vAcct);

					foreach (AcctChoice aItem in vNonAcct)
					{
						aItem.Remove();
					}

					m_vAccts.EndUpdate();

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some paymts.
		/// </summary>
		/// <param name="vObjectList">An object list of paymts.</param>
		public void DeletePayments(ModelObjectList vObjectList)
		{
			string	sMessage = Txt.Get("Payments_ConfirmDeleteLocalPaymts");

			foreach (AcctPaymt aPaymt in vObjectList)
			{
				if (!aPaymt.IsLocal)
				{
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlinePaymts");
				}
			}

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					AcctPaymts.DeletePaymts(m_aModel, vObjectList);
				});
		}


		/// <summary>
		/// Deletes a payee.
		/// </summary>
		/// <param name="aPayee">A payee.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePayee(Payee aPayee, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aPayee.Name, Txt.Get("Payments_ConfirmDeletePayee"),
				delegate
				{
					m_aModel.Payees.Remove(aPayee);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some payees.
		/// </summary>
		/// <param name="vPayees">An array of payees.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePayees(Payee[] vPayees, Action fnDeleted = null)
		{
			int		nPayees = vPayees.Length;

			if (nPayees == 0)
			{
				return;
			}
			if (nPayees == 1)
			{
				DeletePayee(vPayees[0], fnDeleted);
				return;
			}

			string	sMessage = Txt.Format("Payments_ConfirmDeletePayees", nPayees);

			m_aFormHost.ShowConfirm(null, sMessage,
				delegate
				{
					m_aModel.Payees.RemoveList(vPayees);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes a payer.
		/// </summary>
		/// <param name="aPayer">A payer.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePayer(Payer aPayer, Action fnDeleted = null)
		{
			DeleteObject(aPayer, Txt.Get("Payments_ConfirmDeletePayer"), fnDeleted);
		}


		/// <summary>
		/// Deletes some payers.
		/// </summary>
		/// <param name="vPayers">An object list of payers.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeletePayers(ModelObjectList vPayers, Action fnDeleted = null)
		{
			int		nPayers = vPayers.Count;

			if (nPayers == 0)
			{
				return;
			}
			if (nPayers == 1)
			{
				DeletePayer((Payer)vPayers[0], fnDeleted);
				return;
			}

			DeleteObjects(vPayers, Txt.Format("Payments_ConfirmDeletePayers", nPayers), fnDeleted);
		}


		/// <summary>
		/// Deletes some categories.
		/// </summary>
		/// <param name="vCats">An array of categories.</param>
		/// <param name="fnDeleted">The deleted action.</param>
		public void DeleteCategories(IList<Category> vCats, Action fnDeleted = null)
		{
			if (vCats.Count == 0)
			{
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteCategories"),
				delegate
				{
					Categories	aModelCategories = m_aModel.Categories;

					aModelCategories.BeginUpdate();

					foreach (Category aCat in vCats)
					{
						aModelCategories.DeleteCategory(aCat);
					}

					aModelCategories.EndUpdate();

					fnDeleted?.Invoke();
				});
		}
			

		/// <summary>
		/// Deletes all categories of the current catalog.
		/// </summary>
		public void DeleteAllCategories()
		{
			Categories	aModelCategories = m_aModel.Categories;

			if (aModelCategories == null || aModelCategories.Count == 0)
			{
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAllCategories"),
				delegate
				{
					aModelCategories.DeleteAllCategories();
				});
		}


		/// <summary>
		/// Processes all online payments for categorization.
		/// </summary>
		public void ApplyCategories()
		{
			Categories		aModelCategories = m_aModel.Categories;

			if (aModelCategories == null || aModelCategories.Count == 0)
			{
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmApplyCategories"),
				delegate
				{
					m_aModel.CategorizeAll();
				});
		}


		/// <summary>
		/// Resets the categories.
		/// </summary>
		/// <param name="aCatalog">A category catalog, or null to reset to default categories.</param>
		public void ResetCategories(CategoryCatalog aCatalog)
		{
			Categories		aModelCategories = m_aModel.Categories;

			if (aModelCategories == null)
			{
				return;
			}

			// An empty category set is reset without asking, because nothing would be lost.
			if (aModelCategories.Count > 0)
			{
				string				sCaption = Txt.Get("Payments_CategoryCatalog");
				string				sCatalogCaption = aCatalog?.Caption;

				// The catalog name is added to the title only when there is one. A null catalog
				// resets to the default categories.
				if (!string.IsNullOrEmpty(sCatalogCaption))
				{
					sCaption += ": " + sCatalogCaption;
				}

				string				sMessage = Txt.Format("Payments_ConfirmResetCategories", sCatalogCaption);

				m_aFormHost.ShowConfirm(sCaption, sMessage,
					delegate
					{
						aModelCategories.ResetCategories(aCatalog);
					});
				return;
			}

			aModelCategories.ResetCategories(aCatalog);
		}
		#endregion



		#region Do delete actions .....................................................................................
		/// <summary>
		/// Deletes a file object.
		/// </summary>
		/// <param name="aFile">The file.</param>
		/// <param name="fnDeleted">The file deleted action.</param>
		public void DeleteFile(AcctFile aFile, Action fnDeleted = null)
		{
			ModelObjectList		vObjectList = new ModelObjectList(1);

			vObjectList.Add(aFile);

			DeleteFiles(vObjectList, fnDeleted);
		}


		/// <summary>
		/// Deletes some file objects.
		/// </summary>
		/// <param name="vFiles">An object list of file objects.</param>
		/// <param name="fnDeleted">The file objects deleted action.</param>
		public void DeleteFiles(ModelObjectList vFiles, Action fnDeleted = null)
		{
			int		nFiles = vFiles.Count;

			if (nFiles == 0)
			{
				return;
			}

			bool		fOnline = false;

			foreach (AcctFile aFile in vFiles)
			{
				// Any file that is not a logo counts as online content and gets the stronger
				// warning.
				if (aFile.FileType != AcctFileType.Logos)
				{
					fOnline = true;
					break;
				}
			}

			string		sMessage;

			if (nFiles == 1)
			{
				sMessage = fOnline ? Txt.Get("Payments_ConfirmDeleteFileOnline")
									: Txt.Get("Payments_ConfirmDeleteFileOffline");
			}
			else
			{
				sMessage = fOnline ? Txt.Format("Payments_ConfirmDeleteFilesOnline", nFiles)
									: Txt.Format("Payments_ConfirmDeleteFilesOffline", nFiles);
			}

			DeleteObjects(vFiles, sMessage, fnDeleted);
		}


		/// <summary>
		/// Deletes an outbox order.
		/// </summary>
		/// <param name="aOutboxOrder">The outbox order.</param>
		/// <param name="fnDeleted">The outbox order deleted action.</param>
		public void DeleteOutboxOrder(OutboxOrder aOutboxOrder, Action fnDeleted = null)
		{
			m_aFormHost.ShowConfirm(aOutboxOrder.Caption, Txt.Get("Payments_ConfirmDeleteOutboxOrder"),
				delegate
				{
					aOutboxOrder.Outbox.DeleteOrder(aOutboxOrder);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some outbox orders.
		/// </summary>
		/// <param name="vOutboxOrders">An object list of outbox orders.</param>
		/// <param name="fnDeleted">The file objects deleted action.</param>
		public void DeleteOutboxOrders(ModelObjectList vOutboxOrders, Action fnDeleted = null)
		{
			int		nOutboxOrders = vOutboxOrders.Count;

			if (nOutboxOrders == 0)
			{
				return;
			}
			if (nOutboxOrders == 1)
			{
				DeleteOutboxOrder((OutboxOrder)vOutboxOrders[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteOutboxOrders", nOutboxOrders),
				delegate
				{
					m_aModel.Outbox.DeleteOrders(vOutboxOrders);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Discards a downloaded result file from the download cache.
		/// </summary>
		/// <param name="aFile">An account file object that contains a download.</param>
		/// <param name="fnDiscarded">The action to run after discarding the download.</param>
		public void DiscardDownload(AcctFile aFile, Action fnDiscarded = null)
		{
			// Files whose download cannot be discarded are ignored without a message.
			if (!aFile.CanDiscardDownload)
			{
				return;
			}

			m_aFormHost.ShowConfirm(aFile.FileTitle, Txt.Get("Payments_ConfirmDiscardDownload"),
				delegate
				{
					aFile.DiscardDownload();

					if (fnDiscarded != null)
					{
						fnDiscarded();
					}
				});
		}


		/// <summary>
		/// Discards some downloaded result files from the download cache.
		/// </summary>
		/// <param name="vObjectList">An object list of account file objects that contain downloads.</param>
		/// <param name="fnDeleted">The action to run after discarding the download.</param>
		public void DiscardDownloads(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int		nObjects = vObjectList.Count;

			if (nObjects == 0)
			{
				return;
			}
			if (nObjects == 1)
			{
				DiscardDownload((AcctFile)vObjectList[0], fnDeleted);
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Get("Payments_ConfirmDiscardDownloads"),
				delegate
				{
					ModelObjectList.ForEach(vObjectList, aModelObject => (aModelObject as AcctFile).DiscardDownload());

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes a filter.
		/// </summary>
		/// <param name="sFilterName">The filter name.</param>
		/// <param name="fnDeleted">The filter deleted action.</param>
		public void DeleteFilter(string sFilterName, Action fnDeleted = null)
		{
			if (!m_aModel.Filters.CanDeleteFilter(sFilterName))
			{
				return;
			}

			m_aFormHost.ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteFilter", sFilterName),
				delegate
				{
					// fnDeleted runs only when the filter model reports that the deletion
					// happened.
					if (m_aModel.Filters.DeleteFilter(sFilterName) && fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}
		#endregion



		#region Delete Model Object ...................................................................................
		/// <summary>
		/// Deletes a model object.
		/// </summary>
		/// <param name="aObject">The model object to delete.</param>
		/// <param name="sConfirmMessage">A message asking for confirmation.</param>
		/// <param name="fnDeleted">A completion methode to call after the method.</param>
		public void DeleteObject(ModelObject aObject, string sConfirmMessage, Action fnDeleted = null)
		{
			if (aObject == null)
			{
				return;
			}
			// A null message falls back to the generic confirmation, with the object's caption as
			// the title.
			if (sConfirmMessage == null)
			{
				sConfirmMessage = Txt.Get("Payments_ConfirmDeleteObject");
			}

			m_aFormHost.ShowConfirm(aObject.Caption, sConfirmMessage,
				delegate
				{
					aObject.Remove();

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}


		/// <summary>
		/// Deletes some model object.
		/// </summary>
		/// <param name="vObjectList">A list of objects to delete.</param>
		/// <param name="sConfirmMessage">A message asking for confirmation.</param>
		/// <param name="fnDeleted">A completion methode to call after the method.</param>
		public void DeleteObjects(IList<ModelObject> vObjectList, string sConfirmMessage, Action fnDeleted = null)
		{
			int		nObjects = vObjectList.Count;

			if (nObjects == 0)
			{
				return;
			}
			// One object goes through DeleteObject, so it gets its caption as the title. A null
			// message is replaced there by the singular generic text.
			if (nObjects == 1)
			{
				DeleteObject(vObjectList[0], sConfirmMessage, fnDeleted);
				return;
			}
			if (sConfirmMessage == null)
			{
				sConfirmMessage = Txt.Format("Payments_ConfirmDeleteObjects", nObjects);
			}

			m_aFormHost.ShowConfirm(null, sConfirmMessage,
				delegate
				{
					Util.RemoveList(vObjectList);

					if (fnDeleted != null)
					{
						fnDeleted();
					}
				});
		}
		#endregion ....................................................................................................



		#region Create order view .....................................................................................
		void _NewPaymtOrder(AcctPaymt aAcctPaymt, OutboxOrderType nOrderType, OrderFormMode nMode = OrderFormMode.NewOrder)
		{
			// Unparented payments get a default order account. Existing ones must be able to open
			// the order type on their own account.
			if (!_ChooseDefaultOrderAcct(aAcctPaymt, nOrderType))
			{
				return;
			}

			PaymtPanel		hPanel = new PaymtPanel(m_aModel, nOrderType);

			_ShowOrderForm(hPanel, aAcctPaymt, nOrderType, nMode);
		}


		void _NewShinyRemittOrder(OrderShinyRemitt aShinyRemitt, Payee aSelectPayee = null)
		{
			Acct	aAcct = aShinyRemitt.OrderingCustAcct;

			// With no account given, the session's single account is tried, so the default choice
			// can still work.
			if (aAcct == null)
			{
				aAcct = ModelSession.Singleton.SingleAcct;
			}

			Acct	aShinyAcct = OrderShinyRemitt.ChooseDefaultOrderAcct(m_vAccts, aAcct);

			if (aShinyAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoShinyRemittAccts") + Txt.Get("Payments_Clue"));
				return;
			}

			// The ordering account is always replaced by the chosen shiny-capable account.
			aShinyRemitt.OrderingCustAcct = aShinyAcct;

			BankingPanel		hPanel = new ShinyRemittPanel(m_aModel, aSelectPayee);
			OrderFormMode		nMode = OrderFormMode.NewOrder;

			// Shiny remittances are sent as plain SEPA remittance orders. Only the panel is
			// different.
			_ShowOrderForm(hPanel, aShinyRemitt, OutboxOrderType.SepaRemitt, nMode);
		}


		void _NewSetupStandingOrder(AcctSto aAcctSto, OutboxOrderType nOrderType, OrderFormMode nMode = OrderFormMode.NewOrder)
		{
			if (!_ChooseDefaultOrderAcct(aAcctSto, nOrderType))
			{
				return;
			}

			StandingOrderPanel		hPanel = new StandingOrderPanel(m_aModel, nOrderType);

			_ShowOrderForm(hPanel, aAcctSto, nOrderType, nMode);
		}


		bool _ChooseDefaultPaymtAcct(Paymt aPaymt, PaymtType nPaymtType)
		{
			// Only an object with no parent gets a default account. An existing one must support
			// the payment type on its own account.
			if (aPaymt.Parent == null)
			{
				Acct		aAcct = _ChooseDefaultPaymtAcct(aPaymt.Acct, nPaymtType);

				if (aAcct == null)
				{
					return false;
				}

				aPaymt.Acct = aAcct;
			}
			else if (!_SupportsPaymtType(aPaymt.Acct, nPaymtType))
			{
				return false;
			}

			return true;
		}


		Acct _ChooseDefaultPaymtAcct(Acct aCurrentAcct, PaymtType nPaymtType)
		{
			if (aCurrentAcct == null)
			{
				// With no account given, the session's single account is the starting point for
				// the default choice.
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			}

			Acct	aAcct = m_vAccts.ChooseDefaultPaymtAcct(nPaymtType, aCurrentAcct);

			if (aAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorNoPaymtAccts"));
			}

			return aAcct;
		}


		Acct _ChooseDefaultStmtEntryAcct(Acct aCurrentAcct, AcctTypes nAcctType)
		{
			if (aCurrentAcct == null)
			{
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			}

			Acct	aAcct = m_vAccts.ChooseDefaultStmtEntryAcct(nAcctType, aCurrentAcct);

			if (aAcct == null)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorNoPaymtAccts"));
			}

			return aAcct;
		}


		bool _SupportsPaymtType(Acct aAcct, PaymtType nPaymtType)
		{
			bool	fSupports = false;

			if (aAcct != null)
			{
				switch (nPaymtType)
				{
					case PaymtType.AcctPaymt:
					case PaymtType.OutboxOrder:
						fSupports = aAcct.Paymts != null;
						break;

					case PaymtType.AcctSto:
					case PaymtType.AutoAcctSto:
						fSupports = aAcct.Stos != null;
						break;

					case PaymtType.AcctStmtEntry:
						// Statement entries can only be made by hand on offline accounts that have
						// a statement.
						fSupports = aAcct.Stmt != null && aAcct.IsOfflineAccount;
						break;
				}
			}

			if (!fSupports)
			{
				m_aFormHost.ShowInfo(null, Txt.Get("Payments_ErrorPaymtTypeNotSupported"));
			}

			return fSupports;
		}


		bool _ChooseDefaultOrderAcct(Paymt aPaymt, OutboxOrderType nOrderType)
		{
			if (aPaymt.Parent == null)
			{
				Acct		aAcct = _ChooseDefaultOrderAcct(aPaymt.Acct, nOrderType);

				if (aAcct == null)
				{
					return false;
				}

				aPaymt.Acct = aAcct;
			}
			else if (!_OpensOrder(aPaymt.Acct, nOrderType))
			{
				return false;
			}

			return true;
		}


		Acct _ChooseDefaultOrderAcct(Acct aCurrentAcct, OutboxOrderType nOrderType)
		{
			if (aCurrentAcct == null)
			{
				aCurrentAcct = ModelSession.Singleton.SingleAcct;
			}

			Acct	aAcct = m_vAccts.ChooseDefaultOrderAcct(nOrderType, aCurrentAcct);

			if (aAcct == null)
			{
				string	sMessage = Txt.Format("Payments_ErrorNoOrderAccts", OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
									+ Txt.Get("Payments_Clue");

				m_aFormHost.ShowInfo(null, sMessage);
			}

			return aAcct;
		}


		bool _OpensOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			// OpensOrder is what the order-opening paths check. _SupportsOrder below checks
			// SupportsOrder instead. Both tell the user when they return false.
			if (aAcct != null && aAcct.OpensOrder(nOrderType))
			{
				return true;
			}

			string		sMessage = Txt.Format("Payments_ErrorOrderTypeNotSupported", OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
									+ Txt.Get("Payments_Clue");

			m_aFormHost.ShowInfo(null, sMessage);

			return false;
		}


		bool _SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			if (aAcct != null && aAcct.SupportsOrder(nOrderType))
			{
				return true;
			}

			string		sMessage = Txt.Format("Payments_ErrorOrderTypeNotSupported", OutboxOrderTypeConverter.GetOrderTypeText(nOrderType))
									+ Txt.Get("Payments_Clue");

			m_aFormHost.ShowInfo(null, sMessage);

			return false;
		}


		void _ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			// The OEM switches for batch and direct debit are checked last, just before the host
			// shows the form, so every launch path is covered.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaMultRemitt:
					if (ModelOEM.NoBatch)
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					break;

				case OutboxOrderType.SepaMultDirDeb:
					if (ModelOEM.NoBatch)
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					if (ModelOEM.NoDirDeb)
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;

				case OutboxOrderType.SepaDirDeb:
				case OutboxOrderType.SetupStoDirDeb:
				case OutboxOrderType.CancelStoDirDeb:
				case OutboxOrderType.ModifyStoDirDeb:
					if (ModelOEM.NoDirDeb)
					{
						m_aFormHost.ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;
			}

			m_aFormHost.ShowOrderForm(aForm, aOrder, nOrderType, nInitialState);
		}


		void _ShowPaymt(Paymt aPaymt, FormMode nMode, OrderFormMode nOrderMode)
		{
			switch (aPaymt.Type)
			{
				case PaymtType.AcctPaymt:
				case PaymtType.OutboxOrder:
				{
					OutboxOrderType	nOrderType;
					AcctPaymt		aAcctPaymt = (AcctPaymt)aPaymt;

					nOrderType = aAcctPaymt.DeriveOrderType();

					// A local payment whose account can open the order goes to the order editor
					// instead of the plain payment form.
					if (aAcctPaymt.IsLocal && aAcctPaymt.Acct.OpensOrder(nOrderType) && !ModelOEM.NoOrders)
					{
						OpenOrder(aAcctPaymt, nOrderType, nOrderMode);
						return;
					}

					// A payment that is no longer local is always shown read-only.
					if (!aAcctPaymt.IsLocal)
					{
						nMode = FormMode.ReadOnly;
					}

					// Batch masters need the batch panels, even when they are shown read-only.
					if (nOrderType == OutboxOrderType.SepaMultRemitt || nOrderType == OutboxOrderType.SepaMultDirDeb)
					{
						SepaMultRemittPanel		hSepaMultRemittPanel = new SepaMultRemittPanel(m_aModel, nOrderType, SepaMultRemittPanelFlags.Default);

						m_aFormHost.ShowForm(hSepaMultRemittPanel, aAcctPaymt, nMode);
						return;
					}

					if (nOrderType == OutboxOrderType.MultIntRemitt)
					{
						MultIntRemittPanel		hMultIntRemittPanel = new MultIntRemittPanel(m_aModel);

						m_aFormHost.ShowForm(hMultIntRemittPanel, aAcctPaymt, nMode);
						return;
					}

					break;
				}

				case PaymtType.AcctSto:
				case PaymtType.AutoAcctSto:
					if (!((AcctSto)aPaymt).IsEditable)
					{
						nMode = FormMode.ReadOnly;
					}
					break;

				case PaymtType.AcctStmtEntry:
				{
					AcctStmtEntry	aStmtEntry = (AcctStmtEntry)aPaymt;

					// A split slave always opens the split editor. A split or old-split master is
					// read-only here.
					if (aStmtEntry.Split == AcctStmtEntrySplit.Slave)
					{
						EditSplit(aStmtEntry);
						return;
					}
					else if ((aStmtEntry.Split & (AcctStmtEntrySplit.Split | AcctStmtEntrySplit.SplitOld)) != 0)
					{
						nMode = FormMode.ReadOnly;
					}

					break;
				}
			}

			BankingPanel		hForm = _CreatePaymtForm(aPaymt);

			m_aFormHost.ShowForm(hForm, aPaymt, nMode);
		}


		BankingPanel _CreatePaymtForm(Paymt aPaymt)
		{
			BankingPanel	hForm = null;

			// Returns null for payment types without an editor.
			switch (aPaymt.Type)
			{
				case PaymtType.AcctPaymt:
				case PaymtType.OutboxOrder:
					hForm = new PaymtPanel((AcctPaymt)aPaymt, this);
					break;

				case PaymtType.AcctSto:
				case PaymtType.AutoAcctSto:
					hForm = new StandingOrderPanel((AcctSto)aPaymt, this);
					break;

				case PaymtType.AcctStmtEntry:
					hForm = new StmtEntryPanel((AcctStmtEntry)aPaymt, this);
					break;
			}

			return hForm;
		}


		/// <summary>
		/// Accepts 1, 2, 3, 6 and 12. For example, 4 or 5 is refused.
		/// </summary>
		bool _IsSupportedPeriodLen(int nPeriod)
		{
			// look, can only modify those
			if ((1 <= nPeriod && nPeriod <= 3) || nPeriod == 6 || nPeriod == 12)
			{
				return true;
			}

			return false;
		}
		#endregion



		#region URL action redirection from app launch ................................................................
		void _ShowSupaRequestRemitt(SupaUrlRequest aSupaUrlRequest)
		{
			AcctPaymt		aPaymt = aSupaUrlRequest.GetPaymt(m_aModel);

			if (aPaymt == null)
			{
				return;
			}

			// A payment request from a URL opens for confirmation, not as an empty new order.
			NewSepaRemitt(aPaymt, OrderFormMode.ConfirmOrder);
		}


		void _ShowSupaRequestImport(SupaUrlRequest aSupaUrlRequest)
		{
			switch (aSupaUrlRequest.RecordType)
			{
				// Each record type opens its own form. A null record ends without any message.
				case SupaRecordType.Payee:
				{
					Payee		aPayee = aSupaUrlRequest.GetPayee(m_aModel);

					if (aPayee != null)
					{
						PayeePanel.ShowForm(m_aFormHost, aPayee, FormMode.ReadOnlyDetail, null);
						return;
					}
					break;
				}

				case SupaRecordType.Payer:
				{
					Payer		aPayer = aSupaUrlRequest.GetPayer(m_aModel);

					if (aPayer != null)
					{
						PayerPanel.ShowForm(m_aFormHost, aPayer, FormMode.ReadOnlyDetail, null);
						return;
					}
					break;
				}

				case SupaRecordType.Stmt:
				{
					AcctStmtEntry	aStmtEntry = aSupaUrlRequest.GetStmtEntry(m_aModel);

					if (aStmtEntry != null)
					{
						NewPaymt(aStmtEntry);
						return;
					}
					break;
				}

				case SupaRecordType.Order:
				{
					AcctPaymt	aPaymt = aSupaUrlRequest.GetPaymt(m_aModel);

					if (aPaymt != null)
					{
 						NewPaymt(aPaymt);
						return;
					}
					break;
				}

				case SupaRecordType.Invoice:
				{
					Invoice	aInvoice = aSupaUrlRequest.GetInvoice(m_aModel);

					if (aInvoice != null)
					{
						ShowInvoice(aInvoice, FormMode.ReadOnlyDetail);
					}
					break;
				}
			}
		}
		#endregion




		#region Private objects .......................................................................................
		/// <summary>
		/// Set once in the constructor and never replaced.
		/// </summary>
		IBankingFormHost		m_aFormHost;
		Model					m_aModel;
		Accts					m_vAccts;
		#endregion
	}
}
