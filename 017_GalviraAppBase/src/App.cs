/*
 * Holds one process-wide application object that subclasses configure through virtual hooks.
 * SetAppSingleton registers an instance and initializes it in a fixed order: first the manifest is
 * loaded and the assembly version checked, then the subclass InitImpl hook runs, then values kept
 * in settings (instance GUID, first install date, last build number) are read or written, and
 * finally the proxy is set up. Paths, settings, logging, license, arguments and user info are
 * created on first access and cached in fields, so most of them need the manifest to be loaded
 * already. Platform, device and launch behaviour have defaults that subclasses replace.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.IO;

/////////////////////////////////////////////////////////////////////////////

namespace Galvira.AppBase
{
	/////////////////////////////////////////////////////////////////////////
	// App Implementation Class
	// Client Applications must subclass from this class.

	public class  App
	{
		/////////////////////////////////////////////////////////////////////////
		// Static AppInstance

		public static App Singleton
		{
			get
			{
				// Null until SetAppSingleton has been called.
				return g_aSingleton;
			}
		}


		/// <summary>
		/// Both arguments are required. The instance must not be initialized yet, and only one
		/// instance may be registered per process; otherwise the matching exception is thrown.
		/// </summary>
		public static App SetAppSingleton(App aAppSingleton, Assembly aMainAssembly)
		{
			if (aAppSingleton == null  ||  aMainAssembly == null)
			{
				throw new ArgumentNullException();
			}

			// A non-null manifest shows that _InitAppSingleton has already run on this instance.
			if (aAppSingleton.m_aManifest != null)
			{
				throw new ArgumentException("App Singleton was already initialized!");
			}

			if (g_aSingleton != null)
			{
				throw new ApplicationException("App Singleton has already been set!");
			}

			// The static field is assigned before initialization, so code run by the
			// initialization steps and subclass hooks can already reach App.Singleton.
			g_aSingleton = aAppSingleton;
			g_aSingleton._InitAppSingleton(aMainAssembly);

			return g_aSingleton;
		}


		/// <summary>
		/// The steps depend on each other. Settings needs the manifest's publisher and base name
		/// for AppDataPath, and the update check needs AppVersion, so the manifest and the version
		/// come first.
		/// </summary>
		private	void	_InitAppSingleton(Assembly aMainAssembly)
		{
			m_aMainAssembly = aMainAssembly;

			m_aManifest = new AppManifest();
			if (!m_aManifest.LoadManifestXml(this))
			{
				throw new ApplicationException("Failed to load Manifest.xml!");
			}

			m_sCaption = m_aManifest.AppFullName;

			m_aAppVersion = GetAppVersion();
			if (m_aAppVersion == null  ||  (m_aAppVersion.Major == 0 && m_aAppVersion.Minor == 0 && m_aAppVersion.Revision == 0 && m_aAppVersion.Build == 0))
			{
				throw new ApplicationException("AppVersion not found for Assembly!");
			}

			InitImpl();

			// This is the first use of Settings in this method, so the settings object is created
			// here unless an earlier step already touched it.
			m_tAppInstanceGuid = GetAppInstanceGuid();
			m_tFirstInstallDate = Settings.FirstInstallDate;

			// MinValue means no date was stored yet, so the current UTC time is recorded once as
			// the first install date.
			if (m_tFirstInstallDate == DateTime.MinValue)
			{
				m_tFirstInstallDate = DateTime.UtcNow;
				Settings.FirstInstallDate = m_tFirstInstallDate;
			}

			// On App Update Notification

			m_nUpdateFromBuildNumber = Settings.BuildNumber;

			// Build numbers are compared for inequality, so a lower build also counts as an
			// update. Example: stored 41 and current Revision 42 set AppUpdated, store 42, then
			// call OnAppUpdated(41).
			if (m_nUpdateFromBuildNumber != AppBuildNumber)
			{
				m_fAppUpdated = true;
				Settings.BuildNumber = AppBuildNumber;
				OnAppUpdated(m_nUpdateFromBuildNumber);
			}

			// Runs last, after settings exist, because AppProxySettings is built from Settings.
			ProxySettings.EstablishProxy();
		}


		/////////////////////////////////////////////////////////////////////////
		// Application Properties

		public Assembly  MainAssembly
		{
			get
			{
				return m_aMainAssembly;
			}
		}


		public virtual  string  AppCommandPath
		{
			get
			{
				// Null when no assembly has been registered yet.
				return m_aMainAssembly?.Location;
			}
		}


		public Uri  UrlRequest
		{
			get
			{
				return m_aUrlRequest;
			}
			set
			{
				m_aUrlRequest = value;
			}
		}


		public AppManifest  Manifest
		{
			get
			{
				return m_aManifest;
			}
		}


		public virtual  string  Caption
		{
			get
			{
				return m_sCaption;
			}
		}


		public Version  AppVersion
		{
			get
			{
				return m_aAppVersion;
			}
			protected set
			{
				m_aAppVersion = value;
			}
		}


		public string  AppInfo
		{
			get
			{
				// Full name, platform name, then "v" and the four-part version text.
				return Manifest.AppFullName + " " + PlatformName + " v" + AppBuild;
			}
		}


		public virtual  string  AppBuild
		{
			get
			{
				// Needs initialization to have run, since the version is only set there.
				return m_aAppVersion.ToString();
			}
		}


		public virtual  int  AppBuildNumber
		{
			get
			{
				return m_aAppVersion.Revision;
			}
		}


		public  int  AppUpdateFromBuildNumber
		{
			get
			{
				return m_nUpdateFromBuildNumber;
			}
		}


		public  bool  AppUpdated
		{
			get
			{
				return m_fAppUpdated;
			}
		}


		public  DateTime  AppFirstInstallDate
		{
			get
			{
				return m_tFirstInstallDate;
			}
		}


		public virtual  string  AppPath
		{
			get
			{
				// Only a non-empty assembly location is cached; otherwise the result stays null
				// and is worked out again on every call.
				if (m_sAppPath == null)
				{
					string	sFilePath = m_aMainAssembly.Location;

					if (!string.IsNullOrEmpty(sFilePath))
					{
						m_sAppPath = Path.GetDirectoryName(sFilePath);
					}
				}
				return m_sAppPath;
			}
		}

		public virtual  bool  AppSandboxed
		{
			get
			{
				return false;
			}
		}


		public Guid  AppInstanceGuid
		{
			get
			{
				return m_tAppInstanceGuid;
			}
		}


		public  string  AppDataPath
		{
			get
			{
				// Computed once through the GetAppDataPath hook and created on disk if missing. An
				// empty result throws instead of being cached.
				if (m_sAppDataPath == null)
				{
					m_sAppDataPath = GetAppDataPath();

					if (String.IsNullOrEmpty(m_sAppDataPath))
					{
						throw new Exception("AppDataPath");
					}

					if (!Directory.Exists(m_sAppDataPath))
					{
						Directory.CreateDirectory(m_sAppDataPath);
					}
				}

				return m_sAppDataPath;
			}
		}


		public  string  MyDocumentsPath
		{
			get
			{
				// The property form always makes sure the directory exists.
				return GetMyDocumentsPath(true);
			}
		}

		/// <summary>
		/// Caches the path from the hook on first use and throws if it is empty. The directory is
		/// created only when fCreateIfNotExists is true, and that check runs on every call.
		/// </summary>
		public  string  GetMyDocumentsPath(bool fCreateIfNotExists)
		{
			if (m_sMyDocumentsPath == null)
			{
				m_sMyDocumentsPath = GetMyDocumentsPath();

				if (String.IsNullOrEmpty(m_sMyDocumentsPath))
				{
					throw new Exception("MyDocumentsPath");
				}
			}

			if (fCreateIfNotExists)
			{
				if (!Directory.Exists(m_sMyDocumentsPath))
				{
					Directory.CreateDirectory(m_sMyDocumentsPath);
				}
			}

			return m_sMyDocumentsPath;
		}


		public  string  MyTempPath
		{
			get
			{
				if (m_sMyTempPath == null)
				{
					m_sMyTempPath = Path.GetTempPath();

					if (String.IsNullOrEmpty(m_sMyTempPath))
					{
						throw new Exception("MyTempPath");
					}

					if (!Directory.Exists(m_sMyTempPath))
					{
						Directory.CreateDirectory(m_sMyTempPath);
					}
				}

				return m_sMyTempPath;
			}
		}


		/// <summary>
		/// Builds TempPath\AppBaseName\sDirName. Returns null when the directory is missing and
		/// creation was not requested; otherwise returns the path.
		/// </summary>
		public string  CreateTempDirectory(string sDirName, bool fCreateIfNotExists)
		{
			string  sDirPath = Path.Combine(MyTempPath, Manifest.AppBaseName, sDirName);

			if (!Directory.Exists(sDirPath))
			{
				if (fCreateIfNotExists)
				{
					Directory.CreateDirectory(sDirPath);
				}
				else
				{
					sDirPath = null;
				}
			}
			return sDirPath;
		}


		public  AppUserInfo  UserInfo
		{
			get
			{
				if (m_aAppUserInfo == null)
				{
					m_aAppUserInfo = GetUserInfo();
				}
				return m_aAppUserInfo;
			}
		}

		/// <summary>
		/// Hook for subclasses to supply their own user info.
		/// </summary>
		protected virtual AppUserInfo  GetUserInfo()
		{
			return new AppUserInfo();
		}


		public AppSettings  Settings
		{
			get
			{
				// The file-based system settings are layered over the manifest, which acts as the
				// source of defaults.
				if (m_aSettings == null)
				{
					IAppSettings	aSystemSettings = CreateSettings(m_aManifest.AppPublisher, m_aManifest.AppBaseName, FILENAME_SETTINGS);

					m_aSettings = CreateAppSettings(aSystemSettings, m_aManifest);
					// Initial settings such as the UI language are applied before the manifest
					// reload below.
					EstablishInitialSettings(m_aSettings);

					m_aManifest.LoadManifestXml(this);	// read again after app settings are configured!
				}
				return m_aSettings;
			}
		}


		public virtual  void  EstablishInitialSettings(AppSettings aSettings)
		{
			EstablishLanguageSettings(aSettings);
		}


		/// <summary>
		/// Captured once when the class is first initialized, before any SetLanguage call changes
		/// the culture. SetLanguage with an empty name falls back to it.
		/// </summary>
		private static CultureInfo  g_aUserDefaultLanguage = CultureInfo.CurrentCulture;

		/// <summary>
		/// Chooses the UI language in this order: a fixed manifest language; "DE" when no languages
		/// are listed; the single listed language; otherwise the user's saved language. With
		/// several languages and no saved choice, the current UI culture stays unchanged.
		/// </summary>
		public virtual void  EstablishLanguageSettings(AppSettings aSettings)
		{
			string  sAppLanguage = m_aManifest.AppLanguage;

			if (!string.IsNullOrEmpty(sAppLanguage))
			{
				SetLanguage(sAppLanguage);
				return;
			}

			string[]	vAppLanguages = m_aManifest.AppLanguages;

			if (vAppLanguages == null  ||  vAppLanguages.Length == 0)
			{
				SetLanguage("DE");
				return;
			}

			if (vAppLanguages.Length == 1)
			{
				SetLanguage(vAppLanguages[0]);
				return;
			}

			sAppLanguage = aSettings.Language;

			if (!string.IsNullOrEmpty(sAppLanguage))
			{
				SetLanguage(sAppLanguage);
			}
		}


		/// <summary>
		/// Sets the UI culture for the current thread and as the default for threads created later.
		/// An unknown culture name throws inside the try and returns false.
		/// </summary>
		public virtual bool  SetLanguage(string sLanguage)
		{
			bool	fSuccess = false;

			try
			{
				CultureInfo		aLanguageInfo = null;

				if (string.IsNullOrEmpty(sLanguage))
				{
					aLanguageInfo = g_aUserDefaultLanguage;
				}
				else
				{
					aLanguageInfo = new CultureInfo(sLanguage);
				}

				if (aLanguageInfo != null)
				{
					CultureInfo.CurrentUICulture              = aLanguageInfo;
					CultureInfo.DefaultThreadCurrentUICulture = aLanguageInfo;
					fSuccess = true;
				}
			}
			catch
			{
			}
			return fSuccess;
		}


		public AppProxySettings  ProxySettings
		{
			get
			{
				if (m_aProxySettings == null)
				{
					// Built from Settings, so first access also creates the settings.
					m_aProxySettings = new AppProxySettings(Settings);
				}
				return m_aProxySettings;
			}
		}


		/// <summary>
		/// Writes pending settings only if settings were ever created; otherwise does nothing.
		/// </summary>
		public void  FlushSettings()
		{
			if (m_aSettings != null)
			{
				m_aSettings.Flush();
			}
		}


		public AppLogging  Logging
		{
			get
			{
				if (m_aLogging == null)
				{
					// Sandboxed apps log under the app data folder. Others log under the documents
					// folder, which is created if missing.
					string	sRootPath = AppSandboxed ? AppDataPath : MyDocumentsPath;

					m_aLogging = new AppLogging(sRootPath, m_aManifest.AppBaseName, AppBuild);
				}

				return m_aLogging;
			}
		}


		public AppLicense  License
		{
			get
			{
				// Stays null when the manifest names no policy file.
				if (m_aLicense == null)
				{
					string	sFileName = Manifest.AppLicensePolicyFile;

					if (!String.IsNullOrEmpty(sFileName))
					{
						m_aLicense = new AppLicense(m_aManifest.AppProductID);
						if (!m_aLicense.LoadPolicyXml(this, sFileName))
						{
							throw new ApplicationException("Failed to load " + sFileName + "!");
						}
					}
				}
				return m_aLicense;
			}
		}


		/// <summary>
		/// Picks the shop class name. An explicit argument wins, then the manifest's class name,
		/// then the default shop when a shop link exists in the loaded license policy or the
		/// manifest. Only the default name is recognised: null or empty returns null, and any other
		/// name throws.
		/// </summary>
		public virtual  IAppLicenseShop  CreateShop(string sAppShopClassName)
		{
			IAppLicenseShop	aLicenseShop = null;

			if (String.IsNullOrEmpty(sAppShopClassName))
			{
				// Reads the license field directly, so this does not trigger loading the license.
				string	sLinkURL = m_aLicense?.Policy?.AppShopLink ?? App.Singleton.Manifest.AppShopLink;

				if (!String.IsNullOrEmpty(m_aManifest.AppShopClassName))
				{
					sAppShopClassName = m_aManifest.AppShopClassName;
				}
				else if (!String.IsNullOrEmpty(sLinkURL))
				{
					sAppShopClassName = "AppLicenseShopDefault";
				}
			}

			switch (sAppShopClassName)
			{
				case "AppLicenseShopDefault":
					aLicenseShop = new AppLicenseShopDefault();
					break;

				case "":
				case null:
					break;

				default:
					throw new ApplicationException("Unknown AppShopClassName!");
			}

			return aLicenseShop;
		}


		public AppArgs  Args
		{
			get
			{
				if (m_aArgs == null)
				{
					m_aArgs = new AppArgs();
				}
				return m_aArgs;
			}
		}


		public virtual  AppUpdate  Update
		{
			get
			{
				return null;
			}
		}


		public bool	SupportsUpdates
		{
			get
			{
				// The base Update is null, so this is false unless a subclass supplies an update
				// with a link.
				return !String.IsNullOrEmpty(Update?.UpdateLink);
			}
		}


		public  string  PlatformName
		{
			get
			{
				return AppPlatformHelper.GetName(Platform);
			}
		}

		public AppPlatform  Platform
		{
			get
			{
				return GetPlatform();
			}
		}

		public bool  IsPlatform(AppPlatform nPlatform)
		{
			// Platform values are bit flags; the result is true when any bit of the given mask is
			// set in Platform.
			return (Platform & nPlatform) != 0;
		}

		public bool  IsMobile
		{
			get
			{
				return IsPlatform(AppPlatform.Mobile);
			}
		}

		public bool  IsDesktop
		{
			get
			{
				return IsPlatform(AppPlatform.Desktop);
			}
		}


		public string  PlatformVersion
		{
			get
			{
				return GetPlatformVersion();
			}
		}


		public string  DeviceName
		{
			get
			{
				return GetDeviceName();
			}
		}

		public AppDeviceType  DeviceType
		{
			get
			{
				return GetDeviceType();
			}
		}


		public virtual  AppClipboard  Clipboard
		{
			get
			{
				return null;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Protected Virtual Implementation

		protected virtual Version  GetAppVersion()
		{
			return m_aMainAssembly.GetName().Version;
		}


		protected virtual void  InitImpl()
		{
		}


		protected virtual void  OnAppUpdated(int nUpdateFromBuildNumber)
		{
			Logging.Delete();
		}


		protected virtual AppPlatform  GetPlatform()
		{
			return AppPlatform.None;
		}


		protected virtual string  GetPlatformVersion()
		{
			// Major and minor OS version only, such as 10.0.
			return Environment.OSVersion.Version.ToString(2);
		}


		/// <summary>
		/// Falls back to a fixed name if the machine name cannot be read.
		/// </summary>
		protected virtual string  GetDeviceName()
		{
			try
			{
				return Environment.MachineName;
			}
			catch
			{
				return "Orville";
			}
		}


		protected virtual AppDeviceType  GetDeviceType()
		{
			return AppDeviceType.Desktop;
		}


		protected virtual string  GetAppDataPath()
		{
			// Local application data folder, then publisher, then base name; needs the manifest to
			// be loaded.
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Manifest.AppPublisher), Manifest.AppBaseName);
		}


		protected virtual string  GetMyDocumentsPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}


		/// <summary>
		/// Reuses the GUID stored in settings. If it is absent, cannot be parsed or is empty, a new
		/// one is generated and saved in hyphenated form, so later runs return the same value.
		/// </summary>
		protected virtual Guid  GetAppInstanceGuid()
		{
			Guid	tGuid = Guid.Empty;
			string	sGuid = Settings.GetValue("AppImpl_AppInstanceGuid");

			if (!String.IsNullOrEmpty(sGuid))
			{
				Guid.TryParse(sGuid, out tGuid);
			}

			if (tGuid == Guid.Empty)
			{
				tGuid = Guid.NewGuid();
				sGuid = tGuid.ToString("D");
				Settings.SetValue("AppImpl_AppInstanceGuid", sGuid);
			}

			return tGuid;
		}


		/////////////////////////////////////////////////////////////////////////
		// Settings Implementation Hooks

		public virtual  IAppSettings  CreateSettings(string sPublisher, string sBaseName, string sFileName)
		{
			// The settings file lives in AppDataPath, so this also creates that directory on first
			// access.
			sFileName = Path.Combine(AppDataPath, sFileName);

			return new AppSettingsFile(sFileName, null);
		}

		public virtual  AppSettings  CreateAppSettings(IAppSettings aSystemSettings, IAppSettings aDefaultSettings)
		{
			return new AppSettings(aSystemSettings, aDefaultSettings);
		}


		public const string FILENAME_SETTINGS = "Settings.xml";


		/////////////////////////////////////////////////////////////////////////
		// Application Hooks

		public virtual Stream 	OpenAsset(string sAssetName)
		{
			// Assets are looked up next to the main assembly. A missing file or any open failure
			// returns null, and the caller owns and must dispose the returned stream.
			string	sFilePath = Path.Combine(AppPath, sAssetName);

			if (!File.Exists(sFilePath))
			{
				return null;
			}

			try
			{
				return File.OpenRead(sFilePath);
			}
			catch
			{
				return null;
			}
		}


		public virtual bool  LaunchWebPage(string sUrl)
		{
			// Do nothing - client must override
			return false;
		}


		public virtual bool  LaunchPhoneDialer(string sPhoneNumber)
		{
			// Do nothing - client must override
			return false;
		}


		public virtual bool LaunchEMail(AppEmail aEmail)
		{
			// Do nothing - client must override
			return false;
		}


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private	static	App		g_aSingleton;

		// Manifest Data

		private Assembly    m_aMainAssembly;
		private	Version		m_aAppVersion;
		/// <summary>
		/// Build number stored in settings before this start, read during initialization.
		/// </summary>
		private int			m_nUpdateFromBuildNumber;
		private bool		m_fAppUpdated;
		private	DateTime	m_tFirstInstallDate;
		private string		m_sCaption;
		private string		m_sAppPath;
		private	string		m_sAppDataPath;
		private	string		m_sMyDocumentsPath;
		private string		m_sMyTempPath;
		private Guid		m_tAppInstanceGuid;

		// Functional

		private AppUserInfo		m_aAppUserInfo;

		// Files

		private Uri				m_aUrlRequest;
		private AppManifest		m_aManifest;
		/// <summary>
		/// Each of these stays null until its property is first read.
		/// </summary>
		private AppSettings		m_aSettings;
		private AppProxySettings	m_aProxySettings;
		private AppLogging		m_aLogging;
		private AppLicense		m_aLicense;
		private	AppArgs			m_aArgs;
	}
}
