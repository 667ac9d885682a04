/*
 * Shows the contacts from an admin object's contact folder in a list and passes the user's
 * commands on them back to that admin. Any change that may alter the contacts is followed by a
 * full rebuild of the list, and each rebuild reads the selection back into m_aSelectedContact, the
 * one piece of state every command uses. The context menu, function keys, item activation and two
 * clickable command areas all lead to the same private action methods. Each action checks the
 * selection and the contact's kind (RSA or PIN/TAN) again before it calls the admin. Menu items
 * are enabled just before the menu opens, based on the contact's kind, whether it is synchronised,
 * and what its security medium can do.
 */
namespace Galvira.FinTS.Forms;

using System;
using System.IO;

using System.Drawing;
using System.Windows.Forms;

using Galvira.SmartCard;
using Galvira.FinTS.HHD;

public class FinAdminMainForm : Form
{
	/// <summary>
	/// Lists the contacts and carries out the contact operations; it is set only in the
	/// constructor, after a null check, so it is never null afterwards.
	/// </summary>
	private FinAdmin          m_aAdmin;

	private ContextMenuStrip  m_aContextMenu;
	private ToolStripMenuItem m_aEditContactMenuItem;
	private ToolStripMenuItem m_aDeleteContactMenuItem;
	private ToolStripMenuItem m_aExportContactMenuItem;
	private ToolStripMenuItem m_aImportContactMenuItem;
	private ToolStripMenuItem m_aSyncContactMenuItem;
	private ToolStripMenuItem m_aCreateContactIniLetterMenuItem;
	private ToolStripMenuItem m_aRequestBankKeysMenuItem;
	private ToolStripMenuItem m_aSubmitUserKeysMenuItem;
	private ToolStripMenuItem m_aKeyChangeMenuItem;
	private ToolStripMenuItem m_aProfileChangeMenuItem;
	private ToolStripMenuItem m_aChangePinMenuItem;
	private ToolStripMenuItem m_aRevokePinBlockMenuItem;
	private ToolStripMenuItem m_aReadersMenuItem;

	private ImageList         m_aImageList;
	private ImageList         m_aStateImageList;

	private Label             m_aHeadingLabel;
	private ListView          m_aContactsListView;
	private Panel             m_aCommandPanel;
	private PictureBox        m_aNewContactPictureBox;
	private Label             m_aNewContactLabel;
	private Label             m_aNewContactBodyText;
	private PictureBox        m_aSyncPictureBox;
	private Label             m_aSyncLabel;
	private Label             m_aSyncBodyText;

	/// <summary>
	/// Description and pattern pairs, shared by the export and import file dialogs.
	/// </summary>
	private const string CONTACTFILEFILTER =
	"XML Bankzugang (*.xml)|*.xml|" +
	"Alle Dateien (*.*)|*.*";

	/// <summary>
	/// Holds the Tag of the single selected list item, or null when nothing is selected; only
	/// _UpdateSelectedContact assigns it, so it is current only after that runs.
	/// </summary>
	private FinContact        m_aSelectedContact;
	
	public FinAdminMainForm(FinAdmin aAdmin)
	{
		if (aAdmin == null)
			throw new ArgumentNullException();

		m_aAdmin = aAdmin;

		// The controls must exist before _UpdateListView below fills the list.
		_InitializeComponent();

		// A help provider is created and attached to this form only when the admin has none yet,
		// and it is then stored on the admin.
		if (m_aAdmin.HelpProvider == null)
		{
			HelpProvider aProvider = new HelpProvider();

			aProvider.HelpNamespace = "FinAdmin.chm";

			aProvider.SetShowHelp(this, true);
			aProvider.SetHelpKeyword(this, "FinAdminMainForm");

			m_aAdmin.HelpProvider = aProvider;
		}

		// Fills the list with nothing preselected, which also leaves the sync command area
		// disabled.
		_UpdateListView(null);
	}

	public FinAdminMainForm(
		IFinContactFolder     aContactFolder,
		Banks.FinBanksFile   aBanksFile     ,
		Icon                  aIcon         ,
		String                sCaption      ):
		this(new FinAdmin(aContactFolder, aBanksFile))
	{
		// Constructor chaining runs _InitializeComponent first, so these assignments replace its
		// default icon and caption.
		this.Icon = aIcon;
		this.Text = sCaption;
	}

	public FinAdmin Admin
	{
		get
		{
			return m_aAdmin;
		}
	}

