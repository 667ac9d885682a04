/*
 * Drives an HTTP session against one online-banking portal. It logs in with a user ID and
 * password, scrapes the mailbox of bank messages into document records and downloads their
 * attachments. It can also send a message, with an optional attachment, to customer service. Login
 * clears all session state, then stores the mailbox, search and new-mail links that later calls
 * depend on; OnLoad and OnSave carry those three links across sessions as JSON.
 * OnDownloadDocumentList scrapes the mailbox once and caches the result, converting it per account
 * into JSON records; OnDownloadDocument finds one record again by searching for its creation date
 * and matching its file ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// Scraps https://banking.valnoria.de using an HTTP client.
	/// </summary>
	public class ScraperSessionValnoRia : ScraperSession
	{
#region Constants

		/// <summary>
		/// Bounds how far back the mailbox scan reaches: _ScrapeDocuments uses today minus this
		/// many days as the cutoff unless the requested start date is later.
		/// </summary>
		private const int MAXNUMBEROFDAYS = 4015;

		/// <summary>
		/// Key under which login stores the customer number via SetUserDetails; the property below
		/// reads it back with GetUserDetails, so both sides must use the same key.
		/// </summary>
		private const string USERDETAILS_KUNDENNUMMER	 = "_Kundennummer";

		/// <summary>
		/// Keys for the customer-service contact that login scrapes from the last page it loaded.
		/// </summary>
		private const string USERDETAILS_CSNAME			 = "_CSName";
		private const string USERDETAILS_CSJOBTITLE		 = "_CSJobTitle";
		private const string USERDETAILS_CSTELEPHONE	 = "_CSTelephone";
		private const string USERDETAILS_CSTELEPHONEURL  = "_CSTelephoneURL";

#endregion

#region Constructor

		public ScraperSessionValnoRia()
		{
		}

#endregion

#region Public Properties

		/// <summary>
		/// When set, _ConvertDocument also drops documents whose attachment name carries no account
		/// number, even if the customer number matches the account; documents whose file name does
		/// carry one are unaffected.
		/// </summary>
		public bool AcctDocumentsOnly
		{
			get { return m_fAcctDocumentsOnly; }
			set { m_fAcctDocumentsOnly = value; }
		}

		/// <summary>
		/// Returns the value stored by OnLogin; _ConvertDocument compares it with the account
		/// number to decide whether unmatched documents belong to the account.
		/// </summary>
		public string Kundennummer
		{
			get { return GetUserDetails(USERDETAILS_KUNDENNUMMER); }
		}

		// Der für den Benutzer zuständige Ansprechpartner
		public string CSName
		{ 
			get { return GetUserDetails(USERDETAILS_CSNAME); }
		}
		public string CSJobTitle
		{ 
			get { return GetUserDetails(USERDETAILS_CSJOBTITLE); }
		}
		public string CSTelephone
		{ 
			get { return GetUserDetails(USERDETAILS_CSTELEPHONE); }
		}
		public string CSTelephoneURL
		{ 
			get { return GetUserDetails(USERDETAILS_CSTELEPHONEURL); }
		}

#endregion

#region ScraperSession Derivation

        /// <summary>
        /// Restores the three links saved by OnSave; the document cache is not persisted, so the
        /// first list request after loading scrapes the mailbox again.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            m_sPostkorbLink = js.GetIfNotEmpty("m_sPostkorbLink");
            m_sSearchLink   = js.GetIfNotEmpty("m_sSearchLink");
            m_sNewMailLink  = js.GetIfNotEmpty("m_sNewMailLink");
        }
		
        /// <summary>
        /// Writes only non-empty links; AcctDocumentsOnly and the document cache are not written.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sPostkorbLink", m_sPostkorbLink);
            js.SetIfNotEmpty("m_sSearchLink",   m_sSearchLink);
            js.SetIfNotEmpty("m_sNewMailLink",  m_sNewMailLink);
        }
		
        /// <summary>
        /// Resets every link and the cache first, so a failed login leaves no state from an earlier
        /// session and the download methods throw until a new mailbox link is found.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            m_sPostkorbLink = null;
            m_sSearchLink   = null;
            m_sNewMailLink  = null;
            m_vDocuments    = null;

            //------------------------------------------------------------------------------------
            // Anmeldenamen abholen.

            string sUserID = (string)jsCredential["UserID"];
            string sPwd    = (string)jsCredential["Password"];

            // Missing credentials fail before any request is made.
            if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPwd))
                return ScraperResult.Failure;

            //------------------------------------------------------------------------------------
            // Logging in.

            string sHtml = HttpGet("https://banking.valnoria.de/ptlweb/WebPortal?bankid=8008");
            if (string.IsNullOrEmpty(sHtml))
                return ScraperResult.Failure;

            string sActionUrl;
            // Reads the login form's fields so the post carries whatever else the portal expects;
            // fewer than two fields is treated as the login form not being present.
            UrlQueryParams aParams = ScraperHelper.ScrapeFormParams(out sActionUrl, sHtml, "form1", "name");
            if (aParams == null || aParams.Count < 2)
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLoginNotFound"), sHtml);

            // Overwrites the user and password fields in the scraped set and adds the submit
            // button name as the event.
            aParams.Set("pruefenPIN_V01_VO.strVrKennungOderAlias", sUserID);
            aParams.Set("pruefenPIN_V01_VO.txtKkdPwTrp",           sPwd);
            aParams.Set("event___login", "Login");

            sHtml = HttpPostQuery(sActionUrl, aParams);

            // A login error is recognized by the error icon class; the message is read from the
            // first gad-text span after the icon, so an earlier span is not picked up. A match at
            // index 0 is not treated as an error.
            int iErrorIcon = sHtml.IndexOf("gad-errorIcon");
            if (iErrorIcon > 0)
            {
                // Scrape the error message.
                string sError = ScraperHelper.ScrapeElementByClassname(sHtml.Substring(iErrorIcon), "span", "gad-text", false);
                sError = ScraperHtmlUtil.StripHtmlTags(sError);
                return new ScraperResult(ScraperResultCode.LoginFailure, sError, null);
            }

            // The mailbox link is the one state value the download methods require; its absence
            // after a login without an error icon is reported as a scraper failure with the page
            // attached.
            m_sPostkorbLink = ScraperHelper.ScrapeLinkContaining(sHtml, "Postkorb");
            if (string.IsNullOrEmpty(m_sPostkorbLink))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorPostkorbLinkNotFound"), sHtml);

            //------------------------------------------------------------------------------------
            // User Identification.
            //
        
            string sUserIdUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "tellalixKennung");
            // The identification page is optional; when its link exists, sHtml is replaced by that
            // page, which changes where the following steps look.
            if (!string.IsNullOrEmpty(sUserIdUrl))
            {
                sHtml = HttpGet(sUserIdUrl);
                ScraperPage aIdPage = new ScraperPage(sHtml);

                // The identification value is the first gad-text span inside the div labelled as
                // the form.
                ScraperRange aIdForm = aIdPage.ScrapeElement("div", "aria-label", "Formular", ScraperElementPart.InnerHtml);
                ScraperRange aIdRange = aIdForm.ScrapeElementByClassname("span", "gad-text", ScraperElementPart.InnerHtml);
				UserIdentification = ScraperUtil.NullTrim(aIdRange.HtmlText);
            }

            //------------------------------------------------------------------------------------
            // User Information.
            //
        
            string sUserInfoUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Login-Informationen");
            // The login-information link is searched in sHtml as it now stands, which is the
            // identification page if one was loaded.
            if (!string.IsNullOrEmpty(sUserInfoUrl))
            {
                sHtml = HttpGet(sUserInfoUrl);
                ScraperPage aDetailsPage = new ScraperPage(sHtml);
                ScraperRange aDetailsForm = aDetailsPage.ScrapeElement("div", "aria-label", "Formular", ScraperElementPart.InnerHtml);
                // Each gad-block div pairs a label with a gad-text span; only the Name and
                // Kundennummer labels are used, other blocks are ignored.
                ScraperRange[] vDetailDivs = aDetailsForm.ScrapeAllElements("div", "class", "gad-block", int.MaxValue, ScraperElementPart.InnerHtml);

                foreach (ScraperRange aDetailDiv in vDetailDivs)
                {
                    ScraperRange aTitle = aDetailDiv.ScrapeElement("label", ScraperElementPart.InnerHtml);
                    ScraperRange aDetail = aDetailDiv.ScrapeElement("span", "class", "gad-text", ScraperElementPart.InnerHtml);

                    string sTitle = aTitle.HtmlText;
                    if (sTitle == "Name")
                    {
                        UserName = aDetail.HtmlText;
                    }
                    else if (sTitle == "Kundennummer")
                    {
                        SetUserDetails(USERDETAILS_KUNDENNUMMER, aDetail.HtmlText);
                    }
                }
            }

            //------------------------------------------------------------------------------------
            // Message To Customer Service.
            //

            m_sNewMailLink = ScraperHelper.ScrapeLink(sHtml, "Schreiben Sie uns", "title");

            // Like the new-mail link above, the contact fields come from the last page loaded,
            // located through microdata itemprop attributes.
            string sCSName = ScraperHelper.ScrapeElement(sHtml, "span", "itemprop", "name");
            SetUserDetails(USERDETAILS_CSNAME, ScraperUtil.CoalesceSpaces(sCSName));

            string sCSJobTitle = ScraperHelper.ScrapeElement(sHtml, "span", "itemprop", "jobTitle");
            SetUserDetails(USERDETAILS_CSJOBTITLE, ScraperUtil.CoalesceSpaces(sCSJobTitle));

            // Both the telephone link target and its visible text are stored, so callers can show
            // the number and also use the link.
            string sCSTelephoneUrl = ScraperHelper.ScrapeLink(sHtml, "telephone", "itemprop");
            SetUserDetails(USERDETAILS_CSTELEPHONEURL, sCSTelephoneUrl);

            string sCSTelephone    = ScraperHelper.ScrapeElement(sHtml, "a", "itemprop", "telephone");
            SetUserDetails(USERDETAILS_CSTELEPHONE, sCSTelephone);

            //------------------------------------------------------------------------------------
            // Success!

            return ScraperResult.Success;
        }

        /// <summary>
        /// Only the first call after login scrapes the mailbox, using tFromDate; later calls reuse
        /// the cache and convert it again for the given account, so a different tFromDate has no
        /// effect until login or logout clears the cache.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            // The German account number is preferred; a missing number in both fields is an
            // argument error, and calling before login is an invalid operation.
            string sAcctNo = aAcct.GermanAcctNo ?? aAcct.OtherId;
            if (string.IsNullOrEmpty(sAcctNo))
                throw new ArgumentException();

            if (string.IsNullOrEmpty(m_sPostkorbLink))
                throw new InvalidOperationException();

            if (m_vDocuments == null)
            {
                ScraperResult aScraperResult = _ScrapeDocuments(tFromDate);
                if (!aScraperResult.IsSuccess)
                {
                    // Clears the partly filled list so the next call scrapes again instead of
                    // returning an incomplete cache.
                    m_vDocuments = null;
                    jsDocList = null;
                    return aScraperResult;
                }
            }

            jsDocList = new JsonArray();
            foreach (ScraperValnoRiaDocument aDoc in m_vDocuments)
            {
                // Documents that belong to other accounts come back as null and are left out.
                JsonObject jsDoc = _ConvertDocument(sAcctNo, aDoc);
                if (jsDoc != null)
                    jsDocList.Add(jsDoc);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Finds the document again from scratch rather than through the cache: it searches the
        /// mailbox for the record's creation date, opens each message listed for that date and
        /// downloads the attachment whose file ID equals ElctrncStmtId.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            if (jsDoc == null)
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(m_sPostkorbLink))
                throw new InvalidOperationException();

            // Both keys are those written by _ConvertDocument; a record without them, or with an
            // unparsable date, is rejected as an invalid operation.
            string sFileID  = jsDoc.GetIfNotEmpty("ElctrncStmtId");
            string sDateStr = jsDoc.GetIfNotEmpty("CreDt");
            if (string.IsNullOrEmpty(sFileID) || string.IsNullOrEmpty(sDateStr))
                throw new InvalidOperationException();

            DateTime tFileDate = JsonDate.Parse(sDateStr);
            if (tFileDate == DateTime.MinValue)
                throw new InvalidOperationException();

			// On failure the search returns null, the loop is skipped and the method ends with the
			// document-not-found result below.
			string sSearchHtml = _SearchDocuments(tFileDate, out ScraperResult aScraperResult);
            while (!string.IsNullOrEmpty(sSearchHtml))
            {
                // Result rows sit in the tbody with the gad-overview-group class; a page without
                // it ends the search.
                string sTable = ScraperHelper.ScrapeElementByClassname(sSearchHtml, "tbody", "gad-overview-group", false);
                if (string.IsNullOrEmpty(sTable))
                    break;

	            int iRow = 0;
	            while (true)
	            {
		            // Rows are read by position until none is left.
		            string sRow = ScraperHelper.ScrapeElementByPosition(sTable, "tr", iRow, false);
		            if (string.IsNullOrEmpty(sRow))
			            break;
			        string sDocLink = ScraperHelper.ScrapeLink(sRow, "Lesen", "title");
		            // Rows whose read link carries the URL-encoded sentmails action are skipped;
		            // every other message's detail page is loaded and its file ID compared.
		            if (!string.IsNullOrEmpty(sDocLink) && !sDocLink.Contains("actiondo=%2Fsentmails%2F"))
		            {
						// A failed detail scrape leaves aScrapeDoc null and the row is skipped; a
						// message without an attachment link is skipped too.
						_ScrapeDocumentDetails(sDocLink, out ScraperValnoRiaDocument aScrapeDoc);
						if (aScrapeDoc != null && aScrapeDoc.DownloadLink != null && aScrapeDoc.FileID == sFileID)
						{
							// Returns the raw response bytes as the PDF at the first match; later
							// rows and pages are not read.
							vbPDF = HttpGetRaw(aScrapeDoc.DownloadLink);
							return ScraperResult.Success;
						}
											
					}
		            iRow++;
	            }

                // Follows the next-page link of the result list; the search ends when there is
                // none.
                string sNextPageUrl = ScraperHelper.ScrapeLink(sSearchHtml, "gad-paginationLinkNext", "class");
                if (string.IsNullOrEmpty(sNextPageUrl))
                    break;

                sSearchHtml = HttpGet(sNextPageUrl);
            }
			
            // Reached when no page held a matching document; the record's JSON goes into the
            // result for diagnosis.
            return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorDocNotFound"), jsDoc.ToString());
        }

		//--------------------------------------------------
		// Public services.

		public ScraperResult SendMessage(string sSubject, string sPlainTextMsg, string sAddressee, string sAttachmentPath)
		{
			// Without a new-mail link from login the service is reported as not supported rather
			// than failing.
			if (string.IsNullOrEmpty(m_sNewMailLink))
				return ScraperResult.NotSupported;

			string sHtml = HttpGet(m_sNewMailLink);

			// With an attachment path, the upload replaces sHtml with the page returned after the
			// upload, so the send form below is scraped from that page; with a null path sHtml is
			// unchanged.
			ScraperResult aScraperResult = _UploadAttachment(ref sHtml, sAttachmentPath);
			if (!aScraperResult.IsSuccess)
				return aScraperResult;

			string sActionUrl = ScraperHelper.ScrapeFormAction(sHtml, "submitMailForm", "name");
			if (string.IsNullOrEmpty(sActionUrl))
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorNewMailFormNotFound"), "SendMessage: Can't find submitMailForm:\n" + sHtml);

			UrlQueryParams aParams = new UrlQueryParams();
			// Selects the first receiver entry of the form.
			aParams.Set("sessionFacade.newMailWebBean.sendMessage.selectedMessageReceiverItemIndex", "0");
			// An empty subject is replaced by a localized default.
			if (string.IsNullOrEmpty(sSubject))
				sSubject = Txt.Get("ScraperSessionValnoRia_DefaultSubject");
			aParams.Set("sessionFacade.newMailWebBean.sendMessage.messageSubject", sSubject);
			aParams.Set("sessionFacade.newMailWebBean.sendMessage.messageText", sPlainTextMsg);
			aParams.Set("navFormBean.submitButton", "Senden");
			sHtml = HttpPostQuery(sActionUrl, aParams);

			// Any gad-error marker in the reply counts as a failed send; the span text is added to
			// the diagnostic detail.
			if (sHtml.Contains("gad-error"))
			{
				// Scrape the error message.
				string sError = ScraperHelper.ScrapeElement(sHtml, "span", "class", "gad-text gad-error");
				sError = ScraperHtmlUtil.StripHtmlTags(sError);
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSendMail"), "SendMessage: Error on sending mail: " + sError + "\n" + sHtml);
			}

			return ScraperResult.Success;
		}
		
        //--------------------------------------------------
        // Internal services.

        public override void OnLogout()
        { 
            // Clear the session vars.
            m_sPostkorbLink = null;
            m_sSearchLink = null;
			m_sNewMailLink = null;
            m_vDocuments = null;

            // The logout response is ignored; the session state is already cleared, so later
            // downloads throw until the next login whether or not this request succeeds.
            HttpGet("https://banking.valnoria.de/ptlweb/WebPortal?timeout=8008&applId=wpauth&wpevent=logout&frame=content");
        }

#endregion

#region Private Methods

		/// <summary>
		/// Turns one scraped message into a JSON document record for the given account, or returns
		/// null when it belongs elsewhere. PDF attachments whose name matches one of two patterns
		/// are assigned by the account number in the name; other messages are kept only when the
		/// customer number matches the account and AcctDocumentsOnly is off.
		/// </summary>
		private JsonObject _ConvertDocument(string sAcctNo, ScraperValnoRiaDocument aDoc)
		{
			bool fMyAcct = ScraperUtil.AcctNoCompare(Kundennummer, sAcctNo);			// Kundennummer = Identitken Kontonummer
			// Leading zeros are removed so the number parsed from the file name, trimmed the same
			// way, compares equal; for example "0012345" and "12345" both become "12345".
			sAcctNo = sAcctNo.TrimStart('0');

			bool fHasAttachment = !string.IsNullOrEmpty(aDoc.FileName);
			bool fIsAttachmentPDF = fHasAttachment && aDoc.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);

			JsonObject jsDoc = new JsonObject();
			// CreDt is what OnDownloadDocument later parses to search for the message, and
			// ElctrncStmtId is the key it matches.
			jsDoc["CreDt"] = JsonDate.ToDateString(aDoc.CreateDate);
			jsDoc["CreDtTm"] = JsonDate.ToDateTimeString(aDoc.CreateDate);
			jsDoc["FileTtl"] = aDoc.Subject;
			jsDoc["ElctrncStmtId"] = aDoc.FileID;

			if (fIsAttachmentPDF)
			{
				jsDoc["FileNm"] = aDoc.FileName;
				jsDoc["AddtlInf"] = aDoc.AdditionalText;
				// Drops the four-character extension, which the EndsWith check guarantees is
				// ".pdf" in any case.
				string sTitle = aDoc.FileName.Substring(0, aDoc.FileName.Length - 4);
				// Example: a title of AZG0012345_007_ followed by eight digits matches this
				// pattern with prefix AZG, account 0012345, group 3 "007" and the eight-digit
				// group last; the second pattern is tried only when the first fails, and also puts
				// the account number in group 2.
				var aRegex20 = new Regex(@"^([A-Z]{3})(\d+)_(...)_(\d{8})$"); // MSP=BKK / Sachkonten=AZG
				var aRegex18 = new Regex(@"^([A-Z]{3})._..._(\d+)_(\d{8})$"); // MSP=KKA
          
				Match aMatch = aRegex20.Match(sTitle);
				if (!aMatch.Success)
					aMatch = aRegex18.Match(sTitle);

				if (aMatch.Success)
				{
					string sPrefix = aMatch.Groups[1].Value;
					// A PDF named for a different account is dropped regardless of the customer
					// number.
					if (aMatch.Groups[2].Value.TrimStart('0') != sAcctNo)
					{
						TraceLine(TraceLevel.Info, $"Not this account \"{aDoc.FileName}\"");
						return null;
					}
					// Only AZG and KKA prefixes get statement data: the year is the first four
					// digits of the last group and the sequence number is group 3 parsed as an
					// integer, so the example above yields sequence 7.
					switch (sPrefix)
					{
						case "AZG":
						case "KKA":
							jsDoc["FileTp"] = "SPDF";
							string sSeqNumber = aMatch.Groups[3].Value;
							int iYear  = int.Parse(aMatch.Groups[aMatch.Groups.Count - 1].Value.Substring(0, 4));
							int iSeqNb = int.Parse(sSeqNumber);
							jsDoc["ElctrncStmtYr"]  = iYear;
							jsDoc["ElctrncSeqNb"] = iSeqNb;
							break;
						// Any other prefix is kept as a plain PDF.
						default:
							jsDoc["FileTp"] = "IPDF";
							break;
					}
				}
				else
				{
					// A PDF without the account pattern is kept only for the customer's own
					// account and only when AcctDocumentsOnly is off.
					if (!fMyAcct || m_fAcctDocumentsOnly)
					{
						TraceLine(TraceLevel.Info, $"Ignoring Document \"{aDoc.FileName}\"");
						return null;							
					}
					else
					{
						jsDoc["FileTp"] = "IPDF";
					}
				}
			}
			else
			{
				// Messages without a PDF follow the same ownership rule as unmatched PDFs.
				if (!fMyAcct || m_fAcctDocumentsOnly)
				{
					TraceLine(TraceLevel.Info, $"Ignoring Document \"{aDoc.Subject}\"");
					return null;							
				}

				jsDoc["FileTp"] = "MPTY";
				// An attachment that is not a PDF cannot be offered, so a localized notice is
				// placed before the message text.
				if (fHasAttachment)
				{
					jsDoc["AddtlInf"] = Txt.Get("ScraperSessionValnoRia_UnableDownloadAttachment") + "\r\n\r\n" + aDoc.AdditionalText;
				}
				else
				{
					jsDoc["AddtlInf"] = aDoc.AdditionalText;
				}
			}

			return jsDoc;
		}

        /// <summary>
        /// Fills m_vDocuments from the mailbox pages, fetching each listed message's detail page.
        /// Scanning stops at the first row dated before the cutoff, so rows after it on the same
        /// page and later pages are not read.
        /// </summary>
        private ScraperResult _ScrapeDocuments(DateTime tFromDate)
        {
            // The list is created before any request, so an empty scrape still leaves a non-null
            // cache, and a later call does not retry. The caller resets it after a failed scrape.
            m_vDocuments = new List<ScraperValnoRiaDocument>();

            string sHtml = HttpGet(m_sPostkorbLink);
            if (string.IsNullOrEmpty(sHtml))
                return ScraperResult.Failure;

			// An empty mailbox is a success with an empty cache.
			if (sHtml.Contains("Es wurden keine Daten gefunden."))
                return ScraperResult.Success;

			// The search link found here is saved for _SearchDocuments, which then need not reload
			// the mailbox.
			m_sSearchLink = ScraperHelper.ScrapeLinkContaining(sHtml, "Suche");
			if (string.IsNullOrEmpty(m_sSearchLink))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchLinkNotFound"), sHtml);

            // The cutoff is the later of tFromDate and today minus MAXNUMBEROFDAYS: a tFromDate
            // inside that window is used as is, an older one is raised to the window's start.
            DateTime tToDate = DateTime.Today.AddDays(-MAXNUMBEROFDAYS);
            if (tToDate < tFromDate)
                tToDate = tFromDate;

            bool fQuit = false;
            while (!fQuit)
            {
	            string sTable = ScraperHelper.ScrapeElementByClassname(sHtml, "table", "gad-table", false);
	            if (string.IsNullOrEmpty(sTable))
		            break;

	            string sTBody = ScraperHelper.ScrapeElement(sTable, "tbody");
	            if (string.IsNullOrEmpty(sTBody))
		            break;

	            int iRow = 0;
	            while (true)
	            {
		            string sRow = ScraperHelper.ScrapeElementByPosition(sTBody, "tr", iRow, false);
		            if (string.IsNullOrEmpty(sRow))
			            break;

			        // Each row must carry a date in dd.MM.yyyy HH:mm form, parsed with the current
			        // culture; a missing or malformed date aborts the whole scan with the page
			        // attached.
			        string sDate = ScraperHelper.ScrapeElementByClassname(sRow, "td", "gad-dateColumn", false);
			        if (string.IsNullOrWhiteSpace(sDate))
			        {
				        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorNoDateFound"), sHtml);
			        }

			        string sDateFormat = "dd.MM.yyyy HH:mm";
			        if (!DateTime.TryParseExact(sDate.Trim(), sDateFormat, null, DateTimeStyles.None, out DateTime tDocDate))
			        {
				        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorBadDateFormat"), sHtml);
			        }

			        // fQuit ends the outer page loop too, not just this page's rows.
			        if (tDocDate < tToDate)
			        {
				        fQuit = true;
				        break;
			        }

			        // The link is taken from the outer HTML of the gad-textLink anchor, then its
			        // href attribute; rows without one are skipped.
			        string sDocLink = ScraperHelper.ScrapeElementByClassname(sRow, "a", "gad-textLink", true);
			        if (!string.IsNullOrEmpty(sDocLink))
			        {
				        string sHref = ScraperHelper.ScrapeAttribute(sDocLink, "a", "href");
				        if (!string.IsNullOrEmpty(sHref))
				        {
					        ScraperResult aScraperResult2 = _ScrapeDocumentDetails(sHref,
						        out ScraperValnoRiaDocument aDoc);
					        // One failed detail page fails the whole scrape, and the caller then
					        // discards the partial list.
					        if (!aScraperResult2.IsSuccess)
						        return aScraperResult2;
                            if (aDoc != null)
                                m_vDocuments.Add(aDoc);
				        }
			        }

			        iRow++;
	            }

	            // Pages are followed through the gad-paginationLinkNext link until none is left or
	            // the cutoff is reached.
	            string sNextPageUrl = ScraperHelper.ScrapeLink(sHtml, "gad-paginationLinkNext", "class");
	            if (string.IsNullOrEmpty(sNextPageUrl))
		            break;

	            sHtml = HttpGet(sNextPageUrl);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Loads one message's detail page and builds a document from it; aDoc is null whenever the
        /// result is not a success.
        /// </summary>
        private ScraperResult _ScrapeDocumentDetails(string sLink, out ScraperValnoRiaDocument aDoc)
        {
            if (string.IsNullOrEmpty(sLink))
                throw new ArgumentNullException();

            string sHtml = HttpGet(sLink);
            if (string.IsNullOrEmpty(sHtml))
            {
                aDoc = null;
                return ScraperResult.Failure;
            }

			ScraperPage aDocDetailsPage = new ScraperPage(sHtml);

            // The details sit in the gad-boxContent div inside the gad_form_box div of the page's
            // first form; without that div the page is rejected.
            ScraperRange aForm = aDocDetailsPage.ScrapeElement("form", ScraperElementPart.InnerHtml);
            ScraperRange aDetailsForm = aForm.ScrapeElement("div", "id", "gad_form_box", ScraperElementPart.InnerHtml);
            ScraperRange aDetailsTable = aDetailsForm.ScrapeElementByClassname("div", "gad-boxContent", ScraperElementPart.InnerHtml);
            if (aDetailsTable.IsNull)
            {
                aDoc = null;
                return new ScraperResult(ScraperResultCode.Failure, Txt.Get("ScraperSessionValnoRia_ErrorNoDetailsTable"), sHtml);
            }

			aDoc = new ScraperValnoRiaDocument();
            // Reads at most ten label/value pairs; each value is the first span after its label
            // ends. Only Betreff and Eingang are used.
            for (int iLabel=0; iLabel < 10; iLabel++)
            {
                ScraperRange aLabel = aDetailsTable.ScrapeElementByPosition("label", iLabel, ScraperElementPart.InnerHtml);
                if (aLabel.IsNull)
                    break;

                ScraperRange aText = aDetailsTable.SubRange(aLabel.EndOffset).ScrapeElement("span", ScraperElementPart.InnerHtml);
                switch (aLabel.HtmlText)
                {
                    case "Betreff":
                        aDoc.Subject = aText.HtmlText;
                        break;
                    case "Eingang":
                        // 16.06.2021 13:59
                        DateTime.TryParseExact(aText.HtmlText, "dd.MM.yyyy HH:mm", null, DateTimeStyles.None, out DateTime tCreate);
                        aDoc.CreateDate = tCreate;
                        break;
                }
            }

			// Subject and a valid receive date are required; a missing one is reported like a
			// missing details table.
			if (string.IsNullOrEmpty(aDoc.Subject) || aDoc.CreateDate == DateTime.MinValue)
			{
				aDoc = null;
				return new ScraperResult(ScraperResultCode.Failure, Txt.Get("ScraperSessionValnoRia_ErrorNoDetailsTable"), sHtml);
			}

			// Message text, attachment name and attachment link are optional and are looked up in
			// the whole form box, not only in the details table.
			ScraperRange aTextSpan = aDetailsForm.ScrapeElement("span", "id", "text", ScraperElementPart.InnerHtml);
            aDoc.AdditionalText = aTextSpan.HtmlText;

			ScraperRange aAttachment = aDetailsForm.ScrapeElement("a", "title", "Anhang öffnen", ScraperElementPart.InnerHtml);
            aDoc.FileName = aAttachment.HtmlText;
            // DownloadLink is what OnDownloadDocument fetches; FileName decides in
            // _ConvertDocument whether the message counts as a PDF.
            aDoc.DownloadLink = aDetailsForm.ScrapeLink("Anhang öffnen", "title");

            return ScraperResult.Success;
        }

        /// <summary>
        /// Runs a mailbox search for messages created on one day and returns the first result page,
        /// or null with the reason in aScraperResult.
        /// </summary>
        private string _SearchDocuments(DateTime tFileDate, out ScraperResult aScraperResult)
        {
            aScraperResult = ScraperResult.Success;

            string sHtml;
            // Recovers the search link from the mailbox page when neither an earlier scrape nor
            // saved state provided one.
            if (string.IsNullOrEmpty(m_sSearchLink))
            {
                sHtml = HttpGet(m_sPostkorbLink);
                m_sSearchLink = ScraperHelper.ScrapeLinkContaining(sHtml, "Suche");
                if (string.IsNullOrEmpty(m_sSearchLink))
                {
                    aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchLinkNotFound"), sHtml);
                    return null;
                }
            }

            sHtml = HttpGet(m_sSearchLink);
            // The search form's own fields are posted back with both date bounds set to the same
            // day, formatted as dd.MM.yyyy regardless of culture.
            UrlQueryParams aParams = ScraperHelper.ScrapeFormParams(out string sActionUrl, sHtml, "newSearchMessage", "name");
            if (aParams == null || aParams.Count == 0)
            {
                aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchFormNotFound"), sHtml);
                return null;
            }

            string sDate = tFileDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            aParams.Set("sessionFacade.searchWebBean.messageCreateDateFrom", sDate);
            aParams.Set("sessionFacade.searchWebBean.messageCreateDateTill", sDate);
            sHtml = HttpPostQuery(sActionUrl, aParams);

            // An empty reply or the no-data text counts as no document on that date.
            if (string.IsNullOrEmpty(sHtml) || sHtml.Contains("Es wurden keine Daten gefunden."))
            {
                aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionValnoRia_ErrorDocDateNotFound", tFileDate), sHtml);
                sHtml = null;
            }

            return sHtml;
        }

        /// <summary>
        /// Adds a file to the new-mail form in two posts: the add-attachment button leads to the
        /// upload form, which is then posted as multipart data. sHtmlPage is replaced at each step,
        /// so the caller continues on the page returned after the upload. A null path is a no-op
        /// success.
        /// </summary>
        private ScraperResult _UploadAttachment(ref string sHtmlPage, string sFilePath)
        {
            if (sFilePath == null)
                return ScraperResult.Success;

            if (string.IsNullOrEmpty(sHtmlPage))
                return ScraperResult.Failure;

            // Scrape the form action.
            string sActionUrl = ScraperHelper.ScrapeFormAction(sHtmlPage, "submitMailForm", "name");
            if (string.IsNullOrEmpty(sActionUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLinkNotFound"), "_UploadAttachment: Form action submitMailForm not found:\n" + sHtmlPage);

            // Post to the "Anhang hinzufügen" link...
            UrlQueryParams aParams = new UrlQueryParams();
            aParams.Set("sessionFacade.newMailWebBean.sendMessage.selectedMessageReceiverItemIndex", "0");
            // The receiver index is sent along as in SendMessage; the button value selects the
            // add-attachment action.
            aParams.Set("navFormBean.addAttachmentButton", "Anhang+hinzufügen");
            sHtmlPage = HttpPostQuery(sActionUrl, aParams);

            // Scrape the upload form.
            sActionUrl = ScraperHelper.ScrapeFormAction(sHtmlPage, "uploadMailAttachment", "name");
            if (string.IsNullOrEmpty(sActionUrl))
	            return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLinkNotFound"), "_UploadAttachment: Form action uploadMailAttachment not found:\n" + sHtmlPage);

	        HttpMultipartFormData aPostData = new HttpMultipartFormData();

	        // The whole file is read into memory and sent as application/octet-stream under its
	        // file name; exceptions from reading it reach the caller.
	        byte[] vFileBytes = File.ReadAllBytes(sFilePath);
	        string sFileName = Path.GetFileName(sFilePath);
	        aPostData.Add("sessionFacade.newMailWebBean.sendMessage.uploadFile", sFileName, "application/octet-stream", vFileBytes);
	        // The Weiter button value submits the upload.
	        aPostData.Add("navFormBean.submitButton", "Weiter");
	        sHtmlPage = HttpPostMultipartFormData(sActionUrl, aPostData);

	        if (string.IsNullOrEmpty(sHtmlPage))
		        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSendMail"), "_UploadAttachment: PostMultipartFormData failed!");

	        return ScraperResult.Success;
        }
		
#endregion

#region Private Data

        /// <summary>
        /// Set only through AcctDocumentsOnly and read in _ConvertDocument.
        /// </summary>
        private bool m_fAcctDocumentsOnly;
        /// <summary>
        /// Mailbox entry link from login; the download methods throw while it is empty.
        /// </summary>
        private string m_sPostkorbLink;
        /// <summary>
        /// Search form link, filled on demand by _ScrapeDocuments or _SearchDocuments.
        /// </summary>
        private string m_sSearchLink;
		/// <summary>
		/// Link to the new-mail page; while it is empty, SendMessage reports not supported.
		/// </summary>
		private string m_sNewMailLink;
		/// <summary>
		/// Cache of scraped messages; null means not yet scraped, and it is reset to null at login,
		/// at logout and after a failed scrape.
		/// </summary>
		private List<ScraperValnoRiaDocument> m_vDocuments;

#endregion
	}
}
