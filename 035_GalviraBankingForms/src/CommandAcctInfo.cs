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
    class CommandAcctInfo : CommandAcctBase
    {
        /// <summary>
        /// Shows information on the selected account through the context menu item.
        /// </summary>
        public const string COMMANDID = "CommandAcctInfo";

        //------------------------------------------------------------------
        public CommandAcctInfo(IBankingFormHost aFormHost)
            : base(CommandAcctInfo.COMMANDID, new ContextMenuItemHomeInfo(aFormHost))
        {
        }
    }
}
