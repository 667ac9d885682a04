/*
 * Wraps a secure, masked text field as a form password field with a mandatory-field button. Text
 * input and edit events go through the base helpers SetEditTextInput and SetupEditTextEvents
 * rather than through handlers in this class, so Dispose has nothing of its own to release. The
 * hint is shown as placeholder text. The enabled state switches editing, border and bezel on the
 * field, while the field stays selectable in both states.
 */
using AppKit;
using CoreGraphics;
using Galvira.Forms.Extension;
using Galvira.Mac;
using System;

namespace Galvira.Forms
{
    /// <summary>
    /// This is FormPasswordComponent implementation for Mac.
    /// </summary>
    public class FormPasswordComponentImpl : FormPasswordComponent
    {
        #region Attributes
        /// <summary>
        /// Place where we store EditText control.
        /// </summary>
        private NSSecureTextField m_aTextField;
        private NSButton m_aMandatoryButton;
        #endregion

        #region Constructors

        #region FormPasswordComponentImpl

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormPasswordComponentImpl(FormPanelImpl aPanel)
            : base(aPanel)
        {
            // The field and the mandatory button are registered with the base before the button is
            // configured and the field's edit events are wired.
            m_aTextField = FormComponentFactoryImpl.CreatePasswordField();
            m_aMandatoryButton = CreateMandatoryButton();
            SetComponentView(m_aTextField, m_aMandatoryButton, null, null);

            SetUpMandatoryButton(m_aMandatoryButton);
            SetupEditTextEvents(m_aTextField);

            SetAccessibilty();
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool fDisposing)
        {
            base.Dispose(fDisposing);
        }
        #endregion

        #endregion
        public override bool HasReadOnlyView
        {
            get
            {
                // Reports false for every instance of this component.
                return false;
            }
        }
        #region SetInput

        /// <summary>
        /// Update Text input and layout
        /// </summary>
        protected override void SetInput(string sInputText)
        {
            // Input is applied through the shared base helper rather than written to the field
            // here.
            SetEditTextInput(sInputText);
        }
        #endregion

        /// <summary>
        /// Update hint.
        /// </summary>
        protected override void OnHintChanged(EventArgs e)
        {
            // A null hint becomes an empty placeholder, which replaces any earlier one.
            m_aTextField.Cell.SetPlaceHolderColorText(Hint ?? string.Empty);
            base.OnHintChanged(e);
        }
        #region Select
        /// <summary>
        /// Gets focus
        /// </summary>
        public override void Select()
        {
            // Focus is requested only when the field is in a window; otherwise nothing happens.
            // Unlike the multi-line component, no text gets selected.
            if (m_aTextField.Window != null)
            {
                m_aTextField.Window.MakeFirstResponder(m_aTextField);
            }
        }
        #endregion

        #region GetControl
        /// <summary>
        /// Returns control.
        /// </summary>
        public override NSView GetControl()
        {
            return m_aTextField;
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
            // The field is sized to its content, so the frame height reflects the current font and
            // text.
            m_aTextField.SizeToFit();
            return m_aTextField.Frame.Height;
        }
        #endregion

        #region GetKeyView

        /// <summary>
        /// Returns key view.
        /// </summary>
        public override NSView GetKeyView()
        {
            return m_aTextField;
        }

        /// <summary>
        /// Sets next key view.
        /// </summary>
        public override void SetNextKeyView(NSView aView)
        {
            m_aTextField.NextKeyView = aView;
        }
        #endregion


        protected override void OnEnabledChanged(EventArgs e)
        {
            var enabled = EffectiveEnabled;
            m_aTextField.Editable = enabled;
            m_aTextField.Bordered = enabled;
            // Selectable stays true in both states, while editing, border and bezel follow
            // EffectiveEnabled.
            m_aTextField.Selectable = true;
            m_aTextField.Bezeled = enabled;
            base.OnEnabledChanged(e);

        }
    }
}
