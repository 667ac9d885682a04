/*
 * Builds the context menu for online banking contacts and defines one menu item per contact
 * operation. ContextMenuContacts adds the items in a fixed order, separated into groups by
 * dividers. It adds the PIN-revoke item only on the Mac platform, and the contact import/export
 * group only when ModelOEM.NoEBICS is false. Most items derive from ContextMenuItemGenericBase<T>.
 * They override OnGetEnabledState for a typed contact (OnlineContact, OnlineContactFinTS or
 * IOnlineContactExternal), usually by reading one capability flag, and override OnActivated to
 * pass that contact to a panel, Banking, KeyManagement or a confirm dialog. Edit and Delete
 * instead derive from ContextMenuItemEdit and ContextMenuItemDelete and receive a Payments object
 * from those bases.
 */
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinBanks;
using Galvira.FinModel;

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// The constructor fixes the item order, which is also the display order. All items share the
    /// owner form host passed in here.
    /// </summary>
    public class ContextMenuContacts : ContextMenu
    {
        //
        // Private constants
        //

        private const string MENUID = "ContextMenuContacts";

        //
        // Constructor
        //

        public ContextMenuContacts(IBankingFormHost aOwnerFormHost)
            : base(MENUID, aOwnerFormHost)
        {
            // Standard Database and Contacts menu items
            AddMenuItem(new ContextMenuItemContactsEdit(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsDelete(aOwnerFormHost));
            // The dividers split the menu into groups: editing, sync and initialisation, PIN and
            // TAN, password and keys, and external contacts.
            AddDivider();
            AddMenuItem(new ContextMenuItemContactsSync(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsInit(aOwnerFormHost));
            AddDivider();
            AddMenuItem(new ContextMenuItemContactsChangePin(aOwnerFormHost));
            // The PIN-revoke item exists only when App.Singleton reports the Mac platform. On
            // other platforms it is never added, so it is never enabled.
            if (App.Singleton.IsPlatform(AppPlatform.Mac))
            {
                AddMenuItem(new ContextMenuItemContactRevokePin(aOwnerFormHost));
            }
            AddMenuItem(new ContextMenuItemContactTanGenerator(aOwnerFormHost));
            AddDivider();
            AddMenuItem(new ContextMenuItemContactsChangePassword(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsCreateIniLetter(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsInternalizeKey(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsExternalizeKey(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsKeyBlock(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsKeyChange(aOwnerFormHost));
            AddMenuItem(new ContextMenuItemContactsKeyUpgrade(aOwnerFormHost));
            // The externalize, internalize and export items are added, together with their leading
            // divider, only when ModelOEM.NoEBICS is false.
            if (!ModelOEM.NoEBICS)
            {
                AddDivider();
                AddMenuItem(new ContextMenuItemContactsExternalizeContact(aOwnerFormHost));
                AddMenuItem(new ContextMenuItemContactsInternalizeContact(aOwnerFormHost));
                AddMenuItem(new ContextMenuItemContactsExportContact(aOwnerFormHost));
            }
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Changes a contact's password through ContactChangePasswordPanel. The caption is taken from
    /// that panel's Caption.
    /// </summary>
    public class ContextMenuItemContactsChangePassword : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsChangePassword";

        //
        // Constructor
        //

        public ContextMenuItemContactsChangePassword(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = ContactChangePasswordPanel.Caption;
            OpensDialog = true;
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            // Enabled exactly when the contact reports CanChangePassword.
            return aObject.CanChangePassword;
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            // The panel receives the untyped OwnerFormHost; no cast to IBankingFormHost is needed
            // here.
            ContactChangePasswordPanel.ChangePassword(OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Changes the PIN of a contact. The generic parameter restricts it to OnlineContactFinTS
    /// contacts.
    /// </summary>
    public class ContextMenuItemContactsChangePin : ContextMenuItemGenericBase<OnlineContactFinTS>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsChangePin";

        //
        // Constructor
        //

        public ContextMenuItemContactsChangePin(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactChangePin_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContactFinTS aObject)
        {
            // Enabled exactly when the FinTS contact reports SupportsChangePin.
            return aObject.SupportsChangePin;
        }

        protected override void OnActivated(OnlineContactFinTS aObject)
        {
            // Tests SupportsChangePin again at activation, so Banking.ChangePin is never called
            // for a contact without PIN change support.
            if (aObject.SupportsChangePin)
            {
                // The cast throws if OwnerFormHost is not an IBankingFormHost.
                Banking.ChangePin((IBankingFormHost)OwnerFormHost, aObject);
            }
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows the INI letter for a contact that reports CanCreateIniLetter.
    /// </summary>
    public class ContextMenuItemContactsCreateIniLetter : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsCreateIniLetter";

        //
        // Constructor
        //

        public ContextMenuItemContactsCreateIniLetter(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactCreateIniLetter_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            return aObject.CanCreateIniLetter;
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            // Banking.ShowIniLetter receives the untyped owner host and the contact.
            Banking.ShowIniLetter(OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Deletes a contact. It is enabled only when exactly one item is selected.
    /// </summary>
    public class ContextMenuItemContactsDelete : ContextMenuItemDelete
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsDelete";

        //
        // Constructor
        //

        public ContextMenuItemContactsDelete(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
        }

        //
        // Implementation
        //

        protected override bool OnEnableDelete(ModelObjectList vSelectedItems)
        {
            // Any count other than 1, including an empty selection, disables deletion.
            return (vSelectedItems.Count == 1);
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            // Only the first selected item is deleted. It is converted with "as OnlineContact",
            // and null is passed as the last argument to DeleteContact.
            aPayments.DeleteContact(vSelectedItems[0] as OnlineContact, null);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows the selected contact in ContactPanel, using the Payments object supplied by the
    /// ContextMenuItemEdit base.
    /// </summary>
    public class ContextMenuItemContactsEdit : ContextMenuItemEdit
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsEdit";

        //
        // Constructor
        //

        public ContextMenuItemContactsEdit(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
        }

        //
        // Implementation
        //

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            // The contact opens in FormMode.Read, so the Edit item shows the contact's details
            // rather than opening an editable form. The aPayments argument is not used.
            ContactPanel.ShowContact((IBankingFormHost)OwnerFormHost, aObject as OnlineContact, Forms.FormMode.Read);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Export item for external contacts. Its enable test is IsExternalizable, the same test as the
    /// externalize item.
    /// </summary>
    public class ContextMenuItemContactsExportContact : ContextMenuItemGenericBase<IOnlineContactExternal>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsExportContact";

        //
        // Constructor
        //

        public ContextMenuItemContactsExportContact(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactExportContact_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(IOnlineContactExternal aObject)
        {
            // Enabled exactly when the contact reports IsExternalizable.
            return aObject.IsExternalizable;
        }

        protected override void OnActivated(IOnlineContactExternal aObject)
        {
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Externalizes a contact after the user confirms. Enabled when the contact is externalizable.
    /// </summary>
    public class ContextMenuItemContactsExternalizeContact : ContextMenuItemGenericBase<IOnlineContactExternal>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsExternalizeContact";

        //
        // Constructor
        //

        public ContextMenuItemContactsExternalizeContact(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactExternalizeContact_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(IOnlineContactExternal aObject)
        {
            return aObject.IsExternalizable;
        }

        protected override void OnActivated(IOnlineContactExternal aObject)
        {
            // The confirm dialog uses the contact's ToString as its title and a Txt message. The
            // anonymous delegate that calls Externalize is passed as the confirm action, and null
            // is passed for the other action.
            OwnerFormHost.ShowConfirm(
                aObject.ToString(),
                Txt.Get("ContextMenuItemContactExternalizeContact_ConfirmExternalize"),
                delegate()
                {
                    aObject.Externalize();
                },
                null);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Exports a contact's key file through ContactExternalizeKeyFilePanel. Enabled by
    /// CanExternalizeKeyFile.
    /// </summary>
    public class ContextMenuItemContactsExternalizeKey : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsExternalizeKey";

        //
        // Constructor
        //

        public ContextMenuItemContactsExternalizeKey(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = ContactExternalizeKeyFilePanel.Caption;
            OpensDialog = true;
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            return aObject.CanExternalizeKeyFile;
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            // The panel receives the untyped owner host and the contact.
            ContactExternalizeKeyFilePanel.ExternalizeKeyFile(OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Initializes a contact through Banking.Initialize. Enabled when the contact reports
    /// CanInitialize.
    /// </summary>
    public class ContextMenuItemContactsInit : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsInit";

        //
        // Constructor
        //

        public ContextMenuItemContactsInit(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactInit_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            return aObject.CanInitialize;
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            // The cast throws if OwnerFormHost is not an IBankingFormHost.
            Banking.Initialize((IBankingFormHost)OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Internalizes an external contact after the user confirms. It is the counterpart of the
    /// externalize item.
    /// </summary>
    public class ContextMenuItemContactsInternalizeContact : ContextMenuItemGenericBase<IOnlineContactExternal>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsInternalizeContact";

        //
        // Constructor
        //

        public ContextMenuItemContactsInternalizeContact(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactInternalizeContact_Title");
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(IOnlineContactExternal aObject)
        {
            // Enabled by IsExternal, not by IsExternalizable, so only contacts that are currently
            // external can be internalized.
            return aObject.IsExternal;
        }

        protected override void OnActivated(IOnlineContactExternal aObject)
        {
            // Follows the same confirm pattern as externalize: the delegate calling Internalize is
            // passed as the confirm action, and null is passed for the other action.
            OwnerFormHost.ShowConfirm(
                aObject.ToString(),
                Txt.Get("ContextMenuItemContactInternalizeContact_ConfirmInternalize"),
                delegate()
                {
                    aObject.Internalize();
                },
                null);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Imports a key file into a contact through ContactInternalizeKeyFilePanel. Enabled by
    /// CanInternalizeKeyFile.
    /// </summary>
    public class ContextMenuItemContactsInternalizeKey : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsInternalizeKey";

        //
        // Constructor
        //

        public ContextMenuItemContactsInternalizeKey(Forms.IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = ContactInternalizeKeyFilePanel.Caption;
            OpensDialog = true;
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            return aObject.CanInternalizeKeyFile;
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            ContactInternalizeKeyFilePanel.InternalizeKeyFile(OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Blocks a contact's key through KeyManagement.KeyBlock.
    /// </summary>
    public class ContextMenuItemContactsKeyBlock : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsKeyBlock";

        //
        // Constructor
        //

        public ContextMenuItemContactsKeyBlock(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            // Takes the caption from OnlineKeyManagementScript for the Block action, the same way
            // the Change and Upgrade items get theirs.
            Name = OnlineKeyManagementScript.GetKeyManagementCaption(OnlineKeyManagementAction.Block);
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            // Enabled only when the contact supports key management for
            // OnlineKeyManagementAction.Block.
            return aObject.SupportsKeyManagement(OnlineKeyManagementAction.Block);
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            KeyManagement.KeyBlock((IBankingFormHost)OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Changes a contact's key through KeyManagement.KeyChange. The caption and enable test both
    /// use OnlineKeyManagementAction.Change.
    /// </summary>
    public class ContextMenuItemContactsKeyChange : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsKeyChange";

        //
        // Constructor
        //

        public ContextMenuItemContactsKeyChange(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = OnlineKeyManagementScript.GetKeyManagementCaption(OnlineKeyManagementAction.Change);
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            // Enabled only when the contact supports key management for the Change action.
            return aObject.SupportsKeyManagement(OnlineKeyManagementAction.Change);
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            KeyManagement.KeyChange((IBankingFormHost)OwnerFormHost, aObject);
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Upgrades a contact's key through KeyManagement.KeyUpgrade. The caption and enable test both
    /// use OnlineKeyManagementAction.Upgrade.
    /// </summary>
    public class ContextMenuItemContactsKeyUpgrade : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsKeyUpgrade";

        //
        // Constructor
        //

        public ContextMenuItemContactsKeyUpgrade(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = OnlineKeyManagementScript.GetKeyManagementCaption(OnlineKeyManagementAction.Upgrade);
        }

        //
        // Implementation
        //

        protected override bool OnGetEnabledState(OnlineContact aObject)
        {
            return aObject.SupportsKeyManagement(OnlineKeyManagementAction.Upgrade);
        }

        protected override void OnActivated(OnlineContact aObject)
        {
            // Even when the item is enabled, activation does nothing for a contact whose Protocol
            // is FinTS.
            if (aObject.Protocol != OnlineContactProtocol.FinTS)
            {
                KeyManagement.KeyUpgrade((IBankingFormHost)OwnerFormHost, aObject);
            }
        }
    }
}

// ====
namespace Galvira.BankingForms
{
    /// <summary>
    /// Synchronises a contact through Banking.SyncContact. There is no OnGetEnabledState override,
    /// so its enable state is whatever the generic base uses by default.
    /// </summary>
    public class ContextMenuItemContactsSync : ContextMenuItemGenericBase<OnlineContact>
    {
        //
        // Public constants
        //

        public const string MENUITEMID = "ContextMenuItemContactsSync";

        //
        // Constructor
        //

        public ContextMenuItemContactsSync(IBankingFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            Name = Txt.Get("ContextMenuItemContactSync_Title");
        }

        //
        // Implementation
        //

        protected override void OnActivated(OnlineContact aObject)
        {
            // Passes false and null as the last two arguments to SyncContact.
            Banking.SyncContact((IBankingFormHost)OwnerFormHost, aObject, false, null);
        }
    }
}
