/*
 * Changes the online PIN by running FinBanking.ChangePin as a FinScript; Execute blocks in
 * StartScript until the docket closes, then returns the script so the caller can read Result and
 * Trace.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute a HKPAE dialog
	/// </summary>
	public class FinScriptChangePin : FinScript
	{
		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			return aBanking.ChangePin();
		}

		public static FinScriptChangePin Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact)
		{
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }

			FinScriptChangePin aScript = new FinScriptChangePin();

			aScript.StartScript(aParentWindow, "Online-PIN ändern...", aContact);

			return aScript;
		}
	}
}
