/*
 * Builds an amount-entry view from four subviews: an editable text field, a currency label at its
 * right, a balance label in a second row, and a prefix popup at its left. The labels and the popup
 * start hidden. Layout reserves room for each visible piece, narrowing the text field by the width
 * of the currency label and of the popup, and making room for the balance row when it shows. Edits
 * and popup choices are re-sent as this view's own Changed, LostFocus and PrefixItemSelected
 * events. SelectedPrexfix reads the array stored by SetPrefixChoices, so that method must run
 * before the property is read.
 */
using CoreGraphics;
using AppKit;
using Foundation;

using Galvira.AppBase;
using System;
using System.Collections.Generic;

namespace Galvira.Forms
{
	public class FormCalcPadComponentView : NSView
	{
		#region Private fields.

		private NSTextField m_aTextField;
		private NSTextField m_aCurrencyField;
		private NSTextField m_aBalanceLabel;
		private NSPopUpButton m_aPopUpButton;

		private string[] m_vsPrefixChoices;

		float WidthPOPUP = 100; // Adjust this to be eliminate clipping the Currency string.
		nfloat PADDING = 8;
		/// <summary>
		/// This is the floor for every row height used in layout and in IntrinsicContentSize.
		/// </summary>
		nfloat MINROWHEIGHT = (nfloat)FormComponentFactoryImpl.DefaultHeight_Textbox;
		/// <summary>
		/// The currency label is never laid out narrower than this, even when its text is shorter.
		/// </summary>
		nfloat MinCurrencyWidth = 18;

		#endregion

		public FormCalcPadComponentView() : base()
		{
			WantsLayer = true;

			// Initialize subviews:
			// Initialize TextField:
			m_aTextField = FormComponentFactoryImpl.CreateTextField();
			AddSubview(m_aTextField);

			// Initialize Currency Label:
			m_aCurrencyField = FormComponentFactoryImpl.CreateLabel(string.Empty);
			m_aCurrencyField.Alignment = NSTextAlignment.Left;

			m_aCurrencyField.Hidden = true;

			AddSubview(m_aCurrencyField);

			// create a text field to show an amount or balance.
			m_aBalanceLabel = FormComponentFactoryImpl.CreateLabel(string.Empty);
			m_aBalanceLabel.TextColor = AppTheme.Singleton.ShinyColorTextPrimary;

			m_aBalanceLabel.Hidden = true;

			AddSubview(m_aBalanceLabel);

			// Initialize prefix PopUpButton:
			m_aPopUpButton = FormComponentFactoryImpl.CreateNSPopUpButton();
			m_aPopUpButton.WantsLayer = true;
			m_aPopUpButton.Hidden = true;
			AddSubview(m_aPopUpButton);

			// Make Initial Connections:
			m_aPopUpButton.Activated += PopUpButton_SelectionMade;
			m_aTextField.EditingEnded += TextField_LostFocus;
			m_aTextField.Changed += TextField_Changed;

			m_aTextField.WantsLayer = true;
		}

		/// <summary>
		/// The big font is twice the system font size; otherwise the plain system size is used.
		/// </summary>
		public static NSFont GetFont(bool fBig)
		{
			if (fBig)
			{
				return NSFont.SystemFontOfSize(NSFont.SystemFontSize * 2);
			}

			return NSFont.SystemFontOfSize(NSFont.SystemFontSize);
		}

		#region Layout and Sizing

