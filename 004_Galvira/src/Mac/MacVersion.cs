/*
 * Reports the runtime's informational version and tests the running macOS against fixed version
 * thresholds. Each check asks NSProcessInfo whether the OS is at least the given major, minor and
 * patch version.
 */
using Foundation;

namespace Galvira.Mac
{
	public static class MacVersion
	{
		public static string XamarinMacVersion()
		{
			var asAttribs = typeof(NSObject).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), true);
			var asAttrib = (System.Reflection.AssemblyInformationalVersionAttribute)asAttribs[0];
			string sFull = asAttrib.InformationalVersion;
			// Keeps only the text before the first ';' of the attribute value, e.g. "a;b" gives
			// "a".
			int nPos = sFull.IndexOf(';');
			string sVersion = sFull.Remove(nPos, sFull.Length - nPos);
			return sVersion;
		}

		public static bool IsMojaveOrHigher()
		{
			return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 14, 0));
		}

		public static bool IsHighSierraOrHigher()
		{
			return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 13, 0));
		}

		public static bool IsBigSurOrHigher()
		{
			return IsVersion(11, 0, 0);
		}

		public static bool IsVersion(int nMajor, int nMinor, int nVersion)
		{
			return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(nMajor, nMinor, nVersion));
		}
	}
}
