/*
 * Resolves and creates the folders an app shares through a macOS application group container, and
 * keeps a small plist of shared settings in it. The group identifier comes from the app manifest.
 * ContainerPath picks the container location once and caches it. The preferences and data folders
 * are built beneath it the same way, each created on first access. Shared settings are read from
 * and written to Settings.plist in the preferences folder on every call, with no in-memory copy.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using ObjCRuntime;
using Galvira.AppBase;

namespace Galvira
    {
    public static class MacGroupContainer
        {
        private const string SGROUPCONTAINERKEY = "MacContainerGroup";
        
        /// <summary>
        /// This initializer runs when the type is first used and reads GroupID, so App.Singleton
        /// and its manifest must exist before any member of this class is touched.
        /// </summary>
        private static string PATHGROUPCONTAINER = "Library/Group Containers/" + GroupID;
        
        private static string PATHPREFCONTAINER = "Settings";
        
        private static string PATHDATACONTAINER = "Documents";

        /// <summary>
        /// These caches are filled on first access and never reset, so later manifest or sandbox
        /// changes are not picked up.
        /// </summary>
        private static string g_sContainerPath = null;

        private static string g_sPreferencesFolderPath = null;

        private static string g_sDataFolderPath = null;


        /// <summary>
        /// Returns an NSString handle for the home folder. Under the sandbox that is the app's
        /// container home.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/Foundation.framework/Foundation", 
            EntryPoint = "NSHomeDirectory")]
        public static extern IntPtr NSHomeDirectory();

        public static string GroupID
            {
            get
                {
                return App.Singleton.Manifest.GetValue(SGROUPCONTAINERKEY);
                }
            }


        public static string ContainerPath
            {
            get
                {
                if (g_sContainerPath == null)
                    {
                    // There are three outcomes. With no group id, the container is Documents/<app
                    // full name>. When sandboxed or on macOS 10.8 and later, the file manager
                    // supplies the group container. Otherwise the path is built under the home
                    // folder. Because || short-circuits, SystemVersion, which is null under the
                    // sandbox, is only read when not sandboxed.
                    if (GroupID == null)
                        {
                        g_sContainerPath = Path.Combine(_GetDirectory(NSSearchPathDirectory.DocumentDirectory), 
                            App.Singleton.Manifest.AppFullName);
                        }
                    else if (App.Singleton.AppSandboxed || (MacInfo.SystemVersion.CompareTo(new Version(10, 8)) >= 0))
                        {
                        g_sContainerPath = NSFileManager.DefaultManager.GetContainerUrl(GroupID).Path;
                        }
                    else 
                        {
                        g_sContainerPath = Path.Combine(HomeDirectory, PATHGROUPCONTAINER);
                        }
                    // Whichever path was chosen is created if it is missing, so callers can write
                    // into it at once.
                    if (!Directory.Exists(g_sContainerPath))
                        {
                        Directory.CreateDirectory(g_sContainerPath);
                        }
                    }
                return g_sContainerPath;
                }
            }


        private static string _GetDirectory(NSSearchPathDirectory nDirectory)
            {
            var asFolders = NSSearchPath.GetDirectories(nDirectory,
                NSSearchPathDomain.User, true);
            if (asFolders == null || asFolders.Length == 0)
                {
                return null;
                }
            return asFolders[0];
            }

        public static string HomeDirectory
            {
            get
                {
                return ((NSString)Runtime.GetNSObject(NSHomeDirectory())).ToString();
                }
            }


        public static string PreferencesFolderPath
            {
            get
                {
                if (g_sPreferencesFolderPath == null)
                    {
                    g_sPreferencesFolderPath = Path.Combine(ContainerPath, PATHPREFCONTAINER);
                    if (!Directory.Exists(g_sPreferencesFolderPath))
                        {
                        Directory.CreateDirectory(g_sPreferencesFolderPath);
                        }
                    }
                return g_sPreferencesFolderPath;
                }
            }

        public static string ICloudFolderPath
            {
            get
                {
                // The parameter is a path relative to the home folder. If it is absolute,
                // Path.Combine returns it unchanged.
                var s = App.Singleton.Manifest.GetAppParameter("iCloudDrive_FolderPath");
                if (string.IsNullOrWhiteSpace(s))
                    {
                    return null;
                    }
                var asBasePath = HomeDirectory;
                return Path.Combine(asBasePath, s);
                }
            }


        public static string ICloudFolderHelpLink
            {
            get
                {
                var s = App.Singleton.Manifest.GetAppParameter("iCloudDrive_FolderPathHelpLink");
                if (string.IsNullOrWhiteSpace(s))
                    {
                    return null;
                    }
                return s;
                }
            }


        public static void OpenICloudFolderHelpLink()
            {
            // Does nothing when no help link is configured.
            var s = ICloudFolderHelpLink;
            if (string.IsNullOrWhiteSpace(s))
                {
                return;
                }
            var aUrl = new NSUrl(s);
            NSWorkspace.SharedWorkspace.OpenUrl(aUrl);
            }


        public static string DataFolderPath
            {
            get
                {
                if (g_sDataFolderPath == null)
                    {
                    g_sDataFolderPath = Path.Combine(ContainerPath, PATHDATACONTAINER);
                    if (!Directory.Exists(g_sDataFolderPath))
                        {
                        Directory.CreateDirectory(g_sDataFolderPath);
                        }
                    }
                return g_sDataFolderPath;
                }
            }

        
        private static string g_sSettingsFileName = "Settings.plist";

        public static string SettingsPath
            {
            get { return Path.Combine(PreferencesFolderPath, g_sSettingsFileName); }
            }

        
        /// <summary>
        /// Each call loads the whole plist, or starts an empty one, sets the key and writes the
        /// file back atomically. A null or blank value writes nothing, so it neither stores nor
        /// removes the key. Failures are logged, not thrown.
        /// </summary>
        public static void SetSharedContainerSetting(string sName, string sValue)
            {
            try
                {
                NSMutableDictionary aSettingsList;
                if (File.Exists(SettingsPath))
                    {
                    aSettingsList = new NSMutableDictionary(SettingsPath);
                    }
                else 
                    {
                    aSettingsList = new NSMutableDictionary();
                    }
                if (!string.IsNullOrWhiteSpace(sValue))
                    {
                    aSettingsList.SetValueForKey(new NSString(sValue), new NSString(sName));
                    aSettingsList.WriteToUrl(NSUrl.FromFilename(SettingsPath), true);
                    }
                }
            catch (Exception x)
                {
                App.Singleton.Logging.Exception(x);
                }
            }

        
        public static string GetSharedContainerSetting(string sName)
            {
            // Returns null when the file or the key is missing, or when reading fails. Otherwise
            // it returns the stored value's text.
            if (!File.Exists(SettingsPath))
                {
                return null;
                }
            string xResult = null;
            try
                {
                var aSettingsList = new NSDictionary(SettingsPath);
                aSettingsList.TryGetValue(new NSString(sName), out NSObject xval);
                if (xval != null)
                    {
                    xResult = xval.ToString();
                    }
                }
            catch (Exception x)
                {
                App.Singleton.Logging.Exception(x);
                }
            return xResult;
            }
        }
    }
