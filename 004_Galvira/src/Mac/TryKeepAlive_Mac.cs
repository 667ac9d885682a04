using AppKit;
using Foundation;

namespace Galvira.Mac
{
	public static class AVPermissions
	{
		/// <summary>
		/// Checks and request AV permissions.
		/// </summary>
		/// <returns><c>true</c> if authorized</returns>
		public static bool CheckAndRequestPermissions(AVFoundation.AVAuthorizationMediaType nType)
		{
			// Request AV Devices permisssion
			AVFoundation.AVAuthorizationStatus nStatus = AVFoundation.AVCaptureDevice.GetAuthorizationStatus(nType);
			switch (nStatus)
			{
				case AVFoundation.AVAuthorizationStatus.Authorized:
					return true;
				case AVFoundation.AVAuthorizationStatus.Restricted:
					return false;
			}
			
			// Any other status, including not determined or denied, triggers a request, and the
			// call blocks until the user answers.
			return AVFoundation.AVCaptureDevice.RequestAccessForMediaTypeAsync(nType).Result;
		}
	}

	public interface ITryKeepAlive
	{
		// Called everywhere for every mouse move to every NSView in the app...
		void TryKeepAlive(NSEvent aEvent);
		void KeepAlive(bool fbool);
		void StopTimeOut(bool fbool);
	}



	public delegate NSMenu MenuForEventDelegate(NSEvent aEvent);



}
