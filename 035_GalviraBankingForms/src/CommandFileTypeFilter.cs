/*
 * A form command that toggles whether one account file type is shown in an AcctFilesView, with its
 * checked mark mirroring the view. The context passed to both refresh and execute must be that
 * view.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingViews;

namespace Galvira.BankingForms
{
    public class CommandFileTypeFilter : Command
    {
        private const string COMMANDID = "CommandFileTypeFilter";

        private AcctFileType m_nFileType;

        /// <summary>
        /// Builds one ID per file type from the prefix, an underscore and the type's tag name, so
        /// instances for different types can coexist in one command collection.
        /// </summary>
        public static string GetCommandID(AcctFileType nFileType)
        {
            return COMMANDID + "_" + AcctFileTypeConverter.GetTagName(nFileType);
        }

        #region Creation
        public CommandFileTypeFilter(IFormHost aHost, AcctFileType nFileType) : base(GetCommandID(nFileType), aHost, CommandInfo.CommandType.FormCommand)
        {
            m_nFileType = nFileType;
            Name = AcctFileTypeConverter.GetDescription(nFileType);
            SetEnabled(true);
        }
        #endregion // Creation

        #region Command executing and state
        /// <summary>
        /// Only the checked mark is refreshed here; the command stays enabled from construction.
        /// </summary>
        public override void RefreshEnabledState(object aContext)
        {
            AcctFilesView aView = (AcctFilesView)aContext;
            SetChecked(aView.IsFileTypeShown(m_nFileType));
        }

        public override void Execute(object aContext)
        {
            AcctFilesView aView = (AcctFilesView)aContext;
            // Toggles visibility, then rereads the view so that the mark reflects what the view
            // actually holds.
            aView.ShowFileType(m_nFileType, !aView.IsFileTypeShown(m_nFileType));
            SetChecked(aView.IsFileTypeShown(m_nFileType));
        }
        #endregion // Command executing and state
    }
}
