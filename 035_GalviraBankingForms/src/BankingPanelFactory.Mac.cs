using System.Linq;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.StartForms;
using Galvira.Scraper;

using Galvira.Json;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Implements the App.PanelFactory delegate and factory methods for banking form panels
    /// </summary>
    public static class BankingPanelFactory
    {
        //
        // Public methods
        //

        /// <summary>
        /// Shows settings screens for the app and the account part provider. 
        /// </summary>
        /// <param name="aFormHost">Form host to  use</param>
        public static void ShowSettings(IFormHost aFormHost)
        {
            // activate the native form host
            aFormHost.ShowSettings(GetSettingsPanels(aFormHost as IMainWindow), Txt.Get("Payments_SettingsTitle"), null, FormMode.View);
        }

        /// <summary>
        /// Shows account settings screens for the account part provider.
        /// </summary>
        /// <param name="aFormHost">Form host to  use</param>
        /// <param name="aAcctChoice">Account choice object</param>
        public static void ShowAcctSettings(IFormHost aFormHost, AcctChoice aAcctChoice)
        {
            // The account choice is passed both as the title text and as the object the panels
            // fill in from.
            aFormHost.ShowSettings(GetAcctSettingsPanels(aAcctChoice), Txt.Format("Payments_AcctSettingsTitle", aAcctChoice.ListPrimaryText), aAcctChoice, FormMode.View);
        }

        /// <summary>
        /// Gets settings panels for the app and the account part provider. 
        /// </summary>
        /// <param name="aMainWindow">Main window this is being shown in</param>
        public static FormPanelImpl[] GetSettingsPanels(IMainWindow aMainWindow)
        {
            // The order of additions is the order the panels are shown in; panels are added only
            // when the platform or the OEM model allows them.
            Model aModel = ModelSession.Singleton.Model;
            App aApp = App.Singleton;

            var vPanels = new List<FormPanelImpl>();
            vPanels.Add(new SettingsOverviewPanel(aModel));
            // The toolbar panel needs the main window, which is present only on desktop.
            if (aApp.IsDesktop)
            {
                vPanels.Add(new SettingsToolbarPanel(aMainWindow, aModel));
            }
            vPanels.Add(new SettingsAutoPanel(aModel));
            vPanels.Add(new SettingsStatementPanel(aModel));
            if (ModelOEM.NewAcctAcctTypes.HasFlag(AcctTypes.PortfolioAcctSecs))
                vPanels.Add(new SettingsPortfolioPanel(aModel));
            if (!ModelOEM.NoCategories)
                vPanels.Add(new SettingsCategoryTotalsPanel(aModel));
            vPanels.Add(new SettingsPrintingPanel(aModel));
            vPanels.Add(new SettingsSignalsPanel(aModel));
            if (!ModelOEM.NoAcctFlags)
                vPanels.Add(new SettingsFlagsPanel(aModel));
            if (!ModelOEM.NoOrders)
                vPanels.Add(new SettingsOutboxPanel(aModel));
            vPanels.Add(new SettingsSecurityPanel(aModel));
            // The privacy panel appears only when the crash service flag is configured.
            if (FimServiceConfig.Services.HasFlag(FimServices.Crash))
                vPanels.Add(new SettingsPrivacyPanel(aModel));
            if (StartSettingsThemePanel.IsNeeded)
                vPanels.Add(new StartSettingsThemePanel());
            vPanels.Add(new SettingsAmountFormatPanel(aModel));
            // The region panel is always requested with currency, so it is always added here.
            if (SettingsRegionPanel.NeedSettingsRegionPanel(true))
                vPanels.Add(new SettingsRegionPanel(aModel, true));
            if (aApp.IsPlatform(AppPlatform.Mono))
                vPanels.Add(new StartSettingsProxyPanel());
            // The socks proxy panel is limited to Mono and Mac.
            if (aApp.Platform == AppPlatform.Mono || aApp.Platform == AppPlatform.Mac) // .NET 4.5 does not support socket proxies
                vPanels.Add(new SettingsSocksProxyPanel(aModel));
            vPanels.Add(new SettingsTracingPanel(aModel));
            return vPanels.ToArray();
        }

        /// <summary>
        /// Gets account settings panels for the given  account part provider.
        /// </summary>
        /// <param name="aAcctChoice">Account choice object</param>
        public static BankingPanelImpl[] GetAcctSettingsPanels(AcctChoice aAcctChoice)
        {
            var vPanels = new List<BankingPanelImpl>();

            // Panels get fIsAcct so they can tell a single account from a group or type choice.
            bool fIsAcct = aAcctChoice.ChoiceType == AcctChoiceType.Acct;
            Model aModel = aAcctChoice.Model;
            AcctTypes eAcctTypes = aAcctChoice.AcctTypes;

            vPanels.Add(new AcctSettingsSummaryPanel(aModel, eAcctTypes, fIsAcct));

            // The storage panel is shown only for types that keep statements, transactions or a
            // copied cash account.
            if ((eAcctTypes & (AcctTypes.AnyWithStmt | AcctTypes.AnyWithTxns | AcctTypes.CopyCashAcct)) != 0)
                vPanels.Add(new AcctSettingsStoragePanel(aModel, fIsAcct));

            // send panels for accounts with sockets that allow send
            if ((eAcctTypes & (
                AcctTypes.AnyWithBankingSend | AcctTypes.AnyWithPainSend | AcctTypes.AnyWithRundrufSend)) != 0)
            {
                // The banking and Rundruf panels are added together whenever any send capability
                // is present.
                vPanels.Add(new AcctSettingsBankingPanel(aModel, eAcctTypes, fIsAcct));
                vPanels.Add(new AcctSettingsRundrufPanel(aModel, eAcctTypes));

                // has files -> add files panel
                if (!(ModelOEM.NoAcctFiles) && (eAcctTypes & (
                   AcctTypes.AnyWithSummary |AcctTypes.AnyWithStmt |
                   AcctTypes.AnyWithPainSend |AcctTypes.AnyWithCamtSend |AcctTypes.AnyWithRundrufSend |
                   AcctTypes.AnyWithTxns |AcctTypes.CopyCashAcct)) != 0)
                {
                    vPanels.Add(new AcctSettingsFilesPanel(aModel));
                }
            }

            return vPanels.ToArray();
        }
    }        
}
