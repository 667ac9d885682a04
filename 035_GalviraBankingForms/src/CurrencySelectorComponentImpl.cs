/*
 * Backs a currency selector with a pop-up button and a borderless text field that replaces the
 * button in read-only mode. The button's menu holds a leading "no choice" entry followed by one
 * entry per currency. Changes to the currency list, the selected currency or the Mandatory flag
 * all rebuild the menu through _Refresh and reselect the current currency. Menu positions are
 * offset by one against the Currencies array: _SelectedIndex adds one when mapping a code to a
 * position, and Combo_ItemSelected subtracts one when mapping back.
 */
using System;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Mac;
using Galvira.World;

namespace Galvira.BankingForms
{
    public class CurrencySelectorComponentImpl : CurrencySelectorComponent
    {
        private AppKit.NSPopUpButton    m_aCombo;
        private AppKit.NSButton         m_aMandatoryButton;

        private TextFieldImage          m_aReadOnlyView;

        #region Creation/Destruction

        /// <summary>
        /// Wires the pop-up and its mandatory button into the component view and registers the
        /// read-only field before the first _Refresh, so both show the current selection from the
        /// start.
        /// </summary>
        public CurrencySelectorComponentImpl(BankingPanel aPanel)
         : base(aPanel)
        {
            m_aCombo = ElementFactory.CreateNSPopUpButton();
            // With PullsDown off, the button acts as a pop-up that shows the chosen item as its
            // title.
            m_aCombo.PullsDown = false;

            m_aMandatoryButton = CreateMandatoryButton();
            SetUpMandatoryButton(m_aMandatoryButton);

            SetComponentView(m_aCombo, m_aMandatoryButton, null);

            m_aCombo.Activated += Combo_ItemSelected;

            m_aReadOnlyView = ElementFactory.CreateImageTextField();
            m_aReadOnlyView.Bezeled = false;
            m_aReadOnlyView.BackgroundColor = AppKit.NSColor.Clear;
            m_aReadOnlyView.TextColor = AppThemeImpl.Singleton.ShinyColorTextPrimary;

            FormComponentView.SetReadOnlyView(m_aReadOnlyView);

            _Refresh();

            SetAccessibilty();
        }

        /// <summary>
        /// Detaches the Activated handler so the button no longer calls back into this component
        /// after disposal.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            if(m_aCombo != null)
            {
                m_aCombo.Activated -= Combo_ItemSelected;
            }

            base.Dispose(fDisposing);
        }
        #endregion //Create/Destroy

        #region Methods

