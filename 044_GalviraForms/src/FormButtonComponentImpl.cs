/*
 * Wraps a WPF Button as a form component. Clicks are forwarded to OnClick, and changes to the
 * enabled state, caption and kind are copied onto the button. The button's kind selects its style:
 * AccentedTextButton gets the accent style, and every other kind gets the form's default Button
 * style.
 */
using System;
using System.Windows;
using Controls = System.Windows.Controls;

using Galvira.AppBase;

namespace Galvira.Forms
{
    public class FormButtonComponentImpl : FormButtonComponent
    {
        private Controls.Button m_aButton;

        public FormButtonComponentImpl(FormPanelImpl aPanel) : base(aPanel)
        {
            m_aButton = new Controls.Button();
            m_aButton.Click += new RoutedEventHandler(Button_Click);

            // The constructor assigns an explicit style only when Kind is not TextButton. Any
            // later kind change calls _SetStyle regardless of the kind.
            if (Kind != FormButtonKind.TextButton)
            {
                _SetStyle();
            }

            SetControl(m_aButton, VerticalAlignment.Top, null);
        }

        protected override void Dispose(bool fDisposing)
        {
            // Removing a new delegate instance still detaches the handler, because delegates
            // compare equal when their target and method are the same.
            if (fDisposing && (m_aButton != null))
            {
                m_aButton.Click -= new RoutedEventHandler(Button_Click);
                m_aButton = null;
            }

            base.Dispose(fDisposing);
        }

        //=================================================================================================
        // FormComponentImpl implementation
        //-------------------------------------------------------------------------------------------------

        protected override void OnEnabledChanged(EventArgs e)
        {
            // EffectiveEnabled is used rather than a local flag, so the button follows whatever
            // enabled state the base class computes.
            m_aButton.IsEnabled = EffectiveEnabled;
            base.OnEnabledChanged(e);
        }

        protected override void OnCaptionChanged(EventArgs e)
        {
            m_aButton.Content = Caption;
            base.OnCaptionChanged(e);
        }

        protected override void OnKindChanged(EventArgs e)
        {
            _SetStyle();
            base.OnKindChanged(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick(EventArgs.Empty);
        }

        private void _SetStyle()
        {
            Style oStyle;

            if (Kind == FormButtonKind.AccentedTextButton)
            {
                oStyle = Form.GetStyle("ShinyAccentButtonStyle");
            }
            else
            {
                oStyle = Form.GetStyle(typeof(Controls.Button));
            }

            m_aButton.Style = oStyle;
        }
    }
}
