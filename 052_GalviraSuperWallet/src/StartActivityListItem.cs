using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using AndroidX.CardView.Widget;

using Galvira.Biometric;
using Galvira.BotUtil;
using Galvira.Cloud;

namespace Galvira.SuperWallet
{
	/// <summary>
	/// Wallet list item that allows the user to select and unlock a wallet.
	/// </summary>
	class StartActivityListItem
	{
		private StartActivity m_aStartActivity;
		private StartListFragment m_aFragment;
		private WalletInfo m_aWallet;
		private InputTypes m_nInputTypes;

		private CardView m_aCardView;
		private TextView m_aWalletNameTextView;
		private ImageButton m_aSyncButton;
		private ImageButton m_aContextButton;
		private View m_aLoginPanel;
		private EditText m_aPasswordEditText;
		private ImageButton m_aOKButton;
		private View m_aCloudInfoPanel;
		private TextView m_aCloudLocalView;
		private TextView m_aCloudRemoteView;

		private Drawable m_aGrayFingerprint;
		private Drawable m_aGreenFingerprint;

		/// <summary>
		/// Constructor
		/// </summary>
		public StartActivityListItem(StartActivity aStartActivity, StartListFragment aFragment, WalletInfo aWalletInfo)
		{
			m_aStartActivity = aStartActivity;
			m_aFragment = aFragment;
			m_aWallet = aWalletInfo;
		}

		/// <summary>
		/// This only drops references; the caller removes the view from its layout first.
		/// </summary>
		public void Dispose()
		{
			m_aStartActivity = null;
			m_aFragment = null;
			m_aWallet = null;

			m_aCardView = null;
			m_aWalletNameTextView = null;
			m_aSyncButton = null;
			m_aContextButton = null;
			m_aLoginPanel = null;
			m_aPasswordEditText = null;
			m_aOKButton = null;
			m_aCloudInfoPanel = null;
			m_aCloudLocalView = null;
			m_aCloudRemoteView = null;
		}

		/// <summary>
		/// The wallet info that this list item shows.
		/// </summary>
		public WalletInfo WalletInfo
		{
			get { return m_aWallet; }
		}

		/// <summary>
		/// The view for this list item, or null if it hasn't been created yet.
		/// </summary>
		public View ListItemView
		{
			get { return m_aCardView; }
		}

		/// <summary>
		/// Create the list item's view.
		/// </summary>
		/// <param name="aParentView">The newly created list item view will get these LayoutParams.</param>
		public void CreateView(ViewGroup aParentView)
		{
			// The view is created only once; later calls keep the existing view and its event
			// handlers.
			if (m_aCardView == null)
			{
				// Passing the parent with attach false gives the view its layout params without
				// adding it; the list fragment adds it itself.
				View aItemView = m_aFragment.LayoutInflater.Inflate(
										Resource.Layout.startactivity_listitem, aParentView, false);

				m_aCardView = aItemView.FindViewById<CardView>(Resource.Id.startactivity_card);

				m_aWalletNameTextView = m_aCardView.FindViewById<TextView>(Android.Resource.Id.Text1);
				m_aSyncButton = m_aCardView.FindViewById<ImageButton>(Android.Resource.Id.Icon2);
				m_aContextButton = m_aCardView.FindViewById<ImageButton>(Resource.Id.startactivity_contextbutton);

				m_aLoginPanel = m_aCardView.FindViewById(Resource.Id.startactivity_loginpanel);
				m_aPasswordEditText = m_aCardView.FindViewById<EditText>(Resource.Id.startactivity_passwordedittext);
				m_aOKButton = m_aCardView.FindViewById<ImageButton>(Resource.Id.okbutton);
				m_aCloudInfoPanel = m_aCardView.FindViewById(Resource.Id.startactivity_cloudinfo);
				m_aCloudLocalView = m_aCardView.FindViewById<TextView>(Resource.Id.startactivity_cloudlocal);
				m_aCloudRemoteView = m_aCardView.FindViewById<TextView>(Resource.Id.startactivity_cloudremote);

				m_aPasswordEditText.ImeOptions = ImeAction.Done;

				m_aWalletNameTextView.Click += new EventHandler(WalletNameTextView_Click);
				m_aSyncButton.Click += new EventHandler(SyncButton_Click);
				m_aContextButton.Click += new EventHandler(ContextButton_Click);

				m_aPasswordEditText.TextChanged += new EventHandler<TextChangedEventArgs>(PasswordEditText_TextChanged);
				m_aPasswordEditText.EditorAction += new EventHandler<TextView.EditorActionEventArgs>(PasswordEditText_EditorAction);
				m_aOKButton.Click += new EventHandler(OKButton_Click);
			}
		}

		public void FocusPassword(Activity aActivity)
		{
			if (m_aPasswordEditText != null)
			{
				Bot.RequestFocus(aActivity, m_aPasswordEditText);
			}
		}


