/*
 * Draws an optional image at the left edge of a text field cell and shifts the drawing, title,
 * editing and selection rectangles right by the image width plus padding, so the text starts after
 * the image. CellSize grows to the image height and is never less than 18 points.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

using Galvira.Mac;

namespace Galvira.Forms
{
	public class TextFieldImageCell : NSTextFieldCell
	{
		private const int IMGPADDINGLEFT = 2;
		private NSImage m_aLeftImage;

		public TextFieldImageCell()
		{
			this.BezelStyle = NSTextFieldBezelStyle.Rounded;
		}
		public TextFieldImageCell(string sText) :
			base(sText)
		{
			this.BezelStyle = NSTextFieldBezelStyle.Rounded;
		}

		public NSImage LeftImage
		{
			get
			{ return m_aLeftImage; }
			set
			{ m_aLeftImage = value; }
		}

		public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
		{
			if (m_aLeftImage != null)
			{
				NSGraphicsContext aContext = NSGraphicsContext.CurrentContext;
				aContext.SaveGraphicsState();

				CGSize aImageSize = m_aLeftImage.Size;
				// The image is inset IMGPADDINGLEFT points from the left and centred vertically: a
				// 16-point image in a 22-point cell starts at y 3.
				CGRect aDestRect = new CGRect(cellFrame.X + IMGPADDINGLEFT, cellFrame.Height / 2 - aImageSize.Height / 2, aImageSize.Width, aImageSize.Height);
				CGRect aSourceRect = new CGRect(0, 0, aImageSize.Width, aImageSize.Height);
				m_aLeftImage.Draw(aDestRect, aSourceRect, NSCompositingOperation.Copy, 1, true, null);

				aContext.RestoreGraphicsState();
			}

			CGRect aRect = this.__AddPadding(cellFrame);
			base.DrawInteriorWithFrame(aRect, inView);
		}

		public override CGSize CellSize
		{
			get
			{
				CGSize aSize = base.CellSize;
				if (m_aLeftImage != null)
				{
					if (aSize.Height < m_aLeftImage.Size.Height)
						aSize = new CGSize(aSize.Width, m_aLeftImage.Size.Height);
				}
				if (aSize.Height < 18)
					aSize = new CGSize(aSize.Width, 18);

				return aSize;
			}
		}

		public override CGRect TitleRectForBounds(CGRect theRect)
		{
			CGRect aRect = base.TitleRectForBounds(theRect);
			aRect = this.__AddPadding(aRect);
			return aRect;
		}

		public override void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
		{
			// Before Big Sur the field editor is set up with the unpadded rect.
			if (MacVersion.IsBigSurOrHigher())
			{
				CGRect aPaddedRect = this.__AddPadding(aRect);
				base.EditWithFrame(aPaddedRect, inView, editor, delegateObject, theEvent);
			}
			else
			{
				base.EditWithFrame(aRect, inView, editor, delegateObject, theEvent);
			}
		}

		/// <summary>
		/// Selection always uses the padded rectangle on every system version, unlike
		/// EditWithFrame.
		/// </summary>
		public override void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
		{
			CGRect aPaddedRect = this.__AddPadding(aRect);
			base.SelectWithFrame(aPaddedRect, inView, editor, delegateObject, selStart, selLength);
		}

		/// <summary>
		/// The offset is IMGPADDINGLEFT plus the image width plus a 4-point gap: a 16-point image
		/// moves the rectangle 22 points right and narrows it by 22. With no image the rectangle is
		/// returned unchanged.
		/// </summary>
		private CGRect __AddPadding(CGRect theRect)
		{
			nfloat nOffset = 0;
			if (m_aLeftImage != null)
				nOffset = IMGPADDINGLEFT + m_aLeftImage.Size.Width + 4;

			return new CGRect(theRect.Location.X + nOffset, theRect.Location.Y, theRect.Width - nOffset, theRect.Height);
		}
	}
}
