using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// An online contact that reaches its bank through a scraper of Galvira.Scraper: either one of
	/// its own, its data kept under ContactsHTML (OnlineContactFactoryScraper loads and makes
	/// these), or the helper of a FinTS contact (Postbank, TORVETO, ValnoRia), whose codes and PIN
	/// it uses. It logs in with a scraper session (user and PIN, or an API key) and takes statements
	/// as camt documents.
	/// </summary>
	public class OnlineContactScraper : OnlineContact
	{
		//---------------------------------------------------------------------------- constants

		private const string ATTR_CLASSNAME = "ClassName";
		private const string ATTR_ASSEMBLYNAME = "AssemblyName";
		private const string ATTR_CLASSSTATE = "ClassState";
		private const string CONTACTSFOLDER = "ContactsHTML";

		//---------------------------------------------------------------------------- data

		private readonly OnlineContactData m_aContactData;
		private readonly OnlineContactFinTS m_aParentContact;
		private readonly IScraperContact m_aScraperContact;
		private IScraperSession m_aScraperSession;

		//---------------------------------------------------------------------------- construction

		internal OnlineContactScraper(Model aModel, OnlineContactData aContactData, IScraperContact aScraperContact)
			: base(aModel)
		{
			m_aContactData = aContactData;
			m_aScraperContact = aScraperContact;
		}

		/// <summary>
		/// A helper contact of a FinTS contact: it has no data of its own and is not saved.
		/// </summary>
		public OnlineContactScraper(OnlineContactFinTS aParentContact, IScraperContact aScraperContact)
			: base(aParentContact.Model)
		{
			m_aParentContact = aParentContact;
			m_aScraperContact = aScraperContact;
		}

		/// <summary>
		/// Builds the scraper list once, before the first contact is loaded.
		/// </summary>
		internal static void InitScraperService()
		{
			ScraperService.GetAllScrapers(ScraperProductType.BankAccount);
		}

		/// <summary>
		/// The account as the scrapers read it (the SEPA account of the camt export, as JSON).
		/// </summary>
		public static JsonObject ConvertAcct(Acct aAcct)
		{
			return Galvira.Supa.SupaConverter.ProduceJson(ImportExportCAMT.ConvertAccount(aAcct));
		}

		/// <summary>
		/// A new contact with its own data for the scraper contact (the new-contact wizard), as
		/// the factory makes it.
		/// </summary>
		public static OnlineContactScraper CreateNew(Model aModel, IScraperContact aScraperContact)
		{
			return aModel.Contacts.FactoryScraper.CreateNew(aScraperContact);
		}

		//---------------------------------------------------------------------------- scraper

		private const string ATTR_APIKEY = "APIKey";

		public IScraperContact ScraperContact => m_aScraperContact;

		/// <summary>The name the contact panel shows as its header.</summary>
		public string Name => ContactName;

		/// <summary>How the bank wants to be logged in to (user and password, or an API key).</summary>
		public ScraperAuthentication ScraperAuthentication => (m_aScraperContact != null) ? m_aScraperContact.Authentication : ScraperAuthentication.None;

		public string UserIDLabel => Txt.Get("OnlineContactScraper_UserIDLabel");

		public string APIKeyLabel => Txt.Get("OnlineContactScraper_APIKeyLabel");

		/// <summary>The API key a bank with ScraperAuthentication.APIKey is logged in with (kept with the contact).</summary>
		public string APIKey
		{
			get { return GetAttribute(ATTR_APIKEY); }
			set { SetAttribute(ATTR_APIKEY, value); }
		}

		/// <summary>The logged-in session (OnConnect sets it; a subclass that logs in its own way may).</summary>
		public IScraperSession ScraperSession
		{
			get { return m_aScraperSession; }
			protected set { m_aScraperSession = value; }
		}

		/// <summary>The scraper's class name as its products name it (ScraperContactFirstData: "FirstData").</summary>
		public string ScraperClassName => m_aScraperContact?.GetType().Name.Replace("ScraperContact", "");

		/// <summary>
		/// Records the scraper contact's class and assembly, so that the factory can make it again.
		/// </summary>
		internal void SetClassNameAttributes()
		{
			SetAttribute(ATTR_CLASSNAME, m_aScraperContact.GetType().FullName);
			SetAttribute(ATTR_ASSEMBLYNAME, m_aScraperContact.GetType().Assembly.GetName().Name);
		}

		//---------------------------------------------------------------------------- contact

		public override string Caption => m_aScraperContact?.ScraperName ?? Txt.Get("OnlineContactScraper_Caption");

		public override Guid ContactGuid => (m_aContactData != null) ? m_aContactData.ContactGuid : m_aParentContact.ContactGuid;

		public override string ContactName
		{
			get { return (m_aContactData != null) ? m_aContactData.ContactName : m_aParentContact.ContactName; }
			set { if (m_aContactData != null) m_aContactData.ContactName = value; }
		}

		public override string CountryCode
		{
			get { return (m_aContactData != null) ? m_aContactData.CountryCode : m_aParentContact.CountryCode; }
			set { if (m_aContactData != null) m_aContactData.CountryCode = value; }
		}

		public override string BankCode
		{
			get { return (m_aContactData != null) ? m_aContactData.BankCode : m_aParentContact.BankCode; }
			set { if (m_aContactData != null) m_aContactData.BankCode = value; }
		}

		public override string UserID
		{
			get { return (m_aContactData != null) ? m_aContactData.UserID : m_aParentContact.UserID; }
			set { if (m_aContactData != null) m_aContactData.UserID = value; }
		}

		public override string CustomerID
		{
			get { return (m_aContactData != null) ? m_aContactData.CustomerID : m_aParentContact.CustomerID; }
			set { if (m_aContactData != null) m_aContactData.CustomerID = value; }
		}

		public override string Internet
		{
			get { return (m_aContactData != null) ? m_aContactData.Internet : m_aScraperContact?.LoginURL; }
			set { if (m_aContactData != null) m_aContactData.Internet = value; }
		}

		public override OnlineContactProtocol Protocol => OnlineContactProtocol.ScreenScraping;

		public override string TanProcedure
		{
			get { return null; }
			set { }
		}

		public override OnlineContactSecurityMediaType SecurityMediaType => OnlineContactSecurityMediaType.None;

		public override string SecurityMediaID
		{
			get { return null; }
			set { }
		}

		public override void SetAttribute(string sAttrName, string sAttrValue)
		{
			if (m_aContactData != null)
				m_aContactData.SetAttribute(sAttrName, sAttrValue);
		}

		public override string GetAttribute(string sAttrName)
		{
			return m_aContactData?.GetAttribute(sAttrName);
		}

		public override int MaxStatementHistory => 365;

		/// <summary>The scraper's state goes with the contact data; a helper contact is not saved.</summary>
		public override void Save()
		{
			if (m_aContactData == null)
				return;

			JsonObject aJson = m_aScraperContact.Save();
			m_aContactData.SetAttribute(ATTR_CLASSSTATE, Convert.ToBase64String(Encoding.UTF8.GetBytes(aJson.ToString())));

			if (!string.IsNullOrEmpty(m_aContactData.Filename))
				m_aContactData.Save();
			else
				m_aContactData.SaveAs(CONTACTSFOLDER + Path.DirectorySeparatorChar + Util.GenerateGuid().ToString());
		}

		protected override void OnDelete()
		{
			m_aContactData?.Delete();
		}

		public override OnlineContactStatus Status => (m_aScraperContact != null) ? OnlineContactStatus.Ready : OnlineContactStatus.New;

		/// <summary>An account the scraper of this contact can read.</summary>
		public override bool SupportsAccount(Acct aAcct)
		{
			ScraperProductInfo aProductInfo = ScraperService.GetProductInfo(ConvertAcct(aAcct));
			return (aProductInfo != null && aProductInfo.ScraperClassName == ScraperClassName);
		}

		public override bool SupportsStatement(Acct aAcct)
		{
			return SupportsAccount(aAcct);
		}

		/// <summary>Balances, where the scraper reads them for the account.</summary>
		public override bool SupportsBalance(Acct aAcct)
		{
			return SupportsAccount(aAcct) && (m_aScraperContact.Capabilities & ScraperCapabilities.ImplementsBalance) != 0;
		}

		/// <summary>A document list, where the scraper reads documents for the account; each listed one is then downloaded.</summary>
		public override OnlineContactAcctFileSupport SupportsFiles(Acct aAcct)
		{
			if (SupportsAccount(aAcct) && (m_aScraperContact.Capabilities & ScraperCapabilities.ImplementsDocuments) != 0)
				return OnlineContactAcctFileSupport.Directory;
			return OnlineContactAcctFileSupport.None;
		}

		//---------------------------------------------------------------------------- session

		/// <summary>
		/// Logs in with the user ID and the PIN (the parent contact's, for a helper contact).
		/// </summary>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			JsonObject jsCredential = new JsonObject();
			if (ScraperAuthentication == ScraperAuthentication.APIKey)
			{
				jsCredential.SetIfNotEmpty("APIKey", APIKey);
			}
			else
			{
				string sPin = (m_aParentContact != null) ? m_aParentContact.GetPinForContact(Script, 0) : GetPinForContact(Script, 0);
				if (sPin == null)
					return false;
				jsCredential.SetIfNotEmpty("UserID", UserID);
				jsCredential.SetIfNotEmpty("Password", sPin);
			}

			IScraperSession aSession = m_aScraperContact.CreateSession();
			ScraperResult aResult = aSession.Login(jsCredential);
			if (!aResult.IsSuccess)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, aResult.DisplayText ?? aResult.Code.ToString());
				aSession.Dispose();
				return false;
			}

			m_aScraperSession = aSession;
			return true;
		}

		protected override void OnDisconnect(bool fAbort)
		{
			if (m_aScraperSession != null)
			{
				if (!fAbort)
					m_aScraperSession.Logout();
				m_aScraperSession.Dispose();
				m_aScraperSession = null;
			}
		}

		/// <summary>
		/// The entries of the camt statement the session gives for the account and dates.
		/// </summary>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, DateTime tFromDate, DateTime tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance, ref string sLastDownloadToken)
		{
			aBookedBalance = null;

			IScraperSessionAccountInformation aSession = m_aScraperSession as IScraperSessionAccountInformation;
			if (aSession == null)
				return OnlineContactResult.NotSupportedContinue;

			SepaDocument aCamtDoc;
			ScraperResult aResult = aSession.DownloadStatement(out aCamtDoc, ConvertAcct(aAcct), tFromDate);
			if (!aResult.IsSuccess)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, aResult.DisplayText ?? aResult.Code.ToString());
				return OnlineContactResult.ErrorContinue;
			}

			SepaBankToCustomerMessage aMessage = aCamtDoc?.Message as SepaBankToCustomerMessage;
			if (aMessage != null)
				aBookedBalance = Model.ConvertCamt053(aMessage, vEntries, aAcct, tFromDate, tToDate);
			return OnlineContactResult.SuccessContinue;
		}

		/// <summary>
		/// The first balance the session gives for the account (its current one) as the account's
		/// online balance.
		/// </summary>
		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out OnlineContactBalance aBalance)
		{
			aBalance = null;

			IScraperSessionAccountInformation aSession = m_aScraperSession as IScraperSessionAccountInformation;
			if (aSession == null)
				return OnlineContactResult.NotSupportedContinue;

			SepaBalance[] vBalances;
			ScraperResult aResult = aSession.DownloadBalances(out vBalances, ConvertAcct(aAcct));
			if (!aResult.IsSuccess)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, aResult.DisplayText ?? aResult.Code.ToString());
				return OnlineContactResult.ErrorContinue;
			}
			if (vBalances == null || vBalances.Length == 0)
				return OnlineContactResult.SuccessContinue;

			SepaBalance aSepaBalance = vBalances[0];
			aBalance = new OnlineContactBalance();
			aBalance.CurrentBalance = new SwiftBalance(aSepaBalance.Amount.Value, aSepaBalance.Amount.Currency, new SwiftDate(aSepaBalance.Date));
			return OnlineContactResult.SuccessContinue;
		}

		/// <summary>
		/// The session's document list since MaxDocumentDays, each document (a file record as
		/// SupaConverter reads it) as a file of the account that waits for its download.
		/// </summary>
		protected override OnlineContactResult OnDownloadFileDirectory(Acct aAcct, out AcctFile[] vFiles)
		{
			vFiles = null;

			IScraperSessionDocuments aSession = m_aScraperSession as IScraperSessionDocuments;
			if (aSession == null)
				return OnlineContactResult.NotSupportedContinue;

			JsonArray jsDocList;
			ScraperResult aResult = aSession.DownloadDocumentList(out jsDocList, ConvertAcct(aAcct), DateTime.Today.AddDays(-aSession.MaxDocumentDays));
			if (!aResult.IsSuccess)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, aResult.DisplayText ?? aResult.Code.ToString());
				return OnlineContactResult.ErrorContinue;
			}

			List<AcctFile> vList = new List<AcctFile>();
			foreach (JsonObject jsDoc in jsDocList)
			{
				AcctFile aFile = new AcctFile(aAcct, AcctFileType.Unknown);
				SupaConverter.JsonToFile(jsDoc, aFile);
				aFile.Status = AcctFileStatus.DownloadPending;
				vList.Add(aFile);
			}
			vFiles = vList.ToArray();
			return OnlineContactResult.SuccessContinue;
		}

		/// <summary>
		/// The PDF of a listed document, as the session downloads it for the file's record (the
		/// record also gives the answer's type, date, title and acknowledgement).
		/// </summary>
		protected override OnlineContactResult OnDownloadFile(AcctFile aFileRequest, out AcctFile aFileResponse)
		{
			aFileResponse = null;

			IScraperSessionDocuments aSession = m_aScraperSession as IScraperSessionDocuments;
			if (aSession == null)
				return OnlineContactResult.NotSupportedContinue;

			JsonObject jsDoc = new JsonObject();
			SupaConverter.FileToJson(aFileRequest, jsDoc);
			byte[] vbPDF;
			ScraperResult aResult = aSession.DownloadDocument(out vbPDF, ConvertAcct(aFileRequest.Acct), jsDoc);
			if (!aResult.IsSuccess)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, aResult.DisplayText ?? aResult.Code.ToString());
				return OnlineContactResult.ErrorContinue;
			}

			aFileResponse = new AcctFile(aFileRequest.Acct, AcctFileType.Unknown);
			SupaConverter.JsonToFile(jsDoc, aFileResponse);
			aFileResponse.PrimeData(vbPDF);
			return OnlineContactResult.SuccessContinue;
		}
	}
}
