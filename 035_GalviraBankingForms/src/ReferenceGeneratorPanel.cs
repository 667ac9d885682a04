/*
 * Lets the user build a structured reference by typing a number of at most ten digits. The
 * reference field shows the form object's prefix combined with that number padded to ten digits.
 * The form object must be a ReferenceObject. Fill-in seeds the number from its current reference,
 * each keystroke rebuilds the read-only reference text, and read-out parses that text back into
 * the object's Reference.
 */
using System;

using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
    public class ReferenceGeneratorPanel : FormPanelImpl
    {
        private string                      m_sHeading;
        private string                      m_sBodyText;

        private FormTextComponent           m_aNumberTextBox;
        private FormTextComponent           m_aReferenceTextBox;

        public ReferenceGeneratorPanel(string sHeading, string sBodyText)
        {
            m_sHeading = sHeading;
            m_sBodyText = sBodyText;

            FormTitle = Txt.Get("ReferenceGeneratorPanel_FormTitle");
        }

        protected override void OnFormCreate()
        {
            AddHeader(m_sHeading);
            
            AddSmallText(m_sBodyText);

            // EditText (FormInputTextField plus label)

            m_aNumberTextBox = AddTextComponent(Txt.Get("ReferenceGeneratorPanel_NumberLabel"), FormTextInputMode.Numeric, FormAccessory.None);
            m_aNumberTextBox.Mandatory = true;
            // Ten digits matches the PadLeft width in ReferenceTextBox_TextChanged, so padding
            // only ever adds zeros.
            m_aNumberTextBox.MaxLength = 10;
            m_aNumberTextBox.Squeeze = true;
            m_aNumberTextBox.SubmitOnEnter = true;
            m_aNumberTextBox.SelectAllWhenFocused = true;

            m_aNumberTextBox.TextChanged += ReferenceTextBox_TextChanged;

            m_aReferenceTextBox = AddTextComponent(Txt.Get("ReferenceGeneratorPanel_ReferenceLabel"), FormTextInputMode.Normal, FormAccessory.None);
            // This field is display only; its text is set solely by ReferenceTextBox_TextChanged.
            m_aReferenceTextBox.Enabled = false;
            m_aReferenceTextBox.TextSize = FormTextSize.Medium;
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            var aReference = (ReferenceObject)aObject;


            // Prefill the number with everything after the prefix.

            string sReference = aReference.Reference.ReferenceValue;
            if(!string.IsNullOrEmpty(sReference))
            {
                // Only leading zeros are removed, so "0000000042" becomes "42"; a null or empty
                // value stays as it is.
                sReference = sReference.TrimStart('0');
            }
            m_aNumberTextBox.Text = sReference;
        }

        protected override void OnFormReadOut(object aObject)
        {
            base.OnFormReadOut(aObject);

            var aReference = (ReferenceObject)aObject;

            // The model gets whatever the generated text parses to; an empty number leaves a null
            // text for TryCapture.
            aReference.Reference = SepaRF.TryCapture(m_aReferenceTextBox.Text);
        }

        private void ReferenceTextBox_TextChanged(object sender, EventArgs e)
        {
            // Reads the prefix from FormObject, so this handler depends on the form having been
            // filled in with a ReferenceObject.
            var aReference = (ReferenceObject)FormObject;
            var sPrefix = aReference.Prefix;

            // Create the reference from the prefix followed by a padded numeric value.

            string sNumber = m_aNumberTextBox.Text;
            string sNewReference = null;
            if(!string.IsNullOrEmpty(sNumber))
            {
                // For example, "42" becomes "0000000042" before BuildID joins it to the prefix; an
                // empty number instead clears the reference field.
                sNumber = sNumber.PadLeft(10, '0');
                sNewReference = SepaUtil.BuildID(sPrefix, sNumber);
            }

            m_aReferenceTextBox.Text = sNewReference;
        }
    }
}
