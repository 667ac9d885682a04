/*
 * Native view that shows a portfolio item header card with four labels: stock name and quantity on
 * one row, performance and value on the other. The constructor takes fonts and colours from the
 * theme and turns each font's default line height into a fixed row height, and the card height is
 * computed once from these. Every text setter and every Layout pass calls _Layout, which places
 * the card and labels from those heights and the current width. Intrinsic and fitting sizes both
 * report the card height plus a margin above and below.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Mac;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
	public class PortFHeaderView : NSView
	{
		 // MARK: - Constants

		private const float INNERMARGIN = 0;
		private const float MARGIN = 8;
		private const float PADDING = 8;
		private const float SMALLPADDING = 4;

		/// <summary>
		/// Puts this view's origin at the top-left, so the card's y of 8 is measured from the top.
		/// The card itself is a plain NSView whose y axis runs upward, and that decides where its
		/// rows land.
		/// </summary>
		override public bool IsFlipped => true;


		// MARK:  - Fields

		private NSFont m_aStockNameTextFont;
		private NSFont m_aStockQuantityFont;
		private NSFont m_aStockPerformanceFont;
		private NSFont m_aStockValueTextFont;

		private int m_nStockNameTextHeight;
		private int m_nStockQuantityHeight;
		private int m_nStockPerformanceHeight;
		private int m_nStockValueTextHeight;

		/// <summary>
		/// Fixed at construction. For example, line heights of 19 for the value font and 15 for the
		/// quantity font give 8*2 + 19 + 15 + 4 = 54.
		/// </summary>
		private float g_nHeightCard;

		private NSView m_aCardView;
		private NSTextField m_aStockNameTextView;
		private NSTextField m_aStockQuantityTextView;
		private NSTextField m_aStockPerformanceTextView;
		private NSTextField m_aStockValueTextView;


		// MARK: - CTOR

		public PortFHeaderView()
		{

			m_aStockNameTextFont = AppThemeImpl.Singleton.GetFont(AppThemeFonts.Text16B);
			m_aStockQuantityFont = AppThemeImpl.Singleton.GetFont(AppThemeFonts.Text12R);
			m_aStockPerformanceFont = AppThemeImpl.Singleton.GetFont(AppThemeFonts.Text12R);
			m_aStockValueTextFont = AppThemeImpl.Singleton.GetFont(AppThemeFonts.Text16B);

			NSLayoutManager aLayoutManager = new NSLayoutManager();

			// Line heights are cast to int, which drops fractions, so rows are sized in whole
			// points.
			m_nStockNameTextHeight = (int)aLayoutManager.DefaultLineHeightForFont(m_aStockNameTextFont);
			m_nStockQuantityHeight = (int)aLayoutManager.DefaultLineHeightForFont(m_aStockQuantityFont);
			m_nStockPerformanceHeight = (int)aLayoutManager.DefaultLineHeightForFont(m_aStockPerformanceFont);
			m_nStockValueTextHeight = (int)aLayoutManager.DefaultLineHeightForFont(m_aStockValueTextFont);

			// Only the value and quantity heights enter the card height; _Layout fits the name and
			// performance rows into the same space.
			g_nHeightCard = (PADDING * 2) + m_nStockValueTextHeight + m_nStockQuantityHeight + SMALLPADDING;

			m_aCardView = new NSView();
			m_aCardView.WantsLayer = true;
			m_aCardView.Layer.BackgroundColor = AppThemeImpl.Singleton.ShinyColorBackgroundPanel.CGColor;
			AddSubview(m_aCardView);

			m_aStockNameTextView = ElementFactory.CreateLabel(string.Empty, false);
			m_aStockNameTextView.Font = m_aStockNameTextFont;
			m_aStockNameTextView.Selectable = true;
			m_aStockNameTextView.Alignment = NSTextAlignment.Left;
			m_aStockNameTextView.TextColor = AppThemeImpl.Singleton.ShinyColorTextPrimary;
			m_aCardView.AddSubview(m_aStockNameTextView);

			m_aStockQuantityTextView = ElementFactory.CreateLabel(string.Empty, false);
			m_aStockQuantityTextView.Font = m_aStockQuantityFont;
			m_aStockQuantityTextView.Alignment = NSTextAlignment.Right;
			m_aStockQuantityTextView.Selectable = true;
			m_aStockQuantityTextView.TextColor = AppThemeImpl.Singleton.ShinyColorTextSecondary;
			m_aCardView.AddSubview(m_aStockQuantityTextView);

			m_aStockPerformanceTextView = ElementFactory.CreateLabel(string.Empty, false);
			m_aStockPerformanceTextView.Font = m_aStockPerformanceFont;
			m_aStockPerformanceTextView.Alignment = NSTextAlignment.Left;
			m_aStockPerformanceTextView.Selectable = true;
			m_aStockPerformanceTextView.TextColor = AppThemeImpl.Singleton.ShinyColorTextSecondary;
			m_aCardView.AddSubview(m_aStockPerformanceTextView);

			m_aStockValueTextView = ElementFactory.CreateLabel(string.Empty, false);
			m_aStockValueTextView.Font = m_aStockValueTextFont;
			m_aStockValueTextView.Alignment = NSTextAlignment.Right;
			m_aStockValueTextView.Selectable = true;
			m_aStockValueTextView.TextColor = AppThemeImpl.Singleton.ShinyColorTextSecondary;
			m_aCardView.AddSubview(m_aStockValueTextView);
		}

		// MARK: - Properties

		public string StockName
		{
			get
			{
				return m_aStockNameTextView.StringValue;
			}

			set
			{
				// Null is stored as empty text. Each setter lays out again at once, because label
				// widths depend on their text.
				m_aStockNameTextView.StringValue = value ?? String.Empty;

				_Layout();
			}
		}

		public string StockValue
		{
			get
			{
				return m_aStockValueTextView.StringValue;
			}

			set
			{
				m_aStockValueTextView.StringValue = value ?? String.Empty;

				_Layout();
			}
		}

		public string StockPerformance
		{
			get
			{
				return m_aStockPerformanceTextView.StringValue;
			}

			set
			{
				m_aStockPerformanceTextView.StringValue = value ?? String.Empty;

				_Layout();
			}
		}

		public string StockQuantity
		{
			get
			{
				return m_aStockQuantityTextView.StringValue;
			}

			set
			{
				m_aStockQuantityTextView.StringValue = value ?? String.Empty;

				_Layout();
			}
		}

		// MARK: - Public

		public void StockValueTextColor(NSColor aColor)
		{
			// Changes only the colour, so no relayout follows.
			m_aStockValueTextView.TextColor = aColor;
		}

		// MARK: - NSView

		// -----------------------------------------------------------------------------
		// /Layout
		// -----------------------------------------------------------------------------
		public override void Layout()
		{
			base.Layout();
            _Layout();
		}

		// -----------------------------------------------------------------------------
		// /IntrinsicContentSize
		// -----------------------------------------------------------------------------
		public override CGSize IntrinsicContentSize
		{
			get
			{
				// Example: a card height of 54 reports 54 + 16 = 70 points, at whatever width the
				// view currently has.
				nfloat nHeight = g_nHeightCard + (MARGIN * 2);

				return new CGSize(Bounds.Width, nHeight);
			}
		}

		// -----------------------------------------------------------------------------
		// /FittingSize
		// -----------------------------------------------------------------------------
		public override CGSize FittingSize
		{
			get
			{
				nfloat nHeight = g_nHeightCard + (MARGIN * 2);

				return new CGSize(Bounds.Width, nHeight);
			}
		}

		// MARK: - Private

		// -----------------------------------------------------------------------------
		// /_Layout
		// -----------------------------------------------------------------------------
		private void _Layout()
		{
			nfloat aWindowWidth = Bounds.Width;
			nfloat aWindowHeight = Bounds.Height;

			// The card spans the full width and sits 8 points below the top edge, matching the
			// MARGIN that the size properties add above and below it.
			nfloat aWidth = aWindowWidth;

			//	 _Layout card view
			m_aCardView.Frame = new CGRect(
					INNERMARGIN,
					8,
					aWidth,
					g_nHeightCard
			);

			// _Layout bottom StockData
			m_aStockQuantityTextView.SizeToFit();
			// Both right-hand labels are sized to their text before anything is placed, because
			// each left-hand label's width is the card width minus two paddings minus its row
			// partner's width.
			m_aStockValueTextView.SizeToFit();
			{
				// _Layout row 1
				m_aStockNameTextView.Frame = new CGRect(PADDING,
						g_nHeightCard - PADDING - m_nStockNameTextHeight,
						aWidth - (PADDING * 2) - m_aStockQuantityTextView.Frame.Width,
                        m_nStockNameTextHeight
				);

				// The label is aligned to the right padding. In the card's upward y axis, height -
				// PADDING - row height puts this row at the top: with a card height of 54 and a
				// quantity height of 15, y = 54 - 8 - 15 = 31.
				m_aStockQuantityTextView.Frame = new CGRect(aWidth - m_aStockQuantityTextView.Frame.Width - PADDING,
						g_nHeightCard - PADDING - m_nStockQuantityHeight,
						m_aStockQuantityTextView.Frame.Width,
						m_nStockQuantityHeight
				);
			}

			// _Layout row 2
			m_aStockPerformanceTextView.Frame = new CGRect(PADDING,
					PADDING,
					aWidth - (PADDING * 2) - m_aStockValueTextView.Frame.Width,
					m_nStockPerformanceHeight
			);

			// The second row sits PADDING above the card's lower edge, with the value aligned to
			// the right padding.
			m_aStockValueTextView.Frame = new CGRect(aWidth - m_aStockValueTextView.Frame.Width - PADDING,
					PADDING,
					m_aStockValueTextView.Frame.Width,
					m_nStockValueTextHeight
			);
		}
	}
}
