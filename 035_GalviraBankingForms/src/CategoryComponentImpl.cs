/*
 * Provides a category entry field: an image text field with a mandatory marker and a tree
 * accessory button that opens a popover of Categories. Text input, icon-name changes and category
 * selection all lead to _SetImage and _UpdateReadOnlyView. These look up the icon by
 * CategoryIconName, resize it to 16 by 16, and mirror text and icon into a borderless read-only
 * field. _RefreshTextField reconciles editability, read-only mode and accessory-button state
 * whenever enablement, editability or the selected category changes.
 */
using System;


using Foundation;
using AppKit;
using CoreGraphics;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.BankingForms
{
    /// <summary>
    /// </summary>
    public class CategoryComponentImpl : CategoryComponent
    {
        private TextFieldImage m_aTextField;
        private NSButton m_aMandatoryButton;
        private NSButton m_aAccessoryButton;
        private TextFieldImage m_aReadOnlyView;
        private Model m_aModel;

        /// <summary>
        /// </summary>
        public CategoryComponentImpl(Model aModel, FormPanelImpl aParentFormPanel)
            : base(aParentFormPanel)
        {
            m_aModel = aModel;

            m_aTextField = FormComponentFactoryImpl.CreateImageTextField();
            m_aTextField.WantsLayer = true;

            // Mandatory button
            m_aMandatoryButton = CreateMandatoryButton();

            // Accessory button
            m_aAccessoryButton = CreateAccessoryButton(FormAccessory.Tree);

            // The text field, mandatory marker and tree button are handed to the component view
            // for layout.
            SetComponentView(m_aTextField, m_aMandatoryButton, m_aAccessoryButton);
            SetUpMandatoryButton(m_aMandatoryButton);

            // Routes the text field's editing events through the base component.
            SetupEditTextEvents(m_aTextField);

            m_aAccessoryButton.Activated += AccessoryButton_Clicked;

            // With no bezel and a clear background, the read-only field reads as plain text.
            m_aReadOnlyView = ElementFactory.CreateImageTextField();
            m_aReadOnlyView.Bezeled = false;
            m_aReadOnlyView.BackgroundColor = NSColor.Clear;
            FormComponentView.SetReadOnlyView(m_aReadOnlyView);

            SetAccessibilty();
            // Syncs editability, the read-only view and the button state with the initial flags.
            _RefreshTextField();
        }
        /// <summary>
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            if (m_aAccessoryButton != null)
            {
                m_aAccessoryButton.Activated -= AccessoryButton_Clicked;
            }

            base.Dispose(fDisposing);
        }

        /// <summary>
        /// </summary>
        protected override void SetInput(string sInputText)
        {
            // Input is stored through the base, and then the icon and read-only copy follow it.
            base.SetEditTextInput(sInputText);

            _SetImage();
            _UpdateReadOnlyView();
        }
        /// <summary>
        /// </summary>
        public override NSView GetControl()
        {
            return m_aTextField;
        }
        /// <summary>
        /// </summary>
        public override NSView GetKeyView()
        {
            return m_aTextField;
        }
        /// <summary>
        /// </summary>
        public override void SetNextKeyView(NSView aView)
        {
            m_aTextField.NextKeyView = aView;
        }
        /// <summary>
        /// </summary>
        public override void Select()
        {
            m_aTextField?.Window?.MakeFirstResponder(m_aTextField);
        }
        /// <summary>
        /// </summary>
        public override void SetComponentFrame(CGRect aRect)
        {
            base.SetComponentFrame(aRect);
        }
        /// <summary>
        /// </summary>
        public override nfloat GetComponentHeight()
        {
            // The read-only field is sized to its current text before the base computes the
            // height.
            m_aReadOnlyView.SizeToFit();

            return base.GetComponentHeight();
        }
        /// <summary>
        /// </summary>
        public override NSButton GetAccessoryButton()
        {
            return m_aAccessoryButton;
        }
        /// <summary>
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            _RefreshTextField();

            base.OnEnabledChanged(e);
        }
        /// <summary>
        /// </summary>
        protected override void OnEditableChanged(EventArgs e)
        {
            _RefreshTextField();

            base.OnEditableChanged(e);
        }
        /// <summary>
        /// </summary>
        protected override void OnCategorySelected(CategoryEventArgs e)
        {
            base.OnCategorySelected(e);

            _RefreshTextField();
        }
        /// <summary>
        /// </summary>
        private void _RefreshTextField()
        {
            bool fEditable = EffectiveEnabled && Editable;
            // Editability is only reassigned when it changes; Selectable stays true so the text
            // can still be selected while not editable.
            if (fEditable != m_aTextField.Editable)
            {
                m_aTextField.Editable = fEditable;
                m_aTextField.Selectable = true;
            }

            _UpdateReadOnlyView();
            // Read-only mode depends on EffectiveEnabled alone, so an enabled but non-editable
            // component still shows the text field.
            FormComponentView.SetReadOnlyMode(!EffectiveEnabled);

            m_aAccessoryButton.Enabled = EffectiveEnabled;
            // The tree button is hidden unless the component is both visible and effectively
            // enabled.
            m_aAccessoryButton.Hidden = !(Visible && EffectiveEnabled);
        }
        /// <summary>
        /// </summary>
        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }
        /// <summary>
        /// </summary>
        protected override void OnHintChanged(EventArgs e)
        {
            // The hint becomes the placeholder text, and a null hint becomes empty.
            m_aTextField.Cell.SetPlaceHolderColorText(Hint ?? string.Empty);

            base.OnHintChanged(e);
        }

        /// <summary>
        /// Called when the user clicks the accessory button, which opens the Category hierarchy.
        /// </summary>
        private void AccessoryButton_Clicked(object? sender, EventArgs e)
        {
            NSButton? aButton = GetAccessoryButton();
            if ((aButton == null) || (aButton.Window == null))
            {
                return;
            }

            // Select currently selected category
            Category? aSelectedCategory = null;

            // Empty text preselects the topmost category in the tree; otherwise the category
            // matching the text is looked up.
            if (String.IsNullOrEmpty(Text))
            {
                aSelectedCategory = Categories[0];  // The topmost category
            }
            else
            {
                aSelectedCategory = FindCategory(Text);
            }

            CategoryTreeViewController aCtrl = CategoryTreeViewController.CreateSingleSelection(aSelectedCategory, Categories);

            // Each selection in the tree immediately applies the chosen category through
            // SelectCategory.
            aCtrl.CategoryTable.Selected += (a, s) =>
            {
                aSelectedCategory = aCtrl.CategoryTable.SelectedCategory;

                SelectCategory(aSelectedCategory);
            };

            // The popover is anchored to the accessory button.
            aCtrl.ShowPopover(m_aAccessoryButton);
        }

        /// <summary>
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            _SetImage();
            _UpdateReadOnlyView();

            base.OnTextChanged(e);
        }

        /// <summary>
        /// </summary>
        protected override void OnCategoryIconNameChanged(EventArgs e)
        {
            base.OnCategoryIconNameChanged(e);

            _SetImage();
            _UpdateReadOnlyView();
        }

        /// <summary>
        /// </summary>
        private void _SetImage()
        {
            NSImage? aImage = FinModelImages.GetCategory(
                FormIconsSourceCollection.Singleton, CategoryIconName, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);

            if (aImage != null)
            {
                // Icons are scaled to 16 by 16 for the text field.
                aImage = aImage.Resize(new CGSize(16, 16));
            }

            // The editable and read-only fields get the same image.
            m_aTextField.LeftImage = aImage;
            m_aReadOnlyView.LeftImage = aImage;
        }

        /// <summary>
        /// </summary>
        private void _UpdateReadOnlyView()
        {
            // Copies the current text, null becoming empty, then repeats the icon lookup so the
            // read-only field matches.
            m_aReadOnlyView.StringValue = this.Text ?? string.Empty;

            NSImage? aImage = FinModelImages.GetCategory(
                FormIconsSourceCollection.Singleton, CategoryIconName, AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);

            if (aImage != null)
            {
                aImage = aImage.Resize(new CGSize(16, 16));
            }

            m_aReadOnlyView.LeftImage = aImage;
        }

        /// <summary>
        /// </summary>
        /// <param name="aToolbarComponent"></param>
        protected override void OnToolPickCategory(FormToolbarComponent aToolbarComponent)
        {
        }
    }
}
