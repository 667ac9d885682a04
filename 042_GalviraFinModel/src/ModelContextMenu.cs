/*
 * Holds an ordered list of ModelContextMenuItem entries, some of which may nest another
 * ModelContextMenu as a submenu. It relays the items' Activated, SelectObjects and EnabledChanged
 * events as menu-level events that carry the item, and an item is subscribed only when it goes
 * through AddMenuItem. Enabled states are refreshed in three phases over the current selection:
 * Begin once, Process once per selected object with its index, then End. Each phase goes to every
 * item, and submenu items pass it down to their own menu, so the whole tree sees the same
 * sequence.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;

namespace Galvira.FinModel
{
    /// <summary>
    /// A context menu defining the available commands for horizontal or vertial ListView with items implementing ModelObject.
    /// </summary>
    public class ModelContextMenu
    {
        private string m_sName;
        private string m_sIcon;

        public event EventHandler<ActivatedArgs> Activated;
        public event EventHandler<ActivatedArgs> SelectObjects;
        public event EventHandler<ModelContextMenuItem> EnabledChanged;

        /// <summary>
        /// Insertion order is kept, and Items returns this list itself rather than a copy.
        /// </summary>
        private List<ModelContextMenuItem> m_vMenuItems = new List<ModelContextMenuItem>();

        public ModelContextMenu(string sName = null, string sIcon = null)
        {
            m_sName = sName;
            m_sIcon = sIcon;
        }

        /// <summary>
        /// A call with a single string binds here rather than to the optional-parameter
        /// constructor, so only the name is set and the icon stays null.
        /// </summary>
        public ModelContextMenu(string sTitle)
        {
            m_sName = sTitle;
        }

        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        public string Icon
        {
            get
            {
                return m_sIcon;
            }
            set
            {
                m_sIcon = value;
            }
        }

        public IEnumerable<ModelContextMenuItem> Items
        {
            get
            {
                return m_vMenuItems;
            }
        }

        public ModelContextMenuItem FindMenuItem(string sMenuItemID)
        {
            // Depth-first search: each direct item is checked, and a submenu is searched before
            // moving on to the next item, so the first match in that order wins when an ID repeats
            // across levels. Returns null when nothing matches.
            foreach (var aMenuItem in m_vMenuItems)
            {
                if (aMenuItem.ID == sMenuItemID)
                {
                    return aMenuItem;
                }
                if (aMenuItem.MenuItemType == BaseContextMenuItem.ItemType.SubMenu)
                {
                    var aMenuItemInSubMenu = aMenuItem.SubMenu.FindMenuItem(sMenuItemID);
                    if (aMenuItemInSubMenu != null)
                    {
                        return aMenuItemInSubMenu;
                    }
                }
            }
            return null;
        }

        public void AddDivider()
        {
            // Each divider gets a fresh GUID as its ID, so dividers never trip the uniqueness
            // check.
            AddMenuItem(ModelContextMenuItem.CreateDivider());
        }

        /// <summary>
        /// Add a command menu item with a icon image. If there is an item whose ID is already in the list, throw an ArgumentException.
        /// </summary>
        public void AddMenuItem(ModelContextMenuItem aModelContextMenuItem)
        {
            // Uniqueness is checked only against this menu's direct items, not against items
            // inside submenus.
            foreach (var aMenuItem in m_vMenuItems)
            {
                if (aMenuItem.ID == aModelContextMenuItem.ID)
                {
                    throw new ArgumentException("ID needs to be unique " + aMenuItem.ID);
                }
            }
            // Only direct items are subscribed, so activations inside a submenu raise that
            // submenu's events, not this menu's.
            aModelContextMenuItem.Activated += ModelContextMenuItem_Activated;
            aModelContextMenuItem.SelectObjects += ModelContextMenuItem_SelectObjects;
            aModelContextMenuItem.EnabledChanged += ModelContextMenuItem_EnabledChanged;
            m_vMenuItems.Add(aModelContextMenuItem);
        }

        public void RefreshEnabledStates(ModelObjectList vSelectedItems)
        {
            // A null selection is treated as empty, so Begin and End still run and items can
            // settle their state for no selection.
            var vItems = vSelectedItems ?? new ModelObjectList();
            BeginEnabledIteration(vItems);
            for (int k = 0; k < vItems.Count; k++)
            {
                var aObject = vItems[k];
                ProcessEnabledIteration(aObject, k);
            }
            EndEnabledIteration(vItems);
        }

        public virtual void BeginEnabledIteration(ModelObjectList vSelectedItems)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.BeginEnabledIteration(vSelectedItems);
            }
        }

        /// <summary>
        /// nItemNumber is the object's index in the selection that was passed to Begin.
        /// </summary>
        public virtual void ProcessEnabledIteration(ModelObject aObject, int nItemNumber)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.ProcessEnabledIteration(aObject, nItemNumber);
            }
        }

        public virtual void EndEnabledIteration(ModelObjectList vSelectedItems)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.EndEnabledIteration(vSelectedItems);
            }
        }

        /// <summary>
        /// Called by the UI when a menu item has been activated. E.g. when user clicks ot taps on the menu item.
        /// </summary>
        public virtual void OnActivated(ModelContextMenuItem aItem, ModelObjectList vSelectedItems)
        {
            if (Activated != null)
            {
                // A new ActivatedArgs is built on each raise, holding the item and the selection
                // list as given.
                Activated(this, new ActivatedArgs(aItem, vSelectedItems));
            }
        }
        public virtual void OnSelectObjects(ModelContextMenuItem aItem, ModelObjectList vSelectedItems)
        {
            if (SelectObjects != null)
            {
                SelectObjects(this, new ActivatedArgs(aItem, vSelectedItems));
            }
        }

        public virtual void OnEnabledChanged(ModelContextMenuItem aItem)
        {
            if (EnabledChanged != null)
            {
                // The item itself is the event argument, so handlers read its Enabled state
                // directly.
                EnabledChanged(this, aItem);
            }
        }

        /* PRIVATE */

        private void ModelContextMenuItem_Activated(object sender, ModelObjectList vSelectedObject)
        {
            var aItem = (ModelContextMenuItem)sender;
            OnActivated(aItem, vSelectedObject);
        }

        private void ModelContextMenuItem_SelectObjects(object sender, ModelObjectList vSelectedObject)
        {
            var aItem = (ModelContextMenuItem)sender;
            OnSelectObjects(aItem, vSelectedObject);
        }

        private void ModelContextMenuItem_EnabledChanged(object sender, EventArgs e)
        {
            var aItem = (ModelContextMenuItem)sender;
            OnEnabledChanged(aItem);
        }

        /* CLASS ActivatedArgs */

        public class ActivatedArgs : EventArgs
        {
            public readonly ModelContextMenuItem MenuItem;
            public readonly ModelObjectList SelectedObjects;

            /// <summary>
            /// Keeps the references to the item and the list as passed; the list is not copied.
            /// </summary>
            public ActivatedArgs(ModelContextMenuItem aMenuItem, ModelObjectList vSelectedObjects)
            {
                MenuItem = aMenuItem;
                SelectedObjects = vSelectedObjects;
            }
        }
    }
}
