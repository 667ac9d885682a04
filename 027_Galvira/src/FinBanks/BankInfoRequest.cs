/*
 * Looks up bank details for a bank code by sending an HTTP GET to a configurable endpoint and
 * reading the XML reply into a SepaBankInfo. BeginRequest sends asynchronously and reports through
 * the RequestCompleted event. It passes the bank code as user state so the completion handler can
 * rebuild the result. SendRequest makes the same round trip synchronously and returns the result
 * directly. Every request creates a fresh HttpClient. Dropping the previous client first detaches
 * its completion handler and cancels it, so at most one request is tracked at a time.
 */
using System;
using System.IO;
using System.Xml;
using Galvira.Interweb;
using Galvira.Sepa;


namespace Galvira.FinBanks
{
    public class BankInfoRequest
    {
        // Default URL:
        private string m_sURL = "https://bankinfo.example/finbanks/query.php";

        // HTTP Client:
        private HttpClient m_aHttpClient;

        // Event:
        public event BankInfoRequestEventHandler RequestCompleted;

        public string URL
        {
            get { return m_sURL; }
            // Changing the URL drops the current client and cancels any pending request. Assigning
            // the same value leaves a pending request running.
            set
            {
                if (value != m_sURL)
                {
                    m_sURL = value;

                    _DisregardHttpClient();
                }
            }
        }
        /// <summary>
        /// Rejects a null or empty bank code before anything is sent; the product ID is not
        /// checked. Starting a new request cancels one still pending. The cancelled request's
        /// completion never reaches this class, because its handler is detached first.
        /// </summary>
        public void BeginRequest(string sBankCode, string sProductID)
        {
            if (sBankCode == null) throw new ArgumentNullException();
            if (sBankCode == "") throw new ArgumentException();

            _ProduceHttpClient();

            HttpRequest aRequest = _BuildRequest(sBankCode, sProductID);
            m_aHttpClient.HttpSendRequestAsync(aRequest, true, sBankCode);

            return;
        }
        /// <summary>
        /// Returns null only when sending throws. Malformed XML or other content problems are
        /// caught inside _ProcessResponse and come back as ErrorMessage on a non-null result.
        /// _BuildRequest runs before the try, so its exceptions reach the caller.
        /// </summary>
        public BankInfoRequestEventArgs SendRequest(string sBankCode, string sProductID)
        {
            _ProduceHttpClient();

            HttpRequest aRequest = _BuildRequest(sBankCode, sProductID);

            try
            {
                m_aHttpClient.HttpSendRequest(aRequest, true);

                BankInfoRequestEventArgs aResult = new BankInfoRequestEventArgs(sBankCode);
                _ProcessResponse(aRequest, aResult);
                return aResult;
            }
            catch
            {
                return null;
            }
        }
        public void CancelRequest()
        {
            _DisregardHttpClient();
        }

        #region Events

        private void HttpClient_HttpSendRequestCompleted(object aSender, HttpSendRequestCompletedEventArgs aEventArgs)
        {
            // UserState is the bank code given to BeginRequest. The "as string" cast yields null
            // for any other object.
            BankInfoRequestEventArgs aEventResultArgs =
              new BankInfoRequestEventArgs(aEventArgs.UserState as string);

            // Records exactly one outcome: cancellation, the transport error's message, or the
            // parsed reply.
            if (aEventArgs.Cancelled)
            {
                aEventResultArgs.SetCancelled(true);
            }
            else if (aEventArgs.Error != null)
            {
                aEventResultArgs.SetErrorMessage(aEventArgs.Error.Message);
            }
            else
            {
                _ProcessResponse(aEventArgs.Request, aEventResultArgs);
            }

            OnRequestCompleted(aEventResultArgs);
        }

