/// Context menu for text box

using System;
using System.Windows.Forms;

namespace Galvira.Telvolix
{
    /// <summary>
    /// Additional arguments on edit menu event
    /// </summary>
    /// <remarks>
    /// An event handler can set Handled to suppress the default operation
    /// that TelvolixEditMenu performs on the text box.  There currently aren't
    /// any other arguments, but there might be in a future version.
    /// </remarks>
    public class EditMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether event handler actually handled the event or not
        /// </summary>
        /// <remarks>
        /// If you leave Handled false, TelvolixEditMenu goes ahead and does the
        /// default thing, which is to operate on the associated TextBox for
        /// undo, cut, copy, paste, etc.  Set Handled to true if you don't want
        /// that to happen.
        /// </remarks>
        public bool Handled = false;
    }

    /// <summary>
    /// Context menu for text box
    /// </summary>
    /// <remarks>
    /// Provides complete, wired-up functionality for cutting, copying and pasting
    /// in text box controls, including enable/disable behavior, string cut/copy/paste
    /// support through the clipboard, and event handlers for each of the
    /// operations - cut, copy, paste, undo, delete, and select all.
    /// 
    /// In normal use, create an instance of TelvolixEditMenu and attach it to some
    /// TextBox control by assigning the TelvolixEditMenu.TextBox property.
    /// </remarks>
    public class TelvolixEditMenu : ContextMenu
    {
        private MenuItem m_aUndoMenuItem;
        private MenuItem m_aCutMenuItem;
        private MenuItem m_aCopyMenuItem;
        private MenuItem m_aPasteMenuItem;
        private MenuItem m_aClearMenuItem;
        private MenuItem m_aSelectAllMenuItem;

        private TelvolixEditMenuItems m_nEnabledItems = TelvolixEditMenuItems.None;
        private TelvolixTextBox m_aTextBox;

        #region Context menu text - standard phrases

        /// <summary>
        /// Text for menu item corresponding to undo ('Undo')
        /// </summary>
		public static string UndoText = "Undo";

        /// <summary>
        /// Text for menu item corresponding to cut ('Cut')
        /// </summary>
		public static string CutText = "Cut";

        /// <summary>
        /// Text for menu item corresponding to copy ('Copy')
        /// </summary>
		public static string CopyText = "Copy";

        /// <summary>
        /// Text for menu item corresponding to paste ('Paste')
        /// </summary>
		public static string PasteText = "Paste";

        /// <summary>
        /// Text for menu item corresponding to clear ('Delete')
        /// </summary>
		public static string ClearText = "Delete";

        /// <summary>
        /// Text for menu item corresponding to select all ('Select all')
        /// </summary>
		public static string SelectAllText = "Select all";

        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler for Undo menu item
        /// </summary>
        /// <remarks>
        /// Perform undo from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler Undo;

        /// <summary>
        /// Event handler for Cut menu item
        /// </summary>
        /// <remarks>
        /// Perform cut from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler Cut;

        /// <summary>
        /// Event handler for Copy menu item
        /// </summary>
        /// <remarks>
        /// Perform copy from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler Copy;

        /// <summary>
        /// Event handler for Paste menu item
        /// </summary>
        /// <remarks>
        /// Perform paste from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler Paste;

        /// <summary>
        /// Event handler for Clear menu item
        /// </summary>
        /// <remarks>
        /// Perform clear from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler Clear;

        /// <summary>
        /// Event handler for Select All menu item
        /// </summary>
        /// <remarks>
        /// Select all from inside the event handler for text box
        /// </remarks>
        public event EditMenuEventHandler SelectAll;

        #endregion


        #region Constructors
        /// <summary>
        /// All items start disabled and are enabled only by EnabledItems, normally from OnPopup
        /// when the menu opens.
        /// </summary>
        public TelvolixEditMenu()
        {
            m_aUndoMenuItem = new MenuItem();
            m_aCutMenuItem = new MenuItem();
            m_aCopyMenuItem = new MenuItem();
            m_aPasteMenuItem = new MenuItem();
            m_aClearMenuItem = new MenuItem();
            m_aSelectAllMenuItem = new MenuItem();

            // Texts come from the static fields at construction time, so changing those fields
            // only affects menus created afterwards.
            m_aUndoMenuItem.Text = UndoText;
            m_aCutMenuItem.Text = CutText;
            m_aCopyMenuItem.Text = CopyText;
            m_aPasteMenuItem.Text = PasteText;
            m_aClearMenuItem.Text = ClearText;
            m_aSelectAllMenuItem.Text = SelectAllText;

            m_aUndoMenuItem.Enabled = false;
            m_aCutMenuItem.Enabled = false;
            m_aCopyMenuItem.Enabled = false;
            m_aPasteMenuItem.Enabled = false;
            m_aClearMenuItem.Enabled = false;
            m_aSelectAllMenuItem.Enabled = false;

            MenuItems.Add(m_aUndoMenuItem);
            MenuItem aDash = new MenuItem();
            // An item whose text is "-" is shown as a separator line.
            aDash.Text = "-";
            MenuItems.Add(aDash);
            
            MenuItems.Add(m_aCutMenuItem);
            MenuItems.Add(m_aCopyMenuItem);
            MenuItems.Add(m_aPasteMenuItem);
            MenuItems.Add(m_aClearMenuItem);
            aDash = new MenuItem();
            aDash.Text = "-";
            MenuItems.Add(aDash);
            MenuItems.Add(m_aSelectAllMenuItem);
            
            m_aUndoMenuItem.Click += new EventHandler(UndoMenuItem_Click);
            m_aCutMenuItem.Click += new EventHandler(CutMenuItem_Click);
            m_aCopyMenuItem.Click += new EventHandler(CopyMenuItem_Click);
            m_aPasteMenuItem.Click += new EventHandler(PasteMenuItem_Click);
            m_aClearMenuItem.Click += new EventHandler(ClearMenuItem_Click);
            m_aSelectAllMenuItem.Click += new EventHandler(SelectAllMenuItem_Click);
        }
        #endregion

        #region Basic operation

        /// <summary>
        /// TextBox controlled by this edit menu
        /// </summary>
        /// <remarks>
        /// Use anywhere types are needed for descendents of System.Windows.Forms.TextBox.
        /// </remarks>
        public TelvolixTextBox TextBox
        {
            get
            {
                return m_aTextBox;
            }
            set
            {
                // Only the reference is stored; no events are hooked, so swapping text boxes needs
                // no cleanup.
                if (m_aTextBox != value)
                {
                    m_aTextBox = value;
                }
            }
        }

        /// <summary>
        /// Menu items enabled when the menu is displayed
        /// </summary>
        /// <remarks>
        /// Use combinations of Cut, Copy, Paste, Undo, etc. to control which
        /// menu items are enabled when the menu is displayed.  Generally
        /// disable Cut and Copy if there's no selected text, Paste if there's
        /// no text on the clipboard, Undo if there's nothing to undo on the
        /// text box, etc.  Or disable just Undo if the text is protected
        /// and the operator isn't allowed to edit the text.
        /// </remarks>
        public TelvolixEditMenuItems EnabledItems
        {
            get
            {
                return m_nEnabledItems;
            }
            set
            {
                // Menu items are only touched when the set of flags changes; each item then
                // mirrors its bit.
                if (m_nEnabledItems != value)
                {
                    m_nEnabledItems = value;
                    m_aCutMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.Cut) != 0);
                    m_aCopyMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.Copy) != 0);
                    m_aPasteMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.Paste) != 0);
                    m_aClearMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.Clear) != 0);
                    m_aUndoMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.Undo) != 0);
                    m_aSelectAllMenuItem.Enabled 
                        = ((m_nEnabledItems & TelvolixEditMenuItems.SelectAll) 
                        != 0);
                }
            }
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Called when the user selects the Undo menu item
        /// </summary>
        /// <remarks>
        /// If the Undo event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Undo.
        /// </remarks>
        protected virtual void OnUndo(EditMenuEventArgs e)
        {
            // The event is raised first; if a handler sets Handled, the text box is left
            // untouched. With no text box attached and no handler, the click does nothing.
            if (!e.Handled && Undo != null)
            {
                Undo(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.Undo();
            }
        }

        /// <summary>
        /// Called when the user selects the Cut menu item
        /// </summary>
        /// <remarks>
        /// If the Cut event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Cut.
        /// </remarks>
        protected virtual void OnCut(EditMenuEventArgs e)
        {
            if (!e.Handled && Cut != null)
            {
                Cut(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.Cut();
            }
        }

        /// <summary>
        /// Called when the user selects the Copy menu item
        /// </summary>
        /// <remarks>
        /// If the Copy event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Copy.
        /// </remarks>
        protected virtual void OnCopy(EditMenuEventArgs e)
        {
            if (!e.Handled && Copy != null)
            {
                Copy(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.Copy();
            }
        }

        /// <summary>
        /// Called when the user selects the Paste menu item
        /// </summary>
        /// <remarks>
        /// If the Paste event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Paste.
        /// </remarks>
        protected virtual void OnPaste(EditMenuEventArgs e)
        {
            if (!e.Handled && Paste != null)
            {
                Paste(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.Paste();
            }
        }

        /// <summary>
        /// Called when the user selects the Clear menu item
        /// </summary>
        /// <remarks>
        /// If the Clear event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Clear.
        /// </remarks>
        protected virtual void OnClear(EditMenuEventArgs e)
        {
            if (!e.Handled && Clear != null)
            {
                Clear(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.Clear();
            }

        }


        /// <summary>
        /// Called when the user selects the Select All menu item
        /// </summary>
        /// <remarks>
        /// If the Select All event is handled, set Handled to true to suppress 
        /// the automatic default behavior, in this case Select All.
        /// </remarks>
        protected virtual void OnSelectAll(EditMenuEventArgs e)
        {
            if (!e.Handled && SelectAll != null)
            {
                SelectAll(this, e);
            }
            if (!e.Handled && m_aTextBox != null)
            {
                m_aTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Called when the menu pops up, enables/disables menu items appropriately
        /// </summary>
        /// <remarks>
        /// Depending on the state of the text box, this override enables the 
        /// Undo, Cut, Copy, Paste or Select All menu items if they appear to be
        /// valid.  Feel free to override this further, but do call the base to
        /// ensure the state of the text box is consulted and the enabled menu
        /// items consulted.
        /// </remarks>
        /// <param name="e"></param>
        protected override void OnPopup(EventArgs e)
        {
            TelvolixEditMenuItems nMenuItems = TelvolixEditMenuItems.None;
            // A password box gets no enabled items at all, so its text cannot be copied or
            // selected through this menu; a missing text box also leaves everything disabled.
            if (m_aTextBox != null && m_aTextBox.PasswordChar == '\0')
            {
                // There's a text box that isn't a password, now check for
                // each case warranting enabling a particular menu item
                if (m_aTextBox.ReadOnly)
                {
                    // Read only: selected text can only be copied
                    if (m_aTextBox.SelectionLength > 0)
                    {
                        nMenuItems |= TelvolixEditMenuItems.Copy;
                    }
                }
                else
                {
                    // Not read only:
                    // Clear an selected text can be cleared
                    if (m_aTextBox.SelectionLength > 0)
                    {
                        nMenuItems |= TelvolixEditMenuItems.Cut 
                            | TelvolixEditMenuItems.Copy | TelvolixEditMenuItems.Clear;
                    }
                    // Text in the clipboard can be pasted
                    if (TelvolixClipboard.ClipboardHasText())
                    {
                        nMenuItems |= TelvolixEditMenuItems.Paste;
                    }
                    // Edits can be undone
                    if (m_aTextBox.CanUndo())
                    {
                        nMenuItems |= TelvolixEditMenuItems.Undo;
                    }
                }
                // Select all stays enabled while anything is unselected; with an empty box both
                // lengths are 0 and it is disabled.
                if (m_aTextBox.TextLength > m_aTextBox.SelectionLength)
                {
                    // Not everything is selected, thus you can select more/all
                    nMenuItems |= TelvolixEditMenuItems.SelectAll;
                }
            }
            // Enabled states are applied before the base raises Popup, so popup handlers see and
            // may override the computed state.
            EnabledItems = nMenuItems;
            base.OnPopup(e);
        }

        #endregion

        #region Default behavior

        private void UndoMenuItem_Click(object sender, EventArgs e)
        {
            // A fresh argument object per click means Handled always starts false.
            OnUndo(new EditMenuEventArgs());
        }

        private void CutMenuItem_Click(object sender, EventArgs e)
        {
            OnCut(new EditMenuEventArgs());
        }

        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            OnCopy(new EditMenuEventArgs());
        }

        private void PasteMenuItem_Click(object sender, EventArgs e)
        {
            OnPaste(new EditMenuEventArgs());
        }

        private void ClearMenuItem_Click(object sender, EventArgs e)
        {
            OnClear(new EditMenuEventArgs());
        }

        private void SelectAllMenuItem_Click(object sender, EventArgs e)
        {
            OnSelectAll(new EditMenuEventArgs());
        }

        #endregion
    }
}
