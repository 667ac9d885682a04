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
    class CommandAcctDetails : CommandAcctBase
    {
        /// <summary>
        /// Opens details of the selected account through the context menu item.
        /// </summary>
        public const string COMMANDID = "CommandAcctDetails";

        //------------------------------------------------------------------
        public CommandAcctDetails(IBankingFormHost aFormHost)
            : base(CommandAcctDetails.COMMANDID, new Galvira.BankingForms.ContextMenuItemHomeDetails(aFormHost))
        {
        }
    }
}
