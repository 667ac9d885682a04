/*
 * Builds the context menu for the home account list and provides two helpers that read an account
 * or group choice from the selection. ContextMenuHome adds its items in a fixed order with
 * dividers, passing the main window as the owner host. GetChoice accepts only a single selected
 * AcctChoice. GetGroup builds on GetChoice and returns either the selected group or the one group
 * shared by all accounts of the choice. The menu items shown here open the account list editor,
 * show an account's balance, or copy an account's BIC to the clipboard.
 */
using System.Linq;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinBanks;
using Galvira.FinModel;

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// The constructor sets both the item order and the divider grouping. All items share the main
    /// window as their owner.
    /// </summary>
    public class ContextMenuHome : ContextMenu
    {
        //
        // Private constants
        //

        private const string MENUID = "ContextMenuHome";

        //
        // Constructor
        //

        public ContextMenuHome(IMainWindow aMainWindow)
            : base(MENUID, aMainWindow)
        {
            // Home menu items
            AddMenuItem(new ContextMenuItemHomeCopyIBAN(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeCopyBIC(aMainWindow));
            AddDivider();
            AddMenuItem(new ContextMenuItemHomeRefresh(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeReplenish(aMainWindow));
            AddDivider();
            AddMenuItem(new ContextMenuItemHomeInfo(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeDetails(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeSettings(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeBalance(aMainWindow));
            AddDivider();
            AddMenuItem(new ContextMenuItemHomeGroupAdd(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeGroupEdit(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeGroupBreak(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeGroupCollapse(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeGroupExpand(aMainWindow));
            AddDivider();
            AddMenuItem(new ContextMenuItemHomeAccountList(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeHide(aMainWindow));
            AddMenuItem(new ContextMenuItemHomeDelete(aMainWindow));
        }

        // Get a valid acct choice from the selected items

        internal static AcctChoice GetChoice(ModelObjectList vSelectedItems)
        {
            // A null selection, an empty selection or a selection of more than one item gives no
            // choice.
            if ((vSelectedItems == null) ||
                (vSelectedItems.Count != 1))
            {
                return null;
            }
            // If the single selected item is not an AcctChoice, "as" yields null.
            return vSelectedItems[0] as AcctChoice;
        }

        // Get a group; either passed directly or from a selected account

        internal static AcctGroup GetGroup(ModelObjectList vSelectedItems)
        {
            // Stays null unless a group is found. For example, accounts A and B both in group G
            // give G. If A is in G and B is in H, the result is null. If the first account has no
            // group, the result is null without the loop running.
            AcctGroup vGroup = null;
            AcctChoice vChoice = GetChoice(vSelectedItems);
            if (vChoice != null)
            {
                // A choice of type Group is returned directly, cast to AcctGroup.
                if (vChoice.ChoiceType == AcctChoiceType.Group)
                {
                    // This is a group
                    vGroup = (AcctGroup)vChoice;
                }
                else
                {
                    // We have accts selected
                    Acct[] vAccts = vChoice.GetAccts();
                    // A null or empty account array leaves the result null.
                    if ((vAccts != null) && (vAccts.Length > 0))
                    {
                        vGroup = vAccts[0].Group;
                        if (vGroup != null)
                        {
                            // Starts at index 1 because the group of index 0 is the one being
                            // compared against. The first mismatch clears the result and stops the
                            // loop.
                            for (int vI = 1; vI < vAccts.Length; ++vI)
                            {
                                if (vAccts[vI].Group != vGroup)
                                {
                                    vGroup = null;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return vGroup;
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Opens the account list editor of the main window. It is always enabled and has a region-list
    /// shortcut key.
    /// </summary>
    public class ContextMenuItemHomeAccountList : ContextMenuItem
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemHomeAccountList";

        //
        // Constructor
        //

        public ContextMenuItemHomeAccountList(IMainWindow aMainWindow)
            : base(MENUITEMID, aMainWindow)
        {
            Name = Txt.Get("ContextMenuItemHomeAccountList_Caption");
            IconName = "ToolAcctsSort";
            OpensDialog = true;
            ShortcutKeys = Forms.CommandShortcutKey.RegionList;
            // Enabled once in the constructor, because OnRefreshEnabledState below never changes
            // the state.
            SetEnabled(true);
        }

        //
        // Implementation
        //

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // Do nothing; always enabled
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Does nothing while Banking.InProgress reports true for the owner host.
            if (Banking.InProgress(OwnerFormHost))
            {
                return;
            }

            ((IMainWindow)OwnerFormHost).CommandEditAcctList();
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows the balance form for one account. There is no enable override, so the generic base
    /// decides when it is enabled.
    /// </summary>
    public class ContextMenuItemHomeBalance : ContextMenuItemGenericBase<Acct>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemHomeBalance";

        //
        // Constructor
        //

        public ContextMenuItemHomeBalance(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemHomeBalance_Title");
            OpensDialog = true;
        }

        //
        // Implementation
        //

        protected override void OnActivated(Acct aObject)
        {
            // Does nothing while a banking operation is in progress for the owner host.
            if (Banking.InProgress(OwnerFormHost))
            {
                return;
            }

            Payments payments = new Payments((IBankingFormHost)OwnerFormHost);
            // The balance form opens in FormMode.Load for the account.
            payments.ShowAcctBalance(aObject, Forms.FormMode.Load);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Copies an account's BIC to the clipboard and reports the result.
    /// </summary>
    public class ContextMenuItemHomeCopyBIC : ContextMenuItemGenericBase<Acct>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemHomeCopyBIC";

        //
        // Constructor
        //

        public ContextMenuItemHomeCopyBIC(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            IconName = "ToolCopy";
            Name = Txt.Get("ContextMenuItemHomeCopyBIC_Caption");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(Acct aObject)
        {
            // A null or empty BIC disables the item.
            return !string.IsNullOrEmpty(aObject.BIC);
        }

        protected override void OnActivated(Acct aObject)
        {
            // The info message, which includes the copied BIC, is shown only when
            // Clipboard.SetText returns true. If the copy fails, nothing is shown.
            if (App.Singleton.Clipboard.SetText(aObject.BIC))
            {
                OwnerFormHost.ShowInfo(
                    null,
                    Txt.Format("ContextMenuItemHomeCopyBIC_CopiedToClipboard", aObject.BIC),
                    null);
            }
        }
    }
}
