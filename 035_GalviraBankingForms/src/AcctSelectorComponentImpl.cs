/*
 * Provides a macOS account picker for forms: a popup button whose menu lists accounts, with a
 * custom cell that draws the chosen account's icon, name and info line. When Accts changes,
 * _CreateItems rebuilds the whole menu. When there is at least one account, a null-choice item
 * sits at index 0 ahead of the accounts, so OnSelectedAcctChanged shifts the list index by one
 * before selecting. A user pick reads the WrapperAcct stored in the item's RepresentedObject back
 * into SelectedAcct. The nested cell draws borders through a layer on Big Sur or later and fills
 * the bezel itself on older systems.
 */
using System;

using System.Drawing;

using CoreGraphics;

using Foundation;
using AppKit;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.BankingForms
{
    /// <summary>
    /// </summary>
    public class AcctSelectorComponentImpl : AcctSelectorComponent
    {
        /// <summary>
        /// Popup whose Menu is replaced as a whole by _CreateItems; its cell is swapped for
        /// AcctPopupCell in the constructor.
        /// </summary>
        private NSPopUpButton m_aCombo;
        private NSButton m_aMandatoryButton;

        /// <summary>
        /// </summary>
        public AcctSelectorComponentImpl(FormPanelImpl aPanel)
            : base(aPanel)
        {
            m_aMandatoryButton = CreateMandatoryButton();

            m_aCombo = FormComponentFactoryImpl.CreateNSPopUpButton();
            // The height is fixed to AcctPopupCell.HEIGHT (8 + 36 + 8 = 52 points) so the two-line
            // account layout fits; the width comes from the factory-created frame.
            m_aCombo.SetFrameSize(new CGSize(m_aCombo.Frame.Width, AcctPopupCell.HEIGHT));
            // Replacing the cell hands interior and bezel drawing over to AcctPopupCell.
            m_aCombo.Cell = new AcctPopupCell();

            m_aCombo.FocusRingType = NSFocusRingType.Exterior;
            m_aCombo.PreferredEdge = NSRectEdge.MinYEdge;
            // With auto-enabling off, AppKit does not validate the items through the responder
            // chain, so every item keeps the enabled state it was built with.
            m_aCombo.AutoEnablesItems = false;

            SetComponentView(m_aCombo, m_aMandatoryButton);
            // Dispose removes this handler.
            m_aCombo.Activated += Combo_ItemSelected;
            SetUpMandatoryButton(m_aMandatoryButton);

            // Only sets a value when an account is already selected.
            SetAccessibilty();
        }

        /// <summary>
        /// </summary>
        public override bool HasReadOnlyView
        {
            // No separate read-only view exists; the disabled state is shown by the popup itself
            // through OnEnabledChanged.
            get { return false; }
        }
        /// <summary>
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            // Guards the unsubscribe in case the popup was never assigned.
            if (m_aCombo != null)
            {
                m_aCombo.Activated -= Combo_ItemSelected;
            }

            base.Dispose(fDisposing);
        }
        /// <summary>
        /// </summary>
        public override nfloat GetComponentHeight()
        {
            return m_aCombo.Frame.Height;
        }
        /// <summary>
        /// </summary>
        public override NSView GetControl()
        {
            return m_aCombo;
        }

        /// <summary>
        /// Sets the control's accessibility value to the name of the selected account.
        /// </summary>
        protected override void SetAccessibilty()
        {
            if (SelectedAcct is not null)
            {
                m_aCombo.AccessibilityValue = new NSString(SelectedAcct.AcctName);
            }
        }
        /// <summary>
        /// </summary>
        public override NSView GetKeyView()
        {
            return m_aCombo;
        }
        /// <summary>
        /// </summary>
        public override void SetNextKeyView(NSView aView)
        {
            m_aCombo.NextKeyView = aView;
        }
        /// <summary>
        /// </summary>
        public override void Select()
        {
            // Focus goes through the popup's window responder chain.
            m_aCombo.Window.MakeFirstResponder(m_aCombo);
        }
        /// <summary>
        /// </summary>
        protected override void OnSelectedAcctChanged(EventArgs e)
        {
            // Without an account list the menu holds at most the selected account, so it is
            // rebuilt and item 0 is selected.
            if ((Accts is null) || (Accts.Length == 0))
            {
                _CreateItems();
                m_aCombo.SelectItem(0);
            }
            else
            {
                if (SelectedAcct is null)
                {
                    m_aCombo.SelectItem(0);
                }
                else
                {
                    // Example: Accts = [A, B, C] and SelectedAcct = B gives IndexOf 1, so item 2
                    // is selected. An account missing from the list leaves -1, which makes
                    // NSPopUpButton select no item.
                    int nItem = Array.IndexOf(Accts, SelectedAcct);
                    if (nItem > -1)
                    {
                        nItem++;  // There's a null item at index #0
                    }

                    m_aCombo.SelectItem(nItem);
                }
            }

            // The base notification runs before the accessibility value is refreshed.
            base.OnSelectedAcctChanged(e);

            SetAccessibilty();
        }
        /// <summary>
        /// </summary>
        protected override void OnAcctsChanged(EventArgs e)
        {
            // Only rebuilds the menu; checkmarks come from SelectedAcct at build time, and the
            // popup selection is moved by OnSelectedAcctChanged.
            _CreateItems();
        }
        /// <summary>
        /// </summary>
        protected override void OnRefresh()
        {
            _RefreshCell();
        }
        /// <summary>
        /// </summary>
        private void _RefreshCell()
        {
            // Nothing is redrawn unless the custom cell is installed and attached to a view.
            if (m_aCombo.Cell is not AcctPopupCell aPopupCell || aPopupCell.ControlView == null)
            {
                return;
            }

            // Invalidates the full bounds so DrawInteriorWithFrame repaints with current account
            // data.
            aPopupCell.ControlView.SetNeedsDisplayInRect(aPopupCell.ControlView.Bounds);
        }
        /// <summary>
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            m_aCombo.Enabled = EffectiveEnabled;
        }
        /// <summary>
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            bool fVisible = Visible;

            // After hiding, the form re-lays out so the other components close the gap, and only
            // then is the base notified.
            m_aCombo.Hidden = !fVisible;

            Form.Layout();

            base.OnVisibleChanged(e);
        }
        /// <summary>
        /// </summary>
        private void _CreateItems()
        {
            // A new menu is built on every call and replaces the old one at the end.
            NSMenu menu = new NSMenu("AcctMenu");

            nfloat fWidth = 0;
            if (FormComponentView != null)
            {
                // The item views' width is derived from the form view's frame; it stays 0 while no
                // component view exists.
                fWidth = FormComponentView.GetControlWidth(Form.FormView.Frame.Width);
            }

            // With no list, there is a single display-only item for the selected account and no
            // null choice, which matches OnSelectedAcctChanged selecting index 0; if nothing is
            // selected either, the menu stays empty.
            if ((Accts is null) || (Accts.Length == 0))
            {
                if (SelectedAcct is not null)
                {
                    NSMenuItem aMenuItem = new NSMenuItem
                    {
                        Title = SelectedAcct.AcctName,
                        RepresentedObject = new WrapperAcct(SelectedAcct)
                    };

                    aMenuItem.View = new AccountHeaderComponentView(fWidth, SelectedAcct, aMenuItem) { LeftMargin = 0, RightMargin = 0 };
                    aMenuItem.Image = FinModelImages.GetImage(FormIconsSourceCollection.Singleton, SelectedAcct);

                    menu.AddItem(aMenuItem);
                }
            }
            else
            {
                // The null-choice item carries no RepresentedObject. Picking it sets SelectedAcct
                // to null, and the cell then draws only the title.
                NSMenuItem aNullMenuItem = new NSMenuItem(Txt.Get("AcctSelectorComponentImpl_NullChoice"));
                menu.AddItem(aNullMenuItem);

                foreach (Acct aAcct in Accts)
                {
                    NSMenuItem aInnerMenuItem = new NSMenuItem
                    {
                        Title = aAcct.AcctName
                    };

                    aInnerMenuItem.View = new AccountHeaderComponentView(fWidth, aAcct, aInnerMenuItem);
                    aInnerMenuItem.RepresentedObject = new WrapperAcct(aAcct);
                    aInnerMenuItem.Image = FinModelImages.GetImage(FormIconsSourceCollection.Singleton, aAcct);
                    // The checkmark goes on the item whose account equals SelectedAcct by ==.
                    aInnerMenuItem.State = aAcct == SelectedAcct ? NSCellStateValue.On : NSCellStateValue.Off;

                    menu.AddItem(aInnerMenuItem);
                }
            }

            m_aCombo.Menu = menu;
        }
        /// <summary>
        /// </summary>
        protected void Combo_ItemSelected(object sender, EventArgs e)
        {
            // With no list, the lone item is display-only, so picks are ignored.
            if ((Accts is null) || (Accts.Length == 0))
            {
                return;
            }

            // A null-choice pick yields null from the as-cast, which clears SelectedAcct.
            WrapperAcct aWrapperAcct = m_aCombo.SelectedItem.RepresentedObject as WrapperAcct;
            SelectedAcct = aWrapperAcct?.Acct;
        }

        /// <summary>
        /// NSObject wrapper that lets a managed Acct ride in a menu item's RepresentedObject.
        /// </summary>
        private class WrapperAcct : NSObject
        {
            public Acct Acct;

            public WrapperAcct(Acct aAcct)
            {
                Acct = aAcct;
            }
        }

        /// <summary>
        /// Manual drawing is performed for the button. Manual drawing provides support for relatively alignent
        /// of both 'affordability icon' and 'drop down image'. Also provides better support for dark mode conmpatibility than standard color logic.
        /// </summary>
        private class AcctPopupCell : NSPopUpButtonCell
        {
            private static nfloat PADDING = 8;
            /// <summary>
            /// 8 + 36 + 8 = 52 points; CellSize and the constructor's frame both use it.
            /// </summary>
            public static nfloat HEIGHT = PADDING + 36 + PADDING;

            /// <summary>
            /// Fonts are resolved once per cell from the app theme.
            /// </summary>
            private NSFont m_aAcctNameFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.ButtonLabel);
            private NSFont m_aSublineFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.SitatusLabel);

            /// <summary>
            /// Dropdown image is a standard resource adjusted in size. 
            /// </summary>
            private NSImage m_aDropDownImage = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Chevron).Resize(new CGSize(18, 18));

            public AcctPopupCell()
            {
                PreferredEdge = NSRectEdge.MinYEdge;
            }

            protected override void Dispose(bool disposing)
            {    
                m_aDropDownImage = null;
                base.Dispose(disposing);
            }
            /// <summary>
            /// Setting the control view re-applies the layer border, because the border lives on
            /// that view's layer.
            /// </summary>
            public override NSView? ControlView
            {
                get
                {
                    return base.ControlView;
                }

                set
                {
                    base.ControlView = value;
                    _BigSurBorder();
                }
            }

            /// <summary>
            /// If OSX is BigSur compatible the button control has a manual border drawing.
            /// </summary>
            private void _BigSurBorder()
            {
                // Big Sur border drawing.
                if (ControlView is not null && MacVersion.IsBigSurOrHigher())
                {
                    // Enabled gives a 1-point divider-coloured border with 4-point corners on the
                    // enabled background; disabled gives a clear border on the disabled
                    // background.
                    ControlView.WantsLayer = true;
                    ControlView.Layer.BorderWidth = 1;
                    ControlView.Layer.CornerRadius = 4;

                    if (Enabled)
                    {
                        ControlView.Layer.BorderColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.CGColor;
                        ControlView.Layer.BackgroundColor = FormTheme.ComponentColorEnabled.CGColor;
                    }
                    else
                    {
                        ControlView.Layer.BorderColor = NSColor.Clear.CGColor;
                        ControlView.Layer.BackgroundColor = FormTheme.ComponentColorDisabled.CGColor;
                    }                 
                }
            }
            /// <summary>
            /// Toggling the enabled state re-applies the layer colours.
            /// </summary>
            public override bool Enabled
            {
                get
                {
                    return base.Enabled;
                }
                set
                {
                    base.Enabled = value;
                    _BigSurBorder();
                }
            }
            public override CGSize CellSize
            {
                get
                {
                    // The height is forced to HEIGHT whatever the content is.
                    return new CGSize(base.CellSize.Width, HEIGHT);
                }
            }
            public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
            {
                // Draw text: title only
                if (SelectedItem?.RepresentedObject is null)
                {
                    // The title-only path draws at (8, 8), a 18-point line, in the primary text
                    // colour.
                    DrawString(Title ?? string.Empty, m_aAcctNameFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new CGRect(PADDING, PADDING, inView.Frame.Width, 18));

                    // Draw image to the right
                    if (Enabled)
                    {
                        // The chevron sits PADDING from the right edge and is centred vertically;
                        // with a 52-point view and an 18-point image, y = 26 - 9 = 17.
                        m_aDropDownImage?.Draw(new CGRect(inView.Frame.Width - m_aDropDownImage.Size.Width - PADDING, inView.Frame.Height / 2 - m_aDropDownImage.Size.Height / 2, m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height), new CGRect(0, 0, m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height), NSCompositingOperation.SourceOver, 1, true, null);
                    }

                    return;
                }

                // If the cast fails, only the chevron is drawn before returning.
                WrapperAcct aWrapperAcct = SelectedItem.RepresentedObject as WrapperAcct;

                // Draw newly laid out dropdown image
                if (Enabled)
                {
                    m_aDropDownImage?.Draw(new CGRect(inView.Frame.Width - m_aDropDownImage.Size.Width - PADDING, inView.Frame.Height / 2 - m_aDropDownImage.Size.Height / 2, m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height), new CGRect(0, 0, m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height), NSCompositingOperation.SourceOver, 1, true, null);
                }

                if (aWrapperAcct == null)
                {
                    return;
                }

                // Put padding before the icon if enabled, if not the icon should be placed far left.
                nfloat fPadding = 0;
                // When disabled, the icon sits at x = 0 and no chevron is drawn.
                if (Enabled)
                {
                    fPadding = PADDING;
                }

                CGSize stringSize = CGSize.Empty;

                // Draw account icon 
                NSImage aImage = FinModelImages.GetImage(FormIconsSourceCollection.Singleton, aWrapperAcct.Acct);
                if (aImage != null)
                {
                    // Draws the image minus its lowest 12 points: the source starts at y = 12, so
                    // a 36-point-tall icon renders as a 24-point slice at (fPadding, 8).
                    aImage.Draw(new CGRect(
                        fPadding, 
                        PADDING, 
                        aImage.Size.Width, 
                        aImage.Size.Height - 12),
                        new CGRect(0, 12, aImage.Size.Width, aImage.Size.Height - 12), 
                        NSCompositingOperation.SourceOver, 
                        1, 
                        true, 
                        null);

                    // The text starts at fPadding + image width + PADDING, for example 8 + 24 + 8
                    // = 40 when enabled with a 24-wide icon; the info sub-line goes at y = 14 + 8
                    // + 6 = 28. With no image, the text starts at fPadding + 8.
                    stringSize = aImage.Size;
                }

                // Draw acct name next to image
                DrawString(aWrapperAcct.Acct.AcctName ?? string.Empty, m_aAcctNameFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new CGRect(fPadding + stringSize.Width + PADDING, PADDING, inView.Frame.Width, 18));

                // Draw acct info display placed under acctname
                DrawString(aWrapperAcct.Acct.AcctInfoDisplayString ?? string.Empty, m_aSublineFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary, new CGRect(fPadding + stringSize.Width + PADDING, (14 + PADDING + 6), inView.Frame.Width, 14));
            }
            /// <summary>
            /// </summary>
            public override void DrawBezelWithFrame(CGRect frame, NSView controlView)
            {
                // if not big sur, manually draw border.
                if (!MacVersion.IsBigSurOrHigher())
                {
                    // Before Big Sur, the cell fills a rect inset by 1 point and frames it with a
                    // 1-point divider line; when disabled it only fills, with no frame.
                    if (Enabled)
                    {
                        FormTheme.ComponentColorEnabled.Set();
                        NSGraphics.RectFill(new CGRect(1, 1, controlView.Frame.Width - 2, controlView.Frame.Height - 2));

                        AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.Set();
                        NSGraphics.FrameRectWithWidth(new CGRect(1, 1, controlView.Frame.Width - 2, controlView.Frame.Height - 2), 1);
                    }

                    else
                    {
                        FormTheme.ComponentColorDisabled.Set();
                        NSGraphics.RectFill(new CGRect(1, 1, controlView.Frame.Width - 2, controlView.Frame.Height - 2));
                    }
                }
            }

            private void DrawString(string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
            {
                // Font and colour attributes used both to measure and to draw the string.
                var dKeys = new[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor };
                var dVals = new NSObject[] { aFont, aColor };
                var aDictionary = NSDictionary.FromObjectsAndKeys(dVals, dKeys);

                // resize drawn square
                var nstring = new NSString(sMessage);
                // The text is measured with an effectively unbounded 9999 by 9999 box, and the
                // drawing rect takes aRect's origin with the measured size, so aRect's width and
                // height are ignored.
                var boundingArea = nstring.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aDictionary);
                var r = new CGRect(aRect.Location.X, aRect.Location.Y, boundingArea.Size.Width, boundingArea.Size.Height);

                NSStringDrawing_NSString.DrawInRect(nstring, r, aDictionary);
            }
            public override CGRect GetFocusRingMaskBounds(CGRect cellFrame, NSView controlView)
            {
                // The focus ring outlines the whole control rather than just the cell's content.
                return controlView.Bounds;
            }
        }
    }
}
