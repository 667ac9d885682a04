/*
 * Context-menu items that act on the standing orders selected in a list. Each item sets its
 * caption and icon in its constructor, uses OnRefreshEnabledState to enable or disable itself for
 * the current selection, and does its work in OnActivated. Most items repeat their enable test in
 * OnActivated and then hand the selected order to a new Payments object built from the owner form
 * host. Reject and Schedule are different: they act on every selected object without testing it
 * again. Modify, Remitt and Setup only enable for a single selected order, while the other items
 * take the whole selection.
 */
using Galvira.BankingForms;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.Sepa;

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Runs payments for the selected standing orders in one bulk call, if AcctStos.CanMakePaymts
    /// accepts the whole selection.
    /// </summary>
    public class ContextMenuItemAcctStoMakePayment : ContextMenuItemAcctStoBase
    {
        //
        // Private constants
        //

        private const string MENUITEMID = "ContextMenuItemAcctStoMakePayment";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoMakePayment(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            IconName = "ToolMagicOrder";
            Name = Txt.Get("ContextMenuItemAcctStoMakePayment_Title");
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // The enable state comes from AcctStos.CanMakePaymts, which is given the full
            // selection rather than a single item.
            SetEnabled(AcctStos.CanMakePaymts(vSelectedItems));
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Repeats the enable test, so nothing runs unless the selection still passes it when
            // the item is activated.
            if (AcctStos.CanMakePaymts(vSelectedItems))
            {
                // A new Payments object is built for each activation. The cast throws if
                // OwnerFormHost is not an IBankingFormHost.
                Payments payments = new Payments((IBankingFormHost)OwnerFormHost);
                // The whole selection goes to BulkMakePaymts in one call, not one call per order.
                payments.BulkMakePaymts(vSelectedItems);
            }
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Opens the modify dialog for one standing order that the bank already holds, as tested by
    /// _IsBankSto.
    /// </summary>
    public class ContextMenuItemAcctStoModify : ContextMenuItemAcctStoBase
    {
        //
        // Private constants
        //

        private const string MENUITEMID = "AcctStoModify";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoModify(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemAcctStoModify_Title");
            OpensDialog = true;
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            bool vEnabled = false;
            // Only a selection of exactly one item can enable this entry; an empty or multiple
            // selection leaves vEnabled false.
            if (vSelectedItems.Count == 1)
            {
                // If the item is not an AcctSto, "as" yields null, and _IsBankSto returns false
                // for null, so the entry stays disabled.
                vEnabled = _IsBankSto(vSelectedItems[0] as AcctSto);
            }
            SetEnabled(vEnabled);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Does nothing while Banking.InProgress reports true for the owner host, even if the
            // item is enabled.
            if (Banking.InProgress(OwnerFormHost))
            {
                return;
            }
            if (vSelectedItems.Count == 1)
            {
                Payments payments = new Payments((IBankingFormHost)OwnerFormHost);
                // Display the payment in the context of the acct sto
                AcctSto vAcctSto = vSelectedItems[0] as AcctSto;
                // Applies the same predicate as the enable state before any dialog is opened.
                if (_IsBankSto(vAcctSto))
                {
                    payments.ModifyStandingOrder(vAcctSto);
                }
            }
        }

        /// <summary>
        /// True only for a confirmed order of class Normal10 on an online account. For example, a
        /// confirmed Normal10 order on an account whose IsOnlineAccount is true gives true. The
        /// same order in any other state, or on an account with no Acct, gives false. The null
        /// checks come before the member access, so a null order or null account returns false
        /// instead of throwing.
        /// </summary>
        private static bool _IsBankSto(AcctSto aAcctSto)
        {
            return ((aAcctSto != null) &&
                (aAcctSto.Acct != null) &&
                (aAcctSto.Acct.IsOnlineAccount) &&
                (aAcctSto.State == AcctStoState.Confirmed) &&
                (aAcctSto.Class == PaymtClass.Normal10));
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Calls RejectAutoSto on each selected standing order.
    /// </summary>
    public class ContextMenuItemAcctStoReject : ContextMenuItemAcctStoBase
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemAcctStoReject";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoReject(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemAcctStoReject_Title");
            IconName = "ToolPaymtNak";
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // The enable state comes from the base's AreAllSameState, tested against
            // AcctStoState.Rejected. OnActivated does not repeat this test.
            SetEnabled(AreAllSameState(vSelectedItems, AcctStoState.Rejected));
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Each selected object is converted with "as AcctSto" and used at once, so the
            // selection must contain only AcctSto objects.
            ModelObjectList.ForEach(vSelectedItems, delegate(ModelObject aObject)
            {
                (aObject as AcctSto).RejectAutoSto();
            });
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Starts a one-time SEPA transfer based on a single selected local debit standing order.
    /// </summary>
    public class ContextMenuItemAcctStoRemitt : ContextMenuItemAcctStoBase
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemAcctStoRemitt";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoRemitt(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            IconName = "Remitt";
            // The caption comes from the outbox order-type text for AcctSto, not from a Txt key.
            Name = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.AcctSto);
            OpensDialog = true;
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            SetEnabled(_CanCreateRemitt(vSelectedItems));
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Repeats _CanCreateRemitt, so [0] is known to exist and to be an AcctSto before it is
            // used.
            if (_CanCreateRemitt(vSelectedItems))
            {
                AcctSto vAcctSto = vSelectedItems[0] as AcctSto;

                // Create a draft for a new one time transfer
                AcctPaymt vAcctPaymt = vAcctSto.CreatePaymt(true);

                Payments payments = new Payments((IBankingFormHost)OwnerFormHost);
                // The draft payment opens in the SEPA transfer form in ConfirmOrder mode.
                payments.NewSepaRemitt(vAcctPaymt, OrderFormMode.ConfirmOrder);
            }
        }

        /// <summary>
        /// Returns false for a null selection, a selection whose count is not 1, or an item that is
        /// not an AcctSto. Otherwise it returns Debit &amp;&amp; IsLocal. For example, one local
        /// debit order gives true, and one local credit order gives false.
        /// </summary>
        private static bool _CanCreateRemitt(ModelObjectList vSelectedItems)
        {
            if ((vSelectedItems != null) &&
                (vSelectedItems.Count == 1))
            {
                AcctSto vAcctSto = vSelectedItems[0] as AcctSto;
                if (vAcctSto != null)
                {
                    return (vAcctSto.Debit && vAcctSto.IsLocal);
                }
            }
            return false;
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Calls BumpSchedule on each selected standing order.
    /// </summary>
    public class ContextMenuItemAcctStoSchedule : ContextMenuItemAcctStoBase
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemAcctStoSchedule";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoSchedule(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemAcctStoSchedule_Title");
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // The enable state comes from the base's AreAllSameState, tested against
            // AcctStoState.Valid. Activation does not check again.
            SetEnabled(AreAllSameState(vSelectedItems, AcctStoState.Valid));
        }

        public override void OnActivated(ModelObjectList vList)
        {
            // foreach casts each element to AcctSto, so any other object type in the list throws
            // InvalidCastException.
            foreach (AcctSto vAcctSto in vList)
            {
                vAcctSto.BumpSchedule();
            }
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Opens the standing-order setup form for a single selected local debit standing order.
    /// </summary>
    public class ContextMenuItemAcctStoSetup : ContextMenuItemAcctStoBase
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemAcctStoSetup";

        //
        // Constructor
        //

        public ContextMenuItemAcctStoSetup(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            IconName = "RemittSto";
            Name = Txt.Get("ContextMenuItemAcctStoSetup_Title");
            OpensDialog = true;
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            SetEnabled(_CanCreateSto(vSelectedItems));
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            if (_CanCreateSto(vSelectedItems))
            {
                AcctSto vAcctSto = vSelectedItems[0] as AcctSto;

                Payments payments = new Payments((IBankingFormHost)OwnerFormHost);
                // The selected order is passed directly to SetupStandingOrder in ConfirmOrder
                // mode; no draft copy is made first.
                payments.SetupStandingOrder(vAcctSto, OrderFormMode.ConfirmOrder);
            }
        }

        /// <summary>
        /// Applies the same test as _CanCreateRemitt, so Setup and Remitt are enabled for exactly
        /// the same selections.
        /// </summary>
        private static bool _CanCreateSto(ModelObjectList vSelectedItems)
        {
            if ((vSelectedItems != null) &&
                (vSelectedItems.Count == 1))
            {
                AcctSto vAcctSto = vSelectedItems[0] as AcctSto;
                if (vAcctSto != null)
                {
                    return (vAcctSto.Debit && vAcctSto.IsLocal);
                }
            }
            return false;
        }
    }
}
