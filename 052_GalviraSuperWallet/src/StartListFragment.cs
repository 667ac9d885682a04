/*
 * Drives the wallet list screen of StartActivity. OnCreateView inflates the layout, fills the
 * toolbar menu and keeps references to the welcome and list panels. OnStart asks WalletManager to
 * refresh, then shows the cloud status. RefreshListItems rebuilds the list from WalletManager,
 * reusing StartActivityListItem objects whose WalletInfo is the same reference, so the transition
 * animates cards that change position. RefreshCloudState and RefreshListItems both touch view
 * fields without checking them, so they need OnCreateView to have run. OnDestroyView drops every
 * view reference and the item cache.
 */
using System;
using System.Collections.Generic;

using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Transitions;

using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Cloud;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.SuperWallet
{
	/// <summary>
	/// The fragment with the wallet list in StartActivity.
	/// </summary>
	public class StartListFragment : StartBaseFragment
	{
		public const string TAG = "StartListFragment";

		// Menu IDs
		private const int GROUPID_WALLET = 1000;
		private const int GROUPID_HELP = 2000;
		/// <summary>
		/// Item IDs are matched in ActionBar_MenuItemClick. Group IDs only group wallet actions
		/// apart from help actions.
		/// </summary>
		private const int MENUID_ADD = 1;
		private const int MENUID_CLOUD = 2;
		private const int MENUID_ABOUT = 3;
		private const int MENUID_SUPPORT = 4;
		private const int MENUID_EMAIL = 5;

		// Widgets
		private Toolbar m_aActionBar;
		private IMenuItem m_aAddMenuItem;
		private IMenuItem m_aCloudMenuItem;
		private IMenuItem m_aAboutMenuItem;
		/// <summary>
		/// The support and email items stay null when the manifest or AppEmail offers no target.
		/// </summary>
		private IMenuItem m_aSupportMenuItem;
		private IMenuItem m_aEmailMenuItem;

		private View m_aWelcomeScroller;
		private View m_aListScroller;

		private LinearLayout m_aListLayout;
		private LinearLayout m_aCloudStateLayout;
		private TextView m_aCloudStateTextView;

		// Misc
		private WalletManager m_aWalletManager;
		/// <summary>
		/// Items from the last RefreshListItems, in display order. Null before the first refresh
		/// and after OnDestroyView.
		/// </summary>
		private List<StartActivityListItem> m_vListItemCache;


		#region Fragment methods

		public override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);

			// Set here, before any view exists. RefreshListItems returns early while it is null.
			m_aWalletManager = WalletManager.Singleton;
		}


		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
		{
			View aFragmentView = aLayoutInflater.Inflate(Resource.Layout.startactivity_listfragment, aViewGroup, false);

			m_aActionBar = SetupActionBar(aFragmentView);

			TypedArray aTypedArray = aFragmentView.Context.Theme.ObtainStyledAttributes(
				new int[] { Resource.Attribute.swatWelcomeImage });

			// A value of 0 means the theme has no welcome image, and the layout's own image stays.
			int nWelcomeImageId = aTypedArray.GetResourceId(0, 0);

			if (nWelcomeImageId != 0)
			{
				AppCompatImageView aTopLeftImageView = aFragmentView.FindViewById<AppCompatImageView>(Resource.Id.startactivity_welcomeimage);
				// The layout may not contain this view, hence the null check.
				if (aTopLeftImageView != null)
				{
					aTopLeftImageView.SetImageResource(nWelcomeImageId);
				}
			}

			IMenu aMenu = m_aActionBar.Menu;

			// Items go straight into the Toolbar's menu, so clicks arrive through MenuItemClick
			// rather than the fragment's options-menu callbacks.
			m_aAddMenuItem = aMenu.Add(GROUPID_WALLET, MENUID_ADD, 0, Resource.String.startactivity_add);
			m_aAddMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_add));
			m_aAddMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

			m_aCloudMenuItem = aMenu.Add(GROUPID_WALLET, MENUID_CLOUD, 0, Resource.String.startactivity_cloud);
			m_aCloudMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_menu_cloud));
			m_aCloudMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

			m_aAboutMenuItem = aMenu.Add(GROUPID_HELP, MENUID_ABOUT, 0, GetString(Resource.String.startactivity_about) + " " + App.Singleton.Manifest.AppFullName);
			m_aAboutMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_info));
			m_aAboutMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

			// Adding the item only when a link exists means the MENUID_SUPPORT case can only fire
			// with a non-empty link.
			if (!String.IsNullOrEmpty(App.Singleton.Manifest.AppSupportLink))
			{
				m_aSupportMenuItem = aMenu.Add(GROUPID_HELP, MENUID_SUPPORT, 0, Resource.String.startlistfragment_support);
				m_aSupportMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_help));
				m_aSupportMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
			}

			if (AppEmail.HasSupportEmail)
			{
				m_aEmailMenuItem = aMenu.Add(GROUPID_HELP, MENUID_EMAIL, 0, Resource.String.startlistfragment_email);
				m_aEmailMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_menu_email));
				m_aEmailMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
			}

			// Each new view gets its own toolbar, so the handler is attached once per
			// OnCreateView.
			m_aActionBar.MenuItemClick += new EventHandler<Toolbar.MenuItemClickEventArgs>(ActionBar_MenuItemClick);

			m_aWelcomeScroller = aFragmentView.FindViewById(Resource.Id.startactivity_welcomescroller);
			m_aListScroller = aFragmentView.FindViewById(Resource.Id.startactivity_listscroller);

			m_aListLayout = aFragmentView.FindViewById<LinearLayout>(Resource.Id.startactivity_listlayout);
			m_aCloudStateLayout = aFragmentView.FindViewById<LinearLayout>(Resource.Id.startactivity_cloudstatelayout);
			m_aCloudStateTextView = aFragmentView.FindViewById<TextView>(Resource.Id.startactivity_cloudstatetext);

			return aFragmentView;
		}


		public override void OnDestroyView()
		{
			m_aActionBar = null;
			m_aAddMenuItem = null;
			m_aCloudMenuItem = null;
			m_aAboutMenuItem = null;
			m_aSupportMenuItem = null;
			m_aEmailMenuItem = null;

			m_aWelcomeScroller = null;
			m_aListScroller = null;
			m_aListLayout = null;
			m_aCloudStateLayout = null;
			m_aCloudStateTextView = null;
			// Dropping the cache with the views makes the next refresh create fresh items instead
			// of reusing cards from the destroyed layout.
			m_vListItemCache = null;

			base.OnDestroyView();
		}


		public override void OnStart()
		{
			base.OnStart();

			m_aWalletManager.RefreshWalletList();
			RefreshCloudState();
		}


		public void RefreshCloudState()
		{
			// A null Cloud hides the status row and clears its text.
			ICloudService aCloudService = m_aWalletManager?.Cloud;

			if (aCloudService != null)
			{
				m_aCloudStateLayout.Visibility = ViewStates.Visible;
				m_aCloudStateTextView.Text = CloudFactory.GetCloudStatusText(aCloudService);
			}
			else
			{
				m_aCloudStateLayout.Visibility = ViewStates.Gone;
				m_aCloudStateTextView.Text = null;
			}
		}


		/// <summary>
		/// Update the list items from the wallets we have discovered.
		/// Respects our cache of wallet views, so these views will animate if they move.
		/// </summary>
		public void RefreshListItems()
		{
			if (m_aWalletManager == null)
			{
				return;
			}

			if (m_vListItemCache == null)
			{
				m_vListItemCache = new List<StartActivityListItem>();
			}


			// Show either wallets or welcome text

			if (m_aWalletManager.Count == 0)
			{
				// With no wallets, every card and cached item is dropped, so no stale item is
				// reused when wallets return.
				m_aListLayout.RemoveAllViews();
				m_vListItemCache.Clear();

				m_aWelcomeScroller.Visibility = ViewStates.Visible;
				m_aListScroller.Visibility = ViewStates.Gone;

				return;
			}

			m_aWelcomeScroller.Visibility = ViewStates.Gone;
			m_aListScroller.Visibility = ViewStates.Visible;

			System.Collections.Generic.List<StartActivityListItem> vNewList =
				new System.Collections.Generic.List<StartActivityListItem>();


			// Create or recycle all item views

			foreach (WalletInfo aWalletInfo in m_aWalletManager)
			{
				// Matching is by WalletInfo reference. For example, with cache [A, B] and wallets
				// [B, C], B is reused, C gets a new item, and A is left behind for disposal.
				StartActivityListItem aListItem = m_vListItemCache.Find(delegate(StartActivityListItem li)
				{
					return li.WalletInfo == aWalletInfo;
				});

				if (aListItem == null)
				{
					aListItem = new StartActivityListItem(SuperActivity, this, aWalletInfo);
				}
				else
				{
					// Removing matches leaves the cache holding only items whose wallets are gone.
					m_vListItemCache.Remove(aListItem);
				}

				vNewList.Add(aListItem);
			}


			// Delete all remaining unused item views

			foreach (StartActivityListItem aListItem in m_vListItemCache)
			{
				// These leftovers belong to wallets no longer listed; their cards leave the layout
				// and their references are released.
				m_aListLayout.RemoveView(aListItem.ListItemView);
				aListItem.Dispose();
			}


			// Put all item views in the layout

			m_vListItemCache.Clear();
			m_vListItemCache = vNewList;

			// Must come before the layout changes below, so the transition records the old
			// positions and animates reused cards to their new ones.
			TransitionManager.BeginDelayedTransition(m_aListLayout);

			// Clearing and re-adding applies the manager's order; reused cards keep their View
			// objects, which lets the transition animate them.
			m_aListLayout.RemoveAllViews();

			StartActivityListItem aSelectedListItem = null;

			foreach (StartActivityListItem aListItem in vNewList)
			{
				if (aListItem.ListItemView == null)
				{
					// The layout is passed only as the parent for LayoutParams; AddView below does
					// the attaching.
					aListItem.CreateView(m_aListLayout);
				}

				m_aListLayout.AddView(aListItem.ListItemView);

				// Refreshed after attaching so selection, colors and the login panel match the
				// wallet's current state.
				aListItem.RefreshView();

				// If several wallets report selected, the last one in list order gets focus.
				if (StartActivity.IsSelected(aListItem.WalletInfo))
				{
					aSelectedListItem = aListItem;
				}
			}

			if (aSelectedListItem != null)
			{
				// Focus is requested after all cards are in the layout.
				aSelectedListItem.FocusPassword(Activity);
			}
		}

		#endregion


		#region UI event handlers

		/// <summary>
		/// Handle the action bar menu items.
		/// </summary>
		private void ActionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			// IDs not listed here are ignored.
			switch (e.Item.ItemId)
			{
			case MENUID_ADD:
				SuperActivity.NewWallet();
				break;

			case MENUID_CLOUD:
				SuperActivity.ShowCloudMenu();
				break;

			case MENUID_ABOUT:
				SuperActivity.ShowAbout();
				break;

			case MENUID_SUPPORT:
				App.Singleton.LaunchWebPage(App.Singleton.Manifest.AppSupportLink);
				break;

			case MENUID_EMAIL:
				AppEmail aAppEmail = AppEmail.CreateSupportEmail(null);
				App.Singleton.LaunchEMail(aAppEmail);
				break;

			default:
				break;
			}
		}

		#endregion
	}
}
