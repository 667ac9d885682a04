/*
 * Routes biometric key storage and retrieval through one pluggable ITouchKey implementation held
 * in a static field. SetTouchKeyImpl must be called first; until then every property and method
 * returns None, null or false, or does nothing. Each call into the implementation is wrapped so an
 * exception never reaches the caller: the two properties drop it silently, while the four key
 * methods log it under their own name and report false.
 */
using System;

using Galvira.AppBase;
using static Galvira.AppBase.App;



namespace Galvira.Biometric
{
public static class TouchKey
{
    //----------------------------------------------------------------
    //   Properties
    //----------------------------------------------------------------

    public static ITouchKey Impl
        => g_aImpl;


    /// <summary>
    /// Replaces any earlier implementation; passing null returns every member to its no-biometrics
    /// behaviour.
    /// </summary>
    public static void SetTouchKeyImpl(ITouchKey aTouchKeyImpl)
    {
        g_aImpl = aTouchKeyImpl;
    }


    /// <summary>
    /// True for Touch, Face and also Unknown, since only None counts as absent, and None also
    /// covers no implementation or one that throws.
    /// </summary>
    public static bool HasBiometricAuthentication
        => (BiometricType != BiometricType.None);


    public static BiometricType BiometricType
    {
        get
        {
            if (g_aImpl == null) return BiometricType.None;

            BiometricType eType;
            try
            {
                eType = g_aImpl.BiometricType;
            }
            catch
            {
                // An implementation that throws here is treated as having no biometrics, and
                // nothing is logged.
                eType = BiometricType.None;
            }
            return eType;
        }
    }


    public static string BiometricName
    {
        get
        {
            if (g_aImpl == null) return null;

            string sName;
            try
            {
                sName = g_aImpl.BiometricName;
            }
            catch
            {
                // A failing name lookup yields null, the same result as having no implementation.
                sName = null;
            }
            return sName;
        }
    }


    //----------------------------------------------------------------
    //   Member Functions
    //----------------------------------------------------------------

    public static bool StoreTouchKey(string sTouchKeyName, byte[] vbTouchKey)
    {
        if (g_aImpl == null) return false;

        bool bOK;
        try
        {
            bOK = g_aImpl.StoreTouchKey(sTouchKeyName, vbTouchKey);
        }
        catch (Exception e)
        {
            Singleton.Logging.Exception(e, "StoreTouchKey");
            bOK = false;
        }
        return bOK;
    }


    public static bool RetrieveTouchKey(string sTouchKeyName, string sPrompt,
                                  TouchKeySuccessHandler fnSuccessHandler,
                                  TouchKeyFailureHandler fnFailureHandler)
    {
        if (g_aImpl == null) return false;
        
        bool bOK;
        try
        {
            // The bool only says whether the implementation accepted the request; the key or an
            // error text arrives through the handlers, which are passed on unchanged and never
            // called by this wrapper itself.
            bOK = g_aImpl.RetrieveTouchKey(sTouchKeyName, sPrompt,
                                           fnSuccessHandler, fnFailureHandler);
        }
        catch (Exception e)
        {
            Singleton.Logging.Exception(e, "RetrieveTouchKey");
            bOK = false;
        }
        return bOK;
    }


    public static void EraseTouchKey(string sTouchKeyName)
    {
        // Erase has no result, so a caller cannot tell when the key was left in place.
        if (g_aImpl == null) return;
        
        try
        {
            g_aImpl.EraseTouchKey(sTouchKeyName);
        }
        catch (Exception e)
        {
            Singleton.Logging.Exception(e, "EraseTouchKey");
        }
    }


    public static bool HaveTouchKey(string sTouchKeyName)
    {
        if (g_aImpl == null) return false;
        
        bool bOK;
        try
        {
            bOK = g_aImpl.HaveTouchKey(sTouchKeyName);
        }
        catch (Exception e)
        {
            Singleton.Logging.Exception(e, "HaveTouchKey");
            bOK = false;
        }
        return bOK;
    }

    
    //----------------------------------------------------------------
    //   Member Data
    //----------------------------------------------------------------

    private static ITouchKey g_aImpl;
};

} // end namespace
