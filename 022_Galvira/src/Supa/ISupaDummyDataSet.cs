/*
 * Exposes dummy records and looks up an entry's batch records.
 */
namespace Galvira.Supa
{
    public interface ISupaDummyDataSet
    {
        SupaRecord[] Entries { get; }

        SupaRecord[] GetBatchEntries(SupaRecord aEntry);
    }
}
