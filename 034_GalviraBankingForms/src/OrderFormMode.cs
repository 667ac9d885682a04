namespace Galvira.BankingForms
{
    /// <summary>
    /// Order form state, changes state of UI input widgets in ViewOrder
    /// and behavior of BankingPanel in OrderPanel.
    /// </summary>
    public enum OrderFormMode
    {
        /// <summary>
        /// Null is the unset value; a form must not be shown in this mode.
        /// </summary>
        Null,               // illegal / not set
        NewOrder,           // sets UI fields to editable + defaults
        ConfirmOrder,       // sets UI fields to read-only
        ShowOrder,          // sets UI fields to read-only
        EditOrder,          // sets UI fields to editable
        CancelOrder,        // sets UI fields to read-only
        /// <summary>
        /// Set once the form is closed; no further state changes follow.
        /// </summary>
        Disposed,
        QuickOrder,         // tries to take errorless quick action 
    }
}
