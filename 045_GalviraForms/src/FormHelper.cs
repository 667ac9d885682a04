/*
 * Opens a URL string with the system workspace, returning false without trying when the string is
 * null or empty.
 */
using AppKit;
using Foundation;

namespace Galvira.Forms
{
	public static class FormHelper
	{
		internal static bool OpenUrl(string sUrl)
		{
			if (string.IsNullOrEmpty(sUrl))
			{
				return false;
			}

			NSUrl aUrl = new NSUrl(sUrl);
			return AppKit.NSWorkspace.SharedWorkspace.OpenUrl (aUrl);
		}
	}
}
