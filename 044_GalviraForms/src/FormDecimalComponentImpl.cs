using System;
using System.Linq;
using Android.Widget;

namespace Galvira.Forms
{
    /// <summary>
    /// The FormDecimalComponent implementation for the Android platform.
    /// </summary>
    public class FormDecimalComponentImpl : FormDecimalComponent
    {
        private EditText m_aEditText;

        /// <summary>Constructs from form and Android EditText.</summary>
        public FormDecimalComponentImpl(FormPanelImpl aForm, EditText aEditText)
            : base(aForm)
        {
            m_aEditText = aEditText;

            // Plain text input with no suggestions rather than a numeric keyboard, so the
            // component parses and checks the text itself; right gravity keeps digits aligned like
            // a number column.
            m_aEditText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions;
            m_aEditText.SetSingleLine(true);
            m_aEditText.Gravity = Android.Views.GravityFlags.Right;

            SetupEditTextEvents(m_aEditText);
        }

        /// <summary>Sets input text.</summary>
        protected override void SetInput(string sInputText)
        {
            SetEditTextInput(sInputText);
        }

        /// <summary>Handles change in Hint to pass to EditText.</summary>
        protected override void OnHintChanged(EventArgs e)
        {
            // The EditText hint is set before the base handler runs, so listeners already see the
            // updated hint.
            m_aEditText.Hint = this.Hint;
            base.OnHintChanged(e);
        }
    }
}
