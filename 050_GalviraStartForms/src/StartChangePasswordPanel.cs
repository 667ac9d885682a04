using System;
using Galvira.Forms;
using Galvira.Swat;

namespace Galvira.StartForms
{
	/// <summary>
	/// Form to change the password of a wallet (a WalletInfo): the current password opens the
	/// wallet, the new one (given twice, rated by the wallet manager) replaces it.
	/// </summary>
	public class StartChangePasswordPanel : FormPanelImpl
	{
		private FormPasswordComponent m_aOldPasswordComponent;
		private FormPasswordComponent m_aNewPasswordComponent;
		private FormPasswordComponent m_aConfirmPasswordComponent;

		public StartChangePasswordPanel(WalletManager aWalletManager)
		{
			// The wallet manager's password rating is static; the argument is what the callers pass.
		}

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("StartChangePasswordPanel_Title");
			m_aOldPasswordComponent = AddPasswordComponent(Txt.Get("StartChangePasswordPanel_OldPassword"));
			m_aOldPasswordComponent.Mandatory = true;
			m_aNewPasswordComponent = AddPasswordComponent(Txt.Get("StartChangePasswordPanel_NewPassword"));
			m_aNewPasswordComponent.Mandatory = true;
			m_aConfirmPasswordComponent = AddPasswordComponent(Txt.Get("StartChangePasswordPanel_ConfirmPassword"));
			m_aConfirmPasswordComponent.Mandatory = true;
		}

		protected override string OnFormValidate(object aObject)
		{
			if (m_aNewPasswordComponent.Text != m_aConfirmPasswordComponent.Text)
			{
				return Txt.Get("StartBasePanel_PasswordMismatch");
			}

			string sRatingText, sRatingMessage;
			WalletPasswordRating nRating = WalletManager.GetPasswordRating(m_aNewPasswordComponent.Text, out sRatingText, out sRatingMessage);
			return (nRating == WalletPasswordRating.NotAcceptable) ? (sRatingMessage ?? sRatingText) : null;
		}

		protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
		{
			SubmitPassword(aObject, fnCloseForm);
		}

		/// <summary>
		/// Opens the wallet with the current password and sets the new one; fnSubmit closes the
		/// form when that worked, else the form stays with the reason shown.
		/// </summary>
		protected virtual void SubmitPassword(object aObject, Action fnSubmit)
		{
			WalletInfo aWallet = (WalletInfo)aObject;

			SubFileSystem.SubFileResult nResult = aWallet.Open(m_aOldPasswordComponent.Text);
			if (nResult != SubFileSystem.SubFileResult.Success)
			{
				ShowAlert(aWallet.WalletName, aWallet.GetErrorMessage(nResult), null);
				return;
			}

			if (!aWallet.ChangePasswordAndClose(m_aNewPasswordComponent.Text))
			{
				ShowAlert(aWallet.WalletName, Txt.Get("StartChangePasswordPanel_Failed"), null);
				return;
			}

			fnSubmit();
		}
	}
}
