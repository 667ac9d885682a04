/*
 * Shows a calculator-style amount pad in an alert dialog and writes the typed text back to a
 * FormCalcPadComponentImpl when OK is pressed. ShowCalcPad inflates the layout, fills in the
 * currency, balance and initial amount from the component, wires the on-screen buttons and
 * hardware keys, then shows the dialog. Both input paths funnel into _EnterChar, _EnterOperator,
 * _Backspace and _Equals, which edit the amount text directly. A result-state flag marks text that
 * came from the component or from evaluation, so the next digit replaces it rather than appending.
 * Parsing and formatting are left to the component.
 */
using System;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX;
using AndroidX.AppCompat.App;
using Android.Webkit;
using AndroidX.Fragment.App;

using Galvira.BotUtil;
using Galvira.Base;
using Galvira.Android;

namespace Galvira.Forms
{
	// ************************************************************************************************
	///	<summary>
	///	FormCalcPadDialog
	///	</summary>
	internal class FormCalcPadDialog
	{
		// ================================================================================================
		AlertDialog m_aDialog;

		FormCalcPadComponentImpl m_aCalcPadComp;
		TextView m_aAmountTextView;
		/// <summary>
		/// True while the shown text is a result, meaning the initial amount or the last
		/// evaluation. While it is true, the next digit replaces the text and backspace clears it
		/// whole, but an operator appends to it.
		/// </summary>
		bool m_fResultState;

		// ================================================================================================
		public void ShowCalcPad(FragmentActivity aActivity, FormCalcPadComponentImpl aCalcPadComp)
		{
			m_aCalcPadComp = aCalcPadComp;

			// create view from layout
			View aView = aActivity.LayoutInflater.Inflate(Resource.Layout.calcpad, null);

			TextView aCurrencyText = (TextView)aView.FindViewById(Resource.Id.calcpad_currency);
			aCurrencyText.Text = m_aCalcPadComp.CurrencySymbol;

			TextView aBalanceText = (TextView)aView.FindViewById(Resource.Id.calcpad_balance);
			string sBalanceText = m_aCalcPadComp.Balance;
			aBalanceText.Text = sBalanceText;
			aBalanceText.Visibility = sBalanceText != null ? ViewStates.Visible : ViewStates.Gone;

			m_aAmountTextView = (TextView)aView.FindViewById(Resource.Id.calcpad_amount);
			// The formatted-zero hint shows whenever the amount text is empty, which _SetAmount
			// produces for amounts of zero or less.
			m_aAmountTextView.Hint = m_aCalcPadComp.FormatAmount(0);
			_SetAmount(m_aCalcPadComp.Amount);

			m_fResultState = true;

			_SetupButton(aView, Resource.Id.calcpad_num0);
			_SetupButton(aView, Resource.Id.calcpad_num1);
			_SetupButton(aView, Resource.Id.calcpad_num2);
			_SetupButton(aView, Resource.Id.calcpad_num3);
			_SetupButton(aView, Resource.Id.calcpad_num4);
			_SetupButton(aView, Resource.Id.calcpad_num5);
			_SetupButton(aView, Resource.Id.calcpad_num6);
			_SetupButton(aView, Resource.Id.calcpad_num7);
			_SetupButton(aView, Resource.Id.calcpad_num8);
			_SetupButton(aView, Resource.Id.calcpad_num9);
			_SetupButton(aView, Resource.Id.calcpad_percent);
			_SetupButton(aView, Resource.Id.calcpad_comma);

			Button aPlusButton = (Button)aView.FindViewById(Resource.Id.calcpad_plus);
			// Operators use their own handler so that they append even to a result. For example,
			// result 50 followed by + and 3 gives 50+3.
			aPlusButton.Click += OperatorButton_Click;

			Button aMinusButton = (Button)aView.FindViewById(Resource.Id.calcpad_minus);
			aMinusButton.Click += OperatorButton_Click;

			ImageButton aBackspaceButton = (ImageButton)aView.FindViewById(Resource.Id.calcpad_backspace);
			aBackspaceButton.Click += BackspaceButton_Click;

			Button aPlusMinusButton = (Button)aView.FindViewById(Resource.Id.calcpad_plusminus);
			if (aPlusMinusButton != null)
			{
				if (aCalcPadComp.IsCreditDebit)
				{
					aPlusMinusButton.Visibility = ViewStates.Invisible;
					aPlusMinusButton.Enabled = false;
				}
				else
				{
					// hide +/- button
					aPlusMinusButton.Visibility = ViewStates.Invisible;
					aPlusMinusButton.Enabled = false;
				}
			}

			Button aEqualsButton = (Button)aView.FindViewById(Resource.Id.calcpad_equals);
			aEqualsButton.Click += EqualsButton_Click;

			// create dialog
			AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(aActivity);
			aBuilder.SetView(aView);
			aBuilder.SetPositiveButton(global::Android.Resource.String.Ok, (_, e) =>
			{
				// The raw text is written back. An expression not yet evaluated with equals, such
				// as 12+3, therefore reaches the component unparsed.
				m_aCalcPadComp.Text = m_aAmountTextView.Text;
			});
			aBuilder.SetNegativeButton(global::Android.Resource.String.Cancel, (IDialogInterfaceOnClickListener)null);
			m_aDialog = aBuilder.Create();
			// Taps outside the dialog do not dismiss it, so it closes through OK, Cancel or the
			// Back key.
			m_aDialog.SetCanceledOnTouchOutside(false);

			// install event handlers after Create!
			m_aDialog.KeyPress += Dialog_KeyPress;
			m_aDialog.DismissEvent += Dialog_DismissEvent;

			m_aDialog.Show();
		}