	/// <summary>
	/// Builds the controls with layout suspended, attaches them to their parents, then wires the
	/// events. The image lists must keep their order, because _UpdateListView uses fixed indexes: 0
	/// TanList, 1 RdhFile, 2 HbciCard for media, and 0 Success, 1 Warning, 2 Critical for state.
	/// </summary>
	private void _InitializeComponent()
	{
		this.m_aContextMenu              = new ContextMenuStrip();
		this.m_aEditContactMenuItem      = new ToolStripMenuItem();
		this.m_aDeleteContactMenuItem    = new ToolStripMenuItem();
		this.m_aExportContactMenuItem    = new ToolStripMenuItem();
		this.m_aImportContactMenuItem    = new ToolStripMenuItem();
		this.m_aSyncContactMenuItem      = new ToolStripMenuItem();
		this.m_aCreateContactIniLetterMenuItem = new ToolStripMenuItem();
		this.m_aRequestBankKeysMenuItem  = new ToolStripMenuItem();
		this.m_aSubmitUserKeysMenuItem   = new ToolStripMenuItem();
		this.m_aKeyChangeMenuItem        = new ToolStripMenuItem();
		this.m_aProfileChangeMenuItem    = new ToolStripMenuItem();
		this.m_aChangePinMenuItem        = new ToolStripMenuItem();
		this.m_aRevokePinBlockMenuItem   = new ToolStripMenuItem();
		this.m_aReadersMenuItem          = new ToolStripMenuItem();
		
		this.m_aImageList = new ImageList();
		this.m_aStateImageList = new ImageList();

		this.m_aHeadingLabel          = new Label();
		this.m_aContactsListView      = new ListView();
		this.m_aCommandPanel          = new Panel();
		this.m_aNewContactPictureBox  = new PictureBox();
		this.m_aNewContactLabel       = new Label();
		this.m_aNewContactBodyText    = new Label();
		this.m_aSyncPictureBox        = new PictureBox();
		this.m_aSyncLabel             = new Label();
		this.m_aSyncBodyText          = new Label();

		this.m_aCommandPanel.SuspendLayout();
		this.SuspendLayout();

		this.AutoScaleMode = AutoScaleMode.Dpi;
		this.AutoScaleDimensions = new SizeF(96F, 96F);

		this.m_aEditContactMenuItem.Text = "Bearbeiten"; 
		this.m_aDeleteContactMenuItem.Text = "Löschen"; 
		this.m_aExportContactMenuItem.Text = "Exportieren..."; 
		this.m_aImportContactMenuItem.Text = "Importieren..."; 
		this.m_aSyncContactMenuItem.Text = "Synchronisieren";
		this.m_aCreateContactIniLetterMenuItem.Text = "Ini-Brief erstellen";
		this.m_aRequestBankKeysMenuItem.Text = "Öffentliche Bankschlüssel abrufen";
		this.m_aSubmitUserKeysMenuItem.Text = "Öffentliche Kundenschlüssel übermitteln";
		this.m_aKeyChangeMenuItem.Text = "Schlüsseländerung";
		this.m_aProfileChangeMenuItem.Text = "Sicherheitsprofilwechsel...";
		this.m_aChangePinMenuItem.Text = "PIN/Passwort ändern...";
		this.m_aRevokePinBlockMenuItem.Text = "PIN-Sperre aufheben";
		this.m_aReadersMenuItem.Text = "Chipkartenleser";

		this.m_aContextMenu.Items.Add
		(
			this.m_aEditContactMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aDeleteContactMenuItem
		);

		this.m_aContextMenu.Items.Add(new ToolStripSeparator());

		this.m_aContextMenu.Items.Add
		(
			this.m_aExportContactMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aImportContactMenuItem
		);

		this.m_aContextMenu.Items.Add(new ToolStripSeparator());

		this.m_aContextMenu.Items.Add
		(
			this.m_aSyncContactMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aCreateContactIniLetterMenuItem
		);

		this.m_aContextMenu.Items.Add(new ToolStripSeparator());

		this.m_aContextMenu.Items.Add
		(
			this.m_aRequestBankKeysMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aSubmitUserKeysMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aKeyChangeMenuItem
		);
		
		this.m_aContextMenu.Items.Add
		(
			this.m_aProfileChangeMenuItem
		);
		
		this.m_aContextMenu.Items.Add(new ToolStripSeparator());

		this.m_aContextMenu.Items.Add
		(
			this.m_aChangePinMenuItem
		);

		this.m_aContextMenu.Items.Add
		(
			this.m_aRevokePinBlockMenuItem
		);

		this.m_aContextMenu.Items.Add(new ToolStripSeparator());

		this.m_aContextMenu.Items.Add
		(
			this.m_aReadersMenuItem
		);

		m_aImageList.ColorDepth = ColorDepth.Depth32Bit;
		m_aImageList.ImageSize = SystemInformation.SmallIconSize;
		m_aImageList.Images.Add(FinUI.LoadSmallIconResource("TanList.ico"));
		m_aImageList.Images.Add(FinUI.LoadSmallIconResource("RdhFile.ico"));
		m_aImageList.Images.Add(FinUI.LoadSmallIconResource("HbciCard.ico"));
		m_aImageList.Images.Add(FinUI.LoadSmallIconResource("RdhKey.ico"));

		m_aStateImageList.ColorDepth = ColorDepth.Depth32Bit;
		m_aStateImageList.ImageSize = SystemInformation.SmallIconSize;
		m_aStateImageList.Images.Add(FinUI.LoadSmallIconResource("Success.ico"));
		m_aStateImageList.Images.Add(FinUI.LoadSmallIconResource("Warning.ico"));
		m_aStateImageList.Images.Add(FinUI.LoadSmallIconResource("Critical.ico"));

		this.Icon = new Icon(GetType(), "FinAdmin.ico");
		this.Text = FinAdmin.DefaultCaption;
		this.Font = FinUI.FormFont;
		this.BackColor = FinUI.FormFillColor;
		this.ForeColor = FinUI.FormTextColor;
		this.ClientSize = new Size(536, 382);
		this.MinimumSize = this.Size;

		m_aHeadingLabel.Font = FinUI.HeadingTextFont;
		m_aHeadingLabel.ForeColor = FinUI.HeadingTextColor;
		m_aHeadingLabel.Text = "HBCI und FinTS Bankzugänge";
		m_aHeadingLabel.Bounds = new Rectangle(16, 16, 360, 24);
		m_aHeadingLabel.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Left |
			AnchorStyles.Right;

		m_aContactsListView.Font = FinUI.FormFont;
		m_aContactsListView.ForeColor = FinUI.ControlForeColor;
		m_aContactsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
		m_aContactsListView.View = View.Details;
		m_aContactsListView.MultiSelect = false;
		m_aContactsListView.FullRowSelect = true;
		m_aContactsListView.Sorting = SortOrder.Ascending;
		m_aContactsListView.ContextMenuStrip = m_aContextMenu;
		m_aContactsListView.SmallImageList = m_aImageList;
		m_aContactsListView.StateImageList = m_aStateImageList;
		m_aContactsListView.Bounds = new Rectangle(16, 48, 504, 184);
		m_aContactsListView.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Bottom |
			AnchorStyles.Left |
			AnchorStyles.Right;
		m_aContactsListView.Columns.Add("Bankzugang", 240, HorizontalAlignment.Left);
		m_aContactsListView.Columns.Add("BLZ", 64, HorizontalAlignment.Left);
		m_aContactsListView.Columns.Add("Benutzerkennung", 176, HorizontalAlignment.Left);

		m_aCommandPanel.BackColor = FinUI.CommandPanelColor;
		m_aCommandPanel.Bounds = new Rectangle(0, 246, 536, 136);
		m_aCommandPanel.Dock = DockStyle.Bottom;

		m_aNewContactPictureBox.BackColor = Color.Transparent;
		m_aNewContactPictureBox.Cursor = Cursors.Hand;
		m_aNewContactPictureBox.Image = FinUI.CommandLinkBullet;
		m_aNewContactPictureBox.Bounds = new Rectangle(16, 16, 32, 56);

		m_aNewContactLabel.Font = FinUI.MainInstructionFont;
		m_aNewContactLabel.ForeColor = FinUI.MainInstructionColor;
		m_aNewContactLabel.Cursor = Cursors.Hand;
		m_aNewContactLabel.Text = "Neuen Bankzugang einrichten...";
		m_aNewContactLabel.Bounds = new Rectangle(48, 16, 472, 24);
		m_aNewContactLabel.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Left |
			AnchorStyles.Right;

		m_aNewContactBodyText.Font = FinUI.FormFont;
		m_aNewContactBodyText.ForeColor = FinUI.BodyTextColor;
		m_aNewContactBodyText.Cursor = Cursors.Hand;
		m_aNewContactBodyText.Text = "Klicken Sie hier um einen neuen Bankzugang für das Online-Banking mit HBCI oder FinTS einzurichten.";
		m_aNewContactBodyText.Bounds = new Rectangle(48, 40, 472, 32);
		m_aNewContactBodyText.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Left |
			AnchorStyles.Right;

		m_aSyncPictureBox.BackColor = Color.Transparent;
		m_aSyncPictureBox.Cursor = Cursors.Hand;
		m_aSyncPictureBox.Image = FinUI.CommandLinkBullet;
		m_aSyncPictureBox.Bounds = new Rectangle(16, 72, 32, 56);

		m_aSyncLabel.Font = FinUI.MainInstructionFont;
		m_aSyncLabel.ForeColor = FinUI.MainInstructionColor;
		m_aSyncLabel.Cursor = Cursors.Hand;
		m_aSyncLabel.Text = "Bankzugang synchronisieren...";
		m_aSyncLabel.Bounds = new Rectangle(48, 72, 472, 24);
		m_aSyncLabel.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Left |
			AnchorStyles.Right;

		m_aSyncBodyText.Font = FinUI.FormFont;
		m_aSyncBodyText.ForeColor = FinUI.BodyTextColor;
		m_aSyncBodyText.FlatStyle = FlatStyle.System;
		m_aSyncBodyText.Cursor = Cursors.Hand;
		m_aSyncBodyText.Text = "Klicken Sie hier um den oben gewählten Bankzugang zu synchronisieren. " +
			"Alle mit einem Ausrufezeichen markierten Bankzugänge müssen noch synchronisiert werden!";
		m_aSyncBodyText.Bounds = new Rectangle(48, 96, 472, 32);
		m_aSyncBodyText.Anchor =
			AnchorStyles.Top |
			AnchorStyles.Left |
			AnchorStyles.Right;

		m_aHeadingLabel.Parent = this;
		m_aContactsListView.Parent = this;
		m_aCommandPanel.Parent = this;

		m_aNewContactPictureBox.Parent = m_aCommandPanel;
		m_aNewContactLabel.Parent = m_aCommandPanel;
		m_aNewContactBodyText.Parent = m_aCommandPanel;
		m_aSyncPictureBox.Parent = m_aCommandPanel;
		m_aSyncLabel.Parent = m_aCommandPanel;
		m_aSyncBodyText.Parent = m_aCommandPanel;

		m_aCommandPanel.ResumeLayout(false);

		this.ResumeLayout(false);

		m_aContextMenu.Opening += ContextMenu_Opening;

		m_aEditContactMenuItem.Click += EditContactMenuItem_Click;
		m_aDeleteContactMenuItem.Click += DeleteContactMenuItem_Click;
		m_aExportContactMenuItem.Click += ExportContactMenuItem_Click;
		m_aImportContactMenuItem.Click += ImportContactMenuItem_Click;
		m_aSyncContactMenuItem.Click += SyncContactMenuItem_Click;
		m_aCreateContactIniLetterMenuItem.Click += CreateContactIniLetterMenuItem_Click;
		m_aRequestBankKeysMenuItem.Click += RequestBankKeysMenuItem_Click;
		m_aSubmitUserKeysMenuItem.Click += SubmitUserKeysMenuItem_Click;
		m_aKeyChangeMenuItem.Click += KeyChangeMenuItem_Click;
		m_aProfileChangeMenuItem.Click += ProfileChangeMenuItem_Click;
		m_aChangePinMenuItem.Click += ChangePinMenuItem_Click;
		m_aRevokePinBlockMenuItem.Click += RevokePinBlockMenuItem_Click;
		m_aReadersMenuItem.Click += ReadersMenuItem_Click;

		m_aContactsListView.SelectedIndexChanged += ContactsListView_SelectedIndexChanged;
		m_aContactsListView.ItemActivate += ContactsListView_ItemActivate;
		m_aContactsListView.KeyDown += ContactsListView_KeyDown;

		m_aNewContactPictureBox.Click += NewContactPictureBox_Click;
		m_aNewContactLabel.Click += NewContactLabel_Click;
		m_aNewContactBodyText.Click += NewContactBodyText_Click;
		m_aSyncPictureBox.Click += SyncPictureBox_Click;
		m_aSyncLabel.Click += SyncLabel_Click;
		m_aSyncBodyText.Click += SyncBodyText_Click;
	}

