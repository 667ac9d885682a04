using System;
using System.Collections.Generic;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using AppKit;
using CoreGraphics;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// This is the HomeView of the App. It displays the home page, the main page of the apps you see when starting the app.
	/// It contains the accounts overview table and a quick search field. This class is a container that contains HomeView, and the table.
	/// </summary>
	public sealed class HomeViewContainer : NSVisualEffectView, IDisposable
	{
		HomeView m_aHomeView;
		Dictionary<string, object> m_vModelViewObjects = new Dictionary<string, object>();
		List<ModelNotification> m_vInfoModelViewObjects = new List<ModelNotification>();

		public event EventHandler SelectionChanged;

		const float PADDING = 8.0f;
		const float HMARGIN = 24.0f;
		const float VMARGIN = 16.0f;
		const int ACCTNUMBERSSEARCH = 20;

		NSScrollView m_aScrollingContainer;
		HomeTableView m_aAccountsOverviewTable;
		NSSearchField m_aSearchField;
		NSTextField m_aAccountsAvailableLabel;

		/* Constructor & Destructor */

		internal HomeViewContainer(CGRect aFrame, Model aModel) : base(aFrame)
		{
			AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			AutoresizesSubviews = true;

            if (MacVersion.IsHighSierraOrHigher())
            {
                Material = NSVisualEffectMaterial.Sidebar;
                State = NSVisualEffectState.Inactive;
            }

			m_aHomeView = new HomeView(aModel);
			// The model objects must be filled before the table is built, because the table takes
			// this dictionary at construction.
			_RepopulateModelViewObjects();

			/* we create a ScrollView explicitly rather than using NSView.scrollableTableView() because the latter can only be
			* extracted as NSView, not as NSScrollView */
			m_aScrollingContainer = _CreateScroller(new CGRect(0, 0, this.Frame.Width, this.Frame.Height));
			m_aScrollingContainer.WantsLayer = true;
			m_aScrollingContainer.DrawsBackground = false;
			m_aScrollingContainer.Layer.BorderWidth = 1;
			m_aScrollingContainer.Layer.BorderColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.CGColor;
			m_aScrollingContainer.Layer.CornerRadius = 4;
			AddSubview(m_aScrollingContainer);

			// Tell the scrolling container what needs scrolling
			m_aAccountsOverviewTable = new HomeTableView(m_aHomeView, m_vModelViewObjects);
			m_aAccountsOverviewTable.AutoresizesSubviews = true;
			m_aAccountsOverviewTable.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin;
			m_aAccountsOverviewTable.SelectedAccountChange += AccountsOverviewTable_Changed;
			m_aAccountsOverviewTable.SelectedAccountToogleChange += AccountsOverviewTable_ToggleChanged;
			m_aScrollingContainer.DocumentView = m_aAccountsOverviewTable;
			m_aAccountsOverviewTable.SizeToFit();

            m_aSearchField = new NSSearchField();
			m_aSearchField.Cell.PlaceholderString = Txt.Get("HomeViewContainer_FilterAcctSearchBox");
			// A zero height with the full width lets SizeToFit pick the natural height, which
			// _Layout later uses to centre the field in the toolbar band.
			m_aSearchField.Frame = new CGRect(0, 0, this.Frame.Width, 0);
			m_aSearchField.SizeToFit();
			m_aSearchField.Activated += SearchField_Activated;
			m_aSearchField.Hidden = true;
			AddSubview(m_aSearchField);

            m_aAccountsAvailableLabel = ElementFactory.CreateLabel(string.Empty, true);
            m_aAccountsAvailableLabel.AutoresizingMask = NSViewResizingMask.NotSizable;
            m_aAccountsAvailableLabel.Frame = new CGRect(0, 0, this.Frame.Width, 0);
            m_aAccountsAvailableLabel.SizeToFit();
			AddSubview(m_aAccountsAvailableLabel);

			m_aHomeView.Changed += AcctsView_Changed;

			// Search state is settled before notifications are loaded, so the first layout already
			// knows whether space for the search field is needed.
			_RefreshSearch();
			_RefreshNotifications();
		}

		public override void Layout()
		{
			// Our frames are set before base.Layout so the base pass works with the final geometry
			// of the subviews.
			_Layout();
			base.Layout();
		}

		private void _Layout()
		{
			// Layout can be requested while the base constructor runs, before the scroller exists.
			if (m_aScrollingContainer == null)
				return;

			// If we're showing the quick search box we need to reserve some space for it
			if (!m_aSearchField.Hidden)
			{
				CGSize vLabelContentSize = m_aAccountsAvailableLabel.IntrinsicContentSize;
				// The count label is right-aligned and vertically centred within the top band of
				// height ShinyToolbar.DEFAULTHEIGHT.
				m_aAccountsAvailableLabel.Frame = new CGRect(Frame.Width - HMARGIN - vLabelContentSize.Width, (ShinyToolbar.DEFAULTHEIGHT / 2) - vLabelContentSize.Height / 2, vLabelContentSize.Width, vLabelContentSize.Height);

				// The search field takes the rest of the band: full width minus both margins, the
				// label width and PADDING.
				m_aSearchField.Frame = new CGRect(HMARGIN, ((ShinyToolbar.DEFAULTHEIGHT / 2) - m_aSearchField.Frame.Height / 2), Frame.Width - 2 * HMARGIN - m_aAccountsAvailableLabel.Frame.Width - PADDING, m_aSearchField.Frame.Height);

				// The table starts one point below the band, leaving a divider line, and fills the
				// remaining height.
				m_aScrollingContainer.Frame = new CGRect(0, (float)ShinyToolbar.DEFAULTHEIGHT + 1, this.Frame.Width, this.Frame.Height - ShinyToolbar.DEFAULTHEIGHT - 1);

				m_aScrollingContainer.NeedsLayout = true;
			}
			else
			{
				m_aScrollingContainer.Frame = new CGRect(0, 0, this.Frame.Width, this.Frame.Height);
			}
		}

		public override void ViewDidEndLiveResize()
		{
			base.ViewDidEndLiveResize();

            // The subviews (mostly the scrollingcontainer) are resized properly and moved into, but the scrollbars
            // and the content retain their original size in the scrollingcontainer until a layout is done
            if (ModelSession.Singleton != null)
				_Reload();			
		}

		public void Dispose()
		{
			if (m_aHomeView != null)
			{
				m_aHomeView.Changed -= AcctsView_Changed;
				m_aHomeView.Dispose();
			}

			if (m_aAccountsOverviewTable != null)
			{
				m_aAccountsOverviewTable.SelectedAccountChange -= AccountsOverviewTable_Changed;
				m_aAccountsOverviewTable.RemoveFromSuperview();
				// The scroller is removed here too, and again in the next block; the second
				// removal is also reached when only the scroller exists.
				m_aScrollingContainer.RemoveFromSuperview();

				m_aAccountsOverviewTable.Dispose();
			}

			if (m_aScrollingContainer != null)
			{
				m_aScrollingContainer.RemoveFromSuperview();
				m_aScrollingContainer.Dispose();
				m_aScrollingContainer = null;
			}

			m_vInfoModelViewObjects.Clear();
			// After this the notification list is null, so no refresh may run on a disposed
			// container.
			m_vInfoModelViewObjects = null;
			base.Dispose();
		}

		private void _SetModelNotifications(ModelNotifications vAccountsInfoViewModel)
		{
			m_vInfoModelViewObjects.Clear();
		    m_vInfoModelViewObjects.AddRange(vAccountsInfoViewModel);

            // Notifications dont need sorting

            _Reload();
		}

		/// <summary>
		/// Hides the search box and if there are enough choices, shows it
		/// </summary>
		private void _RefreshSearch()
		{
			// Holds true when the search field is currently shown; it is compared with the new
			// state below, so the field is reset and relaid out only when visibility actually
			// flips.
			bool bHidden = !m_aSearchField.Hidden;

			// The filter and count appear only above ACCTNUMBERSSEARCH accounts; with exactly 20
			// accounts they stay hidden.
			bool bShowChoiceCount = m_aHomeView.Model.Accts.Count > ACCTNUMBERSSEARCH;
			
			if (bShowChoiceCount)
			{
			    int iTotalCount = m_aHomeView.Model.Accts.Count;
			    int iChoicesCount = m_aHomeView.Model.Accts.GetAccts(AcctTypes.Custodial | AcctTypes.TermDepositPortfolio |
			        AcctTypes.CSPDepositPortfolio | AcctTypes.Cash | AcctTypes.MoneyMarket | AcctTypes.Brokerage,
                    MultiCurrency: true, HideAggregations: true, HideInactive: AcctFlags.Inactive).Length; // Some types are missing, but it will do it for now
			    // Shown as "choices/total", for example 14 of 25 accounts matching the listed
			    // types gives "14/25". The label keeps its old text while hidden.
			    m_aAccountsAvailableLabel.StringValue = iChoicesCount + "/" + iTotalCount;
			}

			if (bHidden != bShowChoiceCount)
			{
				// Clearing the text and re-running the quick search on each visibility flip keeps
				// a stale filter from staying on the table once the field disappears.
				m_aSearchField.StringValue = string.Empty;
                m_aHomeView.QuickSearch(m_aSearchField.StringValue, bSetFocus:false);
				m_aSearchField.Hidden = !bShowChoiceCount;
				m_aAccountsAvailableLabel.Hidden = !bShowChoiceCount;

                // Force an update of the layout otherwise the search field will only 
                // restructure itself in the next layout call
				NeedsLayout = true; 
			}
		}

		private void _RefreshNotifications()
		{
			// refresh our notifications (overdraft infos)
		    this._SetModelNotifications(m_aHomeView.Model.Notifications);
		}

		void _Reload()
		{
			_RepopulateModelViewObjects();
			// The table's data source gets the rebuilt dictionary before Refresh so the redraw
			// reads current rows.
			m_aAccountsOverviewTable.DataSource.SetModelViewObjects(m_vModelViewObjects);
			m_aAccountsOverviewTable.Refresh();
		}

		private void _RepopulateModelViewObjects()
		{
			m_vModelViewObjects.Clear();

			// First add the notifications
			int iModelObjectCount = 0; // The TableView needs id's and notifications dont have them
			foreach (ModelNotification aModelNotification in m_vInfoModelViewObjects)
			{
				m_vModelViewObjects.Add("ModelNotification" + iModelObjectCount, aModelNotification);
				iModelObjectCount++;
			}

			// Now the accounts
			foreach (AcctChoice aAcctChoice in m_aHomeView.GetObjects())
			{
				// Accounts are keyed by OID text. Two choices with the same OID would make Add
				// throw.
				m_vModelViewObjects.Add(aAcctChoice.OID.ToString(), aAcctChoice);
			}
		}

		NSScrollView _CreateScroller(CGRect aFrame)
		{
			return new ScrollView(aFrame) {
				AutohidesScrollers = true,
				HasVerticalScroller = true,
				HasHorizontalScroller = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
				AutoresizesSubviews = true,
				DrawsBackground = false,
				BackgroundColor = NSColor.Black
			};
		}

		public AcctChoice GetClickedObject()
        {
            return m_aAccountsOverviewTable.GetClickedObject() as AcctChoice;
        }

        public object[] GetSelectedObjects()
        {
            return m_aAccountsOverviewTable.GetSelectedObjects();
        }

		void SearchField_Activated(object sender, EventArgs e)
		{
            m_aHomeView.QuickSearch(m_aSearchField.StringValue, bSetFocus:false);
		}

		void AccountsOverviewTable_ToggleChanged(object sender, AcctChoice aAcctChoice)
		{
            // A null choice means the toggle hit no account, so the session and the listeners are
            // left untouched.
            if (aAcctChoice == null)
                return;

            ModelSession.Singleton.ToggleAcctChoice(aAcctChoice);

            EventHandler vHandler = SelectionChanged;

            if (vHandler != null)
                vHandler(this, EventArgs.Empty);
		}

        void AccountsOverviewTable_Changed(object sender, EventArgs e)
        {
            object[] aSelectedObjects = m_aAccountsOverviewTable.GetSelectedObjects();

            // With no selection information the session choice stays as it was and no
            // SelectionChanged is raised.
            if (aSelectedObjects == null)
                return;


            // A single selected row is applied as-is only when it is an AcctChoice; any other
            // single object changes nothing in the session but still raises SelectionChanged.
            if (aSelectedObjects.Length == 1)
            {
                if (aSelectedObjects[0] is AcctChoice)
                {
                    AcctChoice aClickedChoice = (AcctChoice)aSelectedObjects[0];
                    ModelSession.Singleton.SelectAcctChoice(aClickedChoice);
                }
            }
            else
            {
                // Gather all the accounts that should be added to the current selection
                List<Acct> vAccountsToAdd = new List<Acct>();

                for (int iIndexObjects = 0; iIndexObjects < aSelectedObjects.Length; iIndexObjects++)
                {
                    // Plain accounts and the members of groups are merged into one list without
                    // duplicates, so an account picked directly and through its group counts once.
                    if (aSelectedObjects[iIndexObjects] is Acct)
                    {
                        Acct aAccountToAdd = (Acct)aSelectedObjects[iIndexObjects];

                        if (vAccountsToAdd.Contains(aAccountToAdd))
                            continue; // no need to add it twice...

                        vAccountsToAdd.Add(aAccountToAdd);
                    }
                    else if (aSelectedObjects[iIndexObjects] is AcctGroup)
                    {
                        AcctGroup aGroup = (AcctGroup)aSelectedObjects[iIndexObjects];

                        foreach (Acct aCloseAccount in aGroup.GetAccts())
                        {
                            if (!vAccountsToAdd.Contains(aCloseAccount))
                                vAccountsToAdd.Add(aCloseAccount);
                        }
                    }
                    else
                        continue;
                }

                // At this point we got an array of accounts. All accounts not in the list will be unselected, add it as an ACS selecting these acounts
                AcctSet aSelectedAccounts = new AcctSet(m_aHomeView.Model, vAccountsToAdd.ToArray());
                ModelSession.Singleton.SelectAcctChoice(aSelectedAccounts);
            }

            EventHandler vHandler = SelectionChanged;

            if (vHandler != null)
                vHandler(this, EventArgs.Empty);
        }

		void AcctsView_Changed(object sender, EventArgs e)
		{
            // Notifications are refreshed first because they call _Reload themselves; the second
            // _Reload then rebuilds again from the same state.
            _RefreshNotifications();
			_Reload(); // If any of the accounts change, we need to reload
			_RefreshSearch(); // If any of the accounts change, we need to refresh our search
		}
	}
}
