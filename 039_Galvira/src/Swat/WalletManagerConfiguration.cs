using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.Crypto;
using Galvira.SubFileSystem;

namespace Galvira.Swat
{
    /// <summary>
    /// Wallet manager settings, error messages and password ratings.
    /// </summary>
    public partial class WalletManager
    {
        /// <summary>
        /// Runs on the first use of the type, before any instance. Reading a wallet setting touches
        /// App.Singleton, so the app must be set up first.
        /// </summary>
        static WalletManager()
        {
            // Don't use our singleton WalletManager.Singleton value in the constructor,
            // because that might create infinite recursion. The global static variables
            // just need to be initialized from the app manifest.
            AppManifest aManifest = App.Singleton.Manifest;

            // Initialize the password requirements

            g_sWalletDefaultName = aManifest.GetAppParameter(MANIFEST_WALLETDEFAULTNAME)
                ?? Txt.Get(MANIFEST_WALLETDEFAULTNAME);

            g_sWalletSuffix = aManifest.GetAppParameter(MANIFEST_WALLETSUFFIX)
                ?? ".wlt";

            // A missing parameter gives Guid.Empty. A non-null value that is not a GUID throws,
            // which fails the static constructor and makes the whole type unusable.
            g_tWalletTypeGuid = new Guid(aManifest.GetAppParameter(MANIFEST_WALLETTYPEGUID)
                ?? "00000000000000000000000000000000"); // Null (invalid) GUID if not found.

            // A minimum length of 1 still allows any non-empty password; the empty string is
            // refused separately in GetPasswordRating.
            g_nWalletPasswordMinLength = _GetIntManifestParameter(MANIFEST_WALLETPASSWORDMINLENGTH, 1, aManifest);

            // Read but not used by GetPasswordRating, which rates strength against
            // SECONDS_PER_PASSWORD instead.
            g_nWalletPasswordMinStrength = _GetIntManifestParameter(MANIFEST_WALLETPASSWORDMINSTRENGTH, 1, aManifest);

            g_nWalletPasswordCharClasses = (CryPasswordCharClasses)_GetIntManifestParameter(
                MANIFEST_WALLETPASSWORDCHARCLASSES, 0, aManifest);

            g_sWalletPasswordCreatePrompt = aManifest.GetAppParameter(MANIFEST_WALLETPASSWORDCREATEPROMPT);

            g_nWalletPenaltyAttempts = _GetIntManifestParameter(MANIFEST_WALLETPENALTYATTEMPTS, 0, aManifest);

            g_nWalletPenaltySeconds = _GetIntManifestParameter(MANIFEST_WALLETPENALTYSECONDS, 0, aManifest);

            // Any non-zero number turns private storage on.
            g_fWalletPrivateStorage = _GetIntManifestParameter(MANIFEST_WALLETPRIVATESTORAGE, 0, aManifest) != 0;

            g_nWalletSecurityFlags = (SubFileSecurityFlags)_GetIntManifestParameter(MANIFEST_WALLETSECURITYFLAGS, 0, aManifest);
        }

        #region Configuration settings accessors

        private const string SETTING_WALLETFILESPATH = "WalletFilesPath";
        private const string SETTING_BACKUPPATH = "BackupPath";
        private const string SETTING_MAXBACKUPS = "WalletManager_MaxBackups";
        private const string SETTING_CLOUDSERVICE = "WalletManager_CloudService";
        private const string SETTING_LASTWALLET = "WalletManager_LastWallet";

        // Current wallet files path; initialized from the settings or to the default path.
        private string m_sWalletFilesPath;

        // Path to wallet backup files of local wallet files
        private string m_sBackupPath;

        // Controls how many wallet backup files to maintain
        /// <summary>Default number of wallet backup files per wallet.</summary>
        public const int DEFAULT_MAXBACKUPS = 30;
        /// <summary>Maximum allowed wallet backup files per wallet.</summary>
        public const int MAXIMUM_MAXBACKUPS = 100;

        // Seconds assumed per password guess when rating password strength
        private const double SECONDS_PER_PASSWORD = 1.0 / 400.0;

