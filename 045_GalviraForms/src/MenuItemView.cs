using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.AppTheme.Mac;

namespace Galvira.Forms
{
	/// <summary>
	/// Custom UI view for adding custom items of any kind to NSMenuItems.
	/// 
	/// Note that if using this with NSPopUp, you need to fill in the NSMenuItem.Title to not have "(null)" items appear where this control is active with highlight and actions.
	/// </summary>
	public class MenuItemView : NSView
	{
		string m_sPrimary;
		string m_sSecondary;
		NSImage m_aImage;
		static NSFont g_aPrimaryFont;
		static NSFont g_aSecondaryFont;
		static nfloat PrimaryFontHeight;
		static nfloat SecondaryFontHeight;
		static int MARGIN;
		static int PADDING;
		NSMenuItem m_aMenuItem;

		static MenuItemView ()
		{
			g_aPrimaryFont = NSFont.MenuFontOfSize (12);
			g_aSecondaryFont = NSFont.MenuFontOfSize (11);

			PrimaryFontHeight = 0;
			SecondaryFontHeight = 0;
			MARGIN = 4;
			PADDING = 2;

			// Line heights come from each font's bounding rect and are shared by every instance.
			PrimaryFontHeight = _HeightForFont (g_aPrimaryFont);
			SecondaryFontHeight = _HeightForFont (g_aSecondaryFont);
		}

		public MenuItemView (NSMenuItem aMenuItem, string sPrimary, string sSecondary, NSImage aImage)
		{
			m_aMenuItem = aMenuItem;

			m_sPrimary = sPrimary;
			m_sSecondary = sSecondary;
			m_aImage = aImage;

			AccessibilityTitle = sPrimary;
			AccessibilityRole = NSAccessibilityRoles.MenuItemRole;
			AccessibilityElement = true;
			AccessibilityEnabled = true;
		}

		//
		// Event handling
		//

		public override void MouseUp (NSEvent theEvent)
		{
			_SelectItemAndCloseMenu ();
		}

		public override void KeyDown (NSEvent theEvent)
		{
			PerformKeyEquivalent (theEvent);
			base.KeyDown (theEvent);
		}

		public override bool CanBecomeKeyView {
			get {
				return true;
			}
		}

		public override bool PerformKeyEquivalent (NSEvent key)
		{
			if (key.Type == NSEventType.KeyDown) {
				// Enter and Space
				if (key.KeyCode == 36 || key.KeyCode == 49 || key.KeyCode == 76) {
					_SelectItemAndCloseMenu ();
					return true;
				}

				bool fValue = base.PerformKeyEquivalent (key);

				// This is a workaround for a weird bug in MenuController.DidMoveItem where the menu will
				// not be closed and the last menu item will be selected on keyboard interaction (pressing
				// anywhere else wen the menu opens also solves the problem. This artificially setting of the
				// menu item when inside of the custom view solves this.
				if (m_aMenuItem.Highlighted) {
					_SelectItem ();
				}

				return fValue;

			} else {
				return base.PerformKeyEquivalent (key);
			}
		}

		//
		// Drawing
		//

		public nfloat PerferredHeight {
			get {
				nfloat nHeight = PrimaryFontHeight;
				if (!string.IsNullOrWhiteSpace (m_sSecondary)) {
					// The subtitle adds its own line height plus PADDING; blank subtitles do not
					// count towards the height.
					nHeight += SecondaryFontHeight + PADDING;
				}

				if (m_aImage != null) {
					// The image can only grow the row, never shrink it. MARGIN is then added above
					// and below.
					nHeight = (nfloat) Math.Max (m_aImage.Size.Height, nHeight);
				}

				nHeight += 2 * MARGIN;

				return nHeight;
			}
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			if (m_aMenuItem.Highlighted) {
				AppTheme.Singleton.ShinyColorBackgroundSelected.SetFill ();
				NSGraphics.RectFill (Bounds);
			}

			int nLeftMargin = MARGIN * 2;

			if (m_aImage != null) {
				m_aImage.Draw (new CGRect (nLeftMargin, Frame.Height / 2 - m_aImage.Size.Height / 2, m_aImage.Size.Width, m_aImage.Size.Height), new CGRect (0, 0, m_aImage.Size.Width, m_aImage.Size.Height), NSCompositingOperation.SourceOver, 1
				);
				// The text starts after the image plus PADDING; the left edge is MARGIN * 2.
				nLeftMargin += (int) m_aImage.Size.Width + PADDING;
			}

			if (string.IsNullOrWhiteSpace (m_sSecondary)) {
				_DrawString (m_sPrimary, g_aPrimaryFont, AppTheme.Singleton.ShinyColorTextPrimary, new CGRect (nLeftMargin, Frame.Height / 2 - PrimaryFontHeight / 2, Frame.Width, PrimaryFontHeight));

			} else {
				nfloat nCenterArea = PrimaryFontHeight + PADDING + SecondaryFontHeight;

				// The two lines are centred as one block in a flipped-free coordinate system, so
				// the title sits above the subtitle, offset by the subtitle height plus PADDING.
				_DrawString (m_sPrimary, g_aPrimaryFont, AppTheme.Singleton.ShinyColorTextPrimary, new CGRect (nLeftMargin, Frame.Height / 2 - nCenterArea / 2 + PADDING + SecondaryFontHeight, Frame.Width, PrimaryFontHeight));
				_DrawString (m_sSecondary, g_aSecondaryFont, AppTheme.Singleton.ShinyColorTextSecondary, new CGRect (nLeftMargin, Frame.Height / 2 - nCenterArea / 2, Frame.Width, SecondaryFontHeight));
			}

			base.DrawRect (dirtyRect);
		}

		void _DrawString (string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
		{
			NSObject[] vValue = {
				aFont,
				aColor
			};

			NSObject[] vKey = {
				NSStringAttributeKey.Font,
				NSStringAttributeKey.ForegroundColor
			};

			// The attributes of the text to be drawn
			NSDictionary aAttributesDictionary = NSDictionary.FromObjectsAndKeys (vValue, vKey);
			NSString aString = new NSString (sMessage);

			// The string is measured against a large bound so it draws at its natural size from
			// the given origin instead of being clipped to aRect.
			CGRect aBounds = aString.BoundingRectWithSize (new CGSize (9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aAttributesDictionary);

			CGRect aRectPlusSize = new CGRect (aRect.Location.X, aRect.Location.Y, aBounds.Size.Width, aBounds.Size.Height);

			aString.DrawInRect (aRectPlusSize, aAttributesDictionary);
		}

		static nfloat _HeightForFont (NSFont aFont)
		{
			return aFont.BoundingRectForFont.Height;
		}

		//
		// Interaction
		//

		void _SelectItem ()
		{
			// Fires the action through the menu by index, so the item's target and action run as
			// if it had been picked normally.
			var nIndex = Array.IndexOf (m_aMenuItem.Menu.Items, m_aMenuItem);
			m_aMenuItem.Menu.PerformActionForItem (nIndex);

			this.SetNeedsDisplayInRect (this.Bounds);

			var items = from NSMenuItem item in m_aMenuItem.Menu.Items
				where item.View != null
				select item;
			// Redraws every custom view in the menu so highlight changes show on all of them, not
			// only on this one.
			foreach (var item in items) {
				item.View.SetNeedsDisplayInRect (item.View.Bounds);
			}
		}

		void _SelectItemAndCloseMenu ()
		{
			_SelectItem ();
			// Tracking has to be cancelled explicitly, because a menu with a custom view does not
			// close by itself on click or key selection.
			m_aMenuItem.Menu.CancelTracking ();
		}
	}
}
