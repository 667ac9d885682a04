/*
 * Same menu pattern as ModelContextMenu, but for selections of plain objects: an ordered list of
 * ObjectContextMenuItem entries whose Activated and EnabledChanged events are relayed as menu
 * events carrying the item. There is no SelectObjects relay and no recursive lookup here. Enabled
 * states are refreshed by running Begin once, Process for each selected object with its index, and
 * End once, each handed to every item in list order.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
    /// <summary>
    /// A context menu defining the available commands for object.
    /// </summary>
    public class ObjectContextMenu
    {
        private string m_sName;
        private string m_sIcon;

        public event EventHandler<ActivatedArgs> Activated;
        public event EventHandler<ObjectContextMenuItem> EnabledChanged;

        /// <summary>
        /// Insertion order is kept, and Items hands out a copy of this list.
        /// </summary>
        private List<ObjectContextMenuItem> m_vMenuItems = new List<ObjectContextMenuItem>();

        public ObjectContextMenu(string sName = null, string sIcon = null)
        {
            m_sName = sName;
            m_sIcon = sIcon;
        }

        /// <summary>
        /// A call with a single string binds here rather than to the optional-parameter
        /// constructor, so only the name is set and the icon stays null.
        /// </summary>
        public ObjectContextMenu(string sTitle)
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

        public ObjectContextMenuItem[] Items
        {
            get
            {
                // ToArray gives a snapshot, so later AddMenuItem calls do not change an array
                // already returned.
                return m_vMenuItems.ToArray();
            }
        }

        public void AddDivider()
        {
            // Dividers carry IDs from ObjectContextMenuItem.CreateDivider, which must differ from
            // every other ID here or AddMenuItem throws.
            AddMenuItem(ObjectContextMenuItem.CreateDivider());
        }

        /// <summary>
        /// Add a command menu item with a icon image. If there is an item whose ID is already in the list, throw an ArgumentException.
        /// </summary>
        public void AddMenuItem(ObjectContextMenuItem aObjectContextMenuItem)
        {
            // Linear check against every existing item; a repeated ID throws before any event is
            // subscribed, leaving the menu unchanged.
            foreach (var aMenuItem in m_vMenuItems)
            {
                if (aMenuItem.ID == aObjectContextMenuItem.ID)
                {
                    throw new ArgumentException("ID needs to be unique " + aMenuItem.ID);
                }
            }
            // Subscribing here routes item activations and enabled changes to this menu's events,
            // and there is no method that removes an item.
            aObjectContextMenuItem.Activated += ObjectContextMenuItem_Activated;
            aObjectContextMenuItem.EnabledChanged += ObjectContextMenuItem_EnabledChanged;
            m_vMenuItems.Add(aObjectContextMenuItem);
        }

        public void RefreshEnabledStates(object[] vSelectedItems)
        {
            // A null selection becomes an empty array, so Begin and End still run with zero
            // Process calls.
            var vItems = vSelectedItems ?? new object[0];
            BeginEnabledIteration(vItems);
            for (int k = 0; k < vItems.Length; k++)
            {
                var aObject = vItems[k];
                ProcessEnabledIteration(aObject, k);
            }
            EndEnabledIteration(vItems);
        }

        public virtual void BeginEnabledIteration(object[] vSelectedItems)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.BeginEnabledIteration(vSelectedItems);
            }
        }

        /// <summary>
        /// nItemNumber is the object's index in the array that was passed to Begin.
        /// </summary>
        public virtual void ProcessEnabledIteration(object aObject, int nItemNumber)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.ProcessEnabledIteration(aObject, nItemNumber);
            }
        }

        public virtual void EndEnabledIteration(object[] vSelectedItems)
        {
            foreach (var aMenuItem in m_vMenuItems)
            {
                aMenuItem.EndEnabledIteration(vSelectedItems);
            }
        }

        /// <summary>
        /// Called by the UI when a menu item has been activated. E.g. when user clicks ot taps on the menu item.
        /// </summary>
        public virtual void OnActivated(ObjectContextMenuItem aItem, object[] vSelectedItems)
        {
            if (Activated != null)
            {
                // Handlers receive the selection array as the item passed it, not a copy.
                Activated(this, new ActivatedArgs(aItem, vSelectedItems));
            }
        }

        /// <summary>
        /// Called by the UI when a menu items EnabledChanged event has been fired
        /// </summary>
        public virtual void OnEnabledChanged(ObjectContextMenuItem aItem)
        {
            if (EnabledChanged != null)
            {
                // The item itself is the argument, so handlers read its state directly.
                EnabledChanged(this, aItem);
            }
        }

        /* PRIVATE */

        private void ObjectContextMenuItem_Activated(object sender, object[] vSelectedObject)
        {
            var aItem = (ObjectContextMenuItem)sender;
            OnActivated(aItem, vSelectedObject);
        }

        private void ObjectContextMenuItem_EnabledChanged(object sender, EventArgs e)
        {
            var aItem = (ObjectContextMenuItem)sender;
            OnEnabledChanged(aItem);
        }

        /* CLASS ActivatedArgs */

        public class ActivatedArgs : EventArgs
        {
            public readonly ObjectContextMenuItem MenuItem;
            public readonly object[] SelectedObjects;

            /// <summary>
            /// The fields are readonly and keep the references passed in.
            /// </summary>
            public ActivatedArgs(ObjectContextMenuItem aMenuItem, object[] vSelectedObjects)
            {
                MenuItem = aMenuItem;
                SelectedObjects = vSelectedObjects;
            }
        }
    }
}
