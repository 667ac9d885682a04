/*
 * Form panel that edits the WebDAV connection settings of a CloudWebDAV object. OnFormCreate
 * builds the controls and wires their events. OnFormFillIn restores the last chosen provider from
 * settings and copies the cloud's URL, credentials and SSL flag into the controls. OnFormValidate
 * accepts only absolute http or https URLs, and OnFormReadOut saves the provider, stores the
 * credentials on the cloud and hands it to the callback. Choosing a different provider resets the
 * fields to that provider's defaults, and the delete button clears the credentials and asks the
 * callback to remove the service.
 */
using System;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Interweb;
using Galvira.Json;


namespace Galvira.Cloud
{
	// ==========================================================================
	//	Interface
	// ==========================================================================
	public class CloudWebDAVPanel : FormPanelImpl
	{
		/// <summary>
		/// Gets the cloud to connect on read-out and the removal request after a confirmed delete.
		/// </summary>
		private ICloudPanelCallback			m_aCallback;

		// UI Elements
		private FormSelectorComponent	m_aProviderSelector;

		private FormTextComponent		m_aUrlTextCtrl;
		private FormStaticComponent		m_aNonHttpsDisclaimer;
		private FormTextComponent		m_aUserNameTextCtrl;
		private FormPasswordComponent	m_aPasswordTextCtrl;

		private FormCheckBoxComponent	m_aIgnoreSslCheckBoxCtrl;
		private FormStaticComponent		m_aIgnoreSslDisclaimer;

		private FormButtonComponent		m_aDeleteButtonCtrl;

		/// <summary>
		/// ID of the provider the fields currently reflect; selection compares against it so
		/// re-picking the same provider keeps typed values, and read-out saves it to settings.
		/// </summary>
		private string					m_sCurrentProviderID;


		// --------------------------------------------------------------------------
		//	Constructor
		// --------------------------------------------------------------------------
		public CloudWebDAVPanel(ICloudPanelCallback aCallback)
		{
			// Only the callback is kept here; the controls exist only after OnFormCreate.
			m_aCallback = aCallback;
		}


		#region Panel User Interface
		// --------------------------------------------------------------------------
		//	Object Instantiation
		// --------------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			FormTitle = "WebDAV";

			AddHeader(Txt.Get("CloudWebDAVPanel_Heading"));
			AddSmallText(Txt.Get("CloudWebDAVPanel_Description"));

			m_aProviderSelector = AddSelectorComponent(Txt.Get("CloudWebDAVPanel_DefinedSetups"));
			m_aProviderSelector.SetObjects(WebDAVProvider.Provider);
			m_aProviderSelector.Mandatory = true;

			m_aUrlTextCtrl = AddTextComponent(Txt.Get("CloudWebDAVPanel_UrlLabel"), FormTextInputMode.Url);
			m_aUrlTextCtrl.Mandatory = true;
			m_aNonHttpsDisclaimer = AddStaticComponent(string.Empty, Txt.Get("CloudWebDAVPanel_NonHttpsDisclaimer"));
			m_aNonHttpsDisclaimer.IconName = "status_fail";
			m_aUserNameTextCtrl = AddTextComponent(Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel"));
			m_aPasswordTextCtrl = AddPasswordComponent(Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel"));

			// When checked, the cloud's IgnoreSsl flag is set, and the warning below stays
			// visible.
			m_aIgnoreSslCheckBoxCtrl = AddCheckBoxComponent(string.Empty, Txt.Get("CloudWebDAVPanel_CheckCertTitle"));
			m_aIgnoreSslDisclaimer = AddStaticComponent(string.Empty, Txt.Get("CloudWebDAVPanel_IgnoreSslDisclaimer"));
			m_aIgnoreSslDisclaimer.IconName = "status_fail";

			AddHeader(Txt.Get("CloudWebDAVPanel_DeleteHeader"));
			AddSmallText(Txt.Get("CloudWebDAVPanel_DeleteDescription"));

			m_aDeleteButtonCtrl = AddButtonComponent(string.Empty, Txt.Get("CloudWebDAVPanel_DeleteButton"));

			// Register for events
			m_aProviderSelector.ItemSelected      += ProviderSpinnerCtrl_ItemSelected;
			m_aUrlTextCtrl.TextChanged            += UrlTextCtrl_TextChanged;
			m_aIgnoreSslCheckBoxCtrl.CheckedChanged += IgnoreSslCheckBoxCtrl_CheckedChanged;
			// Handlers are attached after every control exists, since they read and write several
			// controls.
			m_aDeleteButtonCtrl.Click             += DeleteButtonCtrl_Click;
		}

		// --------------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			CloudWebDAV	aCloud = (CloudWebDAV)aObject;

			// Falls back to "userdefined" when no provider was saved; _AdjustToProvider also
			// handles a null provider by using default labels.
			m_sCurrentProviderID = App.Singleton.Settings.GetValue("CloudWebDAVForm_Provider") ?? "userdefined";
			WebDAVProvider aProvider = WebDAVProvider.Find(m_sCurrentProviderID);
			// The current ID is set first, so if selecting the object raises ItemSelected, the
			// handler sees no change and leaves the fields alone.
			_AdjustToProvider(aProvider);
			m_aProviderSelector.SelectedObject = aProvider;

			// Redo data input controls from the Cloud
			m_aUrlTextCtrl.Text = aCloud.URL;
			m_aUserNameTextCtrl.Text = aCloud.UserName;
			m_aPasswordTextCtrl.Text = aCloud.Password;
			// The cloud's stored flag overwrites whatever _AdjustToProvider set, even for a
			// provider with a fixed SSL setting.
			m_aIgnoreSslCheckBoxCtrl.Checked = aCloud.IgnoreSsl;

			// Brings both warnings in line with the values just loaded.
			_UpdateDisclaimers();
		}

