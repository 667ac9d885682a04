/*
 * Holds the state of a list box that a form shows: an item array, a set of checked items, a
 * selected index, display flags, limits on visible item count, and captions for the create,
 * remove, move-up and move-down actions. Each setter stores the value only when it differs and
 * then raises its matching change event, so renderers subscribe to those events rather than poll.
 * Selection runs through the SelectedIndex setter, which clamps the index and also tells the
 * owning form that the value changed. The reorder methods edit the array in place, fix the
 * selected index by hand and raise only ItemsChanged. The internal User* methods are how the UI
 * reports clicks, which then surface as ItemSelected, ItemRemoved and CreateNewItem events.
 */
using System;
using System.Collections.Generic;

namespace Galvira.Forms
{
	public abstract class FormListBoxComponent : FormComponentImpl
	{
		/// <summary>
		/// Null until Items is assigned; every reader checks for null before indexing.
		/// </summary>
		private IFormSelectorItem[] m_vItems = null;

		/// <summary>
		/// Checked state is keyed by item reference, not by position, so it survives reordering and
		/// is not cleared when Items is replaced.
		/// </summary>
		private HashSet<IFormSelectorItem> m_vCheckedItems = new HashSet<IFormSelectorItem>();

		private FormSelectorComponentFlags m_nFlags;

		private int m_nMinVisibleItems = 0;

		private int m_nMaxVisibleItems = 0;

		/// <summary>
		/// -1 means nothing is selected; the constructor sets this.
		/// </summary>
		private int m_nSelectedIndex;

		private string m_sCreateItemText = null;

		private string m_sRemoveItemText = null;

		private string m_sMoveUpItemText = null;

		private string m_sMoveDownItemText = null;

		public FormListBoxComponent(FormPanelImpl aPanel)
			: base(aPanel)
		{
			m_nSelectedIndex = -1;
		}

		public sealed override string Text
		{
			get
			{
				IFormSelectorItem aItem = SelectedItem;
				if (aItem == null)
				{
					return null;
				}
				return aItem.PrimaryText;
			}

			// Selects the first item whose PrimaryText equals the value; with no match or no items
			// the index passed on is -1, which clears the selection.
			set
			{
				int nIndex = -1;
				if (m_vItems != null)
				{
					for (int i = 0; i < m_vItems.Length; i++)
					{
						if (m_vItems[i].PrimaryText == value)
						{
							nIndex = i;
							break;
						}
					}
				}
				SelectedIndex = nIndex;
			}
		}

		public string RemoveItemText
		{
			get
			{
				return m_sRemoveItemText;
			}

			set
			{
				if (value != m_sRemoveItemText)
				{
					m_sRemoveItemText = value;
					OnRemoveItemTextChanged(EventArgs.Empty);
				}
			}
		}

		public string CreateItemText
		{
			get
			{
				return m_sCreateItemText;
			}

			set
			{
				if (value != m_sCreateItemText)
				{
					m_sCreateItemText = value;
					OnCreateItemTextChanged(EventArgs.Empty);
				}
			}
		}

		public string MoveUpItemText
		{
			get
			{
				// While no caption is set, a localized default is returned; setting null brings
				// the default back.
				return m_sMoveUpItemText ?? Txt.Get("FormListBoxComponent_MoveUpText");
			}

			set
			{
				if (value != m_sMoveUpItemText)
				{
					m_sMoveUpItemText = value;
					OnMoveUpItemTextChanged(EventArgs.Empty);
				}
			}
		}

		public string MoveDownItemText
		{
			get
			{
				return m_sMoveDownItemText ?? Txt.Get("FormListBoxComponent_MoveDownText");
			}

			set
			{
				if (value != m_sMoveDownItemText)
				{
					m_sMoveDownItemText = value;
					OnMoveDownItemTextChanged(EventArgs.Empty);
				}
			}
		}

