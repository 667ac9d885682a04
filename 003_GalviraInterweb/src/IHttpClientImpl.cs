/*
 * Declares a disposable request backend: Init receives the owning HttpClient, and the other
 * members send or abort an HttpRequest and read, set or reset cookies, either by name or by URI.
 */
using System;
using System.Net;

namespace Galvira.Interweb
{
	public interface IHttpClientImpl : IDisposable
	{
		void Init(HttpClient aClient);

		void SendRequest(HttpRequest aInterwebRequest, int nTimeout, bool fIgnoreSSL);

		void AbortRequest(HttpRequest aInterwebRequest);

		void ResetCookies();

		void SetCookie(string sName, string sValue, string sPath, string sDomain);

		void SetCookies(Uri aUri, string sCookieHeader);

		string GetCookie(Uri aUri, string sName);

		Cookie[] GetAllCookies(Uri aUri);
	}
}
