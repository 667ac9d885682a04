/*
 * A secure text field that, after its normal drawing, strokes a 2-point rectangle along its bounds
 * in BorderColor whenever Bordered is set and the colour is not clear.
 */
using AppKit;
using CoreGraphics;
using Galvira.Mac;

namespace Galvira.Forms.Elements
{
	public class PasswordField : NSSecureTextField
	{
		public NSColor BorderColor = NSColor.Clear;
		public PasswordField() {}

		public override void DrawRect( CGRect dirtyRect )
		{
			CGRect rctBounds = new CGRect( 0, 0, this.Bounds.Size.Width, this.Bounds.Size.Height );
			NSBezierPath rectangle = new NSBezierPath();
			rectangle.AppendPathWithRect( rctBounds );
			rectangle.LineWidth = 2;

			// Runs before the stroke so the border is painted on top.
			base.DrawRect( dirtyRect );

			if ( this.Bordered && BorderColor != NSColor.Clear )
			{
				BorderColor.Set();
				rectangle.Stroke();
			}
		}
	}
}
