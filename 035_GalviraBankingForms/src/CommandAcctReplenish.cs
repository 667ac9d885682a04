using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.ObjectModel;
using Galvira.Secure;
using Galvira.Mac.Extensions;
using CoreGraphics;

namespace Galvira.BankingForms
{
    //======================================================================
    class CommandAcctReplenish : CommandAcctBase
    {
        /// <summary>
        /// Fetches older transactions for the selection through the replenish menu item.
        /// </summary>
        public const string COMMANDID = "CommandAcctReplenish";

        //------------------------------------------------------------------
        public CommandAcctReplenish(IBankingFormHost aFormHost)
            : base(CommandAcctReplenish.COMMANDID, new ContextMenuItemHomeReplenish(aFormHost))
        {
        }
    }
}
