using Foundation;
using AppKit;
using Galvira.FinModel;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// A table column that carries a display name and the model's column id alongside the native
	/// identifier.
	/// </summary>
	public class Column : NSTableColumn
		{
        /// <summary>Display name of the column.</summary>
		public string DisplayName;

        /// <summary>For passing the real TableColumn id.</summary>
		public TableColumn TableColumn;

        public Column(System.IntPtr ptr) : base(ptr)
                              {
            }

		public Column(string identifier) : base(identifier)
		{
		}
	}
}
