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
    class CommandAcctDelete : CommandAcctBase
    {
        /// <summary>
        /// Deletion, including any confirmation, is left to the context menu item.
        /// </summary>
        public const string COMMANDID = "CommandAcctDelete";

        //------------------------------------------------------------------
        public CommandAcctDelete(IBankingFormHost aFormHost)
            : base(CommandAcctDelete.COMMANDID, new ContextMenuItemHomeDelete(aFormHost))
        {
        }
    }
}
