/*
 * Builds the Dropbox service from the app manifest. It counts as supported when the Dropbox
 * parameter is present, and CreateService reads that parameter through the encrypted accessor,
 * expecting a client identifier and client secret joined by '&'. Authorization uses the copy-paste
 * OAuth panel.
 */
using System;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.Cloud
{
    //-------------------------------------------------------------------------
    class CloudDropboxFactory : ICloudFactory
    {
        //---Properties---
        public string Name { get { return "Dropbox"; } }

        public bool IsSupported
        {
            get
            {
                // Only the presence of the parameter is checked here; a malformed value still
                // reports supported while CreateService returns null.
                return !String.IsNullOrEmpty(App.Singleton.Manifest.GetAppParameter(MANIFEST_DROPBOX));
            }
        }


        //---Instance methods---
        public ICloudService CreateService()
        {
            CloudDropbox oNewCloud = null;
            string sParam = App.Singleton.Manifest.GetEncryptedAppParameter(MANIFEST_DROPBOX);
            if (!String.IsNullOrEmpty(sParam))
            {
                // Manifest parameter must include client identifier and client secret
                var asDropboxParams = sParam.Split('&');
                // Exactly two parts are accepted: "abc&xyz" gives identifier abc and secret xyz,
                // while a value with no '&' or with two of them yields null.
                if ((asDropboxParams != null) && (asDropboxParams.Length == 2))
                {
                    string sClientIdentifier = asDropboxParams[0];
                    string sClientSecret = asDropboxParams[1];
                    oNewCloud = new CloudDropbox(sClientIdentifier, sClientSecret);
                }
            }
            return oNewCloud;
        }

        public FormPanel CreatePanel(ICloudPanelCallback aCallback)
        {
            return new CloudOAuthPanel(aCallback, CloudOAuthPanel.OAuthSubmissionType.CopyPaste);
        }


        //---Constructor---
        public CloudDropboxFactory()
        {
        }


        //---Constants---
        private const string MANIFEST_DROPBOX = "WalletManager_Dropbox";
    }
}
