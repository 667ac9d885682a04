using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingViews;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Base class for commands making a new paymt. of various schemes
	/// </summary>
	abstract public class CommandRemittBase : CommandMain
	{
		public CommandRemittBase(IBankingFormHost aFormHost, string sCommandID, RemittTool nRemittTool)
			: base(sCommandID, aFormHost)
		{
			Name = RemittToolName.GetCaption(nRemittTool);
			IconName = RemittToolName.GetIconName(nRemittTool);

			// command shortcut
			char cKeyChar = RemittToolName.GetKeyChar(nRemittTool);
			// A tool with key char '\0' gets no shortcut.
			if( (cKeyChar == '\0') == false )
			{
				const int iShortCutBase = (int)'A' - 0;
				int iKeyOffset = (int)cKeyChar - 'A';
				// Maps the letter to the key flag counted from 'A'; for example 'Q' gives 'A' +
				// 16, so this assumes CommandShortcutKey letter values equal their character
				// codes.
				var nKeyFlag = (CommandShortcutKey)(iShortCutBase + iKeyOffset);
				ShortcutKeys = CommandShortcutKey.Control | nKeyFlag;
			}
		}

		// a new payments helper for the owner host
		protected Payments Payments => new Payments((IBankingFormHost)OwnerFormHost);
	}
}
