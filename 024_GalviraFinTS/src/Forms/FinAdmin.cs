using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Text;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;

using Galvira.SmartCard;
using Galvira.FinTS;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
using Galvira.FinTS.Forms;

/// <summary>
/// Administrationsklasse für HBCI/FinTS Bankzugänge (V3.0)
/// </summary>
public class FinAdmin
{
	#region Constants

    private const string FINADMIN_DEFAULTCAPTION = "HBCI/FinTS Administrator";

    #endregion

    #region Static

	private static string g_sCaption = FINADMIN_DEFAULTCAPTION;
    private static bool g_fHideAccounts = false;
    private static FinContactFolder g_aDefaultFolder = null;

	/// <summary>
	/// Initialer Anzeigetitel der Administrationsformulare (durch App änderbar).
	/// </summary>
	static public string DefaultCaption
    {
        get { return g_sCaption; }
        set 
        {
            // A null or empty value falls back to the built-in caption, so the caption is never
            // empty.
            if (value == null || value == "")  g_sCaption = FINADMIN_DEFAULTCAPTION;
            else  g_sCaption = value; 
        }
    }

    /// <summary>
    /// Ausblenden der Girokonten im Bankzugang durch FinContactForm (V9.4)
    /// Default = false, Kontolistenansicht für KundenAktionen möglich
    /// </summary>
    static public bool HideAccounts { get => g_fHideAccounts; set => g_fHideAccounts = value; }

	/// <summary>
	/// Standard-Kundensystemordner für Bankzugänge.
	/// Gibt den standardmäßig von der neuen FinAdmin-Klasse verwendeten Ordner für Bankzugänge zurück.
	/// Setze die Eigenschaft ContactFolder nach der Instanzierung von FinAdmin, um einen anderen Ordner zu verwenden.
	/// </summary>
	static public FinContactFolder DefaultFolder
	{
		get 
		{
			// Created lazily on first access under the roaming application-data folder.
			// CreateDirectory does nothing if the folder already exists.
			if (g_aDefaultFolder == null)
			{
                string sApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				// Eigenen Ordner für Galvira bereitstellen
				string sFolder = Path.Combine(sApplicationData, "Galvira" + Path.DirectorySeparatorChar + "FinTS");
				System.IO.Directory.CreateDirectory(sFolder);
                // Default-Kundenordner Basisklasse
                g_aDefaultFolder = new FinContactFolder(sFolder, null);
			}
			return g_aDefaultFolder;
		}
	}

	#endregion

	private IFinContactFolder m_aContactFolder = null;
    private FinBanksFile m_aBanksFile = null;
    private HelpProvider m_aHelpProvider = null;

    /// <summary>
    /// Instanzierung der FinAdmin-Klasse.
    /// </summary>
    /// <param name="aContactFolder">Kundensystemordner gemäß Cen/CWA>16055</param>
    /// <param name="aBanksFile">HBCI/FinTS Bankenverzeichnis (Kontaktaufnahmeparameter)</param>
	public FinAdmin(IFinContactFolder aContactFolder, FinBanksFile aBanksFile)
    {
        // The banks file may be null. ProfileChange then returns null without offering a switch.
        if (aContactFolder == null)  throw new ArgumentNullException();
        m_aContactFolder = aContactFolder;
        m_aBanksFile = aBanksFile;
    }

	/// <summary>
	/// Der Ordner mit der Kundensystemliste
	/// </summary>
	public IFinContactFolder ContactFolder { get { return m_aContactFolder; } }

	/// <summary>
	/// Anzahl der Kontakte im Kundensystemordner
	/// </summary>
	public int ContactCount
	{
		get 
		{
			// Each contact in the folder is instantiated while counting, so cost grows with the
			// folder size.
			int nCount = 0;
			// Instanziert die enumerierten Kunden, kann also langsam sein
			foreach (FinContact c in m_aContactFolder)
			{
				nCount++;
			}
			return nCount; 
        }
    }

    /// <summary>
    /// Die Liste mit den Bankenverzeichnissen
    /// </summary>
	public FinBanksFile BanksFile { get { return m_aBanksFile; } }

    public HelpProvider HelpProvider { set { m_aHelpProvider = value; } get { return m_aHelpProvider; } }

    #region Admin Forms

