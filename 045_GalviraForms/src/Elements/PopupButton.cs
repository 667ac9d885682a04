/*
 * PopUpButton joins keyboard focus only while visible. PopUpButtonCell opens its menu from the
 * bottom edge. When IsBigSurOrHigher() is true, it gives its control view a 1-point rounded layer
 * border. The border is restyled whenever ControlView or Enabled is assigned, and the enabled
 * state picks the colour.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms.Elements
{
	public class PopUpButton:NSPopUpButton
	{

		public PopUpButton( CGRect aRect, bool fPullsDown ) : base( aRect, fPullsDown )
		{}

		public PopUpButton (){}

		public PopUpButton(IntPtr ptr):base(ptr){}

		public override bool CanBecomeKeyView
		{
			get
			{
				// Hidden buttons are skipped when tabbing between key views.
				bool fCanBecome = !Hidden;
				return fCanBecome;
			}
		}
	}

	public class PopUpButtonCell : NSPopUpButtonCell
	{
		public PopUpButtonCell()
		{
			PreferredEdge = NSRectEdge.MinYEdge;
		}

		public override NSView ControlView
		{
			get
			{
				return base.ControlView;
			}
			set
			{
				base.ControlView = value;
				BigSurBorder();
			}
		}

		// Style popup menu button to look like a (bordered) text field
		protected virtual void BigSurBorder()
		{
			// ControlView is null until the cell is attached, which is why the ControlView setter
			// repeats this styling.
			if ( base.ControlView != null && MacVersion.IsBigSurOrHigher() )
			{
				ControlView.WantsLayer = true;
				ControlView.Layer.BorderWidth = 1;
				ControlView.Layer.CornerRadius = 4;

				// Enabled cells get the theme divider colour and disabled ones a clear border.
				// Subclasses can override either method.
				if ( Enabled )
				{ BigSurBorderEnabledFormating(); }
				else
				{ BigSurBorderDisabledFormating(); }
			}
		}

		protected virtual void BigSurBorderEnabledFormating()
		{
			ControlView.Layer.BorderColor =  AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.CGColor;
		}

		protected virtual void BigSurBorderDisabledFormating()
		{
			ControlView.Layer.BorderColor =  NSColor.Clear.CGColor;
		}

		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				BigSurBorder();
			}
		}

		// This limits the focus ring from the text field that is the cell for us, to not display our ring.
		public override CGRect GetFocusRingMaskBounds( CGRect cellFrame, NSView controlView)
		{
			return controlView.Bounds;
		}
	}
}
