/*
 * Implements the cloud-service interface over WebDAV. Each public operation (list, push, pull,
 * delete) sets a busy State, builds one HTTP request against the base URL and sends it
 * asynchronously through the single shared HttpClient. One completion handler then routes the
 * result by the current State to the matching private completion method. That method parses or
 * writes the response, moves State back to Authorized (or FindAllFilesFailed) and raises the
 * public completed event. Because routing depends on m_nState, only one request can be
 * meaningfully in flight, and State must stay unchanged between sending and completion. URL, user
 * name and password are kept in the app settings, encrypted through the CrySimpleCrypt instance
 * keyed by the constructor password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Galvira.Crypto;
using Galvira.Interweb;

namespace Galvira.Cloud
{

//---------------------------------------------------------------------------

public class CloudWebDAV : ICloudService, IDisposable
    {
    /// <summary>
    /// Timeouts assigned to HttpClient.Timeout before each send: the admin value covers the
    /// PROPFIND listing and DELETE, download covers GET and upload covers PUT.
    /// </summary>
    private const int TIMEOUT_ADMIN = 60000;
    private const int TIMEOUT_DOWNLOAD = 120000;
    private const int TIMEOUT_UPLOAD = 300000;

    /// <summary>
    /// Settings keys. The URL, user name and password values pass through _SetSettingsValue and are
    /// stored encrypted, while the SSL flag is stored as a plain boolean.
    /// </summary>
    private const string SETTINGNAME_URL = "CloudWebDAV_URL";
    private const string SETTINGNAME_USERNAME = "CloudWebDAV_UserName";
    private const string SETTINGNAME_PASSWORD = "CloudWebDAV_Password";
    private const string SETTINGNAME_IGNORESSL = "CloudWebDAV_IgnoreSsl";


    /// <summary>
    /// Raised from the State setter, only when the value actually changes.
    /// </summary>
    public event EventHandler StateChanged;

    public event EventHandler<CloudFindAllFilesAsyncCompletedEventArgs> FindAllFilesCompleted;

    public event System.ComponentModel.AsyncCompletedEventHandler PullFileCompleted;

    public event EventHandler<CloudPushFileAsyncCompletedEventArgs> PushFileCompleted;

    public event System.ComponentModel.AsyncCompletedEventHandler DeleteFileCompleted;

    public event EventHandler<CloudFilesChangedEventArgs> CloudFilesChanged;


    /// <summary>
    /// Current operation, and also the key HttpClient_HttpSendRequestCompleted uses to route a
    /// completion. Only the constructor writes it directly; everything else goes through State.
    /// </summary>
    private CloudState m_nState;

    /// <summary>
    /// Overwritten on every request completion from e.Error, and again when parsing or writing the
    /// local file throws.
    /// </summary>
    private string m_sErrorText;

    private HttpClient m_aHttpClient;

    private Uri m_aBaseUrl;

    private CrySimpleCrypt m_aCrypt;

    private AppBase.AppSettings m_aSettings;


    /// <summary>
    /// Loads the stored, decrypted URL and credentials and wires up the HttpClient. State starts as
    /// Authorized when a URL is stored and Disposed otherwise; it is assigned to the field, so no
    /// StateChanged fires during construction.
    /// </summary>
    public CloudWebDAV(string sSettingsPassword)
    {
        // Crypt and settings must be in place before the _GetSettingsValue calls below, which use
        // both.
        m_aCrypt = new CrySimpleCrypt();
        m_aCrypt.SetPassword(sSettingsPassword);
        m_aSettings = AppBase.App.Singleton.Settings;

        m_aBaseUrl = _MakeWebDAVUrl(_GetSettingsValue(SETTINGNAME_URL));

        string sUserName = _GetSettingsValue(SETTINGNAME_USERNAME);
        string sPassword = _GetSettingsValue(SETTINGNAME_PASSWORD);

        m_aHttpClient = new HttpClient(false);
        m_aHttpClient.SetCredentials(sUserName, sPassword);
        m_aHttpClient.IgnoreSSL = m_aSettings.GetBoolValue(SETTINGNAME_IGNORESSL, false);
        // Every request this instance sends completes through this one handler.
        m_aHttpClient.HttpSendRequestCompleted += HttpClient_HttpSendRequestCompleted;
        m_aHttpClient.TraceLineEvent += HttpClient_TraceLineEvent;

        m_nState = (m_aBaseUrl != null ? CloudState.Authorized : CloudState.Disposed);
    }

    /// <summary>
    /// Skipped when State is already Disposed, which includes an instance created without a stored
    /// URL. Handlers are detached before the client is disposed, and Disposed is set through the
    /// property so StateChanged fires.
    /// </summary>
    public void Dispose()
    {
        if (m_nState != CloudState.Disposed)
            {
            m_aBaseUrl = null;

            m_aHttpClient.HttpSendRequestCompleted -= HttpClient_HttpSendRequestCompleted;
            m_aHttpClient.TraceLineEvent -= HttpClient_TraceLineEvent;
            m_aHttpClient.Dispose();
            m_aHttpClient = null;

            m_aCrypt = null;
            m_aSettings = null;
            State = CloudState.Disposed;
            }
    }

    /// <summary>
    /// Applies new connection data to the live client and persists it. A null or empty URL stores
    /// null and moves State to Disposed; the panel's delete action uses this to clear the setup.
    /// The stored URL is the normalized one, trailing slash included.
    /// </summary>
    public void StoreCredentials(string sURL, string sUserName, string sPassword, bool fIgnoreSsl)
    {
        m_aBaseUrl = _MakeWebDAVUrl(sURL);

        m_aHttpClient.SetCredentials(sUserName, sPassword);
        m_aHttpClient.IgnoreSSL = fIgnoreSsl;

        _SetSettingsValue(SETTINGNAME_URL, m_aBaseUrl != null ? m_aBaseUrl.AbsoluteUri : null);
        _SetSettingsValue(SETTINGNAME_USERNAME, sUserName);
        _SetSettingsValue(SETTINGNAME_PASSWORD, sPassword);
        m_aSettings.SetBoolValue(SETTINGNAME_IGNORESSL, fIgnoreSsl);

        State = (m_aBaseUrl != null ? CloudState.Authorized : CloudState.Disposed);
    }

    public string URL { get { return (m_aBaseUrl != null ? m_aBaseUrl.AbsoluteUri : null); } }

    /// <summary>
    /// UserName and Password are read back from the settings each time, so they reflect the last
    /// stored values rather than the client's.
    /// </summary>
    public string UserName { get { return _GetSettingsValue(SETTINGNAME_USERNAME); } }

    public string Password { get { return _GetSettingsValue(SETTINGNAME_PASSWORD); } }

    public bool IgnoreSsl { get { return m_aSettings.GetBoolValue(SETTINGNAME_IGNORESSL, false); } }

    public string Name { get { return SERVICENAME; } }

    public const string SERVICENAME = "WebDAV";


    /// <summary>
    /// Setting the same value twice raises StateChanged only once.
    /// </summary>
    public CloudState State
        {
        get
            {
            return m_nState;
            }

        private set
            {
            if (value != m_nState)
                {
                m_nState = value;
                OnStateChanged(EventArgs.Empty);
                }
            }
        }

    public string ErrorText
        {
        get
            {
            return m_sErrorText;
            }
        }


    public bool SupportsDeleteFile
        {
        get
            {
            return true;
            }
        }


    /// <summary>
    /// PROPFIND with Depth 1 asks for the collection itself plus its direct members only, and
    /// results arrive through FindAllFilesCompleted. The true return only means the request was
    /// started, and a base URL is required because m_aBaseUrl is dereferenced directly.
    /// </summary>
    public bool FindAllFiles()
    {
        State = CloudState.FindingAllFiles;

        HttpRequest aRequest = new HttpRequest(m_aBaseUrl.AbsoluteUri, "PROPFIND");
        aRequest.AddRequestHeader("Depth", "1");

        m_aHttpClient.Timeout = TIMEOUT_ADMIN;

        m_aHttpClient.HttpSendRequestAsync(aRequest, true);

        return true;
    }

    /// <summary>
    /// Acts only while a listing is pending, and raises FindAllFilesCompleted itself with Cancelled
    /// set and no files. State is then FindAllFilesFailed, so a later completion of the cancelled
    /// request matches no case in the routing switch and is dropped.
    /// </summary>
    public void FindAllFilesCancel()
    {
        if (m_nState == CloudState.FindingAllFiles)
            {
            m_aHttpClient.CancelAsync();

            State = CloudState.FindAllFilesFailed;

            OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(null, new System.ComponentModel.AsyncCompletedEventArgs(null, true, null)));
            }
    }

    /// <summary>
    /// Parses the body only when the request succeeded and was not cancelled. A parse exception
    /// becomes the event's Error and the state FindAllFilesFailed. A cancelled result without an
    /// error returns to Authorized with null files.
    /// </summary>
    private void _FindingAllFilesCompleted(HttpRequest aRequest, System.ComponentModel.AsyncCompletedEventArgs aAsyncEventArgs)
    {
        CloudFile[] aFiles = null;

        if (aAsyncEventArgs.Error == null && !aAsyncEventArgs.Cancelled)
            {
            try
                {
                aFiles = _ParsePropFindResponse(aRequest.ResponseData);
                }
            catch (Exception aException)
                {
                aAsyncEventArgs = new System.ComponentModel.AsyncCompletedEventArgs(aException, false, null);
                m_sErrorText = Txt.GetExceptionText(aException);
                }
            }

        if (aAsyncEventArgs.Error != null)
            {
            State = CloudState.FindAllFilesFailed;
            }
        else
            {
            State = CloudState.Authorized;
            }

        OnFindAllFilesCompleted(new CloudFindAllFilesAsyncCompletedEventArgs(aFiles, aAsyncEventArgs));
    }

    /// <summary>
    /// Uploads with PUT to the base URL plus only the local file name, so folder parts of the local
    /// path are dropped; aCloudFile is not used. The file is opened before State changes, so an
    /// open failure throws to the caller with State untouched.
    /// </summary>
    public void PushFile(CloudFile aCloudFile, string sLocalFilePath)
    {
        Uri aFileUrl = _MakeFileUrl(sLocalFilePath);

        HttpRequest aRequest = new HttpRequest(aFileUrl.AbsoluteUri, "PUT");

        FileStream aDataStream = File.OpenRead(sLocalFilePath);
        aRequest.SetPostDataStream(aDataStream, "application/octet-stream");

        State = CloudState.PushingFile;

        // These trace options hold only for this request; the completion handler resets them
        // afterwards.
        m_aHttpClient.TraceOptions = HttpClientTraceOptions.Errors | HttpClientTraceOptions.Responses;
        m_aHttpClient.Timeout = TIMEOUT_UPLOAD;

        // The local path travels as user state so the completion can name the resulting CloudFile.
        m_aHttpClient.HttpSendRequestAsync(aRequest, true, sLocalFilePath);
    }

    /// <summary>
    /// Builds the CloudFile for the uploaded copy from response headers: ETag becomes the revision
    /// and the server Date the modified time. State returns to Authorized whether or not the upload
    /// worked.
    /// </summary>
    private void _PushingFileCompleted(HttpRequest aRequest, System.ComponentModel.AsyncCompletedEventArgs aAsyncEventArgs)
    {
        CloudFile aCloudFile = null;

        if (aAsyncEventArgs.Error == null && !aAsyncEventArgs.Cancelled)
            {
            try
                {
                string sLocalFilePath = (string)aAsyncEventArgs.UserState;

                string sDate = aRequest.GetResponseHeaderValue("Date");
                // Local clock is the fallback when no Date header came back. A header that fails
                // TryParse leaves DateTime.MinValue, because the out parameter is overwritten.
                DateTime aDate = DateTime.Now;
                if (sDate != null)
                    {
                    DateTime.TryParse(sDate, out aDate);
                    }

                aCloudFile = new CloudFile();
                aCloudFile.FileName = Path.GetFileName(sLocalFilePath);
                aCloudFile.RevisionID = aRequest.GetResponseHeaderValue("ETag");
                aCloudFile.Modified = aDate.ToUniversalTime();
                }
            catch (Exception aException)
                {
                aAsyncEventArgs = new System.ComponentModel.AsyncCompletedEventArgs(aException, false, null);
                m_sErrorText = Txt.GetExceptionText(aException);
                }
            }

        State = CloudState.Authorized;

        OnPushFileCompleted(new CloudPushFileAsyncCompletedEventArgs(aCloudFile, aAsyncEventArgs));
    }

    /// <summary>
    /// Downloads with GET from the base URL plus the local file name; aCloudFile is not used. The
    /// body is held in memory until the completion writes it.
    /// </summary>
    public void PullFile(CloudFile aCloudFile, string sLocalFilePath)
    {
        State = CloudState.PullingFile;

        Uri aFileUrl = _MakeFileUrl(sLocalFilePath);

        HttpRequest aRequest = new HttpRequest(aFileUrl.AbsoluteUri, "GET");

        m_aHttpClient.TraceOptions = HttpClientTraceOptions.Errors | HttpClientTraceOptions.Requests;
        m_aHttpClient.Timeout = TIMEOUT_DOWNLOAD;

        m_aHttpClient.HttpSendRequestAsync(aRequest, true, sLocalFilePath);
    }

    private void _PullingFileCompleted(HttpRequest aRequest, System.ComponentModel.AsyncCompletedEventArgs aAsyncEventArgs)
    {
        if (aAsyncEventArgs.Error == null && !aAsyncEventArgs.Cancelled)
            {
            try
                {
                // The destination folderor directory is supposed to be there already. I would not know which one to create.

                byte[] abFileBytes = aRequest.ResponseData;

                // File.Create creates or truncates the target, and an I/O failure becomes the
                // event's Error. State still returns to Authorized below.
                using (Stream aFileStream = File.Create((string)aAsyncEventArgs.UserState))
                    {
                    aFileStream.Write(abFileBytes, 0, abFileBytes.Length);
                    }
                }
            catch (Exception aException)
                {
                aAsyncEventArgs = new System.ComponentModel.AsyncCompletedEventArgs(aException, false, null);
                m_sErrorText = Txt.GetExceptionText(aException);
                }
            }

        State = CloudState.Authorized;

        OnPullFileCompleted(aAsyncEventArgs);
    }

    /// <summary>
    /// Deletes the remote file named after the local path's file name.
    /// </summary>
    public void DeleteFile(CloudFile aCloudFile, string sLocalFilePath)
    {
        State = CloudState.DeletingFile;

        Uri aFileUrl = _MakeFileUrl(sLocalFilePath);

        HttpRequest aRequest = new HttpRequest(aFileUrl.AbsoluteUri, "DELETE");

        m_aHttpClient.Timeout = TIMEOUT_ADMIN;

        m_aHttpClient.HttpSendRequestAsync(aRequest, true);
    }

    /// <summary>
    /// Passes the HTTP outcome on unchanged, with no inspection of the response.
    /// </summary>
    private void _DeletingFileCompleted(HttpRequest aRequest, System.ComponentModel.AsyncCompletedEventArgs aAsyncEventArgs)
    {
        State = CloudState.Authorized;

        OnDeleteFileCompleted(aAsyncEventArgs);
    }

    /// <summary>
    /// Leaves State as it is, so any completion the client still reports is routed by the current
    /// State.
    /// </summary>
    public void Cancel()
    {
        m_aHttpClient.CancelAsync();
    }

    /// <summary>
    /// Copies error, cancel flag and user state into a standard AsyncCompletedEventArgs, then
    /// routes by the State set when the request started. Any other State drops the result.
    /// Afterwards the trace options are reset to the default set.
    /// </summary>
    private void HttpClient_HttpSendRequestCompleted(object sender, HttpSendRequestCompletedEventArgs e)
    {
        System.ComponentModel.AsyncCompletedEventArgs aCompletedEvent = new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState);

        // Runs for every completion, successful ones included, so ErrorText follows the latest
        // request.
        m_sErrorText = Txt.GetExceptionText(e.Error);

        switch (m_nState)
            {
            case CloudState.FindingAllFiles:
                {
                _FindingAllFilesCompleted(e.Request, aCompletedEvent);
                break;
                }

            case CloudState.PushingFile:
                {
                _PushingFileCompleted(e.Request, aCompletedEvent);
                break;
                }

            case CloudState.PullingFile:
                {
                _PullingFileCompleted(e.Request, aCompletedEvent);
                break;
                }

            case CloudState.DeletingFile:
                {
                _DeletingFileCompleted(e.Request, aCompletedEvent);
                break;
                }
            }

        m_aHttpClient.TraceOptions = HttpClientTraceOptions.Headers | HttpClientTraceOptions.Errors | HttpClientTraceOptions.Responses;
    }

    private void HttpClient_TraceLineEvent(object aSender, HttpClientTraceEventArgs aEventArgs)
    {
        string sTraceText = aEventArgs?.TraceText;
        if (!string.IsNullOrEmpty(sTraceText))
            {
            CloudDiagnostics.Message(sTraceText);
            }
    }

    protected virtual void OnStateChanged(EventArgs e)
    {
        if (StateChanged != null)
            {
            StateChanged(this, e);
            }
    }

    protected virtual void OnFindAllFilesCompleted(CloudFindAllFilesAsyncCompletedEventArgs e)
    {
        if (FindAllFilesCompleted != null)
            {
            FindAllFilesCompleted(this, e);
            }
    }

    protected virtual void OnPullFileCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
    {
        if (PullFileCompleted != null)
            {
            PullFileCompleted(this, e);
            }
    }

    protected virtual void OnPushFileCompleted(CloudPushFileAsyncCompletedEventArgs e)
    {
        if (PushFileCompleted != null)
            {
            PushFileCompleted(this, e);
            }
    }

    protected virtual void OnDeleteFileCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
    {
        if (DeleteFileCompleted != null)
            {
            DeleteFileCompleted(this, e);
            }
    }

    protected virtual void OnCloudFilesChanged(CloudFilesChangedEventArgs e)
    {
        if (CloudFilesChanged != null)
            {
            CloudFilesChanged(this, e);
            }
    }

    /// <summary>
    /// A missing setting returns null without calling Decrypt.
    /// </summary>
    private string _GetSettingsValue(string sSettingsName)
    {
        string sValue = m_aSettings.GetValue(sSettingsName);
        if (sValue != null)
            {
            sValue = m_aCrypt.Decrypt(sValue);
            }

        return sValue;
    }

    /// <summary>
    /// null is stored as null, so clearing a setting encrypts nothing.
    /// </summary>
    private void _SetSettingsValue(string sSettingsName, string sValue)
    {
        if (sValue != null)
            {
            sValue = m_aCrypt.Encrypt(sValue); 
            }

        m_aSettings.SetValue(sSettingsName, sValue);
    }

    static private Uri _MakeWebDAVUrl(string sUrl)
    {
        if (string.IsNullOrEmpty(sUrl))
            {
            return null;
            }

        if (!sUrl.EndsWith("/"))
            {
            sUrl += "/";
            }

        return new Uri(sUrl);
    }

    private Uri _MakeFileUrl(string sLocalFilePath)
    {
        string sFileName = Path.GetFileName(sLocalFilePath);

        try
            {
            Uri aFileUrl = new Uri(m_aBaseUrl, sFileName);
            return aFileUrl;
            }
        catch
            {
            return null;
            }
    }

    /// <summary>
    /// Reads a WebDAV multistatus body and returns one CloudFile per member that is not a
    /// collection and reports getlastmodified. The listed folder itself is skipped because its href
    /// ends in '/' or its resourcetype holds collection.
    /// </summary>
    static private CloudFile[] _ParsePropFindResponse(byte[] vbResponse)
    {
        XmlDocument aResponse = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the server's XML are not
        // fetched.
        aResponse.XmlResolver = null;

        using (MemoryStream aStream = new MemoryStream(vbResponse))
            {
            aResponse.Load(aStream);               
            }

        // As a service to developers, you can bypass the “DAV:” string 
        // altogether if your XML elements have explict namespace prefixes
        // in scope. If there are no such prefixes in scope, you have to 
        // identify the XML element as “DAV:elementname”, orelse the XML
        // query layer parses it as an element in the default/null 
        // namespace, which mightjust well be “”.
        // https://docs.microsoft.com/en-us/previous-versions/ms800711(v=msdn.10)#which-technique-to-use-for-referring-to-dav-properties-one

        const string NS_DAV = "DAV:";

        List<CloudFile> aCloudFiles = new List<CloudFile>();

        // Finds only the first response child. The loop then walks on through _NextSibling, which
        // stops at the first element with a different local name.
        XmlElement aResponseElement = aResponse.DocumentElement["response", NS_DAV];

        while (aResponseElement != null)
            {
            XmlElement aHrefElement = aResponseElement["href", NS_DAV];
            if (aHrefElement != null)
                {
                // For example, '/dav/My%20File.db' unescapes to '/dav/My File.db' and is cut to
                // 'My File.db' below.
                string sHref = Uri.UnescapeDataString(aHrefElement.InnerText);

                if (sHref != null && sHref != "")
                    {
                    // Cut away everything up to and including the last slash,
                    // to leave only the filename (but exclude folders).

                    var iLastSlashIndex = sHref.LastIndexOf('/');
                    // For '/dav/' the last slash is at index 4, equal to length minus 1, so the
                    // folder is skipped. 'notes.db' has no slash (-1) and is kept whole.
                    if (iLastSlashIndex != (sHref.Length - 1)) // not a folder
                        {
                        if (iLastSlashIndex >= 0)
                            {
                            sHref = sHref.Substring(iLastSlashIndex + 1);
                            }

                        // Only the first propstat is read. A response without propstat throws
                        // here, which _FindingAllFilesCompleted reports as a failed listing.
                        XmlElement aPropElement = aResponseElement["propstat", NS_DAV]["prop", NS_DAV];
                        if (aPropElement != null)
                            {
                            XmlElement aResourceTypeElement = aPropElement["resourcetype", NS_DAV];
                            if (aResourceTypeElement == null || aResourceTypeElement["collection", NS_DAV] == null)
                                {
                                XmlElement aGetETagElement = aPropElement["getetag", NS_DAV];
                                XmlElement aGetLastModifiedElement = aPropElement["getlastmodified", NS_DAV];
                                XmlElement aGetContentLengthElement = aPropElement["getcontentlength", NS_DAV];

                                if (aGetLastModifiedElement != null)
                                    {
                                    // Example: "Tue, 09 Jan 2018 12:36:46 GMT"

                                    DateTime aReportedDate;
                                    // A GMT-suffixed value parses into local time, and
                                    // ToUniversalTime below returns it to the same UTC instant. An
                                    // unparseable value leaves DateTime.MinValue instead of
                                    // dropping the entry.
                                    DateTime.TryParse(aGetLastModifiedElement.InnerText, out aReportedDate);

                                    string sFileSize = (aGetContentLengthElement != null ? aGetContentLengthElement.InnerText : null);
                                    int nFileSize = 0;
                                    // A missing, non-numeric or larger-than-int.MaxValue size is
                                    // reported as 0.
                                    int.TryParse(sFileSize, out nFileSize);

                                    CloudFile aCloudFile = new CloudFile();
                                    aCloudFile.FileName = sHref;
                                    aCloudFile.RevisionID = aGetETagElement != null ? aGetETagElement.InnerText : null;
                                    aCloudFile.Modified = aReportedDate.ToUniversalTime();
                                    aCloudFile.FileSize = nFileSize;

                                    aCloudFiles.Add(aCloudFile);
                                    }
                                }
                            }
                        }
                    }
                }

            aResponseElement = _NextSibling(aResponseElement);
            }

        return aCloudFiles.ToArray();
    }

    /// <summary>
    /// Returns the next element sibling with the same local name (namespace not compared), skipping
    /// text, whitespace and comment nodes. Returns null as soon as an element with another name
    /// comes first or the siblings run out.
    /// </summary>
    static private XmlElement _NextSibling(XmlElement xmlElement)
    {
        if (xmlElement == null) throw new ArgumentNullException();
        XmlNode siblingNode = xmlElement.NextSibling;
        while (true)
            {
            if (siblingNode == null)
                {
                xmlElement = null;
                break;
                }

            if (siblingNode.NodeType == XmlNodeType.Element)
                {
                if (siblingNode.LocalName == xmlElement.LocalName)
                    {
                    xmlElement = (XmlElement)siblingNode;
                    break;
                    }
                else
                    {
                    xmlElement = null;
                    break;
                    }
                }
            siblingNode = siblingNode.NextSibling;
            }
        return xmlElement;
    }
}

//---------------------------------------------------------------------------

}
