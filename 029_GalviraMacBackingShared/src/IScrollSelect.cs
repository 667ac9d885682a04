/*
 * Lets a table-backed view select several model rows and scroll one into view.
 */
using System;

namespace Galvira.MacBackingShared
{
    public interface IScrollSelect
    {
        void SelectRows(Object[] aObject);

        void ScrollToRow(Object aObject);
    }
}
