using System;
using System.Windows.Forms;

using Galvira.Telvolix;
using Galvira.Windows.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// This is an enhances text box for entering currency amounts.
	/// </summary>
	public class AmountTextBox : TextBox
	{
		//----------------------------------------
		#region Fields and Properties

		private bool m_fShowZero;
		public bool ShowZero { get { return m_fShowZero; } set { m_fShowZero = value; } }

		private int m_nDecimals = 2;
		public int Decimals { get { return m_nDecimals; } set { m_nDecimals = value; } }

		/// <summary>
		/// Gets or sets the currency amount entered in the text box.
		/// </summary>
		public decimal Amount
		{
			// Text that fails to parse yields decimal.MinValue, so callers reading Amount must
			// check for that sentinel rather than assume a valid number.
			get { return _ParseAmount(Text); }
			set { _SetAmount(value); }
		}

		/// <summary>
		/// Validates the amount entered in the text box.
		/// Returns null if the text box contains a non-negative amount.
		/// Otherwise returns a string describing the error.
		/// </summary>
		public string Validate()
		{
			decimal nAmount = _ParseAmount(Text);
			// The parser signals unreadable text with decimal.MinValue, which must be tested
			// before the sign check because it is also negative.
			if (nAmount == decimal.MinValue)
				return Txt.Get("AmountTextBox_AmountInvalid");
			if (nAmount < 0)
				return Txt.Get("AmountTextBox_AmountNegative");
			return null;
		}

		#endregion
		//----------------------------------------
		#region Text Box event overrides

		protected override bool IsInputKey(System.Windows.Forms.Keys nKey)
		{
			// Claiming Enter as an input key keeps the form from treating it as the accept button,
			// so OnKeyPress receives the '\r'.
			if (nKey == Keys.Enter)
				return true;
			return base.IsInputKey(nKey);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Update the text box contents when the user presses Enter
			base.OnKeyPress(e);
			if (e.Handled == false)
			{
				if (e.KeyChar == '\r')
				{
					_UpdateTextBox();

					// Reformatting replaces the text, so the caret is moved back to the end.
					SelectionStart = TextLength;

					// Marking Enter handled suppresses the beep for an unhandled Enter in a
					// single-line box.
					e.Handled = true;
				}
			}
		}

		protected override void OnReadOnlyChanged(EventArgs e)
		{
			// Update the text box contents when the ReadOnly property is changed to true
			_UpdateTextBox();
			base.OnReadOnlyChanged(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Update the text box contents when the control loses focus
			_UpdateTextBox();
			base.OnLostFocus(e);
		}

		private void _UpdateTextBox()
		{
			decimal nAmount = _ParseAmount(Text);
			// Only positive amounts are rewritten; zero, negative and unparsable text stay exactly
			// as typed so the user can correct them.
			if (nAmount > 0)
				_SetAmount(nAmount);
		}

		#endregion
		//----------------------------------------
		#region Private methods

		private void _SetAmount(decimal nAmount)
		{
			// Negative amounts are never shown; zero is shown only when ShowZero is set, otherwise
			// the box is cleared.
			if (nAmount < 0 || (nAmount == 0 && m_fShowZero == false))
				Text = null;
			else
				Text = _FormatAmount(nAmount);
		}

		private decimal _ParseAmount(string sAmount)
		{
			return Galvira.FinModel.Amount.Evaluate(sAmount);
		}

		private string _FormatAmount(decimal nAmount)
		{
			return Model.FormatAmount(nAmount, m_nDecimals);
		}

		#endregion
	}
}
