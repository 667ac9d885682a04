/*
 * Sets a text field cell's placeholder as an attributed string in the cell's own font and a chosen
 * color. When no color is given, it uses the theme's primary text color passed through
 * ThemeDisabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using ObjCRuntime;
using Galvira.AppBase;


namespace Galvira.Mac
{
    public static class Extensions
    {
        // -----------------------------------------------------------------------
        // SetPlaceHolderColorText
        // -----------------------------------------------------------------------
        public static void SetPlaceHolderColorText(this NSTextFieldCell aCell, string sText)
        {
            // The theme singleton must be an AppThemeImplBase<NSColor>, or this cast throws before
            // any placeholder is set.
            SetPlaceHolderColorText(aCell, sText, NSColorExtentions.ThemeDisabled(((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorTextPrimary));
        }

        // -----------------------------------------------------------------------
        // SetPlaceHolderColorText
        // -----------------------------------------------------------------------
        public static void SetPlaceHolderColorText(this NSTextFieldCell aCell, string sText, NSColor aColor)
        {
            // Values and keys are paired by list position, so the color must stay first with
            // ForegroundColor and the font second with Font.
            var aColors = new List<NSObject>();
            aColors.Add(aColor);
            aColors.Add(aCell.Font);
            var aStringAttributeKeys = new List<NSObject>();
            aStringAttributeKeys.Add(NSStringAttributeKey.ForegroundColor);
            aStringAttributeKeys.Add(NSStringAttributeKey.Font);

            var aDict = NSDictionary.FromObjectsAndKeys(aColors.ToArray(), aStringAttributeKeys.ToArray());
            var aPlaceHolderText = new NSAttributedString(sText, aDict);
    
            aCell.PlaceholderAttributedString = aPlaceHolderText;
        }

    }
}
