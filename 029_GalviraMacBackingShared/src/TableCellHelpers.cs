/*
 * Static factories that build the AppKit controls placed in table cells: a category text control,
 * image and chevron buttons, a dashed line view for split entries, and an icon lookup keyed by
 * column identifier. Every view gets flexible width and height autoresizing, so its starting frame
 * only matters until the hosting cell lays it out. IsIcon and GetIcon test the same two identifier
 * strings, so an identifier added to one must be added to the other too.
 */
using System;
using System.Drawing;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Forms.MacPlugin;
using Galvira.Forms.MacPlugin.Legacy;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BankingViews;
using CoreGraphics;

namespace Galvira.MacBackingShared
{
    public static class TableCellHelpers
    {
        public static CategoryTableCellControl GetTableCategoryButton( string sCategory )
        {
            NSColor aColor = AppTheme.ShinyColorTextPrimary;

            // The 10 by 10 frame is a placeholder; the resizing mask lets the cell stretch the
            // control to its bounds.
            CategoryTableCellControl aCategoryButton = new CategoryTableCellControl( new RectangleF( 0f, 0f, 10f, 10f ) );
            aCategoryButton.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            aCategoryButton.Alignment        = NSTextAlignment.Left;
            aCategoryButton.TextColor        = aColor;
            aCategoryButton.CategoryText     = sCategory;

            return aCategoryButton;
        }

        public static NSButton GetCategoryIconButton( string sIcon, string sTooltip )
        {
            // Txt.Format builds the tooltip from the key and the caller's text. The icon is looked
            // up by name and tinted with the secondary text color, then GetImageButton wraps both.
            string sCategoryToolTip = Txt.Format("TableCellHelpers_CategoryIconToolTip", sTooltip);
            return GetImageButton(FinModelImages.GetCategory(FormIconsSourceCollection.Singleton, sIcon, AppTheme.ShinyColorTextSecondary), sCategoryToolTip);
        }

        public static NSView GetSplitDashView( AcctStmtEntry aStmtEntry, AcctStmtEntrySplit aAcctStmtEntryFlag )
        {
            DashedLineView aDashedLineView = new DashedLineView( (CGRect)new RectangleF( 0f, 0f, 10f, 10f ) );
            // Batch master entries draw no dash. Hat and feet are independent bits of the split
            // flag, so HasHat | HasFeet turns both on, and a value with neither bit leaves both
            // off.
            aDashedLineView.HasDash           = !aStmtEntry.IsBatchMaster;
            aDashedLineView.HasHat            = ( aAcctStmtEntryFlag & AcctStmtEntrySplit.HasHat ) != 0;
            aDashedLineView.HasFeet           = ( aAcctStmtEntryFlag & AcctStmtEntrySplit.HasFeet ) != 0;
            aDashedLineView.AutoresizingMask  = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			aDashedLineView.ToolTip			= aStmtEntry.Caption;
            return aDashedLineView;
        }

        public static NSButton GetImageButton( NSImage aImage, string sToolTip = null )
        {
            // A null image falls back to a 24 by 24 frame. A non-null image sets the frame to its
            // own size even when it is not valid, although only a valid image is assigned.
            nfloat nWidth = aImage==null ? 24f : aImage.Size.Width;
            nfloat nHeight = aImage==null ? 24f : aImage.Size.Height;

            NSButton aButton = new TableButton( new CGRect( 0, 0, nWidth, nHeight ) );
            aButton.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            aButton.BezelStyle       = NSBezelStyle.ShadowlessSquare;
            aButton.Bordered         = false;
            if ( aImage != null && aImage.IsValid )
            { aButton.Image = aImage; }
            aButton.Title            = string.Empty;
            aButton.Alignment        = NSTextAlignment.Left;
            // A null or empty tooltip leaves both the tooltip and the accessibility label unset;
            // otherwise the same text serves both.
            if ( !( string.IsNullOrEmpty( sToolTip ) ) )
            { aButton.ToolTip = sToolTip; 
                aButton.Cell.AccessibilityLabel = sToolTip;
            }

            return aButton;
        }

        /// <summary>
        /// Image and chevron buttons use this subclass so that they are skipped when the user tabs
        /// between controls.
        /// </summary>
        private class TableButton : NSButton
        {
            /// <summary>
            /// This handle constructor lets the runtime create a managed wrapper around an existing
            /// native button.
            /// </summary>
            public TableButton( IntPtr handle ) : base( handle )
            {
            }
            public TableButton( CGRect aFrame ) : base( aFrame )
            {
            }

            public override bool CanBecomeKeyView
            {
                get { return false; }
            }
        }

        internal static NSButton GetChevronButton( ModelChevronType nChevronType )
        {
            // Callers get null for NoChevron and must check for it before adding the button to a
            // cell.
            if ( nChevronType == ModelChevronType.NoChevron )
            { return null; }

            // The frame is fixed at 24 by 24 whatever the icon's size.
            nfloat nWidth  = 24f;
            nfloat nHeight = 24f;
            string sToolTip = ModelChevronConverter.GetToolTip( nChevronType );
            string sIconName = ModelChevronConverter.GetIconName( nChevronType );
            NSButton aButton = new TableButton( new CGRect( 0, 0, nWidth, nHeight ) );
            aButton.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            aButton.BezelStyle       = NSBezelStyle.ShadowlessSquare;
            aButton.Bordered         = false;
            aButton.Title            = string.Empty;
            aButton.Alignment        = NSTextAlignment.Left;
            aButton.ImagePosition    = NSCellImagePosition.ImageOnly;
            aButton.ToolTip          = sToolTip;
            aButton.Image = FinModelImages.GetToolImage18px(FormIconsSourceCollection.Singleton, sIconName, AppTheme.ShinyColorTextSecondary);


            return aButton;
        }

        internal static bool IsIcon (string sIdentifer)
        {
            if (sIdentifer == "CountryIcon" ||
                sIdentifer == "Icon")
            {
                return true;
            }
            return false;
        }

		internal static object GetIcon(string sIdentifer, ModelObject aModelObject)
		{
			if (sIdentifer == "CountryIcon")
			{
				// The row's value for this column is read as the country; a non-string value
				// becomes null through the as cast.
				string sCountry = aModelObject.GetTableValue(sIdentifer) as string;

				return new ModelTableViewImage(FinModelImages.GetCountryImage(FormIconsSourceCollection.Singleton, sCountry), null) { VOffset = -2 };
			}
			if (sIdentifer == "Icon")
			{
				return new ModelTableViewImage(BankingImages.GetModelIcon(aModelObject, AppTheme.ShinyColorTextSecondary), aModelObject.IconText);
			}

			// Any other identifier yields null, matching IsIcon returning false for it.
			return null;
		}
    }
}
