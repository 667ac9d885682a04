/*
 * Lets the user pick one of the given objects from a list box that starts on a preselected
 * default. OK is enabled only while an item is selected, and a double-click on a selected item
 * accepts like OK. Accepting copies the selection into SelectedObject and closes with a true
 * result.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Window for choosing a suitable object to act on.
    /// </summary>
    public partial class SelectObjectWindow : Window
		{
		/// <summary>
		/// Set only on OK, so it stays null when the dialog is cancelled.
		/// </summary>
		object				m_aSelectedObject;

		public SelectObjectWindow (string sHeading, string sPrompt, object aDefaultObject, object[] vObjects) : base()
			{
            InitializeComponent();

            Title							= Galvira.AppBase.App.Singleton.Manifest.AppFullName;
			m_aHeadingTextBlock.Text		= sHeading;
			m_aBodyTextBlock.Text			= sPrompt;
			m_aBodyTextBlock.Focusable		= true;
			m_aOKButton.Content				= Txt.Get("OK");
			m_aCancelButton.Content			= Txt.Get("Cancel");

			AutomationProperties.SetName(m_aListBox, sHeading);

			foreach (object obj in vObjects)
				m_aListBox.Items.Add(obj);

			m_aListBox.SelectedItem		= aDefaultObject;
			// The OK state is set once from the default selection, and the selection handler then
			// keeps it current.
			_EnableButton();

			Loaded						+= delegate { m_aListBox.Focus(); };
			}


		public object	SelectedObject
			{
			get {return m_aSelectedObject;}
			}


		private void OKButton_Click (object sender, RoutedEventArgs e)
			{
			m_aSelectedObject	= m_aListBox.SelectedItem;
			DialogResult		= true;
			}


		private void ListBox_MouseDoubleClick (object sender, MouseButtonEventArgs e)
			{
			// Double-click accepts like OK, but only when an item is selected.
			if (m_aListBox.SelectedItem != null)
				OKButton_Click(sender, e);
			}


		private void ListBox_SelectionChanged (object sender, SelectionChangedEventArgs e)
			{
			_EnableButton();
			}


		private bool	_EnableButton()
			{
			bool	fEnable	= (m_aListBox.SelectedItem != null);

			m_aOKButton.IsEnabled = fEnable;
			return fEnable;
			}
		}
	}
