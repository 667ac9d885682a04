/*
 * Keeps a non-negative decimal amount as the component's text, converting both ways through
 * FormAmount with the current number of decimals. The Amount setter clamps negatives to zero and
 * decides whether a zero is written or left blank, depending on Mandatory and NonZero. Changing
 * NonZero, Decimals or Mandatory, and losing focus, rewrite the text through _ReformatAmount so it
 * matches the current settings.
 */
using System;
using Galvira.AppBase;


namespace Galvira.Forms
{
	/// <summary>
	/// Base class for editable text amount (e.g. currency) component.
	/// </summary>
	public abstract class FormDecimalComponent : FormTextBaseComponent
	{
		private bool m_fNonZero;
		private int m_nDecimals;

		public event EventHandler NonZeroChanged;
		public event EventHandler DecimalsChanged;

		public FormDecimalComponent( FormPanelImpl aPanel )
			: base( aPanel )
		{
		}

		// Properties
		public decimal Amount
		{
			get
			{
				string sValue = Text;

				// Missing text reads as zero, so an empty field and a typed zero give the same
				// Amount.
				if ( sValue == null )
				{
					return 0m;
				}

				return FormAmount.Evaluate( sValue, m_nDecimals );
			}
			set
			{
				decimal mdAmount = value;

				// Negative input is stored as zero.
				if ( mdAmount < 0m )
				{
					mdAmount = 0m;
				}

				string sValue = null;

				// A zero is written out only when the field is mandatory and zero is allowed. For
				// example, with Mandatory true and NonZero false, 0 shows as a formatted zero, but
				// with NonZero true the text becomes null and the field is left empty.
				if ( mdAmount > 0m || ( mdAmount == 0m && Mandatory && !m_fNonZero ) )
				{
					sValue = FormAmount.FormatAmount( mdAmount, m_nDecimals, 8 );
				}

				Text = sValue;
			}
		}

		public bool NonZero
		{
			get
			{
				return m_fNonZero;
			}
			set
			{
				if ( value != m_fNonZero )
				{
					m_fNonZero = value;
					// The text is reformatted before the event and revalidation, so both see text
					// that already fits the new setting.
					_ReformatAmount();
					OnNonZeroChanged();
					Form.FormRevalidateComponents();
				}
			}
		}

		public int Decimals
		{
			get
			{
				return m_nDecimals;
			}
			set
			{
				if ( value != m_nDecimals )
				{
					m_nDecimals = value;
					_ReformatAmount();
					OnDecimalsChanged();
					Form.FormRevalidateComponents();
				}
			}
		}	

		// Methods
		public override bool Validate()
		{
			// Empty text only gets the base checks; the amount rules apply only once something is
			// entered.
			if ( string.IsNullOrEmpty( Text ) )
			{
				return base.Validate();
			}

			string sError = FormAmount.ValidateAmount( Amount, m_fNonZero, m_nDecimals );

			if ( sError != null )
			{
				ErrorText = sError;
				return false;
			}

			return true;
		}

		protected override void OnMandatoryChanged( EventArgs e )
		{
			// The reformat runs before the base handler so later handlers see text already
			// matching the new Mandatory state.
			_ReformatAmount();
			base.OnMandatoryChanged( e );
		}

		protected override void OnLostFocus( EventArgs e )
		{
			_ReformatAmount();
			base.OnLostFocus( e );
		}

		protected virtual void OnNonZeroChanged()
		{
			if ( NonZeroChanged != null )
			{
				NonZeroChanged( this, EventArgs.Empty );
			}
		}

		protected virtual void OnDecimalsChanged()
		{
			if ( DecimalsChanged != null )
			{
				DecimalsChanged( this, EventArgs.Empty );
			}
		}

		private void _ReformatAmount()
		{
			// Reads the amount from the current text and writes it back through the Amount setter.
			// This re-renders it with the current decimals and zero rules.
			decimal mdAmount = Amount;

			if ( mdAmount != decimal.MinValue )
			{
				Amount = mdAmount;
			}
		}
	}
}
