namespace Galvira.Forms
{
using System;

/// <summary>
/// Base class of the calculator pad component.
/// </summary>
public abstract class FormCalcPadComponent : FormComponentImpl
{
	public event EventHandler PrefixChoicesChanged;
	public event EventHandler HintChanged;
	public event EventHandler PrefixChoiceChanged;
	public event EventHandler AmountChanged;
	public event EventHandler CurrencySymbolChanged;
	public event EventHandler NonZeroChanged;
	public event EventHandler BalanceChanged;
	public event EventHandler DecimalsChanged;
	public event EventHandler BigChanged;
	
	int m_nMinDecimals = 2;
	int m_nMaxDecimals = 2;
	string m_sPrefixChoice;
	string[] m_vsPrefixChoices;
	decimal m_nAmount;
	string m_sCurrencySymbol = null;
	bool m_fNonZero = false;
	string m_sBalance = null;
	bool m_fBig = false;
	string m_sHint;

	/// <summary>
	/// Debit/Credit strings are resolved once, in the UI culture active when the class is first
	/// used. Debit compares against this exact instance, so PrefixChoices should contain these same
	/// strings.
	/// </summary>
	static string g_sDebitString = Txt.Get("FormCalcPadComponent_Debit");
	static string g_sCreditString = Txt.Get("FormCalcPadComponent_Credit");
	static string[] g_vsDebitCreditStrings = new string[] { g_sDebitString, g_sCreditString };
	public static string[] DebitCreditStrings { get { return g_vsDebitCreditStrings; } }

	/// <summary>True when the prefix choices are the debit/credit pair (AddDebitCreditCalcPadComponent).</summary>
	public bool IsDebitCredit { get { return m_vsPrefixChoices == g_vsDebitCreditStrings; } }

	public FormCalcPadComponent(FormPanelImpl aPanel) : base(aPanel)
	{
	}

	/// <summary>
	/// This member provides a more comfortable interface for the widespread
	/// case that only the two choices, "Debit" and "Credit", are used.
	/// It is a shorthand for PrefixChoice being the localized debit string.
	/// </summary>
	public bool Debit
	{
		get
		{
			// Any prefix choice other than the debit string counts as credit, including null.
			return PrefixChoice == g_sDebitString;
		}
		set
		{
			PrefixChoice = value ? g_sDebitString : g_sCreditString;
		}
	}

	/// <summary>
	/// Gets the possible prefix choices one of which can be selected
	/// via <see cref="PrefixChoice"/>.
	/// </summary>
	public string[] PrefixChoices
	{
		get
		{
			return m_vsPrefixChoices;
		}
		set
		{
			if (value != m_vsPrefixChoices)
			{
				m_vsPrefixChoices = value;
				OnPrefixChoicesChanged();
			}
		}
	}

	/// <summary>
	/// Gets or sets the selected prefix choice string.
	/// Optionally, this string may be localized.
	/// </summary>
	public string PrefixChoice
	{
		get
		{
			return m_sPrefixChoice;
		}
		set
		{
			if (value != m_sPrefixChoice)
			{
				m_sPrefixChoice = value;
				OnPrefixChoiceChanged();
				// Value changes notify the form, while display-only properties below only ask the
				// form to revalidate.
				Form.FormComponentValueChanged(this);
			}
		}
	}

	/// <summary>
	/// Gets or sets the selected prefix choice's index
	/// among the available prefix choices (<see cref="PrefixChoices"/>).
	/// Setting an index out of range clears the <see cref="PrefixChoice"/>.
	/// </summary>
	public int PrefixChoiceIndex
	{
		get
		{
			return	FindPrefixChoice(PrefixChoice);
		}
		set
		{
			// With no choices set, assigning an index does nothing at all.
			if (m_vsPrefixChoices != null)
			{
				string s = null;
				if (value >= 0 && value < m_vsPrefixChoices.Length)
				{
					s = m_vsPrefixChoices[value];
				}
				PrefixChoice = s;
			}
		}
	}

