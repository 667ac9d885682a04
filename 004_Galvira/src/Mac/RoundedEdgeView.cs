/*
 * Draws a view background whose four corners can each have their own radius. Corners is a bit set
 * that SetCornerRadius uses to pick which radii to change. Layout builds the background path from
 * four overlapping rounded rects, one anchored at each corner. DrawRect fills that path with
 * BackgroundFillColor. Radius and padding setters only store values, so a new shape appears after
 * the next Layout.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Galvira.Mac
{
	public enum Corners
	{
		/// <summary>
		/// The single corners are separate bits, and Top, Bottom, Left and Right are unions of two
		/// of them.
		/// </summary>
		None		= 0b0000,

		TopLeft 	= 0b0001,
		TopRight 	= 0b0010,
		BottomLeft	= 0b0100,
		BottomRight	= 0b1000,

		Top			= 0b0011,
		Bottom		= 0b1100,
		Left		= 0b0101,
		Right		= 0b1010,
	}

	public class RoundedEdgeView : NSView
	{
		/// <summary>
		/// Every corner starts with a radius of 4; ResetCorners sets them all to 0.
		/// </summary>
		nfloat m_nTopLeftRadius 		= 4;
		nfloat m_nTopRightRadius 		= 4;
		nfloat m_nBottomRightRadius 	= 4;
		nfloat m_nBottomLeftRadius 		= 4;

		nfloat m_nBackgroundColorPaddingBottom;
		nfloat m_nBackgroundColorPaddingTop;
		
		NSBezierPath m_aPath;

		public RoundedEdgeView()
		{
		}
		

		public void ResetCorners()
		{
			m_nTopLeftRadius = 0;
			m_nTopRightRadius = 0;
			m_nBottomRightRadius = 0;
			m_nBottomLeftRadius = 0;
		}

		
		/// <summary>
		/// Every corner whose flag is set in nCorners gets the radius; the others are left
		/// unchanged.
		/// </summary>
		public void SetCornerRadius(Corners nCorners, nfloat nRadius)
		{
			if (nCorners.HasFlag(Corners.TopLeft))
			{
				m_nTopLeftRadius = nRadius;
			}
			if (nCorners.HasFlag(Corners.TopRight))
			{
				m_nTopRightRadius = nRadius;
			}
			if (nCorners.HasFlag(Corners.BottomLeft))
			{
				m_nBottomLeftRadius = nRadius;
			}
			if (nCorners.HasFlag(Corners.BottomRight))
			{
				m_nBottomRightRadius = nRadius;
			}
		}
		
		
		
		public nfloat TopLeftRadius
		{
			set { m_nTopLeftRadius = value; }
			get { return m_nTopLeftRadius; }
		}


		public nfloat TopRightRadius
		{
			set { m_nTopRightRadius = value; }
			get { return m_nTopRightRadius; }
		}


		public nfloat BottomRightRadius
		{
			set { m_nBottomRightRadius = value; }
			get { return m_nBottomRightRadius; }
		}


		public nfloat BottomLeftRadius
		{
			set { m_nBottomLeftRadius = value; }
			get { return m_nBottomLeftRadius; }
		}
		
		public nfloat BackgroundColorPaddingBottom
		{
			set { m_nBackgroundColorPaddingBottom = value; }
			get { return m_nBackgroundColorPaddingBottom; }
		}
		
		public nfloat BackgroundColorPaddingTop
		{
			set { m_nBackgroundColorPaddingTop = value; }
			get { return m_nBackgroundColorPaddingTop; }
		}
		
		
		public override void Layout()
		{
			// Each piece is about two thirds of the size plus 1, so the four pieces overlap in the
			// middle and hide their inner rounded corners; only the outer corner of each stays
			// rounded. For example, 90x60 without padding gives pieces of 61x41, with the top
			// pieces at y = 19 and the right pieces at x = 29.
			nfloat nOnePartWidth = (int)Math.Ceiling(Bounds.Width * 2 / 3) + 1;
			// The padding shortens each piece, so the fill starts m_nBackgroundColorPaddingBottom
			// above the bottom and ends m_nBackgroundColorPaddingTop below the top.
			nfloat nOnePartHeight = (int)Math.Ceiling(Bounds.Height * 2 / 3) + 1 - m_nBackgroundColorPaddingBottom - m_nBackgroundColorPaddingTop;
			
			nfloat nLowerY = Bounds.Height - nOnePartHeight - m_nBackgroundColorPaddingTop;
			
			
			nfloat nRight = Bounds.Width - nOnePartWidth;
			
			NSBezierPath aTopLeft 			= NSBezierPath.FromRoundedRect(new CGRect(0, nLowerY, nOnePartWidth, nOnePartHeight), m_nTopLeftRadius, 			m_nTopLeftRadius);
			NSBezierPath aTopRight 			= NSBezierPath.FromRoundedRect(new CGRect(nRight, nLowerY, nOnePartWidth, nOnePartHeight), m_nTopRightRadius, 			m_nTopRightRadius);
			NSBezierPath aBottomRight		= NSBezierPath.FromRoundedRect(new CGRect(nRight, m_nBackgroundColorPaddingBottom, nOnePartWidth, nOnePartHeight), m_nBottomRightRadius, 	m_nBottomRightRadius);
			NSBezierPath aBottomLeft		= NSBezierPath.FromRoundedRect(new CGRect(0, m_nBackgroundColorPaddingBottom, nOnePartWidth, nOnePartHeight), m_nBottomLeftRadius, 		m_nBottomLeftRadius);
		
			
			NSBezierPath aPath = new NSBezierPath();
			aPath.AppendPath(aTopLeft);
			aPath.AppendPath(aTopRight);
			aPath.AppendPath(aBottomRight);
			aPath.AppendPath(aBottomLeft);
			m_aPath = aPath;
			base.Layout();
		}
		
		
		
		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			
			// No fill colour, or clear, skips drawing. Otherwise the fill depends on Layout having
			// already built m_aPath.
			if (BackgroundFillColor == null || BackgroundFillColor == NSColor.Clear)
			{
				return;
			}
			
			// Saving and restoring the state keeps the fill colour from carrying over into later
			// drawing.
			NSGraphicsContext.CurrentContext.SaveGraphicsState();
			this.BackgroundFillColor.SetFill();
			m_aPath.Fill();
			
			NSGraphicsContext.CurrentContext.RestoreGraphicsState();
		}



		public NSColor BackgroundFillColor { get; set; }
	}
}
