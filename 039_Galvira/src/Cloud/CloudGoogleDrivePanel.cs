/*
 * Provides the Google Drive counterpart of the Dropbox panel: a form that shows whether the wallet
 * is linked and lets the user authorize or remove the link. OnFormFillIn must run after
 * OnFormCreate, because it binds the CloudGoogleDrive, hooks its StateChanged and immediately
 * repaints the controls created there. The action button hands the authorization URL and redirect
 * endpoint to the subclass's OnStartAuthorization. The subclass feeds the callback URL back
 * through FinishAuthorization, and the resulting state change refreshes the display. Read-out and
 * delete both call WalletManager.ConnectCloud, with the drive or with null respectively.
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
	public abstract class CloudGoogleDrivePanel
			: FormPanelImpl
	{
		public CloudGoogleDrivePanel(WalletManager aWalletManager)
		{
			m_aWalletManager = aWalletManager;

			// The context taken here is the one used later to marshal state changes, so
			// construction belongs on the UI thread.
			_Init();
		}


		protected abstract void OnStartAuthorization(string sAuthURL, string sRedirectURL);


		private void _Init()
		{
			m_aUIContext = SynchronizationContext.Current;
		}
		

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("CloudGoogleDrivePanel_Title");

			AddHeader(Txt.Get("CloudGoogleDrivePanel_Heading"));

			AddSmallText(Txt.Get("CloudGoogleDrivePanel_Description"));


			m_aActionStaticComp = AddStaticComponent(string.Empty, string.Empty);

			m_aActionButtonComp = AddButtonComponent(string.Empty, string.Empty);
			m_aActionButtonComp.Click += new EventHandler(ActionButtonComp_Click);


			AddHeader(Txt.Get("CloudGoogleDrivePanel_DeleteHeader"));

			AddSmallText(Txt.Get("CloudGoogleDrivePanel_DeleteDescription"));

			m_aDeleteButtonComp = AddButtonComponent(string.Empty, Txt.Get("CloudGoogleDrivePanel_DeleteButton"));
			m_aDeleteButtonComp.Click += new EventHandler(DeleteButtonComp_Click);
		}


		protected override void OnFormDestroy()
		{
			if (m_aGoogleCloudDrive != null)
			{
				// Unsubscribes with an equal delegate so the drive object no longer holds a
				// reference to this panel, and clears the field.
				m_aGoogleCloudDrive.StateChanged -= new EventHandler(GoogleDrive_StateChanged);
				m_aGoogleCloudDrive = null;
			}

			base.OnFormDestroy();
		}


		protected override void OnFormFillIn(object aObject)
		{
			m_aGoogleCloudDrive = (CloudGoogleDrive)aObject;

			m_aGoogleCloudDrive.StateChanged += new EventHandler(GoogleDrive_StateChanged);


			_UpdateState();
		}


		protected override void OnFormReadOut(object aObject)
		{
			CloudGoogleDrive aGoogleDrive = (CloudGoogleDrive)aObject;

			// Uses the object passed in for read-out rather than m_aGoogleCloudDrive.
			m_aWalletManager.ConnectCloud(aGoogleDrive, true);
        }

		protected bool FinishAuthorization(string sFinishURL)
		{
			// Needs OnFormFillIn to have run first, since it dereferences the bound drive; the
			// result comes straight from the drive's callback processing.
			return m_aGoogleCloudDrive.ProcessGoogleDriveCallbackUrl(sFinishURL);
		}


		private void GoogleDrive_StateChanged(object sender, EventArgs e)
		{
			// When called off the UI thread, the refresh is sent synchronously to the captured
			// context so controls are touched only there; otherwise, including when no context was
			// captured, it runs inline.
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
			string sAuthURL = m_aGoogleCloudDrive.BuildAuthorizationUrl();

			try
			{
				// Exceptions thrown by the subclass while opening the authorization page are
				// swallowed, so the click handler always returns normally.
				OnStartAuthorization(sAuthURL, m_aGoogleCloudDrive.RedirectionEndpoint);
			}
			catch {}
		}


		private void DeleteButtonComp_Click(object sender, EventArgs e)
		{
			ShowConfirm(Txt.Get("CloudGoogleDrivePanel_Title"),
						Txt.Get("CloudGoogleDrivePanel_ConfirmDelete"),
						delegate()
						{
							// Order after confirmation: delete the stored token, tell the manager
							// there is no cloud, then cancel the form.
							m_aGoogleCloudDrive.DeleteToken();

							m_aWalletManager.ConnectCloud(null, true);

							FormCancel();
						},
						null);
        }


		private void _UpdateState()
		{
			// Any state other than Authorized is treated as not linked, which disables deletion.
			if (m_aGoogleCloudDrive.State == CloudState.Authorized)
			{
				m_aActionStaticComp.IconName = "status_success";
				m_aActionStaticComp.Text     = Txt.Get("CloudGoogleDrivePanel_Status_Authorized");

				m_aActionButtonComp.Caption  = Txt.Get("CloudGoogleDrivePanel_Action_ReEstablish");

				m_aDeleteButtonComp.Enabled = true;
			}
			else
			{
				m_aActionStaticComp.IconName = "status_info";
				m_aActionStaticComp.Text     = Txt.Get("CloudGoogleDrivePanel_Status_Null");

				m_aActionButtonComp.Caption  = Txt.Get("CloudGoogleDrivePanel_Action_Establish");

				m_aDeleteButtonComp.Enabled = false;
			}
		}


		private CloudGoogleDrive     m_aGoogleCloudDrive;
		private FormStaticComponent  m_aActionStaticComp;
		private FormButtonComponent  m_aActionButtonComp;
		private FormButtonComponent  m_aDeleteButtonComp;
		private SynchronizationContext
									 m_aUIContext = null;
		private WalletManager		 m_aWalletManager;
	}
}
