using Foundation;

namespace Galvira.AppBase
    {
    // NOTE Avoid using the Xamarin.Essentials namespace in this core product NuGet because we don't want to create 
    // a dependency that would propagate and have to be added to projects using this core product NuGet.
    
    internal sealed class AppSettingsApple : IAppSettings
        {
        /// <summary>
        /// All instances read and write the standard user defaults. The publisher and file names
        /// given to CreateSettings are not used.
        /// </summary>
        private NSUserDefaults m_aUserDefaults;
        
        public AppSettingsApple()
            {
            m_aUserDefaults = NSUserDefaults.StandardUserDefaults;
            }
        
        
        public string GetValue(string sValueName)
            {
            // Returns null when the key is absent or its value is not a string.
            return m_aUserDefaults.StringForKey(sValueName);
            }
        
        
        public void SetValue(string sValueName, string sValue)
            {
            m_aUserDefaults.SetString(sValue, sValueName);
            // Each write is synchronized at once, so the value reaches disk without waiting for
            // the system's periodic save.
            m_aUserDefaults.Synchronize();
            }
        
        
        public void DeleteValue(string sValueName)
            {
            m_aUserDefaults.RemoveObject(sValueName);
            m_aUserDefaults.Synchronize();
            }

        
        public void Flush()
            {
            m_aUserDefaults.Synchronize();
            }
        }
    }
