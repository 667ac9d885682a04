/*
 * Writes an account file to a temporary file for preview, then either shows it in a PDF document
 * viewer attached to the parent window or asks the user to save it elsewhere. The file type picks
 * the route: CAMT 052/053 always open as PDF, pain and undefined files open as PDF only when the
 * written content is PDF, and every other type goes to the save flow. Once the viewer is open, its
 * information button reopens the same file in the payments editor.
 */
using System;
using System.IO;

using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.Mac;
using Galvira.Forms;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Viewer window for one account file; it keeps the file so the information button can reopen
	/// it later.
	/// </summary>
	public sealed class AcctFileViewer : DocumentViewer
	{
		private AcctFile m_aFile = null;

		private AcctFileViewer(AcctFile aFile, NSUrl aUrl, NSWindow aParentWindow, DocumentType nType)
			: base(aFile.FileName, aUrl, aParentWindow, nType, false)
		{
			m_aFile = aFile;
		}

		protected override void OnInformation_Clicked(object obj, EventArgs args)
		{
			BankingMainWindowController.Shared.Payments.ShowFile(m_aFile, FormMode.Edit);
		}

		#region Static
		internal static void ShowModal(AcctFile aFile, NSWindow aParentWindow)
		{
			// Temporaeres File erzeugen
			string sDocumentFilename = Path.Combine(Path.GetTempPath(), aFile.SuggestTempPreviewFileName());

			// A failed export leaves no temp file behind, because _Save deletes it, so showing the
			// error and returning is enough.
			if (!_Save(aFile, sDocumentFilename, true))
			{
				Txt.ShowError("AcctFileViewer_ShowDocumentFailed", aFile.FileTitle);
				return;
			}

			NSUrl sDocumentUrl = NSUrl.FromFilename(sDocumentFilename);
			// The IsPDF check runs on the file just written, so pain and undefined files are
			// routed by their content rather than their declared type.
			switch (aFile.FileType)
			{
				case AcctFileType.CAMT052:
				case AcctFileType.CAMT053:
					AcctFileViewer aCAMT = new AcctFileViewer(aFile, sDocumentUrl, aParentWindow, DocumentType.PDF);
					// AddChildWindow keeps the viewer ordered above its parent window and moving
					// with it.
					aParentWindow.AddChildWindow(aCAMT.Window, NSWindowOrderingMode.Above);
					break;

				case AcctFileType.NODEFINED:
				case AcctFileType.PAIN001:
				case AcctFileType.PAIN002:
					if (IsPDF(sDocumentFilename))
					{
						AcctFileViewer aPain = new AcctFileViewer(aFile, sDocumentUrl, aParentWindow, DocumentType.PDF);
						aParentWindow.AddChildWindow(aPain.Window, NSWindowOrderingMode.Above);
					}
					else
					{
						_ExportToUser(sDocumentFilename, aParentWindow);
					}
					break;

				default:
					_ExportToUser(sDocumentFilename, aParentWindow);
					break;
			}
		}

		/// <summary>
		/// The stream is disposed before any delete, so the file is not still open when it is
		/// removed; a delete error is swallowed, and the result reflects only the export.
		/// </summary>
		private static bool _Save(AcctFile aFile, string sFullFilename, bool fPreview)
		{
			bool fSuccess;
			AcctFiles aFiles = (AcctFiles)aFile.Parent;
			using (Stream aStream = File.Create(sFullFilename))
			{
				fSuccess = AcctFiles.ExportFile(aFile, aStream, fPreview);
			}

			if (!fSuccess)
			{
				try
				{
					File.Delete(sFullFilename);
				}
				catch
				{
				}
			}

			return fSuccess;
		}

		/// <summary>
		/// The callback given to the alert opens a save panel, copies the temp file to the chosen
		/// path and opens the copy with the default application.
		/// </summary>
		private static void _ExportToUser(string sTempFile, NSWindow aParentWindow)
		{
			Galvira.Mac.QuestionSheet.ShowAlert(
				aParentWindow,
				Txt.Get("AcctFileViewer_CannotDisplaySoExportTitle"),
				Txt.Get("AcctFileViewer_CannotDisplaySoExportMessage"),
				null,
				() =>
		{
			NSSavePanel aSavePanel = new NSSavePanel();
			aSavePanel.CanCreateDirectories = true;
			if (Path.HasExtension(sTempFile))
			{
				// GetExtension includes the dot, for example ".pdf", so Remove(0, 1) gives "pdf"
				// for AllowedFileTypes.
				string sExtension = Path.GetExtension(sTempFile).Remove(0, 1);
				aSavePanel.AllowedFileTypes = new string[] { sExtension };
				aSavePanel.AllowsOtherFileTypes = true;
			}

			// RunModal returns 1 for OK, so cancelling (0) ends here and leaves the temp file in
			// place.
			if (aSavePanel.RunModal() <= 0)
				return;

			NSUrl aUrl = aSavePanel.Url;
			// A URL that is not a file URL yields an empty path, which stops the export below.
			string sUrl = aUrl.IsFileUrl ? aUrl.Path : string.Empty;

			if (string.IsNullOrWhiteSpace(sUrl))
			{
				return;
			}

			// The copy overwrites an existing target; only then is the temp file deleted.
			File.Copy(sTempFile, sUrl, true);
			File.Delete(sTempFile);

			NSWorkspace.SharedWorkspace.OpenUrl(aUrl);
		});
		}
		#endregion
	}
}