		// --------------------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			 CloudWebDAV aCloud = (CloudWebDAV)aObject;

			string sUrl       = m_aUrlTextCtrl.Text;
			string sUserName  = m_aUserNameTextCtrl.Text;
			string sPassword  = m_aPasswordTextCtrl.Text;
			bool   bIgnoreSsl = m_aIgnoreSslCheckBoxCtrl.Checked;
			// Null only if neither fill-in nor a selection ran; then the saved setting is left
			// unchanged.
			string sProvider = m_sCurrentProviderID;
			if (sProvider != null)
			{
				App.Singleton.Settings.SetValue("CloudWebDAVForm_Provider", sProvider);
			}

			// Credentials are stored before the callback connects, so the connection uses the new
			// values.
			aCloud.StoreCredentials(sUrl, sUserName, sPassword, bIgnoreSsl);

			m_aCallback.ConnectCloudService(aCloud);
		}

		// --------------------------------------------------------------------------
		protected override string OnFormValidate(object aObject)
		{
			string sURL = m_aUrlTextCtrl.Text;
			Uri aUri;
			try {
				aUri = new Uri(sURL);
				if (aUri.Scheme != Uri.UriSchemeHttps && aUri.Scheme != Uri.UriSchemeHttp) {
					return Txt.Get("CloudWebDAVPanel_InvalidURL");
				}
			} catch {
				return Txt.Get("CloudWebDAVPanel_InvalidURL");
			}

			// Null signals that the form is valid.
			return null;
		}

		#endregion


		#region Event handling
		// --------------------------------------------------------------------------
		private void ProviderSpinnerCtrl_ItemSelected(object sender, EventArgs e)
		{
			WebDAVProvider aProvider = m_aProviderSelector.SelectedObject as WebDAVProvider;
			// Only a real change of provider resets the fields.
			if (aProvider != null && aProvider.ID != m_sCurrentProviderID)
			{
				m_sCurrentProviderID = aProvider.ID;
				_AdjustToProvider(aProvider);

				// Reset text fields
				m_aUrlTextCtrl.Text = aProvider.URL;
				m_aUserNameTextCtrl.Text = null;
				m_aPasswordTextCtrl.Text = null;
				// A fixed provider keeps the default _AdjustToProvider set; otherwise unchecked.
				m_aIgnoreSslCheckBoxCtrl.Checked = aProvider.IgnoreSslFixed && aProvider.IgnoreSslDefault;
			}
		}

		// --------------------------------------------------------------------------
		private void UrlTextCtrl_TextChanged(object sender, EventArgs e)
		{
			_UpdateDisclaimers();
		}

		// --------------------------------------------------------------------------
		private void IgnoreSslCheckBoxCtrl_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateDisclaimers();
		}

		// --------------------------------------------------------------------------
		//	DeleteButtonCtrl_Click
		// --------------------------------------------------------------------------
		private void DeleteButtonCtrl_Click(object sender, EventArgs e)
		{
			ShowConfirm("WebDAV", Txt.Get("CloudWebDAVPanel_ConfirmDelete"), () =>
			{
				CloudWebDAV aCloud = (CloudWebDAV)FormObject;
				// Clears URL, user name and password and turns IgnoreSsl off before the service is
				// removed.
				aCloud.StoreCredentials(null, null, null, false);

				m_aCallback.RemoveCloudService();

				FormCancel();
			});
		}
		#endregion


		#region Helpers

		// --------------------------------------------------------------------------
		private void _UpdateDisclaimers()
		{
			m_aNonHttpsDisclaimer.Visible =
					m_aUrlTextCtrl.TextLength >= 6 &&
					!m_aUrlTextCtrl.Text.StartsWith("https:");

			// Shown whenever the box is checked, including when a provider forces it.
			m_aIgnoreSslDisclaimer.Visible = m_aIgnoreSslCheckBoxCtrl.Checked;
		}
		// --------------------------------------------------------------------------
		private void _AdjustToProvider(WebDAVProvider aProvider)
		{
			if (aProvider != null)
			{
				m_aUserNameTextCtrl.Label      = aProvider.UserNameLabel ?? Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel");
				m_aPasswordTextCtrl.Label      = aProvider.PasswordLabel ?? Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel");

				// A provider with a fixed SSL setting locks the box and forces its default value.
				m_aIgnoreSslCheckBoxCtrl.Enabled = !aProvider.IgnoreSslFixed;
				if (aProvider.IgnoreSslFixed)
				{
					m_aIgnoreSslCheckBoxCtrl.Checked = aProvider.IgnoreSslDefault;
				}
			}
			else
			{
				// With no provider, default labels apply and the box is unlocked, but its checked
				// state is left as it was.
				m_aUserNameTextCtrl.Label      = Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel");
				m_aPasswordTextCtrl.Label      = Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel");

				m_aIgnoreSslCheckBoxCtrl.Enabled = true;
			}
		}

		#endregion
	}
}