		/// <summary>
		/// Completely update the current state of this list item.
		/// </summary>
		public void RefreshView()
		{
			if (m_aCardView != null)
			{
				_UpdateUI();
			}
		}


		private void _UpdateUI()
		{
			bool fSelected = StartActivity.IsSelected(m_aWallet);
			// The login and cloud panels appear only for a selected wallet that is a real wallet
			// and is available.
			bool fShowLogin = fSelected && m_aWallet.IsWallet && m_aWallet.IsAvailable;
			bool fSyncStateEmpty = (m_aWallet.SyncState == WalletSyncState.Empty);
			bool fInUse = m_aWallet.InUse;


			// Outside background

			m_aCardView.CardElevation = Bot.ScaleDP(m_aCardView.Context, fSelected ? 8 : 2);


			// Wallet name text

			Color colorBackground = BotTheme.GetColor(m_aStartActivity, Resource.Attribute.shinyColorBackgroundCard);
			Color colorForeground = BotTheme.GetColor(m_aStartActivity, Resource.Attribute.shinyColorTextPrimary);

			if (!m_aWallet.IsAvailable)
			{
				colorBackground = BotTheme.GetColor(m_aStartActivity, Resource.Attribute.shinyColorBackgroundEmpty);
				// An unavailable wallet gets an empty-style background and a dimmed name.
				colorForeground = BotDrawable.MakeDisabledColor(colorForeground);
			}

			m_aCardView.SetCardBackgroundColor(colorBackground);

			m_aWalletNameTextView.Text = m_aWallet.WalletName;
			m_aWalletNameTextView.SetTextColor(colorForeground);
			m_aWalletNameTextView.SetTypeface(Typeface.Default, fSelected ? TypefaceStyle.Bold : TypefaceStyle.Normal);


			// Sync button

			_UpdateSyncButton();

			// While the wallet is in use, sync, context menu and login are all blocked.
			m_aSyncButton.Enabled = !fInUse;
			m_aContextButton.Enabled = !fInUse;
			m_aOKButton.Enabled = !fInUse;


			// Password text

			m_aLoginPanel.Visibility = fShowLogin ? ViewStates.Visible : ViewStates.Gone;

			InputTypes nNewInputTypes = m_aWallet.NumericPassword ?
				(InputTypes.ClassNumber | InputTypes.NumberVariationPassword) :
				(InputTypes.ClassText | InputTypes.TextVariationPassword);

			// The input type is written only when it changes, so a refresh does not reset the
			// field's input mode while the user is typing.
			if (nNewInputTypes != m_nInputTypes)
			{
				m_nInputTypes = nNewInputTypes;
				m_aPasswordEditText.InputType = nNewInputTypes;
			}

			_UpdateLoginButton();


			// Cloud status

			m_aCloudInfoPanel.Visibility = fShowLogin ? ViewStates.Visible : ViewStates.Gone;

			m_aCloudLocalView.Text = string.Format(m_aFragment.GetString(
				Resource.String.startactivity_modifieddate), m_aWallet.LocalModifiedTimeText);

			// The in-use notice takes priority over any sync state text.
			if (fInUse)
			{
				m_aCloudRemoteView.Text = m_aFragment.GetString(Resource.String.startactivity_walletisopen);
				m_aCloudRemoteView.Visibility = ViewStates.Visible;
			}
			else if (fSyncStateEmpty)
			{
				m_aCloudRemoteView.Text = null;
				m_aCloudRemoteView.Visibility = ViewStates.Gone;
			}
			else
			{
				switch (m_aWallet.SyncState)
				{
				case WalletSyncState.NewLocal:
				case WalletSyncState.Synced:
				case WalletSyncState.Conflict:
					m_aCloudRemoteView.Text = m_aWallet.SyncStateText;
					break;

				case WalletSyncState.NewRemote:
				case WalletSyncState.UseLocal:
				case WalletSyncState.UseRemote:
					// These states also show when the remote copy was changed, for example "state:
					// time".
					m_aCloudRemoteView.Text = m_aWallet.SyncStateText + ": " + m_aWallet.RemoteModifiedTimeText;
					break;

				default:
					m_aCloudRemoteView.Text = m_aWallet.SyncStateText;
					break;
				}

				m_aCloudRemoteView.Visibility = ViewStates.Visible;
			}
		}


		#region UI Event Handlers

		/// <summary>
		/// Activate the wallet, when the user clicks the name text.
		/// </summary>
		private void WalletNameTextView_Click(object sender, EventArgs e)
		{
			m_aStartActivity.ActivateWallet(m_aWallet);
		}


		/// <summary>
		/// Sync the wallet, when the user clicks the sync button.
		/// </summary>
		private void SyncButton_Click(object aSender, EventArgs e)
		{
			m_aStartActivity.SyncWallet(m_aWallet);
		}


