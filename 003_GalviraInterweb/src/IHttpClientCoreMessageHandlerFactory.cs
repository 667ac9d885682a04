/*
 * Declares a factory that builds the HttpMessageHandler for requests, from a cookie container, an
 * SSL-ignore flag and a preferred handler choice.
 */
using System.Net;
using System.Net.Http;

namespace Galvira.Interweb
{
	public interface IHttpClientCoreMessageHandlerFactory
	{
		HttpMessageHandler CreateHttpMessageHandler(CookieContainer aCookieContainer, bool fIgnoreSSL, HttpClientCoreMessageHandler nPreferredHandler);
	}
}
