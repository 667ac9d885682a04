/*
 * Shows the given model objects in a recycling, virtualized list box and lets the user pick one by
 * clicking an item or by pressing Return on the selected one, while Escape closes the window
 * without picking. Picking raises ObjectSelected with the chosen object and then closes the
 * window. The item template is looked up through the panel passed in.
 */
using Galvira.FinModel;
using Galvira.Forms;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvira.BankingForms {
    /// <summary>
    /// Interaction logic for ModelObjectPickerWindow.xaml
    /// </summary>
    public partial class ModelObjectPickerWindow : Window {
        private ModelObject[] m_vModelObjects;
        
        public event EventHandler<ModelObjectEventArgs> ObjectSelected;
        public ModelObjectPickerWindow(BankingPanelImpl aPanel, string sCaption, ModelObject[] vObjects) {
            m_vModelObjects = vObjects;

            InitializeComponent();

            this.Title = sCaption ?? string.Empty;

            VirtualizingPanel.SetIsVirtualizing(m_aModelObjectListBox, true);
            VirtualizingPanel.SetVirtualizationMode(m_aModelObjectListBox, VirtualizationMode.Recycling);
            m_aModelObjectListBox.ItemTemplate = aPanel.GetDataTemplate("ModelObjectSelectorItemTemplate");
            m_aModelObjectListBox.ItemsSource = m_vModelObjects;
            // The final true registers the handler for already-handled events too, so it still
            // runs after the list item has marked the mouse-down handled while selecting itself.
            m_aModelObjectListBox.AddHandler(
                MouseLeftButtonDownEvent,
                new MouseButtonEventHandler(ModelObjectListBox_MouseLeftButtonDown),
                true
                );
            m_aModelObjectListBox.KeyDown += ModelObjectListBox_KeyDown;

            Loaded += ModelObjectPickerWindow_Loaded;
        }

        private void ModelObjectPickerWindow_Loaded(object sender, RoutedEventArgs e) {
            m_aModelObjectListBox.Focus();
        }
        private void ModelObjectListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Finds the ListBoxItem that contains the clicked element. Clicks on empty space or
            // the scrollbar give null and are ignored.
            ListBoxItem aItem = ItemsControl.ContainerFromElement(m_aModelObjectListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (aItem != null) {
                ModelObject aObject = aItem.DataContext as ModelObject;
                _ActivateObject(aObject);
            }
        }
        private void ModelObjectListBox_KeyDown(object sender, KeyEventArgs e) {
            // Any held modifier, such as Shift+Return, skips all key handling here.
            if(e.KeyboardDevice.Modifiers != ModifierKeys.None) {
                return;
            }
            switch(e.Key) {
                case Key.Return: {
                    ModelObject aObject = m_aModelObjectListBox.SelectedItem as ModelObject;
                    // Return with nothing selected is left unhandled.
                    if(aObject != null) {
                        _ActivateObject(aObject);
                        e.Handled = true;
                    }
                    break;
                }
                case Key.Escape: {
                    Close();
                    e.Handled = true;
                    break;
                }
            }
        }
        protected virtual void OnObjectSelected(ModelObjectEventArgs e) {
            if (ObjectSelected != null)
                ObjectSelected(this, e);
        }
        /// <summary>
        /// The event is raised before Close, so subscribers run while the window is still open.
        /// </summary>
        private void _ActivateObject(ModelObject aObject) {
            OnObjectSelected(new ModelObjectEventArgs(aObject));
            Close();
        }
    }
}
