/*
 * Wizard page for changing the security profile: the user types the password of the current
 * medium. OnPanelNext checks it against the wizard's OldContact and keeps the wizard on this page
 * until it is accepted. It then stores the password in wizard.Passphrase for the later steps.
 * FinWizardProfileChangeState lists the steps of that wizard.
 */
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.Forms;

namespace Galvira.FinTS.Admin {
/// <summary>
/// Values run 0 to 5 in step order, with Null = 0 meaning no step.
/// </summary>
enum FinWizardProfileChangeState
{
   Null							= 0,
   WelcomeProfileChange         = 1,
   SelectNewKeyFile				= 2,
   InitBankKeys					= 3,
   ChangeUserKeys				= 4,
   FinishProfileChange			= 5
}

internal class FinWizardWelcomeProfileChange : FinWizardPanel
{
   private Label				m_aPasswordLabel;
   private Label				m_aPasswordBodyText;
   private TextBox				m_aPasswordTextBox;

   public						FinWizardWelcomeProfileChange() : base("Wechsel des Sicherheitsprofils",
										"Mit dem Wechsel des Sicherheitsprofils werden eine neue Schlüsseldatei erstellt und neue Kundenschlüssel übermittelt. Ihre bisherigen Kundenschlüssel werden gesperrt.")
   {
	  m_aPasswordLabel			= new Label();
	  m_aPasswordBodyText		= new Label();
      m_aPasswordTextBox		= new TextBox();

      m_aPasswordLabel.Bounds   = new System.Drawing.Rectangle(48, 80, 404, 24);
	  m_aPasswordLabel.Font		= FinUI.SubHeadingTextFont;
	  m_aPasswordLabel.ForeColor	= FinUI.SubHeadingTextColor;
      m_aPasswordLabel.Text		= "Passwort";

      m_aPasswordBodyText.Bounds= new System.Drawing.Rectangle(48, 104, 404, 48);
	  m_aPasswordBodyText.Font	= FinUI.FormFont;
	  m_aPasswordBodyText.ForeColor	= FinUI.BodyTextColor;
      m_aPasswordBodyText.Text  = "Geben Sie das Passwort für Ihr bisheriges Sicherheitsmedium  ein. Dieses Passwort wird auch für die neue Schlüsseldatei verwendet werden.";

      m_aPasswordTextBox.Bounds = new System.Drawing.Rectangle(48, 160, 404, 21);
	  m_aPasswordTextBox.Font	= FinUI.FormFont;
	  m_aPasswordTextBox.ForeColor	= FinUI.ControlForeColor;
	  m_aPasswordTextBox.MaxLength	= 256;
      m_aPasswordTextBox.PasswordChar		= '●';
      m_aPasswordTextBox.KeyPress	+= new System.Windows.Forms.KeyPressEventHandler(PasswordTextBox_KeyPress);

      m_aPasswordLabel.Parent	= this;
      m_aPasswordBodyText.Parent= this;
      m_aPasswordTextBox.Parent	= this;
   }

   override internal void				OnPanelActivate(FinWizardForm aWiz)
   {
	  m_aPasswordTextBox.Select();
   }

   /// <summary>
   /// On failure the error text for the old contact's medium type is shown. All text is selected so
   /// retyping replaces it, and false keeps the wizard here. The passphrase is only stored on the
   /// wizard after Authenticate returns Success.
   /// </summary>
   override internal bool				OnPanelNext(FinWizardForm aWiz)
   {
	  FinWizardProfileChangeForm wiz	= (FinWizardProfileChangeForm) aWiz;
	  string sPassphrase				= m_aPasswordTextBox.Text;
	  FinAuthenticateResult res			= wiz.OldContact.Authenticate(sPassphrase);
	  if (res != FinAuthenticateResult.Success) {
	     string sErrMsg					= FinUtil.GetAuthenticateResultMessage(res, wiz.OldContact.SecurityMediaType);
	     MessageBox.Show(sErrMsg, aWiz.Text,
			MessageBoxButtons.OK, MessageBoxIcon.Error);
		 m_aPasswordTextBox.SelectAll();
         m_aPasswordTextBox.Select();
         return false;
      }

      wiz.Passphrase					= sPassphrase;
      return true; 
   }

   /// <summary>
   /// Enter runs Next as if the button were clicked; Handled keeps the key out of the box.
   /// </summary>
   private void					PasswordTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
   {
	  if (e.KeyChar == '\r') {
	     WizardForm.Next();
	     e.Handled					= true;
      }
   }
}

}
