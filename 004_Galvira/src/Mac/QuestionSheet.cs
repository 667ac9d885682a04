/*
 * Shows two-button warning alerts as sheets attached to a window and reports the choice through
 * callbacks instead of a return value. Both methods theme the alert window like the app's panels
 * and begin the sheet. In the completion handler they hide the alert window, then run at most one
 * of the two actions.
 */
using System;
using AppKit;
using Galvira.AppBase;

namespace Galvira.Mac
{
	public static class QuestionSheet
	{
		public static void ShowDelete(NSWindow aWindow, string sTitle, string sMessage, Action aActionCancelled, Action aActionDelete)
		{
			NSAlert aNSAlert = new NSAlert();
			// Delete is added first, so it is the button that returns 1000, AppKit's first-button
			// response.
			aNSAlert.AddButton(Txt.Get("Delete"));
			aNSAlert.AddButton(Txt.Get("Cancel"));
			aNSAlert.MessageText = sTitle;
			aNSAlert.InformativeText = sMessage;
			aNSAlert.AlertStyle = NSAlertStyle.Warning;

			// mojave or higher
			#pragma warning disable CA1416 // Validate platform compatibility for _All_ platforms.
			if ( MacVersion.IsMojaveOrHigher() )
			#pragma warning restore CA1416 // Validate platform compatibility
			{
				// set windows color
				aNSAlert.Window.Appearance = AppThemeImplBase< NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< NSColor >.Singleton.IsLightTheme == false )
			{
				aNSAlert.Window.Appearance = NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}

			// Returns at once; the handler runs later, when a button is pressed.
			aNSAlert.BeginSheetForResponse(aWindow, (n) =>
				{
					aNSAlert.Window.OrderOut(aNSAlert.Window);
					// Any other response, including Cancel, runs the cancel action; a null action
					// is skipped.
					if (n == 1000)
					{
						if (aActionDelete != null)
							aActionDelete();
					}
					else
					{
						if (aActionCancelled != null)
							aActionCancelled();
					}
				});
		}

		public static void ShowAlert(NSWindow aWindow, string sTitle, string sMessage, Action aActionCancelled, Action aActionOk)
		{
			NSAlert aNSAlert = new NSAlert();
			aNSAlert.AddButton(Txt.Get("OK"));
			aNSAlert.AddButton(Txt.Get("Cancel"));
			// Unlike ShowDelete, a null title or message becomes an empty string here.
			aNSAlert.MessageText = sTitle ?? string.Empty;
			aNSAlert.InformativeText = sMessage ?? string.Empty;
			aNSAlert.AlertStyle = NSAlertStyle.Warning;

			// mojave or higher
			#pragma warning disable CA1416 // Validate platform compatibility for _All_ platforms.
			if ( MacVersion.IsMojaveOrHigher() )
			#pragma warning restore CA1416 // Validate platform compatibility
			{
				// set windows color
				aNSAlert.Window.Appearance = AppThemeImplBase< NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< NSColor >.Singleton.IsLightTheme == false )
			{
				aNSAlert.Window.Appearance = NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}

			aNSAlert.BeginSheetForResponse(aWindow, (n) =>
				{
					aNSAlert.Window.OrderOut(aNSAlert.Window);
					// OK was added first, so only it yields 1000; every other response goes to the
					// cancel action.
					if (n == 1000)
					{
						if (aActionOk != null)
							aActionOk();
					}
					else
					{
						if (aActionCancelled != null)
							aActionCancelled();
					}
				});
		}
	}
}
