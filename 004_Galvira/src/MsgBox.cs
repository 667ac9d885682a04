using Galvira.AppBase;

namespace Galvira
{
	/// <summary>
	/// Static helpers that show application-modal NSAlerts and block until a button is pressed;
	/// buttons are labelled through Txt, so the labels follow the current UI culture.
	/// </summary>
	public static class MsgBox
	{
		//--- Static Methods ------------------------------------

		#region Static Methods

		public static void ShowError(string sMessage)
		{
			ShowError(string.Empty, sMessage);
		}
		/// <summary>
		/// The Mojave check comes first so that on 10.14 and later the alert always gets an
		/// explicit light or dark appearance, while older systems only switch it when the dark
		/// theme is active.
		/// </summary>
		public static void ShowError(string sTitle, string sMessage)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();
			// mojave or higher
			if ( Galvira.Mac.MacVersion.IsMojaveOrHigher() )
			{
				// set windows color
				aAlert.Window.Appearance = AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme == false )
			{
				aAlert.Window.Appearance = AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}

			// Add OK button
			aAlert.AddButton( Txt.Get( "OK" ));

            // Configure the alert controller
            aAlert.MessageText = sTitle;
            aAlert.InformativeText = sMessage;
            // Critical style; the single OK button means the modal result is not inspected.
            aAlert.AlertStyle = AppKit.NSAlertStyle.Critical;

            // Display the alert
            aAlert.RunModal();
		}

		public static void ShowInfo(string sMessage)
		{
			ShowInfo(string.Empty, sMessage);
		}
		public static void ShowInfo(string sTitle, string sMessage)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();
			// mojave or higher
			if ( Galvira.Mac.MacVersion.IsMojaveOrHigher() )
			{
				// set windows color
				aAlert.Window.Appearance = AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme == false )
			{
				aAlert.Window.Appearance = AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}

			// Add OK button
			aAlert.AddButton( Txt.Get( "OK" ));

			// Configure the alert controller
			aAlert.MessageText = sTitle;
			aAlert.InformativeText = sMessage;
			aAlert.AlertStyle = AppKit.NSAlertStyle.Informational;

			// Display the alert
			aAlert.RunModal();
		}

		/// <summary>
		/// Returns true only when the first button (OK) is pressed: NSAlert numbers buttons from
		/// 1000 in the order they are added, so OK must stay the first AddButton call.
		/// </summary>
		public static bool ShowOKCancel(string sTitle, string sMessage, AppKit.NSAlertStyle aAlertStyle)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();
			// mojave or higher
			if ( Galvira.Mac.MacVersion.IsMojaveOrHigher() )
			{
				// set windows color
				aAlert.Window.Appearance = AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme == false )
			{
				aAlert.Window.Appearance = AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}

			// Add OK and Cancel button
			aAlert.AddButton( Txt.Get( "OK" ));
			aAlert.AddButton( Txt.Get( "Cancel" ));

			// Configure the alert controller
			aAlert.MessageText = sTitle ?? string.Empty;
			// Null title or message become empty strings here, unlike the other overloads, which
			// pass them through unchanged.
			aAlert.InformativeText = sMessage ?? string.Empty;
			aAlert.AlertStyle = aAlertStyle;

			// Display the alert
			bool bRet = aAlert.RunModal() == 1000;

			// return true or false
			return bRet;
		}

		public static bool ShowWarning(string sMessage)
		{
			return ShowWarning( string.Empty, sMessage);
		}
		/// <summary>
		/// Returns true for OK and false for Cancel, using the same first-button rule of 1000.
		/// </summary>
		public static bool ShowWarning(string sTitle, string sMessage)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();
			// mojave or higher
			if ( Galvira.Mac.MacVersion.IsMojaveOrHigher() )
			{
				// set windows color
				aAlert.Window.Appearance = AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme ? AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameAqua ) : AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}
			// dark theme but not mojave or higher
			else if ( AppThemeImplBase< AppKit.NSColor >.Singleton.IsLightTheme == false )
			{
				aAlert.Window.Appearance = AppKit.NSAppearance.GetAppearance( AppKit.NSAppearance.NameVibrantDark );
			}

			// Add OK and Cancel button
			aAlert.AddButton( Txt.Get( "OK" ));
			aAlert.AddButton( Txt.Get( "Cancel" ));

			// Configure the alert controller
			aAlert.MessageText = sTitle;
			aAlert.InformativeText = sMessage;
			aAlert.AlertStyle = AppKit.NSAlertStyle.Warning;

			// Display the alert
			bool bRet = aAlert.RunModal() == 1000;

			// return true or false
			return bRet;
		}

		public static bool ShowRetryCancel(string sMessage)
		{
			return ShowRetryCancel(string.Empty, sMessage);
		}
		/// <summary>
		/// Unlike the methods above, this alert never sets a window appearance, so it keeps the
		/// system appearance whatever the app theme is.
		/// </summary>
		public static bool ShowRetryCancel(string sTitle, string sMessage)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();

			// Add Retry and Cancel button
			aAlert.AddButton( Txt.Get( "Retry" ));
			aAlert.AddButton( Txt.Get( "Cancel" ));

			// Configure the alert controller
			aAlert.MessageText = sTitle;
			aAlert.InformativeText = sMessage;
			aAlert.AlertStyle = AppKit.NSAlertStyle.Warning;

			// Display the alert
			bool bRet = aAlert.RunModal() == 1000;

			// return true or false
			return bRet;
		}

		public static bool ShowQuestion(string sMessage)
		{
			return ShowQuestion(string.Empty, sMessage);
		}
		/// <summary>
		/// Yes is added first and therefore maps to 1000; swapping the two AddButton calls would
		/// invert the result. No theme appearance is applied here.
		/// </summary>
		public static bool ShowQuestion(string sTitle, string sMessage)
		{
			AppKit.NSAlert aAlert = new AppKit.NSAlert();

			// Add Yes and No button
			aAlert.AddButton( Txt.Get( "Yes" ));
			aAlert.AddButton( Txt.Get( "No" ));

			// Configure the alert controller
			aAlert.MessageText = sTitle;
			aAlert.InformativeText = sMessage;
			aAlert.AlertStyle = AppKit.NSAlertStyle.Informational;

			// Display the alert
			bool bRet = aAlert.RunModal() == 1000;

			// return true or false
			return bRet;
		}

		#endregion
	}
}
