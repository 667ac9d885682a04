using System;
using System.Collections.Generic;

namespace Galvira.FinTS.Online
{
	/// <summary>
	///		Anwendungsbezogene Funktionalität für Online-Banking.
	/// </summary>
	public class FinOnlineBanking
	{
		private IFinDocket			m_aDocket;
		private FinCredentialManager	m_aCredentialManager;
		private IFinTanProcForm		m_aTanProcForm;
		private IFinTanMediaForm	m_aTanMediaForm;

		private FinDialog			m_aDialog;
		private FinTan				m_aTan;

		private bool				m_fMustChangePin;
		private bool				m_fMustReleaseContact;

		private FinTanMedia[]		m_vTanMedias;

		private string				m_sTrace;
		#region --- Initialisierung ---

		/// <summary>
		///		Initialisiert die Instanz.
		/// </summary>
		/// <param name="aDocket">
		///		Das anwendungsseitige Protokoll.
		/// </param>
		/// <param name="aCredentialForm">
		///		Das anwendungsseitige Anmeldedaten-Formular.
		/// </param>
		/// <param name="aTanProcForm">
		///		Das anwendungsseitige TAN-Verfahren-Formular.
		/// </param>
		/// <param name="aTanMediaForm">
		///		Das anwendungsseitige TAN-Medien-Formular.
		/// </param>
		public FinOnlineBanking(IFinDocket aDocket, IFinCredentialForm aCredentialForm,
			IFinTanProcForm aTanProcForm, IFinTanMediaForm aTanMediaForm)
		{
			// The TAN method and media forms may be null; the code then chooses automatically.
			if(aDocket == null || aCredentialForm == null)
				throw new ArgumentNullException();

			m_aDocket = aDocket;
			m_aCredentialManager = new FinCredentialManager(aCredentialForm);
			m_aTanProcForm = aTanProcForm;
			m_aTanMediaForm = aTanMediaForm;
		}// FinOnlineBanking()


		/// <summary>
		///		Initialisiert die Instanz.
		/// </summary>
		/// <param name="aDocket">
		///		Das anwendungsseitige Protokoll.
		/// </param>
		/// <param name="aCredentialManager">
		///		Der anwendungsseitige Anmeldedaten-Manager.
		/// </param>
		/// <param name="aTanProcForm">
		///		Das anwendungsseitige TAN-Verfahren-Formular.
		/// </param>
		/// <param name="aTanMediaForm">
		///		Das anwendungsseitige TAN-Medien-Formular.
		/// </param>
		public FinOnlineBanking(IFinDocket aDocket, FinCredentialManager aCredentialManager,
			IFinTanProcForm aTanProcForm, IFinTanMediaForm aTanMediaForm)
		{
			if(aDocket == null || aCredentialManager == null)
				throw new ArgumentNullException();

			m_aDocket = aDocket;
			m_aCredentialManager = aCredentialManager;
			m_aTanProcForm = aTanProcForm;
			m_aTanMediaForm = aTanMediaForm;
		}// FinOnlineBanking()
		#endregion
		#region --- Eigenschaften ---

		/// <summary>
		///		Das anwendungsseitige Protokoll.
		/// </summary>
		public IFinDocket					Docket
		{
			get { return m_aDocket; }
		}// Docket


		/// <summary>
		///		Das aufgezeichnete Nachrichtenprotokoll.
		/// </summary>
		public string						Trace
		{
			get { return m_sTrace; }
		}// Trace


		/// <summary>
		///		Löscht das bisher aufgezeichnete Nachrichtenprotokoll.
		/// </summary>
		public void ClearTrace()
		{
			m_sTrace = null;
			m_aDialog?.ClearTrace();
		}// ClearTrace()


		/// <summary>
		///		Der anwendungsseitige Anmeldedaten-Manager.
		/// </summary>
		public FinCredentialManager			CredentialManager
		{
			get { return m_aCredentialManager; }
		}// CredentialManager


		/// <summary>
		///		Das anwendungsseitige TAN-Verfahren-Formular.
		/// </summary>
		public IFinTanProcForm				TanProcForm
		{
			get { return m_aTanProcForm; }
		}// TanProcForm


		/// <summary>
		///		Das anwendungsseitige TAN-Medien-Formular.
		/// </summary>
		public IFinTanMediaForm				TanMediaForm
		{
			get { return m_aTanMediaForm; }
		}// TanMediaForm
		#endregion
		#region --- Dialogoperationen ---

		/// <summary>
		///		Der aktuelle Dialog.
		/// </summary>
		public FinDialog					Dialog
		{
			get { return m_aDialog; }
		}// Dialog


		/// <summary>
		///		<c>true</c>, wenn der Kunde anläßlich des letzten Dialogs die Änderung der PIN verlangt hat.
		/// </summary>
		public bool							MustChangePin
		{
			get { return m_fMustChangePin; }
		}// MustChangePin


		#region -- Synchronisation --

		/// <summary>
		///		Synchronisiert die institutsspezifischen Informationen des Kontaktes mit dem Kreditinstitut.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		SyncContact(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null)
				throw new InvalidOperationException();

			// BPD and UPD are cleared so the sync dialog fetches fresh data, and are restored
			// below if the sync does not succeed.
			FinBankParamData bBPD = aContact.BPD;
			FinUserParamData bUPD = aContact.UPD;
			aContact.BPD = null;
			aContact.UPD = null;

			// The first attempt uses the contact's own customer ID; on failure a second attempt
			// with the user ID follows, but only when a distinct default customer ID exists.
			FinOnlineBankingResult nResult = BeginDialog(aContact, null, true);

			if(nResult == FinOnlineBankingResult.Failed && !string.IsNullOrEmpty(aContact.DefaultCustID) &&
				aContact.UserID != aContact.DefaultCustID)
			{
				nResult = BeginDialog(aContact, aContact.UserID, true);
			}

			if(nResult == FinOnlineBankingResult.Success)
			{
				TermDialog();

				// Only for UPD with Usage 0 is the default customer ID derived from the accounts;
				// other usages keep the current value.
				if(aContact.UPD != null && aContact.UPD.Usage == 0)
				{
					// für den Normalfall feststellen, auf welches Konto das Konto-Abholen ausgerichtet ist

					string sDefCustID = aContact.DefaultCustID;
					string sCustID = null;
					// An account whose customer ID equals the default wins at once; otherwise the
					// first non-empty account customer ID is kept. Example: accounts "A","B" with
					// default "B" give "B"; with default "C" they give "A".
					foreach(FinAcctInfo aDetails in aContact.UPD)
					{
						string sAcctCustID = aDetails.CustID;
						if(string.IsNullOrEmpty(sAcctCustID))
							continue;

						if(sDefCustID == sAcctCustID)
						{
							sCustID = sDefCustID;
							break;
						}
						if(string.IsNullOrEmpty(sCustID))
							sCustID = sAcctCustID;
					}

					// Bankgruppierung (kein Standard-CustomerID definiert und CustomerID einzelner Konten stimmt mit Anmeldename überein)
					if(sCustID == aContact.UserID)
						aContact.DefaultCustID = null;
					// Einzelkonto mit abweichendem Anmeldenamen
					else if(!string.IsNullOrEmpty(sCustID))
						aContact.DefaultCustID = sCustID;
				}
			}
			else
			{
				// ggf. alte UPD und BPD wiederherstellen
				aContact.BPD = bBPD;
				aContact.UPD = bUPD;
			}

			return nResult;
		}// SyncContact()
		#endregion
		#region -- PIN-Managment --

		/// <summary>
		///		Ändert die wirksame PIN-Nummer des aktuellen Kontaktes.
		/// </summary>
		/// <param name="aContact">
		///		Der betroffene Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		ChangePin(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _ChangePin(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}

