/*
 * Holds plain fields for one NewLbb card account: program account number, masked card number,
 * product and program IDs, and an expected balance.
 */
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  internal class ScraperNewLbbCreditCardAcct
  {
    public string ProgramAcctNo;
    public string MaskedCardNumber;
    public string ProductId;
    public string ProgramId;
    public SepaBalance ExpectedBalance;
  }
}
