/*
 * Runs Vision barcode detection on an NSImage without a controller. ScanQRCode gives the
 * observations to a completion handler supplied by the caller and returns the error from Perform.
 * BarcodesRequestCompletion applies the same first-QR filter as QRBaseController to a local list.
 */
using AppKit;
using Foundation;
#pragma warning disable CA2252
#pragma warning disable CA1422
namespace MacBanking.Vision
{
	public static class QRRecogHelper
	{
		/// <summary>
		/// The caller's handler receives the finished request and must read its results itself.
		/// </summary>
		public static NSError ScanQRCode(NSImage aImage, global::Vision.VNRequestCompletionHandler aOnComplete)
		{
			var aBarcodesRequest = new global::Vision.VNDetectBarcodesRequest(aOnComplete);
			var aHandler = new global::Vision.VNImageRequestHandler(aImage.CGImage, new NSDictionary());
			aHandler.Perform(new global::Vision.VNRequest[] { aBarcodesRequest }, out NSError aError);
			return aError;
		}

		static void BarcodesRequestCompletion(global::Vision.VNRequest request, NSError error)
		{
			global::Vision.VNBarcodeObservation[] aResults = request.GetResults<global::Vision.VNBarcodeObservation>();
			var vResults = new System.Collections.Generic.List<string>();
			if (aResults == null)
			{
				aResults = new global::Vision.VNBarcodeObservation[0];
			}
			foreach (var aResult in aResults)
			{
				string sPayload = aResult.PayloadStringValue;
				var aSymbology = aResult.Symbology;
				if (aSymbology == global::Vision.VNBarcodeSymbology.QR || aSymbology == global::Vision.VNBarcodeSymbology.MicroQR)
				{
					vResults.Add(sPayload);
					// Stops at the first QR or Micro QR observation, in result order.
					break;
				}
			}
		}
	}
}
