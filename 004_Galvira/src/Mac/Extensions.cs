/*
 * Sets a text field cell's placeholder as an attributed string in a given color and the cell's own
 * font. The one-argument form uses the theme's primary text color in its disabled variant.
 */
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using Galvira.AppBase;

namespace Galvira.Mac
{
	public static class Extensions
	{
		public static void SetPlaceHolderColorText(this NSTextFieldCell aCell, string sText)
		{
			SetPlaceHolderColorText( aCell, sText, AppThemeImplBase< NSColor >.Singleton.ShinyColorTextPrimary.ThemeDisabled() );
		}

		public static void SetPlaceHolderColorText(this NSTextFieldCell aCell, string sText, NSColor aColor)
		{
			// Objects and keys pair by position, so both lists must stay in the same order.
			var objects = new List<NSObject> { aColor, aCell.Font };
			var keys = new List<NSObject> { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.Font };
			var attributes = NSDictionary.FromObjectsAndKeys(objects.ToArray(), keys.ToArray());

			var attributedStringValue = new NSAttributedString(sText, attributes);
			aCell.PlaceholderAttributedString = attributedStringValue;
		}
	}
}
