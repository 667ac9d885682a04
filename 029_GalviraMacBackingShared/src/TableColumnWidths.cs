/*
 * Holds fixed integer widths, named after table columns, in two sets: minimums and defaults.
 * Nothing here computes or checks them, so the code that reads them decides how they are applied.
 */
namespace Galvira.MacBackingShared
{
    /// <summary>
    /// The class is static and has only const members, so it has no state or instances. Each value
    /// is a compile-time constant that is substituted into the code that reads it.
    /// </summary>
    internal static class TableColumnWidths
    {
        /// <summary>
        /// Only four columns get a minimum. PURPOSE, for example, has a minimum of 140 against a
        /// default of 182, but nothing here enforces any relation between a minimum and its
        /// default.
        /// </summary>
        internal const int
            MINIMUMWIDTH_PAYEEPAYERNAME = 96,
            MINIMUMWIDTH_PURPOSE = 140,
            MINIMUMWIDTH_PORTFITEM_NAME = 96,
            MINIMUMWIDTH_OUTBOX_ORDERTEXT = 96;

        /// <summary>
        /// The last three entries reuse DEFAULTWIDTH_PAYEE_COMMENT instead of literals, so all
        /// three equal 120 and change along with it. Every other default is its own literal:
        /// columns that share a value such as 86 are not linked, and editing one leaves the others
        /// unchanged.
        /// </summary>
        internal const int
            DEFAULTWIDTH_ADDRESS = 48,
            DEFAULTWIDTH_ACCTNAME = 108,
            DEFAULTWIDTH_ACCTNO = 86,
            DEFAULTWIDTH_AMOUNT = 108,
            DEFAULTWIDTH_BANKCODE = 104,
            DEFAULTWIDTH_BANKNAME = 48,
            DEFAULTWIDTH_BIC = 90,
            DEFAULTWIDTH_CATEGORY = 108,
            DEFAULTWIDTH_COUNTRYCODE = 26,
            DEFAULTWIDTH_CREDITORID = 86,
            DEFAULTWIDTH_CURRENCYCODE = 36,
            DEFAULTWIDTH_DATE = 80,
            DEFAULTWIDTH_ENDTOENDID = 86,
            DEFAULTWIDTH_ENTRYTEXT = 86,
            DEFAULTWIDTH_IBAN = 176,
            DEFAULTWIDTH_INDEX = 36,
            DEFAULTWIDTH_ISIN = 86,
            DEFAULTWIDTH_MANDATEID = 86,
            DEFAULTWIDTH_NOTES = 90,
            DEFAULTWIDTH_LOCALINSTRUMENT = 48,
            DEFAULTWIDTH_OID = 74,
            DEFAULTWIDTH_ORDERID = 86,
            DEFAULTWIDTH_ORIGINATORID = 86,
            DEFAULTWIDTH_BANKREF = 86,
            DEFAULTWIDTH_PAYEEPAYERNAME = 90,
            DEFAULTWIDTH_PURPOSE = 182,
            DEFAULTWIDTH_SEQUENCETYPE = 48,
            DEFAULTWIDTH_SVCLVL = 40,
            DEFAULTWIDTH_TEXTKEY = 26,
            DEFAULTWIDTH_TEXTKEYEXT = 40,
            DEFAULTWIDTH_PORTFITEM_INTERESTRATE = 40,
            DEFAULTWIDTH_PORTFITEM_NAME = 160,
            DEFAULTWIDTH_PORTFITEM_PRICE = 64,
            DEFAULTWIDTH_PORTFITEM_QUANTITY = 100,
            DEFAULTWIDTH_PORTFITEM_YIELD = 64,
            DEFAULTWIDTH_OUTBOX_ORDERREFERENCE = 36,
            DEFAULTWIDTH_OUTBOX_ORDERSTATE = 80,
            DEFAULTWIDTH_OUTBOX_ORDERTAG = 80,
            DEFAULTWIDTH_OUTBOX_ORDERTEXT = 160,
            DEFAULTWIDTH_OUTBOX_ORDERTYPEABBR = 36,
            DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT = 80,
            DEFAULTWIDTH_STANDINGORDER_DETAILS = 72,
            DEFAULTWIDTH_STMTENTRY_PRIMANOTA = 64,
            DEFAULTWIDTH_STMTENTRY_RECEIPT = 64,
            DEFAULTWIDTH_PAYEE_COMMENT = 120,
            DEFAULTWIDTH_PAYEE_CUSTOMERID = 100,
            DEFAULTWIDTH_CONTACTNAME = DEFAULTWIDTH_PAYEE_COMMENT,
            DEFAULTWIDTH_CONTACTUSERID = DEFAULTWIDTH_PAYEE_COMMENT,
            DEFAULTWIDTH_CONTACTPROTOCOL = DEFAULTWIDTH_PAYEE_COMMENT;
    }
}
