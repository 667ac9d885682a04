/*
 * Scroll view that clears scroller backgrounds in dark themes and can hand wheel events to its
 * superview. Wheel events go up only when AllowPassScrollEventToParent is set and the document
 * view is exactly as tall as the scroll view, so there is nothing to scroll vertically. Otherwise
 * the view scrolls itself.
 */
using AppKit;
using CoreGraphics;
using Galvira.AppBase;

namespace Galvira.Mac
{
	public class ScrollView : NSScrollView
	{
		public ScrollView():base()
		{
		}

		public ScrollView (CGRect aFrame) : base(aFrame)
		{
		}

		public override bool HasVerticalScroller
		{
			get { return base.HasVerticalScroller; }
			set
			{
				base.HasVerticalScroller = value;
				// Scrollers are made layer-backed only when turned on in a dark theme. Turning
				// them off, or a light theme, leaves the layer as it was.
				if (value && AppThemeImplBase< NSColor >.Singleton.IsLightTheme == false)
				{
					VerticalScroller.WantsLayer = true;
					VerticalScroller.Layer.BackgroundColor = NSColor.Clear.CGColor;
				}
			}
		}

		public bool AllowPassScrollEventToParent
		{
			get;
			set;
		}

		public override void ScrollWheel(NSEvent theEvent)
		{
			if (AllowPassScrollEventToParent == false || DocumentView == null)
			{
				base.ScrollWheel(theEvent);
				return;
			}
		
			var aVisibleRect = this.VisibleRect();
			var aDocumentView = this.DocumentView;
			if (aDocumentView == null)
			{
				base.ScrollWheel(theEvent);
				return;
			}
			if (aDocumentView.Frame.Height != this.Frame.Height)
			{
				base.ScrollWheel(theEvent);
				return;
			}
			Superview.ScrollWheel(theEvent);
		}

		public override bool HasHorizontalScroller
		{
			get { return base.HasHorizontalScroller; }
			set
			{
				base.HasHorizontalScroller = value;
				if (base.HasHorizontalScroller && AppThemeImplBase< NSColor >.Singleton.IsLightTheme == false)
				{
					HorizontalScroller.WantsLayer = true;
					HorizontalScroller.Layer.BackgroundColor = NSColor.Clear.CGColor;
				}
			}
		}
	}
}
