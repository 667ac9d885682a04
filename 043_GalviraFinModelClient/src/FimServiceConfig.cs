using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Json;


namespace Galvira.FinModelClient
{
    /// <summary>
    /// Client service config.
    /// </summary>
    /// 

    public static class FimServiceConfig
    {
        // private members
        //

        private const string MANIFEST_HOSTNAME = "FMS_HostName";
        /// <summary>
        /// Host name and secret must both be present, or no service flags are read and Services
        /// stays None.
        /// </summary>
        private const string MANIFEST_SECRET = "FMS_Secret";
        /// <summary>
        /// Read only as a fallback when FMS_Services is empty.
        /// </summary>
        private const string MANIFEST_UPLOADS = "FMS_Uploads";       // deprecated
        private const string MANIFEST_SERVICES = "FMS_Services";

        private static string g_sHostName;
        private static string g_sSecret;
        private static string g_sProductID;
        /// <summary>
        /// Stays None unless a parseable integer is configured; an unparsable value also leaves it
        /// None.
        /// </summary>
        private static FimServices g_nServices;				

        //
        // static ctor

        static FimServiceConfig()
        {
            // The static constructor runs once, so manifest changes after first use are not seen.
            AppManifest aManifest = App.Singleton.Manifest;

            g_sHostName = aManifest.GetEncryptedAppParameter(MANIFEST_HOSTNAME);
            g_sSecret = aManifest.GetEncryptedAppParameter(MANIFEST_SECRET);
            g_sProductID = aManifest.AppProductID;
            if (!string.IsNullOrEmpty(g_sHostName) && !string.IsNullOrEmpty(g_sSecret))
            {
                string sServices = aManifest.GetAppParameter(MANIFEST_SERVICES);
                if (string.IsNullOrEmpty(sServices))
                    sServices = aManifest.GetAppParameter(MANIFEST_UPLOADS);

                // The number is cast to FimServices without checking the bits, so any integer is
                // accepted, for example 17 gives TelemetryData and LicenseRevocationList.
                if (!string.IsNullOrEmpty(sServices) && int.TryParse(sServices, out int nServices))
                    g_nServices = (FimServices)nServices;
            }
        }

        /// <summary>
        /// Current host name on which the service is active.
        /// </summary>

        public static string HostName => g_sHostName;

        /// <summary>
        /// Current service secret.
        /// </summary>

        public static string Secret => g_sSecret;

        /// <summary>
        /// Current product ID.
        /// </summary>

        public static string ProductID => g_sProductID;

        /// <summary>
        /// Currently active services.
        /// </summary>

        public static FimServices Services => g_nServices;

        /// <summary>
        /// Determine whether telemetry data is active.
        /// </summary>

        public static bool TelemetryEnabled => g_nServices.HasFlag(FimServices.TelemetryData) && !LocalSettings.TelemetryDisabled;

        /// <summary>
        /// Determine whether telemetry ping is enabled.
        /// </summary>

        public static bool TelemetryPingEnabled => g_nServices.HasFlag(FimServices.TelemetryPing)
            && !LocalSettings.TelemetryDisabled;

        /// <summary>
        /// Build API token.
        /// </summary>

        public static string ProduceApiToken()
        {
            // The token is signed with the configured secret; Issuer is the host name and Subject
            // the product id, issued at the current UTC time.
            JsonJwt aJsonJwt = new JsonJwt
            {
                Issuer = FimServiceConfig.HostName,
                Subject = FimServiceConfig.ProductID,
                IssuedAt = DateTime.UtcNow,
            };
            return aJsonJwt.CreateHS256(FimServiceConfig.Secret);
        }
    }
}
