/*
 * Lifts a PIN lock by running FinBanking.RevokePinBlock as a FinScript; Execute rejects a null
 * contact, blocks in StartScript until the docket is closed, and returns the script so Result and
 * Trace can be read.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute the PinBlock dialog to revoke a PIN lock
	/// </summary>
	public class FinScriptRevokePinBlock : FinScript
	{
		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			return aBanking.RevokePinBlock();
		}

		public static FinScriptRevokePinBlock Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact)
		{
            if (aContact == null)    
            {
                throw new ArgumentNullException();
            }

			FinScriptRevokePinBlock aScript = new FinScriptRevokePinBlock();

			aScript.StartScript(aParentWindow, "PIN-Sperre aufheben...", aContact);

			return aScript;
		}
	}
}
