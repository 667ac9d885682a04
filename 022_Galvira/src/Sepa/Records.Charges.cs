/*
 * Typed collection of charge records, owned by a SepaCharges parent.
 */
namespace Galvira.Sepa
{
    public sealed class SepaChargesRecords : SepaCollection<SepaChargesRecord>
    {
        /// <summary>
        /// Internal, so only code in this assembly can create one.
        /// </summary>
        internal SepaChargesRecords(SepaCharges aParent)
            : base(aParent)
        {
        }
    }
}