        public override AppKit.NSView GetControl()
        {
            return m_aCombo;
        }

        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }

        /// <summary>
        /// Keeps the current width and takes only the height that SizeToFit computes, so the item
        /// text does not change the layout width.
        /// </summary>
        public override nfloat GetComponentHeight()
        {
            var aSize = m_aCombo.Frame.Size;
            m_aCombo.SizeToFit();
            m_aCombo.SetFrameSize(new CoreGraphics.CGSize(aSize.Width, m_aCombo.Frame.Height));

            m_aReadOnlyView.SizeToFit();

            return m_aCombo.Frame.Height;
        }

        public override AppKit.NSView GetKeyView()
        {
            return m_aCombo;
        }

        public override void SetNextKeyView(AppKit.NSView aView)
        {
            m_aCombo.NextKeyView = aView;
        }

        #endregion //Methods

        #region Properties / vewnts

        /// <summary>
        /// The button follows EffectiveEnabled. When it is disabled, the component switches to the
        /// read-only text field, which is refreshed first so it shows the current currency.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aCombo.Enabled = EffectiveEnabled;

            base.OnEnabledChanged(e);
            _UpdateReadOnlyView();
            FormComponentView.SetReadOnlyMode(!EffectiveEnabled);
        }

        protected override void OnCurrenciesChanged(EventArgs e)
        {
            base.OnCurrenciesChanged(e);
            _Refresh();
        }

        protected override void OnSelectedCurrencyChanged(EventArgs e)
        {
            base.OnSelectedCurrencyChanged(e);
            _Refresh();
        }

        protected override void OnMandatoryChanged(EventArgs e)
        {
            base.OnMandatoryChanged(e);
            _Refresh();
        }

        #endregion // Properties

        #region Implementation

        /// <summary>
        /// Maps SelectedCurrencyCode to a menu position. With currencies EUR and USD and USD
        /// selected, the loop finds i = 1 and returns 2. No match, including a null code, returns
        /// 0, the no-choice entry.
        /// </summary>
        private int _SelectedIndex
        {
            get
            {
                int nIndex = 1;
                string sCurrencyCode = SelectedCurrencyCode;

                var aCurrencies = Currencies;
                int cItems = aCurrencies.Length;
                for(int i = 0; i < cItems; i++)
                {
                    var aInfo = aCurrencies[i];
                    if(sCurrencyCode == aInfo.Code)
                    {
                        return i + nIndex;
                    }
                }

                return 0;
            }
        }

        private void _Refresh()
        {
            _CreateItems();
            m_aCombo.SelectItem(_SelectedIndex);

            _UpdateReadOnlyView();
        }

        private void _CreateItems()
        {
            // A fresh menu is built on every refresh so the first entry and the currency list
            // always match the current state.
            AppKit.NSMenu aMenu = new AppKit.NSMenu("CurrencyMenu");

            void __AddItem(WorldCurrencyInfo aInfo)
            {
                AppKit.NSMenuItem aItem = new AppKit.NSMenuItem();
                aItem.Title = aInfo.Name ?? string.Empty;
                aItem.Image = _GetImage(aInfo.IconName);
                aMenu.AddItem(aItem);
            }

            // Header rows get an attributed title in the theme's h2 font to set them apart from
            // selectable currencies.
            void __AddHeader(WorldCurrencyInfo aInfo)
            {
                AppKit.NSMenuItem aItem = new AppKit.NSMenuItem();
                Foundation.NSObject[] aValues = { AppThemeImpl.Singleton.GetFont(AppThemeFonts.htmlh2) };
                Foundation.NSObject[] aKeys = { AppKit.NSStringAttributeKey.Font };
                Foundation.NSDictionary aAttr = Foundation.NSDictionary.FromObjectsAndKeys(aValues, aKeys);
                Foundation.NSAttributedString aTitle = new Foundation.NSAttributedString(aInfo.Name ?? string.Empty, aAttr);
                aItem.AttributedTitle = aTitle;
                aItem.Image = _GetImage(aInfo.IconName);
                aMenu.AddItem(aItem);
            }

            // This entry must come first, because the one-position offset in _SelectedIndex and
            // Combo_ItemSelected assumes it.
            var aNoChoice = _GetNoChoice();
            __AddItem(aNoChoice);

            // _SelectedIndex depends on this.

            foreach(var aInfo in Currencies)
            {
                // Entries with code "---" are section headers; they still occupy a position, so
                // the offset against Currencies stays aligned.
                if(aInfo.Code == "---")
                {
                    __AddHeader(aInfo);
                }
                else
                {
                    __AddItem(aInfo);
                }
            }

            m_aCombo.Menu = aMenu;
            _UpdateReadOnlyView();
        }

        /// <summary>
        /// A mandatory selector prompts with PleaseChooseCurrency, while an optional one offers
        /// NoChoiceCurrency.
        /// </summary>
        WorldCurrencyInfo _GetNoChoice()
        {
            if(!Mandatory)
            {
                return NoChoiceCurrency;
            }
            else
            {
                return PleaseChooseCurrency;
            }
        }

        /// <summary>
        /// With nothing selected, the read-only field shows the same entry that heads the menu.
        /// </summary>
        void _UpdateReadOnlyView()
        {
            var aInfo = SelectedCurrency;
            if(aInfo == null)
            {
                aInfo = _GetNoChoice();
            }
            m_aReadOnlyView.StringValue = aInfo.Name ?? string.Empty;
            m_aReadOnlyView.LeftImage = _GetImage(aInfo.IconName);
        }

        /// <summary>
        /// Returns null for an empty icon name; otherwise it loads the country image and scales it
        /// to 16 by 16 points to fit menu rows.
        /// </summary>
        AppKit.NSImage _GetImage(string sIconName)
        {
            AppKit.NSImage aImage = null;

            if(!string.IsNullOrEmpty(sIconName))
            {
                aImage = FinModelImages.GetCountryImage(FormIconsSourceCollection.Singleton, sIconName);
                aImage = aImage.Resize(new CoreGraphics.CGSize(16.0f, 16.0f));
            }
            return aImage;
        }

        /// <summary>
        /// Position 0 clears the selection, while position 3, for example, selects Currencies[2].
        /// </summary>
        protected void Combo_ItemSelected(object obj, EventArgs e)
        {
            int nIndex = (int)m_aCombo.IndexOfSelectedItem;
            // Indices are biased by one due to "No Choice" at the top of the menu.
            if(nIndex > 0)
            {
                nIndex--;
                SelectedCurrency = Currencies[nIndex];
            }
            else
            {
                SelectedCurrency = null;
            }

            _UpdateReadOnlyView();
        }

        #endregion //Implementation
    }
}
