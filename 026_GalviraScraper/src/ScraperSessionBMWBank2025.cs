/*
 * Logs into a JSF-based online banking site, waits for the user to approve the login in a
 * decoupled second step, lists accounts with balances, and downloads transaction lists as
 * statements. OnLogin posts the credentials as a JSF partial AJAX request, follows the returned
 * redirect to the approval page, and starts background clicks of a hidden confirm button. Their
 * responses reach OnHttpSendRequestCompleted, which parses the XML partial response and sets a
 * shared wait state. OnContinueLogin reads that state under the same lock and, once it is
 * Completed, posts the confirmed form and scrapes the account sections into m_vAccounts. The JSF
 * ViewState token is refreshed from each response and must accompany every following post, and the
 * last raw response is kept so failure results can carry it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	class ScraperSessionBMWBank2025 : ScraperSession
	{
		// Overridden Methods:

		public ScraperSessionBMWBank2025()
		{
			// OnDownloadStatement uses this as the default look-back when no start date is given.
			this.MaxStatementDays = 1000;
			// Full tracing is the default; OnLogin lowers it to NoBody only around the credential
			// post.
			this.TraceOptions = HttpClientTraceOptions.All;
			this.AcceptLanguageHeader = "de-DE";
			this.AcceptEncodingHeader = "identity"; // easier for debugging
		}

		// Workflow: OnLogin() --> OnContinueLogin() --> OnDownloadStatement() --> OnLogout()

		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			// Each login resets all per-session state, so a second OnLogin on the same instance
			// starts clean; with the state back at None, OnContinueLogin fails until a new
			// approval prompt is set up.
			m_vAccounts = new Dictionary<string, ScraperAccount>();
			m_sLastHtml = null;
			m_aCurrentPage = null;
			m_sViewState = null;
			m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.None;
			m_aAsyncDecoupledResult = null;

			string sUserId = (string) jsCredential[CREDENTIAL_USERID];
			string sPassword = (string) jsCredential[CREDENTIAL_PASSWORD];

			// Missing or empty credentials fail before any HTTP traffic.
			if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
				return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionBMWBank2025_ErrorMissingCredentials"), null);

			{ // init session

				// re-use eBankingClient's URL to get session cookies

				this._GetHtmlPage("https://ebanking.bmwbank.de/eBankingClient/pages/login/login.jsf");

				// The first GET only gathers session cookies; this cookie is added before the
				// login page is fetched again, and only that second response supplies the form.
				this.SetCookie(
					"js_activated",
					"true",
					"/eBankingClient/pages/login",
					"ebanking.bmwbank.de"
					);

			}

			ScraperPage aLoginPage = this._GetHtmlPage("/eBankingClient/pages/login/login.jsf");

			this.ReferrerPolicy = HttpReferrerPolicy.StrictOriginWhenCrossOrigin;

			{ // send login credentials

				this.SetCookie(
					"C5tM5s_origin",
					Uri.EscapeDataString("{\"sentAnomalies\":[],\"from\":\"ebanking_bmwbank_de\"}"),
					"/",
					".bmwbank.de"
					);

				// These parameters make the post look like a JSF partial AJAX submit of the login
				// button. All inputs of contentForm are copied in first, and Set then replaces the
				// user id and password fields, so the credentials win over any copied defaults.
				UrlQueryParams vParams = new UrlQueryParams();
				vParams.Set("javax.faces.partial.ajax", "true");
				vParams.Set("javax.faces.source", "contentForm:submitLogin");
				vParams.Set("javax.faces.partial.execute", "@all");
				vParams.Set("javax.faces.partial.render", "@all");

				string sFormAction;
				// The form is found by its name attribute, and its action URL, returned in
				// sFormAction, becomes the post target.
				ScraperRange cForm = aLoginPage.ScrapeForm(out sFormAction, "contentForm", "name");
				vParams.Set("contentForm:submitLogin", "contentForm:submitLogin");
				cForm.AddAllInputs(vParams, true);
				vParams.Set("contentForm:Benutzerkennung", sUserId);
				vParams.Set("contentForm:password", sPassword);

				// adjust trace to avoid logging of passwords
				this.TraceOptions = HttpClientTraceOptions.NoBody;

				aLoginPage = this._PostFacesRequest(sFormAction, vParams);

				// restore normal trace options
				this.TraceOptions = HttpClientTraceOptions.All;
			}

			{ // process response

				// An error div in the response means the credentials were rejected; the text of
				// its inner message div is returned as WrongCredentials, with the response
				// attached.
				ScraperRange cErrorRange = aLoginPage.ScrapeElementByClassname("div", "error", ScraperElementPart.InnerHtml);

				if (!cErrorRange.IsNull)
				{
					string sErrorMessage = Txt.NullTrim(cErrorRange.ScrapeElementByClassname("div", "message", ScraperElementPart.InnerHtml).HtmlText);
					return new ScraperResult(ScraperResultCode.WrongCredentials, sErrorMessage, m_sLastHtml);
				}

				// A successful partial response carries a redirect element whose url attribute
				// leads to the approval page; without it the response is treated as a login
				// failure.
				string sRedirectUrl = aLoginPage.ScrapeAttribute("redirect", "url");

				if (string.IsNullOrEmpty(sRedirectUrl))
					return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionBMWBank2025_LoginRedirectNotFound"), m_sLastHtml);

				aLoginPage = this._GetHtmlPage(sRedirectUrl);

				// The message div on the approval page holds the text passed to the user as the
				// challenge prompt.
				ScraperRange cMessageText = aLoginPage.ScrapeElementByClassname("div", "message", ScraperElementPart.InnerHtml);

				if (cMessageText.IsNull)
					return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionBMWBank2025_LoginMessageNotFound"), m_sLastHtml);

				// The ViewState of the approval page is what the first background confirm click
				// sends.
				m_sViewState = _GetViewState(aLoginPage);

				m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Waiting;
				// The worker clicks the hidden confirm button 10 s after the prompt is returned;
				// its response is handled in OnHttpSendRequestCompleted, which clicks again while
				// still pending or moves the state to Completed or Failed, so until then
				// OnContinueLogin keeps answering Waiting.
				m_aAsyncDecoupledResult = null;
				ThreadPool.QueueUserWorkItem(delegate(Object aUnused) {
					Thread.Sleep(10000);
					this._ClickHiddenButtonConfirm2FA();
				});

				// NoTAN means no code is entered; the user approves elsewhere, and no image data
				// is passed.
				return new ScraperResult(ScraperResultChallengeType.NoTAN, cMessageText.HtmlText, (byte[]) null);
			}
		}

		/// <summary>
		/// None applies before a prompt exists, Waiting while confirm clicks repeat, and Failed and
		/// Completed are final outcomes that OnContinueLogin reports.
		/// </summary>
		private enum AsyncDecoupledWaitState
		{
			None,
			Waiting,
			Failed,
			Completed,
		}

		/// <summary>
		/// Imitates a click on the hidden btnConfirm2FA button as a JSF partial AJAX request that
		/// asks the server to re-render only the statusConfirmed fragment. The request is sent
		/// asynchronously and its result arrives in OnHttpSendRequestCompleted. m_sViewState is
		/// read when the click is built, so each round uses the token parsed from the previous
		/// response.
		/// </summary>
		private void _ClickHiddenButtonConfirm2FA()
		{
			var vParams = new UrlQueryParams();
			vParams.Add("contentForm", "contentForm");
			vParams.Add("javax.faces.ViewState", m_sViewState);
			vParams.Add("javax.faces.source", "contentForm:j_idt154:j_idt156:btnConfirm2FA");
			vParams.Add("javax.faces.partial.event", "click");
			vParams.Add("javax.faces.partial.execute", "contentForm:j_idt154:j_idt156:btnConfirm2FA contentForm:j_idt154:j_idt156:btnConfirm2FA");
			vParams.Add("javax.faces.partial.render", "contentForm:j_idt154:j_idt156:statusConfirmed");
			vParams.Add("javax.faces.behavior.event", "click");
			vParams.Add("javax.faces.partial.ajax", "true");
			HttpRequest aRequest = this.CreateRequest("/eBankingClient/pages/login/login_2fa.jsf?cid=1", "POST");
			aRequest.SetFormData(vParams);
			aRequest.SetRequestHeader("Accept", "*/*");
			aRequest.SetRequestHeader("Faces-Request", "partial/ajax");
			this.HttpSendRequestAsync(aRequest, false, null);
		}

		/// <summary>
		/// A completed request is treated as a confirm response only while the state is Waiting.
		/// The lock keeps the state and the stored result consistent with OnContinueLogin, which
		/// reads them under the same lock. Base handling runs afterwards, outside the lock.
		/// </summary>
		protected override void OnHttpSendRequestCompleted(HttpSendRequestCompletedEventArgs aEventArgs)
		{
			lock (this)
			{
				if (m_nAsyncDecoupledWaitState == AsyncDecoupledWaitState.Waiting)
				{
					this._ProcessPushTanResponse(aEventArgs.Request);
				}
			}

			base.OnHttpSendRequestCompleted(aEventArgs);
		}

		/// <summary>
		/// Called under the lock while Waiting; every path but a still-pending confirm button ends
		/// the wait as Failed or Completed. Any parse error, including a missing "changes"
		/// element, becomes a Failed result through the catch.
		/// </summary>
		private void _ProcessPushTanResponse(HttpRequest aRequest)
		{
			// The body is read first so that it can also be attached to the HTTP failure result.
			string sResponse = this.ContentToString(aRequest.ResponseData);

			// Any status of 400 or above, such as 500, ends the wait as Failed, with the reason
			// phrase in the message.
			if (aRequest.HttpStatus >= 400)
			{
				m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Failed;
				m_aAsyncDecoupledResult = new ScraperResult(ScraperResultCode.LoginFailure, Txt.Format("ScraperSessionBMWBank2025_DecoupledResponseFailure", aRequest.ReasonPhrase), sResponse);
				return;
			}

			if (string.IsNullOrEmpty(sResponse))
			{
				m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Failed;
				m_aAsyncDecoupledResult = new ScraperResult(ScraperResultCode.LoginFailure, null, null);
				return;
			}

			try
			{
				string sButtonPressed = null;

				var aXmlDoc = new XmlDocument();
				aXmlDoc.LoadXml(sResponse);

				// Updates are matched by id. The status fragment is searched for the button ids in
				// order, so a fragment containing both btnConfirmed1 and btnConfirm2FA counts as
				// btnConfirmed1.
				foreach (XmlElement aUpdate in aXmlDoc.DocumentElement["changes"].GetElementsByTagName("update"))
				{
					string sUpdateId = aUpdate.GetAttribute("id");
					switch (sUpdateId)
					{
						case "j_id1:javax.faces.ViewState:0":
							// Keeps the token current, so the next click and the final form post
							// in OnContinueLogin send the one from the latest response.
							m_sViewState = aUpdate.InnerText;
							break;

						case "contentForm:j_idt154:j_idt156:statusConfirmed":
							string sUpdateCdata = aUpdate.InnerText;
							if (sUpdateCdata.Contains("btnConfirmed1"))
								sButtonPressed = "btnConfirmed1";
							else if (sUpdateCdata.Contains("btnConfirmed2"))
								sButtonPressed = "btnConfirmed2";
							else if (sUpdateCdata.Contains("btnConfirm2FA"))
								sButtonPressed = "btnConfirm2FA";
							break;
					}
				}

				// Only "btnConfirmed1" counts as an approved login; the still-visible confirm
				// button keeps Waiting and clicks again later; "btnConfirmed2" or no status
				// update at all end as Failed.
				switch (sButtonPressed)
				{
					// The state stays Waiting, so the response to this next click is again routed
					// here, with each round delayed by 10 s.
					case "btnConfirm2FA":
						ThreadPool.QueueUserWorkItem(delegate(Object aUnused) {
							Thread.Sleep(10000);
							this._ClickHiddenButtonConfirm2FA();
						});
						break;

					case "btnConfirmed1":
						m_aAsyncDecoupledResult = ScraperResult.Success;
						m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Completed;
						break;

					default:
						m_aAsyncDecoupledResult = new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionBMWBank2025_DecoupledFailure"), sResponse);
						m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Failed;
						break;
				}
			}
			catch (Exception aException)
			{
				// The exception is wrapped in the result that OnContinueLogin returns for Failed.
				m_aAsyncDecoupledResult = new ScraperResult(aException);
				m_nAsyncDecoupledWaitState = AsyncDecoupledWaitState.Failed;
			}
		}

		/// <summary>
		/// Works as a poll: only Completed goes past the switch to fetch the accounts, which
		/// happens outside the lock. Waiting returns a challenge again, and Failed returns the
		/// stored result.
		/// </summary>
		public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			lock (this)
			{
				switch (m_nAsyncDecoupledWaitState)
				{
					case AsyncDecoupledWaitState.None:
						return ScraperResult.Failure;

					case AsyncDecoupledWaitState.Waiting:
						// The same NoTAN challenge with a fixed prompt is returned on each call
						// until the background handler reaches a final state.
						return new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionBMWBank2025_DecoupledPrompt"), (byte[]) null);

					case AsyncDecoupledWaitState.Failed:
						return m_aAsyncDecoupledResult ?? ScraperResult.Failure;

					default:
						return ScraperResult.Failure;

					case AsyncDecoupledWaitState.Completed:
						// continue
						break;
				}
			}

			var vAccounts = new List<SepaAccount>();

			// NOTE BMW Bank's implementation is very unusual - there don't seem to be any useful HTTP headers to distinguish
			// between XHR requests and normal HTML form submits.  This means POST HTTP form submit request must use the same
			// headers as a Faces AJAX submit, with these particular minor differences:
			// - no "Faces-Request: partial/ajax" header is used
			// - parameter "javax.faces.partial.ajax" is no longer present

			var vParams = new UrlQueryParams();
			// The account overview is fetched by submitting the approval form as if btnConfirmed1
			// had been pressed, sent as a plain HTML post as the note above describes.
			vParams.Add("contentForm", "contentForm");
			vParams.Add("contentForm:j_idt154:j_idt156:btnConfirmed1", string.Empty);
			vParams.Add("javax.faces.ViewState", m_sViewState);
			string sFormAction;
			ScraperRange cForm = this._PostHtmlForm("/eBankingClient/pages/login/login_2fa.jsf?cid=1", vParams)
				.ScrapeForm(out sFormAction, "contentForm", "name");
			// Without a contentForm on the overview page, a scraper failure carrying that page is
			// returned.
			if (cForm.IsNull)
				return this._ScraperFailure();
			// The overview token is kept for later posts such as logout.
			m_sViewState = _GetViewState(cForm);

			// Every section element of the form is treated as a candidate account; sections
			// without an IBAN row are dropped below.
			foreach (ScraperRange cAccount in cForm.ScrapeAllElements("section", null, null))
			{
				string sAccountName = null;
				string sOwnerName = null;
				string sAccountNumber = null;
				string sBalanceString = null;
				UrlQueryParam vStatementParam = null;

				sAccountName = cAccount
					.ScrapeElementByClassname("div", "col-sm-10")
					.ScrapeElement("div", ScraperElementPart.InnerHtml)
					.HtmlText;
				sBalanceString = cAccount
					.ScrapeElementByClassname("div", "col-sm-4", ScraperElementPart.InnerHtml)
					.HtmlText;

				// get <form> section in accordion-container__collapse div
				ScraperRange cAccountForm = cAccount
					.ScrapeElementByClassname("div", "accordion-container__collapse");

				// get statement download parameter
				string sDownloadAttr = cAccountForm
					.ScrapeElementByClassname("div", "col-sm-3")
					.ScrapeAttribute("a", ".button-umsätze-anzeigen", "data-wt", "onclick");
				if (!string.IsNullOrEmpty(sDownloadAttr))
				{
					// Picks a single-quoted key/value pair whose key starts with contentForm:,
					// e.g. {'contentForm:a:0:x':'v'} gives the name contentForm:a:0:x and the
					// value v. That pair is later posted to open this account's transactions.
					// Accounts without it are still listed, but OnDownloadStatement reports them
					// as not supported.
					Match mDownloadParam = Regex.Match(sDownloadAttr, @"\{\'(contentForm:[^\']*)\':\'([^\']*)\'\}");
					if (mDownloadParam.Success)
						vStatementParam = new UrlQueryParam(mDownloadParam.Groups[1].Value, mDownloadParam.Groups[2].Value);
				}

				// each account contains one or more rows of label/value pairs:
				foreach (ScraperRange cRow in cAccountForm
					.ScrapeElementByClassname("div", "container-fluid")
					.ScrapeAllElements("div"))
				{
					// Only rows with exactly two div children count as label/value pairs, and
					// labels are compared exactly, so any other label is ignored.
					ScraperRange[] vLabelValuePairs = cRow.ScrapeAllElements("div");
					if (vLabelValuePairs.Length == 2)
					{
						string sLabel = vLabelValuePairs[0].HtmlText;
						string sValue = vLabelValuePairs[1].HtmlText;
						switch (sLabel)
						{
							case "Kontoinhaber":
								sOwnerName = sValue;
								break;

							case "IBAN":
								// The result of SepaIBAN.Capture becomes both the account key and
								// the value _FindAccount compares against.
								sAccountNumber = SepaIBAN.Capture(sValue);
								break;
						}
					}
				}

				// Only sections that yielded an IBAN are reported; currency and account type are
				// fixed to EUR and Current.
				if (!string.IsNullOrEmpty(sAccountNumber))
				{
					SepaAccount aSepaAccount = new SepaAccount();
					aSepaAccount.Currency = "EUR";
					aSepaAccount.IBAN = new SepaIBAN(sAccountNumber);
					aSepaAccount.Owner.Name = sOwnerName;
					aSepaAccount.Name = sAccountName;
					aSepaAccount.AccountType = SepaAccountType.Current;
					vAccounts.Add(aSepaAccount);

					ScraperAccount aScraperAccount = new ScraperAccount();
					aScraperAccount.AccountNumber = sAccountNumber;
					aScraperAccount.Account = aSepaAccount;
					aScraperAccount.StatementParam = vStatementParam;
					// The URL of the overview is recorded so OnDownloadStatement can reload it
					// before posting.
					aScraperAccount.UrlAccountOverview = this.CurrentLocation;
					if (!string.IsNullOrEmpty(sBalanceString))
					{
						// The balance text is parsed with the German decimal format and stamped
						// with the scrape time. This one value serves both OnDownloadBalances and
						// every statement.
						aScraperAccount.CurrentBalance = new SepaBalance(
							ScraperUtil.ParseValue(sBalanceString, ScraperDecimalFormat.German),
							aSepaAccount.Currency,
							DateTime.Now,
							SepaBalanceType.ClosingAvailable
						);
					}
					// A second section with the same IBAN makes Dictionary.Add throw.
					m_vAccounts.Add(sAccountNumber, aScraperAccount);
				}
			}

			vAccts = vAccounts.ToArray();
			return ScraperResult.Success;
		}

		/// <summary>
		/// Posts the logout notification form to the current page with the latest ViewState; the
		/// response is stored but not checked.
		/// </summary>
		public override void OnLogout()
		{
			// be polite - inform the server we're stopping
			UrlQueryParams vParams = new UrlQueryParams();
			vParams.Add("logoutNotificationModal:logoutNotificationForm", "logoutNotificationModal:logoutNotificationForm");
			vParams.Add("logoutNotificationModal:logoutNotificationForm:j_idt529", string.Empty);
			vParams.Add("javax.faces.ViewState", m_sViewState);
			this._PostHtmlForm(this.CurrentLocation, vParams);
		}

		/// <summary>
		/// No request is made; the balance comes only from the login scrape, and an unknown account
		/// or a missing balance both give NotSupported.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			ScraperAccount aScraperAccount = this._FindAccount(aAcct);
			SepaBalance aBalance = (aScraperAccount != null ? aScraperAccount.CurrentBalance : null);

			if (aBalance == null)
			{
				vaBalances = null;
				return ScraperResult.NotSupported;  // failed to locate the account by IBAN
			}

			vaBalances = new SepaBalance[] { aBalance };
			return ScraperResult.Success;
		}

		/// <summary>
		/// Three requests run in order. The overview is reloaded for a fresh token, the account's
		/// statement parameter is posted as a plain form, and then the date filter is submitted as
		/// a faces request. The rows of that last response become the entries.
		/// </summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = null;

			// the account overview page will have been left, request it again so we can send the form POST
			ScraperAccount aScraperAccount = this._FindAccount(aAcct);
			if (aScraperAccount == null)
				return new ScraperResult(ScraperResultCode.AccountNotSupported, null, null);
			UrlQueryParam vStatementParam = aScraperAccount.StatementParam;
			if (vStatementParam == null)
				return new ScraperResult(ScraperResultCode.AccountNotSupported, null, null);

			ScraperPage aStatementPage;
			{
				ScraperPage aOverviewPage = this._GetHtmlPage(aScraperAccount.UrlAccountOverview);
				// Each post must carry the token of the page it is sent from, so the token is
				// re-read after every page load.
				m_sViewState = _GetViewState(aOverviewPage);

				UrlQueryParams vParams = new UrlQueryParams();
				vParams.Add("contentForm", "contentForm");
				vParams.Add("javax.faces.ViewState", m_sViewState);
				vParams.Add(vStatementParam);
				aStatementPage = this._PostHtmlForm(aScraperAccount.UrlAccountOverview, vParams);

				m_sViewState = _GetViewState(aStatementPage);

				// get the right page:
				// <form id="contentForm" name="contentForm" ...
				// <div id=transactions:transactionsFilterBox:dateFilter:dateFilterForm" ...
				// <form id="transactions:transactionsFilterBox:dateFilter:dateFilterForm" name="transactions:transactionsFilterBox:dateFilter:dateFilterForm" method="post" ...
				//   <button id="transactions:transactionsFilterBox:dateFilter:j_idt439" name="transactions:transactionsFilterBox:dateFilter:j_idt439" value="Suchen" ...
				// </form>
				// <div class="transactionDatatable">
				//   <table class="data-table data-table--transaction" ...

				string sFormAction;
				ScraperRange cForm = aStatementPage.ScrapeForm(out sFormAction, "contentForm", "name");
				if (cForm.IsNull)
					return this._ScraperFailure();

				vParams = new UrlQueryParams();
				vParams.Add("javax.faces.partial.ajax", "true");
				vParams.Add("javax.faces.source", "contentForm:transactions:transactionsFilterBox:j_idt439");
				vParams.Add("javax.faces.partial.execute", "@all");
				vParams.Add("javax.faces.partial.render", "contentForm pageMessagesGroup");
				vParams.Add("contentForm:transactions:transactionsFilterBox:j_idt439", "contentForm:transactions:transactionsFilterBox:j_idt439");
				cForm.AddAllInputs(vParams, true);

				// With MaxStatementDays at 1000, the start is today minus 999 days, so today
				// counts as day 1000.
				if (tFromDate == DateTime.MinValue)
					tFromDate = DateTime.Today.AddDays(1 - this.MaxStatementDays);
				// Only a start date is entered in the filter form, written as day.month.year with
				// dots.
				vParams.Set("contentForm:transactions:transactionsFilterBox:minDateCalendar:minDateCalendar:min-date_input", tFromDate.ToString("dd.MM.yyyy"));

				aStatementPage = this._PostFacesRequest(sFormAction, vParams);
			}

			// The statement's balance is the one scraped at login, not read from this page.
			aStmt = new SepaStatement("Rpt");
			aStmt.Account = aAcct;
			aStmt.Balances.Add(aScraperAccount.CurrentBalance);

			// <div id="transactions:transactionList">
			//   <div class="transactionDatatable">
			//     <table class="data-table data-table--transaction">
			//       <tbody class="container-accordion">
			//         <tr class="data-table-item data-table-item--accordion accordion-container" ...
			foreach (ScraperRange cRow in aStatementPage
				.ScrapeElementByClassname("div", "transactionDatatable")
				.ScrapeElement("table")
				.ScrapeElement("tbody")
				.ScrapeAllElements("tr"))
			{
				// notification is in the first column
				//   <td class="data-table-td-base-s toggleAccordion accordion-container__toggle">
				// detail hide/show button uses <td> spanning all 4 columns
				//   <td colspan="4" class="data-table-td-wide accordion-container__collapse">
				ScraperRange[] vColumnsRange = cRow.ScrapeAllElements("td");

				// A single-cell row ends the loop, and its text is traced. Entries collected so
				// far are kept and the result is Success. Any count other than 1 or 4 aborts the
				// download.
				if (vColumnsRange.Length == 1)
				{
					// a column spanning status message?
					this.TraceLine(TraceLevel.Info, vColumnsRange[0].HtmlText);
					break;
				}
				else if (vColumnsRange.Length != 4)
				{
					return this._ScraperFailure();
				}

				SepaTransactionDetails aDetails = new SepaTransactionDetails();
				SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);

				// <div data-wt="{&quot;contentForm:transactions:transactionList:0:j_idt539&quot;:&quot;state_accordion_econda&quot;}" ...
				//   <span static-wt="data-wt" data-wt="booking_date_econda">11.02.2019</span>
				//   <span static-wt="data-wt" data-wt="valeuta_econda">12.02.2019</span>

				ScraperRange[] vBookingDate = vColumnsRange[0].ScrapeAllElements("span");
				// The first cell must hold two spans, booking date and value date; ParseExact
				// throws FormatException on any other text.
				if (vBookingDate.Length != 2)
					return this._ScraperFailure();
				string sNotification       = vBookingDate[0].HtmlText;
				string sValutaDate         = vBookingDate[1].HtmlText;
				aEntry.StatusCode          = SepaStatementEntryStatus.Null;
				aEntry.BookingDate         = DateTime.ParseExact(sNotification, "dd.MM.yyyy", null);
				aEntry.ValueDate           = DateTime.ParseExact(sValutaDate,   "dd.MM.yyyy", null);

				// <div data-wt="{&quot;contentForm:transactions:transactionList:0:j_idt539&quot;:&quot;state_accordion_econda&quot;}" ...
				//   <div class="columnCR">
				//     <strong>Lastschrift - SEPA</strong>
				//     <span static-wt="textWithDataWt">...</span>
				//     <span>Referenz NOTPROVIDED</span>
				//   </div>
				vBookingDate = vColumnsRange[1].ScrapeAllElements("span");
				// The second cell must hold three spans; the first becomes
				// AdditionalEntryInformation through NullTrim with a limit of 500. The whole third
				// cell becomes the remittance text with a limit of 140.
				if (vBookingDate.Length != 3)
					return ScraperResult.Failure;
				aEntry.AdditionalEntryInformation = ScraperUtil.NullTrim(vBookingDate[0].HtmlText, 500);
				string sRemittanceInformation     = vColumnsRange[2].HtmlText;
				aDetails.RemittanceInformation    = ScraperUtil.NullTrim(sRemittanceInformation, 140);

				// <td class="data-table-td-right">
				//   <span static-wt="data-wt" data-wt="amount_econda">-5,11</span>
				// </td>
				string sAmount                    = vColumnsRange[3].HtmlText;
				// A value such as -5,11 from the sample above goes through SetValue. The details
				// then copy amount, indicator and currency from the entry so both agree.
				aEntry.Amount.SetValue(ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.German));
				aEntry.Amount.Currency            = aAcct.Currency;

				aDetails.Amount.Amount            = aEntry.Amount.Amount;
				aDetails.Amount.CreditDebitIndicator = aEntry.Amount.CreditDebitIndicator;
				aDetails.Amount.Currency          = aEntry.Amount.Currency;

				aStmt.Entries.Add(aEntry);
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Looks an account up by exact IBAN text across the stored accounts and returns null when
		/// none matches. It throws for a null account, an empty IBAN, or a call before OnLogin has
		/// created the dictionary.
		/// </summary>
		private ScraperAccount _FindAccount(SepaAccount aSepaAccount)
		{
			if (aSepaAccount == null)
				throw new ArgumentNullException("aSepaAccount");
			string sIBAN = aSepaAccount.IBAN.IBAN;
			if (string.IsNullOrEmpty(sIBAN))
				throw new ArgumentException("IBAN");
			if (m_vAccounts == null)
				throw new InvalidOperationException();

			foreach (var aBmwAccount in m_vAccounts.Values)
			{
				if (aBmwAccount.AccountNumber == sIBAN)
					return aBmwAccount;
			}

			return null;
		}

		/// <summary>
		/// Per-account data that links the scrape done at login to later balance and statement
		/// calls.
		/// </summary>
		private class ScraperAccount
		{
			public string         AccountNumber;
			public SepaAccount    Account;
			public SepaBalance    CurrentBalance;
			public string         UrlAccountOverview;
			public UrlQueryParam  StatementParam;
		}

		/// <summary>
		/// Returns the value of the input named javax.faces.ViewState within the given range,
		/// whether a whole page or a single form.
		/// </summary>
		private static string _GetViewState(ScraperRange aForm)
		{
			return aForm.ScrapeAttribute("input", "javax.faces.ViewState", "name", "value");
		}
		
		// Private Methods:

		private ScraperPage _GetHtmlPage(string sUrl)
		{
			// Each page helper stores the raw response in m_sLastHtml for failure results, and the
			// parsed page in m_aCurrentPage.
			m_sLastHtml = this.HttpGet(sUrl, new HttpHeader("Accept", ACCEPT_HTML));
			m_aCurrentPage = new ScraperPage(m_sLastHtml);
			return m_aCurrentPage;
		}
		
		private ScraperPage _PostHtmlForm(string sUrl, UrlQueryParams vParams)
		{
			m_sLastHtml = this.HttpPostQuery(sUrl, vParams, new HttpHeader("Accept", ACCEPT_HTML));
			m_aCurrentPage = new ScraperPage(m_sLastHtml);
			return m_aCurrentPage;
		}
		
		private ScraperPage _PostFacesRequest(string sUrl, UrlQueryParams vParams)
		{
			// Differs from _PostHtmlForm only by the XML Accept header and the Faces-Request
			// header.
			m_sLastHtml = this.HttpPostQuery(sUrl, vParams,
				new HttpHeader("Accept", ACCEPT_XML),
				new HttpHeader("Faces-Request", "partial/ajax")
				);
			m_aCurrentPage = new ScraperPage(m_sLastHtml);
			return m_aCurrentPage;
		}

		private ScraperResult _ScraperFailure([ CallerLineNumber ] int nLineNumber = 0)
		{
			// CallerLineNumber fills in the position of the call site, so the message shows which
			// scrape step failed.
			return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionBMWBank2025_ScraperFailure", nLineNumber), m_sLastHtml);
		}

		// Fields:

		private Dictionary<string, ScraperAccount>  m_vAccounts;
		private string                              m_sLastHtml;
		private ScraperPage                         m_aCurrentPage;
		/// <summary>
		/// Written by page loads and by the background response handler, and read by every post.
		/// </summary>
		private string                              m_sViewState;
		/// <summary>
		/// OnHttpSendRequestCompleted and OnContinueLogin read and write this under lock(this);
		/// OnLogin sets it before the first confirm click is queued.
		/// </summary>
		private AsyncDecoupledWaitState             m_nAsyncDecoupledWaitState;
		private ScraperResult                       m_aAsyncDecoupledResult;

		private const string ACCEPT_HTML                 = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
		private const string ACCEPT_XML                  = "application/xml, text/xml, */*; q=0.01";
		private const string URL_ACCOUNTOVERVIEW         = "/ebanking.bmwbank.de/eBankingClient/pages/konten/account-overview_08.jsf";
	}
}
