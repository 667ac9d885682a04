/*
 * Shows the users in the access control list that a protected spooler folder keeps, and lets the
 * admin add or delete them. FillIn stores one folder both as the spooler folder and as the folder
 * whose list is shown, then fills the list view. Adding opens the create form and reloads the view
 * on OK. Deleting removes the selected user, passes the changed list back through
 * UpdateAccessControlList and reloads. The root user has its own icon, and neither the context
 * menu nor the delete handler will remove it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Galvira.Win32;
namespace Galvira.EBICS.Admin
{
/// <summary>
/// A general form used for manipulating the global spooler user settings.
/// </summary>
public class EbicsSpoolerUserSettingsForm : ThemeForm
{
public EbicsSpoolerUserSettingsForm() : 
	base(new EbicsSpoolerUserSettingsPanel())
{
	Text = Txt.Get("EbicsSpoolerUserSettingsForm_Caption");
	this.Icon = Resources.LoadIcon(this, "User.ico");
}
}
/// <summary>
/// A general panel used for manipulating the global spooler user settings.
/// </summary>
public class EbicsSpoolerUserSettingsPanel : SettingsPanel
{
public EbicsSpoolerUserSettingsPanel() : 
	base(Txt.Get("EbicsSpoolerUserSettingsPanel_Tab"))
{
	//
	// Initialize image lists
	//
	m_aUserImageList = new ImageList();
	m_aUserImageList.ColorDepth = ColorDepth.Depth32Bit;
	m_aUserImageList.ImageSize = Resources.SmallIconSize;
	// The order is relied on: index 0 is the plain user icon and index 1 the root icon, as chosen
	// in _FillUserListBox.
	m_aUserImageList.Images.Add(Resources.LoadSmallIcon(this, "User.ico"));
	m_aUserImageList.Images.Add(Resources.LoadSmallIcon(this, "UserRoot.ico"));
	AddSubHeading(Txt.Get("EbicsSpoolerUserSettingsPanel_SubHeader"));
	AddBodyText(Txt.Get("EbicsSpoolerUserSettingsPanel_InfoLabel"));
	//
	// Setup context menu
	//
	m_aContextMenu = new ContextMenuStrip();
	m_aContextMenu.Opening += ContextMenu_Opening;
	m_aDeleteMenuItem = m_aContextMenu.Items.Add(Txt.Get("Delete"));
	m_aDeleteMenuItem.Click += DeleteMenuItem_Click;
	//
	// Initialize list view
	//
	m_aUserListView = new ListView();
	m_aUserListView.Font = Theme.ControlFont;
	m_aUserListView.ForeColor = Theme.ControlForeColor;
	m_aUserListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
	m_aUserListView.BorderStyle = BorderStyle.FixedSingle;
	m_aUserListView.View = View.Details;
	// Single selection matches _GetSelectedUser, which returns null unless exactly one row is
	// selected.
	m_aUserListView.MultiSelect = false;
	m_aUserListView.FullRowSelect = true;
	// Rows are sorted by user name, not kept in the order of the access control list.
	m_aUserListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
	m_aUserListView.SmallImageList = m_aUserImageList;
	m_aUserListView.ContextMenuStrip = m_aContextMenu;
	m_aUserListView.Columns.Add(Txt.Get("EbicsSpoolerUserSettingsPanel_UserNameColumn"), 
		m_aUserListView.LogicalToDeviceUnits(256), HorizontalAlignment.Left);
	AddControl(null, m_aUserListView, 80);
	//
	// Initialize button by adding a command link
	//
	Image aIcon = Resources.LoadMediumIcon(this, "Bullet.ico").ToBitmap();
	m_aAddUserCommandLink = AddCommandLink(aIcon, 
		Txt.Get("EbicsSpoolerUserSettingsPanel_AddUserCommandLink"),
		Txt.Get("EbicsSpoolerUserSettingsPanel_AddUserCommandInfo"));
	m_aAddUserCommandLink.Click += AddUserCommandLink_Click;
}
/// <summary>
/// Fill in the provided EbicsFileSpoolerFolder object into the panel.
/// </summary>
/// <param name="aObject"></param>
public override void FillIn(object aObject)
{
	m_aSpoolerFolder = (EbicsFileSpoolerFolder)aObject;
	// The same folder fills both roles, so ObtainAccessControlList is always called with the
	// spooler folder as its own user folder.
	m_aCurrentSpoolerFolder = m_aSpoolerFolder;
	_FillUserListBox();
}
#region List view and context menu event handlers
private void ContextMenu_Opening(object sender, CancelEventArgs e)
{
	EbicsFileSpoolerAccessControlEntry aUser = _GetSelectedUser();
	// With nothing selected, or with root selected, the menu still opens but Delete is greyed out.
	m_aDeleteMenuItem.Enabled = (aUser != null && aUser.UserName != "root");
}
private void DeleteMenuItem_Click(object sender, EventArgs e)
{
	EbicsFileSpoolerAccessControlEntry aUser = _GetSelectedUser();
	// The root and null checks are repeated here, so the handler does not depend on the state set
	// in Opening.
	if (aUser == null || aUser.UserName == "root")
		return;
	EbicsFileSpoolerAccessControlList aAccessControlList = 
		m_aSpoolerFolder.ObtainAccessControlList(m_aCurrentSpoolerFolder);
	// DeleteUser changes the fetched list in memory, and UpdateAccessControlList hands it back to
	// the folder before the view is reloaded.
	aAccessControlList.DeleteUser(aUser.UserName);
	m_aSpoolerFolder.UpdateAccessControlList(m_aCurrentSpoolerFolder, aAccessControlList);
	_FillUserListBox();
}
#endregion
#region Control label click event handlers
private void AddUserCommandLink_Click(object sender, EventArgs e)
{
	EbicsSpoolerUserCreateForm aForm = 
		new EbicsSpoolerUserCreateForm(m_aSpoolerFolder, m_aCurrentSpoolerFolder);
	// The view is reloaded only when the dialog returns OK.
	if (aForm.ShowForm(this, null) == DialogResult.OK)
	{
		_FillUserListBox();
	}
}
#endregion
#region Implementation
private void _FillUserListBox()
{
	// Cleared first so every reload shows only the freshly obtained list. Before FillIn has run,
	// or for an unprotected folder, the view stays empty, and the short-circuit keeps a null
	// m_aSpoolerFolder from being touched.
	m_aUserListView.Items.Clear();
	if (m_aCurrentSpoolerFolder != null && m_aSpoolerFolder.IsProtected)
	{
		EbicsFileSpoolerAccessControlList aAccessControlList =
			m_aSpoolerFolder.ObtainAccessControlList(m_aCurrentSpoolerFolder);
		foreach (EbicsFileSpoolerAccessControlEntry aUser in aAccessControlList)
		{
			ListViewItem aItem = new ListViewItem();
			// The entry is kept in Tag so _GetSelectedUser can get it back without a lookup by
			// name.
			aItem.Tag = aUser;
			aItem.Text = aUser.UserName;
			aItem.Font = new Font(m_aUserListView.Font, FontStyle.Bold);
			// Root gets image 1, every other user gets image 0.
			aItem.ImageIndex = (aUser.UserName == "root" ? 1 : 0);
			aItem.UseItemStyleForSubItems = false;
			m_aUserListView.Items.Add(aItem);
		}
	}
}
private EbicsFileSpoolerAccessControlEntry _GetSelectedUser()
{
	ListView.SelectedListViewItemCollection aSelection = 
		m_aUserListView.SelectedItems;
	// This covers an empty selection; more than one selected row cannot occur because MultiSelect
	// is off.
	if (aSelection.Count != 1)
		return null;
	return (EbicsFileSpoolerAccessControlEntry)aSelection[0].Tag;	
}
#endregion
#region Implementation data
private EbicsFileSpoolerFolder m_aSpoolerFolder;
private EbicsFileFolder m_aCurrentSpoolerFolder;
private ListView m_aUserListView;
private ImageList m_aUserImageList;
private ContextMenuStrip m_aContextMenu;
private ToolStripItem m_aDeleteMenuItem;
private ThemeCommandLink m_aAddUserCommandLink;
#endregion
}
}
