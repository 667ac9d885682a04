/*
 * Lets the user pick a PDF, page through it and scan the shown page for payment data. The current
 * page is rendered into an image, run through text recognition and converted into a recognition
 * document. That document is added to a grab collector that lives as long as the controller. A
 * results form then lets the user confirm payee name, IBAN, amount and reference numbers. On
 * confirmation the form values become a PaymtGrab, the window closes and Grabbed is raised. Button
 * enablement is recomputed after every document load and page move.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using AppKit;
using Vision;
using Galvira;
using AppKit;
using PdfKit;
using AppKit;
using Galvira.Mac;
using Galvira.Forms;
using AppKit;
using System.Drawing;
using CoreImage;
using Galvira.VisionML;
using Galvira.VisionML.Banking;
using Galvira.FinModel;
using AppKit;
using Galvira.Swift;
using Galvira.BankingForms;
namespace MacBanking.Vision
{
    public class VisionController:NSViewController
    {
        /// <summary>
        /// Margins and spacing, in points, for the hand-computed layout in ViewWillLayout.
        /// </summary>
        private const int HMARGIN = 24;
        private const int VMARGIN = 12;
        private const int PADDING = 8;

        private NSButton m_aChooseButton;
        private NSButton m_aScanPageButton;
        private NSButton m_aPageLeftButton;
        private NSButton m_aPageRightButton;
        private NSButton m_aCloseButton;

        private PdfView m_aPDFView;

        public event EventHandler<PaymtGrab> Grabbed;

        /// <summary>
        /// Created once per controller and passed to every AddGrab call and every results form, so
        /// whatever it accumulates persists across scans in this window.
        /// </summary>
        private VisionPaymtGrabPhoto m_aPaymtGrabPhoto;
        /// <summary>
        /// Holds the image being scanned, so the recognition callback builds the document from that
        /// same image.
        /// </summary>
        private NSImage m_aProcessImage;
        public VisionController()
        {
            m_aPaymtGrabPhoto = new VisionPaymtGrabPhoto();

            View = new NSView();

            m_aChooseButton = ElementFactory.CreateTextButton("Choose PDF");
            View.AddSubview(m_aChooseButton);
            m_aScanPageButton = ElementFactory.CreateTextButton("Scan PDF");
            View.AddSubview(m_aScanPageButton);

            m_aPDFView = new PdfView();
            m_aPDFView.DisplayMode = PdfDisplayMode.SinglePage;
            View.AddSubview(m_aPDFView);

            m_aPageLeftButton = ElementFactory.CreateTextButton("<");
            View.AddSubview(m_aPageLeftButton);

            m_aPageRightButton = ElementFactory.CreateTextButton(">");
            View.AddSubview(m_aPageRightButton);

            m_aCloseButton = ElementFactory.CreateTextButton("X");
            View.AddSubview(m_aCloseButton);

            // Runs before any document is loaded, so only Choose PDF and X start enabled.
            _EnableButtons();

            m_aChooseButton.Activated += ChoosePDFButton_Activated;
            m_aScanPageButton.Activated += TakeButton_Activated;
            m_aPageLeftButton.Activated += PageLeftButton_Activated;
            m_aPageRightButton.Activated += PageRightButton_Activated;
            m_aCloseButton.Activated += CloseButton_Activated;
        }

        /// <summary>
        /// Everything is disabled first, then re-enabled from the view's state. Scan needs a loaded
        /// document. The page arrows are enabled only for documents of two or more pages, and only
        /// in a direction the view can still move.
        /// </summary>
        private void _EnableButtons()
        {
            m_aScanPageButton.Enabled = false;
            m_aPageLeftButton.Enabled = false;
            m_aPageRightButton.Enabled = false;

            if (m_aPDFView.Document != null)
            {
                m_aScanPageButton.Enabled = true;

                if (m_aPDFView.Document.PageCount > 1)
                {
                    m_aPageLeftButton.Enabled = m_aPDFView.CanGoToPreviousPage;
                    m_aPageRightButton.Enabled = m_aPDFView.CanGoToNextPage;
                }
            }
        }

        /// <summary>
        /// Frames are computed by hand from the current bounds, with y counted upward from the
        /// bottom. Choose and Scan sit along the bottom edge and X at the top right. The PDF view
        /// fills the space between them, leaving room on the right for the arrow buttons.
        /// </summary>
        public override void ViewWillLayout()
        {
            var rv = View.Bounds;

            m_aChooseButton.SetFrameOrigin(new CGPoint(HMARGIN, VMARGIN));
            m_aCloseButton.SetFrameOrigin(new CGPoint(rv.Width - HMARGIN - m_aCloseButton.Frame.Width, rv.Height - VMARGIN - m_aCloseButton.Frame.Height));

            m_aScanPageButton.SetFrameOrigin(new CGPoint(m_aChooseButton.Frame.Right + PADDING, VMARGIN));

            var rScreenshotView = (nfloat)VMARGIN + m_aScanPageButton.Frame.Height + PADDING;
            // The height subtracts the bottom strip (VMARGIN + button height + PADDING), one
            // PADDING, two VMARGINs and the close button's height. Example with 500 pt bounds and
            // 24 pt buttons: 500 − 44 − 8 − 12 − 12 − 24 = 400 pt.
            m_aPDFView.Frame = new CGRect(HMARGIN, rScreenshotView, rv.Width - HMARGIN - HMARGIN - PADDING - m_aPageLeftButton.Frame.Width, rv.Height - (VMARGIN + m_aScanPageButton.Frame.Height + PADDING) - PADDING - VMARGIN - VMARGIN - m_aCloseButton.Frame.Height);

            // The left arrow's origin is placed half the pair's combined height below the PDF
            // view's vertical midpoint. The right arrow is then laid PADDING below it, because Top
            // here is the frame's Y.
            m_aPageLeftButton.SetFrameOrigin(new CGPoint(rv.Width - HMARGIN - m_aPageLeftButton.Frame.Width, m_aPDFView.Frame.Height / 2- (m_aPageLeftButton.Frame.Height + PADDING + m_aPageRightButton.Frame.Height) / 2+rScreenshotView));
            m_aPageRightButton.SetFrameOrigin(new CGPoint(m_aPageLeftButton.Frame.X, m_aPageLeftButton.Frame.Top - PADDING - m_aPageRightButton.Frame.Height));

            base.ViewWillLayout();
        }

        /// <summary>
        /// Returns null when no document is loaded. Otherwise it draws the document view into an
        /// offscreen image the size of the whole document view, with the drawn rectangle starting
        /// at the current destination's Y.
        /// </summary>
        private NSImage _GetCurrentPageAsImage()
        {
            NSImage aImage = null;

            if (m_aPDFView.Document == null)
            {
                return aImage;
            }          

            var aCurrentDestination = m_aPDFView.CurrentDestination;

            var rf = new CGRect(new CGPoint(0, aCurrentDestination.Point.Y), m_aPDFView.DocumentView.Frame.Size);

            aImage = new NSImage(rf.Size);

            aImage.LockFocus();

            var aContext = NSGraphicsContext.CurrentContext.CGContext;

            m_aPDFView.DocumentView.DrawRect(rf);

            aImage.UnlockFocus();
            return aImage;
        }

        private void ChoosePDFButton_Activated(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the current document and the buttons untouched.
            var aUrl = _ChoosePDF();

            if (aUrl == null)
            {
                return;
            }

            try
            {
                var aPdfDocument = new PdfDocument(aUrl);

                m_aPDFView.Document = aPdfDocument;
            }
            catch
            {
                // A failed load clears the view, so _EnableButtons below disables Scan and the
                // arrows.
                MsgBox.ShowError("Could not load pdf");
                m_aPDFView.Document = null;
            }

            _EnableButtons();
        }

        private void PageRightButton_Activated(object sender, EventArgs e)
        {
            if (m_aPDFView.CanGoToNextPage)
            {
                m_aPDFView.GoToNextPage(m_aPDFView);
            }
            _EnableButtons();
        }

        private void PageLeftButton_Activated(object sender, EventArgs e)
        {
            if (m_aPDFView.CanGoToPreviousPage)
            {
                m_aPDFView.GoToPreviousPage(m_aPDFView);
            }
            _EnableButtons();
        }

        private void CloseButton_Activated(object sender, EventArgs e)
        {
            View.Window.Close();
        }

        /// <summary>
        /// RunModal returns a response below 1 when the panel is cancelled, and null is returned
        /// then. Null is also returned if reading the URL throws.
        /// </summary>
        private NSUrl _ChoosePDF()
        {

            NSUrl aUrl = null;
            var openPanel = new NSOpenPanel();
            openPanel.AllowedFileTypes =new string[]{"pdf"};
            var aButtonResult = openPanel.RunModal();
            if (aButtonResult < 1)
            {

                return null;
            }

            try
            {
                aUrl = openPanel.Url;
            }
            catch (Exception)
            {

            }

            return aUrl;
        }

        private void TakeButton_Activated(object sender, EventArgs e)
        {
            // Nothing happens when no PDF is loaded.
            m_aProcessImage = _GetCurrentPageAsImage();

            if (m_aProcessImage == null)
            {
                return;
            }

            TextRecogDocumentHelper.ProcessImage(m_aProcessImage, 
                                                aOnCompletion: (vTextObservation, aError) => {

                                                    // A recognition error is shown and ends the scan
                                                    // without opening the form.
                                                    if (!String.IsNullOrEmpty(aError))
                                                    {
                                                        MsgBox.ShowError(aError);
                                                        return;
                                                    }

                                                    var aTextRecogDocument = TextRecogDocumentHelper.Create(m_aProcessImage, vTextObservation);

                                                    // Each scan is added to the controller's single
                                                    // collector, and the form object wraps that same
                                                    // collector as its Options.
                                                    m_aPaymtGrabPhoto.AddGrab(aTextRecogDocument);

                                                    var aResultsPanel = new VisionResultsPanel();

                                                    var aFormObject = new VisionResultsPanel.VisionResultsPanelObject(m_aPaymtGrabPhoto);

                                                    // The results form opens modally in a 500 by 500
                                                    // rectangle. Cancelling leaves this window open, so
                                                    // the user can scan another page.
                                                    FormController.ShowModal(FormMode.Add, aResultsPanel, new CGRect(0, 0, 500, 500), aFormObject, true, aFormResult => {

                                                        if (aFormResult == FormResult.Cancel)
                                                        {
                                                            return;
                                                        }

                                                        var aPaymtGrab = _ConvertToPaymtGrab(aFormObject);

                                                        // The window closes before Grabbed fires. When shown
                                                        // through PhotoGrabberImpl, closing it ends that
                                                        // modal loop.
                                                        View.Window.Close();

                                                        Grabbed?.Invoke(this, aPaymtGrab);
                                                    });

                                                });            
        }

		/// <summary>
		/// A missing amount becomes 0 through GetValueOrDefault. The purpose gets up to two lines,
		/// invoice match text first and client match text second, each skipped when null or empty.
		/// For example, only an invoice match yields a single line.
		/// </summary>
		private PaymtGrab _ConvertToPaymtGrab(VisionResultsPanel.VisionResultsPanelObject aFormObject)
		{
			var aPaymtGrab = new PaymtGrab(PaymtGrabSource.Vision) {
				IBAN = aFormObject.IBAN,
				Name = aFormObject.Name,
				Amount = aFormObject.Amount.GetValueOrDefault(),
			};

			var aSwiftTextLines = new SwiftTextLines();

			var s1 = aFormObject.InvoiceNoMatchText;
			if (!String.IsNullOrEmpty(s1))
			{
				aSwiftTextLines.AddLine(s1);
			}
			var s2 = aFormObject.ClientNoMatchText;
			if (!String.IsNullOrEmpty(s2))
			{
				aSwiftTextLines.AddLine(s2);
			}

			aPaymtGrab.PaymtPurpose = aSwiftTextLines;

			return aPaymtGrab;
		}
    }
}
