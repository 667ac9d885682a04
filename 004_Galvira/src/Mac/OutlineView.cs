/*
 * Outline view whose context menu can come from a delegate set through MenuForEventProvider
 * instead of AppKit's standard lookup. Without a provider it behaves like a plain NSOutlineView.
 */
using ObjCRuntime;
using Foundation;
using AppKit;

namespace Galvira.Mac
{
	[Register("OutlineView")]
	public class OutlineView : NSOutlineView
	{
		//--- Constructors --------------------------------------

		#region Constructors

		public OutlineView() : base()
		{
		}
		public OutlineView(NativeHandle aHandle) : base(aHandle)
		{
		}
		[Export ("initWithCoder:")]
		public OutlineView (NSCoder coder) : base(coder)
		{
		}

		#endregion



		//--- Properties ----------------------------------------

		#region Properties

		internal MenuForEventDelegate	MenuForEventProvider		{ set{ m_aMenuForEventProvider = value; } }
	
		#endregion



		//--- Fields --------------------------------------------

		#region Fields

		private MenuForEventDelegate	m_aMenuForEventProvider;
		
		#endregion



		//--- Methods -------------------------------------------

		#region Methods

		public override NSMenu MenuForEvent(NSEvent aEvent)
		{
			NSMenu	aMenu = null;

			// When a provider is set, its result is returned as is, even null, and the base menu
			// is never consulted.
			if (m_aMenuForEventProvider != null)
				aMenu = m_aMenuForEventProvider(aEvent);
			else
				aMenu = base.MenuForEvent(aEvent);
			
			return aMenu;
		}

		#endregion
	}
}
