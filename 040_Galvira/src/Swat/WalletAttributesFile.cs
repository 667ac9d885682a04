/*
 * Keeps per-wallet attributes in an encrypted AppSettingsFile stored as a hidden ".att" file
 * beside the wallet file: modified time, numeric-password flag, login-failure count and time, and
 * one sync time per cloud. The public constructor derives the attributes path from the wallet
 * path. FromFile opens an existing attributes file and gives null if that throws. Getters fall
 * back to defaults when no settings file is held, while each property setter and update method
 * writes its values and flushes at once. MoveSettingsFile and DeleteSettingsFile relocate or
 * remove the backing file, and deletion leaves the settings field null.
 */
using System;
using System.IO;
using Galvira.SubFileSystem;
using Galvira.AppBase;
using Galvira.Cloud;
using Galvira.Biometric;

namespace Galvira.Swat
{
    // For now, this is simply an encrypted settings file (AppSettingsFile), stored as a hidden
    // file next to the wallet file.

    internal class WalletAttributesFile
    {
        //
        // Layout of wallet attributes file
        //

        private static readonly byte[] CRYPTKEY =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Key under which older attributes files stored the wallet path; this class only reads it
        /// and removes it during MoveSettingsFile, never writes it.
        /// </summary>
        private const string _LEGACY_ATT_FILEPATH = "FilePath";
        private const string ATT_MODIFIEDTIME = "ModifiedTime";
        private const string ATT_NUMERICPASSWORD = "NumericPassword";
        private const string ATT_CONSECUTIVELOGINFAILURES = "ConsecutiveLoginFailures";
        private const string ATT_LASTLOGINFAILURE = "LastLoginFailure";
        private const string ATT_CLOUDSYNCTIME = "CloudSyncTime";

        private WalletManager m_aManager;
        private AppSettingsFile m_aSettingsFile;

        //
        // Constructors
        //

        // For creating new:

        public WalletAttributesFile(WalletManager aManager, string sWalletFilePath) : this(aManager)
        {
            // The attributes path is a hidden sibling of the wallet, e.g. "C:\Wallets\home.swt"
            // gives "C:\Wallets\.home.swt.att".
            string sAttsFilePath = _DeriveAttributesFilePath(sWalletFilePath);

            m_aSettingsFile = new AppSettingsFile(sAttsFilePath, CRYPTKEY);
        }

        /// <summary>
        /// Forms the private constructor, but does not set up the file itself.
        /// </summary>
        private WalletAttributesFile(WalletManager aManager)
        {
            m_aManager = aManager;
        }

        /// <summary>
        /// Uses the private constructor because the path is already the attributes file itself, not
        /// a wallet path to derive it from. Any exception while opening is logged and null is
        /// returned, so callers must check the result.
        /// </summary>
        internal static WalletAttributesFile FromFile(WalletManager aManager, string sAttributesFilePath)
        {
            WalletAttributesFile aWalletAttributesFile = null;

            try
            {
                // The settings file is opened before the wrapper is built, so a failure here
                // leaves nothing half-constructed.
                AppSettingsFile aSettingsFile = new AppSettingsFile(sAttributesFilePath, CRYPTKEY);

                aWalletAttributesFile = new WalletAttributesFile(aManager);
                aWalletAttributesFile.m_aSettingsFile = aSettingsFile;
            }
            catch (Exception x)
            {
                App.Singleton.Logging.Exception(x, "FromFile");
            }

            return aWalletAttributesFile;
        }

        //
        // Properties
        //

        public string AttributesFilePath
        {
            // Null once DeleteSettingsFile has run.
            get { return m_aSettingsFile?.FileName; }
        }

        //legacy
        internal string LegacyWalletFilePath
        {
            get { return m_aSettingsFile?.GetValue(_LEGACY_ATT_FILEPATH); }
        }

        public DateTime ModifiedTime
        {
            get
            {
                if (m_aSettingsFile == null)
                {
                    return DateTime.MinValue;
                }
                return m_aSettingsFile.GetDateTimeValue(ATT_MODIFIEDTIME);
            }
            set
            {
                m_aSettingsFile.SetDateTimeValue(ATT_MODIFIEDTIME, value, true);
                m_aSettingsFile.Flush();
            }
        }

        public bool NumericPassword
        {
            get
            {
                if (m_aSettingsFile == null)
                {
                    return false;
                }
                return m_aSettingsFile.GetBoolValue(ATT_NUMERICPASSWORD);
            }
            set
            {
                m_aSettingsFile.SetBoolValue(ATT_NUMERICPASSWORD, value);
                m_aSettingsFile.Flush();
            }
        }

