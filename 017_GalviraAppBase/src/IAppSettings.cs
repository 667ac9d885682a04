namespace Galvira.AppBase {
    /** \brief Provides storage of application settings as name-value pairs. **/
    public interface IAppSettings {

        #region Public Methods

        /// <summary>
        /// Callers in this file treat null as meaning the value is absent.
        /// </summary>
        string GetValue(string sValueName);
        void SetValue(string sValueName, string sValue);
        /// <summary>
        /// Removes the entry, so a later GetValue is treated as absent.
        /// </summary>
        void DeleteValue(string sValueName);
        void Flush();
        #endregion
    }
} // Galvira.AppBase
