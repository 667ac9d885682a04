using System;
using Galvira.AppBase;


namespace Galvira.Cloud
{
    /// <summary>
    /// One wallet migration is done for a white label app, where the previous
    /// distribution was done by its provider. Provider, wallet name and the
    /// wallet file migration are hardcoded here.
    /// 
    /// The wallet files were previously stored on external document storage,
    /// they are now existing in internal app storage.
    /// </summary>
    public static class WalletMigrator
    {
        // special static builds
        public const string OEM_WALLETNAME_VALNORIA          = "valnoRiaing.sub";
        public const string OEM_WALLETNAME_NORVIVIA            = "NORVIVIA Banking4.sub";
        public const string OEM_WALLETNAME_GARDANIX          = "GLS mBank.sub";
        public const string OEM_WALLETNAME_OBLANEX           = "OBLANEX Banking.sub";
        public const string OEM_WALLETNAME_NORREVEL  = "Mein Datentresor.sub";
        public const string OEM_WALLETNAME_SELNEVEX24       = "Selnevex24 Datentresor.sub";
        public const string OEM_WALLETNAME_OBLATRA            = "Bankhaus Oblatra.sub";
        public const string OEM_WALLETNAME_OBDEVAN      = "ObdeVan.sub";
        public const string OEM_WALLETNAME_BRABENIA             = "BelsaTix.sub";
        public const string OEM_WALLETNAME_EVSARIO         = "Bankhaus Evsario Banking.sub";
        public const string OEM_WALLETNAME_ALRELOR        = "Mein Datentresor.sub";
        public const string OEM_WALLETNAME_QUANORIO         = "My Data Safe.sub";

        public const string GALVIRA_DEFAULT_WALLETNAME    = "Mein Datentresor.sub";


        private static bool     g_fMigrate;
        private static bool     g_fMigrateAllWalletFiles;
        private static bool     g_fMigrationAttempted;


        static WalletMigrator()
        {
            // Read once when the class is first used; a manifest change needs a new process to
            // take effect.
            g_fMigrate = App.Singleton.Manifest.GetBoolValue("AndroidMigrateWalletFiles");
        }
        /// <summary>
        /// Static flag that is controlled by the app manifest.
        /// </summary>
        public static bool Migrate
        {
            get
            {
                return g_fMigrate;
            }
        }
        /// <summary>
        /// When set, all files with the wallet suffix are migrated instead of
        /// only the default wallet file. This takes longer, that's why it is
        /// only done on demand.
        /// </summary>
        public static bool MigrateAllWalletFiles
        {
            get
            {
                return g_fMigrateAllWalletFiles;
            }
            set
            {
                // never set this to false, since we have to detect the case
                // where the call was made before the flag was set.
                g_fMigrateAllWalletFiles = true;
            }
        }
        public static bool MigrationAttempted
        {
            get
            {
                return g_fMigrationAttempted;
            }
        }

        /// <summary>
        /// Returns true only when at least one file was copied. Returns false when the manifest
        /// flag is off, on any repeat call, without read permission, or when the source folder is
        /// missing or equals the target.
        /// </summary>
        public static bool MigrateWalletFiles(
            WalletManager aWalletManager
            )
        {
            if (!g_fMigrate)
            {
                return false;
            }
            // this is intended to be called only once; it can be called earlier
            // and later again, as appropriate; but we need to prevent some repeated
            // calls that could occur atfer permission dialogs were displayed, and
            // would make the migration a) superfluous b) a bit slow after repeatedly
            // checking the source directory.
            if (g_fMigrationAttempted)
            {
                return false;
            }
            // Set before the permission check, so a call made while READ_EXTERNAL_STORAGE is not
            // yet granted still counts as the one attempt; a later call after the permission
            // dialog returns false here.
            g_fMigrationAttempted = true;

            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(
                    Android.App.Application.Context,
                    "android.permission.READ_EXTERNAL_STORAGE"
                    ) != Android.Content.PM.Permission.Granted)
            {
                return false;
            }
            // Shared Documents folder; may be null, which is handled below.
            Java.IO.File javaSourceDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
            string sSourceDirectoryPath = (javaSourceDirectory != null) ? javaSourceDirectory.Path : null;
            if (sSourceDirectoryPath == null)
            {
                return false;
            }
            if (!System.IO.Directory.Exists(sSourceDirectoryPath))
            {
                return false;
            }
            string sTargetDirectoryPath = aWalletManager.WalletFilesPath;
            // Plain string comparison: paths that differ only in form (trailing separator, case)
            // are treated as different directories.
            if(sSourceDirectoryPath == sTargetDirectoryPath)
            {
                // if source == target, we don't have to proceed.
                return false;
            }
            bool fMigrated = false;