	/// <summary>
	/// Gets or sets the absolute value of the current monetary amount.
	/// Unlike <see cref="Value"/>, this property is always
	/// positive.
	/// </summary>
	public decimal Amount
	{
		get
		{
			return m_nAmount;
		}
		set
		{
			if (value != m_nAmount)
			{
				m_nAmount = value;
				OnAmountChanged();
				Form.FormComponentValueChanged(this);
			}
		}
	}

	/// <summary>
	/// Gets or sets the positive or negative value of the current monetary amount.
	/// </summary>
	public decimal Value
	{
		get
		{
			decimal nResult = Amount;
			// Debit amounts are negative and everything else is positive. Value = -5 sets Debit
			// and Amount = 5.
			if (!Debit)
			{
				return nResult;
			}
			return -nResult;
		}
		set
		{
			if (value < 0)
			{
				// Debit is set before Amount, so handlers of the amount change already see the new
				// sign.
				Debit = true;
				Amount = -value;
			}
			else
			{
				Debit = false;
				Amount = value;
			}
		}
	}

	/// <summary>
	/// Gets or sets the currency symbol of the amount component.
	/// </summary>
	public string CurrencySymbol
	{
		get
		{
			return m_sCurrencySymbol;
		}
		set
		{
			if (value != m_sCurrencySymbol)
			{
				m_sCurrencySymbol = value;
				OnCurrencySymbolChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets whether the amount component must be non-zero (<see cref="Amount"/> != 0).
	/// If so, the component requires a non-zero positive value to be entered.
	/// </summary>
	public bool NonZero
	{
		get
		{
			return m_fNonZero;
		}
		set
		{
			if (value != m_fNonZero)
			{
				m_fNonZero = value;
				OnNonZeroChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets the balance text of the component.
	/// </summary>
	public string Balance
	{
		get
		{
			return m_sBalance;
		}
		set
		{
			if (value != m_sBalance)
			{
				m_sBalance = value;
				OnBalanceChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets the maximum amount of decimals, or sets both the minimum and
	/// maximum amount of decimals to the same value.
	/// </summary>
	public int Decimals
	{
		get
		{
			return m_nMaxDecimals;
		}
		set
		{
			// Fires even when only the minimum differs, so that Min and Max are both brought to
			// the new value.
			if (value != m_nMinDecimals || value != m_nMaxDecimals)
			{
				m_nMinDecimals = m_nMaxDecimals = value;
				OnDecimalsChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets the minimum amount of decimals allowed and displayed.
	/// To retain platform compatibility, values with more than 2 decimals are not recommended
	/// </summary>
	public int MinDecimals
	{
		get
		{
			return m_nMinDecimals;
		}
		set
		{
			if (value != m_nMinDecimals)
			{
				m_nMinDecimals = value;
				OnDecimalsChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets the maximum amount of decimals allowed and displayed.
	/// To retain platform compatibility, values with more than 2 decimals are not recommended
	/// </summary>
	public int MaxDecimals
	{
		get
		{
			return m_nMaxDecimals;
		}
		set
		{
			if (value != m_nMaxDecimals)
			{
				m_nMaxDecimals = value;
				OnDecimalsChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets whether the amount component draws larger or not.
	/// </summary>
	public bool Big
	{
		get
		{
			return m_fBig;
		}
		set
		{
			if (value != m_fBig)
			{
				m_fBig = value;
				OnBigChanged();
				Form.FormRevalidateComponents();
			}
		}
	}

	/// <summary>
	/// Gets or sets the hint text of the component.
	/// </summary>
	public string Hint
	{
		get
		{
			return m_sHint;
		}
		set
		{
			if (value != m_sHint)
			{
				m_sHint = value;
				OnHintChanged();
			}
		}
	}

	/// <summary>
	/// Find index of prefix choice string.
	/// </summary>
	protected int FindPrefixChoice(string sPrefixChoice)
	{
		if (m_vsPrefixChoices == null)
		{
			return -1;
		}
		return Array.IndexOf<string>(m_vsPrefixChoices, sPrefixChoice);
	}
	
	/// <summary>
	/// Convert string to amount.
	/// </summary>
	internal decimal ParseAmount(string sAmount)
	{
		decimal rresult = 0;
		if (!string.IsNullOrEmpty(sAmount))
		{
			rresult = FormAmount.Evaluate(sAmount, m_nMaxDecimals);
			// A negative expression result becomes 0; the parse-failure marker decimal.MinValue is
			// kept, so Validate rejects text that is no amount.
			if (rresult < 0 && rresult != decimal.MinValue)
			{
				rresult = 0;
			}
		}

		return rresult;
	}

	/// <summary>
	/// Format amount.
	/// </summary>
	public string FormatAmount(decimal nAmount)
	{
		return FormAmount.FormatAmount(nAmount, m_nMinDecimals, m_nMaxDecimals);
	}

	/// <summary>
	/// Return string of current amount and currency
	/// </summary>
	public string AmountString
	{
		get
		{
			string AmountString = FormatAmount(Amount);
			if (!string.IsNullOrEmpty(CurrencySymbol))
			{
				AmountString += "\u00A0" + CurrencySymbol;
			}
			return AmountString;
		}
	}

	/// <summary>
	/// Gets or sets the string representation of the amount.
	/// This property overrides the inherited <see cref="FormComponent.Text"/> property and
	/// has been sealed to prevent accidental override by panel code.
	/// </summary>
	public sealed override string Text
	{
		get
		{
			decimal amount = Amount;

			// Zero is shown as "0.00" only when the field is mandatory and zero is allowed.
			// Otherwise zero shows as empty, so the base mandatory check treats it as missing.
			if (amount > 0 || amount == 0 && Mandatory && !m_fNonZero)
			{
				return FormatAmount(amount);
			}
			else if (amount == 0)
			{
				return null;
			}
			else
			{
				return "-";
			}
		}

		set
		{
			Amount = ParseAmount(value);
		}
	}

	/// <summary>
	/// Validate input.
	/// </summary>
	public override bool Validate()
	{
		decimal n = Amount;
		if (n == decimal.MinValue)
		{
			ErrorText = Txt.Get("FormCalcPadComponent_InvalidAmount");
			return false;
		}
		else if (n == 0 && Mandatory && m_fNonZero)
		{
			ErrorText = Txt.Get("FormCalcPadComponent_InvalidZeroAmount");
			return false;
		}
		else if (n != 0 || Mandatory)
		{
			string sNumberError = FormAmount.ValidateAmount(n, m_fNonZero, m_nMaxDecimals);
			if (sNumberError != null)
			{
				ErrorText = sNumberError;
				return false;
			}
		}
		return base.Validate();
	}

	/// <summary>
	/// Callback for prefix choices change
	/// </summary>
	protected virtual void OnPrefixChoicesChanged()
	{
		if (PrefixChoicesChanged != null)
		{
			PrefixChoicesChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Callback for prefix choice change
	/// </summary>
	protected virtual void OnPrefixChoiceChanged()
	{
		if (PrefixChoiceChanged != null)
		{
			PrefixChoiceChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Callback for Amount value change.
	/// </summary>
	protected virtual void OnAmountChanged()
	{
		if (AmountChanged != null)
		{
			AmountChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Callback for currency symbol change.
	/// </summary>
	protected virtual void OnCurrencySymbolChanged()
	{
		if (CurrencySymbolChanged != null)
		{
			CurrencySymbolChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Callback for non-zero change.
	/// </summary>
	protected virtual void OnNonZeroChanged()
	{
		if (NonZeroChanged != null)
		{
			NonZeroChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Callback for balance change.
	/// </summary>
	protected virtual void OnBalanceChanged()
	{
		if (BalanceChanged != null)
		{
			BalanceChanged(this, EventArgs.Empty);
		}
	}

	protected virtual void OnDecimalsChanged()
	{
		if (DecimalsChanged != null)
		{
			DecimalsChanged(this, EventArgs.Empty);
		}
	}

	protected virtual void OnBigChanged()
	{
		if (BigChanged != null)
		{
			BigChanged(this, EventArgs.Empty);
		}
	}

	protected virtual void OnHintChanged()
	{
		if (HintChanged != null)
		{
			HintChanged(this, EventArgs.Empty);
		}
	}
}

} // namespace
