/*
 * Abstract form component holding a payment's header data: amount, currency, date, payee name and
 * text lines. Each property raises its own change event only when it is set to a different value.
 * ValueText and DateText build display strings from the stored fields, and Text exposes ValueText
 * read-only.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	public abstract class PaymtHeaderComponent: FormComponentImpl
	{
		public event EventHandler ValueChanged;
		public event EventHandler CurrencyChanged;
		public event EventHandler DateChanged;
		public event EventHandler PayeeNameChanged;
		public event EventHandler TextLinesChanged;

		private decimal    m_nValue;
		private string     m_sCurrency;
		/// <summary>
		/// Starts at today's date at midnight, so DateText shows the date without a time until a
		/// time of day is set.
		/// </summary>
		private DateTime   m_tDate = DateTime.Today;
		private string     m_sPayeeName;
		private string[]   m_sTextLines;

		protected PaymtHeaderComponent(FormPanelImpl aPanel):
			base(aPanel)
		{}

		/// <summary>
		/// The setter discards assignments, so form code writing Text cannot change the amount;
		/// Value must be used instead.
		/// </summary>
		public sealed override string Text
		{
			get { return ValueText; }
			set {}
		}

		public decimal Value
		{
			get
			{
				return m_nValue;
			}

			set
			{
				if (value != m_nValue)
				{
					m_nValue = value;

					OnValueChanged(EventArgs.Empty);
				}
			}
		}

		public string Currency
		{
			get
			{
				return m_sCurrency;
			}

			set
			{
				if (value != m_sCurrency)
				{
					m_sCurrency = value;

					OnCurrencyChanged(EventArgs.Empty);
				}
			}
		}

		public string ValueText
		{
			get
			{
				// Example: 12.5 gets a "+" before the text from ModelAmount.FormatCurrency, while
				// zero and negative amounts keep that text unchanged.
				string sValue = ModelAmount.FormatCurrency(m_nValue, m_sCurrency);

				if (m_nValue > 0)
				{
					sValue = "+" + sValue;
				}

				return sValue;
			}
		}

		public DateTime Date
		{
			get
			{
				return m_tDate;
			}

			set
			{
				if (value != m_tDate)
				{
					m_tDate = value;

					OnDateChanged(EventArgs.Empty);
				}
			}
		}

		public string DateText
		{
			get
			{
				string sDate = null;

				// DateTime.MinValue counts as "no date" and yields the localized no-date text.
				if (m_tDate > DateTime.MinValue)
				{
					sDate = Model.FormatDate(m_tDate);

					// A time other than midnight is appended after a comma, followed by a
					// localized suffix; a date at exactly midnight shows the date alone.
					if (m_tDate.TimeOfDay != TimeSpan.Zero)
					{
						sDate += ", " + m_tDate.ToShortTimeString() + " " + Txt.Get("PaymtHeaderComponent_Time");
					}
				}
				else
				{
					sDate = Txt.Get("PaymtHeaderComponent_NoDate");
				}

				return sDate;
			}
		}

		public string PayeeName
		{
			get
			{
				return m_sPayeeName;
			}

			set
			{
				if (value != m_sPayeeName)
				{
					m_sPayeeName = value;

					OnPayeeNameChanged(EventArgs.Empty);
				}
			}
		}

		public string[] TextLines
		{
			get
			{
				return m_sTextLines;
			}

			set
			{
				// Compares array references, not contents. Assigning a new array with the same
				// lines raises TextLinesChanged, while editing the current array in place raises
				// nothing.
				if (value != m_sTextLines)
				{
					m_sTextLines = value;

					OnTextLinesChanged(EventArgs.Empty);
				}
			}
		}

		// --- Protected


		// -----------------------------------------------------------------------------
		// /OnValueChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnValueChanged(EventArgs e)
		{
			// An override that does not call the base method stops the event from reaching
			// subscribers.
			if (ValueChanged != null)
			{
				ValueChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnCurrencyChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnCurrencyChanged(EventArgs e)
		{
			if (CurrencyChanged != null)
			{
				CurrencyChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnDateChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnDateChanged(EventArgs e)
		{
			if (DateChanged != null)
			{
				DateChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnPayeeNameChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnPayeeNameChanged(EventArgs e)
		{
			if (PayeeNameChanged != null)
			{
				PayeeNameChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnTextLinesChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnTextLinesChanged(EventArgs e)
		{
			if (TextLinesChanged != null)
			{
				TextLinesChanged(this, e);
			}
		}
	}
}