            // The flag is read only here, after the attempt guard, so setting it after the first
            // call has no effect on the migration.
            if (g_fMigrateAllWalletFiles)
            {
                // iterate over all wallet files
                fMigrated = _MigrateAllWalletFiles(
                    sSourceDirectoryPath,
                    sTargetDirectoryPath,
                    aWalletManager.WalletSuffix
                    );
            }
            else
            {
                // construct file/wallet path
                string           sWalletFileName = aWalletManager.WalletDefaultName + aWalletManager.WalletSuffix;

                fMigrated = _MigrateWalletFile(
                    sSourceDirectoryPath,
                    sTargetDirectoryPath,
                    sWalletFileName
                    );
            }
            return fMigrated;
        }

        private static bool _MigrateAllWalletFiles(
            string sSourceDirectoryPath,
            string sTargetDirectoryPath,
            string sWalletFileSuffix
            )
        {
            bool fMigrated = false;
            // Repeats the caller's check so this helper stays correct when called directly.
            if (sSourceDirectoryPath == sTargetDirectoryPath)
            {
                return false;
            }
            string[] asWalletSourcePath;
            try
            {
                // Pattern "*" + suffix, e.g. "*.sub" matches "My Data Safe.sub". An unreadable or
                // vanished directory yields false rather than an exception.
                asWalletSourcePath = System.IO.Directory.GetFiles(sSourceDirectoryPath, "*" + sWalletFileSuffix);
            }
            catch(Exception)
            {
                return false;
            }
            // Returns true when at least one file was copied, even if others were skipped or
            // failed.
            foreach (string sSourcePath in asWalletSourcePath)
            {
                string sFileName = System.IO.Path.GetFileName(sSourcePath);
                string sTargetPath = System.IO.Path.Combine(
                    sTargetDirectoryPath,
                    sFileName
                    );
                if (_MigrateFile(sSourcePath, sTargetPath))
                {
                    fMigrated = true;
                }
            }
            return fMigrated;
        }

        private static bool _MigrateWalletFile(
            string sSourceDirectoryPath,
            string sTargetDirectoryPath,
            string sWalletFileName
            )
        {
            bool fMigrated = false;
            if (sSourceDirectoryPath == sTargetDirectoryPath)
            {
                return false;
            }
            // construct file/wallet path
            string sSourcePath = System.IO.Path.Combine(
                sSourceDirectoryPath,
                sWalletFileName
                );
            // check if copy would be worth it and safe
            string sTargetPath = System.IO.Path.Combine(
                sTargetDirectoryPath,
                sWalletFileName
                );
            fMigrated = _MigrateFile(sSourcePath, sTargetPath);
            return fMigrated;
        }


        private static bool _MigrateFile(
            string sWalletSourcePath,
            string sWalletTargetPath
            )
        {
            try
            {
                if (!System.IO.File.Exists(sWalletSourcePath))
                {
                    return false;
                }
                // An existing target file is never replaced, so a wallet already in app storage
                // wins over the shared copy.
                if (System.IO.File.Exists(sWalletTargetPath))
                {
                    return false;
                }
                // copy/migrate
                System.IO.File.Copy(sWalletSourcePath, sWalletTargetPath, false);
                App.Singleton.Logging.Message(String.Format("Migrated {0} to {1}", sWalletSourcePath, sWalletTargetPath));
                return true;
            }
            catch(Exception exc)
            {
                App.Singleton.Logging.Exception(exc, String.Format("_MigrateFile({0},{1})", sWalletSourcePath, sWalletTargetPath));
            }
            return false;
        }
    }
}