        /// <summary>
        /// Gets or sets the storage path of wallet backups.
        /// </summary>
        /// <remarks>
        /// Values read from and saved to <b>.settings</b> file as parameter <b>BackupPath</b>.
        /// Absent the default path will be used.
        /// </remarks>
        public string BackupPath
        {
            get
            {
                // Cached like WalletFilesPath; the settings are read once until the setter changes
                // the value.
                if (m_sBackupPath == null)
                {
                    // Only non-sandboxed apps are allowed to choose a different
                    // wallet files path.
                    if (App.Singleton.AppSandboxed == false)
                    {
                        m_sBackupPath = App.Singleton.Settings.GetValue(SETTING_BACKUPPATH);

                        // Check for valid backup path. If it is valid, Directory.GetFiles
                        // succeeds.
                        try
                        {
                            // A path that exists but cannot be listed, for example without access,
                            // falls back to the default. A path that does not exist is kept and
                            // BackupWallet creates it.
                            if (m_sBackupPath != null
                                && Directory.Exists(m_sBackupPath))
                            {
                                Directory.GetFiles(m_sBackupPath, "*");
                            }
                        }
                        catch
                        {
                            // Fall back to default backup path
                            m_sBackupPath = null;
                        }
                    }
                    if (string.IsNullOrEmpty(m_sBackupPath))
                    {
                        m_sBackupPath = DefaultBackupPath;
                    }
                }

                return m_sBackupPath;
            }

            set
            {
                if (App.Singleton.AppSandboxed == false)
                {
                    // Only non-sandboxed apps are allowed to choose a different
                    // backup path
                    string sBackupPath = value?.Trim();
                    if (string.IsNullOrEmpty(sBackupPath))
                        sBackupPath = null;

                    // Store null in the settings file to use the default path.
                    if (sBackupPath == DefaultBackupPath)
                        sBackupPath = null;
                    if (sBackupPath != m_sBackupPath)
                    {
                        App.Singleton.Settings.SetValue(SETTING_BACKUPPATH, sBackupPath);
                        m_sBackupPath = sBackupPath;

                        // Wallet files will not be affected, so just update the list.
                        RefreshWalletList();
                    }
                }
            }
        }

        /// <summary>
        /// Whether the user has selected a path for BackupPath.
        /// </summary>
        public bool HasUserBackupPath
        {
            get
            {
                bool fHasPath = false;
                if (App.Singleton.AppSandboxed == false)
                {
                    // Only non-sandboxed apps are allowed to choose a different
                    // backup path.
                    fHasPath = !string.IsNullOrEmpty(App.Singleton.Settings.GetValue(SETTING_BACKUPPATH));
                }

                return fHasPath;
            }
        }

        /// <summary>
        /// Settings access to MaxWalletBackups configuration option.
        /// </summary>
        /// <remarks>
        /// Values read from and saved to <b>.settings</b> file as parameter <b>WalletManager_MaxBackups</b>.
        /// Absent the value, DEFAULT_MAXBACKUPS is applied.
        /// </remarks>
        public int MaxBackups
        {
            get
            {
                // Clamped on each read so a hand-edited settings value stays within 0 to
                // MAXIMUM_MAXBACKUPS.
                return _ConfineMaxBackupsValue(App.Singleton.Settings.GetIntValue(SETTING_MAXBACKUPS,
                    DEFAULT_MAXBACKUPS));
            }
            set
            {
                int nMaxBackups = _ConfineMaxBackupsValue(value);

                App.Singleton.Settings.SetIntValue(SETTING_MAXBACKUPS, nMaxBackups);
            }
        }

        /// <summary>
        /// Gets or sets the cloud service to use, by cloud service plugin name.
        /// </summary>
        public string CloudService
        {
            set
            {
                // Null is stored as "NONE" so the constructor can tell a disconnect from a missing
                // setting.
                App.Singleton.Settings.SetValue(SETTING_CLOUDSERVICE, value ?? "NONE");
            }
            get
            {
                return App.Singleton.Settings.GetValue(SETTING_CLOUDSERVICE);
            }
        }

        /// <summary>
        /// Gets or sets the last wallet used. Set to null or an empty string to erase the setting.
        /// </summary>
        public string LastWalletFilePath
        {
            get
            {
                return App.Singleton.Settings.GetValue(SETTING_LASTWALLET);
            }
            set
            {
                // Stored as given. GetDefaultWallet treats null and empty as no last wallet.
                App.Singleton.Settings.SetValue(SETTING_LASTWALLET, value);
            }
        }

        /// <summary>
        /// Call this to set the wallet that should be considered "last used".
        /// </summary>
        /// <param name="aWalletInfo">The wallet info object to get settings from. This may be null to
        /// erase the last used setting.</param>
        public void SetLastWallet(WalletInfo aWalletInfo)
        {
            LastWalletFilePath = (aWalletInfo != null) ? aWalletInfo.FilePath : null;
        }

        private static int _ConfineMaxBackupsValue(int nMaxBackups)
        {
            // Negative becomes the default, not zero, while 0 is kept and means keep no backups.
            // For example, -5 gives 30, 0 gives 0 and 250 gives 100.
            if (nMaxBackups < 0)
            {
                nMaxBackups = DEFAULT_MAXBACKUPS;
            }
            if (nMaxBackups > MAXIMUM_MAXBACKUPS)
            {
                nMaxBackups = MAXIMUM_MAXBACKUPS;
            }

            return nMaxBackups;
        }

