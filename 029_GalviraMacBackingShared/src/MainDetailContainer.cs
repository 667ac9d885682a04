/*
 * Hosts a single detail view, which SetMainView picks from a ViewID value and swaps in after
 * tearing down the previous one. The arguments of the last call are stored. A ReloadMainViewEvent
 * then rebuilds the same view through OnReload. That event is subscribed in the parameterless
 * constructor and unsubscribed in RemoveFromSuperview. The search model view is kept across calls
 * and disposed only when the container leaves its superview. Row selection and scrolling are
 * passed on to the current view whenever it implements IScrollSelect.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using CoreGraphics;

using Galvira.FinModel;
using Galvira.Mac;
using Galvira.BankingViews;

namespace Galvira.MacBackingShared
{
    /// <summary>
    /// View that contains the detail view of the specific selection. This detail view 
    /// may change depending on the users selection.
    /// </summary>
	public class MainDetailContainer : NSView, IScrollSelect
	{
        /// <summary>
        /// Together with the view type and obj fields, this holds the arguments of the last
        /// SetMainView call so that OnReload can replay them.
        /// </summary>
        private Model m_aModel;

        /// <summary>The view that is swapped out in the right side</summary>
        private NSView m_aMainView;

        private ViewID m_eViewType;
        /// <summary>
        /// Created on the first Search request and reused after that. Later searches build only a
        /// new ViewSearch around it.
        /// </summary>
        private SearchView m_aSearchView;
        private object m_obj;

        /// <summary>
        /// This constructor does not subscribe to ReloadMainViewEvent, so a container created
        /// through it is not rebuilt on reload.
        /// </summary>
        internal MainDetailContainer(IntPtr ptr) : base(ptr)
        {
            AutoresizesSubviews = true;
        }

        public MainDetailContainer()
            : base()
		{
			AutoresizesSubviews    = true;
            BankingMainWindowController.Shared.ReloadMainViewEvent += OnReload;
        }

        public override void RemoveFromSuperview()
        {
            base.RemoveFromSuperview();
            // Removing the handler is harmless when it was never added, as happens with the IntPtr
            // constructor.
            if (BankingMainWindowController.Shared != null)
            {
                BankingMainWindowController.Shared.ReloadMainViewEvent -= OnReload;
            }
            if (m_aSearchView != null)
            {
                m_aSearchView.Dispose();
            }
        }

		public NSView SetMainView(Model aModel, ViewID eViewType, object obj = null)
		{
            // The old view is removed before the field is cleared. Because m_aMainView is then
            // null, SetView does not call RemoveViews a second time.
            RemoveViews();
            m_aMainView = null;
            m_eViewType = eViewType;
            m_aModel = aModel;
            m_obj = obj;

            var eAcctChoice = ModelSession.Singleton.SelectedAcctChoice;

            // ViewID is tested as bit flags, and the branches are checked in this order, so the
            // first matching bit wins. For example, a value with both the Banking and Payee bits
            // gets the tab container rather than the payee view. Welcome alone shows the tab
            // container without calling ShowView.
            if (        (0 != (eViewType & (ViewID.Online | ViewID.Banking)))
                     || (0 != (eViewType & ViewID.Welcome)) )
            {
                var aTab = new AccountTabViewContainer(Bounds);
                SetView(aTab);
                if (ViewID.Welcome != eViewType)
                {
                    aTab.ShowView(eViewType);
                }
            }
            else if (0 != (eViewType & ViewID.Payee))
            {
                var aModelView = new ViewPayee(ModelViewFactory.CreateModelView<PayeesView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if (0 != (eViewType & ViewID.Payer))
            {
                var aModelView = new ViewPayer(ModelViewFactory.CreateModelView<PayersView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if(0 != (eViewType & ViewID.Invoicing))
            {
                var aModelView = new ViewInvoice(ModelViewFactory.CreateModelView<InvoicesView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if (0 != (eViewType & ViewID.Mandates))
            {
                var view = new ViewMandates(ModelViewFactory.CreateModelView<MandatesView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(view);
            }
            else if(0 != (eViewType & ViewID.Contacts))
            {
                var aOnlineView = ModelViewFactory.CreateModelView<OnlineContactsView>(eViewType, eAcctChoice, m_aModel);
                var aModelView = new ViewContacts(aModel, Bounds, aOnlineView);
                SetView(aModelView);
            }
            else if (0 != (eViewType & ViewID.Outbox))
            {
                var aModelView = new ViewOutbox(ModelViewFactory.CreateModelView<OutboxView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if ((0 != (ViewID.Acct & eViewType)))
            {
                var aModelView = new ViewAccts(ModelViewFactory.CreateModelView<AcctsView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if ((0 != (ViewID.ExchangeRate & eViewType)))
            {
                var aModelView = new ViewExchangeRates(ModelViewFactory.CreateModelView<ExchangeRatesView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if ((0 != (ViewID.Category & eViewType)))
            {
                var aModelView = new ViewCategories(ModelViewFactory.CreateModelView<CategoriesView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if ((0 != (ViewID.CategoryTotals & eViewType)))
            {
                var aModelView = new ViewTotal(ModelViewFactory.CreateModelView<CategoryTotalsView>(eViewType, eAcctChoice, m_aModel), Bounds);
                SetView(aModelView);
            }
            else if ((0 != (ViewID.All & eViewType)))
            {
                var aView = new ViewWelcome(Bounds);
                SetView(aView);
            }
            else if ((0 != (ViewID.Search & eViewType)))
            {
                if (m_aSearchView == null)
                {
                    m_aSearchView =  ModelViewFactory.CreateModelView<SearchView>(eViewType, eAcctChoice, m_aModel);
                }
                // A null or non-string obj makes the search run with the empty string.
                var sText = obj as string;
                m_aSearchView.UpdateSearch(sText == null ? string.Empty : sText, true);

                var aModelView = new ViewSearch(m_aSearchView, Bounds);

                SetView(aModelView);
            }
            else
            {
                // No branch matched, so nothing is shown and the method returns null.
                RemoveViews();
            }

         	return m_aMainView;
		}

        /// <summary>
        /// Detaches every subview, calling WillRemoveSubview before each removal. It then lets a
        /// ViewBase main view run its Remove step and disposes the main view. The field still
        /// refers to the disposed view afterwards, so callers must replace it, as SetMainView and
        /// SetView do.
        /// </summary>
        public void RemoveViews()
        {
            foreach (var aSub in this.Subviews)
            {
                WillRemoveSubview(aSub);
                aSub.RemoveFromSuperview();
            }

            if (m_aMainView is ViewBase)
            {
                (m_aMainView as ViewBase).Remove();
            }

            if (m_aMainView is IDisposable)
            {
                m_aMainView.Dispose();
            }
        }

        /// <summary>Get the view that is currently being displayed.</summary>
        public NSView GetView()
        {
            return m_aMainView;
        }


        private void SetView(NSView aView)
        {
            // A null view is ignored, and the current view stays in place.
            if (aView == null) return;

            if (m_aMainView != null)
            {
                RemoveViews();
            }

            m_aMainView = aView;
            AddSubview(m_aMainView);
        }

        public void SelectRows(object[] vObject)
        {
            // A main view that does not implement IScrollSelect silently ignores selection
            // requests. The same applies to scroll requests.
            var aSc = this.m_aMainView as IScrollSelect;
            if (aSc == null) return;
            aSc.SelectRows(vObject);
        }

        public void ScrollToRow(object aObject)
        {
            var aSc = this.m_aMainView as IScrollSelect;
            if (aSc == null) return;
            aSc.ScrollToRow(aObject);
        }

        private void OnReload(Object sender, EventArgs e)
        {
            // If this runs before the first SetMainView, it replays a null model and the default
            // ViewID.
            SetMainView(m_aModel, m_eViewType, m_obj);
        }
    }
}