	/// <summary>
	/// Runs on every opening, because the selection and the contact's state can change between
	/// openings. Example: a synchronised RSA contact with procedure version 10 whose medium lacks
	/// CanChangeUserKeys gets profile change enabled but key change disabled.
	/// </summary>
	private void ContextMenu_Opening(Object sender, System.ComponentModel.CancelEventArgs e)
	{
		Boolean bContact = m_aSelectedContact != null;
		Boolean bContactRSA = bContact && m_aSelectedContact.IsRSA;

		m_aEditContactMenuItem.Enabled = bContact;
		m_aDeleteContactMenuItem.Enabled = bContact;
		m_aExportContactMenuItem.Enabled = bContact;
		m_aSyncContactMenuItem.Enabled = bContact;
		m_aCreateContactIniLetterMenuItem.Enabled = bContactRSA;
		m_aRequestBankKeysMenuItem.Enabled = bContactRSA;
		m_aSubmitUserKeysMenuItem.Enabled = bContactRSA;
	
		// Both start off, and only the checks below can turn them on.
		m_aKeyChangeMenuItem.Enabled = false;
		m_aProfileChangeMenuItem.Enabled = false;

		if (bContact)
		{
			if (bContactRSA && m_aSelectedContact.IsSynchronised)
			{
				IFinSecurityMedia aMedia = m_aSelectedContact.SecurityMedia;
				if (aMedia != null &&
					(aMedia.Capabilities & FinSecurityMediaCaps.CanChangeUserKeys) != 0)
				{
					m_aKeyChangeMenuItem.Enabled = true;
				}

				// Only these RDH procedure versions (key files) allow a profile change; every other version
				// leaves it disabled.
				switch (m_aSelectedContact.SecurityProcVersion)
				{
				case 1:
				case 2:
				case 10:
					m_aProfileChangeMenuItem.Enabled = true;
					break;
				}
			}

			Boolean bChangePin = false;
			// RSA accesses change the PIN on the medium, which must report the CanChange flag.
			// PIN/TAN accesses ask the bank parameter data, so without BPD the option stays off.
			if (m_aSelectedContact.IsRSA)
			{
				IFinSecurityMedia aMedia = m_aSelectedContact.SecurityMedia;
				if (aMedia != null && (aMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.CanChange) != 0)
				{
					bChangePin = true;
				}
			}
			else if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
			{
				FinChangePinBuilder aOrder = new FinChangePinBuilder(m_aSelectedContact);
				bChangePin = aOrder.IsSupported;
			}
			m_aChangePinMenuItem.Enabled = bChangePin;

			// Revoking a PIN block is offered only to PIN/TAN contacts that have bank parameter
			// data, and the builder decides whether the bank supports it.
			if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
			{
				FinRevokePinBlockBuilder aOrder = new FinRevokePinBlockBuilder(m_aSelectedContact);
				m_aRevokePinBlockMenuItem.Enabled = aOrder.IsSupported;
			}
			else
			{
				m_aRevokePinBlockMenuItem.Enabled = false;
			}
		}
		else
		{
			m_aChangePinMenuItem.Enabled = false;
			m_aRevokePinBlockMenuItem.Enabled = false;
		}
	}

