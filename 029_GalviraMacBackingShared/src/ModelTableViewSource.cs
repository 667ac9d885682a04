/*
 * Serves as the NSTableViewDataSource and passes row count, cell values, custom view formatting,
 * row colours and sorting on to a BaseModelTableSource. GetObjectValue returns only a placeholder
 * object; real values come from GetValue, which asks the source by column identifier and row. When
 * the sort descriptors change, only the first one is applied to the source, and then the table is
 * reloaded.
 */
namespace Galvira.MacBackingShared
{
	using System;
	using Foundation;
    using Galvira.Forms;
    using AppKit;
	using ObjCRuntime;
	using CoreGraphics;

	class ModelTableViewSource : NSTableViewDataSource
	{
		private BaseModelTableSource m_aModelSource;

		public ModelTableViewSource(IntPtr handle) : base(handle)
        {
		}
		public BaseModelTableSource ModelTableSource => m_aModelSource;

		public ModelTableViewSource(BaseModelTableSource aSource) : base()
		{
			this.m_aModelSource = aSource;
		}
		public override nint GetRowCount(NSTableView tableView)
        {
			return m_aModelSource.GetRowCount();
		}

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
			return NSObject.FromObject(new object());
		}

		public object GetValue(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
			// The cast throws if the table is not a ModelTableView.
			return m_aModelSource.GetValue((ModelTableView)tableView, tableColumn.Identifier, row);
		}

		public NSView? CustomViewFormatting(NSView aView, NSTableColumn tableColumn, object? aObjectValue, nint nRow)
        {
			return m_aModelSource.CustomViewFormatting(aView, tableColumn, aObjectValue, (int)nRow);
		}

		public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            var aSortDescriptors = tableView.SortDescriptors;

			// With no descriptors there is nothing to sort. The first descriptor is the primary
			// key, so any others are ignored.
			if (aSortDescriptors == null || aSortDescriptors.Length < 1) { return; }

			var aDesc = aSortDescriptors[0];

			m_aModelSource.SortSource(aDesc.Key, aDesc.Ascending);

            tableView.ReloadData();
        }
		internal NSColor? GetRowColour(NSTableView aTableView, nint nRow)
		{
			return ModelTableSource.GetRowColor(aTableView, nRow);
		}
	}
}
