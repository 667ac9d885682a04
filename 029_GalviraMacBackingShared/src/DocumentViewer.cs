/*
 * Shows a file in a child window of a given parent, either as a PDF in a PdfView or as plain text
 * in a read-only NSTextView inside a scroll view. The protected constructor centres the window
 * over the parent and builds one of the two viewers. It themes the window from AppTheme and wires
 * the window's close, export, information and print events to the handlers below. ShowPDFModal is
 * the public entry point, and it first checks the file's header with IsPDF. The stored file URL is
 * shared state: export copies that file to a path picked in a save panel, and closing deletes the
 * file behind a loaded PDF document.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using PdfKit;
using Galvira.AppBase;
using Galvira.Mac;
using System;
using System.IO;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// This can show two types of documents one is text or textview (something like server, readme, TOUs(term of use),Policies)
	/// other is PDF to show PDF document (like password confirmation).
	/// </summary>
	public class DocumentViewer : NSWindowController
	{
        /// <summary>
        /// Selects which viewer the constructor builds: PDF goes to _AddPDFViewer, anything else to
        /// _AddTextViewer.
        /// </summary>
        public enum DocumentType
        {
            PDF,
            Text
        }
        //the pdf viewer if the viewer type was PDF.
        private PdfView m_aPDFView;
		//the pdf document if the viewer type was PDF.
		private PdfDocument m_aDocument;
		/// <summary>
		/// Set only in text mode; it hosts m_aTextView as its document view.
		/// </summary>
		private NSScrollView m_aRightScrollView;
		/// <summary>
		/// Set only in text mode; OnPrint_Clicked checks it after the PDF view, so a PDF view takes
		/// priority.
		/// </summary>
		private NSTextView m_aTextView;
		/// <summary>
		/// Source file for both viewers, and the file that OnExport_Clicked copies from.
		/// </summary>
		private NSUrl m_aFilePath;

		/// <summary>
		/// The base call loads the window named DocumentViewWindow, so Window and its frame already
		/// exist for the centring maths on the next lines.
		/// </summary>
		protected DocumentViewer(string sWindowTitle, NSUrl aUrl, NSWindow aParentWindow, DocumentType nType, bool fInformation = false) : base("DocumentViewWindow")
		{
			// Centres this window over the parent, e.g. parent X=100, width 800 and this width 400
			// give x = 100 + 400 - 200 = 300; Y is worked out the same way with heights.
			var dPoint = new CGPoint(aParentWindow.Frame.X + (aParentWindow.Frame.Width / 2) - Window.Frame.Width/2, (aParentWindow.Frame.Y + aParentWindow.Frame.Height / 2) - Window.Frame.Height / 2);
			Window.SetFrameOrigin(dPoint);
			Window.Title = sWindowTitle;
            m_aFilePath = aUrl;
			//Add the viewer 
			if (nType == DocumentType.PDF)
			{
				// On failure this logs, shows an error and disables export and print, but the
				// window is still shown.
				_AddPDFViewer(m_aFilePath);			
			}
			else
			{
				// Same failure handling as the PDF branch; a read error inside _LoadText only
				// leaves the text empty.
				_AddTextViewer(m_aFilePath);
			}
		

			//Resize the content with the window
			Window.ContentView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
			// Together with the viewers' own autoresizing masks, this keeps the viewer filling the
			// window when it is resized.
			Window.ContentView.AutoresizesSubviews = true;
            //Make pdf view first responder
            Window.MakeFirstResponder(m_aPDFView);
            // These hook the custom window's events; the information handler is virtual so
            // subclasses can supply behaviour.
            Window.WindowClosing += OnClose;
			Window.Export += OnExport_Clicked;
			Window.InformationRequested += OnInformation_Clicked;
			Window.PrintHandler += OnPrint_Clicked;

			// On Mojave or later the appearance follows the theme either way; on older systems
			// only the dark theme sets an appearance, and light keeps the system default.
			if (MacVersion.IsMojaveOrHigher())
			{
				Window.Appearance = AppTheme.Singleton.IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}
			else if (!AppTheme.Singleton.IsLightTheme)
			{
				Window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
			}
			// Makes the window recompute its shadow after the appearance change.
			Window.InvalidateShadow();
			
			Window.ContentView.WantsLayer = true;
			Window.BackgroundColor = AppTheme.Singleton.ShinyColorBackground;
			// As a child, the window moves with the parent and stays ordered above it.
			aParentWindow.AddChildWindow(Window, NSWindowOrderingMode.Above);
			Window.MakeKeyAndOrderFront(this);
			
		}
		/// <summary>
		/// Show a pdf document file.
		/// </summary>
		/// <param name="sFilePath"></param>
		/// <param name="aParentWindow"></param>
		public static void ShowPDFModal(string sFilePath, NSWindow aParentWindow)
		{
            // Files that do not start with the PDF signature are silently ignored, and no window
            // is created.
            if (!IsPDF(sFilePath))
            {
                return;
            }
            NSUrl aURL = NSUrl.FromFilename(sFilePath);
			// The title is empty, and the information flag is passed as false.
			DocumentViewer aDocWindow = new DocumentViewer(string.Empty, aURL, aParentWindow, DocumentType.PDF, false);
			aParentWindow.AddChildWindow(aDocWindow.Window, NSWindowOrderingMode.Above);
        }

        /// <summary>
        /// Returns true only when the first four characters read from the file are "%PDF". Any open
        /// or read exception leaves sMode empty, so the result is false.
        /// </summary>
        public static bool IsPDF(string sFullFilename)
        {
            string sMode = string.Empty;
            try
            {
                char[] aPDF = new char[4];
                using (Stream oFS = File.OpenRead(sFullFilename))
                {
                    // ReadBlock may return fewer than four characters for a short file; the
                    // unfilled slots stay '\0', so the comparison below fails.
                    new StreamReader(oFS).ReadBlock(aPDF, 0, 4);
                }
                sMode = new string(aPDF);
            }
            catch { }
            return sMode == "%PDF";
        }

        /// <summary>
        /// Add pdf viewer.
        /// </summary>
        /// <param name="aUrl"> the file url.</param>
        private void _AddPDFViewer(NSUrl aUrl)
		{
            try
            {
                // Any failure from here on, including a bad document, is caught below.
                m_aDocument = new PdfDocument(aUrl);
                m_aPDFView = new PdfView();
				if(MacVersion.IsMojaveOrHigher())
				{
					m_aPDFView.Appearance = AppTheme.Singleton.IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
				}
				// Runs on every macOS version, so a dark theme always ends with the vibrant dark
				// appearance even after the Mojave branch.
				if (!AppTheme.Singleton.IsLightTheme)
				{
					m_aPDFView.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
				}
                m_aPDFView.BackgroundColor = AppTheme.Singleton.ShinyColorBackground;
                m_aPDFView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
                // Starts at the content view's size; the autoresizing mask above keeps it in step
                // afterwards.
                m_aPDFView.Frame = Window.ContentView.Frame;
                m_aPDFView.Document = m_aDocument;
                Window.ContentView.AddSubview(m_aPDFView);
                //show the scroller
                var oSubviews = m_aPDFView.Subviews;
                // With no subviews the scroller styling is skipped, but the document is already
                // attached and shown.
                if (oSubviews == null || oSubviews.Length < 1)
                {
                    return;
                }
                // Only the first subview is checked; if it is not an NSScrollView, the default
                // scrollers stay.
                var aScroller = oSubviews[0] as NSScrollView;
                if (aScroller != null)
                {
                    aScroller.HasHorizontalScroller = true;
                    aScroller.HorizontalScroller.WantsLayer = true;
                    aScroller.HorizontalScroller.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackground.CGColor;
                    aScroller.HasVerticalScroller = true;
                    aScroller.VerticalScroller.WantsLayer = true;
                    aScroller.VerticalScroller.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackground.CGColor;
                    aScroller.AutohidesScrollers = true;
                }

            }
            catch (Exception ex)
            {
                // Logged under a fixed tag, then the user sees a localised corrupt-file message.
                App.Singleton.Logging.Exception(ex, "BasePDFViewer_AddPDFViewer");
                MsgBox.ShowError(Txt.Get("BasePDFViewer_Currupt"));
                // Export and print are disabled so the user cannot act on a document that failed
                // to load.
                Window.ExportItem.Enabled = false;
                Window.PrintItem.Enabled = false;
            }
		}
		/// <summary>
		/// Add text viewer.
		/// </summary>
		/// <param name="aUrl"> the file url.</param>
		private void _AddTextViewer(NSUrl aUrl)
		{
            try
            {
                // Sized to the current content view and resized with it through the mask on the
                // next line.
                m_aRightScrollView = new ScrollView(Window.ContentView.Frame);
                m_aRightScrollView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
                m_aRightScrollView.AutoresizesSubviews = true;
                m_aRightScrollView.BackgroundColor = AppTheme.Singleton.ShinyColorBackground;
                m_aRightScrollView.BorderType = NSBorderType.NoBorder;
                m_aRightScrollView.HasHorizontalScroller = true;
                m_aRightScrollView.HasVerticalScroller = true;
                m_aRightScrollView.AutohidesScrollers = true;
                // Created empty and sized to the scroll view; the text is filled in only after the
                // view hierarchy is built.
                m_aTextView = _CreateTextView(new CGRect(CGPoint.Empty, m_aRightScrollView.Frame.Size), string.Empty);
                m_aRightScrollView.DocumentView = m_aTextView;
                Window.ContentView.AddSubview(m_aRightScrollView);
                // _LoadText returns null when reading fails.
                m_aTextView.Value = _LoadText(aUrl);
            }
            catch(Exception ex)
            {
                App.Singleton.Logging.Exception(ex, "BasePDFViewer_AddTextViewer");
                MsgBox.ShowError(Txt.Get("BasePDFViewer_Currupt"));
                Window.ExportItem.Enabled = false;
                Window.PrintItem.Enabled = false;

            }
        }

		/// <summary>
		/// Reads the whole file as text with StreamReader's default decoding. Any exception is
		/// logged and null is returned instead of being thrown.
		/// </summary>
		private string _LoadText(NSUrl aUrl)
		{
			string sDir = aUrl.Path;
			string sText = null;
			try
			{
				using (var oFS = File.OpenRead(sDir))
				{
					var oSR = new StreamReader(oFS);
					sText = oSR.ReadToEnd();
					oSR.Close();
				}
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "BasePDFViewer_LoadText");
			}
			return sText;
		}
		/// <summary>
		/// Builds a read-only text view that can grow in both directions. MinSize equals the
		/// starting size, so the view never shrinks below the visible scroll area.
		/// </summary>
		private static NSTextView _CreateTextView(CGRect rectangleF, string sValue)
		{
			return new NSTextView()
			{
				Editable = false,
				VerticallyResizable = true,
				HorizontallyResizable = true,
				AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable),
				AutoresizesSubviews = true,
				MinSize = rectangleF.Size,
				Frame = new CGRect(CGPoint.Empty, rectangleF.Size),
				Value = sValue,
			};
		}
		/// <summary>
		/// Overriden to customize the window type.
		/// </summary>
		public new DocumentViewWindow Window
		{
			// Casts the base window, so the custom events and menu items on DocumentViewWindow can
			// be reached; a window of another type would throw here.
			get { return (DocumentViewWindow)base.Window; }
			set { base.Window = value; }
		}
		
		/// <summary>
		/// Runs when the window closes. When a PDF document was loaded, the file behind it is
		/// deleted from disk.
		/// </summary>
		private void OnClose(object obj, EventArgs args)
		{
            try
            {
                if (m_aDocument != null)
                {
                    // Text files are never deleted, because m_aDocument is set only by
                    // _AddPDFViewer.
                    File.Delete(m_aDocument.DocumentUrl.Path);
                }
            }
            finally
            {
                
                // Cleared in finally, so the reference is dropped even if the delete throws.
                m_aDocument = null;
            }

		}
		/// <summary>
		/// Prints whichever viewer exists, PDF first; if neither was built, nothing happens.
		/// </summary>
		private void OnPrint_Clicked(object obj, EventArgs args)
		{
			if (m_aPDFView != null)
			{
				// Uses the shared print settings, no auto-rotate, and scales pages down to fit the
				// paper.
				m_aPDFView.Print(NSPrintInfo.SharedPrintInfo, false, PdfPrintScalingMode.DownToFit);
				return;
			}
			if (m_aTextView != null)
			{
				m_aTextView.Print(Window.WindowController);
				return;
			}
		}

		/// <summary>
		/// Offers a save panel prefilled with the source file name and copies the original file to
		/// the chosen location.
		/// </summary>
		private void OnExport_Clicked(object obj, EventArgs args)
		{
			string sCurrentFilePath = m_aFilePath.Path;
            var oSavePanel = new NSSavePanel();
            oSavePanel.CanCreateDirectories = true;
            oSavePanel.NameFieldStringValue = Path.GetFileName(sCurrentFilePath);
            // A positive RunModal result means the user confirmed; Cancel leaves everything
            // unchanged.
            if (oSavePanel.RunModal() > 0)
            {
                NSUrl aURL = oSavePanel.Url;
                // A non-file URL or a blank path stops the export without copying.
                string path = aURL.IsFileUrl ? aURL.Path : string.Empty;
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }
                // Overwrites an existing file at the target path; exceptions from the copy are not
                // caught here.
                File.Copy(sCurrentFilePath, path, true);
            }
        }
		/// <summary>
		/// Child can override to handle info click.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="args"></param>
		protected virtual void OnInformation_Clicked(object obj, EventArgs args)
		{

		}
	}
}
