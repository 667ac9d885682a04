/*
 * Lists numeric error codes: None is 0, UnknownError is -1, and the remaining named codes take
 * values 1 through 13.
 */
namespace Galvira.FinModelClient
{
    public enum FimErrorCode
    {
        None = 0,
        ServerError = 1,
        TokenError = 2,
        UnknownError = -1,
		NoConsents = 3,
		TanMismatch = 4,
		ConsentExist = 5,
		MissingConfiguration = 6,
		UnknownAssignee = 7,
		UnknownConsent = 8,
		MessagingError = 9,
		UnknownCredentials = 10,
		InvalidCredentials = 11,
		ExpiredToken = 12,
		UnknownProduct = 13
    }
}
