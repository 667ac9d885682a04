namespace Galvira.Interweb;

using Galvira.Json;
using Galvira.Crypto;

/// <summary>
///   Implementation of the OAuth2 HTTP authorization protocol.
/// </summary>
public class HttpOAuthClient : IDisposable
{
  private HttpClient               m_aHttpClient;
  private HttpOAuthProfile         m_aOAuthProfile;
  private IHttpOAuthTokenStorage   m_aOAuthStorage;
  private bool                     m_fAsyncTokenRequest = true;
  private string                   m_sRequestState;

  public event EventHandler AuthorizationChanged;

  /// <summary>
  /// An HTTP OAuth2 authorization protocol based on AuthorizationCodeFlow section of OAuth Specification.
  /// Optionally supports Proof Key for Code Exchange (PKCE) by setting aOAuthProfile.PKCE to true.
  /// http://tools.ietf.org/html/rfc6749
  /// http://tools.ietf.org/html/rfc7636
  /// http://docs.oasis-open.org/security/saml/Post2.0/sstc-saml-tech-overview-2.0.html
  /// http://docs.oasis-open.org/security/saml/v2.0/saml-core-2.0-os.pdf
  /// http://docs.oasis-open.org/security/saml/v2.0/saml-bindings-2.0-os.pdf 
  /// http://openid.net/specs/openid-connect-core-1_0.html
  /// http://openid.net/specs/openid-connect-basic-1_0.html      
  /// </summary>
  /// <param name="aHttpClient">HTTP client used to send requests.</param>
  /// <param name="aOAuthProfile">Authentication configuration profile.</param>
  /// <param name="aOAuthStorage">Token Storage.</param>
  public HttpOAuthClient(HttpClient aHttpClient, HttpOAuthProfile aOAuthProfile, IHttpOAuthTokenStorage aOAuthStorage)
  {
    m_aHttpClient   = aHttpClient;
    m_aOAuthProfile = aOAuthProfile;
    m_aOAuthStorage = aOAuthStorage;

    // A token already in storage is put on the client straight away, so requests are authorized
    // without a new exchange.
    if (!String.IsNullOrEmpty(m_aOAuthStorage.AccessToken))
    {
      m_aHttpClient.SetBearerAuthentication(m_aOAuthStorage.AccessToken);
    }
  }

  /// <summary>
  ///   Removes any handler references.
  /// </summary>
  public void Dispose()
  {
    // References are only dropped here; nothing is closed. Any later member call will throw a
    // NullReferenceException.
    m_aHttpClient   = null;
    m_aOAuthProfile = null;
    m_aOAuthStorage = null;
  }

  /// <summary>
  ///   True means use async for token request. Might get deadlock in some situations if false, like
  ///   in Microsoft codebase.
  /// </summary>
  public bool AsyncTokenRequest
  {
    get { return m_fAsyncTokenRequest; }
    set { m_fAsyncTokenRequest = value; }
  }

  /// <summary>
  ///   Value of the OAuth2 state parameter in the request.
  ///   This may be used to validate the state in the response, but the caller
  ///   must process the response from the server. 
  /// </summary>
  public string RequestState
  {
    get { return m_sRequestState; }
  }

  /// <summary>
  ///   Indicates whether the client is authorized.
  /// </summary>
  public bool IsAuthorized
  {
    // A stored authorization code alone counts as authorized, even though it has not yet been
    // exchanged for a token.
    get { return !String.IsNullOrEmpty(m_aOAuthStorage.AccessToken) ||
                 !String.IsNullOrEmpty(m_aOAuthStorage.RefreshToken) ||
                 !String.IsNullOrEmpty(m_aOAuthStorage.AuthorizationCode); }
  }

  public HttpOAuthProfile OAuthProfile
  {
    get { return m_aOAuthProfile; }
  }

  public IHttpOAuthTokenStorage OAuthStorage
  {
    get { return m_aOAuthStorage; }
  }

  /// <summary>
  ///   Removes access token.
  /// </summary>
  public void DeleteToken()
  {
    m_aOAuthStorage.AccessToken       = null;
    m_aOAuthStorage.RefreshToken      = null;
    m_aOAuthStorage.AuthorizationCode = null;
    m_aHttpClient.ClearAuthentication();

    OnAuthorizationChanged(EventArgs.Empty);
  }