		public override void Layout()
		{
			base.Layout();

			// The text field gets whatever width is left after each visible side element subtracts
			// its width plus PADDING. For example, width 300 with a 30-wide currency label and the
			// popup gives 300 - 38 - 108 = 154.
			nfloat nViewWidth   = Bounds.Width;
			nfloat nPopUpLeft   = 0;
			nfloat nColorHeight = Bounds.Height;
			nfloat nBalanceTop  = 0;
			nfloat nTextHeight = _GetTextFieldHeight();

			// Layout Currency Label:
			if (!m_aCurrencyField.Hidden && m_aCurrencyField.StringValue != string.Empty)
			{
				// Figure out the currency label size, 
				m_aCurrencyField.SizeToFit();
				m_aCurrencyField.SetFrameSize(new CGSize(Math.Max(MinCurrencyWidth, m_aCurrencyField.Frame.Width), m_aCurrencyField.Frame.Height));
				// The label's right edge is placed PADDING from the right of the frame width, and
				// the label is centred in the text row that starts at Bounds.Height - nTextHeight.
				// For example, with height 60, a text row of 22 and a label of 16: y = 38 + (11 -
				// 8) = 41.
				m_aCurrencyField.Frame = new CGRect(Frame.Width - m_aCurrencyField.Frame.Width - PADDING, Bounds.Height - nTextHeight + (nTextHeight/2 - m_aCurrencyField.Frame.Height/2), m_aCurrencyField.Frame.Width, m_aCurrencyField.Frame.Height);
				nViewWidth -= (m_aCurrencyField.Frame.Width + PADDING);
			}

			// Layout Balance String:
			if (!m_aBalanceLabel.Hidden)
			{
				// The balance row takes the text row plus two paddings, and nColorHeight keeps the
				// rest for centring the popup. For example, a 22-high field with padding 8 gives
				// 38, so a height of 80 leaves 42.
				nBalanceTop = (nfloat)Math.Max(m_aTextField.Frame.Height, nTextHeight) + PADDING + PADDING;
				nColorHeight -= nBalanceTop;

				m_aBalanceLabel.Frame = new CGRect(0, PADDING, nViewWidth, (nfloat)Math.Max(m_aTextField.Frame.Height, MINROWHEIGHT));
			}

			// Layout PopUpButton:
			if (!m_aPopUpButton.Hidden)
			{
				// The popup sits at x 0, WidthPOPUP wide, at its current height, and is centred in
				// the span above nBalanceTop. With no balance row it is centred in the full
				// height.
				m_aPopUpButton.Frame = new CGRect(new CGPoint(nPopUpLeft, nBalanceTop + nColorHeight/2 - m_aPopUpButton.Frame.Height/2), new CGSize(WidthPOPUP, m_aPopUpButton.Frame.Height));

				nPopUpLeft = m_aPopUpButton.Frame.Right + PADDING;
				nViewWidth -= m_aPopUpButton.Frame.Width + PADDING;
			}


			// Layout Text Field:
			m_aTextField.SizeToFit();
			// The text field starts right after the popup, if any, and fills the remaining width.
			// This frame replaces whatever SizeToFit produced.
			m_aTextField.Frame = new CGRect(nPopUpLeft, Bounds.Height - nTextHeight, nViewWidth, nTextHeight);
			m_aTextField.Layout();
		}

		public override CGSize IntrinsicContentSize
		{
			get
			{
				nfloat nBalanceTop = 0;

				if (!m_aBalanceLabel.Hidden)
				{
					// The balance row adds at least MINROWHEIGHT plus two paddings to the text row
					// height. The width stays the current width.
					nBalanceTop = (nfloat)Math.Max(m_aBalanceLabel.Frame.Height, MINROWHEIGHT) + PADDING + PADDING;
				}

				return new CGSize(Bounds.Width, _GetTextFieldHeight() + nBalanceTop);
			}
		}

		private nfloat _GetTextFieldHeight()
		{
			// Asks the field for its fitting size at its current frame, then raises the result to
			// MINROWHEIGHT if smaller.
			CGSize aOptimalSize = m_aTextField.SizeThatFits(new CGSize(m_aTextField.Frame.Width, m_aTextField.Frame.Height));

			return (nfloat)Math.Max (aOptimalSize.Height, MINROWHEIGHT);
		}

		#endregion

		#region Sub-element access

		internal void SetPrefixChoices(string[] v_sPrefixChoices)
		{
			// A null list is treated as empty. When the list is empty the popup is hidden and its
			// old items are removed.
			m_vsPrefixChoices = (v_sPrefixChoices != null) ? v_sPrefixChoices : new string[0];

			if (m_vsPrefixChoices.Length < 1)
			{
				m_aPopUpButton.Menu.RemoveAllItems();
				m_aPopUpButton.Hidden = true;

				return;
			}

			m_aPopUpButton.Menu.RemoveAllItems();

			// Items are added in array order, so popup indexes match m_vsPrefixChoices;
			// SelectedPrexfix depends on that.
			m_aPopUpButton.AddItems(v_sPrefixChoices);

			// To make it interactive or visible:
			m_aPopUpButton.Hidden = false;
		}

		internal void SetPrefixChoice(string s_PrefixChoice)
		{
			// Stays -1 when the choice is null or empty, no list was set, or the choice is not in
			// the list.
			int nIndexPrefix = -1;
			if (!string.IsNullOrEmpty(s_PrefixChoice) && m_vsPrefixChoices != null)
			{
				nIndexPrefix = Array.IndexOf(m_vsPrefixChoices, s_PrefixChoice);
			}

			m_aPopUpButton.SelectItem(nIndexPrefix);
		}

		internal string SelectedPrexfix
		{
			get
			{
				nint nIndex = m_aPopUpButton.IndexOfSelectedItem;
				// A selected index of -1 means no selection and yields null. Any other index is
				// looked up in m_vsPrefixChoices.
				if (nIndex > -1)
				{
					return m_vsPrefixChoices[nIndex];
				}

				return null;
			}
		}

		public string Text
		{
			get
			{
				return m_aTextField.StringValue;
			}
			set
			{
				// A null value is stored as an empty string; BalanceString and CurrencyString do
				// the same.
				m_aTextField.StringValue = value ?? string.Empty;
			}
		}

