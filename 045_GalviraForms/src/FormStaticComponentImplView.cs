/*
 * Shows read-only text with an optional image to its left, both centred vertically. Setting Image
 * sizes the image view to the picture's natural size, or hides it when the image is null. Layout
 * and GetHeight first give the text the width left beside the image, then measure the taller of
 * text and image. GetHeight lets callers pick a row height before layout runs.
 */
using CoreGraphics;
using AppKit;
using Foundation;
using Galvira.Forms.Elements;
using System;
using Galvira.AppBase;

namespace Galvira.Forms
{
	public class FormStaticComponentImplView : NSView
	{
		private TextView m_aTextView;
		private NSImageView m_aImageView;

		/// <summary>
		/// With no image, the text is shifted TEXTBLEED to the left. With an image, +TEXTBLEED -
		/// TEXTBLEED cancels out, so the text starts at the image's right edge.
		/// </summary>
		const int TEXTBLEED = 4;

		public FormStaticComponentImplView() : base()
		{
			m_aImageView = new NSImageView();
			m_aImageView.Hidden = true;
			AddSubview(m_aImageView);

			// Initialize subviews:
			m_aTextView = new TextView { 
				Border = false, 
				TextColor = AppTheme.Singleton.ShinyColorTextSecondary ,
				Selectable = false,
				Editable = false,
				VerticallyResizable = true,
				BackgroundColor = NSColor.Clear,
				TextContainerInset = new CGSize(0, 1)
			};
			AddSubview(m_aTextView);
		}

		public NSImage Image
		{
			get
			{
				return m_aImageView.Image;
			}
			set
			{
				m_aImageView.Image = value;
				// Setting size to natural size:
				if (m_aImageView.Image != null)
				{
					m_aImageView.SetFrameSize(m_aImageView.Image.Size);
					m_aImageView.Hidden = false;
				}
				else
				{
					m_aImageView.Hidden = true;
				}
				NeedsLayout = true;
			}
		}

		public NSFont Font
		{
			get
			{
				return m_aTextView.Font;
			}
			internal set
			{
				m_aTextView.Font = value;
			}
		}

		public NSTextAlignment Alignment
		{
			get
			{
				return m_aTextView.Alignment;
			}
			internal set
			{
				m_aTextView.Alignment = value;
			}
		}

		public string Text
		{
			get
			{
				return m_aTextView.Value;
			}
			internal set
			{
				m_aTextView.Value = value ?? string.Empty;
			}
		}

		public nfloat GetHeight()
		{
			_SetTextWidth();
			return _MaxHeight();
		}

		public override void Layout()
		{
			base.Layout();

			_SetTextWidth();

			// Before the view layout, it must know its widths and depending on them adjust its height appropriately
			// according to the height of the tallest subelement.
			nfloat nMaxHeight = _MaxHeight();

			// nYPos + nMaxHeight / 2 equals Bounds.Height / 2, so each subview ends up centred in
			// the bounds.
			nfloat nYPos = Bounds.Height/2-nMaxHeight/2;

			if (m_aImageView.Hidden)
			{
				m_aTextView.SetFrameOrigin(new CGPoint(-TEXTBLEED, Bounds.Height / 2 - m_aTextView.Frame.Height / 2));
				return;
			}

			m_aImageView.SetFrameOrigin(new CGPoint(0, nYPos + nMaxHeight / 2 - m_aImageView.Frame.Height / 2));
			m_aTextView.SetFrameOrigin(new CGPoint(m_aImageView.Frame.Width + TEXTBLEED - TEXTBLEED, nYPos + nMaxHeight / 2 - m_aTextView.Frame.Height / 2));
		}

		private nfloat _MaxHeight()
		{
			// The text height is read right after AdjustLayout, which is why both callers set the
			// text width first.
			m_aTextView.AdjustLayout();

			if (m_aImageView.Hidden || m_aImageView.Image == null)
			{
				return m_aTextView.Frame.Height;
			}

			return (nfloat)Math.Max(m_aTextView.Frame.Height, m_aImageView.Frame.Height);
		}

		private void _SetTextWidth()
		{
			if (m_aImageView.Hidden || m_aImageView.Image == null)
			{
				// Set width to everything else we have available:
				m_aTextView.SetFrameOrigin(new CGPoint(-TEXTBLEED, Frame.Height/2 - m_aTextView.Frame.Height/2));
				m_aTextView.SetFrameSize(new CGSize(Frame.Width, m_aTextView.Frame.Height));
				return;
			}

			m_aTextView.SetFrameOrigin(new CGPoint(m_aImageView.Frame.Width + TEXTBLEED - TEXTBLEED, Frame.Height/2 - m_aTextView.Frame.Height/2));
			// The text width loses the image width plus TEXTBLEED; for example, a frame 200 wide
			// with a 32-wide image leaves 164.
			m_aTextView.SetFrameSize(new CGSize(Frame.Width - (m_aImageView.Frame.Width + TEXTBLEED), m_aTextView.Frame.Height));
		}
	}
}
