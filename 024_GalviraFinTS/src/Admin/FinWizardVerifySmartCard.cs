/*
 * Wizard page that opens a smart card and verifies its PIN, typed into the text box or, when the
 * checkbox is ticked, entered at the card reader. OnPanelActivate releases any card the wizard
 * still holds and resets its contact fields. OnPanelNext then selects the card, verifies it and
 * stores it on the wizard as SecMedia. The Transport-PIN button opens the card separately for a
 * PIN change and always releases it afterwards. The checkbox decides whether the text box is
 * usable, and every focus change goes through _SetPinEntryFocus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.Banking;
using Galvira.FinTS.Forms;

namespace Galvira.FinTS.Admin {

public class FinWizardVerifySmartCard : FinWizardPanel
{
   private Label			m_aPinLabel;
   private Label			m_aPinBodyTextLabel;
   private TextBox			m_aPinTextBox;
   private Button			m_aTransportPinButton;
   private CheckBox			m_aPinSecureEntryCheckBox;

   public						FinWizardVerifySmartCard() : base("Chipkarte verifizieren", "Die PIN Ihrer Chipkarte ist erforderlich.")
   {
	  m_aPinLabel				= new Label();
	  m_aPinBodyTextLabel		= new Label();
	  m_aPinTextBox				= new TextBox();
	  m_aTransportPinButton     = new Button();
	  m_aPinSecureEntryCheckBox  = new CheckBox();

	  //m_aPinLabel
	  m_aPinLabel.Font			= FinUI.SubHeadingTextFont;
	  m_aPinLabel.ForeColor		= FinUI.SubHeadingTextColor;
      m_aPinLabel.Bounds		= new Rectangle(48, 80, 404, 24);
      m_aPinLabel.Text			= "Chipkarten-PIN";

	  //m_aPinBodyTextLabel
	  m_aPinBodyTextLabel.Font	= FinUI.FormFont;
	  m_aPinBodyTextLabel.ForeColor		= FinUI.BodyTextColor;
      m_aPinBodyTextLabel.Bounds= new Rectangle(48, 104, 404, 56);
      m_aPinBodyTextLabel.Text  = "Geben Sie die PIN der Chipkarte ein. Falls für Ihre Chipkarte noch keine PIN vergeben wurde, " +
		  "dann geben Sie die gewünschte PIN ein. Ist Ihre Chipkarte noch mit einer Transport-PIN gesichert, " +
		  "klicken Sie auf [Transport-PIN].";

      //m_aPinTextBox
      m_aPinTextBox.Font		= FinUI.FormFont;
	  m_aPinTextBox.ForeColor	= FinUI.ControlForeColor;
	  m_aPinTextBox.MaxLength	= 256;
      m_aPinTextBox.UseSystemPasswordChar		= true;
      m_aPinTextBox.Bounds		= new Rectangle(48, 160, 252, 20);
      m_aPinTextBox.KeyPress	+= new System.Windows.Forms.KeyPressEventHandler(PinTextBox_KeyPress);

      //m_aTransportPinButton
      m_aTransportPinButton.Font		= FinUI.FormFont;
	  m_aTransportPinButton.ForeColor	= FinUI.ControlForeColor;
	  m_aTransportPinButton.FlatStyle	= System.Windows.Forms.FlatStyle.System;
      m_aTransportPinButton.Bounds		= new Rectangle(332, 159, 120, 22);
	  m_aTransportPinButton.Text		= "Transport-PIN";
	  m_aTransportPinButton.Click		+= new EventHandler(TransportPinButton_Click);

      //m_aPinSecureEntryCheckBox
      m_aPinSecureEntryCheckBox.Font    = FinUI.FormFont;
      m_aPinSecureEntryCheckBox.ForeColor       = FinUI.ControlForeColor;
      m_aPinSecureEntryCheckBox.FlatStyle       = System.Windows.Forms.FlatStyle.System;
      m_aPinSecureEntryCheckBox.Text    = "PIN am Chipkartenleser eingeben?";
      m_aPinSecureEntryCheckBox.Bounds  = new Rectangle(48, 188, 404, 20);
      m_aPinSecureEntryCheckBox.CheckedChanged  += new EventHandler(PinSecureEntryCheckBox_CheckedChanged);

      m_aPinLabel.Parent		= this;
      m_aPinBodyTextLabel.Parent= this;
      m_aPinTextBox.Parent		= this;
      m_aTransportPinButton.Parent	= this;
      m_aPinSecureEntryCheckBox.Parent  = this;
   }

   /// <summary>
   /// Releases a card still held from an earlier pass through this page and clears the chosen
   /// contact, so each visit starts with no open card; only OnPanelNext stores a card again.
   /// </summary>
   override internal void		OnPanelActivate(FinWizardForm aWiz)
   {
	  FinWizardNewContactForm wiz	= (FinWizardNewContactForm) aWiz;
	  if (wiz.SecMedia != null) {
	     wiz.SecMedia.Release();
	     wiz.SecMedia	= null;
	  }
      wiz.Contact       = null;
      wiz.ContactIndex  = 0;
	  wiz.ContactChanged= false;
	  wiz.NextEnabled	= true;

      // The text box must be enabled or disabled first, so that _SetPinEntryFocus picks the right
      // control.
      _EnablePinTextBox();
	  _SetPinEntryFocus();
   }

   override internal bool		OnPanelNext(FinWizardForm aWiz)
   {
	  // sPin stays null when the PIN is entered at the reader; the null is passed on to
	  // Authenticate and later read as the secure-entry case.
	  string	sPin			= null;
	  if (m_aPinTextBox.Enabled) {
	     sPin					= m_aPinTextBox.Text;
	     // The box is cleared as soon as the PIN is read, whether or not verification succeeds.
	     m_aPinTextBox.Text		= null;
	     if (sPin == "") {
			// Button2, Cancel, is the default, so pressing Enter on this warning returns to the
			// input instead of going on with an empty PIN.
			DialogResult dres	= MessageBox.Show("Sie haben keine PIN eingegeben! Klicken Sie auf [OK] um mit einer leeren PIN fortzufahren, " +
													  "klicken Sie auf [Abbrechen] um eine PIN einzugeben.",
													  aWiz.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
	        if (dres != DialogResult.OK) {
			_SetPinEntryFocus();
			return false;
		     }
	     }
	  }

      // Declared outside the try so the catch block can release a card that was opened before the
      // exception.
      IFinSecurityMedia card		= null;
      try {
         card						= _SelectSmartCard();
	     if (card == null) {
            _SetPinEntryFocus();
            return false;
         }

	     if (!_VerifySmartCard(card, ref sPin)) {
	        card.Release();
	        card					= null;
            _SetPinEntryFocus();
			return false;
         }

      } catch {
         MessageBox.Show("Beim Zugriff auf die Chipkarte ist ein Fehler aufgetreten. " +
			 "Bitte prüfen Sie den korrekten Sitz der Chipkarte. Lassen Sie die Chipkarte bis zum Abschluss der Einrichtung im Chipkartenleser. Möglicherweise wird die Chipkartenvariante von diesem Programm nicht unterstützt.",
			 aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
         if (card != null) {
            card.Release();
	        card				= null;
            _SetPinEntryFocus();
         }
         return false;
      }

	  FinWizardNewContactForm wiz	= (FinWizardNewContactForm) aWiz;
	  // Secure entry stays on when the PIN was entered at the reader (sPin null) or when
	  // FinUtil.IsDigits accepts the typed PIN, e.g. "1234" gives true and "12ab" gives false.
	  wiz.EnableSecurePinEntry		=
		  sPin == null ||  // Secoder
		     FinUtil.IsDigits(sPin);
	  // The open card now belongs to the wizard; it is released on the next OnPanelActivate of
	  // this page.
	  aWiz.SecMedia			= card;

	  return true;
   }

   /// <summary>
   /// Enter runs Next; Handled stops the key from reaching the text box.
   /// </summary>
   private void					PinTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
   {
	  if (e.KeyChar == '\r') {
	     WizardForm.Next();
	     e.Handled			= true;
      }
   }

   /// <summary>
   /// Works on its own card handle, not the wizard's SecMedia. The finally block releases it on
   /// every path, including both early returns.
   /// </summary>
   private void					TransportPinButton_Click(object sender, EventArgs e)
   {
      IFinSecurityMedia card	= null;
      try {
         card					= _SelectSmartCard();
         if (card == null) {
            return;
         }

         // Only FinSecurityMediaZKA cards get the PIN change; any other card type is refused with
         // a warning.
         if (!(card is FinSecurityMediaZKA)) {
            MessageBox.Show("Die eingelegte Chipkarte ist keine SECCOS Chipkarte. Eine Änderung der Transport-PIN ist nur bei SECCOS Chipkarten möglich.", WizardForm.Text,
                  MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
         }

		 FinAuthenticateResult res	= card.ChangePassphraseSecure();
		 if (res == FinAuthenticateResult.Success) {
	        MessageBox.Show("Die Transport-PIN wurde erfolgreich geändert!", WizardForm.Text,
	              MessageBoxButtons.OK, MessageBoxIcon.Information);
         }
         else {
			string sErrMsg		= FinUtil.GetAuthenticateResultMessage(res, FinSecurityMediaType.SmartCard);
	        MessageBox.Show(sErrMsg, WizardForm.Text,
	              MessageBoxButtons.OK, MessageBoxIcon.Error);
         }

      } catch {
         MessageBox.Show("Beim Zugriff auf die Chipkarte ist ein Fehler aufgetreten. " +
			 "Bitte prüfen Sie den korrekten Sitz der Chipkarte. Lassen Sie die Chipkarte bis zum Abschluss der Einrichtung im Chipkartenleser. Möglicherweise wird die Chipkartenvariante von diesem Programm nicht unterstützt.",
			 WizardForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

      } finally {
         if (card != null) {
            card.Release();
	        card				= null;
         }
      }
   }

   private void					PinSecureEntryCheckBox_CheckedChanged(object sender, EventArgs e)
   {
	  _EnablePinTextBox();
	  _SetPinEntryFocus();
   }

   /// <summary>
   /// Looks up the card with the wizard's CardApp and CardReaderName. The out message from the
   /// factory is not shown; a null result gives a generic warning and is passed back to the caller.
   /// </summary>
   private IFinSecurityMedia	_SelectSmartCard()
   {
	  IFinSecurityMedia card	= null;
	  string sMsg				= null;
	  FinWizardNewContactForm wiz	= (FinWizardNewContactForm) WizardForm;
	  card						= FinSecurityMediaSmartCardFactory.SelectSmartCard(wiz.CardApp, wiz.CardReaderName,
																										out sMsg);

      if (card == null) {
		 MessageBox.Show("Es wurde keine unterstützte HBCI Chipkarte gefunden. Bitte stellen Sie sicher, dass die einzurichtende Chipkarte eingelegt ist " +
			 "und der Chipkartentyp unterstützt wird.", WizardForm.Text,
         MessageBoxButtons.OK, MessageBoxIcon.Warning);
	  }

	  return card;
   }

   /// <summary>
   /// Returns true only for Success, which includes a successful InitPassphrase on a blank card.
   /// Every false result has first shown a message and may have switched the checkbox, which
   /// through CheckedChanged re-enables or disables the text box.
   /// </summary>
   private bool					_VerifySmartCard(IFinSecurityMedia aCard, ref string sPin)
   {
	  //	Verify Smart card
	  FinAuthenticateResult res  = FinAuthenticateResult.ErrorNoDisplay;

	  if (m_aPinSecureEntryCheckBox.Checked) {
	     // ErrorNoDisplay is also the default of res, but that value only matters on this path,
	     // where it comes from AuthenticateSecure.
	     res					= aCard.AuthenticateSecure();
	     if (res == FinAuthenticateResult.ErrorNoDisplay) {
	        // Unchecking switches to typed entry so the user can retry at once with Next.
	        m_aPinSecureEntryCheckBox.Checked	= false;
			MessageBox.Show("Eine PIN-Eingabe am Chipkartenleser ist leider nicht möglich. Bitte geben Sie die PIN in das Eingabefeld ein und klicken Sie dann auf [Weiter].", WizardForm.Text,
			      MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;

	     } else if (res == FinAuthenticateResult.NewUserPin) {
	        // A blank card cannot be set up through reader entry here; the user must type the new
	        // PIN so the typed path below can run InitPassphrase with it.
	        m_aPinSecureEntryCheckBox.Checked	= false;
			MessageBox.Show("Für Ihre Chipkarte wurde noch keine PIN vergeben. Bitte geben Sie die gewünschte PIN in das Eingabefeld ein und klicken Sie dann auf [Weiter].", WizardForm.Text,
			      MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		 }
      }
      else {
         res						= aCard.Authenticate(null, sPin);
      }

	  if (res == FinAuthenticateResult.Success) {
	     return true;

      } else if (res == FinAuthenticateResult.NewUserPin) {
			DialogResult dres	= MessageBox.Show("Für Ihre Chipkarte wurde noch keine PIN vergeben. Klicken Sie auf [OK] um die Chipkarte jetzt mit der PIN \""+ sPin + "\" zu initialisieren.",
			    WizardForm.Text,
				MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			if (dres != DialogResult.OK)
				return false;

			res					= aCard.InitPassphrase(null, sPin);

      } else if (res == FinAuthenticateResult.ChangePIN) {
		    MessageBox.Show("Die PIN muss vor der ersten Verwendung geändert werden. Klicken Sie auf [Transport-PIN] um die PIN zu ändern.", WizardForm.Text,
		      MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
      
       }
       else if (res == FinAuthenticateResult.PinModeSCM) {
                MessageBox.Show("Bei Secoder 2 Chipkartenlesern muss die PIN am Chipkartenleser eingegeben werden.", WizardForm.Text, 
                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Checking the box switches this page to reader entry, so the next Next goes
                // through AuthenticateSecure.
                m_aPinSecureEntryCheckBox.Checked = true;
                return false;
      }

	  // Covers every other result, plus a failed InitPassphrase, with the message FinUtil gives
	  // for that result.
	  if (res != FinAuthenticateResult.Success) {
		   string sErrMsg		= FinUtil.GetAuthenticateResultMessage(res, FinSecurityMediaType.SmartCard);
		   MessageBox.Show(sErrMsg, WizardForm.Text,
		      MessageBoxButtons.OK, MessageBoxIcon.Error);
		   return false;
	  }
      return true;
   }

   /// <summary>
   /// The text box is usable exactly when the checkbox is unchecked; turning it off also clears any
   /// PIN already typed.
   /// </summary>
   private bool					_EnablePinTextBox()
   {
	  bool bEnable				= !m_aPinSecureEntryCheckBox.Checked;
      m_aPinTextBox.Enabled		= bEnable;
		if (!bEnable)
			m_aPinTextBox.Text	= null;
      return bEnable;
   }

   /// <summary>
   /// When typing is possible, the box is cleared and focused. Otherwise the wizard's next button
   /// is selected and focus ends on the checkbox.
   /// </summary>
   private void					_SetPinEntryFocus()
   {
	  if (m_aPinTextBox.Enabled) {
         m_aPinTextBox.Text		= null;
         m_aPinTextBox.Select();
      }
      else {
         WizardForm.SelectNextButton();
         m_aPinSecureEntryCheckBox.Select();
      }
   }
}

}
