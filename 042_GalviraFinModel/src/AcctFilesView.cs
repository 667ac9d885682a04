using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{

/// <summary>
/// Orders files by FileDate, then by OID, optionally reversed. The null ordering is reversed as
/// well when descending.
/// </summary>
public class AcctFileDateComparer : IComparer, IComparer<AcctFile>
{
// Members:
private bool m_fDescending;

// Constructors:
public AcctFileDateComparer(bool fDescending)
{
	m_fDescending = fDescending;
}

// IComparer:
int IComparer.Compare(object x, object y)
{
	int nResult = _Compare((AcctFile)x, (AcctFile)y);
	if (!m_fDescending)
		return nResult;

	// reverse sort order:
	return -nResult;
}

// IComparer<AcctFile>:
int IComparer<AcctFile>.Compare(AcctFile x, AcctFile y)
{
	int nResult = _Compare(x, y);
	if (!m_fDescending)
		return nResult;

	// reverse sort order:
	return -nResult;
}

private int _Compare(AcctFile x, AcctFile y)
{
	if (x == y)
		return 0;
	if (x == null)
		return -1;
	if (y == null)
		return 1;

	int nOIDX = x.OID;
	DateTime tDateX = x.FileDate;
	int nOIDY = y.OID;
	DateTime tDateY = y.FileDate;

	int nResult = tDateX.CompareTo(tDateY);
	if (nResult == 0)
		nResult = nOIDX - nOIDY;
	return nResult;
}
}	// end of class AcctFileDateComparer

/// <summary>
/// This class represents a view showing all the AcctFile objects in a Model.
/// </summary>
public class AcctFilesView : AcctView<AcctFile>
{
// Constructor:
public AcctFilesView(Model aModel)
	: base(aModel, ViewID.Files, OnlineSendReceiveFlags.Files,
			Txt.Get("AcctFilesView_SendReceiveCaption"))
{
	this.Refresh();
}

// AcctView overrides:
public override string EmptyText
{
	get { return Txt.Get("AcctFilesView_Empty"); }
}

/// <summary>
/// Attempt to create a new file object based on the file in the given path.
/// </summary>
public AcctFile NewFile(string sFilePath)
{
	Acct[] vSelectedAccts = this.SelectedAccts;
	if (vSelectedAccts.Length == 0)
		return null;
	// The file is attached to the first selected account and marked as read, since the user added
	// it.
	AcctFile aNewFile = new AcctFile(vSelectedAccts[0], AcctFileType.User);
	aNewFile.ReadStatus = true;
	try
	{
		byte[] vbData = System.IO.File.ReadAllBytes(sFilePath);
		aNewFile.FileDate = System.IO.File.GetLastWriteTime(sFilePath);
		aNewFile.FileTitle = aNewFile.FileName =
			System.IO.Path.GetFileName(sFilePath);
		aNewFile.PrimeData(vbData, 0, vbData.Length);
		return aNewFile;
	}
	catch {}
	return null;
}

/// <summary>
/// Returns array of accts which support sending a file request.
/// </summary>
public Acct[] SupportsFileRequest()
{
	// Add accounts that support request file support:
	List<Acct> vAccts = new List<Acct>();
	foreach (Acct aAcct in this.SelectedAccts)
	{
		OnlineContact aContact = aAcct.Contact;
		if (aContact != null)
		{
			OnlineContactAcctFileSupport nFileSupport =
				aContact.SupportsFiles(aAcct);
			// Only accounts whose contact reports Request support are included; accounts without a
			// contact are skipped.
			if ((nFileSupport & OnlineContactAcctFileSupport.Request) != 0)
				vAccts.Add(aAcct);
		}
	}

	return vAccts.ToArray();
}

/// <summary>
/// Attempt to create a file request based on the state of this view.
/// For this to succeed, at least one of the selected Accts must support
/// file requests.
/// </summary>
public AcctFile NewFileRequest()
{
	// Take the first supporting account:
	Acct[] vAccts = this.SupportsFileRequest();
	if (vAccts.Length == 0)
		return null;
	AcctFile aFileRequest = new AcctFile(vAccts[0], AcctFileType.StmtPDF);
	aFileRequest.Status = AcctFileStatus.DownloadRequested;
	aFileRequest.ReadStatus = true;
	return aFileRequest;
}

public override string BadgeText
{
	get
	{
		int nUnread = this.UnreadCount;
		return (nUnread != 0 ? nUnread.ToString() : null);
	}
}

public override TableScrollPosition DefaultScrollPosition
{
	get
	{
		// If sorting by OID or Date, we want to display in downloaded order:
		if (this.SortColumn == "OID" || this.SortColumn == "FileDateTime")
			return (this.SortOrder == TableSortOrder.Descending ? 
				TableScrollPosition.Top : TableScrollPosition.Bottom);
		// Not sorting by Date nor OID:
		if (this.SortColumn == null || this.SortOrder == TableSortOrder.None)
			return (ViewSettings.SortOrderDescending ?
				TableScrollPosition.Top : TableScrollPosition.Bottom);
		return TableScrollPosition.Top;
	}
}

public int UnreadCount
{
	get
	{
		int nUnreadCount = 0;
		foreach (Acct aAcct in this.SelectedAccts)
		{
			AcctFiles aFiles = aAcct.Files;
			nUnreadCount += aFiles.UnreadCount;
		}
		return nUnreadCount;
	}
}

protected override ModelCollection OnGetCollection(Acct aAcct)
{
	return aAcct.Files;
}

protected override bool OnSupportsSendReceive(OnlineContact aContact,
	Acct aAcct)
{
	if (aContact == null || aAcct == null)
		return false;
	OnlineContactAcctFileSupport nSupportedFiles =
		aContact.SupportsFiles(aAcct);
	const OnlineContactAcctFileSupport vAllServables =
		(OnlineContactAcctFileSupport.Directory |
		OnlineContactAcctFileSupport.Current);
	// Send/receive is offered when the contact serves a directory or the current files.
	return ((nSupportedFiles & vAllServables) != 0);
}

protected override void OnGetStatus(ICollection<AcctFile> vObjects,
		string sCurrency,
		out string sStatusLabel, out decimal nStatusValue)
{
	sStatusLabel = null;
	// Files have no monetary total.
	nStatusValue = 0;
}

protected override void OnSortObjects(List<AcctFile> vObjects)
{
	// Use filter's sorting order settings:
	IComparer<AcctFile> comparer = new AcctFileDateComparer(
		ViewSettings.SortOrderDescending);
	vObjects.Sort(comparer);
}
}	// end of class AcctFilesView
}	// end of namespace Galvira.FinModel
