using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using Galvira.AppBase;
using Galvira.Interweb;
using Galvira.Json;


namespace Galvira.Cloud
{
	// ==================================================================================
	//	Interface
	// ==================================================================================
	public class CloudGoogleDrive : CloudOAuth
	{
		private const string OAUTH_NAME = "CloudGoogleDrive";

		private const string OAUTH_AUTHURL    = "https://accounts.google.com/o/oauth2/v2/auth";
		private const string OAUTH_TOKENURL   = "https://www.googleapis.com/oauth2/v4/token";
		private const string OAUTH_SCOPE      = "https://www.googleapis.com/auth/drive.file";
		private const string OAUTH_REDIRECTURI= "urn:ietf:wg:oauth:2.0:oob";

		private const string FINDALLFILES_FIELDS = "kind,nextPageToken,files(id,name,modifiedTime,kind)";
		private const string PUSHFILE_FIELDS     = "id,name,modifiedTime,kind";

		public	const string SERVICENAME   = "Google Drive";


		// --------------------------------------------------------------------------
		//	Constructor
		// --------------------------------------------------------------------------
		public CloudGoogleDrive(string sClientIdentifier, string sClientSecret, string sRedirectUrl) :
				base(SERVICENAME)
		{
			HttpOAuthProfile	 aProfile;
			CloudOAuthStorage	 aStorage;

			aProfile =
					new HttpOAuthProfile {
						ClientIdentifier      = sClientIdentifier,
						ClientSecret          = sClientSecret,
						AuthorizationEndpoint = OAUTH_AUTHURL,
						TokenEndpoint         = OAUTH_TOKENURL,
						Scope                 = OAUTH_SCOPE,
						RedirectUri           = sRedirectUrl ?? OAUTH_REDIRECTURI,
						PKCE                  = true
					};


			//	Google OAuth accepts the following parameters 
			//		(The names are case-sensitive)
			//
			//	access_type	recommended	Indicates whether your application can refresh access tokens when the user is not present at the browser.
			//								Legal values are online and offline.
			//								This value defaults to online.
			//
			//	include_granted_scopes		Enables applications to use incremental authorization to request access to additional scopes in context.
			//								If you set this parameter's value to true and the authorization request is granted, then the new access token
			//								will also cover any scopes to which the user previously granted the application access.
			//
			//								See the incremental authorization documentation for examples.
			//
			//	login_hint					If your application knows which user is trying to authenticate, it can use this parameter to provide.
			//								a hint to the Google Authentication Server.
			//
			//								The server uses the hint to simplify the login flow either by prefilling the email field in the sign-in form or 
			//								by selecting the appropriate multi-login session.
			//
			//								Set the parameter value to an email address or sub identifier, which is equivalent to the user's Google ID.
			//
			//	prompt						A space-delimited, case-sensitive list of prompts to present the user.
			//								If you don't specify this parameter, the user will be prompted only the first time your project requests access.
			//
			//								See Prompting re-consent for more information.
			//
			//								Possible values are:
			//
			//								none		Do not display any authentication or consent screens. Must not be specified with other values.
			//								consent		Prompt the user for consent.
			//								select_account	Prompt the user to select an account.
			UrlQueryParams aAuthorizationParams = new UrlQueryParams();
			// Offline access with forced consent asks Google to return a refresh token on every
			// authorization, not only the first time.
			aAuthorizationParams.Add("access_type", "offline");
			aAuthorizationParams.Add("prompt", "consent");
			aProfile.AuthorizationParams = aAuthorizationParams;

			// Tokens are stored under the client identifier and OAUTH_NAME.
			aStorage = new CloudOAuthStorage(sClientIdentifier, OAUTH_NAME, null);
			Init(aProfile, aStorage);
		}


		// --------------------------------------------------------------------------
		//	OnFindAllFiles
		//		example: /files?fields=kind,nextPageToken,files(id,name,modifiedTime,kind)
		// --------------------------------------------------------------------------
		protected override bool OnFindAllFiles()
		{
			State = CloudState.FindingAllFiles;
			HttpRequest aRequest = _CreateRequestFindAllFiles(null);

			List<CloudFile> aCloudFiles = new List<CloudFile>();
			// The list object travels as the user state, so every page request adds to the same
			// list until the last page.
			SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, aCloudFiles);
			return true;
		}

