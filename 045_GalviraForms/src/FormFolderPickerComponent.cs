using System;
using Galvira.AppBase;
using System.IO;

namespace Galvira.Forms
{
	// ---------------------------------- Class FormFolderPickerComponent --------------------------------

	/// <summary>
	/// Component that lets you pick a folder.
	/// </summary>
	public abstract class FormFolderPickerComponent : FormComponentImpl
	{
		// Events
		public event EventHandler FolderPathChanged;
		public event EventHandler DefaultFolderPathChanged;


		// -------------------------------- Construction --------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public FormFolderPickerComponent (FormPanelImpl aPanel)
			: base (aPanel)
		{
		}


		// -------------------------------- Properties --------------------------------

		/// <summary>
		/// The currently selected folder path.
		/// </summary>
		public string FolderPath
		{
			// Null and empty paths count as no selection. Validate and the picker skip both.
			get { return m_sFolderPath; }
			set {
				var sFolderPath = value;
				// Only a real change raises FolderPathChanged and notifies the form. This also
				// stops the text field from echoing its own edits back in a loop.
				if (sFolderPath != m_sFolderPath) {
					m_sFolderPath = sFolderPath;
					this.OnFolderPathChanged (EventArgs.Empty);
					this.Form.FormComponentValueChanged (this);
				}
			}
		}
		private string m_sFolderPath;


		/// <summary>
		/// The default folder path, which will be shown when the path is empty.
		/// </summary>
		public string DefaultFolderPath
		{
			get { return m_sDefaultFolderPath; }
			set {
				var sDefaultFolderPath = value;
				// Changing the default path does not notify the form, because it is only a display
				// hint and not the value.
				if (sDefaultFolderPath != m_sDefaultFolderPath) {
					m_sDefaultFolderPath = sDefaultFolderPath;
					this.OnDefaultFolderPathChanged (EventArgs.Empty);
				}
			}
		}
		private string m_sDefaultFolderPath;


		/// <summary>
		/// Sealed so that the form's generic text access always goes through FolderPath and its
		/// change notification.
		/// </summary>
		public sealed override string Text
		{
			get { return this.FolderPath; }
			set { this.FolderPath = value; }
		}


		// ---------------- Validation ----------------

		/// <summary>
		/// Validates the content of the component.
		/// </summary>
		/// <returns>True if the value validates successfully. False if there is an error converting to a value,
		/// or other validation detects an error.</returns>
		public override bool Validate()
		{
			if (!base.Validate()) {
				return false;
			}

			// Validate the folder path if not empty
			string sFolderPath = this.FolderPath;
			// An empty path passes validation. Only a non-empty path that does not exist on disk
			// fails.
			if (!string.IsNullOrEmpty (sFolderPath)) {
				if (!Directory.Exists (sFolderPath)) {
					this.ErrorText = Txt.Get("FormFolderPickerComponent_FolderNotFound");
					return false;
				}
			}

			return true;
		}
		
		
		// -------------------------------- Events --------------------------------

		/// <summary>
		/// Called when the folder path property has been changed.
		/// </summary>
		protected virtual void OnFolderPathChanged(EventArgs e)
		{
			if (this.FolderPathChanged != null) {
				this.FolderPathChanged(this,e);
			}
		}


		/// <summary>
		/// Called when the default folder path property has been changed.
		/// </summary>
		protected virtual void OnDefaultFolderPathChanged(EventArgs e)
		{
			if (this.DefaultFolderPathChanged != null) {
				this.DefaultFolderPathChanged(this,e);
			}
		}
	}
}
