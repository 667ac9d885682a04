using System;

namespace Galvira.Cloud
{
    /// <summary>
    /// List of user-preset providers for the CloudWebDAV service.
    /// </summary>
    public sealed class WebDAVProvider
    {
        /// <summary>
        /// The user-defined provider has no preset URL and no labels, and it is the only one whose
        /// SSL choice is not fixed.
        /// </summary>
        public const string PROVIDERID_USERDEFINED = "userdefined";

        /// <summary>
        /// List of all supported providers.
        /// </summary>
        public static readonly WebDAVProvider[] Provider =
        {
            // First is user-defined provider
            new WebDAVProvider(PROVIDERID_USERDEFINED,
                               Txt.Get("CloudWebDAVProvider_UserDefinedProviderName"),
                               null,
                               null,
                               null,
                               false,
                               false),

            // Provider presets listed in alphabetical order of provider name

            // https://hosting.1und1.de/help/1106501/
            new WebDAVProvider("1und1.de", 
                               "1&1 Online-Speicher Hosting",
                               "https://webdav.office.1und1.de/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://hilfe.1und1.de/mein_dsl_und_mobilfunk/online_speicher/das_duo_hde_synchronisieren.html
            new WebDAVProvider("1und2.de", 
                               "1&1 Online-Speicher DSL/Mobilfunk",
                               "https://sd2dav.1und1.de/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://www.box.com/resources/downloads/Brief-How-To_Using_WebDAV_with_box.pdf
            // "If using an email address with “+” sign in the address, replace x2b with “+”."
            new WebDAVProvider("box.com", 
                               "Box",
                               "https://dav.box.com/dav/",
                               "Email/Username",
                               "Password",
                               false,
                               true),

            // http://www.gedoplan.de/javablog/2011/07/nutzung-der-cloudme-webdav-schnittstelle-mit-java/
            new WebDAVProvider("cloudme.com", 
                               "CloudMe",
                               "https://webdav.cloudme.com/USERNAME/CloudDrive/Documents/",
                               "Username",
                               "Password",
                               false,
                               true),

            // https://www.driveonweb.de/tariffs.html - Private Pakete
            new WebDAVProvider("driveonweb.de", 
                               "DriveOnWeb",
                               "https://storage.driveonweb.de/probdav/",
                               null,
                               null,
                               false,
                               true),

            // https://service.gmx.net/de/cgi/g.fcgi/gmx/service-mediacenter/settings/upload
            // https://hilfe.gmx.net/mediacenter/synchronisation/webdav-beschreibung.html
            new WebDAVProvider("gmx.net", 
                               "GMX MediaCenter",
                               "https://webdav.mc.gmx.net/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://support.mydrive.ch/faq/access-mydrive/what-url-do-i-use-for-a-web-connection/
            // mydrive must be customized in /usr/local/etc/lighttpd/lighttpd.conf with:
            // server.http-parseopts = ( "url-path-2f-decode" => "disable" )
            new WebDAVProvider("mydrive.ch", 
                               "MyDrive",
                               "https://webdav.mydrive.ch/",
                               null,
                               null,
                               false,
                               true),

            // https://doc.owncloud.com/server/10.0/user_manual/files/access_webdav.html
            // Contains a placeholder for the users server name.
            new WebDAVProvider("owncloud", 
                               "ownCloud",
                               "https://YOURSERVER/owncloud/remote.php/webdav/",
                               null,
                               null,
                               false,
                               false),

            // https://www.pcloud.com/en/it/help-webdav.html
            // This is the access URL of the EU data region and used with EU accounts. 
            new WebDAVProvider("ewebdav.pcloud.com", 
                               "pCloud Datenregion Europa",
                               "https://ewebdav.pcloud.com/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://www.pcloud.com/en/it/help-webdav.html
            // This is the access URL of the US data region and used with US accounts. 
            new WebDAVProvider("webdav.pcloud.com", 
                               "pCloud Datenregion USA",
                               "https://webdav.pcloud.com/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://www.strato.de/faq/article/2654/Was-ist-HiDrive.html
            // https://www.strato.de/faq/cloud/so-verwenden-sie-den-online-speicher-mit-webdav/
            new WebDAVProvider("strato.de", 
                               "Strato HiDrive Media",
                               "https://webdav.hidrive.strato.com/users/USERNAME/",
                               null,
                               null,
                               false,
                               true),

            // https://www.telekom.de/hilfe/festnetz-internet/telekom-cloud/nutzung-cloud/webdav-clouduebertragung-167102
            // https://www.magentacloud.de/hilfe/cloud-uebertragung-via-webdav.html
            new WebDAVProvider("t-online.de", 
                               "Telekom MagentaCLOUD",
                               "https://magentacloud.de/remote.php/webdav/",
                               Txt.Get("CloudWebDAVProvider_UserNameLabel"),
                               null,
                               false,
                               true),

            // https://safesync.com/webdav-over-https-secure-webdav-ssl/
            new WebDAVProvider("safesync.com", 
                               "Trend Micro SafeSync",
                               "https://dav.safesync.com/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),

            // https://smartdrive.web.de/webdav-client/
            new WebDAVProvider("web.de", 
                               "WEB.DE Online-Speicher",
                               "https://webdav.smartdrive.web.de/",
                               Txt.Get("CloudWebDAVProvider_EMailAddressLabel"),
                               null,
                               false,
                               true),
        };

        private string m_sID;
        private string m_sName;
        private string m_sURL;
        private string m_sUserNameLabel;
        private string m_sPasswordLabel;
        private bool m_fIgnoreSslDefault;
        private bool m_fIgnoreSslFixed;


        /// <summary>
        /// Finds the provider with the given ID in the list of providers.
        /// </summary>
        /// <param name="sID">Identifier of the provider to find.</param>
        /// <returns>The found provider object or null if not found.</returns>
        public static WebDAVProvider Find(string sID)
        {
            int nIndex = FindIndex(sID);
            if (nIndex < 0)
            {
                return null;
            }

            return Provider[nIndex];
        }

        /// <summary>
        /// Finds the index of the provider with the given ID in the list of providers.
        /// </summary>
        /// <param name="sID">Identifier of the provider to find.</param>
        /// <returns>Index of the provider or -1 if not found.</returns>
        public static int FindIndex(string sID)
        {
            // The IDs are compared with ==, which is ordinal and case-sensitive; if two entries
            // share an ID, the first one wins.
            for (int i = 0; i != Provider.Length; i++)
            {
                if (Provider[i].ID == sID)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebDAVProvider(string sID, 
                              string sName, 
                              string sURL,
                              string sUserNameLabel = null,
                              string sPasswordLabel = null,
                              bool   fIgnoreSslDefault = false,
                              bool   fIgnoreSslFixed = true)
        {
            m_sID = sID;
            m_sName = sName;
            m_sURL = sURL;
            m_sUserNameLabel = sUserNameLabel;
            m_sPasswordLabel = sPasswordLabel;
            m_fIgnoreSslDefault = fIgnoreSslDefault;
            m_fIgnoreSslFixed = fIgnoreSslFixed;
        }


        /// <summary>
        /// Gets the unique ID of the provider.
        /// </summary>
        public string ID => m_sID;

        /// <summary>
        /// Gets the display name of the provider.
        /// </summary>
        public string Name => m_sName;

        /// <summary>
        /// Gets the base URL of the provider or null if the URL is not preset and must be entered by the user.
        /// </summary>
        public string URL => m_sURL;

        /// <summary>
        /// Gets the label for the user name or E-Mail address that must be entered by the user or null to use the default label.
        /// </summary>
        public string UserNameLabel => m_sUserNameLabel;

        /// <summary>
        /// Gets the label for the password that must be entered by the user or null to use the default label.
        /// </summary>
        public string PasswordLabel => m_sPasswordLabel;

        /// <summary>
        /// Gets a flag if SSL connection checking is disabled by default.
        /// </summary>
        public bool IgnoreSslDefault => m_fIgnoreSslDefault;

        /// <summary>
        /// Gets a flag if SSL connection checking and ignoring flag is fixed. User can not switch it.
        /// </summary>
        public bool IgnoreSslFixed => m_fIgnoreSslFixed;


        /// <summary>
        /// Override method.
        /// </summary>
        public override string ToString()
        {
            return m_sName;
        }
    }
}
