/*
 * Lists the form modes in which a form starts out enabled.
 */
namespace Galvira.Forms
{
	public static class FormModeHelpers
	{
		public static bool IsFormEnabledOnStartUp(FormMode nMode)
		{
			return nMode == FormMode.View || nMode == FormMode.Done || nMode == FormMode.EditOkCancel || nMode == FormMode.New || nMode == FormMode.Immediate || nMode == FormMode.WizardPage;
		}
	}
}