        #endregion

        #region Password and wallet names in the manifest

        /// <summary>Determine whether a wallet file name is acceptable or not.</summary>
        /// <remarks>
        /// <para>Wallet files starting with a "." are reserved for marker and status files.</para>
        /// </remarks>
        /// <param name="sWalletName">The proposed wallet file name. This should be a filename with
        /// out a directory specification.</param>
        /// <returns>True if the name should be available for use by the user.</returns>
        public static bool IsValidWalletName(string sWalletName)
        {
            char[] arRestricted = new char[] {
                '\u0000', '\u0001', '\u0002', '\u0003', '\u0004', '\u0005', '\u0006', '\u0007',
                '\u0008', '\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u000E', '\u000F',
                '\u0010', '\u0011', '\u0012', '\u0013', '\u0014', '\u0015', '\u0016', '\u0017',
                '\u0018', '\u0019', '\u001A', '\u001B', '\u001C', '\u001D', '\u001E', '\u001F',
                '"', '<', '>', '|',
                '/', '\\', ':' , '?', '*', '&',
            };

            // Any restricted letter?
            if (sWalletName.IndexOfAny(arRestricted) >= 0)
                return false;

            // Can't start with a period. These are reserved for unlisted files.
            if (sWalletName.StartsWith("."))
                return false;

            return true;
        }

        /// <summary>Create an error message suitable for a UI warning alert box.</summary>
        /// <remarks>
        /// <para>Codes without a specific message get a generic message that includes
        /// the error number.</para>
        /// </remarks>
        /// <param name="nErrorCode">The result code to describe.</param>
        public static string GetErrorMessage(SubFileResult nErrorCode)
        {
            // The generic message with the number is the default for codes not listed and for the
            // cases below that only break.
            string sMessage = Txt.Format("WalletManager_SubFileError", (int)nErrorCode);
            switch (nErrorCode)
            {
            case SubFileResult.InUse:
                sMessage = Txt.Get("WalletManager_SubFileErrorInUse");
                break;

            case SubFileResult.InvalidArg:
                break;

            case SubFileResult.InvalidCfg:
                break;

            case SubFileResult.InvalidToken:
                // Pick the message that matches the device's biometric type.
                if (TouchKey.BiometricType == BiometricType.Face)
                {
                    sMessage = Txt.Get("WalletManager_SubFileErrorInvalidFaceToken");
                }
                else if (TouchKey.BiometricType == BiometricType.Fingerprint)
                {
                    sMessage = Txt.Get("WalletManager_SubFileErrorInvalidFingerprintToken");
                }
                else
                {
                    sMessage = Txt.Get("WalletManager_SubFileErrorInvalidToken");
                }
                break;

            case SubFileResult.FileNotExists:
                sMessage = Txt.Get("WalletManager_SubFileErrorFileNotExists");
                break;

            case SubFileResult.IoError:
                sMessage = Txt.Get("WalletManager_SubFileErrorFileIoError");
                break;

            case SubFileResult.MissingToken:
                break;

            case SubFileResult.WrongPassword:
                sMessage = Txt.Get("WalletManager_SubFileErrorWrongPassword");
                break;

            case SubFileResult.WeakPassword:
                break;

            case SubFileResult.BadSubFile:
                sMessage = Txt.Get("WalletManager_SubFileErrorBadSubFile");
                break;

            case SubFileResult.NoSubFile:
                sMessage = Txt.Get("WalletManager_SubFileErrorNoSubFile");
                break;

            case SubFileResult.Success:
                sMessage = null;
                break;

            // These extra codes are casts of small integers. They must not equal any SubFileResult
            // member in this switch, or the file would not compile.
            case SUBFILERESULT_LOGINPENALTY:
                sMessage = Txt.Format("WalletManager_SubFileErrorLoginPenalty", g_nWalletPenaltySeconds);
                break;

            case SUBFILERESULT_ACTIVATEFACEIDFAILED:
                sMessage = Txt.Get("WalletManager_SubFileErrorNoFaceAuthentication");
                break;

            case SUBFILERESULT_ACTIVATETOUCHIDFAILED:
                sMessage = Txt.Get("WalletManager_SubFileErrorNoFingerprintAuthentication");
                break;

            case SUBFILERESULT_LOCKFAILED:
                sMessage = Txt.Get("WalletManager_SubFileErrorLockFailed");
                break;
            }

            return sMessage;
        }

