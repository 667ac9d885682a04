/*
 * Shows one docket entry as a row view made of a full-size background view, a read-only but
 * selectable text view and a 16-point icon. SetDocketItem fills in the text, colour, font and icon
 * from the item and marks the view for layout. Layout then places the subviews from the current
 * bounds. GetHeight measures the wrapped text at a given width, with a floor of 32. The static
 * GetImage and GetBackgroundColor map an item's icon value to an image and a theme colour, so
 * callers can style a row without building a cell.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class OnlineDocketCell : NSView
	{
		NSTextView aLabel;
		NSImageView aImageView;
		NSView m_aBackGroundView;

		const float ICONSIZE = 16;
		const float PADDING = 8;
		const float MARGIN = 8;
		const float IMAGEOFFSET = -4;

		public OnlineDocketCell()
		{
			_Init();
		}

		public OnlineDocketCell(CGRect aFrame) : base(aFrame)
		{
			_Init();
		}

		/// <summary>
		/// Both constructors end here. The background view resizes with the cell, but the label
		/// only stretches in width. Its height comes from SizeToFit in Layout.
		/// </summary>
		void _Init()
		{
			m_aBackGroundView = new NSView();
			m_aBackGroundView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			AddSubview(m_aBackGroundView);

			this.aLabel = new NSTextView();
			aLabel.BackgroundColor = NSColor.Clear;
			this.aLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;
			aLabel.Editable = false;
			aLabel.Selectable = true;
			AddSubview(this.aLabel);

			this.aImageView = new NSImageView();
			this.aImageView.ImageScaling = NSImageScale.None;
			AddSubview(this.aImageView);

			this.Layout();
		}

		public override void Layout()
		{
			nfloat fWidth = this.Bounds.Width;
			nfloat fHeight = this.Bounds.Height;

			// The label width keeps an icon slot and two margins free, so a 300-point-wide cell
			// gives a 268-point label.
			nfloat fLabelWidth = fWidth - MARGIN - ICONSIZE - MARGIN;

			TextView.HeightOfText(aLabel.Value, fLabelWidth, aLabel.Font);

			m_aBackGroundView.Frame = new CGRect(0, 0, fWidth, fHeight);

			aLabel.SizeToFit();
			// The label starts at a fixed x of 32 and is centred vertically on its fitted height.
			this.aLabel.Frame = new CGRect(32, fHeight/2 - aLabel.Frame.Height/2, fLabelWidth, aLabel.Frame.Height);
			// The origin is bottom-left, so this y pins the icon near the top: in a 40-point cell
			// it sits at y 16, 8 points below the top edge.
			this.aImageView.Frame = new CGRect(MARGIN, fHeight - ICONSIZE - MARGIN, ICONSIZE, ICONSIZE);

			base.Layout();
		}

		/// <summary>
		/// The label is reset to the given width with a 14-point starting height, then SizeToFit
		/// grows it to the wrapped text. One icon height is added to that. A 17-point label needs
		/// 33, while a 14-point label gives 30, which is raised to 32.
		/// </summary>
		public nfloat GetHeight(nfloat fWidth)
		{
			aLabel.SetFrameSize(new CGSize(fWidth,14));
			aLabel.SizeToFit();

			var fHeightRequired = aLabel.Frame.Size.Height + ICONSIZE;

			if (fHeightRequired < 32)
			{
				return 32;
			}

			return fHeightRequired;
		}

		/// <summary>
		/// Only the four listed values have their own image. Any other value, Heading and Script
		/// included, gets DocketNoneIcon.
		/// </summary>
		public static NSImage GetImage(OnlineDocketIcon nIcon)
		{
			NSImage aImage = null;

			switch (nIcon)
			{
				case OnlineDocketIcon.Success:
					aImage = FormsImages.StatusSuccessIcon;
					break;

				case OnlineDocketIcon.Info:
					aImage = FormsImages.StatusInfoIcon;
					break;

				case OnlineDocketIcon.Warn:
					aImage = FormsImages.StatusWarnIcon;
					break;

				case OnlineDocketIcon.Fail:
					aImage = FormsImages.StatusFailIcon;
					break;

				default:
					aImage = BankingFormImages.DocketNoneIcon;
					break;
			}

			return aImage;
		}

		/// <summary>
		/// Heading and Script rows take the panel background, and every other row takes the normal
		/// one. SetDocketItem picks text colour by the same test.
		/// </summary>
		public static NSColor GetBackgroundColor(OnlineDocketListItem aItem)
		{
			var aBackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground;

			if ((aItem.Icon == OnlineDocketIcon.Heading) || (aItem.Icon == OnlineDocketIcon.Script))
			{
				aBackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundPanel;
			}
			
			return aBackgroundColor;
		}

		public void SetDocketItem(OnlineDocketListItem aItem)
		{
			var aTextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;

			if ((aItem.Icon == OnlineDocketIcon.Heading) || (aItem.Icon == OnlineDocketIcon.Script))
			{
				aTextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			}

			// A null text becomes an empty string, so the label and later height measuring always
			// have a value.
			aLabel.Value = aItem.Text ?? string.Empty;
			aLabel.TextColor = aTextColor;
			aLabel.Font = (aItem.Icon == OnlineDocketIcon.Heading) ? NSFont.BoldSystemFontOfSize(NSFont.SystemFontSize) : NSFont.SystemFontOfSize(NSFont.SystemFontSize);
			aImageView.Image = GetImage(aItem.Icon);

			// Layout runs on the next layout pass, not straight away.
			NeedsLayout = true;
		}
	}
}
