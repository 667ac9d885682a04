/*
 * Registers OneDrive with the cloud layer. The service is offered when the app manifest holds a
 * non-empty OneDrive parameter. A service is built from the encrypted form of that parameter,
 * split at '&' into a client identifier and a redirect URL.
 */
using System;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Cloud;

namespace Galvira.Cloud
{
    /// <summary>
    /// Factory class that creates cloud services for the CloudOneDrive service.
    /// </summary>
    class CloudOneDriveFactory : ICloudFactory
    {
        const string MANIFEST_ONEDRIVE = "WalletManager_OneDrive";

        public string Name
        {
            get
            {
                return CloudOneDrive.SERVICENAME;
            }
        }

        public bool IsSupported
        {
            get
            {
                // Checks only the plain parameter, so CreateService can still return null.
                return !string.IsNullOrEmpty(App.Singleton.Manifest.GetAppParameter(MANIFEST_ONEDRIVE));
            }
        }

        public ICloudService CreateService()
        {
            CloudOneDrive aService = null;
            string sOneDrive = App.Singleton.Manifest.GetEncryptedAppParameter(MANIFEST_ONEDRIVE);
            if (!string.IsNullOrEmpty(sOneDrive))
            {
                // For example, "a&b" gives the client identifier "a" and the redirect URL "b"; a
                // value without '&' yields no service.
                string[] aOneDrive = sOneDrive.Split('&');
                if (aOneDrive != null && aOneDrive.Length > 1)
                {
                    string sClientIdentifier = aOneDrive[ 0 ];
                    string sRedirectUrl = aOneDrive[ 1 ];
                    // No client secret is passed; the profile relies on PKCE.
                    aService = new CloudOneDrive(sClientIdentifier, null, sRedirectUrl);
                }
            }
            return aService;
        }

        public FormPanel CreatePanel(ICloudPanelCallback aCallback)
        {
            // The user copies the authorization result and pastes it back into the panel.
            return new CloudOAuthPanel(aCallback, CloudOAuthPanel.OAuthSubmissionType.CopyPaste);
        }
        
    } // class CloudOneDriveFactory
} // namespace Galvira.Cloud
