using System;
using System.Collections.Generic;
using System.IO;
#if __MACOS__
using AppKit;
using Foundation;
using CoreGraphics;
#endif
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.EBICS;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.FinTS;
#if __MACOS__
using Galvira.FinTS.Core;
using Galvira.BluetoothHHD.Mac;
#endif
using Galvira.Charting;
using Galvira.Sepa;
#if __MACOS__
using Galvira.Mac;
using Galvira.Mac.Extensions;
using Galvira.SubFS;
#endif
using Galvira.Forms;
using Galvira.Printing;
#if __MACOS__
using Galvira.Reports;
#endif
using Galvira.Json;
#if __MACOS__
using Galvira.Vault;
using Galvira.VisionML.Client;
#endif

namespace Galvira.BankingForms
{
    //======================================================================
    public static class Banking
    {
        /// <summary>
        /// Central entry point for every online job: returns null when nothing was started (no
        /// script, another job running, or no docket), otherwise the docket now running the script.
        /// </summary>
        public static IOnlineDocket RunScript(OnlineScript aScript, IBankingFormHost aHost, Action fnOnDocketClose = null)
        {
            if (aScript == null)
                return null;

            // Only one online job may run at a time; the busy check alerts the user and refuses
            // the new script.
            if (InProgress(aHost))
                return null;

            IOnlineDocket vOnlineDocket;
            // In unattended mode no window is created, so the host's docket factory is never
            // consulted.
            if (ModelSession.Singleton.Model.Unattended)
                vOnlineDocket = new OnlineDocketUnattended();
            else
                vOnlineDocket = aHost.CreateDocket(aScript.Title, aScript.Modal);

            if (vOnlineDocket == null)
                return null;

            // The flag is set only once a docket exists, so a null docket leaves it clear and
            // later jobs are not blocked.
            ModelSession.Singleton.BankingInProgress = true;

            vOnlineDocket.RunScript(
                aScript,
                () =>
                {
                    // The close callback is the only place the flag is cleared; a docket that
                    // never calls it leaves banking locked for the session.
                    ModelSession.Singleton.BankingInProgress = false;
                    // The caller's callback runs after the flag is cleared, so it may start
                    // another online job itself.
                    fnOnDocketClose?.Invoke();
                });

            return vOnlineDocket;
        }

