/*
 * Draws a fixed-height header for an account group, with an optional card icon at the top left, a
 * primary and a smaller secondary line beside it, and an optional drop-down arrow at the bottom
 * right. The view paints itself through DrawInView with the arrow off. DrawInView is static, so
 * another NSView can draw the same layout into its own frame.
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
	public class AcctGroupHeaderView : NSView
	{
		AcctGroup m_aGroup;

		private static nfloat PADDING = 8;
		/// <summary>
		/// The header is 8 + 48 + 8 = 64 points tall.
		/// </summary>
		public static nfloat HEIGHT = PADDING + 48 + PADDING;

		public AcctGroupHeaderView(AcctGroup aGroup, nfloat fWidth)
			: base(new CGRect(0, 0, fWidth, HEIGHT))
		{
			this.m_aGroup = aGroup;
		}

		/// <summary>
		/// Flipped coordinates put the origin at the top left, so the PADDING y offsets below
		/// measure down from the top edge.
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

			DrawInView(this,m_aGroup, false);
		}

		public static void DrawInView(NSView inView, AcctGroup aGroup, bool fShowDropDown)
		{
			bool fHasAccountIcon = !string.IsNullOrEmpty(aGroup.AcctIconName);

			NSImage image = (fHasAccountIcon) ? FinModelImages.GetCard(FormIconsSourceCollection.Singleton, aGroup.AcctIconName) : null;

			if (fShowDropDown)
			{
				// Drop down arrow
				NSImage imageArrow = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.DropDown).Resize(new CGSize(18, 18));
				// The 18x18 arrow sits PADDING in from the bottom-right corner, so in a 64-tall
				// frame its top is at 64 - 18 - 8 = 38.
				imageArrow.Draw(
					new CGRect(inView.Frame.Width-imageArrow.Size.Width-PADDING, inView.Frame.Height-imageArrow.Size.Height-PADDING, imageArrow.Size.Width, imageArrow.Size.Height),
					new CGRect(0, 0, imageArrow.Size.Width, imageArrow.Size.Height),
					NSCompositingOperation.SourceOver,
					1,
					true,
					null
				);

			}

			nfloat fTextX = PADDING;

			if (fHasAccountIcon)
			{
				image.Draw(new CGRect(PADDING, PADDING, image.Size.Width, image.Size.Height),
					new CGRect(0, 0, image.Size.Width, image.Size.Height),
					NSCompositingOperation.SourceOver,
					1,
					true,
					null);
				// Text starts after the icon plus a gap, so a 48-wide icon moves it from 8 to 64.
				fTextX += image.Size.Width + PADDING;
			}

			DrawString(aGroup.ListPrimaryText, AppTheme.Singleton.GetFont(AppThemeFonts.Default_H3), AppTheme.Singleton.ShinyColorTextPrimary, new CGRect(fTextX, PADDING, inView.Frame.Width, 18));

			// The second line starts at y = 8 + 14 + 6 = 28, and null text becomes empty so the
			// NSString always gets a string.
			DrawString(aGroup.ListSecondaryText ?? string.Empty, AppTheme.Singleton.GetFont(AppThemeFonts.Default_BodyTextSmall), AppTheme.Singleton.ShinyColorTextSecondary, new CGRect(fTextX, PADDING + 14 + 6, inView.Frame.Width, 14));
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

			// A 9999x9999 box makes measuring practically unbounded, so the text's own size
			// replaces the width and height of aRect and only its origin is used.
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
