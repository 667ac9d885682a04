/*
 * Gives the start screen's fragments a common base that retains its instance, keeps the attaching
 * activity typed as StartActivity, and builds the toolbar from a themed banner or the app's name.
 * StartErrorFragment builds on it to show one error text, which may be set before or after its
 * view exists.
 */
using System;

using Android.OS;
using Android.Views;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;

using Galvira.AppBase;
using Galvira.BotUtil;

using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

#pragma warning disable CS0618 // Type or member is obsolete, Allow OnAttach(Activity)


namespace Galvira.SuperWallet
{
	public class StartBaseFragment : Fragment
	{
		private StartActivity m_aStartActivity;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A retained fragment object survives configuration changes, so fields like the error
			// text outlive a recreated activity.
			RetainInstance = true;
		}

		[Obsolete]
		public override void OnAttach(Activity aActivity)
		{
			base.OnAttach(aActivity);
			// The cast throws if the host is not a StartActivity. It runs on every attach, so a
			// retained fragment picks up the new activity after recreation.
			m_aStartActivity = (StartActivity)aActivity;
		}

		protected StartActivity SuperActivity
		{
			get { return m_aStartActivity; }
		}

		protected Toolbar SetupActionBar(View aFragmentView)
		{
			Toolbar aToolbar = aFragmentView.FindViewById<Toolbar>(Resource.Id.actionbar);

			TypedArray aTypedArray = aFragmentView.Context.Theme.ObtainStyledAttributes(
				new int[] { Resource.Attribute.swatBanner });

			// GetResourceId yields the default 0 when the theme lacks swatBanner, which selects
			// the text title branch below.
			int nBannerId = aTypedArray.GetResourceId(0, 0);

			if (nBannerId != 0)
			{
				aToolbar.Logo = BotDrawable.CreateAppBarDrawable(aToolbar, nBannerId);
			}
			else
			{
				AppTypeface.SetTitle(aToolbar, App.Singleton.Manifest.AppFullName);
			}

			return aToolbar;
		}
	}


	/// <summary>
	/// Fragment that shows an error message in the middle of the screen.
	/// </summary>
	class StartErrorFragment : StartBaseFragment
	{
		private TextView m_aErrorTextView;
		private string m_sErrorText;


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RetainInstance = true;
		}


		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
		{
			View aFragmentView = aLayoutInflater.Inflate(Resource.Layout.startactivity_errorfragment, aViewGroup, false);

			SetupActionBar(aFragmentView);

			m_aErrorTextView = aFragmentView.FindViewById<TextView>(Resource.Id.startactivity_errortext);
			// Applies text that was assigned through ErrorText before the view existed.
			m_aErrorTextView.Text = m_sErrorText;

			return aFragmentView;
		}


		public string ErrorText
		{
			get { return m_sErrorText; }
			set {
				m_sErrorText = value;
				// Without a view the value is only stored, and OnCreateView shows it later.
				if (m_aErrorTextView != null)
				{
					m_aErrorTextView.Text = m_sErrorText;
				}
			}
		}
	}
}
