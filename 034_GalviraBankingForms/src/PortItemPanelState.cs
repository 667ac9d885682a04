namespace Galvira.BankingForms
{
    /// <summary>
    /// Transfer panel state, states correspond to command modes.
    /// </summary>
    public enum PortItemPanelState
    {
        /// <summary>
        /// States match the command modes of the panel.
        /// </summary>
        Online,     // state of panel without edit controls; online send/receive
        Offline,    // state of panel with edit controls; offline edit
        NewItem     // initial state of panel with edit controls; object created offline
    }
}
