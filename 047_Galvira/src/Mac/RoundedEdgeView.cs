/*
 * A view that fills a shape with separate corner radii in BackgroundFillColor. Layout rebuilds
 * that shape from four overlapping rounded rectangles, one anchored at each corner with that
 * corner's radius, and DrawRect fills the stored path. Because the path is made only in Layout,
 * changes to radius, padding or size show after the next layout.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace Galvira.Mac
{
	public class RoundedEdgeView : NSView
	{
		/// <summary>
		/// Each corner radius starts at 4; both paddings start at 0 and shrink the filled shape
		/// from the bottom and the top.
		/// </summary>
		private nfloat m_nTopLeftRadius = 4, m_nTopRightRadius = 4, 
					   m_nBottomRightRadius = 4, m_nBottomLeftRadius = 4,
					   m_nBackgroundColorPaddingBottom, m_nBackgroundColorPaddingTop;

		private NSBezierPath m_aPath;

		#region Constructors

		public RoundedEdgeView()
		{
		}

		#endregion

		public void ResetCorners()
		{
			m_nTopLeftRadius = 0;
			m_nTopRightRadius = 0;
			m_nBottomRightRadius = 0;
			m_nBottomLeftRadius = 0;
		}

		public void SetCornerRadius(Corners nCorners, nfloat nRadius)
		{
			if (nCorners.HasFlag(Corners.TopLeft))
				m_nTopLeftRadius = nRadius;

			if (nCorners.HasFlag(Corners.TopRight))
				m_nTopRightRadius = nRadius;

			if (nCorners.HasFlag(Corners.BottomLeft))
				m_nBottomLeftRadius = nRadius;

			if (nCorners.HasFlag(Corners.BottomRight))
				m_nBottomRightRadius = nRadius;
		}

		public NSColor BackgroundFillColor
		{
			get;
			set;
		}

		public nfloat TopLeftRadius
		{
			get { return m_nTopLeftRadius; }
			set { m_nTopLeftRadius = value; }
		}

		public nfloat TopRightRadius
		{
			get { return m_nTopRightRadius; }
			set { m_nTopRightRadius = value; }
		}

		public nfloat BottomRightRadius
		{
			get { return m_nBottomRightRadius; }
			set { m_nBottomRightRadius = value; }
		}

		public nfloat BottomLeftRadius
		{
			get { return m_nBottomLeftRadius; }
			set { m_nBottomLeftRadius = value; }
		}

		public nfloat BackgroundColorPaddingBottom
		{
			get { return m_nBackgroundColorPaddingBottom; }
			set { m_nBackgroundColorPaddingBottom = value; }
		}

		public nfloat BackgroundColorPaddingTop
		{
			get { return m_nBackgroundColorPaddingTop; }
			set { m_nBackgroundColorPaddingTop = value; }
		}

		public override void Layout()
		{
			// Each rectangle is about two thirds of the bounds plus one, so the four overlap and
			// together cover the area. For example, 30x30 with no padding gives width and height
			// 21 and nBottomY and nRightX 9, so the rects sit at (0,9), (9,9), (9,0) and (0,0),
			// each 21x21. Bottom padding raises the lower pair; top padding lowers the upper pair.
			nfloat nWidth = (int)Math.Ceiling(Bounds.Width * 2.0f/3.0f) + 1;
			nfloat nHeight = ((int)Math.Ceiling(Bounds.Height * 2.0f/3.0f) + 1) - BackgroundColorPaddingBottom - BackgroundColorPaddingTop;
			nfloat nBottomY = Bounds.Height - nHeight - BackgroundColorPaddingTop;
			nfloat nRightX = Bounds.Width - nWidth;

			NSBezierPath aTopLeftPath = NSBezierPath.FromRoundedRect(new CGRect(0, nBottomY, nWidth, nHeight), TopLeftRadius, TopLeftRadius);
			NSBezierPath aTopRightPath = NSBezierPath.FromRoundedRect(new CGRect(nRightX, nBottomY, nWidth, nHeight), TopRightRadius, TopRightRadius);
			NSBezierPath aBottomRightPath = NSBezierPath.FromRoundedRect(new CGRect(nRightX, BackgroundColorPaddingBottom, nWidth, nHeight), BottomRightRadius, BottomRightRadius);
			NSBezierPath aBottomLeftPath = NSBezierPath.FromRoundedRect(new CGRect(0, BackgroundColorPaddingBottom, nWidth, nHeight), BottomLeftRadius, BottomLeftRadius);

			NSBezierPath aCombinedPath = new NSBezierPath();
			aCombinedPath.AppendPath(aTopLeftPath);
			aCombinedPath.AppendPath(aTopRightPath);
			aCombinedPath.AppendPath(aBottomRightPath);
			aCombinedPath.AppendPath(aBottomLeftPath);

			m_aPath = aCombinedPath;

			base.Layout ();
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			// Nothing is filled without a color or with the clear color; the saved and restored
			// state keeps this fill color from leaking out of the draw.
			if (BackgroundFillColor == null || BackgroundFillColor == NSColor.Clear)
				return;

			NSGraphicsContext aContext = NSGraphicsContext.CurrentContext; 

			aContext.SaveGraphicsState();

			BackgroundFillColor.SetFill ();
			m_aPath.Fill ();

			aContext.RestoreGraphicsState();
		}
	}

	public enum Corners
	{
		/// <summary>
		/// Single corners are bit flags and the side values combine two of them, so
		/// SetCornerRadius(Corners.Top, r) sets both top corners.
		/// </summary>
		None = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomLeft = 4,
		BottomRight = 8,
		Top = TopLeft | TopRight,
		Bottom = BottomLeft | BottomRight,
		Left = TopLeft | BottomLeft,
		Right = TopRight | BottomRight,
	}
}
