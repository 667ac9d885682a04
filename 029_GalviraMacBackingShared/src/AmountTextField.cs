/*
 * Text field for non-negative decimal amounts: parsing and formatting go through ModelAmount, and
 * the text is reformatted when editing ends. The placeholder shows zero with the current Decimals
 * count. Amount parses the live text on every read, and a negative amount, or a zero amount when
 * ShowZero is off, shows as empty text.
 */
using System;

using AppKit;
using CoreGraphics;

using Galvira.Forms.Elements;
using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	public class AmountTextField : TextField
	{
		private bool m_fShowZero = false;
		private int m_nDecimals = 2;

		public AmountTextField() : base()
		{
			init();
		}

		public AmountTextField(CGRect aFrame) : base(aFrame)
		{
			init();
		}

		private void init()
		{
			EditingEnded += OnLostFocus;

			// With the default 2 decimals the "N2" format gives zero with two decimal places, for
			// example "0.00" in an English culture.
			Cell.SetPlaceHolderColorText(new decimal(0).ToString("N" + m_nDecimals.ToString()));
		}

		public bool ShowZero
		{
			get { return m_fShowZero; }
			set { m_fShowZero = value; }
		}

		public int Decimals
		{
			get { return m_nDecimals; }
			// A new Decimals value updates the placeholder at once, but the visible text keeps its
			// old format until it is set or reformatted again.
			set { m_nDecimals = value; Cell.SetPlaceHolderColorText(new decimal(0).ToString("N" + m_nDecimals.ToString())); }
		}

		public decimal Amount
		{
			get { return _ParseAmount(StringValue); }
			set { _SetAmount(value); }
		}

		public string Validate()
		{
			decimal nAmount = _ParseAmount(StringValue);
			// decimal.MinValue is how a failed parse is reported here, so it is checked before the
			// sign.
			if (nAmount == decimal.MinValue)
			{
				return Txt.Get("AmountTextBox_AmountInvalid");
			}

			if (nAmount < 0)
			{
				return Txt.Get("AmountTextBox_AmountNegative");
			}

			return null;
		}

		protected void OnLostFocus(object sSender, EventArgs e)
		{
			_UpdateTextBox();
		}

		private void _UpdateTextBox(bool fForceSetAmount = false)
		{
			decimal nAmount = _ParseAmount(StringValue);
			// Only positive values are reformatted when focus is lost; zero, negative or
			// unparsable text stays as typed, so Validate can still report it.
			if ((nAmount > 0) | fForceSetAmount)
			{
				_SetAmount(nAmount);
			}
		}

		private void _SetAmount(decimal nAmount)
		{
			if (nAmount < 0 || (nAmount == 0 && !m_fShowZero))
			{
				StringValue = string.Empty;
				return;
			}

			StringValue = _FormatAmount(nAmount);
		}

		private decimal _ParseAmount(string sAmount)
		{
			return ModelAmount.ParseAmount(sAmount);
		}

		private string _FormatAmount(decimal nAmount)
		{
			return ModelAmount.FormatAmount(nAmount, m_nDecimals);
		}
	}
}
