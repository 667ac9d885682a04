using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Automation;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Windows;


namespace Galvira.Banking
{
	/// <summary>
	/// Interaction logic for ViewGridBaseColumnsWindow.xaml
	/// </summary>
	public partial class ViewGridBaseColumnsWindow : Window
	{
		// Instance Data
		private TableLayout               m_aTableLayout;
		/// <summary>
		/// Edits work on copies; the table layout is not changed until OK is pressed.
		/// </summary>
		private ObservableCollection<TColumn>   m_vColumnList { get; set; }


		// Construction
		public ViewGridBaseColumnsWindow(TableLayout aTableLayout)
		{
			m_aTableLayout = aTableLayout;
			m_vColumnList = new ObservableCollection<TColumn>();

			InitializeComponent();

			// Prepare controls for Banking UI.
			this.Title                    = Txt.Get("ViewGridBaseColumnsForm_Heading");
			m_aBodyTextBlock.Text         = Txt.Get("ViewGridBaseColumnsForm_BodyText");
			m_aUpButton.Content           = Txt.Get("ViewGridBaseColumnsForm_UpButton");
			m_aDownButton.Content         = Txt.Get("ViewGridBaseColumnsForm_DownButton");
			m_aDefaultButton.Content      = Txt.Get("ViewGridBaseColumnsForm_DefaultButton");
			m_aOKButton.Content           = Txt.Get("OK");
			m_aCancelButton.Content       = Txt.Get("Cancel");

			_UpdateListBox(aTableLayout);
			_UpdateUpDownButtonStates();
			// Runs before any item is selected, so both Up and Down start disabled.
			m_aListBox.ItemsSource = m_vColumnList;

			// Automation Peers
			AutomationProperties.SetName(m_aListBox, Txt.Get("ViewGridBaseColumnsForm_ColumnListName"));
		}

		
		
		

		// User has pressed OK button.
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Update the order, visibility, and widths of the TableColumns.
			m_aTableLayout.BeginUpdate();

			for (int i = 0; i < m_vColumnList.Count; i++)
			{
				TColumn aListItem     = m_vColumnList[i];
				TableColumn aOrigCol  = (TableColumn)aListItem.Tag;
				// Columns are matched by Tag, because after Default the items hold columns of a
				// fresh layout rather than this one. Columns with no match are skipped.
				TableColumn aColumn   = m_aTableLayout.FindColumn(aOrigCol.Tag);

				if (aColumn != null)
				{
					aColumn.Visible             = aListItem.Visible;
					// List position becomes the display order. For example, the third row gets
					// DisplayIndex 2.
					aColumn.DisplayIndex        = i;
					aColumn.Width               = aListItem.Width;
				}
			}

			m_aTableLayout.EndUpdate();

			DialogResult = true;
		}

		// User has pressed Up button.
		private void UpButton_Click(object sender, System.EventArgs e)
		{
			// Get selected item
			int nIndex = m_aListBox.SelectedIndex;

			// Stop if no selection.
			if (nIndex <= 0)
				return;

			// Move up.
			_MoveListBoxItem(nIndex, nIndex - 1);
		}

		// User has pressed Down button.
		private void DownButton_Click(object sender, System.EventArgs e)
		{
			// Get selected item
			int nIndex = m_aListBox.SelectedIndex;

			// Stop if no selection.
			if (nIndex >= m_aListBox.Items.Count - 1 || nIndex < 0)
				return;

			// Move down
			_MoveListBoxItem(nIndex, nIndex + 1);
		}

		// User has pressed Default button.
		private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			// Make a model of the tables in the database.
			TableLayout aTableLayout = new TableLayout(m_aTableLayout.TableName, m_aTableLayout.AcctTypes);

