/*
 * Fetches the bank's keys by running FinBanking.InitBankKeys as a FinScript; Execute rejects a
 * null contact, blocks in StartScript until the docket closes, and returns the script for reading
 * Result and Trace.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute a dialog for the receipt of bank keys
	/// </summary>
	public class FinScriptInitBankKeys : FinScript
	{
		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			return aBanking.InitBankKeys();
		}

		public static FinScriptInitBankKeys Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact)
		{
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }

			FinScriptInitBankKeys aScript = new FinScriptInitBankKeys();

			aScript.StartScript(aParentWindow, "Bankschlüssel abrufen...", aContact);

			return aScript;
		}
	}
}