		void _SetAmount(decimal nAmount)
		{
			// Amounts of zero or less clear the text so the hint shows; for example, a parsed -5
			// leaves an empty field.
			m_aAmountTextView.Text = nAmount <= 0 ? null : m_aCalcPadComp.FormatAmount(nAmount);
		}

		void _SetupButton(View aView, int nResID)
		{
			Button aButton = (Button)aView.FindViewById(nResID);
			aButton.Click += Button_Click;

			// replace comma with current separator
			if (nResID == Resource.Id.calcpad_comma)
			{
				// Button_Click enters a button's label, so relabeling this button makes a tap
				// insert whatever NumberDecimalSeparator holds.
				aButton.Text = FormAmount.NumberFormat.NumberDecimalSeparator;
			}
		}

		// ================================================================================================
		void Button_Click(object sender, EventArgs e)
		{
			Button aButton = (Button)sender;
			string sChar = aButton.Text;
			_EnterChar(sChar);
		}

		void OperatorButton_Click(object sender, EventArgs e)
		{
			Button aButton = (Button)sender;
			string sChar = aButton.Text;
			_EnterOperator(sChar);
		}

		void BackspaceButton_Click(object sender, EventArgs e)
		{
			_Backspace();
		}

		void EqualsButton_Click(object sender, EventArgs e)
		{
			_Equals();
		}

		// ================================================================================================
		// hardware keyboard
		void Dialog_KeyPress(object sender, DialogKeyEventArgs e)
		{
			// Only key-down events are acted on, so each press enters one character rather than
			// two.
			if (e.Event.Action == KeyEventActions.Up) return;

			// DIGIT
			int nDigit = (int)e.KeyCode - (int)Keycode.Num0;
			if (nDigit >= 0 && nDigit <= 9)
			{
				_EnterChar(nDigit.ToString());
				e.Handled = true;
				return;
			}
			nDigit = (int)e.KeyCode - (int)Keycode.Numpad0;
			if (nDigit >= 0 && nDigit <= 9)
			{
				_EnterChar(nDigit.ToString());
				e.Handled = true;
				return;
			}

			// OPERATOR
			switch (e.KeyCode)
			{
				case Keycode.Plus:
				case Keycode.NumpadAdd:
					_EnterOperator("+");
					e.Handled = true;
					break;

				case Keycode.Minus:
				case Keycode.NumpadSubtract:
					_EnterOperator("-");
					e.Handled = true;
					break;

				case Keycode.P:
					_EnterChar("%");
					e.Handled = true;
					break;
			}

			// SPECIAL
			switch (e.KeyCode)
			{
				case Keycode.NumpadEnter:
				case Keycode.Enter:
				case Keycode.Equals:
				case Keycode.NumpadEquals:
					_Equals();
					e.Handled = true;
					break;

				case Keycode.Period:
					_EnterChar(FormAmount.NumberFormat.NumberDecimalSeparator);
					e.Handled = true;
					break;

				// These keys enter a literal comma, whereas Period enters the culture's decimal
				// separator.
				case Keycode.Comma:
				case Keycode.NumpadComma:
				case Keycode.NumpadDot:
					_EnterChar(",");
					e.Handled = true;
					break;

				case Keycode.Del:
					_Backspace();
					e.Handled = true;
					break;

				case Keycode.Back:
					// The null check covers a dialog that was already dismissed, whose dismiss
					// handler cleared the field.
					if (m_aDialog != null)
					{
						m_aDialog.Dismiss();
					}
					e.Handled = true;
					break;
			}
		}

		void Dialog_DismissEvent(object sender, EventArgs e)
		{
			// Clearing the field makes a later Back key press skip Dismiss on a closed dialog.
			m_aDialog = null;
		}

		// ================================================================================================
		void _EnterChar(string sChar)
		{
			// In result state the first character replaces the shown result; for example, result
			// 50 followed by 7 gives 7 rather than 507.
			if (m_fResultState)
			{
				m_aAmountTextView.Text = sChar;
				m_fResultState = false;
			}
			else
			{
				string sText = m_aAmountTextView.Text;
				m_aAmountTextView.Text = sText + sChar;
			}
		}

		void _EnterOperator(string sChar)
		{
			string sText = m_aAmountTextView.Text;
			m_aAmountTextView.Text = sText + sChar;

			m_fResultState = false;
		}

		void _Backspace()
		{
			if (m_fResultState)
			{
				m_aAmountTextView.Text = null;
				m_fResultState = false;
			}
			else
			{
				string sText = m_aAmountTextView.Text;
				// Null or empty text is left as it is, so repeated backspace stops at an empty
				// field.
				if (!string.IsNullOrEmpty(sText))
				{
					m_aAmountTextView.Text = sText.Substring(0, sText.Length - 1);
				}
			}
		}

		void _Equals()
		{
			// The component parses the text into an amount. The amount is reformatted and becomes
			// a new result, so the next digit starts fresh.
			_SetAmount(m_aCalcPadComp.ParseAmount(m_aAmountTextView.Text));
			m_fResultState = true;
		}

	}
}
