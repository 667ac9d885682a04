/*
 * Provides a menu whose Revalidate callback runs once when the menu is built and again each time
 * MenuDelegate sees it about to open. Automatic item enabling is off, so the callback is where
 * item states get updated.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Galvira.Mac
{
	[Register("Menu")]
	public class Menu : NSMenu
	{
		public new Action	Revalidate;

		public Menu (NativeHandle handle) : base(handle)
		{
		}

		public Menu(string sTitle) : base(sTitle)
		{
			_Init();
		}

		public Menu(string sTitle, Action aRevalidate) : base(sTitle)
		{
			_Init();
			Revalidate += aRevalidate;
		}

		private void _Init()
		{
			AutoEnablesItems = false;
			Delegate = new MenuDelegate();
			RefreshMenu();
		}

		public override bool PopUpMenu(NSMenuItem item, CoreGraphics.CGPoint location, NSView view)
		{
			bool bRet = base.PopUpMenu(item, location, view);
			return bRet;
		}

		public void RefreshMenu()
		{
			if (Revalidate != null)
				Revalidate();
		}
	}

	public class MenuDelegate : NSMenuDelegate
	{
		/// <summary>
		/// The cast requires the delegate to sit on a Menu; any other NSMenu throws
		/// InvalidCastException.
		/// </summary>
		public override void MenuWillOpen(NSMenu menu)
		{
			((Menu) menu).RefreshMenu();
		}
		public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
		}
	}
}
