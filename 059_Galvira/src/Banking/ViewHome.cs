/*
 * Builds and keeps up the home screen inside a host panel supplied by MainForm. The screen is a
 * TelvolixToday list whose groups are, in order, an optional platform recommendation, one group
 * per model notification and one group per account choice from a HomeView, plus an in-app-purchase
 * starter panel that can push the list down. The constructor wires everything, fills the list once
 * and only then subscribes to HomeView.Changed, which from then on runs RefreshStarterButton and
 * RefreshAcctList. List activation, double-click, notification clicks and a shared context menu
 * all forward to MainForm methods. Dispose unhooks the HomeView and list events and disposes the
 * HomeView.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.Windows.Forms;
using Galvira.FinModel;
using Galvira.Telvolix;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Util;
using Galvira.AppBase;

namespace Galvira.Banking
{
    /// <summary>
    /// Home screen view that fills a host panel with a TelvolixToday list of notices, an optional
    /// platform hint, the all-accounts total and one group per account, plus an optional starter
    /// panel above it and a shared per-account context menu. Call Dispose to unhook the HomeView
    /// and list events.
    /// </summary>
    internal sealed class ViewHome
    {
        #region --- Member Variables (Private) ---

        /// <summary>
        /// Left and top inset for the list's IconLocation; the 24 and 12 also match the padding
        /// used by the recommendation, notification and all-accounts groups.
        /// </summary>
        private const int HMARGIN = 24;
        private const int VMARGIN = 12;
        /// <summary>
        /// Height the list is pushed down by when the starter panel shows; RefreshStarterButton
        /// applies it.
        /// </summary>
        private const int STARTERPANEL_HEIGHT = 160;
        private const int STARTERPANEL_HPADDING = 24;
        private const int STARTERPANEL_VPADDING = 16;
        private const int STARTERBUTTON_WIDTH = 128;
        private const int STARTERBUTTON_HEIGHT = 24;
        /// <summary>
        /// Together with NOTIFICATIONICON_PADDING this sums to 32, the indent _AddNotification
        /// gives text beside an Update icon.
        /// </summary>
        private const int NOTIFICATIONICON_WIDTH = 16;
        private const int NOTIFICATIONICON_PADDING = 16;
        /// <summary>
        /// CARDICON_WIDTH 48 plus CARDICON_PADDING 12 plus HMARGIN 24 gives 84, the left padding of
        /// each account group that carries a card image.
        /// </summary>
        private const int CARDICON_WIDTH = 48;
        private const int CARDICON_PADDING = 12;
        /// <summary>
        /// Source of notifications, account choices, the count and balance formatting; created and
        /// owned here and disposed in Dispose.
        /// </summary>
        private HomeView m_aHomeView;
        private MainForm m_aMainForm;
        private Panel m_aPanel;
        /// <summary>
        /// The starter panel, label and button are created only when MainForm.HasInAppPurchase is
        /// true at construction; every use here sits behind that check or a null test.
        /// </summary>
        private Panel m_aStarterPanel;
        private Label m_aStarterLabel;
        private TelvolixButton m_aStarterButton;
        /// <summary>
        /// The single list control holding every group; RefreshAcctList rebuilds its contents from
        /// scratch.
        /// </summary>
        private TelvolixToday m_aAcctNav;
        private const int DISPLAYFONTSIZE = 16;
        /// <summary>
        /// Created once in the constructor and shared by the all-accounts group, account groups and
        /// summary rows across refreshes.
        /// </summary>
        private Font m_aBalanceFont;
        private Font m_aSummaryFont;
        private Font m_aSummaryBoldFont;

        // ContextMenuStrip
        private System.Windows.Forms.ContextMenuStrip m_aContextAcctMenu;
        /// <summary>
        /// One shared menu serves the whole list; the Enabled state of its items is recomputed in
        /// ContextAcctMenu_Opening each time it opens.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctReclassMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctRemittMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctHideMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctDeleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctReloadMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctBalanceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctDetailsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctOptionsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctHubMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_aContextAcctListMenuItem;

        #endregion

        #region --- Initialization ---

        /// <summary>
        /// Order matters here: the menu is built before it is assigned to the list, the list is
        /// filled by RefreshAcctList while its layout is suspended, and HomeView.Changed is hooked
        /// last, so no refresh runs against a half-built view.
        /// </summary>
        public ViewHome(MainForm aMainForm, Panel aPanel)
        {
            m_aMainForm = aMainForm;
            m_aPanel = aPanel;
            // The HomeView is built from the MainForm's model and belongs to this instance.
            m_aHomeView = new HomeView(aMainForm.Model);

            // ContextMenuStrip
            m_aContextAcctMenu = new ContextMenuStrip();
            // Runs before each showing so the menu can be cancelled or its item states updated.
            m_aContextAcctMenu.Opening += new System.ComponentModel.CancelEventHandler(ContextAcctMenu_Opening);

            m_aContextAcctReclassMenuItem = new ToolStripMenuItem();
            m_aContextAcctReclassMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.Reclass);
            m_aContextAcctReclassMenuItem.Image = MainForm.LoadSmallImage("OrderReclass.ico", Color.Empty, null);
            m_aContextAcctReclassMenuItem.Click += new System.EventHandler(this.ReclassMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctReclassMenuItem);

            m_aContextAcctRemittMenuItem = new ToolStripMenuItem();
            m_aContextAcctRemittMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.Remitt);
            m_aContextAcctRemittMenuItem.Image = MainForm.LoadSmallImage("OrderRemitt.ico", Color.Empty, null);
            m_aContextAcctRemittMenuItem.Click += new System.EventHandler(this.RemittMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctRemittMenuItem);

            // Separators split the menu into order creation, hide and delete, reload, account
            // editing, and the account list entry.
            m_aContextAcctMenu.Items.Add(new ToolStripSeparator());

            m_aContextAcctHideMenuItem = new ToolStripMenuItem();
            m_aContextAcctHideMenuItem.Text = Txt.Get("MainForm_AcctHideMenuItem");
            m_aContextAcctHideMenuItem.Click += new System.EventHandler(this.HideMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctHideMenuItem);

            m_aContextAcctDeleteMenuItem = new ToolStripMenuItem();
            m_aContextAcctDeleteMenuItem.Text = Txt.Get("MainForm_AcctDeleteMenuItem");
            m_aContextAcctDeleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctDeleteMenuItem);

            m_aContextAcctMenu.Items.Add(new ToolStripSeparator());

            m_aContextAcctReloadMenuItem = new ToolStripMenuItem();
            m_aContextAcctReloadMenuItem.Text = Txt.Get("MainForm_AcctReloadMenuItem");
            m_aContextAcctReloadMenuItem.Click += new System.EventHandler(this.ReloadMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctReloadMenuItem);

            m_aContextAcctMenu.Items.Add(new ToolStripSeparator());

            m_aContextAcctBalanceMenuItem = new ToolStripMenuItem();
            m_aContextAcctBalanceMenuItem.Text = Txt.Get("MainForm_AcctBalanceMenuItem");
            m_aContextAcctBalanceMenuItem.Click += new System.EventHandler(this.BalanceMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctBalanceMenuItem);

            m_aContextAcctDetailsMenuItem = new ToolStripMenuItem();
            m_aContextAcctDetailsMenuItem.Text = Txt.Get("MainForm_AcctDetailsMenuItem");
            m_aContextAcctDetailsMenuItem.Click += new System.EventHandler(this.DetailsMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctDetailsMenuItem);

            m_aContextAcctOptionsMenuItem = new ToolStripMenuItem();
            m_aContextAcctOptionsMenuItem.Text = Txt.Get("MainForm_AcctOptionsMenuItem");
            m_aContextAcctOptionsMenuItem.Click += new System.EventHandler(this.OptionsMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctOptionsMenuItem);

            m_aContextAcctHubMenuItem = new ToolStripMenuItem();
            m_aContextAcctHubMenuItem.Text = Txt.Get("MainForm_AcctHubMenuItem");
            m_aContextAcctHubMenuItem.Click += new System.EventHandler(this.ContextAcctHubMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctHubMenuItem);

            m_aContextAcctMenu.Items.Add(new ToolStripSeparator());

            m_aContextAcctListMenuItem = new ToolStripMenuItem();
            m_aContextAcctListMenuItem.Text = Txt.Get("MainForm_AcctListMenuItem");
            m_aContextAcctListMenuItem.Click += new System.EventHandler(this.ContextAcctListMenuItem_Click);
            m_aContextAcctMenu.Items.Add(m_aContextAcctListMenuItem);

            // Starter Panel
            if (m_aMainForm.HasInAppPurchase)
            {
                // Starts hidden at the full panel width; RefreshStarterButton decides visibility
                // and moves the list below it.
                m_aStarterPanel = new Panel();
                m_aStarterPanel.BackColor = MainForm.ShinyTheme.ShinyColorBranding;
                m_aStarterPanel.Bounds = new Rectangle(0, 0, m_aPanel.Width, STARTERPANEL_HEIGHT);
                m_aStarterPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                m_aStarterPanel.Visible = false;
                m_aStarterPanel.Parent = m_aPanel;

                m_aStarterLabel = new Label();
                m_aStarterLabel.Text = ModelLicense.Singleton.StarterInfoText;
                m_aStarterLabel.ForeColor = MainForm.ShinyTheme.ShinyColorBrandingText;
                // Inset 24 left and 16 top with 48 removed from the width, leaving 24 on each
                // side; the Right anchor lets it stretch with the panel.
                m_aStarterLabel.Bounds = new Rectangle(24, 16, m_aPanel.Width - 48, 96);
                m_aStarterLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right; ;
                m_aStarterLabel.Parent = m_aStarterPanel;

                m_aStarterButton = MainForm.CreateThemedButton();
                m_aStarterButton.Text = Txt.Get("ViewHome_StarterButton");
                m_aStarterButton.BackColor = Color.Transparent;
                m_aStarterButton.BorderColor = MainForm.ShinyTheme.ShinyColorBrandingText;
                m_aStarterButton.ForeColor = MainForm.ShinyTheme.ShinyColorBrandingText;
                // Centered horizontally: on a 400-pixel panel X is (400 - 128) / 2 = 136. Anchored
                // to Top alone, so WinForms keeps it centered as the panel resizes.
                m_aStarterButton.Bounds = new Rectangle((m_aPanel.Width - 128) / 2, 120, 128, 24);
                m_aStarterButton.Anchor = AnchorStyles.Top;
                m_aStarterButton.Parent = m_aStarterPanel;
                m_aStarterButton.Click += new EventHandler(StarterButton_Click);
            }

            // TelvolixToday
            m_aAcctNav = new TelvolixToday();
            // Layout stays suspended while properties are set and groups added, and resumes only
            // after the list is filled, sized and parented.
            m_aAcctNav.SuspendLayout();
            m_aAcctNav.AccessibleDefaultActionDescription = Txt.Get("ViewHome_AcctNavigatorDefaultActionDescription");
            // Right-clicking anywhere in the list opens the shared account menu.
            m_aAcctNav.ContextMenuStrip = m_aContextAcctMenu;
            m_aBalanceFont = new Font("Verdana", DISPLAYFONTSIZE, FontStyle.Regular);
            m_aSummaryFont = new Font(Theme.FormFont.FontFamily, 8);
            m_aSummaryBoldFont = new Font(Theme.FormFont.FontFamily, 8, FontStyle.Bold);
            m_aAcctNav.IconLocation = new Point(HMARGIN, VMARGIN);
            m_aAcctNav.HighlightColor = MainForm.ShinyTheme.ShinyColorBackground;
            m_aAcctNav.HighlightTextColor = Color.Empty;
            m_aAcctNav.BorderColor = Color.Empty;
            m_aAcctNav.BackColor = MainForm.ShinyTheme.ShinyColorBackgroundEmpty;

            // Filled before being parented; RefreshAcctList suspends and resumes layout itself,
            // nested inside the outer suspend here.
            RefreshAcctList();
            // Covers the whole panel at first; the starter panel's height is only subtracted once
            // RefreshStarterButton runs, which the constructor does not call.
            m_aAcctNav.Bounds = new Rectangle(0, 0, m_aPanel.Width, m_aPanel.Height);
            m_aAcctNav.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_aAcctNav.Parent = m_aPanel;
            m_aAcctNav.ResumeLayout();
            m_aAcctNav.ItemActivate += new EventHandler<Galvira.Telvolix.TelvolixTodayEventArgs>(this.AcctNav_ItemActivate);
            m_aAcctNav.ItemDoubleClick += new EventHandler<Galvira.Telvolix.TelvolixTodayEventArgs>(this.AcctNav_ItemDoubleClick);

            // HomeView
            m_aHomeView.Changed += new EventHandler(HomeView_Changed);
        }

        /// <summary>
        /// Unhooks the handlers the constructor attached and drops the references; a second call
        /// skips both blocks because the fields are then null.
        /// </summary>
        public void Dispose()
        {
            if (m_aHomeView != null)
            {
                // Unsubscribing before disposing stops this view from receiving Changed after
                // teardown.
                m_aHomeView.Changed -= new EventHandler(HomeView_Changed);
                m_aHomeView.Dispose();
                m_aHomeView = null;
            }

            if (m_aAcctNav != null)
            {
                m_aAcctNav.ItemActivate -= new EventHandler<Galvira.Telvolix.TelvolixTodayEventArgs>(this.AcctNav_ItemActivate);
                m_aAcctNav.ItemDoubleClick -= new EventHandler<Galvira.Telvolix.TelvolixTodayEventArgs>(this.AcctNav_ItemDoubleClick);
                m_aAcctNav = null;
            }
        }

        /// <summary>
        /// Updates the starter text, shows or hides the starter panel and resizes the list beneath
        /// it; without in-app purchase it does nothing, which is also when the starter controls
        /// were never created.
        /// </summary>
        public void RefreshStarterButton()
        {
            if (m_aMainForm.HasInAppPurchase)
            {
                string aStarterInfoText = ModelLicense.Singleton.StarterInfoText;
                m_aStarterLabel.Text = aStarterInfoText;

                // Shown only when the HomeView holds at least one object and the license returns
                // info text; a Count of zero or null text hides it.
                bool aShowStarter = m_aHomeView.Count > 0 && aStarterInfoText != null;
                int aStarterHeigth = aShowStarter ? STARTERPANEL_HEIGHT : 0;
                m_aStarterPanel.Visible = aShowStarter;

                // With a 500-pixel panel and the starter shown, the list becomes (0, 160, width,
                // 340); when hidden it takes the full 500.
                m_aAcctNav.Bounds = new Rectangle(0, aStarterHeigth, 
                       m_aPanel.Width, m_aPanel.Height - aStarterHeigth);
            }
        }
        
        /// <summary>
        /// Focuses the starter button when it is visible, otherwise the list.
        /// </summary>
        public void Select()
        {
            if (m_aStarterPanel != null && m_aStarterPanel.Visible)
                m_aStarterButton.Select();
            else
                m_aAcctNav.Select();
        }

        public bool ContainsFocus
        {
            get { return m_aPanel.ContainsFocus; }
        }

        #endregion

        #region --- Context Menus ---

        /// <summary>
        /// Decides per opening whether the menu appears and which entries are usable; entry 0 is
        /// the first thing RefreshAcctList added, which is the recommendation or first notification
        /// when those exist, and the menu is cancelled there.
        /// </summary>
        private void ContextAcctMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The focused entry is activated before anything else is read; the states below come
            // from ModelSession's selected choice, not from the list.
            m_aAcctNav.ActivateItem(m_aAcctNav.FocusedIndex, false);
            if (m_aAcctNav.FocusedIndex == 0)
            {
                e.Cancel = true;
                return;
            }
            // A choice that is not an Acct, such as the all-accounts total, disables every account
            // entry; the account-list entry is never touched here and stays as it is.
            AcctChoice aAcctChoice = ModelSession.Singleton.SelectedAcctChoice;
            Acct aAcct = aAcctChoice as Acct;
            bool aHasAcct = aAcct != null;
            bool aHasOnlineAcct = aHasAcct && aAcct.IsOnlineAccount;
            // Order entries need an online account whose type is AcctTypes.Online; reload needs
            // only IsOnlineAccount, and the hub needs only the Online type.
            m_aContextAcctReclassMenuItem.Enabled = aHasOnlineAcct && 
                aAcct.AcctType == AcctTypes.Online;
            m_aContextAcctRemittMenuItem.Enabled = aHasOnlineAcct &&
                aAcct.AcctType == AcctTypes.Online;
            m_aContextAcctHideMenuItem.Enabled = aHasAcct;
            m_aContextAcctDeleteMenuItem.Enabled = aHasAcct;
            m_aContextAcctReloadMenuItem.Enabled = aHasOnlineAcct;
            m_aContextAcctBalanceMenuItem.Enabled = aHasAcct;
            m_aContextAcctDetailsMenuItem.Enabled = aHasAcct;
            m_aContextAcctHubMenuItem.Enabled = aHasAcct && aAcct.AcctType == AcctTypes.Online;
            m_aContextAcctOptionsMenuItem.Enabled = aHasAcct;
        }

        /// <summary>
        /// Each account action passes null rather than an account, leaving the target to MainForm.
        /// </summary>
        private void ReclassMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.NewReclass(null);
        }

        private void RemittMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.NewRemitt(null);
        }

        private void HideMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.HideAcct(null);
        }

        private void DeleteMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.DeleteAcct(null, true);
        }

        private void ReloadMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.SendReceiveAcct(null);
        }

        private void BalanceMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.EditAcctBalance(null);
        }

        private void DetailsMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.EditAcctDetails(null, FormMode.Edit);
        }

        private void OptionsMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.EditAcctSettings(null);
        }

        private void ContextAcctHubMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.ShowAcctHub(null);
        }

        private void ContextAcctListMenuItem_Click(object sender, System.EventArgs e)
        {
            m_aMainForm.EditAcctList();
        }

        private void StarterButton_Click(object sender, EventArgs e)
        {
            m_aMainForm.ShowInAppPurchase();
        }

        #endregion

        #region --- Event Handlers ---

        /// <summary>
        /// Any group whose Tag is an AcctChoice, including the all-accounts total, navigates there;
        /// the recommendation and notification groups carry no AcctChoice tag and are ignored.
        /// </summary>
        private void AcctNav_ItemActivate(object aSender, Galvira.Telvolix.TelvolixTodayEventArgs e)
        {
            TelvolixTodayGroup aGroup = e.ActivatedGroup;
            if (aGroup != null)
            {
                AcctChoice aAcctChoice = aGroup.Tag as AcctChoice;
                if (aAcctChoice != null)
                {
                    m_aMainForm.NavigateAcct(aAcctChoice, ViewID.None);
                }
            }
        }

        /// <summary>
        /// Only a real Acct opens its details for editing; double-clicking the all-accounts group
        /// or a notification does nothing.
        /// </summary>
        private void AcctNav_ItemDoubleClick(object sender, Galvira.Telvolix.TelvolixTodayEventArgs e)
        {
            TelvolixTodayGroup aGroup = e.ActivatedGroup;
            if (aGroup != null)
            {
                Acct aAcct = aGroup.Tag as Acct;
                if (aAcct != null)
                {
                    m_aMainForm.EditAcctDetails(aAcct, FormMode.Edit);
                }
            }
        }

        /// <summary>
        /// Runs both refreshes on every model change; the starter check reads HomeView.Count, so it
        /// reflects the changed view as well.
        /// </summary>
        private void HomeView_Changed(object sender, System.EventArgs e)
        {
            RefreshStarterButton();
            RefreshAcctList();
        }

        #endregion

        #region --- Methods ---

        /// <summary>
        /// Rebuilds the list from nothing on each call, so selection and highlight come from
        /// ModelSession, not from old groups. Groups are added in a fixed order: platform
        /// recommendation, notifications, then account choices in the order GetObjects yields them.
        /// </summary>
        public void RefreshAcctList()
        {
            m_aAcctNav.SuspendLayout();
            m_aAcctNav.Clear();

            // Insert platform recommendation message if available:
            if (!App.Singleton.Update.UpdateDisableCheck)
            {
                string aRecommendation = TopBankingUpdate.GetPlatformRecommendation();
                if (aRecommendation != null)
                {
                    // A second localized line is appended on a new line beneath the recommendation
                    // text.
                    aRecommendation = aRecommendation + "\n" +
                                Txt.Get("ViewHome_DisablePlatformRecommendation");

                    TelvolixTodayGroup aRGroup = new TelvolixTodayGroup();
                    aRGroup.Padding = new Padding(24, 12, 24, 12);
                    // Not selectable and without a Tag, so activation and double-click find no
                    // account here.
                    aRGroup.Selectable = false;
                    m_aAcctNav.AddGroup(aRGroup);

                    TelvolixTodayInfoItem aRItem1 = new TelvolixTodayInfoItem();
                    aRItem1.Text = aRecommendation;
                    aRItem1.Font = Galvira.Windows.Forms.Theme.FormFont;
                    aRItem1.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
                    aRGroup.AddItem(aRItem1);
                }
            }

            // Insert Group for Model Notifications of today
            foreach (ModelNotification aNotification in m_aHomeView.Notifications)
            {
                _AddNotification(aNotification);
            }

            // Add Accounts
            foreach (AcctChoice aAcctChoice in m_aHomeView.GetObjects())
            {
                TelvolixTodayGroup aGroup = null;
                switch (aAcctChoice.ChoiceType)
                {
                case AcctChoiceType.AllAccts:
                    aGroup = _AddAllAcctsChoice((AllAccts)aAcctChoice);
                    break;
                case AcctChoiceType.AcctGrp:
                    aGroup = _AddAcctGroupChoice((AcctGroup)aAcctChoice);
                    break;
                case AcctChoiceType.Acct:
                    aGroup = _AddAcctChoice((Acct)aAcctChoice);
                    break;
                default:
                    break;
                }

                if (aGroup != null)
                {
                    // Highlight can mark several groups selected, while focus goes to the group
                    // whose choice equals, by ==, the session's selected choice; when none
                    // matches, FocusedGroup is not set here.
                    if (ModelSession.Singleton.IsHighlight(aAcctChoice))
                    {
                        aGroup.Selected = true;
                    }

                    if (aAcctChoice == ModelSession.Singleton.SelectedAcctChoice)
                    {
                        m_aAcctNav.FocusedGroup = aGroup;
                    }
                }
            }

            m_aAcctNav.ResumeLayout();
        }

        /// <summary>
        /// Builds one non-selectable group per notification; clicking it runs the notification's
        /// Action through NotificationGroup_Click, which reads the notification back from Tag.
        /// </summary>
        private void _AddNotification(ModelNotification aNotification)
        {
            TelvolixTodayGroup aGroup = new TelvolixTodayGroup();
            aGroup.Padding = new Padding(24, 12, 24, 12);
            aGroup.Tag = aNotification;
            aGroup.Selectable = false;
            aGroup.Click += new EventHandler(NotificationGroup_Click);
            m_aAcctNav.AddGroup(aGroup);

            int aIndent = 0;
            TelvolixTodayInfoItem aItem;

            // Only the Update icon adds an image, and its 32-pixel indent shifts both text items
            // to the right of it; other icons get no image and no indent.
            ModelNotificationIcon aIcon = aNotification.Icon;
            switch (aIcon)
            {
            case ModelNotificationIcon.Update:
                aGroup.Icon = Resources.LoadSmallIcon("Galvira.Icons.CommandSendOrders.ico");
                aIndent = 32;
                break;
            default:
                break;
            }

            // Subject is optional; when it is null the group holds only the body line.
            if (aNotification.Subject != null)
            {
                aItem = new TelvolixTodayInfoItem();
                aItem.Text = aNotification.Subject;
                aItem.Font = new Font(Theme.FormFont.FontFamily, 10, FontStyle.Bold);
                aItem.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
                // Bottom padding of 4 separates the bold subject from the body text below it.
                aItem.Padding = new Padding(aIndent, 0, 0, 4);
                aGroup.AddItem(aItem);
            }

            aItem = new TelvolixTodayInfoItem();
            aItem.Text = aNotification.BodyText;
            aItem.Font = Galvira.Windows.Forms.Theme.FormFont;
            aItem.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
            aItem.Padding = new Padding(aIndent, 0, 0, 0);
            aGroup.AddItem(aItem);
        }

        /// <summary>
        /// The all-accounts group shows one total, with a 16-point title and the amount in the
        /// 16-point Verdana balance font.
        /// </summary>
        private TelvolixTodayGroup _AddAllAcctsChoice(AllAccts aAllAcctsChoice)
        {
            TelvolixTodayGroup aGroup = new TelvolixTodayGroup();
            aGroup.Padding = new Padding(24, 12, 24, 12);
            aGroup.Tag = aAllAcctsChoice;

            m_aAcctNav.AddGroup(aGroup);

            // FormatBalance's first two strings go to SetAmount; the raw Value's ToString serves
            // as its third, accessible, text.
            string[] aBalanceText = m_aHomeView.FormatBalance(aAllAcctsChoice.Value, aAllAcctsChoice.Currency);

            TelvolixTodayDecimalItem aItem = new TelvolixTodayDecimalItem();
            aItem.Padding = new Padding(0, 6, 0, 8);
            aItem.TitleText = aAllAcctsChoice.ListPrimaryText;
            aItem.TitleFont = new Font(Theme.FormFont.FontFamily, 16, FontStyle.Regular);
            aItem.TitleForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
            aItem.SetAmount(aBalanceText[0], aBalanceText[1], aAllAcctsChoice.Value.ToString());
            // Zero counts as positive: a total of 0 uses the plus color.
            aItem.AmountColor = (aAllAcctsChoice.Value >= 0) ? 
                MainForm.ShinyTheme.ShinyColorTextPlusAmount : MainForm.ShinyTheme.ShinyColorTextMinusAmount;
            aItem.AmountFont = m_aBalanceFont;
            aGroup.AddItem(aItem);

            return aGroup;
        }

        /// <summary>
        /// Returns null, so RefreshAcctList adds nothing for group choices.
        /// </summary>
        private TelvolixTodayGroup _AddAcctGroupChoice(AcctGroup aGroup)
        {
            return null;
        }

        /// <summary>
        /// The group is filled completely before it is added to the list.
        /// </summary>
        private TelvolixTodayGroup _AddAcctChoice(Acct aAcct)
        {
            TelvolixTodayGroup aGroup = new TelvolixTodayGroup();
            _RefreshAcctGroup(aGroup, aAcct);

            m_aAcctNav.AddGroup(aGroup);

            return aGroup;
        }

        /// <summary>
        /// Attached only to notification groups, which always carry a ModelNotification Tag, so
        /// both casts match what _AddNotification set.
        /// </summary>
        private void NotificationGroup_Click(Object aSender, EventArgs e)
        {
            TelvolixTodayGroup aGroup = (TelvolixTodayGroup)aSender;
            ModelNotification aModelNotification = (ModelNotification)aGroup.Tag;
            ModelNotificationAction aAction = aModelNotification.Action;
            switch (aAction)
            {
            case ModelNotificationAction.Update:
                m_aMainForm.DoUpdate(m_aMainForm);
                break;
            case ModelNotificationAction.PlayOline:
                m_aMainForm.Navigate(ViewID.PlayOline);
                break;
            case ModelNotificationAction.SendOrders:
                m_aMainForm.OnlineBanking.SendOutbox();
                break;
            case ModelNotificationAction.DeleteFile:
                // For DeleteFile the Context holds the file name; a null or empty name does
                // nothing, and the file is deleted and the notification removed only after the
                // user confirms.
                string aFileName = (string)aModelNotification.Context;
                if (!string.IsNullOrEmpty(aFileName) &&
                    MsgBox.ShowQuestion(Txt.Format("ViewHome_QuestionDeleteFile", aFileName)))
                {
                    m_aMainForm.Model.DeleteFile(aFileName);
                    m_aMainForm.Model.Notifications.Remove(aModelNotification);
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Clears first, so the same group could be rebuilt in place; here it is called only on a
        /// new group from _AddAcctChoice. Fills the group with a card image, one amount item and
        /// one text row per summary item.
        /// </summary>
        private void _RefreshAcctGroup(TelvolixTodayGroup aGroup, Acct aAcct)
        {
            aGroup.Clear();

            SepaBalance aSumBalance = aAcct.GetSummaryBalance();
            AcctSummaryItems aSummaryItems = aAcct.GetSummaryItems();

            string[] aBalanceText = m_aHomeView.FormatBalance(aSumBalance.Amount.Value, aSumBalance.Amount.Currency);

            // Joins the squeezed first balance string and the second with a space; the result is
            // used both in the group's accessible value and as the amount's accessible text.
            string aAccessibleValue = Model.Squeeze(aBalanceText[0]) + " " + aBalanceText[1];

            aGroup.Image = m_aMainForm.GetCardImage(aAcct.AcctIconName);
            // Left padding 84 leaves room for the card image: HMARGIN 24 + CARDICON_WIDTH 48 +
            // CARDICON_PADDING 12.
            aGroup.Padding = new Padding(84, 12, 24, 12);
            aGroup.MinHeight = 34;
            aGroup.Tag = aAcct;
            aGroup.AccessibleValue = aAcct.AcctDisplayName + " " + aAccessibleValue;

            TelvolixTodayDecimalItem aItem = new TelvolixTodayDecimalItem();
            // A bottom gap of 8 only when summary rows follow; an account with none gets 0.
            aItem.Padding = new Padding(0, 0, 0, (aSummaryItems.Count > 0) ? 8 : 0);
            aItem.TitleText = aAcct.AcctName;
            aItem.TitleFont = new Font(Theme.FormFont.FontFamily, 10, FontStyle.Bold);
            aItem.TitleForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
            aItem.SubTitleText = aAcct.AcctInfoDisplayString;
            aItem.SubTitleFont = new Font(Theme.FormFont.FontFamily, 8);
            aItem.SubTitleForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;

            // Debit balances use the minus color; accounts excluded from totals keep that hue at
            // alpha 102 of 255, about 40 percent opacity.
            Color aAmountColor = aSumBalance.Amount.IsDebit ? 
                MainForm.ShinyTheme.ShinyColorTextMinusAmount : MainForm.ShinyTheme.ShinyColorTextPlusAmount;
            if (aAcct.ExcludeFromTotals) // dim balance if excluded from totals
            {
                aAmountColor = Color.FromArgb(102, aAmountColor);
            }
            aItem.SetAmount(aBalanceText[0], aBalanceText[1], aAccessibleValue);
            aItem.AmountColor = aAmountColor;
            // With ViewSettings.SmallAmounts on, the amount uses the 10-point bold title font
            // instead of the 16-point balance font.
            aItem.AmountFont = ViewSettings.SmallAmounts ? aItem.TitleFont : m_aBalanceFont;
            aItem.StackedThresholdWidth = 260;
            aGroup.AddItem(aItem);

            foreach (AcctSummaryItem aItemEx in aSummaryItems)
            {
                TelvolixTodayTextItem aItem2 = new TelvolixTodayTextItem();
                Font aItemFont = (aItemEx.Bold) ? m_aSummaryBoldFont : m_aSummaryFont;
                Color aFgColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
                // Important rows get a branding-colored background with 3 by 2 pixel padding and
                // branding text color on both sides.
                if (aItemEx.Important)
                {
                    aItem2.Padding = new Padding(3, 2, 3, 2);
                    aItem2.BackgroundColor = MainForm.ShinyTheme.ShinyColorBranding;
                    aFgColor = MainForm.ShinyTheme.ShinyColorBrandingText;
                }
                
                aItem2.LeftText = aItemEx.Label;
                aItem2.LeftFont = aItemFont;
                aItem2.LeftForeColor = aFgColor;
                // The Date flag takes precedence over a currency code; a row with neither shows
                // only its left label.
                if ((aItemEx.Flags & AcctSummaryItemFlags.Date) != 0)
                {
                    aItem2.RightText = aItemEx.DateString;
                    aItem2.RightFont = aItemFont;
                    aItem2.RightForeColor = aFgColor;
                }
                else if (aItemEx.CurrencyCode != null)
                {
                    aItem2.RightText = m_aHomeView.FormatSummaryValue(aItemEx);
                    aItem2.RightFont = aItemFont;
                    aItem2.RightForeColor = aFgColor;
                }
                aGroup.AddItem(aItem2);
            }
        }

        #endregion
    }
}
