using Galvira.Forms;
using Galvira.Swat;

namespace Galvira.StartForms
{
    //----------------------------------------------------------------------------
	///
	/// <summary>
	/// Start wallet selection window.
	/// </summary>
	//----------------------------------------------------------------------------

    public interface IStartMainWindow : IFormHost, IFormMessageBox
    {
        //
        // This method adopts a wallet file if it has not been adopted, and selects it 
        // in the wallet selector list.
        //

        void SelectWallet(WalletInfo aWalletInfo);

        //
        // Open "Selected" wallet, close this form
        //

        void ShowMainWindow(WalletInfo aWalletInfo);
    }
}
