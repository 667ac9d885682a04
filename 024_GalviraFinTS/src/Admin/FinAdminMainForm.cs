/*
 * Provides the main window for managing HBCI and FinTS bank contacts. It fills a ListView from the
 * FinAdmin contact folder and keeps the single selected contact in m_aSelectedContact.
 * Context-menu items, keyboard shortcuts and the clickable command-panel controls all call private
 * methods that hand the work to FinAdmin and then usually rebuild the list. Each rebuild ends in
 * _UpdateSelectedContact, the only method that sets the selection field, so afterwards the field
 * and the enabled state of the sync controls match the ListView. The context menu works out which
 * of its items are enabled each time it opens.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

using Galvira.FinTS;
using Galvira.FinTS.Forms;


namespace Galvira.FinTS.Admin
{
	public class FinAdminMainForm : Form
	{
		/// <summary>
		/// Set once in the constructor and never null afterwards; every contact operation on this
		/// form goes through it, and its HelpProvider is shared with other forms using the same
		/// admin.
		/// </summary>
		private FinAdmin m_aAdmin;

		private ContextMenu m_aContextMenu;

		private MenuItem m_aEditContactMenuItem;
		private MenuItem m_aDeleteContactMenuItem;
		private MenuItem m_aExportContactMenuItem;
		private MenuItem m_aImportContactMenuItem;
		private MenuItem m_aSyncContactMenuItem;
		private MenuItem m_aCreateContactIniLetterMenuItem;
		private MenuItem m_aRequestBankKeysMenuItem;
		private MenuItem m_aSubmitUserKeysMenuItem;
		private MenuItem m_aKeyChangeMenuItem;
		private MenuItem m_aProfileChangeMenuItem;
		private MenuItem m_aChangePinMenuItem;
		private MenuItem m_aTanListEnableMenuItem;
		private MenuItem m_aRevokePinBlockMenuItem;
		private MenuItem m_aReadersMenuItem;

		private ImageList m_aImageList;
		private ImageList m_aStateImageList;

		private Label m_aHeadingLabel;
		private ListView m_aContactsListView;

		private Panel m_aCommandPanel;

		private PictureBox m_aNewContactPictureBox;
		private Label m_aNewContactLabel;
		private Label m_aNewContactBodyText;

		private PictureBox m_aSyncPictureBox;
		private Label m_aSyncLabel;
		private Label m_aSyncBodyText;


		/// <summary>
		/// Controls must exist before _UpdateListView runs, so _InitializeComponent comes first. A
		/// new help provider is created and bound to this form only when the admin has none yet; an
		/// existing provider is kept as it is and this form is not registered with it.
		/// </summary>
		public FinAdminMainForm(FinAdmin aAdmin)
		{
			if (aAdmin == null)
				throw new ArgumentNullException();

			m_aAdmin = aAdmin;

			this._InitializeComponent();

			if (m_aAdmin.HelpProvider == null)
			{
				HelpProvider aHelpProvider = new HelpProvider();
				aHelpProvider.HelpNamespace = "FinAdmin.chm";
				aHelpProvider.SetShowHelp(this, true);
				aHelpProvider.SetHelpKeyword(this, "FinAdminMainForm");

				m_aAdmin.HelpProvider = aHelpProvider;
			}

			// The first fill has no preselected contact, so _UpdateSelectedContact leaves the
			// selection null and the sync controls disabled.
			this._UpdateListView(null);
		}


		/// <summary>
		/// The chained constructor runs first, so the icon and caption given here replace the
		/// defaults that _InitializeComponent set.
		/// </summary>
		public FinAdminMainForm(IFinContactFolder aContactFolder,
			Banks.FinBanksFile aBanksFile, Icon aIcon, string sCaption)
			: this(new FinAdmin(aContactFolder, aBanksFile))
		{
			this.Icon = aIcon;
			this.Text = sCaption;
		}


		public FinAdmin Admin
		{
			get { return m_aAdmin; }
		}
		
		
		/// <summary>
		/// Builds every control, then attaches event handlers last, so no handler runs on a
		/// half-built form. The image list order is relied on by _UpdateListView: small images 0
		/// TanList, 1 RdhFile, 2 HbciCard, 3 RdhKey; state images 0 Success, 1 Warning, 2 Critical.
		/// The import and reader menu items are never disabled anywhere, so they stay usable with
		/// no selection.
		/// </summary>
		private void _InitializeComponent()
		{
			//
			//  m_aContextMenu
			//
			m_aContextMenu = new ContextMenu();

			// m_aEditContactMenuItem
			//
			m_aEditContactMenuItem = new MenuItem();
			m_aEditContactMenuItem.Text = "Bearbeiten";

			// m_aDeleteContactMenuItem
			//
			m_aDeleteContactMenuItem = new MenuItem();
			m_aDeleteContactMenuItem.Text = "Löschen";

			// m_aExportContactMenuItem
			//
			m_aExportContactMenuItem = new MenuItem();
			m_aExportContactMenuItem.Text = "Exportieren...";

			// m_aImportContactMenuItem
			//
			m_aImportContactMenuItem = new MenuItem();
			m_aImportContactMenuItem.Text = "Importieren...";

			// m_aSyncContactMenuItem
			//
			m_aSyncContactMenuItem = new MenuItem();
			m_aSyncContactMenuItem.Text = "Synchronisieren";

			// m_aCreateContactIniLetterMenuItem
			//
			m_aCreateContactIniLetterMenuItem = new MenuItem();
			m_aCreateContactIniLetterMenuItem.Text = "Ini-Brief erstellen";

			// m_aRequestBankKeysMenuItem
			//
			m_aRequestBankKeysMenuItem = new MenuItem();
			m_aRequestBankKeysMenuItem.Text = "Öffentliche Bankschlüssel abrufen";

			// m_aSubmitUserKeysMenuItem
			//
			m_aSubmitUserKeysMenuItem = new MenuItem();
			m_aSubmitUserKeysMenuItem.Text = "Öffentliche Kundenschlüssel übermitteln";

			// m_aKeyChangeMenuItem
			//
			m_aKeyChangeMenuItem = new MenuItem();
			m_aKeyChangeMenuItem.Text = "Schlüsseländerung";

			// m_aProfileChangeMenuItem
			//
			m_aProfileChangeMenuItem = new MenuItem();
			m_aProfileChangeMenuItem.Text = "Sicherheitsprofilwechsel...";

			// m_aChangePinMenuItem
			//
			m_aChangePinMenuItem = new MenuItem();
			m_aChangePinMenuItem.Text = "PIN/Passwort ändern...";

			// m_aTanListEnableMenuItem
			//
			m_aTanListEnableMenuItem = new MenuItem();
			m_aTanListEnableMenuItem.Text = "TAN-Liste aktivieren";

			// m_aRevokePinBlockMenuItem
			//
			m_aRevokePinBlockMenuItem = new MenuItem();
			m_aRevokePinBlockMenuItem.Text = "PIN-Sperre aufheben";

			// m_aReadersMenuItem
			//
			m_aReadersMenuItem = new MenuItem();
			m_aReadersMenuItem.Text = "Chipkartenleser";

			// m_aContextMenu
			//
			m_aContextMenu.MenuItems.Add(m_aEditContactMenuItem);
			m_aContextMenu.MenuItems.Add(m_aDeleteContactMenuItem);
			m_aContextMenu.MenuItems.Add("-");
			m_aContextMenu.MenuItems.Add(m_aExportContactMenuItem);
			m_aContextMenu.MenuItems.Add(m_aImportContactMenuItem);
			m_aContextMenu.MenuItems.Add("-");
			m_aContextMenu.MenuItems.Add(m_aSyncContactMenuItem);
			m_aContextMenu.MenuItems.Add(m_aCreateContactIniLetterMenuItem);
			m_aContextMenu.MenuItems.Add("-");
			m_aContextMenu.MenuItems.Add(m_aRequestBankKeysMenuItem);
			m_aContextMenu.MenuItems.Add(m_aSubmitUserKeysMenuItem);
			m_aContextMenu.MenuItems.Add(m_aKeyChangeMenuItem);
			m_aContextMenu.MenuItems.Add(m_aProfileChangeMenuItem);
			m_aContextMenu.MenuItems.Add("-");
			m_aContextMenu.MenuItems.Add(m_aChangePinMenuItem);
			m_aContextMenu.MenuItems.Add(m_aTanListEnableMenuItem);
			m_aContextMenu.MenuItems.Add(m_aRevokePinBlockMenuItem);
			m_aContextMenu.MenuItems.Add("-");
			m_aContextMenu.MenuItems.Add(m_aReadersMenuItem);


			// m_aImageList
			//
			m_aImageList = new ImageList();
			m_aImageList.ColorDepth = ColorDepth.Depth32Bit;
			m_aImageList.ImageSize = new Size(16, 16);
			m_aImageList.Images.Add(this._LoadIconResource("TanList.ico"));
			m_aImageList.Images.Add(this._LoadIconResource("RdhFile.ico"));
			m_aImageList.Images.Add(this._LoadIconResource("HbciCard.ico"));
			m_aImageList.Images.Add(this._LoadIconResource("RdhKey.ico"));

			// m_aStateImageList
			//
			m_aStateImageList = new ImageList();
			m_aStateImageList.ColorDepth = ColorDepth.Depth32Bit;
			m_aStateImageList.ImageSize = new Size(16, 16);
			m_aStateImageList.Images.Add(this._LoadIconResource("Success.ico"));
			m_aStateImageList.Images.Add(this._LoadIconResource("Warning.ico"));
			m_aStateImageList.Images.Add(this._LoadIconResource("Critical.ico"));


			//
			//  Form
			//
			this.SuspendLayout();

			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScaleDimensions = new SizeF(96, 96);

			this.Icon = this._LoadIconResource("FinAdmin.ico");
			this.Text = FinAdmin.DefaultCaption;

			this.Font = FinUI.FormFont;
			this.BackColor = FinUI.FormFillColor;
			this.ForeColor = FinUI.FormTextColor;

			this.ClientSize = new Size(536, 382);
			this.MinimumSize = this.Size;


			// m_aHeadingLabel
			//
			m_aHeadingLabel = new Label();
			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.HeadingTextColor;
			m_aHeadingLabel.Text = "HBCI und FinTS Bankzugänge";
			m_aHeadingLabel.Bounds = new Rectangle(16, 16, 360, 24);
			m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// m_aContactsListView
			//
			m_aContactsListView = new ListView();

			m_aContactsListView.Font = FinUI.FormFont;
			m_aContactsListView.ForeColor = FinUI.ControlForeColor;

			m_aContactsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_aContactsListView.Columns.Add("Bankzugang", 240, HorizontalAlignment.Left);			
			m_aContactsListView.Columns.Add("BLZ", 64, HorizontalAlignment.Left);			
			m_aContactsListView.Columns.Add("Benutzerkennung", 176, HorizontalAlignment.Left);

			m_aContactsListView.View = View.Details;
			m_aContactsListView.MultiSelect = false;
			m_aContactsListView.FullRowSelect = true;
			m_aContactsListView.Sorting = SortOrder.Ascending;

			m_aContactsListView.ContextMenu = m_aContextMenu;
			m_aContactsListView.SmallImageList = m_aImageList;
			m_aContactsListView.StateImageList = m_aStateImageList;

			m_aContactsListView.Bounds = new Rectangle(16, 48, 504, 184);
			m_aContactsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;


			// m_aCommandPanel
			//
			m_aCommandPanel = new Panel();
			m_aCommandPanel.SuspendLayout();

			m_aCommandPanel.BackColor = FinUI.CommandPanelColor;
			m_aCommandPanel.Bounds = new Rectangle(0, 246, 536, 136);
			m_aCommandPanel.Dock = DockStyle.Bottom;

			// m_aNewContactPictureBox
			//
			m_aNewContactPictureBox = new PictureBox();
			m_aNewContactPictureBox.BackColor = Color.Transparent;
			m_aNewContactPictureBox.Cursor = Cursors.Hand;
			m_aNewContactPictureBox.Image = FinUI.CommandLinkBullet;
			m_aNewContactPictureBox.Bounds = new Rectangle(16, 16, 32, 56);

			// m_aNewContactLabel
			//
			m_aNewContactLabel = new Label();
			m_aNewContactLabel.Font = FinUI.MainInstructionFont;
			m_aNewContactLabel.ForeColor = FinUI.MainInstructionColor;
			m_aNewContactLabel.Cursor = Cursors.Hand;
			m_aNewContactLabel.Text = "Neuen Bankzugang einrichten...";
			m_aNewContactLabel.Bounds = new Rectangle(48, 16, 472, 24);
			m_aNewContactLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// m_aNewContactBodyText
			//
			m_aNewContactBodyText = new Label();
			m_aNewContactBodyText.Font = FinUI.FormFont;
			m_aNewContactBodyText.ForeColor = FinUI.BodyTextColor;
			m_aNewContactBodyText.Cursor = Cursors.Hand;
			m_aNewContactBodyText.Text = "Klicken Sie hier um einen neuen Bankzugang für das Online-Banking mit HBCI oder FinTS einzurichten.";
			m_aNewContactBodyText.Bounds = new Rectangle(48, 40, 472, 32);
			m_aNewContactBodyText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// m_aSyncPictureBox
			//
			m_aSyncPictureBox = new PictureBox();
			m_aSyncPictureBox.BackColor = Color.Transparent;
			m_aSyncPictureBox.Cursor = Cursors.Hand;
			m_aSyncPictureBox.Image = FinUI.CommandLinkBullet;
			m_aSyncPictureBox.Bounds = new Rectangle(16, 72, 32, 56);

			// m_aSyncLabel
			//
			m_aSyncLabel = new Label();
			m_aSyncLabel.Font = FinUI.MainInstructionFont;
			m_aSyncLabel.ForeColor = FinUI.MainInstructionColor;
			m_aSyncLabel.Cursor = Cursors.Hand;
			m_aSyncLabel.Text = "Bankzugang synchronisieren...";
			m_aSyncLabel.Bounds = new Rectangle(48, 72, 472, 24);
			m_aSyncLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// m_aSyncBodyText
			//
			m_aSyncBodyText = new Label();
			m_aSyncBodyText.Font = FinUI.FormFont;
			m_aSyncBodyText.ForeColor = FinUI.BodyTextColor;
			m_aSyncBodyText.FlatStyle = FlatStyle.System;
			m_aSyncBodyText.Cursor = Cursors.Hand;
			m_aSyncBodyText.Text = "Klicken Sie hier um den oben gewählten Bankzugang zu synchronisieren. Alle mit einem Ausrufezeichen markierten Bankzugänge müssen noch synchronisiert werden!";
			m_aSyncBodyText.Bounds = new Rectangle(48, 96, 472, 32);
			m_aSyncBodyText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            

			//
			//  Form
			//
			m_aHeadingLabel.Parent = this;
			m_aContactsListView.Parent = this;
			m_aCommandPanel.Parent = this;


			// m_aCommandPanel
			//
			m_aNewContactPictureBox.Parent = m_aCommandPanel;
			m_aNewContactLabel.Parent = m_aCommandPanel;
			m_aNewContactBodyText.Parent = m_aCommandPanel;
			m_aSyncPictureBox.Parent = m_aCommandPanel;
			m_aSyncLabel.Parent = m_aCommandPanel;
			m_aSyncBodyText.Parent = m_aCommandPanel;

			m_aCommandPanel.ResumeLayout(false);
			this.ResumeLayout(false);


			//
			//  Event Handlers
			//
			m_aContextMenu.Popup += this.ContextMenu_Popup;

			m_aEditContactMenuItem.Click += this.EditContactMenuItem_Click;
			m_aDeleteContactMenuItem.Click += this.DeleteContactMenuItem_Click;
			m_aExportContactMenuItem.Click += this.ExportContactMenuItem_Click;
			m_aImportContactMenuItem.Click += this.ImportContactMenuItem_Click;
			m_aSyncContactMenuItem.Click += this.SyncContactMenuItem_Click;
			m_aCreateContactIniLetterMenuItem.Click += this.CreateContactIniLetterMenuItem_Click;
			m_aRequestBankKeysMenuItem.Click += this.RequestBankKeysMenuItem_Click;
			m_aSubmitUserKeysMenuItem.Click += this.SubmitUserKeysMenuItem_Click;
			m_aKeyChangeMenuItem.Click += this.KeyChangeMenuItem_Click;
			m_aProfileChangeMenuItem.Click += this.ProfileChangeMenuItem_Click;
			m_aChangePinMenuItem.Click += this.ChangePinMenuItem_Click;
			m_aTanListEnableMenuItem.Click += this.TanListEnableMenuItem_Click;
			m_aRevokePinBlockMenuItem.Click += this.RevokePinBlockMenuItem_Click;
			m_aReadersMenuItem.Click += this.ReadersMenuItem_Click;

			m_aContactsListView.SelectedIndexChanged += this.ContactsListView_SelectedIndexChanged;
			m_aContactsListView.ItemActivate += this.ContactsListView_ItemActivate;
			m_aContactsListView.KeyDown += this.ContactsListView_KeyDown;

			m_aNewContactPictureBox.Click += this.NewContactPictureBox_Click;
			m_aNewContactLabel.Click += this.NewContactLabel_Click;
			m_aNewContactBodyText.Click += this.NewContactBodyText_Click;

			m_aSyncPictureBox.Click += this.SyncPictureBox_Click;
			m_aSyncLabel.Click += this.SyncLabel_Click;
			m_aSyncBodyText.Click += this.SyncBodyText_Click;
		}
        

		/// <summary>
		/// Runs every time the menu opens, so enabled states always reflect the current selection
		/// and contact state. Edit, delete, export and sync need only a selection; ini letter and
		/// the two key transfers also need an RSA contact.
		/// </summary>
		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			bool bEnabled = (m_aSelectedContact != null);
			bool bIsRSA = bEnabled && m_aSelectedContact.IsRSA;

			m_aEditContactMenuItem.Enabled = bEnabled;
			m_aDeleteContactMenuItem.Enabled = bEnabled;
			m_aExportContactMenuItem.Enabled = bEnabled;
			m_aSyncContactMenuItem.Enabled = bEnabled;
			m_aCreateContactIniLetterMenuItem.Enabled = bIsRSA;
			m_aRequestBankKeysMenuItem.Enabled = bIsRSA;
			m_aSubmitUserKeysMenuItem.Enabled = bIsRSA;
			// Both start disabled and are switched on below only for a synchronised RSA contact.
			m_aKeyChangeMenuItem.Enabled = false;
			m_aProfileChangeMenuItem.Enabled = false;

			if (bEnabled)
			{
				if (bIsRSA && m_aSelectedContact.IsSynchronised)
				{
					IFinSecurityMedia aSecurityMedia = m_aSelectedContact.SecurityMedia;
					// Key change also requires a security medium that reports the
					// CanChangeSigningKeys capability.
					if (aSecurityMedia != null && (aSecurityMedia.Capabilities & FinSecurityMediaCapabilities.CanChangeSigningKeys) != 0)
					{
						m_aKeyChangeMenuItem.Enabled = true;
					}

					// Profile change is offered only for these listed security procedure versions.
					if (m_aSelectedContact.SecurityProcVersion == 1 ||
						m_aSelectedContact.SecurityProcVersion == 2 ||
                        m_aSelectedContact.SecurityProcVersion == 5 ||
                        m_aSelectedContact.SecurityProcVersion == 10)
					{
						m_aProfileChangeMenuItem.Enabled = true;
					}
				}

				bool bChangePin = false;
				// RSA contacts decide PIN change by the medium's passphrase flags; PIN/TAN
				// contacts decide it through the builder, which is only built once bank parameter
				// data (BPD) exists.
				if (m_aSelectedContact.IsRSA)
				{
					IFinSecurityMedia aSecurityMedia = m_aSelectedContact.SecurityMedia;
					if (aSecurityMedia != null && (aSecurityMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.CanChangePassphrase) != 0)
					{
						bChangePin = true;
					}
				}
				else if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
				{
					// The builder is created only to ask IsSupported; nothing is sent here.
					FinChangePinBuilder aChangePinBuilder = new FinChangePinBuilder(m_aSelectedContact);
					bChangePin = aChangePinBuilder.IsSupported;
				}
				m_aChangePinMenuItem.Enabled = bChangePin;

				if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
				{
					// TAN-Liste
					FinTanListEnableBuilder aTanListEnableBuilder = new FinTanListEnableBuilder(m_aSelectedContact);
					m_aTanListEnableMenuItem.Enabled = aTanListEnableBuilder.IsSupported;

					// PIN-Sperre
					FinRevokePinBlockBuilder aRevokePinBlockBuilder = new FinRevokePinBlockBuilder(m_aSelectedContact);
					m_aRevokePinBlockMenuItem.Enabled = aRevokePinBlockBuilder.IsSupported;
				}
				else
				{
					m_aTanListEnableMenuItem.Enabled = false;
					m_aRevokePinBlockMenuItem.Enabled = false;
				}
			}
			else
			{
				m_aChangePinMenuItem.Enabled = false;
				m_aTanListEnableMenuItem.Enabled = false;
				m_aRevokePinBlockMenuItem.Enabled = false;
			}
		}

		private void EditContactMenuItem_Click(object sender, EventArgs e)
		{
			this._EditSelectedContact();
		}

		private void DeleteContactMenuItem_Click(object sender, EventArgs e)
		{
			this._DeleteSelectedContact();
		}

		private void ExportContactMenuItem_Click(object sender, EventArgs e)
		{
			this._ExportSelectedContact();
		}

		private void ImportContactMenuItem_Click(object sender, EventArgs e)
		{
			this._ImportContact();
		}

		private void SyncContactMenuItem_Click(object sender, EventArgs e)
		{
			this._SyncSelectedContact();
		}

		private void CreateContactIniLetterMenuItem_Click(object sender, EventArgs e)
		{
			this._CreateIniLetter();
		}

		private void RequestBankKeysMenuItem_Click(object sender, EventArgs e)
		{
			this._RequestBankKeys();
		}

		private void SubmitUserKeysMenuItem_Click(object sender, EventArgs e)
		{
			this._SubmitUserKeys();
		}

		private void KeyChangeMenuItem_Click(object sender, EventArgs e)
		{
			this._KeyChange();
		}

		private void ProfileChangeMenuItem_Click(object sender, EventArgs e)
		{
			this._ProfileChange();
		}

		private void ChangePinMenuItem_Click(object sender, EventArgs e)
		{
			this._ChangePin();
		}

		private void TanListEnableMenuItem_Click(object sender, EventArgs e)
		{
			this._TanListEnable();
		}

		private void RevokePinBlockMenuItem_Click(object sender, EventArgs e)
		{
			this._RevokePinBlock();
		}

        
		private void ContactsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._UpdateSelectedContact();
		}

		private void ContactsListView_ItemActivate(object aSender, EventArgs e)
		{
			this._EditSelectedContact();
		}

		/// <summary>
		/// Delete, F2, F3 and F5 are marked handled so the ListView does no further processing of
		/// them; F5 rebuilds the list while keeping the current selection.
		/// </summary>
		private void ContactsListView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				this._DeleteSelectedContact();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.F2)
			{
				this._EditSelectedContact();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.F3)
			{
				this._SyncSelectedContact();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.F5)
			{
				this._UpdateListView(m_aSelectedContact);
				e.Handled = true;
			}
		}


		private void NewContactPictureBox_Click(object sender, EventArgs e)
		{
			this._NewContact();
		}

		private void NewContactLabel_Click(object sender, EventArgs e)
		{
			this._NewContact();
		}

		private void NewContactBodyText_Click(object sender, EventArgs e)
		{
			this._NewContact();
		}

		private void SyncPictureBox_Click(object sender, EventArgs e)
		{
			this._SyncSelectedContact();
		}

		private void SyncLabel_Click(object sender, EventArgs e)
		{
			this._SyncSelectedContact();
		}

		private void SyncBodyText_Click(object sender, EventArgs e)
		{
			this._SyncSelectedContact();
		}

		/// <summary>
		/// Opens the card reader form modally and disposes it once it closes.
		/// </summary>
		private void ReadersMenuItem_Click(object sender, EventArgs e)
		{
			FinSCardForm aSCardForm = new FinSCardForm(this.Icon, this.Text);
			aSCardForm.ShowDialog(this);
			aSCardForm.Dispose();
		}


		//
		//  Methoden


		private void _UpdateListView(FinContact aSelectContact)
		{
			// Rebuilds every row from the contact folder inside BeginUpdate/EndUpdate, so the list
			// does not repaint for each item. The contact passed in, if any, is reselected.
			m_aContactsListView.BeginUpdate();
			m_aContactsListView.Items.Clear();

			// One bold font is created per rebuild and shared by all name cells.
			Font aBoldFont = new Font(m_aContactsListView.Font.Name,
				m_aContactsListView.Font.Size, FontStyle.Bold);
			int iItem = -1;

			foreach (FinContact aContact in m_aAdmin.ContactFolder)
			{
				ListViewItem aContactItem = new ListViewItem(aContact.ContactName);
				aContactItem.Tag = aContact;
				aContactItem.Font = aBoldFont;
				// Without this, the bold font would also apply to the bank code and user ID
				// columns.
				aContactItem.UseItemStyleForSubItems = false;

                FinSecurityMediaType aSecurityMediaType = aContact.SecurityMediaType;
				string sSecurityMediaID = aContact.SecurityMediaID;
				int iImage = 0;
				int iStateImage = 0;

				// Maps the media type to the small image index; unknown types fall back to 0, the
				// same as None.
				switch (aSecurityMediaType)
				{
					case FinSecurityMediaType.None:
						iImage = 0;
						break;
					case FinSecurityMediaType.RdhFile:
						iImage = 1;
						break;
					case FinSecurityMediaType.HbciCard:
						iImage = 2;
						break;
					case FinSecurityMediaType.RdhKey:
						iImage = 3;
						break;
					default:
						iImage = 0;
						break;
				}

				// State 0 means normal, 1 means not yet synchronised. A missing or unnamed RDH
				// file sets 2, which overrides 1: an unsynchronised contact whose file is gone
				// shows state 2.
				if (!aContact.IsSynchronised)
					iStateImage = 1;

				if (aSecurityMediaType == FinSecurityMediaType.RdhFile)
				{
					if (sSecurityMediaID == null || sSecurityMediaID == "" ||
						!File.Exists(sSecurityMediaID))
							iStateImage = 2;
				}


				aContactItem.ImageIndex = iImage;
				aContactItem.StateImageIndex = iStateImage;

				aContactItem.SubItems.Add(aContact.BankCode);
				aContactItem.SubItems.Add(aContact.UserID);

				m_aContactsListView.Items.Add(aContactItem);

				// Casting to object forces a reference comparison, so only the same contact
				// instance is reselected.
				if ((object)aContact == (object)aSelectContact)
				{
					// Auswählen
					aContactItem.Selected = true;
					iItem = m_aContactsListView.Items.Count - 1;
				}
			}

			m_aContactsListView.EndUpdate();

			if (iItem >= 0)
				m_aContactsListView.EnsureVisible(iItem);

			// Re-reads the selection from the rebuilt list, so the field never keeps pointing at a
			// row that no longer exists.
			this._UpdateSelectedContact();
		}


		private void _NewContact()
		{
			// The list is rebuilt and the new contact selected only when a contact comes back.
			FinContact aContact = m_aAdmin.NewContact(this);
			if (aContact != null)
				this._UpdateListView(aContact);
		}


		private void _EditSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// The list is refreshed only when the edit dialog returns OK, and the same contact
				// stays selected.
				DialogResult aResult = m_aAdmin.EditContact(this, m_aSelectedContact);
				if (aResult == DialogResult.OK)
				{
					this._UpdateListView(m_aSelectedContact);
				}
			}
		}


		private void _DeleteSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// After a confirmed delete, the list is rebuilt with no selection because the
				// contact is no longer in the folder.
				DialogResult aResult = m_aAdmin.DeleteContact(this, m_aSelectedContact);
				if (aResult == DialogResult.OK)
				{
					// Contact was deleted
					this._UpdateListView(null);
				}
			}
		}


		private void _ExportSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// Export writes the contact through its FinPersist SaveAs to the chosen file;
				// cancelling the dialog writes nothing.
				SaveFileDialog aSaveFileDlg = new SaveFileDialog();
				aSaveFileDlg.Filter = CONTACTFILEFILTER;

				DialogResult aResult = aSaveFileDlg.ShowDialog(this);
				if (aResult == DialogResult.OK)
				{
					((FinPersist)m_aSelectedContact).SaveAs(aSaveFileDlg.FileName);
				}
			}
		}


		private void _ImportContact()
		{
			OpenFileDialog aOpenFileDlg = new OpenFileDialog();
			aOpenFileDlg.Filter = CONTACTFILEFILTER;

			DialogResult aResult = aOpenFileDlg.ShowDialog(this);
			if (aResult == DialogResult.OK)
			{
				// The imported contact becomes the selection; if the import returns null, the
				// rebuilt list has nothing selected.
				FinContact aContact = m_aAdmin.ImportContact(aOpenFileDlg.FileName);
				this._UpdateListView(aContact);
			}
		}


		private void _SyncSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// The list is rebuilt after every sync, whatever the outcome, so the warning state
				// icon is refreshed.
				m_aAdmin.SyncContact(this, m_aSelectedContact);
				this._UpdateListView(m_aSelectedContact);
			}
		}


		private void _ChangePin()
		{
			if (m_aSelectedContact != null)
			{
				// A contact with no security medium changes its PIN online with the bank; any
				// other medium type changes the medium's own PIN.
				if (m_aSelectedContact.SecurityMediaType == FinSecurityMediaType.None)
				{
					m_aAdmin.ChangeOnlinePin(this, m_aSelectedContact);
				}
				else
				{
					m_aAdmin.ChangeMediaPin(this, m_aSelectedContact);
				}
			}
		}


		private void _TanListEnable()
		{
			// These guards repeat the menu's enabling conditions, so a call without a matching
			// contact does nothing.
			if (m_aSelectedContact != null && m_aSelectedContact.IsPinTan)
			{
				m_aAdmin.TanListEnable(this, m_aSelectedContact);
			}
		}


		private void _RevokePinBlock()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsPinTan)
			{
				m_aAdmin.RevokePinBlock(this, m_aSelectedContact);
			}
		}


		private void _SubmitUserKeys()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRSA)
			{
				m_aAdmin.SubmitUserKeys(this, m_aSelectedContact);
			}
		}


		private void _KeyChange()
		{
			// Key change and profile change both require a synchronised RSA contact, as in
			// ContextMenu_Popup.
			if (m_aSelectedContact != null && m_aSelectedContact.IsRSA && m_aSelectedContact.IsSynchronised)
			{
				m_aAdmin.KeyChange(this, m_aSelectedContact);
			}
		}


		private void _ProfileChange()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRSA && m_aSelectedContact.IsSynchronised)
			{
				// The returned contact is the one to select; null leaves the list unchanged.
				FinContact aContact = m_aAdmin.ProfileChange(this, m_aSelectedContact);
				if (aContact != null)
				{
					this._UpdateListView(aContact);
				}
			}
		}


		private void _RequestBankKeys()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRSA)
			{
				m_aAdmin.RequestBankKeys(this, m_aSelectedContact);
			}
		}


		private void _CreateIniLetter()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRSA)
			{
				m_aAdmin.GenerateIniLetter(this, m_aSelectedContact);
			}
		}


		private void _UpdateSelectedContact()
		{
			// MultiSelect is off, so the count is 0 or 1; each Tag holds the FinContact that
			// _UpdateListView stored there.
			ListView.SelectedListViewItemCollection aSelItems = m_aContactsListView.SelectedItems;

			if (aSelItems.Count == 1)
			{
				ListViewItem aItem = aSelItems[0];
				m_aSelectedContact = (FinContact)aItem.Tag;

				// The three sync controls are enabled only while a contact is selected, which
				// keeps their clicks from acting with no selection.
				m_aSyncPictureBox.Enabled = true;
				m_aSyncLabel.Enabled = true;
				m_aSyncBodyText.Enabled = true;
			}
			else
			{
				m_aSelectedContact = null;

				m_aSyncPictureBox.Enabled = false;
				m_aSyncLabel.Enabled = false;
				m_aSyncBodyText.Enabled = false;
			}
		}


		private Icon _LoadIconResource(string sIconName)
		{
			// Icons are embedded resources named "Galvira.FinTS." plus the file name, loaded at
			// the system small-icon size to match the 16-pixel image lists.
			Assembly aCurrentAssembly = Assembly.GetExecutingAssembly();
			Stream oStream = aCurrentAssembly.GetManifestResourceStream("Galvira.FinTS." + sIconName);
			return new Icon(oStream, SystemInformation.SmallIconSize);
		}


		//
		//  Konstanten

		private const string CONTACTFILEFILTER = "XML Bankzugang (*.xml)|*.xml|Alle Dateien (*.*)|*.*";


		//
		//  Felder

		private FinContact m_aSelectedContact;
	}
}
