/*
 * Hosts a multi-line text view inside a form component, next to a mandatory-field button that the
 * base class sets up. Each user edit goes through TextInput, which may rewrite the text and the
 * caret. The form is then laid out and revalidated, and OnTextChanged is raised. SetInput and the
 * rewrite itself set m_fReplacing around their writes, so text this class writes is not passed
 * through TextInput again. The minimum height follows MinMultipleLines, and Dispose removes the
 * handlers that the constructor adds.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms.Elements;
using Galvira.Forms.Extension;
using Galvira.Mac;
using System;

namespace Galvira.Forms
{
    internal class FormMultilineTextComponentImpl : FormTextComponent
    {
        /// <summary>
        /// Height of line
        /// </summary>
        private float LINEHEIGHT = 15;

        /// <summary>
        /// padding around TextField
        /// </summary>
        private float CONTAINERPADDING = 10;

        #region Attributes

        private TextView m_aTextView;
        private NSButton m_aMandatoryButton;
        /// <summary>
        /// True while this class writes the text view itself; _EditText_TextChanged then skips its
        /// TextInput rewrite.
        /// </summary>
        private bool m_fReplacing;

        #endregion
        #region Constructors

        #region FormMultilineTextComponentImpl

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormMultilineTextComponentImpl(FormPanelImpl aPanel)
            : base(aPanel)
        {
            m_aTextView = FormComponentFactoryImpl.CreateMultilineTextView();
            m_aMandatoryButton = CreateMandatoryButton();
            SetComponentView(m_aTextView, m_aMandatoryButton, null, null);

            // Dispose undoes these subscriptions; without that, the text view would keep calling
            // into a disposed component.
            m_aTextView.TextDidChange += _EditText_TextChanged;
            m_aTextView.TextDidEndEditing += _EditText_FocusChange;

            SetUpMandatoryButton(m_aMandatoryButton);
            SetAccessibilty();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// We need to release event.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            // Handlers are detached before base disposal, and the null check covers a text view
            // that is missing.
            if (m_aTextView != null)
            {

                m_aTextView.TextDidChange -= _EditText_TextChanged;
                m_aTextView.TextDidEndEditing -= _EditText_FocusChange;
            }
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
            if (m_aTextView != null)
            {
                // The flag around the assignment keeps _EditText_TextChanged from passing this
                // programmatic value through TextInput. Layout and accessibility are refreshed
                // even when the text view is missing.
                m_fReplacing = true;
                m_aTextView.Value = sInputText;
                m_fReplacing = false;
            }

            Form.Layout();
            SetAccessibilty();
        }
        #endregion

        #region OnMinMultipleLinesChanged

        /// <summary>
        /// Layout when <see cref="FormTextComponent.MinMultipleLines"/> is changed.
        /// </summary>
        protected override void OnMinMultipleLinesChanged(EventArgs e)
        {
            // Only the height changes, and the current minimum width is kept. For example,
            // MinMultipleLines 3 gives 3 * 15 + 10 = 55 points. Layout runs after the base
            // notification.
            m_aTextView.MinSize = new CoreGraphics.CGSize(m_aTextView.MinSize.Width, MinMultipleLines * LINEHEIGHT + CONTAINERPADDING);
            base.OnMinMultipleLinesChanged(e);
            Form.Layout();
        }
        #endregion
        #region Select

        /// <summary>
        /// Gets focus
        /// </summary>
        public override void Select()
        {
            // Focus is moved only once the view is in a window; otherwise nothing happens. After
            // focus is set, all of the text is selected.
            if (m_aTextView.Window != null)
            {
                m_aTextView.Window.MakeFirstResponder(m_aTextView);
                m_aTextView.SelectAll(NSObject.FromObject(m_aTextView.Value));
            }
        }
        #endregion

        #region OnLabelChanged
        /// <summary>
        /// Called when Label is changed.
        /// </summary>
        protected override void OnLabelChanged(EventArgs e)
        {
            base.OnLabelChanged(e);
            Form.Layout();
        }
        #endregion

        #region GetControl
        /// <summary>
        /// Returns control.
        /// </summary>
        public override NSView GetControl()
        {
            return m_aTextView;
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
            // The view is laid out first, so the frame height read next reflects its current
            // content.
            m_aTextView.AdjustLayout();
            return m_aTextView.Frame.Height;
        }
        #endregion

        #region GetKeyView

        /// <summary>
        /// Returns key view.
        /// </summary>
        public override NSView GetKeyView()
        {
            return m_aTextView;
        }

        /// <summary>
        /// Sets next key view.
        /// </summary>
        public override void SetNextKeyView(NSView aView)
        {
            m_aTextView.NextKeyView = aView;
        }
        #endregion

        #region Events
        /// <summary>
        /// Event for text changes.
        /// </summary>
        private void _EditText_TextChanged(object sender, EventArgs e)
        {
            if (!m_fReplacing)
            {

                // The caret location is passed by ref so TextInput can move it to match the
                // rewritten text. The view then gets the new text and an empty selection at that
                // position.
                m_fReplacing = true;
                int position = 0;
                position = (int)m_aTextView.SelectedRange.Location;
                string sText = TextInput(m_aTextView.Value, ref position);
                m_aTextView.Value = sText;
                m_aTextView.SelectedRange = new NSRange(position, 0);
                m_fReplacing = false;
            }

            // These steps run for every change, including changes that arrive while m_fReplacing
            // is set.
            SetAccessibilty();
            Form.Layout();
            Form.FormRevalidateComponents();

            OnTextChanged(EventArgs.Empty);
        }

        private void _EditText_FocusChange(object sender, EventArgs e)
        {
            // When editing ends, the base focus-loss handling runs and then the form is laid out
            // again.
            LooseFocus();
            Form.Layout();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            var enabled = EffectiveEnabled;
            // Editing and the border both follow EffectiveEnabled, so a disabled view shows plain,
            // non-editable text.
            m_aTextView.Editable = enabled;
            m_aTextView.Border = enabled;
            base.OnEnabledChanged(e);

        }
        #endregion
    }
}
