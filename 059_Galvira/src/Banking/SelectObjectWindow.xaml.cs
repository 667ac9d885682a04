/*
 * Shows a modal list of the given objects with a default preselected, and exposes the accepted
 * item through SelectedObject after OK or a double-click. OK is enabled only while an item is
 * selected, rechecked at construction and on each selection change.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Controls;

namespace Galvira.Banking
{
	/// <summary>
	/// enables the user to choose one object from a list of objects
	/// </summary>
	public partial class SelectObjectWindow : Window
	{
		public SelectObjectWindow(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
		{
			// Starting at null means a cancelled dialog reports no choice.
			m_aSelectedObject = null;

			InitializeComponent();

			// localize
			Title = Txt.Caption;
			// A body font size of 12 gives a heading of 18.
			m_aHeadingTextBlock.FontSize = ( m_aBodyTextBlock.FontSize * 1.5 );
			m_aHeadingTextBlock.Text = sHeading;
			m_aBodyTextBlock.Text = sPrompt;
			m_aBodyTextBlock.Focusable = true;
			m_aOKButton.Content = Txt.GetShortcut("OK", "_");
			m_aCancelButton.Content = Txt.GetShortcut("Cancel", "_");

			AutomationProperties.SetName(m_aListBox, sHeading);

			// fill list box
			foreach( object o in vObjects )
			{
				m_aListBox.Items.Add(o);
			}

			m_aListBox.SelectedItem = aDefaultObject;
			m_aListBox.Focus();
			// This runs after the default is applied, so OK starts enabled only if that default
			// became selected.
			_EnableButton();
		}

		public object SelectedObject
		{
			get { return m_aSelectedObject; }
		}

		private void OKButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			m_aSelectedObject = m_aListBox.SelectedItem;
			// Setting DialogResult closes a dialog opened with ShowDialog.
			this.DialogResult = true;
		}

		private void ListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Double-click accepts like OK, but only when an item is selected.
			if( m_aListBox.SelectedItem != null )
				OKButton_Click(sender, e);
		}

		private void ListBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			_EnableButton();
		}

		private bool _EnableButton()
		{
			bool bEnable = ( m_aListBox.SelectedItem != null );
			m_aOKButton.IsEnabled = bEnable;
			return bEnable;
		}

		object m_aSelectedObject;
	}
}
