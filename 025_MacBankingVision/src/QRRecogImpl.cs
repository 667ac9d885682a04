/*
 * Decodes a QR or MicroQR payload from encoded image bytes with Vision's barcode detector and
 * returns it as a string, or null when none is found or detection fails. Detection runs in a
 * thread-pool task while the calling thread blocks on a TaskCompletionSource, so GetQRCode is
 * synchronous for its caller.
 */
using AppKit;
using CoreFoundation;
using Foundation;
using Galvira.VisionML;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Vision;

namespace MacBanking.Vision
{
    public class QRRecogImpl : IQRRecog
    {
        public string GetQRCode(byte[] imageData)
        {
            var aData = NSData.FromArray(imageData);
            var aImage = new NSImage(aData);
            // Carries the worker's outcome back to the blocked caller; a null result means no
            // code.
            var aTaskCompletion = new TaskCompletionSource<string>();

            // If the worker throws, the OnlyOnFaulted continuation completes the source with null
            // so the Wait below does not hang.
            Task.Run(() =>
            {
                var aRequest = new VNDetectBarcodesRequest((request, error) =>
                {
                    VNBarcodeObservation[] aResults = request.GetResults<VNBarcodeObservation>();
                    List<String> sResults = new();

                    if (aResults == null)
                    {
                        aResults = new VNBarcodeObservation[0];
                    }

                    // Scans observations in Vision's order and stops at the first QR or MicroQR,
                    // so other symbologies are skipped and at most one payload is collected.
                    foreach (var aFaceObservation in aResults)
                    {
                        string aCodeValue = aFaceObservation.PayloadStringValue;
                        var aType = aFaceObservation.Symbology;

                        if (aType == VNBarcodeSymbology.QR ||
                            aType == VNBarcodeSymbology.MicroQR)
                        {
                            sResults.Add(aCodeValue);
                            break;
                        }
                    }

                    if (sResults.Count > 0)
                    {
                        // Both the found and the no-match result are completed straight away on
                        // the worker.
                        aTaskCompletion.SetResult(sResults[0]);
                    }
                    else
                    {
                        aTaskCompletion.SetResult(null);
                    }
                });

                VNImageRequestHandler aHandler =
                    new(aImage.CGImage, new NSDictionary());

                // Perform runs the request synchronously, so on success the completion handler
                // above has run by the time it returns.
                if (!aHandler.Perform(new VNRequest[] { aRequest },
                    out _))
                {
                    // TrySetResult is used here because the completion handler may already have
                    // set a result.
                    aTaskCompletion.TrySetResult(null);
                }
            }).ContinueWith(
                aTask => aTaskCompletion.TrySetResult(null),
                TaskContinuationOptions.OnlyOnFaulted);

            // Wait blocks the caller until the worker has completed the result.
            aTaskCompletion.Task.Wait();
            return aTaskCompletion.Task.Result;
        }
    }
}
