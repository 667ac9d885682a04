/*
 * An NSScrollView that clears its scroller backgrounds in the dark theme and can hand wheel events
 * to its superview. The scroller setters apply the clear layer background only when a scroller is
 * turned on and the theme is dark. ScrollWheel forwards the event when
 * AllowPassScrollEventToParent is set and the document view is exactly as tall as the scroll view,
 * meaning there is nothing to scroll vertically.
 */
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Galvira.AppBase;

namespace Galvira.Mac
{
    public class ScrollView : NSScrollView
    {
        public ScrollView()
        {
        }

        public ScrollView(CGRect aFrame):
                base(aFrame)
        {
        }

        public override bool HasVerticalScroller
        {
            get
            {
                return base.HasVerticalScroller;
            }
            set
            {
                base.HasVerticalScroller = value;

                if (value)
                {
                    if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    {
                        // The scroller must be layer-backed before its layer background color can
                        // be set.
                        VerticalScroller.WantsLayer = true;
                        VerticalScroller.Layer.BackgroundColor = NSColor.Clear.CGColor;
                    }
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
            if (AllowPassScrollEventToParent)
            {
                if (DocumentView!=null)
                {
                    var r = VisibleRect();
                    var dv = DocumentView as NSView;
                    if (dv!=null)
                    {
                        // Exact height equality is required, so a document one point taller keeps
                        // the event here. The early return keeps this view from also handling the
                        // forwarded event.
                        if (dv.Frame.Height==Frame.Height)
                        {
                            Superview.ScrollWheel(theEvent);
                            return;
                        }
                    }
                }
            }

            base.ScrollWheel(theEvent);
        }

        public override bool HasHorizontalScroller
        {
            get
            {
                return base.HasHorizontalScroller;
            }
            set
            {
                base.HasHorizontalScroller = value;
                if (HasHorizontalScroller)
                    if (!((AppTheme)AppThemeImplBase<NSColor>.Singleton).IsLightTheme)
                    {
                        HorizontalScroller.WantsLayer = true;
                        HorizontalScroller.Layer.BackgroundColor = NSColor.Clear.CGColor;
                    }
            }
  
        }
    }
}
