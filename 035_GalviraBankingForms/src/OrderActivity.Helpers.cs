/*
 * Reports whether an order form starts enabled: only in NewOrder or EditOrder mode.
 */
namespace Galvira.BankingForms
{
    public static class FormOrderActivityStateHelpers
    {
        public static bool IsFormEnabledOnStartUp(OrderFormMode nMode)
        {
            return nMode == OrderFormMode.NewOrder || nMode == OrderFormMode.EditOrder;
        }
    }
}
