/*
 * Binds one row of a RecyclerView list box to an IFormSelectorItem and turns taps and swipes on
 * that row into calls on the owning FormListBoxComponentImpl. The constructor looks up the
 * optional icon and text views once and hooks the row's click. Bind then fills those views for
 * each item the adapter passes in. Selected, Swiped, Item and IsRemovable resolve the row's
 * current BindingAdapterPosition through the list box's GetItem, so they act on the item shown now
 * rather than one captured at bind time. A position that yields no item is handled as the row for
 * creating a new entry.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using Galvira.AppTheme;
using Galvira.BotUtil;

namespace Galvira.Forms
{
	//=========================================================================

	class	FormListBoxViewHolder :
		RecyclerView.ViewHolder
	{
		private	FormListBoxComponentImpl	m_aListBox;
		private	View						m_aItemView;
		private	ImageView					m_aIconView;
		private	TextView					m_aPrimaryTextView;
		private	TextView					m_aSecondaryTextView;
		private	TextView					m_aValueTextView;

		public
			FormListBoxViewHolder(
				FormListBoxComponentImpl aListBox,
				View aItemView
				)
			: base(aItemView)
		{
			m_aListBox = aListBox;
			m_aItemView = aItemView;

			// Any of these four views may be missing from the row layout, in which case
			// FindViewById yields null and Bind skips that view.
			m_aIconView = aItemView.FindViewById<ImageView>(Android.Resource.Id.Icon);
			m_aPrimaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.Text1);
			m_aSecondaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.Text2);
			m_aValueTextView = aItemView.FindViewById<TextView>(Resource.Id.form_valuetext);

			aItemView.Click +=
				delegate(object a, EventArgs e)
				{
					Selected();
				};
		}

		public void
			Bind(
				IFormSelectorItem aItem
				)
		{
			// This is a reference comparison with the list box's selection. The else branch clears
			// any highlight a recycled row still carries from an earlier item.
			if (m_aListBox.SelectedItem == aItem)
				m_aItemView.SetBackgroundColor(BotTheme.GetColor(m_aItemView.Context,
					Resource.Attribute.shinyColorBackgroundSelected));
			else
				m_aItemView.Background = null;

			if (m_aIconView != null)
			{
				Drawable aIconDrawable = m_aListBox.Form.GetDrawable(m_aIconView.Context, aItem.IconName);
				m_aIconView.SetImageDrawable(aIconDrawable);
				// Rows without a resolvable icon collapse the image with Gone, so the texts take
				// its space.
				m_aIconView.Visibility = aIconDrawable != null ? ViewStates.Visible : ViewStates.Gone;
			}

			if (m_aPrimaryTextView != null)
			{
				m_aPrimaryTextView.Text = aItem.PrimaryText;
			}

			if (m_aSecondaryTextView != null)
			{
				m_aSecondaryTextView.Text = aItem.SecondaryText;
				// Only null hides the secondary and value texts; an empty string keeps the view
				// visible.
				m_aSecondaryTextView.Visibility = aItem.SecondaryText != null ? ViewStates.Visible : ViewStates.Gone;
			}

			if (m_aValueTextView != null)
			{
				m_aValueTextView.Text = aItem.ValueText;
				m_aValueTextView.Visibility = aItem.ValueText != null ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public IFormSelectorItem
			Item
		{
			get
			{
				int iItem = BindingAdapterPosition;
				return m_aListBox.GetItem(iItem);
			}
		}

		public bool
			IsRemovable
		{
			get
			{
				// Removal needs both the list box's WithDeletion flag and the item's own Removable
				// flag.
				if (!m_aListBox.Flags.HasFlag(FormSelectorComponentFlags.WithDeletion))
					return false;
				IFormSelectorItem aItem = Item;
				return aItem != null && aItem.Flags.HasFlag(FormSelectorItemFlags.Removable);
			}
		}

		public void
			Selected()
		{
			int iItem = BindingAdapterPosition;
			IFormSelectorItem aSelectedItem = m_aListBox.GetItem(iItem);
			if (aSelectedItem != null)
			{
				// Taps on items without the Selectable flag are ignored.
				if ((aSelectedItem.Flags & FormSelectorItemFlags.Selectable) != 0)
				{
					m_aListBox.UserItemSelected(iItem);
				}
			}
			else
			{
				// A position with no item is treated as the new-item row.
				m_aListBox.UserCreateNewItem();
			}
		}

		public void
			Swiped()
		{
			int iItem = BindingAdapterPosition;
			IFormSelectorItem aSelectedItem = m_aListBox.GetItem(iItem);
			// Only the item's Removable flag is checked here; the WithDeletion condition appears
			// only in IsRemovable.
			if (aSelectedItem != null && (aSelectedItem.Flags & FormSelectorItemFlags.Removable) != 0)
			{
				m_aListBox.UserItemRemoved(iItem);
			}
		}
	}
}
