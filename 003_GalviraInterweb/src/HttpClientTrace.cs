using System;
using Galvira.Json;

namespace Galvira.Interweb
{
	/// <summary>
	/// Event handler delegate for when a HTTP client event is traced.
	/// </summary>
	public delegate void HttpClientTraceEventHandler(object aSender, HttpClientTraceEventArgs aEventArgs);


	/// <summary>
	/// Options for how to conduct the HTTP client trace.
	/// </summary>
	[Flags]
	public enum HttpClientTraceOptions
	{
		/// <summary>
		/// Disable trace output.
		/// </summary>
		None = 0,
		/// <summary>
		/// Include headers in trace output.
		/// </summary>
		Headers = 0x01,
		/// <summary>
		/// Include cookies in trace output.
		/// </summary>
		Cookies = 0x02,
		/// <summary>
		/// Include request body in trace output.
		/// </summary>
		RequestBody = 0x04,
		/// <summary>
		/// Include response body in trace output.
		/// </summary>
		ResponseBody = 0x08,
		/// <summary>
		/// Collect augmented URL query for trace output.
		/// </summary>
		UrlQuery = 0x10,

		/// <summary>
		/// Default HTTP client trace output configuration; includes headers, response body and
		/// augmented URL query.
		/// </summary>
		Default = 25,

		/// <summary>
		/// HTTP client trace output configuration without request or response bodies; includes
		/// headers and augmented URL query.
		/// </summary>
		NoBody = Headers | UrlQuery,

		/// <summary>
		/// HTTP client trace output configuration; includes headers, augmented URL query and
		/// request and response bodies.
		/// </summary>
		All = Headers | RequestBody | ResponseBody | UrlQuery
	}


	/// <summary>
	/// Specifies an Referer HTTP header value to send along with the current HTTP request.
	/// </summary>
	public enum HttpReferrerPolicy
	{
		/// <summary>
		/// Do not send a Referer HTTP header field with requests made by the current HTTP client
		/// instance.
		/// </summary>
		NoReferrer,
		/// <summary>
		/// Sends the origin as the referrer, but only to HTTPS destinations. No referrer is
		/// sent to HTTP destinations. Full path for HTTPS requests to the same origin.
		/// </summary>
		StrictOriginWhenCrossOrigin
	}
}
