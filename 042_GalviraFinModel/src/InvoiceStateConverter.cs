/*
 * Converts invoice states to localized text, to four-letter codes and back, and lists every state.
 * ToDisplayString and ToCode return null for values without a case. FromCode starts from Open, so
 * a null or unknown code reads as Open rather than failing. AllStates builds a new array on each
 * call, so callers may change their copy.
 */
using System;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    public static class InvoiceStateConverter
    {
        #region Public consts
        /// <summary>
        /// Public so that other code can compare against the codes; InvoiceStateCode uses them
        /// through ToCode and FromCode.
        /// </summary>
        public const string CODE_OPEN                           = "OPEN";
        public const string CODE_PAID                           = "PAID";
        public const string CODE_REVERSED                       = "RVSD";
        public const string CODE_UNCOLLECTABLE                  = "UNCO";
        #endregion

        #region Init
        /// <summary>
        /// Lists the four states in the same order as the switches below.
        /// </summary>
        public static InvoiceState[] AllStates
        { get { return new InvoiceState[] { InvoiceState.Open, InvoiceState.Paid, InvoiceState.Reversed, InvoiceState.Uncollectable }; } }
        #endregion

        #region Attribute

        public static string ToDisplayString(InvoiceState nInvoiceState)
        {
            string sText = null;

            switch (nInvoiceState)
            {
                case InvoiceState.Open:
                    sText = Txt.Get(@"InvoiceState_Open");
                    break;

                case InvoiceState.Paid:
                    sText = Txt.Get(@"InvoiceState_Paid");
                    break;

                case InvoiceState.Reversed:
                    sText = Txt.Get(@"InvoiceState_Reversed");
                    break;

                case InvoiceState.Uncollectable:
                    sText = Txt.Get(@"InvoiceState_Uncollectable");
                    break;
            }

            return sText;
        }

        public static string ToCode(InvoiceState nInvoiceState)
        {
            string sCode = null;

            switch (nInvoiceState)
            {
                case InvoiceState.Open:
                    sCode = CODE_OPEN;
                    break;

                case InvoiceState.Paid:
                    sCode = CODE_PAID;
                    break;

                case InvoiceState.Reversed:
                    sCode = CODE_REVERSED;
                    break;

                case InvoiceState.Uncollectable:
                    sCode = CODE_UNCOLLECTABLE;
                    break;
            }

            return sCode;
        }

        /// <summary>
        /// Defaults to Open, so a typo in a stored code silently reopens the invoice rather than
        /// raising an error.
        /// </summary>
        public static InvoiceState FromCode(string sCode)
        {
            InvoiceState nInvoiceState = InvoiceState.Open;

            switch (sCode)
            {
                case CODE_OPEN:
                    nInvoiceState = InvoiceState.Open;
                    break;

                case CODE_PAID:
                    nInvoiceState = InvoiceState.Paid;
                    break;

                case CODE_REVERSED:
                    nInvoiceState = InvoiceState.Reversed;
                    break;

                case CODE_UNCOLLECTABLE:
                    nInvoiceState = InvoiceState.Uncollectable;
                    break;
            }

            return nInvoiceState;
        }
        #endregion
    }
}
