/*
 * Hosts a settings screen made of several form panels behind a navigation list in a sliding pane
 * layout. SetParam must supply the panels, caption and settings object before the view is built.
 * OnCreateView adds one navigation menu entry per panel, with the panel index as menu item id.
 * Only one panel is live at a time: _SwitchPanel destroys the current one and fills the shared
 * form layout with the next, filled in from the same settings object. The live panel is read out
 * on every modification, submit and revalidation do nothing, and _UpdateTitle keeps the toolbar
 * title in step with the pane state.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.SlidingPaneLayout.Widget;
using Google.Android.Material.Navigation;

using Galvira.BotUtil;

namespace Galvira.Forms
{
	//=========================================================================

	class
		FormSettingsFragment :
		Fragment,
		IFormController,
		IFormFragmentBackHandler
	{
		private AndroidX.AppCompat.Widget.Toolbar m_aActionBar;
		private AndroidX.SlidingPaneLayout.Widget.SlidingPaneLayout m_aSlidingPaneLayout;
		private Google.Android.Material.Navigation.NavigationView m_aNavigationView;
		private ViewGroup m_aFormLayout;
		/// <summary>
		/// This is both the index into m_vPanels and the menu item id of the shown entry. A value
		/// of -1 means no panel is shown, and the value persists across view recreation because the
		/// instance is retained.
		/// </summary>
		private int m_nCurrentPanel = -1;
		private FormPanelImpl[] m_vPanels;
		private string m_sCaption;
		private object m_aSettingsObject;

		public void
			SetParam(
				FormPanelImpl[] vPanels,
				string sCaption,
				object aSettingsObject
			)
			/*-----------------------------------------------------------------------*/
		{
			m_vPanels = vPanels;
			m_sCaption = sCaption;
			m_aSettingsObject = aSettingsObject;
		}

		public override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);
			// Retaining the instance keeps m_nCurrentPanel and the panel objects across
			// configuration changes, so the rebuilt view can reopen the same panel.
			RetainInstance = true;
		}

		public override View
			OnCreateView(
				LayoutInflater aLayoutInflater,
				ViewGroup aViewGroup,
				Bundle aBundle
			)
		{
			View aView = aLayoutInflater.Inflate(Resource.Layout.formsettings, aViewGroup, false);

			m_aActionBar = aView.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.actionbar);
			m_aSlidingPaneLayout = aView.FindViewById<AndroidX.SlidingPaneLayout.Widget.SlidingPaneLayout>(Resource.Id.formsettings_panelayout);
			m_aNavigationView = aView.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.formsettings_navigation);
			m_aFormLayout = aView.FindViewById<ViewGroup>(Resource.Id.form);

			m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_back);
			m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_back);
			m_aActionBar.Title = m_sCaption;
			m_aActionBar.NavigationClick += ActionBar_NavigationClick;

			m_aSlidingPaneLayout.CoveredFadeColor = Android.Graphics.Color.Transparent;
			m_aSlidingPaneLayout.SliderFadeColor = Android.Graphics.Color.Transparent;
			// The pane starts open, so on a narrow layout the user first sees the navigation list
			// and the overall caption.
			m_aSlidingPaneLayout.OpenPane();
			m_aSlidingPaneLayout.PanelOpened += SlidingPaneLayout_PanelOpened;
			m_aSlidingPaneLayout.PanelClosed += SlidingPaneLayout_PanelClosed;

			IMenu aMenu = m_aNavigationView.Menu;
			for (int iPanel = 0; iPanel < m_vPanels.Length; iPanel++)
			{
				FormPanelImpl aPanel = m_vPanels[iPanel];

				// Group 1000, with the panel index as item id, lets the selection handler use
				// ItemId directly as the panel index.
				IMenuItem aMenuItem = aMenu.Add(1000, iPanel, 0, aPanel.FormTitle);
				aMenuItem.SetIcon(aPanel.GetDrawable(m_aNavigationView.Context, aPanel.FormIconName));
			}
			// Exclusive checking in that group keeps one entry marked at a time.
			aMenu.SetGroupCheckable(1000, true, true);
			m_aNavigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;

			// On first creation the index is -1, so no panel appears until a menu entry is picked.
			// After recreation, this call rebuilds the retained panel.
			_SwitchPanel(m_nCurrentPanel);

			return aView;
		}

		[Obsolete("deprecated")]
		public override void OnActivityResult(int nRequestCode, int nResultCode, Intent aIntent)
		{
			FormPanelImpl aPanel = _GetPanel(m_nCurrentPanel);
			if (aPanel != null)
			{
				// The raw result code is cast to Android.App.Result before the live panel sees it;
				// with no panel, only the base class gets the result.
				aPanel.OnActivityResult(nRequestCode, (Android.App.Result)nResultCode, aIntent);
			}
			base.OnActivityResult(nRequestCode, nResultCode, aIntent);
		}

		public void
			FormCancelled()
			/*-----------------------------------------------------------------------*/
		{
			Activity.SetResult(Android.App.Result.Canceled);
			Activity.Finish();
		}

		public virtual void
			FormShowMessage(
				string sText,
				string sCaption
				)
			/*-----------------------------------------------------------------------*/
		{
			BotDialogs.Info(Activity, sText, sCaption);
		}

		public void
			FormRevalidated()
			/*-----------------------------------------------------------------------*/
		{
		}

		public void
			FormModified()
			/*-----------------------------------------------------------------------*/
		{
			FormPanelImpl aPanel = _GetPanel(m_nCurrentPanel);
			// Each change is read out of the live panel at once with false, since FormSubmitted
			// does nothing in this controller.
			if (aPanel != null)
				aPanel.FormReadOut(false);
		}

		public void
			FormSubmitted()
			/*-----------------------------------------------------------------------*/
		{
		}

		public bool
			BackPressed()
			/*-----------------------------------------------------------------------*/
		{
			// On a slideable layout, back is consumed when OpenPane reports success; otherwise
			// false leaves back to the host.
			if (m_aSlidingPaneLayout.IsSlideable && m_aSlidingPaneLayout.OpenPane())
				return true;

			return false;
		}

		private void
			ActionBar_NavigationClick(
				object sender,
				AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			if (BackPressed() == false)
			{
				// The back arrow with nothing left to reopen closes the activity with a Canceled
				// result.
				FormCancelled();
			}
		}

		private void
			SlidingPaneLayout_PanelOpened(
				object sender,
				AndroidX.SlidingPaneLayout.Widget.SlidingPaneLayout.PanelOpenedEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			_UpdateTitle();
		}

		private void
			SlidingPaneLayout_PanelClosed(
				object sender,
				AndroidX.SlidingPaneLayout.Widget.SlidingPaneLayout.PanelClosedEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			_UpdateTitle();
		}

		private void
			NavigationView_NavigationItemSelected(
				object sender,
				Google.Android.Material.Navigation.NavigationView.NavigationItemSelectedEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			IMenuItem aMenuItem = e.MenuItem;
			int nItemID = aMenuItem.ItemId;
			// Picking the entry already shown does nothing, so the panel is not rebuilt and keeps
			// its state.
			if (nItemID != m_nCurrentPanel)
			{
				_SwitchPanel(nItemID);
				// Closing the pane reveals the new form on a narrow layout.
				m_aSlidingPaneLayout.ClosePane();

			}
		}

		private FormPanelImpl
			_GetPanel(
				int i
				)
			/*-----------------------------------------------------------------------*/
		{
			// This lookup checks bounds and returns null for -1, for indices out of range, or when
			// SetParam supplied no panels.
			return i >= 0 && m_vPanels != null && i < m_vPanels.Length ? m_vPanels[i] : null;
		}

		private void
			_SwitchPanel(
				int nNewPanel
			)
			/*-----------------------------------------------------------------------*/
		{
			FormPanelImpl aPanel = _GetPanel(m_nCurrentPanel);
			if (aPanel != null)
			{
				// The old panel is destroyed and its views removed before the index changes.
				aPanel.FormDestroy();
				m_aFormLayout.RemoveAllViews();
				aPanel = null;
			}
			m_nCurrentPanel = nNewPanel;

			FormPanelImpl aNewPanel = _GetPanel(nNewPanel);
			if (aNewPanel != null)
			{
				// Order matters: the panel builds its views in the shared layout, is enabled, and
				// is filled from the settings object. It is then told creation is complete, with
				// this fragment as controller.
				aNewPanel.FormCreate(this, m_aFormLayout, null);
				aNewPanel.FormEnabled = true;
				aNewPanel.FormFillIn(m_aSettingsObject);
				aNewPanel.FormCreated(this);

				_UpdateTitle();
			}
		}

		private void
			_UpdateTitle()
		{
			// Only a slideable layout with the navigation pane closed shows the panel title; wide
			// layouts and the open pane show the caption.
			if (m_aSlidingPaneLayout.IsSlideable && m_aSlidingPaneLayout.IsOpen == false)
			{
				FormPanelImpl aCurrentPanel = _GetPanel(m_nCurrentPanel);
				if (aCurrentPanel != null)
				{
					m_aActionBar.Title = aCurrentPanel.FormTitle;
				}
				else
				{
					m_aActionBar.Title = m_sCaption;
				}
			}
			else
			{
				m_aActionBar.Title = m_sCaption;
			}
		}
	}
}
