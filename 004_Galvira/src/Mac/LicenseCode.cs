/*
 * Checks a user name and license key against two licensor schemes, and stores the license owner
 * and key for each in-app purchase ID in the app settings. Validation tries AppLicensorPlus first
 * and falls back to AppLicensorSerial. Stored values live under a fixed prefix joined with the
 * purchase ID.
 */
using System;
using Galvira.AppBase;
namespace Galvira.Mac
{

	public static class LicenseCode
	{
		const string REG_LICENSEOWNER = @"LicenseOwner";
		const string REG_LICENSEKEY = @"LicenseKey";

		/// <summary>
		/// Read once when the class is first used, so App.Singleton and its Settings must already
		/// exist by then.
		/// </summary>
		static AppSettings g_aSettings = App.Singleton.Settings;

		
		public static bool CheckLicense(string sName, string sLicense, string sSalt)
		{
			return ValidateLicense(sName, sLicense, sSalt) == AppLicenseKeyCheckResult.Success;
		}
		

		/// <summary>
		/// A missing name is reported before a missing license. If the Plus check fails, the Serial
		/// result is returned. Both licensors are initialised with the same salt.
		/// </summary>
		public static AppLicenseKeyCheckResult ValidateLicense(string sName, string sLicense, string sSalt)
		{
			if (string.IsNullOrEmpty(sName))
			{ // No name
				return AppLicenseKeyCheckResult.MissinUserName;
			}
			
			if (string.IsNullOrEmpty(sLicense))
			{ // No license
				return AppLicenseKeyCheckResult.MissingLicense;
			}
			
			IAppLicensor aLicensor = new AppLicensorPlus();
			aLicensor.Init(sSalt);
			AppLicenseKeyCheckResult nCheckResult = aLicensor.CheckLicenseKey(sName, aLicensor.FormatLicenseKey(sLicense));
			if (nCheckResult == AppLicenseKeyCheckResult.Success)
			{
				return AppLicenseKeyCheckResult.Success;
			}
			
			IAppLicensor aLicensorSerial = new AppLicensorSerial();
			aLicensorSerial.Init(sSalt);
			nCheckResult = aLicensorSerial.CheckLicenseKey(sName, aLicensor.FormatLicenseKey(sLicense));
			return nCheckResult;
		}
		


		/// <summary>
		/// The settings key is the prefix plus the ID, for example "LicenseOwner" followed by the
		/// purchase ID. An empty ID yields null.
		/// </summary>
		public static string LicenseOwner(string sInAppPurchaseID)
		{
			if (string.IsNullOrEmpty(sInAppPurchaseID))
			{
				return null;
			}
			return g_aSettings.GetValue(REG_LICENSEOWNER + sInAppPurchaseID);
		}


		public static void SetLicenseOwner(string sInAppPurchaseID, string sOwner)
		{
			if (string.IsNullOrEmpty(sInAppPurchaseID))
			{
				return;
			}
			// A null owner deletes the stored entry; any other value is trimmed before it is
			// stored.
			if (sOwner == null)
			{
				g_aSettings.DeleteValue(REG_LICENSEOWNER + sInAppPurchaseID);
			}
			else
			{
				g_aSettings.SetValue(REG_LICENSEOWNER + sInAppPurchaseID, sOwner.Trim());
			}
		}


		public static string LicenseKey(string sInAppPurchaseID)
		{
			if (string.IsNullOrEmpty(sInAppPurchaseID))
			{
				return null;
			}
			return g_aSettings.GetValue(REG_LICENSEKEY + sInAppPurchaseID);
		}


		public static void SetLicenseKey(string sInAppPurchaseID, string sLicenseKey)
		{
			if (string.IsNullOrEmpty(sInAppPurchaseID))
			{
				return;
			}
			// Matches SetLicenseOwner: null deletes the entry, and other keys are trimmed before
			// storing.
			if (sLicenseKey == null)
			{
				g_aSettings.DeleteValue(REG_LICENSEKEY + sInAppPurchaseID);
			}
			else
			{
				g_aSettings.SetValue(REG_LICENSEKEY + sInAppPurchaseID, sLicenseKey.Trim());
			}
		}




		/// <summary>
		/// Trims the key and formats it with the Plus licensor's rules.
		/// </summary>
		public static string FormatLicenseKey(string sLicenseKey)
		{
			if(sLicenseKey == null)
			{
				return null;
			}
			sLicenseKey = sLicenseKey.Trim();
			IAppLicensor aLicensor = new AppLicensorPlus();
			return aLicensor.FormatLicenseKey(sLicenseKey);
		}
	}
}
