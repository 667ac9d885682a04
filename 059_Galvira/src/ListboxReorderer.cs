/*
 * Adds drag-and-drop reordering to a WPF ListBox whose ItemsSource is an ObservableCollection of
 * the item type. The constructor hooks the mouse and drag events. Mouse-down records the cursor
 * position and the rows to move, and mouse-move starts a drag once the cursor passes the system
 * threshold. Drag-over asks the overridable CanDrop. Drop turns the row under the cursor into an
 * index for the overridable MoveTo, which shifts the recorded rows within the collection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvira
{
	public class ListboxReorderer<IT> where IT : class
	{
		/// <summary>
		/// Creates a new drag-drop reorderer, that allows reordering of items in the listbox, for the given list.
		/// </summary>
		/// <param name="aListBox">Source (and dest) listbox, with items to be modified.</param>
		public ListboxReorderer(ListBox aListBox)
		{
			m_aListBox = aListBox;
			Initialize();
		}

		/// <summary>
		/// Source IList (internally IT is used).
		/// </summary>
		protected IList<IT> Items
		{
			// Yields null when ItemsSource is not an ObservableCollection of IT.
			get { return m_aListBox.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IT>; }
		}

		protected ListBox ListBox
		{
			get { return m_aListBox; }
		}

		protected List<IT> SelectedItems
		{
			get { return m_vSelectedItems; }
		}

		private void ListBox_PreviewMouseLeftDown(object sender, MouseButtonEventArgs e)
		{
			m_tCursorStartPos = e.GetPosition(null);

			m_vSelectedItems.Clear();
			var tPressedItem = ItemsControl.ContainerFromElement(m_aListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
			// Pressing an unselected row moves only that row, while pressing an already selected
			// row moves the whole current selection.
			if (tPressedItem != null && !tPressedItem.IsSelected)
				m_vSelectedItems.Add(tPressedItem.DataContext as IT);
			else
				foreach (object aItem in m_aListBox.SelectedItems)
					m_vSelectedItems.Add(aItem as IT);
		}

		private void OnListPreviewMouseMove(object sender, MouseEventArgs e)
		{
			Point tMousePos = e.GetPosition(null);
			Vector tDiff = m_tCursorStartPos - tMousePos;

			if (e.LeftButton != MouseButtonState.Pressed) return;
			// Movement within the system minimum drag distance on both axes does not start a drag.
			if ((Math.Abs(tDiff.X) <= SystemParameters.MinimumHorizontalDragDistance) &&
				(Math.Abs(tDiff.Y) <= SystemParameters.MinimumVerticalDragDistance)) return;
			ListBoxItem aItem = FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
			if (aItem == null) return;
			DragDrop.DoDragDrop(aItem, aItem.DataContext, DragDropEffects.Move);
		}

		private void ListBox_DragOver(object sender, DragEventArgs e)
		{
			var tTargetItem = ItemsControl.ContainerFromElement(m_aListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (tTargetItem == null) return;
			IT aTargetData = tTargetItem.DataContext as IT;
			int nTargetIndex = m_aListBox.Items.IndexOf(aTargetData);
			// A refused target shows the no-drop effect. Otherwise the default effect is left
			// unchanged.
			if (!CanDrop(nTargetIndex))
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
		}

		private void ListBox_Drop(object sender, DragEventArgs e)
		{
			var tTargetItem = ItemsControl.ContainerFromElement(m_aListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (tTargetItem == null) return;
			IT aTargetData = tTargetItem.DataContext as IT;
			int nTargetIndex = m_aListBox.Items.IndexOf(aTargetData);
			MoveTo(nTargetIndex);
		}

		public virtual bool CanDrop(int nTargetIndex)
		{
			return true;
		}

		public virtual void MoveTo(int nTargetIndex)
		{
			// Single item selected for moving
			if (m_vSelectedItems.Count == 1)
			{
				// For a downward move, the item is inserted one past the target and then the
				// original is removed. For example, source 1 and target 3 insert at 4, and the
				// removal brings the item back to 3. For an upward move, the insert shifts the
				// original down, so it is removed at source+1.
				int nSrcIndex = Items.IndexOf(m_vSelectedItems[0]);
				IT aTargetData = Items[nSrcIndex];

				if (nSrcIndex < nTargetIndex)
				{
					Items.Insert(nTargetIndex + 1, aTargetData);
					Items.RemoveAt(nSrcIndex);
				}
				else
				{
					int nRemIndex = nSrcIndex + 1;
					if (Items.Count + 1 > nRemIndex)
					{
						Items.Insert(nTargetIndex, aTargetData);
						Items.RemoveAt(nRemIndex);
					}
				}
			}
			// Multiple items selected for moving
			else
			{
				// nTotalOffset counts the selected rows above the target, which is how far the
				// target moves up once those rows are removed. For example, with rows 1 and 2
				// selected and target 5, the target drops to 3 and the block goes in after it at
				// 4.
				int nTotalOffset = 0;
				int nMinIndex = int.MaxValue;

				foreach (IT aItem in m_vSelectedItems)
				{
					int nCurIndex = m_aListBox.Items.IndexOf(aItem);
					if (nCurIndex < nMinIndex)
						nMinIndex = nCurIndex;

					if (nCurIndex < nTargetIndex)
						nTotalOffset++;
				}

				for (int i = m_vSelectedItems.Count - 1; i >= 0; i--)
					Items.Remove(m_vSelectedItems[i]);

				// The rows are inserted at one fixed index in reverse, so they end up in their
				// m_vSelectedItems order. The list is then reversed back for reselection.
				m_vSelectedItems.Reverse();
				foreach (IT aItem in m_vSelectedItems)
				{
					if (nTargetIndex < nMinIndex)
						Items.Insert(nTargetIndex - nTotalOffset, aItem);
					else
						Items.Insert(nTargetIndex - nTotalOffset + 1, aItem);
				}
				m_vSelectedItems.Reverse();

				// Re-add selection
				foreach (IT aItem in m_vSelectedItems)
					m_aListBox.SelectedItems.Add(aItem);
				m_vSelectedItems.Clear();
			}
		}

		private void Initialize()
		{
			m_aListBox.PreviewMouseMove += OnListPreviewMouseMove;
			m_aListBox.AllowDrop = true;
			m_aListBox.PreviewMouseDown += ListBox_PreviewMouseLeftDown;
			m_aListBox.DragOver += ListBox_DragOver;
			m_aListBox.Drop += ListBox_Drop;
		}

		/// <summary>
		/// Searches upward starting from the parent rather than the element itself, and returns
		/// null at the root of the visual tree.
		/// </summary>
		private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
		{
			// Get parent item.
			DependencyObject tParentObject = VisualTreeHelper.GetParent(child);

			// We've reached the end of the tree
			if (tParentObject == null)
				return null;

			// Check if the parent matches the type we're looking for.
			T tParent = tParentObject as T;
			if (tParent != null)
				return tParent;
			else
				return FindVisualParent<T>(tParentObject);
		}

		private readonly ListBox m_aListBox;
		private Point m_tCursorStartPos;
		private List<IT> m_vSelectedItems = new List<IT>();
	}
}
