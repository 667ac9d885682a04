/*
 * Shows a payment summary header. The component mirrors its value, currency, date, payee and
 * text-line properties into a PaymentHeaderView, colouring the amount by its sign and asking the
 * form to lay out again when payee or text lines change the height. The view stacks a fixed-height
 * card holding the date and amount at the top, then an optional payee line and optional multi-line
 * text, in flipped coordinates. Heights come from font line heights computed once in the static
 * constructor and shared by every instance. GetComponentHeight asks the view for its FittingSize
 * and resizes it to match before returning that height.
 */
using System;
using Foundation;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.BankingForms
{
	using Galvira.Forms;
	using AppKit;
	public class PaymentHeaderComponentImpl : PaymtHeaderComponent
	{
		private NSColor												m_tPlusColor;
		private NSColor												m_tMinusColor;


		private PaymentHeaderView												m_aPaymtHeaderView;

		//==============================================================================
		public PaymentHeaderComponentImpl(FormPanelImpl aPanel) : base(aPanel)
		{
			m_aPaymtHeaderView = new PaymentHeaderView();
			SetComponentView(m_aPaymtHeaderView, null, null, null);
			m_tPlusColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPlusAmount;
			m_tMinusColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextMinusAmount;

			// Initial sync from the base properties, since the change handlers below only run on
			// later changes.
			m_aPaymtHeaderView.ValueText = ValueText;
			// Zero counts as a plus amount: 0.00 gets the plus colour, -12.50 the minus colour.
			m_aPaymtHeaderView.ValueColor(Value >= Decimal.Zero ? m_tPlusColor : m_tMinusColor);
			m_aPaymtHeaderView.DateText = DateText;
		}

		//==============================================================================
		public override Boolean HasReadOnlyView
		{
			get { return false; }
		}


		//==============================================================================
		protected override void OnValueChanged(EventArgs e)
		{
			m_aPaymtHeaderView.ValueText = ValueText;
			m_aPaymtHeaderView.ValueColor(Value >= Decimal.Zero ? m_tPlusColor : m_tMinusColor);
			base.OnValueChanged(e);
		}

		//==============================================================================
		protected override void OnCurrencyChanged(EventArgs e)
		{
			// Currency changes the formatted text but not the sign, so the colour is left as is.
			m_aPaymtHeaderView.ValueText = ValueText;
			base.OnCurrencyChanged(e);
		}

		//==============================================================================
		protected override void OnDateChanged(EventArgs e)
		{
			m_aPaymtHeaderView.DateText = DateText;
			base.OnDateChanged(e);
		}

		//==============================================================================
		protected override void OnPayeeNameChanged(EventArgs e)
		{
			m_aPaymtHeaderView.PayeeText = PayeeName;
			base.OnPayeeNameChanged(e);

			// Payee and text lines change the view's height, unlike value and date which sit
			// inside the fixed-height card, so only these two trigger a form layout.
			_InvalidateSize();
		}

		//==============================================================================
		protected override void OnTextLinesChanged(EventArgs e)
		{
			// The lines become one newline-separated string; null TextLines passes null, which the
			// view's setter turns into an empty string that hides the label.
			String sText = TextLines != null ? String.Join("\n", TextLines) : null;
			m_aPaymtHeaderView.TextLines = sText;
			base.OnTextLinesChanged(e);

			_InvalidateSize();
		}

		//==============================================================================
		private void _InvalidateSize()
		{
			Form.Layout();
		}

		//==============================================================================
		public override nfloat GetComponentHeight()
		{
			// The view overrides FittingSize to return its computed height. The frame keeps its
			// width and takes that height, and NeedsLayout makes AppKit call Layout, which runs
			// _Layout for the new size.
			nfloat	requiredHeight = m_aPaymtHeaderView.FittingSize.Height;
			m_aPaymtHeaderView.SetFrameSize(new CGSize(m_aPaymtHeaderView.Frame.Width, requiredHeight));
			m_aPaymtHeaderView.NeedsLayout = true;
			return requiredHeight;
		}

		//==============================================================================
		public override NSView GetControl()
		{
			return null;
		}

		//==============================================================================
		protected override void OnVisibleChanged(EventArgs e)
		{
			Boolean fNewValue = Visible;
			m_aPaymtHeaderView.Hidden = !fNewValue;
			Form.Layout();
			base.OnVisibleChanged(e);
		}
	}



	//==============================================================================
	public class PaymentHeaderView : NSView
	{
		private const float				INNERMARGIN		= 0f;

		/// <summary>
		/// Spacing in points: MARGIN pads around the card and insets its labels, PADDING is
		/// subtracted twice from the label widths, and SMALLPADDING separates stacked rows.
		/// </summary>
		private const float				MARGIN			= 8.0f;
		private const float				PADDING 		= 8.0f;
		private const float				SMALLPADDING	= 4.0f;

		/// <summary>
		/// Fonts and line heights are static, so every header shares them and they are measured
		/// only once.
		/// </summary>
		private static NSFont			g_aAmountFont;
		private static NSFont			g_aInfoFont;
		private static NSFont			g_aNormalFont;

		private static Int32			g_nAmountHeight;
		private static Int32			g_nInfoHeight;
		private static Int32			g_nNormalHeight;
		private static nfloat			g_nHeightCard;

		private NSTextField				m_aAmountField;
		private NSTextField				m_aDateFieldField;

		private NSView					m_aCardView;

		private NSTextField				m_aPrimaryTextField;
		private NSTextField				m_aTextLines;
		//==============================================================================
		static PaymentHeaderView()
		{
			g_aAmountFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.DetailAmountSmall);
			g_aInfoFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.TextMediumLightBold);
			g_aNormalFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.NormaltextLight);

			var aLayoutManager = new NSLayoutManager();

			// The int casts drop fractions, so a line height of 16.8 counts as 16.
			g_nAmountHeight = (int)aLayoutManager.DefaultLineHeightForFont(g_aAmountFont);
			g_nInfoHeight = (int)aLayoutManager.DefaultLineHeightForFont(g_aInfoFont);
			g_nNormalHeight = (int)aLayoutManager.DefaultLineHeightForFont(g_aNormalFont);

			// Card height is two paddings plus the info and amount line heights plus the small
			// gap; with line heights of 17 and 22 that is 16 + 17 + 22 + 4 = 59.
			g_nHeightCard = 2*PADDING + g_nInfoHeight + g_nAmountHeight + SMALLPADDING;
		}

		/// <summary>
		/// Flipped coordinates put y = 0 at the top, which lets _Layout stack the card and rows
		/// downward.
		/// </summary>
		public override bool IsFlipped
		{
			get { return true; }
		}

		public PaymentHeaderView() 
		{
			m_aAmountField = ElementFactory.CreateLabel("", false);
			m_aAmountField.Font = g_aAmountFont;
			m_aAmountField.Selectable = true;
			m_aAmountField.Alignment = NSTextAlignment.Center;

			m_aDateFieldField = ElementFactory.CreateLabel("", false);
			m_aDateFieldField.Font = g_aInfoFont;
			m_aDateFieldField.Alignment = NSTextAlignment.Center;
			m_aDateFieldField.Selectable = true;
			m_aDateFieldField.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;

			m_aCardView = new NSView();
			m_aCardView.WantsLayer = true;
			m_aCardView.Layer.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundPanel.CGColor;
			// Rounded card corners are applied only when MacVersion reports a recent enough
			// system.
			if (MacVersion.IsBigSurOrHigher())
			{
				m_aCardView.Layer.CornerRadius = 4;
			}

			// Date and amount live inside the card, so their frames are relative to the card
			// rather than to this view.
			m_aCardView.AddSubview(m_aAmountField);
			m_aCardView.AddSubview(m_aDateFieldField);

			AddSubview(m_aCardView);

			m_aPrimaryTextField = ElementFactory.CreateLabel("", false);
			m_aPrimaryTextField.Font = g_aNormalFont;
			m_aPrimaryTextField.Alignment = NSTextAlignment.Left;
			m_aPrimaryTextField.Selectable = true;
			m_aPrimaryTextField.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
			AddSubview(m_aPrimaryTextField);



			m_aTextLines = ElementFactory.CreateMultiLineLabel(string.Empty);
			m_aTextLines.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
			m_aTextLines.Font = g_aNormalFont;
			m_aTextLines.Selectable = true;
			AddSubview(m_aTextLines);
		}

		internal void ValueColor(NSColor aUIColor)
		{
			m_aAmountField.TextColor = aUIColor;
		}



		//==============================================================================
		internal String ValueText
		{
			set
			{
				m_aAmountField.StringValue = value ?? String.Empty;
				_Layout();
			}
		}

		//==============================================================================
		internal String DateText
		{
			set
			{
				m_aDateFieldField.StringValue = value ?? String.Empty;
				_Layout();
			}
		}

		//==============================================================================
		internal String PayeeText
		{
			set
			{
				// Null becomes an empty string, and an empty payee hides its row in _Layout and
				// drops it from the required height.
				m_aPrimaryTextField.StringValue = value ?? String.Empty;
				InvalidateIntrinsicContentSize();
				_Layout();
			}
		}

		//==============================================================================
		internal String TextLines
		{
			set
			{
				m_aTextLines.StringValue = value ?? String.Empty;
				InvalidateIntrinsicContentSize();
				_Layout();
			}
		}


		//==============================================================================
		public override void Layout()
		{
			base.Layout();
			_Layout();
		}

		//==============================================================================
		public override CGSize IntrinsicContentSize
		{
			get
			{
				nfloat requiredHeight = _GetRequiredHeight();
				return new CGSize(Bounds.Width, requiredHeight);
			}
		}

		//==============================================================================
		public override CGSize FittingSize
		{
			get
			{
				nfloat requiredHeight = _GetRequiredHeight();
				return new CGSize(Bounds.Width, requiredHeight);
			}
		}


		//==============================================================================
		private nfloat _GetRequiredHeight()
		{
			// Sums the stacked parts: for a 59-point card, 8 + 59 + 8 = 75. A payee row with a
			// 15-point line adds 15 + 4 to reach 94, and text lines that fit in 40 points at the
			// current width bring it to 134.
			nfloat nWidth 			= Bounds.Width;
			nfloat nHeight 			= Bounds.Height;

			nfloat requiredHeight 	= MARGIN + g_nHeightCard + MARGIN;


			if (!String.IsNullOrEmpty(m_aPrimaryTextField.StringValue))
			{
				requiredHeight 		+= g_nNormalHeight + SMALLPADDING;
			}
			if (!String.IsNullOrEmpty(m_aTextLines.StringValue))
			{
				CGSize aMyFitSize = m_aTextLines.SizeThatFits(new CGSize(Frame.Width, 0));
				requiredHeight 		+= aMyFitSize.Height;
			}

			return requiredHeight;
		}

		//==============================================================================
		private void _Layout()
		{
			nfloat nWidth 			= Bounds.Width;
			nfloat nHeight 			= Bounds.Height;
			
			m_aCardView.Frame 		= new CGRect(0, 0, nWidth, g_nHeightCard);

			// The date sits MARGIN in from the card's top-left and the amount below it after one
			// SMALLPADDING gap; both are as wide as the card less two PADDING.
			m_aDateFieldField.Frame 	= new CGRect(MARGIN, MARGIN, m_aCardView.Frame.Width - 2*PADDING, g_nNormalHeight);
			m_aAmountField.Frame 	= new CGRect(MARGIN, MARGIN + g_nNormalHeight + SMALLPADDING, m_aCardView.Frame.Width - 2*PADDING, g_nAmountHeight);

			// Rows below the card start one MARGIN under it.
			nfloat yPos 			= m_aCardView.Frame.Bottom + MARGIN;


			// yPos only advances for a visible payee row, so an empty payee leaves no gap above
			// the text lines.
			if (!String.IsNullOrEmpty(m_aPrimaryTextField.StringValue))
			{
				m_aPrimaryTextField.Frame = new CGRect(0, yPos, nWidth, g_nNormalHeight);
				m_aPrimaryTextField.Hidden = false;
				yPos += g_nNormalHeight + SMALLPADDING;
			}
			else
			{
				m_aPrimaryTextField.Hidden = true;
			}

			if (!String.IsNullOrEmpty(m_aTextLines.StringValue))
			{
				// Uses the same measurement as _GetRequiredHeight so the laid-out height matches
				// the reported one.
				CGSize aMyFitSize = m_aTextLines.SizeThatFits(new CGSize(Frame.Width, 0));
				m_aTextLines.Frame = new CGRect(0, yPos, nWidth, aMyFitSize.Height);
				m_aTextLines.Hidden = false;
			}
			else
			{
				m_aTextLines.Hidden = true;
			}
		}



	}
}
