/*
 * Runs Vision barcode detection on an NSImage and reports the first QR or Micro QR payload it
 * finds. ScanQRCode performs a VNDetectBarcodesRequest through a VNImageRequestHandler and returns
 * the error from Perform. The request's completion handler filters the observations. A match is
 * raised on the main dispatch queue through the virtual OnQRFound, which subclasses can override
 * to act before the QRFound event fires.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using VNBarcodeSymbology = Vision.VNBarcodeSymbology;
using VNBarcodeObservation = Vision.VNBarcodeObservation;
using VNRequest = Vision.VNRequest;
using VNImageRequestHandler = Vision.VNImageRequestHandler;
using VNDetectBarcodesRequest = Vision.VNDetectBarcodesRequest;
using VNRequestCompletionHandler = Vision.VNRequestCompletionHandler;
using CoreFoundation;

#pragma warning disable CA2252
#pragma warning disable CA1422
namespace MacBanking.Vision
{
	public class QRBaseController : NSViewController
	{
		/// <summary>
		/// Raised only when a QR or Micro QR code is found, on the main queue, with a one-element
		/// payload array.
		/// </summary>
		public event EventHandler<string[]> QRFound;

		public QRBaseController()
		{
		}

		public NSError ScanQRCode(NSImage aImage)
		{
			var aBarcodesRequest = new VNDetectBarcodesRequest(BarcodesRequest_Completion);
			var aHandler = new VNImageRequestHandler(aImage.CGImage, new NSDictionary());
			aHandler.Perform(new VNRequest[] { aBarcodesRequest }, out NSError aError);
			return aError;
		}

		void BarcodesRequest_Completion(VNRequest request, NSError error)
		{
			// GetResults can give null; it is swapped for an empty array so the loop runs zero
			// times and nothing is raised.
			VNBarcodeObservation[] aResults = request.GetResults<VNBarcodeObservation>();
			var sResults = new List<string>();
			if (aResults == null)
			{
				aResults = new VNBarcodeObservation[0];
			}
			foreach (var aResult in aResults)
			{
				string sPayload = aResult.PayloadStringValue;
				var aSymbology = aResult.Symbology;
				if (aSymbology == VNBarcodeSymbology.QR || aSymbology == VNBarcodeSymbology.MicroQR)
				{
					sResults.Add(sPayload);
					// Only the first matching observation is kept: for results [EAN-13, QR "A", QR
					// "B"], the event gets just ["A"].
					break;
				}
			}
			if (sResults.Count > 0)
			{
				// The completion can run on whatever thread called ScanQRCode, such as the camera
				// controller's worker task, so subscribers are moved to the main queue.
				DispatchQueue.MainQueue.DispatchAsync(delegate
				{
					OnQRFound(sResults.ToArray());
				});
			}
		}

		protected virtual void OnQRFound(string[] vResults)
		{
			QRFound?.Invoke(this, vResults);
		}
	}
}
