/*
 * Validates license keys against two licensor schemes and stores a license owner and key for each
 * in-app purchase ID in the app settings. The settings object is read from App.Singleton in the
 * static constructor, so App.Singleton must exist before any member here is first used. Stored
 * entries are keyed as "LicenseOwner" or "LicenseKey" followed by the purchase ID.
 */
using System;
using Foundation;
using Galvira.AppBase;

namespace Galvira.Mac
{
	/// <summary>
	/// Helper class that simplifies the process of validating a license key.
	/// </summary>
	public static class LicenseCode
	{
		private const string REG_LICENSEOWNER = "LicenseOwner";
		private const string REG_LICENSEKEY = "LicenseKey";

		private static AppSettings g_aSettings;

		static LicenseCode()
		{
			g_aSettings = App.Singleton.Settings;
		}

		public static bool CheckLicense(string sName, string sLicense, string sSalt)
		{
			AppLicenseCheckResult aResult = ValidateLicense (sName, sLicense, sSalt);
			return (aResult == AppLicenseCheckResult.Success);
		}
	
		public static AppLicenseCheckResult ValidateLicense(string sName, string sLicense, string sSalt)
		{
			// The name is checked before the key, so when both are empty the result is
			// BadLicenseName.
			if (string.IsNullOrEmpty (sName))
				return AppLicenseCheckResult.BadLicenseName;

			if (string.IsNullOrEmpty (sLicense))
				return AppLicenseCheckResult.BadLicenseKey;

			// AppLicensorPlus is tried first; on any other result AppLicensorSerial is tried, and
			// its result becomes the answer. Both checks receive the key as formatted by the
			// AppLicensorPlus instance.
			IAppLicensor aLicensorPlus = new AppLicensorPlus ();
			aLicensorPlus.Init (sSalt);
			AppLicenseCheckResult nResult = aLicensorPlus.CheckLicenseKey (sName, aLicensorPlus.FormatLicenseKey (sLicense));
			if (nResult == AppLicenseCheckResult.Success)
				return AppLicenseCheckResult.Success;

			IAppLicensor aLicensorSerial = new AppLicensorSerial ();
			aLicensorSerial.Init ( sSalt);
			return aLicensorSerial.CheckLicenseKey (sName, aLicensorPlus.FormatLicenseKey (sLicense));
		}

		public static string LicenseOwner(string sInAppPurchaseID)
		{
			if (string.IsNullOrEmpty (sInAppPurchaseID))
				return null;

			return g_aSettings.GetValue (REG_LICENSEOWNER + sInAppPurchaseID);
		}
		
		public static void SetLicenseOwner(string sInAppPurchaseID, string sOwner)
		{
			if (string.IsNullOrEmpty (sInAppPurchaseID))
				return;

			// A null owner removes the stored entry, and any other value is trimmed before saving.
			// Both getters and setters ignore an empty purchase ID.
			if (sOwner == null) {
				g_aSettings.DeleteValue (REG_LICENSEOWNER + sInAppPurchaseID);
				return;
			}

			g_aSettings.SetValue (REG_LICENSEOWNER + sInAppPurchaseID, sOwner.Trim ());
		}

		public static string LicenseKey(string sInAppPurchaseID)
		{
			if (string.IsNullOrEmpty (sInAppPurchaseID))
				return null;

			return g_aSettings.GetValue (REG_LICENSEKEY + sInAppPurchaseID);
		}
		
		public static void SetLicenseKey(string sInAppPurchaseID, string sLicenseKey)
		{
			if (string.IsNullOrEmpty (sInAppPurchaseID))
				return;

			if (sLicenseKey == null) {
				g_aSettings.DeleteValue (REG_LICENSEKEY + sInAppPurchaseID);
				return;
			}

			g_aSettings.SetValue (REG_LICENSEKEY + sInAppPurchaseID, sLicenseKey.Trim ());
		}

		public static string FormatLicenseKey(string sLicenseKey)
		{
			if (sLicenseKey == null)
				return null;

			sLicenseKey = sLicenseKey.Trim ();

			IAppLicensor aSerialHelper = new AppLicensorPlus ();
			return aSerialHelper.FormatLicenseKey (sLicenseKey);
		}
	}
}
