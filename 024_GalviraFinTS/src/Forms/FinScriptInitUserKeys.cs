/*
 * Submits the user's keys by running FinBanking.InitUserKeys as a FinScript; Execute rejects a
 * null contact, blocks in StartScript until the docket closes, and returns the script, whose
 * Result and Trace stay readable.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute a dialog for the submittal of user keys
	/// </summary>
	public class FinScriptInitUserKeys : FinScript
	{
		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			return aBanking.InitUserKeys();
		}

		public static FinScriptInitUserKeys Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact)
		{
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }

			FinScriptInitUserKeys aScript = new FinScriptInitUserKeys();

			aScript.StartScript(aParentWindow, "Kundenschlüssel einreichen...", aContact);

			return aScript;
		}
	}
}
