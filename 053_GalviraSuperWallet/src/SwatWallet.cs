/*
 * Static helpers for the wallet list: creating a wallet through the setup wizard, adopting an
 * existing file, and deciding whether to show a one-time hint about moving wallets to iCloud
 * Drive.
 */
using System.IO;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.StartForms;
using Galvira.Swat;

namespace Galvira.SuperWallet
{
    public static class SwatWallet
    {
        // MARK: - Static Delegate Functions

        internal static WalletInfo? NewWallet(WalletManager aWalletManager)
        {
            StartSetupWizard aWizard = new StartSetupWizard(aWalletManager);
            // The wizard runs modally at 500 by 500; any result other than Accept yields null.
            if (FormWizardController.ShowModal(aWizard, new CoreGraphics.CGSize(500, 500), aWizard.WizardTitle) != FormResult.Accept) return null;
            return aWizard.Wallet;
        }

        public static WalletInfo? Import(string sSourcePath, WalletManager aWalletManager)
        {
            if (string.IsNullOrEmpty(sSourcePath)) return null;

            // Null, empty or missing paths return null before the manager is asked to adopt the
            // file.
            if (!File.Exists(sSourcePath)) return null;

            return aWalletManager.AdoptFile(sSourcePath); 
        }

      
        internal static bool AlreadyUsingICloudDrive(WalletManager aWalletManager)
        {
            string? sICloudFolder = MacGroupContainer.ICloudFolderPath;
            string? sWalletFolder = aWalletManager.WalletFilesPath;
            // Compares the two folder paths as plain strings.
            return sICloudFolder == sWalletFolder;
        }

        internal static bool CanSwitchToICloudDrive(WalletManager aWalletManager)
        {
            if (AlreadyUsingICloudDrive(aWalletManager)) return false;
            string? sPath = MacGroupContainer.ICloudFolderPath;
            if (sPath == null) return false;
            // Any exception while probing the folder counts as unavailable.
            try
            {
                return Directory.Exists(sPath);
            }
            catch
            {
            }
            return false;
        }


        internal static void ShowMigrationHelpToiCloudDrive(WalletManager aWalletManager)
        {
            // The hint is skipped when a cloud is already set up or iCloud Drive cannot be
            // switched to. The setting is written before the question, so the hint appears at most
            // once even if the user declines.
            if (aWalletManager.Cloud != null) return;
            if (!CanSwitchToICloudDrive(aWalletManager)) return;
            
            if (App.Singleton.Settings.GetBoolValue("MIGRATEDTOICLOUDDRIVE")) return;
            App.Singleton.Settings.SetBoolValue("MIGRATEDTOICLOUDDRIVE", true);
            if (MsgBox.ShowQuestion(Txt.Get("SwatWallet_ICloudDriveHelpTitle"),
                                    Txt.Get("SwatWallet_ICloudDriveHelpMessage")))
            {
                MacGroupContainer.OpenICloudFolderHelpLink();
            }
        }

    }
}
