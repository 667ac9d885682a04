/*
 * Gathers facts about the Mac and its runtime: the version of the assembly that defines NSObject,
 * the hardware serial number, the logged-in user name and the macOS version. The serial number is
 * read through IOKit by P/Invoke. The lookup finds the platform expert service, reads its
 * serial-number property and then releases the service handle.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using AppKit;
using CoreFoundation;
using Foundation;

namespace Galvira.AppBase
    {
    public static class MacInfo
        {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingService")]
        static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);
        
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
        static extern IntPtr IOServiceMatching(string s);
        
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperty")]
        static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);
        
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
        static extern int IOObjectRelease(uint o);
        
        
        
        public static string XamarinMacVersion()
            {
            var version = (AssemblyInformationalVersionAttribute[])typeof(NSObject).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true);
            // Everything from the first semicolon on is cut off, so "1.2.3;abc" yields "1.2.3". A
            // string without a semicolon is returned whole.
            string s = ((AssemblyInformationalVersionAttribute)version[0]).InformationalVersion;
	        int n =  s.IndexOf(';');
	        if (n < 0)
	            {
	            return s;
	            }
	        return s.Remove(n, s.Length - n);
            }
        

        public static string GetSerialNumber()
            {
            string s = string.Empty;
            // IOServiceMatching builds a matching dictionary that IOServiceGetMatchingService
            // consumes. Port 0 selects the default port, and a result of 0 means no service
            // matched.
            uint ioRegistryRoot = IOServiceGetMatchingService(0, IOServiceMatching("IOPlatformExpertDevice"));
            if (ioRegistryRoot != 0)
                {
                var serialNumberKey = new NSString("IOPlatformSerialNumber");
                // The property comes back as a CFString handle, or zero when the key is absent. In
                // that case the result stays an empty string.
                IntPtr result = IORegistryEntryCreateCFProperty(ioRegistryRoot, serialNumberKey.Handle, IntPtr.Zero, 0);
                if (result != IntPtr.Zero)
                    {
                    s = CFString.FromHandle(result);
                    }
                // The service handle is released whether or not the property was found.
                IOObjectRelease(ioRegistryRoot);
                }
            return s;
            }
        
        
        public static string UserLoggedIn()
            {
            // Null when USER is not set.
            return Environment.GetEnvironmentVariables()["USER"] as string;
            }
        
        
        public static Version SystemVersion
            {
            get
                {
                // Returns null under the sandbox, so callers must test for sandboxing, or for
                // null, before using the result.
                if (App.Singleton.AppSandboxed)
                    {
                    return null;
                    }
                var aVersionInfo = NSMutableDictionary.FromFile("/System/Library/CoreServices/SystemVersion.plist");
                // ProductVersion such as "13.4.1" becomes Version 13.4.1.
                return new Version(aVersionInfo["ProductVersion"].ToString());
                }
            }

            
        public static bool IsVersion(int nMajor, int nMinor, int nVersion)
            {
            // An at-least check: IsVersion(14, 0, 0) is true on 14.0 and every later release.
            return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(nMajor, nMinor, nVersion));
            }
        }
    }