	private void EditContactMenuItem_Click(Object sender, EventArgs e)
	{
		_EditSelectedContact();
	}

	private void DeleteContactMenuItem_Click(Object sender, EventArgs e)
	{
		_DeleteSelectedContact();
	}

	private void ExportContactMenuItem_Click(Object sender, EventArgs e)
	{
		_ExportSelectedContact();
	}

	private void ImportContactMenuItem_Click(Object sender, EventArgs e)
	{
		_ImportContact();
	}

	private void SyncContactMenuItem_Click(Object sender, EventArgs e)
	{
		_SyncSelectedContact();
	}

	private void CreateContactIniLetterMenuItem_Click(Object sender, EventArgs e)
	{
		_CreateIniLetter();
	}

	private void RequestBankKeysMenuItem_Click(Object sender, EventArgs e)
	{
		_RequestBankKeys();
	}

	private void SubmitUserKeysMenuItem_Click(Object sender, EventArgs e)
	{
		_SubmitUserKeys();
	}

	private void KeyChangeMenuItem_Click(Object sender, EventArgs e)
	{
		_KeyChange();
	}

	private void ProfileChangeMenuItem_Click(Object sender, EventArgs e)
	{
		_ProfileChange();
	}

	private void ChangePinMenuItem_Click(Object sender, EventArgs e)
	{
		_ChangePin();
	}