			return nResult;
		}// ChangePin()
		#endregion
		#region -- TAN-Verfahren --

		/// <summary>
		///		Fragt die TAN-Liste aktiver TAN-Medien an.
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <param name="vTanMedias">
		///		Bekommt das Array von TAN-Medien.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		TanMediaList(FinContact aContact, out FinTanMedia[] vTanMedias)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			vTanMedias = null;

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _TanMediaList(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				// The list is read in finally, before _DisposeDialog clears it, so the out value
				// is set even after an exception.
				vTanMedias = m_vTanMedias;
				_DisposeDialog();
			}

			return nResult;
		}// TanMediaList()


		/// <summary>
		///		Bestimmt, ob das TAN-Verfahren für die TAN-Liste-Anfrage unterstützt wird.
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		<c>true</c>, wenn das TAN-Verfahren die TAN-Liste-Anfrage unterstützt.
		/// </returns>
		public bool							TanMediaListSupported(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();

			return new FinTanMediaListBuilder(aContact).IsSupported;
		}// TanMediaListSupported()
		#endregion
		#region -- Aktionen --

		/// <summary>
		///		Aktiviert eine mittels <see cref="FinTanListEnableOrder"/> bestellte TAN-Liste.
		/// </summary>
		/// <remarks>
		///		Der Kontakt <paramref name="aContact"/> muß dabei über das bestellte TAN-Verfahren
		///		verfügen (durch Synchronisieren überprüfbar).
		/// </remarks>
		/// <param name="aContact">
		///		Der Kontakt, bzw. die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		TanListEnable(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _TanListEnable(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}
	
			return nResult;
		}// TanListEnable()


		/// <summary>
		///		Hebt die eingetretene Sperre des PIN-Zugangs auf.
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung, bzw. der gewünschte Zugang.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		RevokePinBlock(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _RevokePinBlock(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}
	
			return nResult;
		}// RevokePinBlock()


		/// <summary>
		///		Synchronisiert den TAN-Generator.
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung, bzw. der gewünschte Zugang.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		TanGeneratorSync(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _TanGeneratorSync(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}
	
			return nResult;
		}// TanGeneratorSync()
		#endregion
		#region -- RDH/HBCI --

		/// <summary>
		///		Holt die Bankenschlüssel ab (RDH/HBCI).
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		InitBankKeys(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(aContact.IsDDV)
				throw new InvalidOperationException();
			if(m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _InitBankKeys(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}

			return nResult;
		}// InitBankKeys()


		/// <summary>
		///		Gibt die aktuellen Benutzerschlüssel bei der Bank bekannt (RDH/HBCI).
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		InitUserKeys(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(!aContact.IsRSA || m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _InitUserKeys(aContact);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}

			return nResult;
		}// InitUserKeys()


		/// <summary>
		///		Führt eine Schlüsseländerung aus (RDH/HBCI).
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		KeyChange(FinContact aContact)
		{
			if(aContact == null)
				throw new ArgumentNullException();
			if(!aContact.IsRSA)
				throw new InvalidOperationException();
			if(aContact.SecurityMediaType != FinSecurityMediaType.KeyFile && aContact.SecurityMediaType != FinSecurityMediaType.Void)
				throw new InvalidOperationException();
			if(m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _KeyChange(aContact, aContact, aContact.SecurityMedia, aContact.SecurityProfile);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}

			return nResult;
		}// KeyChange()


		/// <summary>
		///		Führt eine Profiländerung aus (RDH/HBCI).
		/// </summary>
		/// <param name="aOldContact">
		///		Der altvorderne Kontakt.
		/// </param>
		/// <param name="aNewContact">
		///		Der neue Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		ProfileChange(FinContact aOldContact, FinContact aNewContact)
		{
			if(aOldContact == null || aNewContact == null)
				throw new ArgumentNullException();
			if(!aOldContact.IsRSA || !aNewContact.IsRSA)
				throw new InvalidOperationException();
			if(aNewContact.SecurityMediaType != FinSecurityMediaType.KeyFile && aNewContact.SecurityMediaType != FinSecurityMediaType.Void)
				throw new InvalidOperationException();
			if(m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = _CreateDialog(aOldContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			try
			{
				nResult = _KeyChange(aOldContact, aNewContact, aNewContact.SecurityMedia, aNewContact.SecurityProfile);
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				_DisposeDialog();
			}

			if(nResult == FinOnlineBankingResult.Success)
			{
				// The new contact takes the old contact's name and place in the folder, but only
				// when it does not belong to a folder yet.
				IFinContactFolder oContactFolder = aOldContact.ContactFolder;
				if(oContactFolder != null && aNewContact.ContactFolder == null)
				{
					string sOldName = aOldContact.ContactName;
					oContactFolder.Remove(aOldContact);
					aNewContact.ContactName = sOldName;
					oContactFolder.Add(aNewContact);
				}
			}

			return nResult;
		}// ProfileChange()
		#endregion
		#endregion
		#region --- Auftragsbearbeitung ---

		/// <summary>
		///		Startet einen Dialog. <br/>
		///		Im Falle eines HBCI-Kontaktes werden ggf. zuvor die Bankenschlüssel abgeholt.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <param name="sCustID">
		///		Der neue Zugangsname (auch: abweichende Kunden-ID) oder <c>null</c>, um
		///		die bisherige Kunden-ID des Kontaktes zu übernehmen.
		/// </param>
		/// <param name="fSyncDialog">
		///		<c>True</c>, wenn der Dialog für die Synchronisation des Kontaktes genutzt wird.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		BeginDialog(FinContact aContact, string sCustID,
			bool fSyncDialog = false)
		{
			if(aContact == null)
				throw new ArgumentNullException("aContact", "BeginDialog");
			if(m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nResult = FinOnlineBankingResult.Failed;

			nResult = _CreateDialog(aContact);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			// An RSA contact without a bank ciphering key cannot encrypt, so the bank keys are
			// fetched and activated before the first real dialog.
			if(aContact.IsRSA && aContact.GetBankKey(FinSecureKeyType.BankCipheringKey) == null)
			{
				nResult = _InitBankKeys(aContact);
				if(nResult != FinOnlineBankingResult.Success)
				{
					_DisposeDialog();
					return nResult;
				}

				aContact.ActivateBankKeys();
			}
			m_aDocket.Append(null, 0, "Dialoginitialisierung...");

			FinDialogType nDialogType = FinDialogType.None;
			// At most five init attempts; branches that set nRetryCount to 0 end the loop after
			// the current round, while continue starts a new one.
			int nRetryCount = 5;
			try
			{
				while(nRetryCount > 0)
				{
					nRetryCount--;

					// The sync mode decides the dialog type only in the first round; later rounds
					// fall back to the contact's NeedCustSysID, so a retry after obtaining a
					// customer system ID runs as a standard dialog.
					if(fSyncDialog)
					{
						nDialogType = aContact.CustSysStat != FinCustSysStat.Void ?
							FinDialogType.Anonymous : FinDialogType.Standard;
						fSyncDialog = false;
					}
					else
					{
						nDialogType = aContact.NeedCustSysID ? FinDialogType.Anonymous : FinDialogType.Standard;
					}

					FinMessage aInitMsg;
					nResult = _InitDialog(sCustID, nDialogType | FinDialogType.RefreshBPD |
						FinDialogType.RefreshUPD, out aInitMsg);
					// Anwenderseitiger Abbruch
					if(nResult == FinOnlineBankingResult.Cancelled || aInitMsg == null)
						break;

					// TAN-Verfahren ggf. bestimmen
					if(aContact.IsPinTan && aInitMsg.MessageResult == FinMessageResult.Success)
					{
						// The dialog is restarted when the contact has no security function, when
						// the bank rejects it, or when the bank negotiated a different one than
						// the contact holds; after a new choice the loop runs init again.
						if(!aContact.HaveSecurityFunction ||
							!aContact.IsAllowedSecurityFunction(m_aDialog.SecurityFunction) ||
							aContact.SecurityFunction != m_aDialog.SecurityFunction)
						{
							_TermDialog();
							if(_ChooseTanProc(aContact))
								continue;

							// Anwenderseitiger Abbruch
							nResult = FinOnlineBankingResult.Cancelled;
							break;
						}
					}

					// Bei Standard- bzw. Synchronisationsdialog nach erfolgreichem Dialogaufbau beenden
					if(nDialogType == FinDialogType.Standard && aInitMsg.MessageResult == FinMessageResult.Success)
						break;

					// Anonymous or failed rounds are always logged off before the reply is
					// evaluated, so every following branch starts without an open connection.
					_TermDialog();

					// Änderungen der Anmeldeinformationen ?
					if(aInitMsg.NewUserID != null || aInitMsg.NewDefaultCustID != null)
					{
						if(aInitMsg.NewUserID != null)
							aContact.UserID = aInitMsg.NewUserID;
						aContact.DefaultCustID = aInitMsg.NewDefaultCustID;
						continue;
					}

					// A required PIN change aborts the session with Failed; the caller can read
					// MustChangePin and call ChangePin.
					if(aInitMsg.MustChangePin)
					{
						nResult = FinOnlineBankingResult.Failed;	// abbrechen
						break;
					}

					switch(aInitMsg.MessageResult)
					{
						// Erfolg, aber nicht der gewünschte Dialogtyp
						case FinMessageResult.Success:
							// Kundensystem-ID inzwischen vorhanden: erneut als Standarddialog versuchen
							if(!aContact.NeedCustSysID)
								continue;

							// in allen anderen Fällen: Erste Runde erfolglos, dennoch abbrechen
							nRetryCount = 0;
							break;

						// falsche PIN, weitere Runde erfolglos
						case FinMessageResult.ErrorPin:
							// A wrong PIN ends the loop at once, so the bank's PIN lock counter is
							// not driven further by automatic retries.
							nRetryCount = 0;
							break;

						// falsches TAN-Verfahren
						case FinMessageResult.ErrorTanProcess:
							if(_ChooseTanProc(aContact))
								continue;

							// Anwenderseitiger Abbruch
							nRetryCount = 0;
							break;


						// After a rejected signature ID or customer system ID the ID is reset; the
						// break only leaves the switch, so the loop retries with a new ID while
						// attempts remain.
						case FinMessageResult.ErrorSignatureID:
						case FinMessageResult.ErrorCustSysID:
							aContact.ResetCustSysID();
							break;

						// Unspezifischer Kommunikationsfehler
						case FinMessageResult.Error:
							// Abbruch, wenn ein Standarddialog nachgefasst wird und
							// zuvor die Nachfrage nach einer Kundensystem-Kennung erfolglos war
							if(nDialogType == FinDialogType.Standard && aContact.CustSysStat != FinCustSysStat.Void)
							{
								aContact.ResetCustSysID();
								continue;
							}
							else
							{
								nRetryCount = 0;
								break;
							}
					}
				}
			}
			catch(Exception oCatched)
			{
				m_aDocket.Append(null, 10000, oCatched.Message);
				nResult = FinOnlineBankingResult.Failed;
			}
			finally
			{
				// The dialog object survives only on success, where it stays open for the caller's
				// orders.
				if(nResult != FinOnlineBankingResult.Success)
					_DisposeDialog();
			}

			// bei Standarddialog: SEPA-Informationen prüfen und ggf. abholen
			if(nDialogType == FinDialogType.Standard && nResult == FinOnlineBankingResult.Success &&
				aContact.UPD != null && !aContact.UPD.HaveAllSepaInfos)
			{
				FinSepaAcctInfoBuilder aSepaBuilder = aContact.SepaAcctInfoBuilder;
				if(aSepaBuilder != null && aSepaBuilder.IsSupported)
				{
					FinSepaAcctInfo aSepaOrder = aSepaBuilder.Build();

					SendOrder(aSepaOrder, false);
				}
			}
			return nResult;
		}// BeginDialog()


		/// <summary>
		///		Beendet einen Dialog ordentlich.
		/// </summary>
		public void							TermDialog()
		{
			if(m_aDialog != null)
			{
				_TermDialog();
				_DisposeDialog();
			}
		}// TermDialog()


		/// <summary>
		///		Beendet einen Dialog ohne Abmeldung.
		/// </summary>
		public void							AbortDialog()
		{
			_DisposeDialog();
		}// AbortDialog()


		/// <summary>
		///		Sendet einen Auftrag an das Kreditinstitut. <br/>
		///		Sollte der Auftrag in dem kodierenden Dialog vorbelegt worden sein,
		///		ist der Parameter <paramref name="fTanRequired"/> zwingend auf <c>true</c>
		///		zu setzen, da sonst ein neuer (anonymer) Dialog angelegt wird.
		/// </summary>
		/// <param name="aOrder">
		///		Der Auftrag.
		/// </param>
		/// <param name="fTanRequired">
		///		Sind die Auftragsdaten TAN-pflichtig ?
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		public FinOnlineBankingResult		SendOrder(FinOrder aOrder, bool fTanRequired)
		{
			FinMessage aResponse = null;
			// The last TAN order is reset for each send; _TanListEnable reads m_aTan afterwards to
			// find the challenge of the order just sent.
			m_aTan = null;

			try
			{
				if(fTanRequired)
				{
					FinContact aContact = m_aDialog.Contact;
					int nSecFunc = aContact.SecurityFunction;
					// Security functions 900 to 997 use the process-parameter based TAN flow; any
					// other value uses a single TAN with the order.
					if(nSecFunc >= 900 && nSecFunc <= 997)
					{
						aResponse = _ExecuteOrderWithIndexedTan(aContact, aOrder, nSecFunc);
					}
					else
					{
						aResponse = _ExecuteOrderWithClassicTan(aContact, aOrder);
					}

					// A null response means the user cancelled the TAN input, or, in the classic
					// flow, that the BPD allow no TAN.
					if(aResponse == null)
						return FinOnlineBankingResult.Cancelled;
				}
				else
				{
					m_aDocket.Append(null, 0, "Nachricht senden...");
					aResponse = m_aDialog.ExecuteOrder(aOrder, null);
				}
			}
			catch(FinCommServiceException e)
			{
				m_aDocket.Append(null, 10000, FinUtil.GetCommErrorMessage(e));
				return FinOnlineBankingResult.Failed;
			}
			catch(FinSecurityException e)
			{
				m_aDocket.Append(null, 10000, FinUtil.GetSecurityErrorMessage(e));
				return FinOnlineBankingResult.Failed;
			}
			catch(Exception e)
			{
				m_aDocket.Append(null, 10000, e.Message);
				return FinOnlineBankingResult.Failed;
			}

			_AppendMessageResponse(aResponse);

			// The result is taken from the order's own status, not from the message, so a
			// delivered message with a rejected order returns Failed.
			return aOrder.Success ? FinOnlineBankingResult.Success : FinOnlineBankingResult.Failed;
		}// SendOrder()
		#endregion
		#region --- interne Operationen ---

		/// <summary>
		///		Hilfsmethode zur Anlage eines Dialogs.
		///		Im Falle eines RDH/HBCI-Kontaktes wird ggf. das Sicherheitsmedium initialisiert.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Operation.
		/// </returns>
		private FinOnlineBankingResult		_CreateDialog(FinContact aContact)
		{
			try
			{
				// Sicherheitsmedium initialisieren ?
				if(aContact.SecurityMediaType != FinSecurityMediaType.Void &&
					(aContact.SecurityMedia == null || aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated))
				{
					FinAuthenticateResult nResult = m_aCredentialManager.AuthenticateContact(aContact);
					if(nResult == FinAuthenticateResult.Success)
						m_fMustReleaseContact = true;
					else if(nResult == FinAuthenticateResult.Cancelled)
						return FinOnlineBankingResult.Cancelled;
					else
					{
						string sErrorInfo = FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType);
						m_aDocket.Append(null, 9400, sErrorInfo);
						return FinOnlineBankingResult.Failed;
					}
				}

				// Dialogobjekt instanziieren
				m_aDialog = new FinDialog(aContact);
				return FinOnlineBankingResult.Success;
			}
			catch(FinSecurityException e)
			{
				// On any exception the contact is released here directly, because no dialog exists
				// yet that would do it in _DisposeDialog.
				aContact.Release();
				m_aDocket.Append(null, 10000, FinUtil.GetSecurityErrorMessage(e));
				return FinOnlineBankingResult.Failed;
			}
			catch(Exception e)
			{
				aContact.Release();
				m_aDocket.Append(null, 10000, e.Message);
				return FinOnlineBankingResult.Failed;
			}
		}// _CreateDialog()


		/// <summary>
		///		Startet einen Dialog.
		/// </summary>
		/// <param name="sCustID">
		///		Der neue Zugangsname (auch: abweichende Kunden-ID) oder <c>null</c>, um
		///		die bisherige Kunden-ID des Kontaktes zu übernehmen.
		/// </param>
		/// <param name="nDialogType">
		///		Der gewünschte bzw. zu duldende Dialogtyp.
		/// </param>
		/// <param name="aInitMsg">
		///		Bekommt die empfangene Dialoginitialisierungsantwort.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_InitDialog(string sCustID, FinDialogType nDialogType, out FinMessage aInitMsg)
		{
			FinOnlineBankingResult nResult = FinOnlineBankingResult.Failed;
			aInitMsg = null;

			FinContact aContact = m_aDialog.Contact;
			string sPin = null;

			// Bei Bedarf PIN anfordern
			if(aContact.IsPinTan && (nDialogType & FinDialogType.AnyAnonymous) == 0)
			{
				sPin = m_aCredentialManager.GetPin(aContact);
				if(sPin == null)
					return FinOnlineBankingResult.Cancelled;
			}

			try
			{
				FinDialogResult aInitResult = m_aDialog.InitDialog(nDialogType, sCustID, sPin);
				aInitMsg = aInitResult.LastMessage;

				// Bankhinweise ggf. anzeigen
				_AppendBankNotices();

				if(aInitMsg != null)
				{
					_AppendMessageResponse(aInitMsg);

					// Taken from every init reply, so MustChangePin reflects only the most recent
					// dialog initialisation, not an accumulated state.
					m_fMustChangePin = aInitMsg.MustChangePin;

					switch(aInitMsg.MessageResult)
					{
						// A stored PIN is approved only after a successful non-anonymous init;
						// anonymous dialogs never sent a PIN and so prove nothing about it.
						case FinMessageResult.Success:
							if((nDialogType & FinDialogType.AnyAnonymous) == 0)
								m_aCredentialManager.ApproveStoredPin(aContact);
							nResult = FinOnlineBankingResult.Success;
							break;

						// A PIN error clears the stored PIN so the next attempt asks the user
						// again instead of resending the rejected value.
						case FinMessageResult.ErrorPin:
							m_aCredentialManager.ClearStoredPin(aContact);
							break;

						// A generic error only disputes the stored PIN, since the failure may not
						// be caused by the PIN at all.
						case FinMessageResult.Error:
							m_aCredentialManager.DisputeStoredPin(aContact);
							break;
					}
				}
			}
			catch(FinCommServiceException e)
			{
				m_aDocket.Append(null, 10000, FinUtil.GetCommErrorMessage(e));
			}
			catch(FinSecurityException e)
			{
				m_aDocket.Append(null, 10000, FinUtil.GetSecurityErrorMessage(e));
			}
			catch(Exception e)
			{
				m_aDocket.Append(null, 10000, e.Message);
			}

			// Any outcome other than Success, including a caught exception, sends a logoff if the
			// dialog reached Online, so callers never have to terminate a half-open dialog
			// themselves.
			if(nResult != FinOnlineBankingResult.Success)
				_TermDialog();

			return nResult;
		}// _InitDialog()


		/// <summary>
		///		Beendet einen Dialog ordentlich.
		/// </summary>
		private void						_TermDialog()
		{
			if(m_aDialog.State == FinDialogState.Online)
			{
				m_aDocket.Append(null, 0, "Abmeldung senden...");
				m_aDialog.TermDialog();
			}
		}// _TermDialog()


		/// <summary>
		///		Hilfsmethode zur Freigabe des Dialogs.
		///		Im Falle eines RDH/HBCI-Kontaktes wird ggf. das Sicherheitsmedium freigegeben.
		/// </summary>
		private void						_DisposeDialog()
		{
			if(m_aDialog != null)
			{
				// The flag is cleared before Release so a failing Release cannot cause a second
				// release on a later dispose.
				if(m_fMustReleaseContact)
				{
					m_fMustReleaseContact = false;
					m_aDialog.Contact.Release();
				}

				m_aDialog.Dispose();
				m_aDialog = null;
			}
			// The TAN media list is tied to the dialog and is dropped with it, even when no dialog
			// was open.
			m_vTanMedias = null;
		}// _DisposeDialog()


		/// <summary>
		///		Führt einen Auftrag aus.
		///		Im Falle eines kodierenden Dialogs wird zuvor ggf. der gewünschte TAN-Wert angefordert.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <param name="aOrder">
		///		Der Auftrag.
		/// </param>
		/// <returns>
		///		Die Kreditinstitutsantwort oder <c>null</c>, wenn der Anwender den Dialog abgebrochen hat.
		/// </returns>
		private FinMessage					_ExecuteOrderWithClassicTan(FinContact aContact, FinOrder aOrder)
		{
			// A missing BPD or a maximum TAN length of 0 is treated like a cancel: the order is
			// not sent and null is returned.
			if(aContact.BPD == null || aContact.BPD.MaxLenTan == 0)
				return null;

			string sTan = m_aCredentialManager.GetTan(aContact);
			if(sTan == null)
				return null;

			m_aDocket.Append(null, 0, "Nachricht senden...");
			return m_aDialog.ExecuteOrder(aOrder, sTan);
		}// _ExecuteOrderWithClassicTan()


		/// <summary>
		///		Hilfsmethode zur Ausführung eines TAN-pflichtigen Auftrags mit
		///		einem Kreditinstitutsantwort-Typ-abhängigem TAN-Verfahren.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <param name="aOrder">
		///		Der Auftrag.
		/// </param>
		/// <param name="nSecFunc">
		///		Die gewünschte Sicherheitsfunktion.
		/// </param>
		/// <returns>
		///		Die Kreditinstitutsantwort oder <c>null</c>, wenn der Anwender den Dialog abgebrochen hat.
		/// </returns>
		private FinMessage					_ExecuteOrderWithIndexedTan(FinContact aContact,
			FinOrder aOrder, int nSecFunc)
		{
			FinMessage aResponse = null;

			// eventuell benötigte TAN-Medium-Bezeichnung bestimmen
			FinTanInfo aTanInfo = new FinTanInfo();
			FinTanBuilder aTanBuilder = aContact.TanBuilder;
			FinTanProcessParameters aProcParams = aTanBuilder.FindTanProcessParameters(nSecFunc);
			if(aProcParams.TanMediaNameReqd)
			{
				string sTanMediaName =_ChooseTanMedia(aContact);
				// With several active media a name must be chosen; with at most one, an empty name
				// is passed on and the order is still sent.
				if(aProcParams.ActiveTanMediaCount > 1 && string.IsNullOrEmpty(sTanMediaName))
				{
					m_aDocket.Append(null, 9999, "Kein TAN-Medium ausgewählt!");
					return null;
				}
				aTanInfo.TanMediaName = sTanMediaName;
			}

			// Zweischritt-TAN ?
			if(aProcParams.TanProcess == 1)
			{
				m_aTan = aTanBuilder.Build(aProcParams, aOrder, 1, aTanInfo);
				m_aDocket.Append(null, 0, "Nachricht senden...");
				aResponse = m_aDialog.ExecuteOrder(m_aTan, null);
				
				FinChallengeInfo aChallengeInfo = m_aTan.ChallengeInfo;
				// Without a challenge, or if the first step failed, the first step's response is
				// returned and the order is not sent.
				if(m_aTan.Success && aChallengeInfo != null)
				{
					_AppendMessageResponse(aResponse);
					m_aDocket.Append(null, 0, aProcParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);

					string sTan = m_aCredentialManager.GetTan(aContact, aProcParams, aChallengeInfo);
					if(sTan == null)
						return null;

					m_aDocket.Append(null, 0, "TAN senden...");
					aResponse = m_aDialog.ExecuteOrder(aOrder, sTan);
				}
			}
			
			// Einschritt-TAN ?
			else if(aProcParams.TanProcess == 2)
			{
				m_aDocket.Append(null, 0, "Nachricht senden...");
				FinTan aFirstTan;
				aResponse = m_aDialog.ExecuteOrderWithTanInfo(aOrder, aTanInfo, out aFirstTan);

				aTanInfo = aFirstTan.TanInfo;

				FinChallengeInfo aChallengeInfo = aFirstTan.ChallengeInfo;
				if(aResponse.Success)
				{
					_AppendMessageResponse(aResponse);
					if(aChallengeInfo != null)
					{
						m_aDocket.Append(null, 0, aProcParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);

						string sTan = m_aCredentialManager.GetTan(aContact, aProcParams, aChallengeInfo);
						if(sTan == null)
							return null;

						m_aTan = aTanBuilder.Build(aProcParams, aOrder, 2, aTanInfo);
						m_aDocket.Append(null, 0, "TAN senden...");
						aResponse = m_aDialog.ExecuteOrder(m_aTan, sTan);
					}
					else
						aOrder.SetExecuted(m_aDialog);
				}
			}

			// N-Schritt-TAN ?
			else
				throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");

			return aResponse;
		}// _ExecuteOrderWithIndexedTan()


		/// <summary>
		///		Ändert die wirksame Online-Banking-PIN des angegebenen Kontaktes.
		/// </summary>
		/// <param name="aContact">
		///		Der betroffene Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_ChangePin(FinContact aContact)
		{
			FinChangePinBuilder aBuilder = new FinChangePinBuilder(aContact);
			if(!aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(null, 0, "PIN-Änderung...");

			FinOnlineBankingResult nResult;
			FinCredential aCredential;
			string sNewPin;

			FinOrder aOrder;
			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			aCredential = new FinCredential();
			aCredential.Heading = "PIN-Änderung";
			aCredential.Prompt = "Ihre Online-Banking-PIN wird geändert. Geben Sie bitte eine neue PIN für den angezeigten Bankzugang ein und klicken Sie auf [OK].";
			aCredential.InputLabel = "Neue PIN:";
			aCredential.InputMinLength = aContact.PassphraseMinLength;
			aCredential.InputMaxLength = aContact.PassphraseMaxLength;
			aCredential.SecretLabel = "PIN wiederholen:";
			aCredential.SecretMinLength = aContact.PassphraseMinLength;
			aCredential.SecretMaxLength = aContact.PassphraseMaxLength;
			aCredential.Options = FinCredentialFlags.RepeatInput | FinCredentialFlags.Input | FinCredentialFlags.InputMask |
				FinCredentialFlags.Secret | FinCredentialFlags.SecretMask;
			if(!m_aCredentialManager.GetCredential(aContact, aCredential))
			{
				_TermDialog();
				return FinOnlineBankingResult.Cancelled;
			}

			// Auftrag senden
			sNewPin = aCredential.SecretValue;
			// The input fields are cleared at once so the new PIN stays only in the local variable
			// and the order.
			aCredential.SecretValue = null;
			aCredential.InputValue = null;
			aOrder = aBuilder.Build(sNewPin);
			nResult = SendOrder(aOrder, aBuilder.TanRequired);

			if(aOrder.Success)
			{
				// The dialog's PIN changes only when the bank accepted the order; otherwise the
				// old PIN stays valid, as the log states.
				m_aDialog.ChangePin(sNewPin);
				m_fMustChangePin = false;
				nResult = FinOnlineBankingResult.Success;
			}
			else
			{
				m_aDocket.Append(null, 10000, "PIN-Änderung fehlgeschlagen!");
				m_aDocket.Append(null, 10000, "Alte PIN ist weiterhin gültig!");
				nResult = FinOnlineBankingResult.Failed;
			}

			// The stored PIN is cleared on success and on failure, so the next login asks for the
			// PIN that is now in force.
			m_aCredentialManager.ClearStoredPin(aContact);
			_TermDialog();

			return nResult;
		}// _ChangePin()


		/// <summary>
		///		Holt die Bankenschlüssel ab (RDH/HBCI).
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_InitBankKeys(FinContact aContact)
		{
			m_aDocket.Append(null, 0, "Bankschlüssel abholen...");

			FinMessage aInitMsg;
			FinOnlineBankingResult nResult = _InitDialog(null, FinDialogType.InitBankKey, out aInitMsg);
			if(nResult == FinOnlineBankingResult.Success)
				_TermDialog();

			return nResult;
		}// _InitBankKeys()



		/// <summary>
		///		Gibt die aktuellen Benutzerschlüssel bei der Bank bekannt (RDH/HBCI).
		/// </summary>
		/// <param name="aContact">
		///		Die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_InitUserKeys(FinContact aContact)
		{
			IFinSecurityMedia aSecMedia = aContact.SecurityMedia;
			FinSecurityProfile aSecProf = aContact.SecurityProfile;
			int nSecProc = aSecProf.SecurityProcVersion;
			// The key length is the smallest of profile, medium and bank key limits and at most
			// 256. Example: 2048, 4096, 1024 give 1024, then capped to 256.
			int nKeyLen = Math.Min(aSecProf.MaxKeyLength, aSecMedia.MaxKeyLength);
			FinSecureKey aBankCipherKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
			if(aBankCipherKey != null)
				nKeyLen = Math.Min(nKeyLen, aBankCipherKey.KeyLength);
			if(nKeyLen > 256)
				nKeyLen = 256;

			// Existing user keys are reused; a key is created only when the medium holds none.
			FinSecureKey aUserAuthKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			if(aUserAuthKey == null)
			{
				m_aDocket.Append(null, 0, "Signaturschlüssel wird erzeugt...");
				aUserAuthKey = aSecMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, nKeyLen, nSecProc, 1);
			}
			aContact.UpdatePublicUserKey(aUserAuthKey);

			FinSecureKey aUserCipherKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			if(aUserCipherKey == null)
			{
				m_aDocket.Append(null, 0, "Chiffrierschlüssel wird erzeugt...");
				aUserCipherKey = aSecMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, nKeyLen, nSecProc, 1);
			}

			// For security process versions above 1 the key number is forced to equal that
			// version.
			if(nSecProc > 1 && aUserAuthKey.KeyNumber != nSecProc)
				aUserAuthKey.KeyNumber = nSecProc;
			if(nSecProc > 1 && aUserCipherKey.KeyNumber != nSecProc)
				aUserCipherKey.KeyNumber = nSecProc;

			m_aDocket.Append(null, 0, "Kundenschlüssel übermitteln...");

			FinMessage aInitMsg;
			FinOnlineBankingResult nResult = _InitDialog(null, FinDialogType.InitUserKey, out aInitMsg);
			if(nResult == FinOnlineBankingResult.Success)
				_TermDialog();

			return nResult;
		}// _InitUserKeys()


		/// <summary>
		///		Führt eine Schlüsseländerung aus (RDH/HBCI).
		/// </summary>
		/// <param name="aOldContact">
		///		Der altvorderne der Kontakt.
		/// </param>
		/// <param name="aNewContact">
		///		Der neue Kontakt.
		/// </param>
		/// <param name="aNewSecMedia">
		///		Das neue Sicherheitsmedium.
		/// </param>
		/// <param name="aNewSecProf">
		///		Das neue Sicherheitsprofil.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_KeyChange(FinContact aOldContact, FinContact aNewContact,
			IFinSecurityMedia aNewSecMedia, FinSecurityProfile aNewSecProf)
		{
			IFinSecurityMedia aSecMedia = aOldContact.SecurityMedia;
			FinSecurityProfile aSecProf = aOldContact.SecurityProfile;

			// benutzereigene Signaturschlüssel beziehen
			FinSecureKey aUserAuthKey = aSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			if(aUserAuthKey == null)
				return FinOnlineBankingResult.Failed;

			// benutzereigene Chiffrierschlüssel beziehen
			FinSecureKey aUserCipherKey = aSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			if(aUserCipherKey == null)
				return FinOnlineBankingResult.Failed;

			// neue Schlüsselparameter ermitteln
			int nKeyLength = Math.Min(aNewSecProf.MaxKeyLength, aNewSecMedia.MaxKeyLength);
			// The bank key is looked up on the new medium, but for the old contact, because the
			// new contact has no bank key yet.
			FinSecureKey aBankCipherKey = aNewSecMedia.ObtainKey(aOldContact, FinSecureKeyType.BankCipheringKey, 999, 999);
			if(aBankCipherKey != null)
				nKeyLength = Math.Min(nKeyLength, aBankCipherKey.KeyLength);

			int nNewKeyVersion = 1;
			int nNewCipherKeyVersion = 1;
			// Key versions continue only when the security process version stays the same; a
			// profile change starts again at version 1. Example: current version 3 gives 4.
			if(aSecProf.SecurityProcVersion == aNewSecProf.SecurityProcVersion)
			{
				nNewKeyVersion = aUserAuthKey.KeyVersion + 1;
				nNewCipherKeyVersion = aUserCipherKey.KeyVersion + 1;
			}

			// neue Schlüssel erzeugen
			m_aDocket.Append(null, 0, "Neuer Signaturschlüssel wird erzeugt...");
			FinSecureKey aNewUserAuthKey = aNewSecMedia.GenerateKey(aNewContact,
				FinSecureKeyType.UserAuthenticationKey, nKeyLength, aNewSecProf.SecurityProcVersion,
				nNewKeyVersion);

			m_aDocket.Append(null, 0, "Neuer Chiffrierschlüssel wird erzeugt...");
			FinSecureKey aNewUserCipherKey = aNewSecMedia.GenerateKey(aNewContact,
				FinSecureKeyType.UserCipheringKey, nKeyLength, aNewSecProf.SecurityProcVersion,
				nNewCipherKeyVersion);

			m_aDocket.Append(null, 0, "Schlüsseländerung senden...");
			FinOnlineBankingResult nResult;
			FinMessage aResponse, aInitMsg;
			nResult = _InitDialog(null, FinDialogType.KeyChange, out aInitMsg);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			aResponse = m_aDialog.KeyChange(aNewUserAuthKey, aNewUserCipherKey, aNewSecProf);
			_AppendMessageResponse(aResponse);

			_TermDialog();

			// The new keys are made active only after the bank confirmed the change; on failure
			// the old keys stay in use.
			if(aResponse.Success)
			{
				// neue Schlüssel aktivieren und abspeichern
				aNewSecMedia.ElevateKey(aNewContact, aNewUserAuthKey, FinSecureKeyState.Active);
				aNewSecMedia.ElevateKey(aNewContact, aNewUserCipherKey, FinSecureKeyState.Active);
			}

			if(!aResponse.Success)
				return FinOnlineBankingResult.Failed;

			return FinOnlineBankingResult.Success;
		}// _KeyChange()


		/// <summary>
		///		Holt die SEPA-Informationen aus der Kundensystem aktualisieren.
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_UpdateSepaAcctInfos(FinContact aContact)
		{
			FinSepaAcctInfoBuilder aBuilder = aContact.SepaAcctInfoBuilder;
			if(aBuilder == null || !aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(null, 0, "SEPA-Informationen abholen...");

			FinOnlineBankingResult nResult;

			FinSepaAcctInfo aOrder;
			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			aOrder = aBuilder.Build();
			nResult = SendOrder(aOrder, false);

			_TermDialog();

			return nResult;
		}// _UpdateSepaAcctInfos()
		#region -- TAN-Medien --

		/// <summary>
		///		Fragt die TAN-Liste aktiver TAN-Medien beim Kunden an (Banking-Client).
		/// </summary>
		/// <param name="aContact">
		///		Der gewünschte Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_TanMediaList(FinContact aContact)
		{
			m_aDocket.Append(null, 0, "Verfügbare TAN-Medien abrufen...");

			FinOnlineBankingResult nResult;

			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			FinTanProcessParameters aParams = m_aDialog.TanProcess;
			if(aParams != null)
			{
				string sTanMediaClass = aParams.GetTanMediaClass();
				nResult = _TanMediaListOrder(aContact, sTanMediaClass);
			}
			else
			{
				m_aDocket.Append(null, 1000, "Kein TAN-Verfahren verfügbar!");
				nResult = FinOnlineBankingResult.Failed;
			}

			_TermDialog();

			return nResult;
		}// _TanMediaList()


		/// <summary>
		///		Aktiviert eine mittels <see cref="FinTanListEnableOrder"/> bestellte TAN-Liste.
		/// </summary>
		/// <param name="aContact">
		///		Der Kontakt, bzw. die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_TanListEnable(FinContact aContact)
		{
			FinTanListEnableBuilder aBuilder = new FinTanListEnableBuilder(aContact);
			if(!aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(null, 0, "TAN-Liste aktivieren...");

			FinOnlineBankingResult nResult;
			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			// wurde eine verfahrensbezogene Sicherheitsfunktion ausgewählt ?
			FinTanBuilder aTanBuilder = null;
			FinTanProcessParameters aProcParams = null;
			int nSecFunc = aContact.SecurityFunction;
			if(nSecFunc >= 900 && nSecFunc <= 997)
			{
				aTanBuilder = aContact.TanBuilder;
				if(aTanBuilder != null && aTanBuilder.IsSupported)
					aProcParams = aTanBuilder.FindTanProcessParameters(nSecFunc);
			}

			// welche Informationen müssen vom Anwender abgefragt werden ?
			bool fRequestTan = aBuilder.TanListTanReqd;
			bool fRequestNewTan = fRequestTan;
			// For TAN processes other than 1 the new TAN is not asked up front; it is asked after
			// the bank's challenge further down.
			if(fRequestTan && aProcParams != null && aProcParams.TanProcess != 1)
				fRequestNewTan = false;
			string sInput = null, sSecret = null;

			// The prompt is shown only if a list number or an upfront TAN is needed; the
			// non-short-circuit '|' evaluates both flags and gives the same result as '||'.
			if(aBuilder.TanListNoReqd | fRequestNewTan)
			{
				FinCredential aCredential = new FinCredential();
				FinCredentialFlags nOptions = FinCredentialFlags.None;

				aCredential.Heading = "TAN-Liste aktivieren";
				aCredential.Prompt = "Ihre neue TAN-Liste wird jetzt aktiviert. Geben Sie dazu bitte die erforderlichen Informationen aus Ihrer neuen TAN-Liste ein und klicken Sie [OK].";

				if(aBuilder.TanListNoReqd)
				{
					aCredential.InputLabel = "TAN-Listennummer:";
					nOptions |= FinCredentialFlags.Input;
				}
				if(fRequestNewTan)
				{
					aCredential.SecretLabel = "Neue TAN:";
					nOptions |= FinCredentialFlags.Secret;

					if(aProcParams != null)
					{
						aCredential.SecretMaxLength = aProcParams.MaxTanLength;
						if(aProcParams.TanFormat == 1)
							nOptions |= FinCredentialFlags.SecretNumeric;
					}
					else if(aContact.BPD != null)
					{
						aCredential.SecretMaxLength = aContact.BPD.MaxLenTan;
					}
				}

				aCredential.Options = nOptions;
				if(m_aCredentialManager.GetCredential(aContact, aCredential))
				{
					if(aBuilder.TanListNoReqd)
						sInput = aCredential.InputValue;
					if(fRequestNewTan)
						sSecret = aCredential.SecretValue;
				}
				else
				{
					_TermDialog();
					return FinOnlineBankingResult.Cancelled;
				}
			}

			FinOrder aOrder = null;
			aOrder = aBuilder.Build(sInput, sSecret);

			nResult = SendOrder(aOrder, aBuilder.TanRequired);

			// neue Neuer TAN-Wert erforderlich ?
			if(nResult == FinOnlineBankingResult.Success)
			{
				if(!aOrder.Success)
				{
					nResult = FinOnlineBankingResult.Failed;
				}
				else
				{
					// The second step runs only when a TAN was required but not asked up front,
					// and the order response returned a challenge and TAN info.
					if(fRequestTan && !fRequestNewTan && m_aTan != null &&
						m_aTan.ChallengeInfo != null && m_aTan.ChallengeInfo.Challenge != null&& m_aTan.TanInfo != null)
					{
						FinCredential aCredential = new FinCredential();
						aCredential.Heading = aProcParams.Name;
						aCredential.SecretLabel = "Neue TAN:";
						aCredential.Options = FinCredentialFlags.Secret;

						string sChallenge = m_aTan.ChallengeInfo.Challenge;
						// Sofern eine 5-stellige TAN-Bezeichnung eingetroffen ist: TAN-Referenz ignorieren
						if(sChallenge.Length > 4)
						{
							aCredential.Prompt = sChallenge;
						}
						else
						{
							aCredential.Prompt = string.Format("Bitte geben Sie die TAN \"{0}\" aus der neuen TAN-Liste ein.",
								sChallenge);
						}
						aCredential.SecretMaxLength = aProcParams.MaxTanLength;
						if(aProcParams.TanFormat == 1)
							aCredential.Options |= FinCredentialFlags.SecretNumeric;

						if(!m_aCredentialManager.GetCredential(aContact, aCredential))
						{
							_TermDialog();
							return FinOnlineBankingResult.Cancelled;
						}

						string sNewTan = aCredential.SecretValue;
						FinTan aNewTanOrder = aTanBuilder.Build(aProcParams, aOrder,
							2, m_aTan.TanInfo);

						m_aDocket.Append(null, 0, "Neue TAN wird gesendet...");
						FinMessage aResponse = m_aDialog.ExecuteOrder(aNewTanOrder, sNewTan);
						// The response of this second TAN step is only logged; the result stays
						// Success once the enable order succeeded.
						_AppendMessageResponse(aResponse);
					}

					nResult = FinOnlineBankingResult.Success;
				}
			}

			_TermDialog();

			return nResult;
		}// _TanListEnable()


		/// <summary>
		///		Hebt die eingetretene Sperre des PIN-Zugangs auf.
		/// </summary>
		/// <param name="aContact">
		///		Der Kontakt, bzw. die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_RevokePinBlock(FinContact aContact)
		{
			FinRevokePinBlockBuilder aBuilder = new FinRevokePinBlockBuilder(aContact);
			if(!aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(null, 0, "PIN-Sperre aufheben...");

			FinOnlineBankingResult nResult;
			FinOrder aOrder;
			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			aOrder = aBuilder.Build();
			nResult = SendOrder(aOrder, aBuilder.TanRequired);

			_TermDialog();

			return nResult;
		}// _RevokePinBlock()


		/// <summary>
		///		Synchronisiert den TAN-Generator.
		/// </summary>
		/// <param name="aContact">
		///		Der Kontakt, bzw. die gewünschte Bankverbindung.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_TanGeneratorSync(FinContact aContact)
		{
			FinTanGeneratorSyncBuilder aBuilder = new FinTanGeneratorSyncBuilder(aContact);
			if(!aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			// Anwender auffordern die Tasten zu synchronisieren
			int nAtc;
			string sTan;

			FinCredential aCredential = new FinCredential();
			aCredential.Heading = "TAN-Generator synchronisieren";
			aCredential.Prompt = "Für die Synchronisierung werden der ATC (Application Transaction Counter) und die zugehörige TAN benötigt. Halten Sie dazu die TAN-Taste am Gerät für min. 3 Sekunden gedrückt. Drücken Sie dann die TAN-Taste erneut.";
			aCredential.InputLabel = "ATC:";
			aCredential.SecretLabel = "TAN:";
			aCredential.Options = FinCredentialFlags.Input | FinCredentialFlags.InputNumeric | FinCredentialFlags.Secret;
			if(!m_aCredentialManager.GetCredential(aContact, aCredential))
				return FinOnlineBankingResult.Cancelled;

			// A missing or non-numeric ATC is parsed as -1 and rejected before any dialog is
			// opened.
			nAtc = FinUtil.TryParseInt32(aCredential.InputValue, -1);
			sTan = aCredential.SecretValue;

			if(nAtc < 0)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(null, 0, "TAN-Generator synchronisieren...");

			FinOnlineBankingResult nResult;
			FinOrder aOrder;
			FinMessage aInitMessage;
			nResult = _InitDialog(null, FinDialogType.Standard, out aInitMessage);
			if(nResult != FinOnlineBankingResult.Success)
				return nResult;

			// benötigte Informationen aus dem TAN-Medium-Parameter ermitteln
			string sCardNo = null, sCardSeqNo = null;
			if(aBuilder.CardNumberReqd || aBuilder.CardSequenceNumberReqd)
			{
				// The medium list is fetched with class "G" only if no list is held yet, and at
				// most once in this flow.
				if(m_vTanMedias == null)
					_TanMediaListOrder(aContact, "G");
				if(m_vTanMedias == null)
					return FinOnlineBankingResult.Failed;

				FinTanMedia aTanMedia = _FindFirstTanMedia("G", FinTanMediaStatus.Active);
				if(aTanMedia == null)
					return FinOnlineBankingResult.Failed;

				if(aBuilder.CardNumberReqd)
					sCardNo = aTanMedia.CardNumber;
				if(aBuilder.CardSequenceNumberReqd)
					sCardSeqNo = aTanMedia.CardSequenceNumber;

				// A required card number or sequence number that the medium does not supply fails
				// the order before it is sent.
				if((aBuilder.CardNumberReqd && sCardNo == null) ||
					(aBuilder.CardSequenceNumberReqd && sCardSeqNo == null))
					return FinOnlineBankingResult.Failed;
			}

			aOrder = aBuilder.Build(nAtc, sTan, sCardNo, sCardSeqNo);

			nResult = SendOrder(aOrder, aBuilder.TanRequired);

			_TermDialog();

			return nResult;
		}// _TanGeneratorSync()
		#endregion
		#region -- Trace --

		/// <summary>
		///		Fügt die Informationen der Nachricht dem Nachrichtenprotokoll hinzu.
		/// </summary>
		/// <param name="aMessage">
		///		Die Nachricht.
		/// </param>
		private void						_AppendMessageResponse(FinMessage aMessage)
		{
			// The dialog's trace is moved into m_sTrace and then cleared, so each exchange is
			// appended exactly once; clearing first would lose the text of the current message.
			m_sTrace += m_aDialog?.TraceText;
			m_aDialog?.ClearTrace();

			// nachrichtenbezogene Statussegmente anhängen(HIRMG)
			FinStatusSegment aStatusSegment = aMessage.StatusSegment;
			if(aStatusSegment != null)
				_AppendStatusSegment(aStatusSegment, "HIRMG", 3000);

			// auftragsbezogene Fehler/Hinweise anhängen
			foreach(FinStatusSegment aOrphanSegment in aMessage.OrphanStatusSegments)
				_AppendStatusSegment(aOrphanSegment, null, 3000);

			// auftragbezogene Statussegmente (HIRMS, HIRMA)
			foreach(FinOrder aOrder in aMessage.Orders)
			{
				if(aOrder.StatusSegment != null)
					_AppendStatusSegment(aOrder.StatusSegment, aOrder.OrderType, aOrder.StatusThreshold);
			}
		}// _AppendMessageResponse()


		/// <summary>
		///		Fügt die Informationen des Segments dem Nachrichtenprotokoll hinzu.
		/// </summary>
		/// <param name="aStatusSegment">
		///		Das gewünschte Statussegment.
		/// </param>
		/// <param name="sOrderType">
		///		Der Typ des Auftrags, bzw. "HIRMG", wenn das
		///		Statussegment keinen Bezug zu einem Auftrag hat.
		/// </param>
		/// <param name="nThreshold">
		///		Schwellwert zum Anzeigen von Rückmeldecodes.
		/// </param>
		private void						_AppendStatusSegment(FinStatusSegment aStatusSegment, string sOrderType,
			int nThreshold)
		{
			// alle Statusinformationen in das Protokoll einfügen, die die geforderte Schwelle erreichen
			foreach(FinStatus aStatus in aStatusSegment)
			{
				int nCode = aStatus.Code;

				// allgemeine Rückmeldecodes der Nachricht nicht drucken
				if(sOrderType == "HIRMG")
				{
					// These general message codes are skipped for "HIRMG" regardless of the
					// threshold.
					if(nCode == 1060 || nCode == 3060 || nCode == 9050)
						continue;
				}
				// bestimmte Rückmeldecodes der Verarbeitungsvorbereitung nicht drucken
				if(sOrderType == "HKVVB")
				{
					// Codes below 100 and the listed codes are dropped for these order types; all
					// other codes still have to reach the threshold.
					if(nCode < 100 || nCode == 1040 || nCode == 1050 || nCode == 3050
						|| nCode == 3920 || nCode == 3921)
						continue;
				}
				// bestimmte Rückmeldecodes der Identifikation nicht drucken
				if(sOrderType == "HKIDN")
				{
					if(nCode < 100)
						continue;
					if(nCode == 3920)
						continue;
				}
				// bestimmte Rückmeldecodes der Schlüsselanforderung nicht drucken
				if(sOrderType == "HKISA")
				{
					if(nCode < 100)
						continue;
				}
				// Rückmeldecodes der SEPA-Kontoverbindungen nicht drucken
				if(sOrderType == "HKSPA")
					continue;

				// auffälliger Status und mindestens so groß wie der Schwellwert des Auftrags ?
				if(nCode >= nThreshold)
					m_aDocket.Append(sOrderType, nCode, aStatus.ToString(FinStatusParts.NoCode));
			}
		}// _AppendStatusSegment()


		/// <summary>
		///		Fügt nachrichtenspezifische Hinweise des Kreditinstituts dem Nachrichtenprotokoll hinzu.
		/// </summary>
		private void						_AppendBankNotices()
		{
			// alle Kreditinstitutshinweise durchlaufen und in das Protokoll einfügen
			foreach(FinSegment aNoticeSegment in m_aDialog.BankNotices)
			{
				// Element 2 of the notice segment is logged under code 1000, element 3 under 1001.
				string sBankNotices1 = aNoticeSegment.GetStringElement(2, 1);
				_AppendBankNoticeString(1000, sBankNotices1);

				string sBankNotices2 = aNoticeSegment.GetStringElement(3, 1);
				_AppendBankNoticeString(1001, sBankNotices2);
			}
		}// _AppendBankNotices()


		/// <summary>
		///		Fügt einen Kreditinstitutshinweis dem Nachrichtenprotokoll hinzu.
		/// </summary>
		/// <param name="nStatusCode">
		///		Der Rückmeldecode.
		/// </param>
		/// <param name="sBankNotice">
		///		Das Kreditinstitutshinweis-String.
		/// </param>
		private void						_AppendBankNoticeString(int nStatusCode, string sBankNotice)
		{
			if(sBankNotice != null && sBankNotice != "")
			{
				// Splitting on CR and LF leaves empty parts between "\r\n"; those are skipped
				// below, so every text line is logged once.
				string[] vBankNotices = sBankNotice.Split(new char[]{'\r', '\n'});
				foreach(string sBankNoticeLine in vBankNotices)
				{
					if(sBankNoticeLine != null && sBankNoticeLine != "")
						m_aDocket.Append("HIKIM", nStatusCode, sBankNoticeLine);
				}
			}
		}// _AppendBankNoticeString()
		#endregion
		#region -- TAN-Verfahren --

		/// <summary>
		///		Bestimmt das zu nutzende TAN-Medium.
		/// </summary>
		/// <param name="aContact">
		///		Der betroffene Kontakt.
		/// </param>
		/// <returns>
		///		Der Name des gewählten TAN-Mediums.
		/// </returns>
		private string						_ChooseTanMedia(FinContact aContact)
		{
			FinTanMedia aTanMedia = null;
			string sTanMediaName = aContact.TanMediaName;
			string sTanMediaClass = m_aDialog.TanProcess.GetTanMediaClass();

			// benötigt der gewählte TAN-Prozeß überhaupt ein TAN-Medium ?
			if(m_vTanMedias == null)
				_TanMediaListOrder(aContact, sTanMediaClass);
			// If no media list can be fetched or it is empty, the stored name is returned
			// unchecked, possibly null.
			if(m_vTanMedias == null || m_vTanMedias.Length == 0)
				return sTanMediaName;

			// TAN-Medium-Name bereits bekannt ?
			if(sTanMediaName != null)
			{
				aTanMedia = _FindTanMedia(sTanMediaName);
				if(aTanMedia != null)
					return aTanMedia.TanMediaName;

				// unbekannte TAN-Medium-Bezeichnung verwerfen
				aContact.TanMediaName = sTanMediaName = null;
			}

			// wurde nur ein gültiges TAN-Medium angeliefert ?
			int nIndexActiveTanMedia = -1;
			// Exactly one active medium (including active follow-up cards) is chosen at once; two
			// or more reset the index to -1 so the user must choose.
			for(int i = 0; i < m_vTanMedias.Length; i++)
			{
				FinTanMediaStatus nTanMediaStatus = m_vTanMedias[i].TanMediaStatus;
				if(nTanMediaStatus == FinTanMediaStatus.Active || nTanMediaStatus == FinTanMediaStatus.ActiveFollowupCard)
				{
					// zuviele aktive TAN-Medien ?
					if(nIndexActiveTanMedia >= 0)
					{
						nIndexActiveTanMedia = -1;
						break;
					}
					nIndexActiveTanMedia = i;
				}
			}

			// falls keine TAN-Medium-Oberfläche vorhanden ist, das 1. aktive nehmen
			if(nIndexActiveTanMedia < 0 && m_aTanMediaForm == null)
				nIndexActiveTanMedia = 0;

			// ggf. TAN-Medium vom Anwender anfordern
			if(nIndexActiveTanMedia >= 0)
			{
				aTanMedia = m_vTanMedias[nIndexActiveTanMedia];
			}
			else
			{
				aTanMedia = m_aTanMediaForm.GetTanMedia(aContact, m_vTanMedias);
			}

			return aTanMedia != null ? aTanMedia.TanMediaName : null;
		}// _ChooseTanMedia()


		/// <summary>
		///		Fragt die TAN-Liste aktiver TAN-Medien beim Kunden an (Banking-Client).
		/// </summary>
		/// <param name="aContact">
		///		Der Kontakt, bzw. die gewünschte Bankverbindung.
		/// </param>
		/// <param name="sTanMediaClass">
		///		Die gewünschte TAN-Medienklassen oder <c>null</c> für alle.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private FinOnlineBankingResult		_TanMediaListOrder(FinContact aContact, string sTanMediaClass)
		{
			// The list is reset first, so after a failed or unsupported order m_vTanMedias is null
			// and callers can test that.
			m_vTanMedias = null;

			FinTanMediaListBuilder aBuilder = new FinTanMediaListBuilder(aContact);
			if(!aBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			FinTanMediaList aOrder = aBuilder.Build(FinTanMediaType.All, sTanMediaClass);

			FinOnlineBankingResult nResult = SendOrder(aOrder, false);
			
			if(nResult == FinOnlineBankingResult.Success)
				m_vTanMedias = aOrder.TanMedias;

			return nResult;
		}// _TanMediaListOrder()


		/// <summary>
		///		Bestimmt das erste TAN-Medium mit der angegebenen Medienklasse und dem angegebenen Status.
		/// </summary>
		/// <param name="sTanMediaClass">
		///		Die gewünschte TAN-Medium-Klasse.
		/// </param>
		/// <param name="nStatus">
		///		Der gewünschte Statuswert des TAN-Mediums oder 0 für alle Werte.
		/// </param>
		/// <returns>
		///		Das gewünschte TAN-Medium oder <c>null</c>, wenn es nicht verfügbar ist.
		/// </returns>
		private FinTanMedia					_FindFirstTanMedia(string sTanMediaClass, FinTanMediaStatus nStatus)
		{
			if(m_vTanMedias == null)
				return null;

			foreach(FinTanMedia aTanMedia in m_vTanMedias)
			{
				if(sTanMediaClass != null && aTanMedia.TanMediaClass != sTanMediaClass)
					continue;
				// A status of 0 matches every medium.
				if(nStatus != 0 && aTanMedia.TanMediaStatus != nStatus)
					continue;
				return aTanMedia;
			}
			return null;
		}// _FindFirstTanMedia()


		/// <summary>
		///		Bestimmt das TAN-Medium mit der angegebenen Bezeichnung.
		/// </summary>
		/// <param name="sTanMediaName">
		///		Die gewünschte TAN-Medium-Bezeichnung.
		/// </param>
		/// <returns>
		///		Das gewünschte TAN-Medium oder <c>null</c>, wenn es nicht verfügbar ist.
		/// </returns>
		private FinTanMedia					_FindTanMedia(string sTanMediaName)
		{
			if(sTanMediaName == null || sTanMediaName == "")
				return null;
			if(m_vTanMedias == null)
				return null;

			foreach(FinTanMedia aTanMedia in m_vTanMedias)
			{
				if(aTanMedia.TanMediaName == sTanMediaName)
					return aTanMedia;
			}
			return null;
		}// _FindTanMedia()


		/// <summary>
		///		Bestimmt das zu nutzende TAN-Verfahren.
		/// </summary>
		/// <param name="aContact">
		///		Der betroffene Kontakt.
		/// </param>
		/// <returns>
		///		Das Ergebnis der Ausführung.
		/// </returns>
		private bool						_ChooseTanProc(FinContact aContact)
		{
			FinTanProcInfo[] vAllowedTanProcs = FinTanProcInfo.GetAllowedTanProcs(aContact);
			if(vAllowedTanProcs == null || vAllowedTanProcs.Length == 0)
			{
				m_aDocket.Append(null, 10000, "Keine erlaubten TAN-Verfahren gefunden!");
				return false;
			}

			FinTanProcInfo aChosenTanProc = null;
			// A single allowed method is always assigned, without asking even when a form exists.
			if(vAllowedTanProcs.Length == 1)
			{
				// das einzige verfügbare TAN-Verfahren grundsätzlich immer an den Kontakt zuweisen
				aChosenTanProc = vAllowedTanProcs[0];
			}
			else if(m_aTanProcForm == null)
			{
				// Without a form the current security function is kept if allowed, otherwise the
				// first allowed one is used.
				int nSecFunc = aContact.SecurityFunction;
				foreach(FinTanProcInfo aTanProc in vAllowedTanProcs)
				{
					if(nSecFunc == aTanProc.SecurityFunction)
						return true;
				}
				aChosenTanProc = vAllowedTanProcs[0];
			}
			else
			{
				aChosenTanProc = m_aTanProcForm.GetTanProc(aContact, vAllowedTanProcs);
			}

			// A null choice from the form means the user cancelled.
			if(aChosenTanProc == null)
				return false;

			aContact.SecurityFunction = aChosenTanProc.SecurityFunction;
			return true;
		}// _ChooseTanProc()
		#endregion
		#endregion
	}// class FinOnlineBanking
}// namespace Galvira.FinTS.Online
