//
//  FimTelemetryServiceConfig.cs
///

using System;

using Galvira.FinModel;
using Galvira.AppBase;


namespace Galvira.FinModelClient {

   /// <summary>
   /// Provides the Telemetry Service configuration settings, calling to the App Manifest.
   /// </summary>

   public static class FimTelemetryServiceConfig {
      #region Data items

      private const String  MANIFEST_HOSTNAME = "FMS_HostName";
      private const String  MANIFEST_SECRET = "FMS_Secret";
      private const String  MANIFEST_UPLOADS = "FMS_Uploads";

      private static String                        g_sHostName;
      private static String                        g_sSecret;
      private static String                        g_sProductID;
      private static FimTelemetryServiceUploads    g_nUploads;

      #endregion

      #region Constructor

      /// <summary>
      /// Static constructor.
      /// </summary>

      static FimTelemetryServiceConfig() {
         AppManifest aAppManifest;
         String      sManifestValue;
         Int32       nManifestValue;

         // All values are read once, on the first access to any member of this class, and are
         // never refreshed while the process runs.
         aAppManifest = App.Singleton.Manifest;

         g_sHostName = aAppManifest.GetEncryptedAppParameter(MANIFEST_HOSTNAME);
         g_sSecret = aAppManifest.GetEncryptedAppParameter(MANIFEST_SECRET);
         g_sProductID = aAppManifest.AppProductID;

         // Uploads stays at None (the default of the static field) unless both host name and
         // secret are present, so a manifest missing either value can never enable any upload.
         if (!String.IsNullOrEmpty(g_sHostName) && !String.IsNullOrEmpty(g_sSecret)) {
            sManifestValue = aAppManifest.GetAppParameter(MANIFEST_UPLOADS);
            // A missing or non-numeric value leaves Uploads at None. Any integer is cast as is, so
            // undefined bits such as 2 are kept but no property checks them.
            if (!String.IsNullOrEmpty(sManifestValue) && Int32.TryParse(sManifestValue, out nManifestValue)) {
               g_nUploads = (FimTelemetryServiceUploads)nManifestValue;
            }
         }
      }

      #endregion

      #region Public items

      /// <summary>
      /// The host name of the FinModelService.
      /// </summary>

      public static String HostName {
         get {
            return g_sHostName;
         }
      }

      /// <summary>
      /// The Secret as configured for the FinModelService.
      /// </summary>

      public static String Secret {
         get {
            return g_sSecret;
         }
      }

      /// <summary>
      /// The ProductID to be used.
      /// </summary>

      public static String ProductID {
         get {
            return g_sProductID;
         }
      }

      /// <summary>
      /// Returns the FimTelemetryServiceUploads flags as configured in the manifest.
      /// The flags are only read when the manifest provides both host name and secret.
      /// </summary>

      public static FimTelemetryServiceUploads Uploads {
         get {
            return g_nUploads;
         }
      }

      /// <summary>
      /// Returns True if telemetry is enabled. Telemetry is supported if the Uploads mask
      /// provides the TelemetryData flag, and telemetry has not been disabled in the
      /// local settings.
      /// </summary>

      public static Boolean TelemetryEnabled {
         get {
            // The user's opt-out is read on every call, so a change in LocalSettings takes effect
            // at once, without reloading the manifest.
            return g_nUploads.HasFlag(FimTelemetryServiceUploads.TelemetryData) && !LocalSettings.TelemetryDisabled;
         }
      }

      /// <summary>
      /// Returns True if the Uploads mask provides the TelemetryPing flag and telemetry has not
      /// been disabled in the local settings. The same opt-out governs both data and ping.
      /// </summary>
      public static Boolean TelemetryPingEnabled {
         get {
            return g_nUploads.HasFlag(FimTelemetryServiceUploads.TelemetryPing) && !LocalSettings.TelemetryDisabled;
         }
      }

      #endregion
   }
}