	private void RevokePinBlockMenuItem_Click(Object sender, EventArgs e)
	{
		_RevokePinBlock();
	}

	private void ContactsListView_SelectedIndexChanged(Object sender, EventArgs e)
	{
		_UpdateSelectedContact();
	}

	private void ContactsListView_ItemActivate(Object aSender, EventArgs e)
	{
		_EditSelectedContact();
	}

	/// <summary>
	/// Setting Handled keeps the list view from processing the key any further. F5 reloads the
	/// folder and keeps the current contact selected.
	/// </summary>
	private void ContactsListView_KeyDown(Object sender, KeyEventArgs e)
	{
		switch (e.KeyCode)
		{
		case Keys.Delete:
			_DeleteSelectedContact();
			e.Handled = true;
			break;

		case Keys.F2:
			_EditSelectedContact();
			e.Handled = true;
			break;

		case Keys.F3:
			_SyncSelectedContact();
			e.Handled = true;
			break;

		case Keys.F5:
			_UpdateListView(m_aSelectedContact);
			e.Handled = true;
			break;
		}
	}

	private void NewContactPictureBox_Click(Object sender, EventArgs e)
	{
		_NewContact();
	}

	private void NewContactLabel_Click(Object sender, EventArgs e)
	{
		_NewContact();
	}

