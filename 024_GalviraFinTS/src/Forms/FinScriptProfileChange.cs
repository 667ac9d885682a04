/*
 * Moves a contact to new credentials by running FinBanking.KeyUpgradeDialog as a FinScript.
 * Execute checks both contacts, then StartScript opens the session with the old one and blocks
 * until the docket closes.
 */
using System;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Execute the KeyUpgrade dialog while changing FinTS credentials
	/// </summary>
	public class FinScriptProfileChange : FinScript
	{
		// Instance Data

		private FinContact m_aNewContact;
		
		// Construction

		public FinScriptProfileChange(FinContact aNewContact)
		{
            if (aNewContact == null)
            {
                throw new ArgumentNullException();
            }

			m_aNewContact = aNewContact;
		}

		// Script

		protected override FinDialogResult OnRunScript(FinBanking aBanking)
		{
			// The session was built from the old contact in StartScript, while the new contact
			// reaches the banking call only through this field.
			return aBanking.KeyUpgradeDialog(m_aNewContact);
		}

		public static FinScriptProfileChange Execute(System.Windows.Forms.IWin32Window aParentWindow, FinContact aOldContact, FinContact aNewContact)
		{
            if ((aOldContact == null) || (aNewContact == null))
            {
                throw new ArgumentNullException();
            }

			FinScriptProfileChange aScript = new FinScriptProfileChange(aNewContact);

			aScript.StartScript(aParentWindow, "Sicherheitsprofilwechsel...", aOldContact);

			return aScript;
		}
	}
}
