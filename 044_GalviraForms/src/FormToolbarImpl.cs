/*
 * Creates toolbar button components and appends their buttons to the given StackPanel in the order
 * they are added.
 */
namespace Galvira.Forms;

using System.Windows;
using System.Windows.Controls;

//====================================================================

public class FormToolbarImpl : IFormToolbarComponentFactory
{
	public FormToolbarImpl(StackPanel aToolbar)
	{
		m_aToolbar = aToolbar;
	}

	public FormToolbarComponent AddToolbarComponent(FormPanelImpl aPanel, FormButtonKind nKind)
	{
		var aComponent = new FormToolbarComponentImpl(aPanel, nKind);

		var aElement = aComponent.ToolbarElement;
		// With no panel, the component is still created and returned but shown nowhere.
		if (m_aToolbar != null && aElement != null)
		{
			// A 16-unit left margin spaces each button from the one before it.
			aElement.Margin = new Thickness(16, 0, 0, 0);
			m_aToolbar.Children.Add(aElement);
		}

		return aComponent;
	}

	private StackPanel m_aToolbar;
};
