/*
 * Runs a Vision barcode request on an NSImage's CGImage with a completion handler supplied by the
 * caller. The request is performed synchronously, and the error from Perform is returned.
 * Interpreting the results is left to that handler.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Vision;

namespace MacBanking.Vision
{
	/// <summary>
	/// QR code recognition helper
	/// </summary>
	public static class QRRecogHelper
	{
		public static NSError ScanQRCode(NSImage aImage, VNRequestCompletionHandler aOnComplete)
		{
			var aRequest = new VNDetectBarcodesRequest(aOnComplete);
			var aOptions = new NSDictionary();
			var aHandler = new VNImageRequestHandler(aImage.CGImage, aOptions);
			NSError aError;
			aHandler.Perform([aRequest], out aError);
			return aError;
		}

		/// <summary>
		/// Collects the payload of the first QR or MicroQR observation into a local list. The break
		/// stops at one match.
		/// </summary>
		private static void BarcodesRequestCompletion(VNRequest request, NSError error)
		{
			var vResults = request.GetResults<VNBarcodeObservation>();
			var sResults = new List<String>();
			if (vResults == null)
				vResults = [];
			foreach (var aBarcode in vResults ?? [])
			{
				var sString = aBarcode.PayloadStringValue;
				var eSymbology = aBarcode.Symbology;
				if ((eSymbology == VNBarcodeSymbology.QR) || (eSymbology == VNBarcodeSymbology.MicroQR))
				{
					sResults.Add(sString);
					break;
				}
			}
		}

	}
}
