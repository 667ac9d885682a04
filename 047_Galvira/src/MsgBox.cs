#if COCOA
using AppKit;
using CoreGraphics;
#else
using UIKit;
#endif
using Foundation;
using Galvira.AppBase;


namespace Galvira
{
    public static class MsgBox
    {
#region Public Methods

        public static void ShowError(string sMessage)
        {
            ShowError(string.Empty, sMessage);
        }

        public static void ShowError(string sTitle, string sMessage)
        {
            NSAlert alert = new NSAlert();

            if (Galvira.Mac.MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));

            alert.AddButton(Txt.Get("OK"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Critical;

            alert.RunModal();
        }

        public static void ShowInfo(string sMessage)
        {
            ShowInfo(string.Empty, sMessage);
        }

        public static void ShowInfo(string sTitle, string sMessage)
        {
            NSAlert alert = new NSAlert();

            if (Galvira.Mac.MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));

            alert.AddButton(Txt.Get("OK"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Informational;

            alert.RunModal();
        }

        public static bool ShowOKCancel(string sTitle, string sMessage, NSAlertStyle aAlertStyle)
        {
            NSAlert alert = new NSAlert();

            if (Galvira.Mac.MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));

            alert.AddButton(Txt.Get("OK"));
            alert.AddButton(Txt.Get("Cancel"));

            alert.MessageText = sTitle ?? string.Empty;
            alert.InformativeText = sMessage ?? string.Empty;
            alert.AlertStyle = aAlertStyle;

            return alert.RunModal()==1000;
        }

        public static bool ShowWarning(string sMessage)
        {
            return ShowWarning(string.Empty, sMessage);
        }

        public static bool ShowWarning(string sTitle, string sMessage)
        {
            NSAlert alert = new NSAlert();

            if (Galvira.Mac.MacVersion.IsMojaveOrHigher())
                alert.Window.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else
                if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));

            alert.AddButton(Txt.Get("OK"));
            alert.AddButton(Txt.Get("Cancel"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Warning;

            return alert.RunModal() == 1000;
        }

        public static bool ShowRetryCancel(string sMessage)
        {
            return ShowRetryCancel(string.Empty, sMessage);
        }

        public static bool ShowRetryCancel(string sTitle, string sMessage)
        {
            NSAlert alert = new NSAlert();

            alert.AddButton(Txt.Get("Retry"));
            alert.AddButton(Txt.Get("Cancel"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Warning;

            return alert.RunModal() == 1000;
        }

        public static bool ShowQuestion(string sMessage)
        {
            return ShowQuestion(string.Empty, sMessage);
        }

        public static bool ShowQuestion(string sTitle, string sMessage)
        {
            NSAlert alert = new NSAlert();

            alert.AddButton(Txt.Get("Yes"));
            alert.AddButton(Txt.Get("No"));

            alert.MessageText = sTitle;
            alert.InformativeText = sMessage;
            alert.AlertStyle = NSAlertStyle.Informational;

            return alert.RunModal() == 1000;
        }
#endregion
    };
}
