/*
 * Builds a settings page with explanatory text and two check boxes, copying the auto-upload and
 * defrag-before-upload flags of StartSettings into the boxes on fill-in and back out on read-out.
 * OnFormCreate has to run first, because both hooks read the fields it assigns.
 */
using Galvira.Forms;


namespace Galvira.StartForms {
    public class StartSettingsUploadPanel : FormPanelImpl {
        public static bool IsNeeded { get { return true; } }


        private FormCheckBoxComponent m_aAutoUploadCheckBox;
        private FormCheckBoxComponent m_aDefragCheckBox;

        public StartSettingsUploadPanel() {
            FormIconName = "CloudPush";
            FormTitle = Txt.Get("StartSettingsUploadPanel_FormTitle");
        }

        protected override void OnFormCreate() {
            AddHeader(Txt.Get("StartSettingsUploadPanel_Heading"));
            AddSmallText(Txt.Get("StartSettingsUploadPanel_BodyText"));

            AddSmallText(Txt.Get("StartSettingsUploadPanel_AutoUploadText"));
            // The cast makes the null first argument pick the string-typed overload of
            // AddCheckBoxComponent.
            m_aAutoUploadCheckBox = AddCheckBoxComponent((string)null, Txt.Get("StartSettingsUploadPanel_AutoUploadCheckBox"));

            m_aDefragCheckBox = AddCheckBoxComponent((string)null, Txt.Get("StartSettingsUploadPanel_DefragCheckBox"));
        }

        protected override void OnFormFillIn(object aObject) {
            if (m_aAutoUploadCheckBox != null) {
                m_aAutoUploadCheckBox.Checked = StartSettings.AutoUpload;
            }

            // Unlike the auto-upload box, this field has no null check here or in OnFormReadOut,
            // so both rely on OnFormCreate having assigned it.
            m_aDefragCheckBox.Checked = StartSettings.DefragBeforeUpload;
        }

        protected override void OnFormReadOut(object aObject) {
            if (m_aAutoUploadCheckBox != null) {
                StartSettings.AutoUpload = m_aAutoUploadCheckBox.Checked;
            }

            StartSettings.DefragBeforeUpload = m_aDefragCheckBox.Checked;
        }

    }
}
