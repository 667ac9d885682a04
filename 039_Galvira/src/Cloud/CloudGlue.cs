using System;

using Android.App;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Net;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Fingerprints;
using Android.Media;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Webkit;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.Json;
using Galvira.SubFS;

namespace Galvira.Cloud
{
    /// <summary>
    /// Global static methods.
    /// </summary>
    public static class CloudGlue
    {
        #region Public Methods (static)

        /// <summary>
        /// Registers the main activity for this library to start in response
        /// to StartMainActivity.
        /// </summary>
        public static void RegisterMainActivity(Type aMainActivityClass)
        {
            g_aMainActivityClass = aMainActivityClass;
        }
    
        /// <summary>
        /// Starts the main activity for this library in response, using StartActivityForResult.
        /// 
        /// aStartingActivity - an Android activity to use for StartActivityForResult.
        /// 
        /// aWalletInfo - Wallet to open in the activity. If another wallet activity
        ///               is already running, this wallet will not be passed to it.
        /// </summary>
        public static void StartMainActivity(
            Activity aStartingActivity,
            int nRequestCode,
            WalletInfo aWalletInfo,
            bool fNewWallet,
            Action<WalletInfo, bool> fnClosed)
        {
            if (aWalletInfo == null)
                return;

            // A non-null wallet marks a wallet activity as running, so a second call while one is
            // open is ignored and its arguments, including the callback, are dropped.
            if (g_aWalletInfo != null) // only start if another activity isn't already running
                return;

            // State is stored before the intent is sent so the started activity can read Wallet
            // and IsNewWallet as soon as it runs.
            g_aWalletInfo = aWalletInfo;
            g_fNewWallet = fNewWallet;
            g_fnClosed = fnClosed;

            // Requires RegisterMainActivity to have been called first; the intent is built from
            // the registered type.
            Intent aIntent = new Intent(aStartingActivity, g_aMainActivityClass);
            aIntent.SetAction(Intent.ActionView);
            aIntent.AddCategory(Intent.CategoryDefault);

            aStartingActivity.StartActivityForResult(aIntent, nRequestCode);
        }
    
        /// <summary>
        /// Called by dependent activities to indicate that they are closing. (At this time,
        /// only one dependent activity is allowed at a time.)
        /// </summary>
        public static void CloseMainActivity()
        {
            // Calling this when no wallet is open does nothing, so repeated calls are harmless.
            if (g_aWalletInfo != null)
            {
                // Close reports whether the wallet changed; only a changed wallet is backed up.
                bool fWalletModified = g_aWalletInfo.Close();
                if (fWalletModified)
                {
                    WalletManager.Singleton.BackupWallet(g_aWalletInfo);
                }

                if (g_fnClosed != null)
                {
                    // The callback runs before the fields are cleared, so during it Wallet still
                    // returns the closing wallet and StartMainActivity still refuses to open
                    // another one.
                    g_fnClosed(g_aWalletInfo, fWalletModified);
                }

                // Clearing the wallet is what allows the next StartMainActivity call to proceed.
                g_aWalletInfo = null;
                g_fNewWallet = false;
                g_fnClosed = null;
            }
        }

        /// <summary>
        /// Returns the WalletInfo object held by the CloudGlue library. (This property is
        /// not thread-safe, so the value might be changed by an outside entity at any time.)
        /// </summary>
        public static WalletInfo Wallet
        {
            get { return g_aWalletInfo; }
        }

        /// <summary>
        /// Returns true if the wallet was flagged as newly created when the main activity was started.
        /// </summary>
        public static bool IsNewWallet
        {
            get { return g_fNewWallet; }
        }

        #endregion // Public Methods (static)

        #region Fields

        // Type of the main activity class. This type will be used by StartMainActivity to
        // send a startActivity(Class) intent.
        private static Type g_aMainActivityClass = null;

        // Reference to open wallet during the time the main activity is running. We share a
        // single instance of it between activities to make sure there's no unclosed state.
        private static WalletInfo g_aWalletInfo = null;

        // Flag indicating a newly-created wallet.
        private static bool g_fNewWallet = false;

        // Callback to invoke to notify of wallet activity exit.
        private static Action<WalletInfo, bool> g_fnClosed = null;

        #endregion // Fields
    }
}
