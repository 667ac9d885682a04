using System;
using System.IO;
using System.Net;
using System.Threading;
using Galvira.Crypto;

namespace Galvira.Interweb
{
public class HttpClientNet : IHttpClientImpl
{
    static HttpClientNet()
    {
        ServicePointManager.Expect100Continue = false;
        EnableTLS();
    }

    public static void EnableTLS()
    {
        ServicePointManager.SecurityProtocol = (SecurityProtocolType)SecurityProtocolType.Tls | (SecurityProtocolType)SecurityProtocolType.Tls11 |
                                               (SecurityProtocolType)SecurityProtocolType.Tls12;
    }

    public void Init(HttpClient aClient)
    {
    }

    public void SendRequest(HttpRequest aInterwebRequest, int nTimeout, bool fIgnoreSSL)
    {
        this.m_nTimeout = nTimeout;
        HttpWebRequest vWebRequest = (HttpWebRequest)HttpWebRequest.Create(aInterwebRequest.Url);
        vWebRequest.CookieContainer = m_vCookieContainer;
        vWebRequest.Method = aInterwebRequest.Method;
		vWebRequest.UserAgent = aInterwebRequest.UserAgent;
        vWebRequest.AllowAutoRedirect = (aInterwebRequest.Method == "GET");
        if (fIgnoreSSL && (vWebRequest.RequestUri.Scheme == Uri.UriSchemeHttps))
        {
            vWebRequest.ServerCertificateValidationCallback = _ValidateServerCertificate;
        }
        HttpWebResponse vWebResponse = null;
        try
        {
            foreach (var vHeader in aInterwebRequest.RequestHeaders)
            {
                switch (vHeader.Name)
                {
                    case "Accept":
                        vWebRequest.Accept = vHeader.Value;
                        break;
                    case "User-Agent":
                        vWebRequest.UserAgent = vHeader.Value;
                        break;
                    default:
                        vWebRequest.Headers.Set(vHeader.Name, vHeader.Value);
                        break;
                }
            }

            if (aInterwebRequest.PostContentType != null)
            {
                vWebRequest.ContentType = aInterwebRequest.PostContentType;
            }

            if (aInterwebRequest.PostData != null)
            {
                byte[] byPostData = aInterwebRequest.PostData;
                int nPostLength = byPostData.Length;

                Stream vRequestStream = null;

                try
                {
                    vWebRequest.ContentLength = nPostLength;

                    vRequestStream = vWebRequest.EndGetRequestStream(_Await(vWebRequest.BeginGetRequestStream(null, null)));
                    for (int nPos = 0; nPos < nPostLength; nPos += 0x10000)
                    {
                        int nLength = Math.Min(0x10000, nPostLength - nPos);
                        vRequestStream.EndWrite(_Await(vRequestStream.BeginWrite(byPostData, nPos, nLength, null, null)));
                    }
                    vRequestStream.Dispose();
                }
                finally
                {
                    if (vRequestStream != null) vRequestStream.Dispose();
                }
            }

            try
            {
                vWebResponse = (HttpWebResponse)vWebRequest.EndGetResponse(_Await(vWebRequest.BeginGetResponse(null, null)));
            }
            catch (WebException vEx)
            {
                vWebResponse = vEx.Response as HttpWebResponse;
                if (vWebResponse == null)
                {
                    throw vEx;
                }
            }
            aInterwebRequest.SetHttpStatus((int)vWebResponse.StatusCode);
            aInterwebRequest.SetResponseUrl(vWebResponse.ResponseUri.GetLeftPart(UriPartial.Path));

            for (int i = 0; i < vWebResponse.Headers.Count; ++i)
            {
                aInterwebRequest.AddResponseHeader(vWebResponse.Headers.Keys[i], vWebResponse.Headers[i]);
            }

            using (Stream vResponseStream = vWebResponse.GetResponseStream())
            {
                aInterwebRequest.SetResponseData(vResponseStream, nTimeout, vWebResponse.ContentType);
            }
        }
        catch (WebException vTimeoutEx)
        {
            if (vTimeoutEx.Status == WebExceptionStatus.Timeout) vWebRequest.Abort();
            throw;
        }
        finally
        {
            if (vWebResponse != null) vWebResponse.Close();
        }
    }

    public bool AbortRequest(HttpRequest aInterwebRequest)
    {
        return false;
    }

    IAsyncResult _Await(IAsyncResult ia)
    {
        if (!ia.AsyncWaitHandle.WaitOne(m_nTimeout))
        {
            throw new WebException("Timeout", WebExceptionStatus.Timeout);
        }
        return ia;
    }

    static bool _ValidateServerCertificate(object aSender, System.Security.Cryptography.X509Certificates.X509Certificate aCertificate,
                                          System.Security.Cryptography.X509Certificates.X509Chain aChain,
                                          System.Net.Security.SslPolicyErrors nSslPolicyErrors)
    {
        return true;
    }

    CookieContainer m_vCookieContainer = new CookieContainer();
    int m_nTimeout;
}

}
