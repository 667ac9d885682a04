/*
 * Stores access, refresh and ID tokens, plus an authorization code and code verifier, as readable
 * and writable strings.
 */
namespace Galvira.Interweb
{
	public interface IHttpOAuthTokenStorage
	{
		string AccessToken { get; set; }
		string RefreshToken { get; set; }
		string IDToken { get; set; }

		string AuthorizationCode { get; set; }
		string CodeVerifier { get; set; }
	}
}
