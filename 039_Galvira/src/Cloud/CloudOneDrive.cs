/*
 * Connects the cloud layer to a OneDrive app folder through Microsoft Graph. It signs in with
 * OAuth using PKCE, then lists, uploads, downloads and deletes files by name. Each public
 * operation sets State and sends one request through the base class, and OnSendRequestCompleted
 * routes the reply by whatever State holds when it arrives. Uploads first create an upload
 * session, then send the file in blocks through a dedicated client, resuming at the range the
 * server asks for next. Downloads follow a 302 through a second client that does not follow
 * redirects itself, authenticating with the redirect's tempauth parameter when it has one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Forms;
using Galvira.SubFS;
using Galvira.Biometric;
using Galvira.Crypto;
using Galvira.AppBase;
using Galvira.Cloud;

namespace Galvira.Cloud
{
    /// <summary>
    /// Every file request targets the signed-in user's app-root special folder, so a file is
    /// addressed only by the file name of the local path passed in.
    /// </summary>
    public class CloudOneDrive : CloudOAuth
    {
        const string OAUTH_NAME         = "CloudOneDrive";
        const string OAUTH_AUTHURL      = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        const string OAUTH_TOKENURL     = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        /// <summary>
        /// offline_access lets the token endpoint issue a refresh token, and
        /// files.readwrite.appfolder limits access to the app's own folder.
        /// </summary>
        const string OAUTH_SCOPE        = "offline_access files.readwrite.appfolder";
        const string GRAPH              = "https://graph.microsoft.com/v1.0/me";

        /// <summary>
        /// Sends the block PUTs to the upload session URL; its replies go to
        /// SpecialSendHttpClient_RequestCompleted instead of the State dispatch, and it carries its
        /// own bearer token.
        /// </summary>
        HttpClient      m_aSpecialSendHttpClient;
        /// <summary>
        /// Fetches redirected download URLs; its replies go to
        /// SpecialPullHttpClient_RequestCompleted.
        /// </summary>
        HttpClient      m_aSpecialPullHttpClient;
        /// <summary>
        /// Bytes per upload PUT; _UploadData cuts the last block short at the end of the file.
        /// </summary>
        const int       BLOCKSIZE = 327680;
        /// <summary>
        /// Upload session URL for the push in progress: set when the session is created, read for
        /// every later block, and cleared when a push starts or completes.
        /// </summary>
        string          m_sUploadDestination;

        public const string SERVICENAME = "One Drive";

        /// <summary>
        /// The client secret may be null (the factory passes null), and PKCE is switched on in the
        /// profile.
        /// </summary>
        public CloudOneDrive(string sClientIdentifier, string sClientSecret, string sRedirectUrl)
            : base(SERVICENAME)
        {
            HttpOAuthProfile aProfile = new HttpOAuthProfile();
            aProfile.ClientIdentifier = sClientIdentifier;
            aProfile.ClientSecret = sClientSecret;
            aProfile.AuthorizationEndpoint = OAUTH_AUTHURL;
            aProfile.TokenEndpoint = OAUTH_TOKENURL;
            aProfile.Scope = OAUTH_SCOPE;
            aProfile.RedirectUri = sRedirectUrl;
            aProfile.PKCE = true;

            // The token store is keyed by the client identifier and OAUTH_NAME.
            CloudOAuthStorage aStorage = new CloudOAuthStorage(sClientIdentifier, OAUTH_NAME, null);
            Init(aProfile, aStorage);

            m_aSpecialSendHttpClient = new HttpClient();
            m_aSpecialSendHttpClient.HttpSendRequestCompleted +=
                new HttpSendRequestCompletedEventHandler(SpecialSendHttpClient_RequestCompleted);
            m_aSpecialSendHttpClient.TraceLineEvent +=
                new HttpClientTraceEventHandler(SpecialHttpClient_TraceLineEvent);

            m_aSpecialPullHttpClient = new HttpClient();
            // Redirects are not followed here, so a 302 reaches
            // SpecialPullHttpClient_RequestCompleted, which requests the Location itself.
            m_aSpecialPullHttpClient.AllowRedirects = false;
            m_aSpecialPullHttpClient.HttpSendRequestCompleted +=
                new HttpSendRequestCompletedEventHandler(SpecialPullHttpClient_RequestCompleted);
            m_aSpecialPullHttpClient.TraceLineEvent +=
                new HttpClientTraceEventHandler(SpecialHttpClient_TraceLineEvent);
        }

        /// <summary>
        /// Disposes the HTTP connection to the CloudOneDrive service.
        /// </summary>
        public override void Dispose()
        {
            // Skips unhooking when State is already Disposed, because the clients are set to null
            // below.
            if (this.State != CloudState.Disposed)
            {
                // A new delegate for the same method and target compares equal to the one added in
                // the constructor, so this removes that handler.
                m_aSpecialSendHttpClient.HttpSendRequestCompleted -=
                    new HttpSendRequestCompletedEventHandler(SpecialSendHttpClient_RequestCompleted);
                m_aSpecialSendHttpClient.TraceLineEvent -=
                    new HttpClientTraceEventHandler(SpecialHttpClient_TraceLineEvent);
                m_aSpecialSendHttpClient.Dispose();
                m_aSpecialSendHttpClient = null;

                m_aSpecialPullHttpClient.HttpSendRequestCompleted -=
                    new HttpSendRequestCompletedEventHandler(SpecialPullHttpClient_RequestCompleted);
                m_aSpecialPullHttpClient.TraceLineEvent -=
                    new HttpClientTraceEventHandler(SpecialHttpClient_TraceLineEvent);
                m_aSpecialPullHttpClient.Dispose();
                m_aSpecialPullHttpClient = null;
            }
            // The base class is disposed whether or not this class's clients were released.
            base.Dispose();
        }

        /// <summary>
        /// Finds information on all available files stored onto the cloud service. 
        /// This method is called when the service has received all the required permissions and tokens.
        /// </summary>
        /// <returns>false if this method threw an exception; otherwise, true</returns>
        override protected bool OnFindAllFiles()
        {
            // State must be set before sending, because OnSendRequestCompleted picks the
            // completion handler from State.
            State = CloudState.FindingAllFiles;

            // Lists only the app folder's direct children; _FindingAllFilesCompleted follows any
            // paging.
            HttpRequest aRequest = new HttpRequest("https://graph.microsoft.com/v1.0/me/drive/special/approot/children", "GET", null);
            List<CloudFile> aFiles = new List<CloudFile>();
            // The list is passed as the user state and collects the items from every page.
            SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, aFiles);
            return true;
        }

        public override void PushFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            if (aCloudFile != null)
                _ = aCloudFile.RevisionID;

            // Create session
            string sPostMethod = "POST";
            // Clears any session URL from an earlier push before a new session is requested.
            m_sUploadDestination = null;

            string sFileName = Path.GetFileName(sLocalFilePath);
            // Asks for an upload session for the file name; conflict behavior "replace" overwrites
            // an existing item with that name.
            HttpRequest aRequest = new HttpRequest("https://graph.microsoft.com/v1.0/me/drive/special/approot:/" + sFileName + ":/createUploadSession", sPostMethod, null);
            JsonObject aJson = new JsonObject();
            aJson[ "@microsoft.graph.conflictBehavior" ] = "replace";
            aRequest.SetPostData(aJson.ToByteArray(), "application/json", null);

            State = CloudState.PushingFile;
            // The local path rides along as the user state, so the completion handlers can read
            // the file.
            SendRequestAsync(aRequest, CloudOAuthRequestType.Upload, true, sLocalFilePath);
        }

        public override void PullFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string sFileName = Path.GetFileName(sLocalFilePath);
            // _PullingFileCompleted either writes the reply body or, on a 302, fetches the
            // Location through the pull client.
            HttpRequest aRequest = new HttpRequest("https://graph.microsoft.com/v1.0/me/drive/special/approot:/" + sFileName + ":/content", "GET", null);
            State = CloudState.PullingFile;
            SendRequestAsync(aRequest, CloudOAuthRequestType.Download, true, sLocalFilePath);
        }

        public override void DeleteFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string sFileName = Path.GetFileName(sLocalFilePath);
            // Deletes the item with the local file's name from the app folder.
            HttpRequest aRequest = new HttpRequest("https://graph.microsoft.com/v1.0/me/drive/special/approot:/" + sFileName, "DELETE", null);
            State = CloudState.DeletingFile;
            SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, sLocalFilePath);
        }
        
        /// <summary>
        /// Completions that arrive in any other State are dropped.
        /// </summary>
        protected override void OnSendRequestCompleted(HttpSendRequestCompletedEventArgs aEventArgs)
        {
            switch (State)
            {
                case CloudState.FindingAllFiles:
                    _FindingAllFilesCompleted(aEventArgs);
                    break;

                case CloudState.PushingFile:
                    _PushingFileCompleted(aEventArgs);
                    break;

                case CloudState.PullingFile:
                    _PullingFileCompleted(aEventArgs);
                    break;

                case CloudState.DeletingFile:
                    _DeletingFileCompleted(aEventArgs);
                    break;
            }
        }
        
        /// <summary>
        /// Processes the results from the FindingAllFiles request.
        /// </summary>
        /// <param name="e">data received asynchronously from the HTTP client</param>
        void _FindingAllFilesCompleted(HttpSendRequestCompletedEventArgs e)
        {
            // This is the list created in OnFindAllFiles, passed along from page to page.
            List<CloudFile> aFiles = (List<CloudFile>)e.UserState;
            AsyncCompletedEventArgs aEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            
            // _SetErrorText also treats an error object in the JSON body as a failure, even when
            // the HTTP call itself succeeded.
            bool bError = _SetErrorText(aEventArgs, e);
            if (!e.Cancelled && !bError)
            {
                try
                {
                    // Gather all files
                    JsonObject aJson = _GetJsonResponse(e);
                    if (aJson[ "value" ] is JsonArray aFileList)
                    {
                        foreach (JsonObject aFileObject in aFileList)
                        {
                            // Only entries with a "file" property are collected, so items without
                            // it are skipped.
                            if (aFileObject.HasOwnProperty("file"))
                            {
                                CloudFile aFile = _GetFileInfo(aFileObject);
                                aFiles.Add(aFile);
                            }
                        }
                    }
                    // When a next-page link is present, the same list is sent on and this method
                    // runs again; only the last page raises the completed event. For example,
                    // three pages give two follow-up requests and one event.
                    string sNext = aJson.GetIfNotEmpty("@odata.nextLink");
                    if (!string.IsNullOrEmpty(sNext))
                    {
                        // Get more files
                        HttpRequest aRequest = new HttpRequest(sNext, "GET", null);
                        SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, aFiles);
                        return;
                    }
                }
                catch (Exception eError)
                {
                    // A parse failure is reported through the event args, but it does not change
                    // bError.
                    aEventArgs = new AsyncCompletedEventArgs(eError, false, null);
                }
            }

            if (bError)
            {
                this.State = CloudState.FindAllFilesFailed;
            }
            else
            {
                this.State = CloudState.Authorized;
            }
            // Hands over every file collected across all pages read.
            OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(aFiles.ToArray(), aEventArgs));
        }

        /// <summary>
        /// Handles the createUploadSession reply. A 200 with uploadUrl starts the block upload and
        /// leaves completion to SpecialSendHttpClient_RequestCompleted. A 200 carrying an id counts
        /// as a finished push.
        /// </summary>
        void _PushingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            AsyncCompletedEventArgs aEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);

            CloudFile aCloudFile = null;
            bool bError = _SetErrorText(aEventArgs, e);
            bool bComplete = false;
            if (!e.Cancelled && !bError)
            {
                string m_sUploadFilePath = (string)e.UserState;
                try
                {
                    JsonObject aJson = _GetJsonResponse(e);

                    if (e.Request.HttpStatus == 200)
                    {
                        // Create Upload Session
                        string sUploadDestination = (string)aJson[ "uploadUrl" ];
                        if (sUploadDestination != null)
                        {
                            m_sUploadDestination = sUploadDestination;
                            // Extract the tempauth parameter from the upload destination URL
                            string sTempAuth = _RetrieveTempAuth(m_sUploadDestination);
                            // Falls back to the account's bearer token when the URL has no
                            // tempauth parameter.
                            m_aSpecialSendHttpClient.SetBearerAuthentication(sTempAuth ?? this.BearerToken);
                            // The first block always starts at byte 0.
                            _UploadData(0, m_sUploadFilePath, m_sUploadDestination);
                            // Returns without raising an event; the push stays in progress until
                            // the block replies finish it.
                            return;
                        }
                        else if((string)aJson[ "id" ] != null)
                        {
                            bComplete = true;
                        }
                        aCloudFile = _GetFileInfo(aJson);
                    }
                }
                catch (Exception eError)
                {
                    // Any exception ends the push and is reported as its error.
                    bComplete = true;
                    aEventArgs = new AsyncCompletedEventArgs(eError, false, null);
                    bError = _SetErrorText(aEventArgs, null);
                }
            }

            if (bError)
            {
                bComplete = true;
            }
            // The completed event is raised only once the push has finished or failed.
            if (bComplete)
            {
                m_sUploadDestination = null;
                this.State = CloudState.Authorized;
                OnPushFileCompleted(new CloudPushFileAsyncCompletedEventArgs(aCloudFile, aEventArgs));
            }
        }

        /// <summary>
        /// Event handler that receives completed events from the second HTTP SEND.
        /// </summary>
        /// <param name="aSender">object that raised this event</param>
        /// <param name="e">data received asynchronously from the second HTTP SEND</param>
        void SpecialPullHttpClient_RequestCompleted(object aSender, HttpSendRequestCompletedEventArgs e)
        {
            AsyncCompletedEventArgs aEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);

            // Check for generic connection errors first.
            bool bError = _SetErrorText(aEventArgs, e);
            if (!e.Cancelled && !bError)
            {
                try
                {
                    string sLocalFilePath = (string)e.UserState;

                    byte[] aResponseData;
                    if (e.Request.HttpStatus == 302) // Found (Redirect)
                    {
                        string sLocation = e.Request.GetResponseHeaderValue("location");
                        _DownloadData(sLocation, sLocalFilePath);
                        return;
                    }
                    else
                    {
                        aResponseData = e.Request.ResponseData;
                        // File.Create truncates an existing file, so the body replaces any earlier
                        // local copy.
                        using (Stream aOutputStream = File.Create(sLocalFilePath))
                        {
                            aOutputStream.Write(aResponseData, 0, aResponseData.Length);
                        }
                    }
                }
                catch (Exception eError)
                {
                    aEventArgs = new AsyncCompletedEventArgs(eError, false, null);
                    bError = _SetErrorText(aEventArgs, null);
                }
            }

            // State goes back to Authorized even when the download failed.
            this.State = CloudState.Authorized;
            OnPullFileCompleted(aEventArgs);
        }

        /// <summary>
        /// Returns the value of the last "tempauth" query parameter, matched case-insensitively, or
        /// null when the URL has no query or no such parameter. For example,
        /// "?a=1&amp;tempauth=xyz" gives "xyz". A malformed URL makes the Uri constructor throw;
        /// every caller invokes this inside a try block.
        /// </summary>
        private static string _RetrieveTempAuth(string sLocation)
        {
            Uri eUri = new Uri(sLocation);
            string sTempAuth = null;
            if (!string.IsNullOrEmpty(eUri.Query))
            {
                UrlQueryParams aParsedParams = new UrlQueryParams(eUri.Query);
                foreach (UrlQueryParam aParam in aParsedParams)
                {
                    if (string.Equals(aParam.Name, "tempauth", StringComparison.CurrentCultureIgnoreCase))
                    {
                        sTempAuth = aParam.Value;
                    }
                }
            }
            return sTempAuth;
        }

        /// <summary>
        /// Event handler that receives completed events from the second HTTP SEND.
        /// </summary>
        /// <param name="aSender">object that raised this event</param>
        /// <param name="e">data received asynchronously from the second HTTP SEND</param>
        void SpecialSendHttpClient_RequestCompleted(object aSender, HttpSendRequestCompletedEventArgs e)
        {
            AsyncCompletedEventArgs aEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);

            CloudFile aCloudFile = null;
            // Check for generic connection errors first.
            bool bError = _SetErrorText(aEventArgs, e);
            bool bComplete = false;
            if (!e.Cancelled && !bError)
            {
                string m_sUploadFilePath = (string)e.UserState;
                try
                {
                    JsonObject aJson = _GetJsonResponse(e);

                    // A 200 without an id sets no completion, so no event is raised for that
                    // reply.
                    if (e.Request.HttpStatus == 200)
                    {
                        if ((string)aJson[ "id" ] != null)
                        {
                            bComplete = true;
                        }
                        aCloudFile = _GetFileInfo(aJson);
                    }
                    else if (e.Request.HttpStatus == 201)
                    {
                        // Created
                        aCloudFile = _GetFileInfo(aJson);
                        bComplete = true;
                    }
                    else if (e.Request.HttpStatus == 202)
                    {
                        // Partial upload
                        if (aJson[ "nextExpectedRanges" ] is JsonArray aRanges)
                        {
                            // Only the start of the first expected range is used. For example,
                            // ["327680-"] or ["327680-655359"] both give 327680.
                            string sStartRange = aRanges.ToStringArray()[ 0 ].Split('-')[ 0 ];
                            long nStart = -1;
                            long.TryParse(sStartRange, out nStart);
                            if (nStart < 0)
                            {
                                throw new Exception("Invalid start range");
                            }
                            // Reuses the session URL stored when the session was created.
                            _UploadData(nStart, m_sUploadFilePath, m_sUploadDestination);
                            return;
                        }
                        else
                        {
                            throw new Exception("nextExpectedRanges not found");
                        }
                    }
                }
                catch (Exception eError)
                {
                    // A missing range list or a bad start value throws, which ends the push with
                    // that error.
                    bComplete = true;
                    aEventArgs = new AsyncCompletedEventArgs(eError, false, null);
                    bError = _SetErrorText(aEventArgs, null);
                }
            }

            if (bError)
            {
                bComplete = true;
            }
            if (bComplete)
            {
                // Clearing the session URL here pairs with the reset in PushFile.
                m_sUploadDestination = null;
                this.State = CloudState.Authorized;
                OnPushFileCompleted(new CloudPushFileAsyncCompletedEventArgs(aCloudFile, aEventArgs));
            }
        }
        
        void SpecialHttpClient_TraceLineEvent(object aSender, HttpClientTraceEventArgs aEventArgs)
        {
            // Null event args or empty trace text are ignored; other lines go to CloudDiagnostics.
            string sTraceText = aEventArgs?.TraceText;
            if (!string.IsNullOrEmpty(sTraceText))
            {
                CloudDiagnostics.Message(sTraceText);
            }
        }
        
        /// <summary>
        /// Processes the results from the PullingFile request.
        /// </summary>
        /// <param name="e">data received asynchronously from the HTTP client</param>
        void _PullingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            AsyncCompletedEventArgs aEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            
            // Check for generic connection errors first.
            bool bError = _SetErrorText(aEventArgs, e);
            if (!e.Cancelled && !bError)
            {
                try
                {
                    string sLocalFilePath = (string)e.UserState;

                    byte[] aResponseData;
                    // A redirect is handed to the pull client; that client's handler finishes the
                    // operation, so this one returns without raising an event.
                    if (e.Request.HttpStatus == 302) // Found (Redirect)
                    {
                        string sLocation = e.Request.GetResponseHeaderValue("location");
                        _DownloadData(sLocation, sLocalFilePath);
                        return;
                    }
                    else
                    {
                        aResponseData = e.Request.ResponseData;
                        using (Stream aOutputStream = File.Create(sLocalFilePath))
                        {
                            aOutputStream.Write(aResponseData, 0, aResponseData.Length);
                        }
                    }
                }
                catch (Exception eError)
                {
                    aEventArgs = new AsyncCompletedEventArgs(eError, false, null);
                    bError = _SetErrorText(aEventArgs, null);
                }
            }

            this.State = CloudState.Authorized;
            OnPullFileCompleted(aEventArgs);
        }
        
        /// <summary>
        /// Reports only the transport error or cancellation; the reply body is not examined.
        /// </summary>
        void _DeletingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            this.State = CloudState.Authorized;
            OnDeleteFileCompleted(new AsyncCompletedEventArgs(e.Error, e.Cancelled, null));
        }

        /// <summary>
        /// Reads one block starting at nStartByte and PUTs it with a Content-Range header; the
        /// reply goes to SpecialSendHttpClient_RequestCompleted. Example with a 500000-byte file:
        /// start 0 sends bytes 0–327679 (327680 bytes), then start 327680 is clipped to end 499999
        /// and sends 172320 bytes.
        /// </summary>
        void _UploadData(long nStartByte, string sUploadFilePath, string sUploadDestination)
        {
            byte[] aArray;
            int nEndByte = 0;
            int nTotalCount = 0;

            // FileShare.ReadWrite allows the file to be read even while another handle has it open
            // for writing.
            using (FileStream aFileStream = new FileStream(sUploadFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                nEndByte = (int)nStartByte + BLOCKSIZE - 1;
                if (nEndByte >= aFileStream.Length)
                {
                    nEndByte = (int)aFileStream.Length - 1;
                }
                nTotalCount = (int)aFileStream.Length;
                aArray = new byte[ nEndByte + 1 - (int)nStartByte ];
                aFileStream.Seek(nStartByte, SeekOrigin.Begin);
                int nReadData = 0;
                // Read may return fewer bytes than requested, so the loop repeats until the block
                // is full or the stream ends.
                do
                {
                    int nRead = aFileStream.Read(aArray, nReadData, aArray.Length - nReadData);
                    if (nRead <= 0)
                    {
                        break;
                    }
                    nReadData += nRead;
                }
                while (nReadData != aArray.Length);
            }

            HttpRequest aRequest2 = new HttpRequest(sUploadDestination, "PUT", null);
            aRequest2.SetPostData(aArray, "application/octet-stream", null);
            // The end byte is inclusive, and the total is the full file length.
            aRequest2.SetContentRange(nStartByte, nEndByte, nTotalCount);

            // Timeout and trace settings are reapplied before each block.
            m_aSpecialSendHttpClient.Timeout = TIMEOUT_UPLOAD;
            m_aSpecialSendHttpClient.TraceOptions = HttpClientTraceOptions.Response | HttpClientTraceOptions.Request | HttpClientTraceOptions.Timestamp;
            m_aSpecialSendHttpClient.HttpSendRequestAsync(aRequest2, true, sUploadFilePath);
        }
        /// <summary>
        /// Authenticates with the URL's tempauth token if present, otherwise with the account
        /// token, then GETs the URL through the non-redirecting client.
        /// </summary>
        void _DownloadData(string sLocation, string sLocalFilePath)
        {
            string sTempAuth = _RetrieveTempAuth(sLocation);
            m_aSpecialPullHttpClient.SetBearerAuthentication(sTempAuth ?? BearerToken);

            HttpRequest aDownloadRequest = new HttpRequest(sLocation, "GET", null);

            m_aSpecialPullHttpClient.Timeout = TIMEOUT_DOWNLOAD;
            m_aSpecialPullHttpClient.TraceOptions = HttpClientTraceOptions.Response | HttpClientTraceOptions.Request | HttpClientTraceOptions.Identity;
            m_aSpecialPullHttpClient.HttpSendRequestAsync(aDownloadRequest, true, sLocalFilePath);
        }
        /// <summary>
        /// Builds a CloudFile from a Graph item, using its eTag as the revision ID. Missing fields
        /// leave the CloudFile defaults. An unparsable date makes XmlConvert throw a
        /// FormatException; all callers invoke this inside a try block.
        /// </summary>
        private static CloudFile _GetFileInfo(JsonObject jsFileObject)
        {
            CloudFile aCloudFile = new CloudFile();
            aCloudFile.FileName = jsFileObject.GetIfNotEmpty("name");
            aCloudFile.RevisionID = jsFileObject.GetIfNotEmpty("eTag");  // OneDrive ETag
            string sModified = jsFileObject.GetIfNotEmpty("fileSystemInfo.lastModifiedDateTime");
            if (!string.IsNullOrEmpty(sModified))
            {
                // Parsed as UTC, so the Modified value does not depend on the local time zone.
                aCloudFile.Modified = XmlConvert.ToDateTime(sModified, XmlDateTimeSerializationMode.Utc);
            }
            return aCloudFile;
        }

        static JsonObject _GetJsonResponse(HttpSendRequestCompletedEventArgs e)
        {
            return JsonObject.Parse(e?.Request?.ResponseData);
        }
        /// <summary>
        /// Returns the code and message of an "error" object, joined by CRLF, or null when there is
        /// no body, no error object, or parsing throws.
        /// </summary>
        static string _GetEmbeddedError(HttpSendRequestCompletedEventArgs e)
        {
            try
            {
                JsonObject aJson = _GetJsonResponse(e);
                if (aJson != null)
                {
                    if (aJson[ "error" ] is JsonObject aError)
                    {
                        return (string)aError[ "code" ] + "\r\n" + (string)aError[ "message" ];
                    }
                }
            }
            catch      { }
            return null;
        }

        /// <summary>
        /// Sets the public <see cref="CloudService.ErrorText"/> based on exceptions found in both arguments.
        /// </summary>
        /// <param name="aAsyncEventArgs">async completed event args</param>
        /// <param name="aSendRequestCompletedEventArgs">HTTP send request completed event args</param>
        /// <returns>false if there are no errors</returns>
        bool _SetErrorText(AsyncCompletedEventArgs aAsyncEventArgs, HttpSendRequestCompletedEventArgs aSendRequestCompletedEventArgs)
        {
            string sText = null;
            if (aAsyncEventArgs?.Error != null)
            {
                sText = Txt.GetExceptionText(aAsyncEventArgs.Error, null);
            }
            string sEmbeddedError = _GetEmbeddedError(aSendRequestCompletedEventArgs);
            if (!string.IsNullOrEmpty(sEmbeddedError))
            {
                if (!string.IsNullOrEmpty(sText))
                {
                    sText += Environment.NewLine;
                }
                sText += sEmbeddedError;
            }

            this.ErrorText = sText;
            return !string.IsNullOrEmpty(sText);
        }


    } // class CloudOneDrive
} // namespace Galvira.Cloud
