// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow and Message of the .NET Compact Framework (not to be had on
// desktop .NET or Mono): a hidden window whose messages reach WndProc, over WinForms' NativeWindow.
using System;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>A window message as MessageWindow.WndProc gets it.</summary>
	public struct Message
	{
		public IntPtr HWnd;
		public int Msg;
		public IntPtr WParam;
		public IntPtr LParam;
		public IntPtr Result;
	}

	/// <summary>A hidden window that hands each message it gets to WndProc.</summary>
	public class MessageWindow : IDisposable
	{
		private sealed class Window : System.Windows.Forms.NativeWindow
		{
			private readonly MessageWindow m_aOwner;

			public Window(MessageWindow aOwner)
			{
				m_aOwner = aOwner;
				CreateHandle(new System.Windows.Forms.CreateParams());
			}

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				Message aMessage = new Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam, Result = m.Result };
				m_aOwner.WndProc(ref aMessage);
				m.Result = aMessage.Result;
			}

			public void CallDefault(ref Message aMessage)
			{
				System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(aMessage.HWnd, aMessage.Msg, aMessage.WParam, aMessage.LParam);
				DefWndProc(ref m);
				aMessage.Result = m.Result;
			}
		}

		private Window m_aWindow;

		public MessageWindow()
		{
			m_aWindow = new Window(this);
		}

		/// <summary>The window's handle, to which other code posts its messages.</summary>
		public IntPtr Hwnd => m_aWindow != null ? m_aWindow.Handle : IntPtr.Zero;

		/// <summary>Gets each message of the window; the base passes it to the default window procedure.</summary>
		protected virtual void WndProc(ref Message m)
		{
			m_aWindow?.CallDefault(ref m);
		}

		public void Dispose()
		{
			if (m_aWindow != null)
			{
				m_aWindow.DestroyHandle();
				m_aWindow = null;
			}
		}
	}
}