        /// <summary>
        /// Reads only direct children of the root element. The result ends in one of three states:
        /// BankInfo filled, BankInfo null with no error when the reply names no bank, or
        /// ErrorMessage set when anything throws.
        /// </summary>
        private static void _ProcessResponse(HttpRequest aRequest, BankInfoRequestEventArgs aResult)
        {
            string sBankCode = aResult.BankCode;
            try
            {
                MemoryStream aMemoryStream = new MemoryStream(aRequest.ResponseData);
                XmlDocument aXmlDoc = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities.
                aXmlDoc.XmlResolver = null;
                aXmlDoc.Load(aMemoryStream);
                aMemoryStream.Close();

                XmlElement xmlResponse = aXmlDoc.DocumentElement;

                string c_tagBankName = _GetElementString(xmlResponse, "bankName");
                string c_tagBIC = _GetElementString(xmlResponse, "bic");

                SepaBankInfo aBankInfo = null;

                if (!String.IsNullOrEmpty(c_tagBankName))
                {
                    // Only leading '!' characters are removed, so "!!Example Bank" becomes
                    // "Example Bank"; a '!' elsewhere in the name stays.
                    c_tagBankName = c_tagBankName.TrimStart(new char[] { '!' });

                    // The country code is always "DE", whatever the reply contains.
                    aBankInfo = new SepaBankInfo("DE", sBankCode, SepaBIC.TryCapture(c_tagBIC), c_tagBankName);
                    aBankInfo.SetAttribute("EbicsHostID", _GetElementString(xmlResponse, "ebicsHostID"));
                    aBankInfo.SetAttribute("EbicsHostURL", _GetElementString(xmlResponse, "ebicsHostUrl"));

                    // hostName, url and bankCode are stored only when present. The Ebics, label
                    // and advice attributes are passed to SetAttribute even when they are null.
                    string sFinCommAddressTCP = _GetElementString(xmlResponse, "hostName");
                    if (sFinCommAddressTCP != null)
                        aBankInfo.SetAttribute("FinCommAddressTCP", sFinCommAddressTCP);

                    string sFinCommAddressHTTP = _GetElementString(xmlResponse, "url");
                    if (sFinCommAddressHTTP != null)
                        aBankInfo.SetAttribute("FinCommAddressHTTP", sFinCommAddressHTTP);

                    string sFinUseBankCode = _GetElementString(xmlResponse, "bankCode");
                    // Set only when the reply names a different code. A request for "10000000"
                    // answered with "20000000" stores "20000000"; an identical code stores
                    // nothing.
                    if (sFinUseBankCode != null && sFinUseBankCode != sBankCode)
                        aBankInfo.SetAttribute("FinUseBankCode", sFinUseBankCode);

                    aBankInfo.SetAttribute("FinUserLabel", _GetElementString(xmlResponse, "userLabel"));
                    aBankInfo.SetAttribute("FinCustLabel", _GetElementString(xmlResponse, "custLabel"));

                    aBankInfo.SetAttribute("FinAdvice", _GetElementString(xmlResponse, "adviceText"));
                }

                aResult.SetBankInfo(aBankInfo);
            }
            catch (Exception x)
            {
                // This catch also covers a null ResponseData, for which the MemoryStream
                // constructor throws ArgumentNullException. SetBankInfo is skipped on this path,
                // so BankInfo stays null.
                aResult.SetErrorMessage(x.Message);
            }
        }

        #endregion

        private static string _GetElementString(XmlElement xmlParent, string sTag)
        {
            // The XmlNode indexer returns the first direct child element with that name, or null
            // if there is none.
            XmlElement xmlElement = xmlParent[sTag];
            if (xmlElement == null) return null;

            string sValue = xmlElement.InnerText.Trim();
            // A whitespace-only element counts as missing, so callers only ever see null or a
            // trimmed, non-empty value.
            if (sValue == "") return null;

            return sValue;
        }
        /// <summary>
        /// Subclasses can override this to act on each result before or instead of raising the
        /// event.
        /// </summary>
        protected virtual void OnRequestCompleted(BankInfoRequestEventArgs e)
        {
            if (RequestCompleted != null)
            {
                RequestCompleted(this, e);
            }
        }

        private HttpRequest _BuildRequest(string sBankCode, string sProductID)
        {
            // Setting UriBuilder.Query below replaces any query string already in the URL, so only
            // these three parameters are sent.
            UrlQueryParams aQueryParams = new UrlQueryParams();
            aQueryParams.Add("bankCode", sBankCode);
            aQueryParams.Add("format", "XML");
            aQueryParams.Add("productId", sProductID);

            UriBuilder aUri = new UriBuilder(m_sURL);
            aUri.Query = aQueryParams.ToString();

            return new HttpRequest(aUri.Uri.ToString(), "GET");
        }
        private void _ProduceHttpClient()
        {
            // Any previous client is dropped first, which cancels a request that is still pending.
            _DisregardHttpClient();
            m_aHttpClient = new HttpClient();
            m_aHttpClient.ContentEncoding = System.Text.Encoding.UTF8;
            m_aHttpClient.HttpSendRequestCompleted += HttpClient_HttpSendRequestCompleted;
        }
        private void _DisregardHttpClient()
        {
            if (m_aHttpClient != null)
            {
                // The handler is removed before CancelAsync, so the cancellation cannot raise
                // RequestCompleted through this instance.
                m_aHttpClient.HttpSendRequestCompleted -= HttpClient_HttpSendRequestCompleted;
                m_aHttpClient.CancelAsync();
                m_aHttpClient = null;
            }
        }
    }
}