		public IFormSelectorItem[] Items
		{
			get
			{
				return m_vItems;
			}

			// The check compares references, so assigning the same array again after changing its
			// contents raises no event.
			set
			{
				if (value != m_vItems)
				{
					// The selection is cleared while the old array is still in place, so
					// SelectedIndexChanged handlers see the old items.
					SelectedIndex = -1;
					m_vItems = value;
					OnItemsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The getter returns a fresh copy; because it comes from a HashSet, its order does not
		/// follow the item list.
		/// </summary>
		public IFormSelectorItem[] CheckedItems
		{
			get
			{
				var vItems = new IFormSelectorItem[m_vCheckedItems.Count];
				m_vCheckedItems.CopyTo(vItems);
				return vItems;
			}

			// A null value clears every check and duplicates collapse to one entry; the event
			// fires even when the set ends up unchanged.
			set
			{
				m_vCheckedItems.Clear();
				if (value != null)
				{
					foreach (var aItem in value)
					{
						m_vCheckedItems.Add(aItem);
					}
				}

				OnCheckedItemsChanged(EventArgs.Empty);;
			}
		}

		public bool HasChecked(IFormSelectorItem aItem)
		{
			return m_vCheckedItems.Contains(aItem);
		}

		/// <summary>
		/// Updates the set without raising CheckedItemsChanged.
		/// </summary>
		public void SetChecked(IFormSelectorItem aItem, bool fChecked)
		{
			if (fChecked)
			{
				if (!HasChecked(aItem))
				{
					m_vCheckedItems.Add(aItem);
				}
			}
			else
			{
				if (HasChecked(aItem))
				{
					m_vCheckedItems.Remove(aItem);
				}
			}
		}

		/// <summary>
		/// Returns null for a -1 or out-of-range index instead of throwing.
		/// </summary>
		public IFormSelectorItem GetItem(int nIndex)
		{
			IFormSelectorItem aItem = null;
			if (m_vItems != null && nIndex >= 0 && nIndex < m_vItems.Length)
			{
				aItem = m_vItems[nIndex];
			}
			return aItem;
		}

		public FormSelectorComponentFlags Flags
		{
			get
			{
				return m_nFlags;
			}

			set
			{
				if (value != m_nFlags)
				{
					m_nFlags = value;
					OnFlagsChanged(EventArgs.Empty);
				}
			}
		}

		public int MinVisibleItems
		{
			get
			{
				return m_nMinVisibleItems;
			}

			set
			{
				if (value != m_nMinVisibleItems)
				{
					m_nMinVisibleItems = value;
					OnMinVisibleItemsChanged(EventArgs.Empty);
				}
			}
		}

		public int MaxVisibleItems
		{
			get
			{
				return m_nMaxVisibleItems;
			}

			set
			{
				if (value != m_nMaxVisibleItems)
				{
					m_nMaxVisibleItems = value;
					OnMaxVisibleItemsChanged(EventArgs.Empty);
				}
			}
		}

		public int SelectedIndex
		{
			get
			{
				return m_nSelectedIndex;
			}

			// Any value below -1 or past the end, or any value while Items is null, becomes -1;
			// with three items, setting 5 clears the selection.
			set
			{
				int nIndex = value;
				if (nIndex < -1 || m_vItems == null || nIndex >= m_vItems.Length)
				{
					nIndex = -1;
				}

				if (nIndex != m_nSelectedIndex)
				{
					m_nSelectedIndex = nIndex;

					// The component's own event comes first, then the form is notified.
					OnSelectedIndexChanged(EventArgs.Empty);

					Form.FormComponentValueChanged(this);
				}
			}
		}

		public IFormSelectorItem SelectedItem
		{
			get
			{
				return GetItem(m_nSelectedIndex);
			}

			set
			{
				if (m_vItems != null)
				{
					// Array.IndexOf gives -1 for an item not in the list, which clears the
					// selection; while Items is null the setter does nothing.
					SelectedIndex = Array.IndexOf(m_vItems, value);
				}
			}
		}

		/// <summary>
		/// Swaps the selection with its upper neighbour; with index 2, items 1 and 2 trade places
		/// and the index becomes 1. The field is changed directly, so only ItemsChanged fires.
		/// </summary>
		public void MoveSelectedUp()
		{
			if (CanMoveUp)
			{
				var aSelected = m_vItems[m_nSelectedIndex];
				m_vItems[m_nSelectedIndex] = m_vItems[m_nSelectedIndex - 1];
				m_vItems[m_nSelectedIndex - 1] = aSelected;
				m_nSelectedIndex--;

				OnItemsChanged(EventArgs.Empty);
			}
		}

		public bool CanMoveUp
		{
			get
			{
				return (m_vItems != null && m_nSelectedIndex > 0 && m_nSelectedIndex < m_vItems.Length);
			}
		}

		public void MoveSelectedDown()
		{
			if (CanMoveDown)
			{
				var aSelected = m_vItems[m_nSelectedIndex];
				m_vItems[m_nSelectedIndex] = m_vItems[m_nSelectedIndex + 1];
				m_vItems[m_nSelectedIndex + 1] = aSelected;
				m_nSelectedIndex++;

				OnItemsChanged(EventArgs.Empty);
			}
		}

		public bool CanMoveDown
		{
			get
			{
				// True only when a selection exists and it is not the last item.
				return (m_vItems != null && m_nSelectedIndex >= 0 && m_nSelectedIndex < m_vItems.Length - 1);
			}
		}

		/// <summary>
		/// Moves one item to a new position and shifts the items in between by one place. Both
		/// indices must lie within the array, equal indices return false with no event, and the
		/// selected index follows the items it pointed at.
		/// </summary>
		public bool Move(int nIndexFrom, int nIndexTo)
		{
			if (nIndexFrom < 0 || nIndexFrom >= m_vItems.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (nIndexTo < 0 || nIndexTo >= m_vItems.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (nIndexFrom == nIndexTo)
			{
				return false;
			}

			var aSelected = m_vItems[nIndexFrom];

			if (nIndexFrom < nIndexTo)
			{
				// Moving forward shifts each later item one place toward the front; Move(0, 2) on
				// [A,B,C,D] gives [B,C,A,D].
				for (int i = nIndexFrom; i <= nIndexTo; i++)
				{
					if (i == nIndexTo)
					{
						m_vItems[i] = aSelected;
					}
					else
					{
						m_vItems[i] = m_vItems[i + 1];
					}
				}

				if (m_nSelectedIndex == nIndexFrom)
				{
					m_nSelectedIndex = nIndexTo;
				}
				else if (m_nSelectedIndex > nIndexFrom && m_nSelectedIndex <= nIndexTo)
				{
					m_nSelectedIndex--;
				}
			}
			else
			{
				// Moving backward shifts items toward the end; Move(3, 1) on [A,B,C,D] gives
				// [A,D,B,C], and a selection on 1 or 2 rises by one.
				for (int i = nIndexFrom; i >= nIndexTo; i--)
				{
					if (i == nIndexTo)
					{
						m_vItems[i] = aSelected;
					}
					else
					{
						m_vItems[i] = m_vItems[i - 1];
					}
				}

				if (m_nSelectedIndex == nIndexFrom)
				{
					m_nSelectedIndex = nIndexTo;
				}
				else if (m_nSelectedIndex >= nIndexTo && m_nSelectedIndex < nIndexFrom)
				{
					m_nSelectedIndex++;
				}
			}

			OnItemsChanged(EventArgs.Empty);

			return true;
		}

		internal void UserItemSelected(int nIndex)
		{
			SelectedIndex = nIndex;
			// The event arguments carry the raw index, even when the setter clamped it to -1; the
			// item is then null.
			OnItemSelected(new FormSelectorIndexEventArgs(nIndex, GetItem(nIndex)));
		}

		/// <summary>
		/// Only raises the event; removing the item from Items is left to the handlers.
		/// </summary>
		internal void UserItemRemoved(int nIndex)
		{
			OnItemRemoved(new FormSelectorIndexEventArgs(nIndex, GetItem(nIndex)));
		}

		internal void UserCreateNewItem()
		{
			OnCreateNewItem(EventArgs.Empty);
		}

		public event EventHandler CreateNewItem;

		public event EventHandler ItemsChanged;

		public event EventHandler FlagsChanged;

		public event EventHandler MinVisibleItemsChanged;

		public event EventHandler MaxVisibleItemsChanged;

		public event EventHandler SelectedIndexChanged;

		public event EventHandler CheckedItemsChanged;

		public event EventHandler<FormSelectorIndexEventArgs> ItemSelected;

		public event EventHandler<FormSelectorIndexEventArgs> ItemRemoved;

		public event EventHandler CreateItemTextChanged;

		public event EventHandler RemoveItemTextChanged;

		public event EventHandler MoveUpItemTextChanged;

		public event EventHandler MoveDownItemTextChanged;

		protected virtual void OnItemsChanged(EventArgs e)
		{
			if (ItemsChanged != null) ItemsChanged(this, e);
		}

		public virtual void OnCheckedItemsChanged(EventArgs e)
		{
			if (CheckedItemsChanged != null) CheckedItemsChanged(this, e);
		}

		protected virtual void OnCreateNewItem(EventArgs e)
		{
			if (CreateNewItem != null) CreateNewItem(this, e);
		}

		protected virtual void OnFlagsChanged(EventArgs e)
		{
			if (FlagsChanged != null) FlagsChanged(this, e);
		}

		protected virtual void OnMinVisibleItemsChanged(EventArgs e)
		{
			if (MinVisibleItemsChanged != null) MinVisibleItemsChanged(this, e);
		}

		protected virtual void OnMaxVisibleItemsChanged(EventArgs e)
		{
			if (MaxVisibleItemsChanged != null) MaxVisibleItemsChanged(this, e);
		}

		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null) SelectedIndexChanged(this, e);
		}

		protected virtual void OnItemSelected(FormSelectorIndexEventArgs e)
		{
			if (ItemSelected != null) ItemSelected(this, e);
		}

		protected virtual void OnItemRemoved(FormSelectorIndexEventArgs e)
		{
			if (ItemRemoved != null) ItemRemoved(this, e);
		}

		protected virtual void OnRemoveItemTextChanged(EventArgs e)
		{
			if (RemoveItemTextChanged != null) RemoveItemTextChanged(this, e);
		}

		protected virtual void OnCreateItemTextChanged(EventArgs e)
		{
			if (CreateItemTextChanged != null) CreateItemTextChanged(this, e);
		}

		protected virtual void OnMoveUpItemTextChanged(EventArgs e)
		{
			if (MoveUpItemTextChanged != null) MoveUpItemTextChanged(this, e);
		}

		protected virtual void OnMoveDownItemTextChanged(EventArgs e)
		{
			if (MoveDownItemTextChanged != null) MoveDownItemTextChanged(this, e);
		}
	}
}
