using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModelClient;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Settings page for opting in to or out of telemetry.
    /// </summary>
    public class SettingsPrivacyPanel : BankingPanelImpl
    {
        //
        // Private members
        //

        FormCheckBoxComponent   m_aTelemetryCheckBoxComp;


        //
        // Public class properties
        //

        public static bool HasSettings
        {
            // True only when a service host name is configured.
            get { return !string.IsNullOrEmpty(FimServiceConfig.HostName); }
        }


        //
        // Constructors
        //

        /// <summary>
        /// Constructs this form panel
        /// </summary>
        /// <param name="aModel">Monetary object database</param>
        public SettingsPrivacyPanel(Model aModel)
            : base(aModel)
        {
            FormIconName = "PrefsPrivacy";
            FormTitle = Txt.Get("SettingsPrivacyPanel_Title");
        }


        //
        // Protected methods
        //

        /// <summary>
        /// Called when the form is created
        /// </summary>
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("SettingsPrivacyPanel_TelemetryHeading"));
            AddSmallText(Txt.Get("SettingsPrivacyPanel_TelemetryBodyText"));
            m_aTelemetryCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("SettingsPrivacyPanel_TelemetryCheckBox"));
        }

        /// <summary>
        /// Called when the form is filled in with data
        /// </summary>
        /// <param name="aObject">Unused</param>
        protected override void OnFormFillIn(object aObject)
        {
            // The check box shows consent, which is the inverse of the stored "disabled" flag.
            m_aTelemetryCheckBoxComp.Checked = !LocalSettings.TelemetryDisabled;
        }

        /// <summary>
        /// Called when the form is read back out after changes have been made
        /// </summary>
        /// <param name="aObject">Unused</param>
        protected override void OnFormReadOut(object aObject)
        {
            // Unchecking stores TelemetryDisabled = true. The value is written only on read-out,
            // not when the box is toggled.
            LocalSettings.TelemetryDisabled = !m_aTelemetryCheckBoxComp.Checked;
        }
    }
}
