/*
 * Runs the Dropbox OAuth sign-in inside a retained fragment and reports the outcome to the host
 * activity. The host, which must implement ICloudDropboxFragmentHost, supplies the CloudDropbox
 * instance that drives the whole screen. The form shows or hides its controls according to the
 * Dropbox state. The auth button loads the authorization URL into an embedded WebView. Each URL
 * the WebView tries to load passes through OAuthWebViewClient to the fragment, which asks the
 * Dropbox object whether the callback has completed. The OK, back and delete actions each end the
 * flow through DropboxFinish with a different Result code.
 */
using System;

using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using Toolbar = Android.Support.V7.Widget.Toolbar;

using Galvira.BotUtil;
using Galvira.Cloud;

namespace Galvira.Cloud
{
    /// <summary>
    /// OAuth-based Dropbox authorization page.
    /// </summary>
    public class CloudDropboxFragment : Fragment
    {
        /// <summary>
        /// Attach to host activity.
        /// </summary>
        [Obsolete]
        public override void OnAttach(Activity aActivity)
        {
            base.OnAttach(aActivity);

            // The cast throws InvalidCastException when the activity does not implement the host
            // interface, so any host activity must implement it.
            m_aOAuthHost = (ICloudDropboxFragmentHost)aActivity;

            // Because the instance is retained, this field survives re-attachment to a recreated
            // activity. The Dropbox object is therefore fetched from the host only on the first
            // attach.
            if (m_aDropbox == null)
            {
                m_aDropbox = m_aOAuthHost.GetDropboxInstance();
            }
        }

        /// <summary>
        /// Called to retain the fragment instance.
        /// </summary>
        public override void OnCreate(Bundle aSavedInstanceState)
        {
            base.OnCreate(aSavedInstanceState);

            // Keeps this object alive when the activity is recreated, so the Dropbox state is
            // kept. The views are still rebuilt through OnCreateView.
            RetainInstance = true;
        }

        /// <summary>
        /// Main entry point. Creates views and sets all event handlers.
        /// </summary>
        public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
        {
            base.OnCreate(aBundle);

            View aView = aLayoutInflater.Inflate(
                Resource.Layout.dropboxfragment, aViewGroup, false);

            // Initialize action bar

            m_aActionBar = aView.FindViewById<Toolbar>(Resource.Id.dropboxfragment_actionbar);
            m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(
                m_aActionBar, Resource.Drawable.form_back);
            m_aActionBar.SetNavigationContentDescription(Resource.String.dropboxfragment_back);

            Android.Views.IMenu aMenu = m_aActionBar.Menu;

            // Adds the item with item id 1. The click handler does not check the id.
            m_aOKMenuItem = aMenu.Add(0, 1, 0, GetString(Resource.String.dropboxfragment_ok));
            m_aOKMenuItem.SetShowAsAction(ShowAsAction.Always);

            // Create form

            m_aStatusLabel = aView.FindViewById<TextView>(Resource.Id.dropboxfragment_statuslabel);
            m_aActionButton = aView.FindViewById<Button>(Resource.Id.dropboxfragment_actionbutton);
            m_aDeleteButton = aView.FindViewById<Button>(Resource.Id.dropboxfragment_deletebutton);

            m_aWebView = aView.FindViewById<WebView>(Resource.Id.dropboxfragment_webview);
            m_aWebView.Settings.JavaScriptEnabled = true;
            // Routes URL loads in the web view back to this fragment's
            // ShouldOverrideUrlLoading(string).
            m_aWebView.SetWebViewClient(new OAuthWebViewClient(this));

            m_aFormView = aView.FindViewById(Resource.Id.dropboxfragment_formview);

            // This runs only after every view field has been assigned, because _UpdateState
            // touches all of them. After the activity is recreated, it also rebuilds the form from
            // the kept Dropbox state.
            _UpdateState();

            // Event handlers.
            m_aActionBar.NavigationClick += ActionBar_NavigationClick;
            m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;
            m_aActionButton.Click += ActionButton_Click;
            m_aDeleteButton.Click += DeleteButton_Click;

            return aView;
        }

        /// <summary>
        /// Don't hold activity reference any longer.
        /// </summary>
        public override void OnDetach()
        {
            // A retained fragment can outlive its activity, so the host reference is dropped here.
            // OnAttach sets it again.
            m_aOAuthHost = null;

            base.OnDetach();
        }

        /// <summary>
        /// Intercepts URL clicks in webview.
        /// </summary>
        internal bool ShouldOverrideUrlLoading(string sNewURL)
        {
            bool fCompletion;

            // A true result means the URL was the completing callback. Returning true from the
            // WebViewClient override stops the WebView from loading that URL. A false result lets
            // ordinary pages, such as the Dropbox login pages, load normally.
            fCompletion = m_aDropbox.ProcessDropboxCallbackUrl(sNewURL);

            if (fCompletion)
            {
                // The form is switched back from the web view before the host is told the flow
                // succeeded.
                _UpdateState();

                m_aOAuthHost.DropboxFinish(Result.Ok);
            }

            return fCompletion;
        }

