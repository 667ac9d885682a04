/*
 * Draws a fixed-height header for a single account, with its image at the top left and the account
 * name and info line beside it, dimmed when the account is a ghost. DrawRect paints through the
 * private static _DrawInView with the drop-down arrow off. DrawString measures each string at its
 * natural size and then draws it at the given origin.
 */
using System;
using System.Drawing;

using Foundation;
using AppKit;
using CoreGraphics;

using Galvira;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	public class AcctHeaderView : NSView
	{
		Acct m_aAcct;

		private static nfloat PADDING = 8;
		/// <summary>
		/// The header is 8 + 48 + 8 = 64 points tall.
		/// </summary>
		public static nfloat HEIGHT = PADDING + 48 + PADDING;

		public AcctHeaderView(Acct aAcct, nfloat fWidth)
			: base(new CGRect(0, 0, fWidth, HEIGHT))
		{
			m_aAcct = aAcct;
		}

		/// <summary>
		/// Flipped coordinates put the origin at the top left, so the y offsets below measure down
		/// from the top.
		/// </summary>
		public override bool IsFlipped
		{
			get
			{
				return true;
			}
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			_DrawInView(this, m_aAcct, false);
		}

		private static void _DrawInView(NSView inView, Acct aAcct, bool fShowDropDown)
		{
			NSImage image = FinModelImages.GetImage(FormIconsSourceCollection.Singleton, aAcct);

			if (fShowDropDown)
			{
				// Drop down arrow
				NSImage imageArrow = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.DropDown).Resize(new CGSize(18, 18));
				// The arrow is placed PADDING in from the bottom-right corner, and DrawRect passes
				// false, so this view itself never shows it.
				imageArrow.Draw(
					new CGRect(inView.Frame.Width-imageArrow.Size.Width-PADDING, inView.Frame.Height-imageArrow.Size.Height-PADDING, imageArrow.Size.Width, imageArrow.Size.Height),
					new CGRect(0, 0, imageArrow.Size.Width, imageArrow.Size.Height),
					NSCompositingOperation.SourceOver,
					1,
					true,
					null
				);

			}

			// The account image is drawn on every call, not only when an icon name exists as in
			// the group header, and respectFlipped keeps it upright in the flipped view.
			image.Draw(new CGRect(PADDING, PADDING, image.Size.Width, image.Size.Height),
				new CGRect(0, 0, image.Size.Width, image.Size.Height),
				NSCompositingOperation.SourceOver,
				1,
				true,
				null);

			// Ghost accounts use the disabled variants of both text colors.
			NSColor colorPrimary   = aAcct.IsGhost ? AppTheme.Singleton.ShinyColorTextPrimary.ThemeDisabled() : AppTheme.Singleton.ShinyColorTextPrimary;
			NSColor colorSecondary = aAcct.IsGhost ? AppTheme.Singleton.ShinyColorTextSecondary.ThemeDisabled() : AppTheme.Singleton.ShinyColorTextSecondary;

			// Text x is PADDING + image width + PADDING, for example 64 for a 48-wide image.
			DrawString(aAcct.AcctName, AppTheme.Singleton.GetFont(AppThemeFonts.Default_H3), colorPrimary, new CGRect(PADDING+image.Size.Width+PADDING, PADDING, inView.Frame.Width, 18));

			DrawString(aAcct.AcctInfoDisplayString ?? string.Empty, AppTheme.Singleton.GetFont(AppThemeFonts.Default_BodyTextSmall), colorSecondary, new CGRect(PADDING+image.Size.Width+PADDING, PADDING + 14 + 6, inView.Frame.Width, 14));
		}

		private static void DrawString(string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
		{
			var aAttributes = NSDictionary.FromObjectsAndKeys(new NSObject[]{
				aFont,
				aColor,
			}, new NSObject[]{
				NSStringAttributeKey.Font,
				NSStringAttributeKey.ForegroundColor,
			});

			NSString aNSString = new NSString(sMessage);

			// Measuring against a 9999x9999 box gives the string's own size, which replaces the
			// width and height of aRect, so only its origin is used.
			CGRect aBoundingRect = aNSString.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aAttributes);

            CGRect aDrawRrect = new CGRect(
                aRect.Location.X,
                aRect.Location.Y,
				aBoundingRect.Size.Width,
				aBoundingRect.Size.Height
            );

			aNSString.DrawInRect(aDrawRrect, aAttributes);
		}
    }
}
