/*
 * Panel window that takes its appearance from the app theme and routes each incoming event through
 * the application delegate before normal dispatch. On macOS 10.14 or later, light themes get Aqua
 * and dark themes get VibrantDark. On older systems only dark themes change the appearance.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using Galvira.AppBase;

namespace Galvira.Mac
{
	public class Panel : NSPanel
	{
		public Panel () : base()
		{
			this.ContentView.WantsLayer = true;

			// mojave or higher
	#pragma warning disable CA1416 // Validate platform compatibility for _All_ platforms.
			if ( MacVersion.IsMojaveOrHigher() )
	#pragma warning restore CA1416 // Validate platform compatibility
			{
				// set windows color
				this.Appearance = AppThemeImplBase< NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< NSColor >.Singleton.IsLightTheme == false )
			{
				this.Appearance = NSAppearance.GetAppearance( NSAppearance.NameVibrantDark );
			}

			this.InvalidateShadow();
		}

		public Panel (NativeHandle handle) : base(handle)
		{
		}

		public Panel (NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// The application delegate must implement ITryKeepAlive, or the cast throws on every
		/// event.
		/// </summary>
		public override void SendEvent(NSEvent aEvent)
		{
			((ITryKeepAlive)NSApplication.SharedApplication.Delegate).TryKeepAlive(aEvent);
			
			base.SendEvent (aEvent);
		}
	}
}