	private void NewContactBodyText_Click(Object sender, EventArgs e)
	{
		_NewContact();
	}

	private void SyncPictureBox_Click(Object sender, EventArgs e)
	{
		_SyncSelectedContact();
	}

	private void SyncLabel_Click(Object sender, EventArgs e)
	{
		_SyncSelectedContact();
	}

	private void SyncBodyText_Click(Object sender, EventArgs e)
	{
		_SyncSelectedContact();
	}

	private void ReadersMenuItem_Click(Object sender, EventArgs e)
	{
		// A modal dialog for card readers, disposed once it closes.
		FinSCardForm aForm = new FinSCardForm(this.Icon, this.Text);
		aForm.ShowDialog(this);
		aForm.Dispose();
	}

	/// <summary>
	/// Clears and rebuilds every item inside BeginUpdate/EndUpdate. The contact to reselect is
	/// matched with ==, and a null argument selects nothing. The old items are discarded, so the
	/// method ends by re-reading the selection.
	/// </summary>
	private void _UpdateListView(FinContact aSelectContact)
	{
		m_aContactsListView.BeginUpdate();
		m_aContactsListView.Items.Clear();

		// One bold font is shared by all items. Because UseItemStyleForSubItems is false, the bank
		// code and user ID columns keep the list font.
		Font aDefaultFont = new Font
		(
			m_aContactsListView.Font.Name,
			m_aContactsListView.Font.Size,
			FontStyle.Bold
		);

		Int32 iSelectedItem = -1;

		foreach (FinContact aContact in m_aAdmin.ContactFolder)
		{
			ListViewItem aListViewItem =
				new ListViewItem(aContact.ContactName);

			aListViewItem.Tag = aContact;
			aListViewItem.Font = aDefaultFont;
			aListViewItem.UseItemStyleForSubItems = false;

			FinSecurityMediaType eMedia = aContact.SecurityMediaType;
			String sMediaID = aContact.SecurityMediaID;
			Int32 iImageIndex = 0;
			Int32 iStateIndex = 0;

			switch (eMedia)
			{
			case FinSecurityMediaType.None:
				iImageIndex = 0;
				break;

			case FinSecurityMediaType.KeyFile:
				iImageIndex = 1;
				break;

			case FinSecurityMediaType.SmartCard:
				iImageIndex = 2;
				break;

			default:
				iImageIndex = 0;
				break;
			}

			// Example: an unsynchronised key-file contact whose file is missing first gets state
			// 1, and the key-file check below then raises it to 2, so Critical wins over Warning.
			if (!aContact.IsSynchronised)
			    iStateIndex = 1;

			if (eMedia == FinSecurityMediaType.KeyFile)
			{
				if (sMediaID == null || sMediaID == "" || !File.Exists(sMediaID))
				{
					iStateIndex = 2;
				}
			}

			aListViewItem.ImageIndex = iImageIndex;
			aListViewItem.StateImageIndex = iStateIndex;

			// Sub items must be added in column order: bank code, then user ID.
			aListViewItem.SubItems.Add(aContact.BankCode);
			aListViewItem.SubItems.Add(aContact.UserID);

			m_aContactsListView.Items.Add(aListViewItem);
			
			// Selected is set after Add so that the item is already in the list.
			if (aContact == aSelectContact)
			{
				aListViewItem.Selected = true;
				iSelectedItem = m_aContactsListView.Items.Count - 1;
			}
		}

		m_aContactsListView.EndUpdate();

		if (iSelectedItem >= 0)
		{
			m_aContactsListView.EnsureVisible(iSelectedItem);
		}

		// Keeps m_aSelectedContact in line with the rebuilt items.
		_UpdateSelectedContact();
	}
	
