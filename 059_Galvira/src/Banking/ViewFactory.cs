/*
 * Builds a new view for the given main form from a ViewID, with one case for each supported ID.
 * Each call makes a fresh instance, so a caller that wants to reuse a view has to keep the one it
 * got back.
 */
using Galvira.FinModel;

namespace Galvira.Banking
{
    internal static class ViewFactory
    {
        /// <summary>
        /// Every case passes the same main form to the view's constructor. An ID with no case
        /// leaves the result null, so callers must check for null before using it, and a new view
        /// type needs its own case here before it can be created.
        /// </summary>
        public static ViewBase Create(MainForm aMainForm, ViewID nViewID)
        {
            ViewBase aView = null;

            switch (nViewID)
            {
                case ViewID.Acct:
                    aView = new ViewAcct(aMainForm);
                    break;
                case ViewID.Accts:
                    aView = new ViewAccts(aMainForm);
                    break;
                case ViewID.Assets:
                    aView = new ViewAssets(aMainForm);
                    break;
                case ViewID.Categories:
                    aView = new ViewCategories(aMainForm);
                    break;
                case ViewID.Contacts:
                    aView = new ViewContacts(aMainForm);
                    break;
                case ViewID.ExchangeRates:
                    aView = new ViewExchangeRates(aMainForm);
                    break;
                case ViewID.Files:
                    aView = new ViewFiles(aMainForm);
                    break;
                case ViewID.Mandates:
                    aView = new ViewMandates(aMainForm);
                    break;
                case ViewID.Outbox:
                    aView = new ViewOutbox(aMainForm);
                    break;
                case ViewID.PayChecks:
                    aView = new ViewPayChecks(aMainForm);
                    break;
                case ViewID.Payees:
                    aView = new ViewPayees(aMainForm);
                    break;
                case ViewID.Payers:
                    aView = new ViewPayers(aMainForm);
                    break;
                case ViewID.Payments:
                    aView = new ViewPayments(aMainForm);
                    break;
                case ViewID.Portfolio:
                    aView = new ViewPortfolio(aMainForm);
                    break;
                case ViewID.SearchResult:
                    aView = new ViewSearchResult(aMainForm);
                    break;
                case ViewID.StandingOrders:
                    aView = new ViewStandingOrders(aMainForm);
                    break;
                case ViewID.Totals:
                    aView = new ViewTotals(aMainForm);
                    break;
                case ViewID.Welcome:
                    aView = new ViewWelcome(aMainForm);
                    break;
            }

            return aView;
        }
    }
}
