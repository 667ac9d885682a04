/*
 * Plain data holders for one provider account and the credit cards attached to it. An account
 * carries identifiers, a holder name, two SepaBalance values and a list of cards.
 */
using System.Collections.Generic;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    #region ADAC
    #region ADACAccountCreditCard

    /// <summary/>
    class ADACAccountCreditCard
    {
        /// <summary/>
        internal string Id;
        /// <summary/>
        internal string MaskedCardNumber;
        /// <summary/>
        internal string CardHolder;
    }
    #endregion

    #region ADACAccount

    /// <summary/>
    class ADACAccount
    {
        // Provider's internal ID for accessing this account.
        internal string Id;
        internal string Name;
        // The account owner.
        internal string AccountHolder;
        internal SepaBalance ClosingBalance;
        internal SepaBalance ReservedBalance;

        /// <summary>
        /// Created empty with each account, so cards can be added without a null check.
        /// </summary>
        internal List<ADACAccountCreditCard> CreditCards = new List<ADACAccountCreditCard>();
    }
    #endregion

    #endregion // ADAC
}
