namespace Galvira.Interweb;

/// <summary>
///   In-memory token storage. Token will need to be re-authorized after DeleteToken is called.
/// </summary>
public class HttpOAuthTokenStorage : IHttpOAuthTokenStorage
{
  private string m_sAccessToken;
  private string m_sRefreshToken;
  private string m_sIDToken;
  private string m_sAuthorizationCode;
  private string m_sCodeVerifier;

  /// <summary>
  ///   Token to access protected resources.
  /// </summary>
  public string AccessToken
  {
    get { return m_sAccessToken; }
    set { m_sAccessToken = value; }
  }

  /// <summary>
  ///   Token to get a new AccessToken when it expires.
  /// </summary>
  public string RefreshToken
  {
    get { return m_sRefreshToken; }
    set { m_sRefreshToken = value; }
  }

  /// <summary>
  ///   Token defined by OpenID Connect.
  /// </summary>
  public string IDToken
  {
    get { return m_sIDToken; }
    set { m_sIDToken = value; }
  }

  /// <summary>
  ///   One-time use code that can be exchanged for an AccessToken.
  /// </summary>
  public string AuthorizationCode
  {
    get { return m_sAuthorizationCode; }
    set { m_sAuthorizationCode = value; }
  }

  /// <summary>
  ///   Random string validated by service against a hashed challenge string by a PKCE token/authorization code exchange. 
  /// </summary>
  public string CodeVerifier
  {
    get { return m_sCodeVerifier; }
    set { m_sCodeVerifier = value; }
  }
}
