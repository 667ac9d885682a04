/*
 * An NSPanel that matches its appearance to the app theme and reports every event it receives to
 * the application delegate before normal dispatch.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using CoreAnimation;
using ObjCRuntime;
using Galvira.AppBase;

namespace Galvira.Mac
{
    public class Panel:NSPanel
    {
        public Panel()
        {
            this.ContentView.WantsLayer = true;

            // On 10.14 and later the appearance is always set, Aqua for light and VibrantDark for
            // dark. Earlier systems get VibrantDark only for the dark theme and otherwise keep the
            // default.
            if (MacVersion.IsMojaveOrHigher())
                this.Appearance = ((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
            else if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                this.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);

            InvalidateShadow();
        }

        public Panel(IntPtr handle) : base(handle)
        {
        }

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public Panel(NSCoder coder) : base(coder)
        {
        }



        public override void SendEvent(NSEvent aEvent)
        {
            // The application delegate must implement ITryKeepAlive, or this cast throws on the
            // first event the panel receives.
            var appDel = (ITryKeepAlive)( NSApplication.SharedApplication.Delegate);

            appDel.TryKeepAlive(aEvent);

            base.SendEvent(aEvent);
        }


    }
}