		// --------------------------------------------------------------------------
		//	PushFile
		//		POST https://www.googleapis.com/upload/drive/v3/files?uploadType=multipart
		//		PATCH https://www.googleapis.com/upload/drive/v3/files/fileId?uploadType=multipart
		// --------------------------------------------------------------------------
		public override void PushFile(CloudFile aCloudFile, string sLocalFilePath)
		{
			string sRevisionID = aCloudFile?.RevisionID;
			string sMethod = "POST";

			string sURL = @"https://www.googleapis.com/upload/drive/v3/files";
			// A known file ID switches the request from creating a new file (POST) to updating
			// that file (PATCH). A null CloudFile means create.
			if (!string.IsNullOrEmpty(sRevisionID))
			{
				sURL += "/" + sRevisionID;
				sMethod = "PATCH";
			}

			UriBuilder aUri = new UriBuilder(sURL);
			UrlQueryParams aParams = new UrlQueryParams();
 			aParams.Add(@"uploadType", "multipart");
			aParams.Add(@"fields",     PUSHFILE_FIELDS);
			aUri.Query = aParams.ToString();

			HttpRequest aRequest = new HttpRequest(aUri.ToString(), sMethod, null);

			// Create body data. See https://developers.google.com/drive/v3/web/manage-uploads#multipart
			byte[] handle;
			JsonObject js = new JsonObject();
			js["name"] =  System.IO.Path.GetFileName(sLocalFilePath);
			using (MemoryStream aStream = new MemoryStream())
			using (BinaryWriter aWriter = new BinaryWriter(aStream))
			{
											// the start boundary string
				aWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0\r\n"));
											// the JSON metadata for the file
				aWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/json\r\n\r\n"));
				aWriter.Write(js.ToByteArray());

											// our file data blob
				aWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0\r\n"));
				aWriter.Write(Encoding.UTF8.GetBytes("Content-Type: application/octet-stream\r\n\r\n"));
				// The whole file is read into memory and sent in one request body.
				aWriter.Write(System.IO.File.ReadAllBytes(sLocalFilePath));
											// end with a boundary string
				aWriter.Write(Encoding.UTF8.GetBytes("\r\n---------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0--"));

				handle = aStream.ToArray();
			}
			// The header boundary has two fewer leading dashes than the body lines, because the
			// multipart delimiter is "--" plus the boundary. Changing either string without the
			// other breaks the upload.
			aRequest.SetPostData(handle, "multipart/related; boundary=-------BOUNDARY877aafd7-5502-4bc4-9f16-237f7ebab9d0");


			State = CloudState.PushingFile;
			SendRequestAsync(aRequest, CloudOAuthRequestType.Upload, true, sLocalFilePath);
		}

		// --------------------------------------------------------------------------
		//	PullFile
		// --------------------------------------------------------------------------
		public override void PullFile(CloudFile aCloudFile, string sLocalFilePath)
		{
			string sRevisionID = aCloudFile.RevisionID;
			HttpRequest aRequest = new HttpRequest(@"https://www.googleapis.com/drive/v3/files/" + sRevisionID + "?alt=media", "GET", null);

			State = CloudState.PullingFile;
			SendRequestAsync(aRequest, CloudOAuthRequestType.Download, true, sLocalFilePath);
		}