		internal void SetBig(bool fBig)
		{
			// Get window location data for other components:
			CGRect aTextBounds = m_aTextField.Frame;
			CGRect aCurrencyBounds = m_aCurrencyField.Frame;

			// Get specific fonts and alignment to use throughout component:
			NSFont aFont = GetFont(fBig);
			NSTextAlignment aAlignment = fBig ? NSTextAlignment.Center : NSTextAlignment.Right;

			// Update TextField with new font, formatting, and size:
			m_aTextField.Font = aFont;
			m_aTextField.Alignment = aAlignment;
			m_aTextField.Cell.Alignment = aAlignment;
			// The placeholder is rebuilt from its current text because _SetPlaceHolder takes the
			// font and alignment from the field, which have just changed.
			_SetPlaceHolder(m_aTextField.PlaceholderString);
			m_aTextField.SizeToFit();
			nfloat nTextHeight   = fBig ? m_aTextField.Frame.Height : MINROWHEIGHT;
			m_aTextField.Frame   = new CGRect(aTextBounds.X, aTextBounds.Y, aTextBounds.Width, nTextHeight);

			// Update Currency label with new font, formatting, and size:
			m_aCurrencyField.Font = aFont;
			m_aCurrencyField.SizeToFit();
			m_aCurrencyField.Frame = new CGRect(aCurrencyBounds.X, aCurrencyBounds.Y, aCurrencyBounds.Width, nTextHeight);
		}

		private void _SetPlaceHolder(string sPlaceHolder)
		{
			// The placeholder uses a disabled version of the primary text colour plus the field's
			// current font and alignment, so it must be rebuilt after either of those changes.
			NSMutableParagraphStyle aParaph = new NSMutableParagraphStyle();
			aParaph.Alignment = m_aTextField.Alignment;

			var lstValues = new List<NSObject>();
			lstValues.Add(AppTheme.Singleton.ShinyColorTextPrimary.ThemeDisabled());
			lstValues.Add(m_aTextField.Font);
			lstValues.Add(aParaph);

			var lstKeys = new List<NSObject>();
			lstKeys.Add(NSStringAttributeKey.ForegroundColor);
			lstKeys.Add(NSStringAttributeKey.Font);
			lstKeys.Add(NSStringAttributeKey.ParagraphStyle);

			NSDictionary oDictionary = NSDictionary.FromObjectsAndKeys(lstValues.ToArray(), lstKeys.ToArray());

			var oString = new NSAttributedString(sPlaceHolder ?? string.Empty, oDictionary);
			m_aTextField.PlaceholderAttributedString = oString;
		}

		public bool BalanceHidden
		{
			get
			{
				return m_aBalanceLabel.Hidden;
			}
			set
			{
				m_aBalanceLabel.Hidden = value;
			}
		}

		public string BalanceString
		{
			get
			{
				return m_aBalanceLabel.StringValue;
			}
			set
			{
				m_aBalanceLabel.StringValue = value ?? string.Empty;
			}
		}

		public bool CurrencyHidden
		{
			get
			{
				return m_aCurrencyField.Hidden;
			}
			set
			{
				m_aCurrencyField.Hidden = value;
			}
		}

		public string CurrencyString
		{
			get
			{
				return m_aCurrencyField.StringValue;
			}
			set
			{
				m_aCurrencyField.StringValue = value ?? string.Empty;
			}
		}

		internal void SetHint(string sHint)
		{
			_SetPlaceHolder(sHint);
		}

		internal void Select()
		{
			m_aTextField.SelectText(NSObject.FromObject(m_aTextField.StringValue));
		}

		internal void CarefullyUpdateTextField(string sAmount)
		{
			// If we are still editing, don't bother:
			if (m_aTextField.Window != null && m_aTextField.CurrentEditor != null && m_aTextField.Window.FirstResponder == m_aTextField.CurrentEditor)
			{
				return;
			}

			// Otherwise, set the value:
			m_aTextField.StringValue = sAmount ?? string.Empty;
		}

		internal void SetEnabled(bool fEnabled)
		{
			m_aPopUpButton.Enabled = fEnabled;
			// Disabling makes the text read-only and removes its bezel; the popup is disabled as
			// well.
			m_aTextField.Editable = fEnabled;
			m_aTextField.Bezeled = fEnabled;
		}

		public NSView GetKeyView()
		{
			// Keyboard focus enters this component through the popup.
			return m_aPopUpButton;
		}

		internal void SetNextKeyView(NSView aView)
		{
			// The tab order runs popup, then text field, then the given view.
			m_aPopUpButton.NextKeyView = m_aTextField;
			m_aTextField.NextKeyView = aView;
		}

		#endregion

		#region Events

		public event EventHandler PrefixItemSelected;
		public event EventHandler LostFocus;
		public event EventHandler Changed;

		/// <summary>
		/// Each handler re-raises its event with this view as the sender and empty arguments, so
		/// subscribers never see the inner control.
		/// </summary>
		private void PopUpButton_SelectionMade(object sender, EventArgs e)
		{
			if (PrefixItemSelected != null)
			{
				PrefixItemSelected(this, EventArgs.Empty);
			}
		}

		private void TextField_Changed(object sender, EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		private void TextField_LostFocus(object sender, EventArgs e)
		{
			if (LostFocus != null)
			{
				LostFocus(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
