/*
 * Builds and runs a document-modal alert sheet with an icon, a title, a wrapped message and OK and
 * Cancel buttons. The constructor sizes the window from the measured message height, and the
 * static ShowError, ShowInfo and ShowConfirmation helpers each hand a new instance to Run. Run
 * attaches the sheet to the parent window and blocks in a modal loop until OnOk or OnCancel calls
 * StopModal, then ends and hides the sheet. The result is kept in fcancelled, which OnOk clears
 * and OnCancel sets, and ShowConfirmation reads it through Cancelled once Run returns.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms.Elements;

namespace Galvira.Forms
{
	public class FormSheet : NSWindowController
	{
		/// <summary>
		/// Stays false until OnCancel runs; OK sets it back to false, so whichever handler ran last
		/// decides the result.
		/// </summary>
		bool fcancelled;
		NSTextField aLabelTitle;
		NSTextField aLabelReason;
		NSButton m_aOKButton;
		NSButton m_aCancelButton;
		const float fButtonWidth = 100;
		const float fButtonHeight = 40;
		const float fPadding = 8;
		const float fPaddingTop = 16;
		const float fBigIcon = 60;
		const float fSmallIcon = 30;
		const float fheightTitle = 21;
		const float fWidthPanel = 500f;

		public FormSheet (string sTitle, string sInfoText, NSWindow aParentWindowss, NSImage aAdditionalIcon)
		{
			NSImageView IconView = null;
			NSImageView IconViewAdditional = null;
			// The message width is fixed at 424 points, which leaves room for the icon column at
			// the left of the 500-point panel.
			nfloat fDisplay = 424, fHeightText;
			fHeightText = TextView.HeightOfText (sInfoText, fDisplay);
			// Puts the top of the 60-point icon level with the top of the title; for a 34-point
			// message this gives 48 + 34 + 21 - 60 = 43.
			var fYIconImagen = 48 + fHeightText + fheightTitle - fBigIcon;
			// The height adds the message, 24 points, the button row, the top padding and the
			// title; a 34-point message gives 34 + 24 + 40 + 16 + 21 = 135.
			var fPanelHeight = fHeightText + 24 + fButtonHeight + fPaddingTop + fheightTitle;

			Window = new NSWindow (new CGRect (0, 0, fWidthPanel, fPanelHeight), NSWindowStyle.DocModal, NSBackingStore.Buffered, false);

			// With an extra icon, that icon takes the large slot at x 8 and the info image shrinks
			// to 30 points at x 38; it is added later, so it draws on top.
			if (aAdditionalIcon != null) 
			{
				NSImage aIcon = NSImage.ImageNamed (NSImageName.Info);

				IconView = new NSImageView (new CGRect (38, fYIconImagen, fSmallIcon, fSmallIcon));
				IconView.Image = aIcon;
				IconView.ImageScaling = NSImageScale.ProportionallyUpOrDown;

				IconViewAdditional = new NSImageView (new CGRect (8, fYIconImagen, fBigIcon, fBigIcon));
				IconViewAdditional.Image = aAdditionalIcon;
				IconViewAdditional.ImageScaling = NSImageScale.ProportionallyUpOrDown;
			} 
			else 
			{
				NSImage aInfo = NSImage.ImageNamed (NSImageName.Info);
				IconView = new NSImageView (new CGRect (8, fYIconImagen, fBigIcon, fBigIcon));
				IconView.Image = aInfo;
				IconView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
			}

			// Closing the window any other way counts as a cancel, and that also ends the modal
			// loop.
			Window.WillClose += OnCancel;

			aLabelTitle = new NSTextField (new CGRect (68, 48 + fHeightText, fDisplay, fheightTitle));
			aLabelTitle.Selectable = false;
			aLabelTitle.Bordered = false;
			aLabelTitle.Font = AppThemeImpl.Singleton.GetFont (AppThemeFonts.ReadText);
			aLabelTitle.BackgroundColor = NSColor.Clear;
			aLabelTitle.Alignment = NSTextAlignment.Left;
			aLabelTitle.StringValue = sTitle ?? string.Empty;
			Window.ContentView.AddSubview (aLabelTitle);

			aLabelReason = new NSTextField (new CGRect (68, 48, fDisplay, fHeightText));
			aLabelReason.Selectable = false;
			aLabelReason.Bordered = false;
			aLabelReason.BackgroundColor = NSColor.Clear;
			aLabelReason.Alignment = NSTextAlignment.Left;
			aLabelReason.StringValue = sInfoText ?? string.Empty;
			Window.ContentView.AddSubview (aLabelReason);

			// OK sits at the right edge, at 500 - 100 - 8 = 392, and Cancel sits directly to its
			// left at 292.
			var fRight = Window.Frame.Width - fButtonWidth - fPadding;

			m_aOKButton = CreateButton (Txt.Get("OK"));
			m_aOKButton.Activated += OnOk;
			m_aOKButton.SetFrameOrigin (new CGPoint (fRight, 0));
			Window.ContentView.AddSubview (m_aOKButton);

			m_aCancelButton = CreateButton (Txt.Get("Cancel"));
			m_aCancelButton.Activated += OnCancel;
			m_aCancelButton.SetFrameOrigin (new CGPoint (m_aOKButton.Frame.Left - m_aCancelButton.Frame.Width, 0));
			Window.ContentView.AddSubview (m_aCancelButton);

			if (IconViewAdditional != null) 
			{
				Window.ContentView.AddSubview (IconViewAdditional);
			}

			Window.ContentView.AddSubview (IconView);
		}

		private static NSButton CreateButton (string sLabel)
		{
			NSButton aButton = new NSButton () 
				{ 
					BezelStyle = NSBezelStyle.Rounded, 
					Title = sLabel 
				};

			aButton.SetFrameSize (new CGSize (fButtonWidth, fButtonHeight));
			// Keeps the button pinned to the right edge if the window width changes.
			aButton.AutoresizingMask = NSViewResizingMask.MinXMargin;

			return aButton;
		}

		bool ShowCancelButton
		{
			get { return !m_aCancelButton.Hidden; }
			set { m_aCancelButton.Hidden = !value; }
		}

		static nfloat HeightOfText (string sText, float fWidth)
		{
			NSTextField aTextField = new NSTextField(new CGRect(0, 0, fWidth, 0));
			aTextField.StringValue = sText;
			aTextField.SizeToFit();

			return aTextField.Frame.Height;
		}

		/// <summary>
		/// Control returns only after StopModal is called from OnOk or OnCancel, and EndSheet must
		/// run before the window is ordered out.
		/// </summary>
		static void Run (FormSheet aSheet, NSWindow aParentWindows)
		{
			NSApplication aApp = NSApplication.SharedApplication;

			aApp.BeginSheet (aSheet.Window,aParentWindows);
			aApp.RunModalForWindow (aSheet.Window);
			aApp.EndSheet (aSheet.Window);
			aSheet.Window.OrderOut (aSheet);
		}

		public static void ShowError (string sInfoText, NSWindow aParentWindow)
		{
			// The object initializer hides Cancel after the constructor has built it, so OK or
			// closing the window are the only ways to dismiss the sheet.
			Run (new FormSheet (string.Empty, sInfoText, aParentWindow, NSImage.ImageNamed (NSImageName.Caution)) { ShowCancelButton = false }, aParentWindow);
		}

		public static void ShowInfo (string sText, NSWindow aParentWindow)
		{
			Run (new FormSheet (string.Empty, sText, aParentWindow, null) { ShowCancelButton = false }, aParentWindow);
		}

		public static bool ShowConfirmation (string sText, NSWindow aParentWindow)
		{
			FormSheet aSheet = new FormSheet (string.Empty, sText, aParentWindow, NSImage.ImageNamed ("Info"));
			Run (aSheet, aParentWindow);
			// True only when OK ended the loop.
			return !aSheet.Cancelled;
		}

		void OnCancel (object obj, EventArgs args)
		{
			NSApplication.SharedApplication.StopModal ();
			fcancelled = true;
		}

		void OnOk (object obj, EventArgs args)
		{
			NSApplication.SharedApplication.StopModal ();
			fcancelled = false;
		}

		internal bool Cancelled
		{
			get { return fcancelled; }
		}
	}
}
