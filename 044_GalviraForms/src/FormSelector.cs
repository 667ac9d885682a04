/*
 * Supplies spinner views for a list of IFormSelectorItem entries, optionally preceded by one extra
 * null-choice row. Two index spaces are involved: spinner positions as the widget sees them, and
 * text positions into m_vItems. GetTextPosition and GetSpinnerPosition translate between them, and
 * the null-choice row shifts every item down by one. GetView and GetDropDownView share _GetView
 * and differ only in the layout they inflate. GetItem and GetItemId return fixed values, so items
 * are reached through GetSelectorItem and GetText instead.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.Widget;

using Galvira.AppTheme;
using Galvira.BotUtil;

namespace Galvira.Forms
{
	//=========================================================================

	class
		FormSelectorAdapter :
		BaseAdapter
	{
		private FormPanelImpl m_aPanel;
		/// <summary>
		/// Null means there is no extra first row; any non-null value, even an empty one, adds that
		/// row.
		/// </summary>
		private string m_sNullChoiceText;
		private IList<IFormSelectorItem> m_vItems;
		private int m_nLayoutResID;
		private int m_nDropDownLayoutResID;

		public
			FormSelectorAdapter(
				FormPanelImpl aPanel,
				string sNullChoiceText,
				IList<IFormSelectorItem> vItems,
				int nLayoutResID = 0,
				int nDropDownLayoutResID = 0
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aPanel = aPanel;
			m_sNullChoiceText = sNullChoiceText;
			m_vItems = vItems;
			// Zero selects the defaults: formspinneritem for the closed view and formlistitem for
			// the drop-down rows.
			m_nLayoutResID =
				nLayoutResID != 0 ? nLayoutResID : Resource.Layout.formspinneritem;
			m_nDropDownLayoutResID =
				nDropDownLayoutResID != 0 ? nDropDownLayoutResID : Resource.Layout.formlistitem;
		}

		public override int
			Count
		{
			get
			{
				// Example: three items plus a null-choice text give a count of four; a null list
				// with a null-choice text gives one.
				int nCount = m_vItems != null ? m_vItems.Count : 0;
				if (m_sNullChoiceText != null)
				{
					return nCount + 1;
				}
				return nCount;
			}
		}

		public override Java.Lang.Object
			GetItem(
				int nPosition
				)
		{
			return null;
		}

		public override long
			GetItemId(
				int nPosition
				)
		{
			return 0L;
		}

		public override bool
			HasStableIds
		{
			get
			{
				return false;
			}
		}

		public override View
			GetView(
				int nPosition,
				View aConvertView,
				ViewGroup aParentView
				)
		{
			return _GetView(nPosition, aConvertView, aParentView, m_nLayoutResID);
		}

		public override View
			GetDropDownView(
				int nPosition,
				View aConvertView,
				ViewGroup aParentView
				)
		{
			return _GetView(nPosition, aConvertView, aParentView, m_nDropDownLayoutResID);
		}

		internal void
			SetNullChoiceText(
				string sNullChoiceText
			)
			/*-----------------------------------------------------------------------*/
		{
			m_sNullChoiceText = sNullChoiceText;
			// The refresh is needed because adding or dropping the null-choice text changes Count
			// and shifts every position.
			NotifyDataSetChanged();
		}

		internal string
			GetText(
				int nSpinnerPosition
			)
			/*-----------------------------------------------------------------------*/
		{
			IFormSelectorItem aItem = GetSelectorItem(nSpinnerPosition);
			return aItem != null ? aItem.PrimaryText : null;
		}

		internal IFormSelectorItem
			GetSelectorItem(
				int nSpinnerPosition
			)
			/*-----------------------------------------------------------------------*/
		{
			if (m_vItems == null)
				return null;

			// Returns -1 for the null-choice row or any out-of-range position, and that maps to a
			// null item.
			int iTextPosition = GetTextPosition(nSpinnerPosition);
			return iTextPosition >= 0 ? m_vItems[iTextPosition] : null;
		}

		internal int
			FindText(
				string sText,
				StringComparison nComparison
			)
			/*-----------------------------------------------------------------------*/
		{
			if (m_vItems != null)
			{
				for (int iText = 0; iText < m_vItems.Count; iText++)
				{
					// The first match in list order wins and is converted to a spinner position;
					// later duplicates are never reached.
					if (String.Compare(sText, m_vItems[iText].PrimaryText, nComparison) == 0)
					{
						return GetSpinnerPosition(iText);
					}
				}
			}
			return -1;
		}

		internal int
			GetTextPosition(
				int nSpinnerPosition
			)
			/*-----------------------------------------------------------------------*/
		{
			// Example with a null-choice text: spinner position 0 becomes -1 (the null-choice row)
			// and position 2 becomes item index 1. Without one, positions pass through unchanged.
			int nPosition = m_sNullChoiceText != null ? nSpinnerPosition - 1 : nSpinnerPosition;
			return m_vItems != null && nPosition >= 0 && nPosition < m_vItems.Count ? nPosition : -1;
		}

		internal int
			GetSpinnerPosition(
				int nTextPosition
			)
			/*-----------------------------------------------------------------------*/
		{
			if (m_vItems != null && nTextPosition >= 0 && nTextPosition < m_vItems.Count)
			{
				return m_sNullChoiceText != null ? nTextPosition + 1 : nTextPosition;
			}
			else
			{
				// An invalid text index falls back to the null-choice row at 0 when there is one,
				// and to -1 otherwise.
				return m_sNullChoiceText != null ? 0 : -1;
			}
		}

		private View
			_GetView(
				int nPosition,
				View aConvertView,
				ViewGroup aParentView,
				int nItemResID
				)
		{
			IFormSelectorItem aItem = GetSelectorItem(nPosition);
			// The null-choice row, or any position without an item, is drawn from a temporary
			// item. Its primary text is the null-choice text, or the localized no-choice text when
			// that is null.
			if (aItem == null)
			{
				aItem = new FormSelectorItem(
					m_sNullChoiceText ?? Txt.Get("FormSelectorComponent_NoChoice"),
					null, null, null, null, FormSelectorItemFlags.Default);
			}

			if (aConvertView == null)
			{
				// A recycled view is reused as it is, so every part below is set or cleared
				// explicitly to wipe the values of its previous row.
				aConvertView = Bot.Inflate(aParentView, nItemResID);
			}

			ImageView aIcon = aConvertView.FindViewById<ImageView>(Android.Resource.Id.Icon);
			if (aIcon != null)
			{
				aIcon.SetImageDrawable(m_aPanel.GetDrawable(aIcon.Context, aItem.IconName));
			}

			TextView aPrimaryText = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (aPrimaryText != null)
			{
				aPrimaryText.Text = aItem.PrimaryText;
			}

			TextView aSecondaryText = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text2);
			if (aSecondaryText != null)
			{
				string sText = aItem.SecondaryText;
				// Null and empty strings both hide the line.
				if (String.IsNullOrEmpty(sText))
				{
					aSecondaryText.Text = null;
					aSecondaryText.Visibility = ViewStates.Gone;
				}
				else
				{
					aSecondaryText.Text = aItem.SecondaryText;
					aSecondaryText.Visibility = ViewStates.Visible;
				}
			}

			TextView aValueText = aConvertView.FindViewById<TextView>(Resource.Id.form_valuetext);
			if (aValueText != null)
			{
				string sText = aItem.ValueText;
				if (String.IsNullOrEmpty(sText))
				{
					aValueText.Text = null;
					aValueText.Visibility = ViewStates.Gone;
				}
				else
				{
					aValueText.Text = aItem.ValueText;
					aValueText.Visibility = ViewStates.Visible;
				}
			}

			View aDelimiter = aConvertView.FindViewById(Resource.Id.formlistitem_delimiter);
			if (aDelimiter != null)
			{
				// The last row hides its delimiter with Invisible, which keeps the row height
				// unchanged. With a Count of 4, position 3 has no line.
				aDelimiter.Visibility = nPosition == Count - 1 ? ViewStates.Invisible : ViewStates.Visible;
			}

			return aConvertView;
		}
	}
}
