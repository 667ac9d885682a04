/*
 * Shows the EBICS contacts of one contact folder in a list and runs administrative actions on them
 * from toolbar buttons, a context menu, keys and a "new contact" area. The constructor builds
 * every control and wires the handlers, and OnLoad triggers the first load through
 * _LoadAllContacts. Every load stores its result in m_vContacts, and _UpdateListView rebuilds the
 * list from that cache, with each row's Tag holding its contact. Add, update and remove all end in
 * _Refresh, so the list always reflects a fresh load and reselects a contact by its Guid. Editing
 * reloads first, then swaps the contact's ContactFolder for a DetectIfDirty recorder so that
 * changes are written back only when the dialog confirms them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Galvira.EBICS.Admin
{
    using System.Threading.Tasks;
    using Galvira.Win32;
    using Galvira.EBICS;

    /// <summary>
    /// EBICS Administration Form
    /// </summary>
    public class EbicsAdminForm : Form
    {
        /// <summary>
        /// Lower bounds used only by ContextMenu_Opening to decide whether the key upgrade item is
        /// enabled; the three version enums are cast to int and compared against these values, and
        /// each of the three user public keys must have at least MinKeyBitLength modulus bits.
        /// </summary>
        private const int MinAuthenticationVersion = 512;
        private const int MinEncryptionVersion = 131072;
        private const int MinSignatureVersion = 4;
        private const int MinKeyBitLength = 2048;

        /// <summary>
        /// Folder the form loads from and writes to; it is also put back as each edited contact's
        /// ContactFolder once the edit dialog closes.
        /// </summary>
        private readonly IEbicsContactFolder m_aContactFolder;
        /// <summary>
        /// Cache of the last loaded contacts; it stays null until the first load callback runs,
        /// after which it is never null because the callback substitutes an empty array. The
        /// wizards and the contact form receive this array, and the list view is rebuilt from it.
        /// </summary>
        private EbicsContact[] m_vContacts = null;

        /// <summary>
        /// Shared context menu of the list view; the Enabled state of its items is recomputed each
        /// time it opens.
        /// </summary>
        private ContextMenuStrip m_aContextMenu;
            private ToolStripMenuItem m_aEditMenuItem;
            private ToolStripMenuItem m_aDeleteMenuItem;
            private ToolStripMenuItem m_aChangePasswordMenuItem;
            private ToolStripMenuItem m_aExportContactMenuItem;
            private ToolStripMenuItem m_aCreateIniLetterMenuItem;
            private ToolStripMenuItem m_aInitUserKeyMenuItem;
            private ToolStripMenuItem m_aInitSystemKeysMenuItem;
            private ToolStripMenuItem m_aInitBankKeysMenuItem;
            private ToolStripMenuItem m_aInternalizeKeysMenuItem;
            private ToolStripMenuItem m_aKeyBlockMenuItem;
            private ToolStripMenuItem m_aKeyChangeMenuItem;
            private ToolStripMenuItem m_aKeyUpgradeMenuItem;
            private ToolStripMenuItem m_aProtocolMenuItem;
        private ImageList m_aImageList;
        /// <summary>
        /// Index order must match the values returned by _GetStateIconIndex: 0 is Ready, 1 is
        /// Initialized, 2 is anything else.
        /// </summary>
        private ImageList m_aStateImageList;
        private ToolTip m_aToolTip;

        private Label m_aHeadingLabel;
        private Button m_aReloadButton;
        private Button m_aImportButton;
        private Button m_aImportKeysButton;
        private Button m_aFolderButton;
        private ListView m_aContactsListView;
        private Panel m_aCommandPanel;
        private PictureBox m_aNewContactPictureBox;
        private LinkLabel m_aNewContactLinkLabel;
        private Label m_aNewContactBodyText;

        /// <summary>
        /// Initializes a new instance of the <see cref="EbicsAdminForm"/> class.
        /// </summary>
        public EbicsAdminForm(IEbicsContactFolder aContactFolder, bool fAllowChangeContactFolder)
        {
            // Throws when no folder is given, because every load, add, update and remove goes
            // through this field.
            if (aContactFolder == null) throw new ArgumentNullException(nameof(aContactFolder));
            m_aContactFolder = aContactFolder;

            m_aContextMenu = new ContextMenuStrip();
                m_aEditMenuItem = new ToolStripMenuItem();
                m_aDeleteMenuItem = new ToolStripMenuItem();
                m_aChangePasswordMenuItem = new ToolStripMenuItem();
                m_aExportContactMenuItem = new ToolStripMenuItem();
                m_aCreateIniLetterMenuItem = new ToolStripMenuItem();
                m_aInitUserKeyMenuItem = new ToolStripMenuItem();
                m_aInitSystemKeysMenuItem = new ToolStripMenuItem();
                m_aInitBankKeysMenuItem = new ToolStripMenuItem();
                m_aInternalizeKeysMenuItem = new ToolStripMenuItem();
                m_aKeyBlockMenuItem = new ToolStripMenuItem();
                m_aKeyChangeMenuItem = new ToolStripMenuItem();
                m_aKeyUpgradeMenuItem = new ToolStripMenuItem();
                m_aProtocolMenuItem = new ToolStripMenuItem();
            m_aImageList = new ImageList();
            m_aStateImageList = new ImageList();
            m_aToolTip = new ToolTip();

            m_aHeadingLabel = new Label();
            m_aContactsListView = new ListView();
            m_aCommandPanel = new Panel();
            m_aNewContactPictureBox = new PictureBox();
            m_aNewContactLinkLabel = new LinkLabel();
            m_aNewContactBodyText = new Label();
            // Layout is suspended while bounds and parents are set, and resumed at the end of the
            // constructor without forcing an immediate layout pass.
            m_aCommandPanel.SuspendLayout();
            SuspendLayout();

            // Every pixel coordinate below is written for 96 DPI and scaled by the form to the
            // actual DPI.
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96, 96);

            m_aEditMenuItem.Text = Txt.Get("Edit");
            m_aDeleteMenuItem.Text = Txt.Get("Delete");
            m_aChangePasswordMenuItem.Text = Txt.Get("EbicsAdminForm_ChangePasswordMenuItem");
            m_aExportContactMenuItem.Text = Txt.Get("EbicsAdminForm_ExportContactMenuItem");
            m_aCreateIniLetterMenuItem.Text = Txt.Get("EbicsAdminForm_CreateIniLetterMenuItem");
            m_aInitUserKeyMenuItem.Text = Txt.Get("EbicsAdminForm_InitUserKeyMenuItem");
            m_aInitSystemKeysMenuItem.Text = Txt.Get("EbicsAdminForm_InitSystemKeysMenuItem");
            m_aInitBankKeysMenuItem.Text = Txt.Get("EbicsAdminForm_InitBankKeysMenuItem");
            m_aInternalizeKeysMenuItem.Text = Txt.Get("EbicsAdminForm_InternalizeKeysMenuItem");
            m_aKeyBlockMenuItem.Text = Txt.Get("EbicsAdminForm_KeyBlockMenuItem");
            m_aKeyChangeMenuItem.Text = Txt.Get("EbicsAdminForm_KeyChangeMenuItem");
            m_aKeyUpgradeMenuItem.Text = Txt.Get("EbicsAdminForm_KeyUpgradeMenuItem");
            m_aProtocolMenuItem.Text = Txt.Get("EbicsAdminForm_ProtocolMenuItem");
            {
                m_aContextMenu.Items.Add(m_aEditMenuItem);
                m_aContextMenu.Items.Add(m_aDeleteMenuItem);
                m_aContextMenu.Items.Add(m_aChangePasswordMenuItem);
                m_aContextMenu.Items.Add(new ToolStripSeparator());
                m_aContextMenu.Items.Add(m_aExportContactMenuItem);
                m_aContextMenu.Items.Add(new ToolStripSeparator());
                m_aContextMenu.Items.Add(m_aCreateIniLetterMenuItem);
                m_aContextMenu.Items.Add(m_aInitUserKeyMenuItem);
                m_aContextMenu.Items.Add(m_aInitSystemKeysMenuItem);
                m_aContextMenu.Items.Add(m_aInitBankKeysMenuItem);
                m_aContextMenu.Items.Add(m_aInternalizeKeysMenuItem);
                m_aContextMenu.Items.Add(new ToolStripSeparator());
                m_aContextMenu.Items.Add(m_aKeyBlockMenuItem);
                m_aContextMenu.Items.Add(m_aKeyChangeMenuItem);
                m_aContextMenu.Items.Add(m_aKeyUpgradeMenuItem);
                m_aContextMenu.Items.Add(new ToolStripSeparator());
                m_aContextMenu.Items.Add(m_aProtocolMenuItem);
            }

            m_aImageList.ColorDepth = ColorDepth.Depth32Bit;
            m_aImageList.ImageSize = Resources.MediumIconSize;
            m_aImageList.Images.Add(Resources.LoadMediumIcon(this, "KeyFile.ico")); // 0 = EbicsSecurityMediumType.File
            m_aImageList.Images.Add(Resources.LoadMediumIcon(this, "SmartCard.ico")); // 1 = EbicsSecurityMediumType.SmartCard
            m_aImageList.Images.Add(Resources.LoadMediumIcon(this, "Password.ico")); // 2 = EbicsSecurityMediumType.Void

            m_aStateImageList.ColorDepth = ColorDepth.Depth32Bit;
            m_aStateImageList.ImageSize = Resources.SmallIconSize;
            m_aStateImageList.Images.Add(Resources.LoadSmallIcon(this, "Success.ico")); // 0 = Ready
            m_aStateImageList.Images.Add(Resources.LoadSmallIcon(this, "Warning.ico")); // 1 = Initialized
            m_aStateImageList.Images.Add(Resources.LoadSmallIcon(this, "Critical.ico")); // 2 = New or key file missing

            // Converted to a Bitmap because the picture box needs an Image, not an Icon.
            Image imgBullet = Resources.LoadMediumIcon(this, "Bullet.ico").ToBitmap();

            Text = Txt.Get("EbicsAdminForm_Caption");
            Icon = Resources.LoadIcon(this, "EbicsAdmin.ico");

            Font = Theme.FormFont;
            BackColor = Theme.FormFillColor;
            ForeColor = Theme.FormTextColor;

            // MinimumSize takes the full window size that results from this client size, so the
            // form cannot shrink below its initial layout.
            ClientSize = new Size(600, 390);
            MinimumSize = Size;

            // Layout cursor: y is the top of the heading row, and nToolButtonRight is the right
            // edge of the next tool button, here 600 - 16 = 584; _AcNew moves it left for each
            // button.
            int y = 16;
            int nToolButtonRight = 600 - 16;

            {
                m_aHeadingLabel.Font = Theme.HeadingTextFont;
                m_aHeadingLabel.ForeColor = Theme.HeadingTextColor;
                m_aHeadingLabel.FlatStyle = FlatStyle.System;
                m_aHeadingLabel.Text = Txt.Get("EbicsAdminForm_Heading");
                m_aHeadingLabel.TextAlign = ContentAlignment.MiddleLeft;
                m_aHeadingLabel.Bounds = new Rectangle(16, y, 480, 24);
                m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            }
            m_aHeadingLabel.Parent = this;

            // The folder button is created first, so it sits rightmost. Trace with the folder
            // button: Folder at x 560, Import at 528, Import keys at 496 and Reload at 464.
            // Without it, Import moves to 560, Import keys to 528 and Reload to 496.
            if (fAllowChangeContactFolder)
            {
                m_aFolderButton = _AcNew("FolderOpen.ico", Txt.Get("EbicsAdminForm_FolderButton"), ref nToolButtonRight, ref y);
                m_aFolderButton.Click += FolderButton_Click;
            }
            m_aImportButton = _AcNew("Install.ico", Txt.Get("EbicsAdminForm_ImportButton"), ref nToolButtonRight, ref y);
            m_aImportButton.Click += ImportButton_Click;
            m_aImportKeysButton = _AcNew("Install.ico", Txt.Get("EbicsAdminForm_ImportKeysButton"), ref nToolButtonRight, ref y);
            m_aImportKeysButton.Click += ImportKeysButton_Click;
            m_aReloadButton = _AcNew("Reload.ico", Txt.Get("EbicsAdminForm_ReloadButton"), ref nToolButtonRight, ref y);
            m_aReloadButton.Click += ReloadButton_Click;

            m_aReloadButton.Parent = this;
            m_aImportButton.Parent = this;
            m_aImportKeysButton.Parent = this;
            if (m_aFolderButton != null)
            {
                m_aFolderButton.Parent = this;
            }

            // Moves below the 24-pixel heading row plus a gap, giving y = 48 for the list.
            y += 32; // space for label and buttons
            {
                {
                    m_aContactsListView.Font = Theme.FormFont;
                    m_aContactsListView.ForeColor = Theme.ControlForeColor;
                    m_aContactsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                    m_aContactsListView.BorderStyle = BorderStyle.FixedSingle;
                    m_aContactsListView.View = View.Details;
                    // Multiple selection serves Delete; every other action calls
                    // _GetSelectedContact, which yields a contact only when exactly one row is
                    // selected.
                    m_aContactsListView.MultiSelect = true;
                    m_aContactsListView.FullRowSelect = true;
                    // Ascending sort orders rows by their item text, which is the contact's
                    // ToString, so row order is not the order of m_vContacts.
                    m_aContactsListView.Sorting = SortOrder.Ascending;
                    m_aContactsListView.ContextMenuStrip = m_aContextMenu;
                    m_aContactsListView.StateImageList = m_aStateImageList;
                    // Height 390 - 48 - 16 - 72 = 254 leaves a 16-pixel margin above the 72-pixel
                    // command panel at the bottom.
                    m_aContactsListView.Bounds = new Rectangle(16, y, 568, 390 - y - 16 - 72);
                    m_aContactsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    {
                        // Column widths are logical pixels converted to device units so they scale
                        // with the DPI.
                        m_aContactsListView.Columns.Add(Txt.Get("EbicsAdminForm_ContactNameColumn"), m_aContactsListView.LogicalToDeviceUnits(256), HorizontalAlignment.Left);
                        m_aContactsListView.Columns.Add(Txt.Get("EbicsAdminForm_HostColumn"), m_aContactsListView.LogicalToDeviceUnits(80), HorizontalAlignment.Left);
                        m_aContactsListView.Columns.Add(Txt.Get("EbicsAdminForm_UserColumn"), m_aContactsListView.LogicalToDeviceUnits(80), HorizontalAlignment.Left);
                        m_aContactsListView.Columns.Add(Txt.Get("EbicsAdminForm_PartnerColumn"), m_aContactsListView.LogicalToDeviceUnits(80), HorizontalAlignment.Left);
                        m_aContactsListView.Columns.Add(Txt.Get("EbicsAdminForm_AuthLevelColumn"), m_aContactsListView.LogicalToDeviceUnits(24), HorizontalAlignment.Center);
                    }
                }
                m_aCommandPanel.BackColor = Theme.CommandAreaFillColor;
                // Docking to the bottom overrides the given bounds horizontally; the bounds mainly
                // fix the 72-pixel height.
                m_aCommandPanel.Bounds = new Rectangle(0, 390 - 72, 600, 72);
                m_aCommandPanel.Dock = DockStyle.Bottom;
                {
                    m_aNewContactPictureBox.BackColor = Color.Transparent;
                    m_aNewContactPictureBox.Cursor = Cursors.Hand;
                    m_aNewContactPictureBox.Image = imgBullet;
                    m_aNewContactPictureBox.Bounds = new Rectangle(16, 16, 32, 56);
                    {
                        m_aNewContactLinkLabel.Font = Theme.HeadingTextFont;
                        m_aNewContactLinkLabel.ForeColor = Theme.HeadingTextColor;
                        m_aNewContactLinkLabel.BackColor = Color.Transparent;
                        m_aNewContactLinkLabel.LinkColor = Theme.HeadingTextColor;
                        m_aNewContactLinkLabel.VisitedLinkColor = Theme.HeadingTextColor;
                        m_aNewContactLinkLabel.ActiveLinkColor = Theme.HeadingTextColor;
                        m_aNewContactLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
                        m_aNewContactLinkLabel.Text = Txt.Get("EbicsAdminForm_NewContactLink");
                        m_aNewContactLinkLabel.Bounds = new Rectangle(48, 16, 472, 24);
                        m_aNewContactLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    }
                    {
                        m_aNewContactBodyText.Font = Theme.BodyTextFont;
                        m_aNewContactBodyText.ForeColor = Theme.BodyTextColor;
                        m_aNewContactBodyText.FlatStyle = FlatStyle.System;
                        m_aNewContactBodyText.Cursor = Cursors.Hand;
                        m_aNewContactBodyText.Text = Txt.Get("EbicsAdminForm_NewContactBodyText");
                        m_aNewContactBodyText.Bounds = new Rectangle(52, 40, 468, 16);
                        m_aNewContactBodyText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    }
                }
            }

            m_aContactsListView.Parent = this;
            m_aCommandPanel.Parent = this;
            // The picture box, link and body text are children of the command panel, so their
            // bounds are relative to the panel.
            m_aNewContactPictureBox.Parent = m_aCommandPanel;
            m_aNewContactLinkLabel.Parent = m_aCommandPanel;
            m_aNewContactBodyText.Parent = m_aCommandPanel;

            m_aCommandPanel.ResumeLayout(false);
            ResumeLayout(false);

            // Event handlers are attached only after the controls are fully laid out.
            m_aContactsListView.ItemActivate += ContactsListView_ItemActivate;
            m_aContactsListView.KeyDown += ContactsListView_KeyDown;

            m_aContextMenu.Opening += ContextMenu_Opening;
            m_aEditMenuItem.Click += EditMenuItem_Click;
            m_aDeleteMenuItem.Click += DeleteMenuItem_Click;
            m_aChangePasswordMenuItem.Click += ChangePasswordMenuItem_Click;
            m_aExportContactMenuItem.Click += ExportContactMenuItem_Click;
            m_aCreateIniLetterMenuItem.Click += CreateIniLetterMenuItem_Click;
            m_aInitUserKeyMenuItem.Click += InitUserKeyMenuItem_Click;
            m_aInitSystemKeysMenuItem.Click += InitSystemKeysMenuItem_Click;
            m_aInitBankKeysMenuItem.Click += InitBankKeysMenuItem_Click;
            m_aInternalizeKeysMenuItem.Click += InternalizeKeysMenuItem_Click;
            m_aKeyBlockMenuItem.Click += KeyBlockMenuItem_Click;
            m_aKeyChangeMenuItem.Click += KeyChangeMenuItem_Click;
            m_aKeyUpgradeMenuItem.Click += KeyUpgradeMenuItem_Click;
            m_aProtocolMenuItem.Click += ProtocolMenuItem_Click;

            m_aNewContactPictureBox.Click += NewContactPictureBox_Click;
            m_aNewContactLinkLabel.LinkClicked += NewContactLinkLabel_LinkClicked;
            m_aNewContactBodyText.Click += NewContactBodyText_Click;
        }

        /// <summary>
        /// True only when the folder implements the remote interface and reports itself as remote;
        /// this flag is passed to EbicsAdmin.ExecuteTask and decides whether removal runs off the
        /// UI thread.
        /// </summary>
        private bool IsRemoteFolder =>
            m_aContactFolder is IEbicsRemoteContactFolder aRemoteContactFolder && aRemoteContactFolder.IsRemote;

        private void ReloadButton_Click(object sender, EventArgs e)
        {
            _Refresh();
        }

        private void ImportButton_Click(object s, EventArgs e)
        {
            // After the user picks a file, _LoadContact shows any load error and returns null, in
            // which case nothing is added.
            OpenFileDialog aDialog = new OpenFileDialog();
            aDialog.Title = Txt.Get("EbicsAdminForm_ImportContactFileTitle");
            aDialog.Filter = Txt.Get("EbicsAdminForm_ContactFileFilter");
            if (aDialog.ShowDialog(this) == DialogResult.OK)
            {
                EbicsContact aContact = _LoadContact(aDialog.FileName);
                if (aContact != null) _AddContact(aContact);
            }
        }

        private void ImportKeysButton_Click(object s, EventArgs e)
        {
            // The wizard receives the current cache, and any contact it returns is stored through
            // _AddContact.
            EbicsWizard aWizard = new EbicsWizard(m_aContactFolder, m_vContacts, null);
            EbicsContact aContact = aWizard.ImportKeyFile(this, Icon, this.Text);
            if (aContact != null)
            {
                _AddContact(aContact);
            }
        }

        /// <summary>
        /// The folder panel is shown in a themed dialog, and the list is reloaded only when that
        /// dialog returns OK.
        /// </summary>
        private void FolderButton_Click(object sender, EventArgs e)
        {
            EbicsContactFolderPanel aPanel = new EbicsContactFolderPanel();
            ThemeForm aForm = new ThemeForm(aPanel);
            aForm.Text = this.Text;
            aForm.Icon = Icon;
            var d = aForm.ShowForm(this, null);
            if (d == DialogResult.OK)
            {
                _Refresh();
            }
        }

        private void ContactsListView_ItemActivate(object aSender, EventArgs e)
        {
            _EditSelectedContact();
        }

        private void ContactsListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selection after confirmation, F2 edits the single selected
            // contact and F5 reloads; only these keys are marked as handled.
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    _DeleteSelectedContacts();
                    e.Handled = true;
                    break;
                case Keys.F2:
                    _EditSelectedContact();
                    e.Handled = true;
                    break;
                case Keys.F5:
                    _Refresh();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Recomputes which menu items are enabled each time the menu opens, based on the single
        /// selected contact (if any) and the total selection count.
        /// </summary>
        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();

            bool fHasContact = aContact != null;
            // Delete uses the raw count, so it stays enabled for several rows while the
            // single-contact items are disabled.
            int nSelectedContactCount = m_aContactsListView.SelectedItems.Count;
            bool fIsReady = false;
            bool fUseKeyFile = false;
            bool fIsKeyFile = false;
            bool fKeyUpgradeNeeded = false;

            if (aContact != null)
            {
                fIsReady = (EbicsAdmin.GetContactState(aContact) == EbicsAdminContactState.Ready);
                // Any medium other than a smart card counts as key-file based; fIsKeyFile is the
                // narrower test for the File medium, which internalizing requires.
                fUseKeyFile = (aContact.SecurityMediumType != EbicsSecurityMediumType.SmartCard);
                fIsKeyFile = (aContact.SecurityMediumType == EbicsSecurityMediumType.File);
                // The upgrade check runs only for Ready contacts that do not use a smart card.
                // Example: a Ready file contact whose authentication public key has a 1024-bit
                // modulus gives 1024 < 2048, so Key upgrade is enabled even if every version meets
                // its minimum.
                if (fHasContact && fIsReady && fUseKeyFile)
                {
                    EbicsSecurity aSecurity = new EbicsSecurity(EbicsVersionConverter.GetDefaultSecurityCodes(EbicsVersion.H005, aContact.CountryCode));
                    fKeyUpgradeNeeded = (
                        (int)aContact.AuthenticationVersion < MinAuthenticationVersion ||
                        aContact.UserAuthenticationPubKey.ModulusBitLength < MinKeyBitLength ||
                        (int)aContact.EncryptionVersion < MinEncryptionVersion ||
                        aContact.UserEncryptionPubKey.ModulusBitLength < MinKeyBitLength ||
                        (int)aContact.SignatureVersion < MinSignatureVersion ||
                        aContact.UserSignaturePubKey.ModulusBitLength < MinKeyBitLength);
                }
            }

            m_aEditMenuItem.Enabled = (fHasContact);
            m_aDeleteMenuItem.Enabled = (nSelectedContactCount > 0);
            m_aChangePasswordMenuItem.Enabled = (fHasContact);
            m_aExportContactMenuItem.Enabled = (fHasContact);
            m_aCreateIniLetterMenuItem.Enabled = (fHasContact);
            m_aInitUserKeyMenuItem.Enabled = (fHasContact);
            m_aInitSystemKeysMenuItem.Enabled = (fHasContact);
            m_aInitBankKeysMenuItem.Enabled = (fHasContact);
            m_aInternalizeKeysMenuItem.Enabled = (fHasContact & fIsKeyFile);
            m_aKeyBlockMenuItem.Enabled = (fHasContact & fIsReady);
            m_aKeyChangeMenuItem.Enabled = (fHasContact & fIsReady & fUseKeyFile);
            // fKeyUpgradeNeeded already implies a single, ready, non-smart-card contact, so it is
            // used on its own.
            m_aKeyUpgradeMenuItem.Enabled = (fKeyUpgradeNeeded);
            m_aProtocolMenuItem.Enabled = (fHasContact & fIsReady);
        }

        private void EditMenuItem_Click(object sender, EventArgs e)
        {
            _EditSelectedContact();
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            _DeleteSelectedContacts();
        }

        /// <summary>
        /// This handler and the ones below re-read the selection and do nothing unless exactly one
        /// contact is selected.
        /// </summary>
        private void ChangePasswordMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsChangePasswordForm.ChangePassword(this, this.Text, aContact);
            }
        }

        private void ExportContactMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                SaveFileDialog aDialog = new SaveFileDialog();
                aDialog.Filter = Txt.Get("EbicsAdminForm_ContactFileFilter");
                // Proposes the contact name as the default file name with an .xml extension.
                aDialog.FileName = aContact.ContactName + ".xml";
                aDialog.DefaultExt = "xml";
                if (aDialog.ShowDialog(this) == DialogResult.OK)
                {
                    aContact.Save(aDialog.FileName);
                }
            }
        }

        private void CreateIniLetterMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.GenerateUserKeysIniLetter(aContact);
            }
        }

        private void InitUserKeyMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.SendUserKey(this, aContact);
            }
        }

        private void InitSystemKeysMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.SendSystemKeys(this, aContact);
            }
        }

        private void InitBankKeysMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                // After the bank keys are synced, the list is rebuilt from the cache without
                // reloading, and the same contact is reselected by its Guid.
                EbicsAdmin.SyncBankKeys(this, aContact);
                _UpdateListView(aContact);
            }
        }

        private void InternalizeKeysMenuItem_Click(object sender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            // The medium is checked again here even though the menu item is disabled for other
            // media.
            if (aContact != null && aContact.SecurityMediumType == EbicsSecurityMediumType.File)
            {
                aContact.InternalizeKeyFile(this);
            }
        }

        private void KeyBlockMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.BlockKeys(this, aContact);
            }
        }

        private void KeyChangeMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.ChangeKeys(this, aContact);
            }
        }

        private void KeyUpgradeMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                EbicsAdmin.UpgradeKeys(this, aContact);
            }
        }

        private void ProtocolMenuItem_Click(object aSender, EventArgs e)
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                // DateTime.Today has a time of midnight, so the protocol request starts 14 days
                // before the start of the current day.
                DateTime aFrom = DateTime.Today.AddDays(-14.0);
                EbicsOrderPTK aOrder = new EbicsOrderPTK(aFrom);
                aContact.Send(this, aOrder);
                // A protocol window appears only when the order produced protocol text.
                if (aOrder.ProtocolText != null)
                {
                    EbicsProtocolForm.ShowProtocol(this, this.Text, aOrder.ProtocolText);
                }
            }
        }

        private void NewContactPictureBox_Click(object aSender, EventArgs e)
        {
            _NewContact();
        }

        private void NewContactLinkLabel_LinkClicked(object aSender, LinkLabelLinkClickedEventArgs e)
        {
            _NewContact();
        }

        private void NewContactBodyText_Click(object sender, EventArgs e)
        {
            _NewContact();
        }

        /// <summary>
        /// Raises the <see cref="E:Load" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The list is filled and focus is set inside the load callback, because m_vContacts is
            // not assigned until that callback runs.
            _LoadAllContacts(() =>
            {
                _UpdateListView();
                _SetFocus();
            });
        }

        /// <summary>
        /// Reads m_vContacts.Length, so it must run after a load callback. With no contacts, focus
        /// goes to the new-contact link; otherwise it goes to the list.
        /// </summary>
        private void _SetFocus()
        {
            if (m_vContacts.Length == 0)
            {
                m_aNewContactLinkLabel.Select();
            }
            else
            {
                m_aContactsListView.Select();
            }
        }

        /// <summary>
        /// Returns null for zero or several selected rows; the contact comes from the Tag set by
        /// _UpdateListViewItem.
        /// </summary>
        private EbicsContact _GetSelectedContact()
        {
            ListView.SelectedListViewItemCollection vSelection = m_aContactsListView.SelectedItems;
            if (vSelection.Count != 1)
                return null;
            else
            {
                return (EbicsContact)vSelection[0].Tag;
            }
        }

        private void _UpdateListView()
        {
            // Guid.Empty is passed so that no contact is intended for selection.
            _UpdateListView(Guid.Empty);
        }

        /// <summary>
        /// A null contact maps to Guid.Empty, which means no selection.
        /// </summary>
        private void _UpdateListView(EbicsContact aSelectContact)
        {
            Guid tSelectContactGuid = (aSelectContact != null) ? aSelectContact.ContactGuid : Guid.Empty;
            _UpdateListView(tSelectContactGuid);
        }

        /// <summary>
        /// Clears and rebuilds all rows from m_vContacts. Selection is matched by Guid rather than
        /// by reference because a reload produces new contact objects.
        /// </summary>
        private void _UpdateListView(Guid tSelectContactGuid)
        {
            m_aContactsListView.BeginUpdate();
            m_aContactsListView.Items.Clear();

            ListViewItem aSelectedItem = null;

            if (m_vContacts != null)
            {
                foreach (EbicsContact aContact in m_vContacts)
                {
                    ListViewItem aItem = new ListViewItem();
                    _UpdateListViewItem(aItem, aContact);
                    m_aContactsListView.Items.Add(aItem);

                    if (aContact.ContactGuid == tSelectContactGuid)
                    {
                        aItem.Selected = true;
                        aSelectedItem = aItem;
                    }
                }

                m_aContactsListView.EndUpdate();

                // Focus and scrolling happen after EndUpdate, when the sorted position of the
                // item, and so its Index, is final.
                if (aSelectedItem != null)
                {
                    m_aContactsListView.FocusedItem = aSelectedItem;
                    m_aContactsListView.EnsureVisible(aSelectedItem.Index);
                }
            }
        }

        private void _UpdateListViewItem(ListViewItem lvi, EbicsContact aContact)
        {
            // The text becomes both the first column and the sort key, and the Tag links the row
            // back to its contact for the selection helpers.
            lvi.Text = aContact.ToString();
            lvi.Tag = aContact;

            lvi.Font = new Font(m_aContactsListView.Font, FontStyle.Bold);

            // Without this flag, the bold item font would also apply to the ID columns.
            lvi.UseItemStyleForSubItems = false;
            lvi.SubItems.Add(aContact.HostID);
            lvi.SubItems.Add(aContact.UserID);
            lvi.SubItems.Add(aContact.PartnerID);
            // The authorisation level is shown as a single character by casting its value to char.
            lvi.SubItems.Add(((char)aContact.DefaultAuthorisationLevel).ToString());

            lvi.StateImageIndex = _GetStateIconIndex(aContact);
        }

        private static int _GetIconIndex(EbicsContact aContact)
        {
            int nIconIndex = 0;
            switch (aContact.SecurityMediumType)
            {
                case EbicsSecurityMediumType.File:
                    nIconIndex = 0;
                    break;
                case EbicsSecurityMediumType.SmartCard:
                    nIconIndex = 1;
                    break;
                case EbicsSecurityMediumType.Void:
                    nIconIndex = 2;
                    break;
            }
            return nIconIndex;
        }

        /// <summary>
        /// Maps the admin state to the state image list: Ready gives 0, Initialized gives 1, and a
        /// null contact or any other state gives 2.
        /// </summary>
        private static int _GetStateIconIndex(EbicsContact aContact)
        {
            int nIconIndex = 2;

            if (aContact != null)
            {
                switch (EbicsAdmin.GetContactState(aContact))
                {
                    default:
                        nIconIndex = 2;
                        break;
                    case EbicsAdminContactState.Initialized:
                        nIconIndex = 1;
                        break;
                    case EbicsAdminContactState.Ready:
                        nIconIndex = 0;
                        break;
                }
            }

            return nIconIndex;
        }

        /// <summary>
        /// Reloads before starting the wizard so that it receives the current contact list, then
        /// rebuilds the list and runs the wizard inside the load callback.
        /// </summary>
        private void _NewContact()
        {
            _LoadAllContacts(() =>
            {
                _UpdateListView();
                __NewContact();
            });
        }

        /// <summary>
        /// Only a contact actually returned by the wizard is added, which then triggers a reload
        /// that selects it.
        /// </summary>
        private void __NewContact()
        {
            EbicsWizard aWizard = new EbicsWizard(m_aContactFolder, m_vContacts, null);
            EbicsContact aContact = aWizard.NewContact(this, Icon, this.Text);
            if (aContact != null)
            {
                _AddContact(aContact);
            }
        }

        private void _EditSelectedContact()
        {
            EbicsContact aContact = _GetSelectedContact();
            if (aContact != null)
            {
                _EditContact(aContact);
            }
        }

        /// <summary>
        /// An empty selection does nothing; otherwise every selected contact is removed only after
        /// the user confirms the warning.
        /// </summary>
        private void _DeleteSelectedContacts()
        {
            EbicsContact[] vContacts = _GetSelectedContacts();
            if (vContacts != null && vContacts.Length > 0)
            {
                if (MsgBox.ShowWarning("EbicsAdminForm_DeleteWarning"))
                {
                    _RemoveContacts(vContacts);
                }
            }
        }

        private EbicsContact[] _GetSelectedContacts()
        {
            return _GetSelectedContacts(m_aContactsListView.SelectedItems);
        }

        /// <summary>
        /// Collects the Tag contacts in selection order; with no selection the result is an empty
        /// array, not null.
        /// </summary>
        private static EbicsContact[] _GetSelectedContacts(ListView.SelectedListViewItemCollection vSelection)
        {
            List<EbicsContact> vResult = new List<EbicsContact>(vSelection.Count);
            foreach (ListViewItem aItem in vSelection)
            {
                EbicsContact aContact = (EbicsContact)aItem.Tag;
                vResult.Add(aContact);
            }
            return vResult.ToArray();
        }

        /// <summary>
        /// Folder that is attached to a contact only while the edit dialog runs. Any Update call on
        /// it merely sets Dirty, so nothing is persisted during editing. Add, Remove and
        /// LoadAllContacts throw NotSupportedException, so code in the dialog that tries them
        /// fails.
        /// </summary>
        private sealed class DetectIfDirty : IEbicsContactFolder
        {
            internal DetectIfDirty(EbicsContact aContact)
            {
                Contact = aContact;
            }

            internal bool Dirty { get; private set; }
            internal EbicsContact Contact { get; }

            public void Update(EbicsContact aContact)
            {
                Dirty = true;
            }

            public void Add(EbicsContact aContact)
            {
                throw new NotSupportedException();
            }

            public void Remove(EbicsContact aContact)
            {
                throw new NotSupportedException();
            }

            public EbicsContact[] LoadAllContacts()
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With fRefreshContact true, the method reloads all contacts, looks the contact up again
        /// by its Guid and calls itself with false to edit the fresh copy. If the contact has
        /// disappeared from the folder, an error is shown instead.
        /// </summary>
        private void _EditContact(EbicsContact aContact, bool fRefreshContact = true)
        {
            Guid tContactGuid = aContact.ContactGuid;

            if (fRefreshContact)
            {
                // Ensure we have the latest settings
                _LoadAllContacts(() =>
                {
                    _UpdateListView();
                    // The captured parameter is replaced by the freshly loaded object, so the edit
                    // never works on stale data.
                    aContact = m_vContacts.FindByGuid(tContactGuid);
                    if (aContact != null)
                    {
                        _EditContact(aContact, false);
                    }
                    else
                    {
                        EbicsMessageBox.ShowError(this, Txt.Get("EbicsAdminForm_ContactMissingError"));
                    }
                });
            }
            else
            {
                __EditContact(aContact);
            }
        }

        /// <summary>
        /// Swaps the contact's folder for a DetectIfDirty recorder during the dialog. The finally
        /// block restores the real folder even when the dialog throws, in which case the exception
        /// propagates and nothing is saved.
        /// </summary>
        private void __EditContact(EbicsContact aContact)
        {
            DetectIfDirty aDetector = new DetectIfDirty(aContact);
            aContact.ContactFolder = aDetector;

            DialogResult result;
            try
            {
                result = ___EditContact(aContact);
            }
            finally
            {
                aContact.ContactFolder = m_aContactFolder;
            }

            // The contact is written back only when the dialog returned OK and something called
            // Update during the edit; an OK without changes skips the save and the reload.
            if (result == DialogResult.OK && aDetector.Dirty)
            {
                _UpdateContact(aContact);
            }
        }

        private DialogResult ___EditContact(EbicsContact aContact)
        {
            // The form is disposed once ShowSettings returns its dialog result.
            using (EbicsContactForm aForm = new EbicsContactForm(m_vContacts))
            {
                aForm.Text = aContact.ContactName;
                aForm.Icon = Icon;
                return aForm.ShowSettings(this, aContact);
            }
        }

        /// <summary>
        /// Reloads from the folder with no contact intended for selection.
        /// </summary>
        private void _Refresh()
        {
            _Refresh(Guid.Empty);
        }

        private void _Refresh(EbicsContact aSelectContact)
        {
            // Same Guid mapping as _UpdateListView: a null contact becomes Guid.Empty.
            Guid tSelectContactGuid = (aSelectContact != null) ? aSelectContact.ContactGuid : Guid.Empty;
            _Refresh(tSelectContactGuid);
        }

        private void _Refresh(Guid tSelectContactGuid)
        {
            // The rows are rebuilt only in the load callback, after m_vContacts has been replaced.
            _LoadAllContacts(() =>
            {
                _UpdateListView(tSelectContactGuid);
            });
        }

        private void _LoadAllContacts(System.Action fnOnSuccess = null)
        {
            // Loads through EbicsAdmin.ExecuteTask, passing the remote flag and a progress text.
            // The callback casts the result to a contact array, stores it, treating null as empty,
            // and only then invokes fnOnSuccess, so every success action sees the new cache.
            EbicsAdmin.ExecuteTask(IsRemoteFolder, this,
            // ProgressForm text
                Txt.Get("EbicsAdminForm_LoadAllContactsProgressBodyText"),

                // Task to execute
                ()              => m_aContactFolder.LoadAllContacts(),

                // Callback
                (object aResult) =>
                {
                    EbicsContact[] vContacts = (EbicsContact[])aResult;
                    m_vContacts = (vContacts ?? new EbicsContact[0]);
                    fnOnSuccess?.Invoke();
                }, true);
        }

        private void _AddContact(EbicsContact aContact)
        {
            // Stores the contact in the folder and then reloads, reselecting the new contact by
            // its Guid.
            EbicsAdmin.ExecuteTask(IsRemoteFolder, this,
            // ProgressForm text
                Txt.Get("EbicsAdminForm_AddContactProgressBodyText"),

                // Task to execute
                ()                   => m_aContactFolder.Add(aContact),
                // Callback
                (object _dummy) => _Refresh(aContact),
                true
            );
        }

        private void _UpdateContact(EbicsContact aContact)
        {
            // Computes the same remote flag as IsRemoteFolder, but inline.
            var aRemoteFolder = m_aContactFolder as IEbicsRemoteContactFolder;
            bool fRemoteFolder = aRemoteFolder?.IsRemote ?? false;

            // Persists the edited contact and then reloads, reselecting it by its Guid.
            EbicsAdmin.ExecuteTask(fRemoteFolder, this,
            // ProgressForm text
                Txt.Get("EbicsAdminForm_UpdateContactProgressBodyText"),

                // Task to execute
                ()                   => m_aContactFolder.Update(aContact),
                // Callback
                (object _dummy) => _Refresh(aContact),
                true
            );
        }

        private void _RemoveContact(EbicsContact aContact)
        {
            _RemoveContacts(new EbicsContact[] { aContact });
        }

        /// <summary>
        /// Removes the contacts one by one, asking what to do after each failure. The cache is
        /// copied first so that only successful removals are taken out of it. A progress form is
        /// shown only for a remote folder, where each removal runs on a worker task and the method
        /// awaits it. The method is async void, so callers return before the removal finishes.
        /// </summary>
        private async void _RemoveContacts(EbicsContact[] vContactsToDelete)
        {
            int nCount = vContactsToDelete?.Length ?? 0;
            if (nCount >= 1)
            {
                bool fRemoveOne = (nCount == 1);
                // Working copy of the cache; removals are applied here and copied back into
                // m_vContacts in the finally block.
                List<EbicsContact> vContactsLocal =
                    new List<EbicsContact>(m_vContacts);
                IEbicsContactFolder aContactFolder = m_aContactFolder;
                string sProgressFormText = fRemoveOne
                    ? Txt.Get("EbicsAdminForm_RemoveContactProgressBodyText")
                    : Txt.Get("EbicsAdminForm_RemoveContactsProgressBodyText");
                bool fExecuteAsync = IsRemoteFolder;

                EbicsProgressForm aProgressForm =
                    fExecuteAsync ? EbicsAdmin.ShowProgressForm(this, sProgressFormText) : null;
                try
                {
                    for (int nIndex = 0; nIndex < nCount; nIndex++)
                    {
                        EbicsContact aContact = vContactsToDelete[nIndex];
                        // The progress text is extended with the name of the contact being
                        // removed, using an empty name when it is null.
                        if (aProgressForm != null)
                        {
                            string sContactName = aContact.ContactName ?? String.Empty;
                            string sProgressFormTextEx = sProgressFormText + @" (" + sContactName + @")";
                            aProgressForm.BodyText = sProgressFormTextEx;
                        }

                        // Remove the selected contact and return whether an exception occurred
                        bool fRetry = true;
                        while(fRetry)
                        {
                            // Remove contact
                            Exception fnDeleteContact()
                            {
                                try
                                {
                                    // Remove contact from folder
                                    aContactFolder.Remove(aContact);

                                    // Remove contact from the local list
                                    vContactsLocal.Remove(aContact);

                                    // No exception occurred
                                    return null;
                                }
                                catch (Exception aError)
                                {
                                    // An exception occurred
                                    return aError;
                                }
                            }

                            Exception aException = null;
                            if (fExecuteAsync)
                            {
                                // The removal runs on a pool thread, and the await resumes this
                                // method on the UI thread, where the message box is shown.
                                await Task.Factory.StartNew(() =>
                                {
                                    aException = fnDeleteContact();
                                });
                            }
                            else
                            {
                                aException = fnDeleteContact();
                            }

                            if (aException != null)
                            {
                                // Abort makes sense only while other contacts remain. Example:
                                // removing three contacts, a failure on the second offers Abort,
                                // Retry and Ignore, while a failure on the third offers only Retry
                                // and Cancel.
                                MessageBoxButtons buttons = (nIndex == (nCount - 1))
                                    ? MessageBoxButtons.RetryCancel
                                    : MessageBoxButtons.AbortRetryIgnore;
                                DialogResult result = EbicsMessageBox.ShowException(
                                    (Form)aProgressForm ?? this, this.Text, aException, buttons);
                                // Abort stops the whole operation; the finally block still saves
                                // the removals done so far and reloads.
                                if (result == DialogResult.Abort)
                                {
                                    return;
                                }

                                // Only Retry remains here, so the same contact is tried again;
                                // Ignore and Cancel fall through to the break and move on to the
                                // next contact, and after the last contact this ends the loop.
                                if (result != DialogResult.Ignore && result != DialogResult.Cancel)
                                {
                                    continue;
                                }
                            }

                            break;
                        }
                    }
                }
                finally
                {
                    // The progress form is hidden before the reload starts.
                    if (aProgressForm != null)
                    {
                        aProgressForm.Hide();
                        aProgressForm = null;
                    }

                    // The cache without the removed contacts is stored first; _Refresh then
                    // reloads from the folder and shows the real state, whatever the outcome of
                    // each removal.
                    m_vContacts = vContactsLocal.ToArray() ?? new EbicsContact[0];
                    _Refresh();
                }
            }
        }

        private EbicsContact _LoadContact(string sFileName)
        {
            try
            {
                // Any exception while reading the file is shown to the user and turned into a null
                // result, which the import handler ignores.
                EbicsContact aContact = new EbicsContact();
                aContact.Load(sFileName);
                return aContact;
            }
            catch (Exception e)
            {
                EbicsMessageBox.ShowException(this, e);
                return null;
            }
        }

        /// <summary>
        /// Creates a borderless 24 by 24 icon button whose right edge sits at nToolButtonRight,
        /// using the accessible name as its tooltip. The cursor then moves left by 32, the width
        /// plus an 8-pixel gap. The y argument is read but not changed, so all buttons share one
        /// row.
        /// </summary>
        private Button _AcNew(string sImageName, string sAccessibleName, ref int nToolButtonRight, ref int y)
        {
            Button aButton = new Button();
            aButton.FlatStyle = FlatStyle.Flat;
            aButton.FlatAppearance.BorderSize = 0;
            aButton.Image = Resources.LoadSmallIcon(this, sImageName).ToBitmap();
            aButton.AccessibleName = sAccessibleName;
            aButton.Bounds = new Rectangle(nToolButtonRight - 24, y, 24, 24);
            aButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            
            m_aToolTip.SetToolTip(aButton, sAccessibleName);

            nToolButtonRight = nToolButtonRight - 24 - 8;
            return aButton;
        }
    }
}
