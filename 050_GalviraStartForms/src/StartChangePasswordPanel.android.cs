namespace Galvira.StartForms;

using System;
using Galvira.Cloud;
using Galvira.Forms;

/// <summary>
/// Android implementation of the change password form.
/// </summary>
public class StartChangePasswordPanelImpl : StartChangePasswordPanel
	{
	/// <summary>
	/// Create a new panel to change passwords.
	/// </summary>
	/// <param name="aWalletManager">The wallet manager.</param>
	public StartChangePasswordPanelImpl(WalletManager aWalletManager) : base(aWalletManager)
		{
		// We need to make sure the dialog is injected upfront,
		// because the generic implementation requires that all
		// derived instances have this forms implementation.
		Galvira.Biometric.TouchKeyAndroid.InstallTouchKeyImpl();
		}

	/// <summary>
	/// Overridden method to set the dialog parent in the TouchKey implementation before submitting the password.
	/// The method calls the base implementation of SubmitPassword with the provided object and submit action.
	/// </summary>
	/// <param name="aObject">The object to submit.</param>
	/// <param name="fnSubmit">The submit action.</param>
	protected override void SubmitPassword(object aObject, Action fnSubmit)
		{
		// The parent must be set before the base submit runs, so any biometric dialog raised while
		// saving the new password attaches to this panel's current Fragment rather than an earlier
		// one.
		Galvira.Biometric.TouchKeyAndroid.SetTouchKeyImplParent(Fragment);
		base.SubmitPassword(aObject, fnSubmit);
		}
	}
