/*
 * Logs into an online-banking site by scraping HTML forms, then reads credit-card balances and
 * statements from the logged-in pages. OnLogin posts the credentials and follows the returned
 * forms until it hits a challenge: app confirmation, a choice of TAN medium, a QR image, a chipTAN
 * start code or a plain TAN field. It keeps the pending form URL, its inputs and the next step in
 * fields, and OnSave/OnLoad persist them. OnContinueLogin or the TAN-medium branch can then finish
 * the login from that state. After login, _AfterLogin fills a dictionary keyed by masked card
 * number, and the balance and statement downloads look up that dictionary.
 */
using Galvira.FinTS;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;


namespace Galvira.Scraper
   {
    /// <summary>
    /// All state between calls lives in instance fields, so one instance serves one login session
    /// and its later downloads.
    /// </summary>
    class ScraperSessionTORVETO : ScraperSession
        {
        /// <summary>
        /// Credential key that carries the chosen TAN medium back from the user; the choices
        /// offered under it use the label positions "0", "1", ... as IDs.
        /// </summary>
        const string CREDENTIAL_TANMEDIAINDEX = "TanMediaIndex";

        /// <summary>
        /// Marks which step a later OnLogin call must resume; only ChooseTanAlias is acted on
        /// there, and _Logout resets it to None.
        /// </summary>
        enum NextLoginStep
            {
            None,

            ChooseTanAlias,
            ConfirmWithApp
            }

        /// <summary>
        /// Makes the legacy code-page encodings available through Encoding.GetEncoding for the
        /// whole process; it runs once, before the type is first used.
        /// </summary>
        static ScraperSessionTORVETO()
            {
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            }

        public override void OnLoad(JsonObject js)
            {
            m_sLogoutUrl = js.GetIfNotEmpty("m_sLogoutUrl");
            m_sLoginNextUrl = js.GetIfNotEmpty("m_sLoginNextUrl");
            // The step is saved as an int by OnSave and read back here; a missing value falls back
            // to None.
            m_nLoginNextStep = js.GetIfNotNaN("m_nLoginNextStep", NextLoginStep.None);

            // The form inputs are saved as their query-string form and rebuilt only when present,
            // so an empty save leaves m_vLoginParams unchanged.
            var sData = js.GetIfNotEmpty("m_vLoginParams");
            if (!string.IsNullOrEmpty(sData))
                {
                m_vLoginParams = new UrlQueryParams(sData);
                }
            }

        public override void OnSave(JsonObject js)
            {
            js.SetIfNotEmpty("m_sLogoutUrl", m_sLogoutUrl);
            js.SetIfNotEmpty("m_sLoginNextUrl", m_sLoginNextUrl);
            // Written unconditionally so that a reset to None also overwrites a step saved
            // earlier.
            js["m_nLoginNextStep"] = (int)m_nLoginNextStep;
            // The null-conditional passes null when no form is pending, and SetIfNotEmpty then
            // stores no entry.
            js.SetIfNotEmpty("m_vLoginParams", m_vLoginParams?.ToString());
            }

        /// <summary>
        /// Returns a challenge or query result when the user must act; only a login that needs no
        /// further input reaches _AfterLogin and fills vAccts.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
            {
            vAccts = null;

            string sUserId = (string)jsCredential[CREDENTIAL_USERID];
            string sPin = (string)jsCredential[CREDENTIAL_PASSWORD];
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPin))
                {
                return ScraperResult.Failure;
                }

            // A previous call left a TAN-medium query open, so this call carries the user's
            // answer; the step is cleared before handling so it cannot repeat.
            if (m_nLoginNextStep == NextLoginStep.ChooseTanAlias)
                {
                m_nLoginNextStep = NextLoginStep.None;
                return _LoginChooseTanAlias(jsCredential);
                }

            ScraperResult r = ScraperResult.Success;

            // Do a GET request on the login page to get the login form.
            var sHtmlResponse = HttpGet("https://www.torveto.de/banking/", (UrlQueryParams)null);

            // Get the target URL for the POST request.
            string sLoginPostUrl = ScraperHelper.ScrapeFormAction(sHtmlResponse, "login", "name");
            // Without the form action there is nothing to post to; the page HTML is handed back
            // with the failure.
            if (string.IsNullOrEmpty(sLoginPostUrl))
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, null, sHtmlResponse);
                }

            var postData = new UrlQueryParams();
            postData.Add("j_username", sUserId);
            postData.Add("j_password", sPin);

            // The login form's own inputs are echoed back with their scraped values so the post
            // looks like a browser submit.
            var vCopyInputs = new string[]
                {
                "browserName", "browserVersion", "screenWidth", "screenHeight",
                "jsEnabled", "osName", "$sID$", "token",
                "$$event_login", "$$$event_login"
                };
            _CopyFormData(sHtmlResponse, vCopyInputs, postData);

            sHtmlResponse = HttpPostQuery(sLoginPostUrl, postData, null);

            ScraperPage page = new ScraperPage(sHtmlResponse);
            // Each pass inspects the current page and either returns, breaks with a result, or
            // posts the page's form and goes round again with the reply.
            for (int ii = 0; ii < 10; ii++) // Protect against too many iterations.
                {
                // Also refreshes m_sLogoutUrl from each page, so later logout calls use the link
                // from the latest page.
                r = _GetErrorMessage(page);
                if (!r.IsSuccess)
                    {
                    break;
                    }

                // A success here means the page is not the alternative-TAN-procedure notice; any
                // other result is returned directly.
                r = _AssertTanProc(page);
                if (!r.IsSuccess)
                    {
                    return r;
                    }

                var nextPage = page.ScrapeElementByClassname("div", "applicationForm", ScraperElementPart.InnerHtml);
                var htmlNextData = nextPage.ScrapeForm(out m_sLoginNextUrl);
                // No form inside the application area ends the loop; if r is still success the
                // login counts as done and _AfterLogin runs.
                if (htmlNextData.IsNull)
                    {
                    break;
                    }

                // The form's action and all its inputs are kept in fields so OnContinueLogin, or
                // the next pass, can post them.
                m_vLoginParams = new UrlQueryParams();
                htmlNextData.AddAllInputs(m_vLoginParams);

                if (m_sLoginNextUrl.EndsWith("/confirmLogin.xhtml") || m_sLoginNextUrl.EndsWith("/mfaConfirmLogin.xhtml"))
                    {
                    // Confirm login with TORVETO app.
                    // https://www.torveto.de/banking/confirmLogin.xhtml
                    // https://www.torveto.de/services/auth/mfaconfirmLogin.xhtml
                    // https://banking.torveto.de/mfaconfirmLogin.xhtml
                    ScraperRange deviceHtml = htmlNextData.ScrapeElement("div", "style", "align-items: center", ScraperElementPart.InnerHtml);
                    if (deviceHtml.IsNull)
                        {
                        return ScraperResult.Failure;
                        }

                    // If no paragraph starts with the device label, the prompt is formatted with a
                    // null device name.
                    string sDeviceName = null;
                    var vsDeviceTexts = deviceHtml.ScrapeAllElements("p", null, null, int.MaxValue, ScraperElementPart.InnerHtml);
                    foreach (ScraperRange part in vsDeviceTexts)
                        {
                        var sPart = part.HtmlText;
                        if (sPart.StartsWith("Gerät:"))
                            {
                            // Substring(6) skips the six characters of "Gerät:", and Trim removes
                            // the spacing after it.
                            sDeviceName = sPart.Substring(6).Trim();
                            break;
                            }
                        }

                    var sPrompt = Txt.Format("ScraperSessionTORVETO_ConfirmLogin", sDeviceName);

                    // NoTAN means the user confirms in the app and sends no response, which sends
                    // OnContinueLogin down its polling branch.
                    r = new ScraperResult(ScraperResultChallengeType.NoTAN, string.Join(Environment.NewLine, sPrompt), null);
                    break;
                    }

                // The user has several TAN media; the radio labels become the choices and the next
                // OnLogin call posts the selected index.
                if (m_sLoginNextUrl.EndsWith("/chooseTanAlias.xhtml"))
                    {
                    var optionLabels = htmlNextData.ScrapeAllElements("label", "class", "radio", int.MaxValue, ScraperElementPart.InnerHtml);
                    r = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);

                    List<ScraperResultQueryChoice> aChoices = new List<ScraperResultQueryChoice>();
                    for (int jj=0; jj<optionLabels.Length; jj++)
                        {
                        // The choice ID is the label's position, and _LoginChooseTanAlias posts it
                        // as the selected device.
                        var sID = jj.ToString();
                        var htmlLabel = optionLabels[jj];

                        var choice = new ScraperResultQueryChoice(sID, htmlLabel.HtmlText, false);
                        aChoices.Add(choice);
                        }

                    r.SetQuery(CREDENTIAL_TANMEDIAINDEX,
                                    Txt.Get("ScraperSessionTORVETO_SelectTanMediaHeading"),
                                    Txt.Get("ScraperSessionTORVETO_SelectTanMediaPrompt"),
                                    null,
                                    aChoices.ToArray());
                    m_nLoginNextStep = NextLoginStep.ChooseTanAlias;
                    return r;
                    }

                // Captures the eight digits after "Startcode"; ScrapeValue's result is treated as
                // null when the text is absent.
                var sCode = htmlNextData.ScrapeValue("<b>Startcode (\\d{8})<\\/b>");
                string sChallengeImageUrl = htmlNextData.ScrapeAttribute("img", "QR-Code", "alt", "src");
                if (!string.IsNullOrEmpty(sChallengeImageUrl))
                    {
                    // Do this before testing for sCode: both the image url and the challenge code
                    // appear in HTML source after the "QR-Code" alt text.
                    //
                    ScraperDataUrl data = ScraperDataUrl.Parse(sChallengeImageUrl);
                    if (data == null)
                        {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorQrCode"), sChallengeImageUrl);
                        }
                    var sPrompt = Txt.Format("ScraperSessionTORVETO_QrCodePrompt", sCode);
                    // The QR image comes from a data URL, so its bytes and media type go straight
                    // into the challenge without another request.
                    r = new ScraperResult(ScraperResultChallengeType.Image, sPrompt, data.Data, data.MediaType);
                    break;
                    }

                if (sCode != null)
                    {
                    var sPrompt = Txt.Format("ScraperSessionTORVETO_ChipTanPrompt", sCode);
                    // The flicker payload is the ASCII text of the fixed prefix joined with the
                    // eight-digit start code.
                    var eFlicker = Encoding.ASCII.GetBytes("1008" + sCode);
                    r = new ScraperResult(ScraperResultChallengeType.ChipTAN, sPrompt, eFlicker, "application/x-hhd13");
                    break;
                    }

                // A bare TAN input with no start code or QR image leads to a simple TAN prompt;
                // the answer is posted as "tan" by OnContinueLogin.
                if (!htmlNextData.ScrapeElement("input", "name", "tan", ScraperElementPart.InnerHtml).IsNull)
                    {
                    r = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionTORVETO_LoginWithTan2Go"), null);
                    break;
                    }

                // None of the known challenge pages matched, so the form is submitted as is and
                // the reply is examined on the next pass.
                sHtmlResponse = HttpPostQuery(m_sLoginNextUrl, m_vLoginParams, null);
                page = new ScraperPage(sHtmlResponse);
                }   // for(...)
            
            // Reached after a break; a challenge result is returned as is, and only a plain
            // success goes on to read the accounts.
            if (r.IsSuccess)
                {
                r = _AfterLogin(out vAccts);
                }

            return r;
            }

        /// <summary>
        /// Needs the form URL and inputs stored by OnLogin or _LoginChooseTanAlias, which OnLoad
        /// may restore; without them the call is out of order and throws.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
            {
            if (m_sLoginNextUrl == null || m_vLoginParams == null)
                {
                throw new InvalidOperationException();
                }

            vAccts = null;
            // Squeeze is applied before the length check, so a TAN typed with spacing can still
            // pass.
            string sChallengeResponse = Txt.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));

            ScraperPage page;
            ScraperResult r;

            if (!string.IsNullOrEmpty(sChallengeResponse))
                {
                // cast: TORVETO_AuthCodes:MIT_TAN
                if (sChallengeResponse.Length != 6 || !SepaUtil.IsNumeric(sChallengeResponse))
                    {
                    m_sLoginNextUrl = null;
                    m_vLoginParams = null;
                    _Logout();

                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionTORVETO_MalformedTan"), null);
                    }

                // Set rather than Add, so the TAN replaces any empty "tan" value copied from the
                // form.
                m_vLoginParams.Set("tan", sChallengeResponse);
                }
            else
                {
                // cast: TORVETO_AuthCodes:OHNE_TAN
                var vPostData = new UrlQueryParams();
                // No TAN means app confirmation: one GET with the polling event asks the server
                // for the confirmation state as JSON.
                vPostData.Add("$event", "pollingVerification");

                string sJsonResponse = HttpGet(m_sLoginNextUrl, vPostData, null);
                var js = JsonObject.Parse(sJsonResponse);
                // The state is read from "guiState" and, if that is empty, from "state".
                var sState = js.GetIfNotEmpty("guiState");
                if (string.IsNullOrEmpty(sState))
                    {
                    sState = js.GetIfNotEmpty("state");
                    }
                // Only a processed state, or MAP_TO_EXIT, goes on to post the stored form; every
                // other state, including an empty one, logs out with a message.
                switch (sState)
                    {
                    case "MAP_TO_EXIT":
                        // no-break
                    case "PROCESSED":
                        // Do only the confirm login post below.
                        break;

                    case "WAITING":
                        _Logout();
                        return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionTORVETO_LoginNotConfirmed"), sJsonResponse);

                    case "EXPIRED":
                        _Logout();
                        return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionTORVETO_LoginExpired"), sJsonResponse);

                    case "CONCURRENT_LOGIN":
                        _Logout();
                        return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionTORVETO_LoginConcurrent"), sJsonResponse);
                        
                    default:
                        _Logout();
                        return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Format("ScraperSessionTORVETO_LoginUnknownGuiState", sState), sJsonResponse);
                    }
                }

            // Both branches end by posting the stored form, which carries the TAN when one was
            // given.
            var sHtmlResponse = HttpPostQuery(m_sLoginNextUrl, m_vLoginParams, null);

            // The pending form is used once and cleared at once, so a second continuation throws
            // instead of posting again.
            m_sLoginNextUrl = null;
            m_vLoginParams = null;

            page = new ScraperPage(sHtmlResponse);
            r = _GetErrorMessage(page);
            if (r.IsSuccess)
                {
                r = _AfterLogin(out vAccts);
                }
            // Any failure after the post logs out, so no half-open session is left behind.
            if (!r.IsSuccess)
                {
                _Logout();
                }

            return r;
            }

        /// <summary>
        /// Returns success unless the page shows a visible error box; it also updates m_sLogoutUrl
        /// on every call, which is why callers pass each new page through it.
        /// </summary>
        ScraperResult _GetErrorMessage(ScraperRange aHtmlResponse)
            {
            ScraperResult r = ScraperResult.Success;

            m_sLogoutUrl = aHtmlResponse.ScrapeLink("logout", "id");
            if (m_sLogoutUrl == null) // NOTE: This is a workaround, because the extraction appears to be broken.
                {
                m_sLogoutUrl = "/torveto/TorvetoTransactionBanking/banner.xhtml?$event=logout";
                }

            // Only error boxes inside the application area count.
            var htmlErrors = aHtmlResponse.ScrapeElementByClassname("div", "applicationForm", ScraperElementPart.InnerHtml);
            var divsErrors = htmlErrors.ScrapeAllElements("div", "class", "errorMessage", int.MaxValue, ScraperElementPart.OuterHtml);
            foreach (ScraperRange div in divsErrors)
                {
                // Boxes hidden by inline style are template placeholders and are skipped.
                string sStyle = div.ScrapeAttribute("div", "style");
                if (!string.IsNullOrEmpty(sStyle) && sStyle.Contains("display: none;"))
                    {
                    continue;
                    }

                // An empty box still counts as a login failure with a generic text, and the
                // form-field hint is mapped to a wrong-TAN message.
                var sErrorMsg = div.HtmlText;
                if (string.IsNullOrEmpty(sErrorMsg))
                    {
                    sErrorMsg = Txt.Get("ScraperSessionTORVETO_ErrorLogin");
                    }
                else if (sErrorMsg.Contains("Bitte prüfen Sie die markierten Felder."))
                    {
                    sErrorMsg = Txt.Get("ScraperSessionTORVETO_ErrorWrongTAN");
                    }

                // Only the first visible error is reported, with the page HTML attached.
                r = new ScraperResult(ScraperResultCode.LoginFailure, sErrorMsg, aHtmlResponse.HtmlRange);
                break;
                }

            return r;
            }

        /// <summary>
        /// Second half of the TAN-medium choice: posts the chosen index, keeps the next form, and
        /// asks for a TAN that OnContinueLogin submits.
        /// </summary>
        ScraperResult _LoginChooseTanAlias(JsonObject jsCredential)
            {
            var sCredential = jsCredential.GetIfNotEmpty(CREDENTIAL_TANMEDIAINDEX);
            if (string.IsNullOrEmpty(sCredential))
                {
                _Logout();
                return ScraperResult.Failure;
                }

            var vPostData = new UrlQueryParams();
            // sCredential is the position ID from the choice list that OnLogin built.
            vPostData.Add("slDeviceNames", sCredential);
            vPostData.Add("$event", "next");

            ScraperPage page = new ScraperPage(HttpPostQuery(m_sLoginNextUrl, vPostData, null));
            // Cleared before the reply is parsed, so the URL is empty if a later step fails;
            // ScrapeForm then sets it again on success.
            m_sLoginNextUrl = null;

            var r = _GetErrorMessage(page);
            if (!r.IsSuccess)
                {
                _Logout();
                return r;
                }

            var nextPage = page.ScrapeElementByClassname("div", "applicationForm", ScraperElementPart.InnerHtml);
            // The reply must contain a further form; without one the login is abandoned.
            var htmlNextData = nextPage.ScrapeForm(out m_sLoginNextUrl);
            if (htmlNextData.IsNull)
                {
                _Logout();
                return ScraperResult.Failure;
                }

            m_vLoginParams = new UrlQueryParams();
            htmlNextData.AddAllInputs(m_vLoginParams);

            // Posting the TAN is left to OnContinueLogin, which uses the form URL and inputs
            // stored just above.
            return new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionTORVETO_LoginWithTan2Go"), null);
            }

        /// <summary>
        /// Reads the financial-status page and fills m_aCreditCardData with one entry per card row;
        /// only this method adds to the dictionary.
        /// </summary>
        ScraperResult _AfterLogin(out SepaAccount[] vAccts)
            {
            vAccts = null;

            // A relative path, so the request depends on the session's current site.
            var sResponseHtml = HttpGet("/TorvetoTransactionBanking/content/banking/financialstatus/FinancialComposite/FinancialStatus.xhtml", (UrlQueryParams)null);
            var page = new ScraperPage(sResponseHtml);
            ScraperResult r = _GetErrorMessage(page);
            if (!r.IsSuccess)
                {
                return r;
                }

            // Find tables with account infos.
            int iStart = 0;
            // Each pass looks for the next status table after the previous one; at most 100 tables
            // are read.
            for (int ii = 0; ii < 100; ii++)
                {
                var table = page.SubRange(iStart).ScrapeElementByClassname("table", "financialStatusTable", ScraperElementPart.InnerHtml);
                if (table.IsNull)
                    {
                    // No more tables. Stop.
                    if (m_aCreditCardData.Count == 0)
                        {
                        // With no cards collected, a bank notice form is shown to the user (its
                        // heading plus up to two paragraphs); otherwise a generic no-table error
                        // is returned.
                        var htmlError = page.ScrapeElementByClassname("form", "form validate", ScraperElementPart.InnerHtml);
                        if (!htmlError.IsNull)
                            {
                            var sError = htmlError.ScrapeElement("h1", ScraperElementPart.InnerHtml).HtmlText;
                            foreach (var p in htmlError.ScrapeAllElements("p", null, null, 2, ScraperElementPart.InnerHtml))
                                {
                                sError += "\r\n" + p.HtmlText;
                                }

                            return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionTORVETO_MessageFromBank", sError), sResponseHtml);
                            }
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorNoStatusTableFound"), sResponseHtml);
                        }
                    // If cards were already collected, a missing table just ends the scan.
                    break;
                    }

                // Moving the start offset past this table makes the next search find the following
                // table instead of the same one.
                iStart = table.EndOffset;

                // Matches four digits, eight asterisks and four digits, the same shape
                // _MaskedCreditCardNumber builds, so keys written here match later lookups.
                Regex iban = new Regex(@"\d{4}\*{8}\d{4}");
                // Rows are read by position, at most 100 per table, until none is left.
                for (int jj = 1; jj <= 100; jj++)
                    {
                    var row = table.ScrapeElementByPosition("tr", jj, ScraperElementPart.InnerHtml);
                    if (row.IsNull)
                        {
                        break;
                        }

                    var htmlIban = row.ScrapeElementByClassname("div", "iban", ScraperElementPart.InnerHtml).HtmlText;
                    if (htmlIban != null)
                        {
                        // Match the masked credit card number to retrieve the credit card.
                        Match mm = iban.Match(htmlIban);
                        if (mm.Success)
                            {
                            string sIban = mm.Groups[0].Value;

                            string sDate = row.ScrapeElementByClassname("td", "bookingDate", ScraperElementPart.InnerHtml).HtmlText;
                            string sAmount = row.ScrapeElementByClassname("td", "amount", ScraperElementPart.InnerHtml).HtmlText;
                            var htmlLinks = row.ScrapeElementByClassname("td", "actions", ScraperElementPart.InnerHtml).HtmlRange;

                            var creditCardData = new CreditCardData();
                            // The card is registered before its balance is parsed, so it can be
                            // found even without a balance.
                            m_aCreditCardData[sIban] = creditCardData;

                            if (!string.IsNullOrEmpty(sDate) && !string.IsNullOrEmpty(sAmount))
                                {
                                // A date or amount that fails to parse leaves Balance null, and
                                // OnDownloadBalances then reports NotSupported for that card.
                                try
                                    {
                                    DateTime date = ScraperUtil.ParseDate(sDate, "DMY");
                                    decimal amount = ScraperUtil.ParseValue(sAmount);
                                    creditCardData.Balance = new SepaBalance(amount, "EUR", date, SepaBalanceType.ClosingBooked);
                                    }
                                catch // Not fatal.
                                    {
                                    }
                                }

                            // Links are matched by their visible text; the transactions link is
                            // what OnDownloadStatement later downloads.
                            if (htmlLinks != null)
                                {
                                creditCardData.TransactionsUrl = ScraperHelper.ScrapeLinkContaining(htmlLinks, "Umsätze");
                                creditCardData.DetailsUrl = ScraperHelper.ScrapeLinkContaining(htmlLinks, "Details");

                                // Retrieve the credit limit and credit card holder.
                                if (creditCardData.Balance != null && creditCardData.DetailsUrl != null)
                                    {
                                    var detailsPage = new ScraperPage(HttpGet(creditCardData.DetailsUrl, (UrlQueryParams)null));
                                    // The limit is read from the formBox paragraph at position 3
                                    // and used only if its label is one of the two expected
                                    // captions.
                                    var detailsHtml = detailsPage.ScrapeElementByPosition("p", "class", "clearfix formBox", 3, ScraperElementPart.InnerHtml);
                                    var ele = detailsHtml.ScrapeElement("span", ScraperElementPart.InnerHtml);
                                    if (ele.HtmlText == "Kartenlimit" || ele.HtmlText == "Kreditlinie")
                                        {
                                        detailsHtml = detailsHtml.ScrapeElement("strong", ScraperElementPart.InnerHtml);
                                        string sLimit = detailsHtml.HtmlText;

                                        // E.g. "2.500,00 EUR" has its four-character " EUR" suffix
                                        // cut to "2.500,00" before ParseValue.
                                        if (!string.IsNullOrEmpty(sLimit) && sLimit.EndsWith(" EUR"))
                                            {
                                            // Remove " EUR".
                                            decimal amount = ScraperUtil.ParseValue(sLimit.Substring(0, sLimit.Length - 4));
                                            creditCardData.Balance.CreditLineAmount.Amount = amount;
                                            creditCardData.Balance.CreditLineAmount.Currency = "EUR";
                                            }
                                        }

                                    string sCardHolder = null;
                                    // The card holder comes from the formBox paragraph at position
                                    // 0; if its label differs, the holder stays null.
                                    detailsHtml = detailsPage.ScrapeElementByPosition("p", "class", "clearfix formBox", 0, ScraperElementPart.InnerHtml);
                                    ele = detailsHtml.ScrapeElement("span", ScraperElementPart.InnerHtml);
                                    if (ele.HtmlText == "Kreditkarteninhaber")
                                        {
                                        detailsHtml = detailsHtml.ScrapeElement("strong", ScraperElementPart.InnerHtml);
                                        sCardHolder = detailsHtml.HtmlText;
                                        }

                                    // Called for every card whose details page was fetched, with a
                                    // null holder when no holder was found.
                                    AddCardDetails(sCardHolder, sIban);
                                    }
                                }
                            }
                        }
                    }
                }
            return ScraperResult.Success;
            }

        /// <summary>
        /// Serves balances only from the data collected at login; nothing is fetched here.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
            {
            vaBalances = null;

            CreditCardData data;
            var r = _GetCreditcardData(aAcct.OtherId, out data);
            // A lookup failure is returned as is; a known card without a parsed balance yields
            // NotSupported.
            if (r.IsSuccess && data != null)
                {
                if (data.Balance != null)
                    {
                    vaBalances = new SepaBalance[1];
                    vaBalances[0] = data.Balance;
                    r = ScraperResult.Success;
                    }
                else
                    {
                    vaBalances = null;
                    r = ScraperResult.NotSupported;
                    }
                }

            return r;
            }

        /// <summary>
        /// Downloads the card's transaction list as CSV from the date given up to today and
        /// converts it into a statement bound to aAcct.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
            {
            aStmt = null;

            ScraperResult r;
            string sResponseHtml = null;

            var sCreditCardNumber = aAcct.OtherId;
            // OtherId must hold the full card number; it is masked here to find both the
            // dictionary entry and the dropdown option.
            if (string.IsNullOrEmpty(sCreditCardNumber))
                {
                throw new ArgumentException();
                }

            CreditCardData data;
            r = _GetCreditcardData(sCreditCardNumber, out data);
            if (!r.IsSuccess || data == null)
                {
                return r;
                }

            // Download the Umsatzliste.
            sResponseHtml = HttpGet(data.TransactionsUrl, (UrlQueryParams)null);

            // FUTURE NOTE: ScrapeElement() does not work, because the tag contains "\r\n\t\t".
            string htmlForm = ScraperHelper.ScrapeElementByClassname(sResponseHtml, "form", "form", true);
            if (htmlForm == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorNoForm"), sResponseHtml);
                }

            string htmlSelect = ScraperHelper.ScrapeElement(htmlForm, "select", "name", "slAllAccounts");
            if (htmlSelect == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorNoSelect"), sResponseHtml);
                }

            string sAllAccountsValue;
            // Finds the dropdown option whose text contains the masked number and takes its value,
            // which identifies the card in the search post.
            r = _FindOptionValue(htmlSelect, sCreditCardNumber, out sAllAccountsValue);
            if (!r.IsSuccess)
                {
                return r;
                }

            var htmlStatusSelect = ScraperHelper.ScrapeElement(htmlForm, "select", "name", "slTransactionStatus");

            var csv = new ScraperCsvTorvetoVisa();
            // Passes false, so the date-range search runs rather than the period search.
            byte[] vnCsv = _DownloadCSV(htmlForm, sAllAccountsValue, tFromDate, false);
            if (vnCsv == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorNoData"), null);
                }

            // The whole CSV byte array is converted in one go.
            r = csv.Convert(out aStmt, vnCsv, 0, vnCsv.Length);

            if (aStmt != null)
                {
                aStmt.Account = aAcct;
                }

            return r;
            }

        public override void OnLogout()
            {
            _Logout();
            }

        /// <summary>
        /// Clears the pending-login fields first, so they are reset even if the logout request
        /// throws; exceptions are swallowed, so callers may log out at any point.
        /// </summary>
        void _Logout()
            {
            try
                {
                m_sLoginNextUrl = null;
                m_vLoginParams = null;
                m_nLoginNextStep = NextLoginStep.None;

                if (!string.IsNullOrEmpty(m_sLogoutUrl))
                    {
                    HttpGet(m_sLogoutUrl, (UrlQueryParams)null);
                    }

                // Cleared after the request, so a repeated call sends no second logout.
                m_sLogoutUrl = null;
                }
            catch
                {
                }
            }

        /// <summary>
        /// Adds each named input with the value scraped from the page, in the order of the name
        /// array.
        /// </summary>
        void _CopyFormData(string sHtmlResponse, string[] vsInputNames, UrlQueryParams aPostData)
            {
            foreach (string s in vsInputNames)
                {
                string sValue = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", s, "name", "value");
                aPostData.Add(s, sValue);
                }
            }

        /// <summary>
        /// Walks the options by position until one contains the masked number; running out of
        /// options returns a card-not-found failure.
        /// </summary>
        ScraperResult _FindOptionValue(string sSelectHtml, string sCreditcardNumber, out string sOptionValue)
            {
            sOptionValue = null;

            // A card number that is not 16 characters gives null here.
            string sMatch = _MaskedCreditCardNumber(sCreditcardNumber); ;
            for (int ii = 0; ; ii++)
                {
                string sOption = ScraperHelper.ScrapeElementByPosition(sSelectHtml, "option", ii);
                if (sOption == null)
                    {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionTORVETO_ErrorCardNotFound", sMatch), sSelectHtml);
                    }

                if (sOption.Contains(sMatch))
                    {
                    // Without a value attribute, the option's text with tags stripped is used
                    // instead.
                    sOptionValue = ScraperHelper.ScrapeAttribute(sOption, "option", "value");
                    if (sOptionValue == null)
                        {
                        sOptionValue = ScraperHtmlUtil.StripHtmlTags(sOption);
                        }
                    break;
                    }
                }

            return ScraperResult.Success;
            }

        /// <summary>
        /// Fails when the number cannot be masked (not 16 characters) or when _AfterLogin recorded
        /// no card under the masked key.
        /// </summary>
        ScraperResult _GetCreditcardData(string sCreditCardNumber, out CreditCardData aCreditCardData)
            {
            aCreditCardData = null;

            string sIBAN = _MaskedCreditCardNumber(sCreditCardNumber);
            if (sIBAN == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionTORVETO_ErrorNoCreditCardNumber"), null);
                }

            if (!m_aCreditCardData.TryGetValue(sIBAN, out aCreditCardData))
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionTORVETO_ErrorCardNotFound", sIBAN), null);
                }

            return ScraperResult.Success;
            }

        /// <summary>
        /// Formats as two-digit day, two-digit month and four-digit year separated by dots;
        /// DateTime.MinValue gives an empty string, which leaves the search field blank.
        /// </summary>
        static string _FormatDate(DateTime tDate)
            {
            if (tDate == DateTime.MinValue)
                {
                return string.Empty;
                }
            return tDate.ToString("dd.MM.yyyy");
            }

        /// <summary>
        /// Keeps the first and last four digits and masks the middle eight, e.g. "1234567812345678"
        /// becomes "1234********5678"; other lengths and null give null.
        /// </summary>
        static string _MaskedCreditCardNumber(string sCreditCardNumber)
            {
            if (sCreditCardNumber == null || sCreditCardNumber.Length != 16)
                {
                return null;
                }
            return sCreditCardNumber.Substring(0, 4) + new string('*', 8) + sCreditCardNumber.Substring(12, 4);
            }

        /// <summary>
        /// Posts the search form with the chosen filter, finds the CSV export link in the reply,
        /// and returns that file's raw bytes, or null if nothing was downloaded.
        /// </summary>
        byte[] _DownloadCSV(string sForm, string sAllAccountsValue, DateTime tFromDate, bool fAdvised)
            {
            UrlQueryParams q = new UrlQueryParams();
            q.Add("$event", "search");
            q.Add("slAllAccounts", sAllAccountsValue);
            // The two branches differ in transaction status, filter type and whether posting dates
            // are sent; only the else branch uses tFromDate.
            if (fAdvised)
                {
                q.Add("slTransactionStatus", "1");
                q.Add("slSearchPeriod", "0");
                q.Add("filterType", "PERIOD");
                q.Add("postingDate", "");
                q.Add("toPostingDate", "");
                }
            else
                {
                q.Add("slTransactionStatus", "0");
                q.Add("slSearchPeriod", "0");
                q.Add("filterType", "DATE_RANGE");
                // The start date is converted to German time before formatting, and the end date
                // is today's date from FinUtil.
                q.Add("postingDate", _FormatDate(FinUtil.ConvertToGermanTime(tFromDate)));
                q.Add("toPostingDate", _FormatDate(FinUtil.Today));
                }

            // The post goes to the action of the form passed in, so that form must come from the
            // transaction page just loaded.
            var url = ScraperHelper.ScrapeAttribute(sForm, "form", "action");
            var html = HttpPostQuery(url, q, null);
            var htmlExport = ScraperHelper.ScrapeElementByClassname(html, "a", "evt-csvExport", true);
            var exportUrl = ScraperHelper.ScrapeAttribute(htmlExport, "a", "href");
            byte[] vnData = HttpGetRaw(exportUrl, null);
            if (vnData == null)
                {
                return null;
                }

            return vnData;
            }

        /// <summary>
        /// Detects the notice that asks for an alternative TAN procedure and turns the login names
        /// listed there into a query for the user ID; any other page gives success.
        /// </summary>
        ScraperResult _AssertTanProc(ScraperRange aPage)
            {
            ScraperResult r = ScraperResult.Success;

            string sAction;
            // Narrows the page to the notice form, so the heading and paragraphs below are read
            // from that form only.
            aPage = aPage.ScrapeForm(out sAction, "genericNoticeForm");

            var sHeading = aPage.ScrapeElement("h4", ScraperElementPart.InnerHtml);
            if (sHeading.HtmlText == "Alternatives TAN-Verfahren verwenden")
                {
                // Captures the procedure name and a login name of 7 to 15 characters from each
                // paragraph.
                Regex login = new Regex(@"Anmeldename (chipTAN|TAN2go): (.{7,15})");
                var vChoices = new List<ScraperResultQueryChoice>();

                var paras = aPage.ScrapeAllElements("p", null, null, int.MaxValue, ScraperElementPart.InnerHtml);
                foreach (var p in paras)
                    {
                    Match mm = login.Match(p.HtmlText);
                    if (mm.Success)
                        {
                        var sTanType = mm.Groups[1].Value;
                        // The login name is both the choice ID and part of its label, so the
                        // answer arrives as the new user ID credential.
                        var sUserId = mm.Groups[2].Value;

                        if (!string.IsNullOrEmpty(sUserId))
                            {
                            var choice = new ScraperResultQueryChoice(sUserId,
                                Txt.Format("ScraperSessionTORVETO_TanProcChoice", sTanType, sUserId), false);

                            vChoices.Add(choice);
                            }
                        }
                    }

                r = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
                // The query's answer replaces CREDENTIAL_USERID, and the next OnLogin uses it as
                // the login name.
                r.SetQuery(CREDENTIAL_USERID,
                                Txt.Get("ScraperSessionTORVETO_ChooseTanProcHeading"),
                                Txt.Get("ScraperSessionTORVETO_ChooseTanProcPrompt"),
                                null,
                                vChoices.ToArray());


                // The session is logged out at once, since the login must restart with the chosen
                // user ID.
                if (m_sLogoutUrl != null)
                    {
                    HttpGet(m_sLogoutUrl, (UrlQueryParams)null);
                    }
                }

            return r;
            }


        /// <summary>
        /// Maps a masked card number to the data read at login; it is filled by _AfterLogin and
        /// read by the download methods.
        /// </summary>
        private IDictionary<string, CreditCardData> m_aCreditCardData = new Dictionary<string, CreditCardData>();

        /// <summary>
        /// Per-card data from the status page: the transaction and details link URLs and the
        /// balance, which may be null.
        /// </summary>
        class CreditCardData
            {
            public string TransactionsUrl { get; set; }
            public string DetailsUrl { get; set; }
            public SepaBalance Balance { get; set; }
            }


        /// <summary>
        /// Logout link taken by _GetErrorMessage from the latest page; it is also persisted.
        /// </summary>
        string m_sLogoutUrl;
        /// <summary>
        /// Action of the form still to be posted to finish login; it is null when no login is
        /// pending.
        /// </summary>
        string m_sLoginNextUrl;
        NextLoginStep m_nLoginNextStep;
        /// <summary>
        /// Inputs of that pending form, posted by OnContinueLogin with the TAN added when one is
        /// given.
        /// </summary>
        UrlQueryParams m_vLoginParams;
        }
    }
