namespace Galvira.AppBase
{

using System;
using System.Collections.Generic;

using Android.Content;

using Galvira.BotUtil;


/// <summary>
/// Android implementation.
/// </summary>
public class AppSettingsAndroid : AppSettings
    {
    /// <summary>
    /// Name of setting that contains if exit dialog should be confirmed.
    /// </summary>
    public const string SETTING_CONFIRMEXIT = "ConfirmExit";

    /// <summary>
    /// Name of setting that contains if screen screenshots are enabled.
    /// </summary>
    public const string SETTING_SCREENSHOTENABLED = "ScreenShotEnabled";

    #region Private Fields

    ISharedPreferences m_vPreferences;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aContext">Android application context.</param>
    public AppSettingsAndroid(Context aContext)
        {
        m_vPreferences = aContext.GetSharedPreferences("App", FileCreationMode.Private);

        // Passes the starting values on, so secure activities match the saved settings before any
        // setter runs.
        BotSecureActivity.TimeoutMilliseconds = this.Timeout;

        // Uses the default of GetBoolValue when the setting was never saved.
        BotSecureActivity.ScreenShotEnabled = this.GetBoolValue(SETTING_SCREENSHOTENABLED);
        }

    #endregion

    #region Public Properties

    /// <summary>
    /// Timeout in milliseconds, passed on to the secure activities.
    /// </summary>
    public override int Timeout
        {
        get
            {
            return base.Timeout;
            }
        set
            {
            base.Timeout = value;
            // Reads base.Timeout back rather than using value, so the secure activities get what
            // the base class actually kept.
            BotSecureActivity.TimeoutMilliseconds = base.Timeout;
            }
        }


    /// <summary>
    /// Gets or sets if exit dialog should be confirmed.
    /// </summary>
    public static bool ConfirmExit
        {
        get
            {
            // Exit confirmation defaults to on when the setting has never been saved.
            return ((AppSettingsAndroid)App.Singleton.Settings).GetBoolValue(SETTING_CONFIRMEXIT, true);
            }

        // The cast fails if App.Singleton.Settings is another AppSettings type.
        set
            {
            ((AppSettingsAndroid)App.Singleton.Settings).SetBoolValue(SETTING_CONFIRMEXIT, value);
            }
        }


    /// <summary>
    /// Gets or sets if screen screenshots are enabled app-wide.
    /// </summary>
    public static bool ScreenShotEnabled
        {
        get
            {
            return ((AppSettingsAndroid)App.Singleton.Settings).GetBoolValue(SETTING_SCREENSHOTENABLED);
            }

        set
            {
            ((AppSettingsAndroid)App.Singleton.Settings).SetBoolValue(SETTING_SCREENSHOTENABLED, value);
            // Applied at once, so secure activities follow the change without a restart.
            BotSecureActivity.ScreenShotEnabled = value;
            }
        }

    #endregion

    #region Protected/Internal Methods

    /// <summary>
    /// Gets a setting value.
    /// </summary>
    /// <param name="sValueName">Name of setting value.</param>
    protected override string OnGetValue(string sValueName)
        {
        // Returns null for a name that was never set, which lets the base class use its default.
        return m_vPreferences.GetString(sValueName, null);
        }


    /// <summary>
    /// Sets a setting value.
    /// </summary>
    /// <param name="sValueName">Name of setting value.</param>
    /// <param name="sValue">Value to set.</param>
    protected override void OnSetValue(string sValueName, string sValue)
        {
        ISharedPreferencesEditor e = m_vPreferences.Edit();
        e.PutString(sValueName, sValue);
        // Commit writes synchronously, so the value is on disk before this method returns.
        e.Commit();
        }


    /// <summary>
    /// Deletes a setting value.
    /// </summary>
    /// <param name="sValueName">Name of setting value.</param>
    protected override void OnDeleteValue(string sValueName)
        {
        ISharedPreferencesEditor e = m_vPreferences.Edit();
        e.Remove(sValueName);
        e.Commit();
        }


    /// <summary>
    /// Gets all value names.
    /// </summary>
    protected override string[] OnGetValueNames()
        {
        // Takes every key in the "App" preferences file, whatever its value type.
        ICollection<String> aKeys = m_vPreferences.All.Keys;
        string[] aValues = new string[aKeys.Count];
        aKeys.CopyTo(aValues, 0);
        return aValues;
        }

    #endregion
    }
}
