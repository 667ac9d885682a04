namespace Galvira.Interweb;

/// <summary>
///   Informaction defining an OAuth2 server endpoint and authorization parameters.
/// </summary>
public class HttpOAuthProfile
{
  /// <summary>
  ///   OAuth client identifier.
  /// </summary>
  public String ClientIdentifier;

  /// <summary>
  ///   OAuth client secret, e.g. as issued by GitHub or Slack Web service. 
  /// </summary>
  public String ClientSecret;

  /// <summary>
  ///   Authorization endpoint url.
  /// </summary>
  public String AuthorizationEndpoint;

  /// <summary>
  ///   Token endpoint url.
  /// </summary>
  public String TokenEndpoint;

  /// <summary>
  ///   Value of the scope parameter, e.g. "repo user", for GitHub.
  /// </summary>
  public String Scope;

  /// <summary>
  ///   Redirect Uri to fetch authorization code.
  /// </summary>
  public String RedirectUri;

  /// <summary>
  ///   True to use Proof Key for Code Exchange (PKCE) as defined in RFC 7636 (http://tools.ietf.org/html/rfc7636).
  /// </summary>
  public bool PKCE;

  /// <summary>
  ///   Value of the OIDC response_mode parameter, e.g. form_post for Azure.
  /// </summary>
  public string ResponseMode;

  /// <summary>
  ///   True to include state parameter in the request to restore the original before the redirect.
  ///   The caller must validate the returned state against RequestState to protect against cross-site request forging attacks.
  /// </summary>
  public bool State;

  /// <summary>
  ///   Additional authorization parameters for specific services.
  /// </summary>
  public UrlQueryParams AuthorizationParams;
}
