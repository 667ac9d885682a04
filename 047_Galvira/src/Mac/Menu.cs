/*
 * Wraps NSMenu so an optional Revalidate callback can update the items just before the menu shows.
 * Menus built from a title turn off automatic item enabling and install a MenuDelegate. Its
 * MenuWillOpen calls RefreshMenu every time the menu opens, so Revalidate is where enabled states
 * must be set by hand. The handle constructor skips this setup.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Galvira.Mac
{
    [Register("Menu")]
    public class Menu : NSMenu
    {
        /// <summary>
        /// Public delegate field: callers can add more handlers with += or replace all of them with
        /// =, and every attached handler runs on each refresh.
        /// </summary>
        public Action Revalidate;

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public Menu(IntPtr handle) : base(handle)
        {

        }

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public Menu(string sTitle) : base(sTitle)
        {
            _Init();
        }

        // ---------------------------------------------------------------
        // Construct
        // ---------------------------------------------------------------
        public Menu(string sTitle, Action aRevalidate) : base(sTitle)
        {
            _Init();

            Revalidate += aRevalidate;
        }

        // ---------------------------------------------------------------
        // _Init
        // ---------------------------------------------------------------
        private void _Init()
        {
            // With automatic enabling off, AppKit no longer validates the items, leaving their
            // enabled state entirely to Revalidate.
            this.AutoEnablesItems = false;
            this.Delegate = new MenuDelegate();

            // When reached from either constructor, Revalidate is still unassigned here, so
            // nothing runs; the first effective refresh happens when the menu opens.
            RefreshMenu();
        }

        // ---------------------------------------------------------------
        // PopUpMenu
        // ---------------------------------------------------------------
        public override bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            var b = base.PopUpMenu(item, location, view);

            return b;
        }

        // ---------------------------------------------------------------
        // RefreshMenu
        // ---------------------------------------------------------------
        public void RefreshMenu()
        {
            // Nothing happens when no handler is attached.
            if ( Revalidate != null)
                Revalidate();
        }
    }

    // ---------------------------------------------------------------
    // MenuDelegate
    // ---------------------------------------------------------------
    public class MenuDelegate : NSMenuDelegate
    {

        // ---------------------------------------------------------------
        // MenuWillOpen override
        // ---------------------------------------------------------------
        public override void MenuWillOpen(NSMenu menu)
        {
            ((Menu) menu).RefreshMenu();
        }

        // ---------------------------------------------------------------
        // MenuWillHighlightItem override
        // ---------------------------------------------------------------
        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        { }
    }
}
