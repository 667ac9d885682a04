/*
 * Creates dock toolbar components and adds their buttons to the StackPanel given at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using Galvira.AppBase;
using Galvira.Windows;

namespace Galvira.Forms
{
    public class FormDockToolbarImpl : IFormToolbarComponentFactory
    {
        private StackPanel m_aToolbar;

        public FormDockToolbarImpl(StackPanel aToolbar)
        {
            m_aToolbar = aToolbar;
        }

        public FormToolbarComponent AddToolbarComponent(FormPanelImpl aPanel, FormButtonKind nKind)
        {
            FormDockToolbarComponentImpl aComponent = new FormDockToolbarComponentImpl(aPanel, nKind);
            FrameworkElement aElement = aComponent.ToolbarElement;
            // With a null panel, the component is still created and returned, but its button is
            // not placed anywhere.
            if (m_aToolbar != null && aElement != null)
            {                
                // 4-pixel side margins put 8 pixels between adjacent buttons.
                aElement.Margin = new Thickness(4, 0, 4, 0);
                m_aToolbar.Children.Add(aElement);                
            }
            return aComponent;
        }
    }
}