  /// <summary>
  ///   Returns authorization endpoint url with query parameters from the configuration profile.
  /// </summary>
  public string BuildAuthorizationUrl()
  {
    // Build query string from parameters.
    UrlQueryParams aQueryParams = new();

    aQueryParams.Add("client_id",   m_aOAuthProfile.ClientIdentifier);
    aQueryParams.Add("response_type","code");

    if (!String.IsNullOrEmpty(m_aOAuthProfile.Scope))
    {
      aQueryParams.Add("scope",m_aOAuthProfile.Scope);
    }
    if (!String.IsNullOrEmpty(m_aOAuthProfile.RedirectUri))
    {
      aQueryParams.Add("redirect_uri",m_aOAuthProfile.RedirectUri);
    }

    // Add state parameter.
    if (m_aOAuthProfile.State)
    {
      // A new state value is made on every call, so only the most recently built URL can be
      // checked against RequestState.
      m_sRequestState = Guid.NewGuid().ToString("N");
      aQueryParams.Add("state",m_sRequestState);
    }

    if (!String.IsNullOrEmpty(m_aOAuthProfile.ResponseMode))
    {
      aQueryParams.Add("response_mode",m_aOAuthProfile.ResponseMode); // Use "form_post" for some services, like Azure.
    }

    // Add other response parameters.
    if (m_aOAuthProfile.AuthorizationParams!=null)
    {
      foreach (UrlQueryParam aParam in m_aOAuthProfile.AuthorizationParams)
      {
        aQueryParams.Add(aParam);
      }
    }

    // Use Proof Key for Code Exchange (PKCE), defined in RFC 7636:
    //   http://tools.ietf.org/html/rfc7636
    if (m_aOAuthProfile.PKCE)
    {
      // From RFC 7636: Section 4.1
      // code_verifier = high-entropy cryptographic random STRING using the unreserved characters [A-Z] / [a-z] / [0-9] / "-" / "." / "_" / "~" 
      // (From Appendix B: This string has enough entropy to generate a 256 bit hash, pre-encoding.)
      String sCodeVerifier = _Base64UrlEncode(CryRandom.GetRandomBytes(32));

      // From RFC 7636: Section 4.2
      // code_challenge = BASE64URL-ENCODE(SHA256(ASCII(code_verifier)))
      String sCodeChallenge = _Base64UrlEncode(new CrySHA256().Hash(Encoding.ASCII.GetBytes(sCodeVerifier)));

      // From RFC 7636: Section 4.3
      aQueryParams.Add("code_challenge",sCodeChallenge); 
      aQueryParams.Add("code_challenge_method","S256"); // ASCII alternative "plain" is not supported.

      // The verifier is stored so that RequestAccessToken can send it when the code is exchanged;
      // it must survive until then.
      m_aOAuthStorage.CodeVerifier = sCodeVerifier;
    }

    // Build complete url with query parameters.
    UriBuilder aUriWithQueryString = new UriBuilder(m_aOAuthProfile.AuthorizationEndpoint);
    aUriWithQueryString.Query = aQueryParams.ToString();
    String sUrl = aUriWithQueryString.ToString();

    // Debugging information.
    m_aHttpClient.TraceLine(TraceLevel.Verbose,sUrl);

    // Web service will send authorization code parameter in redirect.
    return sUrl;
  }

  /// <summary>
  ///   Requests an access token from the server using the Authorization Code Grant.
  ///   (Section 4.1 of [OAuth2 spec]) 
  /// </summary>
  /// <returns>True if request was sent. Result is signalled through the AuthorizationChanged event.</returns>
  public bool RequestAccessToken()
  {
    // Build POST request to get token from authorization code.
    if (!String.IsNullOrEmpty(m_aOAuthStorage.AuthorizationCode))
    {
      UrlQueryParams aFormData = new();
      aFormData.Add("code",m_aOAuthStorage.AuthorizationCode);
      aFormData.Add("grant_type","authorization_code");

      // Without a client secret the client is public and names itself in the form; with a secret
      // it uses client credentials instead.
      if (String.IsNullOrEmpty(m_aOAuthProfile.ClientSecret))
      {
        aFormData.Add("client_id",m_aOAuthProfile.ClientIdentifier);
      }
      if (!String.IsNullOrEmpty(m_aOAuthProfile.RedirectUri))
      {
        aFormData.Add("redirect_uri",m_aOAuthProfile.RedirectUri);
      }

      // Add PKCE code verifier if present in profile.
      if (m_aOAuthProfile.PKCE && !String.IsNullOrEmpty(m_aOAuthStorage.CodeVerifier))
      {
        aFormData.Add("code_verifier",m_aOAuthStorage.CodeVerifier); // Result validated if response contains key mismatch error.
      }

      HttpRequest aTokenRequest = new(m_aOAuthProfile.TokenEndpoint,"POST");
      aTokenRequest.SetFormData(aFormData);

      if (!String.IsNullOrEmpty(m_aOAuthProfile.ClientSecret))
      {
        // This sets credentials on the shared HttpClient, so later non-token requests may also
        // carry them.
        m_aHttpClient.SetCredentials(m_aOAuthProfile.ClientIdentifier,m_aOAuthProfile.ClientSecret);
      }

      _SendTokenRequest(aTokenRequest);
      return true;
    }

    return false;
  }

