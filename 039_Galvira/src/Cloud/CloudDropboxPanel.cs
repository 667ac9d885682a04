/*
 * Drives a form panel that lets the user link, re-link or remove the wallet's Dropbox connection.
 * OnFormCreate builds a status line, an action button and a delete button. OnFormFillIn then binds
 * the CloudDropbox, subscribes to its StateChanged and calls _UpdateState, which repaints those
 * controls from its State. The action button has the subclass open the authorization URL through
 * OnStartAuthorization, and the subclass later passes the returned URL to FinishAuthorization.
 * Both read-out and delete report the result to the WalletManager through ConnectCloud.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using System.Windows;

using Galvira.Json;
using Galvira.SubFS;
using Galvira.Forms;

using Json = Galvira.Json.Json;


namespace Galvira.Cloud
{
	public abstract class CloudDropboxPanel
			: FormPanelImpl
	{
		public CloudDropboxPanel(WalletManager aWalletManager)
		{
			m_aWalletManager = aWalletManager;

			// Captures the synchronization context of the constructing thread, so the panel must
			// be built on the UI thread for state changes to be marshalled back to it.
			_Init();
		}


		protected abstract void OnStartAuthorization(string sAuthURL, string sRedirectURL);


		private void _Init()
		{
			m_aUIContext = SynchronizationContext.Current;
		}
		

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("CloudDropboxPanel_Title");

			AddHeader(Txt.Get("CloudDropboxPanel_Heading"));

			AddSmallText(Txt.Get("CloudDropboxPanel_Description"));


			m_aActionStaticComp = AddStaticComponent(string.Empty, string.Empty);

			m_aActionButtonComp = AddButtonComponent(string.Empty, string.Empty);
			m_aActionButtonComp.Click += new EventHandler(ActionButtonComp_Click);


			AddHeader(Txt.Get("CloudDropboxPanel_DeleteHeader"));

			AddSmallText(Txt.Get("CloudDropboxPanel_DeleteDescription"));

			m_aDeleteButtonComp = AddButtonComponent(string.Empty, Txt.Get("CloudDropboxPanel_DeleteButton"));
			m_aDeleteButtonComp.Click += new EventHandler(DeleteButtonComp_Click);
		}


		protected override void OnFormDestroy()
		{
			if (m_aDropbox != null)
			{
				// A new delegate for the same method and instance compares equal, so this removes
				// the handler added in OnFormFillIn and stops the Dropbox object from calling into
				// a destroyed panel.
				m_aDropbox.StateChanged -= new EventHandler(Dropbox_StateChanged);
				m_aDropbox = null;
			}

			base.OnFormDestroy();
		}


		protected override void OnFormFillIn(object aObject)
		{
			// The components created in OnFormCreate must already exist, because _UpdateState
			// writes to them immediately below.
			m_aDropbox = (CloudDropbox)aObject;

			m_aDropbox.StateChanged += new EventHandler(Dropbox_StateChanged);


			_UpdateState();
		}


		protected override void OnFormReadOut(object aObject)
		{
			CloudDropbox aDropbox = (CloudDropbox)aObject;

			// Connects the object handed to read-out, not the field bound in OnFormFillIn.
			m_aWalletManager.ConnectCloud(aDropbox, true);
        }

		protected bool FinishAuthorization(string sFinishURL)
		{
			return m_aDropbox.ProcessDropboxCallbackUrl(sFinishURL);
		}


		private void Dropbox_StateChanged(object sender, EventArgs e)
		{
			// StateChanged may be raised on a worker thread; Send runs _UpdateState on the
			// captured UI context and blocks until it finishes. With no captured context, the
			// update runs on whatever thread raised the event.
			if (m_aUIContext != null && m_aUIContext != SynchronizationContext.Current)
			{
				m_aUIContext.Send
					(delegate(object x)
					{
						_UpdateState();
					},
					null);

				return;
			}


			_UpdateState();
		}


		private void ActionButtonComp_Click(object sender, EventArgs e)
		{
			string sAuthURL = m_aDropbox.BuildAuthorizationUrl();

			try
			{
				OnStartAuthorization(sAuthURL, m_aDropbox.RedirectionEndpoint);
			}
			catch {}
		}


		private void DeleteButtonComp_Click(object sender, EventArgs e)
		{
			ShowConfirm(Txt.Get("CloudDropboxPanel_Title"),
						Txt.Get("CloudDropboxPanel_ConfirmDelete"),
						delegate()
						{
							// Runs only after the user confirms. The token is removed first, the
							// manager then receives null as its cloud, and the form is cancelled
							// last.
							m_aDropbox.DeleteToken();

							m_aWalletManager.ConnectCloud(null, true);

							FormCancel();
						},
						null);
        }


		private void _UpdateState()
		{
			// Only Authorized counts as linked; any other state shows the info icon, the establish
			// caption and a disabled delete button.
			if (m_aDropbox.State == CloudState.Authorized)
			{
				m_aActionStaticComp.IconName = "status_success";
				m_aActionStaticComp.Text     = Txt.Get("CloudDropboxPanel_Status_Authorized");

				m_aActionButtonComp.Caption  = Txt.Get("CloudDropboxPanel_Action_ReEstablish");

				m_aDeleteButtonComp.Enabled = true;
			}
			else
			{
				m_aActionStaticComp.IconName = "status_info";
				m_aActionStaticComp.Text     = Txt.Get("CloudDropboxPanel_Status_Null");

				m_aActionButtonComp.Caption  = Txt.Get("CloudDropboxPanel_Action_Establish");

				m_aDeleteButtonComp.Enabled = false;
			}
		}


		private CloudDropbox         m_aDropbox;
		private FormStaticComponent  m_aActionStaticComp;
		private FormButtonComponent  m_aActionButtonComp;
		private FormButtonComponent  m_aDeleteButtonComp;
		private SynchronizationContext
									 m_aUIContext = null;
		
		private WalletManager		 m_aWalletManager;
	}
}
