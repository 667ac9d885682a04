/*
 * Settings form for a WebDAV connection. The user picks a predefined provider or the user-defined
 * setup, edits URL, user name, password and the ignore-SSL option, and sees warnings for non-HTTPS
 * URLs and a checked ignore-SSL box. OnFormFillIn loads the values from a CloudWebDAV and the
 * remembered provider ID. OnFormValidate accepts only http or https URLs. OnFormReadOut saves
 * through StoreCredentials and hands the service to the callback.
 */
using System;
using Galvira.Forms;

namespace Galvira.Cloud
{

//---------------------------------------------------------------------------

public class CloudWebDAVPanel : FormPanelImpl
    {
    private ICloudPanelCallback m_aCallback;
    private FormSelectorComponent m_aProviderSelector;
    private FormTextComponent m_aUrlTextCtrl;
    private FormStaticComponent m_aNonHttpsDisclaimer;
    private FormTextComponent m_aUserNameTextCtrl;
    private FormPasswordComponent m_aPasswordTextCtrl;
    private FormCheckBoxComponent m_aIgnoreSslCheckBoxCtrl;
    private FormStaticComponent m_aIgnoreSslDisclaimer;
    private FormButtonComponent m_aDeleteButtonCtrl;

    /// <summary>
    /// Kept so that re-selecting the current entry does not reset the fields, and saved on read-out
    /// under 'CloudWebDAVForm_Provider'.
    /// </summary>
    private string m_sCurrentProviderID;


    public CloudWebDAVPanel(ICloudPanelCallback aCallback)
    {
        m_aCallback = aCallback;
    }


