/*
 * Holds the import/export filters for one kind of operation. AddSupported adds a filter only if
 * its Supports flags share a bit with the kind given to the constructor and no filter with the
 * same identifier is present yet, so the first one added wins. Find looks a filter up by exact
 * identifier.
 */
using System.Collections.ObjectModel;

namespace Galvira.FinModel
{
    public class ImportExportCollection : Collection<ImportExport>
    {
        private ImportExportSupports m_nWhat;

        public ImportExportCollection(ImportExportSupports nWhat)
        {
            m_nWhat = nWhat;
        }

        public ImportExport Find(string sFilterIdentifier)
        {
            // A null or empty identifier matches nothing.
            if (string.IsNullOrEmpty(sFilterIdentifier)) return null;
            foreach (var xFilter in this)
            {
                if (xFilter.FilterIdentifier == sFilterIdentifier)
                {
                    return xFilter;
                }
            }
            return null;
        }

        public void AddSupported(ImportExport aFilter)
        {
            if ((aFilter.Supports & m_nWhat) != 0)
            {
                // Search for existing identical type in case overridden
                if (Find(aFilter.FilterIdentifier) == null)
                {
                    Add(aFilter);
                }
            }
        }

        public T[] ToArray<T>() where T : ImportExport
        {
            var nCount = Count;
            var array = new T[nCount];
            for (int i = 0; i < nCount; i++)
            {
                // Each element is cast to T, so a filter of another type throws
                // InvalidCastException.
                array[i] = (T)this[i];
            }
            return array;
        }

        protected override void InsertItem(int nIndex, ImportExport aFilter)
        {
            base.InsertItem(nIndex, aFilter);
        }
    }
}
