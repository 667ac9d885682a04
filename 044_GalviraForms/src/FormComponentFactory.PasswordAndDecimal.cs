/*
 * Adds password revealer and decimal components to a panel: each method builds the implementation
 * bound to the panel, which must be a FormPanelImpl or the cast throws, sets its label, registers
 * it with AddComponent and returns it.
 */
namespace Galvira.Forms
{
	/// <summary>
	/// The factory methods FormComponentFactory.cs lacks for IFormComponentFactory.
	/// </summary>
	public partial class FormComponentFactory
	{
		public FormPasswordRevealerComponent AddPasswordRevealerComponent(FormPanel aPanel, string sLabel, FormAccessory nAccessory)
		{
			FormPasswordRevealerComponentImpl component = new FormPasswordRevealerComponentImpl((FormPanelImpl)aPanel);
			component.Label = sLabel;
			aPanel.AddComponent(component);

			return component;
		}

		public FormDecimalComponent AddDecimalComponent(FormPanel aPanel, string sLabel)
		{
			FormDecimalComponentImpl component = new FormDecimalComponentImpl((FormPanelImpl)aPanel);
			component.Label = sLabel;
			aPanel.AddComponent(component);

			return component;
		}
	}
}
