using System;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;

using Galvira.AppBase;
using Galvira.BotUtil;


namespace Galvira.SuperWallet
{
    ////////////
    // class StartAboutFragment
    /// <summary>
    /// class StartAboutFragment is a Android fragment which shows
    /// the StartActivity about info</summary>
    public class StartAboutFragment : StartBaseFragment
    {
        private StartActivity m_aStartActivity;


        ////////
        // OnAttach()
        [Obsolete]
        public override void OnAttach(Android.App.Activity aActivity)
        {
            base.OnAttach(aActivity);
            // The cast throws InvalidCastException if this fragment is hosted by any other
            // activity type.
            m_aStartActivity = (StartActivity)aActivity;
        }


        ////////
        // OnCreateView()
        /// <summary>
        /// UI</summary>
        public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
        {
            App aApp = App.Singleton;

            // Passing false lets the parent supply layout parameters without attaching the view,
            // since the fragment manager adds the returned view itself.
            View aView = aLayoutInflater.Inflate(Resource.Layout.startactivity_aboutfragment, aViewGroup, false);

            Toolbar oToolbar = SetupActionBar(aView);

            // back arrow
            oToolbar.NavigationIcon = BotDrawable.CreateAppBarDrawable(oToolbar, Resource.Drawable.form_back);
            oToolbar.NavigationClick += (Object e, Toolbar.NavigationClickEventArgs eE) =>
            {
                // The handler runs later, on a tap, through the reference stored in OnAttach.
                m_aStartActivity.SwitchToState(StartActivityState.List);
            };


            Android.Widget.TextView oTextView_About = aView.FindViewById<Android.Widget.TextView>(Resource.Id.startaboutfragment_about);

            // Sections are separated by a blank line, written as a doubled "\r\n". The display
            // line reads size, dpi, then width "x" height in DP units.
            string sInfo = aApp.Manifest.AppFullName + "\r\n" +
                           GetString(Resource.String.startaboutfragment_version) + " " + aApp.AppBuild + "\r\n\r\n" +
                           aApp.Manifest.AppAbout + "\r\n\r\n" +
                           aApp.Manifest.AppCopyright + "\r\n\r\n" +
                           GetString(Resource.String.startaboutfragment_display) + " " + Bot.GetScreenSize(Activity) + " " +
                                                                                         Bot.GetScreenDpi(Activity) + " " +
                                                                                         Bot.WidthDP(Activity).ToString() + "x" +
                                                                                         Bot.HeightDP(Activity).ToString() + "\r\n" +
                           GetString(Resource.String.startaboutfragment_storage) + " " + aApp.GetMyDocumentsPath(false);

            // Html.FromHtml treats raw line breaks as whitespace, so each "\r\n" becomes a break
            // tag, and a doubled one keeps the blank line.
            sInfo = sInfo.Replace("\r\n", "<br/>");
            oTextView_About.TextFormatted = Android.Text.Html.FromHtml(sInfo);

            return aView;
        }


    } // StartAboutFragment
} // Galvira.SuperWallet
