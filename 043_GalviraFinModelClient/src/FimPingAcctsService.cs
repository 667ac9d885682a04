using System;
using System.Linq;
using Galvira.Crypto;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Sepa;
using Galvira.SupaClient;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {
	/// <summary>Pings the <see cref="SupaEndpointPingAccts"/> endpoint when online operations were successful.</summary>
	public class FimPingAcctsService : IOnlineScriptCallback {
		#region Constants

		/// <summary>Name of the API key for accessing this service.</summary>
		private const string MANIFEST_APITOKEN = "FimPingAcctsService_ApiToken";
		/// <summary>Name of the value used for storing a permanent installation/instance id.</summary>
		private const string SETTING_APPINSTANCEID = "FimPingAcctsService_AppInstanceId";

		#endregion


		#region Install / Class members

		/// <summary>Gets a value indicating whether this service is available.</summary>
		public static bool IsAvailable {
			// The manifest value is only checked for being present; Install reads the encrypted
			// parameter instead.
			get {
				// if the manifest proides an API token, we can actually do ping-notifications
				string sManifestToken = App.Singleton.Manifest.GetValue(MANIFEST_APITOKEN);
				return !string.IsNullOrEmpty(sManifestToken);
			}
		}

		/// <summary>Provide a static install method to register the service with OnlineScript notifications.</summary>
		public static void Install() {
			// Removes any instance registered earlier, so calling Install again never adds a
			// duplicate callback.
			OnlineScript.Callbacks.RemoveAll(typeof(FimPingAcctsService));

			// if the manifest proides an API token, we can actually do ping-notifications
			string sManifestToken = App.Singleton.Manifest.GetEncryptedAppParameter(MANIFEST_APITOKEN);
			if (!string.IsNullOrEmpty(sManifestToken)) {
				FimPingAcctsService aService = new FimPingAcctsService(sManifestToken);
				OnlineScript.Callbacks.Add(aService);
			}
		}

		#endregion


		#region Fields

		/// <summary>
		/// Only these order types cause a ping.
		/// </summary>
		private static readonly OutboxOrderType[] g_vPingOrderTypes = new OutboxOrderType[] {
			OutboxOrderType.C52, OutboxOrderType.C53
		};

		/// <summary>For pinging.</summary>
		private SupaEndpointPingAccts m_aEndpointPingAccts;

		/// <summary>See <see cref="SETTING_APPINSTANCEID"/>.</summary>
		private string m_sAppInstanceId;

		#endregion


		#region Constructor

		/// <summary>
		/// Creating the service also creates and saves the persistent instance id if it is missing.
		/// </summary>
		public FimPingAcctsService(string sApiToken) {
			m_aEndpointPingAccts = new SupaEndpointPingAccts(sApiToken);

			// produce a permanent installation id
			m_sAppInstanceId = FimAppInstance.ProduceAppInstanceId(SETTING_APPINSTANCEID);
		}

		#endregion


		#region IOnlineScriptCallback

		/// <summary>Gets a description of the service for displaying in a user interface.</summary>
		public string DisplayName {
			get { return Txt.Get("FimPingAcctsService_DisplayName"); }
		}


		/// <summary>Called after an outgoing order has been sent.</summary>
		public void AfterSendOrder(OnlineScript aRunningScript, OnlineContact aContact, OutboxOrder aOrder) {
			// pinging only workds for EBICS at the moment
			if (aContact.Protocol != OnlineContactProtocol.EBICS) { return; }
			// pinging only works for orders that have been sent successfully or dispatched
			if (aOrder.State != OutboxOrderState.Succeeded && aOrder.State != OutboxOrderState.SucceededWarning
				&& aOrder.State != OutboxOrderState.SucceededInfo
				&& aOrder.State != OutboxOrderState.Received) { return; }
			// only ping for account-related orders
			if (!g_vPingOrderTypes.Contains(aOrder.OrderType)) { return; }
			// This cast relies on the protocol check above, which ensures the contact is EBICS.
			if (!((OnlineContactEbics) aContact).PushNotifications) { return; } // push notifications not enabled

			Acct aAcct = aOrder.OrderAcct;
			if (aAcct != null) {
				// Accounts without a valid IBAN are skipped without a ping.
				SepaIBAN aIban = SepaIBAN.TryCapture(aAcct.IBAN);
				if (!aIban.IsNull) {
					aRunningScript.DocketAppend(OnlineDocketIcon.None, Txt.Get("FimPingAcctsService_Progress"));
					
					// log api call in server
					SupaAppInstance aSupaAppInstance = new SupaAppInstance(m_sAppInstanceId, null, FimAppInstance.Current.ProductId,
						FimAppInstance.Current.ProductVer, App.Singleton.Settings.Language);
					// Each sent order produces one NEWORDER event for its account.
					SupaAcctEvent aSupaAcctEvent = new SupaAcctEvent("NEWORDER", aIban);
					SupaAcctEvent[] vSupaAcctEvent = new SupaAcctEvent[] { aSupaAcctEvent };
					SupaErrorResponse aErrorResponse = m_aEndpointPingAccts.PingAccts(aSupaAppInstance, vSupaAcctEvent);
					// A failed ping is only written to the docket and trace, so it never stops the
					// running script.
					if (!aErrorResponse.HttpSuccess) {
						aRunningScript.DocketAppend(OnlineDocketIcon.Error, aErrorResponse.Message ?? Txt.Get("FimPingAcctsService_Failed"));
						aRunningScript.TraceAppendLine(System.Diagnostics.TraceLevel.Error, aErrorResponse.Code);
						aRunningScript.TraceAppendLine(System.Diagnostics.TraceLevel.Error, aErrorResponse.Diagnostic);
					}
				}
			}
		}


		/// <summary>Called after an account statement has been downloaded.</summary>
		public void AfterDownloadStatement(OnlineScript aRunningScript, Acct aAcct, DateTime tFromDate) {
		}


		/// <summary>Called after all account statements have been downloaded and all orders have been processed.</summary>
		public void AfterSendReceive(OnlineScript aRunningScript, Acct[] vAccts, OnlineSendReceiveFlags nFlags) {
		}


		public void AfterSendReceiveAcct(OnlineScript aRunningScript, Acct aAcct, OnlineSendReceiveFlags nFlags) {
		}


		/// <summary>Called after a contact of type Ebics has been synchronised and saved in the database.</summary>
		public void AfterSynchroniseContact(OnlineScript aRunningScript, OnlineContact aContact, Acct[] vSyncAccts) {
		}


		/// <summary>Called after all orders for an account have been sent or processed.</summary>
		public void AfterSendOrders(OnlineScript aRunningScript, OutboxOrder[] vOrders) {
		}

		#endregion
	}


}
