/*
 * Hooks into an online script run and, after each send/receive, posts every account to the
 * configured service's adviseAcct endpoint, then acts on what the reply asks for. A reply carrying
 * ntrysInfo or paymtsInfos goes through _HandleAdviceAcct. Inside the script's UpdateModel it
 * packs the requested statement entries into a base64 zip, and it unzips each payment file and
 * imports it into the account, using the import log to skip files already imported. It then posts
 * the modified reply back to updateAcct. Send/receive requests are synchronous, while CheckAccess
 * is asynchronous and ends in CheckAccessSuccess or Error. m_aScriptContext carries the current
 * account and script between sending and reply handling, m_aLastError keeps the latest error, and
 * a valid config must be loaded before any request because _CreateRequest throws otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

using Galvira.AppBase;
using Galvira.Csv;
using Galvira.FinModel;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Supa;
using Galvira.Swift;
using SupaConverter = Galvira.FinModel.SupaConverter;

namespace Galvira.FinModelClient
{
	//----------------------------------------------------------------------------------
	//
	public class FimAccountingService : IOnlineScriptCallback
	{
		// endpoint
		public const string ENDPOINT_ADVISEACCOUNT = "/adviseAcct";
		/// <summary>
		/// Each endpoint constant is appended to the config BaseUrl, used as a switch label in
		/// _ProcessResponse and passed as the async UserState, so all three uses must agree.
		/// </summary>
		public const string ENDPOINT_UPDATEACCOUNT = "/updateAcct";

		//------------------------------------------------------------------------------
		// Define an Event handler, which will receive notifications
		// whenever exceptions occurr within the class.
		public event System.EventHandler<FimErrorEventArgs> Error;

		// and an event if checkaccess succeeds
		public event System.EventHandler<System.EventArgs> CheckAccessSuccess;

		//==============================================================================
		//
		public static void Install()
		{
			// The registered instance has no config yet; Init creates one from the model on the
			// first AfterSendReceive.
			OnlineScript.Callbacks.Add(new FimAccountingService());
		}

		//------------------------------------------------------------------------------
		//
		public FimAccountingService(FimAccountingServiceConfig aConfig = null)
		{
			// May stay null here; Init replaces a null config with a default one before loading
			// settings.
			m_aConfig = aConfig;

			m_aHttpClient = new HttpClient();
			m_aHttpClient.ContentEncoding = System.Text.Encoding.UTF8;
			// HTTP error statuses come back as normal responses, and _ProcessResponse turns the
			// 400-599 range into Error events.
			m_aHttpClient.ThrowOnHttpError = false;

			// subscribe for async event
			m_aHttpClient.HttpSendRequestCompleted += HttpClient_HttpSendRequestCompleted;

			// A single context object is reused for every account; AfterSendReceive overwrites it
			// before each request, and _UpdateModel and _ProcessError read it later.
			m_aScriptContext = new ScriptContext();
		}

		//------------------------------------------------------------------------------
		// initializes scripts and settings after loading the model
		public void Init(Model aModel)
		{
			if (m_aConfig == null) {
				m_aConfig = new FimAccountingServiceConfig();
			}

			// Settings are reloaded from the model on every call, so model changes take effect on
			// the next send/receive.
			m_aConfig.LoadSettings(aModel);
		}

		//------------------------------------------------------------------------------
		// called from UI
		public void CheckAccess()
		{
			// {
			//   userToken: "myusertoken"
			// }

			var jsRequest = new JsonObject();
			// Reads m_aConfig directly, so Init or a constructor config must come first.
			jsRequest["userToken"] = m_aConfig.UserToken;

			// The reply arrives in HttpClient_HttpSendRequestCompleted; an adviseAcct reply
			// without ntrysInfo or paymtsInfos counts as access success.
			_SendRequestAsync(ENDPOINT_ADVISEACCOUNT, jsRequest);
		}

		//------------------------------------------------------------------------------
		// IOnlineScriptCallback
		public string DisplayName
		{
			get {
				return Txt.Get("FimAccountingService_DisplayName");
			}
		}

		/// <summary>
		/// This callback and the other empty ones below do nothing; only AfterSendReceive does
		/// work.
		/// </summary>
		public void AfterSynchroniseContact(OnlineScript aOnlineScript, OnlineContact aContact, Acct[] vSyncAccts)
		{
		}

		public void AfterDownloadStatement(OnlineScript aOnlineScript, Acct aAcct, DateTime tFromDate)
		{
		}

		public void AfterSendReceiveAcct(OnlineScript aOnlineScript, Acct aAcct, OnlineSendReceiveFlags nFlags)
		{
		}


		//------------------------------------------------------------------------------
		// called after SendReceive is completed
		public void AfterSendReceive(OnlineScript aOnlineScript, Acct[] vAccts, OnlineSendReceiveFlags nFlags)
		{
			// Cleared so that only errors from this run stop the account loop and get reported.
			m_aLastError = null;

			// initialize config after scriptmodel is populated
			Init(aOnlineScript.Model);

			// Nothing is sent when disabled or when the config is invalid, so _CreateRequest never
			// throws from here.
			if (m_aConfig.Enabled && m_aConfig.IsValid) {

				aOnlineScript.DocketAppend(OnlineDocketIcon.Info, Txt.Get("FimAccountingService_Progress"));

				foreach (var aAcct in vAccts)
				{
					// define request
					//  { 
					//      userToken: "...", 
					//      acct: { ... }, 
					//      requestPaymts: true 
					//  }

					var jsAcct = new JsonObject();
					// The account is serialized through SupaConverter into the acct member of the
					// request.
					SupaConverter.AcctToJson(aAcct, jsAcct);

					var jsRequest = new JsonObject();
					var sUserToken = m_aConfig.UserToken;
					jsRequest["userToken"] = sUserToken;
					jsRequest["acct"] = jsAcct;
					// Every account request sends requestPaymts as true; the CheckAccess request
					// carries only the token.
					jsRequest["requestPaymts"] = new JsonValue(true);

					// Must be set before sending, because the reply is handled synchronously and
					// _UpdateModel exports from and imports into this account.
					m_aScriptContext.Account = aAcct;
					m_aScriptContext.OnlineScript = aOnlineScript;

					var sRequest = jsRequest.ToString();
					// Synchronous, so the reply, the model update and the updateAcct follow-up all
					// finish before this call returns.
					_SendRequest(ENDPOINT_ADVISEACCOUNT, jsRequest, "POST");

					// Any OnError during this account's round trip, including the updateAcct call,
					// stops the remaining accounts.
					if (m_aLastError != null) {
						break;
					}
				}

				if (m_aLastError != null) {
					// The stored error is reported once to the app log, the script trace and the
					// docket.
					_ProcessError(m_aLastError);
				}
			}
		}
		public void AfterSendOrder(OnlineScript aOnlineScript, OnlineContact aContact, OutboxOrder aOrder)
		{
		}
		public void AfterSendOrders(OnlineScript aRunningScript, OutboxOrder[] vOrders)
		{
		}

		//------------------------------------------------------------------------------
		// called when ansync request completes
		private void HttpClient_HttpSendRequestCompleted(object aSender, HttpSendRequestCompletedEventArgs aEventArgs)
		{
			// read EndPoint from UserState
			var sEndPoint = aEventArgs.UserState as string;

			// check for error
			if (aEventArgs.Error != null) {
				// Transport exceptions use status 999, the code this class uses for every failure
				// that has no HTTP status.
				var aErrorData = new FimErrorResponse("EXCEPTION", aEventArgs.Error.Message, aEventArgs.Error.StackTrace);

				OnError(new FimErrorEventArgs(sEndPoint, 999, aErrorData));
				return;
			}
				
			// Successful transfers share the same reply handling as synchronous requests.
			_ProcessResponse(sEndPoint, aEventArgs.Request);
		}

		//------------------------------------------------------------------------------
		// process request response
		private void _ProcessResponse(string sEndPoint, HttpRequest aRequest)
		{
			// translate response into JsonObject
			var nStatus = aRequest.HttpStatus;
			// An empty body yields an empty object, so only a body that fails to parse lands in
			// this branch.
			var aResponseContent = _GetJsonResponse(aRequest);
			if (aResponseContent == null) {
				OnError(new FimErrorEventArgs(sEndPoint, 999, null));
				return;
			}

			// Error statuses have their body parsed as an error description. Any other status,
			// including 2xx and 3xx, goes on to endpoint handling.
			if (nStatus >= 400 && nStatus <= 599) {
				var aErrorData = FimErrorResponse.ParseJson(aResponseContent);
				OnError(new FimErrorEventArgs(sEndPoint, nStatus, aErrorData));
			}
			else {

				// process endpoint specific responses
				switch(sEndPoint) {
				case ENDPOINT_ADVISEACCOUNT:
					// this is either
					// a) the response to CheckAccess
					// b) or the general AdviceAcct response

					if (aResponseContent.HasOwnProperty("ntrysInfo") || aResponseContent.HasOwnProperty("paymtsInfos")) {
						// The account request and CheckAccess share one endpoint, so only the
						// reply content tells them apart.
						_HandleAdviceAcct(aResponseContent);
					}
					else {
						// process simple checkaccess request
						OnCheckAccessSuccess(new System.EventArgs());
					}
					break;

				// The updateAcct reply needs nothing beyond the status check above.
				case ENDPOINT_UPDATEACCOUNT:
					break;
				}
			}
		}

		private void _HandleAdviceAcct(JsonObject jsResponse)
		{
			// Captured by the delegate; it stays null when _UpdateModel throws, returns early or
			// gets no ntrysInfo.
			string sEntriesBase64Zip = null;

			// handle model modifications in UpdateModel
			m_aScriptContext.OnlineScript.UpdateModel(delegate (Model mx) {
				// handle model modifications in UpdateModel
				try {
					// Exceptions are caught here, including DateTime.Parse, base64 and zip
					// failures. They become Error events with status 999 instead of leaving
					// UpdateModel.
					sEntriesBase64Zip = _UpdateModel(jsResponse);
				}
				catch(Exception ex)
				{
					OnError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, 
						new FimErrorResponse(Txt.Get("FimAccountingService_Error"), ex.ToString())
					));
				}
			});

			// As ntrysInfo/entriesZip and paymtsInfos/paymtsZip were updated
			// pass jsResponse back to supa
			var jsRequest = jsResponse;
			// The reply object is reused as the request, so payment statuses and cleared zips
			// written by _UpdateModel go back as they are. Only the token is added.
			jsRequest["userToken"] = m_aConfig.UserToken;

			// A non-empty value only comes from the ntrysInfo branch, so the ntrysInfo member
			// exists here. updateAcct is sent whether or not _UpdateModel reported an error.
			if (!string.IsNullOrEmpty(sEntriesBase64Zip)) {
				jsRequest["ntrysInfo"]["ntrysZip"] = sEntriesBase64Zip;
			}

			// this is the respsonse to AdviceAcct which triggered a callback to update the
			// model with entries provided by the server.
			// call into updateAcct to advise the service that we received the data
			_SendRequest(ENDPOINT_UPDATEACCOUNT, jsRequest);
		}

		//----------------------------------------------------------------------
		// called on the main script thread - can update the model
		private string _UpdateModel(JsonObject jsResponse)
		{
			string sEntriesStr = null;

			// handle ntrysInfo and prepare packed ntries to submit
			var jsNtrysInfo = jsResponse.HasOwnProperty("ntrysInfo") ? jsResponse["ntrysInfo"] as JsonObject : null;
			if (jsNtrysInfo != null) {

				// read and validate parameters as privided by server
				var sEntriesId = jsNtrysInfo.GetIfNotEmpty("ntrysId");
				// A missing format keeps the SupaCsv default; an unknown name reports an error and
				// returns before any entries are packed.
				var sDateFrom = jsNtrysInfo.GetIfNotEmpty("dateFrom");
				var fIncludePending = jsNtrysInfo.GetBool("includePending");
				var nEntryFormat = FimEntryFormat.SupaCsv;
				var sEntryFormat = jsNtrysInfo.GetIfNotEmpty("ntrysFormat");
				if (sEntryFormat != null) {
					nEntryFormat = FimEntryFormatStrings.Get(sEntryFormat, FimEntryFormat.Invalid);
					if (nEntryFormat == FimEntryFormat.Invalid) {
						OnError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, new FimErrorResponse(Txt.Get("FimAccountingService_Error"), "Invalid entry format")));
						return null;
					}
				}

				// Without dateFrom, DateTime.MinValue is passed as the start date of the export.
				var dtFrom = DateTime.MinValue;
				if (sDateFrom != null) {
					dtFrom = DateTime.Parse(sDateFrom);
				}

				// The result is a base64 zip holding a single file named after the format.
				sEntriesStr = _GetPackedEntries(m_aScriptContext.Account, dtFrom, fIncludePending, nEntryFormat);
			}

			// handle paymtsInfos
			var jsPaymtInfos = jsResponse.HasOwnProperty("paymtsInfos") ? jsResponse["paymtsInfos"] as JsonArray : null;
			if (jsPaymtInfos != null) {
				// Only infos that have a paymtsId are collected here and replace paymtsInfos at
				// the end. An info without an id is still imported but is left out of the reply
				// and gets no log entry.
				var jsProcessedInfos = new JsonArray();

				foreach (JsonObject jsPaymtInfo in jsPaymtInfos)
				{
					// Import Activity Log
					var aActivityLog = m_aScriptContext.OnlineScript.Model.ImportExportPaymtsLog;
					ImportExportLogEntry aActivityEntry = null;

					var sPaymtsId = jsPaymtInfo.GetIfNotEmpty("paymtsId");
					if (sPaymtsId != null) {
						jsProcessedInfos.Add(jsPaymtInfo);

						// Each payment file is tracked in the import log under
						// "FimAccountingService_" plus its paymtsId. A file whose earlier import
						// ended in Success is reported as DUPLICATE and not
						// imported again. Any other earlier result lets it be imported again.
						aActivityEntry = aActivityLog.FindLogEntry("FimAccountingService_" + sPaymtsId);
						if (aActivityEntry != null) {

							// in retry mode only do retry if the earlier import did not succeed
							if (aActivityEntry.Result != ImportExportResultCode.Success) {

							}
							else {
								jsPaymtInfo["paymtsStatus"] = FimImportStatusStrings.Get(FimImportStatus.Duplicate);
								// Clearing zip and format keeps the file data out of the
								// updateAcct request.
								jsPaymtInfo["paymtsZip"] = null;
								jsPaymtInfo["paymtsFormat"] = null;
								continue;
							}
						}
						else {
							// New files are logged as Uninitialized with size -1. The entry is
							// updated with the unpacked byte count and the real result after the
							// import.
							aActivityEntry = aActivityLog.AddLogEntry("FimAccountingService_" + sPaymtsId, -1, ImportExportResultCode.Uninitialized);
						}
					}


					// read and validate JSON properties				
					var nPaymtsFormat = FimPaymentFormatStrings.Get(jsPaymtInfo.GetIfNotEmpty("paymtsFormat"), FimPaymentFormat.Invalid);
					// Each error return here leaves paymtsInfos in jsResponse unreplaced, skips
					// any remaining infos and drops entries already packed, so no ntrysZip is
					// sent.
					if (nPaymtsFormat == FimPaymentFormat.Invalid) {
						OnError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, new FimErrorResponse(Txt.Get("FimAccountingService_Error"), "Invalid or missing payment format")));
						return null;
					}

					var sPaymtsZip = jsPaymtInfo.GetIfNotEmpty("paymtsZip");
					if (sPaymtsZip == null || sPaymtsZip.Length == 0) {
						OnError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, new FimErrorResponse(Txt.Get("FimAccountingService_Error"), "Invalid zip value for " + sPaymtsId)));
						return null;
					}

					// decode
					var vbData = _GetDataFromBase64Zip(sPaymtsZip);

					// Null only when the archive holds no entries; bad base64 or a damaged zip
					// throws instead, which _HandleAdviceAcct catches.
					if (vbData == null) {
						OnError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, new FimErrorResponse(Txt.Get("FimAccountingService_Error"), "Error unpacking zip for " + sPaymtsId)));
						return null;
					}

					// import into acct
					var aResult = _ImportPayment(m_aScriptContext.Account, vbData, nPaymtsFormat);

					// update activity log
					if (aActivityEntry != null) {
						// The log entry gets the unpacked byte count and the importer's result
						// code, so a later file with the same id is skipped only when this result
						// is Success.
						aActivityLog.UpdateLogEntry(aActivityEntry, vbData.Length, aResult.ResultCode);
					}

					// A successful result with 0 failed and 0 skipped items gives OK. Success with
					// 0 failed and 2 skipped gives DUPLICATE. Any failed item or an unsuccessful
					// result gives FAILED.
					var nStatus = FimImportStatus.Failed;
					if (!aResult.IsSuccess || (aResult.ItemsFailed > 0)) {
						nStatus = FimImportStatus.Failed;
					}
					else {
						if (aResult.ItemsSkipped == 0) {
							nStatus = FimImportStatus.Ok;
						}
						else {
							nStatus = FimImportStatus.Duplicate;
						}
					}


					// report errors back to supa
					if (nStatus == FimImportStatus.Failed) {
						// Import failures go straight to _ProcessError. They neither set
						// m_aLastError nor raise Error, so the remaining infos and accounts are
						// still processed.
						var aErrorData = new FimErrorResponse(Txt.Get("FimAccountingService_ErrorOnImport"), aResult.ErrorText, "");
						_ProcessError(new FimErrorEventArgs(ENDPOINT_ADVISEACCOUNT, 999, aErrorData));
					}

					// modify JSON as specified to avoid resubmit after downtime
					jsPaymtInfo["paymtsStatus"] = FimImportStatusStrings.Get(nStatus);
					jsPaymtInfo["paymtsZip"] = null;
					jsPaymtInfo["paymtsFormat"] = null;
				}

				// add paymtInfos to response
				jsResponse["paymtsInfos"] = jsProcessedInfos;
			}

			return sEntriesStr;
		}

		/// <summary>
		/// Pain1 and Pain8 share the SEPA importer; Invalid never arrives here because the caller
		/// returns on it.
		/// </summary>
		private static ImportExportResult _ImportPayment(Acct aAcct, byte[] vbData, FimPaymentFormat nFormat)
		{
			ImportExport aImportExport = null;
			switch(nFormat) {
			case FimPaymentFormat.SupaJson:	aImportExport = new ImportExportJson(); break;
			case FimPaymentFormat.SupaCsv:	aImportExport = new ImportExportSupa(true); break;
			case FimPaymentFormat.Pain1:	aImportExport = new ImportExportSEPA(); break;
			case FimPaymentFormat.Pain8:	aImportExport = new ImportExportSEPA(); break;
			}

			return aImportExport.ImportPaymts(vbData, false, aAcct);
		}
		#region Endpoint specific methods to benstriged data from/to Supa
		//------------------------------------------------------------------------------
		//
		private static byte[] _GetDataFromBase64Zip(string sBase64Zip)
		{
			// Only the first archive entry is read; any further entries are ignored.
			byte[] vbUnpackedData = null;
			using (var zipStream = new MemoryStream(Convert.FromBase64String(sBase64Zip)))
			using (ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Read))
			{
				if (zip.Entries.Count < 1) {
					return null;
				}

				using (var entryStream = zip.Entries[0].Open()) {
					vbUnpackedData = _ReadFully(entryStream);
				}
			}
			return vbUnpackedData;
		}

		//------------------------------------------------------------------------------
		//
		private static byte[] _ReadFully(System.IO.Stream aInputStream)
		{
			using (var aOutputStream = new System.IO.MemoryStream())
			{
				aInputStream.CopyTo(aOutputStream);
				return aOutputStream.ToArray();
			}
		}

		//----------------------------------------------------------------------
		//
		private static string _GetPackedEntries(Acct aAcct, DateTime dtFrom, bool fIncludePending, FimEntryFormat nFormat)
		{
			// Stays empty when nFormat matches none of the cases below.
			var sResult = "";

			var vEntries = new List<AcctStmtEntry>();
			// Fills vEntries with master entries from dtFrom, passing DateTime.MinValue as the
			// second date and the pending flag as given. The returned balance is used only by the
			// CAMT branch.
			var aBalance = aAcct.Stmt.Export(vEntries, dtFrom, DateTime.MinValue, AcctStmtEntrySplit.Master, fIncludePending);
			switch(nFormat) {
			case FimEntryFormat.SupaJson:
				{
					var jsEntries = new JsonArray();
					foreach (var aEntry in vEntries)
					{
						var jsItem = new JsonObject();

						SupaConverter.StmtEntryToJson(aEntry, jsItem);

						jsEntries.Add(jsItem);
					}

					// The entry's file name inside the zip is the format name, such as supa.json.
					sResult = _PackUpData(jsEntries.ToString(), FimEntryFormatStrings.Get(nFormat));
				}
				break;

			case FimEntryFormat.SupaCsv:
				{
					var aCsvFile = new CsvFile();
					var aCsvWriterString = new StringWriter();
					// The CSV text builds up in memory and is zipped as a whole after the last
					// row.
					aCsvFile.Create(aCsvWriterString);

					// headers
					Galvira.Supa.SupaRecordCsv.WriteStmtHeader(aCsvFile);

					// data
					foreach (var aEntry in vEntries)
					{
						var aValues = aCsvFile.CreateValues();
						SupaConverter.StmtEntryToCsv(aEntry, aValues);
						aCsvFile.WriteLine(aValues);
					}

					sResult = _PackUpData(aCsvWriterString.ToString(), FimEntryFormatStrings.Get(nFormat));
				}
				break;

			case FimEntryFormat.Camt:
				{
					var aCamt = ImportExportCAMT.CreateCamt(aAcct, aBalance, vEntries, SepaWellKnownMessageInfos.ZKA_Camt_053_001_02);
					// Decodes as UTF-8 without a BOM, and TrimStart drops a leading U+FEFF, so the
					// packed text starts with content.
					var sData = new System.Text.UTF8Encoding(false).GetString(aCamt.WriteDocumentData()).TrimStart('\uFEFF');

					sResult = _PackUpData(sData, FimEntryFormatStrings.Get(nFormat));
				}
				break;
			}
			return sResult;
		}

		//------------------------------------------------------------------------------
		//
		private static string _PackUpData(string sData, string sFilename)
		{
			byte[] vPackedData = null;

			using (var vZipStream = new System.IO.MemoryStream())
			{
				// leaveOpen is true so vZipStream can still be read after the archive is disposed.
				// Disposing writes the zip directory, so ToArray must come after it.
				var vZipFile = new System.IO.Compression.ZipArchive(vZipStream, System.IO.Compression.ZipArchiveMode.Create, true);
				using (var vOpenedFile = vZipFile.CreateEntry(sFilename).Open())
				{
					var vWriter = new System.IO.StreamWriter(vOpenedFile, new UTF8Encoding(false));
					vWriter.Write(sData);
					// The writer is flushed so its buffered text reaches the entry stream before
					// that stream closes.
					vWriter.Flush();
				}
				vZipFile.Dispose();

				vPackedData = vZipStream.ToArray();
			}

			return Convert.ToBase64String(vPackedData);
		}
		#endregion
		#region Low level HTTP methods to fetch data over the network
		//----------------------------------------------------------------------
		private int _SendRequest(string sEndPoint, JsonObject jsRequest, string sHttpMethod = "POST")
		{
			// _CreateRequest throws InvalidOperationException when the config is invalid.
			var aRequest = _CreateRequest(sEndPoint, jsRequest, sHttpMethod);

			// send the actual HTTP request
			m_aHttpClient.SetBearerAuthentication(m_aConfig.ApiToken);
			// Blocks until the response is in aRequest, which _ProcessResponse then reads.
			m_aHttpClient.HttpSendRequest(aRequest, false);

			// process errors and do some endpoint specific processing
			_ProcessResponse(sEndPoint, aRequest);

			// The client's last HTTP status is read after response processing, which may have sent
			// the updateAcct request.
			return m_aHttpClient.LastHttpStatus;
		}
		private void _SendRequestAsync(string sEndPoint, JsonObject jsRequest, string sHttpMethod = "POST")
		{
			var aRequest = _CreateRequest(sEndPoint, jsRequest, sHttpMethod);

			// send the actual HTTP request
			m_aHttpClient.SetBearerAuthentication(m_aConfig.ApiToken);
			// The endpoint travels as user state so the completion handler knows how to interpret
			// the reply.
			m_aHttpClient.HttpSendRequestAsync(aRequest, false, sEndPoint);
		}
		private HttpRequest _CreateRequest(string sEndPoint, JsonObject jsRequest, string sHttpMethod = "POST")
		{
			if (!m_aConfig.IsValid) {
				throw new InvalidOperationException();
			}

			// create the actual request
			var sUrl = m_aConfig.BaseUrl + sEndPoint;

			m_aHttpClient.SetBearerAuthentication(m_aConfig.ApiToken);
			var aRequest = m_aHttpClient.CreateRequest(sUrl, sHttpMethod);

			// set posted data to request
			if (jsRequest != null) {
				// The body is the serialized JSON; a null request sends no body.
				aRequest.SetPostData(jsRequest.ToByteArray(), "application/json");
			}

			return aRequest;
		}

		//------------------------------------------------------------------------------
		//
		private JsonObject _GetJsonResponse(HttpRequest aRequest)
		{
			// Treating an empty body as an empty object means a successful empty adviseAcct reply
			// counts as CheckAccess success.
			if (aRequest.ResponseData == null || aRequest.ResponseData.Length == 0) {
				return new JsonObject();
			}

			try {
				return JsonObject.Parse(aRequest.ResponseData);
			}
			catch (Exception ex) {
				// Parse failures are logged and returned as null, which _ProcessResponse reports
				// with status 999.
				App.Singleton.Logging.Exception(ex, "_GetJsonResponse");
				return null;
			}
		}
		#endregion

		#region Error reporting
		//------------------------------------------------------------------------------
		//
		protected virtual void OnError(FimErrorEventArgs e)
		{
			// store last error
			m_aLastError = e;

			// The error is stored before handlers run, so m_aLastError is set even when no one
			// subscribes.
			if (Error != null) {
				Error(this, e);
			}
		}

		//------------------------------------------------------------------------------
		//
		protected virtual void OnCheckAccessSuccess(EventArgs e)
		{
			// Raised only for an adviseAcct reply that carries neither ntrysInfo nor paymtsInfos.
			if (CheckAccessSuccess != null) {
				CheckAccessSuccess(this, e);
			}
		}

		//------------------------------------------------------------------------------
		//
		private void _ProcessError(FimErrorEventArgs aError)
		{
			if (aError != null) {
				App.Singleton.Logging.Message("Error on FimAccounting request " + aError.EndPoint + " " + aError.ToString());
				m_aScriptContext.OnlineScript.TraceAppendLine(TraceLevel.Error, aError.ToString());

				// Full details go to the app log and the script trace. The docket gets the
				// localized generic message, followed by the error name in parentheses when one is
				// set.
				var sError = Txt.Get("FimAccountingService_Error");
				if (aError.ErrorResponse.ErrorName != null) {
					sError += " (" + aError.ErrorResponse.ErrorName + ")";
				}
				m_aScriptContext.OnlineScript.DocketAppend(OnlineDocketIcon.Error, sError);
			}
		}
		#endregion

		#region private scruff
		//------------------------------------------------------------------------------
		//
		private HttpClient m_aHttpClient;
		private FimAccountingServiceConfig m_aConfig;

		// track any error that might have occurred
		private FimErrorEventArgs m_aLastError;

		/// <summary>
		/// Holds only the account currently being processed and the running script, not per-request
		/// state.
		/// </summary>
		private class ScriptContext
		{
			public Acct Account;
			public OnlineScript OnlineScript;
		}
		private ScriptContext m_aScriptContext;

		private class StringEnum
		{
			/// <summary>
			/// The position of a name in vNames is its enum value, so the arrays below must follow
			/// the enum numbering: supa.csv at index 1 gives SupaCsv = 1. Null or unknown names
			/// give nDefault.
			/// </summary>
			public static int Get(string s, int nDefault, string[] vNames)
			{
				if (s == null) {
					return nDefault;
				}

				var n = System.Array.IndexOf(vNames, s);
				if (n < 0) {
					return nDefault;
				}

				return n;
			}

			/// <summary>
			/// True only for a non-null name that appears in vNames.
			/// </summary>
			public static bool IsValid(string s, string[] vNames)
			{
				if (s == null) {
					return false;
				}
				return System.Array.IndexOf(vNames, s) >= 0;
			}
		}
		//------------------------------------------------------------------------------
		//
		public enum FimEntryFormat
		{
			/// <summary>
			/// Invalid is the default for unknown names and has no entry in the name table.
			/// </summary>
			Invalid = -1,
			SupaJson = 0,
			SupaCsv = 1,
			Camt = 2
		}

		//------------------------------------------------------------------------------
		//
		private class FimEntryFormatStrings : StringEnum
		{
			public static string Get(FimEntryFormat e)
			{
				// Maps an enum value to its name by index, so Camt (2) becomes camt.052.
				return m_vNames[(int)e];
			}
			public static FimEntryFormat Get(string s, FimEntryFormat nDefault = FimEntryFormat.Invalid)
			{
				return (FimEntryFormat)StringEnum.Get(s, (int)nDefault, m_vNames);
			}
			private static string[] m_vNames = new string[] {
				"supa.json",
				"supa.csv",
				"camt.052",
			};
		}


		//------------------------------------------------------------------------------
		//
		public enum FimPaymentFormat
		{
			Invalid = -1,
			SupaJson = 0,
			SupaCsv = 1,
			Pain1 = 2,
			Pain8 = 3
		}
		private class FimPaymentFormatStrings : StringEnum
		{
			public static string Get(FimPaymentFormat e)
			{
				return m_vNames[(int)e];
			}
			public static FimPaymentFormat Get(string s, FimPaymentFormat nDefault = FimPaymentFormat.Invalid)
			{
				return (FimPaymentFormat)StringEnum.Get(s, (int)nDefault, m_vNames);
			}
			/// <summary>
			/// Names accepted in paymtsFormat; pain.001 and pain.008 both lead to the SEPA
			/// importer.
			/// </summary>
			private static string[] m_vNames = new string[] {
				"supa.json",
				"supa.csv",
				"pain.001",
				"pain.008",
			};
		}

		//------------------------------------------------------------------------------
		//
		public enum FimImportStatus
		{
			/// <summary>
			/// These values are written back as paymtsStatus in the updateAcct request.
			/// </summary>
			Invalid = -1,
			Ok = 0,
			Failed = 1,
			Duplicate = 2
		}
		private class FimImportStatusStrings : StringEnum
		{
			public static string Get(FimImportStatus e)
			{
				return m_vNames[(int)e];
			}
			public static FimImportStatus Get(string s, FimImportStatus nDefault = FimImportStatus.Invalid)
			{
				return (FimImportStatus)StringEnum.Get(s, (int)nDefault, m_vNames);
			}
			/// <summary>
			/// The order must match the enum: OK is 0, FAILED is 1, DUPLICATE is 2.
			/// </summary>
			private static string[] m_vNames = new string[] {
				"OK",
				"FAILED",
				"DUPLICATE"
			};
		}
		#endregion
	}
}
