using Galvira.AppBase;
using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// An Command Context Menu Item. Items are menu entries, dividers and submenus.
    /// </summary>
    public abstract class BaseContextMenuItem
    {
        protected string m_sID;
        protected string m_sName;
        protected string m_sDescription;
        protected string m_sIconName;
        protected ObjectContextMenuItemKey m_nShortCutKeys;
        protected ItemType m_nType;
        private bool m_fEnabled;
        private bool m_fOpensDialog;

        public event EventHandler EnabledChanged;
        public event EventHandler NameChanged;
        public event EventHandler DescriptionChanged;
        public event EventHandler IconChanged;

        /// <summary>
        /// Items built with only an ID are plain entries. Divider and SubMenu items need the
        /// two-argument constructor.
        /// </summary>
        public BaseContextMenuItem(string sID)
        {
            Setup(sID, ItemType.Item);
        }

        public BaseContextMenuItem(string sID, ItemType nType)
        {
            Setup(sID, nType);
        }

        /// <summary>
        /// This only stores the ID and type. Name, icon and shortcut stay null or default until a
        /// subclass or caller sets them.
        /// </summary>
        protected void Setup(string sID, ItemType nType)
        {
            m_sID = sID;
            m_nType = nType;
        }

        /// <summary>
        /// The id of this menu, unique among all menus in the app.
        /// This implementation ID is used as a name that needs to be unchanged upon app/product upgrades. 
        /// </summary>
        public string ID
        {
            get
            {
                return m_sID;
            }
        }

        /// <summary>
        /// TRUE if the item will execute the UI, and FALSE (the default) if that's not the case.
        /// </summary>
        public bool OpensDialog
        {
            get
            {
                return m_fOpensDialog;
            }
            protected set
            {
                m_fOpensDialog = value;
            }
        }

        /// <summary>
        /// Optional name displayed
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                // Assigning the same name again raises no NameChanged event. The same rule applies
                // to Description, IconName and Enabled.
                if (value != m_sName)
                {
                    m_sName = value;
                    OnNameChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Description to show as hint (tooltip) for the action. If empty, don't show hint.
        /// </summary>
        public string Description
        {
            get
            {
                return m_sDescription;
            }
            set
            {
                if (value != m_sDescription)
                {
                    m_sDescription = value;
                    OnDescriptionChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Icon name displayed.
        /// </summary>
        public string IconName
        {
            get
            {
                return m_sIconName;
            }
            set
            {
                if (value != m_sIconName)
                {
                    m_sIconName = value;
                    OnIconChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Displayed keyboard shortcut
        /// </summary>
        public ObjectContextMenuItemKey ShortCutKeys
        {
            get
            {
                return m_nShortCutKeys;
            }
            // Changing the shortcut raises no event, so listeners won't see a new shortcut until
            // they read the value again.
            set
            {
                m_nShortCutKeys = value;
            }
        }

        /// <summary>
        /// Currently enabled?
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_fEnabled;
            }
            // Only subclasses can change Enabled. The flag starts false, so an item stays disabled
            // until a subclass sets it.
            protected set
            {
                if (value != m_fEnabled)
                {
                    m_fEnabled = value;
                    OnEnabledChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The type of this menu item
        /// </summary>
        public ItemType MenuItemType
        {
            get
            {
                return m_nType;
            }
        }

        /// <summary>
        /// Edit and Show share the F2 shortcut, so an item should use only one of the two setups.
        /// </summary>
        protected void SetupAsEdit()
        {
            Name = Txt.Get("BaseContextMenuItem_Edit");
            ShortCutKeys = ObjectContextMenuItemKey.F2;
        }

        protected void SetupAsDelete()
        {
            Name = Txt.Get("BaseContextMenuItem_Delete");
            ShortCutKeys = ObjectContextMenuItemKey.Delete;
        }

        protected void SetupAsShow()
        {
            Name = Txt.Get("BaseContextMenuItem_Show");
            ShortCutKeys = ObjectContextMenuItemKey.F2;
        }

        /// <summary>
        /// This reads the event field directly. Subscribers are called synchronously on the thread
        /// that changed the property.
        /// </summary>
        protected void OnEnabledChanged(EventArgs e)
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, e);
            }
        }

        protected void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null)
            {
                NameChanged(this, e);
            }
        }

        protected void OnDescriptionChanged(EventArgs e)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, e);
            }
        }

        protected void OnIconChanged(EventArgs e)
        {
            if (IconChanged != null)
            {
                IconChanged(this, e);
            }
        }

        public enum ItemType
        {
            Item = 0,
            Divider = 1,
            SubMenu = 2
        }
    }
}
