/*
 * Bridges Apple's Vision text recognition into the app's text-recognition document model.
 * ProcessImage runs an accurate German and English text request over an image and hands either the
 * observations or an error string to a callback. Create then turns those observations, together
 * with the same image, into a TextRecogDocument whose blocks carry pixel coordinates with a
 * top-left origin.
 */
using System;
using CoreGraphics;
using Foundation;
using Vision;
using static Vision.VNRequest;
using AppKit;
using System.Drawing;
using CoreImage;
using Galvira.VisionML;
using Galvira.Forms;
using System.Collections.Generic;

namespace MacBanking.Vision
{
    public static class TextRecogDocumentHelper
    {
        /// <summary>
        /// Results come only through aOnCompletion: either observations with a null error, or null
        /// observations with the error's text. Language correction is turned off, so recognized
        /// strings are not rewritten toward dictionary words.
        /// </summary>
        public static void ProcessImage(NSImage aImage, Action<VNRecognizedTextObservation[], string> aOnCompletion)
        {
            var aImageRequestHandler = new VNImageRequestHandler(aImage.CGImage, new NSDictionary());

            var aRecognizeRequest = new VNRecognizeTextRequest((VNRequest aCRequest, NSError aCError) => {

                if (aCError != null)
                {
                    aOnCompletion.Invoke(null, aCError.ToString());
                    return;
                }

                VNRecognizedTextObservation[] aResults = aCRequest.GetResults<VNRecognizedTextObservation>();

                aOnCompletion.Invoke(aResults, null);
            });

            aRecognizeRequest.RecognitionLevel = VNRequestTextRecognitionLevel.Accurate;
            aRecognizeRequest.UsesLanguageCorrection = false;
            aRecognizeRequest.RecognitionLanguages = new string[] { "de", "en" };

            var aArray = new VNRequest[] { aRecognizeRequest };

            NSError aError;
            var aReuquestSuccess = aImageRequestHandler.Perform(aArray, out aError);
        }

        /// <summary>
        /// The document size is the image's point size truncated to integers. Each observation
        /// becomes exactly one block, in the order Vision returned them.
        /// </summary>
        public static TextRecogDocument Create(NSImage aImage, VNRecognizedTextObservation[] vObversations)
        {
            var nDocWidth = (int)aImage.Size.Width;
            var nDocHeight = (int)aImage.Size.Height;

            var aVisionBlocks = new List<TextRecogBlock>();

            foreach (var v in vObversations)
            {
                var aTextRecognBlock = _ConvertVisionTextBlock(v, nDocWidth, nDocHeight);

                aVisionBlocks.Add(aTextRecognBlock);
            }

            return new TextRecogDocument(aVisionBlocks.ToArray(), nDocWidth, nDocHeight);
        }

        /// <summary>
        /// Vision bounding boxes are normalized to 0..1 with the origin at the lower left. They are
        /// scaled to the document size and the y values flipped, so the corners run top-left,
        /// top-right, bottom-right, bottom-left in top-down coordinates. Example: in a 1000x800
        /// document, a box (0.1, 0.2, 0.3, 0.05) scales to x 100, y 160, w 300, h 40. That gives
        /// the corners (100, 600), (400, 600), (400, 640) and (100, 640).
        /// </summary>
        private static TextRecogBlock _ConvertVisionTextBlock(VNRecognizedTextObservation aTextObv, int nDocWidth, int nDocHeight)
        {
            CGRect __ConvertRect(CGRect boundingBox, CGSize aSize)
            {
                var x = boundingBox.X * aSize.Width;
                var y = boundingBox.Y * aSize.Height;
                var w = boundingBox.Width * aSize.Width;
                var h = boundingBox.Height * aSize.Height;

                return new CGRect(x, y, w, h);
            }

            var r = __ConvertRect(aTextObv.BoundingBox, new CGSize(nDocWidth, nDocHeight));
            
            var aTextBlockPoints = new PointF[4];
            aTextBlockPoints[0] = new PointF((float)r.Left, nDocHeight - (float)r.Bottom);
            aTextBlockPoints[1] = new PointF((float)r.Right, nDocHeight - (float)r.Bottom);
            aTextBlockPoints[2] = new PointF((float)r.Right, nDocHeight - (float)r.Top);
            aTextBlockPoints[3] = new PointF((float)r.Left, nDocHeight - (float)r.Top);

            // Only the best candidate is used. The same text and corners fill the block, its
            // single line and that line's single element.
            var sTextBlockValue = aTextObv.TopCandidates(1)[0].String;

            var aVisionLines = new TextRecogLine[]
                                {
                                   new TextRecogLine(aTextBlockPoints, sTextBlockValue, new TextRecogElement[]{ new TextRecogElement(aTextBlockPoints, sTextBlockValue)})
                                };

            return new TextRecogBlock(aTextBlockPoints, sTextBlockValue, aVisionLines);
        }
    }
}