        /// <summary>
        /// Event handler for the OK menu item.
        /// </summary>
        private void ActionBar_MenuItemClick(object sender,
            Toolbar.MenuItemClickEventArgs aEventArgs)
        {
            // Confirms the current authorization. _UpdateState enables this item only in the
            // Authorized state.
            m_aOAuthHost.DropboxFinish(Result.Ok);
        }

        /// <summary>
        /// Event handler for navbar back button.
        /// </summary>
        private void ActionBar_NavigationClick(object sender,
            Toolbar.NavigationClickEventArgs aEventArgs)
        {
            m_aOAuthHost.DropboxFinish(Result.Canceled);
        }

        /// <summary>
        /// Event handler for auth button.
        /// </summary>
        private void ActionButton_Click(object sender, EventArgs e)
        {
            // The form is hidden and every action is disabled while the web view is shown. This
            // means neither authorization nor delete can be started again until a completed
            // callback calls _UpdateState.
            m_aWebView.Visibility = ViewStates.Visible;
            m_aFormView.Visibility = ViewStates.Gone;

            m_aStatusLabel.Text = null;
            m_aActionButton.Text = null;

            m_aActionButton.Enabled = false;
            m_aDeleteButton.Enabled = false;
            m_aDeleteButton.Visibility = ViewStates.Gone;

            m_aOKMenuItem.SetEnabled(false);

            string sURL = m_aDropbox.BuildAuthorizationUrl();
            m_aWebView.LoadUrl(sURL);
        }

        /// <summary>
        /// Event handler for delete button.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // FirstUser is a result code separate from Ok and Canceled, so the host can tell that
            // the token was removed.
            m_aDropbox.DeleteToken();
            m_aOAuthHost.DropboxFinish(Result.FirstUser);
        }

        /// <summary>
        /// Updates visual state to match Dropbox state.
        /// </summary>
        private void _UpdateState()
        {
            // Only Null and Authorized change the views. Any other state leaves the views as they
            // are; for example, the web view stays visible.
            switch (m_aDropbox.State)
            {
                case CloudState.Null:
                    m_aWebView.Visibility = ViewStates.Gone;
                    m_aFormView.Visibility = ViewStates.Visible;

                    m_aStatusLabel.Text = GetString(Resource.String.dropboxfragment_statusnull);

                    m_aActionButton.Text = GetString(Resource.String.dropboxfragment_statusnullaction);
                    m_aActionButton.Enabled = true;

                    m_aDeleteButton.Enabled = false;
                    m_aDeleteButton.Visibility = ViewStates.Gone;

                    m_aOKMenuItem.SetEnabled(false);
                    break;

                case CloudState.Authorized:
                    m_aWebView.Visibility = ViewStates.Gone;
                    m_aFormView.Visibility = ViewStates.Visible;

                    m_aStatusLabel.Text = GetString(Resource.String.dropboxfragment_statusauthorized);

                    m_aActionButton.Text = GetString(Resource.String.dropboxfragment_statusauthorizedaction);
                    m_aActionButton.Enabled = true;

                    m_aDeleteButton.Enabled = true;
                    m_aDeleteButton.Visibility = ViewStates.Visible;

                    m_aOKMenuItem.SetEnabled(true);
                    break;
            }
        }

        /// <summary>
        /// Inner class to override URL click behavior for redirecting back to the app.
        /// </summary>
        private class OAuthWebViewClient : WebViewClient
        {
            /// <summary>
            /// Constructor (Inherited Class)
            /// </summary>
            public OAuthWebViewClient(CloudDropboxFragment aOAuthFragment)
            {
                // Holds the owning fragment so that URL checks can be forwarded to it.
                m_aOAuthFragment = aOAuthFragment;
            }

            /// <summary>
            /// Intercept URL clicks.
            /// </summary>
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView aWebView, string sUrl)
            {
                // The fragment's answer becomes the WebView's result: true stops this navigation,
                // and false lets it proceed.
                return m_aOAuthFragment.ShouldOverrideUrlLoading(sUrl);
            }

            // Fields

            private CloudDropboxFragment m_aOAuthFragment;
        }

        // Private Fields

        private ICloudDropboxFragmentHost m_aOAuthHost;
        /// <summary>
        /// Shared across retained instances and used by every handler, so it must be set in
        /// OnAttach before any view exists.
        /// </summary>
        private CloudDropbox m_aDropbox;

        private Toolbar m_aActionBar;
        private IMenuItem m_aOKMenuItem;

        private WebView m_aWebView;
        private View m_aFormView;

        private TextView m_aStatusLabel;
        private Button m_aActionButton;
        private Button m_aDeleteButton;
    }
}
