/*
 * Supplies the macOS behaviour of App. Identity strings and version numbers come from the main
 * bundle's Info.plist, and storage locations come from Application Support and the shared group
 * container. Settings always wrap the standard user defaults. The clipboard and update helpers are
 * created on first use and then kept. Web and phone launches go through the workspace and report
 * false instead of throwing. Language setup follows the base rules, plus an adjustment for a
 * German region with English language.
 */
using System;
using System.Globalization;
using System.IO;
using AppKit;
using CoreFoundation;
using Foundation;

namespace Galvira.AppBase.Apple
    {
    public class AppImpl : App
        {
        private AppUpdate m_aUpdate;
        
        private AppClipboard m_aClipboard;

        /// <summary>
        /// Settings key under which the generated suffix of the device name is kept, so the name
        /// stays the same across launches.
        /// </summary>
        private const string APPINSTALLATIONID = "APPINSTALLATIONID";

        public override bool LaunchEMail(AppEmail aEmail)
            {
            return MacHelper.SendEmail(aEmail);
            }
        
        
        public override string Caption
            {
            // If the bundle lacks CFBundleDisplayName, the cast yields null and ToString throws.
            get { return ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleDisplayName"]).ToString(); }
            }


        protected override Guid GetAppInstanceGuid()
            {
            // The instance id lives in a file inside the app data folder. The first call writes a
            // new GUID there, and later calls parse it back. Writing fails if that folder does not
            // exist yet. Guid.Parse throws if the file content is not a GUID.
            string xPath = Path.Combine(this.AppDataPath, "AppInstanceId");
            Guid g;
            if (File.Exists(xPath))
                {
                g = Guid.Parse(File.ReadAllText(xPath));
                }
            else
                {
                g = Guid.NewGuid();
                var asAppInstanceId = g.ToString("D");
                File.WriteAllText(xPath, asAppInstanceId);
                }
            return g;
            }


        public override AppClipboard Clipboard
            {
            get
                {
                // Built on first access and reused afterwards. There is no locking, so two threads
                // racing here could each create one.
                if (m_aClipboard == null)
                    {
                    m_aClipboard = new AppClipboardImpl();
                    }
                return m_aClipboard;
                }
            }
            

        public override AppUpdate Update
            {
            get
                {
                if (m_aUpdate == null)
                    {
                    m_aUpdate = new AppUpdateImpl(this);
                    }
                return m_aUpdate;
                }
            }


        public override string AppCommandPath
            {
            get { return NSBundle.MainBundle.ExecutablePath; }
            }
        
        
        public override string AppBuild
            {
            get
                {
                // Combines the marketing version with the build number, for example "2.3" and
                // build 145 give "2.3 (145)".
                var asMainVersion = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]).ToString();
                return string.Format("{0} ({1})", asMainVersion, this.AppBuildNumber);
                }
            }


        public override int AppBuildNumber
            {
            // CFBundleVersion must be a plain integer. A value such as "145.1" makes int.Parse
            // throw.
            get { return int.Parse(((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleVersion"]).ToString()); }
            }


        public override string AppPath
            {
            get { return NSBundle.MainBundle.ResourcePath; }
            }
        
        
        protected override Version GetAppVersion()
            {
            // Version needs at least two parts, so a short version such as "2" throws here. For
            // "2.3" Build is -1, which Math.Max turns into 0, so build 145 gives 2.3.0.145.
            var vNumberPart = new Version(((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]).ToString());
            return new Version(vNumberPart.Major, vNumberPart.Minor, Math.Max(vNumberPart.Build, 0), this.AppBuildNumber);
            }


        public override void EstablishLanguageSettings(AppSettings aSettings)
            {
            // The mixed-locale fix reads CultureInfo.CurrentCulture, so it runs after the base
            // call and sees the culture as the base left it.
            base.EstablishLanguageSettings(aSettings);
            _FixMixedLocaleRegion();
            }


        protected override AppDeviceType GetDeviceType()
            {
            return AppDeviceType.Desktop;
            }


        public override bool AppSandboxed
            {
            get
                {
                // Sandboxing is detected only by whether this environment variable is set and
                // nonempty.
                return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APP_SANDBOX_CONTAINER_ID"));
                }
            }


        protected override AppUserInfo GetUserInfo()
            {
            string sFullUserName = NSProcessInfo_NSUserInformation.GetFullUserName(NSProcessInfo.ProcessInfo);
            return new AppUserInfo(NSProcessInfo_NSUserInformation.GetUserName(NSProcessInfo.ProcessInfo), sFullUserName);
            }


        protected override AppPlatform GetPlatform()
            {
            return AppPlatform.Mac;
            }
        

        protected override string GetPlatformVersion()
            {
            return NSProcessInfo.ProcessInfo.OperatingSystemVersion.ToString();
            }


        protected override string GetDeviceName()
            {
            // The suffix is generated once and stored in settings, so each later call returns the
            // same name, for example "macOS-" followed by that GUID.
            var asId = base.Settings.GetValue(APPINSTALLATIONID);
            if (asId == null)
                {
                asId = Guid.NewGuid().ToString();
                base.Settings.SetValue(APPINSTALLATIONID, asId);
                }
            return "macOS-" + asId;
            }
        
        
        protected override string GetAppDataPath()
            {
            // Under the sandbox, Application Support already resolves inside the app's own
            // container, so no subfolders are added. Otherwise the path becomes Application
            // Support/<publisher>/<base name>. The folder is not created here.
            string s = _GetDirectory(NSSearchPathDirectory.ApplicationSupportDirectory);
            if (!this.AppSandboxed)
                {
                s = Path.Combine(s, base.Manifest.AppPublisher);
                s = Path.Combine(s, base.Manifest.AppBaseName);
                }
            return s;
            }
        

        protected override string GetMyDocumentsPath()
            {
            return MacGroupContainer.DataFolderPath;
            }

        
        public override Stream OpenAsset(string sAssetName)
            {
            // The name is tried first as a file path, then as a bundle resource. A missing
            // resource gives a null path, so OpenRead throws and the method returns null. Any
            // other failure also returns null.
            try
                {
                if (File.Exists(sAssetName))
                    {
                    return File.OpenRead(sAssetName);                    
                    }
                
                return File.OpenRead(NSBundle.MainBundle.PathForResource(sAssetName, null));

                }
            catch
                {
                }
            return null;
            }

        
        public override IAppSettings CreateSettings(string sPublisher, string sBaseName, string sFileName)
            {
            // The publisher, base name and file name are not used. Every instance returned wraps
            // the same standard user defaults.
            return new AppSettingsApple();
            }
        

        public override bool LaunchWebPage(string sUrl)
            {
            // Returns false for blank input, for a string NSUrl rejects, or when the workspace
            // cannot open the link.
            if (string.IsNullOrWhiteSpace(sUrl))
                {
                return false;
                }
            try
                {
                var aUrl = new NSUrl(sUrl);
                return NSWorkspace.SharedWorkspace.OpenUrl(aUrl);
                }
            catch
                {
                }
            return false;
            }


        public override bool LaunchPhoneDialer(string sPhoneNumber)
            {
            if (string.IsNullOrWhiteSpace(sPhoneNumber))
                {
                return false;
                }
            try
                {
                // The number is used verbatim as the link text, so the caller must supply any
                // scheme the workspace needs to route it.
                var aUrl = new NSUrl(sPhoneNumber);
                return NSWorkspace.SharedWorkspace.OpenUrl(aUrl);
                }
            catch
                {
                return false;
                }
            }


        private static string _GetDirectory(NSSearchPathDirectory nDirectory)
            {
            // Takes the first user-domain match with the tilde expanded, or null when the system
            // reports none.
            var asFolders = NSSearchPath.GetDirectories(nDirectory,
                NSSearchPathDomain.User, true);
            if (asFolders == null || asFolders.Length == 0)
                {
                return null;
                }
            return asFolders[0];
            }


        private void _FixMixedLocaleRegion()
            {
            try
                {
                // When the region is Germany but the language is English, the culture switches to
                // de-DE, which carries German date order, separators and number formats. The month
                // names, day names and AM/PM text are then replaced with British English ones. Any
                // failure leaves the culture unchanged.
                string sRegionCode = NSLocale.CurrentLocale.CountryCode;
                string sLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                if ((sRegionCode == "DE") && (sLanguage == "en"))
                    {
                    var aGermanCulture = new CultureInfo("de-DE");
                    var aEnglishCulture = new CultureInfo("en-GB");
                    _CopyDateTimeFormatNames(aGermanCulture, aEnglishCulture);
                    CultureInfo.CurrentCulture = aGermanCulture;
                    }
                }
            catch
                {
                }
            }
        
        
        private void _CopyDateTimeFormatNames(CultureInfo aTarget, CultureInfo aSource)
            {
            // A freshly constructed CultureInfo is writable, which lets these assignments succeed.
            // Only the words are replaced, and patterns and separators stay those of the target.
            aTarget.DateTimeFormat.MonthNames = aSource.DateTimeFormat.MonthNames;
            aTarget.DateTimeFormat.MonthGenitiveNames = aSource.DateTimeFormat.MonthGenitiveNames;
            aTarget.DateTimeFormat.AbbreviatedMonthGenitiveNames = aSource.DateTimeFormat.AbbreviatedMonthGenitiveNames;
            aTarget.DateTimeFormat.AbbreviatedMonthNames = aSource.DateTimeFormat.AbbreviatedMonthNames;
            aTarget.DateTimeFormat.DayNames = aSource.DateTimeFormat.DayNames;
            aTarget.DateTimeFormat.AbbreviatedDayNames = aSource.DateTimeFormat.AbbreviatedDayNames;
            aTarget.DateTimeFormat.AMDesignator = aSource.DateTimeFormat.AMDesignator;
            aTarget.DateTimeFormat.PMDesignator = aSource.DateTimeFormat.PMDesignator;
            }
        
        
        private static void _MoveDocumentFilesFromSubPath(string sBadPath, string sGoodPath)
            {
            if (Directory.Exists(sBadPath))
                {
                try
                    {
                    foreach (var asFilePath in Directory.GetFiles(sBadPath))
                        {
                        try
                            {
                            var asDestinationPath = Path.Combine(sGoodPath, Path.GetFileName(asFilePath));
                            if (!File.Exists(asDestinationPath))
                                {
                                File.Move(asFilePath, asDestinationPath);
                                }
                            }
                        catch
                            {
                            }
                        }
                    Directory.Delete(sBadPath);
                    }
                catch
                    {
                    }
                }
            }        
        }
    }
