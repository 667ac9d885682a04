/*
 * Feeds an account-files table, two lines per row, from an AcctFilesView, using a cached array
 * like the other table sources. Beyond display, it opens files in a modal viewer, imports new
 * files picked in an open panel, and exports selections through either a save panel or a folder
 * export panel. Double-click, space and the "Show" context item all end in _ShowDocument, which
 * marks the file read before showing it. The "Export" context item goes through _Export, which
 * chooses the export path by selection size.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.AppTheme;


namespace Galvira.MacBackingShared
{
    public class ModelFileTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Data

        /// <summary>
        /// Cached files from the view, refreshed only by ReloadCache.
        /// </summary>
        AcctFile[] m_aFiles;
        AcctFilesView m_aAcctFilesView;

        #endregion

        #region Construction

        public ModelFileTableSource (AcctFilesView aAcctFilesView) : base (aAcctFilesView)
        {
            m_aAcctFilesView = aAcctFilesView;
            // Fills the cache before any row query can arrive.
            ReloadCache ();
        }

        #endregion

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache ()
        {
            m_aFiles = m_aAcctFilesView.GetObjects ();
        }

        public override object GetValue(ModelTableView tableView, string sIdentifer, int fRow)
        {
            // fRow indexes the cache and must be in range for it.
            AcctFile aAcctFile = m_aFiles [fRow];
            if (TableCellHelpers.IsIcon (sIdentifer)) {
                return TableCellHelpers.GetIcon (sIdentifer, aAcctFile);
            }

            return aAcctFile.GetTableValue (sIdentifer);
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_aFiles [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_aFiles;
        }

        public override int GetRowCount ()
        {
            return m_aFiles.Length;
        }

        public override string GetStatusValueColumnTag ()
        {
            return null;
        }

        #endregion

        #region TableCustomActions

        public override void DoubleClick (ModelTableView aTable)
        {
            ShowaAcctFileEntryForSelectedRow (aTable);
        }

        public override void SpaceBarPressed (ModelTableView aTable)
        {
            ShowaAcctFileEntryForSelectedRow (aTable);
        }

        /// <summary>
        /// A selection that is not an AcctFile opens nothing.
        /// </summary>
        void ShowaAcctFileEntryForSelectedRow (ModelTableView aTable)
        {
            AcctFile aAcctFile = aTable.GetFirstSelectedObject () as AcctFile;
            if (aAcctFile != null) {
                _ShowDocument(aAcctFile);
            }
        }

        void _Export(ModelObjectList vSelection) 
        {
            // A null or empty selection exports nothing.
            if (vSelection != null && vSelection.Count > 0)
            {
                // if we only have one item selected, we want to give the user the option to pick filename.  use the standard save dialog, but for multiple selections, use the function which lets the user pick the save folder
                if (vSelection.Count == 1)
                {
                    var toExport = (AcctFile)vSelection[0];
                    // A single file whose status is not Imported is skipped without any message.
                    if (toExport.Status == AcctFileStatus.Imported)
                    {
                        _ExportDocument(toExport);
                    }
                }
                else
                {
                    // With several files, the whole selection goes to the folder-based export
                    // panel, including files of any status.
                    ExportFilesPanel.ExportFiles(BankingMainWindowController.Shared, vSelection);
                }
            }
        }

        bool _ExportDocument (AcctFile aFile) 
        {
            // The save panel proposes the file's own name and allows new folders to be created.
            var panel = new NSSavePanel();
            panel.NameFieldStringValue = aFile.FileName;
            panel.CanCreateDirectories = true;

            // RunModal returns a value below 1 when the user cancels, so nothing is written and
            // the method returns false.
            if (panel.RunModal() < 1) {
                return false;
            }

            var result = panel.Url;
            // A URL that is not a file URL yields an empty path, which is handled like a cancel.
            var fullPath = result.IsFileUrl ? result.Path : string.Empty;
            if (string.IsNullOrEmpty (fullPath)) {

                return false;
            }

            // A failed export shows the error text found under that key and returns false; a
            // successful export returns true.
            if (!AcctFiles.Export(aFile, fullPath)) {
                Txt.ShowError ("ViewFiles_ExportFailed");
                return false;
            }

            return true;
        }

        void _ShowDocument(AcctFile aFile)
        {
            // ReadStatus is set inside a BeginUpdate/EndUpdate pair, so the change is applied as
            // one update before the modal viewer opens and blocks.
            aFile.BeginUpdate();
            aFile.ReadStatus = true;
            aFile.EndUpdate();

            AcctFileViewer.ShowModal(aFile, BankingMainWindowController.Shared.Window);
        }

        public void AddNewFile ()
        {
            var panel = new NSOpenPanel();
            // Several files may be chosen; a cancel returns at once with nothing added.
            panel.AllowsMultipleSelection = true;
            if (panel.RunModal() < 1) {
                return;
            }

            try
            {
                var urls = panel.Urls;
                if (urls != null && urls.Length >= 0) 
                {
                    // With several URLs, each file is created by the view and added to its own
                    // account's Files collection. URLs for which NewFile returns null are skipped.
                    if (urls.Length > 1) 
                    {
                        foreach (var fileUrl in urls)
                        {
                            var newFile = m_aAcctFilesView.NewFile(fileUrl.Path);
                            if (newFile != null) {
                                newFile.Acct.Files.Add(newFile);
                            }
                        }
                    } 
                    else 
                    {
                        // A single URL is not added to Files here; the new file goes to the file
                        // form in ReadOnly mode instead.
                        var fileUrl = urls[0];
                        var vFile = m_aAcctFilesView.NewFile(fileUrl.Path);
                        Payments.ShowFile(vFile, FormMode.ReadOnly);
                    }
                }
            } 
            catch (Exception e) 
            {
                // Any exception is logged under this tag and not rethrown, so files added before
                // the failure stay added.
                App.Singleton.Logging.Exception(e, "FileCustomTableSource");
            }

        }

        protected override void OnContextMenu_Activated(ContextMenuItem aMenuItem, ModelObjectList vSelectedObjects)
        {
            // The base class handles the item first; IDs not matched below receive only the base
            // handling.
            base.OnContextMenu_Activated(aMenuItem, vSelectedObjects);

            switch (aMenuItem.ID)
            {
                case "ContextMenuItemAcctFilesExport":
                    _Export(vSelectedObjects);
                    break;
                case "ContextMenuItemAcctFilesShow":
                    // "Show" opens only the first selected object, which the cast requires to be
                    // an AcctFile.
                    var aAcctFile = (AcctFile)vSelectedObjects[0];
                    _ShowDocument(aAcctFile);
                    break;
            }
        }

        #endregion
    }
}
