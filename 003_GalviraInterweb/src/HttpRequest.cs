namespace Galvira.Interweb;

using Galvira.Json;

/// <summary>
///   An HTTP request to be sent with HttpClient.HttpSendRequest or HttpClient.HttpSendRequestAsync. 
///   The response is stored in addition to the request.
/// </summary>
public sealed class HttpRequest
{
  //
  // Read-write state
  //
  private bool m_fAborted;

  //
  // Readonly request state.
  //
  private string   m_sUrl;
  private string   m_sMethod;
  private string   m_sUserAgent;
  private byte[]   m_vbPostData;
  private NonDisposableStream m_aPostDataStream;
  private String   m_sPostContentMediaType;
  private String   m_sPostContentCharset;
  private ContentRangeHeaderValue m_aContentRange;

  //
  // Readonly response state.
  //
  private int              m_nHttpStatus;
  private string           m_sReasonPhrase;
  private string           m_sResponseUrl;
  private byte[]           m_vbResponseData;
  private string           m_sResponseContentType;

  /// <summary>
  ///   Constructs HTTP request for empty GET.
  /// </summary>
  public HttpRequest(string sUrl, string sMethod = "GET", string sUserAgent = null)
  {
    m_sUrl       = sUrl;
    m_sMethod    = sMethod;
    // A null user agent is replaced by a fixed default, so UserAgent is never null.
    m_sUserAgent = sUserAgent ?? "Mozilla/5.0 (Galvira.Interweb)";
  }

  /// <summary>
  ///  True if the request was cancelled.
  /// </summary>
  public bool Aborted => m_fAborted;

  /// <summary>
  ///   Sets the post data to be sent to the HTTP server.
  /// </summary>
  public void SetPostData(byte[] vbPostData, String sPostContentMediaType, String sPostContentCharset = null)
  {
    m_vbPostData             = vbPostData;
    m_sPostContentMediaType  = sPostContentMediaType;
    m_sPostContentCharset    = sPostContentCharset;
  }

  /// <summary>
  ///   Sets the post data to URL encoded form post data from a UrlQueryParams.
  /// </summary>
  public void SetPostData(UrlQueryParams aFormPostData)
  {
    // ToBytes and SetFormData produce the same UTF-8 form encoding. A null collection clears the
    // post data but still sets the form content type.
    byte[] vbData = aFormPostData?.ToBytes();
    SetPostData(vbData,"application/x-www-form-urlencoded","utf-8");
  }

  /// <summary>
  ///   Sets the post data with a data stream. Media type default is "application/octet-stream",
  ///   but can be any suitable media type.
  /// </summary>
  public void SetPostDataStream(Stream aPostStreamData, string sPostContentMediaType = "application/octet-stream")
  {
    // The wrapper stops the sending code from disposing the caller's stream; ReleasePostData
    // disposes the inner stream explicitly.
    m_aPostDataStream       = new NonDisposableStream(aPostStreamData);
    m_sPostContentMediaType = sPostContentMediaType;
    m_sPostContentCharset   = null;
  }

  /// <summary>
  ///   Sets the post data to URL encoded form post data from a UrlQueryParams.
  /// </summary>
  public void SetFormData(UrlQueryParams aFormData)
  {
    byte[] vbData = null;
    if (aFormData!=null)
    {
      vbData = Encoding.UTF8.GetBytes(aFormData.ToString());
    }
    SetPostData(vbData,"application/x-www-form-urlencoded","utf-8");
  }

  /// <summary>
  ///   Sets the post data to a UTF-8 encoded JSON string.
  /// </summary>
  public void SetJsonData(JsonObject jsJsonData, String sDataCharset = null)
  {
    byte[] vbData = null;
    if (jsJsonData!=null)
    {
      vbData = jsJsonData.ToByteArray();
    }
    SetPostData(vbData,"application/json",sDataCharset);
  }

  /// <summary>
  ///   Returns the content range, which may be specified with the SetContentRange method.
  /// </summary>
  public ContentRangeHeaderValue ContentRange => m_aContentRange;

  internal void SetAborted()
  {
    m_fAborted = true;
  }

  internal void SetHttpStatus(int nHttpStatus, string sReasonPhrase)
  {
    m_nHttpStatus   = nHttpStatus;
    m_sReasonPhrase = sReasonPhrase;
  }

  internal void SetResponseUrl(string sResponseUrl)
  {
    m_sResponseUrl = sResponseUrl;
  }

  internal void SetResponseData(byte[] vbResponseData, String sResponseContentType = null)
  {
    m_vbResponseData = vbResponseData;

    if (sResponseContentType==null)
    {
      // With no explicit type, the response's Content-Type header is used. Response headers must
      // therefore be added before this call.
      sResponseContentType = GetResponseHeaderValue("Content-Type");
    }

    m_sResponseContentType = sResponseContentType;
  }

