/*
 * Registers the app instance and its eligible account IBANs with a remote endpoint for push
 * notifications. Create reads an encrypted API token from the app manifest and yields null when
 * none is configured. The constructor wraps that token in the endpoint and obtains an app instance
 * id under a fixed setting key. RegisterAccts collects the qualifying IBANs, skips the request
 * when the token and IBAN set match the last ones recorded, and otherwise records them and sends
 * one event per IBAN.
 */
using System.Collections.Generic;
using System.Linq;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.SupaClient;
using Galvira.Json;
using Galvira.Sepa;


namespace Galvira.FinModelClient
{
    /// <summary>
    /// Client service for registering app with accounts.
    /// </summary>
    /// 

    public class FimRegisterAcctsService
    {
        // private members
        //

        private const string MANIFEST_APITOKEN = "FimRegisterAcctsService_ApiToken";
        /// <summary>
        /// Key handed to FimAppInstance.ProduceAppInstanceId when the constructor obtains the
        /// instance id.
        /// </summary>
        private const string SETTING_APPINSTANCEID = "FimRegisterAcctsService_AppInstanceId";

        private SupaEndpointRegisterAccts m_aEndpointRegisterAccts;

        private string m_sAppInstanceId;
        /// <summary>
        /// Token and IBAN set recorded by the last non-skipped RegisterAccts call; they start as
        /// null and empty, so a first unforced call with a null token and no qualifying IBANs is
        /// treated as unchanged.
        /// </summary>
        private string m_sRegisteredPushNotificationToken;
        private SortedSet<SepaIBAN> m_vRegisteredIbans = new SortedSet<SepaIBAN>();

        //
        // constructors

        /// <summary>
        /// Creates FimRegisterAcctsService.
        /// </summary>

        public FimRegisterAcctsService(string sApiToken)
        {
            m_aEndpointRegisterAccts = new SupaEndpointRegisterAccts(sApiToken);
            m_sAppInstanceId = FimAppInstance.ProduceAppInstanceId(SETTING_APPINSTANCEID);
        }

        public static FimRegisterAcctsService Create()
        {
            string sApiToken = App.Singleton.Manifest.GetEncryptedAppParameter(MANIFEST_APITOKEN);
            // A null or empty token makes Create return null, so callers must check the result
            // before use.
            if (string.IsNullOrEmpty(sApiToken))
                return null;

            return new FimRegisterAcctsService(sApiToken);
        }

        //
        // public methods

        /// <summary>
        /// Register App and list of accounts for push notification.
        /// </summary>

        public SupaErrorResponse RegisterAccts(Galvira.FinModel.Model aModel, string sPushNotificationToken, bool fForce = false)
        {
            SortedSet<SepaIBAN> vIbans = new SortedSet<SepaIBAN>();

            foreach (Acct aAcct in aModel.Accts.GetAccts(AcctTypes.All, true, false, AcctFlags.None))
            {
                OnlineContact aContact = aAcct.Contact;
                SepaIBAN iban = SepaIBAN.TryCapture(aAcct.IBAN);

                // Only accounts with an approved contact, a parseable IBAN and PORT1 order support
                // qualify; the sorted set drops duplicate IBANs.
                if (aContact != null && !iban.IsNull
                    && aContact.IsApproved
                    && aAcct.SupportsOrder(OutboxOrderType.PORT1))
                {
                    vIbans.Add(iban);
                }
            }

            // Returns early without contacting the endpoint when nothing changed, unless fForce is
            // set.
            if (!fForce &&
                m_sRegisteredPushNotificationToken == sPushNotificationToken
                && m_vRegisteredIbans.SetEquals(vIbans))
            {
                return null;
            }

            // State is recorded before the request is sent, whatever its result, so a later
            // identical unforced call returns early; pass fForce to resend.
            m_sRegisteredPushNotificationToken = sPushNotificationToken;
            m_vRegisteredIbans = vIbans;

            SupaAppInstance aSupaAppInstance = new SupaAppInstance(
                m_sAppInstanceId,
                m_sRegisteredPushNotificationToken,
                FimAppInstance.Current.ProductId,
                FimAppInstance.Current.ProductVer,
                App.Singleton.Settings.Language);

            List<SupaAcctEvent> vEvents =  new List<SupaAcctEvent>();

            foreach (SepaIBAN iban in m_vRegisteredIbans)
            {
				// One NEWORDER event per IBAN, produced in the sorted set's order.
				SupaAcctEvent aEvent = new SupaAcctEvent("NEWORDER", iban);
                vEvents.Add(aEvent);
            }

            return m_aEndpointRegisterAccts.RegisterAccts(aSupaAppInstance, vEvents);
        }
    }
}