	private void _NewContact()
	{
		// A null result means nothing was created, and the list is left as it is.
		FinContact aNew = m_aAdmin.NewContact(this);
		if (aNew != null)
		{
			_UpdateListView(aNew);
		}
	}

	private void _EditSelectedContact()
	{
		if (m_aSelectedContact != null)
		{
			// The list is rebuilt only when the edit dialog confirms, and the edited contact stays
			// selected.
			if (DialogResult.OK == m_aAdmin.EditContact(this, m_aSelectedContact))
			{
				_UpdateListView(m_aSelectedContact);
			}
		}
	}

	private void _DeleteSelectedContact()
	{
		if (m_aSelectedContact != null)
		{
			// After a confirmed delete, the list is rebuilt with nothing selected.
			if (DialogResult.OK == m_aAdmin.DeleteContact(this, m_aSelectedContact))
			{
				_UpdateListView(null);
			}
		}
	}

	private void _ExportSelectedContact()
	{
		if (m_aSelectedContact != null)
		{
			SaveFileDialog aDlg = new SaveFileDialog();

			aDlg.Filter = CONTACTFILEFILTER;
			// The contact is written only if the user picks a file.
			if (aDlg.ShowDialog(this) == DialogResult.OK)
			{
				m_aSelectedContact.SaveAs(aDlg.FileName);
			}
		}
	}

	private void _ImportContact()
	{
		OpenFileDialog aDlg = new OpenFileDialog();

		aDlg.Filter = CONTACTFILEFILTER;
		if (aDlg.ShowDialog(this) == DialogResult.OK)
		{
			// The imported contact is passed to _UpdateListView so that it becomes the selection.
			FinContact aContact = m_aAdmin.ImportContact(aDlg.FileName);

			_UpdateListView(aContact);
		}
	}

	private void _SyncSelectedContact()
	{
		if (m_aSelectedContact != null)
		{
			// The list is rebuilt whatever the outcome, because syncing can change the
			// synchronised flag behind the warning icon.
			m_aAdmin.SyncContact(this, m_aSelectedContact);
			_UpdateListView(m_aSelectedContact);
		}
	}

	private void _ChangePin()
	{
		if (m_aSelectedContact != null)
		{
			// A contact with no security medium changes its PIN online with the bank; any other
			// contact changes the PIN of its medium.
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

	private void _RevokePinBlock()
	{
		// Each action checks the contact kind again, because the menu's enabled state is only
		// worked out when the menu opens, and keys or command areas can call these methods
		// directly.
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
		if (m_aSelectedContact != null && m_aSelectedContact.IsRSA && m_aSelectedContact.IsSynchronised)
		{
			m_aAdmin.KeyChange(this, m_aSelectedContact);
		}
	}

	private void _ProfileChange()
	{
		if (m_aSelectedContact != null && m_aSelectedContact.IsRSA && m_aSelectedContact.IsSynchronised)
		{
			// The profile change may return a different contact object, which then becomes the
			// selection; null leaves the list unchanged.
			FinContact aContact = m_aAdmin.ProfileChange(this, m_aSelectedContact);
			if (aContact != null)
			{
				_UpdateListView(aContact);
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

	/// <summary>
	/// MultiSelect is off, so the count is 0 or 1. The sync command area is usable only while a
	/// contact is selected.
	/// </summary>
	private void _UpdateSelectedContact()
	{
		ListView.SelectedListViewItemCollection aSelected =
			m_aContactsListView.SelectedItems;

		if (aSelected.Count == 1)
		{
			ListViewItem aListViewItem = aSelected[0];
			m_aSelectedContact = (FinContact)aListViewItem.Tag;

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
}
