/*
 * Lists account files in a grid fed by an AcctFilesView, and refreshes whenever that view raises
 * Changed while the grid is active. The context menu's items are enabled from the status,
 * statement flag and read flag of the selected files, and each click handler reads the grid
 * selection again before it acts. A New drop-down on the toolbar offers a download request,
 * enabled only when some account supports one, or a file chosen from disk. Showing a document
 * exports it to a temporary file and launches it; exporting writes one file to a chosen path or
 * several files into a chosen folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Galvira.Telvolix;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	internal class ViewFiles : ViewGridBase
	{
		internal ViewFiles(MainForm aMainForm) : base(aMainForm, ViewID.Files, true)
		{
            // The model view is created once for this grid view and is disposed and set to null in
            // Dispose.
            m_aFilesView = new AcctFilesView(aMainForm.Model);
		}

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                if (m_aFilesView != null)
                {
                    m_aFilesView.Dispose();
                    m_aFilesView = null;
                }
            }
            base.Dispose(fDisposing);
        }

        /// <summary>
        /// The menu item fields are kept so OnContextMenuOpening can enable them for each
        /// selection. The New button's drop-down is a separate strip whose Opening event re-checks
        /// the download-request item every time it opens, and it opens above and to the right. The
        /// reload tool runs the view's send and receive command for the main form's online banking.
        /// </summary>
        protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
		{
            GridInitialize(1, true, null);

            m_aEditMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_EditMenuItem"));
            m_aEditMenuItem.Click += EditMenuItem_Click;
            m_aDeleteMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_DeleteMenuItem"));
            m_aDeleteMenuItem.Click += DeleteMenuItem_Click;

            ContextMenuAddSeparator();

            m_aDocumentDiscardMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_DocumentDiscardMenuItem"));
            m_aDocumentDiscardMenuItem.Click += DocumentDiscardMenuItem_Click;
            m_aDocumentRequestMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_DocumentRequestMenuItem"));
            m_aDocumentRequestMenuItem.Click += DocumentRequestMenuItem_Click;
            m_aDocumentShowMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_DocumentShowMenuItem"));
            m_aDocumentShowMenuItem.Click += DocumentShowMenuItem_Click;
            m_aDocumentExportMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_DocumentExportMenuItem"));
            m_aDocumentExportMenuItem.Click += DocumentExportMenuItem_Click;

            ContextMenuAddSeparator();

            m_aMarkAsReadMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_MarkAsReadMenuItem"));
            m_aMarkAsReadMenuItem.Click += MarkAsReadMenuItem_Click;
            m_aMarkAsUnreadMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewFiles_MarkAsUnreadMenuItem"));
            m_aMarkAsUnreadMenuItem.Click += MarkAsUnreadMenuItem_Click;

            ContextMenuAddStandardItems(false);

            m_aNewDownloadRequestMenuItem = new ToolStripMenuItem();
            m_aNewDownloadRequestMenuItem.Text = Txt.Get("ViewFiles_NewDownloadRequestMenuItem");
            m_aNewDownloadRequestMenuItem.Click += NewDownloadRequestMenuItem_Click;

            m_aNewUserDocumentMenuItem = new ToolStripMenuItem();
            m_aNewUserDocumentMenuItem.Text = Txt.Get("ViewFiles_NewUserDocumentMenuItem");
            m_aNewUserDocumentMenuItem.Click += NewUserDocumentMenuItem_Click;

			m_aNewMenu = new ContextMenuStrip();
            m_aNewMenu.Items.Add(m_aNewDownloadRequestMenuItem);
            m_aNewMenu.Items.Add(m_aNewUserDocumentMenuItem);

            m_aNewButton = MainForm.CreateThemedMenuButton();
            m_aNewButton.Text = Txt.Get("ViewFiles_New");
            m_aNewButton.DropDown = m_aNewMenu;
            m_aNewButton.DropDownDirection = ToolStripDropDownDirection.AboveRight;
			m_aNewButton.Size = new System.Drawing.Size(80, 24);
            m_aNewMenu.Opening += NewMenu_Opening;

			ViewToolBar aToolBar = AddToolBar();			
			aToolBar.AddTool(m_aNewButton, 16);
            AddToolReload(m_aFilesView.GetSendReceiveCommand(MainForm.OnlineBanking));
            AddToolPrint();
		}

        protected override IModelObjectView OnGridActivate()
        {
            // Subscribed only while the grid is active, and removed again in OnGridDeactivate, so
            // each change causes a single RefreshView.
            m_aFilesView.Changed += FilesView_Changed;
            return m_aFilesView;
        }

        protected override void OnGridDeactivate()
        {
            m_aFilesView.Changed -= FilesView_Changed;
        }

        protected override ModelObject[] OnRefillGrid()
        {
            ModelObject[] aObjects = m_aFilesView.GetObjects();
            return aObjects;
        }

        protected override System.Drawing.Image OnCellGetIcon(object aIconValue, System.Drawing.Color tTintColor)
        {
            // The grid's icon value is an AcctFileIcon, and it is turned into an image with the
            // cell's tint.
            return _GetIcon((AcctFileIcon)aIconValue, tTintColor);
        }

        protected override void OnDoubleClick(ModelObject aObject, string sColumnTag)
        {
            AcctFile aFile = (AcctFile)aObject;
            // Only downloaded files open on double-click; any other status does nothing.
            if ((aFile != null) && (aFile.Status == AcctFileStatus.Downloaded))
            {
                _ShowDocument(aFile);
            }
        }

        protected override bool OnKeyDownEnter(ModelObject aObject)
        {
            AcctFile aFile = (AcctFile)aObject;
            if ((aFile != null) && (aFile.Status == AcctFileStatus.Downloaded))
            {
                _ShowDocument(aFile);
            }
            // Returns true whether or not a document was opened, so Enter counts as handled even
            // on a row that is not downloaded.
            return true;
        }

        protected override bool OnKeyDownF2(ModelObject aObject)
        {
            _EditFile((AcctFile)aObject);
            return true;
        }

        protected override bool OnKeyDownDelete(ModelObjectList vSelection)
        {
            _DeleteFiles(vSelection);
            // Always reports the key as handled, whatever DeleteFiles does with the selection.
            return true;
        }

        protected override bool OnContextMenuOpening(ModelObjectList vSelection)
        {
            // Show and export need every selected file to be Downloaded; discard needs every file
            // to be a Downloaded statement; request needs every file to be a Discarded statement.
            // Each flag starts true only for a non-empty selection and is cleared by the first
            // file that fails it. Example: one Downloaded statement and one Discarded statement
            // clear all three flags on the second file, and the loop stops there.
            bool fSingle = (vSelection.Count == 1);
            bool fShow = (vSelection.Count > 0);
            bool fDiscard = (vSelection.Count > 0);
            bool fRequest = (vSelection.Count > 0);
            foreach (AcctFile aFile in vSelection)
            {
                if (aFile.Status != AcctFileStatus.Downloaded)
                {
                    fShow = false;
                }
                if ((aFile.Status != AcctFileStatus.Downloaded) || !aFile.IsStatement)
                {
                    fDiscard = false;
                }
                if ((aFile.Status != AcctFileStatus.Discarded) || !aFile.IsStatement)
                {
                    fRequest = false;
                }
                if (!fShow && !fDiscard && !fRequest)
                {
                    break;
                }
            }
            m_aEditMenuItem.Enabled = fSingle;
            m_aDeleteMenuItem.Enabled = (vSelection.Count > 0);
            m_aDocumentDiscardMenuItem.Enabled = fDiscard;
            m_aDocumentRequestMenuItem.Enabled = fRequest;
            // Show needs exactly one row, while export takes any number of downloaded files.
            m_aDocumentShowMenuItem.Enabled = fSingle && fShow;
            m_aDocumentExportMenuItem.Enabled = fShow;
            // Mark as read is enabled when any selected file is unread, and mark as unread when
            // any is read, so a mixed selection enables both.
            m_aMarkAsReadMenuItem.Enabled = _ContainsReadStatus(vSelection, false);
            m_aMarkAsUnreadMenuItem.Enabled = _ContainsReadStatus(vSelection, true);
            return false;
        }

        private void FilesView_Changed(object sender, EventArgs e)
        {
            RefreshView();
        }

        private void EditMenuItem_Click(object sender, EventArgs e)
        {
            AcctFile aFile = _GetSelectedFile();
            if (aFile != null)
            {
                _EditFile(aFile);
            }
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = GridGetSelection();
            if (vSelection != null)
            {
                _DeleteFiles(vSelection);
            }
        }

        private void DocumentDiscardMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = GridGetSelection();
            if (vSelection != null)
            {
                _DiscardDownloads(vSelection);
            }
        }

        private void DocumentRequestMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = GridGetSelection();
            if (vSelection != null)
            {
                _RequestDownloads(vSelection);
            }
        }

        private void DocumentShowMenuItem_Click(object sender, EventArgs e)
        {
            AcctFile aFile = _GetSelectedFile();
            if ((aFile != null) && (aFile.Status == AcctFileStatus.Downloaded))
            {
                _ShowDocument(aFile);
            }
        }

        private void DocumentExportMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = GridGetSelection();
            if ((vSelection != null) && (vSelection.Count > 0))
            {
                // A single file is exported only when it is Downloaded; several files go to the
                // bulk export without a status check here, since the menu item is enabled only
                // when all of them are downloaded.
                if (vSelection.Count == 1)
                {
                    AcctFile aFile = (AcctFile)vSelection[0];
                    if (aFile.Status == AcctFileStatus.Downloaded)
                    {
                        _ExportDocument(aFile);
                    }
                }
				else
				{
					_ExportDocuments(vSelection);
				}
            }
        }

        private void MarkAsReadMenuItem_Click(object sender, EventArgs e)
        {
            _SetReadStatus(GridGetSelection(), true);
        }

        private void MarkAsUnreadMenuItem_Click(object sender, EventArgs e)
        {
            _SetReadStatus(GridGetSelection(), false);
        }

        private void NewMenu_Opening(object aSender, CancelEventArgs e)
		{
            // Checked each time the New drop-down opens, so the item follows which accounts
            // currently support file requests.
            Acct[] aAccts = m_aFilesView.SupportsFileRequest();
            m_aNewDownloadRequestMenuItem.Enabled = (aAccts.Length > 0);
		}

		private void NewDownloadRequestMenuItem_Click(object aSender, EventArgs e)
		{
            // The new request is passed straight to the request form without a null check.
            AcctFile aFile = m_aFilesView.NewFileRequest();
            MainForm.Payments.ShowFileRequest(aFile);
		}

		private void NewUserDocumentMenuItem_Click(object sender, EventArgs e)
		{	
			OpenFileDialog aDialog = new OpenFileDialog();
            // The dialog starts in the user's documents path, and a cancelled dialog leaves the
            // model unchanged.
            aDialog.InitialDirectory = App.Singleton.GetMyDocumentsPath(false);
			aDialog.Title = Txt.Get("ViewFiles_OpenFileTitle");
			DialogResult aResult = aDialog.ShowDialog(MainForm);
			if (aResult == DialogResult.OK)
			{
				AcctFile aFile = m_aFilesView.NewFile(aDialog.FileName);
				// NewFile may return null, in which case no form is opened.
				if (aFile != null)
                {
					MainForm.Payments.ShowFile(aFile, FormMode.Show);
                }
			}
		}

        /// <summary>
        /// Document, Draft and Stamped share one base image and differ only in the extra image
        /// passed; the request-style icons use the other base image. An unlisted value gives null.
        /// </summary>
        private static Image _GetIcon(AcctFileIcon nIcon, Color tTintColor)
        {
            switch (nIcon)
            {
                case AcctFileIcon.DocumentRequest:
                    return MainForm.LoadSmallImage("DocRequest.ico", tTintColor, null);
                case AcctFileIcon.Document:
                    return MainForm.LoadSmallImage("Doc.ico", tTintColor, "Warning.ico");
                case AcctFileIcon.Draft:
                    return MainForm.LoadSmallImage("Doc.ico", tTintColor, null);
                case AcctFileIcon.Stamped:
                    return MainForm.LoadSmallImage("Doc.ico", tTintColor, "Success.ico");
                case AcctFileIcon.DocumentDiscarded:
                    return MainForm.LoadSmallImage("DocRequest.ico", tTintColor, "Cancel.ico");
            }
            return null;
        }

        private AcctFile _GetSelectedFile()
        {
            return (AcctFile)GridGetSingleSelection();
        }

        private void _ShowFile(AcctFile aFile)
        {
            MainForm.Payments.ShowFile(aFile, FormMode.Show);
        }

        private void _EditFile(AcctFile aFile)
        {
            MainForm.Payments.ShowFile(aFile, FormMode.Edit);
        }

        private void _DeleteFiles(ModelObjectList vSelection)
        {
            MainForm.Payments.DeleteFiles(vSelection, null);
        }

        private void _DiscardDownloads(ModelObjectList vSelection)
        {
            MainForm.Payments.DiscardDownloads(vSelection, null);
        }

        private void _RequestDownloads(ModelObjectList vSelection)
        {
			// Each selected file asks for its own download; the files are not checked here,
			// because the menu item is enabled only for discarded statements.
			ModelObjectList.ForEach(vSelection, delegate(ModelObject aObject)
			{
				AcctFile aFile = (AcctFile)aObject;
				aFile.RequestDownload();
			});
        }

        private void _ShowDocument(AcctFile aFile)
        {
            AcctFiles aFiles = aFile.Acct.Files;
			// The temporary file's name comes from the file itself, and the using block closes the
			// stream before the launch so that the launched program can open the finished file.
			string sOfflinePath = Path.Combine(Path.GetTempPath(), aFile.SuggestTempPreviewFileName());
			using (FileStream aOutputStream = File.Create(sOfflinePath))
			{
				aFiles.ExportFile(aFile, aOutputStream, true);
			}
            // The read flag is set only after a successful launch. On failure an error is shown
            // and the temporary file is deleted, while after a successful launch it is left in
            // place.
            try
            {
				Process.Start(sOfflinePath);
                aFile.ReadStatus = true;
            }
            catch
            {
				Txt.ShowError("ViewFiles_ShowDocumentFailed");
				File.Delete(sOfflinePath);
            }
        }

        private void _ExportDocument(AcctFile aFile)
		{
            SaveFileDialog aDialog = new SaveFileDialog();
            // The save dialog is pre-filled with the file's own name and its default export
            // folder; Export returning false shows an error.
            aDialog.FileName = aFile.FileName;
            aDialog.InitialDirectory = AcctFiles.GetDefaultExportDirectory(aFile);
            DialogResult aResult = aDialog.ShowDialog();
			if (aResult == DialogResult.OK)
            {
                if (!AcctFiles.Export(aFile, aDialog.FileName))
                {
					Txt.ShowError("ViewFiles_ExportFailed");
                }
            }
        }
		
		private void _ExportDocuments(ModelObjectList vSelection)
		{
			if ((vSelection == null) || (vSelection.Count == 0))
			{
				return;
			}
			
			AcctFile aFile = (AcctFile)vSelection[0];
			// The first file's default export folder is proposed for the whole selection.
			string sDirectory = AcctFiles.GetDefaultExportDirectory(aFile);
			
			FolderBrowserDialog aDialog = new FolderBrowserDialog();
			aDialog.Description = Txt.Get("ViewFiles_ExportChooseFolder");
			aDialog.SelectedPath = sDirectory;
			DialogResult aResult = aDialog.ShowDialog();
			if (aResult == DialogResult.OK)
			{
				// ExportBulk returns the number of files that failed, so zero means success and
				// the success message reports the size of the selection.
				int nFailes = AcctFiles.ExportBulk(vSelection, aDialog.SelectedPath);
				if (nFailes > 0)
				{
					Txt.ShowError("ViewFiles_ExportFailingFiles", nFailes);
				}
				else
				{
					Txt.ShowInfo("ViewFiles_ExportSucceedingFiles", vSelection.Count);
				}
			}
        }

        private void _SetReadStatus(ModelObjectList vSelection, bool fReadStatus = true)
        {
            // BeginUpdate is called on every file before any flag is set, and EndUpdate runs in a
            // second pass only after every file has its new read status.
            foreach (AcctFile aFile in vSelection)
            {
                aFile.BeginUpdate();
                aFile.ReadStatus = fReadStatus;
            }
            foreach (AcctFile aFile in vSelection)
            {
                aFile.EndUpdate();
            }
        }

        private bool _ContainsReadStatus(ModelObjectList vSelection, bool fReadStatus)
        {
            // Stops at the first file with the wanted status; an empty selection returns false.
            foreach (AcctFile aFile in vSelection)
            {
                if (aFile.ReadStatus == fReadStatus)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Source of the grid rows, of new files and requests and of the send and receive command;
        /// it is null once Dispose has run.
        /// </summary>
        private AcctFilesView m_aFilesView;
        private ToolStripMenuItem m_aEditMenuItem;
        private ToolStripMenuItem m_aDeleteMenuItem;
        private ToolStripMenuItem m_aDocumentDiscardMenuItem;
        private ToolStripMenuItem m_aDocumentRequestMenuItem;
        private ToolStripMenuItem m_aDocumentShowMenuItem;
        private ToolStripMenuItem m_aDocumentExportMenuItem;
        private ToolStripMenuItem m_aMarkAsReadMenuItem;
        private ToolStripMenuItem m_aMarkAsUnreadMenuItem;
        /// <summary>
        /// The toolbar's New button; its drop-down is m_aNewMenu.
        /// </summary>
        private TelvolixMenuButton m_aNewButton;
        private ContextMenuStrip m_aNewMenu;
        private ToolStripMenuItem m_aNewDownloadRequestMenuItem;
        private ToolStripMenuItem m_aNewUserDocumentMenuItem;
    }
}
