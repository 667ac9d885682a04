/*
 * Installs client services according to the configured FimServices flags. With
 * LicenseRevocationList set, a new FimLicenseService becomes the app's online license service;
 * otherwise the existing one is left unchanged. Existing FimTelemetryService callbacks are removed
 * first, and a new one is added when either telemetry flag is set. A ping is sent only when
 * fTriggerPing is true and TelemetryPingEnabled holds.
 */
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinModelClient;


namespace Galvira.FinModelClient
{
    /// <summary>
    /// Client service.
    /// </summary>
    /// 

    public static class FimService
    {
        // public methods

        public static void Install(bool fTriggerPing)
        {
            FimLicenseService aLicenseService = null;
            if (FimServiceConfig.Services.HasFlag(FimServices.LicenseRevocationList))
            {
                aLicenseService = new FimLicenseService();
                App.Singleton.License.OnlineLicenseService = aLicenseService;
            }

            OnlineScript.Callbacks.RemoveAll(typeof(FimTelemetryService));
            if (FimServiceConfig.Services.HasFlag(FimServices.TelemetryData)
                || FimServiceConfig.Services.HasFlag(FimServices.TelemetryPing))
            {
                FimTelemetryService aTelemetryService = new FimTelemetryService();
                OnlineScript.Callbacks.Add(aTelemetryService);

                if (fTriggerPing)
                {
                    if (FimServiceConfig.TelemetryPingEnabled)
                        aTelemetryService.TelemetryPing();
                }
            }
        }
    }
}