		// --------------------------------------------------------------------------
		//	DeleteFile
		// --------------------------------------------------------------------------
		public override void DeleteFile(CloudFile aCloudFile, string sLocalFilePath)
		{
			string sRevisionID = aCloudFile.RevisionID;
			HttpRequest aRequest = new HttpRequest(@"https://www.googleapis.com/drive/v3/files/" + sRevisionID, "DELETE", null);

			State = CloudState.DeletingFile;
			SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, sLocalFilePath);
		}


		// ==================================================================================
		//	Implementation
		// ==================================================================================
		// --------------------------------------------------------------------------
		protected override void OnSendRequestCompleted(HttpSendRequestCompletedEventArgs aEventArgs)
		{
			// Completion is routed by the current State, so only one request may be outstanding at
			// a time. A State change mid-flight would send the response to the wrong handler.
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

		// --------------------------------------------------------------------------
		private HttpRequest _CreateRequestFindAllFiles(string sPageToken = null)
		{
			UriBuilder aUri = new UriBuilder(@"https://www.googleapis.com/drive/v3/files/");
			UrlQueryParams aParams = new UrlQueryParams();
			aParams.Add(@"fields", FINDALLFILES_FIELDS);
			if (!string.IsNullOrEmpty(sPageToken))
			{
				aParams.Add(@"pageToken", sPageToken);
			}
			aUri.Query = aParams.ToString();

			return new HttpRequest(aUri.ToString(), "GET", null);
		}
		// --------------------------------------------------------------------------
		private void _FindingAllFilesCompleted(HttpSendRequestCompletedEventArgs e)
		{
			List<CloudFile> aCloudFiles = e.UserState as List<CloudFile>;

			 // Hack because AsyncCompletedEventArgs does not allow UserState changes
			AsyncCompletedEventArgs	aCompletedArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);

			if (e.Error == null && !e.Cancelled)
			{
				try
				{
					JsonValue	js = _GetJsonResponse(e);

					// Iterate through the resulting array of files
					JsonArray	jsItemArray = js["files"] as JsonArray;
					if (jsItemArray != null)
					{
						//	{
						//		"files": [
						//		{
						//			"kind":         "drive#file",
						//			"id":           "1EHEL0ow2Hw-xSFiBS3ppQPhGNUgreHPJ",
						//			"name":         "Wallet_ABcdefgh1j.ewmj",
						//			"modifiedTime": "2018-01-12T15:37:22.551Z"
						//		}]}

						foreach (JsonValue jsItem in jsItemArray)
						{
							// Only entries whose kind is "drive#file" are collected. An entry
							// without "kind" would throw and fail the whole listing.
							if (jsItem["kind"].ValueAsString == "drive#file")
							{
								CloudFile aCloudFile = _GetFileInfo(jsItem);
								aCloudFiles.Add(aCloudFile);
							}
						}
					}

					JsonValue jsNextPageToken = js["nextPageToken"];
					// A next-page token means more results. The request is re-sent with the same
					// list and returns early, so completion is raised only once, after the last
					// page.
					if (jsNextPageToken != null)
					{
						string sPageToken = jsNextPageToken.ValueAsString;

						HttpRequest aRequest = _CreateRequestFindAllFiles(sPageToken);
						SendRequestAsync(aRequest, CloudOAuthRequestType.Admin, true, aCloudFiles);
						return;
					}
				}
				catch (Exception ex)
				{
					// Parse errors are reported as a failure that was not cancelled.
					aCompletedArgs = new AsyncCompletedEventArgs(ex, false, null);
				}
			}

			if (aCompletedArgs.Error != null)
			{
				ErrorText = aCompletedArgs.Error.Message;
				State = CloudState.FindAllFilesFailed;
			}
			else
			{
				State = CloudState.Authorized;
			}
			// Files gathered from earlier pages are still passed on when a later page fails.
			OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(aCloudFiles.ToArray(), aCompletedArgs));
		}

		// --------------------------------------------------------------------------
		private void _PushingFileCompleted(HttpSendRequestCompletedEventArgs e)
		{
			 // Hack because AsyncCompletedEventArgs does not allow UserState changes
			AsyncCompletedEventArgs	aCompletedArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);
            CloudFile aCloudFile = null;

			if (e.Error == null && !e.Cancelled)
			{
				try
				{
					JsonValue	js = _GetJsonResponse(e);
					aCloudFile = _GetFileInfo(js);
				}
				catch (Exception ex)
				{
					aCompletedArgs = new AsyncCompletedEventArgs(ex, false, null);
				}
			}

			if (aCompletedArgs.Error != null)
			{
				ErrorText = aCompletedArgs.Error.Message;
			}
            // Push, pull and delete always go back to Authorized, even on error. Only listing has
            // a distinct failed state.
            State = CloudState.Authorized;
			OnPushFileCompleted(new CloudPushFileAsyncCompletedEventArgs(aCloudFile, aCompletedArgs));
		}

		// --------------------------------------------------------------------------
		private void _PullingFileCompleted(HttpSendRequestCompletedEventArgs e)
		{
			 // Hack because AsyncCompletedEventArgs does not allow UserState changes
			AsyncCompletedEventArgs aCompletedArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, null);

			if (e.Error == null && !e.Cancelled)
			{
				try
				{
					byte[] data = e.Request.ResponseData;

					string sFilePath = e.UserState as string;
					// File.Create overwrites any existing local file with the downloaded bytes.
					using (Stream aStream = System.IO.File.Create(sFilePath))
					{
						aStream.Write(data, 0, data.Length);
					}
				}
				catch (Exception ex)
				{
					aCompletedArgs = new AsyncCompletedEventArgs(ex, false, null);
				}
			}

			if (aCompletedArgs.Error != null)
			{
				ErrorText = aCompletedArgs.Error.Message;
			}
            State = CloudState.Authorized;
			OnPullFileCompleted(aCompletedArgs);
		}

		// --------------------------------------------------------------------------
		private void _DeletingFileCompleted(HttpSendRequestCompletedEventArgs e)
		{
            State = CloudState.Authorized;
			OnDeleteFileCompleted(new AsyncCompletedEventArgs(e.Error, e.Cancelled, null));
		}

		// --------------------------------------------------------------------------
		//	_GetFileInfo
		// --------------------------------------------------------------------------
		/// <summary>
		///	Fill a CloudFile object from a Google File Object
		/// </summary>
		private static CloudFile _GetFileInfo(JsonValue jsFileObject)
		{
			CloudFile aCloudFile = new CloudFile();

			JsonValue	name = jsFileObject["name"];
			JsonValue	modifiedTime = jsFileObject["modifiedTime"];
			JsonValue	id = jsFileObject["id"];
			if (name != null)
			{
				aCloudFile.FileName = name.ValueAsString;
			}
			if (modifiedTime != null)
			{
				// modifiedTime is an RFC 3339 string parsed as UTC. For example,
				// "2018-01-12T15:37:22.551Z" keeps 15:37 UTC.
				aCloudFile.Modified = XmlConvert.ToDateTime(modifiedTime.ValueAsString, XmlDateTimeSerializationMode.Utc);
			}
			if (id != null)
			{
				aCloudFile.RevisionID = id.ValueAsString;
			}

			return aCloudFile;
		}

		// --------------------------------------------------------------------------
		private static JsonObject _GetJsonResponse(HttpSendRequestCompletedEventArgs e)
		{
			JsonObject aJsResponse = null;
			if (e != null && e.Request != null && e.Request.ResponseData != null)
			{
				// This returns null when there is no response data, and callers then fail on
				// indexing, which is caught as an error.
				aJsResponse = JsonObject.Parse(System.Text.Encoding.UTF8.GetString(e.Request.ResponseData));
			}
			return aJsResponse;
		}
	}
}
