using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Host for banking forms; it adds order forms and docket windows to the general form host and
    /// message box.
    /// </summary>
    public interface IBankingFormHost : IFormHost, IFormMessageBox
    {
        /// <summary>
        /// Show order form of given kind.
        /// </summary>
        /// <param name="aForm">Requesting form.</param>
        /// <param name="aOrder">Order object to be inserted in form components.</param>
        /// <param name="nOrderType">Kind of order form.</param>
        /// <param name="nInitialState">Initial mode of the order form.</param>
        void ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState);

        /// <summary>
        /// Create new docket window.
        /// </summary>
        /// <param name="sCaption">Caption for docket window.</param>
        /// <param name="fModal">Window is modal so closing it will return OK or Cancel.</param>
        IOnlineDocket CreateDocket(string sCaption, bool fModal);
    }
}
