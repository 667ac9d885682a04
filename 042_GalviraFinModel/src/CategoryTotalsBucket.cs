namespace Galvira.FinModel;

// This is sacred S T A B L E enum as it ends up in the model
public enum CategoryTotalsBucket : byte
{
    /// <summary>
    /// Byte values are stored in the model, so members are never reordered or renumbered.
    /// </summary>
    Auto = 0,  // Category decides if the item is counted as income, as expense or not at all
               // depending on the account type (checking or credit) of the items bank account
               // and the amount in the bank statement entry
               // --> Method: CategoryTotalsBucketAuto

    Exclude,   // Always ignore

    Income,    // Always count as income

    Expense,   // Always count as expense
}
