/*
 * Answers runtime platform questions: which Xamarin.Mac informational version is loaded, and
 * whether the running macOS is at least a given release. Every OS check goes through
 * NSProcessInfo's at-least comparison, so each returns true for the named release and any later
 * one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using Foundation;
using System.Linq;


namespace Galvira.Mac
{
    public static class MacVersion
    {
        // -----------------------------------------------------------------------
        // XamarinMacVersion
        // -----------------------------------------------------------------------
        public static string XamarinMacVersion()
        {
            var asm = typeof(NSObject).Assembly;
            // Reads the informational-version attribute of the assembly that defines NSObject,
            // which is the Xamarin.Mac binding itself, and uses the first attribute returned.
            var verAttrs = (AssemblyInformationalVersionAttribute[])asm.GetCustomAttributes (typeof (AssemblyInformationalVersionAttribute), true);
            string sPackageVers = verAttrs[0].InformationalVersion;

            // Strips the build hash from semver
            int hashPos = sPackageVers.IndexOf(';');
            // Cuts everything from the first ';' onward, so a value shaped 'X;Y' returns 'X'.
            return sPackageVers.Remove(hashPos, sPackageVers.Length-hashPos);
        }

        // -----------------------------------------------------------------------
        // IsMojaveOrHigher
        // -----------------------------------------------------------------------
        public static bool IsMojaveOrHigher()
        {
            return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10,14,0));
        }

        // -----------------------------------------------------------------------
        // IsHighSierraOrHigher
        // -----------------------------------------------------------------------
        public static bool IsHighSierraOrHigher()
        {
            return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10,13,0));
        }

        // -----------------------------------------------------------------------
        // IsBigSurOrHigher
        // -----------------------------------------------------------------------
        public static bool IsBigSurOrHigher()
        {
            return IsVersion(11,0,0);
        }

        // -----------------------------------------------------------------------
        // IsVersion
        // -----------------------------------------------------------------------
        public static bool IsVersion(int nMajor, int nMinor, int nVersion)
        {
            // Components are compared as major, minor and patch; IsMojaveOrHigher checks 10.14.0,
            // IsHighSierraOrHigher 10.13.0 and IsBigSurOrHigher goes through here with 11.0.0.
            return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(nMajor,nMinor,nVersion));
        }
    }
}
