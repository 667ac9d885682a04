/*
 * Builds fixed test data for a card account: an account record, month-to-date balances, and
 * statements whose entries come from a data set loaded from an embedded JSON resource.
 * ProduceStatement ties these together, taking two balances from ProduceBalance and filling its
 * entry list through _ProduceEntries; both paths reach the data set through _GetDummyDataSet and
 * the shared static dictionary.
 */
namespace Galvira.Sepa
{
    using System;
    using System.Collections.Generic;
    using Galvira.Supa;

    public static class SepaDummyCCData
    {
        public const string MAGIC_CARD_NO = "2720999999999996";

        const string DEFAULT_CURRENCY = "EUR";

        /// <summary>
        /// Servicer and Owner use nested initializers, so they set properties on objects the
        /// SepaAccount constructor already created rather than assigning new ones.
        /// </summary>
        public static SepaAccount ProduceAccount(string sPAN = SepaDummyCCData.MAGIC_CARD_NO, string sCurrencyCode = DEFAULT_CURRENCY, string sTagName = "Acct") => new SepaAccount(sTagName)
        {
            TypeCode = "CRDC",
            Currency = sCurrencyCode,
            Servicer = {
                BIC = new SepaBIC("SUBSDEM0000"),
                ClearingSystemCode = "DEBLZ",
                ClearingSystemMemberIdentification = "99000354"
            },
            OtherSchemeNameCode = "CPAN",
            OtherId = sPAN,
            Owner = { Name = "Galvira GmbH" }
        };

        public static SepaBalance ProduceBalance(SepaAccount aAcct, DateTime tDate, SepaBalanceType nType = SepaBalanceType.ClosingBooked, string sCurrencyCode = DEFAULT_CURRENCY)
        {
            var aDummySet = _GetDummyDataSet(aAcct);
            decimal dAmount = 0.00m;
            // The sum runs from the first of tDate's month up to tDate, so a balance dated 15
            // March totals only entries of 1 to 15 March, and earlier months are not carried
            // forward.
            var tStart = new DateTime(tDate.Year, tDate.Month, 1);
            IEnumerable<SepaStatementEntry> vEntries = aDummySet.GetEntries(tStart, tDate, sCurrencyCode, null);
            foreach (var aEntry in vEntries) {
                dAmount += aEntry.Amount.Value;
            }

            return new SepaBalance(dAmount, sCurrencyCode, tDate, nType)
            {
                CreditLineAmount = { Amount = CREDITLIMIT, Currency = sCurrencyCode },
            };
        }

        public static SepaStatement ProduceStatement(SepaAccount aAcct, DateTime tFromDate, DateTime tToDate, SepaMessageType nMessageType = SepaMessageType.BankToCustomerAccountReport, string sDebtorIBAN = null)
        {
            var aStmt = new SepaStatement(SepaBankToCustomerMessage.GetStatementTag(nMessageType))
            {
                Account = aAcct,
                Balances =
                {
                    ProduceBalance(aAcct, tFromDate.AddDays(-1.0), SepaBalanceType.PreviouslyClosedBooked, aAcct.Currency),
                    ProduceBalance(aAcct, tToDate, SepaBalanceType.ClosingBooked, aAcct.Currency)
                }
            };
            // Passing the list's Add method streams each generated entry straight into the
            // statement.
            _ProduceEntries(aStmt.Entries.Add, aAcct, tFromDate, tToDate, sDebtorIBAN);
            return aStmt;
        }

        static int _ProduceEntries(Action<SepaStatementEntry> fnAdd, SepaAccount aAcct,
            DateTime tFromDate, DateTime tToDate, string sDebtorIBAN = null)
        {
            int nCount = 0;
            foreach (var aEntry in _ProduceEntries(aAcct,
                tFromDate, tToDate, sDebtorIBAN))
            {
                // A null fnAdd is tolerated: entries are still generated and counted.
                fnAdd?.Invoke(aEntry);
                nCount++;
            }
            return nCount;
        }

        /// <summary>
        /// As an iterator, this method runs its null and currency checks only when enumeration
        /// starts, not at call time; a null account currency falls back to EUR before validation.
        /// </summary>
        static IEnumerable<SepaStatementEntry> _ProduceEntries(SepaAccount aAcct,
            DateTime tFromDate, DateTime tToDate, string sDebtorIBAN = null)
        {
            if (aAcct == null) {
                throw new ArgumentNullException(nameof(aAcct));
            }
            string sISO3Currency = aAcct.Currency ?? DEFAULT_CURRENCY;
            if (!SepaUtil.IsValidCurrencyCode(sISO3Currency)) {
                throw new ArgumentException("Invalid account currency code!");
            }
            var aDummy = _GetDummyDataSet(aAcct);
            foreach (var aEntry in aDummy.ProduceEntries(tFromDate, tToDate, sISO3Currency, sDebtorIBAN))
            {
                yield return aEntry;
            }
        }

        static SepaDummyCCDataSet _GetDummyDataSet(SepaAccount aAcct)
        {
            string sName = _GetDummyDataSetName(aAcct);
            return g_aDummyDataSets[sName];
        }

        /// <summary>
        /// The key returned is MAGIC_CARD_NO whatever the account's OtherId, so all accounts draw
        /// on the same data set.
        /// </summary>
        static string _GetDummyDataSetName(SepaAccount aAcct)
        {
            bool bIsMagicCard = aAcct.OtherId == MAGIC_CARD_NO;
            return MAGIC_CARD_NO;
        }

        const decimal CREDITLIMIT = 2000m;

        /// <summary>
        /// Loaded once during type initialization and shared by all calls; a failure while loading
        /// surfaces as a TypeInitializationException.
        /// </summary>
        static readonly Dictionary<string, SepaDummyCCDataSet> g_aDummyDataSets = new Dictionary<string, SepaDummyCCDataSet>()
        {
            [SepaDummyCCData.MAGIC_CARD_NO] = new SepaDummyCCDataSet(SupaDummyCCDataSet.FromManifestResourceStream("Galvira.Sepa.SupaDummyCCData2720999999999996.json")),
        };
    }
}