			// Update listbox contents.
			_UpdateListBox(aTableLayout);
		}

		// User has modified selection of list.
		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_UpdateUpDownButtonStates();
		}

		// User has pressed space key in list box.
		private void ListBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// If a space key has been pressed, toggle visibility instead of moving focus to next control.
			if ((m_aListBox.SelectedIndex >= 0) &&
				(e.Key == Key.Space))
			{
				// The check boxes are not focusable, so Space on the selected row is the keyboard
				// way to toggle visibility.
				m_vColumnList[m_aListBox.SelectedIndex].Visible  = !m_vColumnList[m_aListBox.SelectedIndex].Visible;
				e.Handled = true;
			}
		}


		// Update contents of list box from source table layout.
		private void _UpdateListBox(TableLayout aTableLayout)
		{
			// Clear out previous contents.
			m_vColumnList.Clear();

			// Put names and values in list.
			foreach (TableColumn aTableColumn in aTableLayout)
			{
				TColumn aListItem        = new TColumn();
				aListItem.Tag            = aTableColumn;
                aListItem.DisplayName    = aTableColumn.DisplayName;
                aListItem.Visible        = aTableColumn.Visible;
                aListItem.Width          = aTableColumn.Width;

				m_vColumnList.Add(aListItem);
			}
		}

		// Move an item in the listbox.
		private void _MoveListBoxItem(int nFromIndex, int nToIndex)
		{
			// Callers only move one step between valid neighbours, so nToIndex is still in range
			// after the removal.
			TColumn item = m_vColumnList[nFromIndex];
			m_vColumnList.RemoveAt(nFromIndex);
			m_vColumnList.Insert(nToIndex, item);

			// Removing the item drops the selection. It is restored here and focus is moved to the
			// row so arrow keys keep working from it.
			m_aListBox.SelectedIndex = nToIndex;
			m_aListBox.ScrollIntoView(m_aListBox.SelectedItem);
			m_aListBox.UpdateLayout();
			ListBoxItem aContainer = (ListBoxItem)m_aListBox.ItemContainerGenerator.ContainerFromItem(m_aListBox.SelectedItem);
			if (aContainer != null)
				aContainer.Focus();
		}

		// Get index of selected item or -1 if there isn't one (or more than one is selected).
		private int _GetSelectedIndex()
		{
			// If more than one object is selected, no indexes are available.
			if (m_aListBox.SelectedItems.Count != 1)
				return -1;

			// Now we're sure SelectedIndex is the only selected one
			return m_aListBox.SelectedIndex;
		}

		// Update up/down button states.
		private void _UpdateUpDownButtonStates()
		{
			// With single selection the count is 0 or 1, so -1 means nothing is selected.
			int nIndex = _GetSelectedIndex();

			if (nIndex < 0)
			{
				m_aUpButton.IsEnabled = false;
				m_aDownButton.IsEnabled = false;
			}
			else
			{
				m_aUpButton.IsEnabled = (nIndex > 0);
				// For example, with 5 rows and index 4 selected, Down is disabled.
				m_aDownButton.IsEnabled = (nIndex + 1 < m_aListBox.Items.Count);
			}
		}

	}

    /* Table Column */
    public class TColumn : INotifyPropertyChanged
    {
        // Instance Data
        private String m_sDisplayName;
        private object m_aTag;
        private bool m_fVisible;
        private int m_nWidth;
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            // The event is raised on every set, even when the value is unchanged.
            storage = value;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Return column display name.
        /// </summary>
        public string DisplayName
        {
            get { return m_sDisplayName; }
            set { SetProperty<string>(ref m_sDisplayName, value, "DisplayName"); }
        }

        /// <summary>
        /// Return tag object.
        /// </summary>
        public object Tag
        {
            get { return m_aTag; }
            set { SetProperty<object>(ref m_aTag, value, "Tag"); }
        }

        /// <summary>
        /// Return whether column is visible.
        /// </summary>
        public bool Visible
        {
            get { return m_fVisible; }
            set { SetProperty<bool>(ref m_fVisible, value, "Visible"); }
        }

        /// <summary>
        /// Return width of column in pixels.
        /// </summary>
        public int Width
        {
            get { return m_nWidth; }
            set { SetProperty<int>(ref m_nWidth, value, "Width"); }
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}
