using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Galvira.FinModel
{
    /// <summary>
    /// Online-Docket items model.
    /// </summary>
    public class OnlineDocketItems : IEnumerable<OnlineDocketItem>
    {
        //-----------------------------------------------------------------data members

        /// <summary>
        /// List of docket items.
        /// </summary>
        private List<OnlineDocketItem> m_vItems =
            new List<OnlineDocketItem>();

        /// <summary>
        /// Item with worst appearance.
        /// </summary>
        private OnlineDocketItem m_aWorstItem;

        //-----------------------------------------------------------------accessors

        /// <summary>
        /// The icon of the docket item with the worst appearance.
        /// </summary>
        public OnlineDocketIcon WorstIcon
        {
            // An empty docket reports Success.
            get { return (m_aWorstItem != null) ? m_aWorstItem.Icon : OnlineDocketIcon.Success; }
        }

        /// <summary>
        /// The docket item with the worst appearance.
        /// </summary>
        public OnlineDocketItem WorstDocketItem
        {
            get { return m_aWorstItem; }
        }

        //--------------------------------------------------------------- methods

        /// <summary>
        /// Add a new tracking item.
        /// </summary>
        public void Add(OnlineDocketItem aItem)
        {
            // This relies on enum order, where a larger icon value is worse. On a tie the earlier
            // item stays the worst.
            if (aItem.Icon > WorstIcon)
                m_aWorstItem = aItem;
            m_vItems.Add(aItem);
        }

        /// <summary>
        /// Clear all tracking items.
        /// </summary>
        public void Clear()
        {
            // The worst item is reset so WorstIcon goes back to Success.
            m_vItems.Clear();
            m_aWorstItem = null;
        }

        /// <summary>
        /// Convert all docket items to an array.
        /// </summary>
        public OnlineDocketItem[] ToArray()
        {
            return m_vItems.ToArray();
        }

        public string DocketToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (OnlineDocketItem aItem in this)
                sb.Append(aItem.ToString() + Model.CRLF);
            return sb.ToString();
        }

        public IEnumerator<OnlineDocketItem> GetEnumerator()
        {
            return m_vItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_vItems.GetEnumerator();
        }
    }
}
