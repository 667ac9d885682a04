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
    class CommandAcctBalance : CommandAcctBase
    {
        /// <summary>
        /// Main-menu command that forwards to the home balance context menu item.
        /// </summary>
        public const string COMMANDID = "CommandAcctBalance";

        //------------------------------------------------------------------
        public CommandAcctBalance(IBankingFormHost aFormHost)
            : base(CommandAcctBalance.COMMANDID, new Galvira.BankingForms.ContextMenuItemHomeBalance(aFormHost))
        {
        }
    }
}
