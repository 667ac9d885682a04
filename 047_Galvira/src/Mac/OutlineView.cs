/*
 * Lets owning code choose the context menu of an NSOutlineView for each mouse event. When a
 * provider is set through MenuForEventProvider, MenuForEvent returns whatever the provider builds
 * for that event. Otherwise the outline view's normal menu lookup runs.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;

namespace Galvira.Mac
{
    [Register("OutlineView")]
    public class OutlineView : NSOutlineView
    {
        private MenuForEventDelegate m_aMenuForEventProvider;

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public OutlineView()
        {
        }

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public OutlineView(IntPtr aHandle)
            : base(aHandle)
        {
        }

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        [Export("initWithCoder:")]
        public OutlineView(NSCoder coder)
            : base(coder)
        {
        }

        // -----------------------------------------------------------------------
        // MenuForEventProvider
        // -----------------------------------------------------------------------
        internal MenuForEventDelegate MenuForEventProvider
        {
            set
            {
                // Write-only and internal: code in this assembly installs the provider, and
                // setting null restores the base lookup.
                m_aMenuForEventProvider = value;
            }
        }

        // -----------------------------------------------------------------------
        // MenuForEvent
        // -----------------------------------------------------------------------
        public override NSMenu MenuForEvent(NSEvent aEvent)
        {
            var aOutlineViewMenu = (NSMenu) null;
            if (m_aMenuForEventProvider != null)
            {
                // The provider fully replaces the base lookup, so a null result means no menu is
                // shown rather than a fallback to the default menu.
                aOutlineViewMenu = m_aMenuForEventProvider(aEvent);
            }
            else
            {
                aOutlineViewMenu = base.MenuForEvent(aEvent);
            }

            return aOutlineViewMenu;
        }
    }
}
