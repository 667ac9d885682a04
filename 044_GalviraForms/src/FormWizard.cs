/*
 * Drives a multi-step wizard inside one fragment, showing one FormPanelImpl per step in a shared
 * layout and turning toolbar actions into wizard moves. The FormWizard passed to SetParam owns the
 * step order: WizardNext and WizardBack report whether another step exists, and _SwitchPanel
 * rebuilds the panel for CurrentPanel after each move. The Next and Finish toolbar items start
 * hidden. Each time the form revalidates, they are shown and enabled from the current panel's
 * wizard buttons and acceptability. Either item submits the panel, and FormSubmitted then advances
 * or finishes the activity with an Ok result.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using Galvira.BotUtil;

namespace Galvira.Forms
{
	//=========================================================================

	class
		FormWizardFragment :
		Fragment,
		IFormController,
		IFormFragmentBackHandler
	{
		private FormWizard m_aWizard;
		private FormPanelImpl m_aCurrentPanel;

		/// <summary>
		/// These are menu ids for the two toolbar actions; the menu click handler does not tell
		/// them apart.
		/// </summary>
		private const int MENUID_NEXT = 1;
		private const int MENUID_FINISH = 2;
		private AndroidX.AppCompat.Widget.Toolbar m_aActionBar;
		private IMenuItem m_aNextMenuItem;
		private IMenuItem m_aFinishMenuItem;

		private ViewGroup m_aFormLayout;

		public void
			SetParam(
				FormWizard aWizard
				)
			/*-----------------------------------------------------------------------*/
		{
			m_aWizard = aWizard;
		}

		public override void
			OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);
			// The instance is retained, so the wizard reference survives view recreation and
			// _SwitchPanel reopens the wizard's current step.
			RetainInstance = true;
		}

		public override View
			OnCreateView(
				LayoutInflater aLayoutInflater,
				ViewGroup aViewGroup,
				Bundle aBundle
			)
		{
			View aView = aLayoutInflater.Inflate(Resource.Layout.form, aViewGroup, false);

			m_aActionBar = aView.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.actionbar);
			IMenu aMenu = m_aActionBar.Menu;

			m_aNextMenuItem = aMenu.Add(0, MENUID_NEXT, 0, Resource.String.formactivity_next);
			m_aNextMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_next));
			m_aNextMenuItem.SetShowAsAction(ShowAsAction.Always);
			// The item stays hidden until FormRevalidated decides from the panel's right button.
			m_aNextMenuItem.SetVisible(false);

			m_aFinishMenuItem = aMenu.Add(0, MENUID_FINISH, 0, Resource.String.formactivity_done);
			m_aFinishMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_ok));
			m_aFinishMenuItem.SetShowAsAction(ShowAsAction.Always);
			m_aFinishMenuItem.SetVisible(false);

			m_aFormLayout = aView.FindViewById<ViewGroup>(Resource.Id.form);

			// The first panel is built before the toolbar click handlers are attached.
			_SwitchPanel();

			m_aActionBar.NavigationClick += ActionBar_NavigationClick;
			m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;

			return aView;
		}

		[Obsolete("deprecated")]
		public override void OnActivityResult(int nRequestCode, int nResultCode, Intent aIntent)
		{
			if (m_aCurrentPanel != null)
			{
				m_aCurrentPanel.OnActivityResult(nRequestCode, (Android.App.Result)nResultCode, aIntent);
			}
			base.OnActivityResult(nRequestCode, nResultCode, aIntent);
		}

		public bool
			BackPressed()
			/*-----------------------------------------------------------------------*/
		{
			// True from WizardBack means an earlier step exists and back is consumed. Otherwise
			// the wizard is cancelled and false leaves back to the host, without the Canceled
			// result that FormCancelled sets.
			if (m_aWizard.WizardBack())
			{
				_SwitchPanel();
				return true;
			}
			else
			{
				m_aWizard.WizardCancel();
				return false;
			}
		}

		public void
			FormRevalidated()
			/*-----------------------------------------------------------------------*/
		{
			FormWizardButton nLeft = FormWizardButton.Null;
			FormWizardButton nRight = FormWizardButton.Null;
			bool fAcceptable = false;

			if (m_aCurrentPanel != null)
			{
				nLeft = m_aCurrentPanel.FormWizardLeftButton;
				nRight = m_aCurrentPanel.FormWizardRightButton;
				fAcceptable = m_aCurrentPanel.FormAcceptable;
			}

			// Cancel takes precedence over Back when both bits are set; with neither bit, the
			// navigation icon is removed.
			if ((nLeft & FormWizardButton.Cancel) != 0)
			{
				m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);
				m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);
			}
			else if ((nLeft & FormWizardButton.Back) != 0)
			{
				m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_back);
				m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_back);
			}
			else
			{
				m_aActionBar.NavigationIcon = null;
			}

			m_aNextMenuItem.SetVisible((nRight & FormWizardButton.Next) != 0);
			// Both items share the panel's acceptability; each is visible only when the right
			// button bits include it.
			m_aNextMenuItem.SetEnabled(fAcceptable);
			m_aFinishMenuItem.SetVisible((nRight & FormWizardButton.Finish) != 0);
			m_aFinishMenuItem.SetEnabled(fAcceptable);
		}

		public void
			FormModified()
			/*-----------------------------------------------------------------------*/
		{
		}

		public void
			FormSubmitted()
			/*-----------------------------------------------------------------------*/
		{
			// This runs after the panel submits: if the wizard has a next step it is shown,
			// otherwise the wizard is confirmed and the activity ends with Ok.
			if (m_aWizard.WizardNext())
			{
				_SwitchPanel();
			}
			else
			{
				m_aWizard.WizardOK();
				Activity.SetResult(Android.App.Result.Ok);
				Activity.Finish();
			}
		}

		public void
			FormCancelled()
			/*-----------------------------------------------------------------------*/
		{
			m_aWizard.WizardCancel();
			Activity.SetResult(Android.App.Result.Canceled);
			Activity.Finish();
		}

		private void
			ActionBar_NavigationClick(
				object sender,
				AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			if (m_aCurrentPanel != null)
			{
				FormWizardButton nLeft = m_aCurrentPanel.FormWizardLeftButton;

				if ((nLeft & FormWizardButton.Cancel) != 0)
				{
					FormCancelled();
				}
				else if ((nLeft & FormWizardButton.Back) != 0)
				{
					// Back on the first step cancels the whole wizard.
					if (m_aWizard.WizardBack())
					{
						_SwitchPanel();
					}
					else
					{
						FormCancelled();
					}
				}
			}
		}

		private void
			ActionBar_MenuItemClick(
				object sender,
				AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e
				)
			/*-----------------------------------------------------------------------*/
		{
			// Next and Finish both submit the same way; FormSubmitted decides between advancing
			// and finishing.
			m_aCurrentPanel.FormSubmit(false);
		}

		private void
			_SwitchPanel()
		{
			if (m_aCurrentPanel != null)
			{
				m_aCurrentPanel.FormDestroy();
				m_aCurrentPanel = null;
			}
			m_aFormLayout.RemoveAllViews();

			// The wizard creates the panel for its CurrentPanel, and the cast expects a
			// FormPanelImpl.
			m_aCurrentPanel = (FormPanelImpl)m_aWizard.CreatePanel(m_aWizard.CurrentPanel);
			m_aCurrentPanel.FormCreate(this, m_aFormLayout, null);
			m_aCurrentPanel.FormEnabled = true;
			// The wizard object itself is the fill-in data for every step.
			m_aCurrentPanel.FormFillIn(m_aWizard);
			m_aCurrentPanel.FormCreated(this);

			// Each step's title replaces the toolbar title.
			m_aActionBar.Title = m_aCurrentPanel.FormTitle;
		}
	}
}
