/*
 * Wraps the application-wide settings so that each value is stored under a name prefixed with the
 * model's wallet file GUID, which keeps the settings of different wallet files apart. Every call
 * is passed on to the shared settings object with the prefixed name.
 */
using Galvira.AppBase;

namespace Galvira.FinModel
{
    public class LocalModelSettings : IAppSettings
    {
        private IAppSettings m_aLocalSettings;
        private string m_sPrefix;

        internal LocalModelSettings(Model aModel)
        {
            m_aLocalSettings = App.Singleton.Settings;
            // The "N" format writes the GUID as 32 hex digits without hyphens, and the underscores
            // on both sides keep the prefix apart from the value name.
            m_sPrefix = "_" + aModel.WalletFile.FileGuid.ToString("N") + "_";
        }

        public void SetValue(string sValueName, string sValue)
        { m_aLocalSettings.SetValue(m_sPrefix + sValueName, sValue); }

        public string GetValue(string sValueName)
        { return m_aLocalSettings.GetValue(m_sPrefix + sValueName); }

        public void DeleteValue(string sValueName)
        { m_aLocalSettings.DeleteValue(m_sPrefix + sValueName); }

        public void Flush()
        { m_aLocalSettings.Flush(); }
    }
}
