using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace Galvira.Mac
{
	/// <summary>
	/// Keep-alive hooks that event handling can notify to postpone a timeout.
	/// </summary>
	public interface ITryKeepAlive
	{
		void TryKeepAlive(NSEvent aEvent);
		void KeepAlive(bool fbool);
		void StopTimeOut(bool fbool);
	}

	/// <summary>
	/// Delegate used to determine the context menu to show for a given event based on the click location (e.g. row item, column item, etc.)
	/// </summary>
	public delegate NSMenu MenuForEventDelegate(NSEvent aEvent);
}
