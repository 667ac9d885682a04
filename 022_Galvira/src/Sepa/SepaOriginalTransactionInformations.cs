namespace Galvira.Sepa;

/// <summary>
/// Represents an SepaOriginalTransactionInformations.
/// </summary>
public sealed class SepaOriginalTransactionInformations : SepaCollection<SepaOriginalTransactionInformation>
{
    // internal ctor
    internal SepaOriginalTransactionInformations() { }
}
