namespace Galvira.Sepa;

/// <summary>
/// Collection of all available balances for an account.
/// </summary>
public sealed class SepaBalances : SepaCollection<SepaBalance>
{
    internal SepaBalances() : base() { }

    /// <summary>
    /// Find the balance of a particular type.
    /// </summary>
    public SepaBalance? FindBalance(SepaBalanceType nType)
    {
        // Linear scan that returns the first balance of the type, so with duplicate types the
        // later entries are never returned.
        foreach (var aBalance in this) {
            if (aBalance.Type == nType) {
                return aBalance;
            }
        }
        return null;
    }

    /// <summary>
    /// Check if there is a balance of a particular type.
    /// </summary>
    public bool ContainsBalance(SepaBalanceType nType)
    {
        return (FindBalance(nType) != null);
    }
} // SepaBalances
