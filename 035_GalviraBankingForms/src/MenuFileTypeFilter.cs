/*
 * Builds the command strip for file-type filter commands. AddFileTypeFilterCommand first looks in
 * the owner collection for a command registered under the state's command ID. It creates and
 * registers a new command only when none is found, so each file-type state maps to one shared
 * command instance. That instance is then appended to this strip.
 */
using Galvira.Forms;
using Galvira.Forms.Mac;
using Galvira.FinModel;
using Galvira.FinModel.Mac;
using Galvira.FinModelClient;


#nullable enable

namespace Galvira.BankingForms
{
	#region MenuFileTypeFilter
	/********************************************************
	 * MenuFileTypeFilter object.
	 ********************************************************/
	public class MenuFileTypeFilter : CommandStrip
	{
		public const string		COMMANDSTRIPID = "MenuFileTypeFilter";

		#region Service methods.

		private void AddFileTypeFilterCommand(AcctFileType nState, ref CommandStripContext oContext)
		{
			string			sCommandFileTypeFilterID;
			CommandInfo?	oCommandInfo;

			sCommandFileTypeFilterID = CommandFileTypeFilter.GetCommandID(nState);

			oCommandInfo = oContext.vOwnerCollection.Get(sCommandFileTypeFilterID);
			if (oCommandInfo == null)
			{
				oCommandInfo = new CommandFileTypeFilter(oContext.aHost, nState);
				oContext.vOwnerCollection.Add(oCommandInfo);
			}
			base.Add(oCommandInfo);
		}

		#endregion

		/// <summary>
		/// Carries the owner collection, host and strip for the helper. It is passed by ref so the
		/// struct is not copied per call, and Auto layout lets the runtime order its fields.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		private struct CommandStripContext
		{
			public CommandCollection	vOwnerCollection;
			public IFormHost			aHost;
			public MenuFileTypeFilter   aStrip;
		}
	}
	#endregion
}
