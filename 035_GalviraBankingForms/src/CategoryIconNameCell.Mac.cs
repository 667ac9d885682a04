using System;
using System.Drawing;

using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
	#region CategoryIconNameCell

	/// <summary>
	/// Used to display an category icon in the category list.
	/// </summary>
	public class CategoryIconNameCell : NSView
	{
		#region Members

		private AppKit.NSFont m_aTitleFont = NSFont.SystemFontOfSize(12);
		private NSColor m_aTitleColor = Galvira.AppBase.AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
		private string m_sTitle;
		private AppKit.NSFont m_aSubTitleFont = AppKit.NSFont.SystemFontOfSize(12);
		private NSColor m_aSubTitleColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary.ThemeDisabled();
		private string m_sSubTitle;
		private NSTextAlignment m_aTextAlignment = NSTextAlignment.Left;
		private NSImageView m_aImage;
		private nfloat m_nLeftMargin = 8;
		internal const float WIDTH = 200;
		internal const float HEIGHT = 24;
		internal const float TEXTFIELDHEIGHT = 21;
		#endregion

		#region Constructors

		public CategoryIconNameCell(IntPtr aPtr)
			: base(aPtr)
		{
			// call helper to init the cell
			this._InitCell();
		}

		public CategoryIconNameCell()
			: base()
		{
			// call helper to init the cell
			this._InitCell();
		}

		private void _InitCell()
		{
			// set the frame size
			this.Frame = new RectangleF(0, HEIGHT, WIDTH, HEIGHT);
			// cell is resizeable to fill table width
			this.AutoresizingMask = NSViewResizingMask.WidthSizable;
			this.AutoresizesSubviews = true;

			// create a image view to display the image
			this.m_aImage = new NSImageView();
			this.m_aImage.Hidden = true; // default image is hidden, until user sets it do not show anything
			// The image starts as a 24x24 square at the left margin. Once an image is set, Layout
			// resizes it to the image's own size.
			this.m_aImage.Frame = new CGRect(this.m_nLeftMargin, 0, HEIGHT, HEIGHT);
			this.m_aImage.ImageAlignment = NSImageAlignment.Center;
			// No scaling is applied, so an image larger than its frame is clipped and not shrunk.
			this.m_aImage.ImageScaling = NSImageScale.None;
			this.m_aImage.AutoresizingMask = NSViewResizingMask.MaxXMargin;
			this.m_aImage.AccessibilityElement = false;
			// add it as a subview
			this.AddSubview(this.m_aImage);
		}

		#endregion

		#region Layout
		public override void Layout()
		{
			// With no image the frame set in _InitCell is left as it is. DrawRect uses it only
			// when the view is visible.
			if (this.m_aImage.Image != null)
			{
				// vertically center on own frame.
				int x = (int)(this.Frame.Height / 2 - this.m_aImage.Image.Size.Height / 2);
				// With a 24-point cell and an 18-point image, y = 12 - 9 = 3. The cast to int
				// truncates half points, so 24 and 17 give 3, not 3.5.
				this.m_aImage.Frame = new CGRect(this.m_nLeftMargin, x,
					this.m_aImage.Image.Size.Width, this.m_aImage.Image.Size.Height);
			}
			base.Layout();
		}

		#endregion

		#region Accessors
		/// <summary>
		/// Get/Set the font to used to draw the text.
		/// </summary>
		public NSFont Font { get { return this.m_aTitleFont; } set { this.m_aTitleFont = value; this.SetNeedsDisplayInRect(this.Bounds); } }
		/// <summary>
		/// Get/Set the text color to used to draw the text.
		/// </summary>
		public NSColor TextColor { get { return this.m_aTitleColor; } set { this.m_aTitleColor = value; this.SetNeedsDisplayInRect(this.Bounds); } }
		/// <summary>
		/// Get/Set the text alignment to used to draw the text.
		/// </summary>
		public NSTextAlignment Alignment { get { return this.m_aTextAlignment; } set { this.m_aTextAlignment = value; } }

		/// <summary>
		/// Use this to adust the spacing depending on if
		/// component actually has a image.
		/// </summary>
		public int SpacingIfFakeImage { get; set; }

		/// <summary>
		/// Get/Set the margin betweem the left side of the cell and the image.
		/// </summary>
		public nfloat LeftMargin { get { return this.m_nLeftMargin; } set { this.m_nLeftMargin = value; this.NeedsLayout = true; } }

		/// <summary>
		/// Set the text to display.
		/// </summary>
		/// <param name="sValue"></param>
		public void SetText(string sValue)
		{
			// make sure not null
			this.m_sTitle = sValue ?? string.Empty;
			// set access label for inner text. Accessibility system wont see this other wise.
			this.AccessibilityLabel = m_sTitle;
			// Only a repaint is requested, because the text is drawn in DrawRect and has no
			// subview to lay out.
			this.SetNeedsDisplayInRect(this.Bounds);
		}

		/// <summary>
		/// Set the text to display.
		/// </summary>
		/// <param name="sValue"></param>
		/// <param name="sSubText"></param>
		public void SetText(string sValue, string sSubText)
		{
			// make sure not null
			this.m_sTitle = sValue ?? string.Empty;
			// The sub-title may stay null. DrawRect skips it when it is null or whitespace.
			this.m_sSubTitle = sSubText;
			// set access label for inner text. Accessibility system wont see this other wise.
			this.AccessibilityLabel = m_sTitle;
			this.SetNeedsDisplayInRect(this.Bounds);

		}

		/// <summary>
		/// Set accessibilty stuff.
		/// </summary>
		private void SetAccessibilty()
		{
			this.AccessibilityValue = new NSString(m_sTitle);
		}

		/// <summary>
		/// Set the image to display.
		/// </summary>
		/// <param name="aImage"></param>
		public void SetImage(NSImage aImage)
		{
			// The view is shown even when aImage is null. The text then still starts after the
			// image frame.
			this.m_aImage.Image = aImage;
			this.m_aImage.Hidden = false;
			// Layout has to run again so the image frame matches the new image size before the
			// next draw.
			this.NeedsLayout = true;
		}

		#endregion

		#region NSView_Overrides

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);

			// draw the text
			try
			{
				// shift inline from the image if it is visible.
				nfloat lTextStartX = !this.m_aImage.Hidden ? this.m_aImage.Frame.Right + 8 : m_nLeftMargin;

				// draw the title
				var aNameSpaceString = new Foundation.NSString(this.m_sTitle ?? string.Empty);
				var aNameSpaceAttributes = CategoryIconNameCell.CreateDict(m_aTitleFont, m_aTitleColor);
				var nameSpaceStringSize = CategoryIconNameCell.SizeForString(aNameSpaceString, aNameSpaceAttributes);
				// With right alignment, a 60-point title in a 200-point cell with an 8-point
				// margin starts at 200 - 60 - 8 = 132. The image position is ignored.
				if (m_aTextAlignment == NSTextAlignment.Right)
				{
					// right align
					lTextStartX = this.Bounds.Width - nameSpaceStringSize.Size.Width - m_nLeftMargin;
				}
				// Center align the text.
				if (m_aTextAlignment == NSTextAlignment.Center)
				{
					// With center alignment the title is centered on the whole cell, so it can
					// overlap a visible image.
					lTextStartX = this.Bounds.Width / 2 - nameSpaceStringSize.Size.Width / 2;
				}
				// Draws text.
				var aNameRect = new CGRect(lTextStartX, (this.Bounds.Height - nameSpaceStringSize.Size.Height) / 2, nameSpaceStringSize.Size.Width, nameSpaceStringSize.Size.Height);
				this.DrawString(aNameSpaceString, aNameSpaceAttributes, aNameRect);

				// Only draw the sub-title if there is one and the text is left aligned.
				if (string.IsNullOrWhiteSpace(m_sSubTitle) || m_aTextAlignment != NSTextAlignment.Left)
				{
					// The sub-title is drawn only when the title is left-aligned, because it sits
					// directly after the title rectangle.
					return;
				}
				var aSubTitleNSString = new Foundation.NSString(this.m_sSubTitle ?? string.Empty);
				var aSubTitleAttributes = CategoryIconNameCell.CreateDict(m_aSubTitleFont, m_aSubTitleColor);
				// The size is measured with the title attributes. Both fonts are 12 points by
				// default, so the sizes agree unless Font is changed.
				var subTitleSpaceStringSize = CategoryIconNameCell.SizeForString(aSubTitleNSString, aNameSpaceAttributes);
				// The sub-title starts 4 points after the right edge of the title and is centered
				// vertically on its own.
				var aSubTitleRect = new CGRect(aNameRect.Right + 4, (this.Bounds.Height - subTitleSpaceStringSize.Size.Height) / 2, subTitleSpaceStringSize.Size.Width, subTitleSpaceStringSize.Size.Height);
				this.DrawString(aSubTitleNSString, aSubTitleAttributes, aSubTitleRect);
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Helper to simplify text drawing.
		/// </summary>
		/// <param name="aNSString"></param>
		/// <param name="aDict"></param>
		/// <param name="aRect"></param>
		private void DrawString(NSString aNSString, NSDictionary aDict, CGRect aRect)
		{
			aNSString.DrawInRect(aRect, aDict);
		}

		/// <summary>
		/// Helper to calculate size of string.
		/// </summary>
		/// <param name="aNSString"></param>
		/// <param name="aDict"></param>
		/// <returns></returns>
		private static CGRect SizeForString(NSString aNSString, NSDictionary aDict)
		{
			// 9999 by 9999 acts as an unbounded box, so the result is the natural size of the
			// text.
			return aNSString.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aDict);
		}

		/// <summary>
		/// Helper to create dictoraty for text drawing.
		/// </summary>
		/// <param name="aFont"></param>
		/// <param name="aColor"></param>
		/// <returns></returns>
		private static NSDictionary CreateDict(NSFont aFont, NSColor aColor)
		{

			return NSDictionary.FromObjectsAndKeys(
				new NSObject[] { aFont, aColor },
				new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor });
		}

		#endregion

	}

	#endregion
}