    /// <summary>
    /// Synchronisierung eines Kontakts durchführen (V2.0)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void SyncContact(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        // Aktion ausführen
        FinScriptSyncContact.Execute(aParentWindow, aContact);
    }

    /// <summary>
    /// Kontakt aus dem Kundensystemordner löschen (V2.0)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    /// <returns>Ergebnis vom Messagebox-Dialog</returns>
    public DialogResult DeleteContact(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();

        // Only the folder entry is removed. For key-file accesses the key file stays on disk, and
        // the message tells the user so.
        string m = String.Format("Der gespeicherte Bankzugang \"{0}\" mit der BLZ {1} wird vollständig gelöscht.", aContact.ContactName, aContact.BankCode);
        if (aContact.SecurityMediaType == FinSecurityMediaType.KeyFile)
        {
			m += String.Format(" Die Schlüsseldatei \"{0}\" wird nicht gelöscht.", aContact.SecurityMediaID);
		}
		DialogResult rc = MessageBox.Show(
			m,
			g_sCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        // Removal happens only on OK. Cancel is the default button, so Enter keeps the contact.
        if (rc == DialogResult.OK)
        {
            m_aContactFolder.Remove(aContact);
        }
        return rc;
    }

    /// <summary>
    /// Bankzugang bearbeiten (V3.0)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    /// <returns>Rückgabewert des Dialogfelds</returns>
    public DialogResult EditContact(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();

        FinContactForm form = new FinContactForm();
        // HideAccounts
        form.HideAccounts = g_fHideAccounts;
        // Add HelpProvider (V9.5)
        if (m_aHelpProvider != null)
        {
            m_aHelpProvider.SetShowHelp(form, true);
            m_aHelpProvider.SetHelpKeyword(form, "FinContactForm");
        }
        DialogResult rc = DialogResult.None;
        rc = form.ShowDialog(aContact);
        form.Dispose();
        form = null;
        return rc;
    }

    /// <summary>
    /// Neuen Bankzugang anlegen.
    /// Anlegen des Bankzugangs; synchronisieren
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <returns>neuer Kontakt (im Ordner registriert) oder null</returns>
    public FinContact NewContact(IWin32Window aParentWindow)
    {
        return NewContact(aParentWindow, true);
    }

    /// <summary>
    /// Neuen Bankzugang anlegen.
    /// Anlegen des Bankzugangs; optional synchronisieren
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="fSync">Soll der neu angelegte Bankzugang gleich synchronisiert werden?</param>
    /// <returns>neuer Kontakt (im Ordner registriert) oder null</returns>
    public FinContact NewContact(IWin32Window aParentWindow, bool fSync)
    {
        FinWizardNewContactForm form = new FinWizardNewContactForm(this);
        // Add HelpProvider (V9.5)
        if (m_aHelpProvider != null)
        {
            m_aHelpProvider.SetShowHelp(form, true);
            m_aHelpProvider.SetHelpKeyword(form, "FinWizardForm");
        }
        FinContact aContact = null;
        DialogResult rc = form.ShowDialog();
        if (rc == DialogResult.OK)
        {
            aContact = form.Contact;
            // With IniWait the automatic sync is suppressed even if fSync is set, because the bank
            // must first activate the keys from the signed letter.
            AddContact(aParentWindow, aContact, (fSync && !form.IniWait));
            if (form.IniWait)
            {
                MessageBox.Show(
                    "Die RSA-Schlüssel für Ihren neu angelegten Bankzugang müssen noch von der Bank frei geschalten werden. " +
                    "Vergessen Sie nicht, hierfür den erstellten Ini-Brief unterschrieben an Ihre Bank zu senden. " +
                    "Erst nachdem die Bank Ihren Ini-Brief erhalten und den RSA-Schlüssel frei geschalten hat, " +
                    "können Sie den Bankzugang synchronisieren und somit die Einrichtung abschließen.",
                    g_sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        form.Dispose();
        return aContact;
    }

    /// <summary>
    /// Existierenden Bankzugang einfügen.
    /// Der Bankzugang wird im Ordner registriert; optional synchronisieren.
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Bankzugang/Kontakt (Bankzugang)</param>
    /// <param name="fSync">Soll der neu angelegte Bankzugang gleich synchronisiert werden?</param>
    public void AddContact(IWin32Window aParentWindow, FinContact aContact, bool fSync)
    {
        if (aContact == null)  throw new ArgumentNullException();

        // The contact is registered before the sync prompt, so declining the sync still leaves it
        // in the folder.
        m_aContactFolder.Add(aContact);
        if (fSync && !aContact.IsSynchronised)
        {
			DialogResult rc = MessageBox.Show(
                "Der neu angelegte Bankzugang wird jetzt online mit der Bank Synchronisiert. " +
                "Im Rahmen der Synchronisierung werden die Kontodaten von der Bank abgerufen.",
                g_sCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (rc == DialogResult.OK)
            {
                FinScriptSyncContact.Execute(aParentWindow, aContact);
            }
        }
    }

    /// <summary>
    /// Bankzugang in Admin importieren.
    /// Der Bankzugang wird im Ordner registriert (FinContact).
    /// </summary>
    /// <param name="sContactFileName">Dateiname des Bankzugangs (E-Mail)</param>
    /// <returns>importierter Bankzugang (FinContact)</returns>
    public FinContact ImportContact(string sContactFileName)
    {
        FinContact contact = new FinContact();
        contact.Load(sContactFileName);
        m_aContactFolder.Add(contact);
        return contact;
    }

    /// <summary>
    /// Internalisiert aus externer Schlüsseldatei (.rdh2)
    /// Liest RDH-Schlüssel aus einem Sicherheitsmedium
    /// und internalisiert den Benutzerschlüssel in die Smartcard.
    /// </summary>
    /// <param name="aParentWindow"></param>
    /// <param name="aContact"></param>
    public void InternalizeKeyFile(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (aContact.SecurityMediaType != FinSecurityMediaType.KeyFile)  throw new ArgumentException();

        // Bankzugang prüfen
        aContact.Release();
        IFinSecurityMedia aKeyFile = aContact.SecurityMedia;
        if (aKeyFile == null)
        {
            MessageBox.Show("Für den gewählten Bankzugang ist das Sicherheitsverfahren nicht korrekt konfiguriert.", FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // Ziel-SmartCard erstmal verwenden
        FinSecurityMediaVoid aCard = null;
        try
        {
            // Kundensystem zum Entsperren der ausgewählten Schlüsseldatei erstellen
            FinCredentialForm form = new FinCredentialForm(aParentWindow);
            // Globale Funktion des Credential-Managers zum Entsperren des Kundensystems nutzen
            FinCredentialManager aCredManager = new FinCredentialManager(form);
            string sPassphrase = aCredManager.GetPin(aContact);
            if (sPassphrase == null)  return;
            // Entsperren der Schlüsseldatei
            FinAuthenticateResult nResult = aContact.Authenticate(sPassphrase);
            if (nResult != FinAuthenticateResult.Success)
            {
                MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType), FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // NULL-Medium bereitstellen
            aCard = new FinSecurityMediaVoid(aContact);
            aCard.Create(null, null, sPassphrase);
            // Dateimedium entnehmen
            FinSecureKey aUserKey = aKeyFile.ObtainKey(aContact, FinSecureKeyType.UserSignatureKey, 999, 999);
            if (aUserKey != null)
            {
                // bereitstellen
                aCard.StoreKey(aContact, aUserKey);
            }
            aUserKey = aKeyFile.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
            if (aUserKey != null)
            {
                // bereitstellen
                aCard.StoreKey(aContact, aUserKey);
            }
        }
        finally
        { // aufräumen
            if (aCard != null)
            {
                aCard.Release();
            }
            // The contact is released on every path, including the early returns for a cancelled
            // PIN or a failed unlock.
            aContact.Release();
        } // try

        // Parameter des Medienobjekts in den Bankzugang internalisieren, "ChangeSecurityMedia"
        // Der Bankzugang wurde bereits instanziert (Hauptkundensystem).
        // Die Änderungen am Bankzugang betreffen daher auch sofort die in FinAdmin enthaltenen Bankzugänge.
        aContact.SetSecurityMedia(FinSecurityMediaType.Void, null);     // KeyFile lösen
        aContact.SecurityMediaID = null;            // internal card
    } 

    /// <summary>
    /// PIN/Passwort des verwendeten Medienobjekts ändern.
    /// Das Dialogfenster für die Passwortänderung und die Chipkarten-PIN-Änderungen werden automatisch angezeitgt.
    /// </summary>
    /// <param name="aParentWindow"></param>
    /// <param name="aContact"></param>
    public void ChangeMediaPin(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (aContact.SecurityMediaType == FinSecurityMediaType.None)  throw new InvalidOperationException();
        // Medienobjekt anfordern
        IFinSecurityMedia aMedium = aContact.SecurityMedia;
        if (aMedium == null)
        {
            MessageBox.Show("Für den gewählten Bankzugang ist das Sicherheitsverfahren nicht korrekt konfiguriert.", FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // Passwort änderbar?
        if (((int)aMedium.PassphraseFlags & 2) == 0)
        {
            MessageBox.Show("Das Passwort für das Sicherheitsmedium des gewählten Bankzugangs kann nicht geändert werden.", FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        string sMessage;
        try
        {
            // The medium must be selected before any passphrase change. On failure the finally
            // block still releases it.
            FinAuthenticateResult nResult = aMedium.Select(aContact.SecurityMediaID);
            if (nResult != FinAuthenticateResult.Success)
            {
                MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType), FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

			// Defaultausgabe
			sMessage = "Die Chipkarten-PIN wurde erfolgreich geändert.";

			// ChangePassphrase direkt aufrufen
			nResult = aMedium.ChangePassphraseSecure();
            // AuthenticateSecureNotSupported means the medium cannot change the passphrase itself, so old and new
            // values are collected in plain text and passed to ChangePassphrase.
            if (nResult == FinAuthenticateResult.AuthenticateSecureNotSupported)
            {
                FinChangePasswordForm form = new FinChangePasswordForm("PIN/Passwort ändern", true);
                // Add HelpProvider (V9.5)
                if (m_aHelpProvider != null)
                {
                    m_aHelpProvider.SetShowHelp(form, true);
                    m_aHelpProvider.SetHelpKeyword(form, "FinChangePasswordForm");
                }
                form.PasswordMinLength = aMedium.PassphraseMinLength;
                form.PasswordMaxLength = aMedium.PassphraseMaxLength;
                // Bit 1 of the same flags restricts the new passphrase to digits.
                form.PasswordNumeric = (((int)aMedium.PassphraseFlags & 1) != 0);
                switch (aContact.SecurityMediaType)
                {
                    case FinSecurityMediaType.KeyFile:
                        form.Heading = "Passwort der Schlüsseldatei ändern";
                        form.Prompt = "Geben Sie das alte Passwort und zwei mal das neue gewünschte Passwort für die Schlüsseldatei ein und klicken Sie auf [OK].";
                        form.OldPasswordLabel = "Altes Passwort:";
                        form.NewPasswordLabel = "Neues Passwort:";
						// SmartCard keeps the default card-PIN message set before the switch. Any
						// other media type throws here, since only these three have dialog texts.
						sMessage = "Das Passwort der Schlüsseldatei wurde erfolgreich geändert.";
						break;

                    case FinSecurityMediaType.SmartCard:
                        form.Heading = "Chipkarten-PIN ändern";
                        form.Prompt = "Geben Sie die alte Chipkarten-PIN und zwei mal die neue gewünschte Chipkarten-PIN ein und klicken Sie auf [OK].";
                        form.OldPasswordLabel = "Alte Chipkarten-PIN:";
                        form.NewPasswordLabel = "Neue Chipkarten-PIN:";
                        break;

                    case FinSecurityMediaType.Void:
                        form.Heading = "Schlüsselpasswort ändern";
                        form.Prompt = "Bitte geben Sie das alte Passwort und zwei mal das neue gewünschte Passwort ein und klicken Sie auf [OK].";
                        form.OldPasswordLabel = "Altes Passwort:";
                        form.NewPasswordLabel = "Neues Passwort:";
						sMessage = "Das Passwort wurde erfolgreich geändert.";
						break;

					default:  throw new InvalidProgramException();
                }
                string sOldPassphrase = null;
                string sNewPassphrase = null;
                DialogResult rc = form.ShowDialog(aContact);
                if (rc == DialogResult.OK)
                {
                    sOldPassphrase = form.OldPassword;
                    sNewPassphrase = form.NewPassword;
                }
                // The password fields are cleared on the form before disposal so the entered
                // values are not left on it.
                form.OldPassword = null;
                form.NewPassword = null;
                form.Dispose();
                form = null;
                if (rc != DialogResult.OK)
                {
                    return;
                }

                // ChangePasswort mit Klartext
                nResult = aMedium.ChangePassphrase(aContact["UserName"], sOldPassphrase, sNewPassphrase);
            }
            // Fehler oder Erfolg
            if (nResult != FinAuthenticateResult.Success)
            {
                MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType), FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }
        finally
        {
            aMedium.Release();
            aMedium = null;
        }
        MessageBox.Show(sMessage, FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Online-Banking-PIN wechseln (Einzelritt/Ini-Letter-Bankzugang)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void ChangeOnlinePin(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (aContact.SecurityMediaType != FinSecurityMediaType.None)  throw new InvalidOperationException();
        // Aktion ausführen
        FinScriptChangePin.Execute(aParentWindow, aContact);
    }

    /// <summary>
    /// TanListEnable wechseln (Einzelritt/Ini-Letter-Bankzugang) (V9.5)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void TanListEnable(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null) throw new ArgumentNullException();
        if (aContact.SecurityMediaType != FinSecurityMediaType.None) throw new InvalidOperationException();
        // Aktion ausführen
        FinScriptTanListEnable.Execute(aParentWindow, aContact);
    }

    /// <summary>
    /// Revoke PIN block (Einzelritt/Ini-Letter-Bankzugang) (LockedPin)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void RevokePinBlock(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (aContact.SecurityMediaType != FinSecurityMediaType.None)  throw new InvalidOperationException();
        // Aktion ausführen
        FinScriptRevokePinBlock.Execute(aParentWindow, aContact);
    }

    /// <summary>
    /// Zuweisung TAN-Generator zu Bankzugang (Einzelritt/Ini-Letter-Bankzugang)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void TanGeneratorSync(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (aContact.SecurityMediaType != FinSecurityMediaType.None)  throw new InvalidOperationException();
        // Aktion ausführen
        FinScriptTanGeneratorSync.Execute(aParentWindow, aContact);
    }

    /// <summary>
    /// Benutzerschlüssel einreichen (V9.0, abweichend V3)
    /// Nur für RSA-Bankzugänge, sonst wird die Aktion nicht ausgeführt
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void SubmitUserKeys(IWin32Window aParentWindow, FinContact aContact)
    {
        // Non-RSA contacts are silently ignored. A null contact throws here because there is no
        // argument check.
        if (aContact.IsRSA)
        {
            FinScriptInitUserKeys.Execute(aParentWindow, aContact);
        }
    }

    /// <summary>
    /// Benutzerschlüssel ändern
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void KeyChange(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact.IsRSA && aContact.IsSynchronised)
        {
            FinScriptKeyChange.Execute(aParentWindow, aContact);
        }
    }

    /// <summary>
    /// Profilwechsel durchführen (V3.0)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    /// <returns>aktualisierter Kontakt (Bankzugang) oder <code>null</code> wenn kein Wechsel erfolgt ist.</returns>
    public FinContact ProfileChange(IWin32Window aParentWindow, FinContact aContact)
    {
        // Only synchronised RSA contacts can switch profile. Every other case, and every early
        // exit, returns null.
        if (!aContact.IsRSA || !aContact.IsSynchronised)
        {
            return null;        // only RSA keys can be changed (=switched to higher version)
        }
        FinContact aNewContact = null;

        if (m_aBanksFile == null)  return null;
        FinBanksServer aServer = m_aBanksFile.FindServer(aContact.BankCode);
        if (aServer == null)  return null;

        // The server's RDH version set is masked with a fixed bit set, so only profiles in both
        // sets are offered. An empty or null result means no switch is possible and null is
        // returned.
        FinSecurityProfile[] sprList = FinAdminUtil.GetProfiles(null, null, aServer.RdhVersionSet & (FinBanksRdhVersionSet)16899);
        if (sprList == null || sprList.Length == 0)  return null;
        // best listed profile number 1 (first of all listed, RDH has only one
        FinSecurityProfile spr = sprList[0];

        // Profil ist bereits am besten
        if (spr.SecurityProcCode == aContact.SecurityProcCode &&
            spr.SecurityProcVersion == aContact.SecurityProcVersion)
        {
            // Equal code and version means the contact already uses the first listed profile, so
            // the wizard is skipped.
            MessageBox.Show(aParentWindow,
                "Der Bankzugang verwendet bereits das beste von der Bank unterstützte Sicherheitsprofil. " +
                "Ein Wechsel des Sicherheitsprofils ist deshalb nicht möglich.",
                FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        // Kontakt
        FinWizardProfileChangeForm form = new FinWizardProfileChangeForm(this);
        if (form.ShowDialog(aContact, spr) == DialogResult.OK)
        {
            aNewContact = form.Contact;
        }
        form.Dispose();

        // A contact returned by the wizard that is not yet synchronised gets a sync prompt.
        // Declining still returns the new contact.
        if (aNewContact != null && !aNewContact.IsSynchronised)
        {
			DialogResult rc = MessageBox.Show("Der geänderte Bankzugang muss jetzt noch online mit der Bank Synchronisiert werden.", g_sCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (rc == DialogResult.OK)
            {
                FinScriptSyncContact.Execute(aParentWindow, aNewContact);
            }
        }
        return aNewContact;
    }

    /// <summary>
    /// Bankschlüssel verifizieren (V3.0)
    /// </summary>
    /// <param name="aParentWindow">Parent-Window für modale Dialoge</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    public void RequestBankKeys(IWin32Window aParentWindow, FinContact aContact)
    {
        // erstmal entsperren, damit auch die Schlüsseldatei vorliegt, insbesondere vor dem Request.
        FinCredentialManager aCredManager = new FinCredentialManager(new FinCredentialForm(aParentWindow));
        FinAuthenticateResult nResult = aCredManager.AuthenticateContact(aContact);
        if (nResult == FinAuthenticateResult.Cancelled)  return;
        // Entsperren fehlgeschlagen?
        if (nResult != FinAuthenticateResult.Success)
        {
            MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType), FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Bankschlüssel herunterladen
        FinScriptInitBankKeys.Execute(aParentWindow, aContact);
        FinSecureKey aExponentKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
        FinSecureKey aModulusKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);

        // Im RDH-Verfahren werden die Schlüssel mit der INI-Nachricht übertragen und sind automatisch aktiviert
        // Aktivierung im RDH-Verfahren (deshalb) nicht erforderlich und auf jeden Fall uninteressant!
        bool fActive = (
            aExponentKey != null && aExponentKey.KeyState == FinSecureKeyState.Active &&
            (aModulusKey == null || aModulusKey.KeyState == FinSecureKeyState.Active));

        // Handelt es sich um einen per hinterlegten Schlüsseln angelegten
        // RSA-Bankzugang (nicht RDH bzw. nicht Letter-Bankzugang), dann ist die sofortige Prüfung des FingerPrint nicht
        // möglich, somit erfolgt keine Prüfung der Schlüssel mehr.
        if (!fActive)
        {
            byte[] vbFingerprint = null;
            // The modulus key takes precedence for the fingerprint. The exponent key is used only
            // when no modulus key exists, and with neither key nothing is activated or deleted.
            if (aModulusKey != null)
            {
                vbFingerprint = aModulusKey.ComputeFingerprint(aContact.FingerprintHashAlgorithm);
            }
            else if (aExponentKey != null)
            {
                vbFingerprint = aExponentKey.ComputeFingerprint(aContact.FingerprintHashAlgorithm);
            }

            if (vbFingerprint != null)
            {
                string sFingerprint = FormatFingerprint(vbFingerprint);
                DialogResult rc = MessageBox.Show(aParentWindow,
                    "Stimmt der folgende angezeigte Hash-Wert mit den Angaben Ihrer Bank überein?\r\n\r\n"+ sFingerprint + "\r\n\r\n" +
                    "Klicken Sie auf [OK] wenn der angezeigte Hash-Wert korrekt ist um diese Bankschlüssel zu akzeptieren. " +
                    "Klicken Sie auf [Abbrechen] um die abgeholten Bankschlüssel zu verwerfen.",
                    "HBCI Bankschlüssel", MessageBoxButtons.OKCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                if (rc == DialogResult.OK)
                {
                    // Cancel is the default button, so pressing Enter discards the downloaded bank
                    // keys rather than accepting them.
                    aContact.ActivateBankKeys();
                }
                else
                {
                    aContact.DeleteBankKeys();
                }
            }
        } // if (!fActive)
        // Releases the contact unlocked above. An early return after a failed or cancelled
        // authentication skips this release.
        aContact.Release();
    }

    #endregion


    #region public Static Methods for FinAdmin + Functions with limited access to parent properties

    public string SuggestNewContactName(string sBaseName)
    {
        string sNewName = sBaseName;
        int nChoice = 2;
        // Names compare case-insensitively. For "Bank", an existing "bank" yields "Bank 2", then
        // "Bank 3", and so on.
        while (FindContactName(sNewName) != null)
        {
            sNewName = sBaseName + " " + nChoice;
            nChoice++;
        }
        return sNewName;
    }

    public FinContact FindContactName(string sContactName)
    {
        // search existing name (case-insensitive)
        foreach (FinContact aContactLookup in m_aContactFolder)
        {
            if (String.Compare(aContactLookup.ContactName, sContactName, true) == 0)
            {
                return aContactLookup;
            }
        }
        return null;
    }

    public static FinCommService DetectCommService(string sCommAddress)
    {
        FinCommService nCommServiceDetect = FinCommService.Null;
        // A null address throws here. ValidateCommAddress checks for null or empty before calling.
        string sLowerCaseCommAddress = sCommAddress.ToLowerInvariant();
        // URL detection
        if (sLowerCaseCommAddress.StartsWith("http:") || sLowerCaseCommAddress.StartsWith("https:"))
        {
            try
            {
                Uri uri = new Uri(sCommAddress);
                if (uri.Scheme == Uri.UriSchemeHttps ||
                    (uri.Scheme == Uri.UriSchemeHttp && (uri.Host == "localhost" || uri.Host == "127.0.0.1")))
                {
                    // Only an https address parsed by Uri counts as PIN/TAN, or plain http to
                    // localhost or 127.0.0.1. A malformed URL throws into the catch and yields None.
                    nCommServiceDetect = FinCommService.Https;
                }
            }
            catch
            {
                // invalid
                return FinCommService.Null;
            }
        }
        // Host detection (removing the port first)
        else
        {
            try
            {
                // 3000 is the port used when the address has no colon. The parsed port only proves
                // the suffix is numeric and is not returned.
                int nPort = 3000;
                int nPortSepIndex = sCommAddress.LastIndexOf(':');
                if (nPortSepIndex >= 0)
                {
                    // Everything after the last colon must parse as an integer, otherwise the
                    // catch returns None. A bracketless IPv6 address therefore has its last group
                    // read as a port.
                    nPort = Int32.Parse(sCommAddress.Substring(nPortSepIndex + 1));
                    sCommAddress = sCommAddress.Substring(0, nPortSepIndex);
                }
                UriHostNameType nUri = Uri.CheckHostName(sCommAddress);
                if (nUri != UriHostNameType.Unknown)
                {
                    nCommServiceDetect = FinCommService.TcpIp;
                }
            }
            catch
            {
                // invalid
                return FinCommService.Null;
            }
        }

        return nCommServiceDetect;
    }

    public static bool ValidateCommAddress(FinCommService nCommService, string sCommAddress)
    {
        if (String.IsNullOrEmpty(sCommAddress))
        {
            MessageBox.Show("Bitte geben Sie die Internetadresse des HBCI bzw. FinTS Banksystems ein.", g_sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        FinCommService nCommServiceDetect = FinAdmin.DetectCommService(sCommAddress);
        if (nCommServiceDetect == FinCommService.Null)
        {
            MessageBox.Show("Die eingegebene Internetadresse ist keine gültige Adressangabe.", g_sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        // A mismatch is rejected only for Https and TcpIp. Any other requested service accepts
        // whatever address type was detected.
        if (nCommService != nCommServiceDetect)
        {
            // ggf. Hineinredigieren eines RDH-Ports an vorhandene HTTP URL verhindern
            if (nCommService == FinCommService.Https)
            {
                MessageBox.Show(
                    "Für das FinTS PIN/TAN-Sicherheitsverfahren ist eine SSL gesicherte HTTP-Verbindung erforderlich. " +
                    "Bitte geben Sie die HTTPS-Adresse des FinTS Banksystems ein.",
                    g_sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            else if (nCommService == FinCommService.TcpIp)
            {
                MessageBox.Show(
                    "Für das gewählte Sicherheitsverfahren ist eine direkte TCP-Verbindung zum Banksystem erforderlich. " +
                    "Bitte geben Sie deshalb die TCP-Adresse des Banksystems und keine URL ein.",
                    g_sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
        return true;
    }

    #endregion


    #region Static Methods

    /// <summary>
    /// Erstellt einen HTML-Ini-Brief für den angegebenen Bankzugang.
    /// </summary>
    public void GenerateIniLetter(IWin32Window aParentWindow, FinContact aContact)
    {
        if (aContact == null)  throw new ArgumentNullException();
        if (!aContact.IsRSA)  throw new InvalidOperationException();

        // SecMedium anfordern
        IFinSecurityMedia aMedium = aContact.SecurityMedia;
        if (aMedium == null)
        {
            MessageBox.Show("Für den gewählten Bankzugang ist das Sicherheitsverfahren nicht korrekt konfiguriert.", FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        try
        {
            // SecMedium ggf. entsperren
            if (aMedium.State != FinSecurityMediaState.Selected)
            {
                // Credential-Funktionen außerhalb
                FinCredentialForm form = new FinCredentialForm(aParentWindow);
                // Globale Funktion des Credential-Managers zum Entsperren des Kundensystems nutzen
                FinCredentialManager aCredManager = new FinCredentialManager(form);
                FinAuthenticateResult nResult = aCredManager.AuthenticateContact(aContact);
                if (nResult == FinAuthenticateResult.Cancelled)  return;
                // Upps, Entsperren fehlgeschlagen?
                if (nResult != FinAuthenticateResult.Success)
                {
                    MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType), FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            // Ini-Brief erzeugen
            GenerateIniLetter(aContact, aMedium);
        }
        finally
        {
            aContact.Release();
        }
    }

    /// <summary>
    /// Erstellen des HTML-Ini-Briefs
    /// </summary>
    public void GenerateIniLetter(FinContact aContact, IFinSecurityMedia aSecMedia)
    {
        if (aContact == null || aSecMedia == null)  throw new ArgumentNullException();

        // HTML-Template aus Ressourcen laden
        string sTemplate = null;
        Assembly assembly = Assembly.GetExecutingAssembly();
        // The template is an embedded resource. If the resource name does not match, the stream is
        // null and the StreamReader constructor throws.
        Stream strmTemplate = assembly.GetManifestResourceStream("Galvira.FinTS.IniLetter.htm");
        StreamReader reader = new StreamReader(strmTemplate, Encoding.UTF8);
        sTemplate = reader.ReadToEnd();
        reader.Close();

        // Benutzerschlüssel beschaffen
        FinSecureKey aUserKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
        if (aUserKey == null)
        {
            MessageBox.Show(
                "Das Sicherheitsmedium enthält keinen öffentlichen Kundenschlüssel für den gewählten Bankzugang, " +
                "für den ein Ini-Brief erstellt werden könnte.",
                FinAdmin.DefaultCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // Ini-Brief erzeugen
        string sIniLetterData = GenerateIniLetter(sTemplate, aContact, aUserKey);

        // Ausgabe im (temporären) Verzeichnis als HTML-Datei
        string sTempPath = Path.GetTempPath();
        // Uses a fixed file name in the temp folder, so each letter overwrites the previous one.
        string sIniLetterFile = Path.Combine(sTempPath, "IniBrief.html");
        using (StreamWriter writer = new StreamWriter(sIniLetterFile, false, Encoding.UTF8))
        {
            writer.Write(sIniLetterData);
            writer.Close();
        }

        // Datei im Registriert Default Browser starten
        ProcessStartInfo startInfo = new ProcessStartInfo(sIniLetterFile);
        // Opens the file with the handler registered for .html, normally the default browser.
        Process.Start(startInfo);
    }
            
    /// <summary>
    /// Erstellen des HTML-Ini-Briefs
    /// </summary>
    /// <param name="sIniLetterTemplate">Ini-Brief-Template als HTML-Datei</param>
    /// <param name="aContact">Kontakt (Bankzugang)</param>
    /// <param name="aKey">Öffentlicher Benutzerschlüssel im RSA-Format</param>
    /// <returns>ausgefüllte Ini-Template</returns>
    public static string GenerateIniLetter(string sIniLetterTemplate, FinContact aContact, FinSecureKey aKey)
    {
        byte[] vbUserExponent = aKey.GetPublicExponent();
        byte[] vbUserModulus = aKey.GetPublicModulus();
        byte[] vbFingerprint = aKey.ComputeFingerprint(aContact.FingerprintHashAlgorithm);
        int nKeyVersion = aKey.KeyVersion;
        int nKeyNumber = aKey.KeyNumber;

        // Ini-Brief erzeugen und VML-Template mit individuellen Daten füllen
        StringBuilder sb = new StringBuilder(4096);
        sb.Append(sIniLetterTemplate);
        sb.Replace("<%NAME%>", aContact.ContactName);
        sb.Replace("<%DATETIME%>", DateTime.Now.ToString());
        sb.Replace("<%BANKCODE%>", aContact.BankCode);
        sb.Replace("<%USERID%>", aContact.UserID);
        // Key number and version are zero-padded to three digits, so 1 becomes "001".
        sb.Replace("<%KEYNUMBER%>", nKeyNumber.ToString("D3"));
        sb.Replace("<%KEYVERSION%>", nKeyVersion.ToString("D3"));
        sb.Replace("<%SECPROFILE%>", aContact.SecurityProfile.ToString());
        // Exponent and modulus are printed 16 bytes per line. A 256-byte modulus fills 16 lines.
        sb.Replace("<%EXPONENT%>", _ToHex(vbUserExponent, 16));
        sb.Replace("<%MODULUS%>", _ToHex(vbUserModulus, 16));
        sb.Replace("<%HASH%>", FormatFingerprint(vbFingerprint));
        return sb.ToString();
    }

    /// <summary>
    /// Fingerprint formatieren (als Hex-String mit Leerstellen)
    /// </summary>
    public static string FormatFingerprint(byte[] vbFingerprint)
    {
        if (vbFingerprint == null)  throw new ArgumentNullException();
        // The fingerprint is split into two lines. A 20-byte hash gives two lines of 10 hex pairs
        // each.
        return _ToHex(vbFingerprint, vbFingerprint.Length / 2);
    }

    /// <summary>
    /// Zeigt einen SaveFileDialog oder OpenFileDialog und gibt den Dateinamen des Schlüsseldateimediums zurück.
    /// </summary>
    /// <param name="sFileName">Zu verwendender Dateiname oder <code>null</code></param>
    /// <param name="fCreate"><code>true</code> für SaveFileDialog, <code>false</code> für OpenFileDialog </param>
    /// <returns>Dateiname oder <code>null</code>, wenn der DialogResult nicht 'OK' ist.</returns>
    public static string BrowseForKeyFile(string sFileName, bool fCreate)
    {
        FileDialog dlg;
        if (fCreate)
        {
            dlg = new SaveFileDialog();
            dlg.Filter = "Schlüsseldatei (*.rdh2)|*.rdh2";
        }
        else
        {
            dlg = new OpenFileDialog();
            dlg.Filter = "Schlüsseldateien (*.rdh2;*.rdh;*.key;*.siz;*.fst)|*.rdh2;*.rdh;*.key;*.siz;*.fst|Alle Dateien (*.*)|*.*";
        }
        try
        {
            dlg.FilterIndex = 1;
            dlg.AddExtension = true;
            dlg.DefaultExt = "rdh2";
            dlg.Title = fCreate ? "Schlüsseldatei anlegen..." : "Schlüsseldatei wählen...";
            dlg.FileName = sFileName;
            DialogResult rc = dlg.ShowDialog();
            if (rc == DialogResult.OK)
            {
                // When creating a key file, an existing file at that path is deleted once the user
                // confirms, so the new one starts empty.
                if (fCreate && File.Exists(dlg.FileName))
                {
                    File.Delete(dlg.FileName);
                }
                return dlg.FileName;
            }
            return null;
        }
        finally
        {
            dlg.Dispose();
            dlg = null;
        }
    }

    #endregion


    #region private Static Methods

    /// <summary>
    /// Writes each byte as two uppercase hex digits. Bytes are separated by spaces, a line break
    /// follows every nColumns bytes, and there is no trailing separator. nColumns must be positive:
    /// zero throws on the modulo, and an odd-length fingerprint of 1 byte gives 0 columns.
    /// </summary>
    private static string _ToHex(byte[] vb, int nColumns)
    {
        StringBuilder sb = new StringBuilder(256);
        for (int i=0; i<vb.Length; i++)
        {
			sb.Append(vb[i].ToString("X2", CultureInfo.InvariantCulture));
            if ((i+1) < vb.Length)
            {
                if (((i + 1) % nColumns) == 0)
                {
                    sb.Append(Environment.NewLine);
                }
                else
                {
                    sb.Append(' ');
                }
            }
        }
        return sb.ToString();
    }

    #endregion

} // class FinAdmin
} // namespace Galvira.FinTS.Forms
