/*
 * RecyclerView adapter that lists selector items and, when create-item text is set, one extra
 * trailing row for creating an item. The layout resource id doubles as the view type, so
 * OnCreateViewHolder can inflate it directly. Each holder gets the list box and binds either a
 * real item or a synthetic FormSelectorItem built from the create text.
 */
using AndroidX.RecyclerView.Widget;

using Android.Views;
using Android.Database;
using Android.OS;
using Galvira.BotUtil;

namespace Galvira.Forms
{
    internal class FormListBoxViewAdapter : RecyclerView.Adapter
    {
        public FormListBoxViewAdapter(FormListBoxComponentImpl aListBox)
        {
            m_aListBox = aListBox;
        }

        public void SetItems(IFormSelectorItem[] vItems, string sCreateItemText)
        {
            m_vItems = vItems;
            m_sCreateItemText = sCreateItemText;

            // Any change to the items or the create text rebinds the whole list.
            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get
            {
                // For example, 3 items plus create text give 4 rows, and null items with null text
                // give 0.
                int nCount = 0;
                if (m_vItems != null)
                    nCount += m_vItems.Length;

                if (m_sCreateItemText != null)
                    nCount += 1;

                return nCount;
            }
        }

        public override int GetItemViewType(int nPos)
        {
            // Any position past the items is the create row. Items without an icon name use the
            // plain layout.
            if (m_vItems != null && nPos >= 0 && nPos < m_vItems.Length)
            {
                IFormSelectorItem aItem = m_vItems[nPos];
                if (aItem.IconName == null)
                    return Resource.Layout.formlistboxitem;
                else
                    return Resource.Layout.formlistboxitem_withicon;
            }
            else
            {
                return Resource.Layout.formlistboxitem_create;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup aParentView,
            int nViewType)
        {
            View aElementView = Bot.Inflate(aParentView, nViewType);
            FormListBoxViewHolder aViewHolder = new FormListBoxViewHolder(m_aListBox, aElementView);

            return aViewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder aHolder, int nPos)
        {
            FormListBoxViewHolder aListBoxHolder = (FormListBoxViewHolder)aHolder;

            IFormSelectorItem aItem;

            if (m_vItems != null && nPos >= 0 && nPos < m_vItems.Length)
            {
                aItem = m_vItems[nPos];
            }
            else
            {
                // A synthetic item carrying only the create text is built on every bind of the
                // create row.
                aItem = new FormSelectorItem(null, m_sCreateItemText, null, null, null,
                    FormSelectorItemFlags.Default);
            }

            aListBoxHolder.Bind(aItem);
        }

        private FormListBoxComponentImpl m_aListBox;
        private IFormSelectorItem[] m_vItems;
        private string m_sCreateItemText;
    }
}
