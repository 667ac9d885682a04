/*
 * Builds a command strip with one command for each history period. ProduceCommand first looks up
 * the period's command ID in the owner collection and returns the existing command if there is
 * one. Otherwise it creates the command and registers it in the collection, so later strips and
 * callers share the same instance.
 */
using AppKit;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Mac;
using CoreGraphics;
using Foundation;

namespace Galvira.BankingForms {
    public class MenuPortfSelectChartHistoryDays : Forms.CommandStrip {

        public const string COMMANDSTRIPID = "MenuCategoryTotalsRange";

        public MenuPortfSelectChartHistoryDays(CommandCollection vOwnerCollection, IBankingFormHost aFormHost) : base(COMMANDSTRIPID, aFormHost) {
            Name = Txt.Get("MenuPortfSelectChartHistoryDays_Name");
            foreach (AcctStmtFilterPeriod nPeriod in AcctStmtFilterPeriodConverter.GetAllHistoryValues()) {
                CommandInfo vElem = ProduceCommand(vOwnerCollection, aFormHost, nPeriod);
                Add(vElem);
            }
        }
        public static CommandInfo ProduceCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost, AcctStmtFilterPeriod nPeriod) {
            string nID = CommandPortfSelectChartHistoryDays.GetID(nPeriod);
            CommandInfo vElem = vOwnerCollection.Get(nID);
            if (vElem != null) return vElem;
            vElem = new CommandPortfSelectChartHistoryDays(aFormHost, nPeriod);
            vOwnerCollection.Add(vElem);
            return vElem;
        }
    }
}
