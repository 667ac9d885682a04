/*
 * Logs into a savings-account website by scraping HTML, then reuses values taken from the
 * post-login page for later balance, statement and document downloads. OnLogin must run first: it
 * fills the balance text, transaction link, IBAN, postbox link and logout action, which the other
 * overrides read back from fields. OnLoad and OnSave persist those five strings, so a restored
 * session can skip the login page. OnDownloadDocumentList caches the postbox items it parsed, and
 * OnDownloadDocument uses that cache or fetches the postbox again when it is empty. Page parsing
 * relies on two space-splitting helpers that drop a leading label from each scraped text.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Galvira;
using Galvira.Json;
using Galvira.Interweb;

namespace Galvira.Scraper
{
    /// <summary>
    /// Session for one account: each download override returns a ScraperResult and fills its out
    /// value only on success, leaving it null otherwise.
    /// </summary>
    public class ScraperSessionBarclaysTagesgeld : ScraperSession
    {
        /// <summary>
        /// Raw balance text in German number format, e.g. "1.234,56", kept unparsed so
        /// OnDownloadBalances and OnDownloadStatement can both parse it.
        /// </summary>
        private string				m_sBetrag;
        /// <summary>
        /// Address of the transaction list page, taken from the second action button on the
        /// overview page.
        /// </summary>
        private string				m_sUmsatzLink;
        private string				m_sLogoutFormAction;
        /// <summary>
        /// IBAN with all whitespace removed; the download methods compare it with the requested
        /// account to refuse a different account.
        /// </summary>
        private string				m_sIBAN;
        /// <summary>
        /// Postbox address, already rewritten in OnLogin so it points at the statement folder
        /// rather than the index page.
        /// </summary>
        private string              m_sPostboxLink;
        /// <summary>
        /// Postbox items cached by OnDownloadDocumentList; it is not saved in OnSave, so after a
        /// reload it is null and OnDownloadDocument fetches the postbox again.
        /// </summary>
        private ScraperRange[]      m_vKontoauszuege;

        /// <summary>
        /// Restores the fields written by OnSave under the same key names; m_vKontoauszuege is not
        /// restored.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            m_sBetrag = js.GetIfNotEmpty("m_sBetrag");
            m_sUmsatzLink = js.GetIfNotEmpty("m_sUmsatzLink");
            m_sLogoutFormAction = js.GetIfNotEmpty("m_sLogoutFormAction");
            m_sIBAN = js.GetIfNotEmpty("m_sIBAN");
            m_sPostboxLink = js.GetIfNotEmpty("m_sPostboxLink");
        }

        /// <summary>
        /// Writes the five string fields under their own names so OnLoad can read them back.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sBetrag", m_sBetrag);
            js.SetIfNotEmpty("m_sUmsatzLink", m_sUmsatzLink);
            js.SetIfNotEmpty("m_sLogoutFormAction", m_sLogoutFormAction);
            js.SetIfNotEmpty("m_sIBAN", m_sIBAN);
            js.SetIfNotEmpty("m_sPostboxLink", m_sPostboxLink);
        }

        public override ScraperResult OnLogin(out Sepa.SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            // Both values are required; if either is empty the method returns before any HTTP
            // request is sent.
            string sUserId = (string)jsCredential[CREDENTIAL_USERID];
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
            if (String.IsNullOrEmpty(sUserId) || String.IsNullOrEmpty(sPassword))
            {
                return ScraperResult.Failure;
            }

            TraceLine(TraceLevel.Info, "--- OnLogin ---");
            string sPageHtml = HttpGet(@"https://tagesgeld.easybank.de/");
            TraceLine(TraceLevel.Info, sPageHtml);

            string sFormAction;
            // Collects the input fields of the login form on the start page, hidden ones included,
            // along with its action URL, so the POST repeats every value the page expects.
            UrlQueryParams kvParams = ScraperHelper.ScrapeFormParams(
                out sFormAction,
                sPageHtml);
            if (String.IsNullOrEmpty(sFormAction))
            {
                TraceLine(TraceLevel.Error, "---- Missing Login Form ----");
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_ErrorLoginNotFound"),
                    sPageHtml);
            }

            // Only the two credential inputs are overwritten; all other scraped form values are
            // posted unchanged.
            kvParams.Set("login[b_usr]", sUserId);
            kvParams.Set("login[b_pwd]", sPassword);
            sPageHtml =
                HttpPostQuery(
                    sFormAction,
                    kvParams);

            TraceLine(TraceLevel.Info, sPageHtml);

            ScraperPage page = new ScraperPage(sPageHtml);

            string sIBAN = null;
            string sAcctNo = null;
            string sBIC = null;
            // Each overview value is read from a labelled div whose text begins with a caption;
            // _GetAfterSpace drops the caption, so a missing space leaves the value null and fails
            // the check below.
            ScraperRange eUebersicht = page.ScrapeElement("div", "class", "uebersicht");
            if (!eUebersicht.IsNull)
            {
                ScraperRange eSaldo = eUebersicht.ScrapeElement("div", "class", "saldo");
                if (!eSaldo.IsNull)
                {
                    // For saldo text such as "Saldo 1.234,56 EUR", the inner call gives "1.234,56
                    // EUR" and the outer call keeps "1.234,56".
                    m_sBetrag = _GetBeforeSpace(_GetAfterSpace(eSaldo.HtmlText.Trim()));
                }
                ScraperRange eKontonummer = eUebersicht.ScrapeElement("div", "class", "kontonummer");
                if (!eKontonummer.IsNull)
                {
                    sAcctNo = _GetAfterSpace(eKontonummer.HtmlText.Trim());
                }
                ScraperRange eIBAN = eUebersicht.ScrapeElement("div", "class", "iban");
                if (!eIBAN.IsNull)
                {
                    // Spaces inside the IBAN are removed here so it can be compared and stored as
                    // one token.
                    sIBAN = _GetAfterSpace(eIBAN.HtmlText.Trim()).Replace(" ", string.Empty);
                }
                ScraperRange eBIC = eUebersicht.ScrapeElement("div", "class", "bic");
                if (!eBIC.IsNull)
                {
                    sBIC = _GetAfterSpace(eBIC.HtmlText.Trim());
                }
            }

            ScraperRange eAktionen = page.ScrapeElement("div", "class", "aktionen");
            if (!eAktionen.IsNull)
            {
                ScraperRange[] eActions = eAktionen.ScrapeAllElements("a", "class", "action-button");
                // Exactly two action buttons are expected; any other count fails the login,
                // because the transaction link is taken from the second one by position.
                if (eActions == null || eActions.Length != 2)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        sPageHtml);
                }
                // If the aktionen div is missing, this field keeps whatever value it had before,
                // possibly one loaded by OnLoad, and the emptiness check below tests that value.
                m_sUmsatzLink = eActions[1].ScrapeAttribute("a", "href");
            }
            
            // All five values are mandatory; failing here keeps later calls from running on a
            // partial session.
            if (String.IsNullOrEmpty(m_sBetrag) ||
                String.IsNullOrEmpty(sAcctNo) ||
                String.IsNullOrEmpty(sIBAN) ||
                String.IsNullOrEmpty(sBIC) ||
                String.IsNullOrEmpty(m_sUmsatzLink))
            {
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                    sPageHtml);
            }

            string sOwner = null;
            // The owner name is optional: when the title is missing or has no space, the account
            // is built without an owner name.
            ScraperRange eTitel = page.ScrapeElement("h1", "class", "page-title");
            if (!eTitel.IsNull)
            {
                sOwner = _GetAfterSpace(eTitel.HtmlText.Trim());
            }
            // The logout action is required so OnLogout can end the server session; the page
            // counts as incomplete without it.
            if (page.ScrapeForm(out m_sLogoutFormAction, "logout-form", "id").IsNull ||
                string.IsNullOrEmpty(m_sLogoutFormAction))
            {
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                    sPageHtml);
            }

            // The postbox menu item must be present even if its link turns out empty; an empty
            // link then simply disables the document downloads.
            ScraperRange ePostbox = page.ScrapeElement("li", "class", "nav-postfach");
            if (ePostbox.IsNull)
            {
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                    sPageHtml);
            }
            string sPostboxLink = ePostbox.ScrapeAttribute("a", "href");
            if (!string.IsNullOrWhiteSpace(sPostboxLink))
            {
                // Swaps the "index" part of the link for "ordner/1", so every later postbox fetch
                // loads that folder page instead.
                if (sPostboxLink.Contains("index")) sPostboxLink = sPostboxLink.Replace("index", "ordner/1");
            }
            m_sPostboxLink = sPostboxLink;

            Sepa.SepaAccount acct = new Sepa.SepaAccount();
            acct.TypeCode = "ONDP";
            if (!string.IsNullOrEmpty(sIBAN))
            {
                // Removes any remaining whitespace, including tabs or line breaks, before building
                // the IBAN object and the stored copy.
                Regex wsRegEx = new Regex(@"\s+");
                string sIBANWs = wsRegEx.Replace(sIBAN, "");

                acct.IBAN = new Sepa.SepaIBAN(sIBANWs);
                m_sIBAN = sIBANWs;
            }
            if (!string.IsNullOrEmpty(sBIC))
            {
                acct.Servicer.BIC = new Sepa.SepaBIC(sBIC);
            }
            acct.Currency = @"EUR";
            // Name, currency and type code are fixed; only IBAN, BIC, owner and the account number
            // in OtherId come from the page.
            acct.Name = ScraperBarclaysTagesgeld.PRODUCTNAME;
            if (!string.IsNullOrEmpty(sOwner))
            {
                acct.Owner.Name = sOwner;
            }
            acct.OtherId = sAcctNo;

            vAccts = new Sepa.SepaAccount[1] { acct };
            return ScraperResult.Success;
        }

        /// <summary>
        /// Builds a single closing booked balance from the saldo text saved at login, without a new
        /// HTTP request.
        /// </summary>
        public override ScraperResult OnDownloadBalances(
            out Sepa.SepaBalance[] vaBalances,
            Sepa.SepaAccount aAcct)
        {
            vaBalances = null;

            string sIBAN = m_sIBAN;
            // The IBAN check is skipped when no IBAN was stored or no account is passed; a
            // non-matching IBAN, compared case-insensitively, returns Failure.
            if (!string.IsNullOrEmpty(sIBAN) && aAcct != null)
            {
                if (!sIBAN.Equals(aAcct.IBAN.IBAN, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ScraperResult.Failure;
                }
            }
            string sBetrag = m_sBetrag;
            if (string.IsNullOrWhiteSpace(sBetrag))
            {
                return ScraperResult.Failure;
            }
            TraceLine(TraceLevel.Info, "--- OnDownloadBalances ---");

            // German format means "." groups thousands and "," marks decimals, so "1.234,56"
            // becomes 1234.56.
            decimal ldBetrag = ScraperUtil.ParseValue(sBetrag, ScraperDecimalFormat.German);
            vaBalances = new Sepa.SepaBalance[1]{
                new Sepa.SepaBalance(ldBetrag,"EUR",DateTime.Now,Sepa.SepaBalanceType.ClosingBooked)};

            return ScraperResult.Success;
        }

        /// <summary>
        /// Fetches the transaction list and turns each row into a booked statement entry,
        /// optionally asking the site first for a longer period.
        /// </summary>
        public override ScraperResult OnDownloadStatement(
            out Sepa.SepaStatement aStmt,
            Sepa.SepaAccount aAcct,
            DateTime tFromDate)
        {
            aStmt = null;
            string sIBAN = m_sIBAN;
            if (!string.IsNullOrEmpty(sIBAN) && aAcct != null)
            {
                if (!sIBAN.Equals(aAcct.IBAN.IBAN, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ScraperResult.Failure;
                }
            }
            string sUmsatzLink = m_sUmsatzLink;
            if (string.IsNullOrWhiteSpace(sUmsatzLink))
            {
                return ScraperResult.Failure;
            }
            TraceLine(TraceLevel.Info, "--- OnDownloadStatement ---");
            string sPageHtml = HttpGet(sUmsatzLink);
            TraceLine(TraceLevel.Info, sPageHtml);

            ScraperPage initpage = new ScraperPage(sPageHtml);
            // DateTime.MinValue means no start date: the default transaction page is used as is
            // and the filter form is not sent.
            if (tFromDate != DateTime.MinValue)
            {
                ScraperRange eZeitraumAuswahl = initpage.ScrapeElement("div", "id", "kontofilter");
                if (eZeitraumAuswahl.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_ErrorLoginNotFound"),
                        sPageHtml);
                }
                string sFormAction;
                // The period filter form inside the kontofilter div supplies its action and its
                // current inputs.
                ScraperRange eForm = eZeitraumAuswahl.ScrapeForm(out sFormAction);
                if (eForm.IsNull || string.IsNullOrEmpty(sFormAction))
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_ErrorLoginNotFound"),
                        sPageHtml);
                }
                // Any query string in the action is cut off, because the parameters are sent again
                // in kvParams; the cut happens only when '?' is past position 0.
                int iQuestionMark = sFormAction.IndexOf("?");
                if (iQuestionMark > 0)
                {
                    sFormAction = sFormAction.Substring(0, iQuestionMark).Trim();
                }
                UrlQueryParams kvParams = new UrlQueryParams();
                eForm.AddAllInputs(kvParams, false);
                // Asks for a duration of 360 with empty start and end dates, and sets status to
                // "weiter"; tFromDate itself is not sent, it only limits the rows read below.
                kvParams.Set("uf[duration]", "360");
                kvParams.Set("uf[start_date]", "");
                kvParams.Set("uf[end_date]", "");
                kvParams.Set("status", "weiter");
                // The filter is submitted as a GET with the parameters in the query, and the
                // resulting page replaces initpage.
                sPageHtml = HttpGet(sFormAction, kvParams);
                TraceLine(TraceLevel.Info, sPageHtml);

                initpage = new ScraperPage(sPageHtml);
            }

            ScraperRange eUmsatzliste = initpage.ScrapeElement("ul", "class", "umsatzliste");
            if (eUmsatzliste.IsNull)
            {
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                    sPageHtml);
            }

            // The statement takes the requested account and, if the saldo text is present, a
            // closing balance parsed the same way as in OnDownloadBalances.
            aStmt = new Sepa.SepaStatement("Rpt");
            aStmt.Account = aAcct;

            string sSaldo = m_sBetrag;
            if (!string.IsNullOrWhiteSpace(sSaldo))
            {
                Sepa.SepaBalance saldo =
                    new Sepa.SepaBalance(
                        ScraperUtil.ParseValue(sSaldo, ScraperDecimalFormat.German),
                        "EUR",
                        DateTime.Now,
                        Sepa.SepaBalanceType.ClosingBooked);
                aStmt.Balances.Add(saldo);
            }

            // Each li is one transaction; its div children are taken as inner HTML in document
            // order.
            ScraperRange[] vUmsatz = eUmsatzliste.ScrapeAllElements("li");
            foreach (ScraperRange eli in vUmsatz)
            {
                ScraperRange[] vFields = eli.ScrapeAllElements(
                    "div",
                    null,
                    null,
                    int.MaxValue,
                    ScraperElementPart.InnerHtml);
                // Rows with fewer than four divs are skipped; the fields are read by position: 0
                // purpose text, 1 booking date, 2 value date, 3 amount.
                if (vFields.Length >= 4)
                {
                    // Every field starts with a caption before its first space; a field without a
                    // space turns into null and the row is dropped by the check below.
                    string sBooking = _GetAfterSpace(vFields[1].HtmlText.Trim());
                    string sValuta = _GetAfterSpace(vFields[2].HtmlText.Trim());
                    string sVerwendung = _GetAfterSpace(vFields[0].HtmlText.Trim());
                    string sBetrag = _GetAfterSpace(vFields[3].HtmlText.Trim());
                    if (!string.IsNullOrWhiteSpace(sValuta) &&
                        !string.IsNullOrWhiteSpace(sBooking) &&
                        !string.IsNullOrWhiteSpace(sVerwendung) &&
                        !string.IsNullOrWhiteSpace(sBetrag))
                    {
                        DateTime tBooking = ScraperUtil.ParseDate(sBooking, "DMY");
                        // Reading stops at the first row booked before tFromDate, so rows further
                        // down are never checked; with DateTime.MinValue no row is earlier and the
                        // whole list is read.
                        if (tBooking < tFromDate)
                        {
                            // Stop reading data when an item was already returned.
                            break;
                        }
                        DateTime tValuta = ScraperUtil.ParseDate(sValuta, "DMY");

                        // The amount is created with a mandatory credit/debit indicator, which SetValue
                        // takes from the sign of the parsed text, so debits rely on a leading minus.
                        Sepa.SepaAmount amt = new Sepa.SepaAmount(
                            @"Amt", 
                            Sepa.SepaAmountCreditDebitIndicatorConstraint.Mandatory, 
                            true);

                        amt.SetValue(ScraperUtil.ParseValue(sBetrag, ScraperDecimalFormat.German));
                        amt.Currency = @"EUR";

                        Sepa.SepaTransactionDetails tdetails = new Sepa.SepaTransactionDetails();
                        Sepa.SepaStatementEntry ntry = Sepa.SepaStatementEntry.CreateEntry(tdetails);

                        // The entry gets its dates, the signed amount and the currency from amt,
                        // and is marked as booked.
                        ntry.ValueDate = tValuta;
                        ntry.BookingDate = tBooking;
                        ntry.Amount.SetValue(amt.Value);
                        ntry.Amount.Currency = amt.Currency;
                        ntry.StatusCode = Sepa.SepaStatementEntryStatus.Booked;

                        // The purpose text is passed through ScraperUtil.Trim with a limit of 140
                        // before it becomes the remittance information.
                        tdetails.RemittanceInformation = ScraperUtil.Trim(sVerwendung, 140);

                        aStmt.Entries.InsertEntry(ntry, true);
                    }
                }
            }
            return ScraperResult.Success;
        }

        /// <summary>
        /// Lists PDF statements from the postbox as JSON objects; the ElctrncStmtId of each object
        /// is the key that OnDownloadDocument looks up later.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(
            out JsonArray jsDocList,
            Sepa.SepaAccount aAcct,
            DateTime tFromDate)
        {
            jsDocList = null;
            string sKontoauszugLink = m_sPostboxLink;
            if (string.IsNullOrWhiteSpace(sKontoauszugLink))
            {
                return ScraperResult.Failure;
            }
            TraceLine(TraceLevel.Info, "--- OnDownloadDocumentList ---");
            string sPageHtml = HttpGet(sKontoauszugLink);
            TraceLine(TraceLevel.Info, sPageHtml);

            // Remember kontoauszuege for file download.
            ScraperRange[] vKontoauszuege;
            // A null result means the list was found; a non-null result is the failure to return
            // as is.
            ScraperResult res = _GetKontoauszuege(sPageHtml, out vKontoauszuege);
            if (res != null)
            {
                return res;
            }

            jsDocList = new JsonArray();
            // Each item must have a subject div with a link and a date div; one incomplete item
            // fails the whole list.
            foreach (ScraperRange kontoauszugPost in vKontoauszuege)
            {
                ScraperRange eBetreff = kontoauszugPost.ScrapeElement("div", "class", "betreff");
                if (eBetreff.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        sPageHtml);
                }
                ScraperRange eDownloadLink = eBetreff.ScrapeElement("a");
                if (eDownloadLink.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        sPageHtml);
                }
                ScraperRange eDate = kontoauszugPost.ScrapeElement("div", "class", "date");
                if (eDate.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        sPageHtml);
                }
                // A space is appended so _GetBeforeSpace also finds one when the date is the last
                // word: "Datum DD.MM.YYYY" gives "DD.MM.YYYY " and then "DD.MM.YYYY".
                DateTime daDate = ScraperUtil.ParseDate(_GetBeforeSpace(_GetAfterSpace(eDate.HtmlText.Trim()) + " "), "DMY");
                // Items before tFromDate end the loop, so the listing relies on the postbox order;
                // the items below the first older one are not checked.
                if (daDate < tFromDate)
                {
                    break; // Skip remaining entries
                }

                JsonObject jsDoc = new JsonObject();
                jsDoc["FileTp"] = "SPDF";
                jsDoc["CreDt"] = JsonDate.ToDateString(daDate);
                // The link's id becomes the document key and its visible text the title; CreDt
                // holds the parsed date.
                jsDoc["ElctrncStmtId"] = eDownloadLink.ScrapeAttribute("a", "id");
                jsDoc["FileTtl"] = eDownloadLink.HtmlText.Trim();

                jsDocList.Add(jsDoc);
            }
            // The cache is set only after the loop finishes, so a failed listing leaves any
            // earlier cache as it was; it holds all parsed items, including those past the date
            // cutoff.
            m_vKontoauszuege = vKontoauszuege;
            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads the PDF whose link id matches ElctrncStmtId from a document object built by
        /// OnDownloadDocumentList.
        /// </summary>
        public override ScraperResult OnDownloadDocument(
            out byte[] vbPDF,
            Sepa.SepaAccount aAcct,
            JsonObject jsDoc)
        {
            vbPDF = null;
            if (jsDoc == null ||
                !jsDoc.HasOwnProperty("ElctrncStmtId"))
            {
                TraceLine(TraceLevel.Error, "--- Null ElctrncStmtId ---");
                return ScraperResult.Failure;
            }

            string sId = (string)jsDoc["ElctrncStmtId"];

            if (string.IsNullOrWhiteSpace(sId))
            {
                TraceLine(TraceLevel.Error, "--- Invalid ElctrncStmtId ---");
                return ScraperResult.Failure;
            }

            TraceLine(TraceLevel.Info, "--- DownloadDocument ---");

            // Use the kontoauszuege remembered by OnDownloadDocumentList(),
            // otherwise reload them from the website.
            if (m_vKontoauszuege == null)
            {
                string sPostbox = m_sPostboxLink;
                if (string.IsNullOrWhiteSpace(sPostbox))
                {
                    return ScraperResult.Failure;
                }
                TraceLine(TraceLevel.Info, "--- _GetKontoauszuege ---");
                string sPageHtml = HttpGet(sPostbox);
                TraceLine(TraceLevel.Info, sPageHtml);

                // Fills the cache directly; if parsing fails the cache stays null, so the next
                // call fetches the postbox again.
                ScraperResult res = _GetKontoauszuege(sPageHtml, out m_vKontoauszuege);
                if (res != null)
                {
                    return res;
                }
            }

            // These failures pass an empty string instead of page HTML, because the cached items
            // may come from an earlier call.
            foreach (ScraperRange kontoauszugPost in m_vKontoauszuege)
            {
                ScraperRange eBetreff = kontoauszugPost.ScrapeElement("div", "class", "betreff");
                if (eBetreff.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        string.Empty);
                }
                ScraperRange eDownloadLink = eBetreff.ScrapeElement("a");
                if (eDownloadLink.IsNull)
                {
                    return new ScraperResult(
                        ScraperResultCode.ScraperFailure,
                        Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                        string.Empty);
                }
                string myId = eDownloadLink.ScrapeAttribute("a", "id");
                // Ids are compared case-insensitively; the first match is downloaded as raw bytes
                // from the link's href, and Failure means no cached item matched.
                if (sId.Equals(myId, StringComparison.InvariantCultureIgnoreCase))
                {
                    // If the required statement was found get it and return.
                    string sFullLink = eDownloadLink.ScrapeAttribute("a", "href");
                    vbPDF = HttpGetRaw(sFullLink);
                    return ScraperResult.Success;
                }
            }
            return ScraperResult.Failure;
        }

        /// <summary>
        /// Parses a postbox page into its postbox-item entries; it returns null on success and a
        /// failure result when the nachrichtenliste list is missing.
        /// </summary>
        private ScraperResult _GetKontoauszuege(string sPostboxHtml, out ScraperRange[] vAuszuege)
        {
            vAuszuege = null;
            ScraperPage page = new ScraperPage(sPostboxHtml);
            ScraperRange eList = page.ScrapeElement("ul", "class", "nachrichtenliste");
            if (eList.IsNull)
            {
                return new ScraperResult(
                    ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionBarclays_FieldNotFound"),
                    sPostboxHtml);
            }
            // An empty list is still a success here, so the callers then produce no documents or a
            // Failure for a not found id.
            vAuszuege = eList.ScrapeAllElements("li", "class", "postbox-item", int.MaxValue, ScraperElementPart.InnerHtml);
            return null;
        }

        /// <summary>
        /// Ends the server session by posting an empty text body to the logout action saved at
        /// login; it does nothing when no action is stored.
        /// </summary>
        public override void OnLogout()
        {
            string sLogoutFormAction = m_sLogoutFormAction;
            if (string.IsNullOrWhiteSpace(sLogoutFormAction))
            {
                return;
            }
            TraceLine(TraceLevel.Info, "--- Logout ---");
            try
            {
                HttpPost(sLogoutFormAction, "text/plain;charset=UTF-8", "", "UTF-8");
            }
            catch (Exception)
            {
                TraceLine(TraceLevel.Error, "--- Logout failed ---");
            }
        }

        /// <summary>
        /// Returns the trimmed text before the first space, or null when there is no space or the
        /// string starts with one (position 0); for "1.234,56 EUR" it returns "1.234,56".
        /// </summary>
        private static string _GetBeforeSpace(string sInput)
        {
            string sOut = null;
            int iPos = sInput.IndexOf(" ");
            if (iPos > 0)
            {
                sOut = sInput.Substring(0, iPos).Trim();
            }
            return sOut;
        }

        /// <summary>
        /// Returns the trimmed text after the first space, or null under the same conditions as
        /// _GetBeforeSpace; for "IBAN DE00 0000" it returns "DE00 0000".
        /// </summary>
        private static string _GetAfterSpace(string sInput)
        {
            string sOut = null;
            int iPos = sInput.IndexOf(" ");
            if (iPos > 0)
            {
                sOut = sInput.Substring(iPos + 1).Trim();
            }
            return sOut;
        }

        /// <summary>
        /// Shortcut that writes the text at Info level through the base class TraceLine.
        /// </summary>
        public void TraceLine(string sTraceText)
        {
            base.TraceLine(TraceLevel.Info, sTraceText);
        }
    }
}
