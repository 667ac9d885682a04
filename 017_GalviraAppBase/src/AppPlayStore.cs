namespace Galvira.AppBase
{
using System;

using Android.App;
using Android.Content;
using Android.Provider;

using Google.Android.Vending.Licensing;

/// <summary>
/// Results of Google Play license check.
/// </summary>
public enum AppPlayStoreLicenseResult
    {
    /// <summary>
    /// Unknown.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// License OK.
    /// </summary>
    Licensed = 1,
    /// <summary>
    /// License not OK.
    /// </summary>
    NotLicensed = 2,
    }


/// <summary>
/// Checks Google Play license for the app.
/// </summary>
public class AppPlayStoreLicense : Java.Lang.Object, ILicenseCheckerCallback
    {
    #region Private Constants

    private const string SETTING_LICENCERESULT = "AppPlayStoreLicense_LicenseResult";

    #endregion

    #region Private Fields

    private AppPlayStoreLicenseResult m_nLicenseResult;
    private PolicyResponse m_nPolicyResponse;

    #endregion

    #region Internal Constructors

    internal AppPlayStoreLicense()
        {
        // The last stored result is the starting value, so a check that never answers leaves it at
        // whatever an earlier run recorded, or Unknown on a first run.
        m_nLicenseResult = (AppPlayStoreLicenseResult)(App.Singleton.Settings.GetIntValue(SETTING_LICENCERESULT, (int)AppPlayStoreLicenseResult.Unknown));
        }

    /// <summary>
    /// Used when no check runs; the given result is held in memory only and never written to
    /// settings.
    /// </summary>
    internal AppPlayStoreLicense(AppPlayStoreLicenseResult nLicenseResult)
        {
        this.m_nLicenseResult = nLicenseResult;
        }

    #endregion

    #region Public Properties

    /// <summary>
    /// License check result.
    /// </summary>
    public AppPlayStoreLicenseResult LicenseResult
        {
        get
            {
            return m_nLicenseResult;
            }
        }

    /// <summary>
    /// License policy response.
    /// </summary>
    public PolicyResponse PolicyResponse
        {
        get
            {
            return m_nPolicyResponse;
            }
        }

    #endregion

    #region ILicenseCheckerCallback Methods

    /// <summary>
    /// License checker finished.
    /// </summary>
    /// <param name="nPolicyResponse">License policy response.</param>
    public void Allow(PolicyResponse nPolicyResponse)
        {
        // Allow and DontAllow share one path; the response decides the result, not which callback
        // fired.
        _SetPolicyResponse(nPolicyResponse);
        }


    /// <summary>
    /// License checker error.
    /// </summary>
    /// <param name="nErrorCode">Error code.</param>
    public void ApplicationError(LicenseCheckerErrorCode nErrorCode)
        {
        // Errors are only logged; the result and policy response stay as they were.
        App.Singleton.Logging.Message("AppPlayStoreLicense.ApplicationError(" + nErrorCode.ToString() + ")");
        }


    /// <summary>
    /// License checker finished.
    /// </summary>
    /// <param name="nPolicyResponse">License policy response.</param>
    public void DontAllow(PolicyResponse nPolicyResponse)
        {
        _SetPolicyResponse(nPolicyResponse);
        }

    #endregion

    #region Private Methods

    /// <summary>
    /// Store policy response sent from Google Play.
    /// </summary>
    /// <param name="nPolicyResponse">Policy response.</param>
    private void _SetPolicyResponse(PolicyResponse nPolicyResponse)
        {
        m_nPolicyResponse = nPolicyResponse;

        // Any other response, such as Retry, records the policy response but leaves the result and
        // the stored setting unchanged.
        switch (nPolicyResponse)
            {
            case PolicyResponse.Licensed:
                m_nLicenseResult = AppPlayStoreLicenseResult.Licensed;
                // Persisting lets the next construction start from this result before the new
                // check answers.
                App.Singleton.Settings.SetIntValue(SETTING_LICENCERESULT, (int)m_nLicenseResult);
                break;

            case PolicyResponse.NotLicensed:
                m_nLicenseResult = AppPlayStoreLicenseResult.NotLicensed;
                App.Singleton.Settings.SetIntValue(SETTING_LICENCERESULT, (int)m_nLicenseResult);
                break;
            }
        }

    #endregion
    }


/// <summary>
/// Google Play Store license checking.
/// </summary>
public static class AppPlayStore
    {
    static AppPlayStoreLicense g_aPlayStoreLicense;

    /// <summary>
    /// Check the play store license.
    /// </summary>
    /// <param name="fForce">If true, license check is made regardless of whether it was done before.</param>
    /// <remarks>
    /// See: https://developer.android.com/google/play/licensing/getting-started
    /// </remarks>
    public static void StartCheckPlayStoreLicense(bool fForce)
        {
        // Should we check license?
        if (fForce || g_aPlayStoreLicense == null)
            {
            string sPublicKey = App.Singleton.Manifest.GetAppParameter("PlayStoreLicense");

            // Is license check enabled?
            if (string.IsNullOrEmpty(sPublicKey) == true)
                {
                // No key configured means no check runs and the app counts as licensed; nothing is
                // stored.
                g_aPlayStoreLicense = new AppPlayStoreLicense(AppPlayStoreLicenseResult.Licensed);
                return;
                }

            Context aContext = Application.Context;

            // Placeholder salt; replace with the app's own random bytes.
            byte[] aSalt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f };

            string sID = Settings.Secure.GetString(aContext.ContentResolver, Settings.Secure.AndroidId);

            IObfuscator aObfuscator = new AESObfuscator(aSalt, aContext.PackageName, sID);
            IPolicy aPolicy = new ServerManagedPolicy(aContext, aObfuscator);
            // The new object replaces any earlier one at once, so PlayStoreLicense shows the
            // stored result until the callback arrives.
            g_aPlayStoreLicense = new AppPlayStoreLicense();
            LicenseChecker aLicenseChecker = new LicenseChecker(Application.Context, aPolicy, sPublicKey);
            // The answer comes later through the callback methods; this call does not wait for it.
            aLicenseChecker.CheckAccess(g_aPlayStoreLicense);
            }
        }


    /// <summary>
    /// Gets the Play Store License checker.
    /// </summary>
    public static AppPlayStoreLicense PlayStoreLicense
        {
        get
            {
            // Null until StartCheckPlayStoreLicense has run.
            return g_aPlayStoreLicense;
            }
        }
    }
}
