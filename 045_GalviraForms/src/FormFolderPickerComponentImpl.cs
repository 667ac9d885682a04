using System;
using AppKit;
using Galvira.AppBase;
using CoreGraphics;
using System.IO;
using Foundation;

namespace Galvira.Forms
{
	// ---------------------------------- Class FormFolderPickerComponentImpl --------------------------------

	/// <summary>
	/// A component showing a picker for selecting a folder.
	/// </summary>
	class FormFolderPickerComponentImpl : FormFolderPickerComponent
	{
		// Controls
		private NSTextField m_aPathField;
		private NSButton m_aPickerButton;
		private NSButton m_aMandatoryButton;


		// -------------------------------- Construction --------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public FormFolderPickerComponentImpl(FormAccessory nAccessory, FormPanelImpl aPanel) : base(aPanel) {
			
			// The picker button is created first because SetComponentView needs it as the
			// accessory view.
			m_aPickerButton = this.CreateAccessoryButton(nAccessory);

			m_aPathField = FormComponentFactoryImpl.CreateTextField();
			m_aMandatoryButton = CreateMandatoryButton();
			SetComponentView (m_aPathField, m_aMandatoryButton, m_aPickerButton, null);
			SetUpMandatoryButton(m_aMandatoryButton);

			this.SetAccessibilty();

			// Handlers are attached after setup and removed in Dispose, so nothing fires while the
			// controls are being built.
			m_aPathField.Changed += PathField_Changed;
			m_aPickerButton.Activated += this.OnPickerButton_Clicked;

			this._RefreshEnabledState();
		}


		/// <summary>
		/// Disposes the object and frees resources for the garbage collector.
		/// </summary>
		/// <param name="fDisposing">A value indicating whether disposing is currently running.</param>
		protected override void Dispose(bool fDisposing)
		{
			if (m_aPickerButton != null) {
				m_aPickerButton.Activated -= OnPickerButton_Clicked;
			}
			if (m_aPathField != null) {
				m_aPathField.Changed -= PathField_Changed;
			}
			base.Dispose(fDisposing);
		}


		// -------------------------------- Event handlers --------------------------------

		/// <summary>
		/// Called when the folder path has been changed.
		/// </summary>
		protected override void OnFolderPathChanged(EventArgs e)
		{
			// Writing the field while the user is typing in it does not loop, because FolderPath
			// only raises this event on a real change.
			m_aPathField.StringValue = this.FolderPath ?? string.Empty;
			base.OnFolderPathChanged(e);
		}


		/// <summary>
		/// Called when the default folder path has been changed.
		/// </summary>
		protected override void OnDefaultFolderPathChanged(EventArgs e)
		{
			// The default path only shows as placeholder text and is never stored in FolderPath.
			m_aPathField.Cell.PlaceholderString = this.DefaultFolderPath ?? string.Empty;
			base.OnDefaultFolderPathChanged(e);
		}


		/// <summary>
		/// Called when the picker button has been clicked.
		/// </summary>
		private void OnPickerButton_Clicked(object sender, EventArgs e) {
			var aSaveDialog = new NSOpenPanel ();
			// The dialog opens at the current path, or at the default path when the current one is
			// null. It only jumps there if that folder exists.
			string sDirectoryPath = this.FolderPath ?? this.DefaultFolderPath;
			if (!string.IsNullOrEmpty (sDirectoryPath)
				&& Directory.Exists (sDirectoryPath)) {
				aSaveDialog.DirectoryUrl = NSUrl.FromFilename (sDirectoryPath);
			}
			aSaveDialog.CanCreateDirectories = true;
			aSaveDialog.CanChooseFiles = false;
			aSaveDialog.CanChooseDirectories = true;

			// A modal result below 1 means the panel was cancelled, and then FolderPath stays as
			// it was.
			if (aSaveDialog.RunModal () < 1) {
				// Cancelled
				return;
			}
			string sFolderPath = "";
			try {
				// If the URL cannot be read, the path becomes an empty string, which clears the
				// selection.
				sFolderPath = aSaveDialog.Url.Path ?? "";
			}
			catch (Exception) {
				// Fail silently.
			}

			this.FolderPath = sFolderPath;
		}


		// -------------------------------- Interface --------------------------------

		/// <summary>
		/// Returns the single visual control representing the component.
		/// </summary>
		/// <returns>A visual control.</returns>
		public override NSView GetControl() {
			return m_aPathField;
		}


		/// <summary>
		/// Sets the current accessibility properties based on the current values of the properties of the component.
		/// </summary>
		protected override void SetAccessibilty()
		{
			base.SetAccessibilty();
		}
		

		/// <summary>
		/// Returns the default height of the component.
		/// </summary>
		public override nfloat GetComponentHeight ()
		{
			m_aPathField.SizeToFit ();
			return m_aPathField.Frame.Height;
		}
		

		/// <summary>
		/// Called during form setup. Defines the key chain connections between components usingthe NextKeyView
		/// member in the component's main key view, or SetNextKeyView() if the component uses NSView subclasse.
		/// </summary>
		public override void InitKeyView() {
			m_aPathField.NextKeyView = m_aPickerButton;
		}


		/// <summary>
		/// Returns the main key view for this component. Used when linking key views between components.
		/// </summary>
		public override NSView GetKeyView() {
			return m_aPathField;
		}


		/// <summary>
		/// Sets that keyview that follows this component's main key view. To be implemented
		/// by components that use NSView subclasses instead of setting the NextKeyView member directly.
		/// </summary>
		/// <param name="aView">The NSView that follows the component's main key view.</param>
		public override void SetNextKeyView(NSView aView) {
			m_aPickerButton.NextKeyView = aView;
		}


		/// <summary>
		/// Handles changes to the component enabled state.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			this._RefreshEnabledState();
			base.OnEnabledChanged(e);
		}


		/// <summary>
		/// Sets the Enabled state on the controls used to edit the component value.
		/// </summary>
		private void _RefreshEnabledState()
		{
			var fEnabled = this.EffectiveEnabled;
			m_aPathField.Editable = fEnabled;
			m_aPathField.Bezeled = fEnabled;
			// The field stays selectable even when disabled, so the path can still be copied.
			m_aPathField.Selectable = true;
			m_aPickerButton.Enabled = fEnabled;
		}


		// -------------------------------- Text feld interaction --------------------------------

		/// <summary>
		/// Called when the content of the text edit field has been changed.
		/// </summary>
		private void PathField_Changed(object sender, EventArgs e)
		{
			FolderPath = m_aPathField.StringValue;
		}
	}
}
