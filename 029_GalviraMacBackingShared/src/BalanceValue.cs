/*
 * Shows an amount as two labels in a non-flipped view: a value label filling the left part and a
 * smaller currency label pinned to the right edge, top-aligned with the value. Setting the value
 * or currency text, or resizing the frame, reruns SetTextSize. SetTextSize reapplies color, font
 * and paragraph attributes and recomputes both label frames from the current bounds. Colors passed
 * to SetColor show only at the next such call.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using AppKit;
using Foundation;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Forms.Elements;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Normally this is something with AppTheme follow parameters (changeable after instaniation)
	/// to make thos eaisser (through KVO).  But since only applies to small amount items nothing fancy
	/// right now
	/// </summary>
	public class BalanceValue : NSView
	{
		NSTextField m_aValue;
		NSFont m_aValueFont;
		/// <summary>
		/// Defaults to the theme's primary text color; SetColor overwrites this and the currency
		/// color together.
		/// </summary>
		NSColor m_aValueColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;

		NSTextField m_aCurrency;
		NSFont      m_aCurrencyFont;
		NSColor m_aCurrencyColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;

		public BalanceValue () : base(new CGRect(0,0,100,24))
		{
			// Default fonts are 20 pt system for the value and 16 pt for the currency.
			init (NSFont.SystemFontOfSize (20), NSFont.SystemFontOfSize (16));
		}

		public BalanceValue (NSFont nValueFont, NSFont nCurrencyFont) : base(new CGRect(0,0,100,24))
		{
			init (nValueFont, nCurrencyFont);
		}

		void init(NSFont nValueFont, NSFont nCurrencyFont)
		{
			m_aValueFont = nValueFont;
			m_aCurrencyFont = nCurrencyFont;

			m_aValue = ElementFactory.CreateLabel (String.Empty, true);
			m_aValue.Font = nValueFont;
            m_aValue.AutoresizingMask = NSViewResizingMask.NotSizable;
			AddSubview (m_aValue);

			m_aCurrency = ElementFactory.CreateLabel (String.Empty, true);
			m_aCurrency.Font = nCurrencyFont;
            m_aCurrency.AutoresizingMask = NSViewResizingMask.NotSizable;
			AddSubview (m_aCurrency);

			// Lays out against the 100x24 frame from the base constructor. The SetFrameSize below
			// then sets the view's height to the measured value label, which lays out again.
			SetTextSize ();

			// Set to default frame
			SetFrameSize (new CGSize (100, m_aValue.Frame.Height));
		}

		public void SetColor(NSColor aColur)
		{
			m_aCurrencyColor = aColur;
			m_aValueColor = aColur;
		}

		public void SetCurrency(string sCurrency)
		{
			m_aCurrency.StringValue = sCurrency ?? String.Empty;
			SetTextSize();
		}

		public void SetValue(string sValue)
		{
			m_aValue.StringValue = sValue ?? String.Empty;
			SetTextSize();
		}

		/// <summary>
		/// Rebuilds each label's attributed string from its plain StringValue with the stored color
		/// and font, sizes both labels to fit, then splits the width. For example, bounds 100 wide
		/// and a currency label 30 wide give a value label 70 wide at x 0 and the currency at x 70.
		/// </summary>
		void SetTextSize()
		{
			// Value
			var aValueColor = new List<NSObject> { m_aValueColor, new NSMutableParagraphStyle(), m_aValueFont };
			var aValueKeys = new List<NSObject> { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle, NSStringAttributeKey.Font };
			var aValueColorDict = NSDictionary.FromObjectsAndKeys(aValueColor.ToArray(), aValueKeys.ToArray());
			m_aValue.AttributedStringValue = new NSAttributedString (m_aValue.StringValue, aValueColorDict);
			
            // Currency
			var aCurrencyColor = new List<NSObject> { m_aCurrencyColor, new NSMutableParagraphStyle(), m_aCurrencyFont };
			var aCurrencyKeys = new List<NSObject> { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle, NSStringAttributeKey.Font };
			var aCurrencyDict = NSDictionary.FromObjectsAndKeys(aCurrencyColor.ToArray(), aCurrencyKeys.ToArray());
			m_aCurrency.AttributedStringValue = new NSAttributedString (m_aCurrency.StringValue, aCurrencyDict);
			
            m_aCurrency.SizeToFit ();
			m_aValue.SizeToFit ();

            // Setting the origin in layoutSubview() causes the text to be badly positioned.
			m_aValue.Frame = new CGRect(0, 0, (System.Math.Ceiling((double)(Bounds.Width - m_aCurrency.Bounds.Width))), m_aValue.Bounds.Height);
			// The view is not flipped, so y counts up from the bottom. Placing the currency at
			// value height + value y - currency height aligns the two tops, e.g. 24 + 0 - 19 = 5.
			m_aCurrency.SetFrameOrigin (new CGPoint (
                System.Math.Ceiling((double)(Bounds.Width - m_aCurrency.Bounds.Width)),
                m_aValue.Bounds.Height + m_aValue.Bounds.Top - m_aCurrency.Bounds.Height
            ));
		}

		public override bool IsFlipped { get { return false; } }

		/// <summary>
		/// Every frame resize reflows the labels, because their positions depend on Bounds.Width.
		/// </summary>
		public override void SetFrameSize (CGSize newSize)
		{
			base.SetFrameSize (newSize);
			SetTextSize ();
		}

		/// <summary>
		/// This isnt perfect
		/// </summary>
		public int GetSetSize()
		{
			// Estimates the width both texts need, each padded by 4, rounded up. For example, 60.3
			// and 20.2 give 64.3 + 24.2 = 88.5, returned as 89.
			var fCurrency = TextView.WidthOfText(m_aCurrency.StringValue, m_aCurrency.Font) + 4;
			var fValue = TextView.WidthOfText(m_aValue.StringValue, m_aValue.Font) + 4;

			return (int)System.Math.Ceiling(fCurrency + fValue);
		}
	}
}