        /// <summary>
        /// Returns true and shows an alert when a job is already running; callers must abort on
        /// true without further prompts.
        /// </summary>
        public static bool InProgress(IFormHost aFormHost)
        {
            if (ModelSession.Singleton.BankingInProgress)
            {
                aFormHost.ShowAlert(null, Txt.Get(Txt.R.Banking_InProgress));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the script only if it actually started; null means the busy alert was shown or
        /// no docket could be created.
        /// </summary>
        public static OnlineScript SendReceiveAll(IBankingFormHost aHost, OnlineSendReceiveFlags nFlags = default(OnlineSendReceiveFlags))
        {
            var vScript = OnlineScript.CreateSendReceiveAllScript(ModelSession.Singleton.Model, nFlags);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendReceiveAcct(IBankingFormHost aHost, Acct aAcct, OnlineSendReceiveFlags nFlags = default(OnlineSendReceiveFlags))
        {
            if (aAcct == null)
                return null;

            var vScript = OnlineScript.CreateSendReceiveAcctScript(aAcct.Model, aAcct, nFlags);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendReceive(IBankingFormHost aHost, Acct[] vAccts, OnlineSendReceiveFlags nFlags = default(OnlineSendReceiveFlags))
        {
            // An empty or null list starts nothing; the first entry's model is used for the whole
            // batch, so all accounts are expected to share one model.
            if (vAccts == null || vAccts.Length == 0)
                return null;

            var vScript = OnlineScript.CreateSendReceiveAcctsScript(vAccts[0].Model, vAccts, nFlags);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendReceiveReplenish(IBankingFormHost aHost, Acct[] vAccts, DateTime tFromDate, DateTime tToDate)
        {
            if (vAccts == null || vAccts.Length == 0)
                return null;

            // The first account supplies the model for every account and the whole date range.
            var vScript = OnlineScript.CreateReplenishScript(vAccts[0].Model, vAccts, tFromDate, tToDate);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendOrder(IBankingFormHost aHost, OutboxOrder aOrder)
        {
            if (aOrder == null)
                return null;

            var vScript = OnlineScript.CreateSendOrderScript(aOrder.Model, aOrder);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendOrders(IBankingFormHost aHost, OutboxOrder[] vOrders)
        {
            // The first order's model is used for the whole batch.
            if (vOrders == null || vOrders.Length == 0)
                return null;

            var vScript = OnlineScript.CreateSendOrdersScript(vOrders[0].Model, vOrders);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SendOutbox(IBankingFormHost aHost, Outbox aOutbox)
        {
            // Nothing is sent when the outbox holds no active orders, so no empty progress window
            // appears; aOutbox itself must not be null.
            if (!aOutbox.HaveActiveOrders)
                return null;

            var vScript = OnlineScript.CreateSendOutboxScript(aOutbox.Model);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript DownloadExchangeRates(IBankingFormHost aHost)
        {
            var vScript = OnlineScript.CreateExchangeRatesScript(ModelSession.Singleton.Model);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript DownloadStockInfos(IBankingFormHost aHost, Acct[] vAccts)
        {
            if (vAccts == null || vAccts.Length == 0)
                return null;

            var vScript = OnlineScript.CreateStockInfosScript(vAccts[0].Model, vAccts);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript DownloadStockInfo(IBankingFormHost aHost, AcctPortfItem aPortfItem)
        {
            if (aPortfItem == null)
                return null;

            var vScript = OnlineScript.CreateStockInfosScript(aPortfItem.Model, aPortfItem);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript Initialize(IBankingFormHost aHost, OnlineContact aContact)
        {
            if (aContact == null)
                return null;

            var vScript = OnlineScript.CreateInitializeScript(aContact.Model, aContact);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SyncContact(IBankingFormHost aHost, OnlineContact aContact, bool fRefreshAccts, IList<Acct> vAccts = null)
        {
            if (aContact == null)
                return null;

            var vScript = OnlineScript.CreateSynchroniseScript(aContact.Model, aContact, fRefreshAccts, vAccts);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript SyncContacts(IBankingFormHost aHost, OnlineContact[] vContacts, bool fRefreshAccts, IList<Acct> vAccts = null)
        {
            if (vContacts == null || vContacts.Length == 0)
                return null;

            // The first contact supplies the model for all contacts; vAccts may be null to leave
            // the account selection to the script.
            var vScript = OnlineScript.CreateSynchroniseScript(vContacts[0].Model, vContacts, fRefreshAccts, vAccts);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript ChangePin(IBankingFormHost aHost, OnlineContactFinTS aContact)
        {
            if (aContact == null)
                return null;

            var vScript = OnlineScript.CreateChangePinScript(aContact.Model, aContact);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript TanGeneratorSync(IBankingFormHost aHost, OnlineContactFinTS aContact)
        {
            if (aContact == null)
                return null;

            var vScript = OnlineScript.CreateTanGeneratorSyncScript(aContact.Model, aContact);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript KeyManagement(IBankingFormHost aHost, OnlineContact aContact, OnlineKeyManagementAction nAction)
        {
            if (aContact == null)
                return null;

            var vScript = OnlineScript.CreateKeyManagementScript(aContact.Model, aContact, nAction);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static OnlineScript Test(IBankingFormHost aHost)
        {
            var vScript = OnlineScript.CreateTestScript(ModelSession.Singleton.Model);
            if (RunScript(vScript, aHost) == null)
                return null;

            return vScript;
        }

        public static void ShowIniLetter(IFormHost aFormHost, OnlineContact aContact)
        {
            // Contacts that cannot produce a letter get an info message instead of an empty PDF.
            if (!aContact.CanCreateIniLetter)
            {
                aFormHost.ShowInfo(aContact.ContactName, Txt.Get(Txt.R.Banking_CannotCreateCreateIniLetter));
                return;
            }

            ReportDocument vReport = aContact.CreateIniLetter();
            if (vReport == null)
            {
                aFormHost.ShowInfo(aContact.ContactName, Txt.Get(Txt.R.Banking_FailedToCreateIniLetter));
                return;
            }

            // The file name is fixed per language, so each call overwrites the previous letter in
            // the temp folder.
            var vPDFPath = Path.Combine(Path.GetTempPath(), Txt.Get(Txt.R.Banking_IniLetterFileName) + ".pdf");
            vReport.WritePDF(ReportPageFormat.DefaultPortraitA4, vPDFPath);

            aFormHost.ShowPDF(vPDFPath);
        }
    }

    //======================================================================
    public static class KeyManagement
    {
        /// <summary>
        /// Every key action asks for confirmation first with a protocol-specific text and runs only
        /// if the user confirms.
        /// </summary>
        public static void KeyBlock(IBankingFormHost aBankingHost, OnlineContact aContact)
        {
            String sConfirm = null;

            // Protocols other than FinTS and EBICS fall back to the generic confirmation text.
            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyBlockFinTS);
                    break;
                case OnlineContactProtocol.EBICS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyBlockEBICS);
                    break;
                default:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyBlock);
                    break;

            }
            aBankingHost.ShowConfirm(aContact.ContactName, sConfirm,
                () =>
                {
                    Banking.KeyManagement(aBankingHost, aContact, OnlineKeyManagementAction.KeyBlock);
                });
        }

        public static void KeyChange(IBankingFormHost aBankingHost, OnlineContact aContact)
        {
            String sConfirm = null;

            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyChangeFinTS);
                    break;
                case OnlineContactProtocol.EBICS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyChangeEBICS);
                    break;
                default:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyChange);
                    break;

            }
            aBankingHost.ShowConfirm(aContact.ContactName, sConfirm,
                () =>
                {
                    Banking.KeyManagement(aBankingHost, aContact, OnlineKeyManagementAction.KeyChange);
                });
        }

        public static void KeyUpgrade(IBankingFormHost aBankingHost, OnlineContact aContact)
        {
            String sConfirm = null;

            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyUpgradeFinTS);
                    break;
                case OnlineContactProtocol.EBICS:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyUpgradeEBICS);
                    break;
                default:
                    sConfirm = Txt.Get(Txt.R.Payments_KeyManagement_ConfirmKeyUpgrade);
                    break;

            }
            aBankingHost.ShowConfirm(aContact.ContactName, sConfirm,
                () =>
                {
                    Banking.KeyManagement(aBankingHost, aContact, OnlineKeyManagementAction.KeyUpgrade);
                });
        }
    }

    //======================================================================
#if __MACOS__
    public static class OnlineDocketHelper
    {
        /// <summary>
        /// Non-modal jobs all report into this shared controller; it must be assigned before the
        /// first non-modal script runs or CreateDocket returns null and the job is dropped.
        /// </summary>
        public static OnlineHiddenDocketViewController BarController;

        const float nWidthDocketWindow = 600f;
        const float nHeightDocketWindow = 500f;

        public static IOnlineDocket CreateDocket(string sCaption, bool fModal, NSWindow aWindow)
        {
            // Modal scripts get their own 600 by 500 sheet; others go to the shared bar.
            if(fModal == true)
            {
                return _RunVisible(sCaption, aWindow);
            }
            else
                return BarController;
        }

        static OnlineDocketViewController _RunVisible(String sCaption, NSWindow aParentWindow)
        {
            CGRect aWindowRect = new CGRect(0, 0, nWidthDocketWindow, nHeightDocketWindow);

            var vController = new OnlineDocketViewController(new CGRect(0, 0,
                                                                       aWindowRect.Width,
                                                                       aWindowRect.Height),
                                                              sCaption);

            NSPanel aChild = new Mac.Panel();
            aChild.StyleMask |= NSWindowStyle.Titled | NSWindowStyle.Resizable;
            aChild.ContentView.WantsLayer = true;
            aChild.SetContentSize(aWindowRect.Size);
            // From Mojave on the appearance follows the theme both ways; earlier systems only
            // switch for the dark theme and otherwise keep the default look.
            if (MacVersion.IsMojaveOrHigher())
                aChild.Appearance = ((AppTheme)AppTheme.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else if (!((AppTheme)AppTheme.Singleton).IsLightTheme)
                aChild.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            aChild.InvalidateShadow();
            aChild.ContentView.AddSubview(vController.View);
            aChild.Title = sCaption;

            // A critical sheet is shown even over other sheets on the parent; the empty handler
            // means closing the sheet is left to the docket itself.
            aParentWindow.BeginCriticalSheet(aChild
                , (nResult) =>
                {
                });

            return vController;
        }
    }
#endif
}
