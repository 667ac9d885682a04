/*
 * Opens a wallet. It shows a please-wait prompt, builds the Model on the calling thread and
 * creates the ModelSession on a worker task. It then returns to the captured context to hide the
 * prompt and either pass a new BankingMainWindowController to aOnCompletion or show an error.
 */
using System;
using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.Mac;
using ObjCRuntime;
using CoreGraphics;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using System.Threading.Tasks;
using System.Threading;
using Galvira.Swat;

namespace Galvira.MacBackingShared
{
    public static class MainController
    {
		public static void Create(NSWindow aParentWindow, WalletInfo aWalletInfo, Action<NSWindowController> aOnCompletion)
		{
			NSAlert aAlert = null;
			FormHostHelper.ShowPrompt(aParentWindow, ref aAlert, aWalletInfo.WalletName, Txt.Get("MainController_PleaseWait"));

			// Captured before Task.Run because the worker needs it to get back to the caller's
			// thread, so Create has to run where Current is set.
			SynchronizationContext aContext = SynchronizationContext.Current;

			Model aModel = new Model(aWalletInfo.WalletFile, aWalletInfo.TouchKeyName, ModelFlags.None, false);
			Task.Run(() =>
			{
				bool fSuccess = false;
				try
				{
					ModelSession.Create(aModel);
					fSuccess = true;
				}
				catch (Exception aException)
				{
					App.Singleton.Logging.Exception(aException);
				}

				aContext.Send((object o) => {
					if (fSuccess)
					{
						FormHostHelper.HidePrompt(ref aAlert);

						BankingMainWindowController aWindowController = new BankingMainWindowController();
						aOnCompletion?.Invoke(aWindowController);
					}
					else
					{
						// On failure, any session that was set up is disposed and aOnCompletion is
						// not called.
						if (ModelSession.Singleton != null)
						{
							ModelSession.Singleton.Dispose();
						}

						FormHostHelper.HidePrompt(ref aAlert);
						MsgBox.ShowError(Txt.Get("MainController_CannotOpenWallet"));
					}

				}, null);

			});
		}
	}
}
