/*
 * Builds the cell for an account group: a header row, optionally followed by the group's summary
 * rows from the base class. The header holds an expand/collapse chevron button, the group's card
 * image when it has an icon name, its primary text and its formatted balance. These are placed in
 * a 30-high band starting at the y offset that _Init passes in. The group is held weakly, and
 * clicking the button flips its collapsed state through Expand or Collapse.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	public class HomeGroupCell : HomeBaseCell
	{
		/// <summary>
		/// Stores the group before calling _Init, because _Init calls overrides that read
		/// LocalGroup, which would otherwise be null.
		/// </summary>
		public HomeGroupCell (HomeView aHomeView, AcctGroup aAcct, nfloat nWidth)
			: base (aHomeView, nWidth)
		{
			m_aAcctGroupWeakReference = new WeakReference (aAcct);
			_Init ();
		}

		private AcctGroup LocalGroup
		{
			get
			{
				return (m_aAcctGroupWeakReference.Target as AcctGroup);
			}
		}

		/// <summary>
		/// Uses the base formula with a header of 30; with no items this gives 12 + 30 + 12 = 54.
		/// </summary>
		internal static float CalculateHeight(int nItems)
		{
			return HomeBaseCell.CalculateHeight(nItems, HEADERHEIGHT);
		}

		protected override int GetHeaderHeight()
		{
			return (int)HEADERHEIGHT;
		}
		
		protected override void AddHeaderItem (float fPositionYOffset)
		{
			// The group is alive here because the constructor's argument still references it, so
			// it is used without a null check.
			AcctGroup aGroup = GetGroup();
			
			bool bExpandButton = aGroup.GetAccts().Length > 0;
			
			string sPrimary = aGroup.ListPrimaryText ?? string.Empty;
			bool bIsCollapsed = aGroup.IsCollapsed;

			// A 32-point square button at x 4, with its y at the header offset.
			m_aExpandCollapseButton = new NSButton(new CGRect (4, fPositionYOffset, EXPANDBUTTON, EXPANDBUTTON));
			m_aExpandCollapseButton.SetButtonType (NSButtonType.MomentaryChange);
			m_aExpandCollapseButton.BezelStyle = NSBezelStyle.RoundRect;
			m_aExpandCollapseButton.Bordered = false;
			m_aExpandCollapseButton.Title = string.Empty;
			m_aExpandCollapseButton.ToolTip = bIsCollapsed ? Txt.Format ("HomeBaseCell_Expand", sPrimary) : Txt.Format ("HomeBaseCell_Collapse", sPrimary);
			// The button is hidden, but still created and wired, when the group has no accounts.
			m_aExpandCollapseButton.Hidden = !bExpandButton;
			m_aExpandCollapseButton.AccessibilityTitle = bIsCollapsed ? Txt.Format ("HomeBaseCell_Expand", sPrimary) : Txt.Format ("HomeBaseCell_Collapse", sPrimary);
			// The chevron points right while the group is collapsed and up while it is expanded.
			// The image, tooltip and accessibility title are set only here; the click handler
			// below does not change them.
			m_aExpandCollapseButton.Image = bIsCollapsed ? FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "ChevronRight", BankingTheme.Singleton.ShinyColorTextSecondary) : 
				FormIconsSourceCollection.Singleton.GetImage ("FormImages.bin", "ChevronUp", BankingTheme.Singleton.ShinyColorTextSecondary);
			AddSubview (m_aExpandCollapseButton);

			string sBalanceString = GetBalanceStrings();
			
			// Create balance label
			m_aBalanceField = new NSTextField ();
			m_aBalanceField.Font = BigFont;
			m_aBalanceField.BackgroundColor = NSColor.Clear;
			m_aBalanceField.Cell.Bordered = false;
			m_aBalanceField.Editable = false;
			m_aBalanceField.AutoresizingMask = NSViewResizingMask.MinXMargin;
			AddSubview (m_aBalanceField);
			
			NSImage aIcon = GetImage ();
 
			if (aIcon != null)
			{
				m_aImageView = new NSImageView();
				m_aImageView.ImageScaling = NSImageScale.None;
				// The card image goes at x 38 in a 44 by 30 frame starting at the header offset.
				m_aImageView.Frame = new CoreGraphics.CGRect ((System.nfloat)(BANKIMAGEINDENT_EXPAND), fPositionYOffset,
				                                              BANKCARDWIDTH, BANKCARDHEIGHT);
				m_aImageView.Image = aIcon;
				m_aImageView.WantsLayer = true;
	
				AddSubview (m_aImageView);
			}
			
			// Create primary label
			m_aTotalLabel = new NSTextField (new CoreGraphics.CGRect (0, 0, this.Bounds.Width, LABLEHEIGHT));
			m_aTotalLabel.BackgroundColor = NSColor.Clear;
			m_aTotalLabel.Cell.Bordered = false;
			m_aTotalLabel.Alignment = NSTextAlignment.Left;
			m_aTotalLabel.Editable = false;
			NSMutableParagraphStyle aTruncatingTailParagraphStyle = new NSMutableParagraphStyle();
			aTruncatingTailParagraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
			var aAttributedStringValues = new NSObject[]
			{
				BankingTheme.Singleton.ShinyColorTextSecondary,
				aTruncatingTailParagraphStyle,
				BigFont
			};
			var aAttributedStringKeys = new NSString[]
			{
				NSStringAttributeKey.ForegroundColor,
				NSStringAttributeKey.ParagraphStyle,
				NSStringAttributeKey.Font
			};
			NSDictionary aAttributeDictionary =
				NSDictionary.FromObjectsAndKeys(aAttributedStringValues, aAttributedStringKeys);
	
			NSAttributedString aAttributedString = new NSAttributedString (GetPrimaryString(), aAttributeDictionary);
	
			m_aTotalLabel.Selectable = false;
			m_aTotalLabel.AttributedStringValue = aAttributedString;
			m_aTotalLabel.FocusRingType = NSFocusRingType.None;
			m_aTotalLabel.SizeToFit();
			m_aTotalLabel.AutoresizingMask = NSViewResizingMask.WidthSizable;
	
			AddSubview (m_aTotalLabel);

			// Populate value and color	
			m_aBalanceField.StringValue = sBalanceString ?? string.Empty;
			m_aBalanceField.TextColor = GetBalanceColor();
			
			// Allow balance to size itself, and set it's size
			m_aBalanceField.SizeToFit();
			nfloat math = m_aBalanceField.Frame.Width;
			m_aBalanceField.SetFrameSize (new CGSize (math, m_aBalanceField.Frame.Height));
			// Flush right, HRMARGIN from the edge, and vertically centered in the 30-high header
			// band.
			m_aBalanceField.SetFrameOrigin (new CGPoint(this.Frame.Width - math - HRMARGIN, (nfloat)fPositionYOffset + ((nfloat)HEADERHEIGHT - m_aBalanceField.Frame.Height)/2));
			
			// The text starts at 96 when there is a card image, clearing it (38 + 44 = 82);
			// otherwise it starts at 38.
			nfloat fIconsLocation = (m_aImageView != null) ? TEXTINDENT_EXPAND : BANKIMAGEINDENT_EXPAND;
			// Allow total label to size itself, and set it's size
			m_aTotalLabel.SizeToFit();
			// The label gets the width left before the balance. Example: a 320-wide cell with an
			// image and a 90-wide balance gives 320 - 96 - 12 - 90 = 122.
			m_aTotalLabel.SetFrameSize (new CGSize(this.Frame.Width - fIconsLocation - HRMARGIN - math, m_aTotalLabel.Frame.Height));
			m_aTotalLabel.SetFrameOrigin (new CGPoint(fIconsLocation,  (nfloat)fPositionYOffset + ((nfloat)HEADERHEIGHT - m_aTotalLabel.Frame.Height)/2));

			if (m_aExpandCollapseButton != null)
			{
				m_aExpandCollapseButton.Activated += ExpandCollapseButton_Activated;
			}
		}
		
		/// <summary>
		/// Supplies the base class's summary rows; LocalGroup is dereferenced here without a null
		/// check.
		/// </summary>
		protected override AcctSummaryItems GetSummaryItems()
		{
			return LocalGroup.GetSummaryItems();
		}

		protected override bool IndentedDivider()
		{
			// Unlike the other getters, this tolerates a collected group, returning false so the
			// base divider is drawn.
			return LocalGroup != null && LocalGroup.IndentedDivider;
		}

		protected override string GetBalanceStrings()
		{
			return ModelAmount.FormatBalance (LocalGroup.DecValue, LocalGroup.CurrencyCode);
		}

		protected override NSColor GetBalanceColor()
		{
			bool bExcludeFromTotals = LocalGroup.ExcludeFromTotals;
			return BankingTheme.GetBalanceColor (LocalGroup.DecValue, bExcludeFromTotals);
		}

		protected override string GetPrimaryString()
		{
			return LocalGroup.ListPrimaryText;
		}

		protected override string GetSecondaryString()
		{
			return LocalGroup.ListSecondaryText;
		}
		
		public override AcctChoice GetChoice()
		{
			return LocalGroup;
		}
		
		protected override NSImage GetImage ()
		{
			// With no icon name there is no image view, and the text moves back to x 38.
			if (String.IsNullOrEmpty(LocalGroup.AcctIconName))
			{
				return null;
			}
			
			return FinModelImages.GetCardImageWithoutSpacing (FormIconsSourceCollection.Singleton, LocalGroup.AcctIconName);
		}

		protected override AcctGroup GetGroup()
		{
			return LocalGroup;
		}
	
		/// <summary>
		/// Does nothing if the group has been collected; otherwise it toggles the group's collapsed
		/// state.
		/// </summary>
		private void ExpandCollapseButton_Activated (object sender, EventArgs e)
		{
			AcctGroup aGroup = GetGroup ();
			
			if (aGroup == null)
			{
				return;
			}
			
			if (aGroup.IsCollapsed)
			{
				aGroup.Expand ();
			}
			else
			{
				aGroup.Collapse ();
			}
		}
		
		/// <summary>
		/// Read as a float for layout and cast to int for GetHeaderHeight.
		/// </summary>
		private static float HEADERHEIGHT = 30;
		
		private WeakReference m_aAcctGroupWeakReference;
		private NSTextField m_aBalanceField;
		private NSTextField m_aTotalLabel;
		private NSImageView m_aImageView;
		private const float LABLEHEIGHT= 32;
		private NSButton m_aExpandCollapseButton;
	}
}
