/*
 * Converts invoice types to localized text, to four-letter codes and back. ToDisplayString and
 * ToCode return null for values without a case. FromCode returns AccountsReceivable for a null or
 * unknown code, the same default the Invoice constructor uses.
 */
using System;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    public static class InvoiceTypeConverter
    {
        #region Consts
        private const string CODE_ACCOUNTSRECEIVABLE       = "AROI";
        private const string CODE_ACCOUNTSPAYABLE          = "APOI";
        #endregion

        #region Attribute

        public static string ToDisplayString(InvoiceType nInvoiceType)
        {
            string sText = null;

            switch (nInvoiceType)
            {
                case InvoiceType.AccountsReceivable:
                    sText = Txt.Get(@"InvoiceType_AccountsReceivable");
                    break;

                case InvoiceType.AccountsPayable:
                    sText = Txt.Get(@"InvoiceType_AccountsPayable");
                    break;
            }

            return sText;
        }

        public static string ToCode(InvoiceType nInvoiceType)
        {
            string sCode = null;

            switch (nInvoiceType)
            {
                case InvoiceType.AccountsReceivable:
                    sCode = CODE_ACCOUNTSRECEIVABLE;
                    break;

                case InvoiceType.AccountsPayable:
                    sCode = CODE_ACCOUNTSPAYABLE;
                    break;
            }

            return sCode;
        }

        /// <summary>
        /// Any code other than the payable code yields AccountsReceivable.
        /// </summary>
        public static InvoiceType FromCode(string sCode)
        {
            InvoiceType nInvoiceType = InvoiceType.AccountsReceivable;

            switch (sCode)
            {
                case CODE_ACCOUNTSRECEIVABLE:
                    nInvoiceType = InvoiceType.AccountsReceivable;
                    break;

                case CODE_ACCOUNTSPAYABLE:
                    nInvoiceType = InvoiceType.AccountsPayable;
                    break;
            }

            return nInvoiceType;
        }
        #endregion
    }
}
