/*
 * Base class for home-screen account cells. It lays out an optional stack of summary rows, a
 * header band for the subclass to fill, and a bottom divider, and it exposes the resulting height.
 * A subclass constructor must store its model first and then call _Init. _Init fetches the summary
 * items, builds one row per item and computes Height. It then calls the subclass's AddHeaderItem
 * with the y offset just past the rows, and finally adds the divider. Fonts, their line heights
 * and the row height are read once from the theme singleton in the static constructor and shared
 * by every cell. The owning HomeView is held weakly, and whether its model has groups decides how
 * far the rows are indented.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	public abstract class HomeBaseCell : RoundedEdgeView 
	{
		/// <summary>
		/// Runs once per process, so these values are fixed for all cells afterwards.
		/// SUMMARYITEMHEIGHT is 16 scaled by the theme's font scale and truncated to an int.
		/// </summary>
		static HomeBaseCell()
		{
			SUMMARYITEMHEIGHT = (int) AppThemeImplBase<NSColor>.Singleton.ScaleToFontScale (16);
			BigFont = AppThemeImplBase<NSColor>.Singleton.GetFont (AppThemeFonts.BigNumbers);
			HeadingFont = AppThemeImplBase<NSColor>.Singleton.GetFont (AppThemeFonts.Heading);
			NormalFont = AppThemeImplBase<NSColor>.Singleton.GetFont (AppThemeFonts.NormalMenu);
			SmallFont = AppThemeImplBase<NSColor>.Singleton.GetFont (AppThemeFonts.SmallDetail);
			BigFontHeight = AppThemeImplBase<NSColor>.Singleton.GetLineHeight (BigFont);
			HeadingFontHeight = AppThemeImplBase<NSColor>.Singleton.GetLineHeight (HeadingFont);
			NormalFontHeight = AppThemeImplBase<NSColor>.Singleton.GetLineHeight (NormalFont);
			SmallFontHeight = AppThemeImplBase<NSColor>.Singleton.GetLineHeight (SmallFont);

			// Both summary fonts are NormalFont, so a highlighted row differs from a plain one
			// only by its colored dot.
			g_aSummaryItemFont = NormalFont;
			g_aSummaryItemBoldFont = NormalFont;
		}

		/// <summary>
		/// The 62 height is just a starting frame; the real value is Height, computed by _Init.
		/// _Init is not called here because the abstract getters it uses read subclass fields that
		/// are not set yet.
		/// </summary>
		public HomeBaseCell (HomeView aHomeView, nfloat fWidth)
			: base()
		{
			m_aHomeView = new WeakReference(aHomeView);
			Frame = new CGRect(0, 0, fWidth, 62);
		}

		/// <summary>
		/// Gives all four corners the 8 radius; this method is virtual.
		/// </summary>
		public virtual void SetSelectionCorners()
		{
			TopLeftRadius = CornerRadius;
			BottomLeftRadius = CornerRadius;
			TopRightRadius = CornerRadius;
			BottomRightRadius = CornerRadius;
		}
		
		/// <summary>
		/// The order is rows, then Height, then header, then divider. Header offset example: with 2
		/// items and a row height of 16, the summary height is 2*16 + 12 = 44, and adding VPADDING
		/// gives 52, so the header starts at y 52. With no items it starts at VMARGIN, 12.
		/// </summary>
		protected void _Init ()
		{
			AcctSummaryItems aSummaryItems = GetSummaryItems ();
			
			int nSummaryItemCount = (aSummaryItems == null) ? 0 : aSummaryItems.Count;
			
			if (nSummaryItemCount > 0)
			{
				_AddSummaryItems (aSummaryItems);
			}
			
			m_nHeight = CalculateHeight (nSummaryItemCount, GetHeaderHeight ());

			float nSummaryHeight = CalculateSummaryHeight (nSummaryItemCount);
			if (nSummaryItemCount > 0)
			{
				nSummaryHeight += VPADDING;
			}
			AddHeaderItem(nSummaryHeight);
			AddSeperatorLine();
		}
		
		/// <summary>
		/// True when the view's model has at least one group, which indents summary rows to 96
		/// instead of 70; false once the view is gone.
		/// </summary>
		protected bool UseExpanderIndention
		{
			get
			{
				if (HomeView == null)
				{
					return false;
				}
				return (HomeView.Model.Groups.Count > 0);
			}
		}

		protected HomeView HomeView
		{
			get
			{
				// Null when the view was collected, or after Dispose cleared the reference.
				if (m_aHomeView?.Target is HomeView aHomeView)
				{
					return aHomeView;
				}

				return null;
			}
		}

		/// <summary>
		/// With no rows, the height is the header between two VMARGINs; otherwise it is the top
		/// margin, header, padding and the summary block. Example: header 30 with 2 rows of 16
		/// gives 12 + 30 + 8 + (32 + 12) = 94.
		/// </summary>
		protected static float CalculateHeight(int nSummaryItemCount, float nHeaderHeight)
		{
			if (nSummaryItemCount == 0)
			{
				return VMARGIN + nHeaderHeight + VMARGIN;
			}

			return VMARGIN + nHeaderHeight + VPADDING + CalculateSummaryHeight(nSummaryItemCount);
		}

		/// <summary>
		/// A count below one, zero or negative, gives just the margin, 12.
		/// </summary>
		internal static float CalculateSummaryHeight(int nSummaryItemCount)
		{
			if (nSummaryItemCount < 1)
				return VMARGIN;
			return ((nSummaryItemCount * SUMMARYITEMHEIGHT) + VMARGIN);
		}

		/// <summary>
		/// Clears the view reference after base disposal, so HomeView and UseExpanderIndention then
		/// report no view.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			m_aHomeView = null;
		}

		internal float Height
		{
			get
			{
				return m_nHeight;
			}
		}

		protected abstract int GetHeaderHeight();
		protected abstract AcctSummaryItems GetSummaryItems();
		protected abstract string GetBalanceStrings();
		protected abstract NSColor GetBalanceColor();
		protected abstract string GetPrimaryString();
		protected abstract string GetSecondaryString();
		protected abstract NSImage GetImage();
		protected abstract AcctGroup GetGroup();
		public abstract AcctChoice GetChoice ();

		protected virtual void AddHeaderItem (float fPositionYOffset)
		{
		}

		protected abstract bool IndentedDivider();

		private void _AddSummaryItems (AcctSummaryItems aSummaryItems)
		{
			int i;
			int nSummaryItemCount = aSummaryItems.Count;
			
			int nTop = VMARGIN;

			// Rows are placed from the last item to the first. Each row sits one SUMMARYITEMHEIGHT
			// higher in y, starting at VMARGIN, so the last item gets the lowest y and the first
			// item the highest.
			for (i = nSummaryItemCount - 1; i > -1; i--)
			{
				_AddSummaryItem (aSummaryItems[i], nTop);
				nTop += SUMMARYITEMHEIGHT;
			}
		}

		private void _AddSummaryItem (AcctSummaryItem aSummaryItem, int nTop)
		{
			// Flag bit 65536 marks a highlighted row, which gets the accent dot; bit 16, tested
			// below, selects the date text instead of the value text.
			bool bHighlight = ((int)aSummaryItem.Flags & 65536) != 0;
			NSFont aFont = bHighlight ? g_aSummaryItemBoldFont : g_aSummaryItemFont;
			NSColor aColor = BankingTheme.Singleton.ShinyColorTextPrimary;

			nfloat nWidth = this.Bounds.Width;
			// These match TEXTINDENT_EXPAND and TEXTINDENT_NOEXPAND.
			nfloat nIndentedLocation = UseExpanderIndention ? 96 : 70;

			// Create areas to draw labels in
			NSView aItemView = new NSView ();
			// The row view spans from the indent to HRMARGIN short of the right edge, and widens
			// with the cell.
			aItemView.Frame = new CGRect(nIndentedLocation , nTop, nWidth - HRMARGIN - nIndentedLocation, SUMMARYITEMHEIGHT);
			aItemView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			aItemView.AutoresizesSubviews = true;
			AddSubview (aItemView);

			// Right justify value
			string sValueString = ((int)aSummaryItem.Flags & 16) != 0 ? aSummaryItem.DateString : aSummaryItem.ValueString;

			NSMutableParagraphStyle aTruncatingTailParagraphStyle = new NSMutableParagraphStyle();
			aTruncatingTailParagraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
			List<NSObject> aAttributedStringValues = new List<NSObject>
			{
				aTruncatingTailParagraphStyle,
				aFont,
				aColor
			};
			List<NSObject> aAttributedStringKeys = new List<NSObject>
			{
				NSStringAttributeKey.ParagraphStyle,
				NSStringAttributeKey.Font,
				NSStringAttributeKey.ForegroundColor
			};
			NSDictionary aAttributeDictionary =
				NSDictionary.FromObjectsAndKeys(aAttributedStringValues.ToArray(), aAttributedStringKeys.ToArray());

			var aAttributedValueString = new NSMutableAttributedString (sValueString ?? string.Empty, aAttributeDictionary);

			NSTextField aTextValue = CreateTextField(sValueString ?? string.Empty, aFont);
			aTextValue.TextColor = aColor;
			aTextValue.Alignment = NSTextAlignment.Right;
			aTextValue.AttributedStringValue = aAttributedValueString;

			aTextValue.SizeToFit ();
			// Flush right inside the row and vertically centered; MinXMargin keeps it at the right
			// edge as the row widens.
			aTextValue.Frame = new CGRect (aItemView.Frame.Width - aTextValue.Frame.Width,  SUMMARYITEMHEIGHT/2 - aTextValue.Frame.Height/2, aTextValue.Frame.Width, aTextValue.Frame.Height);
			aTextValue.AutoresizingMask = NSViewResizingMask.MinXMargin;
			aItemView.AddSubview (aTextValue);

			// Left justify label
			string sLabel = aSummaryItem.Label;
			NSImage aImage = null;

			var aAttributedString = new NSMutableAttributedString (sLabel, aAttributeDictionary);

			NSTextField aTextLabel = CreateTextField(aSummaryItem.Label, aFont);
			aTextLabel.TextColor = aColor;
			aTextLabel.AttributedStringValue = aAttributedString;
			aItemView.AddSubview (aTextLabel);
			aTextLabel.SizeToFit ();
			nfloat nImageWidth = 0;

			if (bHighlight)
			{
				// The dot is a square whose side equals the font's point size.
				aImage = Image.CreateColorCircle (new CGSize (aFont.PointSize, aFont.PointSize), AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent, null);
			}

			if (aImage != null)
			{
				NSImageView aImageView = new NSImageView ();
				aImageView.Image = aImage;
				aImageView.SetFrameSize (aImage.Size);
				// The label-height terms cancel, leaving SUMMARYITEMHEIGHT/2 (integer division)
				// minus half the image height, which centers the dot in the row.
				aImageView.SetFrameOrigin (new CGPoint((nfloat)0, 
				                                       (nfloat)(SUMMARYITEMHEIGHT/2) - aTextLabel.Frame.Height/2 + aTextLabel.Frame.Height/2 - aImage.Size.Height / 2));
				aItemView.AddSubview(aImageView);
				// The label text starts 4 points past the dot.
				nImageWidth = aImageView.Frame.Right + 4;
			}

		    // The label fills what is left: the row width minus the value width, an 8-point gap
		    // and the dot width. Its y uses the value field's height, so it is centered the same
		    // way as the value.
		    aTextLabel.Frame = new CGRect(nImageWidth, SUMMARYITEMHEIGHT / 2 - aTextValue.Frame.Height / 2,
				aItemView.Frame.Width - aTextValue.Frame.Width - 8 - nImageWidth, aTextLabel.Frame.Height);
		    aTextLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;
		}

		protected void AddSeperatorLine ()
		{
			// When the subclass reports an indented divider, no line is added here.
			if (!IndentedDivider())
			{
				// Separator line
				NSView aLine = new NSView();
				// The view needs a layer before Layer can be used to set the color.
				aLine.WantsLayer = true;
				aLine.Frame = new CGRect(0, 0, this.Frame.Width, 1);
				aLine.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxYMargin;
				aLine.Layer.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider.CGColor;
				AddSubview (aLine);
			}
		}

		/// <summary>
		/// Builds a borderless, unselectable, transparent, single-line field; a null value shows as
		/// empty text.
		/// </summary>
		protected NSTextField CreateTextField (string sValue, NSFont aFont)
		{
			NSTextField aTextField = new NSTextField
			{
				StringValue = sValue ?? string.Empty,
				Bordered = false,
				Selectable = false,
				Font = aFont,
				BackgroundColor = NSColor.Clear
			};
			aTextField.Cell.UsesSingleLineMode = true;

			return aTextField;
		}

		protected const int CornerRadius = 8;
		protected const int VMARGIN = 12;
		protected const int VPADDING = 8;
		protected const int HLMARGIN = 12;
		protected const int HRMARGIN = 12;
		protected const int ICONSIZE = 24;
		protected const int BANKCARDHEIGHT = 30;
		protected const int BANKCARDWIDTH = 44;
		protected const int EXPANDBUTTON = 32;
		protected const int LARGEPADDING = 16;
		/// <summary>
		/// Set in the static constructor rather than declared const, because it follows the theme's
		/// font scale.
		/// </summary>
		protected static int SUMMARYITEMHEIGHT;
		protected const int BANKIMAGEINDENT_EXPAND = 38; // e.g. indented
		protected const int TEXTINDENT_EXPAND = 96; // e.g. indented
		protected const int BANKIMAGEINDENT_NOEXPAND = 12; // indentation for flat accts
		protected const int TEXTINDENT_NOEXPAND = 70; // indentation for flat accts
		public static NSFont BigFont;
		public static NSFont HeadingFont;
		public static NSFont NormalFont;
		public static NSFont SmallFont;
		public static int BigFontHeight;
		public static int HeadingFontHeight;
		public static int NormalFontHeight;
		public static int SmallFontHeight;
		
		private static NSFont g_aSummaryItemFont;
		private static NSFont g_aSummaryItemBoldFont;
		/// <summary>
		/// Set by _Init; it is 0 until _Init runs.
		/// </summary>
		private float m_nHeight;
		private WeakReference m_aHomeView;
	}
}
