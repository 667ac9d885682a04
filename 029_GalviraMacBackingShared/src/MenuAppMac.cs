/*
 * Builds a strip of app-level Mac commands (hide, hide others, unhide, close window and quit) that
 * the native UI carries out. ProduceCommand reuses a command with the same ID if the owner
 * collection already holds one. Otherwise it creates one of the five known types, and an unknown
 * ID yields null. AddCommand unpacks a CommandContext and appends the result to this strip.
 */
using AppKit;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.MacBackingShared
{
	//////////////////////////////////////////////////////////////////////////
	// This command collection is for implicit commands that are implemented 
	// in the native UI target
	public class MenuAppMac : CommandStrip
	{
		public const string COMMANDSTRIPID = "MenuAppMac";
		/// <summary>
		/// Groups ProduceCommand's inputs so that AddCommand can take them as one ref parameter.
		/// </summary>
		struct CommandContext
		{
			public CommandCollection vOwnerCollection;
			public IFormHost aFormHost;
			public NSWindow aWindow;
			public MenuAppMac aStrip;
		}
		static CommandInfo ProduceCommand(
			CommandCollection vOwnerCollection,
			IFormHost aFormHost,
			NSWindow aWindow,
			string sCommandId
			)
		{
			CommandInfo aCommandInfo = vOwnerCollection.Get(sCommandId);
			if (aCommandInfo != null)
			{
				return aCommandInfo;
			}


			switch (sCommandId)
			{
				case CommandMacHide.COMMANDID:
					aCommandInfo = new CommandMacHide(aFormHost);
					break;
				case CommandMacHideOthers.COMMANDID:
					aCommandInfo = new CommandMacHideOthers(aFormHost);
					break;
				case CommandMacUnhide.COMMANDID:
					aCommandInfo = new CommandMacUnhide(aFormHost);
					break;
				case CommandMacClose.COMMANDID:
					// Close is the only command that needs the window; the others act on the whole
					// application.
					aCommandInfo = new CommandMacClose(aFormHost, aWindow);
					break;
				case CommandMacTerminate.COMMANDID:
					aCommandInfo = new CommandMacTerminate(aFormHost);
					break;
				

			}// switch
			return aCommandInfo;
		}


		void AddCommand(string sCommandId, ref CommandContext e)
		{
			CommandInfo aCommandInfo = ProduceCommand(e.vOwnerCollection, e.aFormHost, e.aWindow, sCommandId);
			this.Add(aCommandInfo);
		}

	}


}
