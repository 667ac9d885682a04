/*
 * Menu entry for ModelObject selections that can be a plain item, a divider or a submenu. It
 * raises Activated or SelectObjects with the selected objects when the UI calls the matching On
 * methods. Its enabled-iteration hooks are virtual and, as written here, act only for submenu
 * items, which forward each phase to the nested ModelContextMenu.
 */
using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// A context menu item for objects of type ModelObject.
    /// </summary>
    public class ModelContextMenuItem : BaseContextMenuItem
    {
        private ModelContextMenu m_aSubMenu;

        /// <summary>
        /// The selection list itself is the event argument.
        /// </summary>
        public event EventHandler<ModelObjectList> Activated;
        public event EventHandler<ModelObjectList> SelectObjects;

        public ModelContextMenuItem(string sID)
            : base(sID)
        {
        }

        public ModelContextMenuItem(string sID, ItemType nType)
            : base(sID, nType)
        {
        }

        public ModelContextMenuItem(string sID, ModelContextMenu aSubMenu)
            : base(sID, ItemType.SubMenu)
        {
            m_aSubMenu = aSubMenu;
        }

        public static ModelContextMenuItem CreateDivider()
        {
            // A new GUID for each divider keeps divider IDs unique within a menu.
            return new ModelContextMenuItem(Guid.NewGuid().ToString(), ItemType.Divider);
        }

        public ModelContextMenu SubMenu
        {
            get
            {
                return m_aSubMenu;
            }
        }

        /// <summary>
        /// Called by the UI when a menu item has been activated. E.g. when user clicks or taps on the menu item.
        /// </summary>
        public virtual void OnActivated(ModelObjectList vSelectedItems)
        {
            if (Activated != null)
            {
                Activated(this, vSelectedItems);
            }
        }
        public virtual void OnSelectObjects(ModelObjectList vSelectedItems)
        {
            if (SelectObjects != null)
            {
                SelectObjects(this, vSelectedItems);
            }
        }

        public void RefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // Unlike ModelContextMenu.RefreshEnabledStates, a null list is not replaced here, so
            // callers must pass a list.
            BeginEnabledIteration(vSelectedItems);
            for (int i = 0; i < vSelectedItems.Count; i++)
            {
                var aModelObject = vSelectedItems[i];
                ProcessEnabledIteration(aModelObject, i);
            }
            EndEnabledIteration(vSelectedItems);
        }

        public virtual void BeginEnabledIteration(ModelObjectList vSelectedItems)
        {
            // Requires SubMenu to be set, and only the submenu constructor sets it; an item typed
            // SubMenu through the ItemType constructor has no menu to forward to.
            if (m_nType == ItemType.SubMenu)
            {
                SubMenu.BeginEnabledIteration(vSelectedItems);
            }
        }

        public virtual void ProcessEnabledIteration(ModelObject aObject, int nItemNumber)
        {
            if (m_nType == ItemType.SubMenu)
            {
                SubMenu.ProcessEnabledIteration(aObject, nItemNumber);
            }
        }

        public virtual void EndEnabledIteration(ModelObjectList vSelectedItems)
        {
            if (m_nType == ItemType.SubMenu)
            {
                SubMenu.EndEnabledIteration(vSelectedItems);
            }
        }

        public bool Execute(ModelObjectList vSelectedItems)
        {
            // Raises Activated and reports true whether or not anyone handled the event.
            OnActivated(vSelectedItems);
            return true;
        }
    }
}