  internal void SetResponseData(Stream aStream, int nTimeout, String sResponseContentType = null)
  {
    byte[] vbResponseData = null;

    // Read response stream into internal buffer.
    byte[] vbBuffer = new byte[HttpClient.CHUNKSIZE];
    int nCurrentPos = 0;
    while (true)
    {
      // Read response chunk.
      int nReadSize = vbBuffer.Length - nCurrentPos;
      IAsyncResult aReadResult = aStream.BeginRead(vbBuffer,nCurrentPos,nReadSize,null,null);
      // Each single read waits at most nTimeout milliseconds, so the overall download time is not
      // limited.
      if (!aReadResult.AsyncWaitHandle.WaitOne(nTimeout))
      {
        throw new Exception("Timeout");
      }
      int nBytesRead = aStream.EndRead(aReadResult);
      nCurrentPos += nBytesRead;

      // Response size complete:
      // Make response a byte array the exact length of response.data.
      if (nBytesRead==0)
      {
        vbResponseData = new byte[nCurrentPos];
        Buffer.BlockCopy(vbBuffer,0,vbResponseData,0,nCurrentPos);
        break;
      }

      // Buffer is full. Copy buffer to a bigger one and keep reading.
      else if (nCurrentPos==vbBuffer.Length)
      {
        byte[] vbNewBuffer = new byte[nCurrentPos+HttpClient.CHUNKSIZE];
        Buffer.BlockCopy(vbBuffer,0,vbNewBuffer,0,nCurrentPos);
        vbBuffer = vbNewBuffer;
      }
    }

    // The response stream is disposed only when reading succeeds; on timeout it is left open.
    aStream.Dispose();

    SetResponseData(vbResponseData,sResponseContentType);
  }

  /// <summary>
  ///   The URL of the request.
  /// </summary>
  public string Url => m_sUrl;

  /// <summary>
  ///   The request method: "GET", "PUT", "POST", etc.
  /// </summary>
  public string Method => m_sMethod;

  /// <summary>
  ///   The User-Agent of the request.
  /// </summary>
  public string UserAgent => m_sUserAgent;

  /// <summary>
  ///   The POST data, or null if no POST data was set.
  /// </summary>
  public byte[] PostData => m_vbPostData;

  /// <summary>
  ///   Stream of post data, or null if no stream data set.
  /// </summary>
  public Stream PostDataStream => m_aPostDataStream;

  /// <summary>
  ///   The POST data context type, or null if not specified.
  /// </summary>
  public string PostContentType
  {
    get
    {
      if (m_sPostContentMediaType==null)
      {
        return null;
      }
      if (m_sPostContentCharset!=null)
      {
        // For example, "application/json" with charset "utf-8" becomes "application/json;
        // charset=utf-8".
        return m_sPostContentMediaType + "; charset=" + m_sPostContentCharset;
      }
      return m_sPostContentMediaType;
    }
  }

  /// <summary>
  ///   The POST data media type, e.g. application/xml, as defined in RFC2046, Section 2.
  /// </summary>
  public string PostContentMediaType => m_sPostContentMediaType;

  /// <summary>
  ///   The POST data charset, e.g. utf-8, or null if not specified.
  /// </summary>
  public string PostContentCharset => m_sPostContentCharset;

  /// <summary>
  /// POST data will not be referenced after this point; release to reclaim memory.
  /// </summary>
  public void ReleasePostData()
  {
    m_vbPostData = null;

    if (m_aPostDataStream!=null)
    {
      // The inner stream is disposed here, because the wrapper's own Dispose does nothing.
      m_aPostDataStream.DelegatedStream.Dispose();
      m_aPostDataStream = null;
    }
  }

  /// <summary>
  ///   The numeric HTTP status value.
  /// </summary>
  public int HttpStatus => m_nHttpStatus;

  /// <summary>
  ///   The text HTTP status value.
  /// </summary>
  public string ReasonPhrase => m_sReasonPhrase;

  /// <summary>
  ///   The URL of the response, or null if same as the request.
  /// </summary>
  public string ResponseUrl => m_sResponseUrl;

  /// <summary>
  ///   The data of the HTTP response.
  /// </summary>
  public byte[] ResponseData => m_vbResponseData;

  /// <summary>
  ///   The Content_Type of the response.
  /// </summary>
  public string ResponseContentType => m_sResponseContentType;

  // All HTTP header name/value pairs in the request.
  private List<HttpHeader> m_vRequestHeaders = [];

  // All HTTP header name/value pairs in the request that are added without validation.
  private List<HttpHeader> m_vRequestHeadersWithoutValidation = [];
  
  /// <summary>
  ///   The name and value of each header in the request.
  /// </summary>
  public HttpHeader[] RequestHeaders => m_vRequestHeaders.ToArray();

  /// <summary>
  ///   The name and value of each header in the request that is added without validation.
  /// </summary>
  public HttpHeader[] RequestHeadersWithoutValidation => m_vRequestHeadersWithoutValidation.ToArray();

