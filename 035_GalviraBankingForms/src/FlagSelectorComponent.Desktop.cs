/*
 * Wraps a native pop-up button so a form can pick one flag from AllFlagItems, with a
 * text-and-image field that stands in for it in read-only mode. The constructor builds both views
 * and fills the menu, and the menu is rebuilt whenever AllFlagItems changes. A user's pick flows
 * from the Activated handler into SelectedFlag. A change made in code flows back through
 * OnSelectedFlagChanged into the pop-up's selection. Each of these paths ends by refreshing the
 * read-only field so it mirrors Text and the selected flag's image.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Desktop/Xamarin.Mac Native version of the FlagSelector combox box component.
    /// </summary>
    public class FlagSelectorComponentImpl : FlagSelectorComponent
    {
        private NSPopUpButton m_aCombo;
        private NSButton m_aMandatoryButton;

        private TextFieldImage m_aReadOnlyView;

        public FlagSelectorComponentImpl(BankingPanel aPanel) : base(aPanel)
        {
            m_aCombo = ElementFactory.CreateNSPopUpButton();
            // PullsDown false makes this a pop-up list whose title shows the selected item, rather
            // than a pull-down menu with a fixed title.
            m_aCombo.PullsDown = false;

            m_aMandatoryButton = CreateMandatoryButton();
            SetUpMandatoryButton(m_aMandatoryButton);

            SetComponentView(m_aCombo, m_aMandatoryButton);

            // Only user choices send Activated; SelectItem calls made in code don't, so selecting
            // from OnSelectedFlagChanged doesn't loop back into this handler.
            m_aCombo.Activated += new EventHandler(Combo_ItemSelected);

            m_aReadOnlyView = ElementFactory.CreateImageTextField();
            m_aReadOnlyView.Bezeled = false;
            m_aReadOnlyView.BackgroundColor = NSColor.Clear;
            m_aReadOnlyView.TextColor = m_aBrush.ShinyColorTextPrimary;
            FormComponentView.SetReadOnlyView(m_aReadOnlyView);

            // The menu is built last because _CreateItems refreshes the read-only field, which
            // must already exist at that point.
            _CreateItems();
            SetAccessibilty();
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_aCombo != null)
            {
                // Detaches the selection handler so the pop-up no longer calls back into a
                // disposed component.
                m_aCombo.Activated -= new EventHandler(Combo_ItemSelected);
            }
            base.Dispose(fDisposing);
        }

        #region Implementation of BaseControlComponent

        public override NSView GetControl()
        {
            return m_aCombo;
        }

        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }

        #endregion

        #region Implementation of the Component interface methods

        public override nfloat GetComponentHeight()
        {
            // maintain size even when SizeToFit changes it.
            var aSize = m_aCombo.Frame.Size; 
            // SizeToFit is used only for its height, and the width saved beforehand is put back. A
            // combo 200 points wide stays 200 wide whatever its longest item is.
            m_aCombo.SizeToFit();
            m_aCombo.SetFrameSize(new CoreGraphics.CGSize(aSize.Width, m_aCombo.Frame.Height));
            m_aReadOnlyView.SizeToFit();
            return m_aCombo.Frame.Height;
        }

        public override NSView GetKeyView()
        {
            return m_aCombo;
        }

        public override void SetNextKeyView(NSView aView)
        {
            m_aCombo.NextKeyView = aView;
        }

        #endregion

        #region Overrides of BaseControlComponent

        /// <summary>
        /// Disabled means read-only: the pop-up is disabled, and the form view switches to the
        /// refreshed read-only field.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aCombo.Enabled = EffectiveEnabled;
            base.OnEnabledChanged(e);
            _UpdateReadOnlyView();
            FormComponentView.SetReadOnlyMode(!EffectiveEnabled);
        }

        protected override void OnAllFlagItemsChanged(EventArgs e)
        {
            _CreateItems();
            base.OnAllFlagItemsChanged(e);
            _UpdateReadOnlyView();
        }

        protected void Combo_ItemSelected(object obj, EventArgs e)
        {
            // The menu index maps straight into AllFlagItems because _CreateItems adds one menu
            // item per entry, in the same order.
            SelectedFlag = AllFlagItems[m_aCombo.IndexOfSelectedItem].Flag;
            _UpdateReadOnlyView();
        }

        protected override void OnSelectedFlagChanged(EventArgs e)
        {
            m_aCombo.SelectItem(SelectedIndex);
            base.OnSelectedFlagChanged(e);
            _UpdateReadOnlyView();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds the position of SelectedFlag in AllFlagItems by linear search and returns -1 when
        /// no entry has that flag. If flags repeat, the first match wins. The setter needs an index
        /// within AllFlagItems.
        /// </summary>
        private int SelectedIndex
        {
            get
            {
                var nFlag = SelectedFlag;
                for (var i = 0; i < AllFlagItems.Length; i++)
                {
                    if (nFlag == AllFlagItems[i].Flag)
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                SelectedFlag = AllFlagItems[value].Flag;
            }
        }
        #endregion

        #region Private Methods

        private void _CreateItems()
        {
            var aMenu = new NSMenu("FlagMenu");

            foreach (var aItem in AllFlagItems)
            {
                var aMenuItem = new NSMenuItem();

                string sDescription = aItem.Description;
                // A null description becomes an empty title, so every entry still gets its own
                // menu item and the indices stay aligned.
                aMenuItem.Title = (sDescription == null) ? string.Empty : sDescription;
                aMenuItem.Image = FlagColor.GetFlag(aItem.Flag, true);

                aMenu.AddItem(aMenuItem);
            }
            // Replacing the whole menu drops the old selection, so the selection is restored from
            // SelectedFlag right afterwards.
            m_aCombo.Menu = aMenu;
            m_aCombo.SelectItem(SelectedIndex);
            _UpdateReadOnlyView();
        }

        private void _UpdateReadOnlyView()
        {
            m_aReadOnlyView.StringValue = Text ?? String.Empty;
            m_aReadOnlyView.LeftImage = FlagColor.GetFlag(SelectedFlag, true);
        }

        #endregion
    }
}
