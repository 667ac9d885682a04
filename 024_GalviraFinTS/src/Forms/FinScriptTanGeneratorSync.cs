using System;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Script zur Synchronisation mit einem TAN-Generator.
	/// </summary>
	public class FinScriptTanGeneratorSync : FinScript
	{
		/// <summary>
		/// Individuelle Script-Implementierung.
		/// </summary>
		protected override FinDialogResult OnRunScript( Online.FinBanking aBanking )
		{
			// A single banking call. The contact passed to Execute is expected to have the TAN
			// generator set as its TAN method.
			return aBanking.TanGeneratorSync();
		}

		/// <summary>
		/// Diese Script-Methode führt alle nötigen Schritte aus 
		/// zur Synchronisation mit einem TAN-Generator.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Die Chipkarte eines bereits angelegten Bankzugangs, 
		/// bei dem der TAN-Generator als TAN-Verfahren ausgewählt ist.
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptTanGeneratorSync Execute( System.Windows.Forms.IWin32Window aParentWindow, FinContact aContact )
		{
			// Fails before any window is opened, since the script needs a contact to run against.
			if( aContact == null )
				throw new ArgumentNullException();

			FinScriptTanGeneratorSync tScript = new FinScriptTanGeneratorSync();
			tScript.StartScript( aParentWindow, "TAN-Generator synchronisieren...", aContact );
			return tScript;
		}
	}
}
