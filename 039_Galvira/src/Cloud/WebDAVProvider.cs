/*
 * Describes the predefined WebDAV setups offered in the panel's selector. Each entry holds an ID
 * saved in settings, a display name returned by ToString, a URL, optional credential labels, and
 * how the ignore-SSL option behaves. Find and FindIndex look entries up in the static table by ID.
 */
namespace Galvira.Cloud
{

//---------------------------------------------------------------------------

public sealed class WebDAVProvider
	{
	/// <summary>
	/// ID of the first table entry, which the panel falls back to; it has no URL and leaves the SSL
	/// option editable.
	/// </summary>
	public const string PROVIDERID_USERDEFINED = "userdefined";


	/// <summary>
	/// Table order is selector order. Entries relying on constructor defaults lock ignore-SSL off;
	/// only those passing false, false leave it editable. Texts from Txt.Get are read once, when
	/// the table is initialized.
	/// </summary>
	public static readonly WebDAVProvider[] Provider = new WebDAVProvider[] {
		new WebDAVProvider(PROVIDERID_USERDEFINED,  Txt.Get("CloudWebDAVProvider_UserDefinedProviderName"), null, null, null, false, false),

		new WebDAVProvider("1und1.de",		"1&1 Online-Speicher Hosting",	"https://webdav.office.1und1.de/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("1und2.de",		"1&1 Online-Speicher DSL/Mobilfunk",		"https://sd2dav.1und1.de/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("box.com",		"Box",			"https://dav.box.com/dav/", "Email/Username", "Password"),
		new WebDAVProvider("cloudme.com",	"CloudMe",		"https://webdav.cloudme.com/USERNAME/CloudDrive/Documents/", "Username", "Password"),
		new WebDAVProvider("driveonweb.de",	"DriveOnWeb",	"https://storage.driveonweb.de/probdav/"),
		new WebDAVProvider("gmx.net",		"GMX MediaCenter",			"https://webdav.mc.gmx.net/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("mydrive.ch",	"MyDrive",		"https://webdav.mydrive.ch/"),
		new WebDAVProvider("owncloud",		"ownCloud",		"https://YOURSERVER/owncloud/remote.php/webdav/", null, null, false, false),
		new WebDAVProvider("ewebdav.pcloud.com",	"pCloud Datenregion Europa",		"https://ewebdav.pcloud.com/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("webdav.pcloud.com",		"pCloud Datenregion USA",		"https://webdav.pcloud.com/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("strato.de",		"Strato HiDrive Media",			"https://webdav.hidrive.strato.com/users/USERNAME/"),
		new WebDAVProvider("t-online.de",	"Telekom MagentaCLOUD",	"https://magentacloud.de/remote.php/webdav/", Txt.Get("CloudWebDAVProvider_UserNameLabel")),
		new WebDAVProvider("safesync.com",	"Trend Micro SafeSync",	"https://dav.safesync.com/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel")),
		new WebDAVProvider("web.de",		"WEB.DE Online-Speicher",			"https://webdav.smartdrive.web.de/", Txt.Get("CloudWebDAVProvider_EMailAddressLabel"))
		};

	private string m_sID;
	private string m_sName;
	private string m_sURL;

	private string m_sUserNameLabel;
	private string m_sPasswordLabel;
	private bool m_fIgnoreSslDefault;
	private bool m_fIgnoreSslFixed;


	/// <summary>
	/// Returns null when no entry matches, a null ID included.
	/// </summary>
	public static WebDAVProvider Find(string sID)
	{
		int iIndex = FindIndex(sID);
		if (iIndex < 0)
			{
			return null;
			}

		return Provider[iIndex];
	}

	/// <summary>
	/// Compares with string ==, so IDs are matched case-sensitively; returns -1 when absent.
	/// </summary>
	public static int FindIndex(string sID)
	{
		for (int iIndex = 0; iIndex != Provider.Length; iIndex++)
			{
			if (Provider[iIndex].ID == sID)
				{
				return iIndex;
				}
			}

		return -1;
	}


	/// <summary>
	/// The defaults lock the SSL option (fixed true) with ignore-SSL off (default false).
	/// </summary>
	public WebDAVProvider(string sID, string sName, string sURL, string sUserNameLabel = null, string sPasswordLabel = null, bool fIgnoreSslDefault = false, bool fIgnoreSslFixed = true)
	{
		m_sID = sID;
		m_sName = sName;
		m_sURL = sURL;

		m_sUserNameLabel = sUserNameLabel;
		m_sPasswordLabel = sPasswordLabel;
		m_fIgnoreSslDefault = fIgnoreSslDefault;
		m_fIgnoreSslFixed = fIgnoreSslFixed;
	}


	public string ID { get { return m_sID; } }

	public string Name { get { return m_sName; } }

	public string URL { get { return m_sURL; } }

	public string UserNameLabel { get { return m_sUserNameLabel; } }

	public string PasswordLabel { get { return m_sPasswordLabel; } }

	public bool IgnoreSslDefault { get { return m_fIgnoreSslDefault; } }

	public bool IgnoreSslFixed { get { return m_fIgnoreSslFixed; } }


	public override string ToString()
	{
		return m_sName;
	}
	}

//---------------------------------------------------------------------------

}