  /// <summary>
  ///   Requests an access token from the server using refresh token.
  /// </summary>
  /// <returns>True if request was sent. Result is signalled through the AuthorizationChanged event.</returns>
  public bool RefreshAccessToken()
  {
    // Build POST request to refresh token.
    if (!String.IsNullOrEmpty(m_aOAuthStorage.RefreshToken))
    {
      UrlQueryParams aFormData = new();
      aFormData.Add("refresh_token",m_aOAuthStorage.RefreshToken);
      aFormData.Add("grant_type","refresh_token");

      if (String.IsNullOrEmpty(m_aOAuthProfile.ClientSecret))
      {
        aFormData.Add("client_id",m_aOAuthProfile.ClientIdentifier);
      }

      HttpRequest aTokenRequest = new(m_aOAuthProfile.TokenEndpoint,"POST");
      aTokenRequest.SetFormData(aFormData);

      if (!String.IsNullOrEmpty(m_aOAuthProfile.ClientSecret))
      {
        m_aHttpClient.SetCredentials(m_aOAuthProfile.ClientIdentifier,m_aOAuthProfile.ClientSecret);
      }

      _SendTokenRequest(aTokenRequest);
      return true;
    }

    return false;
  }

  /// <summary>
  ///   Raises the AuthorizationChanged event.
  /// </summary>
  protected virtual void OnAuthorizationChanged(EventArgs e)
  {
    if (AuthorizationChanged!=null)
    {
      AuthorizationChanged(this,e);
    }
  }

  /// <summary>
  ///   Sends a token request to the authorization server.
  /// </summary>
  private void _SendTokenRequest(HttpRequest aRequest)
  {
    // Timeout and tracing are saved here and restored inside fAction, before the response is
    // processed, on both the sync and async paths.
    int nPreviousTimeout = m_aHttpClient.Timeout;
    HttpClientTraceOptions nPreviousTraceOptions = m_aHttpClient.TraceOptions;

    // Use a longer timeout for token requests.
    m_aHttpClient.Timeout      = 60000;

    Action fAction = () =>
    {
      m_aHttpClient.Timeout      = nPreviousTimeout;
      m_aHttpClient.TraceOptions = nPreviousTraceOptions;

      _ProcessTokenResponse(aRequest);
    };

    // Send request asynchronously.
    if (m_fAsyncTokenRequest)
    {
      // The completion callback runs fAction, so the restore and the AuthorizationChanged event
      // happen on the callback's thread.
      m_aHttpClient.HttpSendRequestAsync(aRequest,true,null,(aEventArgs) => fAction());
    }

    // Send request synchronously.
    else
    {
      m_aHttpClient.HttpSendRequest(aRequest,false);
      fAction();
    }
  }

  /// <summary>
  ///   Parses token response for access and refresh tokens. 
  /// </summary>
  private void _ProcessTokenResponse(HttpRequest aRequest)
  {
    // Assume failure if error response, or do not find data to parse.
    if (aRequest.HttpStatus>=400 || aRequest.ResponseData==null)
    {
      DeleteToken();
      return;
    }

    // Parse response JSON.
    JsonObject jsResponse;
    try
    {
      jsResponse = JsonObject.Parse(aRequest.ResponseData);
    }
    catch
    {
      // A body that is not valid JSON is treated as a failed exchange.
      DeleteToken();
      return;
    }

    // Store access token.
    string sAccessToken = jsResponse.GetIfNotEmpty("access_token");
    if (!String.IsNullOrEmpty(sAccessToken))
    {
      m_aOAuthStorage.AccessToken       = sAccessToken;
      // The code is cleared only once an access token arrives, because a code can be used just
      // once.
      m_aOAuthStorage.AuthorizationCode = null; // Erase authorization code used to get access token.

      m_aHttpClient.SetBearerAuthentication(sAccessToken);
    }

    // Store refresh token.
    string sRefreshToken = jsResponse.GetIfNotEmpty("refresh_token");
    // If the response has no refresh token, the previous one is kept.
    if (!String.IsNullOrEmpty(sRefreshToken))
    {
      m_aOAuthStorage.RefreshToken = sRefreshToken;
    }

    // Store OIDC ID token.
    string sIDToken = jsResponse.GetIfNotEmpty("id_token");
    if (!String.IsNullOrEmpty(sIDToken))
    {
      m_aOAuthStorage.IDToken = sIDToken;
    }

    OnAuthorizationChanged(EventArgs.Empty);
  }

  /// <summary>
  /// base64url-encode as defined in RFC 7636:
  /// https://tools.ietf.org/html/rfc7636#appendix-A
  /// </summary>
  static string _Base64UrlEncode(byte[] vbData)
  {
    // This turns standard Base64 into base64url without padding. For example, 32 bytes give 44
    // characters ending in "=", and trimming leaves 43.
    return Convert.ToBase64String(vbData).Replace('+', '-').Replace('/', '_').TrimEnd('=');
  }
}
