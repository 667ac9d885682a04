/*
 * Loads a payee's picture as an NSImage: account payees get a card image by icon name, and other
 * payees get their stored avatar bytes.
 */
using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public static class PayeeExtension
	{
		public static NSImage LoadAvatarImage(this Payee aPayee)
		{
			if (aPayee == null) return null;

			if (aPayee.PayeeType == PayeeTypes.Acct) {
				string sIconFilename = aPayee.PayeeAcct?.AcctIconName;
				if (string.IsNullOrEmpty(sIconFilename)) {
					sIconFilename = "BankAcct";
				}
				return FinModelImages.GetCardImageWithoutSpacing(FormIconsSourceCollection.Singleton, sIconFilename);
			}

			byte[] vImageData = null;

			// Cached bytes are used only when the cache holds a byte array; otherwise the data is
			// loaded from the model's avatars, and no data gives a null image.
			if (aPayee.AvatarBitmapCache != null) {
				vImageData = aPayee.AvatarBitmapCache as byte[];
			}
			if (vImageData == null) {
				vImageData = ModelSession.Singleton.Model.Avatars.LoadImageData(aPayee);
			}

			if (vImageData == null) {
				return null;
			}

			NSImage aImg = new NSImage(NSData.FromArray(vImageData));
			return aImg;
		}
	}
}
