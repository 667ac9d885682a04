/*
 * Collection-view item for the range selector. It hosts the view passed as its represented object
 * inside a SelectorView and shows selection as a tinted background with borders. When selected, it
 * asks the owning RangeSelectorCollectionView whether it holds the first or last selected index,
 * so only the outer ends of a contiguous run draw left and right borders. It notifies the
 * collection only when its state really changes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.MacForms;

namespace Galvira.MacBackingShared
{
	public class SelectorViewItem: NSCollectionViewItem
	{
		CGSize m_nItemSize;

		/// <summary>
		/// Handle constructor; m_nItemSize stays empty.
		/// </summary>
		public SelectorViewItem (IntPtr ptr): base (ptr)
		{
		}

		public SelectorViewItem (CGSize nSize) : base ()
		{
			m_nItemSize = nSize;
		}

		public override void LoadView ()
		{
			View = CreateView ();
		}

		public static string DATEID = "Date";

		public override NSObject RepresentedObject
		{
			get
			{
				return (base.RepresentedObject);
			}
			set 
			{
				// Null is ignored, so the previous content stays.
				if (value != null)
				{
					base.RepresentedObject = value;
					View.AdditionalView = base.RepresentedObject as NSView;
				}
			}
		}

		public NSView RepresentedView
		{
			get { return (RepresentedObject as NSView); }
		}

		public override bool Selected
		{
			get
			{
				return base.Selected;
			}
			set
			{
				if (value)
				{
					var nIndex = _GetIndex ();
					// The index is found by reference in the collection's Content. It is -1 when
					// not found, which leaves both side borders off.
					bool fIsFirstIndexSelected = nIndex >= 0 && nIndex == (int)CollectionView.SelectionIndexes.FirstIndex;
					bool fIsLastIndexSelected = nIndex >= 0 && nIndex == (int)CollectionView.SelectionIndexes.LastIndex;
					View.SetSelected (value, fIsFirstIndexSelected, fIsLastIndexSelected);
				}
				else
				{
					View.SetSelected (value, false, false);
				}
				// The collection is notified only on a real change; its guard mutes this during
				// SetSelectionIndices.
				if (base.Selected != value)
				{
					base.Selected = value;
					CollectionView.RaiseSelectionChanged ();
				}
			}
		}

		private bool _IsIndexThis (int nIndex)
		{
			if (nIndex < 0)
				return (false);
			var nActualIndex = _GetIndex ();
			return (nIndex == nActualIndex);
		}

		private int _GetIndex()
		{
			return (Array.IndexOf (this.CollectionView.Content, this.RepresentedObject));
		}

		public RangeSelectorCollectionView CollectionView { get { return ((RangeSelectorCollectionView)base.CollectionView); } }
		public new SelectorView View { get { return ((SelectorView)base.View); } set { base.View = value; } }

		SelectorView CreateView ()
		{
			// Sized to the item size given at construction; it takes whatever view is already
			// represented.
			var aView = new SelectorView (new CGRect (0, 0, m_nItemSize.Width, m_nItemSize.Height))
			{
				AdditionalView = this.RepresentedView,
			};
			return (aView);
		}

		public sealed class SelectorView: Galvira.Forms.View
		{
			bool m_fSelected;
			bool m_fFirstSelected;
			bool m_fLastSelected;
			NSView m_aView;

			NSColor m_aUnselectedColor = NSColor.Clear;
			/// <summary>
			/// Read from the theme once, at construction.
			/// </summary>
			NSColor m_aSelectedColor = MacTheme.Singleton.ShinyColorBackgroundSelected;

			public SelectorView (CGRect aFrame) : base (aFrame)
			{
				RefreshColorSelection ();
			}

			internal void SetSelected(bool fSelected, bool isFirstSelected, bool isLastSelected)
			{
				m_fLastSelected = isLastSelected;
				m_fFirstSelected = isFirstSelected;
				Selected = fSelected;
			}

			public bool Selected 
			{ 
				get { return (m_fSelected); }
				set 
				{ 
					m_fSelected = value;
					RefreshColorSelection ();
				}
			}

			public NSView AdditionalView
			{
				get { return (m_aView); }
				set
				{
					if (m_aView != null)
						m_aView.RemoveFromSuperview ();
					m_aView = value;
					if (m_aView != null)
						this.AddSubview (m_aView);
					// Layout runs at once so the new subview fills the frame.
					this.Layout ();
				}
			}

			public override void Layout ()
			{
				base.Layout ();

				if (m_aView != null)
					m_aView.Frame = new CGRect (0, 0, Frame.Width, Frame.Height);
			}

			private void RefreshColorSelection ()
			{
				var aBackgroundColor = MacTheme.Singleton.ShinyColorBackground;
				// BlendedColor mixes in this fraction of the selected color: 20% in a light theme,
				// 80% in a dark one.
				var uBlendWeight = (nfloat)(MacTheme.Singleton.IsLightTheme ? 0.2f : 0.8f);
				this.BackgroundColor = m_fSelected ? aBackgroundColor.BlendedColor(uBlendWeight, m_aSelectedColor) : m_aUnselectedColor;
				this.BorderColor = m_fSelected ? MacTheme.Singleton.ShinyColorBackgroundSelected : MacTheme.Singleton.ShinyColorDivider;
	
				// Top and bottom are always listed; left is added only on the first selected item
				// and right only on the last. For example, selecting 2 to 4 boxes the run as one
				// shape. Borders are drawn only while selected.
				DrawBorders = BorderSides.Top | BorderSides.Bottom;
				if (m_fSelected)
				{
					if (m_fFirstSelected)
						DrawBorders |= BorderSides.Left;
					if (m_fLastSelected)
						DrawBorders |= BorderSides.Right;
					Border = true;
				}
				else 
				{
					Border = false;
				}
			}
		}
	}
}
