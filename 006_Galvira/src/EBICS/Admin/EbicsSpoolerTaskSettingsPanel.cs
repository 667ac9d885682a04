using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Galvira.Win32;
namespace Galvira.EBICS.Admin
{
/// <summary>
/// This user control is used to let the user make settings for the 
/// EBICS file spooler task.
/// </summary>
public class EbicsSpoolerTaskSettingsPanel : SettingsPanel
{
/// <summary>
/// Construct dialog.
/// </summary>
public EbicsSpoolerTaskSettingsPanel() : 
	base(Txt.Get("EbicsSpoolerTaskSettingsPanel_Tab"))
{
	// The combo box rows are added in this array's order, so a combo index maps straight to
	// m_vPeriods[index]; both must stay in step.
	m_vPeriods = EbicsSpoolerTaskPeriodConverter.GetAllPeriods();
	AddBodyText(Txt.Get("EbicsSpoolerTaskSettingsPanel_InfoText"));
	m_aSpoolerTaskEnableCheckBox = 
		AddCheckBox(Txt.Get("EbicsSpoolerTaskSettingsPanel_EnableCheckBox"), true);
	m_aSpoolerTaskPeriodComboBox = 
		AddComboBox(Txt.Get("EbicsSpoolerTaskSettingsPanel_PeriodLabel"), 
					ComboBoxStyle.DropDownList);
	// Each period adds one row at the same position as in m_vPeriods, which _SetPeriod and
	// _GetPeriod rely on.
	foreach (EbicsSpoolerTaskPeriod nPeriod in m_vPeriods)
	{
		m_aSpoolerTaskPeriodComboBox.Items.Add(
			EbicsSpoolerTaskPeriodConverter.GetDescription(nPeriod));
	}
	AddSpace(8);
	AddBodyText(Txt.Get("EbicsSpoolerTaskSettingsPanel_SpoolerBinaryPathInfoLabel"));
	m_aSpoolerBinaryPathTextBox =
		AddTextBox(Txt.Get("EbicsSpoolerTaskSettingsPanel_SpoolerBinaryPathLabel"));
	m_aSelectSpoolerBinaryPathButton = AddAccessoryButton(
		m_aSpoolerBinaryPathTextBox, null, 
		Txt.Get("EbicsSpoolerTaskSettingsPanel_SpoolerBinaryPathToolTip"));
	m_aSelectSpoolerBinaryPathButton.Image =
		Resources.LoadSmallIcon(this, "FolderOpen.ico").ToBitmap();
	m_aSelectSpoolerBinaryPathButton.Click += 
		new EventHandler(SelectSpoolerBinaryPathButton_Click);	
	AddBodyText(Txt.Get("EbicsSpoolerTaskSettingsPanel_UserInfoText"));
	m_aSpoolerUserNameTextBox = 
		AddTextBox(Txt.Get("EbicsSpoolerTaskSettingsPanel_UserNameLabel"));
	// "root" is also the name ReadOut and the execute link use when this box is left empty.
	m_aSpoolerUserNameTextBox.HintText = "root";
	m_aSpoolerPasswordTextBox = 
		AddTextBox(Txt.Get("EbicsSpoolerTaskSettingsPanel_PasswordLabel"));
	m_aSpoolerPasswordTextBox.UseSystemPasswordChar = true;
	System.Drawing.Image aIcon = 
		Resources.LoadMediumIcon(this, "Bullet.ico").ToBitmap();
	AddSpace(16);
	m_aExecuteSpoolerCommandLink = AddCommandLink
	(
		aIcon, 
		Txt.Get("EbicsSpoolerTaskSettingsPanel_ExecuteSpoolerCommandLink"),
		Txt.Get("EbicsSpoolerTaskSettingsPanel_ExecuteSpoolerCommandInfo")
	);
	m_aExecuteSpoolerCommandLink.Click += 
		new EventHandler(ExecuteSpoolerCommandLink_Click);
}
public override void FillIn(object aObject)
{
	m_aSpoolerFolder = (EbicsFileSpoolerFolder)aObject;
	// we need to manage only one single task for all spooler folders,
	// so EbicsSpoolerFolder should not be involved here.
	m_aSpoolerTask = EbicsSpoolerTask.ProduceTask(EbicsSpoolerTask.ProduceOption.Existing);
	if (m_aSpoolerTask != null)
	{
		m_aSpoolerTaskEnableCheckBox.Checked = m_aSpoolerTask.IsEnabled;
		_SetPeriod(m_aSpoolerTask.Period);
	}
	else
	{
		m_aSpoolerTaskEnableCheckBox.Checked = false;
		// With no existing task, nothing is selected; IsAcceptable then rejects the panel until a
		// period is picked, but only if the task is enabled.
		m_aSpoolerTaskPeriodComboBox.SelectedIndex = -1;
	}
	// Get spooler binary path either from the registry or, if this isn't
	// defined, try the currently running executable assembly's path.
	string sSpoolerBinaryPath = EbicsConfig.SpoolerBinaryPath;
	if (string.IsNullOrEmpty(sSpoolerBinaryPath))
	{
		string sExecutablePath = 
			Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		// The fallback is taken only if EbicsSpooler.exe sits next to this assembly; otherwise the
		// box stays empty and IsAcceptable fails.
		if (_IsValidSpoolerBinaryPath(sExecutablePath))
		{
			sSpoolerBinaryPath = sExecutablePath;
		}
	}
	m_aSpoolerBinaryPathTextBox.Text = sSpoolerBinaryPath;
	// Initialize user credentials
	if (m_aSpoolerFolder.IsProtected)
	{
		m_aSpoolerUserNameTextBox.Enabled = true;
		m_aSpoolerPasswordTextBox.Enabled = true;
		EbicsFileSpoolerCredentials aCredentials = 
			EbicsConfig.GetSpoolerCredentials();
		// Only the password comes from the credentials object; the user name is read from
		// EbicsConfig.SpoolerUserName.
		if (aCredentials != null)
		{
			m_aSpoolerUserNameTextBox.Text = EbicsConfig.SpoolerUserName;
			m_aSpoolerPasswordTextBox.Text = aCredentials.Password;
		}
		else 
		{
			m_aSpoolerUserNameTextBox.Text = null;
			m_aSpoolerPasswordTextBox.Text = null;
		}
	}
	else
	{
		// This isn't the protected folder, so user credentials do not apply.
		m_aSpoolerUserNameTextBox.Text = null;
		m_aSpoolerUserNameTextBox.Enabled = false;
		m_aSpoolerPasswordTextBox.Text = null;
		m_aSpoolerPasswordTextBox.Enabled = false;
	}
}
public override bool IsAcceptable
{
	get
	{
		bool bTaskEnabled = m_aSpoolerTaskEnableCheckBox.Checked;
		// Getting this property also enables or disables the period combo box, so the combo
		// follows the check box whenever acceptance is re-evaluated.
		m_aSpoolerTaskPeriodComboBox.Enabled = bTaskEnabled;
		if (!_IsValidSpoolerBinaryPath(m_aSpoolerBinaryPathTextBox.Text))
			return false;
		// The password box is enabled only for a protected folder, so a password is required only
		// there.
		if (m_aSpoolerPasswordTextBox.Enabled && 
			string.IsNullOrEmpty(m_aSpoolerPasswordTextBox.Text))
			return false;
		if (bTaskEnabled && 
			m_aSpoolerTaskPeriodComboBox.SelectedIndex < 0)
			return false;
		return true;
	}
}
public override void ReadOut(object aObject)
{
	// Read out spooler binary path if changed.
	bool bRecreateTask = false;
	// A changed binary path forces the task to be recreated even when enablement and period are
	// unchanged.
	if (EbicsConfig.SpoolerBinaryPath != m_aSpoolerBinaryPathTextBox.Text)
	{
		EbicsConfig.SpoolerBinaryPath = m_aSpoolerBinaryPathTextBox.Text;
		bRecreateTask = true;
	}
	// Read out spooler task settings if The corresponding
	// parameter was changed or no task object was initialized yet.
	bool bTaskEnabled = m_aSpoolerTaskEnableCheckBox.Checked;
	EbicsSpoolerTaskPeriod nPeriod = _GetPeriod();
	// A null m_aSpoolerTask means none existed at FillIn, so one is created here even if nothing
	// else changed.
	if (bRecreateTask || 
		m_aSpoolerTask == null ||
		m_aSpoolerTask.IsEnabled != bTaskEnabled || 
		m_aSpoolerTask.Period != nPeriod)
	{
		m_aSpoolerTask = 
			EbicsSpoolerTask.ProduceTask(EbicsSpoolerTask.ProduceOption.Recreate);
		if (m_aSpoolerTask != null)
		{
			m_aSpoolerTask.IsEnabled = bTaskEnabled;
			m_aSpoolerTask.Period = nPeriod;
		}
	}
	// Read out spooler user credentials
	EbicsFileSpoolerCredentials aCredentials = null;
	if (m_aSpoolerFolder.IsProtected)
	{
		string sUserName = m_aSpoolerUserNameTextBox.Text;
		// An empty user name falls back to "root", matching the hint text.
		if (string.IsNullOrEmpty(sUserName))
			sUserName = "root";
		string sPassword = m_aSpoolerPasswordTextBox.Text;
		// An empty password stores null credentials, even for a protected folder.
		if (!string.IsNullOrEmpty(sPassword))
		{
			aCredentials = new EbicsFileSpoolerCredentials(sUserName, sPassword);
		}
		EbicsConfig.StoreSpoolerCredentials(aCredentials);
	}
	else
	{
		// Not protected, so store null, meaning that there are no credentials.
		EbicsConfig.StoreSpoolerCredentials(null);
	}
}
#region SpoolerBinaryPath button event handlers
private void SelectSpoolerBinaryPathButton_Click(object sender, EventArgs e)
{
	if (m_aFolderBrowser == null)
	{
		m_aFolderBrowser = new FolderBrowserDialog();
	}
	m_aFolderBrowser.SelectedPath = m_aSpoolerBinaryPathTextBox.Text;
	if (m_aFolderBrowser.ShowDialog(this) == DialogResult.OK)
	{
		m_aSpoolerBinaryPathTextBox.Text = m_aFolderBrowser.SelectedPath;
	}
}
#endregion
#region ExecuteSpoolerCommandLink control methods
private void ExecuteSpoolerCommandLink_Click(object sender, EventArgs e)
{
	EbicsFileSpoolerCredentials aCredentials = null;
	if (m_aSpoolerFolder.IsProtected)
	{
		string sUserName = m_aSpoolerUserNameTextBox.Text;
		// Same credential rules as ReadOut: empty name becomes "root", empty password means no
		// credentials.
		if (string.IsNullOrEmpty(sUserName))
			sUserName = "root";
		string sPassword = m_aSpoolerPasswordTextBox.Text;
		if (!string.IsNullOrEmpty(sPassword))
		{
			aCredentials = new EbicsFileSpoolerCredentials(sUserName, sPassword);
		}
	}
	// The spooler runs with the text in the boxes, not with stored settings, so unsaved edits take
	// effect here.
	EbicsFileSpooler aSpooler = new EbicsFileSpooler(
		m_aSpoolerFolder.FolderPath,
		aCredentials, 
		m_aSpoolerFolder.GetContactFolder(), 
		new EbicsTransportWin32());
	// Change cursor, disable panel and execute spooler. Enable panel afterwards.
	Enabled = false;
	Cursor = Cursors.WaitCursor;
	var aProgressForm = 
		EbicsAdmin.ShowProgressForm(ParentForm, Txt.Get("EbicsSpoolerTaskSettingsPanel_ExecutingSpooler"));
	// Execute runs on the UI thread; the panel stays disabled and the wait cursor shown until it
	// returns. If it throws, the progress form is still closed and the panel re-enabled.
	try
	{
		aSpooler.Execute();
	}
	finally
	{
		aProgressForm.Close();
		Cursor = Cursors.Default;
		Enabled = true;
	}
}
#endregion
#region Implementation
/// <summary>
/// Set the provided period to the period combo box.
/// </summary>
/// <param name="nPeriod"></param>
private void _SetPeriod(EbicsSpoolerTaskPeriod nPeriod)
{
	// Array.IndexOf returns -1 for a period not in m_vPeriods, which clears the selection.
	int nIndex = Array.IndexOf(m_vPeriods, nPeriod);
	m_aSpoolerTaskPeriodComboBox.SelectedIndex = nIndex;
}
/// <summary>
/// Get the selected period.
/// </summary>
/// <returns></returns>
private EbicsSpoolerTaskPeriod _GetPeriod()
{
	int nIndex = m_aSpoolerTaskPeriodComboBox.SelectedIndex;
	// With no selection, Daily is returned; ReadOut then compares and stores Daily.
	if (nIndex >= 0 && nIndex < m_vPeriods.Length)
		return m_vPeriods[nIndex];
	return EbicsSpoolerTaskPeriod.Daily;
}
/// <summary>
/// Get whether the provided spooler binary path seems to be okay.
/// </summary>
/// <param name="sSpoolerBinaryPath"></param>
/// <returns></returns>
private static bool _IsValidSpoolerBinaryPath(string sSpoolerBinaryPath)
{
	if (string.IsNullOrEmpty(sSpoolerBinaryPath))
		return false;
	if (!Directory.Exists(sSpoolerBinaryPath))
		return false;
	// The folder counts as valid only if it holds EbicsSpooler.exe, e.g. "C:\Spool" needs
	// "C:\Spool\EbicsSpooler.exe".
	if (!File.Exists(Path.Combine(sSpoolerBinaryPath, "EbicsSpooler.exe")))
		return false;
	return true;
}
#endregion
#region Implementation data
private EbicsFileSpoolerFolder m_aSpoolerFolder;
private CheckBox m_aSpoolerTaskEnableCheckBox;
private ComboBox m_aSpoolerTaskPeriodComboBox;
private ThemeTextBox m_aSpoolerBinaryPathTextBox;
private ThemeButton m_aSelectSpoolerBinaryPathButton;
private ThemeTextBox m_aSpoolerUserNameTextBox;
private ThemeTextBox m_aSpoolerPasswordTextBox;
private ThemeCommandLink m_aExecuteSpoolerCommandLink;
private FolderBrowserDialog m_aFolderBrowser;
private EbicsSpoolerTaskPeriod[] m_vPeriods;
private EbicsSpoolerTask m_aSpoolerTask;
#endregion
}
}
