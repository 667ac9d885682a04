/*
 * Keeps the model's notifications in one list, sets each item's parent when it is inserted or
 * replaced and clears it when it is removed, and raises Changed after sorting the list.
 * PresentNotification updates an entry that has the same non-empty ID instead of adding a second
 * one. Every list edit calls SetChanged. Between BeginUpdate and the matching EndUpdate, edits
 * only set a flag, and the outermost EndUpdate flushes once.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace Galvira.FinModel
{
	public class ModelNotifications : Collection<ModelNotification>, IModelSubject
	{
		private int	m_nBeginUpdateCount;
		private bool m_fChanged;

		public event	EventHandler	Changed;

		internal ModelNotifications()
		{
		}

		public void BeginUpdate()
		{
			m_nBeginUpdateCount++;
		}

		public void EndUpdate()
		{
			// Only the outermost EndUpdate flushes: after two BeginUpdate calls, two EndUpdate
			// calls are needed before Changed fires.
			if (--m_nBeginUpdateCount == 0)
			{
				_Flush();
			}
		}

		public ModelNotification FindNotification(string sID)
		{
			foreach (ModelNotification aNotification in this)
			{
				if (aNotification.ID == sID)
				{
					return aNotification;
				}
			}
			return null;
		}

		public void PresentNotification(ModelNotification aNotification)
		{
			ModelNotification aOldNotification = null;
			// A null or empty ID skips the lookup, so such notifications are always appended.
			if (!string.IsNullOrEmpty(aNotification.ID))
			{
				aOldNotification = FindNotification(aNotification.ID);
			}
			if (aOldNotification == null)
			{
				Add(aNotification);
				return;
			}
			aOldNotification.Update(aNotification);
		}

		public void RemoveNotification(string sID)
		{
			ModelNotification aNotification = FindNotification(sID);
			if (aNotification != null)
			{
				aNotification.IsCollapsed = false;
				Remove(aNotification);
			}
		}

		internal void KillEvents()
		{
			Changed = null;
		}

		public void SetChanged()
		{
			m_fChanged = true;
			if (m_nBeginUpdateCount == 0)
			{
				_Flush();
			}
		}

		protected override void InsertItem(int nIndex, ModelNotification aItem)
		{
			aItem.SetParent(this);
			base.InsertItem(nIndex, aItem);
			SetChanged();
		}

		protected override void RemoveItem(int nIndex)
		{
			ModelNotification aItem = base[nIndex];
			if (aItem != null)
			{
				aItem.SetParent(null);
			}
			base.RemoveItem(nIndex);
			SetChanged();
		}

		protected override void SetItem(int nIndex, ModelNotification aItem)
		{
			aItem.SetParent(this);
			base.SetItem(nIndex, aItem);
			SetChanged();
		}

		protected override void ClearItems()
		{
			foreach (ModelNotification aItem in this)
			{
				aItem.SetParent(null);
			}
			base.ClearItems();
			SetChanged();
		}

		protected virtual void OnChanged(EventArgs aArgs)
		{
			if (Changed != null)
			{
				Changed(this, aArgs);
			}
		}

		private void _Flush()
		{
			if (m_fChanged)
			{
				// ArrayList.Adapter sorts by writing the items back through the indexer, so
				// SetItem and SetChanged run during the sort. The count of 1 stops them from
				// flushing again, and the flag they set is cleared afterwards.
				m_nBeginUpdateCount = 1;
				ArrayList.Adapter(this).Sort();
				m_nBeginUpdateCount = 0;
				m_fChanged = false;
				OnChanged(EventArgs.Empty);
			}
		}
	}
}
