using System;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Type enum for picker items in ContactPickerDialog;
    /// determines action and effect of item.
    /// </summary>
    public enum PayeePickerItemType
    {
        Unknown,
        PayeeObject,
        ActionClipboard,
        ActionAddPayee
    }
}
