/*
 * A dialog window whose constructor sets the OK and Cancel captions from translated text; OK sets
 * DialogResult to true, which in WPF closes a window opened with ShowDialog.
 */
using System.Windows;

namespace Galvira.Banking
{
    public partial class OptionsWindow : Window
    {
        public OptionsWindow()
        {
            InitializeComponent();

            m_aOKButton.Content = Txt.Get("OK");
            m_aCancelButton.Content = Txt.Get("Cancel");
        }

        #region Event handling

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion
    }
}
