/*
 * Talks to the Dropbox HTTP API through the CloudOAuth base: each public operation sets State,
 * builds a request for a Dropbox v2 endpoint and sends it asynchronously with a user token. When
 * the send finishes, OnSendRequestCompleted picks the completion handler from State, so State must
 * still hold the value set at send time. Each handler parses the reply, sets ErrorText and State,
 * and raises the matching completed event. Listing follows Dropbox's cursor paging and keeps
 * adding to one list carried as the user token. Remote files live in the root and are addressed as
 * "/" plus the local file name.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;

using Galvira.Json;
using Galvira.Interweb;
using System.Xml;
using System.IO;

namespace Galvira.Cloud
{
    public class CloudDropbox : CloudOAuth
    {
        //===Datatypes==========================================================
        // https://www.dropbox.com/developers/documentation/http/documentation
        // https://www.dropbox.com/developers/reference/dbx-security-guide




        //===Constructors=======================================================
        public CloudDropbox(string sClientIdentifier, string sClientSecret)
            : base(SERVICENAME)
        {
            // The profile requests PKCE and token_access_type=offline, which asks Dropbox for a
            // refresh token alongside the short-lived access token; scope and redirect URI stay
            // null.
            var oProfile = new HttpOAuthProfile();
            oProfile.ClientIdentifier = sClientIdentifier;
            oProfile.ClientSecret = sClientSecret;
            oProfile.AuthorizationEndpoint = OAUTH_AUTHURL;
            oProfile.TokenEndpoint = OAUTH_TOKENURL;
            oProfile.Scope = OAUTH_SCOPE;
            oProfile.RedirectUri = OAUTH_REDIRECTURI;
            oProfile.PKCE = true;
            var oAuthorizationParams = new UrlQueryParams();
            oAuthorizationParams.Add("token_access_type", "offline");
            oProfile.AuthorizationParams = oAuthorizationParams;

            var oStorage = new CloudOAuthStorage(sClientSecret, OAUTH_NAME, SETTINGNAME_ACCESSTOKEN);
            Init(oProfile, oStorage);
        }


        //===Instance methods===================================================
        protected override bool OnFindAllFiles()
        {
            State = CloudState.FindingAllFiles;

            string s = "https://api.dropboxapi.com/2/files/list_folder";
            var oRequest = new HttpRequest(s, "POST");
            var jsArgs = new JsonObject();
            // An empty path means the root folder in the Dropbox API.
            jsArgs["path"] = String.Empty;
            oRequest.SetPostData(Encoding.UTF8.GetBytes(jsArgs.ToString()), "application/json");
            var vFiles = new List<CloudFile>();
            // The list created here travels as the user token through every page of the listing
            // and is returned whole in the completion event.
            SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: false, userToken: vFiles);
            return true;
        }

        public override void PushFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string s = "https://content.dropboxapi.com/2/files/upload";
            var oRequest = new HttpRequest(s, "POST");
            var jsArgs = new JsonObject();
            // https://www.dropbox.com/developers/documentation/http/documentation#files-upload
            jsArgs["path"] = "/" + Path.GetFileName(sLocalFilePath);
            jsArgs["mode"] = "overwrite";
            // Content endpoints take their JSON arguments in this header because the request body
            // carries the raw file bytes.
            oRequest.AddRequestHeader("Dropbox-API-Arg", jsArgs.ToString());

            var oStream = File.OpenRead(sLocalFilePath);
            oRequest.SetPostDataStream(oStream, "application/octet-stream");

            // State is set just before sending so the completion dispatch routes the reply to
            // _PushingFileCompleted.
            State = CloudState.PushingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Upload, useAccessToken: false, userToken: sLocalFilePath);
        }

        public override void PullFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string s = "https://content.dropboxapi.com/2/files/download";
            var oRequest = new HttpRequest(s, "GET");
            var jsArgs = new JsonObject();
            jsArgs["path"] = "/" + Path.GetFileName(sLocalFilePath);
            // Download arguments also travel in the Dropbox-API-Arg header; the reply body is the
            // raw file content, which _PullingFileCompleted writes out.
            oRequest.AddRequestHeader("Dropbox-API-Arg", jsArgs.ToString());

            State = CloudState.PullingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Download, useAccessToken: false, userToken: sLocalFilePath);
        }

        public override void DeleteFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string s = "https://api.dropboxapi.com/2/files/delete";
            var oRequest = new HttpRequest(s, "POST");
            var jsArgs = new JsonObject();
            jsArgs["path"] = "/" + Path.GetFileName(sLocalFilePath);
            oRequest.SetPostData(Encoding.UTF8.GetBytes(jsArgs.ToString()), "application/json");

            State = CloudState.DeletingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: false, userToken: sLocalFilePath);
        }

        /// <summary>
        /// Any State other than the four busy states is ignored here, so no completed event is
        /// raised for it.
        /// </summary>
        protected override void OnSendRequestCompleted(HttpSendRequestCompletedEventArgs aEventArgs)
        {
            // finish parsing result from a previous send request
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




        //===Private instance methods===========================================
        // ----- helper methods for OAuth Dropbox -----
        // Dropbox Api Documentation
        /* Files And Folders API
         * https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder
         * https://www.dropbox.com/developers/documentation/http/documentation#files-list_folder-continue
         * https://www.dropbox.com/developers/documentation/http/documentation#files-upload
         * https://www.dropbox.com/developers/documentation/http/documentation#files-download
         * https://www.dropbox.com/developers/documentation/http/documentation#files-delete
         */

        private void _FindingAllFilesCompleted(HttpSendRequestCompletedEventArgs e)
        {
            // This is the same list object that OnFindAllFiles or the previous continue request
            // passed as the user token.
            var vFiles = (List<CloudFile>)(e.UserState);
            var oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            if ((e.Error == null) && (!e.Cancelled))
            {
                try
                {
                    // _GetJsonResponse returns null when there is no reply body; indexing null
                    // then throws, and the catch below turns that into a listing failure.
                    var jsEntries = _GetJsonResponse(e);
                    var jaFiles = jsEntries["entries"] as JsonArray;
                    if (jaFiles != null)
                    {
                        foreach (var jsFile in jaFiles)
                        {
                            // Only entries tagged file are kept, so folder and deleted entries are
                            // dropped.
                            if (jsFile[".tag"].ValueAsString == "file")
                            {
                                var oCloudFile = _GetFileInfo(jsFile);
                                vFiles.Add(oCloudFile);
                            }
                        }
                    }
                    var jsHasMore = jsEntries["has_more"];
                    // With more pages pending, a continue request carrying the cursor is sent and
                    // the method returns without raising the event. State stays FindingAllFiles,
                    // so the next reply comes back here. Three pages mean two continue requests
                    // and one event holding all entries.
                    if ((jsHasMore != null) && jsHasMore.ValueAsBoolean)
                    {
                        //keep going
                        var oRequest = new HttpRequest("https://api.dropboxapi.com/2/files/list_folder/continue", "POST");
                        var jsCursor = new JsonObject();
                        jsCursor["cursor"] = jsEntries["cursor"];
                        oRequest.SetPostData(Encoding.UTF8.GetBytes(jsCursor.ToString()), "application/json");
                        SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: false, userToken: vFiles);
                        return;
                    }
                }
                catch (Exception x)
                {
                    // Parse errors become the completion error, reported as not cancelled.
                    oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(x, false, null);
                }
            }
            // A failed listing leaves State at FindAllFilesFailed, which CloudFactory shows using
            // ErrorText; success returns to Authorized.
            if (oNewAsyncCompletedEventArgs.Error != null)
            {
                this.ErrorText = Txt.GetExceptionText(oNewAsyncCompletedEventArgs.Error);
                this.State = CloudState.FindAllFilesFailed;
            }
            else
                this.State = CloudState.Authorized;
            // Files gathered from earlier pages are still passed on when a later page fails.
            OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(vFiles.ToArray(), oNewAsyncCompletedEventArgs));
        }

        private void _PushingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            // Starts from the transport result; a reply that cannot be parsed replaces it with the
            // parse exception.
            var oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            CloudFile oFile = null;
            if ((e.Error == null) && !e.Cancelled)
            {
                try
                {
                    var jsFileObject = _GetJsonResponse(e);
                    // The upload reply is the stored file's metadata, so the returned CloudFile
                    // carries Dropbox's name, size, time and revision.
                    oFile = _GetFileInfo(jsFileObject);
                }
                catch (Exception x)
                {
                    oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(x, false, null);
                }
            }
            if (oNewAsyncCompletedEventArgs.Error != null)
                this.ErrorText = Txt.GetExceptionText(oNewAsyncCompletedEventArgs.Error);
            // Unlike listing, a failed upload does not enter a failed state; State returns to
            // Authorized and the error is carried only in ErrorText and the event.
            this.State = CloudState.Authorized;
            OnPushFileCompleted(new CloudPushFileAsyncCompletedEventArgs(oFile, oNewAsyncCompletedEventArgs));
        }

        private void _PullingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            var oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            if ((e.Error == null) && (!e.Cancelled))
            {
                try
                {
                    var sLocalFilePath = (string)(e.UserState);
                    var abResponse = e.Request.ResponseData;
                    // File.Create truncates any existing file at the path, so the local copy ends
                    // up holding exactly the downloaded bytes.
                    using (var aLocalFile = File.Create(sLocalFilePath))
                    {
                        aLocalFile.Write(abResponse, 0, abResponse.Length);
                    }
                }
                catch (Exception x)
                {
                    oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(x, false, null);
                }
            }
            if (oNewAsyncCompletedEventArgs.Error != null)
                this.ErrorText = Txt.GetExceptionText(oNewAsyncCompletedEventArgs.Error);
            this.State = CloudState.Authorized;
            OnPullFileCompleted(oNewAsyncCompletedEventArgs);
        }

        private void _DeletingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            // The delete reply body is not examined; only the transport error or cancellation
            // reaches the event.
            this.State = CloudState.Authorized;
            OnDeleteFileCompleted(new AsyncCompletedEventArgs(e.Error, e.Cancelled, null));
        }


        // ----- static helper methods for OAuth Dropbox -----
        static private CloudFile _GetFileInfo(JsonValue jsFileObject)
        {
            var oCloudFile = new CloudFile();
            var jsName = jsFileObject["name"];
            var jsFileSize = jsFileObject["size"];
            var jsServerModified = jsFileObject["server_modified"];
            var jsRevisionID = jsFileObject["rev"];
            // Each field is optional; a missing one leaves the CloudFile default.
            if (jsName != null)
                oCloudFile.FileName = jsName.ValueAsString;
            if (jsFileSize != null)
                oCloudFile.FileSize = (int)(jsFileSize.ValueAsNumber);
            if (jsServerModified != null)
                oCloudFile.Modified = XmlConvert.ToDateTime(jsServerModified.ValueAsString, XmlDateTimeSerializationMode.Utc);
            if (jsRevisionID != null)
                oCloudFile.RevisionID = jsRevisionID.ValueAsString;
            return oCloudFile;
        }

        static private JsonObject _GetJsonResponse(HttpSendRequestCompletedEventArgs e)
        {
            JsonObject jsResult = null;
            // Returns null when the event, request or reply data is absent; otherwise the bytes
            // are decoded as UTF-8 and parsed.
            if ((e != null) && (e.Request != null) && (e.Request.ResponseData) != null)
                jsResult = JsonObject.Parse(Encoding.UTF8.GetString(e.Request.ResponseData));
            return jsResult;
        }


        //===Class data=========================================================
        public const string SERVICENAME = "Dropbox";
        private const string OAUTH_NAME = "CloudDropbox";
        private const string OAUTH_AUTHURL = "https://www.dropbox.com/oauth2/authorize";
        private const string OAUTH_TOKENURL = "https://api.dropboxapi.com/oauth2/token";
        /// <summary>
        /// Dropbox needs no scope here, and without a redirect URI Dropbox shows the authorization
        /// code to the user. This matches the copy-paste panel that CloudDropboxFactory creates.
        /// </summary>
        private const string OAUTH_SCOPE = null;
        private const string OAUTH_REDIRECTURI = null;
        private const string SETTINGNAME_ACCESSTOKEN = "CloudDropbox2_Token";
    }

}
