using System;
using System.IO;

namespace Galvira.EBICS
{
    /// <summary>
    /// Static class that provides configuration of file system and environment variables.
    /// </summary>
    public static class EbicsConfig
    {
        /// <summary>
        /// File and directory based contact folder.
        /// </summary>
        public static string ContactFolderPath {
            get {
                return _GetEnvironmentPath(GALVIRA_EBICS_CONTACTFOLDERPATH);
            }
            set {
                // The path is stored in the process and user environment and must be rooted or the
                // setter throws.
                _SetEnvironmentPath(GALVIRA_EBICS_CONTACTFOLDERPATH, value);

                // Reset default contact folder to use new environment variable value.
                EbicsContactFolder.ResetDefault();
            }
        }

        /// <summary>
        /// Default path for ContactFolderPath property if not set.
        /// </summary>
        public static string DefaultContactFolderPath {
            get {
                // Used when the environment variable is not set; this property does not apply that
                // default by itself.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galvira", "EBICS");
            }
        }

        /// <summary>
        /// Path name of external file spooler executable binary.
        /// </summary>
        public static string SpoolerBinaryPath {
            get {
                return _GetEnvironmentPath(GALVIRA_EBICS_SPOOLERBINARYPATH);
            }
            set {
                _SetEnvironmentPath(GALVIRA_EBICS_SPOOLERBINARYPATH, value);
            }
        }

        /// <summary>
        /// Path name of file system directory to store file spooler transactions in. Transaction subdirectories will be created directly in this directory.
        /// </summary>
        public static string SpoolerFolderPath {
            get {
                return _GetEnvironmentPath(GALVIRA_EBICS_SPOOLERFOLDERPATH);
            }
            set {
                _SetEnvironmentPath(GALVIRA_EBICS_SPOOLERFOLDERPATH, value);

                // To keep file spooler consistent: Reset default contact folder (folder mode without contact folder).
                EbicsContactFolder.ResetDefault();
            }
        }

        /// <summary>
        /// Username of file spooler administrator account (normally root), used for starting auxiliary EBICS processes with higher
        /// privileges.
        /// NOTE: Transaction based file system security would be more suitable, but hard to implement.
        /// </summary>
        public static string SpoolerUserName {
            get {
                return _GetEnvironmentVariable(GALVIRA_EBICS_SPOOLERUSERNAME);
            }
            set {
                _SetEnvironmentVariable(GALVIRA_EBICS_SPOOLERUSERNAME, value);
            }
        }

        /// <summary>
        /// Retrieves the password of the spooler administrator account.
        /// NOTE: This credential will be stored in your local environment.
        /// </summary>
        public static string SpoolerPassCode {
            get {
                return _GetEnvironmentVariable(GALVIRA_EBICS_SPOOLERPASSCODE);
            }
            set {
                _SetEnvironmentVariable(GALVIRA_EBICS_SPOOLERPASSCODE, value);
            }
        }

        /// <summary>
        /// Store credentials for administration access of the file spooler, that is the credentials for root.
        /// Note that setting the credentials to <code>null</code> removes the stored values.
        /// NOTE: Transaction based file system security would be more suitable, but hard to implement.
        /// </summary>
        public static void StoreSpoolerCredentials(EbicsFileSpoolerCredentials aCredentials)
        {
            string sUserName = null;
            string sPassCode = null;

            if (aCredentials != null)
            {
                sUserName = aCredentials.UserName;
                sPassCode = aCredentials.PassCode;
            }
            // Null credentials clear both stored variables.
            SpoolerUserName = sUserName;
            SpoolerPassCode = sPassCode;
        }

        /// <summary>
        /// Retrieves the current administration credentials of the file spooler.
        /// Returns <code>null</code> if no pass code is stored.
        /// NOTE: Transaction based file system security would be more suitable, but hard to implement.
        /// </summary>
        /// <returns>The current administration credentials of the file spooler, or <code>null</code>.</returns>
        public static EbicsFileSpoolerCredentials GetSpoolerCredentials()
        {
            EbicsFileSpoolerCredentials aCredentials = null;
            // An unset user name falls back to root; without a pass code no credentials are
            // returned.
            string sUserName = SpoolerUserName ?? "root";
            string sPassCode = SpoolerPassCode;
            if (!string.IsNullOrEmpty(sUserName) && !string.IsNullOrEmpty(sPassCode))
            {
                aCredentials = EbicsFileSpoolerCredentials.FromPassCode(sUserName, sPassCode);
            }

            return aCredentials;
        }

        private static string _GetEnvironmentPath(string sVariable)
        {
            string sPath = _GetEnvironmentVariable(sVariable);
            // Reading also checks the rule, since the variable may have been set outside this
            // class; an unrooted value throws.
            if (sPath != null && !Path.IsPathRooted(sPath))
            {
                throw new ArgumentException(sVariable + " " + sPath + " must be rooted!");
            }
            return sPath;
        }

        private static void _SetEnvironmentPath(string sVariable, string sPath)
        {
            if (sPath != null && !Path.IsPathRooted(sPath))
            {
                throw new ArgumentException(sVariable + " " + sPath + " must be rooted!");
            }
            _SetEnvironmentVariable(sVariable, sPath);
        }

        private static string _GetEnvironmentVariable(string sVariable)
        {
            string sValue = Environment.GetEnvironmentVariable(sVariable);

            // NOTE: Could be a session/process variable, try user or machine environment then.
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = Environment.GetEnvironmentVariable(sVariable, EnvironmentVariableTarget.User);
            }
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = Environment.GetEnvironmentVariable(sVariable, EnvironmentVariableTarget.Machine);
            }

            return sValue;
        }

        private static void _SetEnvironmentVariable(string sVariable, string sValue)
        {
            // Written to process and user scope only; the machine scope is read but never written
            // here.
            Environment.SetEnvironmentVariable(sVariable, sValue);
            Environment.SetEnvironmentVariable(sVariable, sValue, EnvironmentVariableTarget.User);
        }

        /// <summary>
        /// Name of contact folder path environment variable.
        /// </summary>
        public const string GALVIRA_EBICS_CONTACTFOLDERPATH = "GALVIRA_EBICS_CONTACTFOLDERPATH";

        /// <summary>
        /// Name of spooler binary path environment variable.
        /// </summary>
        public const string GALVIRA_EBICS_SPOOLERBINARYPATH = "GALVIRA_EBICS_SPOOLERBINARYPATH";

        /// <summary>
        /// Name of spooler folder path environment variable.
        /// </summary>
        public const string GALVIRA_EBICS_SPOOLERFOLDERPATH = "GALVIRA_EBICS_SPOOLERFOLDERPATH";

        /// <summary>
        /// Name of spooler root username environment variable.
        /// </summary>
        public const string GALVIRA_EBICS_SPOOLERUSERNAME = "GALVIRA_EBICS_SPOOLERUSERNAME";

        /// <summary>
        /// Name of spooler root password environment variable.
        /// </summary>
        public const string GALVIRA_EBICS_SPOOLERPASSCODE = "GALVIRA_EBICS_SPOOLERPASSCODE";
    }
}
