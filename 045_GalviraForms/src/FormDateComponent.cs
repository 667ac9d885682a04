/*
 * Holds a single date, an allowed min/max range and a hint, and exposes the date as text in
 * invariant yyyy-MM-dd form. DateTime.MinValue is the empty marker everywhere. Text reads it as
 * null, SetSafeDate does not clamp it, and Validate skips the range checks for it. Changing the
 * date raises DateChanged and then reports the new value to the owning form. Changing the range
 * raises DateRangeChanged and asks the form to revalidate, because the stored date itself is not
 * moved.
 */
using System;


namespace Galvira.Forms
{
	/// <summary>
	/// Base class for FormDateComponent.
	/// </summary>
	public abstract class FormDateComponent : FormComponentImpl
	{
		/// <summary>
		/// MinValue here means no date has been entered, not a real date.
		/// </summary>
		private System.DateTime m_tDate = System.DateTime.MinValue;
		/// <summary>
		/// The bounds start at the full DateTime span, so no date fails the range check until
		/// SetDateRange narrows it.
		/// </summary>
		private System.DateTime m_tMinDate = System.DateTime.MinValue;
		private System.DateTime m_tMaxDate = System.DateTime.MaxValue;
		private FormDateElement m_nDateElement;
		private string m_sHint;

		public event EventHandler DateChanged;
		public event EventHandler DateRangeChanged;
		public event EventHandler HintChanged;
		public event EventHandler DateElementChanged;

		public FormDateComponent(FormPanelImpl aPanel)
			: base(aPanel)
		{
		}

		// Properties
		public System.DateTime Date
		{
			get
			{
				return m_tDate;
			}
			set
			{
				// Assigning the value already held raises no event and sends no form notification.
				if ( m_tDate != value )
				{
					m_tDate = value;
					// Listeners of DateChanged run before the form hears about the new value.
					OnDateChanged( EventArgs.Empty );
					Form.FormComponentValueChanged( this );
				}
			}
		}

		public void SetSafeDate( System.DateTime tDate )
		{
			// Don't try to set the date outside the allowed range. This would happen
			// for instance, if today is set beyond the max date for a trade.

			if ( tDate > System.DateTime.MinValue )
			{
				// Clamping only applies to a real date, so MinValue passes through and can still
				// clear the field. Min is tested before max, so if a caller sets min above max,
				// any date below min becomes min and then, being above max, ends up as max.
				if ( tDate < m_tMinDate )
				{
					tDate = m_tMinDate;
				}

				if ( tDate > m_tMaxDate )
				{
					tDate = m_tMaxDate;
				}
			}

			// Going through Date means events fire only when the clamped result differs from the
			// stored date.
			Date = tDate;
		}

		/// <summary>
		/// The date element (year, month, or day) that this component displays and edits
		/// (for non-SwitchingDate components).
		/// </summary>
		public FormDateElement FormDateElement
		{
			get
			{
				return m_nDateElement;
			}
			set
			{
				if ( m_nDateElement != value )
				{
					m_nDateElement = value;
					OnDateElementChanged( EventArgs.Empty );
				}
			}
		}

		public System.DateTime MinDate
		{
			get
			{
				return m_tMinDate;
			}
		}

		public System.DateTime MaxDate
		{
			get
			{
				return m_tMaxDate;
			}
		}

		public void SetDateRange( System.DateTime tMinDate, System.DateTime tMaxDate )
		{
			// Update date range
			if ( tMinDate != m_tMinDate || tMaxDate != m_tMaxDate )
			{
				// The bounds are stored as given and the current date is left alone. A date now
				// outside the range stays, and the revalidation below then reports it through
				// Validate.
				m_tMinDate = tMinDate;
				m_tMaxDate = tMaxDate;
				OnDateRangeChanged( EventArgs.Empty );
				Form.FormRevalidateComponents();
			}
		}

		/// <summary>
		/// String to display when control has no value.
		/// </summary>
		public string Hint
		{
			get
			{
				return m_sHint;
			}
			set
			{
				if ( value != m_sHint )
				{
					m_sHint = value;
					OnHintChanged( EventArgs.Empty );
				}
			}
		}

		public sealed override string Text
		{
			get
			{
				System.DateTime tDate = this.Date;

				// An empty date reads as null rather than a formatted MinValue.
				if ( tDate != System.DateTime.MinValue )
				{
					return _FormatDate( tDate );
				}

				return null;
			}
			set
			{
				// Null or empty text clears the date back to MinValue.
				if ( string.IsNullOrEmpty( value ) )
				{
					this.Date = System.DateTime.MinValue;
				}
				else
				{
					// Text that _ParseDate cannot read comes back as MinValue, so bad input clears
					// the date rather than throwing.
					this.Date = _ParseDate( value );
				}
			}
		}

		// Methods
		public override bool Validate()
		{
			if ( !base.Validate() )
			{
				return false;
			}

			System.DateTime tDate = this.Date;

			// An empty date is never range-checked, so an unset field passes this part of
			// validation.
			if ( tDate != System.DateTime.MinValue )
			{
				if ( tDate < m_tMinDate )
				{
					// The message key is formatted with the violated bound, so the user sees the
					// limit itself.
					ErrorText = Txt.Format( "FormDateComponent_ValidationFailMinDate", m_tMinDate );
					return false;
				}

				if ( tDate > m_tMaxDate )
				{
					ErrorText = Txt.Format( "FormDateComponent_ValidationFailMaxDate", m_tMaxDate );
					return false;
				}
			}

			return true;
		}

		protected virtual void OnDateChanged( EventArgs e )
		{
			if ( DateChanged != null )
			{
				DateChanged( this, e );
			}
		}

		protected virtual void OnDateElementChanged( EventArgs e )
		{
			if ( DateElementChanged != null )
			{
				DateElementChanged( this, e );
			}
		}

		protected virtual void OnDateRangeChanged( EventArgs e )
		{
			if ( DateRangeChanged != null )
			{
				DateRangeChanged( this, e );
			}
		}

		protected virtual void OnHintChanged( EventArgs e )
		{
			if ( HintChanged != null )
			{
				HintChanged( this, e );
			}
		}

		// Static methods
		// Date is stored as Short Date only
		private static System.DateTime _ParseDate( string sValue )
		{
			System.DateTime tDate = System.DateTime.MinValue;

			// Only the first ten characters are parsed, so a trailing time part is dropped. A
			// string shorter than ten characters returns MinValue without parsing.
			if ( sValue != null && sValue.Length >= "2008-04-23".Length )
			{
				// On failure TryParseExact sets the out value to default(DateTime), which equals
				// MinValue, so a failed parse also yields the empty marker.
				System.DateTime.TryParseExact( sValue.Substring( 0, "2008-04-23".Length ), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out tDate );
			}

			return tDate;
		}

		// Format is: 2008-04-23
		private static string _FormatDate( System.DateTime tDate )
		{
			// Mirrors Text: the empty marker formats as null.
			if ( tDate == System.DateTime.MinValue )
			{
				return null;
			}

			return tDate.ToString( "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture );
		}
	}
}