        public int ConsecutiveLoginFailures
        {
            get
            {
                if (m_aSettingsFile == null)
                {
                    return 0;
                }

                // A missing count reads as 0.
                return m_aSettingsFile.GetIntValue(ATT_CONSECUTIVELOGINFAILURES, 0);
            }
        }

        public DateTime LastLoginFailure
        {
            get
            {
                if (m_aSettingsFile == null)
                {
                    return DateTime.MinValue;
                }

                return m_aSettingsFile.GetDateTimeValue(ATT_LASTLOGINFAILURE);
            }
        }

        /// <summary>
        /// Sets the count to zero and stores DateTime.MinValue as the last failure, so
        /// LastLoginFailure then matches the value a fresh file reports. The numeric-password flag
        /// comes from the caller, and all three values go out in one flush.
        /// </summary>
        public void ResetLoginFailures(bool fNumericPassword)
        {
            m_aSettingsFile.SetBoolValue(ATT_NUMERICPASSWORD, fNumericPassword);
            m_aSettingsFile.SetIntValue(ATT_CONSECUTIVELOGINFAILURES, 0);
            m_aSettingsFile.SetDateTimeValue(ATT_LASTLOGINFAILURE, DateTime.MinValue, false);
            m_aSettingsFile.Flush();
        }

        /// <summary>
        /// The new count is read through ConsecutiveLoginFailures before writing, e.g. a stored 2
        /// becomes 3. Each failure also clears the numeric-password flag and stamps the local time.
        /// </summary>
        public void AddLoginFailure()
        {
            m_aSettingsFile.SetBoolValue(ATT_NUMERICPASSWORD, false);
            m_aSettingsFile.SetIntValue(ATT_CONSECUTIVELOGINFAILURES, (this.ConsecutiveLoginFailures + 1));
            m_aSettingsFile.SetDateTimeValue(ATT_LASTLOGINFAILURE, DateTime.Now, false);
            m_aSettingsFile.Flush();
        }

        //
        // Methods
        //

        public DateTime GetCloudSync(string sCloudName)
        {
            // A null or empty cloud name gives DateTime.MinValue without reading the file.
            DateTime tCloudSync = DateTime.MinValue;

            if (!string.IsNullOrEmpty(sCloudName))
            {
                string sSetting = _GetCloudSyncSettingName(sCloudName);
                tCloudSync = m_aSettingsFile.GetDateTimeValue(sSetting);
            }

            return tCloudSync;
        }

        public void UpdateCloudSync(string sCloudName, DateTime tCloudSyncTime)
        {
            // A null or empty cloud name is ignored and nothing is written.
            if (!string.IsNullOrEmpty(sCloudName))
            {
                string sSetting = _GetCloudSyncSettingName(sCloudName);
                m_aSettingsFile.SetDateTimeValue(sSetting, tCloudSyncTime, true);
                m_aSettingsFile.Flush();
            }
        }

        public void MoveSettingsFile(string sNewWalletFilePath)
        {
            // The old path is captured first because SaveAs below moves the settings to a new
            // name.
            string sFilePath = m_aSettingsFile.FileName;

            string sAttsFilePath = _DeriveAttributesFilePath(sNewWalletFilePath);

            // The old file is removed and the legacy path key dropped before the values are saved
            // under the path derived from the new wallet location.
            File.Delete(sFilePath);

            m_aSettingsFile.DeleteValue(_LEGACY_ATT_FILEPATH);

            m_aSettingsFile.SaveAs(sAttsFilePath, false);
        }

        public void DeleteSettingsFile()
        {
            if (m_aSettingsFile != null)
            {
                // Values are cleared before the file is removed, and the delete is skipped if the
                // file is already gone.
                m_aSettingsFile.DeleteAll();

                if (File.Exists(m_aSettingsFile.FileName))
                {
                    File.Delete(m_aSettingsFile.FileName);
                }

                // Clearing the field makes the getters return their defaults from here on.
                m_aSettingsFile = null;
            }
        }

        private string _GetCloudSyncSettingName(string sCloudName)
        {
            sCloudName = Txt.Squeeze(sCloudName);
            // Each cloud gets its own key, built from the squeezed cloud name after a fixed
            // prefix.
            return "CloudSyncTime_" + sCloudName;
        }

        private static string _DeriveAttributesFilePath(string sWalletFilePath)
        {
            const string sExt = ".att";

            string sDir = Path.GetDirectoryName(sWalletFilePath);
            string sFileName = Path.GetFileName(sWalletFilePath);

            return Path.Combine(sDir, "." + sFileName + sExt);
        }
    }
}
