/*
 * Shows the online banking contacts in a details list and routes the user's contact actions to the
 * FinTS admin helper, the main form's banking services or the EBICS forms. The constructor builds
 * the icon list and a single FinTS admin object. The base class then calls OnInitializeComponent
 * to build the controls. OnActivateView fills the list and subscribes to the contacts model's
 * Changed event, which leads to RefreshView; OnRefreshView rebuilds the list while keeping the
 * selected contact, and OnDeactivateView unsubscribes and empties the list. Each opening of the
 * row context menu recomputes which actions apply to the selected contact, and every click handler
 * reads the selection again before acting.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.EBICS.Admin;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Telvolix;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
   //---------------------------------------------------------------------------
   //=== ViewContacts ==========================================================

   /// <summary>
   /// "Contacts" view for managing contacts with EBICS or FinTS protocol.
   /// </summary>
   internal sealed class ViewContacts : ViewBase
   {
      //=== Members ====================================================================

      private readonly OnlineContacts m_aContacts;
      /// <summary>
      /// Created once in the constructor over the FinTS contact folder; every FinTS PIN, TAN, key
      /// and profile action in this view, and the legacy FinTS wizard and admin dialog, go through
      /// this one object.
      /// </summary>
      private readonly OnlineContactAdminFinTS m_aAdminFinTS;

      // View controls
      private ContextMenuStrip m_aContextMenu;
         /// <summary>
         /// Row context menu items; ContextMenu_Opening recomputes their Enabled state, and the PIN
         /// item's text, each time the menu opens.
         /// </summary>
         private ToolStripMenuItem m_aEditContactMenuItem;
         private ToolStripMenuItem m_aDeleteContactMenuItem;
         private ToolStripMenuItem m_aSyncContactMenuItem;
         private ToolStripMenuItem m_aInitContactMenuItem;
         private ToolStripMenuItem m_aChangePinMenuItem;
         private ToolStripMenuItem m_aTanListEnableMenuItem;
         private ToolStripMenuItem m_aRevokePinBlockMenuItem;
         private ToolStripMenuItem m_aTanGeneratorSyncMenuItem;
         private ToolStripMenuItem m_aCreateIniLetterMenuItem;
         private ToolStripMenuItem m_aInternalizeKeyFileMenuItem;
         private ToolStripMenuItem m_aExternalizeKeyFileMenuItem;
         private ToolStripMenuItem m_aKeyChangeMenuItem;
         private ToolStripMenuItem m_aProfileChangeMenuItem;
      private ListView m_aListView;
      private TelvolixMenuButton m_aNewButton;
         private ContextMenuStrip m_aNewMenu;
            private ToolStripMenuItem m_aNewFinTSMenuItem;
            private ToolStripMenuItem m_aNewEbicsMenuItem;

      // Hidden button with legacy and administration functions
      private PictureBox m_aHiddenButton;
         /// <summary>
         /// Reached only by right-clicking the image-less PictureBox at the right end of the tool
         /// bar, since the box has no Click handler and shows only this context menu.
         /// </summary>
         private ContextMenuStrip m_aHiddenContextMenu;
            private ToolStripMenuItem m_aLegacyNewFinContactMenuItem;
            private ToolStripMenuItem m_aLegacyNewEbicsContactMenuItem;
            private ToolStripMenuItem m_aFinAdminMenuItem;
            private ToolStripMenuItem m_aEbicsAdminMenuItem;
            private ToolStripMenuItem m_aTestScriptMenuItem;

      /// <summary>
      /// Icons keyed by name; each list row picks one through ImageKey = SecurityMediaIconName, so
      /// those names must match the keys added in the constructor.
      /// </summary>
      private ImageList m_aImageList;

      //===== Init =====================================================================

      void _AddImage(string sIconName)
      {
         // Icons are tinted with the theme's secondary text colour and loaded at 24x24 to match
         // the list's ImageSize.
         Color color = MainForm.ShinyTheme.ShinyColorTextSecondary;
         var iconImage = MainForm.LoadIconImage(sIconName + ".ico", color, null, 24, 24);
         // The key is the bare icon name without ".ico", which is the form SecurityMediaIconName
         // has to match.
         m_aImageList.Images.Add(sIconName, iconImage);
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      internal ViewContacts(MainForm aMainForm) : base(aMainForm, ViewID.Contacts, false)
      {
         // Find model for contacts
         m_aContacts = Model.Contacts;

         // Create admin classes
         m_aAdminFinTS = new OnlineContactAdminFinTS(Model, m_aContacts.FactoryFinTS.ContactFolder);

         // Initialize image list
         m_aImageList = new ImageList();
         // 32-bit depth keeps the icons' alpha channel so their edges blend with the list
         // background.
         m_aImageList.ColorDepth = ColorDepth.Depth32Bit;
         m_aImageList.ImageSize = new Size(24, 24);

         // Seven keys are registered; a contact whose SecurityMediaIconName is none of them is
         // shown without an icon.
         _AddImage("SecurityDefault");
         _AddImage("SecurityTanList");
         _AddImage("SecurityKeyFile");
         _AddImage("SecuritySmartCard");
         _AddImage("SecurityMobileTan");
         _AddImage("SecurityChipTan");
         _AddImage("SecurityUsb");
      }

      /// <summary>
      /// Called by base class to initialize view's controls.
      /// </summary>
      /// <param name="nViewWidth">Width of client area.</param>
      /// <param name="nViewHeight">Height of client area.</param>
      protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
      {
         //----- ContextMenu ---------------------------------------

         m_aContextMenu = new ContextMenuStrip();
         m_aContextMenu.Opening += ContextMenu_Opening;

         m_aEditContactMenuItem = new ToolStripMenuItem();
         m_aEditContactMenuItem.Text = Txt.Get("ViewContacts_EditContactMenuItem");
         m_aEditContactMenuItem.Click += EditContactMenuItem_Click;
         m_aContextMenu.Items.Add(m_aEditContactMenuItem);

         m_aDeleteContactMenuItem = new ToolStripMenuItem();
         m_aDeleteContactMenuItem.Text = Txt.Get("ViewContacts_DeleteContactMenuItem");
         m_aDeleteContactMenuItem.Click += DeleteContactMenuItem_Click;
         m_aContextMenu.Items.Add(m_aDeleteContactMenuItem);

         m_aContextMenu.Items.Add(new ToolStripSeparator());

         m_aSyncContactMenuItem = new ToolStripMenuItem();
         m_aSyncContactMenuItem.Text = Txt.Get("ViewContacts_SyncContactMenuItem");
         m_aSyncContactMenuItem.Click += SyncContactMenuItem_Click;
         m_aContextMenu.Items.Add(m_aSyncContactMenuItem);

         m_aInitContactMenuItem = new ToolStripMenuItem();
         m_aInitContactMenuItem.Text = Txt.Get("ViewContacts_InitContactMenuItem");
         m_aInitContactMenuItem.Click += InitContactMenuItem_Click;
         m_aContextMenu.Items.Add(m_aInitContactMenuItem);

         m_aContextMenu.Items.Add(new ToolStripSeparator());

         m_aChangePinMenuItem = new ToolStripMenuItem();
         m_aChangePinMenuItem.Text = Txt.Get("ViewContacts_ChangePinMenuItem");
         m_aChangePinMenuItem.Click += ChangePinMenuItem_Click;
         m_aContextMenu.Items.Add(m_aChangePinMenuItem);

         m_aTanListEnableMenuItem = new ToolStripMenuItem();
         m_aTanListEnableMenuItem.Text = Txt.Get("ViewContacts_TanListEnableMenuItem");
         m_aTanListEnableMenuItem.Click += TanListEnableMenuItem_Click;
         m_aContextMenu.Items.Add(m_aTanListEnableMenuItem);

         m_aRevokePinBlockMenuItem = new ToolStripMenuItem();
         m_aRevokePinBlockMenuItem.Text = Txt.Get("ViewContacts_RevokePinBlockMenuItem");
         m_aRevokePinBlockMenuItem.Click += RevokePinBlockMenuItem_Click;
         m_aContextMenu.Items.Add(m_aRevokePinBlockMenuItem);

         m_aTanGeneratorSyncMenuItem = new ToolStripMenuItem();
         m_aTanGeneratorSyncMenuItem.Text = Txt.Get("ViewContacts_TanGeneratorSyncMenuItem"); 
         m_aTanGeneratorSyncMenuItem.Click += TanGeneratorSyncMenuItem_Click;
         m_aContextMenu.Items.Add(m_aTanGeneratorSyncMenuItem);

         m_aContextMenu.Items.Add(new ToolStripSeparator());

         m_aCreateIniLetterMenuItem = new ToolStripMenuItem();
         m_aCreateIniLetterMenuItem.Text = Txt.Get("ViewContacts_CreateContactIniLetterMenuItem");
         m_aCreateIniLetterMenuItem.Click += CreateContactIniLetterMenuItem_Click;
         m_aContextMenu.Items.Add(m_aCreateIniLetterMenuItem);

         m_aInternalizeKeyFileMenuItem = new ToolStripMenuItem();
         m_aInternalizeKeyFileMenuItem.Text = Txt.Get("ViewContacts_InternalizeKeyFileMenuItem");
         m_aInternalizeKeyFileMenuItem.Click += InternalizeKeyFileMenuItem_Click;
         m_aContextMenu.Items.Add(m_aInternalizeKeyFileMenuItem);

         m_aExternalizeKeyFileMenuItem = new ToolStripMenuItem();
         m_aExternalizeKeyFileMenuItem.Text = Txt.Get("ViewContacts_ExternalizeKeyFileMenuItem");
         m_aExternalizeKeyFileMenuItem.Click += ExternalizeKeyFileMenuItem_Click;
         m_aContextMenu.Items.Add(m_aExternalizeKeyFileMenuItem);

         m_aKeyChangeMenuItem = new ToolStripMenuItem();
         m_aKeyChangeMenuItem.Text = Txt.Get("ViewContacts_KeyChangeMenuItem");
         m_aKeyChangeMenuItem.Click += KeyChangeMenuItem_Click;
         m_aContextMenu.Items.Add(m_aKeyChangeMenuItem);

         m_aProfileChangeMenuItem = new ToolStripMenuItem();
         m_aProfileChangeMenuItem.Text = Txt.Get("ViewContacts_ProfileChangeMenuItem");
         m_aProfileChangeMenuItem.Click += ProfileChangeMenuItem_Click;
         m_aContextMenu.Items.Add(m_aProfileChangeMenuItem);

         //----- ListView ------------------------------------------

         m_aListView = new ListView();
         m_aListView.Font = Theme.ControlFont;
         m_aListView.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
         m_aListView.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
         m_aListView.View = View.Details;
         m_aListView.MultiSelect = false;
         m_aListView.FullRowSelect = true;
         m_aListView.SmallImageList = m_aImageList;
         m_aListView.LargeImageList = m_aImageList;
         m_aListView.BorderStyle = BorderStyle.None;
         m_aListView.Bounds = new Rectangle(24, 24, nViewWidth - (2 * 24), nViewHeight - 24 - 56 - 16);
         m_aListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Add columns - order determines order of column display
            m_aListView.Columns.Add(Txt.Get("ViewContacts_ContactName"), 240);
            m_aListView.Columns.Add(Txt.Get("ViewContacts_BankCode"), 64);
            m_aListView.Columns.Add(Txt.Get("ViewContacts_UserID"), 176);
            m_aListView.Columns.Add("", 48);

         m_aListView.ContextMenuStrip = m_aContextMenu;
         
         ListViewHelper.InstallSorter(m_aListView);

         // View events
         m_aListView.ItemActivate += ListView_ItemActivate;
         m_aListView.KeyDown += ListView_KeyDown;

         m_aListView.Parent = this;

         // Setup the tool bar
         var aToolBar = AddToolBar();

         //----- NewButton -----------------------------------------
         // Button to create new contacts

         m_aNewMenu = new ContextMenuStrip();

         m_aNewFinTSMenuItem = new ToolStripMenuItem();
         m_aNewFinTSMenuItem.Text = Txt.Get("ViewContacts_NewFinTSMenuItem");
         m_aNewFinTSMenuItem.Click += NewFinTSMenuItem_Click;
         m_aNewMenu.Items.Add(m_aNewFinTSMenuItem);

         m_aNewEbicsMenuItem = new ToolStripMenuItem();
         m_aNewEbicsMenuItem.Text = Txt.Get("ViewContacts_NewEbicsMenuItem");
         m_aNewEbicsMenuItem.Click += NewEbicsMenuItem_Click;
         m_aNewMenu.Items.Add(m_aNewEbicsMenuItem);

         m_aNewButton = MainForm.CreateThemedMenuButton();
         m_aNewButton.Text = Txt.Get("ViewContacts_New");
         m_aNewButton.DropDown = m_aNewMenu;
         m_aNewButton.DropDownDirection = ToolStripDropDownDirection.AboveRight;
         m_aNewButton.Size = ViewToolBar.ButtonSize;
         aToolBar.AddTool(m_aNewButton, 16);
         
         //----- HiddenButton --------------------------------------
         // Hidden button in the tool bar offering legacy and administration functions

         m_aHiddenContextMenu = new ContextMenuStrip();

         m_aLegacyNewFinContactMenuItem = new ToolStripMenuItem();
         m_aLegacyNewFinContactMenuItem.Text = Txt.Get("ViewContacts_LegacyNewFinContactMenuItem");
         m_aLegacyNewFinContactMenuItem.Click += LegacyNewFinContactMenuItem_Click;
         m_aHiddenContextMenu.Items.Add(m_aLegacyNewFinContactMenuItem);

         m_aLegacyNewEbicsContactMenuItem = new ToolStripMenuItem();
         m_aLegacyNewEbicsContactMenuItem.Text = Txt.Get("ViewContacts_LegacyNewEbicsContactMenuItem");
         m_aLegacyNewEbicsContactMenuItem.Click += LegacyNewEbicsContactMenuItem_Click;
         m_aHiddenContextMenu.Items.Add(m_aLegacyNewEbicsContactMenuItem);

         m_aFinAdminMenuItem = new ToolStripMenuItem();
         m_aFinAdminMenuItem.Text = Txt.Get("ViewContacts_FinAdminMenuItem");
         m_aFinAdminMenuItem.Click += FinAdminMenuItem_Click;
         m_aHiddenContextMenu.Items.Add(m_aFinAdminMenuItem);

         m_aEbicsAdminMenuItem = new ToolStripMenuItem();
         m_aEbicsAdminMenuItem.Text = Txt.Get("ViewContacts_EbicsAdminMenuItem");
         m_aEbicsAdminMenuItem.Click += EbicsAdminMenuItem_Click;
         m_aHiddenContextMenu.Items.Add(m_aEbicsAdminMenuItem);

         m_aTestScriptMenuItem = new ToolStripMenuItem();
         m_aTestScriptMenuItem.Text = Txt.Get("ViewContacts_TestScriptMenuItem");
         m_aTestScriptMenuItem.Click += TestScriptMenuItem_Click;
         m_aHiddenContextMenu.Items.Add(m_aTestScriptMenuItem);

         m_aHiddenButton = new PictureBox();
         m_aHiddenButton.ContextMenuStrip = m_aHiddenContextMenu;
         m_aHiddenButton.Bounds = new Rectangle(nViewWidth - 80, 0, 80, 56);
         m_aHiddenButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
         m_aHiddenButton.Parent = aToolBar;
      }

      /// <summary>
      /// Called by base class to select the default control.
      /// </summary>
      protected override void OnSelectDefaultControl()
      {
         // Gives the list keyboard focus, so Delete, F2 and Enter act on rows right away.
         m_aListView.Select();
      }

      /// <summary>
      /// Called by base class when view is activated.
      /// </summary>
      /// <param name="vParameters">Parameters of the view.</param>
      protected override void OnActivateView(NameValueCollection vParameters)
      {
         // Passing null means no row is selected after activation; the list is filled before
         // subscribing, so the first fill is not repeated by a model event.
         _UpdateListView(null);
         m_aContacts.Changed += Contacts_Changed;
      }

      /// <summary>
      /// Called by base class when view is deactivated.
      /// </summary>
      /// <param name="vParameters">Parameters of the view.</param>
      protected override void OnDeactivateView(NameValueCollection vParameters)
      {
         // Unsubscribing first stops model changes from rebuilding a view that is no longer shown;
         // clearing the items drops the rows that hold contact references in their Tag.
         m_aContacts.Changed -= Contacts_Changed;
         m_aListView.Items.Clear();
      }

      /// <summary>
      /// Called by base class to refresh the view.
      /// </summary>
      protected override void OnRefreshView()
      {
         // Passing the current selection lets _UpdateListView reselect the same contact object
         // after rebuilding, so a refresh does not lose the user's place.
         _UpdateListView(_GetSelectedContact());
      }

      ///////////////////////////////////////////////////////////////////////////////

      /// <summary>
      /// Called when the model has changed.
      /// </summary>
      private void Contacts_Changed(object sender, EventArgs e)
      {
         // Model changes refresh the view so the list follows additions, deletions and edits made
         // elsewhere.
         this.RefreshView();
      }

      /// <summary>
      /// Called when context menu for list view is opening.
      /// </summary>
      private void ContextMenu_Opening(object sender, CancelEventArgs e)
      {
         // Null when no row is selected; then only the items that need no contact stay usable, and
         // all contact items end up disabled.
         OnlineContact aContact = _GetSelectedContact();
         bool bValid = (aContact != null);
         m_aEditContactMenuItem.Enabled = bValid;
         m_aDeleteContactMenuItem.Enabled = bValid;
         m_aSyncContactMenuItem.Enabled = bValid;
         m_aInitContactMenuItem.Enabled = (bValid && aContact.CanInitialize);
         // The text is reset on every opening because an earlier contact may have replaced it with
         // its own PinChangeText.
         m_aChangePinMenuItem.Text = Txt.Get("ViewContacts_ChangePinMenuItem");
         // All protocol-specific items start disabled and are switched on below only when the
         // contact's type and security media allow them.
         m_aChangePinMenuItem.Enabled = false;
         m_aTanListEnableMenuItem.Enabled = false;
         m_aRevokePinBlockMenuItem.Enabled = false;
         m_aTanGeneratorSyncMenuItem.Enabled = false;
         m_aCreateIniLetterMenuItem.Enabled = false;
         m_aInternalizeKeyFileMenuItem.Enabled = false;
         m_aKeyChangeMenuItem.Enabled = false;
         m_aProfileChangeMenuItem.Enabled = false;
         m_aExternalizeKeyFileMenuItem.Enabled = false;

         if (bValid)
         {
            // Allow change pin if the contact provides a text for it
            var sPinChangeText = aContact.PinChangeText;
            // A null PinChangeText means the contact offers no PIN change; any non-null string
            // becomes both the menu text and, for EBICS, the dialog caption.
            if (sPinChangeText != null)
            {
               m_aChangePinMenuItem.Text = sPinChangeText;
               m_aChangePinMenuItem.Enabled = true;
            }

            // Allow creation of letters based on contact data
            m_aCreateIniLetterMenuItem.Enabled = aContact.CanCreateIniLetter;

            // FinTS contacts are split by security method: PIN/TAN contacts get TAN and PIN-block
            // actions, RSA contacts get key-file, key-change and profile actions.
            if (aContact is OnlineContactFinTS)
            {
               // Get the fintsContact associated with this contact.
               var fintsContact = ((OnlineContactFinTS)aContact).FinContact;

               // Only with password security there is the option of tanlist management.
               if (fintsContact.IsPinTan)
               {
                  // The three builders are created only when BPD is present; without it the
                  // TAN-list, PIN-block and TAN-generator items stay disabled.
                  if (fintsContact.BPD != null)
                  {
                     // Enable additional features
                     var aTanListEnableBuilder = new FinTanListEnableBuilder(fintsContact);
                     var aRevokePinBlockBuilder = new FinRevokePinBlockBuilder(fintsContact);
                     var aTanGeneratorSyncBuilder = new FinTanGeneratorSyncBuilder(fintsContact);

                     // The builders serve only as capability checks here; each item mirrors its
                     // builder's IsSupported value.
                     m_aTanListEnableMenuItem.Enabled = aTanListEnableBuilder.IsSupported;
                     m_aRevokePinBlockMenuItem.Enabled = aRevokePinBlockBuilder.IsSupported;
                     m_aTanGeneratorSyncMenuItem.Enabled = aTanGeneratorSyncBuilder.IsSupported;
                  }
               }

               // With RSA security there are the options of key file and key management.
               else if (fintsContact.IsRSA)
               {
                  // Enable internalize of key file
                  if (fintsContact.SecurityMediaType == FinSecurityMediaType.KeyFile)
                  {
                     // Only key-file media can be internalized, while the next check also allows
                     // smart cards to be externalized.
                     m_aInternalizeKeyFileMenuItem.Enabled = true;
                  }

                  // Smart card or key file both enable externalizing; other media such as USB
                  // leave it disabled for FinTS.
                  if (fintsContact.SecurityMediaType == FinSecurityMediaType.SmartCard || fintsContact.SecurityMediaType == FinSecurityMediaType.KeyFile)
                  {
                     m_aExternalizeKeyFileMenuItem.Enabled = true;
                  }


                  // Only synchronised customers can send keychange or profile change
                  if (fintsContact.IsSynchronised == true)
                  {
                     // Try to obtain security media object. Fails if smartcard is not available
                     // Note: we intentionally wrap the call to erase an exception when user cancels the read card.
                     IFinSecurityMedia aFinSecurityMedia = null;
                     // Any exception from reading SecurityMedia leaves aFinSecurityMedia null, so
                     // key change simply stays disabled and the menu still opens.
                     try
                     {
                       aFinSecurityMedia = fintsContact.SecurityMedia;
                     }
                     catch
                     {
                     }

                     // Only if customer supports key change we enable the UI
                     if (aFinSecurityMedia != null && aFinSecurityMedia.Capabilities.HasFlag(FinSecurityMediaCapabilities.KeyChangeAuthentication) == true)
                     {
                        m_aKeyChangeMenuItem.Enabled = true;
                     }

                     // Only on security procedure versions 1, 2 and 5 we enable the UI
                     if (fintsContact.SecurityProcVersion == 1 || fintsContact.SecurityProcVersion == 2 || fintsContact.SecurityProcVersion == 5)
                     {
                        // Example: a synchronised RSA contact on security procedure version 3 or 4
                        // keeps the profile change item disabled; versions 1, 2 and 5 enable it.
                        m_aProfileChangeMenuItem.Enabled = true;
                     }
                  }
               }
            }

            else if (aContact is OnlineContactEbics)
            {
               // Get the ebicsContact associated with this contact.
               var ebicsContact = ((OnlineContactEbics)aContact).EbicsContact;

               // Allow to internalize ebics key file
               if (ebicsContact.SecurityMediumType == EbicsSecurityMediumType.KeyFile)
               {
                  // EBICS key files can be internalized just like FinTS key files.
                  m_aInternalizeKeyFileMenuItem.Enabled = true;
               }

               // Allow to externalize ebics key file
               if (ebicsContact.SecurityMediumType == EbicsSecurityMediumType.USBMemory ||
                  ebicsContact.SecurityMediumType == EbicsSecurityMediumType.KeyFile)
               {
                  // For EBICS, USB memory takes the place that the smart card has in the FinTS
                  // branch for externalizing.
                  m_aExternalizeKeyFileMenuItem.Enabled = true;
               }
            }
         }
      }

      /// <summary>
      /// The menu and F2 open the contact form with EditNoTab, while double-click or Enter opens it
      /// with EditFocusTab.
      /// </summary>
      private void EditContactMenuItem_Click(object sender, EventArgs e)
      {
         _EditSelectedContact(FormMode.EditNoTab);
      }

      private void DeleteContactMenuItem_Click(object sender, EventArgs e)
      {
         _DeleteSelectedContact();
      }

      /// <summary>
      /// The selection is read again at click time and a null contact is ignored, so a click never
      /// acts on a stale or missing row.
      /// </summary>
      private void SyncContactMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _SyncContact(aContact);
         }
      }

      private void InitContactMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         // CanInitialize is checked again here as well as when the menu opened.
         if (aContact != null && aContact.CanInitialize)
         {
            _InitContact(aContact);
         }
      }

      private void ChangePinMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _ChangePin(aContact);
         }
      }

      private void TanListEnableMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _TanListEnable(aContact);
         }
      }

      private void RevokePinBlockMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _RevokePinBlock(aContact);
         }
      }

      private void TanGeneratorSyncMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _TanGeneratorSync(aContact);
         }
      }

      private void CreateContactIniLetterMenuItem_Click(object sender, EventArgs e)
      {
         // Create a letter based on single contact's data

         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            MainForm.ShowIniLetter(aContact);
         }
      }

      /// <summary>
      /// Passes the selected contact to _RequestBankKeys, which ignores contacts that are not
      /// FinTS.
      /// </summary>
      private void RequestBankKeysMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _RequestBankKeys(aContact);
         }
      }

      /// <summary>
      /// Passes the selected contact to _SubmitUserKeys, which ignores contacts that are not FinTS.
      /// </summary>
      private void SubmitUserKeysMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _SubmitUserKeys(aContact);
         }
      }

      private void InternalizeKeyFileMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         // Checks the contact's own protocol-neutral media type again, in addition to the
         // protocol-specific check that enabled the menu item.
         if (aContact != null && aContact.SecurityMediaType == OnlineContactSecurityMediaType.KeyFile)
         {
            _InternalizeKeyFile(aContact);
         }
      }

      private void ExternalizeKeyFileMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            // Only smart-card or key-file contacts are passed on; other media types are ignored
            // here.
            if (aContact.SecurityMediaType == OnlineContactSecurityMediaType.SmartCard ||
               aContact.SecurityMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
               _ExternalizeKeyFile(aContact);
            }
         }
      }

      private void KeyChangeMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _KeyChange(aContact);
         }
      }

      private void ProfileChangeMenuItem_Click(object sender, EventArgs e)
      {
         OnlineContact aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _ProfileChange(aContact);
         }
      }

      /// <summary>
      /// ItemActivate fires on double-click or Enter, depending on the list's activation setting.
      /// </summary>
      private void ListView_ItemActivate(object sender, EventArgs e)
      {
         _EditSelectedContact(FormMode.EditFocusTab);
      }

      private void ListView_KeyDown(object sender, KeyEventArgs e)
      {
         // Delete and F2 are marked handled so the list does not process these keys any further.
         if (e.KeyCode == Keys.Delete)
         {
            _DeleteSelectedContact();
            e.Handled = true;
         }
         else if (e.KeyCode == Keys.F2)
         {
            _EditSelectedContact(FormMode.EditNoTab);
            e.Handled = true;
         }
      }

      private void NewFinTSMenuItem_Click(object sender, EventArgs e)
      {
         _NewFinTS();
      }

      private void NewEbicsMenuItem_Click(object sender, EventArgs e)
      {
         _NewEbics();
      }

      private void LegacyNewFinContactMenuItem_Click(object sender, EventArgs e)
      {
         bool bCanceled = false;
         // The wizard can return a contact even when bCanceled is true; such a contact is not
         // synced but still causes a refresh.
         OnlineContact aContact = m_aAdminFinTS.NewContactWizard(MainForm, out bCanceled);
         if (aContact != null && !bCanceled)
         {
            MainForm.OnlineBanking.SyncContact(aContact, null, null);
         }
         if (aContact != null)
         {
            RefreshView();
         }
      }

      private void LegacyNewEbicsContactMenuItem_Click(object sender, EventArgs e)
      {
         // A null result means the wizard produced no contact, so there is nothing to show.
         OnlineContact aContact = _LegacyEbicsNewContactWizard(MainForm, Txt.Get("ViewContacts_NewEbicsCaption"));
         if (aContact != null)
         {
            RefreshView();
         }
      }

      private void FinAdminMenuItem_Click(object sender, EventArgs e)
      {
         m_aAdminFinTS.ShowAdmin(MainForm);
         RefreshView();
      }

      private void EbicsAdminMenuItem_Click(object sender, EventArgs e)
      {
         // The EBICS admin dialog is guarded by the same EBICS license check that _NewEbics uses.
         if (ModelLicense.Singleton.HasEBICS == false)
         {
            Txt.ShowInfo("ViewContacts_NoEbicsLicense");
            return;
         }
         _LegacyEbicsShowAdmin(MainForm);
         RefreshView();
      }

      private void TestScriptMenuItem_Click(object sender, EventArgs e)
      {
         // Starts the online banking test run from the hidden menu.
         MainForm.OnlineBanking.Test();
      }

      private void _UpdateListView(OnlineContact aSelectedContact)
      {
         // Stays -1 unless the wanted contact is found, and then no scrolling happens.
         int nIndex = -1;
         // BeginUpdate/EndUpdate suppress repainting while the list is cleared and rebuilt,
         // avoiding flicker.
         m_aListView.BeginUpdate();
            m_aListView.Items.Clear();

            // Fill list with details of visible contacts
            foreach (var aContact in m_aContacts.GetVisibleContacts())
            {
               ListViewItem aItem = new ListViewItem();
               aItem.Tag = aContact;
               aItem.Font = Theme.ControlBoldFont;
               // Turning off the item style for subitems makes the bold font apply only to the
               // name column; the other columns keep the list's normal font.
               aItem.UseItemStyleForSubItems = false;
               aItem.ImageKey = aContact.SecurityMediaIconName;
               aItem.Text = aContact.ContactName;
               aItem.SubItems.Add(aContact.BankCode);
               aItem.SubItems.Add(aContact.UserID);
               // The fourth column has an empty header and shows the protocol label.
               aItem.SubItems.Add(_GetProtocolText(aContact));
               m_aListView.Items.Add(aItem);

               // Select edited item and remember its index
               if (aContact == aSelectedContact)
               {
                  // Matching is by reference, so only the same contact object is reselected; with
                  // null no row matches.
                  aItem.Selected = true;
                  nIndex = m_aListView.Items.Count - 1;
               }
            }
         m_aListView.EndUpdate();

         // Make newly selected item visible
         if (nIndex >= 0)
         {
            // Scrolling is done after EndUpdate so the list has its final layout.
            m_aListView.EnsureVisible(nIndex);
         }
      }

      private static string _GetProtocolText(OnlineContact aContact)
      {
         string sDelivery = "";
         // Any protocol without its own case, FinTS for example, is labelled "HBCI".
         switch (aContact.Protocol)
         {
            case OnlineContactProtocol.EBICS:
               sDelivery = "EBICS";
               break;

            case OnlineContactProtocol.PAYPAL:
               sDelivery = "PayPal";
               break;

            case OnlineContactProtocol.XS2A:
               sDelivery = "XS2A";
               break;

            default:
               sDelivery = "HBCI";
               break;
         }
         return sDelivery;
      }

      private OnlineContact _GetSelectedContact()
      {
         OnlineContact aContact = null;

         var aItems = m_aListView.SelectedItems;
         // MultiSelect is false, so Count is 0 or 1; with 0 the method returns null.
         if (aItems.Count == 1)
         {
            // The cast relies on every row's Tag having been set to its contact in
            // _UpdateListView.
            aContact = (OnlineContact)(aItems[0].Tag);
         }

         return aContact;
      }

      private void _EditSelectedContact(FormMode nFormMode)
      {
         var aContact = _GetSelectedContact();

         if (aContact != null)
         {
            // The contact form is shown through the payments controller together with the online
            // banking service and the chosen tab mode.
            MainForm.Payments.ShowContact(aContact, MainForm.OnlineBanking, nFormMode);
         }
      }

      private void _DeleteSelectedContact()
      {
         var aContact = _GetSelectedContact();
         if (aContact != null)
         {
            _DeleteContact(aContact);
         }
      }

      private void _DeleteContact(OnlineContact aContact)
      {
         // Deletion is handed to the payments controller; the list is updated through the model's
         // Changed event, not here.
         MainForm.Payments.DeleteContact(aContact, null);
      }

      private void _SyncContact(OnlineContact aContact)
      {
         // Synchronises the contact with the bank with no extra options, in the same way as after
         // the legacy FinTS wizard.
         MainForm.OnlineBanking.SyncContact(aContact, null, null);
      }

      private void _InitContact(OnlineContact aContact)
      {
         // Only reached when CanInitialize was true at click time.
         MainForm.OnlineBanking.Initialize(aContact);
      }

      private void _ChangePin(OnlineContact aContact)
      {
         // Clear old pin from memory
         aContact.ClearPin();

         // Create new pin
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            // A plain PIN contact changes its online PIN at the bank; any other media type, e.g. a
            // smart card, changes the PIN of the media instead.
            if (aFinTSContact.FinContact.SecurityMediaType == FinSecurityMediaType.Pin)
            {
               m_aAdminFinTS.ChangeOnlinePin(MainForm, aFinTSContact);
               return;
            }
            else
            {
               m_aAdminFinTS.ChangeMediaPin(MainForm, aFinTSContact);
               return;
            }
         }

         OnlineContactEbics aEbicsContact = aContact as OnlineContactEbics;
         if (aEbicsContact != null)
         {
            // The caption reuses the menu item text, which may hold the contact's own
            // PinChangeText set when the menu opened.
            _LegacyEbicsChangePassword(MainForm,
               m_aChangePinMenuItem.Text, // same as for FinTS,
               aEbicsContact);
            return;
         }
      }

      //--- FinTS security ---

      private void _TanListEnable(OnlineContact aContact)
      {
         // Contacts that are not FinTS are ignored without a message; the two PIN and TAN helpers
         // below follow the same pattern.
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.TanListEnable(MainForm, aFinTSContact);
         }
      }

      private void _RevokePinBlock(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.RevokePinBlock(MainForm, aFinTSContact);
         }
      }

      private void _TanGeneratorSync(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.TanGeneratorSync(MainForm, aFinTSContact);
         }
      }

      //--- FinTS key change client ---

      private void _RequestBankKeys(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.RequestBankKeys(MainForm, aFinTSContact);
         }
      }

      private void _SubmitUserKeys(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.SubmitUserKeys(MainForm, aFinTSContact);
         }
      }

      //--- FinTS & EBICS security common procedures ---

      private void _InternalizeKeyFile(OnlineContact aContact)
      {
         // The user must confirm the warning; a false answer cancels before anything changes.
         if (Txt.ShowWarning("ViewContacts_InternalizeKeyFileInfo") == false)
         {
            return;
         }

         if (aContact is OnlineContactFinTS)
         {
            OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
            m_aAdminFinTS.InternalizeKeyFile(MainForm, aFinTSContact);
         }

         else if (aContact is OnlineContactEbics)
         {
            var aEbicsContact = aContact as OnlineContactEbics;
            aEbicsContact.EbicsContact.InternalizeKeyFile(MainForm);
         }

         // The refresh runs after either protocol path so the changed security media icon is
         // shown.
         RefreshView();
      }

      private void _ExternalizeKeyFile(OnlineContact aContact)
      {
         // Externalizing is handled by the main form for both protocols.
         MainForm.ExternalizeKeyFile(aContact);
      }

      private void _KeyChange(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            // Only reached when the menu allowed it, that is, for a synchronised RSA contact whose
            // media supports key change authentication.
            m_aAdminFinTS.KeyChange(MainForm, aFinTSContact);
         }
      }

      private void _ProfileChange(OnlineContact aContact)
      {
         OnlineContactFinTS aFinTSContact = aContact as OnlineContactFinTS;
         if (aFinTSContact != null)
         {
            m_aAdminFinTS.ProfileChange(MainForm, aFinTSContact);
            // Refreshes after the profile change so the row shows the contact's new state.
            RefreshView();
         }
      }

      //--- FinTS : EBICS wizards ---

      private void _NewFinTS()
      {
         // Enforce license if we already have a contact with bank code
         if (m_aContacts.BankCodeCount > 0)
         {
            // The first contact is always allowed; once BankCodeCount is 1 or more, another new
            // contact needs the multi-bank license.
            if (ModelLicense.Singleton.HasMultiBank == false)
            {
               Txt.ShowInfo("ViewContacts_NoMultiBankLicense");
               return;
            }
         }
         MainForm.NewFinWizard();
      }

      private void _NewEbics()
      {
         // Enforce license if we already have a contact with bank code
         if (m_aContacts.BankCodeCount > 0)
         {
            if (ModelLicense.Singleton.HasMultiBank == false)
            {
               Txt.ShowInfo("ViewContacts_NoMultiBankLicense");
               return;
            }
         }
         // EBICS is a premium feature
         if (ModelLicense.Singleton.HasEBICS == false)
         {
            Txt.ShowInfo("ViewContacts_NoEbicsLicense");
            return;
         }
         MainForm.NewEbicsWizard();
      }

      //--- EBICS wizards ---

      private OnlineContactEbics _LegacyEbicsNewContactWizard(Form aParentForm, string sCaption)
      {
         // The wizard works on the EBICS factory's contact folder, the same folder the EBICS admin
         // dialog uses.
         var aWizard = new EbicsWizard(m_aContacts.FactoryEBICS.ContactFolder);

         // Trace EBICS key generation
         EbicsContact aEbicsContact = null;
         // Trace output written during key generation is captured in memory by a listener added
         // only for the duration of the wizard.
         StringWriter aTraceWriter = new StringWriter();
         TextWriterTraceListener aTraceListener = new TextWriterTraceListener(aTraceWriter);
         Trace.Listeners.Add(aTraceListener);
         try
         {
            aEbicsContact = aWizard.NewContact(aParentForm, aParentForm.Icon, sCaption);
         }
         finally
         {
            // The finally block always removes the listener and saves the trace, even when the
            // wizard throws, so the capture never outlives this call.
            Trace.Flush();
            Trace.Listeners.Remove(aTraceListener);
            // The captured text is stored in the model's trace log with the current time under a
            // localized title.
            Model.Traces.SaveTrace(DateTime.Now, Txt.Get("OnlineContactFactoryEbics_NewContactTrace"), aTraceWriter.ToString());
            aTraceListener.Dispose();
            aTraceWriter.Dispose();
         }

         // Create new contact
         if (aEbicsContact == null)
         {
            // A null contact from the wizard means it ended without a result; nothing is added to
            // the model.
            return null;
         }
         var aContact = m_aContacts.FactoryEBICS.NewContact(aEbicsContact);
         // The new contact is added to the model only after the factory has wrapped it in an
         // OnlineContactEbics.
         m_aContacts.AddContact(aContact);
         return aContact;
      }

      private void _LegacyEbicsChangePassword(Form aParentForm, string sCaption, OnlineContactEbics aContactEbics)
      {
         // The form is disposed right after its ChangePassword call returns.
         var aForm = new EbicsChangePasswordForm(sCaption, true);
         aForm.ChangePassword(aParentForm, aContactEbics.EbicsContact);
         aForm.Dispose();
      }

      private void _LegacyEbicsShowAdmin(Form aParentForm)
      {
         // The admin dialog works on the same EBICS contact folder as the wizard and is disposed
         // after it closes.
         var aForm = new EbicsAdminForm(m_aContacts.FactoryEBICS.ContactFolder);
         aForm.ShowDialog(aParentForm);
         aForm.Dispose();
         // The contacts model is reloaded after the dialog closes; EbicsAdminMenuItem_Click then
         // refreshes the list as well.
         Model.Contacts.Refresh();
      }
   }
}
