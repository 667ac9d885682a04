using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Galvira.Sepa;

namespace Galvira.FinTS
{
   /// <summary>
   /// A Communication Service that uses HTTP requests.
   /// </summary>
   public class FinCommServiceHttp : IFinCommService
   {
      /// <summary>
      /// One HttpClient is shared by all instances and created on first construction under g_aLock.
      /// Handler settings made when it is created apply to every later instance.
      /// </summary>
      private static HttpClient     g_aHttpClient;
      private static bool           g_fIgnoreSSLErrors;
      private static object         g_aLock = new object();
      private const int             DEFAULT_TIMEOUT = 60000;

      private FinCommServiceState       m_nState;
      private string                    m_sCommAddress;
      private Uri                       m_aUrl;
      private IFinFilter                m_aFilter;  

      static FinCommServiceHttp()
      {
         // The initial value comes from the license claim; the setter below can still change it
         // until the shared client exists.
         g_fIgnoreSSLErrors = FinLicense.GetClaimBool("ignore_ssl_errors");
      }

      /// <summary>
      /// Initializes a new instance of <see cref="FinCommServiceHttp"/>.
      /// </summary>
      public FinCommServiceHttp()
      {
         lock (g_aLock)
         {
            if (g_aHttpClient == null)
            {
               HttpClientHandler aClientHandler = this.CreateHttpClientHandler();
               // Redirects are not followed, so a redirecting server shows up as a non-success
               // status and a ProtocolError.
               if (aClientHandler.SupportsRedirectConfiguration)
                  aClientHandler.AllowAutoRedirect = false;    // do not follow redirects

               aClientHandler.UseCookies = false;     // ignore session cookies

               // IgnoreSSLErrors supported?
               if (g_fIgnoreSSLErrors)
               {
                  try
                  {
                     // The callback passes only when there are no policy errors, which matches the
                     // platform's standard check. If a handler does not support the property, the
                     // assignment is skipped silently.
                     aClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage msg, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
                  }
                  catch {}
               }
                  
               // create client
               g_aHttpClient = new HttpClient(aClientHandler, true);
               // The timeout is shared by all requests. When it expires, SendAsync fails with
               // TaskCanceledException, which is reported below as Timeout.
               g_aHttpClient.Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT);
            }
         }
      }

      /// <summary>
      /// Gets/Sets whether this framework installs its own server certificate validation callback for HTTPS requests; the callback applies the platform's standard certificate checks.
      /// </summary>
      /// <remarks>
      /// The default value is taken from the license claim 'ignore_ssl_errors'. A new value only takes effect
      /// if it is set before any FinCommServiceHttp object is instantiated.
      /// </remarks>
      public static bool IgnoreSSLErrors
      {
         get { return g_fIgnoreSSLErrors; }
         set {
            // Once the shared client exists, new values are ignored, because the handler has
            // already been configured.
            if (g_aHttpClient == null)
               g_fIgnoreSSLErrors = value;
         }
      }

      public string CommAddress
      {
         get { return m_sCommAddress; }
      }

      public string CommAddressSuffix
      {
         // HTTP keeps no address suffix, so this is always null.
         get { return null; }
      }

      public FinCommServiceState State
      {
         get { return m_nState; }
      }

      public void Connect(string sCommAddress, string sCommAddressSuffix, IFinFilter aFilter)
      {
         if (sCommAddress == null)
            throw new ArgumentNullException();
         if (sCommAddress.Length == 0)
            throw new ArgumentOutOfRangeException();
         if (m_nState == FinCommServiceState.Connected)
            throw new InvalidOperationException("CommService instance is already connected.");

         // try to parse address as URL
         try
         {
            m_aUrl = new Uri(sCommAddress);
         }
         catch (UriFormatException x)
         {
            throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, Txt.Get("FinCommServiceHttp_BadURL"), x);
         }

