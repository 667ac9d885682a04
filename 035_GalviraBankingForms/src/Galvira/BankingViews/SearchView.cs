/*
 * Shows the payments that match a search term, limited to the payment types given at construction.
 * UpdateSearch normalises the term and either refreshes at once or schedules a deferred refresh.
 * Each refresh calls OnProvideCollection, which runs Model.Search and records a summary text with
 * the result count and time. Account changes also trigger a refresh. The status line totals the
 * results in the default currency, and results are sorted by date.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.World;

namespace Galvira.BankingViews
{
    public class SearchView : ModelObjectView<Paymt>
    {
        #region Public Methods
        public SearchView(Model aModel, PaymtType nPaymtTypes = PaymtType.All)
            : base(aModel, ViewID.Search)
        {
            m_nPaymtTypes = nPaymtTypes;
            m_vAccts = aModel.Accts;
            m_vAccts.Changed += Accts_Changed;
        }

        public override void Dispose()
        {
            if (m_vAccts != null)
            {
                m_vAccts.Changed -= Accts_Changed;
                m_vAccts = null;
            }
            base.Dispose();
        }
        #endregion

        #region Public Methods
        public override string EmptyText
        {
            get
            {
                if (String.IsNullOrEmpty(m_sSearchTerm))
                {
                    return Txt.Get("SearchView_EmptyNoSearch");
                }
                else
                {
                    return Txt.Format("SearchView_EmptyNoResult", m_sSearchTerm);
                }
            }
        }

        public override string BadgeText
        {
            get
            {
                int nCount = Count;
                return nCount != 0 ? nCount.ToString() : null;
            }
        }

        public void UpdateSearch(String sSearchTerm, bool fImmediately)
        {
            // The term is trimmed and then lowercased, so the stored term is never mixed case.
            sSearchTerm = Model.Trim(sSearchTerm);
            if (sSearchTerm != null)
            {
                sSearchTerm = sSearchTerm.ToLower();
            }
            // decimal.MinValue marks "no amount"; a parsed result equal to it is treated the same
            // way.
            decimal nSearchAmount = decimal.MinValue;
            if (sSearchTerm != null)
            {
                nSearchAmount = ModelAmount.ParseAmount(sSearchTerm);
                // The sign is dropped, so "-25" and "25" both search for 25.
                if (nSearchAmount != decimal.MinValue && nSearchAmount < 0)
                {
                    nSearchAmount = -nSearchAmount;
                }
            }
            // Any pending deferred refresh is cancelled before the new term is stored, so only one
            // refresh stays queued.
            CancelDeferredRefresh();
            m_sSearchTerm = sSearchTerm;
            m_nSearchAmount = nSearchAmount;
            // An empty or null term refreshes straight away; a typed term waits for the deferred
            // refresh unless fImmediately is set.
            if (fImmediately || String.IsNullOrEmpty(m_sSearchTerm))
            {
                Refresh(null);
            }
            else
            {
                StartDeferredRefresh();
            }
        }

        public String SearchTerm
        {
            get { return m_sSearchTerm; }
        }

        public decimal SearchAmount
        {
            get { return m_nSearchAmount; }
        }

        public String SearchInfo
        {
            get { return m_sSearchInfo; }
        }
        #endregion

        #region Protected Overrideable Methods

        protected override IEnumerable OnProvideCollection()
        {
            ModelObjectList vList = new ModelObjectList();
            Model.Search(m_nPaymtTypes, m_sSearchTerm, vList);
            m_tLastSearchTimeStamp = DateTime.Now;
            // Without a term there is no info text; otherwise the none, one or many message is
            // chosen by count and includes the term and the search time.
            if (String.IsNullOrEmpty(m_sSearchTerm))
            {
                m_sSearchInfo = null;
            }
            else
            {
                int nCount = vList.Count;
                if (nCount == 0)
                {
                    m_sSearchInfo = Txt.Format("SearchView_FoundNone", m_sSearchTerm, m_tLastSearchTimeStamp);
                }
                else if (nCount == 1)
                {
                    m_sSearchInfo = Txt.Format("SearchView_FoundOne", m_sSearchTerm, m_tLastSearchTimeStamp);
                }
                else
                {
                    m_sSearchInfo = Txt.Format("SearchView_FoundMany", m_sSearchTerm, nCount, m_tLastSearchTimeStamp);
                }
            }
            return vList;
        }

        /// <summary>
        /// Converts each payment into the default currency before adding it, so the total is in
        /// that currency.
        /// </summary>
        protected override void OnProvideStatus(ICollection<Paymt> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusLabel = Txt.Get("SearchView_StatusLabel");
            nStatusValue = 0;
            sStatusCurrency = WorldInfo.DefaultCurrencyCode;
            foreach (Paymt vPaymt in vObjects)
            {
                nStatusValue += vPaymt.DecValueInCurrency(sStatusCurrency);
            }
        }

        protected override void OnSortObjects(List<Paymt> vObjects)
        {
            // The comparer sorts newest first when DefaultSortOrder is Descending.
            IComparer<Paymt> vComparer = new PaymtDateComparer<Paymt>(DefaultSortOrder == TableSortOrder.Descending);
            vObjects.Sort(vComparer);
        }
        #endregion

        #region Delegates and Events
        void Accts_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }
        #endregion

        #region Private Attributes
        private PaymtType m_nPaymtTypes;
        private Accts m_vAccts;
        /// <summary>
        /// Starts as decimal.MinValue, meaning no amount has been parsed yet.
        /// </summary>
        private decimal m_nSearchAmount = decimal.MinValue;
        private String m_sSearchTerm;
        /// <summary>
        /// Time of the last search, shown in the info text.
        /// </summary>
        private DateTime m_tLastSearchTimeStamp;
        private String m_sSearchInfo;
        #endregion
    }
}
