/*
 * Draws an empty-state placeholder: a themed background fill, a tinted square tile holding an
 * icon, and a text block to the tile's right. _Layout places the tile and the text at creation, on
 * each layout pass and after a live resize. EmptyImage and EmptyText only set the icon and the
 * text.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Foundation;

namespace Galvira.MacBackingShared
{
	public class ViewEmpty : NSView
	{
		public static int ICONWIDTH = 48;
		public static int ICONHEIGHT = 48;
		static int TOPMARGIN = 96;
		static int TILEWIDTH = 64;
		static int TILEHEIGHT = 64;
		static int TEXTWIDTH = 320;
		static int HPADDING = 16;

        NSImageView m_aEmptyIcon;
        NSView m_aImageViewBackgound;
		NSTextView m_aEmptyTextLabel;

		public ViewEmpty(CGRect aRect) : base(aRect)
		{
			_Init();
		}



		public NSColor BackgroundColor
		{
			get; private set;
		}

		private void _Init()
		{
			BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundEmpty;

            m_aImageViewBackgound = new NSView();
            m_aImageViewBackgound.SetFrameSize(new CGSize(TILEWIDTH, TILEHEIGHT));
            m_aImageViewBackgound.WantsLayer = true;
            // The tile gets a layer filled with the branding accent colour at 12% alpha.
            m_aImageViewBackgound.Layer.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent.ColorWithAlphaComponent(0.12f).CGColor;
            m_aImageViewBackgound.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			AddSubview(m_aImageViewBackgound);
			
			m_aEmptyIcon = new NSImageView();
			m_aEmptyIcon.SetFrameSize(new CGSize(TILEWIDTH, TILEHEIGHT));
			m_aImageViewBackgound.AddSubview(m_aEmptyIcon);
			

			m_aEmptyTextLabel = new NSTextView();
			m_aEmptyTextLabel.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			m_aEmptyTextLabel.BackgroundColor = NSColor.Clear;
            m_aEmptyTextLabel.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;

            AddSubview(m_aEmptyTextLabel);

			_Layout();
		}

		public NSImage EmptyImage
		{
			get
			{
				return m_aEmptyIcon.Image;
			}
			set
			{
				m_aEmptyIcon.Image = value;
			}
		}

		public string EmptyText
		{
			get
			{
				return m_aEmptyTextLabel.Value;
			}
			set
			{
				// Null text is stored as an empty string.
				m_aEmptyTextLabel.Value = value ?? string.Empty;
			}
		}


		public override void Layout()
		{
			base.Layout();
			_Layout();
		}

		public override void ViewDidEndLiveResize()
		{
			base.ViewDidEndLiveResize();
			_Layout();
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			NSGraphicsContext currentContext = NSGraphicsContext.CurrentContext;
			currentContext.SaveGraphicsState();

			base.DrawRect(dirtyRect);

			// The fill is drawn only when the colour is set and not clear, inside a saved and
			// restored graphics state.
			if (BackgroundColor != NSColor.Clear && BackgroundColor != null)
			{
				BackgroundColor.Set();
				NSGraphics.RectFill(Bounds);
			}

			currentContext.RestoreGraphicsState();

			base.DrawRect(dirtyRect);
		}



        private void _Layout()
		{
			var aRectIn = Bounds;

            // Always make sure we get the top positions defined above
            nfloat nTop = aRectIn.Height < TOPMARGIN + m_aImageViewBackgound.Frame.Height ? 16 : TOPMARGIN;

			// The tile, gap and text form a 400-wide group centred horizontally. For an 800×600
			// view, nTop is 96 (the view is at least 160 tall, otherwise it would be 16) and nLeft
			// is 200. The tile's origin y is 600 − 96 − 64 = 440, so its top sits 96 below the top
			// edge.
			var nWidth = TILEWIDTH + HPADDING + TEXTWIDTH;
			var nLeft = (aRectIn.Width - nWidth) / 2;
            
            m_aImageViewBackgound.SetFrameOrigin(new CGPoint(nLeft, Frame.Height - nTop - m_aImageViewBackgound.Frame.Height));
            m_aEmptyIcon.SetFrameOrigin(new CGPoint(0, 0));
            
			// The label first gets the full column width and the remaining height so SizeToFit can
			// measure the wrapped text. It is then moved so its top lines up with the tile's top.
			// In the example it starts at x 280, with its bottom at 504 minus its fitted height.
			m_aEmptyTextLabel.Frame = new CGRect(new CGPoint(nLeft + TILEWIDTH + HPADDING, 0), new CGSize(TEXTWIDTH, aRectIn.Height - nTop));
			m_aEmptyTextLabel.SizeToFit();
            m_aEmptyTextLabel.SetFrameOrigin(new CGPoint(nLeft + TILEWIDTH + HPADDING, aRectIn.Height - nTop - m_aEmptyTextLabel.Frame.Height));
		}

	}
}
