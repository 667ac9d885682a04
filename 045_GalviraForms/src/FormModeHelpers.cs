namespace Galvira.Forms
{
	/// <summary>
	/// Helper methods for FormMode enum.
	/// </summary>
	public static class FormModeHelpers
	{
		/// <summary>
		/// True if the form should initially be in an enabled state.
		/// </summary>
		public static bool IsFormEnabledOnStartUp( FormMode nMode )
		{
			// Modes not listed here start disabled. A new FormMode value must be added here if it
			// should start enabled.
			return ( nMode == FormMode.None ||
				nMode == FormMode.Done ||
				nMode == FormMode.EditOkCancel ||
				nMode == FormMode.New ||
				nMode == FormMode.Immediate ||
				nMode == FormMode.WizardPage );
		}
	}
}
