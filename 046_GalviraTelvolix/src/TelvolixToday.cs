/*
 * Keeps a list of groups in the order the internal methods add them, exposes the earliest as
 * FirstGroup, and raises GotoGroup through OnGotoGroup with the group to activate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
namespace Galvira.Telvolix {
    public partial class TelvolixToday : Panel {
        public TelvolixToday() {
            m_vGroups = new List<TelvolixTodayGroup>();  }
        /// <summary>
        /// Returns null while no group is registered; RefreshProperties.All makes the property grid
        /// re-read every property when this value changes.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        public TelvolixTodayGroup FirstGroup {
            get {
                if (m_vGroups.Count > 0) {
                    return m_vGroups[0];  }
                return null;  }  }
        public event TelvolixTodayEventHandler GotoGroup;
        protected internal virtual void OnGotoGroup(TelvolixTodayEventArgs e) {
            GotoGroup?.Invoke(this, e);  }
        #region internal
        internal void _RegisterGroup(TelvolixTodayGroup aGroup) => m_vGroups.Add(aGroup);
        /// <summary>
        /// Removing a group that is not listed does nothing; removing the first makes the next
        /// registered group FirstGroup.
        /// </summary>
        internal void _UnregisterGroup(TelvolixTodayGroup aGroup) => m_vGroups.Remove(aGroup);
        #endregion

        #region fields
        private List<TelvolixTodayGroup> m_vGroups;
        #endregion
    }

    public delegate void TelvolixTodayEventHandler(object sender, TelvolixTodayEventArgs e);
    public class TelvolixTodayEventArgs : EventArgs {
        public TelvolixTodayEventArgs(TelvolixTodayGroup aActivatedGroup) {
            m_aActivatedGroup = aActivatedGroup;  }
        public TelvolixTodayGroup ActivatedGroup => m_aActivatedGroup;
        #region fields
        private TelvolixTodayGroup m_aActivatedGroup;
        #endregion
    }
}
