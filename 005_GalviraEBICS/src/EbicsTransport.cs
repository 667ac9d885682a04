using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Galvira.EBICS
{
	/// <summary>
	/// This class is a simple HTTP transport for the default platform.
	/// </summary>
	public class EbicsTransport : IEbicsTransport
	{
		/// <summary>
		/// One client is shared by every instance, so connections are pooled across transports and
		/// the handler settings below apply to all of them.
		/// </summary>
		private static HttpClient g_aHttpClient;
		private int m_nTimeout = DEFAULT_TIMEOUT;

		public const int DEFAULT_TIMEOUT = 300000;

		/// <summary>
		/// The static constructor runs once per process, before the first use of the shared client.
		/// </summary>
		static EbicsTransport()
		{
			var aHttpClientHandler = new HttpClientHandler();
			if(aHttpClientHandler.SupportsRedirectConfiguration) {
				// Redirects are not followed, so a 3xx answer reaches the status check and is
				// reported as a failure.
				aHttpClientHandler.AllowAutoRedirect = false;
			}
			aHttpClientHandler.UseCookies = false;
			g_aHttpClient = new HttpClient(aHttpClientHandler, true);
			// The client's own timeout is disabled; each request is bounded by its own
			// cancellation source, which uses the per-instance Timeout value.
			g_aHttpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
		}

		public EbicsTransport()
		{
		}

		/// <summary>
		/// The http timeout in milliseconds.
		/// </summary>
		public int Timeout {
			get {
				lock(this) {
					return m_nTimeout;
				}
			}
			set {
				// Negative values are rejected before the lock, so the stored timeout never
				// changes on a bad input.
				if(value < 0) {
					throw new ArgumentOutOfRangeException("Timeout");
				}
				lock(this) {
					// Zero means the default, so the stored value is always positive: setting 0
					// yields 300000 ms (five minutes).
					m_nTimeout = (value == 0) ? DEFAULT_TIMEOUT : value;
				}
			}
		}

		/// <summary>
		/// Sends the request to the url and if it gets a response sends it back or throws an exception.
		/// </summary>
		public XmlDocument SendRequest(EbicsTrace aTrace, XmlDocument xmlRequest, string sUrl)
		{
			// Check the input parameters.
			if(xmlRequest == null) {
				throw new ArgumentNullException();
			}
			// Create the http request and headers
			var aContent = new ByteArrayContent(EbicsUtil.XmlToBytes(xmlRequest));
			var aContentType = new MediaTypeHeaderValue("text/xml");
			aContentType.CharSet = "UTF-8";
			aContent.Headers.ContentType = aContentType;
			string UserAgent = Galvira.Sepa.SepaUtil.EnforceCharset(EbicsLicense.Subject, '.');
			var aRequest = new HttpRequestMessage(HttpMethod.Post, sUrl);
			aRequest.Content = aContent;
			aRequest.Headers.ExpectContinue = false;
			aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("Mozilla", "5.0"));
			aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue($"({UserAgent})"));
			aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("Galvira.EBICS", EbicsUtil.ApiVersion.ToString()));
			aRequest.Version = new Version(1, 1);
			// Trace request
			Stream aResponseStream = null;
			XmlDocument xmlResponse = null;
			CancellationTokenSource aCancellationTokenSource = null;
			try {
				aTrace.TraceLine(TraceLevel.Verbose, "---- HTTP request " + DateTime.UtcNow.ToString("o"));
				aTrace.TraceLine(TraceLevel.Verbose, string.Format("HTTP/{0} {1} {2}", aRequest.Version, aRequest.Method, aRequest.RequestUri.ToString()));
				aTrace.TraceLine(TraceLevel.Verbose, aRequest.Headers.ToString());
				aTrace.TraceXml(TraceLevel.Verbose, string.Empty, xmlRequest);
				// Send the request and wait...
				aCancellationTokenSource = new CancellationTokenSource();
				// The timer starts before the send and is not reset, so one budget covers both the
				// send and the reading of the response stream.
				aCancellationTokenSource.CancelAfter(Timeout);
				var aSend = g_aHttpClient.SendAsync(aRequest, aCancellationTokenSource.Token);
				// The wait throws a TimeoutException when the token fires, before the task's
				// Result is read; without it, Result would block.
				_WaitAsyncCompleted(aSend, aCancellationTokenSource);
				var aResponse = aSend.Result;
				// Throw Exception if status code not ok.
				if(!aResponse.IsSuccessStatusCode) {
					// A non-success status throws here, before the body is read or traced, so
					// error bodies never reach the trace.
					throw new EbicsException(((int)aResponse.StatusCode).ToString() + " " + aResponse.ReasonPhrase);
				}
				// The stream is read with the same token source, so the remaining time from the
				// send still applies.
				var aGetStream = aResponse.Content.ReadAsStreamAsync();
				_WaitAsyncCompleted(aGetStream, aCancellationTokenSource);
				aResponseStream = aGetStream.Result;
				// Trace response
				aTrace.TraceLine(TraceLevel.Verbose, "---- HTTP response " + DateTime.UtcNow.ToString("o"));
				aTrace.TraceLine(TraceLevel.Verbose, string.Format("HTTP/{0} {1} {2}", aResponse.Version, (int)aResponse.StatusCode, aResponse.ReasonPhrase));
				aTrace.TraceLine(TraceLevel.Verbose, aResponse.Headers.ToString());
				// Read the responsestream into an xmldocument.
				xmlResponse = EbicsUtil.StreamToXml(aResponseStream);
				// ... and trace it too.
				aTrace.TraceXml(TraceLevel.Verbose, string.Empty, xmlResponse);
			}
			finally {
				// The token source and stream are disposed even when a timeout or status exception
				// leaves the try block early.
				if(aCancellationTokenSource != null) {
					aCancellationTokenSource.Dispose();
				}
				if(aResponseStream != null) {
					aResponseStream.Dispose();
				}
			}
			return xmlResponse;
		}

		/// <summary>
		/// Called repeatedly while waiting for the request to complete.
		/// </summary>
		protected virtual void OnWait()
		{
			// Sleep(0) only yields the rest of the time slice, so the wait keeps a core busy while
			// it polls.
			Thread.Sleep(0);
		}

		/// <summary>
		/// Polls for not being complete and also for not being cancelled. Throws exception when cancelled.
		/// </summary>
		private void _WaitAsyncCompleted(Task aTask, CancellationTokenSource aCancellationTokenSource)
		{
			// This loop polls instead of awaiting; each pass calls OnWait, which subclasses can
			// override, for example to pump messages.
			while(!aTask.IsCompleted) {
				if(aCancellationTokenSource.IsCancellationRequested) {
					throw new TimeoutException(Txt.Format("EbicsTransport_TimeoutException", Timeout));
				}
				OnWait();
			}
		}
	}
}
