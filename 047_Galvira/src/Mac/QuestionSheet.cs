/*
 * Shows two-button warning alerts as sheets attached to a window and reports the choice through
 * callbacks. Both methods add the affirmative button first and match the alert window's appearance
 * to the theme. They then start the sheet and return at once. The chosen callback runs later from
 * the sheet's completion handler, after the alert window has been ordered out.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Galvira.AppBase;

namespace Galvira.Mac
{
    public static class QuestionSheet
    {
        // -----------------------------------------------------------------------
        // ShowDelete
        // -----------------------------------------------------------------------
        public static void ShowDelete(NSWindow aWindow, string sTitle, string sMessage, Action aActionCancelled, Action aActionDelete)
        {
            var alert = new NSAlert();
            // Button order matters: the first added button produces return code 1000, which the
            // handler treats as Delete, and Cancel is second. Labels come from Txt.Get, which
            // falls back to the key itself when no translation exists.
            alert.AddButton(Txt.Get("Delete"));
            alert.AddButton(Txt.Get("Cancel"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Warning;

            // On 10.14 and later the light theme maps to Aqua and the dark theme to VibrantDark.
            // Earlier systems change the appearance only for the dark theme.
            if (MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));

            alert.BeginSheetForResponse(aWindow, (nint n) => 
                {
                    alert.Window.OrderOut(alert.Window);
                    // 1000 is the first-button return; any other code, including Cancel's, takes
                    // the cancel branch, and a null callback on either branch is simply skipped.
                    if (n == 1000)
                    {
                        if (aActionDelete!=null)
                            aActionDelete();
                    }
                    else
                    {
                        if (aActionCancelled != null)
                            aActionCancelled();
                    }
                    
                });
        }

        // -----------------------------------------------------------------------
        // ShowAlert
        // -----------------------------------------------------------------------
        public static void ShowAlert(NSWindow aWindow, string sTitle, string sMessage, Action aActionCancelled, Action aActionOk)
        {
            var alert = new NSAlert();
            alert.AddButton(Txt.Get("OK"));
            alert.AddButton(Txt.Get("Cancel"));

            alert.MessageText = sTitle??string.Empty;
            alert.InformativeText = sMessage??string.Empty;
            alert.AlertStyle = NSAlertStyle.Warning;

            if (MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);

            // Same flow as ShowDelete: code 1000 means OK was pressed, and every other code runs
            // aActionCancelled.
            alert.BeginSheetForResponse(aWindow, (nint n) => 
                {
                    alert.Window.OrderOut(alert.Window);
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