		/// <summary>
		/// Show a context menu, when the user clicks the context button.
		/// </summary>
		private void ContextButton_Click(object aSender, EventArgs e)
		{
			m_aStartActivity.ShowContextMenu(m_aWallet);
		}


		private void PasswordEditText_TextChanged(object sender, TextChangedEventArgs e)
		{
			_UpdateLoginButton();
		}


		/// <summary>
		/// Try logging in, when the user presses "Done" ("ImeAction.Done")
		/// on the virtual keyboard.
		/// </summary>
		private void PasswordEditText_EditorAction(object aSender, TextView.EditorActionEventArgs e)
		{
			Bot.EditorAction(aSender, e, ImeAction.Done, delegate
			{
				_Login(false);
			});
		}


		/// <summary>
		/// Try logging in, when the user clicks the OK button.
		/// </summary>
		private void OKButton_Click(object aSender, EventArgs e)
		{
			_Login(true);
		}


		/// <summary>
		/// Try logging in, by fingerprint first, or else by the entered password.
		/// </summary>
		private void _Login(bool fMayUseFingerprint)
		{
			// The field is cleared before the login call so the typed password does not stay on
			// screen whatever the outcome, and the button is refreshed to match the now empty
			// field.
			string sPassword = m_aPasswordEditText.Text;
			m_aPasswordEditText.Text = null;
			_UpdateLoginButton();

			// Use the fingerprint reader if we can, or else use the text field.
			if (fMayUseFingerprint && String.IsNullOrEmpty(sPassword) &&
				TouchKey.HasBiometricAuthentication)
			{
				if (m_aWallet.CanOpenTouchID())
				{
					m_aStartActivity.LoginByFingerprint(m_aFragment, m_aWallet);
				}
				else
				{
					// The wallet has no fingerprint set up for opening yet, so the user is taken
					// to fingerprint management instead.
					m_aStartActivity.ManageFingerprint(m_aWallet);
				}
			}
			else
			{
				m_aStartActivity.LoginByPassword(m_aWallet, sPassword);
			}
		}

		#endregion


		private void _UpdateSyncButton()
		{
			bool fSyncStateEmpty = (m_aWallet.SyncState == WalletSyncState.Empty);
			Drawable aCloudIcon = null;

			// An empty sync state hides the button, but an icon is still set for it.
			m_aSyncButton.Visibility = fSyncStateEmpty ? ViewStates.Gone : ViewStates.Visible;

			switch (m_aWallet.SyncState)
			{
			case WalletSyncState.NewLocal:
				aCloudIcon = m_aStartActivity.GetIconDrawable(Resource.Drawable.cloudadd);
				break;

			case WalletSyncState.Synced:
				aCloudIcon = m_aStartActivity.GetIconDrawable(Resource.Drawable.cloudok);
				break;

			case WalletSyncState.NewRemote:
			case WalletSyncState.UseRemote:
				aCloudIcon = m_aStartActivity.GetIconDrawable(Resource.Drawable.clouddownload);
				break;

			case WalletSyncState.UseLocal:
				aCloudIcon = m_aStartActivity.GetIconDrawable(Resource.Drawable.cloudupload);
				break;

			case WalletSyncState.Conflict:
				// Stay with the default cloud burst
			default:
				aCloudIcon = m_aStartActivity.GetIconDrawable(Resource.Drawable.cloudunknown);
				break;
			}

			m_aSyncButton.SetImageDrawable(aCloudIcon);
			m_aSyncButton.ContentDescription = m_aWallet.SyncStateText;
		}


		/// <summary>
		/// Update the "login" button.
		/// </summary>
		private void _UpdateLoginButton()
		{
			Drawable aDrawable = null;
			string sContentDescription = null;

			// If there is a fingerprint reader and no password, then the
			// enter button shows a fingerprint.
			if (String.IsNullOrEmpty(m_aPasswordEditText.Text) &&
				TouchKey.HasBiometricAuthentication)
			{
				// Show green/gray fingerprint if the wallet
				// can/can't open TouchID.
				if (m_aGrayFingerprint == null)
				{
					m_aGrayFingerprint = TouchKeyAndroid.GetBiometricIcon(m_aStartActivity);
				}

				if (m_aGreenFingerprint == null)
				{
					m_aGreenFingerprint = TouchKeyAndroid.GetBiometricIcon(
						m_aStartActivity, Resource.Attribute.shinyColorIconSuccess);
				}

				aDrawable = m_aWallet.CanOpenTouchID() ? m_aGreenFingerprint : m_aGrayFingerprint;
				sContentDescription = m_aWallet.LoginTouchKeyDescription;
			}
			else
			{
				aDrawable = BotTheme.CreateIconDrawable(m_aStartActivity, Resource.Drawable.ic_login);
				sContentDescription = m_aStartActivity.GetString(Resource.String.startactivity_loginbutton);
			}

			m_aOKButton.SetImageDrawable(aDrawable);
			m_aOKButton.ContentDescription = sContentDescription;
		}
	}
}
