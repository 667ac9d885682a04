/*
 * Opens a host activity for a form, a multi-object form, a wizard or a settings fragment. Each
 * Show method builds and configures its fragment, then ShowFragment stores it in a static field
 * and starts FormActivity. The activity is started either for a result or so that the result goes
 * to the caller's own caller. OnCreate then attaches that fragment under a fixed tag, or keeps the
 * fragment the fragment manager already holds under that tag. Back presses go to the fragment
 * first when it implements the back-handler interface.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX;
using AndroidX.Core.Widget;
using AndroidX.AppCompat.App;
using Android.Graphics;
using AndroidX.Fragment;
using AndroidX.Fragment.App;

using Galvira.BotUtil;

using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Galvira.Forms
{
	/// <summary>
	/// Activity that hosts a form, wizard or settings fragment.
	/// </summary>
	[Activity(Theme = "@style/formactivity", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Navigation | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.Density | ConfigChanges.LayoutDirection | ConfigChanges.FontScale)]
	public class FormActivity : BotSecureActivity
	{
		/// <summary>
		/// Carries the fragment from the static Show calls to the next OnCreate, because the Intent
		/// built here holds no extras. It must be set before the activity starts, and a second call
		/// before then replaces the first.
		/// </summary>
		static Fragment g_aFragmentParam;
		/// <summary>
		/// The fragment shown by this instance, which OnBackPressed consults.
		/// </summary>
		Fragment m_aFormFragment;

		// ========================================================================================
		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object aObject, FormMode nMode = FormMode.OkCancel)
		{
			var aFormFragment = new FormFragment();
			aFormFragment.SetParam(aForm, aObject, nMode);
			ShowFragment(aFormFragment, aParentActivity, nRequestCode);
		}

		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object[] vObjects, int nCurrentIndex, FormMode nMode = FormMode.OkCancel)
		{
			var aFormFragment = new FormFragment();
			aFormFragment.SetParam(aForm, vObjects, nCurrentIndex, nMode);
			ShowFragment(aFormFragment, aParentActivity, nRequestCode);
		}

		public static void ShowWizard(FormWizard aWizard, Activity aParentActivity, int nRequestCode = 0)
		{
			var aFormFragment = new FormWizardFragment();
			aFormFragment.SetParam(aWizard);
			ShowFragment(aFormFragment, aParentActivity, nRequestCode);
		}

		public static void ShowSettings(FormPanelImpl[] vPanels, string sCaption, object aSettingsObject, Activity aParentActivity, int nRequestCode = 0)
		{
			var aFormFragment = new FormSettingsFragment();
			aFormFragment.SetParam(vPanels, sCaption, aSettingsObject);
			ShowFragment(aFormFragment, aParentActivity, nRequestCode);
		}

		public static void ShowFragment(Fragment aFragment, Activity aParentActivity, int nRequestCode = 0, bool fForwardResult = false)
		{
			g_aFragmentParam = aFragment;
			var aIntent = new Intent(aParentActivity, typeof(FormActivity));
			if (fForwardResult)
			{
				// With ForwardResult, the result this activity sets goes to whichever activity
				// started aParentActivity for a result, and nRequestCode is not used on this path.
				aIntent.AddFlags(ActivityFlags.ForwardResult);
				aParentActivity.StartActivity(aIntent);
			}
			else
			{
				aParentActivity.StartActivityForResult(aIntent, nRequestCode);
			}
		}

		public static void ShowFragment(Fragment aFragment, Fragment aParentFragment, int nRequestCode = 0)
		{
			g_aFragmentParam = aFragment;
			var aIntent = new Intent(aParentFragment.Activity, typeof(FormActivity));
			// Starting through the fragment delivers the result to that fragment's
			// OnActivityResult rather than only to its activity's.
			aParentFragment.StartActivityForResult(aIntent, nRequestCode);
		}

		// ========================================================================================
		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);

			// FormActivity contains a FormFragment
			SetContentView(Resource.Layout.formactivity);
			// A fragment found under this tag was restored by the fragment manager after the
			// activity was recreated. It is kept instead of the static field, which may hold a
			// different fragment by then.
			m_aFormFragment = SupportFragmentManager.FindFragmentByTag("FormFragment");
			if (m_aFormFragment == null)
			{
				m_aFormFragment = g_aFragmentParam;
				FragmentTransaction aFragmentTransaction = SupportFragmentManager.BeginTransaction();
				aFragmentTransaction.Replace(Resource.Id.formactivity_root, m_aFormFragment, "FormFragment");
				aFragmentTransaction.Commit();
			}
		}

		// ========================================================================================	
		public override void OnBackPressed()
		{
			// handle FormFragment specifically
			if (!(m_aFormFragment is IFormFragmentBackHandler aBackHandler && aBackHandler.BackPressed()))
			{
				// Reached when the fragment has no back handler, or when its handler returns false
				// and so did not consume the press.
				base.OnBackPressed();
			}
		}
	}
}
