/*
 * Drives Google Drive v3 through the CloudOAuth base with the same pattern as the Dropbox service.
 * Each operation sets State and sends an access-token request, and OnSendRequestCompleted routes
 * the reply by State to a handler that parses it, resets State and raises the completed event.
 * Files are identified by their Drive file id, kept in CloudFile.RevisionID, so pulling and
 * deleting need a CloudFile from an earlier listing or upload, and pushing updates in place when
 * one is given. Uploads go as a multipart body of JSON metadata and file bytes, and listing
 * follows nextPageToken into one shared list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

using Galvira.Interweb;
using Galvira.Json;
using System.Xml;
using System.IO;

namespace Galvira.Cloud
{
    public class CloudGoogleDrive : CloudOAuth
    {
        //===Constructors=======================================================
        public CloudGoogleDrive(string sClientIdentifier, string sClientSecret, string sRedirectUrl)
            : base(SERVICENAME)
        {
            var oProfile = new HttpOAuthProfile();
            oProfile.ClientIdentifier = sClientIdentifier;
            oProfile.ClientSecret = sClientSecret;
            oProfile.AuthorizationEndpoint = OAUTH_AUTHURL;
            oProfile.TokenEndpoint = OAUTH_TOKENURL;
            oProfile.Scope = OAUTH_SCOPE;
            // A null redirect URL falls back to the out-of-band URN, under which Google shows the
            // code for the user to paste instead of redirecting.
            oProfile.RedirectUri = sRedirectUrl ?? OAUTH_REDIRECTURI;
            oProfile.PKCE = true;
            var oAuthorizationParams = new UrlQueryParams();
            // access_type=offline asks Google for a refresh token, and prompt=consent forces the
            // consent screen so that token is issued again on re-authorization.
            oAuthorizationParams.Add("access_type", "offline");
            oAuthorizationParams.Add("prompt", "consent");
            oProfile.AuthorizationParams = oAuthorizationParams;

            var oStorage = new CloudOAuthStorage(sClientIdentifier, OAUTH_NAME, null);
            Init(oProfile, oStorage);
        }


        //===Instance methods===================================================
        protected override bool OnFindAllFiles()
        {
            State = CloudState.FindingAllFiles;
            var oRequest = _CreateRequestFindAllFiles();
            var vFiles = new List<CloudFile>();
            // The list travels as the user token through every page and comes back whole in the
            // completion event.
            SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: true, userToken: vFiles);
            return true;
        }

        public override void PushFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            // A null CloudFile or one without an id means a new file, sent as a POST to the upload
            // collection. With an id, say abc, the request becomes PATCH .../files/abc and
            // replaces that file's content and name.
            string sRevisionID = (aCloudFile != null) ? aCloudFile.RevisionID : null;
            string sHttpMethod = "POST";
            string sUrl = "https://www.googleapis.com/upload/drive/v3/files";
            if (!String.IsNullOrEmpty(sRevisionID))
            {
                sUrl += "/" + sRevisionID;
                sHttpMethod = "PATCH";
            }
            var oUrlBuilder = new UriBuilder(sUrl);
            var oQueryParameters = new UrlQueryParams();
            oQueryParameters.Add("uploadType", "multipart");
            // fields limits the reply to the properties _GetFileInfo reads.
            oQueryParameters.Add("fields", PUSHFILE_FIELDS);
            oUrlBuilder.Query = oQueryParameters.ToString();
            var oRequest = new HttpRequest(oUrlBuilder.ToString(), sHttpMethod);

            byte[] abPostData;
            var jsFileMetaData = new JsonObject();
            // The metadata sets only the name, taken from the file-name part of the local path.
            jsFileMetaData["name"] = (JsonValue)(Path.GetFileName(sLocalFilePath));
            using (var oStream = new MemoryStream())
            {
                using (var oBinaryWriter = new BinaryWriter(oStream))
                {
                    // The multipart/related body runs: a delimiter line, the JSON metadata part,
                    // another delimiter, the raw file part, and a closing delimiter ending in two
                    // hyphens.
                    oBinaryWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0\r\n"));
                    oBinaryWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/json\r\n\r\n"));
                    oBinaryWriter.Write(jsFileMetaData.ToByteArray());
                    oBinaryWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0\r\n"));
                    oBinaryWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/octet-stream\r\n\r\n"));
                    // The whole file is read into memory and then copied again by ToArray, so
                    // memory use is roughly twice the file size.
                    oBinaryWriter.Write(File.ReadAllBytes(sLocalFilePath));
                    oBinaryWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0--"));
                    abPostData = oStream.ToArray();
                    oBinaryWriter.Close();
                }
                oStream.Close();
            }
            // The boundary parameter has two fewer leading hyphens than the delimiter lines,
            // because a MIME delimiter is two hyphens followed by the boundary: the 7 hyphens here
            // plus 2 give the 9 written in the body.
            oRequest.SetPostData(abPostData, "multipart/related; boundary=-------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0");

            State = CloudState.PushingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Upload, useAccessToken: true, userToken: sLocalFilePath);
        }

        public override void PullFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            // aCloudFile must not be null here; its RevisionID holds the Drive file id, and
            // alt=media returns the file content instead of its metadata.
            string sFileID = aCloudFile.RevisionID;
            string sUrl = "https://www.googleapis.com/drive/v3/files/" + sFileID + "?alt=media";
            var oRequest = new HttpRequest(sUrl, "GET");
            State = CloudState.PullingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Download, useAccessToken: true, userToken: sLocalFilePath);
        }

        public override void DeleteFile(CloudFile aCloudFile, string sLocalFilePath)
        {
            string sFileID = aCloudFile.RevisionID;
            string sUrl = "https://www.googleapis.com/drive/v3/files/" + sFileID;
            // A DELETE on the file id removes the file permanently rather than moving it to the
            // trash.
            var oRequest = new HttpRequest(sUrl, "DELETE");
            State = CloudState.DeletingFile;
            SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: true, userToken: sLocalFilePath);
        }

        /// <summary>
        /// States other than the four busy ones are ignored and raise no event.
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
        // ----- helper methods for OAuth Google -----
        // https://developers.google.com/drive/v3/reference/files/list
        // https://developers.google.com/drive/v3/web/handle-errors

        private HttpRequest _CreateRequestFindAllFiles(string sPageToken = null)
        {
            var oUrlBuilder = new UriBuilder("https://www.googleapis.com/drive/v3/files/");
            var oQueryParameters = new UrlQueryParams();
            oQueryParameters.Add("fields", FINDALLFILES_FIELDS);
            // The first page is requested without a token; later pages pass the nextPageToken from
            // the previous reply.
            if (!String.IsNullOrEmpty(sPageToken))
                oQueryParameters.Add("pageToken", sPageToken);
            oUrlBuilder.Query = oQueryParameters.ToString();
            string s = oUrlBuilder.ToString();
            return new HttpRequest(s, "GET");
        }



        private void _FindingAllFilesCompleted(HttpSendRequestCompletedEventArgs e)
        {
            var vFiles = (List<CloudFile>)(e.UserState);
            var oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            if ((e.Error == null) && !e.Cancelled)
            {
                try
                {
                    // _GetJsonResponse yields null when there is no body; indexing it then throws,
                    // and the catch turns that into a listing failure.
                    var jsFilesResult = _GetJsonResponse(e);
                    var jaFiles = jsFilesResult["files"] as JsonArray;
                    if (jaFiles != null)
                    {
                        foreach (var jsFile in jaFiles)
                        {
                            // Only entries whose kind is drive#file are collected;
                            // FINDALLFILES_FIELDS requests kind so this check has something to
                            // read.
                            if (jsFile["kind"].ValueAsString == "drive#file")
                            {
                                var oCloudFile = _GetFileInfo(jsFile);
                                vFiles.Add(oCloudFile);
                            }
                        }
                    }
                    var jsNextPageToken = jsFilesResult["nextPageToken"];
                    // A present token means more pages. The next request reuses the same list and
                    // the method returns without raising the event, leaving State at
                    // FindingAllFiles so that reply comes back here. With no token the listing
                    // ends.
                    if (jsNextPageToken != null)
                    {
                        var sPageToken = jsNextPageToken.ValueAsString;
                        var oRequest = _CreateRequestFindAllFiles(sPageToken);
                        SendRequestAsync(oRequest, CloudOAuthRequestType.Admin, useAccessToken: true, userToken: vFiles);
                        return;
                    }
                }
                catch (Exception x)
                {
                    oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(x, false, null);
                }
            }
            if (oNewAsyncCompletedEventArgs.Error != null)
            {
                this.ErrorText = Txt.GetExceptionText(oNewAsyncCompletedEventArgs.Error);
                // Failure sets FindAllFilesFailed for CloudFactory's status line; files from
                // earlier pages still go out in the event.
                this.State = CloudState.FindAllFilesFailed;
            }
            else
                this.State = CloudState.Authorized;
            OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(vFiles.ToArray(), oNewAsyncCompletedEventArgs));
        }

        private void _PushingFileCompleted(HttpSendRequestCompletedEventArgs e)
        {
            var oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            CloudFile oFile = null;
            if ((e.Error == null) && !e.Cancelled)
            {
                try
                {
                    var jsFileObject = _GetJsonResponse(e);
                    // With PUSHFILE_FIELDS the upload reply holds id, name and modifiedTime, so
                    // the new or updated id reaches the caller for a later PATCH, pull or delete.
                    oFile = _GetFileInfo(jsFileObject);
                }
                catch (Exception x)
                {
                    oNewAsyncCompletedEventArgs = new AsyncCompletedEventArgs(x, false, null);
                }
            }
            if (oNewAsyncCompletedEventArgs.Error != null)
                this.ErrorText = Txt.GetExceptionText(oNewAsyncCompletedEventArgs.Error);
            // A failed upload still returns State to Authorized; the error reaches callers only
            // through ErrorText and the event.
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
                    // File.Create truncates an existing local file, so it ends up holding exactly
                    // the downloaded bytes.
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
            // Only the transport error or cancellation is reported; the reply is not parsed.
            this.State = CloudState.Authorized;
            OnDeleteFileCompleted(new AsyncCompletedEventArgs(e.Error, e.Cancelled, null));
        }


        // ----- static helper methods for OAuth Google -----
        static private CloudFile _GetFileInfo(JsonValue jsFileObject)
        {
            var oCloudFile = new CloudFile();
            var jsTitle = jsFileObject["name"];
            var jsModifiedDate = jsFileObject["modifiedTime"];
            // The Drive file id, not a revision, goes into RevisionID, and no size is read, so
            // FileSize keeps its default.
            var jsRevisionID = jsFileObject["id"];
            if (jsTitle != null)
                oCloudFile.FileName = jsTitle.ValueAsString;
            if (jsModifiedDate != null)
                oCloudFile.Modified = XmlConvert.ToDateTime(jsModifiedDate.ValueAsString, XmlDateTimeSerializationMode.Utc);
            if (jsRevisionID != null)
                oCloudFile.RevisionID = jsRevisionID.ValueAsString;
            return oCloudFile;
        }

        static private JsonObject _GetJsonResponse(HttpSendRequestCompletedEventArgs e)
        {
            JsonObject jsResult = null;
            // Returns null when the event, request or reply data is missing; otherwise the UTF-8
            // reply is parsed.
            if ((e != null) && (e.Request != null) && (e.Request.ResponseData) != null)
                jsResult = JsonObject.Parse(Encoding.UTF8.GetString(e.Request.ResponseData));
            return jsResult;
        }



        //===Class data=========================================================
        public const string SERVICENAME = "Google Drive";
        private const string OAUTH_NAME = "CloudGoogleDrive";
        private const string OAUTH_AUTHURL = "https://accounts.google.com/o/oauth2/v2/auth";
        private const string OAUTH_TOKENURL = "https://www.googleapis.com/oauth2/v4/token";
        /// <summary>
        /// The drive.file scope limits access to files this app created or opened, so a listing
        /// sees only those.
        /// </summary>
        private const string OAUTH_SCOPE = "https://www.googleapis.com/auth/drive.file";
        private const string OAUTH_REDIRECTURI = "urn:ietf:wg:oauth:2.0:oob";
        private const string FINDALLFILES_FIELDS = "kind,nextPageToken,files(id,name,modifiedTime,kind)";
        private const string PUSHFILE_FIELDS = "id,name,modifiedTime,kind";
    }
}
