/*
 * Combines an editable path field with an accessory button that opens an NSOpenPanel, and both
 * routes end by assigning FilePath. Every edit in the field sets FilePath, a chosen file sets
 * FilePath from the panel's URL, and OnFileSelected writes FilePath back into the field. The
 * keyboard loop runs from the path field to the picker button, then on to the next view.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms
{
	/// <summary>
	/// Form file picker component implementation.
	/// </summary>
	internal class FormFilePickerComponentImpl : FormFilePickerComponent
	{
		#region -------- API

		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.Forms.FormFilePickerComponentImpl"/> class.
		/// </summary>
		/// <param name="nAccessory">Form accessory.</param>
		public FormFilePickerComponentImpl (FormAccessory nAccessory, FormPanelImpl aPanel) : base (aPanel)
		{
			// nAccessory must not be FormAccessory.None, because CreateAccessoryButton returns
			// null for it and the button is used without a null check below.
			m_aPickerButton = CreateAccessoryButton (nAccessory);
			m_aPathField = FormComponentFactoryImpl.CreateTextField ();
			m_aMandatoryButton = CreateMandatoryButton ();
			SetComponentView (m_aPathField, m_aMandatoryButton, m_aPickerButton);
			m_aPickerButton.Activated += OnPickerButton_Clicked;
			m_aPathField.Changed += PathField_Changed;
			SetUpMandatoryButton (m_aMandatoryButton);
			SetAccessibilty ();
		}

		protected override void Dispose (bool fDisposing)
		{
			if (m_aPickerButton != null) {
				m_aPickerButton.Activated -= OnPickerButton_Clicked;
			}
			base.Dispose (fDisposing);
		}
		#endregion

		#region -------- Event handlers

		protected override void OnFileSelected (EventArgs e)
		{
			base.OnFileSelected (e);
			m_aPathField.StringValue = FilePath ?? string.Empty;
		}
		#endregion

		#region -------- Controls event handlers

		private void OnPickerButton_Clicked (object sender, EventArgs e)
		{
			var aSavePanel = new NSOpenPanel ();
			aSavePanel.AllowedFileTypes = AllowedFileTypes;
			// The panel opens in the folder of the current path only when that path names an
			// existing file; otherwise the panel keeps its default folder.
			if (!string.IsNullOrEmpty(m_aPathField.StringValue)) {
				string sPath = m_aPathField.StringValue;
				if (System.IO.File.Exists (sPath)) {
					aSavePanel.DirectoryUrl = NSUrl.FromFilename (System.IO.Path.GetDirectoryName (sPath));
				}
			}

			// A result below 1, such as 0 for Cancel, leaves FilePath unchanged.
			if (aSavePanel.RunModal () < 1) {
				return;
			}

			string sFilePath = string.Empty;
			try {
				sFilePath = aSavePanel.Url.Path ?? string.Empty;
			} catch (Exception) {
				//---------- Sometimes URL may not have a file path
			}
			// If reading the URL's path throws, FilePath becomes an empty string.
			this.FilePath = sFilePath;
		}

		#endregion

		#region -------- Internals

		public override NSView GetControl ()
		{
			return m_aPathField;
		}

		protected override void SetAccessibilty ()
		{
			base.SetAccessibilty ();
		}


		public override nfloat GetComponentHeight ()
		{
			return m_aPathField.Frame.Height;
		}


		public override void InitKeyView ()
		{
			// Chains the field to the picker button, and SetNextKeyView continues the chain from
			// that button.
			m_aPathField.NextKeyView = m_aPickerButton;
		}

		public override NSView GetKeyView ()
		{
			return m_aPathField;
		}

		public override void SetNextKeyView (NSView aView)
		{
			m_aPickerButton.NextKeyView = aView;
		}
		#endregion

		#region -------- Event handlers

		protected override void OnEnabledChanged (EventArgs e)
		{
			bool fEnabled = EffectiveEnabled;
			m_aPickerButton.Enabled = fEnabled;
			m_aPathField.Editable = fEnabled;
			m_aPathField.Bezeled = fEnabled;
			base.OnEnabledChanged (e);
		}

		private void PathField_Changed (object obj, EventArgs args)
		{
			this.FilePath = m_aPathField.StringValue;
		}
		#endregion

		#region --------- Locals

		private NSTextField m_aPathField;
		private NSButton m_aPickerButton;
		private NSButton m_aMandatoryButton;
		#endregion

	}
}
