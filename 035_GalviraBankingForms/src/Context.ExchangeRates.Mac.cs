/*
 * Builds the context menu for the exchange-rate list with an edit item and a delete item. Both
 * refuse rates whose Fixed flag is set: delete is disabled if any selected rate is fixed, and edit
 * is disabled for a fixed or non-ExchangeRate object. The actual work is passed to Payments
 * methods, using the object supplied by the ContextMenuItemEdit and ContextMenuItemDelete bases.
 */
using System.Linq;
using Galvira.BankingForms;
using Galvira.FinModel;

// ====
namespace Galvira.BankingForms
{
    public class ContextMenuExchangeRates : ContextMenu
    {
        //
        // Private constants
        //

        private const string MENUID = "ContextMenuExchangeRates";

        //
        // Constructor
        //

        public ContextMenuExchangeRates(IBankingFormHost aOwnerFormHost)
            : base(MENUID, aOwnerFormHost)
        {
            AddMenuItem(new ContextMenuItemExchangeRatesEdit(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemExchangeRatesDelete(aOwnerFormHost));
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Deletes the selected exchange rates in one call, unless any of them is fixed.
    /// </summary>
    public class ContextMenuItemExchangeRatesDelete : ContextMenuItemDelete
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemExchangeRatesDelete";

        //
        // Constructor
        //

        public ContextMenuItemExchangeRatesDelete(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
        }

        //
        // Implementation
        //

        protected override bool OnEnableDelete(ModelObjectList vSelectedItems)
        {
            // Cannot delete currencies that came from the bank
            foreach (ExchangeRate vExchangeRate in vSelectedItems)
            {
                // A single fixed rate disables deletion for the whole selection. For example,
                // three rates with only the second one fixed return false when the loop reaches
                // the second rate. An empty selection never enters the loop and returns true.
                if (vExchangeRate.Fixed)
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            // The whole selection goes to DeleteExchangeRates in one call, with null as the last
            // argument.
            aPayments.DeleteExchangeRates(vSelectedItems, null);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Opens one non-fixed exchange rate in FormMode.Edit.
    /// </summary>
    public class ContextMenuItemExchangeRatesEdit : ContextMenuItemEdit
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemExchangeRatesEdit";

        //
        // Constructor
        //

        public ContextMenuItemExchangeRatesEdit(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
        }

        //
        // Implementation
        //

        protected override bool OnEnableEdit(ModelObject aObject)
        {
            // Cannot edit currencies that came from the bank
            ExchangeRate vExchangeRate = aObject as ExchangeRate;
            // An object that is not an ExchangeRate gives null through "as", so this returns false
            // instead of throwing.
            return ((vExchangeRate != null) && !vExchangeRate.Fixed);
        }

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            // The rate is opened in Edit mode.
            aPayments.ShowExchangeRate(aObject as ExchangeRate, Forms.FormMode.Edit);
        }
    }
}
