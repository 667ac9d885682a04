using System;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    /// <summary>
    /// One row of a TelvolixListMenu; it only repaints itself after AddItem has linked it to its menu.
    /// </summary>
    public class TelvolixListMenuItem {
        // fields
        private TelvolixListMenu m_aParentListMenu;
        private int m_nIconIndex;
        private int m_nIndex;
        private string m_sText;

        public TelvolixListMenuItem() {
            // -1 means the item shows no icon.
            m_nIconIndex = -1;
            m_nIndex = -1;
            // Empty text is not drawn and does not count when Layout measures widths.
            m_sText = "";
        }
        
        // Needed for Invalidate()
        internal TelvolixListMenu Parent { get { return m_aParentListMenu; } }

        public int IconIndex {
            get { return m_nIconIndex; }
            set {
                if (value != m_nIconIndex) {
                    m_nIconIndex = value;
                    // The index is not checked against the menu's icon list here; an invalid one
                    // throws during painting.
                    this.Invalidate();
                }
            }
        }

        public int Index { get { return m_nIndex; } }

        public string Text {
            get { return m_sText; }
            set {
                if (value != m_sText) {
                    m_sText = value;
                    // Changing text repaints only this row and does not resize the menu; Layout
                    // must be called again for that.
                    this.Invalidate();
                }
            }
        }

        // Only works if item has been added to the TelvolixListMenu
        // m_aParentListMenu with AddItem()
        public void Invalidate() {
            if (m_aParentListMenu != null && m_nIndex >= 0) {
                m_aParentListMenu.InvalidateItem(m_nIndex);
            }
        }

        // For use by TelvolixListMenu.AddItem()
        internal void SetParentIndex(TelvolixListMenu aParentListMenu, int nIndex) {
            m_aParentListMenu = aParentListMenu;
            m_nIndex = nIndex;
        }
    }
}
