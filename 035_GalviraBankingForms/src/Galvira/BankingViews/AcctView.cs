using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    //==============================================================
    // AcctView
    //==============================================================

    /// <summary>
    /// Base of the views that gather objects from the accounts of one account choice (an account,
    /// a group, all accounts): each account gives its collection (OnGetCollection), the view
    /// refreshes when a collection or the exchange rates change, and its send/receive command
    /// fetches its own kind of data (the flags given) for the accounts that support it.
    /// </summary>
    public abstract class AcctView<TModelObject> : ModelObjectView<TModelObject> where TModelObject : ModelObject
    {
        private AcctChoice             m_aAcctChoice;
        private Acct[]                 m_vSubscribedAccts;
        private ExchangeRates          m_vExchangeRates;
        private OnlineSendReceiveFlags m_nSendRecvFlags;
        private string                 m_sSendRecvCaption;


        protected AcctView(AcctChoice aAcctChoice, ViewID nViewID, OnlineSendReceiveFlags nSendRecvFlags, string sSendRecvCaption)
            : base(aAcctChoice.Model, nViewID)
        {
            m_aAcctChoice      = aAcctChoice;
            m_nSendRecvFlags   = nSendRecvFlags;
            m_sSendRecvCaption = sSendRecvCaption;

            _SubscribeAccts();
            m_vExchangeRates = aAcctChoice.Model.ExchangeRates;
            m_vExchangeRates.Changed += ExchangeRates_Changed;
        }

        public override void Dispose()
        {
            if (m_vSubscribedAccts != null)
            {
                _UnsubscribeAccts();
            }
            if (m_vExchangeRates != null)
            {
                m_vExchangeRates.Changed -= ExchangeRates_Changed;
                m_vExchangeRates = null;
            }
            base.Dispose();
        }


        /// <summary>
        /// The accounts of the choice that support this view.
        /// </summary>
        public Acct[] SelectedAccts
        {
            get
            {
                List<Acct> vAccts = new List<Acct>();
                foreach (Acct aAcct in m_aAcctChoice.GetAccts())
                {
                    if ((aAcct.SupportedViews & ViewID) != 0)
                    {
                        vAccts.Add(aAcct);
                    }
                }
                return vAccts.ToArray();
            }
        }

        public int AcctCount
        {
            get { return SelectedAccts.Length; }
        }

        public Acct FirstAcct
        {
            get
            {
                Acct[] vAccts = SelectedAccts;
                return (vAccts.Length != 0) ? vAccts[0] : null;
            }
        }

        /// <summary>
        /// The one account of the view, or null when it shows none or several.
        /// </summary>
        public Acct SingleAcct
        {
            get
            {
                Acct[] vAccts = SelectedAccts;
                return (vAccts.Length == 1) ? vAccts[0] : null;
            }
        }

        /// <summary>
        /// The account types of the view's accounts together.
        /// </summary>
        public AcctTypes AcctTypes
        {
            get
            {
                AcctTypes nAcctTypes = 0;
                foreach (Acct aAcct in SelectedAccts)
                {
                    nAcctTypes |= aAcct.AcctType;
                }
                return nAcctTypes;
            }
        }

        /// <summary>
        /// The view's accounts whose contact can fetch the view's data.
        /// </summary>
        public Acct[] GetSendReceiveAccts()
        {
            List<Acct> vAccts = new List<Acct>();
            foreach (Acct aAcct in SelectedAccts)
            {
                if (OnSupportsSendReceive(aAcct.Contact, aAcct))
                {
                    vAccts.Add(aAcct);
                }
            }
            return vAccts.ToArray();
        }

        /// <summary>
        /// The currency the view totals in: the one of its account choice.
        /// </summary>
        public string CurrencyCode
        {
            get { return m_aAcctChoice.CurrencyCode; }
        }

        /// <summary>
        /// True when a collection of the view's accounts has unread objects.
        /// </summary>
        public bool EnableCheckAll
        {
            get
            {
                foreach (Acct aAcct in SelectedAccts)
                {
                    ModelCollection aCollection = OnGetCollection(aAcct);
                    if (aCollection != null && aCollection.EnableCheckAll)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Marks the objects of the view's accounts as read.
        /// </summary>
        public void CheckAll()
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                OnGetCollection(aAcct)?.CheckAll();
            }
        }

        /// <summary>
        /// True when a shown master (split or batch) is expanded, that is it offers to collapse.
        /// </summary>
        public bool IsAnyExpanded
        {
            get { return _HaveChevron(ModelChevronType.Collapse); }
        }

        /// <summary>
        /// True when a shown master is collapsed, that is it offers to expand.
        /// </summary>
        public bool IsAnyCollapsed
        {
            get { return _HaveChevron(ModelChevronType.Expand); }
        }

        /// <summary>
        /// What "expand all" would do now: Expand while a master is collapsed, else Collapse while
        /// one is expanded, else None.
        /// </summary>
        public ModelChevronType EnableExpandAll
        {
            get
            {
                if (IsAnyCollapsed)
                {
                    return ModelChevronType.Expand;
                }
                return IsAnyExpanded ? ModelChevronType.Collapse : ModelChevronType.None;
            }
        }

        /// <summary>
        /// Expands (or collapses) every shown master and shows the result.
        /// </summary>
        public void ExpandAll(bool fExpand)
        {
            foreach (TModelObject aObject in GetObjects())
            {
                (aObject as IExpandableObject)?.Expand(fExpand);
            }
            Refresh();
        }

        public decimal GetAcctValueInCurrency(Acct aAcct, decimal nValue, string sCurrency)
        {
            // Zero is never converted, so a missing rate cannot affect zero values.
            if (nValue != 0M && aAcct.CurrencyCode != sCurrency)
            {
                nValue = Model.ExchangeRates.Convert(aAcct.CurrencyCode, sCurrency, nValue);
            }
            return nValue;
        }


        protected abstract ModelCollection OnGetCollection(Acct aAcct);

        protected abstract void OnGetStatus(ICollection<TModelObject> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue);

        protected virtual decimal OnGetBalance(Acct aAcct, DateTime tDate)
        {
            if (tDate >= DateTime.Today)
            {
                return aAcct.FutureBalance(tDate);
            }
            return aAcct.EntryBalance(tDate);
        }

        /// <summary>
        /// True when the contact can fetch one of the view's kinds of data for the account.
        /// </summary>
        protected virtual bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
        {
            if (aContact == null || aAcct == null)
            {
                return false;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.Balances) != 0 && aContact.SupportsBalance(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.Statements) != 0 && aContact.SupportsStatement(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.StandingOrders) != 0 && aContact.SupportsStandingOrders(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.PostdatedRemitts) != 0 && aContact.SupportsPostdatedRemitts(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.Portfolio) != 0 && aContact.SupportsPortfolio(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.Assets) != 0 && aContact.SupportsAssets(aAcct))
            {
                return true;
            }
            if ((m_nSendRecvFlags & OnlineSendReceiveFlags.PayChecks) != 0 && aContact.SupportsPayChecks(aAcct))
            {
                return true;
            }
            return false;
        }


        protected override IEnumerable OnProvideCollection()
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    foreach (TModelObject aObject in aCollection)
                    {
                        yield return aObject;
                    }
                }
            }
        }

        protected override void OnProvideStatus(ICollection<TModelObject> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusCurrency = m_aAcctChoice.CurrencyCode;
            if (SelectedAccts.Length == 0)
            {
                sStatusLabel = null;
                nStatusValue = 0m;
            }
            else
            {
                OnGetStatus(vObjects, sStatusCurrency, out sStatusLabel, out nStatusValue);
            }
        }

        protected override TableLayout OnLoadTableLayout(ViewID nViewID)
        {
            return TableLayout.Load(nViewID, AcctTypes);
        }

        protected override Command OnProduceSendReceiveCommand(IBankingFormHost aFormHost)
        {
            return new SendReceiveCommand(this, aFormHost);
        }


        private bool _HaveChevron(ModelChevronType nChevronType)
        {
            foreach (TModelObject aObject in GetObjects())
            {
                IExpandableObject aExpandable = aObject as IExpandableObject;
                if (aExpandable != null && aExpandable.ChevronType == nChevronType)
                {
                    return true;
                }
            }
            return false;
        }

        private void ExchangeRates_Changed(object sender, EventArgs e)
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                // Refresh only when a shown account's value depends on rates: non-euro, asset or
                // portfolio accounts.
                if (aAcct.CurrencyCode != "EUR" || aAcct.AcctType == AcctTypes.Asset || aAcct.AcctType == AcctTypes.Portfolio)
                {
                    Refresh();
                    return;
                }
            }
        }

        private void Collection_Changed(object sender, EventArgs e)
        {
            Refresh();
        }

        private void _SubscribeAccts()
        {
            m_vSubscribedAccts = SelectedAccts;
            foreach (Acct aAcct in m_vSubscribedAccts)
            {
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    aCollection.Changed += Collection_Changed;
                }
                else
                {
                    aAcct.ContentChanged += Collection_Changed;
                }
            }
        }

        private void _UnsubscribeAccts()
        {
            foreach (Acct aAcct in m_vSubscribedAccts)
            {
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    aCollection.Changed -= Collection_Changed;
                }
                else
                {
                    aAcct.ContentChanged -= Collection_Changed;
                }
            }
            m_vSubscribedAccts = null;
        }


        //--------------------------------------------------------------
        /// <summary>
        /// Send/receive of the view: fetches the view's data for its accounts; disabled while
        /// banking runs or when no account of the view supports it.
        /// </summary>
        private class SendReceiveCommand : Command
        {
            public const string COMMANDID = "CommandAcctViewSendReceive";

            private AcctView<TModelObject> m_aView;

            public SendReceiveCommand(AcctView<TModelObject> aView, IBankingFormHost aFormHost)
                : base(COMMANDID, aFormHost, CommandType.Action)
            {
                m_aView     = aView;
                IconName    = "ToolSendReceive";
                Name        = Txt.Get("AcctView_SendReceiveName");
                Description = aView.m_sSendRecvCaption;

                m_aView.Changed += View_Changed;
                ModelSession.Singleton.BankingInProgressChanged += ModelSession_BankingInProgressChanged;
                SetEnabled(_DetermineEnabled());
            }

            public override void Dispose()
            {
                if (m_aView != null)
                {
                    m_aView.Changed -= View_Changed;
                    m_aView = null;
                    ModelSession.Singleton.BankingInProgressChanged -= ModelSession_BankingInProgressChanged;
                }
                base.Dispose();
            }

            public override void RefreshEnabledState(object aContext)
            {
                SetEnabled(_DetermineEnabled());
            }

            public override void Execute(object aContext)
            {
                Banking.SendReceive((IBankingFormHost)OwnerFormHost, m_aView.GetSendReceiveAccts(), m_aView.m_nSendRecvFlags);
            }

            private void View_Changed(object sender, EventArgs e)
            {
                SetEnabled(_DetermineEnabled());
            }

            private void ModelSession_BankingInProgressChanged(object sender, EventArgs e)
            {
                SetEnabled(_DetermineEnabled());
            }

            private bool _DetermineEnabled()
            {
                if (m_aView == null || ModelSession.Singleton.BankingInProgress)
                {
                    return false;
                }
                return m_aView.GetSendReceiveAccts().Length != 0;
            }
        }
    }
}