  /// <summary>
  ///   Normalizes the names of all request headers in the request.
  /// </summary>
  public void NormalizeRequestHeaders()
  {
    // Lowercasing the names before sorting makes the order independent of how callers cased each
    // header. Only validated headers are affected.
    foreach (HttpHeader aHeader in m_vRequestHeaders)
    {
      aHeader.NormalizeName();
    }
    // Sorting uses HttpHeader.CompareTo, which orders by name and then by value, both
    // case-insensitively.
    SortRequestHeaders();
  }

  /// <summary>
  ///   Sorts all request headers in the request.
  /// </summary>
  public void SortRequestHeaders()
  {
    m_vRequestHeaders.Sort();
  }

  /// <summary>
  ///   Finds the first request header with the specified name.
  ///   Returns the index of the header if found, or -1 if not found.
  /// </summary>
  public int FindRequestHeader(string sName)
  {
    return _FindHeader(m_vRequestHeaders,sName);
  }

  // Used only by HttpClient to add request headers.
  public void AddRequestHeader(string sName, string sValue)
  {
    m_vRequestHeaders.Add(new HttpHeader(sName,sValue));
  }

  // Used only by HttpClient to add request headers.
  public void AddRequestHeaderWithoutValidation(string sName, string sValue)
  {
    m_vRequestHeadersWithoutValidation.Add(new HttpHeader(sName,sValue));
  }

  /// <summary>
  ///   Adds or sets a request header in an HttpRequest.
  /// </summary>
  public void SetRequestHeader(string sName, string sValue)
  {
    HttpHeader aHeader = new(sName,sValue);

    // The lookup ignores case, so "content-type" replaces an existing "Content-Type". Only the
    // first match is replaced; later duplicates remain.
    int nIndex = FindRequestHeader(sName);
    if (nIndex<0)
    {
      m_vRequestHeaders.Add(aHeader);    // Add a new header.
    }
    else
    {
      m_vRequestHeaders[nIndex] = aHeader; // Replace existing value.
    }
  }

  /// <summary>
  ///   Sets the content range for a range of the PostData.
  /// </summary>
  /// <param name="nFrom">Offset to first byte in range.</param>
  /// <param name="nTo">Offset past end byte in range.</param>
  /// <param name="nLength">Total size of range.</param>
  public void SetContentRange(long nFrom, long nTo, long nLength)
  {
    m_aContentRange = new ContentRangeHeaderValue(nFrom,nTo,nLength);
  }

  // All HTTP header name/value pairs in the response.
  private List<HttpHeader> m_vResponseHeaders = [];

  /// <summary>
  ///   The name and value of each header in the response, as sent by the server.
  /// </summary>
  public HttpHeader[] ResponseHeaders => m_vResponseHeaders.ToArray();

  // Version returned in the HTTP response or requested in HTTP send.
  private Version m_aHttpVersion = new(1,1);

  /// <summary>
  ///   Returns HTTP version returned from the server in a request (Response).
  ///   Can also be used to set HTTP version to request in a HttpClient.HttpSendRequest (Request).
  /// </summary>
  public Version HttpVersion
  {
    get { return m_aHttpVersion; }
    set { m_aHttpVersion = value; }
  }

  /// <summary>
  ///   Finds the first response header with the specified name.
  ///   Returns the index of the header if found, or -1 if not found.
  /// </summary>
  public int FindResponseHeader(string sName)
  {
    return _FindHeader(m_vResponseHeaders,sName);
  }

  /// <summary>
  ///   Returns the value of the first response header with the specified name.
  ///   Returns null if no such header.
  /// </summary>
  public string GetResponseHeaderValue(string sName)
  {
    int nIndex = FindResponseHeader(sName);
    if (nIndex<0)
    {
      return null;
    }
    return m_vResponseHeaders[nIndex].Value;
  }

  /// <summary>
  ///   Returns all response headers with the specified name.
  /// </summary>
  public HttpHeader[] GetResponseHeaders(string sName)
  {
    List<HttpHeader> vHeaders = [];
    foreach (HttpHeader aHeader in m_vResponseHeaders)
    {
      // Matching ignores case, following HTTP's rule that header names are case-insensitive.
      if (String.Compare(sName,aHeader.Name,StringComparison.OrdinalIgnoreCase)==0)
      {
        vHeaders.Add(aHeader);
      }
    }
    return vHeaders.ToArray();
  }

  // Used only by HttpClient to add response headers.
  internal void AddResponseHeader(string sName, string sValue)
  {
    m_vResponseHeaders.Add(new HttpHeader(sName,sValue));
  }

  private static int _FindHeader(List<HttpHeader> v, string sName)
  {
    for (int nIndex = 0; nIndex<v.Count; nIndex++)
    {
      HttpHeader aHeader = v[nIndex];
      if (String.Compare(sName,aHeader.Name,StringComparison.OrdinalIgnoreCase)==0)
      {
        return nIndex;
      }
    }
    return -1;
  }
}
