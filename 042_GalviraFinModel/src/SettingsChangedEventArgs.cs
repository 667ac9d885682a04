using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Encapsulates the event data associated with the Model's
    /// SettingsChanged event.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        private string m_sSetting;

        //----------------- Setting --------------

        /// <summary>
        /// Gets the setting that has been changed.
        /// </summary>
        public string Setting
        {
            get {
                return m_sSetting;
            }
        }

        //----------------- constructor --------------

        public SettingsChangedEventArgs(string sSetting)
        {
            m_sSetting = sSetting;
        }
    }
}
