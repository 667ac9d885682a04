/*
 * Runs FinBanking.KeyChangeDialog as a FinScript; Execute checks the contact, blocks in
 * StartScript until the docket is closed, and returns the script so its Result and Trace can be
 * read afterwards.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute the key change dialog
	/// </summary>
	public class FinScriptKeyChange : FinScript
	{
		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			return aBanking.KeyChangeDialog();
		}

		public static FinScriptKeyChange Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact)
		{
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }

			FinScriptKeyChange aScript = new FinScriptKeyChange();

			aScript.StartScript(aParentWindow, "Schlüsseländerung...", aContact);

			return aScript;
		}
	}
}
