/*
 * Adds extension methods to FormIconsSourceCollection that fetch banking icons from named image
 * bundles (cards, categories, tools and countries) and adapt them by cropping card padding,
 * tinting with a color, resizing to 18 points or marking them as template images. Tinted lookups
 * fall back to the theme's primary text color when no tint is passed. View icons are found by
 * mapping a ViewID to a name and then reading the tool bundle, so view and tool icons come from
 * one source. A private helper recolors the opaque pixels of an image through a native AppKit fill
 * call.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;
using System.Runtime.InteropServices;

namespace Galvira.BankingForms {
    // Extend plattform independent Image source with FinModel specific images
    public static class FinModelImages {
        /// <summary>
        /// Binds AppKit's NSRectFillUsingOperation directly; the operation is passed as the integer
        /// value of an NSCompositingOperation.
        /// </summary>
        [DllImport(ObjCRuntime.Constants.AppKitLibrary, EntryPoint = "NSRectFillUsingOperation")]
        private extern static void NSRectFillUsingOperation(CGRect rect, int op);

        /// <summary>
        /// Returns null when the name is empty or the bundle yields no card; otherwise cuts the
        /// 44x30 area at (2, 16) out of the padded card.
        /// </summary>
        public static NSImage GetCardImageWithoutSpacing(this FormIconsSourceCollection aCollection, string sIconName) {
            NSImage aCard = GetCard(aCollection, sIconName);
            if (aCard == null) {
                return null;
            }
            // Result from image source is padded for 7x5 format, but designed for 48x32
            // Remove padding to extract just the image
            return Image.Crop(aCard, new CGRect(2f, 16f, 44f, 30f));
        }

        // interface for: AcctImageProvider
        public static NSImage GetImage(this FormIconsSourceCollection aCollection, Acct aAcct) {
            // An empty or null account icon name makes GetCard return null.
            return GetCard(aCollection, aAcct.AcctIconName);
        }

        // interface for: CategoryImageProvider
        public static NSImage GetCard(this FormIconsSourceCollection aCollection, string sIcon) {
            if (String.IsNullOrEmpty(sIcon)) {
                return null;
            }
            // Reads through the shared Singleton collection, so the aCollection argument does not
            // change which source is used.
            return FormIconsSourceCollection.Singleton.GetImage("BankingCardImages.bin", sIcon);
        }

        public static NSImage GetCategory(this FormIconsSourceCollection aCollection, string sCategory, NSColor aTintColor) {
            // A null tint is replaced by the theme's primary text color, so the result is always
            // tinted.
            if (aTintColor == null) {
                aTintColor = AppTheme.Singleton.ShinyColorTextPrimary;
            }
            return aCollection.GetImage("BankingCategoryImages.bin", sCategory, aTintColor);
        }

        public static NSImage GetCategory18px(this FormIconsSourceCollection aCollection, string sCategory, NSColor aTintColor) {
            NSImage aImage = GetCategory(aCollection, sCategory, aTintColor);
            if (aImage != null) {
                // Only images taller than 18 are scaled to 18x18; smaller ones keep their own size
                // and are never enlarged.
                if (aImage.Size.Height > 18) {
                    aImage = Image.Resize(aImage, new CoreGraphics.CGSize(18, 18));
                }
            }
            return aImage;
        }

        // interface for: ToolImageProvider
        public static NSImage GetToolTemplate(this FormIconsSourceCollection aCollection, string sIconName) {
            return aCollection.GetTemplate("BankingToolImages.bin", sIconName);
        }

        public static NSImage GetToolTemplate18px(this FormIconsSourceCollection aCollection, string sIconName) {
            // Unlike GetCategory18px, this always resizes to 18x18, then sets Template so AppKit
            // recolors the image for the current appearance.
            NSImage aImage = aCollection.GetImage("BankingToolImages.bin", sIconName);
            if (aImage != null) {
                aImage = Image.Resize(aImage, new CoreGraphics.CGSize(18, 18));
                aImage.Template = true;
            }
            return aImage;
        }

        public static NSImage GetToolImage(this FormIconsSourceCollection aCollection,
                string sIconName, NSColor aTintColor = null) {
            if (aTintColor == null) {
                aTintColor = AppTheme.Singleton.ShinyColorTextPrimary;
            }
            return aCollection.GetImage("BankingToolImages.bin", sIconName, aTintColor);
        }

        public static NSImage GetToolImage18px(this FormIconsSourceCollection aCollection,
                string sIconName, NSColor aTintColor = null) {
            if (aTintColor == null) {
                aTintColor = AppTheme.Singleton.ShinyColorTextPrimary;
            }
            NSImage aImage = aCollection.GetImage("BankingToolImages.bin", sIconName, aTintColor);
            if (aImage != null) {
                aImage = Image.Resize(aImage, new CoreGraphics.CGSize(18, 18));
            }
            return aImage;
        }

        // interface for: ViewImageProvider
        public static NSImage GetViewImage(this FormIconsSourceCollection aCollection, ViewID nViewID, NSColor aTint) {
            // With the template flag false the base image comes from GetToolImage with the default
            // tint; cloning lets TintImage work on a separate copy.
            NSImage aImage = GetViewImage(aCollection, nViewID, false);
            aImage = Image.Clone(aImage);
            if (aImage != null) {
                return Image.TintImage(aImage, aTint);
            }
            return aImage;
        }

        public static NSImage GetViewImage(this FormIconsSourceCollection aCollection, ViewID nViewID, bool fTemplate) {
            string sIconName = ViewName.GetViewName(nViewID);
            if (String.IsNullOrEmpty(sIconName)) {
                return null;
            }
            // The ViewID's name is looked up in the tool bundle; the null tint makes GetToolImage
            // use the primary text color.
            NSImage aImage = GetToolImage(aCollection, sIconName, null);
            if (fTemplate && aImage != null) {
                // Hack!
                // Always create template images from bitmaps for templates that already have the right color
                // but handle transparency
                aImage.Template = true;
            }
            return aImage;
        }

        // interface for: CountryImageProvider
        public static NSImage GetCountryImage(this FormIconsSourceCollection aCollection, string sIconName) {
            if (string.IsNullOrEmpty(sIconName)) {
                return null;
            }
            return aCollection.GetImage("CountryImages.bin", sIconName);
        }

        // Mask out all non-transparent pixels with the color
        private static NSImage _ColorImage(NSImage aImage, NSColor aColor) {
            // Null or zero-size images are returned as given, since there is nothing to fill.
            if (aImage == null || aImage.Size == CGSize.Empty) {
                return aImage;
            }
            // Works on a copy with Template cleared, so the caller's image keeps its state and
            // AppKit does not recolor the result.
            aImage = (NSImage)aImage.Copy();
            aImage.Template = false;

            aImage.LockFocus();
            aColor.Set();
            // SourceAtop paints the current color only where the image already has opaque pixels
            // and keeps their alpha, so the shape stays and only its color changes.
            NSRectFillUsingOperation(new CGRect(CGPoint.Empty, aImage.Size), (int)NSCompositingOperation.SourceAtop);
            aImage.UnlockFocus();

            return aImage;
        }
    }
}
