/*
 * Runs Apple Vision barcode detection on an NSImage and reports the payload of the first QR or
 * MicroQR code found through the QRFound event. ScanQRCode performs a VNDetectBarcodesRequest
 * whose completion handler is BarcodesRequest_Completion. That handler filters the observations
 * and, if one matches, posts OnQRFound to the main queue. Subclasses can override OnQRFound to
 * react before the event is raised.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace MacBanking.Vision
{
	/// <summary>
	/// Base class for recognizing QR codes
	/// </summary>
	public class QRBaseController : NSViewController
	{
		public event EventHandler<String[]> QRFound;

		public QRBaseController(
			) : base()
		{
		}


		public Foundation.NSError ScanQRCode(NSImage aImage)
		{
			var aRequest = new global::Vision.VNDetectBarcodesRequest(BarcodesRequest_Completion);
			var aOptions = new Foundation.NSDictionary();
			var aHandler = new global::Vision.VNImageRequestHandler(aImage.CGImage, aOptions);
			Foundation.NSError aError;
			// Perform runs the request synchronously and calls the completion handler before it
			// returns, so the returned error belongs to this scan.
			aHandler.Perform([aRequest], out aError);
			return aError;
		}

		private void BarcodesRequest_Completion(global::Vision.VNRequest request, Foundation.NSError error)
		{
			var vResults = request.GetResults<global::Vision.VNBarcodeObservation>();
			var sResults = new System.Collections.Generic.List<String>();
			if (vResults == null)
				vResults = [];
			foreach (var aBarcode in vResults ?? [])
			{
				var sString = aBarcode.PayloadStringValue;
				var eSymbology = aBarcode.Symbology;
				if ((eSymbology == global::Vision.VNBarcodeSymbology.QR) || (eSymbology == global::Vision.VNBarcodeSymbology.MicroQR))
				{
					sResults.Add(sString);
					// The break keeps only the first matching code, so the array passed on has at
					// most one element.
					break;
				}
			}
			// Nothing is raised when no QR code is found, so scanning an image without one
			// produces no event.
			if (sResults.Count > 0)
			{
				// The scan may run on a worker thread (the camera subclass calls it from
				// Task.Run), so the event is raised on the main queue.
				CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
				{
					OnQRFound(sResults.ToArray());
				});
			}
		}

		protected virtual void OnQRFound(String[] vResults)
		{
			this.QRFound?.Invoke(this, vResults);
		}
	}
}