         // Only http and https URLs are accepted. The URL is cleared before throwing so no
         // rejected address remains.
         switch (m_aUrl.Scheme)
         {
            case "http":
            case "https":
               break;
            default:
               m_aUrl = null;    
               throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, Txt.Get("FinCommServiceHttp_BadScheme")); 
         }
         
         m_sCommAddress = sCommAddress;
         m_aFilter = aFilter;
         m_nState = FinCommServiceState.Connected;
      }

      public void Disconnect()
      {
         // No socket is held, so disconnecting only resets state. A later Connect can run again.
         m_nState = FinCommServiceState.Disconnected;          // no TCP connection to close
         m_aUrl = null;
         m_aFilter = null;
      }

      public FinMessageBuffer SendReceive(FinDialog aDialog, FinMessageBuffer aReqBuf)
      {
         if (aReqBuf == null)
            throw new ArgumentNullException();
         if (m_nState == FinCommServiceState.Disconnected)
            throw new InvalidOperationException("There is no established connection.");
      
         // serialize request 
         MemoryStream aBufferStream = new MemoryStream();
         Stream aStream = aBufferStream;
         if (m_aFilter != null)
            aStream = m_aFilter.OutputFilter(aStream);

         aReqBuf.Write(aStream);
         // The filter stream may buffer data; it must be flushed before the buffer is read, or the
         // request body may be truncated.
         aStream.Flush();

         // create request
         ByteArrayContent aRequestContent = new ByteArrayContent(aBufferStream.ToArray());
         aRequestContent.Headers.ContentType = new MediaTypeHeaderValue("text/plain");

         HttpRequestMessage aRequest = new HttpRequestMessage(HttpMethod.Post, m_aUrl);
         aRequest.Content = aRequestContent;
         aRequest.Headers.ExpectContinue = false;        // this setting makes it work with IIS

         // user agent including the license subject
         aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("Mozilla", "5.0"));
         // Characters outside the allowed charset in the license subject are replaced with '.' so
         // the header value stays valid.
         aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("(" + SepaUtil.EnforceCharset(FinLicense.Subject, '.') + ")"));

         // add FinTS-related user agent
         aRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("Galvira.FinTS", FinUtil.ApiVersion.ToString()));
         
         foreach (KeyValuePair<string, string> aKeyValue in aDialog.Contact.CustomHeaderValues)
            aRequest.Headers.Add(aKeyValue.Key, aKeyValue.Value);

         // on Android, force the connection to be closed after each request
         Type aTestTypeForAndroid = Type.GetType("Android.App.Activity,Mono.Android");
         if (aTestTypeForAndroid != null)
         {
            aDialog.TraceLine (System.Diagnostics.TraceLevel.Verbose, "---- Android ConnectionClose = true");
            // Android is detected by probing for a type at runtime; on other platforms connections
            // may be reused.
            aRequest.Headers.ConnectionClose = true;
         }

         Stream aResponseStream = null;
         FinMessageBuffer aResponseBuf = null;

         try
         {
            // Blocks on the async call. Failures then arrive as the underlying exception, unwrapped,
            // and are handled by the catch blocks below.
            HttpResponseMessage aResponse = g_aHttpClient.SendAsync(aRequest).GetAwaiter().GetResult();

            // verify OK status
            if (!aResponse.IsSuccessStatusCode)
               throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, Txt.Format("FinCommServiceHttp_HTTPError", (int)aResponse.StatusCode, aResponse.ReasonPhrase));

            // read response into MIME message body
            aResponseStream = aResponse.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            
            if (m_aFilter != null)
               aResponseStream = m_aFilter.InputFilter(aResponseStream);

            // The filter is applied to the response before parsing, mirroring the output filter
            // used on the request.
            aResponseBuf = FinMessageBuffer.Read(aResponseStream);

         }
         catch (HttpRequestException xHttpException)
         {
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, "---- HttpRequestException");
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, xHttpException.ToString());
            throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, Txt.Format("FinCommServiceHttp_ProtocolError", xHttpException.Message), xHttpException);
         }
         catch (System.Threading.Tasks.TaskCanceledException xTaskException)
         {
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, "---- TaskCanceledException");
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, xTaskException.ToString());
            throw new FinCommServiceException(FinCommServiceExceptionCode.Timeout, xTaskException);
         }
         catch (Exception xHttpException)
         {
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, "---- Exception");
            aDialog.TraceLine(System.Diagnostics.TraceLevel.Error, xHttpException.ToString());
            throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, Galvira.Txt.GetExceptionText(xHttpException, null), xHttpException);
         }
         finally
         {
            // The response stream is disposed on both success and failure; the parsed buffer does
            // not depend on it.
            if (aResponseStream != null)
            {
               aResponseStream.Dispose();
               aResponseStream = null;
            }
         }

         return aResponseBuf;
      }

      /// <summary>
      /// Creates an HttpClientHandler instance.
      /// </summary>
      /// <remarks>
      /// This method is made virtual so that derived classes can define a custom handler.
      /// </remarks>
      protected virtual HttpClientHandler CreateHttpClientHandler()
      {
         return new HttpClientHandler();
      }
   };
}
