namespace Galvira.FinModel;

public enum CategoryTotalsItemType
{
    IncomeHeading,
    Income,
    ExpenseHeading,
    Expense,
    Profit,
    CategoryHeading,
    PaymtHeading,
    Paymt,
    IncomeVat,
    ExpenseVat,

    /// <summary>
    /// _Count equals 10 and must stay last.
    /// </summary>
    _Count // must be the last one
}
