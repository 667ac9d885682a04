namespace Galvira.AppBase
{
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;

using SupportToolbar = Android.Support.V7.Widget.Toolbar;


/// <summary>
/// Shared methods for TextView user interface typefaces.
/// </summary>
public static class AppTypeface
    {
    #region Private Fields

    static bool m_fDidInit;
    static BotTypeface g_aTypeface = null;

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the OEM typeface, or null if none is configured.
    /// </summary>
    public static Typeface GetOEMTypeface(Context aContext)
        {
        // Null when no OEM_Typeface parameter is set, so callers must fall back to the default
        // font.
        return _GetTypeface()?.GetTypeface(aContext);
        }


    /// <summary>
    /// Sets the title text for the specified toolbar.
    /// </summary>
    public static void SetTitle(SupportToolbar aToolbar, int nTitleResID)
        {
        string sTitle = aToolbar.Context.GetString(nTitleResID);
        SetTitle(aToolbar, sTitle);
        }


    /// <summary>
    /// Sets the title text for the specified toolbar.
    /// </summary>
    public static void SetTitle(SupportToolbar aToolbar, string sTitle)
        {
        BotTypeface aTypeface = _GetTypeface();
        if (aTypeface != null)
            {
            // The custom typeface sets the title itself, so the plain Title property is skipped.
            aTypeface.SetTitle(aToolbar, sTitle);
            return;
            }
        aToolbar.Title = sTitle;
        }


    /// <summary>
    /// Sets the typeface for the specified TextView.
    /// </summary>
    public static void SetTypeface(TextView aTextView)
        {
        _GetTypeface()?.SetTypeface(aTextView);
        }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets typeface.
    /// </summary>
    static private BotTypeface _GetTypeface()
        {
        // The manifest is read once; a parameter changed after the first call is not seen.
        if (m_fDidInit == false)
            {
            string sFilename = null;

            App.Singleton.Manifest.AppParameters.TryGetValue("OEM_Typeface", out sFilename);

            // An empty or missing file name leaves the typeface null for the rest of the run.
            if (string.IsNullOrEmpty(sFilename) == false)
                {
                g_aTypeface = new BotTypeface(sFilename);
                }

            // Set even when no typeface is configured, so the manifest is not read again on each
            // call.
            m_fDidInit = true;
            }

        return g_aTypeface;
        }

    #endregion
    }
}
