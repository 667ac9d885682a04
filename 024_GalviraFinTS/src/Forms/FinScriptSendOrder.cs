using System;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Verbindet sich mit der Bank, sendet einen oder zwei Aufträge, und beendet dann die Verbindung wieder.
	/// Dabei wird der Nutzer durch alle notwendigen Schritte für Verification of Payee begleitet.
	/// </summary>
	public class FinScriptSendOrder : FinScript
	{
		FinOrder[] m_vOrders;
		string m_sCustID;
		IFinVerificationOfPayeeForm m_aVopForm;
		bool m_fVopOptOutPreferred;

		/// <param name="fVopOptOutPreferred">Bestimmt den Default VoP-Opt-Out-Wert beim Aufruf der VoP-Abfrage.
		/// In der Praxis sollte das auf "true" gesetzt werden, damit Überweisungen, die zwar in der Dialoginitalisierung VoP anzeigen, auf Ebene des Einzelaufrags aber keine VoP-Instanz vorsehen, als Default über Wege gehen, die keine VoP-Prüfung implementieren.</param>
		/// <param name="aVopForm">A form that implements the IFinVerificationOfPayeeForm interface. If VoP results can be expected, then this must not be null, unless one of the orders declares a necessary opt-out.</param>
		public	FinScriptSendOrder( FinOrder aOrder, string sCustID, IFinVerificationOfPayeeForm aVopForm, bool fVopOptOutPreferred )
		{
			if( aOrder == null )
				throw new ArgumentNullException( "aOrder" );

			// Wrapped in a one-element array so that OnRunScript handles single and multiple
			// orders through the same loop.
			m_vOrders = new FinOrder[1];
			m_vOrders[0] = aOrder;
			m_sCustID = sCustID;

			// m_aVopForm discovered as a subordinate dialog by the AcknowledgeDialog, so that we do not require an aParentWindow parameter
			m_aVopForm = aVopForm ?? new FinVerificationOfPayeeForm(null);

			m_fVopOptOutPreferred = fVopOptOutPreferred; // always set this to true when working with test accounts only
		}

		/// <summary>
		/// Mit dieser Konstruktor-Variante sind auch mehrere Aufträge möglich.
		/// </summary>
		/// <param name="fVopOptOutPreferred">Bestimmt den Default VoP-Opt-Out-Wert beim Aufruf der VoP-Abfrage.
		/// In der Praxis sollte das auf "true" gesetzt werden, damit Überweisungen, die zwar in der Dialoginitalisierung VoP anzeigen, auf Ebene des Einzelaufrags aber keine VoP-Instanz vorsehen, als Default über Wege gehen, die keine VoP-Prüfung implementieren.</param>
		/// <param name="aVopForm">A form that implements the IFinVerificationOfPayeeForm interface. If VoP results can be expected, then this must not be null, unless one of the orders declares a necessary opt-out.</param>
		public	FinScriptSendOrder( FinOrder[] vOrders, string sCustID, IFinVerificationOfPayeeForm aVopForm, bool fVopOptOutPreferred )
		{
			if( vOrders == null )
				throw new ArgumentNullException();
			
			// The array is kept as given, not copied, so changes the caller makes before the
			// script runs are seen. An empty array sends nothing and returns the dialog-start
			// result.
			m_vOrders = vOrders;
			m_sCustID = sCustID;

			// m_aVopForm discovered as a subordinate dialog by the AcknowledgeDialog, so that we do not require an aParentWindow parameter
			m_aVopForm = aVopForm ?? new FinVerificationOfPayeeForm( null );

			m_fVopOptOutPreferred = fVopOptOutPreferred; // always set this to true when working with test accounts only
		}

		/// <summary>
		/// Individuelle Script-Implementierung.
		/// </summary>
		protected override FinDialogResult OnRunScript( Online.FinBanking aBanking )
		{
			// Every order shares this one dialog. If it fails to open, no order is sent and the
			// failure is returned as it stands.
			FinDialogResult tResult = aBanking.BeginDialog( m_sCustID );

			if( !tResult.IsSuccess )
				return tResult;

			// m_vOrders existent by invariant
			foreach( FinOrder tOrder in m_vOrders )
			{
				tResult = aBanking.SendOrder( tOrder, m_fVopOptOutPreferred );

				// An unrecoverable failure stops all remaining orders, but the loop exits normally
				// so the dialog is still terminated below.
				if( tResult.IsUnrecoverableFailure )
					break;

				// Polls while the bank asks the client to wait. A cancelled docket leaves the loop
				// with the result still NeedContinue, so neither the VoP nor the
				// instant-payment branch runs for it, and no further order is sent.
				while( tResult.Code == FinDialogResultCode.NeedContinue )
				{
					if( DocketState == FinDocketState.Cancelled )
						break;

					int n_results_outstanding = 0;
					int n_results_total = 0;
					if( tResult.VopResult != null )
					{
						n_results_total = tResult.VopResult.StatusCount;
						// Counts the entries no longer awaiting a response. For example, 5
						// statuses with 2 still awaiting gives "3/5".
						n_results_outstanding = n_results_total - tResult.VopResult.GetStatusCount( Sepa.VerificationOfPayee.VopStatusCode.Pending );
					}

					if( n_results_outstanding > 0 && n_results_total > 0 )
						// At this point, we wouldn't know exactly about specific multi-entry details, so we leave that here in the business logic layer
						Docket.Append( null, 0, $"{n_results_outstanding}/{n_results_total} VoP Ergebnisse ..." );
					else
						Docket.Append( null, 0, "Warten auf VoP Ergebnis..." );

					// Blocks the script thread for the bank's suggested delay. A
					// ContinueWaitSeconds of 0 polls again immediately.
					System.Threading.Thread.Sleep( tResult.ContinueWaitSeconds * 1000 ); // use the delay suggested by the bank
					tResult = aBanking.SendContinue();
				}
				if( tResult.Code == FinDialogResultCode.NeedContinue )
					break;
				if( tResult.Code == FinDialogResultCode.NeedConfirmationOfPayee )
				{
					// If the user declines, the order is skipped and the next one is tried.
					// tResult keeps the NeedConfirmationOfPayee code, so a decline on the last order is what the
					// script returns.
					if( m_aVopForm.ConfirmVerificationOfPayee(
														((FinDialog)aBanking).Contact,
														tOrder,
														tResult.VopOption,
														tResult.VopResult ) )
						tResult = aBanking.SendConfirmationOfPayee( tResult.VopID );
					else
					{
						continue;
					}
				}

				// Check if SEPA real time credit requires status request...
				if( tResult.IsSuccess && ( "HKIPZ" == tOrder.OrderType || "HKCUI" == tOrder.OrderType ) )
				{
					int nWaitTime;
					FinSepaInstPaymt tInstantOrder = (FinSepaInstPaymt) tOrder;
					FinSepaInstPaymtStatusBuilder tStatusBuilder = tInstantOrder.CreateStatusBuilder( ((FinDialog)aBanking).Contact );
					if( tStatusBuilder != null )
					{
						// The first wait is capped at 10 seconds. For example, MinWaitingTime 3
						// waits 3000 ms and 15 waits 10000 ms.
						int nEndTime = 10000;
						nWaitTime = Math.Min( tStatusBuilder.MinWaitingTime * 1000, nEndTime );

						// At most 30 status queries. After the first, each wait is 1 second, so
						// polling ends within about 10 s + 29 s even if the status never settles.
						for( int j = 0; j < 30 && tResult.IsSuccess && tInstantOrder.MustQueryStatus; j++ )
						{
							System.Threading.Thread.Sleep( nWaitTime );
							nWaitTime = 1000;

							FinSepaInstPaymt tStatusOrder = tStatusBuilder.Build( tInstantOrder );
							tResult = aBanking.SendOrder( tStatusOrder );
						}
					}
				}

				// Also catches a failure from confirmation or status polling, not just from the
				// initial send.
				if( tResult.IsUnrecoverableFailure )
					break;
			}

			((FinDialog)aBanking).TermDialog();

			// Only the result of the last processed order is returned. Earlier successes or
			// declines are not reflected in it.
			return tResult;
		}

		/// <summary>
		/// Diese Script-Methode führt alle nötigen Schritte zum Versenden 
		/// einer elektronischen Zahlungsanweisung aus.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Das Bankkonto, von dem die Überweisung oder Lastschrift eingezogen werden soll.
		/// </param>
		/// <param name="aOrder">
		/// Der Auftrag zum Versenden.
		/// </param>
		/// <param name="sCustID">
		/// Die Kundenkennung der Initiatorin --- nur notwendig bei Berechtigung mehrerer Kunden 
		/// zur Auftragserteilung (gemeinschaftliche Bankkonten). Ansonsten "null".
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptSendOrder Execute(
			System.Windows.Forms.IWin32Window aParentWindow, 
			FinContact aContact,
			FinOrder aOrder,
			string sCustID )
		{
			// Defaults to the built-in VoP form and prefers opt-out.
			return Execute( aParentWindow, aContact, aOrder, sCustID, null, true );
		}

		/// <summary>
		/// Diese Script-Methode führt alle nötigen Schritte zum Versenden 
		/// einer elektronischen Zahlungsanweisung aus.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Das Bankkonto, von dem die Überweisung oder Lastschrift eingezogen werden soll.
		/// </param>
		/// <param name="aOrder">
		/// Der Auftrag zum Versenden.
		/// </param>
		/// <param name="sCustID">
		/// Die Kundenkennung der Initiatorin --- nur notwendig bei Berechtigung mehrerer Kunden 
		/// zur Auftragserteilung (gemeinschaftliche Bankkonten). Ansonsten "null".
		/// </param>
		/// <param name="aVopForm">
		/// A form that implements the IFinVerificationOfPayeeForm interface. If VoP results can be expected, 
		/// then this must not be null, unless one of the orders declares a necessary opt-out and the
		/// <paramref name="fVopOptOutPreferred"/> parameter is set to true.
		/// </param>
		/// <param name="fVopOptOutPreferred">
		/// Bestimmt den Default VoP-Opt-Out-Wert beim Aufruf der VoP-Abfrage.
		/// In der Praxis sollte das auf "true" gesetzt werden, damit Überweisungen, die zwar 
		/// in der Dialoginitalisierung VoP anzeigen, auf Ebene des Einzelaufrags
		/// aber keine VoP-Instanz vorsehen, als Default
		/// über Wege gehen, die keine VoP-Prüfung implementieren.
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptSendOrder Execute(
			System.Windows.Forms.IWin32Window aParentWindow, 
			FinContact aContact,
			FinOrder aOrder,
			string sCustID,
			IFinVerificationOfPayeeForm aVopForm,
			bool fVopOptOutPreferred )
		{
			// The order is checked here as well as in the constructor, so no script starts without
			// a contact.
			if( aContact == null || aOrder == null )
				throw new ArgumentNullException();

			FinScriptSendOrder tScript = new FinScriptSendOrder( aOrder, sCustID, aVopForm, fVopOptOutPreferred );
			tScript.StartScript( aParentWindow, "Auftrag senden...", aContact );
			return tScript;
		}

		/// <summary>
		/// Mit dieser Script-Methode können auch mehrere Aufträge gesendet werden.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Das Bankkonto, von dem die Überweisung oder Lastschrift eingezogen werden soll.
		/// </param>
		/// <param name="vOrders">
		/// Die Aufträge zum Versenden.
		/// </param>
		/// <param name="sCustID">
		/// Die Kundenkennung der Initiatorin --- nur notwendig bei Berechtigung mehrerer Kunden 
		/// zur Auftragserteilung (gemeinschaftliche Bankkonten). Ansonsten "null".
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptSendOrder Execute(
			System.Windows.Forms.IWin32Window aParentWindow, 
			FinContact aContact,
			FinOrder[] vOrders,
			string sCustID )
		{
			// Same defaults as the single-order overload: the built-in VoP form, with opt-out
			// preferred.
			return Execute( aParentWindow, aContact, vOrders, sCustID, null, true );
		}

		/// <summary>
		/// Mit dieser Script-Methode können auch mehrere Aufträge gesendet werden.
		/// </summary>
		/// <param name="aParentWindow">
		/// Übergeordnetes Windows-Fenster.
		/// </param>
		/// <param name="aContact">
		/// Das Bankkonto, von dem die Überweisung oder Lastschrift eingezogen werden soll.
		/// </param>
		/// <param name="vOrders">
		/// Die Aufträge zum Versenden.
		/// </param>
		/// <param name="sCustID">
		/// Die Kundenkennung der Initiatorin --- nur notwendig bei Berechtigung mehrerer Kunden 
		/// zur Auftragserteilung (gemeinschaftliche Bankkonten). Ansonsten "null".
		/// </param>
		/// <param name="aVopForm">
		/// A form that implements the IFinVerificationOfPayeeForm interface. If VoP results can be expected, 
		/// then this must not be null, unless one of the orders declares a necessary opt-out and the
		/// <paramref name="fVopOptOutPreferred"/> parameter is set to true.
		/// </param>
		/// <param name="fVopOptOutPreferred">
		/// Bestimmt den Default VoP-Opt-Out-Wert beim Aufruf der VoP-Abfrage.
		/// In der Praxis sollte das auf "true" gesetzt werden, damit Überweisungen, die zwar 
		/// in der Dialoginitalisierung VoP anzeigen, auf Ebene des Einzelaufrags
		/// aber keine VoP-Instanz vorsehen, als Default
		/// über Wege gehen, die keine VoP-Prüfung implementieren.
		/// </param>
		/// <returns>
		/// Das Script-Ojekt. Mittels der Script-Eigenschaft LastResult kann das Ergebnis des
		/// Script-Aufrufs ausgewertet werden.
		/// </returns>
		public static FinScriptSendOrder Execute(
			System.Windows.Forms.IWin32Window aParentWindow, 
			FinContact aContact,
			FinOrder[] vOrders,
			string sCustID,
			IFinVerificationOfPayeeForm aVopForm,
			bool fVopOptOutPreferred )
		{
			// A null order array is rejected before any dialog window is opened.
			if( aContact == null || vOrders == null )
				throw new ArgumentNullException();

			FinScriptSendOrder tScript = new FinScriptSendOrder( vOrders, sCustID, aVopForm, fVopOptOutPreferred );
			tScript.StartScript( aParentWindow, "Aufträge senden...", aContact );
			return tScript;
		}
	}
}
