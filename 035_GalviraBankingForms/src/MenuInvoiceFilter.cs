/*
 * A command strip that lists invoice state filters.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.BankingViews;

namespace Galvira.BankingForms
{
    public class MenuInvoiceFilter : CommandStrip
    {
        public const string COMMANDSTRIPID = "MenuInvoiceFilter";

        /// <summary>
        /// Reuses the command already registered in the owner collection under the state's ID, and
        /// creates and registers one only on first use, so all strips share one command per invoice
        /// state.
        /// </summary>
        void _AddInvoiceStateToCommandStrip(InvoiceState nState, CommandCollection vOwnerCollection, IFormHost aHost)
        {
            string sCommandID = CommandInvoiceFilter.GetCommandID(nState);
            CommandInfo aCommand = vOwnerCollection.Get(sCommandID);

            if(aCommand == null)
            {
                aCommand = new CommandInvoiceFilter(aHost, nState);
                vOwnerCollection.Add(aCommand);
            }

            this.Add(aCommand);
        }
    }
}
