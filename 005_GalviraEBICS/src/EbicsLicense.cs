/*
 * Holds the process-wide usage license as a verified JWT and exposes its claims. The static
 * constructor tries to load a token file next to the executing assembly and swallows any failure,
 * so a missing or rejected file just leaves no license. SetLicenseToken checks audience, RS256
 * signature against the embedded public key, and current validity. Only after all three pass does
 * it replace the shared token and subject, which HaveValidLicense, Subject and the claim getters
 * then read.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;

using Galvira.Json;
using Galvira.Crypto;


namespace Galvira.EBICS
{
  //============================================================================
  /// <summary>
  /// Public container class for all usage-license related methods.
  /// </summary>
  //============================================================================

  public static class EbicsLicense
  {
    // RSA public-key to verify license
    private const string PUBLICRSAKEY =
      "-----BEGIN RSA PUBLIC KEY-----\r\n" +
      "MIIBCgKCAQEAhOkmncuCgq4E0G+eLpp20+xXWTT72IsZ71Yp9hCoYYCxA55MpJGc\r\n" +
      "7NolT2WaER7j7TwhsaP8dRMsDGmkb4SmXzqZEjUfGlY1Q4buSCyyNDb3Qvs1B4AM\r\n" +
      "wU9esgjzcda/l6vyA/elGztTq57ZAFv6RVm/Jy70uqMxdTU3fJbVxo3SYXdE603Y\r\n" +
      "UORSXeJP1FbBi21qmksiHInsZ+kO4oznVDL00gACY4xg4iwfxKrICBz9Seg75As7\r\n" +
      "EdPEo6JbKFd5qJBu6WniiYQBQLgKUE27ma2sO6nxiaifLfVe79bbviiWC7rHsWew\r\n" +
      "jWUcyJb83FJOujh5n1bgXt/BkF8F0559WQIDAQAB\r\n" +
      "-----END RSA PUBLIC KEY-----\r\n";


    // License file name
    private const string LICENSEFILE = "EbicsLicense.jwt";

    // Expected license audience
    private const string AUDIENCE = "EbicsApi";


    // Current license
    static JsonJwt g_aLicenseJwt;

    // Current licensee
    static string g_sSubject;


    // static ctor
    static EbicsLicense()
    {
      // auto-set license-file in current assembly dir if present
      try
      {
        string sLicenseFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LICENSEFILE);

        // Errors from reading or validating the file land in the empty catch, so an invalid or
        // expired file leaves HaveValidLicense false.
        if (File.Exists(sLicenseFile))
        {
          // set what we found
          SetLicenseToken(File.ReadAllText(sLicenseFile, Encoding.UTF8));
        }
      }
      catch
      {
      }
    }

    public static void SetLicenseToken(string sToken)
    {
      SetLicenseToken(sToken, null);
    }

    public static void SetLicenseToken(string sToken, string sSubject)
    {
      // Checks run in order: audience, signature, validity. Each failure throws before the static
      // fields change, so a previously accepted license stays in place.
      JsonJwt aLicenseJwt = JsonJwt.ParseToken(sToken);

      // check audience
      if (aLicenseJwt.Audience != AUDIENCE)
      {
        throw new ApplicationException("Invalid EbicsLicense.jwt audience!");
      }

      CryRSA aPublicKey = CryUtil.PemDecodeRsaPublicKey(PUBLICRSAKEY);

      if (!aLicenseJwt.VerifyRS256(aPublicKey))
      {
        throw new ApplicationException("Invalid EbicsLicense.jwt signature!");
      }

      if (!aLicenseJwt.IsNowValid())
      {
        throw new ApplicationException("EbicsLicense.jwt is expired!");
      }

      g_aLicenseJwt = aLicenseJwt;
      // A null or empty sSubject falls back to the token's own Subject claim.
      g_sSubject = (string.IsNullOrEmpty(sSubject) ? aLicenseJwt.Subject : sSubject);
    }

    public static bool HaveValidLicense
    {
      // True once any token has passed SetLicenseToken; expiry is checked only then, not on each
      // read.
      get { return (g_aLicenseJwt != null); }
    }

    public static string Subject
    {
      get { return g_sSubject; }
    }

    internal static string GetClaim(string sClaim)
    {
      // No loaded license or no such claim gives null; otherwise the claim's string form is
      // returned.
      if (g_aLicenseJwt == null)
        return null;

      JsonValue jsonValue = g_aLicenseJwt.GetClaim(sClaim);

      if (jsonValue == null)
        return null;

      return jsonValue.ValueAsString;
    }

    public static bool GetClaimBool(string sClaim)
    {
      // Same lookup as GetClaim, but a missing license or claim yields false.
      if (g_aLicenseJwt == null)
        return false;

      JsonValue jsonValue = g_aLicenseJwt.GetClaim(sClaim);

      if (jsonValue == null)
        return false;

      return jsonValue.ValueAsBoolean;
    }
  }
  //============================================================================
}
