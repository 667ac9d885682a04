/*
 * Draws a gray vertical dashed line centred in the view, optionally capped by short solid
 * horizontal strokes at the bottom (feet) and top (hat); each flag's setter marks the whole view
 * for redraw.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.Mac;
using Galvira.MacForms;

namespace Galvira.MacBackingShared
{
	public class DashedLineView: NSView
	{
		bool m_fHasHat;
		bool m_fHasFeet;
		bool m_fHasDash;
		
		public DashedLineView (CGRect aFrame): base (aFrame)
        {
			// Only the dash is on by default; hat and feet start off.
			m_fHasDash = true;
        }

		public bool HasHat 
		{
			get { return (m_fHasHat); }
			set 
			{ 
				m_fHasHat = value;
				NeedsToDraw (this.Bounds); 
			} 
		}

		public bool HasFeet 
		{
			get { return (m_fHasFeet); }
			set 
			{ 
				m_fHasFeet = value;
				NeedsToDraw (this.Bounds); 
			} 
		}

		public bool HasDash 
		{
			get { return (m_fHasDash); }
			set 
			{
				m_fHasDash = value;
				NeedsToDraw (this.Bounds); 
			} 
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			// Get the graphics context that we are currently executing under
			NSGraphicsContext.CurrentContext.SaveGraphicsState(); 

			// Set the color for the stroke operation.
			Color.FromRGBA (128, 128, 128, 255).Set();

			// Left edge of an 8-point-wide strip centred horizontally. For example, a
			// 20-point-wide view gives 6, so the caps run from 6 to 14 and the dash sits at 10.
			nfloat fHorzInset = this.Frame.Width / 2 - 4;

			var aPath = new NSBezierPath ();
			if (HasFeet)
			{
				aPath.MoveTo (new CGPoint (0 + fHorzInset, 1));
				aPath.LineTo (new CGPoint (8 + fHorzInset, 1));
				// A pattern of 4 on, 0 off draws a solid line.
				aPath.SetLineDash (new nfloat[] { 4, 0 }, 0);
				aPath.LineWidth = 2;
				aPath.Stroke ();
			}
			if (HasHat)
			{
				aPath.MoveTo (new CGPoint (0 + fHorzInset, Bounds.Height - 1));
				aPath.LineTo (new CGPoint (8 + fHorzInset, Bounds.Height - 1));
				aPath.SetLineDash (new nfloat[] { 4, 0 }, 0);
				aPath.LineWidth = 2;
				aPath.Stroke ();
			}
			if (m_fHasDash)
			{
				aPath.MoveTo (new CGPoint (4 + fHorzInset, 0));
				aPath.LineTo (new CGPoint (4 + fHorzInset, Bounds.Height));
				// 4 on, 2 off gives the dashed look. Lines are 2 points thick, so caps at y=1 and
				// Height-1 sit flush with the view's edges.
				aPath.SetLineDash (new nfloat[] { 4, 2 }, 0);
				aPath.LineWidth = 2;
				aPath.Stroke ();
			}
			NSGraphicsContext.CurrentContext.RestoreGraphicsState ();
		}
	}
}
