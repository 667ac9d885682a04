/*
 * Lets the user open a PDF, step through its pages, render the current view into an image, run
 * Vision text recognition on it and pick payment fields from the matches in a modal form. The
 * chosen values become a PaymtGrab that is raised through Grabbed once the window closes. Controls
 * are built in the constructor and positioned by hand in ViewWillLayout, and _EnableButtons runs
 * after every document or page change. TextRecogDocumentHelper runs the recognition request and
 * turns Vision observations into a TextRecogDocument.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using PdfKit;
using Galvira;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Forms.Mac;
using Galvira.Mac;
using Galvira.Swift;
using Galvira.VisionML;
using Galvira.VisionML.Banking;
using System;
using System.Collections.Generic;
using System.Drawing;
using UniformTypeIdentifiers;
using Vision;
using static MacBanking.Vision.VisionResultsPanel;

namespace MacBanking.Vision
{
    public class VisionController : NSViewController
    {
        /// <summary>
        /// Layout distances in points: HMARGIN to the left and right edges, VMARGIN to the bottom
        /// and top edges, PADDING between neighbouring controls.
        /// </summary>
        private const int HMARGIN = 24;
        private const int VMARGIN = 12;
        private const int PADDING = 8;

        private NSButton m_aChooseButton;
        private NSButton m_aScanPageButton;

        private NSButton m_aPageLeftButton;
        private NSButton m_aPageRightButton;
        private NSButton m_aCloseButton;

        private PdfView? m_aPDFView;
        
        /// <summary>
        /// Shared by every scan of this controller; each scan adds its recognised document, and the
        /// results form reads its match lists.
        /// </summary>
        private VisionPaymtGrabPhoto m_aPaymtGrabPhoto;

        /// <summary>
        /// Page image from the latest scan, kept so the recognition callback builds its document
        /// from the same image it recognised.
        /// </summary>
        private NSImage? m_aProcessImage;

        public event EventHandler<PaymtGrab> Grabbed;

        public VisionController()
        {
            m_aPaymtGrabPhoto = new();

            View = new NSView();

            m_aChooseButton = ElementFactory.CreateTextButton("Choose PDF");
            View.AddSubview(m_aChooseButton);

            m_aScanPageButton = ElementFactory.CreateTextButton("Scan PDF");
            View.AddSubview(m_aScanPageButton);

            m_aPDFView = new();
            m_aPDFView.DisplayMode = PdfDisplayMode.SinglePage;
            View.AddSubview(m_aPDFView);

            m_aPageLeftButton = ElementFactory.CreateTextButton("<");
            View.AddSubview(m_aPageLeftButton);

            m_aPageRightButton = ElementFactory.CreateTextButton(">");
            View.AddSubview(m_aPageRightButton);

            m_aCloseButton = ElementFactory.CreateTextButton("X");
            View.AddSubview(m_aCloseButton);

            _EnableButtons();

            m_aChooseButton.Activated += ChoosePDFButton_Activated;
            m_aScanPageButton.Activated += TakeButton_Activated;
            m_aPageLeftButton.Activated += PageLeftButton_Activated;
            m_aPageRightButton.Activated += PageRightButton_Activated;
            m_aCloseButton.Activated += CloseButton_Activated;
        }

        /// <summary>
        /// Disables all three buttons first and then re-enables them from the PdfView state; the
        /// choose and close buttons are left alone. The arrows stay off for a one-page document and
        /// otherwise follow CanGoToPreviousPage and CanGoToNextPage.
        /// </summary>
        private void _EnableButtons()
        {
            m_aScanPageButton.Enabled = false;
            m_aPageLeftButton.Enabled = false;
            m_aPageRightButton.Enabled = false;

            if (m_aPDFView!.Document != null)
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
        /// AppKit puts the origin at the bottom left, so the choose and scan buttons sit along the
        /// bottom and the close button at the top right. For an 800 by 500 view and 40 by 30
        /// buttons, the close origin is (800-24-40, 500-12-30) = (736, 458).
        /// </summary>
        public override void ViewWillLayout()
        {
            CGRect aViewRect = View.Bounds;

            m_aChooseButton.SetFrameOrigin(
                new CGPoint(HMARGIN, VMARGIN));

            m_aCloseButton.SetFrameOrigin(
                new CGPoint(
                    aViewRect.Width - HMARGIN - m_aCloseButton.Frame.Width,
                    aViewRect.Height - VMARGIN - m_aCloseButton.Frame.Height));

            m_aScanPageButton.SetFrameOrigin(
                new CGPoint(
                    m_aChooseButton.Frame.Right + PADDING,
                    VMARGIN));

            // Bottom of the PDF view, above the button row: 12+30+8 = 50 with 30-point buttons.
            nfloat nPDFViewVOffset = VMARGIN + m_aScanPageButton.Frame.Height + PADDING;

            // The width leaves room for the arrow column; the height removes the bottom row, the
            // close row and the gaps: 500-50-8-12-12-30 = 388 in the running example.
            m_aPDFView.Frame = new CGRect(
                HMARGIN,
                nPDFViewVOffset,
                aViewRect.Width - (HMARGIN * 2) - PADDING - m_aPageLeftButton.Frame.Width,
                aViewRect.Height - (VMARGIN + m_aScanPageButton.Frame.Height + PADDING) - PADDING - VMARGIN - VMARGIN - m_aCloseButton.Frame.Height);

            // Centres the stacked arrows on the PDF view: 388/2 - (30+8+30)/2 + 50 = 210 for the
            // left arrow.
            m_aPageLeftButton.SetFrameOrigin(
                new CGPoint(
                    aViewRect.Width - HMARGIN - m_aPageLeftButton.Frame.Width,
                    (m_aPDFView.Frame.Height / (nfloat)2)
                     - ((m_aPageLeftButton.Frame.Height + PADDING + m_aPageRightButton.Frame.Height) / (nfloat)2)
                     + nPDFViewVOffset
                     ));

            // CGRect.Top is the frame's minimum Y, so the right arrow goes PADDING below the left
            // one: 210-8-30 = 172.
            m_aPageRightButton.SetFrameOrigin(
                new CGPoint(
                    m_aPageLeftButton.Frame.X,
                    m_aPageLeftButton.Frame.Top - PADDING - m_aPageRightButton.Frame.Height
                    ));

            base.ViewWillLayout();
        }

        /// <summary>
        /// Draws the PdfView's document view into a new image through LockFocus. The capture
        /// rectangle starts at x 0 and at the current destination's Y, and it takes the document
        /// view's full frame size. Returns null when no document is loaded.
        /// </summary>
        private NSImage? _GetCurrentPageAsImage()
        {
            NSImage? aImage = null;

            if (m_aPDFView!.Document == null)
            {
                return aImage;
            }

            PdfDestination aDest = m_aPDFView!.CurrentDestination;
            CGRect aCaptureRect = new CGRect(
                new CGPoint(0, aDest.Point.Y),
                m_aPDFView.DocumentView.Frame.Size);

            aImage = new NSImage(aCaptureRect.Size);
            aImage.LockFocus();

            var aContext = NSGraphicsContext.CurrentContext.CGContext;

            m_aPDFView.DocumentView.DrawRect(aCaptureRect);

            aImage.UnlockFocus();

            return aImage;
        }

        /// <summary>
        /// Cancelling the open panel leaves the current document as it is. A load failure shows an
        /// error and clears the document. Either way the buttons are refreshed.
        /// </summary>
        private void ChoosePDFButton_Activated(object sender, EventArgs e)
        {
            NSUrl? aUrl = _ChoosePDF();
            if (aUrl == null)
            {
                return;
            }
            try
            {
                PdfDocument aPdfDoc = new PdfDocument(aUrl);
                m_aPDFView!.Document = aPdfDoc;
            }
            catch
            {
                MsgBox.ShowError("Could not load pdf");
                m_aPDFView!.Document = null;
            }

            _EnableButtons();
        }

        private void PageRightButton_Activated(object? sender, EventArgs e)
        {
            // The guard makes a click on the last page do nothing, and the refresh afterwards
            // updates both arrows for the new page.
            if (m_aPDFView!.CanGoToNextPage)
            {
                m_aPDFView.GoToNextPage(this.m_aPDFView);
            }
            _EnableButtons();
        }

        private void PageLeftButton_Activated(object? sender, EventArgs e)
        {
            if (m_aPDFView!.CanGoToPreviousPage)
            {
                m_aPDFView.GoToPreviousPage(this.m_aPDFView);
            }
            _EnableButtons();
        }

        private void CloseButton_Activated(object? sender, EventArgs e)
        {
            // Closing the window ends the modal sheet when PhotoGrabberImpl shows this controller.
            View.Window.Close();
        }

        private NSUrl? _ChoosePDF()
        {
            NSUrl? aUrl = null;
            NSOpenPanel aOpenPanel = NSOpenPanel.OpenPanel;
            aOpenPanel.AllowedContentTypes = new UTType[] { UTTypes.Pdf };
            // RunModal returns 1 for OK, so any smaller response counts as a cancel.
            if (aOpenPanel.RunModal() < 1)
            {
                return null;
            }

            try
            {
                // An exception while reading the URL leaves aUrl null, which the caller treats
                // like a cancel.
                aUrl = aOpenPanel.Url;
            }
            catch (Exception) { }

            return aUrl;
        }

        private void TakeButton_Activated(object sender, EventArgs e)
        {
            m_aProcessImage = _GetCurrentPageAsImage();
            if (m_aProcessImage is null)
            {
                return;
            }

            TextRecogDocumentHelper.ProcessImage(m_aProcessImage, (vTextObservation, sError) =>
            {
                // A recognition error is shown and ends the scan without adding anything to
                // m_aPaymtGrabPhoto.
                if (!string.IsNullOrEmpty(sError))
                {
                    MsgBox.ShowError(sError);
                    return;
                }

                TextRecogDocument aDoc = TextRecogDocumentHelper.Create(m_aProcessImage, vTextObservation);

                m_aPaymtGrabPhoto.AddGrab(aDoc);

                VisionResultsPanel aFormPanel = new();

                // Each scan gets a fresh panel object with no selections, so the form preselects
                // from the shared match lists.
                VisionResultsPanelObject aFormObject =
                    new(m_aPaymtGrabPhoto);

                FormController.ShowModal(
                    FormMode.Read,
                    aFormPanel,
                    new CGRect(0, 0, 500, 500),
                    aFormObject,
                    true,
                    (FormResult aResult) =>
                    {
                        // Cancelling the form keeps this controller open, so another page can be
                        // scanned and added.
                        if (aResult == FormResult.Cancel)
                        {
                            return;
                        }

                        PaymtGrab aPaymtGrab =
                            _ConvertToPaymtGrab(aFormObject);

                        // The window closes before Grabbed is raised.
                        View.Window.Close();

                        this.Grabbed?.Invoke(this, aPaymtGrab);
                    });
            });
        }

        /// <summary>
        /// IBAN and Name are copied as selected, and a missing amount becomes 0. The purpose gets
        /// the invoice match text and then the client match text, each only when non-empty; the
        /// selected invoice and client numbers are not copied.
        /// </summary>
        private PaymtGrab _ConvertToPaymtGrab(
            VisionResultsPanelObject aFormObject)
        {
            PaymtGrab aPaymtGrab = new(PaymtGrabSource.Computer)
            {
                IBAN = aFormObject.IBAN,
                Name = aFormObject.Name,
                Amount = aFormObject.Amount ?? 0
            };

            SwiftTextLines aLines = new();
            string? sInvNoMatchText =
                aFormObject.InvoiceNoMatchText;
            if (!string.IsNullOrEmpty(sInvNoMatchText))
            {
                aLines.AddLine(sInvNoMatchText);
            }

            string? sClientNoMatchText =
                aFormObject.ClientNoMatchText;
            if (!string.IsNullOrEmpty(sClientNoMatchText))
            {
                aLines.AddLine(sClientNoMatchText);
            }

            aPaymtGrab.PaymtPurpose = aLines;

            return aPaymtGrab;
        }
    }

    public static class TextRecogDocumentHelper
    {
        /// <summary>
        /// Perform runs the request synchronously, so aOnCompletion is called before ProcessImage
        /// returns. It gets either the observations with a null message, or null observations with
        /// the error text.
        /// </summary>
        public static void ProcessImage(
            NSImage aImage,
            Action<VNRecognizedTextObservation[], string> aOnCompletion)
        {
            VNImageRequestHandler aRequestHandler =
                new(aImage.CGImage, new NSDictionary());
            VNRecognizeTextRequest aCRequest = new VNRecognizeTextRequest(
                (aCRequest, aCError) =>
            {
                if (aCError !=null)
                {
                    aOnCompletion.Invoke(null, aCError.ToString());
                    return;
                }

                VNRecognizedTextObservation[]? aResults =
                    aCRequest.GetResults<VNRecognizedTextObservation>();

                aOnCompletion.Invoke(aResults, null);
            });

            // Uses accurate recognition for German and English, with Vision's language correction
            // switched off.
            aCRequest.RecognitionLevel = VNRequestTextRecognitionLevel.Accurate;
            aCRequest.UsesLanguageCorrection = false;
            aCRequest.RecognitionLanguages = new string[] { "de", "en" };

            aRequestHandler.Perform(new VNRequest[] { aCRequest }, out _);
        }

        /// <summary>
        /// The document size is the image size truncated to whole points, and each observation
        /// becomes one block, in Vision's order.
        /// </summary>
        public static TextRecogDocument Create(NSImage aImage, VNRecognizedTextObservation[] vObversations)
        {
            int nDocWidth = (int)aImage.Size.Width;
            int nDocHeight = (int)aImage.Size.Height;
            var vBlocks = new List<TextRecogBlock>();

            foreach (VNRecognizedTextObservation aTextObv in vObversations)
            {
                TextRecogBlock aBlock = _ConvertVisionTextBlock(aTextObv, nDocWidth, nDocHeight);
                vBlocks.Add(aBlock);
            }

            return new TextRecogDocument(vBlocks.ToArray(), nDocWidth, nDocHeight);
        }

        /// <summary>
        /// Only the top candidate's string is used. The block holds one line, which holds one
        /// element, and all three share the same four corners.
        /// </summary>
        private static TextRecogBlock _ConvertVisionTextBlock(VNRecognizedTextObservation aTextObv, int nDocWidth, int nDocHeight)
        {
            // Scales a normalised Vision box to the document size: at 1000 by 800, (0.1, 0.2, 0.3,
            // 0.05) becomes (100, 160, 300, 40).
            static CGRect __ConvertRect(CGRect boundingBox, CGSize aSize)
            {
                CGRect oB = new CGRect(
                    boundingBox.X * aSize.Width,
                    boundingBox.Y * aSize.Height,
                    boundingBox.Width * aSize.Width,
                    boundingBox.Height * aSize.Height);

                return oB;
            }

            // Convert observation to image coordinates, and normalized bounding box to frame size.
            CGRect boundingBoxes = __ConvertRect(aTextObv.BoundingBox, new CGSize(nDocWidth, nDocHeight));

            // Vision boxes have a bottom-left origin, so Y is flipped against nDocHeight and the
            // corners run top-left, top-right, bottom-right, bottom-left from the top: the box
            // above gives (100,600), (400,600), (400,640), (100,640).
            PointF[] elementPoints = new PointF[4];
            elementPoints[0] = new PointF((float)boundingBoxes.Left, (float)(nDocHeight - boundingBoxes.Bottom));
            elementPoints[1] = new PointF((float)boundingBoxes.Right, (float)(nDocHeight - boundingBoxes.Bottom));
            elementPoints[2] = new PointF((float)boundingBoxes.Right, (float)(nDocHeight - boundingBoxes.Top));
            elementPoints[3] = new PointF((float)boundingBoxes.Left, (float)(nDocHeight - boundingBoxes.Top));

            VNRecognizedText[] aTopCandidates = aTextObv.TopCandidates(1);
            string sText = aTopCandidates[0].String;

            TextRecogElement aElement = new TextRecogElement(
                                    elementPoints,
                                    sText);

            TextRecogLine aLine = new TextRecogLine(
                elementPoints,
                sText,
                    [aElement]);

            TextRecogBlock aBlock = new TextRecogBlock(
                elementPoints,
                sText,
                [aLine]);

            return aBlock;
        }
    }
}
