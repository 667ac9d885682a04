/*
 * Builds a header-only cell for the all-accounts total. It shows the model's primary text on the
 * left in a big secondary-color font that truncates at the tail, and a formatted balance flush
 * right. The constructor stores the model in a weak reference and then calls the base _Init. _Init
 * gets no summary items from this class and calls AddHeaderItem, which creates both fields, fills
 * the balance through _SetValues and positions everything through _SetLayout. Every model getter
 * reads through LocalAllAccts, so all of them need the model to still be alive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	public class HomeAllAcountsCell : HomeBaseCell
	{
		/// <summary>
		/// The weak reference must be set before _Init, because _Init calls the overrides that read
		/// LocalAllAccts; the aAcct argument keeps the model alive for the length of this call.
		/// </summary>
		public HomeAllAcountsCell (HomeView aHomeView, AllAccts aAcct, nfloat nWidth)
			: base (aHomeView, nWidth)
		{
			m_aAllAcctsWeakReference = new WeakReference (aAcct);
			_Init ();
		}

		/// <summary>
		/// Returns the header height (38) whatever nItems is, without margins or summary rows; the
		/// Height that _Init stores for this cell is 12 + 38 + 12 = 62, since it has no summary
		/// items.
		/// </summary>
		internal static float CalculateHeight(int nItems)
		{
			return HEADERHEIGHT;
		}

		protected override int GetHeaderHeight()
		{
			return (int)HEADERHEIGHT;
		}
		
		/// <summary>
		/// The y offset from _Init is not used; both fields are centered vertically in the cell's
		/// current frame, which the base constructor sets 62 high.
		/// </summary>
		protected override void AddHeaderItem (float fPositionYOffset)
		{
			// Right edge position.
			nfloat nRightEdge = this.Frame.Width - LMARGIN - RMARGIN;
			
			string sBalanceStrings = GetBalanceStrings();

			// Create balance label
			m_aBalanceField = new NSTextField ();
			m_aBalanceField.Font = BigFont;
			m_aBalanceField.BackgroundColor = NSColor.Clear;
			m_aBalanceField.Cell.Bordered = false;
			m_aBalanceField.Editable = false;
			// Flexible left and bottom margins keep the balance at a fixed distance from the right
			// and top edges when the cell resizes.
			m_aBalanceField.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin;
			this.AddSubview (m_aBalanceField);

			// Create primary label
			m_aTotalLabel = new NSTextField (new CoreGraphics.CGRect (LMARGIN, 0, nRightEdge, LABLEHEIGHT));
			m_aTotalLabel.BackgroundColor = NSColor.Clear;
			m_aTotalLabel.Cell.Bordered = false;
			m_aTotalLabel.Alignment = NSTextAlignment.Left;
			m_aTotalLabel.Editable = false;
			NSMutableParagraphStyle aTruncatingTailParagraphStyle = new NSMutableParagraphStyle();
			aTruncatingTailParagraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
			List<NSObject> aAttributedStringValues = new List<NSObject>
			{
				BankingTheme.Singleton.ShinyColorTextSecondary,
				aTruncatingTailParagraphStyle,
				BigFont
			};
			List<NSObject> aAttributedStringKeys = new List<NSObject>
			{
				NSStringAttributeKey.ForegroundColor,
				NSStringAttributeKey.ParagraphStyle,
				NSStringAttributeKey.Font
			};
			NSDictionary aAttributeDictionary =
				NSDictionary.FromObjectsAndKeys(aAttributedStringValues.ToArray(), aAttributedStringKeys.ToArray());
	
			NSAttributedString aAttributedString = new NSAttributedString (GetPrimaryString(), aAttributeDictionary);
	
			m_aTotalLabel.Selectable = false;
			m_aTotalLabel.AttributedStringValue = aAttributedString;
			m_aTotalLabel.FocusRingType = NSFocusRingType.None;
			m_aTotalLabel.SizeToFit();
			// Provisional placement; _SetLayout moves and narrows the label once the balance width
			// is known.
			m_aTotalLabel.SetFrameOrigin (new CoreGraphics.CGPoint(LMARGIN,  this.Frame.Height/2 - m_aTotalLabel.Frame.Height/2));
			m_aTotalLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
	
			this.AddSubview (m_aTotalLabel);
			_SetValues (sBalanceStrings, LocalAllAccts.DecValue);
			_SetLayout ();
		}
		
		protected override AcctSummaryItems GetSummaryItems()
		{
			return null;
		}

		protected override bool IndentedDivider()
		{
			return false;
		}

		protected override string GetBalanceStrings()
		{
			return ModelAmount.FormatBalance (LocalAllAccts.DecValue, LocalAllAccts.CurrencyCode);
		}

		protected override NSColor GetBalanceColor()
		{
			// Takes the exclude-from-totals flag into account; the color actually shown is set
			// separately in _SetValues.
			bool bExcludeFromTotals = LocalAllAccts.ExcludeFromTotals;
			return BankingTheme.GetBalanceColor (LocalAllAccts.DecValue, bExcludeFromTotals);
		}

		protected override string GetPrimaryString()
		{
			return LocalAllAccts.ListPrimaryText;
		}

		protected override string GetSecondaryString()
		{
			return LocalAllAccts.ListSecondaryText;
		}
		
		public override AcctChoice GetChoice()
		{
			return LocalAllAccts;
		}
		
		protected override NSImage GetImage ()
		{
			return null;
		}

		protected override AcctGroup GetGroup()
		{
			return null;
		}

		private AllAccts LocalAllAccts
		{
			get
			{
				// Null once the model has been collected; the getters above dereference it
				// directly and would then throw NullReferenceException.
				return (m_aAllAcctsWeakReference.Target as AllAccts);
			}
		}

		private void _SetValues(string sBalance, decimal nValue)
		{
			m_aBalanceField.StringValue = sBalance;
			// Colors by the value alone, passing false for the exclude flag instead of reading the
			// model's own flag.
			NSColor aColor = BankingTheme.GetBalanceColor (nValue, false);
			m_aBalanceField.TextColor = aColor;
		}

		/// <summary>
		/// Places the balance flush right and gives the label the remaining width. Example: in a
		/// 300-wide cell with an 80-wide balance, the balance goes at x = 300 - 12 - 80 = 208 and
		/// the label becomes 300 - 12 - 12 - 80 = 196 wide, ending where the balance begins.
		/// </summary>
		private void _SetLayout ()
		{
			nfloat fPositionX = LMARGIN;

			// Allow balance to size itself, and set it's size
			m_aBalanceField.SizeToFit();
			nfloat fWidth = m_aBalanceField.Frame.Width;
			m_aBalanceField.SetFrameSize (new CoreGraphics.CGSize(fWidth, m_aBalanceField.Frame.Height));
			m_aBalanceField.SetFrameOrigin (new CoreGraphics.CGPoint(this.Frame.Width - RMARGIN - fWidth, (this.Frame.Height - m_aBalanceField.Frame.Height)/2));

			// Allow total label to size itself, and set it's size
			m_aTotalLabel.SizeToFit();
			m_aTotalLabel.SetFrameSize (new CoreGraphics.CGSize(this.Frame.Width - fPositionX - RMARGIN - fWidth, m_aTotalLabel.Frame.Height));
			m_aTotalLabel.SetFrameOrigin (new CoreGraphics.CGPoint(fPositionX, (this.Frame.Height - m_aTotalLabel.Frame.Height)/2));
		}
		/// <summary>
		/// Must stay above HEADERHEIGHT. Static initializers run in text order, so moving it below
		/// would leave it at 0 when HEADERHEIGHT is computed, giving 40 instead of 38.
		/// </summary>
		private static float ICONPADDING = 2;
		private static float HEADERHEIGHT = 40f - ICONPADDING;
		private WeakReference m_aAllAcctsWeakReference;
		private NSTextField m_aBalanceField;
		private NSTextField m_aTotalLabel;
		private const float LABLEHEIGHT= 32;
		private const float LMARGIN = 12;
		private const float RMARGIN = 12;
	}
}
