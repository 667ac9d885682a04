/*
 * Provides a horizontally scrolling, single-row strip of selectable cells in which the user picks
 * a contiguous range. RangeDateSelector is the scroll view that hosts a
 * RangeSelectorCollectionView, feeds it views through SetContent, and reads or sets the selection
 * as first and last indices. The collection view handles mouse input itself: a plain press records
 * a drag start point, and dragging and releasing select every cell the drag rectangle touches.
 * SelectionChanged is raised only after release. SetSelectionIndices fills every gap between the
 * first and last index, so a selection is one unbroken run, and a guard flag keeps item Selected
 * setters from re-raising events meanwhile.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.MacForms;

namespace Galvira.MacBackingShared
{
	public sealed class RangeDateSelector: NSScrollView
	{
		RangeSelectorCollectionView m_aCollectionView;

		NSTrackingArea m_aFocusTrackingArea;

		/// <summary>
		/// Each item is built from a SelectorViewItem prototype of the given size; the menu is
		/// attached to the collection view so right-clicks there show it.
		/// </summary>
		public RangeDateSelector (CGRect aFrame, CGSize aItemSize, NSMenu aMenu): base (aFrame)
        {
			m_aCollectionView = new RangeSelectorCollectionView ();
			m_aCollectionView.Frame = aFrame;
			m_aCollectionView.Menu = aMenu;
			m_aCollectionView.ItemPrototype = new SelectorViewItem (aItemSize);
			m_aCollectionView.Content = new NSView[] { };
			m_aCollectionView.BackgroundColors = new [] { NSColor.Clear };

			this.HasVerticalScroller = false;
			this.HasHorizontalScroller = true;
			this.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			this.AutoresizesSubviews = true;
			this.DrawsBackground = false;
			this.DocumentView = m_aCollectionView;
        }

		public override void Layout ()
		{
			base.Layout ();
			// The tracking area is rebuilt on every layout so it keeps matching the current
			// bounds.
			_UpdateTrackingArea ();
		}

		private void _UpdateTrackingArea ()
		{
			// The old area is removed first; otherwise each layout pass would add another one.
			if (m_aFocusTrackingArea != null)
				this.RemoveTrackingArea (m_aFocusTrackingArea);
			var nOptions = 
				NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseMoved |
				NSTrackingAreaOptions.MouseEnteredAndExited;
			m_aFocusTrackingArea = new NSTrackingArea (this.Bounds, nOptions, this, null);
			this.AddTrackingArea (m_aFocusTrackingArea);
		}

		public RangeSelectorCollectionView CollectionView { get { return m_aCollectionView; } }

		public void SetContent (NSView[] vViews)
		{
			m_aCollectionView.Content = vViews;
		}

		public void SelectRange(int nIndexStart, int nIndexEnd)
		{
			// Arguments may come in either order; e.g. (5, 2) selects 2, 3, 4 and 5. No event is
			// raised.
			if (nIndexEnd < nIndexStart)
			{
				var nIndex = nIndexStart;
				nIndexStart = nIndexEnd;
				nIndexEnd = nIndex;
			}
			var aNewSelection = new NSMutableIndexSet ();
			for (var nIndex = nIndexStart; nIndex <= nIndexEnd; nIndex++)
				aNewSelection.Add ((nuint)nIndex);
			m_aCollectionView.SetSelectionIndices (aNewSelection, false);
		}

		public void ScrollToSelection ()
		{
			if (m_aCollectionView.SelectionIndexes.Count < 1)
				return;
			var nStartIndex = m_aCollectionView.SelectionIndexes.FirstIndex;
			var aFrameStart = m_aCollectionView.FrameForItemAtIndex ((nint)nStartIndex);
			var aScrollRect = aFrameStart;
			if (m_aCollectionView.SelectionIndexes.Count > 1)
			{
				var nEndIndex = m_aCollectionView.SelectionIndexes.LastIndex;
				var aFrameEnd = m_aCollectionView.FrameForItemAtIndex ((nint)nEndIndex);
				// Spans from the first item's left edge to the last item's right edge. For
				// example, frames at x=0 and x=150, both 50 wide, give a rect 200 wide at x=0,
				// with the first item's height.
				aScrollRect = new CGRect (aFrameStart.X, aFrameStart.Y, aFrameEnd.X + aFrameEnd.Width - aFrameStart.X, aFrameStart.Height);
			}

			// The scroll is deferred by 50 ms through a timer, while the rect is captured now.
			NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (50), delegate
			{
				m_aCollectionView.InvokeOnMainThread (() => 
				{
					m_aCollectionView.ScrollRectToVisible (aScrollRect);
				});
			});
		}

		public int SelectedStart
		{
			get 	
			{
				// Returns int.MinValue when nothing is selected; otherwise the smallest selected
				// index.
				if (m_aCollectionView.SelectionIndexes.Count < 1)
					return (int.MinValue);
				var nStartIndex = nuint.MaxValue;
				foreach (var nIndex in m_aCollectionView.SelectionIndexes)
				{
					if (nIndex < nStartIndex)
						nStartIndex = nIndex;
				}
				return ((int)nStartIndex);
			}
		}

		public int SelectedEnd
		{
			get
			{
				// Same int.MinValue sentinel for an empty selection; otherwise the largest
				// selected index.
				if (m_aCollectionView.SelectionIndexes.Count < 1)
					return (int.MinValue);
				var nStartIndex = nuint.MinValue;
				foreach (var nIndex in m_aCollectionView.SelectionIndexes)
				{
					if (nIndex > nStartIndex)
						nStartIndex = nIndex;
				}
				return ((int)nStartIndex);
			}
		}

		public int NumberOfSelectedItems
		{
			get
			{
			// With two or more indices the count is the span from lowest to highest, so gaps are
			// counted too; e.g. {2, 5} gives 4. With zero or one index it is the plain count.
			if (m_aCollectionView.SelectionIndexes.Count > 1)
			{
					var nStartIndex = nuint.MaxValue;
					var nEndIndex = nuint.MinValue;
					foreach (var nIndex in m_aCollectionView.SelectionIndexes)
					{
						if (nIndex < nStartIndex)
							nStartIndex = nIndex;
						if (nIndex > nEndIndex)
							nEndIndex = nIndex;
					}
					return ((int)nEndIndex - (int)nStartIndex + 1);
				}
			return (int)m_aCollectionView.SelectionIndexes.Count;
			}
		}
    }

	public class RangeSelectorCollectionView: NSCollectionView, INSCollectionViewDelegate
	{
		public event EventHandler SelectionChanged;
		public event EventHandler<MouseMovedArgs> MouseMove;
		public event EventHandler MouseExit;

		/// <summary>
		/// Set while the selection is changed programmatically, so RaiseSelectionChanged, which
		/// item Selected setters call back into, does nothing.
		/// </summary>
		bool m_fIgnoreSelectionChanged;

		public RangeSelectorCollectionView ()
		{
			this.AllowsMultipleSelection = true;
			this.MaxNumberOfRows = 1;
			this.Selectable = true;
			// The area uses InVisibleRect, so it follows the visible rect rather than the initial
			// Bounds passed in.
			_CreateTrackingArea ();
		}

		private void _CreateTrackingArea ()
		{
			var nOptions = 
				NSTrackingAreaOptions.EnabledDuringMouseDrag | NSTrackingAreaOptions.InVisibleRect | 
				NSTrackingAreaOptions.AssumeInside | NSTrackingAreaOptions.ActiveInActiveApp |
				NSTrackingAreaOptions.MouseEnteredAndExited;
			var aFocusTrackingAreaRight = new NSTrackingArea (Bounds, nOptions, this, null);
			AddTrackingArea (aFocusTrackingAreaRight);
		}

		public SelectorViewItem GetItemAtIndex(nint index)
		{
			// Out-of-range indices, including negative ones, return null instead of throwing.
			if (index >= this.GetNumberOfItems(0) || index < 0)
				return (null);
			return ((SelectorViewItem)this.ItemAtIndex (index));
		}

		public void RaiseSelectionChanged ()
		{
			// Skipped while a programmatic change is in progress or while the mouse is still
			// dragging.
			if (m_fIgnoreSelectionChanged)
				return;
			if (m_tDragStartPoint != CGPoint.Empty)
				return;
			// The current selection is re-applied with the guard set before listeners are told.
			// This fills any gaps and refreshes item borders without recursing back here.
			m_fIgnoreSelectionChanged = true;
			SetSelectionIndices (SelectionIndexes, false);
			m_fIgnoreSelectionChanged = false;
			SelectionChanged?.Invoke (this, EventArgs.Empty);
		}

		public override NSMenu MenuForEvent (NSEvent theEvent)
		{
			// The item under the pointer becomes the sole selection before the context menu opens,
			// so menu commands act on it; outside any item the selection is unchanged.
			SelectCellAtMouseLocation (theEvent);
			return (base.MenuForEvent (theEvent));
		}

		void SelectCellAtMouseLocation (NSEvent theEvent)
		{
			CGPoint ptInCollectionView = ConvertPointFromView (theEvent.LocationInWindow, null);
			for (var nIndex = 0; nIndex < this.Content.Length; nIndex++)
			{
				if (this.FrameForItemAtIndex((nint)nIndex).Contains(ptInCollectionView))
				{
					SelectionIndexes = new NSIndexSet ((nuint)nIndex);
				}
			}
		}

		/// <summary>
		/// Selects every item whose frame intersects the rectangle; if none does, the previous
		/// selection is kept.
		/// </summary>
		private void _SelectCellsAtRect (CGRect aRect, bool fFireEvent)
		{
			var aNewSelection = new NSMutableIndexSet ();
			for (var nIndex = 0; nIndex < this.Content.Length; nIndex++)
			{
				var aItemRect = this.FrameForItemAtIndex((nint)nIndex);
				if (aItemRect.IntersectsWith(aRect))
				{
					aNewSelection.Add ((uint)nIndex);
				}
			}
			if (aNewSelection.Count > 0)
				SetSelectionIndices (aNewSelection, fFireEvent);
		}

		CGPoint m_tDragStartPoint = CGPoint.Empty;

		public override void MouseDown (NSEvent theEvent)
		{
			var fIsShiftDown = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) != 0;
			var fIsCmdDown = (theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) != 0;
			// Shift and Command clicks keep the stock behaviour. A plain press only records where
			// a drag begins and does not call base, so selection waits for dragging or release.
			if (fIsShiftDown || fIsCmdDown)
			{
				base.MouseDown (theEvent);
				return;
			}
			CGPoint ptInCollectionView = ConvertPointFromView (theEvent.LocationInWindow, null);
			m_tDragStartPoint = ptInCollectionView;
		}

		public override void MouseDragged (NSEvent theEvent)
		{
			CGPoint ptInCollectionView = ConvertPointFromView (theEvent.LocationInWindow, null);
			// Each point is widened to a 1x1 box, so even a click without movement yields a rect
			// that hits the item under it.
			var aDragRect = CGRect.Union (
				new CGRect (m_tDragStartPoint, new CGSize (1, 1)), 
				new CGRect (ptInCollectionView, new CGSize (1, 1)));
			_SelectCellsAtRect (aDragRect, false);

			base.MouseDragged (theEvent);
		}

		public override void MouseUp (NSEvent theEvent)
		{
			base.MouseUp (theEvent);

			CGPoint ptInCollectionView = ConvertPointFromView (theEvent.LocationInWindow, null);
			var aDragRect = CGRect.Union (
				new CGRect (m_tDragStartPoint, new CGSize (1, 1)), 
				new CGRect (ptInCollectionView, new CGSize (1, 1)));
			_SelectCellsAtRect (aDragRect, false);

			// Clearing the start point must come before RaiseSelectionChanged, which returns early
			// while a drag is in progress.
			m_tDragStartPoint = CGPoint.Empty;
			RaiseSelectionChanged ();
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);

			// Are we dragging? -> don't raise
			if (!m_tDragStartPoint.IsEmpty)
				return;

			CGPoint ptInCollectionView = ConvertPointFromView (theEvent.LocationInWindow, null);
			// Reports the last item whose frame contains the pointer; over no item, no event is
			// sent.
			var nHitIndex = -1;
			for (var nIndex = 0; nIndex < this.Content.Length; nIndex++)
			{
				var aItemRect = this.FrameForItemAtIndex ((nint)nIndex);
				if (aItemRect.IntersectsWith (new CGRect (ptInCollectionView, new CGSize (1, 1))))
					nHitIndex = nIndex;
			}
			if (nHitIndex > -1)
				MouseMove?.Invoke (this, new MouseMovedArgs { Index = nHitIndex, Point = ptInCollectionView });
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);

			MouseExit?.Invoke (this, EventArgs.Empty);
		}

		public void SetSelectionIndices (NSIndexSet aIndexSet, bool fFireSelectionChangedEvent)
		{
			// The guard is set and reset only when no event is wanted, so a caller that asked for
			// events leaves the flag untouched.
			if (!fFireSelectionChangedEvent)
				m_fIgnoreSelectionChanged = true;
			NSMutableIndexSet aNewSelection = null;
			if (aIndexSet != null)
			{
				aNewSelection = new NSMutableIndexSet ();
				// Every index from first to last is added, so {1, 4} becomes {1, 2, 3, 4}. A null
				// set clears the selection, and an empty set gives an empty selection.
				if (aIndexSet.Count > 0)
					for (var nIndex = (int)aIndexSet.FirstIndex; nIndex <= (int)aIndexSet.LastIndex; nIndex++)
						aNewSelection.Add (new NSIndexSet (nIndex));
			}
			SelectionIndexes = aNewSelection;
			if (SelectionIndexes != null && SelectionIndexes.Count > 0)
			{
				// Each selected item is flagged so it redraws its borders. Item Selected setters
				// may call RaiseSelectionChanged, which the guard mutes when no event was
				// requested.
				for (var nIndex = (int)SelectionIndexes.FirstIndex; nIndex <= (int)SelectionIndexes.LastIndex; nIndex++)
				{
					var aItem = GetItemAtIndex(nIndex);
					if (aItem != null)
						aItem.Selected = true;
				}
			}
			if (!fFireSelectionChangedEvent)
				m_fIgnoreSelectionChanged = false;
		}
	}

	/// <summary>
	/// Payload of MouseMove: the hovered item's index and the pointer in collection-view
	/// coordinates.
	/// </summary>
	public class MouseMovedArgs
	{
		public int Index;
		public CGPoint Point;
	}
}