    /// <summary>
    /// Handlers are attached last, after every field they touch exists.
    /// </summary>
    protected override void OnFormCreate()
    {
        this.FormTitle = "WebDAV";

        AddHeader(Txt.Get("CloudWebDAVPanel_Heading"));
        AddSmallText(Txt.Get("CloudWebDAVPanel_Description"));

        m_aProviderSelector = AddSelectorComponent(Txt.Get("CloudWebDAVPanel_DefinedSetups"));
        m_aProviderSelector.SetObjects(WebDAVProvider.Provider);
        m_aProviderSelector.Mandatory = true;

        m_aUrlTextCtrl = AddTextComponent(Txt.Get("CloudWebDAVPanel_UrlLabel"), FormTextInputMode.Uri);
        m_aUrlTextCtrl.Mandatory = true;

        m_aNonHttpsDisclaimer = AddStaticComponent(string.Empty, Txt.Get("CloudWebDAVPanel_NonHttpsDisclaimer"));
        m_aNonHttpsDisclaimer.IconName = "status_fail";

        m_aUserNameTextCtrl = AddTextComponent(Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel"), FormTextInputMode.ASCII);
        m_aPasswordTextCtrl = AddPasswordComponent(Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel"));

        m_aIgnoreSslCheckBoxCtrl = AddCheckBoxComponent(string.Empty, Txt.Get("CloudWebDAVPanel_CheckCertTitle"));

        m_aIgnoreSslDisclaimer = AddStaticComponent(string.Empty, Txt.Get("CloudWebDAVPanel_IgnoreSslDisclaimer"));
        m_aIgnoreSslDisclaimer.IconName = "status_fail";

        AddHeader(Txt.Get("CloudWebDAVPanel_DeleteHeader"));
        AddSmallText(Txt.Get("CloudWebDAVPanel_DeleteDescription"));

        m_aDeleteButtonCtrl = AddButtonComponent(string.Empty, Txt.Get("CloudWebDAVPanel_DeleteButton"));

        m_aProviderSelector.ItemSelected += ProviderSpinnerCtrl_ItemSelected;
        m_aUrlTextCtrl.TextChanged += UrlTextCtrl_TextChanged;
        m_aIgnoreSslCheckBoxCtrl.CheckedChanged += IgnoreSslCheckBoxCtrl_CheckedChanged;
        m_aDeleteButtonCtrl.Click += DeleteButtonCtrl_Click;
    }

    protected override void OnFormFillIn(object aObject)
    {
        var aService = (CloudWebDAV)aObject;

        // Falls back to the user-defined entry when nothing was saved. An unknown saved ID makes
        // Find return null, which _AdjustToProvider handles with default labels.
        m_sCurrentProviderID = AppBase.App.Singleton.Settings.GetValue("CloudWebDAVForm_Provider") ?? WebDAVProvider.PROVIDERID_USERDEFINED;

        var aProvider = WebDAVProvider.Find(m_sCurrentProviderID);

        // Runs before the stored values are filled in, so the stored IgnoreSsl value below
        // overrides any provider default set here.
        _AdjustToProvider(aProvider);

        // m_sCurrentProviderID already matches, so if this raises ItemSelected the handler leaves
        // the fields alone.
        m_aProviderSelector.SelectedObject = aProvider;

        m_aUrlTextCtrl.Text = aService.URL;
        m_aUserNameTextCtrl.Text = aService.UserName;
        m_aPasswordTextCtrl.Text = aService.Password;
        m_aIgnoreSslCheckBoxCtrl.Checked = aService.IgnoreSsl;

        _UpdateDisclaimers();
    }

    /// <summary>
    /// Order matters: remember the provider, persist the credentials, then connect using them.
    /// </summary>
    protected override void OnFormReadOut(object aObject)
    {
        var aService = (CloudWebDAV)aObject;

        string sURL = m_aUrlTextCtrl.Text;
        string sUserName = m_aUserNameTextCtrl.Text;
        string sPassword = m_aPasswordTextCtrl.Text;
        bool fIgnoreSsl = m_aIgnoreSslCheckBoxCtrl.Checked;

        // Remember selected provider

        if (m_sCurrentProviderID != null)
            {
            AppBase.App.Singleton.Settings.SetValue("CloudWebDAVForm_Provider", m_sCurrentProviderID);
            }

        aService.StoreCredentials(sURL, sUserName, sPassword, fIgnoreSsl);

        m_aCallback.ConnectCloudService(aService);
    }

    protected override string OnFormValidate(object aObject)
    {
        string sURL = m_aUrlTextCtrl.Text;

        try
            {
            var aUri = new Uri(sURL);

            if (aUri.Scheme != Uri.UriSchemeHttps && aUri.Scheme != Uri.UriSchemeHttp)
                {
                return Txt.Get("CloudWebDAVPanel_InvalidURL");
                }
            }
        catch
            {
            return Txt.Get("CloudWebDAVPanel_InvalidURL");
            }

        return null;
    }

    /// <summary>
    /// Acts only when a different provider is chosen. It fills in the provider URL, clears the
    /// credentials, and checks ignore-SSL only when the provider both locks it and defaults it on.
    /// </summary>
    private void ProviderSpinnerCtrl_ItemSelected(object sender, EventArgs e)
    {
        var aProvider = (WebDAVProvider)m_aProviderSelector.SelectedObject;

        if (aProvider != null && aProvider.ID != m_sCurrentProviderID)
            {
            m_sCurrentProviderID = aProvider.ID;

            _AdjustToProvider(aProvider);

            m_aUrlTextCtrl.Text = aProvider.URL;
            m_aUserNameTextCtrl.Text = null;
            m_aPasswordTextCtrl.Text = null;
            m_aIgnoreSslCheckBoxCtrl.Checked = aProvider.IgnoreSslFixed && aProvider.IgnoreSslDefault;
            }
    }

    private void UrlTextCtrl_TextChanged(object sender, EventArgs e)
    {
        _UpdateDisclaimers();
    }

    private void IgnoreSslCheckBoxCtrl_CheckedChanged(object sender, EventArgs e)
    {
        _UpdateDisclaimers();
    }

    /// <summary>
    /// The confirmed action clears URL, user name, password and the SSL flag, which moves the
    /// service to Disposed. It then asks the callback to remove it and cancels the form.
    /// </summary>
    private void DeleteButtonCtrl_Click(object sender, EventArgs e)
    {
        ShowConfirm("WebDAV", Txt.Get("CloudWebDAVPanel_ConfirmDelete"),
            () =>
                {
                var aCloudService = (CloudWebDAV)this.FormObject;

                aCloudService.StoreCredentials(null, null, null, false);

                m_aCallback.RemoveCloudService();

                this.FormCancel();
                },
            null);
    }

    /// <summary>
    /// Below six characters the HTTPS warning stays hidden. From six on it shows unless the text
    /// starts with 'https:', case-sensitively, so 'http:/' shows it and 'https:' hides it.
    /// </summary>
    private void _UpdateDisclaimers()
    {
        m_aNonHttpsDisclaimer.Visible = m_aUrlTextCtrl.TextLength >= 6 && !m_aUrlTextCtrl.Text.StartsWith("https:");
        m_aIgnoreSslDisclaimer.Visible = m_aIgnoreSslCheckBoxCtrl.Checked;
    }

    /// <summary>
    /// When a provider is given, it sets labels from the provider or the defaults and locks the
    /// checkbox to the provider default if IgnoreSslFixed. With no provider the checkbox is
    /// unlocked but its value is left as it is.
    /// </summary>
    private void _AdjustToProvider(WebDAVProvider aProvider)
    {
        if (aProvider != null)
            {
            m_aUserNameTextCtrl.Label = aProvider.UserNameLabel ?? Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel");
            m_aPasswordTextCtrl.Label = aProvider.PasswordLabel ?? Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel");
            m_aIgnoreSslCheckBoxCtrl.Enabled = !aProvider.IgnoreSslFixed;
            if (aProvider.IgnoreSslFixed)
                {
                m_aIgnoreSslCheckBoxCtrl.Checked = aProvider.IgnoreSslDefault;
                }
            }
        else
            {
            m_aUserNameTextCtrl.Label = Txt.Get("CloudWebDAVPanel_DefaultUserNameLabel");
            m_aPasswordTextCtrl.Label = Txt.Get("CloudWebDAVPanel_DefaultPasswordLabel");
            m_aIgnoreSslCheckBoxCtrl.Enabled = true;
            }
    }
    }

//---------------------------------------------------------------------------

}
