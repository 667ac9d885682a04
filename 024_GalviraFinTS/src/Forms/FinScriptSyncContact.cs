using System;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Script zum Synchronisieren mit dem Konto bzw. dem Kreditkarten-Terminal.
	/// Sollte immer vor dem ersten Zugriff auf ein bislang unbenutztes Bankkonto ausgeführt werden.
	/// </summary>
	public class FinScriptSyncContact : FinScript
	{
		/// <summary>
		/// Individuelle Script-Implementierung.
		/// </summary>
		protected override FinDialogResult OnRunScript( Online.FinBanking aBanking )
		{
			// The whole sync is a single banking call. Its result becomes the script result.
			return aBanking.SyncContact();
		}

		/// <summary>
		/// Diese Script-Methode führt alle nötigen Schritte zur Synchronisierung 
		/// von Konto- bzw. Terminalparametern aus.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Das Bankkonto bzw. Kreditkarten-Terminal.
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptSyncContact Execute( System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact )
		{
			// Fails before any window is opened, since the script needs a contact to run against.
			if( aContact == null )
				throw new ArgumentNullException();

			FinScriptSyncContact tScript = new FinScriptSyncContact();
			tScript.StartScript( aParentWindow, "Bankzugang synchronisieren...", aContact );
			return tScript;
		}
	}
}
