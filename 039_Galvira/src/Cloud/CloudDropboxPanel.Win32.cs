using System.Security.Cryptography;

using System.Windows.Forms;

using static Galvira.Crypto.DigestUtility;
using Galvira.SubFS;
using Galvira.Interweb;
using Galvira.AppBase;
using Galvira.Json;


namespace Galvira.Cloud
{
///////////////////////////////////////////////////////////////////////////
//
// CloudDropboxPanelImpl
//
public class CloudDropboxPanelImpl : CloudDropboxPanel
{
public CloudDropboxPanelImpl(WalletManager aWalletManager) : base(aWalletManager) {
  }

protected override void
OnStartAuthorization(string sAuthURL, string sRedirectURL)
  {
  // Stays false unless the redirect callback runs and FinishAuthorization returns true, so closing
  // the window by hand leaves the panel open.
  bool fClose = false;

  var aBrowserWindow = new OAuthBrowserWindow(sAuthURL, sRedirectURL,
    (string sFinishURL) =>
    {
    fClose = FinishAuthorization(sFinishURL);
    });

  // Show it modal so it behaves at least a little bit like the other alert 
  // panels (modal in the way that the Show function blocks).

  aBrowserWindow.Owner = FormWindow;
  // Blocks until the browser window closes; the callback has already set fClose by then.
  aBrowserWindow.ShowDialog();

  if (fClose)
    {
    // Runs only after the dialog returns, so the panel never closes while the browser is still
    // showing.
    FormSubmit(false);
    }
  }
}
}
