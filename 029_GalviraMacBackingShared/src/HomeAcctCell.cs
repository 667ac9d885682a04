/*
 * Draws the header of an account row on the home screen: the account icon at left, the name and a
 * secondary line beside it, and the formatted summary balance in a theme color at the right. The
 * account is held only through a weak reference. Every data override (balance, strings, image,
 * group, summary items, height) reads it through LocalAcct, so the account must still be alive
 * when they run. AddHeaderItem builds the subviews once at a given vertical offset. Layout then
 * recomputes their frames for the current width and hides the name when the balance label leaves
 * too little room.
 */
using System;
using System.Collections.Generic;

using CoreGraphics;
using Foundation;
using AppKit;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.SuperWallet;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms.Elements;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Aka Home Account Cell
	/// </summary>
    public class HomeAcctCell : HomeBaseCell
	{
		/// <summary>
		/// Weak, so the cell does not keep the account alive; LocalAcct yields null once the
		/// account has been collected.
		/// </summary>
		WeakReference m_aAcctWeakReference;

		static int HEADERHEIGHTSMALL = BALANCEEHEIGHTSMALL;
		const int BALANCEEHEIGHTSMALL = 18;

		NSView m_aHeaderView;
		NSImageView m_aImageView;
		NSTextField m_aAcctNameLabel;
		NSTextField m_aAcctInfoLabel;
		NSTextField m_aBalanceValueLabel;

		/// <summary>
		/// Heading font height plus 4 plus small font height, but at least 30, the image view's
		/// height. For example, 17 + 4 + 13 = 34, while 12 + 4 + 10 = 26 is raised to 30.
		/// </summary>
		static int HEADERHEIGHTNONBALANCE { get { return Math.Max(HeadingFontHeight + 4 + SmallFontHeight, 30); } }

		public HomeAcctCell (HomeView aHomeView, Acct aAcct, nfloat nWidth) : base (aHomeView, nWidth)
		{
			m_aAcctWeakReference = new WeakReference (aAcct);

			_Init ();
		}

		protected override void AddHeaderItem (float fPositionYOffset)
		{
			// Right limit for the text: a 12 margin plus 96 reserved at the right edge; the name
			// label's width is this minus the balance width.
			nfloat fXPos = this.Bounds.Width - 12 - 96;
			string sBalStrings = GetBalanceStrings ();

			NSColor aBalColor = GetBalanceColor ();

			m_aImageView = new NSImageView ();
			m_aImageView.ImageScaling = NSImageScale.None;

			NSImage aImage = GetImage ();
			// GetImage returns null for accounts in a group that shows its first account's icon,
			// and then this image view stays empty.
			if (aImage != null) {
				m_aImageView.Image = aImage;
			}
			NSMutableParagraphStyle aParagraph = new NSMutableParagraphStyle();
			// Tail truncation ends long names in an ellipsis when their frame is narrower than the
			// text; both labels share this style.
			aParagraph.LineBreakMode = NSLineBreakMode.TruncatingTail;

			List<NSObject> listColor = new List<NSObject>{AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary, aParagraph, HeadingFont};
			List<NSObject> listKeys = new List<NSObject>{NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle, NSStringAttributeKey.Font};
			NSDictionary aBalanceColorDict = NSDictionary.FromObjectsAndKeys (listColor.ToArray (), listKeys.ToArray ());

			m_aAcctNameLabel = CreateTextField (GetPrimaryString (), HeadingFont);
			m_aAcctNameLabel.AttributedStringValue = new NSAttributedString (GetPrimaryString (), aBalanceColorDict);
			m_aAcctNameLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;

			listColor = new List<NSObject>{AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary, aParagraph, SmallFont};
			listKeys = new List<NSObject>{NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle, NSStringAttributeKey.Font};
			aBalanceColorDict = NSDictionary.FromObjectsAndKeys (listColor.ToArray (), listKeys.ToArray ());

			m_aAcctInfoLabel = CreateTextField (GetSecondaryString (), SmallFont);
			m_aAcctInfoLabel.AttributedStringValue = new NSAttributedString (GetSecondaryString (), aBalanceColorDict);
			m_aAcctInfoLabel.Font = SmallFont;
			m_aAcctInfoLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;

			m_aBalanceValueLabel = new NSTextField ();
			m_aBalanceValueLabel.StringValue = sBalStrings ?? string.Empty;
			m_aBalanceValueLabel.BackgroundColor = NSColor.Clear;
			m_aBalanceValueLabel.Cell.Bordered = false;
			m_aBalanceValueLabel.Editable = false;
			m_aBalanceValueLabel.TextColor = aBalColor;
			m_aBalanceValueLabel.Font = HeadingFont;
			m_aBalanceValueLabel.AutoresizesSubviews = false;
			// Measured from its text and widened by 4. fBalWidth also narrows the name label
			// further down.
			m_aBalanceValueLabel.SizeToFit ();
			nfloat fBalWidth = m_aBalanceValueLabel.Frame.Width + 4;
			nfloat fBalHeight = m_aBalanceValueLabel.Frame.Height;
			m_aBalanceValueLabel.SetFrameSize (new CGSize(fBalWidth, fBalHeight));
			// MinXMargin keeps the balance pinned to the right as the header resizes, while the
			// name and info labels use WidthSizable.
			m_aBalanceValueLabel.AutoresizingMask = NSViewResizingMask.MinXMargin;

			// Header view
			m_aHeaderView = new NSView();
			m_aHeaderView.Frame = new CGRect(new CGPoint(0, fPositionYOffset), new CGSize(this.Bounds.Width, GetHeaderHeight()));
			m_aHeaderView.AutoresizingMask = NSViewResizingMask.NotSizable;
			m_aHeaderView.AutoresizesSubviews = true;
			m_aHeaderView.AddSubview(m_aBalanceValueLabel);
			m_aHeaderView.AddSubview(m_aImageView);
			m_aHeaderView.AddSubview(m_aAcctNameLabel);
			m_aHeaderView.AddSubview(m_aAcctInfoLabel);

			m_aAcctNameLabel.SizeToFit ();
			m_aAcctInfoLabel.SizeToFit ();
			// Expander indention shifts the icon and text right by 26: the icon goes to x 38 or
			// 12, the text to x 96 or 70.
			nfloat fImageLeftPad = (nfloat)((UseExpanderIndention)?38:12);
			nfloat fTextLeftPad = (nfloat)((UseExpanderIndention) ? 96 : 70);

			// The header is non-flipped, so height - 30 puts the 44x30 icon at the header's top
			// edge.
			m_aImageView.Frame = new CGRect(fImageLeftPad, m_aHeaderView.Frame.Height - 30, 44, 30);
			// Here the balance sits flush with the right edge; Layout later moves it 12 in. The +2
			// lifts it 2 points above a top-aligned position, and the name label gets the same
			// offset.
			m_aBalanceValueLabel.SetFrameOrigin(new CGPoint(this.Bounds.Width - m_aBalanceValueLabel.Frame.Width, m_aHeaderView.Frame.Height - m_aBalanceValueLabel.Frame.Height + 2));
			m_aAcctNameLabel.Frame = new CGRect(fTextLeftPad, m_aHeaderView.Frame.Height - m_aAcctNameLabel.Frame.Height + 2, fXPos - fBalWidth, m_aAcctNameLabel.Frame.Height);
			m_aAcctInfoLabel.Frame = new CGRect(fTextLeftPad, 0, fXPos, m_aAcctInfoLabel.Frame.Height);

			this.AddSubview (m_aHeaderView);
		}

		public override void Layout ()
		{
			base.Layout ();

			nfloat fCellWidth = this.Bounds.Width;
			nfloat fTextLeftPad = (nfloat)((UseExpanderIndention) ? 96 : 70);
			// Unlike AddHeaderItem's fixed 96, the right reserve here is the text pad itself, so
			// fXPos is width - 12 - pad.
			nfloat fXPos = fCellWidth - 12 - fTextLeftPad;
			m_aAcctNameLabel.SizeToFit ();
			m_aAcctInfoLabel.SizeToFit ();

			const int MARGINSPACE = 32;
			nfloat fBalanceWidth = m_aBalanceValueLabel.Frame.Width;
			nfloat fImageLeftPad = (nfloat)((UseExpanderIndention) ? 38 : 12);
			 
			// Only the width follows the cell; the header keeps its origin and height from
			// AddHeaderItem.
			m_aHeaderView.Frame = new CGRect (m_aHeaderView.Frame.X, m_aHeaderView.Frame.Y, Bounds.Width, m_aHeaderView.Frame.Height);
			m_aImageView.Frame = new CGRect(fImageLeftPad, m_aHeaderView.Frame.Height - 30, 44, 30);
			m_aBalanceValueLabel.SetFrameOrigin (new CGPoint (Bounds.Width - 12 - fBalanceWidth, m_aHeaderView.Frame.Height - m_aBalanceValueLabel.Frame.Height + 2));
			m_aAcctNameLabel.Frame = new CGRect(fTextLeftPad, m_aHeaderView.Frame.Height - m_aAcctNameLabel.Frame.Height + 2, fXPos - fBalanceWidth, m_aAcctNameLabel.Frame.Height);
			m_aAcctInfoLabel.Frame = new CGRect(fTextLeftPad, 0, fXPos, m_aAcctInfoLabel.Frame.Height);

			// Hides the name when the balance's left edge comes within 32 of the text start. With
			// pad 70 the threshold is 102; a 200-wide cell with a 90-wide balance puts the edge at
			// 200 - 12 - 90 = 98, so the name is hidden.
			m_aAcctNameLabel.Hidden = ((fTextLeftPad + MARGINSPACE) > m_aBalanceValueLabel.Frame.X);
		}

		/// <summary>
		/// For making Account cells
		/// </summary>
		internal static float CalculateHeight (int nItems, float nWidth)
		{
			// Account rows start from the header height alone, and HomeBaseCell.CalculateHeight
			// adds space for nItems summary items.
			float fResultHeight = HEADERHEIGHTNONBALANCE;
			return HomeBaseCell.CalculateHeight (nItems, fResultHeight);
		}

		protected override int GetHeaderHeight ()
		{
			return HEADERHEIGHTNONBALANCE;
		}

		/// <summary>
		/// Height grows with the account's summary item count; the width stays the current frame
		/// width.
		/// </summary>
		public override CGSize FittingSize { get { return new CGSize(this.Frame.Width, CalculateHeight (LocalAcct.GetSummaryItems ().Count, (float)this.Frame.Width)); } }

		protected Acct LocalAcct { get { return m_aAcctWeakReference.Target as Acct; } }

        protected override AcctSummaryItems GetSummaryItems() { return LocalAcct.GetSummaryItems(); }

        protected override string GetBalanceStrings() 
		{
            var fBalance = LocalAcct.GetSummaryBalance();
            // Formats the summary balance's amount in that balance's own currency.
            return ModelAmount.FormatBalance(fBalance.Amount.Value, fBalance.Amount.Currency);
        }
        
        protected override NSColor GetBalanceColor()
        {
            decimal fBalance = LocalAcct.GetSummaryBalance().Amount.Value;
            bool bExcludeFromTotals = LocalAcct.ExcludeFromTotals;

            // The color depends on both the balance amount and whether the account is excluded
            // from totals.
            return BankingTheme.GetBalanceColor(fBalance , bExcludeFromTotals);
        }

        /// <summary>
        /// Indented only for grouped accounts that also set IndentedDivider.
        /// </summary>
        protected override bool IndentedDivider() { return (LocalAcct.Group != null && LocalAcct.IndentedDivider); }

	    protected override string GetPrimaryString() { return LocalAcct.ListPrimaryText ?? string.Empty; }

	    protected override string GetSecondaryString() { return LocalAcct.ListSecondaryText ?? string.Empty; }

	     protected override NSImage GetImage() 
		{
			if( LocalAcct.Group != null && LocalAcct.Group.ShowFirstAcctIcon )
			{
				return null;
			}
			
			return FinModelImages.GetCardImageWithoutSpacing(FormIconsSourceCollection.Singleton, LocalAcct.AcctIconName); 
		}

        protected override AcctGroup GetGroup() { return LocalAcct.Group; }

        public override AcctChoice GetChoice() { return LocalAcct; }

        public override void SetSelectionCorners () { base.SetSelectionCorners (); }
	}
}
