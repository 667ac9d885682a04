using System;
using System.Text;
using Galvira.World;

namespace Galvira.FinModel
{
    /// <summary>
    /// Represents any object with a monetary amount.
    /// </summary>
	public abstract class MonetaryObject : ModelObject
	{
        public abstract decimal Amount { get; set; }
        public abstract string CurrencyCode { get; set; }

        protected MonetaryObject(Model aModel) : base(aModel) { }
        protected MonetaryObject(Model aModel, PersistBinData aBinData) : base(aModel, aBinData) { }

        /// <summary>
        /// The base type only holds credits. It always reads false, and setting it to true throws
        /// InvalidOperationException, so DecValue here is never negative.
        /// </summary>
        public virtual bool Debit
        {
            get
            {
                return false;
            }

            set
            {
                if (value) // do not allow setting to true
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Returns the monetary amount of this object as a decimal value. The amount will be negative when <see cref="Debit"/> is true.
        /// </summary>
        public virtual decimal DecValue
        {
            get
            {
                if (!Debit)
                {
                    return Amount;
                }
                else
                {
                    return -Amount;
                }
            }

            set
            {
                // A negative value sets Debit and stores the magnitude, so -12.50 gives Debit true
                // and Amount 12.50. Zero counts as a credit. On this base class Debit rejects
                // true, so a negative value throws here unless a subclass allows debits.
                bool bDebit = value < 0M;
                decimal amount = (bDebit ? -value : value);
                // BeginUpdate and EndUpdate group the sign and the magnitude into one update.
                BeginUpdate();
                Debit = bDebit;
                Amount = amount;
                EndUpdate();
            }
        }

        /// <summary>
        /// Returns the decimal amount of this monetary object in the model's default currency.
        /// </summary>
        public decimal DecValueInDefaultCurrency
        {
            get
            {
                return DecValueInCurrency(WorldInfo.DefaultCurrency.Code);
            }
        }

        /// <summary>
        /// Returns the decimal amount of this monetary object converted to the specified currency using the model's exchange rates.
        /// </summary>
        public decimal DecValueInCurrency(string sCurrencyCode)
        {
            // A matching code returns the signed value as it is, without looking up any exchange
            // rate.
            if (sCurrencyCode == CurrencyCode)
            {
                return DecValue;
            }
            return Model.ExchangeRates.Convert(CurrencyCode, sCurrencyCode, DecValue);
        }

        /// <summary>
        /// Returns a decimal value formatted as text and including a currency symbol.
        /// </summary>
        public string DecValueDisplayString
        {
            get
            {
                string sDisplayValue = null;
                // With no currency code there is no symbol, so the plain number is shown with the
                // two decimals that CurrencyDecimals gives for an empty code.
                if (!string.IsNullOrEmpty(CurrencyCode))
                {
                    sDisplayValue = ModelAmount.FormatCurrency(DecValue, CurrencyCode);
                }
                else
                {
                    sDisplayValue = ModelAmount.FormatAmount(DecValue, CurrencyDecimals);
                }
                return sDisplayValue;
            }
        }

        /// <summary>
        /// Returns a decimal value formatted as text and including a currency symbol.
        /// </summary>
        public string AmountDisplayString
        {
            get
            {
                // This uses the unsigned Amount, so a debit shows with no minus sign, unlike
                // DecValueDisplayString.
                return ModelAmount.FormatCurrency(Amount, CurrencyCode);
            }
        }

        /// <summary>
        /// Returns the default number of decimals for the CurrencyCode of this object.
        /// </summary>
        public virtual int CurrencyDecimals
        {
            get
            {
                string sCurrencyCode = CurrencyCode;
                if (string.IsNullOrEmpty(sCurrencyCode))
                {
                    return 2;
                }
                
                return WorldInfo.GetCurrencyDecimals(sCurrencyCode);
            }            
        }

        /// <summary>
        /// Returns the <see cref="WorldCurrencyInfo"/> corresponding to the <see cref="CurrencyCode"/> of this object, or the model's default curency if no currency code is available.
        /// </summary>
        public WorldCurrencyInfo Currency
        {
            get
            {
                // An unknown or empty code falls back to the default currency. The CurrencyIcon
                // and CurrencySymbol columns give null in that case instead.
                return WorldInfo.FindCurrency(CurrencyCode) ?? WorldInfo.DefaultCurrency;
            }
        }

        internal override string FormatAmount(decimal nAmount)
        {
            return ModelAmount.FormatAmount(nAmount, CurrencyDecimals);
        }

        #region ModelObject methods

        public override object GetTableValue(string sColumnTag)
        {
            object value = null;

            switch (sColumnTag)
            {
                case "Amount":
                // The raw value is the unsigned Amount. FormatTableValue shows this column as the
                // signed, symbol-bearing display string.
                case "CurrencyAndAmount":
                    value = Amount;
                    break;

                // Exactly one of CreditAmount and DebitAmount is non-null, so the other column
                // shows as empty text.
                case "CreditAmount":
                    value = (Debit ? null : (object)Amount);
                    break;

                case "DebitAmount":
                    value = (Debit ? (object)Amount : null);
                    break;

                case "Value":
                    value = DecValue;
                    break;

                case "CurrencyCode":
                    value = CurrencyCode;
                    break;

                case "CurrencyIcon":
                    {
                        WorldCurrencyInfo ci = Galvira.World.WorldInfo.FindCurrency(CurrencyCode);
                        value = (ci != null ? ci.IconName : null);
                    }
                    break;

                case "CurrencyName":
                    value = Galvira.World.WorldInfo.GetCurrencyName(CurrencyCode);
                    break;

                case "CurrencySymbol":
                    {
                        WorldCurrencyInfo ci = Galvira.World.WorldInfo.FindCurrency(CurrencyCode);
                        value = (ci != null ? ci.Symbol: null);
                    }
                    break;

                default:
                    value = base.GetTableValue(sColumnTag);
                    break;
            }

            return value;
        }

        public override string FormatTableValue(TableColumnInfo tci, object aValue)
        {
            string sValue = string.Empty;

            if (aValue != null)
            {
                // The cell value is ignored here, and the object's own signed value is formatted
                // instead.
                if (tci.Tag == "CurrencyAndAmount")
                {
                    sValue = DecValueDisplayString;
                }
                else
                {
                    sValue = base.FormatTableValue(tci, aValue);
                }
            }

            return sValue;
        }

        public override string ToString()
        {
            return base.ToString() + " " + DecValueDisplayString;
        }

        #endregion
    }

}
