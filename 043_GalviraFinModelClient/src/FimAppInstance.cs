using System.Runtime.CompilerServices;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Json;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {
	/// <summary>
	/// Provides data for requests that concern an app instance.
	/// </summary>
	public class FimAppInstance {
		/// <summary>
		/// These strings are the wire form of AppDeviceType used in BuildJson and ParseJson.
		/// </summary>
		public const string DEVICETYPE_PHONE = "phone";
		public const string DEVICETYPE_TABLET = "tablet";
		public const string DEVICETYPE_DESKTOP = "desktop";


		#region Current instance

		/// <summary>Returns data about the current instance of the app.</summary>
		public static FimAppInstance Current {
			get { return g_aCurrentAppInstance; }
		}
		private static FimAppInstance g_aCurrentAppInstance;

		/// <summary>Initialises statics.</summary>
		static FimAppInstance() {
			App aApp = App.Singleton;
			g_aCurrentAppInstance = new FimAppInstance();
			// An unknown device type is stored as null.
			g_aCurrentAppInstance.m_sDeviceType = _DeviceTypeToString(aApp.DeviceType);
			g_aCurrentAppInstance.m_sProductId = aApp.Manifest.AppProductID;
			g_aCurrentAppInstance.m_sProductVer = aApp.AppBuildNumber.ToString();
			g_aCurrentAppInstance.m_sPlatformName = aApp.PlatformName;
			g_aCurrentAppInstance.m_sPlatformVer = aApp.PlatformVersion;
		}


		/// <summary>Produces persistent random string of hex-chars identifying this app instance across calls and app sessions. Stored in the app settings.</summary>
		/// <param name="sSettingName">The app setting name to use for storing.</param>
		public static string ProduceAppInstanceId(string sSettingName) {
			AppSettings aAppSettings = App.Singleton.Settings;
			string sId = aAppSettings.GetValue(sSettingName);
			if (string.IsNullOrEmpty(sId)) {
				sId = CryUtil.GenerateGuid().ToString("N");
				aAppSettings.SetValue(sSettingName, sId);
			}
			return sId;
		}

		#endregion


		#region Fields

		/// <summary>See <see cref="DeviceType"/>.</summary>
		private string m_sDeviceType;
		/// <summary>See <see cref="ProductId"/>.</summary>
		private string m_sProductId;
		/// <summary>See <see cref="ProductVer"/>.</summary>
		private string m_sProductVer;
		/// <summary>See <see cref="PlatformName"/>.</summary>
		private string m_sPlatformName;
		/// <summary>See <see cref="PlatformVer"/>.</summary>
		private string m_sPlatformVer;

		#endregion


		#region Public members

		/// <summary>Gets or sets the device type running the app (phone, tablet or desktop).</summary>
		public string DeviceType {
			get { return m_sDeviceType; }
			set { m_sDeviceType = value; }
		}

		/// <summary>Gets or sets the product id.</summary>
		public string ProductId {
			get { return m_sProductId; }
			set { m_sProductId = value; }
		}

		/// <summary>Gets or sets the product version.</summary>
		public string ProductVer {
			get { return m_sProductVer; }
			set { m_sProductVer = value; }
		}

		/// <summary>Gets or sets the platform name.</summary>
		public string PlatformName {
			get { return m_sPlatformName; }
			set { m_sPlatformName = value; }
		}

		/// <summary>Gets or sets the platform version.</summary>
		public string PlatformVer {
			get { return m_sPlatformVer; }
			set { m_sPlatformVer = value; }
		}


		/// <summary>Parses the specified JSON object into this object.</summary>
		/// <param name="jsAppInstance">JSON object to parse.</param>
		public bool ParseJson(JsonObject jsAppInstance) {
			if (jsAppInstance == null) { return false; }

			DeviceType = jsAppInstance.GetIfNotEmpty("deviceType");
			ProductId = jsAppInstance.GetIfNotEmpty("productId");
			ProductVer = jsAppInstance.GetIfNotEmpty("productVer");
			PlatformName = jsAppInstance.GetIfNotEmpty("platformName");
			PlatformVer = jsAppInstance.GetIfNotEmpty("platformVer");
			return true;
		}

		/// <summary>Builds and returns a JSON object from this object.</summary>
		public JsonObject BuildJson() {
			JsonObject jsAppInstance = new JsonObject();

			jsAppInstance["deviceType"] = m_sDeviceType;
			jsAppInstance["productId"] = m_sProductId;
			jsAppInstance["productVer"] = m_sProductVer;
			jsAppInstance["platformName"] = m_sPlatformName;
			jsAppInstance["platformVer"] = m_sPlatformVer;

			return jsAppInstance;
		}


		/// <summary>
		/// Any unrecognised string maps to Unknown.
		/// </summary>
		private static AppDeviceType _DeviceTypeFromString(string sDeviceType) {
			switch (sDeviceType) {
			case DEVICETYPE_PHONE: return AppDeviceType.Phone;
			case DEVICETYPE_TABLET: return AppDeviceType.Tablet;
			case DEVICETYPE_DESKTOP: return AppDeviceType.Desktop;
			default: return AppDeviceType.Unknown;
			}
		}

		private static string _DeviceTypeToString(AppDeviceType nDeviceType) {
			switch (nDeviceType) {
			case AppDeviceType.Phone: return DEVICETYPE_PHONE;
			case AppDeviceType.Tablet: return DEVICETYPE_TABLET;
			case AppDeviceType.Desktop: return DEVICETYPE_DESKTOP;
			default: return null;
			}
		}

		#endregion
	}


}
