namespace Galvira.FinTS
{
   /// <summary>
   /// Account type codes (Kontoart) as the UPD gives them: the tens name the class
   /// (FinAcctTypeClass = code / 10), e.g. 1-9 giro, 10-19 savings, 30-39 depot, 50-59 credit card.
   /// </summary>
   public enum FinAcctType
   {
      Giro              = 1,
      Savings           = 10,
      FixedTermDeposit  = 20,
      Depot             = 30,
      OnlineBrokerage   = 31,
      CreditCard        = 50,
      FundDepot         = 60,
      InsuranceAccount  = 80,
      LifeInsurance     = 81
   }
}
