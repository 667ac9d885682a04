/*
 * Shows a form selector as a pop-up button whose menu starts with a null-choice entry after
 * construction and after every item rebuild. Component index i therefore sits at menu index i + 1,
 * and menu index 0 maps back to -1. Each menu item carries its form item wrapped in
 * WrapperFormSelectorItem, and FormSelectorCell reads that wrapper to draw and size the selected
 * entry with the optional icon, secondary text and value text that the component Flags allow. A
 * borderless text field mirrors Text and is used when the component view switches to read-only
 * mode on disable. Changes to items, flags, selection or mandatory state refresh that text, and
 * most of them also lay out the form again.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms.Extension;
using Galvira.Mac;
using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Implementation of selector.
    /// </summary>
    internal class FormSelectorComponentImpl : FormSelectorComponent
    {
        /// <summary>
        /// Pop-up whose menu index 0 holds the null choice.
        /// </summary>
        private NSPopUpButton m_aCombo;
        /// <summary>
        /// Text field registered as the read-only view; _UpdateReadOnlyView keeps its text in step
        /// with Text.
        /// </summary>
        private NSTextField m_aReadOnlyView;
        private NSButton m_aMandatoryButton;

        #region Constructor
        /// <summary>
        /// Creates instance.
        /// </summary>
        public FormSelectorComponentImpl(FormPanelImpl aPanel)
            : base(aPanel)
        {
            m_aCombo = ElementFactory.CreateNSPopUpButton();
            m_aCombo.WantsLayer = true;
            // The superview does not resize the pop-up; GetComponentHeight sets its size instead.
            m_aCombo.AutoresizingMask = NSViewResizingMask.NotSizable;
            
            m_aMandatoryButton = CreateMandatoryButton();
            SetComponentView(m_aCombo, m_aMandatoryButton, null, null);

            m_aReadOnlyView = ElementFactory.CreateTextField();

            // Styled as plain text, with the primary theme colour, no bezel and a clear
            // background.
            m_aReadOnlyView.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
            m_aReadOnlyView.Bezeled = false;
            m_aReadOnlyView.BackgroundColor = NSColor.Clear;
            this.FormComponentView.SetReadOnlyView(m_aReadOnlyView);




            m_aCombo.Activated += Combo_ItemSelected;

            SetUpMandatoryButton(m_aMandatoryButton);
            SetAccessibilty();

            // The null choice is added at the end of construction, so menu index 0 exists before
            // any item is added or selected.
            _AddNullChoice();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// We need to release event.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            // Detaches the handler and removes the pop-up from its superview before base disposal.
            if (m_aCombo != null)
            {
                m_aCombo.Activated -= Combo_ItemSelected;
                m_aCombo.RemoveFromSuperview();
            }
            base.Dispose(fDisposing);
        }
        #endregion

        #region OnValueChanged

        /// <summary>
        /// Layout when <see cref="FormSelectorComponent.SelectedIndex"/> is changed.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            nint nIndex = SelectedIndex;
            // This step skips past the null choice: SelectedIndex -1 selects menu index 0, and
            // SelectedIndex 2 selects menu index 3. An index past the end of the menu becomes -1,
            // which leaves no menu item selected.
            nIndex++;
            if(nIndex < 0 || nIndex >= m_aCombo.Items().Length)
            {
                nIndex = -1;
            }
            m_aCombo.SelectItem(nIndex);
            base.OnSelectedIndexChanged(e);
            _UpdateReadOnlyView();
            Form.Layout();
        }

        private void _UpdateReadOnlyView()
        {
            // A null Text is shown as an empty string.
            m_aReadOnlyView.StringValue = Text ?? string.Empty;
        }

        /// <summary>
        /// Update when <see cref="Mandatory"/> is changed.
        /// </summary>
        protected override void OnMandatoryChanged(EventArgs e)
        {
            base.OnMandatoryChanged(e);
            // After the base handles the mandatory change, the null-choice title is refreshed
            // first and then the read-only text.
            _RefreshNullChoice();
            _UpdateReadOnlyView();
        }

        /// <summary>
        /// Update when <see cref="NullChoiceText"/> is changed.
        /// </summary>
        protected override void OnNullChoiceTextChanged(EventArgs e)
        {
            base.OnNullChoiceTextChanged(e);
            _RefreshNullChoice();
        }

        /// <summary>
        /// Layout when <see cref="Items"/> is changed.
        /// </summary>
        protected override void OnItemsChanged(EventArgs e)
        {
            // Text is saved before the menu is cleared and restored after the rebuild. Blank or
            // whitespace text is restored as null.
            string hint = Text;
            m_aCombo.RemoveAllItems();
            // The null choice is added again first, so the offset of one still holds for the
            // rebuilt items.
            _AddNullChoice();

            // Flags decide whether icons, secondary text and value text are passed into each item
            // view.
            var fHasImage = (Flags & FormSelectorComponentFlags.WithIcon) != 0;
            var fHasSecondaryText = (Flags & FormSelectorComponentFlags.WithSecondaryText) !=0;
            var fHasValueText = (Flags & FormSelectorComponentFlags.WithValueText) != 0;

            // When Items is null, the menu ends up holding only the null choice.
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    var menuitem = _CreateMenuItem(item, fHasImage, fHasSecondaryText, fHasValueText);
                    m_aCombo.Menu.AddItem(menuitem);
                }
            }
            Text = string.IsNullOrWhiteSpace(hint) ? null : hint;
            base.OnItemsChanged(e);
            _UpdateReadOnlyView();
            Form.Layout();
        }

        /// <summary>
        /// Layout when <see cref="Flags"/> is changed.
        /// </summary>
        protected override void OnFlagsChanged(EventArgs e)
        {
            base.OnFlagsChanged(e);
            _UpdateReadOnlyView();
            Form.Layout();
        }
        #endregion
        #region OnItemSelected

        /// <summary>
        /// Layout when <see cref="FormSelectorComponent.SelectedItem"/> is changed.
        /// </summary>
        protected override void OnItemSelected(EventArgs e)
        {
            base.OnItemSelected(e);
            _UpdateReadOnlyView();
            Form.Layout();
        }
        #endregion
        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aCombo.Enabled = EffectiveEnabled;
            // The bezel follows the enabled state. After the read-only text is refreshed, the
            // component view enters read-only mode exactly when the component is disabled.
            m_aCombo.Cell.Bezeled = EffectiveEnabled;
            base.OnEnabledChanged(e);
            _UpdateReadOnlyView();
            FormComponentView.SetReadOnlyMode(!EffectiveEnabled);
        }
        #region GetControl

        /// <summary>
        /// Returns control.
        /// </summary>
        public override NSView GetControl()
        {
            return m_aCombo;
        }
        #endregion
        #region SetAccessibilty
        /// <summary>
        /// This methos set up all accessibilty variables for Xamarin elements.
        /// </summary>
        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }
        #endregion

        #region GetComponentHeight
        /// <summary>
        /// Height of control.
        /// </summary>
        public override nfloat GetComponentHeight()
        {
            // The current width is kept and only the height from SizeToFit is applied. The
            // read-only view is also fitted before the base computes the final height.
            var size = m_aCombo.Frame.Size;
            m_aCombo.SizeToFit();
            m_aCombo.SetFrameSize(new CGSize(size.Width, m_aCombo.Frame.Height));
            m_aReadOnlyView.SizeToFit();
            return base.GetComponentHeight();
        }
        #endregion

        #region GetKeyView

        /// <summary>
        /// Returns key view.
        /// </summary>
        public override NSView GetKeyView()
        {
            return m_aCombo;
        }

        /// <summary>
        /// Sets next key view.
        /// </summary>
        public override void SetNextKeyView(NSView aView)
        {
            m_aCombo.NextKeyView = aView;
        }
        #endregion

        #region Events
        /// <summary>
        /// Event for item selection.
        /// </summary>
        internal void Combo_ItemSelected(object sender, EventArgs e)
        {
            nint nIndex = m_aCombo.IndexOfSelectedItem;
            // This step undoes the null-choice offset: menu index 0 gives SelectedIndex -1, and
            // menu index 3 gives 2. The selection notification, layout and revalidation then
            // follow in that order.
            nIndex--;
            SelectedIndex = (int)nIndex;
            OnItemSelected(EventArgs.Empty);
            Form.Layout();
            Form.FormRevalidateComponents();
        }
        #endregion
        #region  Private methods 

        private void _RefreshNullChoice()
        {
            // Renames only the entry at index 0, which is the null choice; an empty menu is left
            // unchanged.
            if (m_aCombo.Items().Length > 0)
            {
                var item = m_aCombo.Items()[0];
                item.Title = NullChoiceText ?? string.Empty;
            }
        }



        /// <summary>
        /// Method to add NUll choice item to combo box.
        /// </summary>
        private void _AddNullChoice()
        {
            // The null choice is a plain item with the null-choice text and no icon or extra
            // texts.
            var item = new FormSelectorItem(NullChoiceText ?? string.Empty, null, null, null, null, FormSelectorItemFlags.Default);
            var menuItem = _CreateMenuItem(item, false, false, false);

            m_aCombo.Menu.AddItem(menuItem);


        }

        /// <summary>
        /// Creates and returns <see cref="NSMenuItem"/>.
        /// </summary>
        private NSMenuItem _CreateMenuItem(IFormSelectorItem aItem, bool fHasImage, bool fHasSecondaryText, bool fHasValueText)
        {
            var aImage = fHasImage ? _GetImage(aItem.IconName) : null;
            var sPrimary = aItem.PrimaryText;
            var sSecondary = fHasSecondaryText ? aItem.SecondaryText : null;
            var sValue = fHasValueText ? aItem.ValueText : null;
            CoreGraphics.CGSize aSize = CoreGraphics.CGSize.Empty;
            // Without a component view, the item view gets an empty size. Otherwise it gets the
            // size the pop-up reports for the control width and the component view's height.
            if (FormComponentView != null)
            {
                aSize = m_aCombo.SizeThatFits(new CoreGraphics.CGSize(FormComponentView.GetControlWidth(-1), FormComponentView.Frame.Height));
            }
            var menu = new NSMenuItem();
            var view = new FormSelectorComponentItemView(menu, aSize);
            view.AutoresizingMask = NSViewResizingMask.WidthSizable;
            view.SetItem(aImage, sPrimary, sSecondary, sValue);
            // The view frame starts at the origin with its intrinsic size, and the width-sizable
            // mask lets its width follow its superview.
            view.Frame = new CGRect(CGPoint.Empty, view.IntrinsicContentSize);

            menu.Title = aItem.PrimaryText;
            menu.View = view;
            // Besides the custom view, the menu item also keeps an 18 by 18 copy of the icon.
            menu.Image = Mac.Image.Resize(aImage, new CGSize(18, 18));
            // The wrapper lets the cell get the form item back from the selected menu item.
            menu.RepresentedObject = new WrapperFormSelectorItem(aItem);
            return menu;
        }

        private NSImage _GetImage(string sIcon)
        {
            // Items without an icon name get no image; any other icon is tinted with the primary
            // text colour.
            if(string.IsNullOrEmpty(sIcon))
            {
                return null;
            }
            return Image.TintImage(Form.GetImage(sIcon), AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
        }

        #endregion
    }

    /// <summary>
    /// Holds a form item as an NSObject so that it can be stored in a menu item's
    /// RepresentedObject.
    /// </summary>
    class WrapperFormSelectorItem : NSObject
    {
        public IFormSelectorItem FormSelectorItem;
        public WrapperFormSelectorItem(IFormSelectorItem aItem)
        {
            FormSelectorItem = aItem;
        }
    }

    /// <summary>
    /// Pop-up cell that draws the selected form item itself: icon, primary and secondary text,
    /// right-aligned value text and the drop-down arrow. It also styles the border through the
    /// control view's layer.
    /// </summary>
    class FormSelectorCell : NSPopUpButtonCell
    {
        NSFont g_aFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.TitleFont);
        NSFont g_aSubTitleFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.TitleFontLight);
        nfloat m_aTitleHeight = 12;
        /// <summary>
        /// These are defaults only; the constructor replaces both with heights measured from the
        /// theme fonts.
        /// </summary>
        nfloat m_aSubTitleHeight = 10;


        NSColor m_aColorDisabled = FormTheme.ComponentColorDisabled;
        NSColor m_aColorEnabled = FormTheme.ComponentColorEnabled;

        NSImage m_aDropDownImage;
        FormSelectorComponent m_aFormSelectorComponent;

        /// <summary>
        /// Layout constants in points: the side margin, the vertical margin, the gap after the
        /// icon, and the gap between primary and secondary text.
        /// </summary>
        public const int HMARGIN = 8;
        public const int VMARGIN = 4;
        public const int PADDING = 4;
        public const int VPADDING = 2;


        static FormSelectorCell()
        {
        }

        public FormSelectorCell(FormSelectorComponent aComp)
        {

            // Heights are measured on a fixed sample string so that row heights follow the theme
            // fonts.
            m_aTitleHeight = _FittedString("aA123gG", g_aFont).Height;
            m_aSubTitleHeight = _FittedString("aA123gG", g_aSubTitleFont).Height;
            PreferredEdge = NSRectEdge.MinYEdge;

            m_aFormSelectorComponent = aComp;
            // The drop-down arrow is scaled to 18 by 18 once and reused for every draw.
            m_aDropDownImage = Image.Resize(FormIconsSourceCollection.Singleton.GetImage(FormAccessory.DropDown), new CGSize(18, 18));
        }

        public override CGSize CellSize
        {
            get
            {
                // When no wrapped item is selected and the component has items, the first form
                // item decides the height; otherwise the selected item decides it. The width
                // always comes from the base cell size.
                if (SelectedItem?.RepresentedObject as WrapperFormSelectorItem == null &&
                    m_aFormSelectorComponent.Items != null &&
                    m_aFormSelectorComponent.Items.Count > 0)
                {
                    var item = m_aFormSelectorComponent.Items[0];

                    var aImage = _GetImageForItem(item);
                    var sSecondaray = _GetSecondaryText(item);

                    return GetSizeForItem(base.CellSize.Width, aImage, sSecondaray);

                }
                return GetSizeForItem(base.CellSize.Width, SelectedImage, SelectedSecondary);
            }
        }

        /// <summary>
        /// The height is the title height plus twice VMARGIN, plus the subtitle height and VPADDING
        /// when there is secondary text, raised to the image height if that is larger. For example,
        /// a title of 15 and a subtitle of 12 give 23, or 37 with secondary text; a 16-point icon
        /// changes neither.
        /// </summary>
        public CGSize GetSizeForItem(nfloat nWidth, NSImage aImage, string sSecondary)
        {


            nfloat nHeight = m_aTitleHeight + VMARGIN * 2;
            if (!string.IsNullOrEmpty(sSecondary))
            {
                nHeight += m_aSubTitleHeight + VPADDING;
            }

            if (aImage != null)
            {
                if (nHeight < aImage.Size.Height)
                {
                    nHeight = aImage.Size.Height;
                }
            }

            return new CGSize(nWidth, nHeight);
        }

        protected NSImage SelectedImage
        {
            get
            {
                var item = SelectedFormSelectorItem;
                return _GetImageForItem(item);
            }
        }
        protected string SelectedPrimary
        {
            get
            {
                var item = SelectedFormSelectorItem;
                return item?.PrimaryText;
            }
        }
        protected string SelectedSecondary
        {
            get
            {
                var item = SelectedFormSelectorItem;
                return _GetSecondaryText(item);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected menu item carries no wrapper.
        /// </summary>
        private IFormSelectorItem SelectedFormSelectorItem
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }
                var wItem = SelectedItem.RepresentedObject as WrapperFormSelectorItem;
                if (wItem == null)
                {
                    return null;
                }
                return wItem.FormSelectorItem;
            }
        }

        private NSImage _GetImageForItem(IFormSelectorItem aItem)
        {
            if (aItem == null)
            {
                return null;
            }
            // An icon is returned only when the WithIcon flag is set and the item names an icon.
            // The image is tinted, and an image taller than 18 points is then scaled to 16 by 16.
            if ((m_aFormSelectorComponent.Flags & FormSelectorComponentFlags.WithIcon) == 0)
            {
                return null;
            }
            if (string.IsNullOrEmpty(aItem.IconName))
            {
                return null;
            }
            var image = m_aFormSelectorComponent.Form.GetImage(aItem.IconName);
            if (image != null)
            {
                image = Image.TintImage(image, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
                if (image.Size.Height > 18)
                {
                    image = Image.Resize(image, new CGSize(16, 16));
                }
            }
            return image;

        }
        private string _GetSecondaryText(IFormSelectorItem aItem)
        {
            // Secondary text is returned only when the WithSecondaryText flag is set.
            if ((m_aFormSelectorComponent.Flags & FormSelectorComponentFlags.WithSecondaryText) == 0)
            {
                return null;
            }
            if (aItem == null)
            {
                return null;
            }
            return aItem.SecondaryText;
        }

        protected string SelectedValue
        {
            get
            {
                // Value text is returned only when the WithValueText flag is set.
                if ((m_aFormSelectorComponent.Flags & FormSelectorComponentFlags.WithValueText) == 0)
                {
                    return null;
                }
                var item = SelectedFormSelectorItem;
                return item?.ValueText;
            }
        }

        public override NSView ControlView
        {
            get
            {
                return base.ControlView;
            }
            set
            {
                base.ControlView = value;
                // The layer border is applied again whenever the control view or the enabled state
                // changes.
                _BigSurBorder();
            }
        }
        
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
        
        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            // Nothing is drawn until the cell has a component that is attached to a form.
            if (m_aFormSelectorComponent == null || m_aFormSelectorComponent.Form == null)
            {
                return;
            }
            var aImage = SelectedImage;
            var sValue = SelectedValue;
            var sSecondary = SelectedSecondary;
            var sPrimary = SelectedPrimary;

            

            // The arrow is drawn only when the cell is enabled, 4 points from the right edge and
            // centred vertically.
            if (Enabled)
            {
                m_aDropDownImage.Draw(
                    new CGRect(inView.Frame.Width - m_aDropDownImage.Size.Width - 4, (inView.Frame.Height - m_aDropDownImage.Size.Height) / 2,
                    m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height),
                    new CGRect(0, 0, m_aDropDownImage.Size.Width, m_aDropDownImage.Size.Height),
                    NSCompositingOperation.SourceOver,
                    1,
                    true,
                    null);
            }
            if (SelectedItem !=null && SelectedItem.RepresentedObject != null)
            {
                // Content starts at HMARGIN, and the usable width leaves out both margins and the
                // arrow. For example, a 200-point view with an 18-point arrow gives 166; a
                // 16-point icon then moves the text to x = 28 and cuts the width to 146.
                nfloat xLocation = HMARGIN;
                var width = inView.Frame.Width - HMARGIN * 2 - m_aDropDownImage.Size.Width;
                if (aImage != null)
                {
                    aImage.Draw(new CoreGraphics.CGRect(xLocation, (inView.Frame.Height - aImage.Size.Height) / 2, aImage.Size.Width, aImage.Size.Height),
                            new CGRect(0, 0, aImage.Size.Width, aImage.Size.Height),
                            NSCompositingOperation.SourceOver,
                            1,
                            true,
                            null);
                    xLocation += aImage.Size.Width + PADDING;
                    width -= aImage.Size.Width + 4;
                }

                // Value text is drawn right-aligned, HMARGIN from the right edge and centred
                // vertically.
                if (!string.IsNullOrWhiteSpace(sValue))
                {
                    var size = _FittedString(sValue, g_aFont);
                    width -= size.Size.Width - 4;
                    _DrawString(sValue ?? string.Empty, g_aFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new CGRect(inView.Frame.Width - HMARGIN - size.Width, (inView.Frame.Height - size.Height) / 2, size.Width, size.Height));
                }

                var primarySize = _FittedString(sPrimary ?? string.Empty, g_aFont);
                var secondarySize = _FittedString(sSecondary ?? string.Empty, g_aSubTitleFont);

                // The text block is one or two lines tall depending on whether there is secondary
                // text, and the whole block is centred vertically.
                var nHeight = !string.IsNullOrWhiteSpace(sSecondary) ? primarySize.Height + VPADDING + secondarySize.Height : primarySize.Height;

                var nTop = (inView.Frame.Height - nHeight) / 2;
                if (!string.IsNullOrWhiteSpace(sSecondary))
                {
                    _DrawString(sPrimary, g_aFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new CGRect(xLocation, nTop, width, primarySize.Height));
                    _DrawString(sSecondary ?? string.Empty, g_aSubTitleFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary, new CGRect(xLocation, nTop + VPADDING + primarySize.Height, width, secondarySize.Height));
                }
                else
                {
                    _DrawString(sPrimary, g_aFont, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, new CGRect(xLocation, nTop, width, primarySize.Height));
                }

                
            }
        }

        public override void DrawBezelWithFrame(CGRect frame, NSView controlView)
        {
            // Drawing happens here only before Big Sur. When enabled, a 1-point divider-coloured
            // frame is drawn inset by 1; when disabled, that inset area is filled with background
            // gray. On Big Sur or later this method draws nothing.
            if (!MacVersion.IsBigSurOrHigher())
            {
                if (Enabled)
                {
                    AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.Set();
                    NSGraphics.FrameRectWithWidth(new CoreGraphics.CGRect(1, 1, controlView.Frame.Width - 2, controlView.Frame.Height - 2), 1.0f);
                }
                else
                {
                    FormTheme.BackgroundGray.Set();
                    NSGraphics.RectFill(new CoreGraphics.CGRect(1, 1, controlView.Frame.Width - 2, controlView.Frame.Height - 2));
                }
            }
        }

        public override CGRect GetFocusRingMaskBounds(CGRect cellFrame, NSView controlView)
        {
            // The focus ring uses the whole bounds of the control view rather than the cell frame.
            return controlView.Bounds;
        }

        private void _BigSurBorder()
        {
            // Gives the control view a 1-point border with 4-point rounded corners. When enabled,
            // the border uses the divider colour over the enabled background; when disabled, the
            // border is clear over the disabled background.
            if (ControlView != null)
            {
                ControlView.WantsLayer = true;
                ControlView.Layer.BorderWidth = 1;
                ControlView.Layer.CornerRadius = 4;
                if (Enabled)
                {
                    ControlView.Layer.BorderColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.CGColor;
                    ControlView.Layer.BackgroundColor = m_aColorEnabled.CGColor;
                }
                else
                {

                    ControlView.Layer.BorderColor = NSColor.Clear.CGColor;
                    ControlView.Layer.BackgroundColor = m_aColorDisabled.CGColor;
                }
            }
        }

        private CGRect _DrawString(string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
        {
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
            // Text that is too long for the rectangle is truncated with a trailing ellipsis.
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
            var nsdict = NSDictionary.FromObjectsAndKeys(
                new NSObject[] { aFont, aColor, paragraphStyle },
                new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle });

            NSString nsText = new NSString(sMessage);
            var size = nsText.BoundingRectWithSize(new CGSize(9999, 9999),
                NSStringDrawingOptions.UsesLineFragmentOrigin,
                nsdict);

            // The given origin and width are kept, but the height is the measured text height.
            var newRect = new CGRect(aRect.Location.X, aRect.Location.Y, aRect.Width, size.Size.Height);
            nsText.DrawString(newRect, nsdict);
            return newRect;
        }

        /// <summary>
        /// Measures the text in the given font within a 9999 by 9999 bound, without drawing it.
        /// </summary>
        private static CGRect _FittedString(string sMessage, NSFont aFont)
        {
            var nsdict = NSDictionary.FromObjectsAndKeys(
                new NSObject[] { aFont },
                new NSObject[] { NSStringAttributeKey.Font });

            NSString nsText = new NSString(sMessage);
            return nsText.BoundingRectWithSize(new CGSize(9999, 9999),
                NSStringDrawingOptions.UsesLineFragmentOrigin,
                nsdict);
        }

    }
}
