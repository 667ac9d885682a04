namespace Galvira.Swift.SecuritiesMarkets
{
//
// SecuritiesSequenceExtensions
//
public static class SecuritiesSequenceExtensions
{
public static void
WriteSequence(this SwiftWriter aWriter, ISecuritiesSequence aSequence, bool fMandatory)
{
// An empty optional sequence is left out entirely; a mandatory one is always written, even when
// empty.
if (fMandatory || !aSequence.IsEmpty)
    aSequence.WriteSequence(aWriter);
}
} // end of SecuritiesSequenceExtensions
} // end of namespace Galvira.Swift.SecuritiesMarkets
