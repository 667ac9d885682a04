/*
 * Base form text field for card numbers. Input is reduced to ASCII digits, shown in
 * space-separated groups of four, and checked by the base validation before the card-number check.
 * TextInput keeps the cursor after the same digit once the spaces are inserted.
 */
using System;
using System.Text;

using Galvira.Forms;
using Galvira.Swift;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public abstract class CreditCardNoComponent: FormTextBaseComponent
	{
		protected CreditCardNoComponent(FormPanelImpl aParentFormPanel): base(aParentFormPanel)
		{
			MinLength = 12;
			MaxLength = 16;
		}

		public override string TrimText(string sText)
		{
			if (String.IsNullOrEmpty(sText))
			{
				return sText;
			}

			StringBuilder aBuilder = new StringBuilder();

			foreach (char c in sText)
			{
				if ((c >= '0') && (c <= '9'))
				{
					aBuilder.Append(c);
				}
			}

			return aBuilder.ToString();
		}

		public override string FormatText(string sText)
		{
			return FormatCreditCardNo(sText);
		}

		public override string TextInput(string sText, ref int nCursorPosition)
		{

			// Figure out sequence numbers

			int nSequence = 0;

			// Counts only the digits left of the cursor, so spaces typed there are ignored.
			// nCursorPosition must not exceed sText.Length.
			for (int i = 0; i < nCursorPosition; i++)
			{
				char c = sText[i];

				if ((c >= '0') && (c <= '9'))
				{
					nSequence++;
				}
			}

			// Skip spaces

			nSequence = nSequence + (nSequence - 1) / 4;

			//         11 111112222 2222333 3
			// 012345678 901234567 890123456 7

			// Format

			string sFormatted = base.TextInput(sText, ref nCursorPosition);

			// Adjust cursor

			if (nSequence > sFormatted.Length)
			{
				nSequence = sFormatted.Length;
			}

			// One space precedes each full group of four before the cursor. For example, 5 digits
			// give 5 + 4/4 = 6 (after "1234 5"), 4 digits give 4 + 3/4 = 4, and 0 digits give 0 +
			// (-1)/4 = 0, because integer division truncates toward zero.
			nCursorPosition = nSequence;

			return sFormatted;
		}

		public override bool Validate()
		{
			if (!base.Validate())
			{
				return false;
			}

			// Check credit card no (luhn check)

			string sText = Text;

			// Empty text skips the card-number check and passes unless the base validation
			// rejected it.
			if (!String.IsNullOrEmpty(sText) && !SwiftUtil.IsValidCreditCardNo(sText))
			{
				ErrorText = Txt.Get("CreditCardNoComponent_InvalidCreditCardNo");

				return false;
			}

			return true;
		}

		protected string FormatCreditCardNo(string sCreditCardNo)
		{
			sCreditCardNo = TrimText(sCreditCardNo);

			if (sCreditCardNo != null)
			{
				StringBuilder aBuilder = new StringBuilder();

				// Example: 13 digits become "1234 5678 9012 3", with a short final group.
				for (int i = 0; i < sCreditCardNo.Length; i = i + 4)
				{
					if (aBuilder.Length > 0)
					{
						aBuilder.Append(' ');
					}

					int nLength = Math.Min(4, sCreditCardNo.Length - i);

					aBuilder.Append(sCreditCardNo, i, nLength);
				}

				sCreditCardNo = aBuilder.ToString();
			}

			return sCreditCardNo;
		}
	}
}
