using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;

using Galvira.Crypto;


namespace Galvira.AppBase
   {
   //=======================================================================
   // Class: AppLicenseFeature
   //=======================================================================
   /// <summary>
   /// A changeable boolean feature of the application's licensing policy.
   /// Each feature is licensed independently.
   /// </summary>
   public class AppLicenseFeature
      {
      //=== CONSTANTS ========================================================

      private const string SETTING_LICENSEOWNER_PREFIX = "LicenseOwner";
      private const string SETTING_LICENSEKEY_PREFIX   = "LicenseKey";

      //=== Constructor ======================================================

      /// <summary>
      /// AppLicenseFeature constructor
      /// </summary>
      /// <param name="aPolicy">
      /// The AppLicensePolicy instance for the owning licensing policy.
      /// </param>
      public AppLicenseFeature(AppLicensePolicy aPolicy)
         {
         m_aPolicy = aPolicy;
         }

      //=== Properties =======================================================

      /// <summary>
      /// The AppLicensePolicy instance for the owning licensing policy.
      /// </summary>
      public AppLicensePolicy Policy
         {
         get {return  m_aPolicy;}
         }//end property

      /// <summary>
      /// The license code.
      /// </summary>
      public string Code
         {
         get {return  m_sCode;}
         }//end property

      /// <summary>
      /// The license Stock Keeping Unit code.
      /// </summary>
      public string SKU
         {
         get {return  m_sSKU;}
         }//end property

      /// <summary>
      /// The license feature title.
      /// </summary>
      public string Title
         {
         get {return  m_sTitle;}
         }//end property

      /// <summary>
      /// The license feature description.
      /// </summary>
      public string Description
         {
         get {return  m_sDescription;}
         }//end property

      /// <summary>
      /// The license feature price.
      /// </summary>
      public decimal Price
         {
         get {return  m_nPrice;}
         }//end property

      /// <summary>
      /// The license discount code.
      /// </summary>
      public string DiscountCode
         {
         get {return  m_sDiscountCode;}
         set {m_sDiscountCode = value;}
         }//end property

      /// <summary>
      /// The purchasing shop class name.
      /// </summary>
      public string AppShopClassName
         {
         get {return  m_sShopClassName;}
         }//end property

      /// <summary>
      /// The purchasing shop link.
      /// </summary>
      public string AppShopLink
         {
         get {return  m_sShopLink;}
         }//end property

      /// <summary>
      /// The purchasing shop link button text.
      /// </summary>
      public string AppShopLinkButton
         {
         get {return  m_sShopButtonText;}
         }//end property

      /// <summary>
      /// The purchasing shop payment link button text.
      /// </summary>
      public string AppShopPayLinkButton
         {
         get {return  m_sShopPayButtonText;}
         }//end property

      /// <summary>
      /// Get the appropriate shop link button caption.
      /// </summary>
      /// <returns>
      /// The appropriate shop link button caption.
      /// </returns>
      public string GetShopButtonText()
         {
         AppLicenseStatus nStat = GetLicenseStatus();
         // Provisional licenses prefer the payment caption. If no AppShopPayButton text was read,
         // the plain shop caption is used instead.
         if (nStat.HasFlag(AppLicenseStatus.Provisional))
            return  m_sShopPayButtonText ?? m_sShopButtonText;
         else
            return  m_sShopButtonText;
         }//end method

      /// <summary>
      /// Returns whether a license owner key is required or not.
      /// </summary>
      public bool LicenseOwnerKeyRequired
         {
         get
            {
            // True if any licensor demands owner and key. With no licensors this is false.
            foreach (IAppLicensor vLicensor in m_vLicensors)
               {
               if (vLicensor.LicenseOwnerKeyRequired)
                  return  true;
               }
            return  false;
            }
         }//end property

      /// <summary>
      /// Whether or not this license feature is currently licensed for use.
      /// </summary>
      public bool IsLicensed
         {
         get
            {
            AppLicenseStatus nStat = GetLicenseStatus();
            // Trial and online states can carry Expired together with Licensed, so Licensed alone
            // is not enough.
            return  nStat.HasFlag(AppLicenseStatus.Licensed) &&
               !nStat.HasFlag(AppLicenseStatus.Expired);
            }
         }//end property

      /// <summary>
      /// The license owner.
      /// </summary>
      public string LicenseOwner
         {
         get {return  m_sLicenseOwner;}
         set
            {
            string  s = _NullTrim(value);
            if (s != m_sLicenseOwner)
               {
               // Only a real change is stored, so assigning the same trimmed value again causes no
               // settings write. A null value (including blank input) is also written through to
               // the setting.
               m_sLicenseOwner = s;
               App.Singleton.Settings.SetValue(
                  _BuildKeyName(SETTING_LICENSEOWNER_PREFIX), s);
               }
            }
         }//end property

      /// <summary>
      /// The license key.
      /// </summary>
      public string LicenseKey
         {
         get {return  m_sLicenseKey;}
         set
            {
            string  s = _NullTrim(value);
            if (s != m_sLicenseKey)
               {
               // The key is stored trimmed, with blank turned into null, so later comparisons and
               // the online lookup see the same form the setting holds.
               m_sLicenseKey = s;
               App.Singleton.Settings.SetValue(
                  _BuildKeyName(SETTING_LICENSEKEY_PREFIX), s);

               // Force re-download of license information to update
               // local cache with new key's online status information
               App.Singleton.License.NeedDownloadLicenseInformation = true;
               }//end if license key changed
            }
         }//end property

      //=== Methods ==========================================================

      /// <summary>
      /// Delete the license key and owner.
      /// </summary>
      public void DeleteLicense()
         {
         // Both go through the property setters, so the stored settings are cleared too. If a key
         // was present, a new online license download is also requested.
         LicenseOwner = null;
         LicenseKey = null;
         }//end method

      /// <summary>
      /// Generate the license key for the provided license owner.
      /// </summary>
      /// <param name="sLicenseOwner">
      /// License owner name.
      /// </param>
      /// <param name="fStatic">
      /// Whether to generate a static license instead, otherwise generate
      /// a floating license.
      /// </param>
      /// <param name="vbID">
      /// Optional static ID.
      /// </param>
      /// <returns>
      /// True if the license key was generated, else false.
      /// </returns>
      public bool GenerateLicense(string sLicenseOwner, bool fStatic = false,
         byte[] vbID = null)
         {
         // Only Plus licensors can compute keys. The first non-empty key wins and later licensors
         // are not asked.
         if (string.IsNullOrEmpty(sLicenseOwner))
            return  false;

         // Generate the license key and save it with the owner name
         foreach (IAppLicensor vLicensor in m_vLicensors)
            {
            AppLicensorPlus  vLicensorPlus = vLicensor as AppLicensorPlus;
            if (vLicensorPlus != null)
               {
               string  sLicense = null;
               if (!fStatic)
                  sLicense = vLicensorPlus.ComputeLicense(sLicenseOwner);
               else
                  sLicense = vLicensorPlus.ComputeStaticLicense(
                     sLicenseOwner, vbID);

               if (!string.IsNullOrEmpty(sLicense))
                  {
                  // The owner is assigned before the key, so the owner is already stored when the
                  // key setter requests the online download.
                  LicenseOwner = sLicenseOwner;
                  LicenseKey = sLicense;
                  return  true;
                  }//end if generate license code
               }//end if is plus licensor
            }//end foreach licensor

         // Also reached when no Plus licensor exists or every one returned null or empty.
         return  false;
         }//end method

      /// <summary>
      /// Check the provided license key for the provided license owner.
      /// </summary>
      /// <param name="sLicenseOwner">
      /// License owner name.
      /// </param>
      /// <param name="sLicenseKey">
      /// License key.
      /// </param>
      /// <returns>
      /// The result of the license key check.
      /// </returns>
      public AppLicenseKeyCheckResult CheckLicenseKey(string sLicenseOwner,
         string sLicenseKey)
         {
         // With no licensors the loop never runs and the key counts as OK.
         AppLicenseKeyCheckResult  nResult = AppLicenseKeyCheckResult.OK;

         foreach (IAppLicensor vLicensor in m_vLicensors)
            {
            // A missing key or owner ends the whole check at once. Remaining licensors are not
            // tried, even ones that would not require an owner.
            if (vLicensor.LicenseOwnerKeyRequired)
               {
               // Owner and key are required. Check that they are not null.
               if (string.IsNullOrEmpty(sLicenseKey))
                  {
                  nResult = AppLicenseKeyCheckResult.LicenseKeyRequired;
                  break;
                  }
               if (string.IsNullOrEmpty(sLicenseOwner))
                  {
                  nResult = AppLicenseKeyCheckResult.LicenseOwnerRequired;
                  break;
                  }
               }

            // Perform specific check on license key
            AppLicenseKeyCheckResult  nKeyCheck =
               vLicensor.CheckLicenseKey(sLicenseOwner, sLicenseKey);

            // If step passes, return OK and stop checking
            if (nKeyCheck == AppLicenseKeyCheckResult.OK)
               {
               // Licensors act as alternatives, so the first one to accept the key decides.
               return  nKeyCheck;
               }
            else
               {
               // If this step's failure is worse than previous failure,
               // make this error the reason.
               if (nKeyCheck > nResult)
                  nResult = nKeyCheck;
               }//end if
            }//end foreach licensor

         return  nResult;
         }//end method

      /// <summary>
      /// Format the provided license key for display.
      /// </summary>
      /// <param name="sLicenseKey">
      /// License key.
      /// </param>
      /// <returns>
      /// The formatted license key.
      /// </returns>
      public string FormatLicenseKey(string sLicenseKey)
         {
         if (sLicenseKey == null)
            return null;
         // The first licensor that recognises the key formats it. If none does, the trimmed input
         // is returned as is.
         sLicenseKey = sLicenseKey.Trim();

         foreach (IAppLicensor vLicensor in m_vLicensors)
            {
            string  sFormat = vLicensor.FormatLicenseKey(sLicenseKey);
            if (sFormat != null)
               {
               sLicenseKey = sFormat;
               break;
               }
            }//end foreach

         return  sLicenseKey;
         }//end method

      /// <summary>
      /// Get the current computed license status for this license feature.
      /// </summary>
      /// <returns>
      /// The current computed license status for this license feature.
      /// </returns>
      public AppLicenseStatus GetLicenseStatus()
         {
         return  GetLicenseStatus(LicenseOwner, LicenseKey);
         }//end method

      /// <summary>
      /// Get the license status for this license feature against the
      /// provided license owner and license key.
      /// </summary>
      /// <param name="sLicenseOwner">
      /// License owner.
      /// </param>
      /// <param name="sLicenseKey">
      /// License key.
      /// </param>
      /// <returns>
      /// The license status for this license feature.
      /// </returns>
      public AppLicenseStatus GetLicenseStatus(string sLicenseOwner,
         string sLicenseKey)
         {
         AppLicenseStatus  nLicStatus = AppLicenseStatus.Unknown;

         // Check for absolute expiration date
         if (DateTime.Today > m_aPolicy.ExpiryDate)
            return  AppLicenseStatus.Expired;

         // A policy type read from XML that matches no case yields Unknown.
         switch (m_nPolicyType)
            {
            // Full (license)ware
            case AppLicensePolicyType.Full            :
               return  AppLicenseStatus.Licensed;

            // Trialware
            case AppLicensePolicyType.Trialware       :
               // Indicate trial
               nLicStatus = AppLicenseStatus.Trial;
               // If trial days remain, proceed to licenseware
               if (App.Singleton.License.GetRemainingTrialDays() > 0)
                  goto case AppLicensePolicyType.Licenseware;
               // Trial expired
               nLicStatus |= AppLicenseStatus.Expired;
               goto case AppLicensePolicyType.Licenseware;

            // Licenseware
            case AppLicensePolicyType.Licenseware     :
               // If license key is not present and required, license failed
               AppLicenseKeyCheckResult   nKeyStatus =
                  CheckLicenseKey(sLicenseOwner, sLicenseKey);

               // Check for valid license online status
               AppLicenseStatus  nOnlineStatus =
                  App.Singleton.License.GetOnlineLicenseStatus(sLicenseKey);
               // A failed key check leaves the earlier status: Unknown for Licenseware, or the
               // trial flags for Trialware.
               if (nKeyStatus == AppLicenseKeyCheckResult.OK)
                  {
                  // Assume Licensed
                  nLicStatus = AppLicenseStatus.Licensed;

                  // Check for pending online license status
                  if (nOnlineStatus != AppLicenseStatus.Unknown)
                     nLicStatus = nOnlineStatus;
                  }//end if license check OK
               break;

            default:
               return  AppLicenseStatus.Unknown;
            }//end switch

         return  nLicStatus;
         }//end method

      /// <summary>
      /// Get the detailed online status of the license key for this
      /// license feature.
      /// </summary>
      /// <returns>
      /// The detailed online status for this license feature.
      /// </returns>
      public AppLicenseInformation GetLicenseInformation()
         {
         return  App.Singleton.License.GetOnlineLicenseInformation(LicenseKey);
         }//end method

      /// <summary>
      /// Read parameters from Xml reader. This method uses its own
      /// protocol, starting with the current element and ending with
      /// current element finished.
      /// </summary>
      /// <param name="aXmlReader">
      /// Xml reader.
      /// </param>
      public void ReadFeatureXml(AppXmlReader aXmlReader)
         {
         // Child elements are read strictly in this order. Elements marked true are required; the
         // others are optional. A reordered feature file will not parse.
         aXmlReader.ReadStartElement("Feature");
         m_sCode = aXmlReader.ReadElementString("Code", true);
         m_sSKU = aXmlReader.ReadElementString("SKU", false);
         m_sTitle = aXmlReader.ReadElementString("Title", false);
         m_sDescription = aXmlReader.ReadElementString("Description", false);
         string  sPolicyType = aXmlReader.ReadElementString("PolicyType", true);
         // The policy type is stored as an integer. A value that names no enum member leads
         // GetLicenseStatus to return Unknown.
         m_nPolicyType = (AppLicensePolicyType)XmlConvert.ToInt32(sPolicyType);
         string  sPrice = aXmlReader.ReadElementString("Price", false);
         // When Price is absent or empty, Price stays 0.
         if (!string.IsNullOrEmpty(sPrice))
            m_nPrice = XmlConvert.ToDecimal(sPrice);
         m_sShopClassName = aXmlReader.ReadElementString(
            "AppShopClassName", false);
         m_sShopLink = aXmlReader.ReadElementString("AppShopLink", false);
         m_sShopButtonText = aXmlReader.ReadElementString(
            "AppShopLinkButton", false);
         m_sShopPayButtonText = aXmlReader.ReadElementString(
            "AppShopPayButton", false);

         // Licensors are kept in file order, which is the order used for checking, formatting and
         // generating keys.
         while (aXmlReader.IsStartElement("Licensor"))
            {
            aXmlReader.ReadStartElement();
            string  sName = aXmlReader.ReadElementString("Name", true);
            string  sSalt = aXmlReader.ReadElementString("Salt", false);
            aXmlReader.ReadEndElement();

            IAppLicensor  vLicensor = _CreateLicensor(sName, sSalt);
            m_vLicensors.Add(vLicensor);
            }//end while

         // Check for localized overrides
         string  sUILang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
         // Only a block whose Lang equals the two-letter UI language replaces the texts, for
         // example "de". Each matching block overwrites all four texts, even with an empty or
         // missing value, and a later match overrides an earlier one.
         while (aXmlReader.IsStartElement("Localized"))
            {
            string sLang = aXmlReader.GetAttribute("Lang");
            aXmlReader.ReadStartElement();
            if (sLang == sUILang)
               {
               m_sTitle = aXmlReader.ReadElementString("Title", false);
               m_sDescription = aXmlReader.ReadElementString(
                  "Description", false);
               m_sShopButtonText = aXmlReader.ReadElementString(
                  "AppShopLinkButton", false);
               m_sShopPayButtonText = aXmlReader.ReadElementString(
                  "AppShopPayButton", false);
               }
            else
               {
               // Any other UI language, skip
               aXmlReader.ReadElementString("Title", false);
               aXmlReader.ReadElementString("Description", false);
               aXmlReader.ReadElementString("AppShopLinkButton", false);
               aXmlReader.ReadElementString("AppShopPayButton", false);
               }
            aXmlReader.ReadEndElement();
            }//end while

         aXmlReader.ReadEndElement();

         // Restore license presumption settings
         m_sLicenseOwner = App.Singleton.Settings.GetValue(
            _BuildKeyName(SETTING_LICENSEOWNER_PREFIX));
         m_sLicenseKey = App.Singleton.Settings.GetValue(
            _BuildKeyName(SETTING_LICENSEKEY_PREFIX));
         }//end method

      //=== Private methods ==================================================

      /// <summary>
      /// Create an instance of the given licensor class.
      /// </summary>
      /// <param name="sName">
      /// Name of the licensor.
      /// </param>
      /// <param name="sSalt">
      /// Licensor salt.
      /// </param>
      /// <returns>
      /// An instance of the given licensor class.
      /// </returns>
      private static IAppLicensor _CreateLicensor(string sName, string sSalt)
         {
         IAppLicensor  vLicensor = null;

         switch (sName)
            {
            case "Plus"   :
               vLicensor = new AppLicensorPlus();
               break;

            case "Serial" :
               vLicensor = new AppLicensorSerial();
               break;
            }//end switch

         // An unknown licensor name in the feature file stops loading with an exception.
         if (vLicensor == null)
            throw new ApplicationException("Failed to create Licensor: " + sName);

         // The salt is optional in the XML, so it may be null here.
         vLicensor.Init(sSalt);

         return  vLicensor;
         }//end method

      /// <summary>
      /// Build the license key setting name into private storage.
      /// </summary>
      /// <param name="sPrefix">
      /// License key setting name prefix.
      /// </param>
      /// <returns>
      /// The built setting key name.
      /// </returns>
      private string _BuildKeyName(string sPrefix)
         {
         // For example, prefix "LicenseKey" with code "PRO" gives "LicenseKeyPRO", so each feature
         // keeps its own stored owner and key.
         return  sPrefix + m_sCode;
         }//end method

      /// <summary>
      /// Trim the provided string, returning null instead of
      /// empty strings.
      /// </summary>
      /// <param name="s">
      /// String.
      /// </param>
      /// <returns>
      /// The trimmed string, or null.
      /// </returns>
      private string _NullTrim(string s)
         {
         if (s != null)
            {
            // For example, "  abc " gives "abc", and "   " gives null, so blank input counts as no
            // value.
            s = s.Trim();
            if (s.Length == 0)
               s = null;
            }
         return  s;
         }//end method

      //=== Variables ========================================================

      private AppLicensePolicy            m_aPolicy;
      /// <summary>
      /// Filled only by ReadFeatureXml. Until then every licensor loop finds nothing.
      /// </summary>
      private List<IAppLicensor>          m_vLicensors =
                                             new List<IAppLicensor>();
      private string                      m_sLicenseOwner;
      private string                      m_sLicenseKey;
      private string                      m_sCode;
      private string                      m_sSKU;
      private string                      m_sTitle;
      private string                      m_sDescription;
      private AppLicensePolicyType        m_nPolicyType;
      private decimal                     m_nPrice;
      private string                      m_sDiscountCode;
      private string                      m_sShopClassName;
      private string                      m_sShopLink;
      private string                      m_sShopButtonText;
      private string                      m_sShopPayButtonText;
      }//end class

   }//end namespace
