using System;
using System.Linq;
using AVFoundation;

namespace Galvira.Mac
{
	public static class AVPermissions
	{
		public static Boolean CheckAndRequestPermissions(AVAuthorizationMediaType nType)
		{
			// NotDetermined and Denied both go on to request access.
			AVAuthorizationStatus nAuthStatus = AVCaptureDevice.GetAuthorizationStatus(nType);

			// Some administrative lockdown (e.g. parental control) keeps us
			// from getting permissions.
			if (nAuthStatus == AVAuthorizationStatus.Restricted)
				return false;

			// Ok, we have permission
			if (nAuthStatus == AVAuthorizationStatus.Authorized)
				return true;

			// Otherwise we prompt the user to grant permissions
			return AVCaptureDevice.RequestAccessForMediaTypeAsync(nType).Result;
		}	
	}
}