        /// <summary>
        /// Rate a password and return an appropriate message to the user about the
        /// acceptability of the password.
        /// </summary>
        /// <param name="sPassword">The password to look at.</param>
        /// <param name="sRatingText">A short text message relating to the password
        /// status.</param>
        /// <param name="sRatingMessage">A longer text message relating to the password
        /// status, with passwords that are marginal offering a warning, and passwords
        /// that are not acceptable, prompting the user to try again. This may be set
        /// to null for passwords that are OK, so should be handled programatically.</param>
        /// <returns>A rating for the password.</returns>
        public static WalletPasswordRating GetPasswordRating(string sPassword,
            out string sRatingText, out string sRatingMessage)
        {
            // The empty check comes first, so a zero minimum length still refuses an empty
            // password.
            if (string.IsNullOrEmpty(sPassword))
            {
                sRatingText = Txt.Get("WalletManager_PasswordRatingNone");
                sRatingMessage = Txt.Get("WalletManager_PasswordNone");

                // An empty password is never accepted
                return WalletPasswordRating.NotAcceptable;
            }

            if (sPassword.Length < g_nWalletPasswordMinLength)
            {
                sRatingText = Txt.Get("WalletManager_PasswordRatingTooShort");
                sRatingMessage = Txt.Format("WalletManager_PasswordTooShort", g_nWalletPasswordMinLength);
                return WalletPasswordRating.NotAcceptable;
            }

            // Check for required character classes..
            if (g_nWalletPasswordCharClasses != CryPasswordCharClasses.None)
            {
                CryPasswordCharClasses nCharClasses = CryPasswordGenerator.GetCharClasses(sPassword);

                // Every required class bit must be present; extra classes do not matter.
                if ((g_nWalletPasswordCharClasses & nCharClasses) != g_nWalletPasswordCharClasses)
                {
                    sRatingText = Txt.Get("WalletManager_PasswordRatingTooFewCharClasses");
                    sRatingMessage = Txt.Get("WalletManager_PasswordNotAccepted");
                    // Only the manifest prompt is appended, not the fallback from
                    // WalletPasswordCreatePrompt.
                    if (g_sWalletPasswordCreatePrompt != null)
                    {
                        sRatingMessage += Environment.NewLine + Environment.NewLine
                            + g_sWalletPasswordCreatePrompt;
                    }

                    // Try again, please
                    return WalletPasswordRating.NotAcceptable;
                }

                sRatingText = Txt.Get("WalletManager_PasswordRatingOK");
                sRatingMessage = null;
                return WalletPasswordRating.AcceptOK;
            }

            // Compute the rating based on length and character class combinations.
            double dStrength = CryPasswordGenerator.GetStrength(sPassword);

            // Strength is rated against the assumed guess rate, so a faster rate would lower every
            // rating.
            CryPasswordRating nRating = CryPasswordGenerator.GetRating(dStrength, SECONDS_PER_PASSWORD);

            WalletPasswordRating nGuiRating = WalletPasswordRating.NotAcceptable;

            switch (nRating)
            {
            case CryPasswordRating.NotAcceptable:
                nGuiRating = WalletPasswordRating.NotAcceptable;
                sRatingText = Txt.Get("WalletManager_PasswordRatingNone");
                sRatingMessage = Txt.Get("WalletManager_PasswordNone");
                break;

            case CryPasswordRating.Weak:
                nGuiRating = WalletPasswordRating.AcceptWithWarning;
                sRatingText = Txt.Get("WalletManager_PasswordRatingWeak");
                sRatingMessage = Txt.Get("WalletManager_PasswordWeak");
                break;

            case CryPasswordRating.Medium:
                nGuiRating = WalletPasswordRating.AcceptWithWarning;
                sRatingText = Txt.Get("WalletManager_PasswordRatingMedium");
                sRatingMessage = Txt.Get("WalletManager_PasswordWeak");
                break;

            case CryPasswordRating.Strong:
                nGuiRating = WalletPasswordRating.AcceptOK;
                sRatingText = Txt.Get("WalletManager_PasswordRatingStrong");
                sRatingMessage = null;
                break;

            case CryPasswordRating.VeryStrong:
                nGuiRating = WalletPasswordRating.AcceptOK;
                sRatingText = Txt.Get("WalletManager_PasswordRatingVeryStrong");
                sRatingMessage = null;
                break;

            // An unknown rating leaves NotAcceptable with both texts null, so callers must allow
            // null texts.
            default:
                sRatingText = null;
                sRatingMessage = null;
                break;
            }

            return nGuiRating;
        }

        private static int _GetIntManifestParameter(string sParameterName,
            int nDefaultValue, AppManifest aManifest)
        {
            string sValue = aManifest.GetAppParameter(sParameterName);
            if (!string.IsNullOrEmpty(sValue))
                return Int32.Parse(sValue);

            return nDefaultValue;
        }

        #endregion
    }
}
