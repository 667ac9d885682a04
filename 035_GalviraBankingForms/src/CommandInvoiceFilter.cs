/*
 * A form command that adds or removes one invoice state in an InvoicesView's show filter. Its
 * checked mark tracks whether that state is in the filter. The view arrives as the context object.
 */
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingViews;

namespace Galvira.BankingForms
{
    public class CommandInvoiceFilter : Command
    {
        private const string COMMANDID = "CommandInvoiceFilter";

        private InvoiceState m_nState;

        /// <summary>
        /// Each state gets its own ID, built from the prefix, an underscore and the state's code,
        /// so MenuInvoiceFilter can look up an existing command before creating one.
        /// </summary>
        public static string GetCommandID(InvoiceState nState)
        {
            return COMMANDID + "_" + InvoiceStateConverter.ToCode(nState);
        }

        #region Creation
        public CommandInvoiceFilter(IFormHost aHost, InvoiceState nState) : base(GetCommandID(nState), aHost, CommandInfo.CommandType.FormCommand)
        {
            m_nState = nState;
            Name = InvoiceStateConverter.ToDisplayString(m_nState);
        }
        #endregion // Creation

        #region Command executing and state
        public override void RefreshEnabledState(object aContext)
        {
            InvoicesView aView = aContext as InvoicesView;
            SetChecked(aView.ContainsShowFilter(m_nState));
        }

        public override void Execute(object aContext)
        {
            InvoicesView aView = aContext as InvoicesView;
            // Unlike the refresh path, this sets the mark directly from the toggle instead of
            // rereading it from the view.
            if(aView.ContainsShowFilter(m_nState))
            {
                aView.RemoveShowFilter(m_nState);
                SetChecked(false);
            }
            else
            {
                aView.AddShowFilter(m_nState);
                SetChecked(true);
            }
        }
        #endregion // Command executing and state
    }
}
