/*
 * Collects a name and a twice-typed password for a new spooler user, and adds them as an access
 * entry for one user folder on a spooler folder. The form only hosts the panel and sets its
 * caption and icon. The panel's IsAcceptable does quick length checks. OnPanelValidate refuses
 * empty, root, duplicate or mismatched input. ReadOut stores the trimmed name with the password.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Galvira.Win32;
namespace Galvira.EBICS.Admin
{
/// <summary>
/// A form class hosting a EbicsSpoolerUserCreatePanel for creating a new spooler user.
/// </summary>
public class EbicsSpoolerUserCreateForm : ThemeForm
{
public EbicsSpoolerUserCreateForm(
	EbicsFileSpoolerFolder aSpoolerFolder,
	EbicsFileFolder aUserFolder) : base(new EbicsSpoolerUserCreatePanel(aSpoolerFolder, aUserFolder))
{
	Text = Txt.Get("EbicsSpoolerUserCreateForm_Caption");
	Icon = Resources.LoadIcon(this, "UserAdd.ico");
}
}
/// <summary>
/// The control panel used for creating a new spooler user.
/// </summary>
public class EbicsSpoolerUserCreatePanel : ThemePanel
{
public EbicsSpoolerUserCreatePanel(
	EbicsFileSpoolerFolder aSpoolerFolder,
	EbicsFileFolder aUserFolder)
{
	m_aSpoolerFolder = aSpoolerFolder;
	m_aUserFolder = aUserFolder;
	AddSubHeading(Txt.Get("EbicsSpoolerUserCreatePanel_SubHeading"));
	AddBodyText(Txt.Get("EbicsSpoolerUserCreatePanel_BodyText"));
	m_aUserNameTextBox = AddTextBox(Txt.Get("EbicsSpoolerUserCreatePanel_UserNameLabel"));
	m_aPasswordTextBox = AddTextBox(Txt.Get("EbicsSpoolerUserCreatePanel_PasswordLabel"));
	m_aPasswordTextBox.UseSystemPasswordChar = true;
	m_aConfirmTextBox = AddTextBox(Txt.Get("EbicsSpoolerUserCreatePanel_ConfirmLabel"));
	m_aConfirmTextBox.UseSystemPasswordChar = true;
}
public override bool IsAcceptable
{
	get
	{
		// Only lengths are compared here, so two different passwords of equal length pass. A name
		// made only of spaces also passes, since trimming happens in OnPanelValidate.
		return 
			m_aUserNameTextBox.TextLength > 0 &&
			m_aPasswordTextBox.TextLength > 0 &&
			m_aPasswordTextBox.TextLength == m_aConfirmTextBox.TextLength;
	}
}
public override bool OnPanelValidate()
{
	EbicsFileSpoolerAccessControlList aAccessControlList = 
		m_aSpoolerFolder.ObtainAccessControlList(m_aUserFolder);
	// Trimmed so that " ops " is checked, and later stored by ReadOut, as "ops".
	string sUserName = m_aUserNameTextBox.Text.Trim();
	if (string.IsNullOrEmpty(sUserName))
	{
		MsgBox.ShowError("EbicsSpoolerUserCreatePanel_ErrorUserNameRequired");
		return false;
	}
	else if (sUserName == "root")
	{
		// The root name is reserved; the user settings panel gives root its own icon and never
		// deletes it.
		MsgBox.ShowError("EbicsSpoolerUserCreatePanel_ErrorUserNameCannotBeRoot");
		return false;
	}
	else if (aAccessControlList.FindUser(sUserName) != null)
	{
		// Refuses a name that is already in the access list fetched at the top of this method.
		MsgBox.ShowError("EbicsSpoolerUserCreatePanel_ErrorUserNameAlreadyExists");
		return false;
	}
	else if (m_aPasswordTextBox.Text != m_aConfirmTextBox.Text)
	{
		MsgBox.ShowError("EbicsSpoolerUserCreatePanel_ErrorPasswordMismatch");
		// Both password boxes are cleared and focus goes back to the first, so the user must type
		// both again.
		m_aPasswordTextBox.Text = null;
		m_aConfirmTextBox.Text = null;
		m_aPasswordTextBox.Select();
		return false;
	}
	return true;
}
public override void ReadOut(object aObject)
{
	string sUserName = m_aUserNameTextBox.Text.Trim();
	string sPassword = m_aPasswordTextBox.Text;
	EbicsFileSpoolerCredentials aCredentials = new EbicsFileSpoolerCredentials(sUserName, sPassword);
	// aObject is not used; the entry goes to the user folder given at construction. The password
	// is kept untrimmed, unlike the name.
	m_aSpoolerFolder.AddAccessControlEntry(m_aUserFolder, aCredentials);
}
protected override Size DefaultSize
{
	get { return new Size(480, 200); }
}
#region Implementation data
private ThemeTextBox m_aUserNameTextBox;
private ThemeTextBox m_aPasswordTextBox;
private ThemeTextBox m_aConfirmTextBox;
private EbicsFileSpoolerFolder m_aSpoolerFolder;
private EbicsFileFolder m_aUserFolder;
#endregion
}
}
